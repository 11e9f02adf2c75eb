/*
 * Holds a menu node's state: an optional device key, filter and sort values, extra keys, SQL
 * strings, and its own and child templates.
 */
using System.Collections.Specialized;

namespace DL500GUI.Reflection
{
    class TMenuNodeData
    {
        public int? devKeyValue;
        public object filterParam;
        public int sortFieldValue;
        public ListDictionary extKeys;

        public string fillSQLFilter;
        public string fillReadKeySQL;

        public TNodeData menuTemplate;
        public TNodeData childMenuTemplate;
    }
}
