/*
 * Wraps a SqlTransaction so provider-neutral code can commit or roll back, while SqlTaskPerformer
 * reads the inner transaction through the internal property to attach it to commands.
 */
using System.Data.SqlClient;

namespace ZenvaDor.DataAccessTasks.SqlServer
{
    public class SqlPerformerTransaction : PerformerTransaction
    {
        internal SqlPerformerTransaction(SqlTransaction trans) { sqltransaction = trans; }
        internal SqlTransaction SqlTransaction { get { return sqltransaction; } }
        public override void Commit()
        {
            sqltransaction.Commit();
        }
        public override void Rollback()
        {
            sqltransaction.Rollback();
        }

        private SqlTransaction sqltransaction = null;
    }
}
