/*
 * Extends the base SQL command with a single Int32 parameter named @DGP. The parameter is created
 * once in the constructor and added to the command's parameter list. Its value can only be set,
 * through Dgp.
 */
using System.Data;
using System.Data.Common;

namespace DL500.Panel.Connection.Common
{
    internal abstract class DgpCommand : BaseSqlCommand
    {
        private readonly DbParameter dgp;

        internal DgpCommand(DbConnection connection)
            : base(connection)
        {
            dgp = Command.CreateParameter();
            dgp.ParameterName = "@DGP";
            dgp.DbType = DbType.Int32;
            Command.Parameters.Add(dgp);
        }

        internal int Dgp
        {
            set { dgp.Value = value; }
        }
    }
}
