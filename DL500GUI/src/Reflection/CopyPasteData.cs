/*
 * Holds a panel's copied records as text. sqlFieldsData names the columns, and each recordsList
 * entry holds one record's values; both are joined by ", ". GetValues finds a column's position by
 * its name and collects the value at that position from every record.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace DL500GUI.Reflection
{
    class CopyPasteData
    {
        public int panelID;
        public ArrayList sortedFieldData;
        public string sqlFieldsData;
        public List<string> recordsList;

        public ArrayList GetValues(string fieldName)
        {
            // Stays -1 when no field matches, which makes GetValues return null rather than an
            // empty list.
            int fieldNo = -1;
            string[] c = new string[] { ", " };

            // Fields and record values are both split on ", ", so a value holding ", " moves every
            // later column. RemoveEmptyEntries also drops empty field names, which shifts the
            // columns the same way.
            string[] fields = sqlFieldsData.Split(c, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < fields.Length; i++)
            {
                // The comparison ignores case, so "name" matches "NAME". If a name repeats, the
                // first match wins.
                if (fields[i].Equals(fieldName, StringComparison.InvariantCultureIgnoreCase))
                {
                    fieldNo = i;
                    break;
                }
            }

            if (fieldNo == -1)
            {
                return null;
            }
            else
            {
                ArrayList list = new ArrayList();
                
                foreach (string s in recordsList)
                {
                    string[] values = s.Split(c, StringSplitOptions.None);
                    // The text NULL, in any case, becomes a null entry, so the list keeps one
                    // entry per record, in recordsList order.
                    if (values[fieldNo].Equals("NULL", StringComparison.InvariantCultureIgnoreCase))
                    {
                        list.Add(null);
                    }
                    else
                    {
                        list.Add(values[fieldNo]);
                    }
                }
                return list;
            }
        }
    }
}
