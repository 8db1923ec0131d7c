/*
 * Drives the viewer through a Session's text commands (seconds, frames, key, aim, axis, focus,
 * mocap, type) and checks menus, the gaze cursor, walking and turning, the quit panel, the return
 * to the intro scene, audio and smaller scene parts by reading the objects afterwards. Every test
 * opens its own Session and first runs 12 s so the viewer scene is up before any input is sent.
 * Shown, Near and Turned are the shared checks: which of the six menus is active, whether two
 * vectors are close, and how far a heading turned, folded into -180..180 so a yaw of 359.99 counts
 * as zero. Commands within one Run happen in order, so a menu must be opened with Return before a
 * number key or an aim can reach it.
 */
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// Menus, gaze UI, walking and looking, quit, back and recentre, audio, the small UI parts.
public class InterfaceTests
{
    /// <summary>
    /// Path of the eye anchor; the gaze cursor is looked up under it, and the recentre check reads
    /// its local yaw.
    /// </summary>
    const string Head = "Player/CameraRig/TrackingSpace/CenterEyeAnchor";
    /// <summary>
    /// The first four entries are in the order of the Alpha0..Alpha3 keys, which the first test
    /// checks by index.
    /// </summary>
    static readonly string[] Menus = { "MainMenu", "TransformMenu", "DetectorMenu", "ParticleMenu", "StudentNameEntryMenu", "StudentControlMenu" };

    static Transform Body => Player.Find("Player").transform;
    static Transform Cursor => Player.Find(Head + "/GazeCursor").transform;
    static DiegeticMenuManager Menu => DiegeticMenuManager.instance;

    /// <summary>
    /// Active menu names joined by commas in Menus order; one name means exactly one of the six is
    /// showing, and none gives an empty string.
    /// </summary>
    static string Shown() => string.Join(",", Menus.Where(m => Menu.transform.Find(m).gameObject.activeSelf));

    /// <summary>
    /// Passes when the distance is under the tolerance, 1 cm by default; the message prints both
    /// vectors.
    /// </summary>
    static void Near(Vector3 expected, Vector3 actual, float within = 0.01f) => Assert.True((expected - actual).magnitude < within, expected + " != " + actual);

    /// <summary>
    /// Round-trip formatting in the invariant culture, so the aimed point is read back exactly
    /// whatever the machine's decimal separator.
    /// </summary>
    static string At(Vector3 p) => string.Format(CultureInfo.InvariantCulture, "aim {0:R} {1:R} {2:R}", p.x, p.y, p.z);

    /// <summary>
    /// Euler yaw is in 0..360, so compare headings through Turned, not directly.
    /// </summary>
    static float Yaw() => Camera.main.transform.eulerAngles.y;

    // Degrees turned from one heading to another, in -180..180.
    static float Turned(float from, float to) => ((to - from) % 360f + 540f) % 360f - 180f;

