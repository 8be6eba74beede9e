/*
 * Points a class at an XML mapping file. PersistenceCatalog takes FileName from the first such
 * attribute found, inherited ones included, and passes it unchanged to XmlDocument.Load instead of
 * reflecting over the class.
 */
namespace ZenvaDor.Persistence.PersistentObjects
{
	using System;

	public class MappingFileAttribute : Attribute
    {
        #region Atttibutes
        private string filename = "";
        private bool encryptedfile = false;
        #endregion

        #region Accessors
        public string FileName
        {
            get { return filename; }
            set { filename = value; }
        }
        public bool EncryptedFile
        {
            get { return encryptedfile; }
            set { encryptedfile = value; }
        }
        #endregion

        #region Constructors
        public MappingFileAttribute(string fileName)
        {
            filename = fileName;
        }

        public MappingFileAttribute(string fileName, bool encrypted)
        {
            filename = fileName;
            encryptedfile = encrypted;
        }
        #endregion
    }
}
