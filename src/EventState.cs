/// <summary>
/// Five event stages valued 0 to 4, from Start to Animating.
/// </summary>
public enum EventState
{
    Start = 0,
    Reading = 1,
    Parsing = 2,
    Parsed = 3,
    Animating = 4,
}
