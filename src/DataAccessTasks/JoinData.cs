/*
 * Holds one join for a query, which ScriptBuilder emits as "<JoinType> JOIN <TargetTable> ON
 * <Condition>", dropping the ON part when JoinType is exactly "CROSS".
 */
namespace ZenvaDor.DataAccessTasks
{
    public class JoinData
    {
        public JoinData (string joinType, string tableToJoin, string joinCondition)
        {
            jointype = joinType;
            targettable = tableToJoin;
            condition = joinCondition;
        }

        /// <summary>
        /// JoinType keeps its "INNER" default here, so this overload yields an inner join.
        /// </summary>
        public JoinData(string tableToJoin, string joinCondition)
        {
            targettable = tableToJoin;
            condition = joinCondition;
        }
        
        public string JoinType { get { return jointype; } set { jointype = value; } }
        public string TargetTable { get { return targettable; } set { targettable = value; } }
        public string Condition { get { return condition;} }

        private string jointype = "INNER";
        private string targettable = "";
        private string condition = "";
    }
}
