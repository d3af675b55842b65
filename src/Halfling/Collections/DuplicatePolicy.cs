/*
 * Internal enumeration with five named members, numbered zero to four in declaration order.
 */
namespace Halfling.Collections
{
    internal enum DuplicatePolicy
    {
        InsertFirst, InsertLast, ReplaceFirst, ReplaceLast, DoNothing
    }
}
