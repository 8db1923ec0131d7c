/*
 * Places a menu from a motion-capture pose. Each position and quaternion component is rounded to
 * two decimals, so 1.2345 becomes 1.23, before the configured offsets are applied.
 */
using System;
using UnityEngine;

public class DiegeticMenuRigidBodyController : MonoBehaviour {
    public string rbName;

    public float rotationOffset_frontBack;
    public float rotationOffset_leftRight;
    public float positionOffset_frontBack;
    public float positionOffset_leftRight;

    void Start() {
	}

	public void SetMenuTransformFromMocap(Vector3 position, Quaternion rotation)
	{
        Vector3 truncatedMocapPosition = new Vector3((float)Math.Round(position.x, 2), (float)Math.Round(position.y, 2), (float)Math.Round(position.z, 2));
        // Uses the transform's axes from before this call, since the rotation is only updated
        // below.
        Vector3 leftRightOffset = transform.right * positionOffset_leftRight;
        Vector3 frontBackOffset = transform.forward * positionOffset_frontBack;
        transform.position = truncatedMocapPosition + leftRightOffset + frontBackOffset;

        Quaternion truncatedMocapRotation = new Quaternion((float)Math.Round(rotation.x, 2), (float)Math.Round(rotation.y, 2), (float)Math.Round(rotation.z, 2), (float)Math.Round(rotation.w, 2));
        Quaternion rotationQuaternion_frontBack = Quaternion.AngleAxis(rotationOffset_frontBack, Vector3.right);
        Quaternion rotationQuaternion_leftRight = Quaternion.AngleAxis(rotationOffset_leftRight, Vector3.forward);
        // The mocap rotation is followed by a tilt about local X for front/back, then one about Z
        // for left/right.
        transform.rotation = truncatedMocapRotation * rotationQuaternion_frontBack * rotationQuaternion_leftRight;
    }
}
