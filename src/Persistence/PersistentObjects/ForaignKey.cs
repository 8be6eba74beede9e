/*
 * Attribute that stores foreign-key column pairs, each written as a "left:right" string, in a
 * dictionary keyed by the left part.
 */
namespace ZenvaDor.Persistence.PersistentObjects
{
	using System;
	using System.Collections.Generic;

	public class ForaignKey : Attribute
    {
        private Dictionary<string, string> foraignkeys = new Dictionary<string, string>();
        public Dictionary<string, string> ForaignKeys
        {
            get { return foraignkeys; }
            set { foraignkeys = value; }
        }

        public ForaignKey(params string[] keyFields)
        {
            foreach (string field in keyFields)
            {
                // "CustomerId:Id" gives the entry CustomerId → Id. A string with no colon throws
                // IndexOutOfRangeException, and a repeated left part throws from Add.
                string[] keyPair = field.Split(':');
                foraignkeys.Add(keyPair[0], keyPair[1]);
            }
            
        }
    }
}
