/*
 * Delegate type that tests a yes-or-no condition on two values of one type.
 */
namespace Halfling.Collections
{
    public delegate bool BinaryPredicate<T>(T item1, T item2);
}
