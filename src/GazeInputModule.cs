/*
 * Turns the main camera's gaze into Unity UI pointer events every frame. A ray from the camera
 * along its forward is raycast through the EventSystem, and the nearest hit places the cursor and
 * drives enter and exit events. The player's submit button then drives press, drag and release.
 * Process is the only entry point. Press, Drag and Release share one pointerData across frames: a
 * press fills pointerPress and pointerDrag, and Release clears them. Nothing runs without a main
 * camera, and buttons are not handled without PlayerController.instance.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class GazeInputModule : BaseInputModule {
	public float defaultPointerDistance = 10f; // Where the cursor floats when the gaze hits no UI

	private GazePointerEventData pointerData;
	private readonly List<RaycastResult> raycastResults = new List<RaycastResult>();

	public override void Process() {
		Camera camera = Camera.main;
		if (camera == null) {
			return;
		}

		if (pointerData == null) {
			// Made once and kept, because press and drag state must last from the press frame to
			// the release frame.
			pointerData = new GazePointerEventData(eventSystem);
		}

		// Gaze ray from the head along its forward
		Ray ray = new Ray(camera.transform.position, camera.transform.forward);
		pointerData.worldSpaceRay = ray;
		// The screen centre stands in for a mouse position, so raycasters that read screen
		// coordinates see the gaze in the middle of the view.
		pointerData.position = new Vector2(camera.pixelWidth * 0.5f, camera.pixelHeight * 0.5f);

		eventSystem.RaycastAll(pointerData, raycastResults);
		RaycastResult raycast = FindFirstRaycast(raycastResults);
		// The list is a reused field, so it is emptied here or the next frame's raycast would add
		// to stale hits.
		raycastResults.Clear();
		pointerData.pointerCurrentRaycast = raycast;
		GameObject target = raycast.gameObject;

		if (GazePointerManager.instance != null) {
			// With no UI hit the cursor floats along the ray; at the default of 10 it sits 10
			// units in front of the camera.
			Vector3 cursorPosition = target != null ? raycast.worldPosition : ray.GetPoint(defaultPointerDistance);
			GazePointerManager.instance.SetPosition(cursorPosition, ray.direction, true);
		}

		HandlePointerExitAndEnter(pointerData, target);

		PlayerController player = PlayerController.instance;
		if (player == null) {
			return;
		}

		// Drag runs only on frames without a new press, so the press frame only prepares a drag
		// and later held frames move it.
		if (player.GetSubmitButtonDown()) {
			Press(target);
		} else if (pointerData.pointerDrag != null) {
			Drag();
		}

		if (player.GetSubmitButtonUp()) {
			Release(target);
		}
	}

	private void Press(GameObject target) {
		pointerData.eligibleForClick = true;
		pointerData.pointerPressRaycast = pointerData.pointerCurrentRaycast;
		pointerData.rawPointerPress = target;

		GameObject pressed = ExecuteEvents.ExecuteHierarchy(target, pointerData, ExecuteEvents.pointerDownHandler);
		if (pressed == null) {
			// A control with a click handler but no pointer-down handler still becomes
			// pointerPress, so Release can click it.
			pressed = ExecuteEvents.GetEventHandler<IPointerClickHandler>(target);
		}
		pointerData.pointerPress = pressed;

		pointerData.pointerDrag = ExecuteEvents.GetEventHandler<IDragHandler>(target);
		ExecuteEvents.Execute(pointerData.pointerDrag, pointerData, ExecuteEvents.initializePotentialDrag);
	}

	// While held, the dragged control follows the gaze (sliders)
	private void Drag() {
		if (!pointerData.dragging) {
			ExecuteEvents.Execute(pointerData.pointerDrag, pointerData, ExecuteEvents.beginDragHandler);
			pointerData.dragging = true;
		}
		ExecuteEvents.Execute(pointerData.pointerDrag, pointerData, ExecuteEvents.dragHandler);
	}

	private void Release(GameObject target) {
		ExecuteEvents.Execute(pointerData.pointerPress, pointerData, ExecuteEvents.pointerUpHandler);

		// Click only if still looking at what was pressed
		GameObject clickHandler = ExecuteEvents.GetEventHandler<IPointerClickHandler>(target);
		if (pointerData.eligibleForClick && pointerData.pointerPress != null && pointerData.pointerPress == clickHandler) {
			ExecuteEvents.Execute(pointerData.pointerPress, pointerData, ExecuteEvents.pointerClickHandler);
		}

		if (pointerData.dragging) {
			ExecuteEvents.Execute(pointerData.pointerDrag, pointerData, ExecuteEvents.endDragHandler);
		}

		// All press state is cleared, so the next press starts fresh and Drag stops, since
		// pointerDrag is null.
		pointerData.eligibleForClick = false;
		pointerData.dragging = false;
		pointerData.pointerPress = null;
		pointerData.rawPointerPress = null;
		pointerData.pointerDrag = null;
	}
}
