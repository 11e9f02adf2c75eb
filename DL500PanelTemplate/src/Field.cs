/*
 * Base for named fields that subclasses write from a DbDataReader at an index to XML, and read
 * back from XML.
 */
using System.Xml;
using System.Data.Common;

namespace DL500.Panel.Template
{
    abstract class Field
    {
        string name;
        internal abstract void Write(DbDataReader reader, XmlWriter writer, int index);
        internal abstract object Read(XmlReader reader);
        protected Field(string name)
        {
            this.name = name;
        }
        internal string Name
        {
            get { return name; }
        }
        /// <summary>
        /// Null here means no join is needed; subclasses may override this to return a Record.
        /// </summary>
        internal virtual Record NeedJoin()
        {
            return null;
        }
    }
}
