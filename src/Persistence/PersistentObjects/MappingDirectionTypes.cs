/*
 * Picks the ObjectMapping indexer lookup: save maps property to column, load maps the reverse.
 */
namespace ZenvaDor.Persistence.PersistentObjects
{
	public enum MappingDirectionTypes : int
    {
        SaveDirection = 0,
        LoadDirection = 1
    }

}