    // Enter shows the menu a metre in front of the head and hides it, keys and buttons switch the menus.
    [Fact]
    public void MenusOpenInFrontOfTheHeadAndSwitch()
    {
        using var s = new Session();
        // Return opens the menu, which the checks below expect one metre ahead (head.forward is a
        // unit vector) and turned like the head.
        s.Run("seconds 12\nkey Return");
        Transform head = Camera.main.transform;
        Assert.True(Menu.Enabled());
        Near(head.position + head.forward, Menu.transform.position);
        Near(head.forward, Menu.transform.forward);
        Near(head.up, Menu.transform.up);
        s.Run("key Return");
        Assert.False(Menu.Enabled());
        // Opened again so the number keys below act on a shown menu.
        s.Run("key Return");

        string[] keys = { "Alpha0", "Alpha1", "Alpha2", "Alpha3" };
        for (int i = 0; i < 4; i++)
        {
            s.Run("key " + keys[i]);
            Assert.Equal(Menus[i], Shown());
        }
        // Each row is a button under DiegeticMenu and the one menu expected afterwards; rows run
        // in order, so EditNames is reachable because the row before showed the student control
        // menu, and Done returns to it.
        string[,] buttons =
        {
            { "Button_MainMenu", "MainMenu" }, { "Button_TransformMenu", "TransformMenu" }, { "Button_DetectorMenu", "DetectorMenu" },
            { "Button_ParticleMenu", "ParticleMenu" }, { "Button_StudentMenu", "StudentControlMenu" },
            { "StudentControlMenu/Button_EditNames", "StudentNameEntryMenu" }, { "StudentNameEntryMenu/Button_Done", "StudentControlMenu" }
        };
        for (int i = 0; i < buttons.GetLength(0); i++)
        {
            s.Run("aim DiegeticMenu/" + buttons[i, 0] + "\nkey Space");
            Assert.Equal(buttons[i, 1], Shown());
        }

        // Reset orientation: back to the start place, the head turned to the room's forward.
        Vector3 start = Body.position;
        // Return twice closes and reopens the menu in front of the moved head; the extra frame
        // lets the reset apply before the position check.
        s.Run("key W 30\nseconds 1\nkey Return\nkey Return\nkey Alpha0\naim DiegeticMenu/MainMenu/Button_ResetOrientation\nkey Space\nframes 1");
        Near(start, Body.position);
        Assert.Equal(0f, Turned(0f, Yaw()), 2);

        // Exit asks for confirmation instead of quitting.
        s.Run("key Return\nkey Return\naim DiegeticMenu/MainMenu/Button_Exit\nkey Space");
        Assert.True(ConfirmQuitManager.instance.IsShowing());
        // Cancel closes the panel; Attach To Camera then makes the head the menu's parent, a
        // quarter metre ahead.
        s.Run("aim ConfirmQuit/Panel/Cancel\nkey Space\naim DiegeticMenu/MainMenu/Button_AttachToCamera\nkey Space");
        Assert.Same(head, Menu.transform.parent);
        Near(new Vector3(0f, 0f, 0.25f), Menu.transform.localPosition, 1e-4f);
    }

    // The cursor sits on the control under the gaze, Space works the controls, hidden menus are not hit.
    [Fact]
    public void GazeAndSpaceWorkTheControlsUnderTheCursor()
    {
        using var s = new Session();
        s.Run("seconds 12\nkey Return\nkey Alpha0");
        var events = Session.Get<Dropdown>("DiegeticMenu/ParticleMenu/Dropdown_Events");
        // With the main menu showing, the particle menu is hidden, so aiming at its dropdown must
        // not open the list.
        s.Run("aim DiegeticMenu/ParticleMenu/Dropdown_Events\nkey Space");
        Assert.Null(events.transform.Find("Dropdown List"));

        s.Run("aim DiegeticMenu/MainMenu/Toggle_Loop\nframes 1");
        // After a frame the cursor sits on the control's centre within a millimetre.
        Near(Player.Centre(Player.Find("DiegeticMenu/MainMenu/Toggle_Loop")), Cursor.position, 1e-3f);
        s.Run("key Space");
        Assert.True(Session.Get<Toggle>("DiegeticMenu/MainMenu/Toggle_Loop").isOn);

        // Pressing off the slider's centre sets the value where it is hit; this offset reads 25.
        s.Press("DiegeticMenu/MainMenu/Slider_LoopStart", -0.5f);
        Assert.Equal(25f, Session.Get<Slider>("DiegeticMenu/MainMenu/Slider_LoopStart").value, 1);

        // Alpha3 shows the particle menu, and now the same aim and Space open the list.
        s.Run("key Alpha3\naim DiegeticMenu/ParticleMenu/Dropdown_Events\nkey Space");
        Assert.NotNull(events.transform.Find("Dropdown List"));
        // Choosing item 1 sets the value to 1 and closes the list within a frame.
        s.Run("aim DiegeticMenu/ParticleMenu/Dropdown_Events/Dropdown List/Viewport/Content/Item 1: tau_pair\nkey Space\nframes 1");
        Assert.Equal(1, events.value);
        Assert.Null(events.transform.Find("Dropdown List"));

        // With nothing under the gaze the cursor rests 10 m along the head's forward.
        s.Run("aim 0 20 0\nframes 1");
        Transform head = Camera.main.transform;
        Near(head.position + head.forward * 10f, Cursor.position);

        s.Run("aim DiegeticMenu/Button_CloseMenu\nkey Space");
        Assert.False(Menu.Enabled());
    }

