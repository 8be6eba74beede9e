/*
 * Holds one property-to-column pair of an ObjectMapping together with its key and nullability
 * flags. ObjectMapping indexes the same instance by both names, so a change made through one
 * lookup is seen through the other.
 */
namespace ZenvaDor.Persistence.PersistentObjects
{
	public class FieldMapping
    {
        #region Attributes
        string propertyname = "";
        string databasefield = "";
        /// <summary>
        /// The defaults are: not a primary key, nulls allowed, not a foreign key. Neither
        /// constructor sets NullsAllowed or IsForaignKey, so ObjectMapping.AddMapping assigns them
        /// afterwards.
        /// </summary>
        bool isprimarykey = false;
        bool nullsallowed = true;
        bool isforaignkey = false;
        #endregion

        #region Accesors
        

        public bool IsPrimaryKey
        {
            get { return isprimarykey; }
            set { isprimarykey = value; }
        }
        public bool IsForaignKey
        {
            get { return isforaignkey; }
            set { isforaignkey = value; }
        }
        public bool NullsAllowed
        {
            get { return nullsallowed; }
            set { nullsallowed = value; }
        }
        public string PropertyName
        {
            get { return propertyname; }
            set { propertyname = value; }
        }
        public string DatabaseField
        {
            get { return databasefield; }
            set { databasefield = value; }
        }
        #endregion

        #region Constructors
        public FieldMapping(string propertyName, string databaseField)
        {
            this.propertyname = propertyName;
            this.databasefield = databaseField;
        }

        public FieldMapping(string propertyName, string databaseField, bool isPrimaryKey)
        {
            this.propertyname = propertyName;
            this.databasefield = databaseField;
            this.isprimarykey = isPrimaryKey;
        }
        #endregion
    }
}
