using System.Collections.Generic;

namespace ZenvaDor.DataAccessTasks
{
    /// <summary>
    /// Common class for all the data tasks that deals with individual
    /// fields from a table
    /// </summary>
    public class FieldSetTask : BaseTask
    {
        /// <summary>
        /// Gets or sets the list of fields names
        /// </summary>
        public Dictionary<string, FieldData> Fields
        {
            // Keyed by field name. Insert scripts use the keys as column names, in the same order
            // as the values.
            get { return fields; }
            set { fields = value; }
        }

        /// <summary>
        /// List of field names
        /// </summary>
        private Dictionary<string, FieldData> fields = new Dictionary<string,FieldData>();

        /// <summary>
        /// Public contructor
        /// </summary>
        public FieldSetTask(string baseTable) : base(baseTable)
        {
        }


        /// <summary>
        /// Adds a field to the field set
        /// </summary>
        protected void AddField(string fieldName, string alias)
        {
            // Dictionary.Add throws ArgumentException when the name is already present, so each
            // field can be added only once.
            Fields.Add(fieldName, new FieldData( fieldName, alias));
        }
        /// <summary>
        /// Adds a field and a value to the field set
        /// </summary>
        protected void AddFieldValue(string fieldName, object value)
        {
            // The entry is stored as FieldData. Insert and update scripts cast it back to
            // FieldValueData to read the value.
            FieldValueData valueData = new FieldValueData(fieldName,value);                               
            Fields.Add(fieldName, valueData);
        }
    }
}
