/*
 * Fixed buffers for one particle's trail of up to 20 points, each stored as four vertices and four
 * normals (20 × 4 = 80 entries), with head and size counters.
 */
using UnityEngine;

public class ParticleTrail {
	public const int trailLength = 20;
	public const int trailLength4 = trailLength * 4; // four vertices per trail point
	public int head = 0;
	public int size = 0;
	public Vector3 lastPosition = Vector3.zero;
	public Vector3[] vertices = new Vector3[trailLength4]; // gl z buffers are fickle; give points some volume
	public Vector3[] normals = new Vector3[trailLength4]; // direction particle was heading when this portion of the trail was created
};
