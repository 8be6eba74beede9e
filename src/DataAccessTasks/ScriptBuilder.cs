/*
 * Builds SQL text for the tasks by concatenation: FormatValue renders values as literals, and one
 * GetScript overload per task type assembles the statement from the task's table, fields, joins
 * and condition, with the condition copied in as given.
 */
using System;
using System.Globalization;

namespace ZenvaDor.DataAccessTasks
{
    public class ScriptBuilder
    {
        /// <summary>
        /// Checks run in order, so strings, dates, GUIDs and booleans are handled before nulls and
        /// numbers, and any other type becomes its quoted ToString; e.g. O'Neil gives 'O''Neil' and
        /// true gives 1.
        /// </summary>
        public virtual string FormatValue(object obj)
        {
            if (obj is string) return "'" + obj.ToString().Replace("'", "''") + "'";
            // Invariant culture and a fixed pattern keep dates independent of the machine locale.
            if (obj is DateTime) return "'" + ((DateTime)obj).ToString("yyyy-MM-ddTHH:mm:ss.fff", CultureInfo.InvariantCulture) + "'";
            if (obj is Guid) return "'" + obj.ToString() + "'";
            if (obj is bool) return ((bool)obj == true ? "1" : "0");
            if (obj == null) return " NULL ";            
            if (obj == DBNull.Value) return " NULL " ;
            if (obj is sbyte || obj is byte || obj is short || obj is ushort ||
                obj is int || obj is uint || obj is long || obj is ulong ||
                obj is float || obj is double || obj is decimal)
                return Convert.ToString(obj, CultureInfo.InvariantCulture);
            return "'" + obj.ToString().Replace("'", "''") + "'";
        }

        public string GetScript(QueryTask query)
        {
            string script = "SELECT ";
            // No fields means every column; with fields, the counter adds a comma after all but
            // the last, e.g. Id and Name aliased N give "SELECT  Id ,  Name AS N FROM T".
            if( query.Fields.Count == 0) script += " * ";
            int fieldcount = 0;
            foreach (FieldData f in query.Fields.Values)
            {
                script = script + " " + f.Name;
                if (f.Alias != string.Empty)
                    script += " AS " + f.Alias;
                if (fieldcount < query.Fields.Count - 1)
                    script += " , ";
                fieldcount++;
            }
            
            script = script + " FROM " + query.BaseTable ;
            foreach (JoinData join in query.Joins)
                script += " " + join.JoinType + " JOIN " + join.TargetTable + (join.JoinType == "CROSS" ? "" : " ON " + join.Condition);
            
            // An empty Condition leaves out the WHERE clause, so the query returns all rows.
            if(query.Condition != string.Empty)
                script = script + " WHERE " + query.Condition;

            return script;
        }
        public string GetScript(InsertTask task)
        {
            string script = "INSERT INTO " + task.BaseTable;
            script += " (";
            int secuence = 0;
            // Both passes enumerate the same unchanged dictionary, so column names and values line
            // up in the same order.
            foreach (string field in task.Fields.Keys)
            {
                script += field;
                if (secuence < task.Fields.Count - 1)
                    script += ",";
                secuence++;
            }
            script += ") VALUES (";
            secuence = 0;
            foreach (string field in task.Fields.Keys)
            {
                // Every field must be a FieldValueData; a plain FieldData makes the cast null and
                // the Value access throw.
                script += FormatValue((task.Fields[field] as FieldValueData).Value);
                if (secuence < task.Fields.Count -1)
                    script += ",";
                secuence++;
            }
            script += ")";
            return script;
        }

        public string GetScript(DeleteTask delete)
        {
            // WHERE is always added, so an empty Condition leaves a bare WHERE.
            string script = "DELETE " + delete.BaseTable + " WHERE " + delete.Condition;
            return script;
        }

        public string GetScript(UpdateTask update)
        {
            string script = "UPDATE " + update.BaseTable;
            script += " SET ";
            int fieldindex = 0;
            foreach(FieldData data in update.Fields.Values)
            {
                FieldValueData valuedata = data as FieldValueData;
                script += " "  + valuedata.Name + " = " + FormatValue(valuedata.Value);
                if (fieldindex < update.Fields.Count - 1)
                    script += ",";
                fieldindex++;
            }
            script = script + " WHERE " + update.Condition;
            return script;
        }
    }
}
