/*
 * Turns the object to face the main camera each frame; the 180° turn makes its back face the
 * camera.
 */
using UnityEngine;

public class FaceCamera : MonoBehaviour
{
    Transform mainCameraTransform;

    void Start()
    {
        mainCameraTransform = GameObject.FindWithTag("MainCamera").transform;
    }

    void Update()
    {
        transform.LookAt(mainCameraTransform);
        transform.Rotate(0, 180, 0);
    }
}
