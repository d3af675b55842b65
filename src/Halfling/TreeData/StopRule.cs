/*
 * Delegate type that takes one Token and returns a boolean.
 */
namespace Halfling.TreeData
{
    public delegate bool StopRule(Token token);
}
