/*
 * Provides separate helpers for the GUI: ordering PropertyGrid rows by a numeric attribute,
 * showing a splash form on its own UI thread, assembling SQL statement text from pieces, pruning a
 * menu tree by a wildcard pattern, and testing a date against a yearly day-and-month window.
 * PropertySorter reads PropertyOrderAttribute values and orders names through PropertyOrderPair
 * comparisons. Splasher keeps its form and thread in static fields, so Show must come before
 * Close, and a second Show does nothing until Close has run. SqlCommandBuilder methods are
 * stateless string builders whose condition lists feed each other, and Filter compiles its pattern
 * once and then edits a TreeNodeCollection in place.
 */
using System.ComponentModel;
using System;
using System.Collections;
using DL500GUI.Reflection;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;


namespace DL500GUI {

    #region PropertyGrid related classes

    /// <summary>
    /// The class uses to sort properties in the property grid.
    /// </summary>
    class PropertySorter : ExpandableObjectConverter {
        /// <summary>
        /// Returning true tells the type converter machinery that GetProperties below supplies the
        /// sub-properties, so the grid takes its row order from there.
        /// </summary>
        public override bool GetPropertiesSupported( ITypeDescriptorContext context) {
            return true;
        }

        public override
    PropertyDescriptorCollection GetProperties( ITypeDescriptorContext context, Object value, Attribute [] attributes) {
                        
            // Gets every descriptor the value exposes under the given attribute filter; the steps
            // below only reorder these and add or drop none.
            PropertyDescriptorCollection pdc = TypeDescriptor.GetProperties(value, attributes);
            ArrayList orderedProperties = new ArrayList();
            foreach ( PropertyDescriptor pd in pdc) {
                // A property without PropertyOrderAttribute gets order 0, so a positive order puts
                // a property after all unmarked ones and a negative order puts it before them.
                Attribute attribute = pd.Attributes[typeof(PropertyOrderAttribute)];
                if ( attribute != null) {
                    PropertyOrderAttribute poa = (PropertyOrderAttribute)attribute; 
                    orderedProperties.Add( new PropertyOrderPair( pd.Name, poa.Order));
                }
                else {
                    orderedProperties.Add( new PropertyOrderPair(pd.Name, 0));
                }
            }
            // Example: A with order 2, B unmarked (0) and C with order 1 sort as B, C, A;
            // properties with equal order fall back to comparing names in
            // PropertyOrderPair.CompareTo.
            orderedProperties.Sort();
            ArrayList propertyNames = new ArrayList();
            foreach( PropertyOrderPair pop in orderedProperties) {
                propertyNames.Add(pop.Name);
            }
            // Sort with a name array returns a new collection ordered to match those names, and
            // the grid displays that order.
            return pdc.Sort((string[])propertyNames.ToArray( typeof(string)));
        }
    }

    /// <summary>
    /// Attribute used to store the order of the property displaied
    /// in the property grid
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    class PropertyOrderAttribute : Attribute {
        /// <summary>
        /// Position value read by PropertySorter; smaller values are shown first.
        /// </summary>
        int _order;

        public PropertyOrderAttribute(int order) {
            _order = order;
        }

        public int Order {
            get { return _order; }
        }
    }

    /// <summary>
    /// Property name and order pair
    /// </summary>
    public class PropertyOrderPair : IComparable {
        
        int _order;
        string _name;

        public string Name {
            get { return _name;}
        }

        public PropertyOrderPair(string name, int order) {
            _order = order;
            _name = name;
        }

        #region IComparable Members

        /// <summary>
        /// Sorts ascending by _order, then by string.Compare on the name, which is
        /// culture-sensitive. obj must be a PropertyOrderPair: any other type throws
        /// InvalidCastException, and null throws NullReferenceException when its _order is read.
        /// </summary>
        public int CompareTo(object obj) {
            int comparedOrder = ((PropertyOrderPair)obj)._order;
            if ( comparedOrder == _order) {
                string comparedName = ((PropertyOrderPair)obj)._name;
                return string.Compare( _name, comparedName);
            }
            if ( comparedOrder > _order) {
                return -1;
            }
            return 1;
        }

        #endregion
    }
    #endregion PropertyGrid related classes
    
    /// <summary>
    /// Static wrapper that runs one SplashForm on a dedicated thread with its own message loop, so
    /// the splash keeps processing messages whatever the calling thread is doing.
    /// </summary>
    class Splasher {
        /// <summary>
        /// Assigned on the splash thread and read from the caller's thread; it stays null until
        /// ShowThread has built the form.
        /// </summary>
        static SplashForm SplashForm;
        /// <summary>
        /// Non-null from Show until Close; it is the guard that turns a second Show into a no-op.
        /// </summary>
        static System.Threading.Thread SplashThread;

