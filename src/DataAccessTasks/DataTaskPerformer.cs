using System.Data;
using ZenvaDor.Persistence.Properties;

namespace ZenvaDor.DataAccessTasks
{
    /// <summary>
    /// Base and empty definition of what a persistence task performer is supposed to do,
    /// each specific provider should create a concrete class that implements these method /
    /// and properties to actually perform the action
    /// </summary>
    public abstract class DataTaskPerformer
    {
        /// <summary>
        /// Creates the new connection
        /// </summary>
        public abstract void Connect();

        /// <summary>
        /// The script builder
        /// </summary>
        public abstract ScriptBuilder ScriptBuilder { get; }

        /// <summary>
        /// Performes the specified task and returns the result(If any)
        /// </summary>
        public abstract DataTable Run(BaseTask task);

        /// <summary>
        /// Tasks that carry the returned transaction in CurrentTransaction are run inside it by the
        /// concrete performer.
        /// </summary>
        public abstract PerformerTransaction CreateTransaction();
                
        /// <summary>
        /// Delegates to the script builder, so literals formatted here match the ones in generated
        /// scripts.
        /// </summary>
        public string FormatValue(object obj)
        {
            return ScriptBuilder.FormatValue(obj);
        }

        /// <summary>
        /// Read from the application settings on each access, so every performer uses the same
        /// connection string.
        /// </summary>
        public string ConnectionString
        {
            get
            {
                return Settings.Default.ConnectionString;
            }
        }

    }
}
