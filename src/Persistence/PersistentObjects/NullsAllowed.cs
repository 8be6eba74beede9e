/*
 * Marker on properties; ReflectionUtility.IsNulable reports whether it is present.
 */
using System;

namespace ZenvaDor.Persistence.PersistentObjects
{
    public class NullsAllowed : Attribute
    {
    }
}