        private Splasher() {
        }

        /// <summary>
        /// Entry point of the splash thread: Application.Run blocks here, pumping the form's
        /// messages until the form closes, and then the thread ends.
        /// </summary>
        private static void ShowThread(object text) {
           
            SplashForm = new SplashForm();
            SplashForm.SetText = text.ToString();
            Application.Run(SplashForm);
        }

        /// <summary>
        /// Returns at once and the form appears asynchronously, so Status and ProgressValue values
        /// set right after this call are dropped while SplashForm is still null.
        /// </summary>
        public static void Show(string text) {
            if (SplashThread != null) {
                return;
            }

            SplashThread = new System.Threading.Thread(
                new System.Threading.ParameterizedThreadStart(ShowThread));
            // A background thread does not keep the process alive, so the application can still
            // exit if Close is never called.
            SplashThread.IsBackground = true;
            // Must be set before Start; WinForms UI threads run in a single-threaded apartment.
            SplashThread.SetApartmentState(ApartmentState.STA);
            SplashThread.Start(text);
        }

        /// <summary>
        /// Returns at once when Show has not been called or Close has already run.
        /// </summary>
        public static void Close() {
            if (SplashThread == null) {
                return;
            }
            // Waits until the splash thread has created the form and its handle, or has ended.
            while ((SplashForm == null || !SplashForm.IsHandleCreated) && SplashThread.IsAlive) {
                Thread.Sleep(10);
            }
            // The wait ended because the thread died before any form was assigned, so there is
            // nothing to close; clearing the thread lets Show run again.
            if (SplashForm == null) {
                SplashThread = null;
                return; 
            }

            try {
                // Invoke runs Close on the splash thread, which owns the form, and waits for it;
                // closing the form passed to Application.Run ends that thread's message loop. Any
                // exception from Invoke is swallowed, so the fields below are always reset.
                SplashForm.Invoke(new MethodInvoker(SplashForm.Close));
            }
            catch (Exception) {
            }

            // Clearing both fields returns Splasher to its initial state, so a later Show starts a
            // new thread and form.
            SplashThread = null;
            SplashForm = null;            
        }

        /// <summary>
        /// Reading throws InvalidOperationException when no form exists, but writing then does
        /// nothing; the value is passed straight to the form's StatusInfo from the caller's thread.
        /// </summary>
        public static string Status {
            get {
                if (SplashForm == null) {
                    throw new InvalidOperationException("Splash Form not on screen");
                }

                return SplashForm.StatusInfo;
            }
            set  {
                if (SplashForm == null) {
                    return;
                }

                SplashForm.StatusInfo = value;                
            }
        }

        /// <summary>
        /// Write-only; like the Status setter, it is ignored while no form exists.
        /// </summary>
        public static double ProgressValue {
            set {
                if (SplashForm == null) {
                    return;
                }
                SplashForm.ProgressValue = value;
            }
        }

        /// <summary>
        /// Exposes the form's ProcessStopped flag and throws InvalidOperationException when no form
        /// exists, which includes the short gap after Show before the splash thread has created the
        /// form.
        /// </summary>
        public static bool ProcessTerminated {
            get {
                if (SplashForm == null) {
                    throw new InvalidOperationException("Splash Form not on screen");
                }

                return SplashForm.ProcessStopped;
            }
        }
    }

    #region SQL command builder

    /// <summary>
    /// Stateless helpers that assemble SQL text by concatenation. Table names, field names,
    /// conditions and values are written verbatim with no quoting or escaping, so callers pass text
    /// already formatted as SQL.
    /// </summary>
    class SqlCommandBuilder {
        const string SQL_SELECT = "SELECT";
        const string SQL_WHERE = "WHERE";
        const string SQL_FROM = "FROM";        
        const string SQL_ORDERBY = "ORDER BY";
        const string SQL_UPDATE = "UPDATE";
        const string SQL_SET = "SET";
        const string SQL_DELETE = "DELETE";
        const string SQL_INSERET_INTO = "INSERT INTO";
        const string SQL_VALUES = "VALUES";

        /// <summary>
        /// Limit passed to string.Split in the placeholder methods: at most 20 pieces are produced,
        /// so at most 10 brace pairs are seen; any further text, braces included, stays in the last
        /// piece.
        /// </summary>
        const int MAX_PARAMS = 20;


        private SqlCommandBuilder() {
        }

