/*
 * Marker attribute with no data; only its presence carries meaning.
 */
using System;

namespace ZenvaDor.Persistence.PersistentObjects
{
    public class OneToManyListAttribute : Attribute
    {
    }
}
