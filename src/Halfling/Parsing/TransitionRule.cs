/*
 * Delegate type that takes an integer input and returns a boolean decision.
 */
namespace Halfling.Parsing
{
    public delegate bool TransitionRule(int input);
}
