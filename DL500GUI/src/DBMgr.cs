/*
 * Static helpers that put a SQL string into the given command's CommandText and run it. GetArray
 * returns each row as an object array, GetSingleValuesArray returns only the first column of each
 * row, and ModifyData runs a non-query and returns its affected-row count. Each call overwrites
 * the command's previous text.
 */
using System.Data.Common;
using System.Collections;
using System.Collections.Generic;

namespace DL500GUI
{
    class DBMgr
    {
        /// <summary>
        /// The private constructor stops instances from being created, because every member is
        /// static.
        /// </summary>
        private DBMgr()
        {
        }

        public static List<object[]> GetArray(DbCommand dbComm, string aSql)
        {
            dbComm.CommandText = aSql;
            using (var reader = dbComm.ExecuteReader())
            {
                var list = new List<object[]>();
                while (reader.Read())
                {
                    // The array is sized from the reader's FieldCount so each row keeps all of its
                    // columns, and GetValues fills it in column order.
                    var values = new object[reader.FieldCount];
                    reader.GetValues(values);
                    list.Add(values);
                }

                // A query with no rows gives an empty list, not null.
                return list;
            }
        }

        public static ArrayList GetSingleValuesArray(DbCommand dbComm, string aSql)
        {
            dbComm.CommandText = aSql;

            using (var reader = dbComm.ExecuteReader())
            {
                var list = new ArrayList();
                while (reader.Read())
                    list.Add(reader[0]);

                return list;
            }
        }

        
        public static int ModifyData(DbCommand dbComm, string aSql)
        {
            // update
            dbComm.CommandText = aSql;
            return dbComm.ExecuteNonQuery();
        }
    }
}
