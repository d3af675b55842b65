/// <summary>
/// Three part kinds with explicit values; None is zero, which is also the enum's default value.
/// </summary>
public enum PartLimitType
{
    None = 0,
    Bridge = 1,
    Thruster = 2,
}
