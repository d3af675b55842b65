/*
 * A repeatable method attribute that stores one object type per mark.
 */
using System;

[AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
public class ObjectVariablesAttribute : Attribute
{
    public ObjectVariablesAttribute(Type type)
    {
        ObjectType = type;
    }

    /// <summary>
    /// Set only in the constructor, and a null argument is stored as is.
    /// </summary>
    public Type ObjectType { get; private set; }
}
