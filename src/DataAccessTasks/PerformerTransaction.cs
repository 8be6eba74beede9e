/*
 * Provider-neutral transaction that tasks carry; each provider subclass wraps its own.
 */
using System.Data.SqlClient;

namespace ZenvaDor.DataAccessTasks
{
    public abstract class PerformerTransaction
    {
        public abstract void Commit();
        public abstract void Rollback();     
    }
}
