/*
 * Loads synchronization programs from XML into SyncProgram objects, each holding global caches,
 * blocks and an optional global string. LoadProgram keeps one instance per program name in a
 * static dictionary of weak references, guarded by a lock. It parses again through Load when the
 * name is new or the earlier instance has been collected. Load(Stream) reads the root element's
 * version attribute and passes the reader to Loader000 (no version) or Loader100 ("1.0"). Each
 * loader walks the document in a fixed element order and creates copies of itself for each block
 * and for each upload or download section, so entries those sections add never reach the parent
 * loader.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Ace;

using DL500.Config;

#region Loader Implementation

namespace DL500.Panel.Connection.Synchronization.Program {
    /// <summary>Synchronization program object.</summary>
    internal sealed class SyncProgram {
        /// <summary>Dictionary of loaded panel program.</summary>
        private static readonly IDictionary<string, WeakReference> cache
            = new Dictionary<string, WeakReference>();
        /// <summary>
        /// Value of the root "global" attribute in version 1.0 documents; always null for programs
        /// read by Loader000.
        /// </summary>
        private readonly string global;
        /// <summary>
        /// Private copy of the caches passed to the constructor, so later changes to the caller's
        /// list do not reach the program.
        /// </summary>
        private readonly List<SyncCache> caches = new List<SyncCache>();
        private readonly List<SyncBlock> blocks = new List<SyncBlock>();

        /// <summary>
        /// Copies the given lists with AddRange instead of keeping references to them.
        /// </summary>
        internal SyncProgram(IList<SyncCache> caches, IList<SyncBlock> blocks, string global) {
            this.caches.AddRange(caches);
            this.blocks.AddRange(blocks);
            this.global = global;
        }

        /// <summary>
        /// AsReadOnly returns a wrapper over the private list, so callers can read the entries but
        /// cannot add or remove any.
        /// </summary>
        internal IList<SyncCache> Caches {
            get { return caches.AsReadOnly(); }
        }

        internal IList<SyncBlock> Blocks {
            get { return blocks.AsReadOnly(); }
        }

        internal string Global {
            get { return global; }
        }

        /// <summary>
        /// The whole lookup, and any parsing it triggers, runs under a lock on the static
        /// dictionary, so two threads asking for the same name cannot both load it at once. The
        /// weak references let an unused program be collected; it is then parsed again on the next
        /// request.
        /// </summary>
        internal static SyncProgram LoadProgram(string program) {
            lock(cache) {
                SyncProgram result = null;
                if(cache.ContainsKey(program)) {
                    WeakReference reference = cache[program];
                    result = reference.Target as SyncProgram;
                    // The collected target is replaced inside the existing WeakReference rather
                    // than by a new dictionary entry. A null result from Load (unknown version) is
                    // stored the same way, so the next call tries to load again.
                    if(result == null) reference.Target = result = Load(program);
                } else {
                    // First request for this name: the program is parsed and then registered. If
                    // Load throws, nothing is added.
                    cache.Add(program, new WeakReference(result = Load(program)));
                }
                return result;
            }
        }

        /// <summary>
        /// Whitespace, comments and processing instructions are dropped so that the loaders'
        /// LocalName checks see element nodes directly. After MoveToContent the reader is on the
        /// root element. A root without a version attribute uses the older format, "1.0" uses the
        /// newer one, and any other version makes the method return null.
        /// </summary>
        internal static SyncProgram Load(Stream stream) {
            var settings = new System.Xml.XmlReaderSettings();
            settings.IgnoreWhitespace = true;
            settings.IgnoreComments = true;
            settings.IgnoreProcessingInstructions = true;
            using(System.Xml.XmlReader reader = System.Xml.XmlReader.Create(stream, settings)) {
                reader.MoveToContent();
                switch(reader.GetAttribute("version")) {
                    case null: return new SyncProgram.Loader000().Parse(reader);
                    case "1.0": return new SyncProgram.Loader100().Parse(reader);
                    default: return null;
                }
            }
        }

        /// <summary>
        /// Opens the named program through LoaderStream and disposes the stream once parsing has
        /// finished.
        /// </summary>
        private static SyncProgram Load(string name) {
            using(Stream stream = new LoaderStream(name)) {
                return Load(stream);
            }
        }

        /// <summary>Parsing state.</summary>
        private class Loader000 {
            /// <summary>
            /// Cache variables, keyed by the item's name attribute. The "cache" value form looks
            /// them up here, and an unknown key throws KeyNotFoundException.
            /// </summary>
            private readonly Dictionary<string, SyncVariable> variables
                = new Dictionary<string, SyncVariable>();
            /// <summary>
            /// Upload requests, keyed by CreateMessageName(name, subindex), so two requests with
            /// the same name but different subindexes are both kept.
            /// </summary>
            private readonly Dictionary<string, SyncMessage> requests
                = new Dictionary<string, SyncMessage>();
            /// <summary>
            /// Flags that decide which value forms ReadValue and ReadParameter accept. ReadUpload
            /// and ReadDownload set them on the copy of the loader they run on.
            /// </summary>
            private bool indexAllowed;
            private bool propertiesAllowed;
            private bool queryAllowed;

            internal Loader000() {
            }

            /// <summary>
            /// The copy gets the variables and the index and query flags. Its request dictionary
            /// and propertiesAllowed flag start empty or false. New entries stay in the copy, so
            /// requests registered while reading an upload are not visible to the download copy of
            /// the same block.
            /// </summary>
            private Loader000(Loader000 loader) {
                foreach(var item in loader.variables) variables.Add(item.Key, item.Value);
                indexAllowed = loader.indexAllowed;
                queryAllowed = loader.queryAllowed;
            }

            /// <summary>Parse synchronization program from XML document using specified loader.</summary>
            /// <param name="reader">XML reader.</param>
            internal SyncProgram Parse(System.Xml.XmlReader reader) {
                // Each block is read by a fresh copy of this loader, so variables declared in one
                // block's cache are not visible in later blocks. Programs in this format have no
                // global caches and no global string.
                reader.MoveToContent();
                reader.ReadStartElement("synchronization");
                var blocks = new List<SyncBlock>();
                while("block".Equals(reader.LocalName)) {
                    var block = new SyncProgram.Loader000(this).ReadBlock(reader);
                    blocks.Add(block);
                }
                return new SyncProgram(new SyncCache[0], blocks, null);
            }

            /// <summary>
            /// A missing or unrecognised type gives SyncDataType.None instead of an exception.
            /// </summary>
            private static SyncDataType ParseDataType(string type) {
                switch(type) {
                    case "bit": return SyncDataType.Bit;
                    case "int": return SyncDataType.Int;
                    case "text": return SyncDataType.Text;
                    default: return SyncDataType.None;
                }
            }

            /// <summary>
            /// Used as the condition delegate when an update has a "when" attribute but no "value".
            /// The property's declared type picks the test: a bool is taken as is, text counts as
            /// true when it is not the empty string, and any other type is read as an int that must
            /// be nonzero. For example, an int property holding 0 gives false.
            /// </summary>
            private static bool PropertyConditionWhen(IMessage response, string property) {
                switch(response.Info.Properties[property].Attributes["type"]) {
                    case "bool": return (bool)response.GetProperty(property, 0, typeof(bool));
                    case "text": return !String.Empty.Equals(response.GetProperty(property, 0, typeof(string)));
                    default: return 0 != (int)response.GetProperty(property, 0, typeof(int));
                }
            }

            /// <summary>
            /// Joins the name and subindex with a line break, so "OUT" with subindex "2" becomes
            /// "OUT", newline, "2". Without a subindex the name is used alone. The same key is
            /// built when requests are registered and when they are looked up.
            /// </summary>
            private static string CreateMessageName(string name, string subindex) {
                return subindex == null ? name : new System.Text.StringBuilder(name).AppendLine().Append(subindex).ToString();
            }

            /// <summary>
            /// The type, min and max attributes are required and parsed with the invariant culture;
            /// a missing one makes int.Parse throw. The optional cache element may hold any number
            /// of item children.
            /// </summary>
            private SyncBlock ReadBlock(System.Xml.XmlReader reader) {
                reader.MoveToContent();
                int type = int.Parse(reader.GetAttribute("type"), System.Globalization.CultureInfo.InvariantCulture);
                int min = int.Parse(reader.GetAttribute("min"), System.Globalization.CultureInfo.InvariantCulture);
                int max = int.Parse(reader.GetAttribute("max"), System.Globalization.CultureInfo.InvariantCulture);
                string test = reader.GetAttribute("test");
                string title = reader.GetAttribute("title");
                reader.ReadStartElement("block");
                List<SyncCache> caches = new List<SyncCache>();
                if("cache".Equals(reader.LocalName)) {
                    reader.ReadStartElement("cache");
                    while("item".Equals(reader.LocalName)) {
                        SyncCache cache = ReadCache(reader);
                        caches.Add(cache);
                    }
                    reader.ReadEndElement();
                }
                // The upload and the download are each read by a separate copy of the block
                // loader, so the flags and requests one of them sets do not affect the other.
                SyncUpload upload = new SyncProgram.Loader000(this).ReadUpload(reader);
                SyncDownload download = new SyncProgram.Loader000(this).ReadDownload(reader);
                reader.ReadEndElement();
                // This format has no shell attribute: block type 3 selects the Dgp shell, and
                // every other type selects none. No available or multidelete message names exist
                // here.
                return new SyncBlock(caches, type, min, max, test, title, type == 3 ? SyncShell.Dgp : SyncShell.None,
                    upload, download, null, null);
            }

            /// <summary>
            /// Turns the current element into a value and leaves the reader after it. "index" is
            /// only accepted while indexAllowed is set, and any unknown element name throws
            /// NotImplementedException.
            /// </summary>
            private SyncValue ReadValue(System.Xml.XmlReader reader) {
                switch(reader.LocalName) {
                    case "panel":
                        reader.Skip();
                        return SyncValue.Panel;
                    case "index":
                        if(!indexAllowed) throw new System.NotSupportedException();
                        // The optional multiplication and offset wrap Index in arithmetic. For
                        // multiplication="2" offset="5" the value is (Index * 2) + 5. With the
                        // defaults 1 and 0, Index is returned unwrapped.
                        int multiplication = int.Parse(reader.GetAttribute("multiplication") ?? "1");
                        int offset = int.Parse(reader.GetAttribute("offset") ?? "0");
                        SyncValue result = SyncValue.Index;
                        if(multiplication != 1) result = new SyncValue.ArithmeticFunction(SyncValue.ArithmeticFunction.Multiplication, result, new SyncValue.Const(multiplication));
                        if(offset != 0) result = new SyncValue.ArithmeticFunction(SyncValue.ArithmeticFunction.Addition, result, new SyncValue.Const(offset));
                        reader.Skip();
                        return result;
                    case "cache": {
                        // Refers to a variable declared earlier by ReadCache, always at offset 0,
                        // because this format declares one variable per cache item.
                        SyncVariable var = variables[reader.GetAttribute("key")];
                        reader.Skip();
                        return new SyncValue.Variable(var, new SyncValue.Const(0));
                    }
                    case "sql-bit": return ReadSubQuery(reader, SyncDataType.Bit);
                    case "sql-int": return ReadSubQuery(reader, SyncDataType.Int);
                    case "sql-text": return ReadSubQuery(reader, SyncDataType.Text);
                    case "bit": return ReadParameter(reader, SyncDataType.Bit);
                    case "int": return ReadParameter(reader, SyncDataType.Int);
                    case "text": return ReadParameter(reader, SyncDataType.Text);
                    default: throw new NotImplementedException();
                }
            }

            /// <summary>
            /// With a request name the lookup uses the combined name/subindex key and throws if no
            /// such request exists. Without one it takes whichever request the dictionary
            /// enumerates first.
            /// </summary>
            private SyncMessage GetRequestMessage(string request, string subindex) {
                if(request != null) {
                    string name = CreateMessageName(request, subindex);
                    return requests[name];
                } else {
                    using(var it = requests.Values.GetEnumerator()) {
                        it.MoveNext();
                        return it.Current;
                    }
                }
            }

            /// <summary>
            /// Upload update commands set propertiesAllowed and read a property of a request
            /// response. Download messages set queryAllowed and read a column by name. If both
            /// flags are set, the Select assignment runs last and wins. If neither is set, the
            /// parameter value is null.
            /// </summary>
            private SyncValue ReadParameter(System.Xml.XmlReader reader, SyncDataType type) {
                SyncValue result = null;
                if(propertiesAllowed) {
                    SyncMessage message = GetRequestMessage(reader.GetAttribute("request"), reader.GetAttribute("subindex"));
                    string name = reader.GetAttribute("property");
                    result = new SyncValue.Property(type, message, name);
                }
                if(queryAllowed) {
                    string columnName = reader.GetAttribute("name");
                    result = new SyncValue.Select(type, columnName);
                }
                reader.Skip();
                return result;
            }

            /// <summary>
            /// Steps into the sql-bit, sql-int or sql-text element, reads the nested command, and
            /// closes the element, so the subquery result has the requested type.
            /// </summary>
            private SyncValue.Query ReadSubQuery(System.Xml.XmlReader reader, SyncDataType type) {
                reader.ReadStartElement();
                SyncCommand command = ReadCommand(reader);
                reader.ReadEndElement();
                return new SyncValue.Query(type, command);
            }

            /// <summary>
            /// The element order is fixed: requests, then deletes, then updates. Each request is
            /// registered before the deletes and updates are read, so their conditions and
            /// properties can refer back to it. A repeated name/subindex pair makes Dictionary.Add
            /// throw.
            /// </summary>
            private SyncUpload ReadUpload(System.Xml.XmlReader reader) {
                indexAllowed = true;
                reader.MoveToContent();
                reader.ReadStartElement("upload");
                var messages = new List<SyncMessage>();
                while("request".Equals(reader.LocalName)) {
                    string name = CreateMessageName(reader.GetAttribute("name"), reader.GetAttribute("subindex"));
                    SyncMessage value = ReadRequest(reader);
                    requests.Add(name, value);
                    messages.Add(value);
                }
                var deleteCommands = new List<SyncCommand>();
                while("delete".Equals(reader.LocalName)) {
                    reader.ReadStartElement("delete");
                    SyncCommand command = ReadCommand(reader);
                    deleteCommands.Add(command);
                    reader.ReadEndElement();
                }
                // Set only now, so property parameters are rejected while the delete commands are
                // read and accepted in update commands.
                propertiesAllowed = true;
                var queryCommands = new List<SyncCommand2>();
                while("update".Equals(reader.LocalName)) {
                    // The condition attributes are read before ReadStartElement, because the
                    // reader exposes the update element's attributes only while it sits on the
                    // start tag.
                    SyncValue when = ReadUploadCondition(reader);
                    reader.ReadStartElement("update");
                    SyncCommand2 command = ReadCommand2(reader, when);
                    queryCommands.Add(command);
                    reader.ReadEndElement();
                }
                reader.ReadEndElement();
                // Caches are not part of an upload in this format, so the list is always empty.
                return new SyncUpload(new SyncCache[0], messages, deleteCommands, queryCommands);
            }

            /// <summary>
            /// A numeric index attribute becomes a match condition: index="3" gives Index == 3. A
            /// non-numeric one names a property that receives the index: index="slot" passes Index
            /// as parameter "slot". Without the attribute the request always applies. A subindex is
            /// sent as a constant string in the property named by the "property" attribute.
            /// </summary>
            private SyncMessage ReadRequest(System.Xml.XmlReader reader) {
                string name = reader.GetAttribute("name");
                string indexValue = reader.GetAttribute("index");
                string subindex = reader.GetAttribute("subindex");
                string prop = reader.GetAttribute("property");
                SyncValue index = SyncValue.Always;
                var parameters = new List<SyncParameter>();
                if(indexValue != null) {
                    int offset;
                    if(int.TryParse(indexValue, out offset)) {
                        index = new SyncValue.Relation(SyncValue.Index, new SyncValue.Const(offset), SyncValue.Relation.Same);
                    } else {
                        parameters.Add(new SyncParameter(indexValue, SyncValue.Index));
                    }
                }
                if(subindex != null) parameters.Add(new SyncParameter(prop, new SyncValue.Const(subindex)));
                reader.Skip();
                return new SyncMessage(name, index, parameters);
            }

            /// <summary>
            /// The prepare command comes first and is required. queryAllowed is set after it, so
            /// column selects are accepted only in the delete and update messages that follow.
            /// Caches are not part of a download here, so that list stays empty.
            /// </summary>
            private SyncDownload ReadDownload(System.Xml.XmlReader reader) {
                indexAllowed = true;
                reader.MoveToContent();
                reader.ReadStartElement("download");
                var caches = new List<SyncCache>();
                reader.ReadStartElement("prepare");
                SyncCommand prepare = ReadCommand(reader);
                reader.ReadEndElement();
                queryAllowed = true;
                List<SyncMessage> deleteMessages = new List<SyncMessage>();
                while("delete".Equals(reader.LocalName)) {
                    // Each message is read by a fresh copy so reading one message cannot change
                    // the loader state used for the next.
                    SyncMessage message = new SyncProgram.Loader000(this).ReadMessage(reader);
                    deleteMessages.Add(message);
                }
                List<SyncMessage> updateMessages = new List<SyncMessage>();
                while("update".Equals(reader.LocalName)) {
                    SyncMessage message = new SyncProgram.Loader000(this).ReadMessage(reader);
                    updateMessages.Add(message);
                }
                reader.ReadEndElement();
                return new SyncDownload(caches, prepare, deleteMessages, updateMessages);
            }

            /// <summary>
            /// Builds the condition and parameters the same way as ReadRequest, and optionally adds
            /// a column test. With index="2" if="kind" value="1" the condition is (Index == 2) And
            /// (column kind == 1). Child elements become further parameters, each named by its own
            /// "property" attribute.
            /// </summary>
            private SyncMessage ReadMessage(System.Xml.XmlReader reader) {
                string name = reader.GetAttribute("name");
                string indexValue = reader.GetAttribute("index");
                string subindex = reader.GetAttribute("subindex");
                string prop = reader.GetAttribute("property");
                string selectField = reader.GetAttribute("if");
                string selectValue = reader.GetAttribute("value");
                SyncValue index = SyncValue.Always;
                var parameters = new List<SyncParameter>();
                if(indexValue != null) {
                    int offset;
                    if(int.TryParse(indexValue, out offset)) {
                        index = new SyncValue.Relation(SyncValue.Index, new SyncValue.Const(offset), SyncValue.Relation.Same);
                    } else {
                        parameters.Add(new SyncParameter(indexValue, SyncValue.Index));
                    }
                }
                if(selectField != null) {
                    // A column test needs a numeric "value"; a missing or non-numeric value makes
                    // int.Parse throw.
                    int offset = int.Parse(selectValue);
                    SyncValue relation = new SyncValue.Relation(new SyncValue.Select(SyncDataType.Int, selectField), new SyncValue.Const(offset), SyncValue.Relation.Same);
                    // Reference comparison with the shared Always value: only a condition taken
                    // from the index attribute is combined with And; otherwise the column test
                    // becomes the whole condition.
                    if(index != SyncValue.Always)
                        index = new SyncValue.LogicFunction(SyncValue.LogicFunction.And, index, relation);
                    else
                        index = relation;
                }
                if(subindex != null) parameters.Add(new SyncParameter(prop, new SyncValue.Const(subindex)));
                // An empty message element has no child parameters and is skipped whole. Otherwise
                // every child element up to the end tag is read as a parameter.
                if(!reader.IsEmptyElement) {
                    reader.ReadStartElement();
                    while(reader.NodeType == System.Xml.XmlNodeType.Element) {
                        reader.MoveToContent();
                        string propertyName = reader.GetAttribute("property");
                        SyncValue parameterValue = ReadValue(reader);
                        SyncParameter param = new SyncParameter(propertyName, parameterValue);
                        parameters.Add(param);
                    }
                    reader.ReadEndElement();
                } else {
                    reader.Skip();
                }
                return new SyncMessage(name, index, parameters);
            }

            /// <summary>
            /// Each item declares exactly one variable at offset 0 that reads the query result as
            /// the given type, with no column name. The variable is registered by name for later
            /// "cache" values, and a repeated name makes Dictionary.Add throw.
            /// </summary>
            private SyncCache ReadCache(System.Xml.XmlReader reader) {
                reader.MoveToContent();
                string name = reader.GetAttribute("name");
                SyncDataType type = ParseDataType(reader.GetAttribute("type"));
                reader.ReadStartElement("item");
                SyncCommand command = ReadCommand(reader);
                var values = new List<KeyValuePair<SyncVariable, SyncValue>>();
                SyncVariable variable = new SyncVariable(0, type);
                SyncValue read = new SyncValue.Select(type);
                variables.Add(name, variable);
                values.Add(new KeyValuePair<SyncVariable, SyncValue>(variable, read));
                reader.ReadEndElement();
                return new SyncCache(command, values);
            }

            /// <summary>
            /// The first element's text is the command text, and ReadElementString moves past that
            /// element. Every following sibling element is then a parameter until the reader
            /// reaches the parent's end tag.
            /// </summary>
            private SyncCommand ReadCommand(System.Xml.XmlReader reader) {
                reader.MoveToContent();
                string commandText = reader.ReadElementString();
                var parameters = new List<SyncParameter>();
                while(reader.NodeType == System.Xml.XmlNodeType.Element) {
                    reader.MoveToContent();
                    string name = reader.GetAttribute("name");
                    SyncValue value = ReadValue(reader);
                    SyncParameter param = new SyncParameter(name, value);
                    parameters.Add(param);
                }
                return new SyncCommand(commandText, parameters);
            }

            /// <summary>
            /// Any number of consecutive sql elements supply the statements, and the remaining
            /// sibling elements supply the parameters. The condition given by the caller is stored
            /// with them.
            /// </summary>
            private SyncCommand2 ReadCommand2(System.Xml.XmlReader reader, SyncValue when) {
                reader.MoveToContent();
                var queries = new List<string>();
                while("sql".Equals(reader.LocalName)) {
                    queries.Add(reader.ReadElementString());
                }
                var parameters = new List<SyncParameter>();
                while(reader.NodeType == System.Xml.XmlNodeType.Element) {
                    reader.MoveToContent();
                    string name = reader.GetAttribute("name");
                    SyncValue value = ReadValue(reader);
                    SyncParameter param = new SyncParameter(name, value);
                    parameters.Add(param);
                }
                return new SyncCommand2(queries, parameters, when);
            }

            /// <summary>
            /// "enabled" takes precedence over "when"; with neither attribute the result is null.
            /// With "when" alone, PropertyConditionWhen judges the property. "value" picks a fixed
            /// test, compares the response name with "response", and otherwise must be an integer.
            /// For example, when="state" value="4" means 4 == int property state.
            /// </summary>
            private SyncValue ReadUploadCondition(System.Xml.XmlReader reader) {
                string enabled = reader.GetAttribute("enabled");
                string equals = reader.GetAttribute("value");
                string test = reader.GetAttribute("when");
                string request = reader.GetAttribute("in");
                string subindex = reader.GetAttribute("subindex");
                if(enabled != null) {
                    SyncMessage message = GetRequestMessage(request, subindex);
                    return new SyncValue.PropertyCondition(SyncValue.PropertyCondition.Enabled, message, enabled);
                } else if(test != null) {
                    SyncMessage message = GetRequestMessage(request, subindex);
                    if(equals == null) return new SyncValue.PropertyCondition(PropertyConditionWhen, message, test);
                    switch(equals) {
                        case "null": return new SyncValue.PropertyCondition(SyncValue.PropertyCondition.Null, message, test);
                        case "!null": return new SyncValue.PropertyCondition(SyncValue.PropertyCondition.NotNull, message, test);
                        case "enabled": return new SyncValue.PropertyCondition(SyncValue.PropertyCondition.Enabled, message, test);
                        case "disabled": return new SyncValue.PropertyCondition(SyncValue.PropertyCondition.Disabled, message, test);
                        case "unknown": return new SyncValue.PropertyCondition(SyncValue.PropertyCondition.Unknown, message, test);
                        case "response": return new SyncValue.Relation(new SyncValue.Const(test), new SyncValue.ResponseName(message), SyncValue.Relation.Same);
                        default: return new SyncValue.Relation(new SyncValue.Const(int.Parse(equals)), new SyncValue.Property(SyncDataType.Int, message, test), SyncValue.Relation.Same);
                    }
                } else {
                    return null;
                }
            }
        }

        /// <summary>
        /// Parser for version "1.0" documents. Named SQL templates and global caches are declared
        /// first, and values are written as nested elements, so conditions and expressions can be
        /// combined freely.
        /// </summary>
        private class Loader100 {
            /// <summary>
            /// SQL templates, keyed by their name attribute. A query element with no content refers
            /// to one of them by name.
            /// </summary>
            private readonly Dictionary<string, SyncSqlTemplate> templates
                = new Dictionary<string, SyncSqlTemplate>();
            /// <summary>
            /// Cache variables declared so far, keyed by name, each carrying the offset it was
            /// declared with.
            /// </summary>
            private readonly Dictionary<string, SyncVariable> variables
                = new Dictionary<string, SyncVariable>();
            /// <summary>
            /// Upload messages registered by id, used by the property, test-property and
            /// response-name values. Copies do not inherit it.
            /// </summary>
            private readonly Dictionary<string, SyncMessage> requests
                = new Dictionary<string, SyncMessage>();
            /// <summary>
            /// indexAllowed is set only while an upload or download is read. dataReaderActive is
            /// set only while download update messages are read; it allows column selects and
            /// forbids nested queries.
            /// </summary>
            private bool indexAllowed;
            private bool dataReaderActive;

            internal Loader100() {
            }

            /// <summary>
            /// The copy gets the templates, variables and both flags, but an empty request
            /// dictionary. Additions made by the copy do not reach this loader.
            /// </summary>
            private Loader100(Loader100 loader) {
                foreach(var item in loader.templates) templates.Add(item.Key, item.Value);
                foreach(var item in loader.variables) variables.Add(item.Key, item.Value);
                indexAllowed = loader.indexAllowed;
                dataReaderActive = loader.dataReaderActive;
            }

            /// <summary>Parse synchronization program from XML document using specified loader.</summary>
            /// <param name="reader">XML reader.</param>
            internal SyncProgram Parse(System.Xml.XmlReader reader) {
                // Load has already moved the reader to the root, so the global attribute can be
                // read before the root is consumed. The children must come in order: templates,
                // then global caches, then blocks.
                string global = reader.GetAttribute("global");
                reader.MoveToContent();
                reader.ReadStartElement("synchronization");
                while ("sql-template".Equals(reader.LocalName)) {
                    string name = reader.GetAttribute("name");
                    SyncSqlTemplate template = ReadTemplate(reader);
                    templates.Add(name, template);
                }
                var caches = new List<SyncCache>();
                while ("cache".Equals(reader.LocalName)) {
                    var cache = ReadCache(reader);
                    caches.Add(cache);
                }
                var blocks = new List<SyncBlock>();
                while("block".Equals(reader.LocalName)) {
                    // Each block is read by a fresh copy, so the variables declared in its caches
                    // are not visible in later blocks. Global cache variables are copied into
                    // every block.
                    var block = new SyncProgram.Loader100(this).ReadBlock(reader);
                    blocks.Add(block);
                }
                reader.ReadEndElement();
                return new SyncProgram(caches, blocks, global);
            }

            /// <summary>
            /// A missing or unrecognised type gives SyncDataType.None, which the const form does
            /// not accept.
            /// </summary>
            private static SyncDataType ParseDataType(string type) {
                switch(type) {
                    case "bit": return SyncDataType.Bit;
                    case "int": return SyncDataType.Int;
                    case "text": return SyncDataType.Text;
                    default: return SyncDataType.None;
                }
            }

            private static SyncValue ReadValuePanel(System.Xml.XmlReader reader) {
                reader.Skip();
                return SyncValue.Panel;
            }

            /// <summary>
            /// The type attribute decides how the element text is read. An empty text element gives
            /// the empty string, and any other type throws NotSupportedException.
            /// </summary>
            private static SyncValue ReadValueConst(System.Xml.XmlReader reader) {
                string type = reader.GetAttribute("type");
                switch(type) {
                    case "bit": return new SyncValue.Const(reader.ReadElementContentAsBoolean());
                    case "int": return new SyncValue.Const(reader.ReadElementContentAsInt());
                    case "text": if(reader.IsEmptyElement) {
                        reader.Skip();
                        return new SyncValue.Const(String.Empty);
                    } else {
                        return new SyncValue.Const(reader.ReadElementContentAsString());
                    }
                    default: throw new NotSupportedException();
                }
            }

            /// <summary>
            /// Every value form is a single element, and each reader leaves the reader after that
            /// element. That lets relations, calculations, messages and parameters read their
            /// operands with consecutive ReadValue calls.
            /// </summary>
            private SyncValue ReadValue(System.Xml.XmlReader reader) {
                switch(reader.LocalName) {
                    case "always": return ReadValueAlways(reader);
                    case "const": return ReadValueConst(reader);
                    case "panel": return ReadValuePanel(reader);
                    case "index": return ReadValueIndex(reader);
                    case "select": return ReadValueSelect(reader);
                    case "query": return ReadValueQuery(reader);
                    case "var": return ReadValueVariable(reader);
                    case "property": return ReadValueProperty(reader);
                    case "relation": return ReadValueRelation(reader);
                    case "calculate": return ReadValueCalculate(reader);
                    case "response-name": return ReadValueResponseName(reader);
                    case "test-property": return ReadTestProperty(reader);
                    default: throw new NotImplementedException();
                }
            }

            private SyncValue ReadValueAlways(System.Xml.XmlReader reader) {
                reader.Skip();
                return SyncValue.Always;
            }

            /// <summary>
            /// Looks up the request by id, or takes the first one the dictionary enumerates when no
            /// id is given. The test attribute must name one of five fixed checks, and any other
            /// test throws NotSupportedException.
            /// </summary>
            private SyncValue ReadTestProperty(System.Xml.XmlReader reader) {
                reader.MoveToContent();
                string name = reader.GetAttribute("name");
                SyncMessage message = null;
                string id = reader.GetAttribute("id");
                if(id != null) {
                    message = requests[id];
                } else {
                    using(var it = requests.Values.GetEnumerator()) {
                        it.MoveNext();
                        message = it.Current;
                    }
                }
                string test = reader.GetAttribute("test");
                reader.Skip();
                switch(test) {
                    case "null": return new SyncValue.PropertyCondition(SyncValue.PropertyCondition.Null, message, name);
                    case "!null": return new SyncValue.PropertyCondition(SyncValue.PropertyCondition.NotNull, message, name);
                    case "enabled": return new SyncValue.PropertyCondition(SyncValue.PropertyCondition.Enabled, message, name);
                    case "disabled": return new SyncValue.PropertyCondition(SyncValue.PropertyCondition.Disabled, message, name);
                    case "unknown": return new SyncValue.PropertyCondition(SyncValue.PropertyCondition.Unknown, message, name);
                    default: throw new NotSupportedException();
                }
            }

            /// <summary>
            /// The id is read before Skip moves past the element. The resulting value refers to the
            /// response name of the chosen request.
            /// </summary>
            private SyncValue ReadValueResponseName(System.Xml.XmlReader reader) {
                reader.MoveToContent();
                SyncMessage message = null;
                string id = reader.GetAttribute("id");
                reader.Skip();
                if(id != null) {
                    message = requests[id];
                } else {
                    using(var it = requests.Values.GetEnumerator()) {
                        it.MoveNext();
                        message = it.Current;
                    }
                }
                return new SyncValue.ResponseName(message);
            }

            /// <summary>
            /// Column selects read the current download row, so they are only accepted while update
            /// messages are read.
            /// </summary>
            private SyncValue ReadValueSelect(System.Xml.XmlReader reader) {
                if(!dataReaderActive) throw new NotSupportedException();
                string name = reader.GetAttribute("name");
                SyncDataType type = ParseDataType(reader.GetAttribute("type"));
                reader.Skip();
                return new SyncValue.Select(type, name);
            }

            private SyncValue ReadValueIndex(System.Xml.XmlReader reader) {
                if(!indexAllowed) throw new NotSupportedException();
                reader.Skip();
                return SyncValue.Index;
            }

            /// <summary>
            /// An empty var element uses the offset the variable was declared with: for a cache var
            /// declared with offset="4", a bare var refers to Const(4). A nested value gives a
            /// computed offset instead. An unknown name throws KeyNotFoundException.
            /// </summary>
            private SyncValue ReadValueVariable(System.Xml.XmlReader reader) {
                reader.MoveToContent();
                string name = reader.GetAttribute("name");
                SyncValue offset;
                if(reader.IsEmptyElement) {
                    offset = new SyncValue.Const(variables[name].Offset);
                    reader.Skip();
                } else {
                    reader.ReadStartElement("var");
                    offset = ReadValue(reader);
                    reader.ReadEndElement();
                }
                return new SyncValue.Variable(variables[name], offset);
            }

            /// <summary>
            /// Nested queries are rejected while update messages are read, which is exactly when
            /// column selects are allowed. The query element itself is handed to ReadQuery.
            /// </summary>
            private SyncValue ReadValueQuery(System.Xml.XmlReader reader) {
                if(dataReaderActive) throw new NotSupportedException();
                SyncDataType type = ParseDataType(reader.GetAttribute("type"));
                SyncCommand command = ReadQuery(reader);
                return new SyncValue.Query(type, command);
            }

            /// <summary>
            /// Both operands are read before the operator is checked, so an unknown type throws
            /// only after the whole element has been consumed. Greater-or-equal is written "=&gt;",
            /// not "&gt;=".
            /// </summary>
            private SyncValue ReadValueRelation(System.Xml.XmlReader reader) {
                string type = reader.GetAttribute("type");
                reader.ReadStartElement("relation");
                SyncValue arg1 = ReadValue(reader);
                SyncValue arg2 = ReadValue(reader);
                reader.ReadEndElement();
                switch(type) {
                    case "==": return new SyncValue.Relation(arg1, arg2, SyncValue.Relation.Same);
                    case "!=": return new SyncValue.Relation(arg1, arg2, SyncValue.Relation.Different);
                    case "<": return new SyncValue.Relation(arg1, arg2, SyncValue.Relation.Less);
                    case ">": return new SyncValue.Relation(arg1, arg2, SyncValue.Relation.Greater);
                    case "<=": return new SyncValue.Relation(arg1, arg2, SyncValue.Relation.LessOrEqual);
                    case "=>": return new SyncValue.Relation(arg1, arg2, SyncValue.Relation.GreaterOrEqual);
                    default: throw new NotSupportedException();
                }
            }

            /// <summary>
            /// Arithmetic supports only + and *. The logic operators and, nand, or and nor use the
            /// same two-operand form.
            /// </summary>
            private SyncValue ReadValueCalculate(System.Xml.XmlReader reader) {
                string type = reader.GetAttribute("type");
                reader.ReadStartElement("calculate");
                SyncValue arg1 = ReadValue(reader);
                SyncValue arg2 = ReadValue(reader);
                reader.ReadEndElement();
                switch(type) {
                    case "+": return new SyncValue.ArithmeticFunction(SyncValue.ArithmeticFunction.Addition, arg1, arg2);
                    case "*": return new SyncValue.ArithmeticFunction(SyncValue.ArithmeticFunction.Multiplication, arg1, arg2);
                    case "and": return new SyncValue.LogicFunction(SyncValue.LogicFunction.And, arg1, arg2);
                    case "nand": return new SyncValue.LogicFunction(SyncValue.LogicFunction.NotAnd, arg1, arg2);
                    case "or": return new SyncValue.LogicFunction(SyncValue.LogicFunction.Or, arg1, arg2);
                    case "nor": return new SyncValue.LogicFunction(SyncValue.LogicFunction.NotOr, arg1, arg2);
                    default: throw new NotSupportedException();
                }
            }

            /// <summary>
            /// The property's data type comes from the optional type attribute; without it the type
            /// is None. The request is chosen by id, or the first enumerated one is used.
            /// </summary>
            private SyncValue ReadValueProperty(System.Xml.XmlReader reader) {
                reader.MoveToContent();
                string name = reader.GetAttribute("name");
                SyncMessage message = null;
                string id = reader.GetAttribute("id");
                if(id != null) {
                    message = requests[id];
                } else {
                    using(var it = requests.Values.GetEnumerator()) {
                        it.MoveNext();
                        message = it.Current;
                    }
                }
                string type = reader.GetAttribute("type");
                reader.Skip();
                return new SyncValue.Property(ParseDataType(type), message, name);
            }

            /// <summary>
            /// Unlike the older format, the shell comes from its own attribute, and a missing or
            /// unknown value selects none. The available and multidelete attributes hold message
            /// names and may be null.
            /// </summary>
            private SyncBlock ReadBlock(System.Xml.XmlReader reader) {
                reader.MoveToContent();
                int type = int.Parse(reader.GetAttribute("type"), System.Globalization.CultureInfo.InvariantCulture);
                int min = int.Parse(reader.GetAttribute("min"), System.Globalization.CultureInfo.InvariantCulture);
                int max = int.Parse(reader.GetAttribute("max"), System.Globalization.CultureInfo.InvariantCulture);
                string test = reader.GetAttribute("test");
                string title = reader.GetAttribute("title");
                var shell = SyncShell.None;
                switch(reader.GetAttribute("shell")) {
                    case "dgp": shell = SyncShell.Dgp; break;
                    case "ras": shell = SyncShell.Ras; break;
                    case "dialer": shell = SyncShell.Dialer; break;
                }
                string availableMessageName = reader.GetAttribute("available");
                string multideleteMessage = reader.GetAttribute("multidelete");
                reader.ReadStartElement("block");
                var caches = new List<SyncCache>();
                while("cache".Equals(reader.LocalName)) {
                    SyncCache cache = ReadCache(reader);
                    caches.Add(cache);
                }
                SyncUpload upload = new SyncProgram.Loader100(this).ReadUpload(reader);
                SyncDownload download = new SyncProgram.Loader100(this).ReadDownload(reader);
                reader.ReadEndElement();
                return new SyncBlock(caches, type, min, max, test, title, shell, upload, download, availableMessageName, multideleteMessage);
            }

            /// <summary>
            /// The finally block clears indexAllowed even if parsing throws. Upload messages are
            /// read with request=true, so they are registered by id for the conditions and
            /// properties that follow.
            /// </summary>
            private SyncUpload ReadUpload(System.Xml.XmlReader reader) {
                try {
                    indexAllowed = true;
                    reader.MoveToContent();
                    reader.ReadStartElement("upload");
                    List<SyncCache> caches = new List<SyncCache>();
                    while("cache".Equals(reader.LocalName)) {
                        SyncCache cache = ReadCache(reader);
                        caches.Add(cache);
                    }
                    List<SyncMessage> messages = new List<SyncMessage>();
                    while("message".Equals(reader.LocalName)) {
                        SyncMessage message = ReadMessage(reader, true);
                        messages.Add(message);
                    }
                    List<SyncCommand> deleteList = new List<SyncCommand>();
                    while("delete".Equals(reader.LocalName)) {
                        reader.ReadStartElement("delete");
                        // Each delete starts with a value element that is read and discarded
                        // before its query.
                        ReadValue(reader);
                        SyncCommand query = ReadQuery(reader);
                        reader.ReadEndElement();
                        deleteList.Add(query);
                    }
                    List<SyncCommand2> updateList = new List<SyncCommand2>();
                    while("update".Equals(reader.LocalName)) {
                        reader.ReadStartElement("update");
                        SyncCommand2 query = ReadQuery2(reader);
                        reader.ReadEndElement();
                        updateList.Add(query);
                    }
                    reader.ReadEndElement();
                    return new SyncUpload(caches, messages, deleteList, updateList);
                } finally {
                    indexAllowed = false;
                }
            }

            /// <summary>
            /// The prepare query follows the caches directly and is required. Delete messages are
            /// read before dataReaderActive is set and update messages after, so only updates may
            /// select columns. The finally block clears both flags whatever happens.
            /// </summary>
            private SyncDownload ReadDownload(System.Xml.XmlReader reader) {
                try {
                    indexAllowed = true;
                    reader.MoveToContent();
                    reader.ReadStartElement("download");
                    List<SyncCache> caches = new List<SyncCache>();
                    while("cache".Equals(reader.LocalName)) {
                        SyncCache cache = ReadCache(reader);
                        caches.Add(cache);
                    }
                    SyncCommand prepare = ReadQuery(reader);
                    List<SyncMessage> deleteMessages = new List<SyncMessage>();
                    while("delete".Equals(reader.LocalName)) {
                        SyncMessage message = new SyncProgram.Loader100(this).ReadMessage(reader, false);
                        deleteMessages.Add(message);
                    }
                    dataReaderActive = true;
                    List<SyncMessage> updateMessages = new List<SyncMessage>();
                    while("update".Equals(reader.LocalName)) {
                        SyncMessage message = new SyncProgram.Loader100(this).ReadMessage(reader, false);
                        updateMessages.Add(message);
                    }
                    reader.ReadEndElement();
                    return new SyncDownload(caches, prepare, deleteMessages, updateMessages);
                } finally {
                    indexAllowed = false;
                    dataReaderActive = false;
                }
            }

            /// <summary>
            /// The first child is the message's condition, followed by any number of let elements
            /// that set one property each. For request messages the id must be present and unique,
            /// or Dictionary.Add throws.
            /// </summary>
            private SyncMessage ReadMessage(System.Xml.XmlReader reader, bool request) {
                string id = request ? reader.GetAttribute("id") : null;
                string name = reader.GetAttribute("name");
                reader.ReadStartElement();
                SyncValue index = ReadValue(reader);
                List<SyncParameter> parameters = new List<SyncParameter>();
                while("let".Equals(reader.LocalName)) {
                    string propertyname = reader.GetAttribute("name");
                    reader.ReadStartElement("let");
                    SyncValue value = ReadValue(reader);
                    reader.ReadEndElement();
                    SyncParameter param = new SyncParameter(propertyname, value);
                    parameters.Add(param);
                }
                SyncMessage message = new SyncMessage(name, index, parameters);
                if(request) requests.Add(id, message);
                reader.ReadEndElement();
                return message;
            }

            /// <summary>
            /// A cache is one query followed by var elements. Each var needs name, type, source and
            /// offset attributes. For example, name="n" type="int" source="col" offset="2" declares
            /// an int variable at offset 2 filled from column col. The offset is required, and a
            /// repeated name throws.
            /// </summary>
            private SyncCache ReadCache(System.Xml.XmlReader reader) {
                reader.MoveToContent();
                reader.ReadStartElement("cache");
                SyncCommand command = ReadQuery(reader);
                var values = new List<KeyValuePair<SyncVariable, SyncValue>>();
                while("var".Equals(reader.LocalName)) {
                    reader.MoveToContent();
                    string name = reader.GetAttribute("name");
                    SyncDataType type = ParseDataType(reader.GetAttribute("type"));
                    string column = reader.GetAttribute("source");
                    int offset = int.Parse(reader.GetAttribute("offset"), System.Globalization.CultureInfo.InvariantCulture);
                    reader.Skip();
                    KeyValuePair<SyncVariable, SyncValue> entry = new KeyValuePair<SyncVariable, SyncValue>(
                        new SyncVariable(offset, type), new SyncValue.Select(type, column)
                    );
                    variables.Add(name, entry.Key);
                    values.Add(entry);
                }
                reader.ReadEndElement();
                return new SyncCache(command, values);
            }

            /// <summary>
            /// Any element name is accepted for the wrapper. The first child's text is the SQL
            /// text, and the param children that follow declare names and types. Only text
            /// parameters take a size, which defaults to 0.
            /// </summary>
            private SyncSqlTemplate ReadTemplate(System.Xml.XmlReader reader) {
                reader.MoveToContent();
                reader.ReadStartElement();
                string commandText = reader.ReadElementString();
                var parameters = new List<SyncParameterTemplate>();
                while("param".Equals(reader.LocalName) && reader.NodeType == System.Xml.XmlNodeType.Element) {
                    reader.MoveToContent();
                    string name = reader.GetAttribute("name");
                    SyncDataType type = ParseDataType(reader.GetAttribute("type"));
                    int size = type == SyncDataType.Text ? int.Parse(reader.GetAttribute("size") ?? "0") : 0;
                    reader.Skip();
                    SyncParameterTemplate param = new SyncParameterTemplate(name, type, size);
                    parameters.Add(param);
                }
                reader.ReadEndElement();
                return new SyncSqlTemplate(commandText, parameters);
            }

            /// <summary>
            /// An empty query element names a template, and an unknown name throws
            /// KeyNotFoundException. Otherwise the element's text is the SQL. Any param elements
            /// that follow supply values for either form.
            /// </summary>
            private SyncCommand ReadQuery(System.Xml.XmlReader reader) {
                reader.MoveToContent();
                SyncSqlTemplate template = null;
                string commandText = null;
                if(reader.IsEmptyElement) {
                    string name = reader.GetAttribute("name");
                    template = templates[name];
                    reader.Skip();
                } else {
                    commandText = reader.ReadElementString();
                }
                var parameters = new List<SyncParameter>();
                while("param".Equals(reader.LocalName) && reader.NodeType == System.Xml.XmlNodeType.Element) {
                    SyncParameter param = ReadQueryParameter(reader);
                    parameters.Add(param);
                }
                if(template == null)
                    return new SyncCommand(commandText, parameters);
                else
                    return new SyncCommand(template, parameters);
            }

            /// <summary>
            /// The first child is the condition for running the update. Then comes either one empty
            /// element naming a template, or a run of query elements each holding one statement,
            /// and finally the param elements.
            /// </summary>
            private SyncCommand2 ReadQuery2(System.Xml.XmlReader reader) {
                reader.MoveToContent();
                SyncValue when = ReadValue(reader);
                SyncSqlTemplate template = null;
                var queryList = new List<string>();
                if(reader.IsEmptyElement) {
                    string name = reader.GetAttribute("name");
                    template = templates[name];
                    reader.Skip();
                } else {
                    while("query".Equals(reader.LocalName)) {
                        string query = reader.ReadElementString();
                        queryList.Add(query);
                    }
                }
                var parameters = new List<SyncParameter>();
                while("param".Equals(reader.LocalName)) {
                    SyncParameter param = ReadQueryParameter(reader);
                    parameters.Add(param);
                }
                if(template == null)
                    return new SyncCommand2(queryList, parameters, when);
                else
                    return new SyncCommand2(template, parameters, when);
            }

            /// <summary>
            /// A param element holds exactly one value element, and its name attribute names the
            /// parameter.
            /// </summary>
            private SyncParameter ReadQueryParameter(System.Xml.XmlReader reader) {
                reader.MoveToContent();
                string name = reader.GetAttribute("name");
                reader.ReadStartElement("param");
                SyncValue value = ReadValue(reader);
                reader.ReadEndElement();
                return new SyncParameter(name, value);
            }
        }
    }
}
#endregion
