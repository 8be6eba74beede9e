/*
 * Marks properties that ReflectionUtility leaves out of its column mappings.
 */
using System;

namespace ZenvaDor.Persistence.PersistentObjects
{
    public class IgnoreMappingAttribute : Attribute
    {
    }

}