        /// <summary>
        /// Conditions are joined with a single space and nothing else, so each entry after the
        /// first must carry its own AND or OR, as the lists from BuildConditions do. Example: table
        /// T, fields "*", list ["ID = 1", "OR ID = 2"] and order "Name" give "SELECT * FROM T WHERE
        /// ID = 1 OR ID = 2 ORDER BY Name".
        /// </summary>
        public static string BuildSelectSQLCommand(string tblName, string fields, 
                                           ArrayList condList, string orderField){
            System.Text.StringBuilder conditions = new System.Text.StringBuilder();
            // Each list element is cast to string; a non-string element throws
            // InvalidCastException.
            foreach( string condStr in condList) {
                if ( conditions.Length == 0) {
                    conditions.Append( condStr);                
                }
                else {
                    conditions.Append(" ");
                    conditions.Append(condStr);                                    
                }
            }
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            builder.Append(  SQL_SELECT);
            builder.Append(" ");
            builder.Append(fields);
            builder.Append(" ");
            builder.Append( SQL_FROM);
            builder.Append(" ");
            builder.Append(tblName);
                        
            // An empty condition list leaves out the WHERE clause, so all rows are selected.
            if ( conditions.Length > 0) {
                builder.Append(" ");                
                builder.Append( SQL_WHERE);
                builder.Append(" ");                
                builder.Append(conditions);
            }

            // A null or empty orderField leaves out ORDER BY.
            if ( orderField != null && orderField.Length > 0) {
                builder.Append(" ");
                builder.Append( SQL_ORDERBY);                
                builder.Append(" ");                
                builder.Append(orderField);                                
            }
            return builder.ToString();
        }

        /// <summary>
        /// Same as the overload above, except that the field names come from a list and are joined
        /// with ", ", so ["A", "B"] becomes "SELECT A, B FROM ...".
        /// </summary>
        public static string BuildSelectSQLCommand(string tblName, ArrayList fiedsList, 
                                           ArrayList condList, string orderField) {
            System.Text.StringBuilder fields = new System.Text.StringBuilder();
            System.Text.StringBuilder conditions = new System.Text.StringBuilder();
            foreach ( string fieldStr in fiedsList) {
                if ( fields.Length == 0) {
                    fields.Append(fieldStr);
                }
                else {
                    fields.Append(", ");
                    fields.Append(fieldStr);                    
                }
            }
            foreach( string condStr in condList) {
                if (conditions.Length == 0) {
                    conditions.Append( condStr);                
                }
                else {
                    conditions.Append(" ");
                    conditions.Append(condStr);                                    
                }
            }
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            builder.Append(  SQL_SELECT);
            builder.Append(" ");
            builder.Append(fields);
            builder.Append(" ");
            builder.Append( SQL_FROM);
            builder.Append(" ");
            builder.Append(tblName);
                        
            if ( conditions.Length > 0) {
                builder.Append(" ");                
                builder.Append( SQL_WHERE);
                builder.Append(" ");                
                builder.Append(conditions);
            }

            if ( orderField != null && orderField.Length > 0) {
                builder.Append(" ");
                builder.Append( SQL_ORDERBY);                
                builder.Append(" ");                
                builder.Append(orderField);                                
            }
            return builder.ToString();
        }

        /// <summary>
        /// Takes a ready-made condition string; unlike the list overloads, this one always appends
        /// WHERE, so conditions has to hold a condition.
        /// </summary>
        public static string BuildSelectSQLCommand(string tblName, string fields, 
                                           string conditions, string orderField) {            
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            builder.Append(  SQL_SELECT);
            builder.Append(" ");
            builder.Append(fields);
            builder.Append(" ");
            builder.Append( SQL_FROM);
            builder.Append(" ");
            builder.Append(tblName);
            builder.Append(" ");
            builder.Append( SQL_WHERE);
            builder.Append(" ");                
            builder.Append(conditions);
            
            if ( orderField != null && orderField.Length > 0) {
                builder.Append(" ");
                builder.Append( SQL_ORDERBY);                
                builder.Append(" ");                
                builder.Append(orderField);                                
            }
            return builder.ToString();
        }

        /// <summary>
        /// Field-list form of the overload above: fields are joined with ", " and WHERE is always
        /// written.
        /// </summary>
        public static string BuildSelectSQLCommand(string tblName, ArrayList fiedsList, 
                                           string conditions, string orderField) {
                        
            System.Text.StringBuilder fields = new System.Text.StringBuilder();
            foreach ( string fieldStr in fiedsList) {
                if ( fields.Length == 0) {
                    fields.Append(fieldStr);
                }
                else {
                    fields.Append(", ");
                    fields.Append(fieldStr);                    
                }
            }
            
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            builder.Append(  SQL_SELECT);
            builder.Append(" ");
            builder.Append(fields);
            builder.Append(" ");
            builder.Append( SQL_FROM);
            builder.Append(" ");
            builder.Append(tblName);
            
            builder.Append(" ");                
            builder.Append( SQL_WHERE);
            builder.Append(" ");                
            builder.Append(conditions);            

            if ( orderField != null && orderField.Length > 0) {
                builder.Append(" ");
                builder.Append( SQL_ORDERBY);                
                builder.Append(" ");                
                builder.Append(orderField);                                
            }
            return builder.ToString();
        }

