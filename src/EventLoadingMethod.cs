/// <summary>
/// Two event sources: loaded from WWW, or built-in internal events.
/// </summary>
public enum EventLoadingMethod
{
    LoadEventsFromWWW = 0,
    UseInternalEvents = 1,
}
