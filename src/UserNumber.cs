/// <summary>
/// Four user slots, valued 0 for ONE through 3 for FOUR.
/// </summary>
public enum UserNumber
{
    ONE = 0,
    TWO = 1,
    THREE = 2,
    FOUR = 3,
}
