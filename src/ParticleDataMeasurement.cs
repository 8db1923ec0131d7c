/*
 * One track sample: volume and detector indices, position, momentum and display values.
 */
using UnityEngine;

public class ParticleDataMeasurement {
	public int volumeIndex;
	public int detectorIndex;
	public Vector3 position;
	public Vector3 momentum;
	public float scaledDirection;
	public float spriteSize;
}
