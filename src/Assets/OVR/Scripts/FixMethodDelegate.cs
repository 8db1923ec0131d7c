/*
 * Callback type taking a Unity object, a last-in-set flag and an index.
 */
namespace Assets.OVR.Scripts
{
    public delegate void FixMethodDelegate(UnityEngine.Object obj, bool isLastInSet, int selectedIndex);
}
