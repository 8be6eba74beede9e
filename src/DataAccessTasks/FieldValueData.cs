/*
 * Extends FieldData with the value that INSERT and UPDATE scripts write to the column; Alias stays
 * empty.
 */
namespace ZenvaDor.DataAccessTasks
{
    public class FieldValueData : FieldData
    {
        public FieldValueData(string fieldName, object fieldValue)
        {
            value = fieldValue;
            Name = fieldName;
        }

        public object Value
        {
            get { return value; }
            set { this.value = value; }
        }

        private object value = "";
    }
}
