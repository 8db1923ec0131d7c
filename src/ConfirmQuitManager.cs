/*
 * Keeps one quit-confirmation panel that persists across scene loads. Show places it in front of
 * the player, facing the player's heading. Hide and IsShowing act on the panel's first child.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using UnityEngine.Networking;

public class ConfirmQuitManager : MonoBehaviour
{
	private Transform charTransform;
	private GameObject container;

	public static ConfirmQuitManager instance { get; private set; } // yes, this is a singleton

	// Use this for initialization
	void Awake()
	{
		if (instance == null)
		{
			instance = this;
			DontDestroyOnLoad(gameObject);
			charTransform = GameObject.FindWithTag("Player").transform;
			container = transform.GetChild(0).gameObject;
			Hide();
		}
		else
			DestroyImmediate(gameObject);
	}

	public bool IsShowing()
	{
		return container.activeSelf;
	}
	public void Show()
	{
		float yRot = charTransform.eulerAngles.y;
		transform.rotation = Quaternion.identity;
		// Rotating about the player's up axis by the player's yaw turns transform.forward toward
		// where the player faces, so the next line puts the panel 250 units ahead of the player.
		transform.RotateAround(charTransform.position, charTransform.up, yRot);
		transform.position = charTransform.position + transform.forward * 250f;
		container.SetActive(true);
	}
	public void Hide()
	{
		container.SetActive(false);
	}
}
