namespace Halfling.Parsing
{
    /// <summary>Represents the tasks the parser needs to perform after
    /// returning from a chunk list.</summary>
    public enum Task
    {
        /// <summary>
        /// Actions the parser takes on returning from a chunk list.
        /// </summary>
        Add,
        Skip,
        Back,
    }
}
