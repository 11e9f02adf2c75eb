/*
 * Loads an XML file into a DOM and prepares a namespace manager so subclasses can run XPath
 * queries with the ats prefix. The constructor sets every field in one step. Any failure is shown
 * in a message box and then rethrown, so no partly built parser is returned.
 */
using System.Xml;
using System;
using System.Windows.Forms;
using DL500.Config;

namespace DL500GUI
{
    internal class XmlBaseParser
    {
        protected const string VER_SECTION = "atsdbver";     
        protected const string ATS_NAME_SPACE = "ats";
        
        protected XmlDocument mXmlDoc;
        protected XmlElement mXmlRoot;
        protected string mFilePath;
        protected System.Xml.XmlNamespaceManager mNsmgr;
        protected string mNameSpace;

        /// <summary>
        /// Errors while loading are shown to the user and then rethrown to the caller.
        /// </summary>
        public XmlBaseParser(string filePath , string nameSpace)
        {
            try
            {
                LoaderStream stream = new LoaderStream(filePath);
                mFilePath = filePath;

                mXmlDoc = new XmlDocument();
                // With no resolver set, Load does not fetch external resources such as DTDs while
                // parsing.
                mXmlDoc.XmlResolver = null;
                mXmlDoc.Load(stream);
                mXmlRoot = mXmlDoc.DocumentElement;

                mNsmgr = new XmlNamespaceManager(mXmlDoc.NameTable);
                mNameSpace = nameSpace;
                // XPath queries written with the ats prefix only work once the prefix is
                // registered here; an undefined prefix makes SelectNodes throw.
                mNsmgr.AddNamespace(ATS_NAME_SPACE, mNameSpace);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
                throw;
            }
        }
        
    }
}
