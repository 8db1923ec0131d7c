/*
 * Attaches one public, Inspector-editable time value to a scene object.
 */
using UnityEngine;

public class PointOfInterestController : MonoBehaviour {

    public float time;
}
