using System;
using System.Data.SqlClient;
using ZenvaDor.Persistence.Properties;

namespace ZenvaDor.DataAccessTasks
{
    /// <summary>
    /// Base task definition
    /// </summary>
    public class BaseTask
    {
        /// <summary>
        /// Gets or sets the current transaction
        /// </summary>
        public PerformerTransaction CurrentTransaction
        {
            get { return currenttransaction; }
            set { currenttransaction = value; }
        }

        /// <summary>
        /// Gets the persistence task performer
        /// </summary>
        public DataTaskPerformer Performer { get { return GetDefaultPerformer(); } }

        /// <summary>
        /// Gets or sets a value representing the data model base table that this task is going to operate against
        /// </summary>
        public string BaseTable
        {
            get { return basetable; }
            set { basetable = value; }
        }
        /// <summary>
        /// Holds the transaction
        /// </summary>
        private PerformerTransaction currenttransaction = null;
        /// <summary>
        /// Holds the name of the table where to do the task
        /// </summary>
        private string basetable = "";
        /// <summary>
        /// Public contructor
        /// </summary>
        /// <param name="baseTable">the base table that this task is going to operate against</param>
        public BaseTask(string baseTable)
        {
            basetable = baseTable;
        }

        /// <summary>
        /// Loads the configured persistence performer
        /// </summary>
        private DataTaskPerformer GetDefaultPerformer()
        {
            // The performer is cached in a static field, so every task in the process shares the
            // first instance loaded, along with any connection it holds. Later setting changes are
            // not picked up.
            if (loadedperformer != null) return loadedperformer;
            // The assembly and class names are read from the application settings.
            // Activator.CreateInstance loads the type by name and needs a public parameterless
            // constructor.
            System.Runtime.Remoting.ObjectHandle performerhandle = Activator.CreateInstance(Settings.Default.ProviderAssembly, Settings.Default.ProviderClass);
            object performer = performerhandle.Unwrap();
            if (performer == null) throw new Exception("Assembly not found!");
            // The type is checked before caching, so a wrong setting throws on every access and is
            // never stored.
            if ((performer is DataTaskPerformer) == false) throw new Exception("Data type on setting file is not a data task performer");
            loadedperformer = performer as DataTaskPerformer;
            return loadedperformer;
        }
        /// <summary>
        /// Performer already loaded
        /// </summary>
        private static DataTaskPerformer loadedperformer = null;
    }
}
