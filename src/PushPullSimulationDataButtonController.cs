/*
 * Exposes three public methods for UI button events; each returns immediately and changes nothing.
 */
using UnityEngine;

public class PushPullSimulationDataButtonController : MonoBehaviour
{
    public void PushToThisStudent()
    {
    }


    public void PullFromThisStudent()
    {
    }


    public void PushToAllStudents()
    {
    }
}
