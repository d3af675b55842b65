/// <summary>
/// Four directions plus None at zero, which is also the enum's default value.
/// </summary>
public enum TrafficDirection
{
    None = 0,
    Left = 1,
    Right = 2,
    Down = 3,
    Up = 4,
}
