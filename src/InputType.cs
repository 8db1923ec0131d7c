/// <summary>
/// Three input kinds: MOCAP, an Xbox controller, or mouse and keyboard.
/// </summary>
public enum InputType
{
    MOCAP = 0,
    XBOXCONTROLLER = 1,
    MOUSEANDKEYBOARD = 2,
}
