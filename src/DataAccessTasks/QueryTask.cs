/*
 * Collects the parts of a SELECT against one base table: chosen fields with optional aliases, an
 * ordered list of joins and a single filter condition. Performer.Run receives the whole task and
 * returns the rows as a DataTable. Select, the join methods and Where can be called in any order.
 * Nothing runs until Execute.
 */
namespace ZenvaDor.DataAccessTasks
{
    using System.Data;
	using System.Collections.Generic;

    public class QueryTask : FieldSetTask
    {
        // ATTRIBUTES
        private string condition = "";
        private List<JoinData> joins = new List<JoinData>();

        #region Accessors
        public List<JoinData> Joins
        {
            get { return joins; }
            set { joins = value; }
        }
        public string Condition
        {
            get { return condition; }
            set { condition = value; }
        }
        #endregion
        
        // CONSTRUCTOR
        public QueryTask(string baseTable) : base(baseTable) {}
        
        // METHODS
        public void Select(string fieldName, string fieldAlias)
        {
            // The field is keyed by its column name, not by the alias.
            this.Fields.Add(fieldName, new FieldData(fieldName, fieldAlias));
        }

        /// <summary>
        /// A call with exactly two strings, such as Select("Id", "Name"), binds to the alias
        /// overload instead, so Name becomes the alias of Id. Each name passed here gets an empty
        /// alias.
        /// </summary>
        public void Select(params string[] fields)
        {
            foreach (string field in fields)
                this.Fields.Add(field, new FieldData(field, ""));
        }

        public void InnerJoin(string tableName, string joinCondition)
        {
            // Joins keep the order of the calls. This one uses the two-argument JoinData
            // constructor, unlike the typed joins below, which pass a join kind.
            joins.Add(new JoinData(tableName, joinCondition));
        }

        public void LeftJoin(string tableName, string joinCondition)
        {
            joins.Add(new JoinData("LEFT", tableName, joinCondition));
        }

        public void RightJoin(string tableName, string joinCondition)
        {
            joins.Add(new JoinData("RIGHT", tableName, joinCondition));
        }
        
        public void OutterJoin(string tableName, string joinCondition)
        {
            joins.Add(new JoinData("FULL OUTER", tableName, joinCondition));
        }
        
        /// <summary>
        /// A cross join takes no ON clause, so the condition is not written.
        /// </summary>
        public void CrossJoin(string tableName, string joinCondition)
        {
            joins.Add(new JoinData("CROSS", tableName, joinCondition));
        }

        public void Where(string filterCondition)
        {
            // This replaces any earlier condition. Where("A = 1") followed by Where("B = 2")
            // leaves only B = 2.
            this.condition = filterCondition;
        }

        public DataTable Execute()
        {
            return Performer.Run(this);
        }
    }

    
}