        #region public static string BuildDeleteSQLCommand(string tblName, string whereStr)
        /// <summary>
        /// Produces "DELETE FROM tblName WHERE whereStr"; WHERE is always written, so whereStr must
        /// not be empty.
        /// </summary>
        public static string BuildDeleteSQLCommand(string tblName, string whereStr) {
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            builder.Append(SQL_DELETE);
            builder.Append(" ");
            builder.Append(SQL_FROM);
            builder.Append(" ");
            builder.Append(tblName);
            builder.Append(" ");
            builder.Append(SQL_WHERE);
            builder.Append(" ");
            builder.Append(whereStr);
            return builder.ToString();            
        }
        #endregion public static string BuildDeleteSQLCommand(string tblName, string whereStr)
        

        #region public static string BuildInsertSQLCommand(string tblName, Dictionary<string, object> defaultValues)
        /// <summary>
        /// Builds sql insert statement for the given table.
        /// </summary>
        /// <param name="tblName">Table name</param>
        /// <param name="defaultValues">Field names and their values; null values are written as NULL</param>
        /// <returns></returns>
        public static string BuildInsertSQLCommand(string tblName, Dictionary<string, object> defaultValues) {
            // Fields and values are filled in the same pass, so their positions match even though
            // Dictionary enumeration order is not guaranteed. Values are written through their
            // ToString, so a string needs its quotes already. Example: {Name: "'x'", Age: null}
            // gives "INSERT INTO T ( Name, Age ) VALUES ( 'x', NULL ) ", with the trailing space.
            System.Text.StringBuilder fields = new System.Text.StringBuilder();
            System.Text.StringBuilder values = new System.Text.StringBuilder();
            // i only marks the first entry, which gets no leading ", ".
            int i = 0;
            foreach (KeyValuePair<string, object> keyValPair in defaultValues) {
                if (i > 0) {
                    fields.Append(", ");
                    fields.Append(keyValPair.Key);

                    values.Append(", ");
                    if (keyValPair.Value != null) {
                        values.Append(keyValPair.Value);
                    }
                    else {
                        values.Append("NULL");
                    }
                }
                else {
                    fields.Append(keyValPair.Key);
                    if (keyValPair.Value != null) {
                        values.Append(keyValPair.Value);
                    }
                    else {
                        values.Append("NULL");
                    }
                }
                i++;
            }
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            builder.Append(SQL_INSERET_INTO);
            builder.Append(" ");
            builder.Append(tblName);
            builder.Append(" ( ");
            builder.Append(fields.ToString());
            builder.Append(" ) ");
            builder.Append(SQL_VALUES);
            builder.Append(" ( ");
            builder.Append(values.ToString());
            builder.Append(" ) ");
            return builder.ToString();
        }
        #endregion public static string BuildInsertSQLCommand(string tblName, Dictionary<string, object> defaultValues)


        #region public static string BuildInsertSQLCommand(string tblName,  HybridDictionary defaultValues)
        /// <summary>
        /// HybridDictionary form of the method above, with the same field and value pairing and
        /// NULL handling; its enumeration yields DictionaryEntry items.
        /// </summary>
        public static string BuildInsertSQLCommand(string tblName, 
                                                    System.Collections.Specialized.HybridDictionary defaultValues) {
            System.Text.StringBuilder fields = new System.Text.StringBuilder();
            System.Text.StringBuilder values = new System.Text.StringBuilder();
            int i = 0;
            foreach (System.Collections.DictionaryEntry keyValPair in defaultValues) {
                if (i > 0) {
                    fields.Append(", ");
                    fields.Append(keyValPair.Key);

                    values.Append(", ");
                    if (keyValPair.Value != null) {
                        values.Append(keyValPair.Value);
                    }
                    else {
                        values.Append("NULL");
                    }
                }
                else {
                    fields.Append(keyValPair.Key);
                    if ( keyValPair.Value != null) {
                        values.Append(keyValPair.Value);
                    }
                    else {
                        values.Append("NULL");
                    }
                }
                i++;
            }

            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            builder.Append(SQL_INSERET_INTO);
            builder.Append(" ");
            builder.Append(tblName);
            builder.Append(" ( ");
            builder.Append(fields.ToString());
            builder.Append(" ) ");
            builder.Append(SQL_VALUES);
            builder.Append(" ( ");
            builder.Append(values.ToString());
            builder.Append(" ) ");
            return builder.ToString();
        }
        #endregion public static string BuildInsertSQLCommand(string tblName, HybridDictionary defaultValues)