    // Keys and the gamepad axes of the platform move and turn the player.
    [Fact]
    public void KeysAndGamepadWalkAndTurn()
    {
        using var s = new Session();
        s.Run("seconds 12");
        // Directions are taken once; each move is checked against them, so no move may turn the
        // body.
        Vector3 forward = Body.forward, right = Body.right;
        // Displacement over the command plus one second after it, so any drift after the keys stop
        // is included.
        Vector3 Move(string command)
        {
            Vector3 before = Body.position;
            s.Run(command + "\nseconds 1");
            return Body.position - before;
        }
        Vector3 w = Move("key W 30"), d = Move("key D 30"), up = Move("key I 30");
        Assert.True(w.magnitude > 1f && d.magnitude > 1f && up.magnitude > 1f);
        Near(forward * w.magnitude, w);
        Near(right * d.magnitude, d);
        Near(Vector3.up * up.magnitude, up);
        // The opposite keys retrace exactly, and the gamepad axes at 0.8 (negative for AxisY and
        // Axis5) match the keys.
        Near(-w, Move("key S 30"));
        Near(-d, Move("key A 30"));
        Near(-up, Move("key K 30"));
        Near(w, Move("axis AxisY -0.8 30"));
        Near(d, Move("axis AxisX 0.8 30"));
        Near(up, Move("axis Axis5 -0.8 30"));

        // E turns right by 5 to 30 degrees and Q turns back exactly; Axis4 at 0.8 turns as well.
        float yaw = Yaw();
        s.Run("key E 30");
        Assert.InRange(Turned(yaw, Yaw()), 5f, 30f);
        s.Run("key Q 30");
        Assert.Equal(0f, Turned(yaw, Yaw()), 2);
        s.Run("axis Axis4 0.8 30");
        Assert.InRange(Turned(yaw, Yaw()), 5f, 60f);
        yaw = Yaw();
        // R pitches the view up; F levels it again.
        s.Run("key R 30");
        Assert.True(Camera.main.transform.forward.y > 0.1f);
        s.Run("key F 30");
        Assert.Equal(0f, Camera.main.transform.forward.y, 3);

        // The mouse does not turn until M is pressed; after it the same motion turns 5 to 30
        // degrees.
        s.Run("axis Mouse X 0.5 30");
        Assert.Equal(0f, Turned(yaw, Yaw()), 2);
        s.Run("key M\naxis Mouse X 0.5 30");
        Assert.InRange(Turned(yaw, Yaw()), 5f, 30f);
    }

    // Esc or the room's edge pause and hide the world behind the quit panel; Cancel restores, Quit ends.
    [Fact]
    public void QuitPanelHidesTheWorldAndCancelRestoresIt()
    {
        using var s = new Session();
        s.Run("seconds 12\nkey Return");
        var time = TimeManager.instance;
        var model = Player.Find("BelleIISimulation");
        var room = Player.Find("Environment");
        // Escape pauses time and hides the model, the room and the menu behind the panel.
        s.Run("key Escape");
        Assert.True(ConfirmQuitManager.instance.IsShowing());
        Assert.True(time.GetPausedStatus());
        Assert.False(model.activeSelf || room.activeSelf || Menu.Enabled());
        s.Run("aim ConfirmQuit/Panel/Cancel\nkey Space");
        Assert.False(ConfirmQuitManager.instance.IsShowing());
        Assert.False(time.GetPausedStatus());
        Assert.True(model.activeSelf && room.activeSelf && Menu.Enabled());

        // X pauses first; walking right 200 frames takes the body past x = 10, the room's edge,
        // which shows the panel.
        s.Run("key X\nkey D 200");
        Assert.True(Body.position.x > 10f);
        Assert.True(ConfirmQuitManager.instance.IsShowing());
        // Cancel puts the body at (9.25, 1.5, -4) and leaves time paused, as X had paused it
        // before.
        s.Run("aim ConfirmQuit/Panel/Cancel\nkey Space\nseconds 1");
        Assert.False(ConfirmQuitManager.instance.IsShowing());
        Assert.True(time.GetPausedStatus());
        Near(new Vector3(9.25f, 1.5f, -4f), Body.position);

        // Quit only sets the engine's quit flag, which the test reads.
        s.Run("key Escape\naim ConfirmQuit/Panel/Quit\nkey Space");
        Assert.True(Engine.quitRequested);
    }

