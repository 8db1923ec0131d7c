/*
 * Record of one particle's type, track ID, charge, sprite colour and sum flag, with its energy and
 * momentum at initial, current and final points.
 */
using UnityEngine;

public class SavedParticleData
{
    public string particleType = string.Empty; // string value of ParticleInfo's attribute (particleTypes in ParticleManager)
    public int trackID; // positive: track# as drawn in event viewer; negative: the 'particleTypeIndex' ('pdgID') from the CSV file
    public float charge;
    public Color32 spriteColor;
    public bool includeInSum;
    public float initialEnergy, currentEnergy, finalEnergy;
    public Vector3 initialMomentum = Vector3.zero, currentMomentum = Vector3.zero, finalMomentum = Vector3.zero;
}