        /// <summary>
        /// Produces "UPDATE tblName SET setList WHERE condition"; setList is a ready-made
        /// assignment list such as "A = 1, B = 2", and WHERE is always written.
        /// </summary>
        public static string BuildUpdateSQLCommand(string tblName, string setList, string condition) {
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            builder.Append(SQL_UPDATE);
            builder.Append(" ");
            builder.Append(tblName);
            builder.Append(" ");
            builder.Append(SQL_SET);
            builder.Append(" ");
            builder.Append(setList);

            builder.Append(" ");
            builder.Append(SQL_WHERE);
            builder.Append(" ");
            builder.Append(condition);
            
            return builder.ToString();            
        }

        /// <summary>
        /// List form: whereList entries are joined with single spaces, as in BuildSelectSQLCommand,
        /// so entries after the first need their own AND or OR.
        /// </summary>
        public static string BuildUpdateSQLCommand(string tblName, string setList, ArrayList whereList) {
            System.Text.StringBuilder conditions = new System.Text.StringBuilder();
            foreach( string condStr in whereList) {
                if ( conditions.Length == 0) {
                    conditions.Append( condStr);                
                }
                else {
                    conditions.Append(" ");
                    conditions.Append(condStr);                                    
                }
            }

            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            builder.Append(SQL_UPDATE);
            builder.Append(" ");
            builder.Append(tblName);
            builder.Append(" ");
            builder.Append(SQL_SET);
            builder.Append(" ");
            builder.Append(setList);

            builder.Append(" ");
            builder.Append(SQL_WHERE);
            builder.Append(" ");
            builder.Append(conditions.ToString());
            
            return builder.ToString();            
        }

        /// <summary>
        /// Builds "fullKeyField IN (...)" from count items starting at index from, and stops early
        /// at the end of the list. Example: list [5, 6, 7] with from 1 and count 5 gives "ID IN
        /// (6,7)". Only the upper bound is checked, so a negative from throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static string BuildINConditions(string fullKeyField, ArrayList itemsList,
                                        int from, int count) {
            System.Text.StringBuilder builder = new System.Text.StringBuilder( fullKeyField + " IN (");
            int to = from + count;
            for (int i = from; i < to; i++) {
                if ( i > itemsList.Count - 1) {
                    break;
                }
                // Unboxing cast: each element must be a boxed int; a boxed long or a string throws
                // InvalidCastException.
                int key = (int)itemsList[i];
                builder.Append( key.ToString());
                builder.Append(",");
            }
            // Drops the trailing comma. If the range held no items, the last character is the
            // opening parenthesis, and that is what gets removed.
            builder.Remove( builder.Length-1, 1);
            builder.Append(")");
            return builder.ToString();
        }

        /// <summary>
        /// Whole-list form; foreach unboxes each element to int, so the same InvalidCastException
        /// rule applies.
        /// </summary>
        public static string BuildINConditions(string fullKeyField, ArrayList itemsList) {
            System.Text.StringBuilder builder = new System.Text.StringBuilder( fullKeyField + " IN (");
            
            foreach (int i in itemsList) {
                builder.Append(i.ToString());
                builder.Append(",");
            }
            builder.Remove(builder.Length - 1, 1);
            builder.Append(")");
            return builder.ToString();
        }
        
        /// <summary>
        /// Lists the consecutive integers iFrom through iTo inclusive and, if nextStart has a
        /// value, a second run of the same length starting at nextStart. Example: ("ID", 3, 5, 10)
        /// gives "ID IN (3,4,5,10,11,12)", and with nextStart null it gives "ID IN (3,4,5)".
        /// </summary>
        public static string BuildINConditions(string fullKeyField, 
                                               int iFrom, 
                                               int iTo, 
                                               int? nextStart) {
            System.Text.StringBuilder builder = new System.Text.StringBuilder(fullKeyField + " IN (");
            for (int i = iFrom; i <= iTo; i++) {
                builder.Append(i.ToString());
                // The comma is written only between items, so there is no trailing comma to
                // remove.
                if (i != iTo) {
                    builder.Append(",");
                }
            }
                        
            if (nextStart != null) {
                builder.Append(",");
                // i holds the run length minus one, so the second run covers nextStart through
                // nextStart+i, the same number of values as the first run.
                for (int i = iTo - iFrom, intNextStart = (int)nextStart; 
                    intNextStart <= ((int)nextStart + i); 
                    intNextStart++) {
                    builder.Append(intNextStart.ToString());
                    if (intNextStart != (int)nextStart + i) {
                        builder.Append(",");
                    }
                }
            }
            
            builder.Append(")");
            return builder.ToString();
        }

