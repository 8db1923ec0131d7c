// Stand-in for the Oculus integration pieces the scripts use (OVRInput, OVRManager, OVRDisplay, OVRHaptics,
// OVRHapticsChannel, OVRHapticsClip, the CameraRig) and UnityEngine.XR.InputTracking.
// No headset or controller is connected: inputs read nothing, haptics play nowhere; the player raises
// the focus events, and a recenter resets the head pose and raises OVRDisplay.RecenteredPose.
using System;
using UnityEngine;

public static class OVRInput
{
    public enum Controller { None, Touch, Gamepad, LTrackedRemote, RTrackedRemote, Active }
    public enum Button { None, PrimaryIndexTrigger, PrimaryTouchpad }
    public enum RawButton { None, A, B, X, Y, Start, Back, LIndexTrigger, RIndexTrigger }
    public enum RawTouch { None, LThumbRest, RThumbRest }
    public enum RawAxis1D { None, LIndexTrigger, LHandTrigger, RIndexTrigger, RHandTrigger }
    public enum Axis2D { None, PrimaryTouchpad }
    public enum RawAxis2D { None, LThumbstick, RThumbstick }

    public static bool Get(Button virtualMask, Controller controllerMask = Controller.Active) => false;
    public static bool GetDown(Button virtualMask, Controller controllerMask = Controller.Active) => false;
    public static bool GetUp(Button virtualMask, Controller controllerMask = Controller.Active) => false;
    public static bool GetDown(RawButton rawMask, Controller controllerMask = Controller.Active) => false;
    public static bool GetUp(RawButton rawMask, Controller controllerMask = Controller.Active) => false;
    public static bool Get(RawTouch rawMask, Controller controllerMask = Controller.Active) => false;
    public static float Get(RawAxis1D rawMask, Controller controllerMask = Controller.Active) => 0f;
    public static Vector2 Get(Axis2D virtualMask, Controller controllerMask = Controller.Active) => Vector2.zero;
    public static Vector2 Get(RawAxis2D rawMask, Controller controllerMask = Controller.Active) => Vector2.zero;
    public static Controller GetActiveController() => Controller.None;
    public static Quaternion GetLocalControllerRotation(Controller controllerType) => Quaternion.identity;
    public static void SetControllerVibration(float frequency, float amplitude, Controller controllerMask = Controller.Active) { }
}

public class OVRManager : MonoBehaviour
{
    static OVRDisplay _display;

    static OVRManager()
    {
        Engine.resetters.Add(() => { InputFocusAcquired = null; InputFocusLost = null; _display = null; });
    }

    public static event Action InputFocusAcquired;
    public static event Action InputFocusLost;

    public static OVRDisplay display => _display ?? (_display = new OVRDisplay());

    // For the player: the application gained or lost input focus.
    internal static void SetInputFocus(bool focused) => (focused ? InputFocusAcquired : InputFocusLost)?.Invoke();
}

public class OVRDisplay
{
    public event Action RecenteredPose;

    internal void Recentered() => RecenteredPose?.Invoke();
}

public static class OVRHaptics
{
    public static readonly OVRHapticsChannel LeftChannel = new OVRHapticsChannel();
    public static readonly OVRHapticsChannel RightChannel = new OVRHapticsChannel();
}

public class OVRHapticsChannel
{
    internal OVRHapticsChannel() { }

    // No device to play on.
    public void Preempt(OVRHapticsClip clip) { }
}

public class OVRHapticsClip
{
    // Sized by the device's haptics buffer: no device, no samples.
    public OVRHapticsClip() => Samples = new byte[0];

    public OVRHapticsClip(byte[] samples, int samplesCount) => Samples = samples[..samplesCount];

    public byte[] Samples { get; private set; }
}

// The head rig: a child "TrackingSpace" holding the "CenterEyeAnchor" (the head camera).
public class CameraRig : MonoBehaviour
{
    public event Action<CameraRig> UpdatedAnchors;

    public Transform trackingSpace => transform.Find("TrackingSpace");
    public Transform centerEyeAnchor => trackingSpace.Find("CenterEyeAnchor");

    // The anchors hold the head pose the player sets; report them every frame.
    void Update() => UpdatedAnchors?.Invoke(this);
}

namespace UnityEngine.XR
{
    public static class InputTracking
    {
        // The current head pose becomes the tracking origin: each rig's head goes back to the
        // tracking space's origin and forward yaw (pitch and roll stay), then OVRDisplay tells of it.
        public static void Recenter()
        {
            foreach (CameraRig rig in Engine.FindComponents<CameraRig>())
            {
                Vector3 euler = rig.centerEyeAnchor.localRotation.eulerAngles;
                rig.centerEyeAnchor.localPosition = Vector3.zero;
                rig.centerEyeAnchor.localRotation = Quaternion.Euler(euler.x, 0f, euler.z);
            }
            OVRManager.display.Recentered();
        }
    }
}