    // Tab goes back to the intro (which leads into the viewer again), Shift+Tab recentres, Shift+Backspace
    // shows and hides the logo wall.
    [Fact]
    public void TabGoesBackShiftTabRecentresShiftBackspaceHidesTheLogos()
    {
        using var s = new Session();
        // Shift+Backspace hides the logo wall; pressed again it shows it.
        s.Run("seconds 12\nkey LeftShift+Backspace");
        Assert.False(Player.Find("Environment/CubeWallLogos").activeSelf);
        s.Run("key LeftShift+Backspace");
        Assert.True(Player.Find("Environment/CubeWallLogos").activeSelf);

        Vector3 start = Body.position;
        // Walk, turn and look up, then Shift+Tab returns the body to the start and zeroes the
        // head's local yaw.
        s.Run("key W 30\nkey E 30\naim 0 3 0\nseconds 1\nkey LeftShift+Tab");
        Near(start, Body.position);
        Assert.Equal(0f, Turned(0f, Player.Find(Head).transform.localRotation.eulerAngles.y), 2);

        // The menu is attached to the camera before Tab; two frames after Tab the Startup scene is
        // active and the listing has no menu.
        s.Run("key Return\nkey Alpha0\naim DiegeticMenu/MainMenu/Button_AttachToCamera\nkey Space\nkey Tab\nframes 2");
        Assert.Equal("Startup", SceneManager.GetActiveScene().name);
        Assert.DoesNotContain("DiegeticMenu", s.Run("show"));
        // After 11 s the viewer scene (build index 1) is back, the body at the start, and its
        // fresh menu opens and takes presses.
        s.Run("seconds 11");
        Assert.Equal(1, SceneManager.GetActiveScene().buildIndex);
        Assert.True(Player.Find("BelleIISimulation").activeSelf);
        Near(start, Body.position);
        s.Run("key Return\nkey Alpha0");
        s.Press("DiegeticMenu/MainMenu/Toggle_Loop");
        Assert.True(Session.Get<Toggle>("DiegeticMenu/MainMenu/Toggle_Loop").isOn);
    }

    // The menu's audio toggle and volume; losing the input focus stops time and audio until it returns,
    // keeping the audio off if the toggle had it off.
    [Fact]
    public void AudioFollowsTheMenuAndTheInputFocus()
    {
        using var s = new Session();
        // The audio toggle pauses the listener; the volume slider pressed half a width right of
        // centre gives 0.75.
        s.Run("seconds 12\nkey Return\nkey Alpha0\naim DiegeticMenu/MainMenu/Toggle_Audio\nkey Space");
        Assert.True(AudioListener.pause);
        s.Press("DiegeticMenu/MainMenu/Slider_Volume", 0.5f);
        Assert.Equal(0.75f, AudioListener.volume, 2);

        // Focus lost and regained keeps the audio paused, since the toggle turned it off.
        s.Run("focus off\nfocus on\nseconds 1");
        Assert.True(AudioListener.pause);
        // The toggle turns audio back on; losing focus then pauses it and stops Time.time until
        // focus returns.
        s.Run("aim DiegeticMenu/MainMenu/Toggle_Audio\nkey Space\nfocus off");
        Assert.True(AudioListener.pause);
        float stopped = Time.time;
        s.Run("seconds 1");
        Assert.Equal(stopped, Time.time);
        s.Run("focus on\nseconds 1");
        Assert.False(AudioListener.pause);
        Assert.True(Time.time > stopped + 0.9f);
        s.Run("focus off\nfocus off\nfocus on"); // the runtime reports changes only
        Assert.False(AudioListener.pause);
    }