        /// <summary>
        /// Joins "key = value" pairs into one string, separated by the condition word. Example: {A:
        /// 1, B: 2} with "AND" gives "A = 1 AND B = 2". An empty dictionary gives an empty string.
        /// </summary>
        public static string BuildConditions(Dictionary<string,int> data, string condition) {
            string contStr = "";
            foreach (KeyValuePair<string,int> pair in data) {
                if (contStr.Length == 0) {
                    contStr += string.Format("{0} = {1}", pair.Key, pair.Value);                                    
                }
                else {
                    contStr += string.Format("{0} {1} = {2}", condition, pair.Key, pair.Value);                                    
                }                                
            }
            return contStr;
        }

        /// <summary>
        /// Build sql condition based on the key array. Returns condition and list.
        /// Format: &lt;AND or OR&gt; &lt;full field key&gt; = &lt;field value&gt;
        /// </summary>
        /// <param name="keyValues">List of values containe with the key. Must be 
        /// able to translate to string</param>
        /// <param name="condStr">AND or OR string</param>
        /// <returns></returns>
        public static ArrayList BuildConditions(string fullKeyField, 
                                                ArrayList keyValues, 
                                                string condStr) {
            // The first entry has no connective, so the list can be passed unchanged to the
            // ArrayList overloads of BuildSelectSQLCommand and BuildUpdateSQLCommand, which join
            // entries with spaces. Example: key "ID", values [1, 2] and "OR" give ["ID = 1", "OR
            // ID = 2"]. A null value throws NullReferenceException at ToString.
            ArrayList conditions = new ArrayList();
            foreach ( object keyValue in keyValues) {
                if (conditions.Count == 0) {
                    conditions.Add( fullKeyField + " = " + keyValue.ToString());
                }
                else {
                    conditions.Add( condStr + " " + fullKeyField + " = " + keyValue.ToString());
                }                                
            }
            return conditions;
        }

        /// <summary>
        /// Build sql condition based on the key array. Returns condition and list.
        /// Format: &lt;AND or OR&gt; &lt;full field key&gt; = &lt;field value&gt;
        /// </summary>
        /// <param name="keyValues">List of values containe with the key. Must be 
        /// able to translate to string</param>
        /// <param name="condStr">AND or OR string</param>
        /// <returns></returns>
        public static ArrayList BuildConditions(string fullKeyField, ArrayList keyValues, 
                                                int startPos, int count, string condStr) {
            ArrayList conditions = new ArrayList();
            // Only indices startPos through startPos+count-1 are used, with no bounds check, so a
            // range past the end of the list throws ArgumentOutOfRangeException.
            for (int i = startPos; i < startPos + count; i++) {
                if (conditions.Count == 0) {
                    conditions.Add(fullKeyField + " = " + keyValues[i].ToString());
                }
                else {
                    conditions.Add(condStr + " " + fullKeyField + " = " + keyValues[i].ToString());
                }
            }
            return conditions;
        }
        #region  CountParameters(string sqlStr)

        /// <summary>
        /// Splitting on both braces puts each placeholder name at an odd index, so the number of
        /// pieces divided by 2 equals the number of complete brace pairs. Example: "A = {0} AND B =
        /// {1}" splits into "A = ", "0", " AND B = ", "1" and "", five pieces that give 2; a string
        /// with no braces gives one piece and 0.
        /// </summary>
        public static int CountParameters(string sqlStr) {

            char[] delimiterChars = { '{', '}'};
            string[] words = sqlStr.Split(delimiterChars, MAX_PARAMS);
            
            int strIndex = words.Length;
            return strIndex / 2;

        }
        #endregion  CountParameters(string sqlStr)
        
        #region GetParam(string sqlStr)

        /// <summary>
        /// Returns the text between each brace pair, in order; for "A = {0} AND B = {1}" the result
        /// is ["0", "1"].
        /// </summary>
        public static ArrayList GetParam(string sqlStr) {                

            char[] delimiterChars = { '{', '}'};
            string[] words = sqlStr.Split(delimiterChars, MAX_PARAMS);
            
            int paramNum = words.Length / 2;
            ArrayList param = new ArrayList();
            int strIndex = 0;
            for(int i = 0; i < paramNum; i++) {
                strIndex = i * 2 + 1;
                param.Add(words[strIndex]);
            }                        
            return param;

        }
        #endregion GetParam(string sqlStr)

        
        #region SetParams(string sqlStr, object param, int index)
        
