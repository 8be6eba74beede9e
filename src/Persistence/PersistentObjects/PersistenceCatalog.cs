/*
 * Caches one ObjectMapping per Type, built on the first request. GetTypeMapping calls LoadMapping,
 * which does nothing for a cached type. Otherwise it builds the mapping from the XML file named by
 * MappingFileAttribute or, when there is none, by reflecting over the public properties of the
 * type. A file can register several types at once and replaces their cached entries, while
 * reflection adds only the requested type. The cache is one static dictionary shared by all
 * callers.
 */
namespace ZenvaDor.Persistence.PersistentObjects
{
	using System;
	using System.Collections.Generic;
	using System.Reflection;
	using System.Xml;
	using System.IO;

	public static class PersistenceCatalog
	{
		#region Attributes
        private static Dictionary<Type, ObjectMapping> mappings = new Dictionary<Type, ObjectMapping>();
		#endregion

        #region Private Methods

        private static string GetMappingFile(Type type)
        {
            // Searches inherited attributes too and uses only the first one found. It returns null
            // when there is none, which sends LoadMapping to reflection.
            object[] attributes = type.GetCustomAttributes(typeof(MappingFileAttribute), true);

            if (attributes.Length == 0)
                return null;
            else
            {
                MappingFileAttribute mappingFile = (MappingFileAttribute)attributes[0];
                return mappingFile.FileName;
            }
        }

        private static bool IsTypeMappingDefined(Type type)
        {
            return mappings.ContainsKey(type);
        }

        private static void AddMappingForType(Type type, ObjectMapping newMapping)
        {
            // Removing before adding lets a file load overwrite a cached mapping instead of
            // throwing on the duplicate key.
            if (mappings.ContainsKey(type))
                mappings.Remove(type);

            mappings.Add(type, newMapping);
        }

        /// <summary>
        /// Every typemapping element in the file is registered, not only the requested type. A type
        /// already cached is replaced, and a missing attribute throws NullReferenceException.
        /// </summary>
        private static void LoadMappingFromFile(string fileName)
        {
            XmlDocument mappingFile = new XmlDocument();
            // With no resolver, external resources such as DTDs that the file references are not
            // fetched.
            mappingFile.XmlResolver = null;
            try
            {
                mappingFile.Load(fileName);
            }
            catch
            {
                // Any load or parse failure surfaces as this general Exception, without the
                // original as its inner exception.
                throw new Exception("Mappint file not found or invalid XML definition.");
            }

            XmlNodeList typeMaps = mappingFile.GetElementsByTagName("typemapping");
            if(typeMaps.Count == 0)
                throw new Exception("Mapping file is empty");

            foreach (XmlNode mapping in typeMaps)
            {
                ObjectMapping map = new ObjectMapping();

                string typeName = mapping.Attributes["typename"].Value;
                string tableName = mapping.Attributes["table"].Value;
                string assemblyName = mapping.Attributes["assembly"].Value;
                map.TypeName = typeName;
                map.TargetTable = tableName;

                // Every child node is read as a property map, so each child must be an element
                // carrying the property, field, nullsallowed and isprimarykey attributes.
                // bool.Parse accepts only true or false, in any letter case.
                XmlNodeList propertyMaps = mapping.ChildNodes;
                foreach (XmlNode property in propertyMaps)
                {
                    string propertyName = property.Attributes["property"].Value;
                    string dbField = property.Attributes["field"].Value;
                    bool nullsAllowed = bool.Parse(property.Attributes["nullsallowed"].Value);
                    bool isPrimaryKey = bool.Parse(property.Attributes["isprimarykey"].Value);
                    // File mappings never set the foreign-key flag, so GetChildPersistentObjects
                    // returns an empty list for these types.
                    map.AddMapping(propertyName, dbField, isPrimaryKey, nullsAllowed);
                }

                // The assembly is loaded from the application base directory by its file name. If
                // typeName is not found there, GetType returns null and the dictionary lookup
                // throws ArgumentNullException.
                AddMappingForType(Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, assemblyName)).GetType(typeName), map);
                
            }
        }

        private static void LoadMappingFromType(Type type)
        {
            ObjectMapping map = new ObjectMapping();

            // The first MapTo attribute names the table. Without one, the class name is used, so
            // class Customer maps to table Customer.
            MapToAttribute[] mapTo = (MapToAttribute[])type.GetCustomAttributes(typeof(MapToAttribute), true);
            if (mapTo.Length == 0)
                map.TargetTable = type.Name;
            else
                map.TargetTable = mapTo[0].DBReference;

            PropertyInfo[] properties = type.GetProperties();

            foreach (PropertyInfo property in properties)
            {
                if(!ReflectionUtility.MarkedAsIgnoreMapping(property))
                {
                    Type propertyType = property.PropertyType;
                    // Nullable<T> is recognised by its generic type name and unwrapped, so an int?
                    // property passes the filter below as int.
                    if (propertyType.IsGenericType && propertyType.Name.Contains("Nullable"))
                        propertyType = Nullable.GetUnderlyingType(propertyType);

                    // Only PersistentObject subclasses, primitives and strings get a mapping;
                    // decimal and DateTime are not primitive, so they are left out.
                    if (propertyType.IsSubclassOf(typeof(PersistentObject)) || propertyType.IsPrimitive || propertyType == typeof(string))
                    {
                        string fieldName = ReflectionUtility.GetDBField(property);
                        bool isPrimaryKey = ReflectionUtility.MarkedAsPrimaryKey(property);
                        bool nulsAllowed = ReflectionUtility.IsNulable(property);
                        bool isForaignKey = ReflectionUtility.MarkedAsForaignKey(property);
                        map.AddMapping(property.Name, fieldName, isPrimaryKey, nulsAllowed, isForaignKey);
                    }
                }
            }
            
            // A plain Add throws on a duplicate type, so LoadMapping calls this only after
            // checking the cache.
            mappings.Add(type, map);
        }

        #endregion

        #region Public Methods
        public static void LoadMapping(Type type)
        {
            if (!IsTypeMappingDefined(type))
            {
                string mappingFile = GetMappingFile(type);
                if (mappingFile != null)
                    LoadMappingFromFile(mappingFile);
                else
                    LoadMappingFromType(type);

            }
        }

        public static ObjectMapping GetTypeMapping(Type type)
        {
            PersistenceCatalog.LoadMapping(type);
            
            // A mapping file that does not list the requested type leaves it uncached, and this
            // lookup then throws KeyNotFoundException.
            return mappings[type];
        }
        #endregion
	}
}
