/// <summary>
/// Parameterless delegate that returns nothing, declared in the global namespace.
/// </summary>
public delegate void OrderedEventCall();