        /// <summary>
        /// Replaces the placeholder at position index (zero-based, counting brace pairs) with the
        /// text of param, then joins all pieces without braces, so every other placeholder also
        /// loses its braces. Example: "A={x} B={y}" with index 0 and 5 gives "A=5 B=y". An index
        /// past the last pair throws IndexOutOfRangeException; the return value is always true.
        /// </summary>
        public static bool SetParams(ref string sqlStr, object param, int index) {

            char[] delimiterChars = { '{', '}'};
            string[] words = sqlStr.Split(delimiterChars, MAX_PARAMS);   

            int strIndex = index * 2 + 1;
            words[strIndex] = param.ToString();
            
            sqlStr = "";
            for(int i = 0; i < words.Length; i++) {
                 sqlStr += words[i];
            }
            return true;
        }
        #endregion SetParams(string sqlStr, object param, int index)

        #region SetParams(string sqlStr, object[] param)

        /// <summary>
        /// Fills placeholders in order from param. The bounds check below ignores extra params, and
        /// a placeholder with no param keeps its name but loses its braces. Example: "A={x} B={y}"
        /// with [1, 2] gives "A=1 B=2", and with [1] it gives "A=1 B=y".
        /// </summary>
        public static bool SetParams(ref string sqlStr, object [] param) {

            char[] delimiterChars = { '{', '}'};
            string[] words = sqlStr.Split(delimiterChars, MAX_PARAMS);   

            int strLength = words.Length;
            int strIndex = 0;
            for(int i = 0; i < param.Length; i++) {
                
                strIndex = i * 2 + 1;
                if (strLength <= strIndex) {                    
                    break;
                }
                words[strIndex] = param[i].ToString();
            }
            
            sqlStr = "";
            for(int i = 0; i < words.Length; i++) {
                 sqlStr += words[i];
            }
            return true;
        }
        #endregion SetParams(string sqlStr, object[] param)
    }
    #endregion SQL command builder
    #region Filter class

    /// <summary>
    /// Filters a menu tree against a wildcard pattern, matching captions case-insensitively against
    /// menu nodes and against the device property trees that mPropParser returns.
    /// </summary>
    class Filter {
        System.Text.RegularExpressions.Regex mRx;
        XmlPropertyParser mPropParser;

        /// <summary>
        /// The pattern is compiled once here and reused for every node that ModifyTree tests.
        /// </summary>
        public Filter( string inputString, XmlPropertyParser propParser) {
            string regExpStr = BuildRegularExpresion(inputString);
            mRx = new System.Text.RegularExpressions.Regex(
                regExpStr,
                System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            mPropParser = propParser;
        }

        /// <summary>
        /// Turns a wildcard pattern into a regex: ? becomes ".", and a run of * becomes a single
        /// ".*". The pattern is anchored with ^ and $ unless it starts or ends with *. All other
        /// characters are escaped, so they match literally. Example: "ab*" gives
        /// "^ab.*", and "a?c" gives "^a.c$".
        /// </summary>
        private static string BuildRegularExpresion( string inputString) {
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            bool skipStar = false;
            // An empty pattern runs no iterations and yields an empty regex, which matches every
            // caption.
            for (int i = 0; i < inputString.Length; i++) {
                char c = inputString[i];
                if (i == 0 && c != '*') {
                    builder.Append('^');
                }
                if (c == '?') {
                    c = '.';
                }
                if (c == '*') {
                    // skipStar collapses consecutive stars into one ".*"; any other character
                    // resets it.
                    if (!skipStar) {
                        builder.Append('.');
                        builder.Append('*');
                        skipStar = true;
                    }
                }
                else {
                    // Tests the original character because c has already been rewritten to "." for
                    // "?". This keeps that dot unescaped as a wildcard, while a literal "." in the
                    // input is escaped.
                    builder.Append(inputString[i] == '?' ? c.ToString() : System.Text.RegularExpressions.Regex.Escape(c.ToString()));
                    skipStar = false;
                }
                if (i == inputString.Length - 1 && c != '*') {
                    builder.Append('$');
                }
            }
            return builder.ToString();
        }

        /// <summary>
        /// Pruning runs first so that RemoveEmptyNodes sees the groups whose device nodes were
        /// removed. The tree is edited in place.
        /// </summary>
        public void ModifyTree( System.Windows.Forms.TreeNodeCollection nodes) {
            ModifyNodeCollection(nodes);
            RemoveEmptyNodes(nodes);
        }

        private void ModifyNodeCollection( TreeNodeCollection menuNodes) {
            // Walks backwards so that removing node i does not shift the indices still to be
            // visited. Every node's Tag must be a TMenuNodeData; otherwise "as" yields null and
            // the field access throws NullReferenceException.
            for ( int i = menuNodes.Count-1; i >= 0; i--) {
                System.Windows.Forms.TreeNode node = menuNodes[i];
                TMenuNodeData nodeData = node.Tag as TMenuNodeData;
                bool mDelete = false;
                // A node with devType whose caption matches is kept whole, and its children are
                // not visited. A node with devType whose caption does not match survives only if
                // some property caption in its device tree matches. Nodes without devType are
                // never removed here; they are only descended into.
                if ( nodeData.menuTemplate.caption != null) {
                    if ( nodeData.menuTemplate.devType != null)
                        if (mRx.IsMatch(nodeData.menuTemplate.caption)) {
                        continue;
                    }
                    if ( nodeData.menuTemplate.devType != null) {
                        // Gets the property tree for this device type; its child nodes are
                        // searched recursively.
                        TreeNode deviceProps = mPropParser.GetDeviceData(nodeData.menuTemplate.devType);
                        bool found = SearchDevicePrioperty(deviceProps.Nodes);
                        if ( !found) {
                            menuNodes.Remove(node);
                            mDelete = true;
                        }
                    }
                }
                // Removed nodes are not descended into; surviving nodes have their children
                // filtered recursively.
                if (node.Nodes.Count > 0 && !mDelete) {
                    ModifyNodeCollection(node.Nodes);
                }
            }
        }

        /// <summary>
        /// Depth-first search that returns true at the first node whose caption matches; each
        /// node's Tag must be a TDeviceNodeData.
        /// </summary>
        private bool SearchDevicePrioperty( TreeNodeCollection deviceProps) {
            foreach (TreeNode node in deviceProps) {
                TDeviceNodeData nodeData = node.Tag as TDeviceNodeData;
                if (mRx.IsMatch(nodeData.Caption)) {
                    return true;
                }
                if (node.Nodes.Count > 0 && SearchDevicePrioperty(node.Nodes)) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Removes childless nodes that have no devType, which are menu groups with nothing left
        /// under them; device nodes stay even when they have no children. Walks backwards for the
        /// same index reason as ModifyNodeCollection.
        /// </summary>
        private void RemoveEmptyNodes( TreeNodeCollection menuNodes) {
            for (int i = menuNodes.Count-1; i >= 0; i--) {
                System.Windows.Forms.TreeNode node = menuNodes[i];
                TMenuNodeData nodeData = node.Tag as TMenuNodeData;
                if (node.Nodes.Count == 0 && nodeData.menuTemplate.devType == null) {
                    menuNodes.Remove(node);
                }
                if ( node.Nodes.Count > 0) {
                    RemoveEmptyNodes(node.Nodes);
                }
            }
        }
    }
    #endregion Filter class

    /// <summary>
    /// A yearly window given as a start and stop day and month plus an on/off flag. In the default
    /// value the months and days are 0, so Check throws ArgumentOutOfRangeException.
    /// </summary>
    struct scheduleCriteria {
        public int startDay { get; set; }
        public int stopDay { get; set; }
        public int startMonth { get; set; }
        public int stopMonth { get; set; }
        public bool isActive { get; set; }
        
        /// <summary>
        /// The window is inclusive and its dates are taken in dt's own year. If the start date falls
        /// after the stop date, the window runs across the year end: from the start to the end of
        /// the year and from its beginning to the stop. stopTime is midnight, so any time of day on
        /// the stop day falls outside the window. A day that does not exist in that year, such as
        /// Feb 29 in a non-leap year, makes the DateTime constructor throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        public bool Check(DateTime dt) {
            DateTime initTime = new DateTime(dt.Year, startMonth, startDay);
            DateTime stopTime = new DateTime(dt.Year, stopMonth, stopDay);            
            // Both dates are built before isActive is tested, so an invalid date throws even when
            // the window is inactive. Example: start Dec 1, stop Feb 1 and dt Jan 15: Dec 1 is
            // later than Feb 1, so the wrapping branch applies, and dt <= Feb 1 gives true. For dt
            // Mar 3 both tests fail, giving false.
            return isActive && 
                (initTime > stopTime ?
                (dt.CompareTo(initTime) >= 0 || dt.CompareTo(stopTime) <= 0) :
                (dt.CompareTo(initTime) >= 0 && dt.CompareTo(stopTime) <= 0));
        }
    }
}