    // The small parts as the scene uses them.
    [Fact]
    public void SmallPartsOfTheScene()
    {
        using var s = new Session();
        s.Run("seconds 12\nkey Return\nkey Alpha0");
        // The fine-speed value is printed with two decimals and " x"; the loop-end value with one
        // decimal and " ns".
        s.Press("DiegeticMenu/MainMenu/Slider_SpeedFine", 0.5f);
        Assert.Equal("1.50 x", Session.Get<Text>("DiegeticMenu/MainMenu/Slider_SpeedFineValue").text);
        s.Press("DiegeticMenu/MainMenu/Slider_LoopEnd", -0.5f);
        Assert.Equal("25.0 ns", Session.Get<Text>("DiegeticMenu/MainMenu/Slider_LoopEndValue").text);

        // The toggle swaps the icon's sprite between AudioOff and AudioOn.
        var icon = Session.Get<Image>("DiegeticMenu/MainMenu/Toggle_Audio/Icon");
        s.Run("aim DiegeticMenu/MainMenu/Toggle_Audio\nkey Space");
        Assert.Equal("AudioOff", icon.sprite.name);
        s.Run("key Space");
        Assert.Equal("AudioOn", icon.sprite.name);

        // Typing a name into a student's field shows it in the row.
        s.Run("aim DiegeticMenu/Button_StudentMenu\nkey Space\naim DiegeticMenu/StudentControlMenu/Button_EditNames\nkey Space");
        // Typing into the second entry's field shows the text in that row's Name label.
        s.Run("aim DiegeticMenu/StudentNameEntryMenu/StudentEntry2/InputField_Name\nkey Space\ntype Alice");
        Assert.Equal("Alice", Session.Get<Text>("DiegeticMenu/StudentNameEntryMenu/StudentEntry2/Name").text);

        // Clicking the CDC label adds 0.7 to the shared material's red, green and blue, keeps
        // alpha, and logs; Clear Highlight restores the exact colour.
        var mesh = Session.Get<Renderer>("BelleIISimulation/BelleII/ActiveModels/Active_CDC/Mesh0");
        Color before = mesh.sharedMaterial.color;
        s.Run("key Alpha2\naim DiegeticMenu/DetectorMenu/ActiveModelUISection/Active_CDC/Label\nkey Space");
        Assert.Equal(new Color(before.r + 0.7f, before.g + 0.7f, before.b + 0.7f, before.a), mesh.sharedMaterial.color);
        Assert.Contains("i am Active_CDC turning on highlight", s.Log);
        s.Run("aim DiegeticMenu/DetectorMenu/Button_ClearHighlight\nkey Space");
        Assert.Equal(before, mesh.sharedMaterial.color);

        // The motion-capture client sends the menu board's pose every frame; the board leans back and, set so, sideways.
        Menu.GetComponent<DiegeticMenuRigidBodyController>().rotationOffset_leftRight = 20f;
        s.Run("mocap DiegeticMenu 1.234 1.456 -2.341 0 1 0 0\nmocap DiegeticMenu 1.234 1.456 -2.341 0 1 0 0");
        // Expected board turn: 180° about up, leaned back 30° about its right axis, then 20° about
        // its forward from rotationOffset_leftRight.
        Quaternion tilted = Quaternion.Euler(0f, 180f, 0f) * Quaternion.AngleAxis(30f, Vector3.right) * Quaternion.AngleAxis(20f, Vector3.forward);
        Near(tilted * Vector3.forward, Menu.transform.forward, 1e-4f);
        Near(tilted * Vector3.up, Menu.transform.up, 1e-4f);
        // The position is the sent point to the centimetre, pushed 0.1 m along the tilted forward.
        Near(new Vector3(1.23f, 1.46f, -2.34f) + tilted * Vector3.forward * 0.1f, Menu.transform.position, 1e-4f);

        // The Xbox button and joystick axis show up in the log with their values.
        s.Run("button XboxA\naxis XboxLeftJoystickX 0.5");
        Assert.Contains("input xbox_A: True", s.Log);
        Assert.Contains("input xbox_leftjoystick_X: 0.5", s.Log);

        // Labels turn to the head wherever it goes; the quit panel stands ahead of the player, facing the player.
        s.Run("key D 20\nseconds 13");
        Transform head = Camera.main.transform;
        // Each label's forward points from the head to the label, i.e. along the line of sight.
        foreach (string label in new[] { "BelleIISimulation/BelleII/DetectorIdentifiers/Identifier_CDC", "Environment/EventLoadingBoard" })
        {
            Transform t = Player.Find(label).transform;
            Near((t.position - head.position).normalized, t.forward, 1e-3f);
        }
        s.Run("key Escape");
        Transform panel = ConfirmQuitManager.instance.transform;
        // The panel stands along the body's forward and faces the same way.
        Near(Body.forward, (panel.position - Body.position).normalized, 1e-3f);
        Near(Body.forward, panel.forward, 1e-3f);
    }

