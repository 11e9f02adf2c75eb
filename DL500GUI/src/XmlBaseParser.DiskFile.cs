/*
 * Loads an XML file into a document and keeps its root element and a namespace manager, so derived
 * parsers can run XPath queries that use the "ats" prefix.
 */
using System.Xml;

namespace DL500GUI
{
    /// <summary>
    /// base class parser methods between xml parsers
    /// </summary>
    abstract class XmlBaseParser
    {
        #region Protected data members

        protected XmlDocument mXmlDoc;
        protected XmlElement mXmlRoot;
        protected XmlNamespaceManager mNsmgr;

        #endregion

        #region Consts definitions

        private const string ATS_NS = "ats";

        #endregion

        #region Public methods

        /// <summary>
        /// constructor
        /// </summary>
        public XmlBaseParser(string FilePath, string NameSpace)
        {
            mXmlDoc = new XmlDocument();
            // With no resolver set, Load does not fetch external entities or DTDs that the file
            // references.
            mXmlDoc.XmlResolver = null;
            mXmlDoc.Load(FilePath);

            mXmlRoot = mXmlDoc.DocumentElement;

            mNsmgr = new XmlNamespaceManager(mXmlDoc.NameTable);
            mNsmgr.AddNamespace(ATS_NS, NameSpace);
        }        

        #endregion
    }
}
