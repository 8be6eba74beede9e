/*
 * Carries no data; only its presence on a target can be tested.
 */
namespace ZenvaDor.Persistence.PersistentObjects
{
	using System;

	public class PrimaryKeyAttribute : Attribute 
	{
        #region Constructor
        public PrimaryKeyAttribute()
        {
        }
        #endregion
    }
}