    // Rule: the gaze hits a control only inside its rectangle, not on a hidden canvas, not behind the head.
    [Fact]
    public void GazeHitsOnlyInsideShownRectanglesAhead()
    {
        using var s = new Session();
        s.Run("seconds 12\nkey Return\nkey Alpha2");
        const string button = "DiegeticMenu/Button_TransformMenu";
        // Each row is an offset from the button's centre on two axes and 1 when it lies inside;
        // inside presses show the transform menu, outside ones leave the detector menu, and Alpha2
        // restores it after each.
        float[,] points = { { 0.97f, 0f, 1f }, { -0.97f, 0f, 1f }, { 0f, 0.9f, 1f }, { 0f, -0.9f, 1f }, { 1.05f, 0f, 0f }, { -1.05f, 0f, 0f }, { 0f, 1.15f, 0f }, { 0f, -1.15f, 0f } };
        for (int i = 0; i < points.GetLength(0); i++)
        {
            s.Press(button, points[i, 0], points[i, 1]);
            Assert.Equal(points[i, 2] == 1f ? "TransformMenu" : "DetectorMenu", Shown());
            s.Run("key Alpha2");
        }

        // Return hides the menu; aiming at and pressing its hidden button changes nothing and
        // sends the cursor 10 m ahead.
        s.Run("key Return\naim " + button + "\nkey Space");
        Assert.Equal("DetectorMenu", Shown());
        Transform head = Camera.main.transform;
        Near(head.position + head.forward * 10f, Cursor.position);

        // The menu a metre ahead, facing the way the head looks; then it is two metres behind, still facing that way.
        s.Run(At(head.position + Vector3.forward) + "\nkey Return\nkey W 30\nseconds 1");
        Vector3 behind = Player.Centre(Player.Find(button));
        Assert.True(head.InverseTransformPoint(behind).z < -1f);
        // The aim point is the button mirrored through the head, so the gaze line passes through
        // the button but behind the head; it must not hit.
        s.Run(At(2f * head.position - behind) + "\nkey Space");
        Assert.Equal("DetectorMenu", Shown());
        Near(head.position + head.forward * 10f, Cursor.position);
    }

    // Rule: Shift scales moving and turning by 1.25 and Ctrl by 0.5 before the input is squared.
    [Fact]
    public void ShiftSpeedsUpAndCtrlSlowsDownMovingAndTurning()
    {
        using var s = new Session();
        s.Run("seconds 12");
        float Walk(string keys)
        {
            Vector3 before = Body.position;
            s.Run("key " + keys + " 30\nseconds 1");
            return (Body.position - before).magnitude;
        }
        float Turn(string keys)
        {
            float before = Yaw();
            s.Run("key " + keys + " 30");
            return Turned(before, Yaw());
        }
        float walk = Walk("W"), turn = Turn("E");
        // Shift's 1.25 squared is 1.5625 and Ctrl's 0.5 squared is 0.25; Q turns opposite to E, so
        // the shifted turn ratio is negative.
        Assert.Equal(1.5625f, Walk("LeftShift+W") / walk, 0.001f);
        Assert.Equal(0.25f, Walk("RightControl+S") / walk, 0.001f);
        Assert.Equal(-1.5625f, Turn("RightShift+Q") / turn, 0.001f);
        Assert.Equal(0.25f, Turn("LeftControl+E") / turn, 0.001f);
    }
}
