/*
 * Names the database table a class maps to. LoadMappingFromType uses DBReference as the target
 * table and falls back to the class name when the attribute is absent.
 */
namespace ZenvaDor.Persistence.PersistentObjects
{
	using System;

	public class MapToAttribute : Attribute 
	{
        #region Attributes

        private string dbreference = "";
        #endregion

        #region Accessors
        public string DBReference
        {
            get { return dbreference; }
        }
        #endregion

        #region Constructors
        public MapToAttribute(string dbReference)
        {
            dbreference = dbReference;
        }
        #endregion
    }
}
