/*
 * Recenters the XR headset tracking on any frame where the player controller reports shift-tab.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using UnityEngine.Networking;

public class RecenterCamera : MonoBehaviour
{
	void Update()
	{
		if (PlayerController.instance.GetShiftTab())
			UnityEngine.XR.InputTracking.Recenter();
	}
}
