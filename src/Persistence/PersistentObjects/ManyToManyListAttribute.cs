/*
 * Attribute recording a middle table and the left and right key field names, all given to the
 * constructor and changeable later through the properties; no AttributeUsage is declared, so it
 * may be placed on any target.
 */
using System;

namespace ZenvaDor.Persistence.PersistentObjects
{
    public class ManyToManyListAttribute : Attribute
    {
        public ManyToManyListAttribute(string middleTable, string leftKey, string rightKey)
        {
            middletable = middleTable;
            leftkeyfield = leftKey;
            rightkeyfield = rightKey;
        }

        public string MiddleTable { get { return middletable; } set { middletable = value; } }
        public string LeftKeyField { get { return leftkeyfield; } set { leftkeyfield = value; } }
        public string RightKeyField { get { return rightkeyfield; } set { rightkeyfield = value; } }


        private string middletable = "";
        private string leftkeyfield = "";
        private string rightkeyfield = "";
    }
}
