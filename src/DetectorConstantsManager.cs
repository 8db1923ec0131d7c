/*
 * Holds detector constants, here 56 CDC sense-wire radii, behind a static instance that each Awake
 * overwrites.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using UnityEngine.Networking;

public class DetectorConstantsManager : MonoBehaviour
{
    public float[] CDCSensewireRadii = new float[56];

	public static DetectorConstantsManager instance { get; private set; } // yes, this is a singleton

	// Use this for initialization
	void Awake()
	{
		instance = this;
	}
}
