/*
 * Gives mapped objects their own persistence: the catalog's ObjectMapping supplies table, field,
 * foreign key and primary key data, and the methods turn it into Insert, Update, Delete and Query
 * tasks. The created flag picks INSERT or UPDATE when saving, and it is set after a successful
 * insert or a load. Save and Delete open a transaction on the shared performer and run the work
 * inside it, then commit, or roll back and rethrow on failure.
 */
using System;
using System.Collections.Generic;
using ZenvaDor.DataAccessTasks;
using System.Data;

namespace ZenvaDor.Persistence.PersistentObjects
{
    /// <summary>
    /// Base class for all the persistence capable classes
    /// </summary>
    public class PersistentObject
    {
        /// <summary>
        /// Flag if this object has been saved already
        /// </summary>
        [IgnoreMapping]
        public bool Created { get { return created; } }

        /// <summary>
        /// Children are saved first so their keys exist before this object's foreign key values are
        /// read. Foreign keys and fields both go through InsertTask.Set, so a name present in both
        /// throws ArgumentException.
        /// </summary>
        internal void CreateOnTransaction(PerformerTransaction trans, bool saveSubobjects)
        {
            ObjectMapping typemapping = PersistenceCatalog.GetTypeMapping(this.GetType());
            List<PersistentObject> childrennotified = typemapping.GetChildPersistentObjects(this);

            if (saveSubobjects)
                foreach (PersistentObject child in childrennotified)
                    child.SaveOnTransaction(trans, saveSubobjects);

            Dictionary<string, object> foraingkeys = typemapping.GetForaignKeyValues(this);
            InsertTask task = new InsertTask(typemapping.TargetTable);
            foreach (string fieldname in foraingkeys.Keys)
                task.Set(fieldname, foraingkeys[fieldname]);


            Dictionary<string, object> values = typemapping.GetFieldValues(this);            
            task.CurrentTransaction = trans;
            foreach (string fieldname in values.Keys)
                task.Set(fieldname, values[fieldname]);


            task.Execute();
            // The identity returned by the INSERT becomes the primary key, so a later save of the
            // same object updates that row.
            typemapping.SetPrimaryKeyValue(this, task.ScopeIdentity);
            created = true;
        }
        public void CheckData()
        {

        }

        /// <summary>
        /// Unlike the insert, UpdateTask.Set overwrites, so a field value wins over a foreign key
        /// of the same name.
        /// </summary>
        internal void UpdateOnTransaction(PerformerTransaction trans, bool saveSubobjects)
        {
            ObjectMapping typemapping = PersistenceCatalog.GetTypeMapping(this.GetType());
            List<PersistentObject> childrennotified = typemapping.GetChildPersistentObjects(this);

            if (saveSubobjects)                
                foreach (PersistentObject child in childrennotified)                
                    child.SaveOnTransaction(trans, saveSubobjects);
                

            Dictionary<string, object> foraingkeys = typemapping.GetForaignKeyValues(this);
            UpdateTask task = new UpdateTask(typemapping.TargetTable);
            foreach (string fieldname in foraingkeys.Keys)
                task.Set(fieldname, foraingkeys[fieldname]);


            Dictionary<string, object> values = typemapping.GetFieldValues(this);
            task.CurrentTransaction = trans;
            // Only null, primitive and string values are set; decimal, DateTime and Guid aren't
            // primitive types, so those columns keep their stored values.
            foreach (string fieldname in values.Keys)
                if (values[fieldname] == null || values[fieldname].GetType().IsPrimitive || values[fieldname]  is string)
                    task.Set(fieldname, values[fieldname]);
            
            // The filter from the mapping limits the update to this object's row.
            task.Where(typemapping.GetPrimaryKeysFilter(this));
            task.Execute();                        
        }
        internal void DeleteOnTransaction(PerformerTransaction trans, bool deleteSubobjects)
        {
            ObjectMapping typemapping = PersistenceCatalog.GetTypeMapping(this.GetType());
            // Removes only the row matched by the primary key filter.
            DeleteTask task = new DeleteTask(typemapping.TargetTable, typemapping.GetPrimaryKeysFilter(this));
            task.CurrentTransaction = trans;
            task.Execute();
        }

        /// <summary>
        /// Save this object and all its related objects
        /// </summary>
        public void Save(bool saveSubobjects)
        {
            CheckData();
            QueryTask dummy = new QueryTask("s");
            // The performer is the one cached by BaseTask, so the transaction lives on its shared
            // connection.
            PerformerTransaction trans = dummy.Performer.CreateTransaction();
            try
            {
                SaveOnTransaction(trans, saveSubobjects);
                trans.Commit();
            }
            catch (Exception ex)
            {
                trans.Rollback();
                throw ex;
            }
        }

        /// <summary>
        /// Save this object and all its related objects
        /// </summary>
        public void Save()
        {
            Save(true);
            created = true;
        }

        public void SaveOnTransaction(PerformerTransaction trans, bool saveSubobjects)
        {
            // INSERT for objects never created or loaded, UPDATE otherwise.
            if (created == false)
                CreateOnTransaction(trans, saveSubobjects);
            else
                UpdateOnTransaction(trans, saveSubobjects);
        }

        public void Load(object identifier)
        {
            Dictionary<string, object> values = ReflectionUtility.GetValueMappings(this);
            QueryTask qry = new QueryTask(PersistenceCatalog.GetTypeMapping(this.GetType()).TargetTable);
            // Builds "key = literal", e.g. key Id and identifier 5 give "Id = 5"; a string
            // identifier is quoted, with any quotes inside it doubled.
            qry.Where(ReflectionUtility.GetPrimaryKeyField(this) + " = " + qry.Performer.FormatValue(identifier));
            DataTable result = qry.Execute();
            // Throws when no row matches; otherwise only the first row fills the properties.
            if (result.Rows.Count == 0)
                throw new Exception("No information found to load for type '" + this.GetType().Name + "' with key '" + identifier.ToString() + "'.");

            ObjectMapping mapping = PersistenceCatalog.GetTypeMapping(this.GetType());            
            mapping.SetPropertyValues(this, result.Rows[0]);
            created = true;            
        }

        public void Delete()
        {
            Delete(false);
        }

        public void Delete(bool deleteSubobjects)
        {
            QueryTask dummy = new QueryTask("");
            PerformerTransaction trans = dummy.Performer.CreateTransaction();
            try
            {
                DeleteOnTransaction(trans, deleteSubobjects);
                trans.Commit();
            }
            catch
            {
                trans.Rollback();
                // The bare throw keeps the original stack trace after the rollback.
                throw;
            }
        }
        private bool created = false;
    }
}
