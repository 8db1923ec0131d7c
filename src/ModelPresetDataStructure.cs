/*
 * Holds one preset's stored flag and its toggles and opacities, eleven active and nine passive.
 */
using UnityEngine;

public class ModelPresetDataStructure : MonoBehaviour
{
	public bool bStored;
	public bool[] activeToggles = new bool[11];
	public bool[] passiveToggles = new bool[9];
	public float[] activeOpacities = new float[11];
	public float[] passiveOpacities = new float[9];
}
