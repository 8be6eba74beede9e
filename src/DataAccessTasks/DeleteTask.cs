/*
 * Describes a DELETE against one table, filtered by Condition, which the constructor or Where
 * sets; Execute hands it to the shared performer, which builds and runs the statement.
 */
namespace ZenvaDor.DataAccessTasks
{
    public class DeleteTask : BaseTask
    {
        public DeleteTask(string baseTable, string filter) : base(baseTable)
        {
            condition = filter;
        }

        public string Condition
        {
            get { return condition; }
            set { condition = value; }
        }
        public void Where(string filterCondition)
        {
            condition = filterCondition;            
        }

        public void Execute()
        {
            Performer.Run(this);
        }

        private string condition = "";
    }
}
