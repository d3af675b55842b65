/// <summary>
/// Physics layer masks: the four allegiances use layers 28 to 31 (allegiance 0 is layer 28);
/// asteroids and targets use layer 12, which callers add to these masks themselves.
/// </summary>
public static class Layers
{
	/// <summary>
	/// Layer of allegiance 0; allegiance n uses the layer n above it.
	/// </summary>
	public const int FirstAllegianceLayer = 28;

	/// <summary>
	/// Mask of every allegiance layer (28 to 31).
	/// </summary>
	public const int AllAllegiancesMask = -268435456;

	/// <summary>
	/// Mask of the layer of one allegiance.
	/// </summary>
	public static int GetAllegianceMask(int allegiance)
	{
		return 1 << (FirstAllegianceLayer + allegiance);
	}

	/// <summary>
	/// Mask of the layers of every other allegiance.
	/// </summary>
	public static int GetEnemyMask(int allegiance)
	{
		return AllAllegiancesMask & ~GetAllegianceMask(allegiance);
	}
}
