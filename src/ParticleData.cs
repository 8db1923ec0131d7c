/*
 * Per-track state for one particle: IDs, type index, state, trail slot, measurement index range,
 * energy flag and hidden flags.
 */
using UnityEngine;

public class ParticleData {
	public int trackID;
	public int parentTrackID;
	public int particleTypeIndex;
	public ParticleState currentState;
	public int trailIndex = 0;
	public int isHidden = 0;
	public bool kineticEnergyAboveThreshold;
	public int measurementsPreviousIndex;
	public int measurementsFirstIndex;
	public int measurementsLastIndex;
	/// <summary>
	/// Distinct powers of two, so they combine into one mask with bitwise OR.
	/// </summary>
	public const int focusBit = 1, typeBit = 2, eventBit = 4, beamParticleBit = 8;
	public bool checkDeadParticleRayCollision = true; // no reason to check dead particles until they've been drawn as LIVE at least once
}
