/*
 * Reads mapping attributes from objects through reflection: it resolves a property's column name,
 * the target table, the primary key column, and dictionaries that map column names to current
 * values. MapToAttribute renames a column or a table, and properties marked IgnoreMapping are
 * skipped.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace ZenvaDor.Persistence.PersistentObjects
{
    /// <summary>
    /// Get reflection methods, properties
    /// </summary>
    public class ReflectionUtility
    {
        /// <summary>
        /// Presence check only; the attribute carries no data.
        /// </summary>
        static public bool IsNulable(PropertyInfo pi)
        {
            object[] attributes = pi.GetCustomAttributes(typeof(NullsAllowed), true);
            if (attributes.Length > 0) return true;
            return false;
        }

        /// <summary>
        /// Column name for a property: the first MapTo attribute's DBReference, or the property
        /// name when none is present.
        /// </summary>
        static public string GetDBField(PropertyInfo pi)
        {
            object[] attributes = pi.GetCustomAttributes(typeof(MapToAttribute), true);
            if (attributes.Length > 0)
            {
                MapToAttribute attrib = (MapToAttribute)attributes[0];
                return attrib.DBReference;
            }
            return pi.Name;
        }

        /// <summary>
        /// Maps column name to current value for every public property except primary keys and
        /// ignored ones; two properties mapping to the same column make Dictionary.Add throw.
        /// </summary>
        static public Dictionary<string, object> GetNameMappings(object obj)
        {
            Dictionary<string, object> info = new Dictionary<string, object>();
            Type objtype = obj.GetType();
            PropertyInfo[] properies = objtype.GetProperties();
            foreach (PropertyInfo pi in properies)
            {
                if (MarkedAsPrimaryKey(pi) == false && MarkedAsIgnoreMapping(pi) == false)
                {
                    object[] attribs = pi.GetCustomAttributes(typeof(MapToAttribute), true);
                    if (attribs.Length > 0)
                    {
                        MapToAttribute attrib = (MapToAttribute)attribs[0];
                        // GetValue with a null index reads a non-indexed property; an indexer
                        // property on the type would throw here.
                        info.Add(attrib.DBReference, pi.GetValue(obj, null));
                    }
                    else
                    {
                        info.Add(pi.Name, pi.GetValue(obj, null));
                    }
                }
            }            
            return info;
        }

        /// <summary>
        /// Like GetNameMappings but keeps the primary key; the IgnoreMapping check is repeated in
        /// both branches, so an ignored property is skipped whether or not it has MapTo.
        /// </summary>
        static public Dictionary<string, object> GetValueMappings(object obj)
        {
            Dictionary<string, object> info = new Dictionary<string, object>();
            Type objtype = obj.GetType();
            PropertyInfo[] properies = objtype.GetProperties();
            foreach (PropertyInfo pi in properies)
            {
                MapToAttribute[] attribs = (MapToAttribute[])pi.GetCustomAttributes(typeof(MapToAttribute), true);
                if (attribs.Length > 0 && MarkedAsIgnoreMapping(pi) == false)
                {
                    MapToAttribute attrib = attribs[0];
                    info.Add(attrib.DBReference, pi.GetValue(obj, null));
                }
                else
                {
                    if(MarkedAsIgnoreMapping(pi) == false)
                        info.Add(pi.Name, pi.GetValue(obj, null));
                }
            }
            return info;
        }


        /// <summary>
        /// Table name: the class-level MapTo DBReference, or else the type's own name, e.g. a class
        /// Customer without MapTo maps to table Customer.
        /// </summary>
        static public string GetTargetTable(object obj)
        {
            Type objtype = obj.GetType();
            MapToAttribute[] attribs = (MapToAttribute[])objtype.GetCustomAttributes(typeof(MapToAttribute), true);
            if (attribs.Length == 0) return objtype.Name;
            MapToAttribute attrib = attribs[0];
            return attrib.DBReference;

        }

        /// <summary>
        /// GetNameMappings uses this test to leave the key column out, while GetValueMappings keeps
        /// it.
        /// </summary>
        static public bool MarkedAsPrimaryKey(PropertyInfo pi)
        {
            object[] attributes = pi.GetCustomAttributes(typeof(PrimaryKeyAttribute), true);
            if (attributes.Length > 0) return true;
            return false;
        }

        static public bool MarkedAsForaignKey(PropertyInfo pi)
        {
            object[] attributes = pi.GetCustomAttributes(typeof(ForaignKey), true);
            if (attributes.Length > 0) return true;
            return false;
        }

        /// <summary>
        /// PersistentObject.Created carries IgnoreMapping, so the flag never becomes a column.
        /// </summary>
        static public bool MarkedAsIgnoreMapping(PropertyInfo pi)
        {
            object[] attributes = pi.GetCustomAttributes(typeof(IgnoreMappingAttribute), true);
            if (attributes.Length > 0) return true;
            return false;
        }

        /// <summary>
        /// Returns the column of the first property marked PrimaryKey; reflection doesn't promise
        /// property order, so when several properties are marked, which one wins isn't fixed.
        /// Throws when none is marked.
        /// </summary>
        static public string GetPrimaryKeyField(object obj) 
        {
            Type objtype = obj.GetType();
            PropertyInfo[] properies = objtype.GetProperties();
            foreach (PropertyInfo pi in properies) 
            {
                PrimaryKeyAttribute[] attribs = (PrimaryKeyAttribute[])pi.GetCustomAttributes(typeof(PrimaryKeyAttribute), true);
                if (attribs.Length > 0) 
                {
                    return GetDBField(pi);
                }
            }
            throw new Exception("Object of type '" + objtype.Name + "' has no primary keys defined");
        }

        static public object GetPrimaryKeyValue(object obj)
        {
            return "";                        
        }

        static public void SetValue(object obj, Dictionary<string, object> mappings)
        {

        }
    }
}
