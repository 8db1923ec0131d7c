/*
 * Empty component: an explicit parameterless constructor and nothing else.
 */
using UnityEngine;

public class TimerDisplayController : MonoBehaviour
{
    public TimerDisplayController()
    {
    }
}
