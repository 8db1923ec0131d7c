/*
 * Pointer event data that also carries the gaze ray in world space.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class GazePointerEventData : PointerEventData {
	public Ray worldSpaceRay;

	public GazePointerEventData(EventSystem eventSystem) : base(eventSystem) {
	}
}
