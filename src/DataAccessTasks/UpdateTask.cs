/*
 * Describes an UPDATE of one table: Set collects column values, Where sets the filter, and Execute
 * passes the task to the shared performer.
 */
namespace ZenvaDor.DataAccessTasks
{
    public class UpdateTask : FieldSetTask
    {
        public string Condition
        {
            get { return condition; }
            set { condition = value; }
        }

        public UpdateTask(string baseTable) : base(baseTable)
        {

        }
        /// <summary>
        /// Setting a field again replaces its value, unlike InsertTask.Set, whose Dictionary.Add
        /// throws on a duplicate name.
        /// </summary>
        public void Set(string fieldName, object value)
        {
            if( Fields.ContainsKey(fieldName) == false )
                Fields.Add(fieldName, new FieldValueData(fieldName, value));
            else
                (Fields[fieldName] as FieldValueData).Value = value;
        }
        public void Execute()
        {
            Performer.Run(this);
        }
        public void Where(string filterCondition)
        {
            condition = filterCondition;            
        }

        private string condition = "";
    }
}
