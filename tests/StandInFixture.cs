using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using SqlServerStandIn;
using Xunit;
using ZenvaDor.DataAccessTasks;
using ZenvaDor.DataAccessTasks.SqlServer;

namespace ZenvaDor.Persistence.Tests
{
    /// <summary>
    /// Starts the SQL Server stand-in on the port of the connection string in testhost.dll.config
    /// </summary>
    public class StandInFixture
    {
        public StandInFixture()
        {
            string dataSource = new SqlConnectionStringBuilder(new SqlTaskPerformer().ConnectionString).DataSource;
            StandIn.Start(int.Parse(dataSource.Split(',')[1]), Path.Combine(AppContext.BaseDirectory, "schema.sql"));
        }

        public static DataTable Query(string table, string condition)
        {
            QueryTask query = new QueryTask(table);
            query.Where(condition);
            return query.Execute();
        }
    }

    /// <summary>
    /// The tests that share the stand-in and the library's one connection run one at a time
    /// </summary>
    [CollectionDefinition("StandIn")]
    public class StandInCollection : ICollectionFixture<StandInFixture>
    {
    }
}
