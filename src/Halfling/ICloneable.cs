/*
 * Adds a typed Clone that hides the object-returning System.ICloneable one; T is covariant.
 */
using System;

namespace Halfling
{
    public interface ICloneable<out T> : ICloneable
    {
        new T Clone();
    }
}
