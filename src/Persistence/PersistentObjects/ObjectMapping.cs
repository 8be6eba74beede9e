/*
 * Maps one class to one table and uses reflection to move values between objects and database
 * rows. Each FieldMapping is stored twice, keyed by property name and by column name, so lookups
 * work both ways. AddMapping is the only writer and must run for every mapped property before the
 * readers are used. PersistenceCatalog builds these objects. The value methods then collect column
 * values for a write, build a primary-key filter, fill properties from a DataRow or write an
 * integer key back. Foreign-key properties hold other persistent objects, whose own mappings come
 * from PersistenceCatalog.
 */
namespace ZenvaDor.Persistence.PersistentObjects
{
	using System;
	using System.Collections.Generic;
	using ZenvaDor.DataAccessTasks;
	using System.Reflection;
	using System.Data;

	public class ObjectMapping
	{
		private string typename = "";
        private string targettable = "";
        private Dictionary<string, FieldMapping> propertymappings = new Dictionary<string, FieldMapping>();
        private Dictionary<string, FieldMapping> databasemappings = new Dictionary<string, FieldMapping>();


        internal string TypeName
        {
            get{return typename;}
            set{typename = value;}
        }
        internal string TargetTable
        {
            get { return targettable; }
            set { targettable = value; }
        }

        /// <summary>
        /// Load looks up by column name and returns the property name. Save looks up by property
        /// name and returns the column. A name that is not mapped throws KeyNotFoundException from
        /// the dictionary.
        /// </summary>
        internal string this[string source,  MappingDirectionTypes direction]
        {
            get 
            {
                if (direction == MappingDirectionTypes.LoadDirection)
                    return databasemappings[source].PropertyName;
                else if (direction == MappingDirectionTypes.SaveDirection)
                    return propertymappings[source].DatabaseField;
                else
                    throw new Exception("Source property or field name not found on persistence catalog.");
            }
        }

        internal void AddMapping(string propertyName, string databaseFieldName)
        {
            FieldMapping fMapping = new FieldMapping(propertyName, databaseFieldName);
            // A repeated property name or column name throws ArgumentException. A repeated column
            // is only detected after the property entry has already been stored.
            propertymappings.Add(fMapping.PropertyName, fMapping);
            databasemappings.Add(fMapping.DatabaseField, fMapping);
        }

        internal void AddMapping(string propertyName, string databaseFieldName, bool isPrimaryKey, bool nullsAllowed)
        {
            FieldMapping fMapping = new FieldMapping(propertyName, databaseFieldName, isPrimaryKey);
            fMapping.NullsAllowed = nullsAllowed;
            propertymappings.Add(fMapping.PropertyName, fMapping);
            databasemappings.Add(fMapping.DatabaseField, fMapping);
        }

        internal void AddMapping(string propertyName, string databaseFieldName, bool isPrimaryKey, bool nullsAllowed, bool isFk)
        {
            FieldMapping fMapping = new FieldMapping(propertyName, databaseFieldName, isPrimaryKey);
            fMapping.IsForaignKey = isFk;
            fMapping.NullsAllowed = nullsAllowed;
            propertymappings.Add(fMapping.PropertyName, fMapping);
            databasemappings.Add(fMapping.DatabaseField, fMapping);
        }

        /// <summary>
        /// Returns null for an unmapped property so callers can skip it. GetPropertyName below
        /// throws instead for an unknown column.
        /// </summary>
        internal string GetFieldName(string propertyName)
        {
            if (propertymappings.ContainsKey(propertyName))
                return propertymappings[propertyName].DatabaseField;
            else
                return null;
        }

        internal string GetPropertyName(string fielName)
        {
            return databasemappings[fielName].PropertyName;            
        }

        /// <summary>
        /// Builds column → value pairs for every mapped property except primary keys and ignored
        /// ones. A foreign-key property contributes the key of the object it references rather than
        /// the object itself. For example, a Customer property mapped to CustomerId, whose object
        /// has key 42, yields CustomerId → 42.
        /// </summary>
        internal Dictionary<string, object> GetFieldValues(object obj)
        {
            Dictionary<string, object> retValues = new Dictionary<string, object>();

            Type type = obj.GetType();
            
            PropertyInfo[] properties = type.GetProperties();
            
            foreach (PropertyInfo property in properties)
            {
                if (!ReflectionUtility.MarkedAsIgnoreMapping(property))
                {
                    if (!ReflectionUtility.MarkedAsPrimaryKey(property))
                    { 
                        if(!ReflectionUtility.MarkedAsForaignKey(property))
                        {
                            string fieldName = this.GetFieldName(property.Name);

                            if (fieldName != null)
                                retValues.Add(fieldName, property.GetValue(obj, null));
                        }
                        else
                        {
                            string fieldName = this.GetFieldName(property.Name);
                            if (fieldName != null)
                            {
                                // The referenced object must be set; a null value throws
                                // NullReferenceException at GetType.
                                PersistentObject foraignObject = (PersistentObject)property.GetValue(obj, null);
                                ObjectMapping foraignMapping = PersistenceCatalog.GetTypeMapping(foraignObject.GetType());
                                retValues.Add(fieldName, foraignMapping.GetPrimaryKeyValue(foraignObject));
                            }
                        }
                    }
                }
            }
            return retValues;
        }

