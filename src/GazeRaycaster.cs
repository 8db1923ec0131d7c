/*
 * Runs UI hit tests for a gaze pointer by casting a world-space ray at the graphics of the
 * attached canvas, without using a screen position. The public Raycast override accepts only
 * GazePointerEventData and hands the pointer's ray to the private Raycast. That method first finds
 * the nearest 3D or 2D physics hit that blocks the ray, then calls GraphicRaycast to collect
 * graphics whose rectangle the ray crosses. It keeps those in front of the camera and nearer than
 * the blocker. GraphicRaycast uses RayIntersectsRectTransform for the geometry and Graphic.Raycast
 * for the mask test, then sorts by depth. The static corners, plane and s_SortedGraphics buffers
 * are scratch space shared by every instance and refilled on each call.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI; // Custom Raycast Method Requires Graphics

using UnityEngine.EventSystems;

[RequireComponent(typeof(Canvas))]
public class GazeRaycaster : GraphicRaycaster, IPointerEnterHandler, IPointerExitHandler {
	protected GazeRaycaster() { }

	/// <summary>
	/// The array length caps how many 3D blocking hits RaycastNonAlloc can report per call; any
	/// hits beyond it are dropped.
	/// </summary>
	private RaycastHit[] raycastHits = new RaycastHit[5000]; //ugly hack to allow collisions with last item
	private RaycastHit2D[] raycastHits2D = new RaycastHit2D[5000]; //ugly hack to allow collisions with last item
	private readonly List<GazeRaycastHit> m_RaycastResults = new List<GazeRaycastHit>();
	/// <summary>
	/// Static, so every GazeRaycaster shares this list; GraphicRaycast clears it at the start of
	/// each call.
	/// </summary>
	private static readonly List<GazeRaycastHit> s_SortedGraphics = new List<GazeRaycastHit>();
	private Canvas m_MyCanvas;
	private Camera m_Camera;
	private float m_Distance;

	/// <summary>
	/// Scratch buffers for RayIntersectsRectTransform; the plane's starting value is overwritten
	/// before each use.
	/// </summary>
	static Vector3[] corners = new Vector3[4];
	static Plane plane = new Plane(Vector3.up, Vector3.zero);

	/// <summary>
	/// Returns the camera captured in Awake or re-read in Raycast, which can be null until a main
	/// camera exists.
	/// </summary>
	public override Camera eventCamera {
		get {
			return m_Camera;
		}
	}

	protected override void Awake() {
		m_MyCanvas = GetComponent<Canvas>();
		m_Camera = Camera.main;
		// m_Distance is both the longest ray checked for blockers and the starting blocking
		// distance; with no main camera at Awake it falls back to 1000.
		m_Distance = m_Camera ? m_Camera.farClipPlane : 1000;
	}

	/// <summary>
	/// Appends one RaycastResult per graphic hit closer than any blocker, in the depth order
	/// produced by GraphicRaycast.
	/// </summary>
	private void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList, Ray ray, bool checkForBlocking) {
		if (m_MyCanvas == null) {
			return;
		}

		float hitDistance = m_Distance;

		// Any physics hit within m_Distance on m_BlockingMask lowers hitDistance, and graphics at
		// or beyond it are dropped below.
		if (checkForBlocking && blockingObjects != BlockingObjects.None) {
			if (blockingObjects == BlockingObjects.ThreeD || blockingObjects == BlockingObjects.All) {
				int hits = Physics.RaycastNonAlloc(ray, raycastHits, m_Distance, m_BlockingMask);
				for (int hit = 0; hit < hits; hit++) {
					// Keeps the smallest distance over all 3D hits, since the returned hits are
					// not relied on to be in order.
					hitDistance = Mathf.Min(hitDistance, raycastHits[hit].distance);
				}
			}

			if (blockingObjects == BlockingObjects.TwoD || blockingObjects == BlockingObjects.All) {
				int hits = Physics2D.GetRayIntersectionNonAlloc(ray, raycastHits2D, m_Distance, m_BlockingMask);
				if (hits > 0) {
					// Converts the first 2D hit's fraction of the ray length into a distance, e.g.
					// fraction 0.25 with m_Distance 1000 gives 250.
					hitDistance = Mathf.Min(hitDistance, raycastHits2D[0].fraction * m_Distance);
				}
			}
		}

		m_RaycastResults.Clear();
		GraphicRaycast(m_MyCanvas, ray, m_RaycastResults);

		for (int index = 0; index < m_RaycastResults.Count; index++) {
			GameObject go = m_RaycastResults[index].graphic.gameObject;
			bool appendGraphic = true;

			// A graphic is kept only when its forward axis points the same way as the ray (dot
			// product above zero), so graphics seen from behind are skipped.
			if (ignoreReversedGraphics) {
				Vector3 cameraFoward = ray.direction;
				Vector3 dir = go.transform.rotation * Vector3.forward;
				appendGraphic = Vector3.Dot(cameraFoward, dir) > 0;
			}

			// Ignore points behind us (can happen with a canvas pointer)
			if (m_Camera.transform.InverseTransformPoint(m_RaycastResults[index].worldPos).z <= 0) {
				appendGraphic = false;
			}

			if (appendGraphic) {
				float distance = Vector3.Distance(ray.origin, m_RaycastResults[index].worldPos);

				// A graphic exactly at the blocker's distance counts as blocked.
				if (distance >= hitDistance) {
					continue;
				}

				var castResult = new RaycastResult {
					gameObject = go,
					module = this,
					distance = distance,
					index = resultAppendList.Count,
					depth = m_RaycastResults[index].graphic.depth,
					worldPosition = m_RaycastResults[index].worldPos
				};
				resultAppendList.Add(castResult);
			}
		}
	}

	public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList) {
		// Pointer events of any other type get no results from this raycaster.
		var gazePointer = eventData as GazePointerEventData;
		if (gazePointer != null) {
			// Re-reads Camera.main here because the private Raycast and GraphicRaycast use
			// m_Camera without a null check.
			if (m_Camera == null) {
				m_Camera = Camera.main;
			}

			Raycast(eventData, resultAppendList, gazePointer.worldSpaceRay, true);
		}
	}

	public void RaycastPointer(PointerEventData eventData, List<RaycastResult> resultAppendList) {
	}


	struct GazeRaycastHit {
		public Graphic graphic;
		public Vector3 worldPos;
		public bool fromMouse;
	}

	/// <summary>
	/// Adds a hit for each graphic that is drawn, crossed by the ray and passes its own Raycast
	/// test, ordered from highest to lowest depth.
	/// </summary>
	private void GraphicRaycast(Canvas canvas, Ray ray, List<GazeRaycastHit> results) {
		IList<Graphic> foundGraphics = GraphicRegistry.GetGraphicsForCanvas(canvas);
		GameObject narrow = null;
		Canvas bigCanvas = null;

		s_SortedGraphics.Clear();
		for (int i = 0; i < foundGraphics.Count; ++i) {
			Graphic graphic = foundGraphics[i];

			// Hacks to ignore dropdown lists 
			Transform hackTransform = graphic.gameObject.transform.Find("Dropdown List");
			// When a graphic has a child named "Dropdown List", that child's own GraphicRaycaster
			// is turned off and its canvas is tested in the second pass below; if several graphics
			// have one, only the last found is kept.
			if (hackTransform != null) {
				narrow = hackTransform.gameObject;
				GraphicRaycaster bigRaycaster = hackTransform.GetComponent<GraphicRaycaster>();
				if (bigRaycaster != null) {
					bigRaycaster.enabled = false;
					bigCanvas = narrow.GetComponent<Canvas>();
				}
			}

			// Graphic.depth is -1 for graphics the canvas has not drawn; the dropdown list object
			// itself is also skipped.
			if (graphic.depth == -1 || graphic.gameObject == narrow) {
				continue;
			}

			Vector3 worldPos;
			if (!RayIntersectsRectTransform(graphic.rectTransform, ray, out worldPos)) {
				continue;
			}
			// Graphic.Raycast expects a screen point, so the world hit is projected through the
			// same camera that is passed to it.
			Vector2 screenPos = m_Camera.WorldToScreenPoint(worldPos);

			// mask/image intersection - particularly important for UI Text
			if (!graphic.Raycast(screenPos, m_Camera)) {
				continue;
			}

			GazeRaycastHit hit;
			hit.graphic = graphic;
			hit.worldPos = worldPos;
			hit.fromMouse = false;
			s_SortedGraphics.Add(hit);
		}


		// Add graphics from the dropdown canvas
		if (bigCanvas != null) {
			// Applies the same filters as the first pass to the dropdown canvas's graphics.
			foundGraphics = GraphicRegistry.GetGraphicsForCanvas(bigCanvas);
			for (int i = 0; i < foundGraphics.Count; ++i) {
				Graphic graphic = foundGraphics[i];

				if (graphic.depth == -1 || graphic.gameObject == narrow) {
					continue;
				}

				Vector3 worldPos;
				if (!RayIntersectsRectTransform(graphic.rectTransform, ray, out worldPos)) {
					continue;
				}
				Vector2 screenPos = m_Camera.WorldToScreenPoint(worldPos);

				// mask/image intersection - particularly important for UI Text
				if (!graphic.Raycast(screenPos, m_Camera)) {
					continue;
				}

				GazeRaycastHit hit;
				hit.graphic = graphic;
				hit.worldPos = worldPos;
				hit.fromMouse = false;
				s_SortedGraphics.Add(hit);
			}
		}

		// Descending depth puts the top-drawn graphic first, e.g. depths 3, 7, 5 become 7, 5, 3.
		s_SortedGraphics.Sort(
			(g1, g2) => g2.graphic.depth.CompareTo(g1.graphic.depth));
		for (int i = 0; i < s_SortedGraphics.Count; ++i) {
			results.Add(s_SortedGraphics[i]);
		}
	}

	public Vector2 GetScreenPosition(RaycastResult raycastResult) {
		// Projects a result's world hit back to screen space with the gaze camera.
		return m_Camera.WorldToScreenPoint(raycastResult.worldPosition);
	}


	/// <summary>
	/// returns whether or not the ray intersects the recttransform
	/// worldPos is the world position of the ray on success, not defined otherwise
	/// </summary>
	static bool RayIntersectsRectTransform(RectTransform rectTransform, Ray ray, out Vector3 worldPos) {
		// GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so the plane
		// passes through three corners of the rectangle.
		rectTransform.GetWorldCorners(corners);
		plane.Set3Points(corners[0], corners[1], corners[2]);

		float enter;
		// Plane.Raycast fails when the ray is parallel to the plane or meets it behind its origin.
		if (!plane.Raycast(ray, out enter)) {
			worldPos = Vector3.zero;
			return false;
		}

		Vector3 intersection = ray.GetPoint(enter);

		// plane intersects but intersection point may be outside actual rectangle
		// can determine UV offset in world space, but convert to local space for offsets

		// subtract any origin offset
		Vector3 WsTopEdge = corners[3] - corners[0];
		Vector3 WsRightEdge = corners[1] - corners[0];

		// Each dot product equals the edge's squared length times the hit's fraction along that
		// edge; e.g. for an edge of length 2, a point halfway gives 1 × 2 = 2 against a squared
		// length of 4.
		float topU = Vector3.Dot(intersection - corners[0], WsTopEdge);
		float rightV = Vector3.Dot(intersection - corners[0], WsRightEdge);

		// Keeps only fractions in [0, 1) along both edges, so hits on the far edges count as
		// outside.
		if (topU >= WsTopEdge.sqrMagnitude || rightV >= WsRightEdge.sqrMagnitude ||
			topU < 0 || rightV < 0) {
			worldPos = Vector3.zero;
			return false;
		}

		// Rebuilds the point from corners[0] plus each edge scaled by its fraction, so the result
		// lies inside the rectangle.
		worldPos = corners[0] + WsRightEdge * rightV / WsRightEdge.sqrMagnitude + WsTopEdge * topU / WsTopEdge.sqrMagnitude;
		return true;
	}

	/// <summary>
	/// queries the status of focus
	/// </summary>
	public bool IsFocussed() {
		// True whenever Awake found a Canvas, independent of any pointer.
		return m_MyCanvas != null;
	}

	#region interfaces

	public void OnPointerEnter(PointerEventData e) {
		var pointer = e as GazePointerEventData;
		if (pointer != null) {
		}
	}

	public void OnPointerExit(PointerEventData e) {
		var pointer = e as GazePointerEventData;
		if (pointer != null) {
		}
	}
	#endregion
}
