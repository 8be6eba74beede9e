/*
 * Pairs a column name with an optional alias for a selected field; ScriptBuilder appends " AS
 * alias" only when Alias is not empty, and both default to empty.
 */
namespace ZenvaDor.DataAccessTasks
{
    public class FieldData
    {
        public FieldData()
        {

        }

        public FieldData(string fieldName, string fieldAlias)
        {
            name = fieldName;
            alias = fieldAlias;
        }


        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public string Alias
        {
            get { return alias; }
            set { alias = value; }
        }

        private string name = "";
        private string alias = "";
    }
}
