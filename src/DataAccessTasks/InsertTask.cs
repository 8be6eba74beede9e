namespace ZenvaDor.DataAccessTasks
{
    /// <summary>
    /// Class that define the behavior of the insert task
    /// </summary>
    public class InsertTask : FieldSetTask
    {
        /// <summary>
        /// gets or sets the new scope identity
        /// </summary>
        public decimal ScopeIdentity
        {
            get { return scopeidentity; }
            set { scopeidentity = value; }
        }
        /// <summary>
        /// Holds the new scope identity
        /// </summary>
        private decimal scopeidentity = 0;

        /// <summary>
        /// Public contructor
        /// </summary>
        public InsertTask(string baseTable) : base (baseTable)
        {
            
        }

        /// <summary>
        /// Sets a field value
        /// </summary>
        public void Set(string fieldName, object value)
        {
            // Setting a field a second time throws. UpdateTask.Set overwrites the value instead.
            Fields.Add(fieldName, new FieldValueData(fieldName, value));
        }

        /// <summary>
        /// Executes the insert task
        /// </summary>
        public decimal Execute()
        {
            // The performer writes ScopeIdentity during Run, so the value is read only after Run
            // returns. It stays 0 when no identity comes back.
            Performer.Run(this);
            return scopeidentity;
        }
    }
}
