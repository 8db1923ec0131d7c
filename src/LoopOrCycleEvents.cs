/// <summary>
/// Two event playback modes: LoopEvents is 0, CycleEvents is 1.
/// </summary>
public enum LoopOrCycleEvents
{
    LoopEvents = 0,
    CycleEvents = 1,
}
