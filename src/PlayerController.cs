/*
 * Runs a single persistent VR player rig. Each frame it reads gamepad, keyboard, mouse and
 * OVRInput controllers into one set of per-frame axes and button flags, applies rotation directly,
 * and then passes the rest of the input on. In scene 0 the input goes to StartupAnimationManager;
 * in any other scene it drives movement, InterfaceManager and DiegeticMenuManager. Movement is a
 * damped throttle vector that is moved through a CharacterController, with collisions fed back
 * into the throttle. Each scene load resets the transform and fetches the scene's managers again,
 * so those references hold only after OnSceneLoaded has run. ConfirmQuit saves pause, menu and
 * rotation state, and SelectedCancel restores it, so the two must be called in that order.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Needs a CharacterController on the same object and a CameraRig component among its children,
/// because Awake and UpdateController use both directly.
/// </summary>
public class PlayerController : MonoBehaviour
{
    public bool useProfileData;

    /// <summary>
    /// Set by the first instance to run Awake. Later copies destroy themselves there, so this
    /// points at the one object that persists across scene loads.
    /// </summary>
    public static PlayerController instance { get; private set; }

    /// <summary>
    /// Multiplied by Time.deltaTime to give the per-frame dampFactor. At 60 fps (deltaTime about
    /// 0.0167) the factor is 0.5, so the tuning values below act per 1/30 s step.
    /// </summary>
    private float simulationRate = 30f;
    private float moveScaleMultiplier = 1f;
    private float rotationScaleMultiplier = 1f;
    private bool skipMouseRotation = true;

    /// <summary>
    /// Throttle added per unit of shaped stick input in each 1/30 s step. UpdateMovement scales it
    /// by dampFactor.
    /// </summary>
    public float Acceleration = 0.1f;

    /// <summary>
    /// Each frame the throttle is divided by 1 + Damping * dampFactor. With 0.3 and a dampFactor of
    /// 1, about 77% of it is left after each step.
    /// </summary>
    public float Damping = 0.3f;

    public float BackAndSideDampen = 1f;

    /// <summary>
    /// Upward throttle that Jump adds, multiplied by the object's world Y scale.
    /// </summary>
    public float JumpForce = 0.3f;

    /// <summary>
    /// Degrees per unit of shaped rotation input, applied once per frame in Update. It is not
    /// scaled by deltaTime, so the turn speed follows the frame rate.
    /// </summary>
    public float RotationAmount = 1.5f;

    /// <summary>
    /// When HmdRotatesY is false, this lets ResetOrientation restore the yaw recorded at the last
    /// scene load.
    /// </summary>
    public bool HmdResetsY = true;

    /// <summary>
    /// When true, UpdateTransform copies the headset's yaw onto this object each time the rig
    /// updates its anchors.
    /// </summary>
    public bool HmdRotatesY = true;

    /// <summary>
    /// World X limit in the viewer scenes. Passing it opens the quit confirmation, and
    /// SelectedCancel puts the player back 0.75 inside it.
    /// </summary>
    private float edgeOfTheWorld = 10f;

    // Input
    private Vector3 moveThrottle = Vector3.zero;
    /// <summary>
    /// Captured by ConfirmQuit and restored by SelectedCancel.
    /// </summary>
    private Quaternion savedPlayerRotation = Quaternion.identity;
    /// <summary>
    /// While set, UpdateMovement adds no new throttle. Throttle already built up still decays and
    /// still moves the controller.
    /// </summary>
    private bool haltUpdateMovement = false;

    /// <summary>
    /// Per-frame input state. CheckForUserInput clears all of these at its start and refills them,
    /// so each one holds only the current frame's input.
    /// </summary>
    private float zoom = 0f;
    private float leftTrigger = 0f;
    private float rightTrigger = 0f;
    private float horizontalRotation = 0f;
    private float verticalRotation = 0f;
    private Vector2 leftAxis = Vector2.zero;
    private Vector2 rightAxis = Vector2.zero;
    private Vector2 dpadAxis = Vector2.zero;
    private bool pressed0 = false;
    private bool pressed1 = false;
    private bool pressed2 = false;
    private bool pressed3 = false;
    private bool pressedB = false;
    private bool pressedX = false;
    private bool pressedY = false;
    private bool pressedESC = false;
    private bool pressedShiftBackspace = false;
    private bool pressedShiftTab = false;
    private bool pressedBack = false;
    private bool pressedStart = false;
    private bool submitButtonDown = false;
    private bool submitButtonUp = false;
    /// <summary>
    /// Trigger latches kept across frames. A trigger gives one submit-down when it rises past 0.9
    /// and one submit-up when it drops below 0.1; values in between change nothing.
    /// </summary>
    private bool xboxLeftTriggerPressed = false;
    private bool xboxRightTriggerPressed = false;
    /// <summary>
    /// When false, trigger and bracket zoom is ignored. Trigger presses made with the modifier then
    /// give haptic feedback instead.
    /// </summary>
    private bool zoomHotkeysEnabled = false;

    /// <summary>
    /// Saved by ConfirmQuit so that SelectedCancel can put the pause state and menu visibility back
    /// as they were.
    /// </summary>
    private bool savedPausedState = false;
    private bool savedDiegeticMenuState = false;

    /// <summary>
    /// Viewer-scene objects looked up by name. OnSceneLoaded assigns them only when a scene other
    /// than 0 loads.
    /// </summary>
    private GameObject cubeWallLogos;
    private GameObject belleIISimulation;
    private GameObject environment;

    /// <summary>
    /// Cached singletons. OnSceneLoaded fetches startupAnimationManager only for scene 0 and the
    /// next two only for other scenes, and Update uses each one only on the matching branch.
    /// confirmQuitManager is set once, in Start.
    /// </summary>
    private DiegeticMenuManager diegeticMenuManager;
    private InterfaceManager interfaceManager;
    private StartupAnimationManager startupAnimationManager;
    private ConfirmQuitManager confirmQuitManager;

    /// <summary>
    /// Build index of the last scene loaded. A value of 0 selects the startup-animation branch
    /// everywhere in this class.
    /// </summary>
    private int sceneIndex;

    /// <summary>
    /// ConfigureVRHeadset sets this during Awake, which runs before OnEnable reads it to subscribe
    /// to recentering.
    /// </summary>
    [HideInInspector]
    public bool oculusHeadset;

    [HideInInspector]
    public bool viveHeadset;
    /// <summary>
    /// Counted down in FixedUpdate. A new Touch haptic pulse is sent only when this is at or below
    /// zero, so pulses are at least one interval apart in fixed-step time.
    /// </summary>
    private float hapticPulseCountdown = 0f;
    private const float hapticPulseInterval = 0.01f;

    /// <summary>
    /// Double-click detection for tracked remotes. Two index-trigger presses less than 0.5 s apart
    /// set pressedStart.
    /// </summary>
    private bool isFirstClick = true;
    private bool submitButtonHeld = false;
    private float timeFirstClick = 0f;

    /// <summary>
    /// Stays true for 30 s after OVRInput last reported Touch as the active controller, so a short
    /// change of active controller does not switch the Touch mapping off.
    /// </summary>
    private bool OculusTouchActive;
    private float OculusTouchTime0 = 0f;
    private float OculusTouchMaxTimeDifference = 30f;

    /// <summary>
    /// Gamepad vibration timer. CheckForUserInput starts a 0.1 s pulse, and FixedUpdate turns
    /// vibration off when the timer runs out.
    /// </summary>
    private float ovrHapticTimer = 0f;
    private const float ovrHapticTimerDuration = 0.1f;
    /// <summary>
    /// Stays null unless a default OVRHapticsClip reports samples. Touch pulses are skipped while
    /// it is null.
    /// </summary>
    private OVRHapticsClip vibration;

    private CharacterController charController;

    /// <summary>
    /// Recorded at the end of OnSceneLoaded, after the scene's start pose has been applied.
    /// ResetOrientation returns to these values.
    /// </summary>
    private float initialYRotation;
    private Vector3 initialPosition = Vector3.zero;
    /// <summary>
    /// Start pose for every scene except 0. SelectedCancel also reuses its Y when pulling the
    /// player back from the edge.
    /// </summary>
    private Vector3 belleIIStartingPosition = new Vector3(5.78f, 1.5f, -5.29f);
    private float belleIIStartingAngle = -32f;

    /// <summary>
    /// Keeps only the first PlayerController, which becomes instance and survives scene loads. Any
    /// later one is destroyed at once with its whole GameObject, before it subscribes to anything.
    /// UpdateTransform is hooked to the rig's UpdatedAnchors here, so the headset's yaw is applied
    /// every time the rig updates.
    /// </summary>
    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);

            charController = gameObject.GetComponent<CharacterController>();

            CameraRig cameraRigComponent = gameObject.GetComponentInChildren(typeof(CameraRig)) as CameraRig;
            cameraRigComponent.UpdatedAnchors += UpdateTransform;

            ConfigureVRHeadset();

            savedPausedState = false;
        }
        else
            DestroyImmediate(gameObject);
    }

    /// <summary>
    /// Subscribes to OVR input-focus events and fetches ConfirmQuitManager. That manager must
    /// already exist here, because Hide is called on it straight away.
    /// </summary>
    private void Start()
    {
        OVRManager.InputFocusAcquired += OnInputFocusAcquired;
        OVRManager.InputFocusLost += OnInputFocusLost;

        confirmQuitManager = ConfirmQuitManager.instance;
        confirmQuitManager.Hide();
    }

    /// <summary>
    /// Resumes game time when input focus returns. In scenes other than 0 it also turns audio back
    /// on through TimeManager.
    /// </summary>
    private void OnInputFocusAcquired()
    {
        Time.timeScale = 1f;

        if (sceneIndex == 0)
        {
        }
        else
        {
            TimeManager.instance.EnableAudio();
        }
    }

    /// <summary>
    /// Freezes game time when input focus is lost, and in scenes other than 0 mutes audio. With a
    /// time scale of 0, FixedUpdate also stops, so both haptic timers pause too.
    /// </summary>
    private void OnInputFocusLost()
    {
        Time.timeScale = 0f;

        if (sceneIndex == 0)
        {
        }
        else
        {
            TimeManager.instance.DisableAudio();
        }
    }

    /// <summary>
    /// Subscribes to scene loads and, when the headset flag is set, to recentering. OnDisable
    /// removes both subscriptions. Both methods show the fade sphere.
    /// </summary>
    private void OnEnable()
    {
        SceneManager.sceneLoaded += OnSceneLoaded;

        FadeSphereManager.instance.Show();

        if (oculusHeadset)
        {
            OVRManager.display.RecenteredPose += ResetOrientation;
        }
    }

    private void OnDisable()
    {
        SceneManager.sceneLoaded -= OnSceneLoaded;

        FadeSphereManager.instance.Show();

        if (oculusHeadset)
        {
            OVRManager.display.RecenteredPose -= ResetOrientation;
        }
    }

    /// <summary>
    /// Runs for every scene load. It first resets the rig to the origin, then either fetches the
    /// startup manager (scene 0) or applies the fixed start pose and looks up the viewer objects by
    /// name. The resulting pose becomes the reference used by ResetOrientation.
    /// </summary>
    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        transform.rotation = Quaternion.identity;
        transform.position = Vector3.zero;

        sceneIndex = scene.buildIndex;

        if (sceneIndex == 0)
        {
            startupAnimationManager = StartupAnimationManager.instance;
        }
        else
        {
            // The rotation was reset to identity just above, so the yaw here is exactly -32
            // degrees and does not add to the previous scene's rotation.
            transform.Rotate(0f, belleIIStartingAngle, 0f);
            transform.position = belleIIStartingPosition;

            diegeticMenuManager = DiegeticMenuManager.instance;
            interfaceManager = InterfaceManager.instance;
            // GameObject.Find returns null for a name that isn't present. Update checks
            // cubeWallLogos before using it, while ConfirmQuit and SelectedCancel expect the other
            // two to be found.
            cubeWallLogos = GameObject.Find("CubeWallLogos");
            belleIISimulation = GameObject.Find("BelleIISimulation");
            environment = GameObject.Find("Environment");
        }

        initialYRotation = transform.rotation.eulerAngles.y;
        initialPosition = transform.localPosition;
    }

    /// <summary>
    /// Advances both haptic timers in fixed time. When ovrHapticTimer crosses zero, it turns off
    /// vibration on the active controller, ending the pulse started in CheckForUserInput.
    /// </summary>
    private void FixedUpdate()
    {
        if (hapticPulseCountdown > 0f)
        {
            hapticPulseCountdown -= Time.fixedDeltaTime;
        }

        if (ovrHapticTimer > 0f)
        {
            ovrHapticTimer -= Time.fixedDeltaTime;

            if (ovrHapticTimer <= 0f)
            {
                OVRInput.SetControllerVibration(0f, 0f, OVRInput.Controller.Active);
            }
        }
    }

    /// <summary>
    /// Skips the frame when the app is unfocused or StoreIntegration reports a pause. Otherwise it
    /// reads input and applies rotation, then returns early while the quit dialog is showing, so
    /// only looking around works there. If the dialog is not showing, the frame's input goes to the
    /// handlers for the current scene.
    /// </summary>
    private void Update()
    {
        if (!Application.isFocused)
        {
            return;
        }

        if (StoreIntegration.instance.gamePaused)
        {
            return;
        }

        CheckForUserInput();

        // Rotates about the object's own position, so turning never moves the player. Yaw uses the
        // object's local up axis and pitch its local right axis.
        if (!Mathf.Approximately(horizontalRotation, 0f))
        {
            transform.RotateAround(transform.position, transform.up, horizontalRotation * RotationAmount);
        }

        if (!Mathf.Approximately(verticalRotation, 0f))
        {
            transform.RotateAround(transform.position, transform.right, verticalRotation * RotationAmount);
        }

        if (confirmQuitManager.IsShowing())
        {
            return;
        }

        if (sceneIndex == 0)
        {
            // D-pad X scrubs the startup animation by 0.02 per unit per frame, and D-pad Y changes
            // its time scale by 0.01. The D-pad values are already squared with their sign, so a
            // half-pressed pad gives a quarter of the effect.
            if (!Mathf.Approximately(dpadAxis.x, 0f))
            {
                startupAnimationManager.AdjustElapsed(dpadAxis.x * 0.02f);
            }

            if (!Mathf.Approximately(dpadAxis.y, 0f))
            {
                startupAnimationManager.AdjustTimeScale(dpadAxis.y * 0.01f);
            }

            if (pressedX)
            {
                startupAnimationManager.TogglePause();
            }

            if (pressedBack || pressedESC)
            {
                startupAnimationManager.ShowConfirmQuitCanvas();
            }
        }
        else
        {
            // Movement runs before any menu or time changes. The left stick drives ground motion
            // and right stick Y drives height.
            UpdateController(leftAxis, rightAxis);

            if (!Mathf.Approximately(dpadAxis.x, 0f))
            {
                // In the viewer, D-pad X shifts the current time by 0.15 per unit per frame, and
                // D-pad Y changes playback speed by 0.1.
                interfaceManager.ModifyCurrentTime(dpadAxis.x * 0.15f);
            }

            if (!Mathf.Approximately(dpadAxis.y, 0f))
            {
                interfaceManager.ModifyFinePlaybackSpeed(dpadAxis.y * 0.1f);
            }

            if (pressedX)
            {
                interfaceManager.TogglePause();
            }

            // Back (also set by Tab with no modifier) starts the asynchronous return to the
            // Startup scene.
            if (pressedBack)
            {
                StartCoroutine(LoadStartupScene());
            }

            // Number keys 0 to 3, pressed without Shift or Control, choose a menu by name.
            if (pressed0)
            {
                diegeticMenuManager.SetMenuDisplayed("MainMenu");
            }

            if (pressed1)
            {
                diegeticMenuManager.SetMenuDisplayed("TransformMenu");
            }

            if (pressed2)
            {
                diegeticMenuManager.SetMenuDisplayed("DetectorMenu");
            }

            if (pressed3)
            {
                diegeticMenuManager.SetMenuDisplayed("ParticleMenu");
            }

            if (pressedStart)
            {
                diegeticMenuManager.ToggleMenu();
            }

            if (pressedB)
            {
                interfaceManager.ToggleDeadParticles();
            }

            if (pressedY)
            {
                interfaceManager.ToggleDetectorHits();
            }

            if (!Mathf.Approximately(zoom, 0))
            {
                // Zoom is positive for the right trigger or ] and negative for the left trigger or
                // [. Each frame it changes the scale by 1% of its value.
                interfaceManager.ModifyBelleIIScaleAbsolute(zoom * 0.01f);
            }

            // Shift+Backspace or Shift+Delete toggles the logo wall, but only if that object was
            // found.
            if (pressedShiftBackspace && cubeWallLogos)
            {
                cubeWallLogos.SetActive(!cubeWallLogos.activeSelf);
            }

            // Moving past X = 10 or pressing Escape opens the quit confirmation.
            if (transform.position.x > edgeOfTheWorld || pressedESC)
            {
                ConfirmQuit();
            }
        }
    }

    /// <summary>
    /// Called by CameraRig after it updates its anchors. It sets this object's yaw to the headset's
    /// yaw and drops pitch and roll. The tracking space's world pose is saved first and put back
    /// afterwards, so turning the parent does not move or turn the tracked view. Only the body's
    /// facing changes, and UpdateMovement then uses that facing as its forward direction.
    /// </summary>
    public void UpdateTransform(CameraRig rig)
    {
        Transform root = rig.trackingSpace;
        Transform centerEye = rig.centerEyeAnchor;

        if (HmdRotatesY)
        {
            Vector3 prevPos = root.position;
            Quaternion prevRot = root.rotation;
            transform.rotation = Quaternion.Euler(0.0f, centerEye.rotation.eulerAngles.y, 0.0f);
            root.position = prevPos;
            root.rotation = prevRot;
        }
    }

    /// <summary>
    /// Adds this frame's input to the throttle, damps it and moves the CharacterController. Any gap
    /// between the intended and actual position, such as from a collision, is fed back into the
    /// throttle so that blocked motion does not keep building up.
    /// </summary>
    private void UpdateController(Vector2 leftAxis, Vector2 rightAxis)
    {
        UpdateMovement(leftAxis, rightAxis);

        // With simulationRate 30 and deltaTime 1/30, dampFactor is 1. The throttle then shrinks by
        // a factor of 1/1.3, and the controller moves by the whole throttle.
        float dampFactor = (simulationRate * Time.deltaTime);
        moveThrottle /= (1 + Damping * dampFactor);

        // Once the squared length falls below 1e-10 (about 1e-5 units), the throttle is set to
        // zero instead of shrinking forever.
        if (moveThrottle.sqrMagnitude < 1e-10f)
        {
            moveThrottle = Vector3.zero;
        }
        else
        {
            Vector3 movement = moveThrottle * dampFactor;

            Vector3 predictedPos = transform.localPosition + movement;
            charController.Move(movement);
            Vector3 actualPos = transform.localPosition;

            // Example: throttle (0,0,1) with a dampFactor of 1, and a wall stops the move after
            // 0.4. The difference of -0.6 is added back, leaving a throttle of (0,0,0.4).
            if (predictedPos != actualPos)
            {
                moveThrottle += (actualPos - predictedPos) / dampFactor;
            }
        }
    }

    /// <summary>
    /// Builds an orientation from yaw only, so looking up or down never turns forward input into
    /// vertical motion. Each stick value is squared with its sign kept, which gives finer control
    /// near the center: 0.5 contributes 0.25 and 1 contributes 1.
    /// </summary>
    private void UpdateMovement(Vector2 leftAxis, Vector2 rightAxis)
    {
        if (haltUpdateMovement)
        {
            return;
        }

        float dampFactor = (simulationRate * Time.deltaTime);
        float accelFactor = Acceleration * dampFactor;

        Quaternion orientation = transform.rotation;
        Vector3 euler = orientation.eulerAngles;
        euler.z = euler.x = 0;
        orientation = Quaternion.Euler(euler);

        float forwardContribution = leftAxis.y * Mathf.Abs(leftAxis.y);
        float strafeContribution = leftAxis.x * Mathf.Abs(leftAxis.x);
        float upContribution = rightAxis.y * Mathf.Abs(rightAxis.y);

        // With Acceleration 0.1 and a dampFactor of 1, full forward stick adds 0.1 per frame to
        // the throttle along the facing direction.
        moveThrottle += orientation * (forwardContribution * accelFactor * Vector3.forward);
        moveThrottle += orientation * (strafeContribution * accelFactor * Vector3.right);
        moveThrottle += orientation * (upContribution * accelFactor * Vector3.up);
    }

    /// <summary>
    /// When run as a coroutine, turns off vibration on the active controller after the given delay.
    /// </summary>
    private System.Collections.IEnumerator DisableHaptics(float interval)
    {
        yield return new WaitForSeconds(interval);

        OVRInput.SetControllerVibration(0f, 0f, OVRInput.Controller.Active);
    }

    /// <summary>
    /// True only in the frame the press was found, because CheckForUserInput clears the flag at the
    /// start of each frame. It combines the gamepad button, the triggers, remotes, Touch and the
    /// space bar.
    /// </summary>
    public bool GetSubmitButtonDown()
    {
        return (submitButtonDown == true);
    }

    public bool GetSubmitButtonUp()
    {
        return (submitButtonUp == true);
    }

    /// <summary>
    /// True only in the frame Tab goes down while Shift is held.
    /// </summary>
    public bool GetShiftTab()
    {
        return (pressedShiftTab == true);
    }

    /// <summary>
    /// Clears every per-frame flag, then reads each input source in turn: the platform joystick
    /// mapping, trigger-to-submit edges, OVRInput remotes and Touch (which replace stick values),
    /// then keyboard and mouse (which overwrite a value only when pressed). Last, it squares
    /// rotation and D-pad values with their sign kept. When two sources set the same field, the
    /// later one wins, except where the code uses = true or |=.
    /// </summary>
    public void CheckForUserInput()
    {
        leftAxis = Vector2.zero;
        rightAxis = Vector2.zero;
        dpadAxis = Vector2.zero;

        zoom = 0f;

        leftTrigger = 0f;
        rightTrigger = 0f;

        horizontalRotation = 0f;
        verticalRotation = 0f;

        pressedShiftBackspace = false;
        pressedShiftTab = false;

        pressed0 = false;
        pressed1 = false;
        pressed2 = false;
        pressed3 = false;

        pressedB = false;
        pressedX = false;
        pressedY = false;

        pressedESC = false;
        pressedBack = false;
        pressedStart = false;

        submitButtonDown = false;
        submitButtonUp = false;

        // True while a shoulder button is held. It turns the triggers into zoom and the right
        // stick into free pitch and yaw.
        bool modifyViaControllerModeSwitch = false;

        // Controller

        switch (Application.platform)
        {
            // Each platform has its own joystick axis and button names. Stick Y axes are negated
            // here, and UpdateMovement treats a positive leftAxis.y as forward.
            case RuntimePlatform.WindowsPlayer:
            case RuntimePlatform.WindowsEditor:
                modifyViaControllerModeSwitch = Input.GetButton("Button4") || Input.GetButton("Button5");

                leftAxis.x = Input.GetAxis("AxisX");
                leftAxis.y = -Input.GetAxis("AxisY");
                rightAxis.x = Input.GetAxis("Axis4");
                rightAxis.y = -Input.GetAxis("Axis5");
                dpadAxis.x = Input.GetAxis("Axis6");
                dpadAxis.y = Input.GetAxis("Axis7");

                if (Input.GetButtonDown("Button6"))
                {
                    pressedBack = true;
                }

                if (Input.GetButtonDown("Button7"))
                {
                    pressedStart = true;
                }

                if (Input.GetButtonDown("Button1"))
                {
                    pressedB = true;
                }

                if (Input.GetButtonDown("Button2"))
                {
                    pressedX = true;
                }

                if (Input.GetButtonDown("Button3"))
                {
                    pressedY = true;
                }

                submitButtonDown = Input.GetButtonDown("Button0");
                submitButtonUp = Input.GetButtonUp("Button0");

                leftTrigger = Input.GetAxis("Axis9");
                rightTrigger = Input.GetAxis("Axis10");

                break;
            case RuntimePlatform.OSXEditor:
            case RuntimePlatform.OSXPlayer:
                modifyViaControllerModeSwitch = Input.GetButton("Button13") || Input.GetButton("Button14");

                leftAxis.x = Input.GetAxis("AxisX");
                leftAxis.y = -Input.GetAxis("AxisY");
                rightAxis.x = Input.GetAxis("Axis3");
                rightAxis.y = -Input.GetAxis("Axis4");

                // On this platform the D-pad arrives as buttons, so each direction sets a full ±1.
                // If opposite directions are both held, the one checked later wins.
                if (Input.GetButton("Button7"))
                {
                    dpadAxis.x = -1f;
                }

                if (Input.GetButton("Button8"))
                {
                    dpadAxis.x = 1f;
                }

                if (Input.GetButton("Button5"))
                {
                    dpadAxis.y = 1f;
                }

                if (Input.GetButton("Button6"))
                {
                    dpadAxis.y = -1f;
                }

                if (Input.GetButtonDown("Button10"))
                {
                    pressedBack = true;
                }

                if (Input.GetButtonDown("Button9"))
                {
                    pressedStart = true;
                }

                if (Input.GetButtonDown("Button17"))
                {
                    pressedB = true;
                }

                if (Input.GetButtonDown("Button18"))
                {
                    pressedX = true;
                }

                if (Input.GetButtonDown("Button19"))
                {
                    pressedY = true;
                }

                submitButtonDown = Input.GetButtonDown("Button16");
                submitButtonUp = Input.GetButtonUp("Button16");

                leftTrigger = Input.GetAxis("Axis5");
                rightTrigger = Input.GetAxis("Axis6");

                break;
            case RuntimePlatform.LinuxPlayer:
            case RuntimePlatform.LinuxEditor:
                modifyViaControllerModeSwitch = Input.GetButton("Button4") || Input.GetButton("Button5");

                leftAxis.x = Input.GetAxis("AxisX");
                leftAxis.y = -Input.GetAxis("AxisY");
                rightAxis.x = Input.GetAxis("Axis4");
                rightAxis.y = -Input.GetAxis("Axis5");
                dpadAxis.x = Input.GetAxis("Axis7");
                dpadAxis.y = Input.GetAxis("Axis8");

                if (Input.GetButtonDown("Button6"))
                {
                    pressedBack = true;
                }

                if (Input.GetButtonDown("Button7"))
                {
                    pressedStart = true;
                }

                if (Input.GetButtonDown("Button1"))
                {
                    pressedB = true;
                }

                if (Input.GetButtonDown("Button2"))
                {
                    pressedX = true;
                }

                if (Input.GetButtonDown("Button3"))
                {
                    pressedY = true;
                }

                submitButtonDown = Input.GetButtonDown("Button0");
                submitButtonUp = Input.GetButtonUp("Button0");

                leftTrigger = Input.GetAxis("Axis3");
                rightTrigger = Input.GetAxis("Axis6");

                break;
            // The digital trigger buttons force the trigger value to 1, so either source reaches
            // the 0.9 threshold used below.
            case RuntimePlatform.Android:
                modifyViaControllerModeSwitch = Input.GetButton("Button4") || Input.GetButton("Button5");

                if (Input.GetButtonDown("Button1"))
                {
                    pressedB = true;
                }

                if (Input.GetButtonDown("Button2"))
                {
                    pressedX = true;
                }

                if (Input.GetButtonDown("Button3"))
                {
                    pressedY = true;
                }

                if (Input.GetButtonDown("Button11"))
                {
                    pressedBack = true;
                }

                if (Input.GetButtonDown("Button10"))
                {
                    pressedStart = true;
                }

                submitButtonDown = Input.GetButtonDown("Button0");
                submitButtonUp = Input.GetButtonUp("Button0");

                leftAxis.x = Input.GetAxis("AxisX");
                leftAxis.y = -Input.GetAxis("AxisY");
                rightAxis.x = Input.GetAxis("Axis3");
                rightAxis.y = -Input.GetAxis("Axis4");
                dpadAxis.x = Input.GetAxis("Axis5");
                dpadAxis.y = -Input.GetAxis("Axis6");

                leftTrigger = Input.GetAxis("Axis13");
                rightTrigger = Input.GetAxis("Axis12");

                if (Input.GetButton("Button6"))
                {
                    leftTrigger = 1;
                }

                if (Input.GetButton("Button7"))
                {
                    rightTrigger = 1;
                }

                break;
        }

        // With a shoulder button held, the triggers zoom: right zooms in, left out. If zoom is
        // disabled they start a single 0.1 s gamepad vibration instead, which can't restart until
        // FixedUpdate has run the timer out.
        if (modifyViaControllerModeSwitch)
        {
            if (leftTrigger != 0f || rightTrigger != 0f)
            {
                if (zoomHotkeysEnabled)
                {
                    zoom -= leftTrigger;
                    zoom += rightTrigger;
                }
                else if (ovrHapticTimer <= 0f)
                {
                    ovrHapticTimer = ovrHapticTimerDuration;
                    OVRInput.SetControllerVibration(0.02f, 1f, OVRInput.Controller.Gamepad);
                }
            }
        }
        else
        {
            // Without the modifier, each trigger acts as a submit button with hysteresis. For
            // example, a left trigger rising from 0.5 to 0.95 sets submitButtonDown once. It must
            // then drop below 0.1 before submitButtonUp fires and a new press can register.
            if (xboxLeftTriggerPressed && leftTrigger < 0.1f)
            {
                xboxLeftTriggerPressed = false;
                submitButtonUp = true;
            }
            else if (!xboxLeftTriggerPressed && leftTrigger > 0.9f)
            {
                xboxLeftTriggerPressed = true;
                submitButtonDown = true;
            }

            if (xboxRightTriggerPressed && rightTrigger < 0.1f)
            {
                xboxRightTriggerPressed = false;
                submitButtonUp = true;
            }
            else if (!xboxRightTriggerPressed && rightTrigger > 0.9f)
            {
                xboxRightTriggerPressed = true;
                submitButtonDown = true;
            }
        }

        if (oculusHeadset)
        {
            // With a tracked remote, the index trigger becomes submit and the stick values read
            // earlier are thrown away, so only the touchpad drives motion.
            if (Application.platform == RuntimePlatform.Android)
            {
                bool leftController = OVRInput.GetActiveController() == OVRInput.Controller.LTrackedRemote;
                bool rightController = OVRInput.GetActiveController() == OVRInput.Controller.RTrackedRemote;

                if (leftController || rightController)
                {
                    submitButtonDown = OVRInput.GetDown(OVRInput.Button.PrimaryIndexTrigger, OVRInput.Controller.Active);
                    submitButtonUp = OVRInput.GetUp(OVRInput.Button.PrimaryIndexTrigger, OVRInput.Controller.Active);

                    // A pending first click expires after 0.5 s. A slow second press then starts a
                    // new pair instead of counting as a double click.
                    if (!isFirstClick && (Time.time - timeFirstClick) >= 0.50f)
                    {
                        isFirstClick = true;
                    }

                    if (submitButtonDown)
                    {
                        submitButtonHeld = true;

                        // Example: a press at t=2.0 records the first click, and a press at t=2.3
                        // sets pressedStart and resets. If the second press came at t=2.6 instead,
                        // the expiry check would already have reset, so it would count as a new
                        // first click.
                        if (isFirstClick)
                        {
                            isFirstClick = false;
                            timeFirstClick = Time.time;
                        }
                        else
                        {
                            if ((Time.time - timeFirstClick) < 0.50f)
                            {
                                pressedStart = true;
                            }

                            isFirstClick = true;
                        }
                    }

                    if (submitButtonUp)
                    {
                        submitButtonHeld = false;
                    }

                    leftAxis = Vector2.zero;
                    rightAxis = Vector2.zero;
                    dpadAxis = Vector2.zero;

                    if (OVRInput.Get(OVRInput.Button.PrimaryTouchpad, OVRInput.Controller.Active) == true)
                    {
                        Vector2 primary2DAxis = OVRInput.Get(OVRInput.Axis2D.PrimaryTouchpad, OVRInput.Controller.Active);
                        Quaternion currentRemoteRotation = (leftController) ? OVRInput.GetLocalControllerRotation(OVRInput.Controller.LTrackedRemote) : OVRInput.GetLocalControllerRotation(OVRInput.Controller.RTrackedRemote);

                        // If the remote is pointing towards the display
                        if (Mathf.Abs((currentRemoteRotation * Vector3.forward).y) > 0.8f)
                        {
                            // If the index trigger is pressed
                            if (submitButtonHeld)
                            {
                                // Touchpad positions within a radius of 0.5 are ignored. Beyond
                                // that, Y is used only when its size is more than 1.4 times that
                                // of X; otherwise X is used. For (0.6, 0.5), 0.5 is not above
                                // 0.84, so dpadAxis.x becomes 0.6.
                                if (primary2DAxis.sqrMagnitude > 0.25f)
                                {
                                    if (Mathf.Abs(primary2DAxis.y) > 1.4f * Mathf.Abs(primary2DAxis.x))
                                    {
                                        dpadAxis.y = primary2DAxis.y;
                                    }
                                    else
                                    {
                                        dpadAxis.x = primary2DAxis.x;
                                    }
                                }
                            }
                            else
                            {
                                // Without the trigger held, the touchpad stands in for the right
                                // stick, so it turns the player or changes height further down.
                                rightAxis = primary2DAxis;
                            }
                        }
                        else
                        {
                            if (submitButtonHeld)
                            {
                                // When the remote points elsewhere with the trigger held, a
                                // touchpad click in a clear direction acts as a button: up for Y,
                                // right for B, left for X. Down and diagonals within the 1.4 ratio
                                // do nothing.
                                if (OVRInput.GetDown(OVRInput.Button.PrimaryTouchpad, OVRInput.Controller.Active) && primary2DAxis.sqrMagnitude > 0.25f)
                                {
                                    if (Mathf.Abs(primary2DAxis.y) > 1.4f * Mathf.Abs(primary2DAxis.x))
                                    {
                                        if (primary2DAxis.y > 0f)
                                        {
                                            pressedY = true;
                                        }
                                    }
                                    else if (Mathf.Abs(primary2DAxis.x) > 1.4f * Mathf.Abs(primary2DAxis.y))
                                    {
                                        if (primary2DAxis.x > 0f)
                                        {
                                            pressedB = true;
                                        }
                                        else
                                        {
                                            pressedX = true;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Without the trigger held, the touchpad stands in for the left
                                // stick and walks the player.
                                leftAxis = primary2DAxis;
                            }
                        }
                    }
                }
            }

            // Example: if Touch was last active at t=100, its mapping stays on until t passes 130.
            float currentTime = Time.time;

            if (OVRInput.GetActiveController() == OVRInput.Controller.Touch)
            {
                OculusTouchActive = true;
                OculusTouchTime0 = currentTime;
            }
            else if ((currentTime - OculusTouchTime0) > OculusTouchMaxTimeDifference)
            {
                OculusTouchActive = false;
            }

            // Touch input replaces the stick, D-pad and zoom values from earlier sources. It also
            // sets B, X, Y, Back and Start directly, which discards gamepad presses of those
            // buttons in the same frame.
            if (OculusTouchActive)
            {
                zoom = 0f;
                dpadAxis = Vector2.zero;

                leftAxis = OVRInput.Get(OVRInput.RawAxis2D.LThumbstick, OVRInput.Controller.Active);
                rightAxis = OVRInput.Get(OVRInput.RawAxis2D.RThumbstick, OVRInput.Controller.Active);

                submitButtonDown |= OVRInput.GetDown(OVRInput.RawButton.A, OVRInput.Controller.Active);
                submitButtonUp |= OVRInput.GetUp(OVRInput.RawButton.A, OVRInput.Controller.Active);

                pressedB = OVRInput.GetDown(OVRInput.RawButton.B, OVRInput.Controller.Active);
                pressedX = OVRInput.GetDown(OVRInput.RawButton.X, OVRInput.Controller.Active);
                pressedY = OVRInput.GetDown(OVRInput.RawButton.Y, OVRInput.Controller.Active);

                pressedBack = OVRInput.GetDown(OVRInput.RawButton.Back, OVRInput.Controller.Active);
                pressedStart = OVRInput.GetDown(OVRInput.RawButton.Start, OVRInput.Controller.Active);

                // With a thumb on either thumb rest, the index triggers zoom (or pulse haptics
                // when zoom is off) and the grip triggers act as D-pad Y. Otherwise the index
                // triggers are submit buttons and the grips act as D-pad X.
                if (OVRInput.Get(OVRInput.RawTouch.LThumbRest, OVRInput.Controller.Active) || OVRInput.Get(OVRInput.RawTouch.RThumbRest, OVRInput.Controller.Active))
                {
                    float leftIndexTrigger = OVRInput.Get(OVRInput.RawAxis1D.LIndexTrigger, OVRInput.Controller.Active);
                    float rightIndexTrigger = OVRInput.Get(OVRInput.RawAxis1D.RIndexTrigger, OVRInput.Controller.Active);

                    if (zoomHotkeysEnabled)
                    {
                        zoom -= leftIndexTrigger;
                        zoom += rightIndexTrigger;
                    }
                    else if (vibration != null && hapticPulseCountdown <= 0f)
                    {
                        hapticPulseCountdown = hapticPulseInterval;

                        if (!Mathf.Approximately(leftIndexTrigger, 0f))
                        {
                            OVRHaptics.LeftChannel.Preempt(vibration);
                        }

                        if (!Mathf.Approximately(rightIndexTrigger, 0f))
                        {
                            OVRHaptics.RightChannel.Preempt(vibration);
                        }
                    }

                    dpadAxis.y -= OVRInput.Get(OVRInput.RawAxis1D.LHandTrigger, OVRInput.Controller.Active);
                    dpadAxis.y += OVRInput.Get(OVRInput.RawAxis1D.RHandTrigger, OVRInput.Controller.Active);
                }
                else
                {
                    if (OVRInput.GetDown(OVRInput.RawButton.LIndexTrigger, OVRInput.Controller.Active))
                    {
                        submitButtonDown = true;
                    }

                    if (OVRInput.GetDown(OVRInput.RawButton.RIndexTrigger, OVRInput.Controller.Active))
                    {
                        submitButtonDown = true;
                    }

                    if (OVRInput.GetUp(OVRInput.RawButton.LIndexTrigger, OVRInput.Controller.Active))
                    {
                        submitButtonUp = true;
                    }

                    if (OVRInput.GetUp(OVRInput.RawButton.RIndexTrigger, OVRInput.Controller.Active))
                    {
                        submitButtonUp = true;
                    }

                    dpadAxis.x -= OVRInput.Get(OVRInput.RawAxis1D.LHandTrigger, OVRInput.Controller.Active);
                    dpadAxis.x += OVRInput.Get(OVRInput.RawAxis1D.RHandTrigger, OVRInput.Controller.Active);
                }
            }
        }

        // Use right axis for horizontal and vertical rotation

        if (modifyViaControllerModeSwitch)
        {
            horizontalRotation = rightAxis.x;
            verticalRotation = -rightAxis.y;
            rightAxis = Vector2.zero;
        }
        else if (rightAxis.sqrMagnitude > 0.1f)
        {
            if (Mathf.Abs(rightAxis.x) > 1.4f * Mathf.Abs(rightAxis.y))
            {
                horizontalRotation = rightAxis.x;
                rightAxis.y = 0f;
            }
        }

        bool pressedShift = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
        bool pressedControl = Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl);

        if (!pressedShift && !pressedControl)
        {
            pressed0 = Input.GetKeyDown(KeyCode.Alpha0);
            pressed1 = Input.GetKeyDown(KeyCode.Alpha1);
            pressed2 = Input.GetKeyDown(KeyCode.Alpha2);
            pressed3 = Input.GetKeyDown(KeyCode.Alpha3);
        }

        if (!pressedShift && !pressedControl)
        {
            if (Input.GetKeyDown(KeyCode.Tab))
            {
                pressedBack = true;
            }
        }

        // Shift+Tab is reported on its own, while Tab with no modifier acts as Back above.
        pressedShiftTab = (pressedShift && Input.GetKeyDown(KeyCode.Tab));

        pressedESC = (Input.GetKeyDown(KeyCode.Escape));

        pressedShiftBackspace = (!pressedControl) && pressedShift && (Input.GetKeyDown(KeyCode.Backspace) || Input.GetKeyDown(KeyCode.Delete));

        // Use left axis for X and Z translation

        if (Input.GetKey(KeyCode.A))
        {
            // Keys overwrite the axis with 0.8. When opposite keys are both held, the later check
            // wins: D over A and W over S.
            leftAxis.x = -0.8f;
        }

        if (Input.GetKey(KeyCode.D))
        {
            leftAxis.x = 0.8f;
        }

        if (Input.GetKey(KeyCode.S))
        {
            leftAxis.y = -0.8f;
        }

        if (Input.GetKey(KeyCode.W))
        {
            leftAxis.y = 0.8f;
        }

        // Use right axis for Y translation

        if (Input.GetKey(KeyCode.K))
        {
            rightAxis.y = -0.8f;
        }

        if (Input.GetKey(KeyCode.I))
        {
            rightAxis.y = 0.8f;
        }

        if (zoomHotkeysEnabled)
        {
            if (Input.GetKey(KeyCode.LeftBracket))
            {
                // The bracket keys zoom only while zoom hotkeys are enabled. ] wins if both are
                // held.
                zoom = -0.8f;
            }

            if (Input.GetKey(KeyCode.RightBracket))
            {
                zoom = 0.8f;
            }
        }

        if (Input.GetKey(KeyCode.LeftArrow))
        {
            dpadAxis.x = -0.8f;
        }

        if (Input.GetKey(KeyCode.RightArrow))
        {
            dpadAxis.x = 0.8f;
        }

        if (Input.GetKey(KeyCode.DownArrow))
        {
            dpadAxis.y = -0.8f;
        }

        if (Input.GetKey(KeyCode.UpArrow))
        {
            dpadAxis.y = 0.8f;
        }

        // Space acts as submit, both down and up, in addition to any controller source.
        if (Input.GetKeyDown(KeyCode.Space))
        {
            submitButtonDown = true;
        }

        if (Input.GetKeyUp(KeyCode.Space))
        {
            submitButtonUp = true;
        }

        if (Input.GetKeyDown(KeyCode.B))
        {
            pressedB = true;
        }

        if (Input.GetKeyDown(KeyCode.X))
        {
            pressedX = true;
        }

        if (Input.GetKeyDown(KeyCode.Y))
        {
            pressedY = true;
        }

        if (Input.GetKeyDown(KeyCode.Return))
        {
            pressedStart = true;
        }

        // Shift and Control scale the analog values from every source read above. Holding both
        // gives 1.25 * 0.5 = 0.625.
        float manualRotationSpeed = 0.5f;

        if (pressedShift)
        {
            manualRotationSpeed *= 1.25f;
            zoom *= 1.25f;
            leftAxis *= 1.25f;
            rightAxis *= 1.25f;
            dpadAxis *= 1.25f;
        }

        if (pressedControl)
        {
            manualRotationSpeed *= 0.5f;
            zoom *= 0.5f;
            leftAxis *= 0.5f;
            rightAxis *= 0.5f;
            dpadAxis *= 0.5f;
        }

        // Q/E and R/F overwrite rotation with the adjusted speed: 0.5 plain, 0.625 with Shift,
        // 0.25 with Control. After the squaring below, plain Q gives -0.25.
        if (Input.GetKey(KeyCode.Q))
        {
            horizontalRotation = -manualRotationSpeed;
        }

        if (Input.GetKey(KeyCode.E))
        {
            horizontalRotation = manualRotationSpeed;
        }

        if (Input.GetKey(KeyCode.R))
        {
            verticalRotation = -manualRotationSpeed;
        }

        if (Input.GetKey(KeyCode.F))
        {
            verticalRotation = manualRotationSpeed;
        }

        // M toggles mouse look, which is off at start.
        if (Input.GetKeyDown(KeyCode.M))
        {
            skipMouseRotation = !skipMouseRotation;
        }

        // On frames where the mouse moves, its input replaces keyboard and stick rotation.
        if (!skipMouseRotation)
        {
            if (Input.GetAxis("Mouse X") != 0f)
            {
                horizontalRotation = Input.GetAxis("Mouse X");
            }

            if (Input.GetAxis("Mouse Y") != 0f)
            {
                verticalRotation = Input.GetAxis("Mouse Y");
            }
        }

        // Squaring with the sign kept softens small inputs: 0.5 becomes 0.25 and -1 stays -1. A
        // Shift-boosted 0.8 arrow key reaches 1.0 and stays 1.0.
        horizontalRotation *= Mathf.Abs(horizontalRotation);
        verticalRotation *= Mathf.Abs(verticalRotation);

        dpadAxis.x *= Mathf.Abs(dpadAxis.x);
        dpadAxis.y *= Mathf.Abs(dpadAxis.y);
    }

    /// <summary>
    /// Read by both the controller and the keyboard zoom paths in CheckForUserInput.
    /// </summary>
    public void SetZoomHotkeysEnabled(bool flag)
    {
        zoomHotkeysEnabled = flag;
    }

    /// <summary>
    /// Opens the quit dialog only if it isn't already showing. It records the rotation, pauses
    /// through TimeManager if not already paused, hides the diegetic menu if it was shown, and
    /// deactivates the simulation and environment objects. It uses diegeticMenuManager,
    /// belleIISimulation and environment, which OnSceneLoaded assigns only for scenes other than 0.
    /// </summary>
    public void ConfirmQuit()
    {
        if (!confirmQuitManager.IsShowing())
        {
            savedPlayerRotation = transform.rotation;

            savedPausedState = TimeManager.instance.GetPausedStatus();
            if (!savedPausedState)
            {
                TimeManager.instance.TogglePause();
            }

            savedDiegeticMenuState = diegeticMenuManager.Enabled();
            if (savedDiegeticMenuState)
            {
                diegeticMenuManager.HideMenu();
            }

            belleIISimulation.SetActive(false);
            environment.SetActive(false);

            confirmQuitManager.Show();
        }
    }

    /// <summary>
    /// Application.Quit has no effect when running in the editor.
    /// </summary>
    public void SelectedQuit()
    {
        Application.Quit();
    }

    /// <summary>
    /// Closes the dialog and restores the saved rotation. In scene 0 it shows the startup loading
    /// canvas again. In other scenes it reactivates the viewer objects and puts back the saved
    /// pause and menu states.
    /// </summary>
    public void SelectedCancel()
    {
        confirmQuitManager.Hide();

        transform.rotation = savedPlayerRotation;

        if (sceneIndex == 0)
        {
            startupAnimationManager.ShowLoadingCanvas();
        }
        else
        {
            belleIISimulation.SetActive(true);
            environment.SetActive(true);

            // Toggles only when the current pause state differs from the saved one, so a player
            // who was paused before the dialog stays paused.
            if (savedPausedState != TimeManager.instance.GetPausedStatus())
            {
                TimeManager.instance.TogglePause();
            }

            if (savedDiegeticMenuState)
            {
                diegeticMenuManager.ShowMenu();
            }

            // Runs when the dialog was opened by passing the edge. The player is moved back to
            // 0.75 inside it at the start height, and lined up in Z with the front exit label when
            // Z is positive or the back one otherwise. Throttle and stick input are cleared so the
            // player does not drift out again. Example: (10.2, 1.5, 1.3) becomes (9.25, 1.5, front
            // label Z).
            if (transform.position.x >= edgeOfTheWorld)
            {
                Vector3 updatedPosition = transform.position;

                updatedPosition.x = edgeOfTheWorld - 0.75f;
                updatedPosition.y = belleIIStartingPosition.y;

                // The exit labels are looked up by name under Environment's CubeIntegratedUI child
                // each time this runs.
                Transform parent = environment.transform.Find("CubeIntegratedUI");

                if (updatedPosition.z > 0f)
                {
                    updatedPosition.z = parent.Find("DoorExitLabelFront").position.z;
                }
                else
                {
                    updatedPosition.z = parent.Find("DoorExitLabelBack").position.z;
                }

                transform.position = updatedPosition;
                moveThrottle = Vector3.zero;

                leftAxis = Vector2.zero;
                rightAxis = Vector2.zero;
            }
        }
    }

    /// <summary>
    /// Adds upward throttle only while the controller is grounded, and reports whether it did.
    /// UpdateController then moves and damps that throttle like any other.
    /// </summary>
    public bool Jump()
    {
        if (!charController.isGrounded)
            return false;

        moveThrottle += new Vector3(0, transform.lossyScale.y * JumpForce, 0);
        return true;
    }

    /// <summary>
    /// Clears the throttle so that no further movement follows from it.
    /// </summary>
    public void Stop()
    {
        charController.Move(Vector3.zero);
        moveThrottle = Vector3.zero;
    }

    public void GetMoveScaleMultiplier(ref float val)
    {
        val = moveScaleMultiplier;
    }

    public void SetMoveScaleMultiplier(float val)
    {
        moveScaleMultiplier = val;
    }

    public void GetRotationScaleMultiplier(ref float val)
    {
        val = rotationScaleMultiplier;
    }

    public void SetRotationScaleMultiplier(float val)
    {
        rotationScaleMultiplier = val;
    }

    public void GetskipMouseRotation(ref bool flag)
    {
        flag = skipMouseRotation;
    }

    public void SetskipMouseRotation(bool flag)
    {
        skipMouseRotation = flag;
    }

    public void GetHaltUpdateMovement(ref bool flag)
    {
        flag = haltUpdateMovement;
    }

    public void SetHaltUpdateMovement(bool flag)
    {
        haltUpdateMovement = flag;
    }

    /// <summary>
    /// Called when the OVR display reports a recentred pose. It can restore the start yaw first. It
    /// then zeroes the positions of child 0 (the tracking space) and that child's own child 0,
    /// turns the tracking space to cancel the main camera's yaw, and shifts it by its offset from
    /// the camera. Finally it puts this object back at the position recorded at scene load. It
    /// relies on that child order.
    /// </summary>
    public void ResetOrientation()
    {
        if (HmdResetsY && !HmdRotatesY)
        {
            Vector3 euler = transform.rotation.eulerAngles;
            euler.y = initialYRotation;

            transform.rotation = Quaternion.Euler(euler);
        }

        Transform trackingSpace = transform.GetChild(0);
        Transform anchorOffset = trackingSpace.GetChild(0);
        anchorOffset.localPosition = Vector3.zero;
        trackingSpace.localPosition = Vector3.zero;

        transform.localPosition = Vector3.zero;

        float playerEulerYAxis = Camera.main.transform.rotation.eulerAngles.y;
        trackingSpace.Rotate(0f, -playerEulerYAxis, 0f);

        // The tracking space is moved by its own offset from the main camera.
        Vector3 recenteringOffset = trackingSpace.position - Camera.main.transform.position;
        trackingSpace.position += recenteringOffset;

        transform.position = initialPosition;
    }

    /// <summary>
    /// Adds OVRManager to the CameraRig child at runtime, builds the vibration clip used for Touch
    /// pulses, and starts calibration. CameraRig must be a direct child with that exact name,
    /// because transform.Find is used to locate it.
    /// </summary>
    private void ConfigureVRHeadset()
    {
        oculusHeadset = true;

        Transform cameraRig = transform.Find("CameraRig");

        if (oculusHeadset)
        {
            cameraRig.gameObject.AddComponent<OVRManager>();

            OVRHapticsClip clip = new OVRHapticsClip();

            if (clip.Samples.Length > 0)
            {
                byte[] samples = new byte[] { 0, 75, 0, 75, 0, 75, 0, 75, 0, 75 };
                vibration = new OVRHapticsClip(samples, samples.Length);
            }
        }

        StartCoroutine(CalibratePositionAndOrientation(cameraRig));
    }

    /// <summary>
    /// Waits until the main camera reports a non-zero local position, giving up after 1000 frames.
    /// It then waits one more frame and applies the same yaw-cancel and offset step as
    /// ResetOrientation to the camera rig.
    /// </summary>
    private System.Collections.IEnumerator CalibratePositionAndOrientation(Transform cameraRigTransform)
    {
        int countdown = 1000;
        Transform mainCameraTransform = Camera.main.transform;

        while (mainCameraTransform.localPosition.sqrMagnitude == 0f)
        {
            if (--countdown <= 0)
            {
                yield break;
            }

            yield return null;
        }

        yield return null;

        float playerEulerYAxis = mainCameraTransform.rotation.eulerAngles.y;
        cameraRigTransform.Rotate(0f, -playerEulerYAxis, 0f);

        Vector3 recenteringOffset = cameraRigTransform.position - mainCameraTransform.position;
        cameraRigTransform.position += recenteringOffset;
    }

    private System.Collections.IEnumerator LoadStartupScene()
    {
        // A menu attached to the camera goes with the viewer scene, not along with the persistent camera.
        diegeticMenuManager.transform.SetParent(null);
        // MoveGameObjectToScene works only on root objects, which is why the menu was unparented
        // first. Once moved to the active scene, the menu is unloaded when Startup replaces that
        // scene.
        SceneManager.MoveGameObjectToScene(diegeticMenuManager.gameObject, SceneManager.GetActiveScene());
        AsyncOperation loadingOperation = SceneManager.LoadSceneAsync("Startup");
        // With activation held back, Unity reports progress stopping at 0.9. The loop below then
        // allows activation and keeps yielding until the load is done.
        loadingOperation.allowSceneActivation = false;

        while (!loadingOperation.isDone)
        {
            if (loadingOperation.progress >= 0.9f)
            {
                loadingOperation.allowSceneActivation = true;
            }

            yield return null;
        }
    }
}
