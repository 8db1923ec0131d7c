/*
 * Logs gamepad input to the console every frame, for checking that the named Input Manager buttons
 * and axes respond. Every name must be defined in the Input Manager, because Unity's Input throws
 * for an unknown name.
 */
using UnityEngine;

public class XboxControllerTester : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        // Called every frame, so axes held away from zero log once per frame.
        WriteInputToConsole();
    }

    void WriteInputToConsole() {
        // Buttons log only on the frame they go down. The re-read in the message returns the same
        // result, so it always prints True.
        if (Input.GetButtonDown("XboxA"))
            Debug.Log("input xbox_A: " + Input.GetButtonDown("XboxA"));
        if (Input.GetButtonDown("XboxB"))
            Debug.Log("input xbox_B: " + Input.GetButtonDown("XboxB"));
        if (Input.GetButtonDown("XboxX"))
            Debug.Log("input xbox_X: " + Input.GetButtonDown("XboxX"));
        if (Input.GetButtonDown("XboxY"))
            Debug.Log("input xbox_Y: " + Input.GetButtonDown("XboxY"));

        // Axes log whenever non-zero; the second read in the same frame gives the same value.
        if (Input.GetAxis("XboxLeftJoystickX") != 0)
            Debug.Log("input xbox_leftjoystick_X: " + Input.GetAxis("XboxLeftJoystickX"));
        if (Input.GetAxis("XboxLeftJoystickY") != 0)
            Debug.Log("input xbox_leftjoystick_Y: " + Input.GetAxis("XboxLeftJoystickY"));
        if (Input.GetButtonDown("XboxLeftJoystickClick"))
            Debug.Log("input xbox_leftjoystick_click: " + Input.GetButtonDown("XboxLeftJoystickClick"));

        if (Input.GetAxis("XboxRightJoystickX") != 0)
            Debug.Log("input xbox_rightjoystick_X: " + Input.GetAxis("XboxRightJoystickX"));
        if (Input.GetAxis("XboxRightJoystickY") != 0)
            Debug.Log("input xbox_rightjoystick_Y: " + Input.GetAxis("XboxRightJoystickY"));
        if (Input.GetButtonDown("XboxRightJoystickClick"))
            Debug.Log("input xbox_rightjoystick_click: " + Input.GetButtonDown("XboxRightJoystickClick"));

        if (Input.GetAxis("XboxDPadX") != 0)
            Debug.Log("input xbox_dpad_X: " + Input.GetAxis("XboxDPadX"));
        if (Input.GetAxis("XboxDPadY") != 0)
            Debug.Log("input xbox_dpad_Y: " + Input.GetAxis("XboxDPadY"));

        // The bumper is read as an axis, so it must be set up as an axis, not a button.
        if (Input.GetAxis("XboxLeftBumper") != 0)
            Debug.Log("input xbox_leftbumper axis value: " + Input.GetAxis("XboxLeftBumper"));
        if (Input.GetAxis("XboxLeftTrigger") != 0)
            Debug.Log("input xbox_lefttrigger: " + Input.GetAxis("XboxLeftTrigger"));
        if (Input.GetAxis("XboxRightTrigger") != 0)
            Debug.Log("input xbox_righttrigger: " + Input.GetAxis("XboxRightTrigger"));

        if (Input.GetButtonDown("XboxSelect"))
            Debug.Log("input xbox_select: " + Input.GetButtonDown("XboxSelect"));
        if (Input.GetButtonDown("XboxStart"))
            Debug.Log("input xbox_start: " + Input.GetButtonDown("XboxStart"));
    }
}
