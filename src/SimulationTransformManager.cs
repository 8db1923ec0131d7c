/*
 * Owns the detector model's transform: translation along the model parent's axes or relative to
 * where the user faces, and a uniform scale, either about the model's origin (absolute) or about
 * the user (relative, so the user keeps their place in the model). Reset restores the pose the
 * scene started with. Each change is reported to the menus through InterfaceManager; particles,
 * hits and lines follow the scale by reading the transform every frame.
 */
using UnityEngine;

public class SimulationTransformManager : MonoBehaviour {
	// Inspector
	public Transform belleIITransform; // the detector model
	public float translationStep = 0.1f; // metres moved by one directional step

	private const float minScale = 1f; // the log scale sliders go from 1 to 50
	private const float maxScale = 50f;

	private Vector3 initialPosition;
	private Quaternion initialRotation;
	private Vector3 initialScale;

	/** single class instance */
	public static SimulationTransformManager instance { get; private set; }

	void Awake() {
		instance = this;
		initialPosition = belleIITransform.localPosition;
		initialRotation = belleIITransform.localRotation;
		initialScale = belleIITransform.localScale;
	}

	public Transform GetBelleIITransform() {
		return belleIITransform;
	}

	public void ResetBelleIITransform() {
		belleIITransform.localPosition = initialPosition;
		belleIITransform.localRotation = initialRotation;
		belleIITransform.localScale = initialScale;
		TransformChanged();
	}

	// Translation

	public void SetBelleIIXTranslation(float newX) {
		Vector3 position = belleIITransform.localPosition;
		position.x = newX;
		SetTranslation(position);
	}

	public void SetBelleIIYTranslation(float newY) {
		Vector3 position = belleIITransform.localPosition;
		position.y = newY;
		SetTranslation(position);
	}

	public void SetBelleIIZTranslation(float newZ) {
		Vector3 position = belleIITransform.localPosition;
		position.z = newZ;
		SetTranslation(position);
	}

	// Translation directional steps, along the parent's axes

	public void TransformBelleIIUp() {
		TransformBelleIIUp(translationStep);
	}

	public void TransformBelleIIUp(float amount) {
		Translate(Vector3.up * amount);
	}

	public void TransformBelleIIDown() {
		TransformBelleIIDown(translationStep);
	}

	public void TransformBelleIIDown(float amount) {
		Translate(Vector3.down * amount);
	}

	public void TransformBelleIIForward() {
		Translate(Vector3.forward * translationStep);
	}

	public void TransformBelleIIBack() {
		Translate(Vector3.back * translationStep);
	}

	public void TransformBelleIIRight() {
		Translate(Vector3.right * translationStep);
	}

	public void TransformBelleIILeft() {
		Translate(Vector3.left * translationStep);
	}

	// Translation steps relative to the user's horizontal facing

	public void TransformBelleIIRelative_AwayFromUser() {
		TransformBelleIIRelative_AwayFromUser(translationStep);
	}

	public void TransformBelleIIRelative_AwayFromUser(float amount) {
		TranslateRelative(UserForward() * amount);
	}

	public void TransformBelleIIRelative_TowardUser() {
		TransformBelleIIRelative_TowardUser(translationStep);
	}

	public void TransformBelleIIRelative_TowardUser(float amount) {
		TranslateRelative(UserForward() * -amount);
	}

	public void TransformBelleIIRelative_RightFromUser() {
		TransformBelleIIRelative_RightFromUser(translationStep);
	}

	public void TransformBelleIIRelative_RightFromUser(float amount) {
		Vector3 forward = UserForward();
		TranslateRelative(new Vector3(forward.z, 0f, -forward.x) * amount);
	}

	public void TransformBelleIIRelative_LeftFromUser() {
		TransformBelleIIRelative_LeftFromUser(translationStep);
	}

	public void TransformBelleIIRelative_LeftFromUser(float amount) {
		TransformBelleIIRelative_RightFromUser(-amount);
	}

	// Scale

	public void SetBelleIIScaleAbsolute(float newScale) {
		belleIITransform.localScale = Vector3.one * newScale;
		TransformChanged();
	}

	public void SetBelleIIScaleRelative(float newScale) {
		// scale about the user: the user's point in the model stays where it is
		Vector3 userPosition = Camera.main.transform.position;
		float ratio = newScale / belleIITransform.localScale.x;
		belleIITransform.position = userPosition + (belleIITransform.position - userPosition) * ratio;
		SetBelleIIScaleAbsolute(newScale);
	}

	public void ModifyBelleIIScaleAbsolute(float delta) {
		SetBelleIIScaleAbsolute(Mathf.Clamp(belleIITransform.localScale.x + delta, minScale, maxScale));
	}

	// Helpers

	private void SetTranslation(Vector3 localPosition) {
		belleIITransform.localPosition = localPosition;
		TransformChanged();
	}

	private void Translate(Vector3 localDelta) {
		SetTranslation(belleIITransform.localPosition + localDelta);
	}

	private void TranslateRelative(Vector3 worldDelta) {
		belleIITransform.position += worldDelta;
		TransformChanged();
	}

	// where the main camera faces, flattened onto the floor
	private Vector3 UserForward() {
		Vector3 forward = Camera.main.transform.forward;
		forward.y = 0f;
		return forward.normalized;
	}

	private void TransformChanged() {
		InterfaceManager.instance.UpdateModelTransformInfo(belleIITransform.localPosition, belleIITransform.localScale.x);
	}
}
