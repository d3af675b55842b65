/// <summary>
/// Input modes numbered from zero, with None set to -1, so default(PlayerInputMode) is Movement
/// rather than None.
/// </summary>
public enum PlayerInputMode
{
    None = -1,
    Movement = 0,
    DirectControl = 1,
    Combat = 2,
    People = 3,
}
