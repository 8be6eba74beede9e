/*
 * Executes tasks against SQL Server: Run dispatches on the task's type, and each handler opens the
 * connection if needed, asks ScriptBuilder for the statement and runs it. The connection belongs
 * to this instance, and since BaseTask caches one performer in a static field, every task and
 * transaction shares it. Only queries return a DataTable; writes return null from Run.
 */
using System;
using System.Data.SqlClient;
using System.Data;

namespace ZenvaDor.DataAccessTasks.SqlServer
{
    public class SqlTaskPerformer : DataTaskPerformer
    {        
        /// <summary>
        /// A new builder on each access; ScriptBuilder has no fields, so this costs only an
        /// allocation.
        /// </summary>
        public override ScriptBuilder ScriptBuilder
        {
            get { return new ScriptBuilder() ; }
        }
        public override void Connect()
        {
            // Creates the connection once and reopens it whenever it isn't open, so later calls
            // reuse it.
            if (currentconnection == null) currentconnection = new SqlConnection(ConnectionString);
            if (currentconnection.State != ConnectionState.Open)
                currentconnection.Open();
        }
        private DataTable RunQuery(QueryTask query)
        {
            Connect();  
            DataTable result = new DataTable();
            SqlDataAdapter adapter = new SqlDataAdapter(ScriptBuilder.GetScript(query) , currentconnection);
            adapter.Fill(result);
            return result;
        }

        private void RunUpdate(UpdateTask task)
        {
            Connect();
            string scripttext = ScriptBuilder.GetScript(task);
            SqlCommand cmd = null;
            // The SqlTransaction must be attached because SqlClient refuses commands on a
            // connection with a pending transaction unless they carry it; the cast requires a
            // SqlPerformerTransaction.
            if (task.CurrentTransaction != null)
                cmd = new SqlCommand(scripttext, currentconnection, (task.CurrentTransaction as SqlPerformerTransaction).SqlTransaction);
            else
                cmd = new SqlCommand(scripttext, currentconnection);
            cmd.ExecuteNonQuery();
        }

        private void RunDelete(DeleteTask task)
        {
            Connect();
            string scripttext = ScriptBuilder.GetScript(task);
            SqlCommand cmd = null;
            if (task.CurrentTransaction != null)
                cmd = new SqlCommand(scripttext, currentconnection, (task.CurrentTransaction as SqlPerformerTransaction).SqlTransaction);
            else
                cmd = new SqlCommand(scripttext, currentconnection);
            cmd.ExecuteNonQuery();
        }

        private void RunInsert(InsertTask task)
        {
            Connect();
            // SCOPE_IDENTITY in the same batch returns the identity made by this insert; SqlClient
            // gives it as decimal, or DBNull when the table has no identity column, which becomes
            // 0.
            string scripttext = ScriptBuilder.GetScript(task) + " SELECT SCOPE_IDENTITY() ";
            SqlCommand cmd = null;
            if (task.CurrentTransaction != null)
                cmd = new SqlCommand(scripttext, currentconnection, (task.CurrentTransaction as SqlPerformerTransaction).SqlTransaction);
            else
                cmd = new SqlCommand(scripttext, currentconnection);
            object scope = cmd.ExecuteScalar();
            task.ScopeIdentity = scope is decimal ? (decimal)scope : 0;            
        }

        public override PerformerTransaction CreateTransaction()
        {
            Connect();
            return new SqlPerformerTransaction(currentconnection.BeginTransaction());
        }

        public override DataTable Run(BaseTask task)
        {
            if (task is QueryTask)
                return RunQuery(task as QueryTask);
            else if (task is InsertTask)
                RunInsert(task as InsertTask);
            else if (task is UpdateTask)
                RunUpdate(task as UpdateTask);
            else if (task is DeleteTask)
                RunDelete(task as DeleteTask);
            else throw new Exception("Data access task type not supported");
            return null;
        }

        private SqlConnection currentconnection = null;
    }
}