        /// <summary>
        /// Walks the property mappings in dictionary order and returns the value of the first
        /// primary key it meets, so only one value comes back even when several properties are
        /// keys. A mapped name missing from the runtime type throws NullReferenceException.
        /// </summary>
        private object GetPrimaryKeyValue(object obj)
        {
            Type type = obj.GetType();
            foreach (string property in propertymappings.Keys)
            {
                PropertyInfo propertyInfo = type.GetProperty(property);
                if (propertymappings.ContainsKey(propertyInfo.Name))
                    if (propertymappings[property].IsPrimaryKey)
                        return propertyInfo.GetValue(obj, null);
            }

            throw new Exception("Not primary key defined for type " + obj.GetType().ToString());
        }

        internal List<PersistentObject> GetChildPersistentObjects(object obj)
        {
            List<PersistentObject> retList = new List<PersistentObject>() ;
            // Each foreign-key value goes through an as cast, so an unset value, or one that is
            // not a PersistentObject, appears as a null entry.
            foreach (FieldMapping fMapping in propertymappings.Values)
            {
                if (fMapping.IsForaignKey)
                    retList.Add(obj.GetType().GetProperty(fMapping.PropertyName).GetValue(obj, null) as PersistentObject);
            }
            return retList;
        }

        internal Dictionary<string, object> GetForaignKeyValues(object obj)
        {
            Dictionary<string, object> retFks = new Dictionary<string, object>();

            return retFks;
        }

        /// <summary>
        /// Joins every primary key into column = value terms with AND, each value rendered by
        /// ScriptBuilder.FormatValue. Keys OrderId and LineNo give "OrderId = x AND LineNo = y".
        /// With no primary key the result is an empty string.
        /// </summary>
        internal string GetPrimaryKeysFilter(object obj)
        {
            string retFilter = "";

            Type type = obj.GetType();

            int pkQty = 0;
            foreach (FieldMapping fMapping in databasemappings.Values)
            {
                if (fMapping.IsPrimaryKey)
                {
                    pkQty++;
                    object propertyValue = type.GetProperty(fMapping.PropertyName).GetValue(obj, null);
                    // The separator goes before every term except the first.
                    if (retFilter.Length > 0)
                        retFilter += " AND ";
                    retFilter += fMapping.DatabaseField + " = " + new ScriptBuilder().FormatValue(propertyValue);
                }
            }

            return retFilter;
        }

        /// <summary>
        /// Primitive, nullable-of-those and string properties take the row value, DBNull as null; a
        /// nested PersistentObject must already be instantiated and loads itself from the stored key.
        /// Properties of any other type are left untouched.
        /// </summary>
        internal void SetPropertyValues(object obj, DataRow sourceRow)
        {
            foreach (string property in propertymappings.Keys)
            {
                Type type = obj.GetType();
                PropertyInfo propertyInfo = type.GetProperty(property);
                if (propertymappings.ContainsKey(propertyInfo.Name))
                {
                    // The column name read from the row comes from the same FieldMapping as the
                    // property. A column missing from the row throws ArgumentException from the
                    // DataRow indexer.
                    Type propertyType = Nullable.GetUnderlyingType(propertyInfo.PropertyType) ?? propertyInfo.PropertyType;
                    if (propertyType.IsPrimitive || propertyType == typeof(string))
                        propertyInfo.SetValue(obj, sourceRow.IsNull(propertymappings[property].DatabaseField) ? null : sourceRow[propertymappings[property].DatabaseField], null);
                    // This tests the declared type, not the unwrapped one, and passes the stored
                    // column value to Load.
                    if (propertyInfo.PropertyType.IsSubclassOf(typeof(PersistentObject)))
                    {
                        PersistentObject foraingObject = (PersistentObject)propertyInfo.GetValue(obj, null);
                        foraingObject.Load(sourceRow[propertymappings[property].DatabaseField]);
                    }
                }
            }

        }

        /// <summary>
        /// Every primary-key property receives Convert.ToInt32(pkValue). A value of 17L or "17"
        /// sets 17, so key properties must accept an int, and with several keys all get the same
        /// number. A value that cannot be converted throws.
        /// </summary>
        internal void SetPrimaryKeyValue(object obj, object pkValue)
        {
            Type type = obj.GetType();
            foreach (string property in propertymappings.Keys)
            {
                PropertyInfo propertyInfo = type.GetProperty(property);
                if (propertymappings.ContainsKey(propertyInfo.Name))
                {
                    if (propertymappings[property].IsPrimaryKey)
                        propertyInfo.SetValue(obj, Convert.ToInt32(pkValue), null);
                }
            }
        }


	}
}
