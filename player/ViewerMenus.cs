// The diegetic menu of scene 1: one world-space canvas (1 unit = 1 mm) carrying DiegeticMenuManager, a bar of
// menu buttons and the six menus, every control wired to the handler a scene would wire it to. The menu opens on
// the detector menu: DiegeticMenuManager gathers the section toggles and sliders in Start from active objects
// only, so that menu and its active and passive lists (side by side) are the ones active when the scene starts.
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Build;

/// <summary>
/// Builds the menu canvas and all its controls in code, and hands the filled-in DiegeticMenuManager
/// back to the scene that calls it.
/// </summary>
static class ViewerMenus
{
    /// <summary>
    /// Everything hangs under one canvas root, so moving or rotating that canvas moves the whole
    /// menu. The mesh highlighters are looked up by section key, and the prefabs transform holds
    /// templates that are never shown.
    /// </summary>
    public static DiegeticMenuManager Build(InterfaceManager im, Dictionary<string, MeshHighlighter> highlighters, Transform prefabs, Vector3 modelPosition)
    {
        // The canvas is 1200 x 860 units at scale 0.001, so the board is 1.2 m wide and 0.86 m
        // tall. Its starting pose is 4.5, 1.5, -3.5, turned -32 degrees about y.
        var canvas = Canvas("DiegeticMenu", null, new Vector3(4.5f, 1.5f, -3.5f), Quaternion.Euler(0f, -32f, 0f), 0.001f, 1200f, 860f);
        var root = canvas.transform;
        var dmm = canvas.gameObject.AddComponent<DiegeticMenuManager>();
        // The player's "mocap DiegeticMenu x y z qx qy qz qw" command finds this controller by its
        // rbName and passes it that pose.
        var mocap = canvas.gameObject.AddComponent<DiegeticMenuRigidBodyController>();
        mocap.rbName = "DiegeticMenu";
        mocap.positionOffset_frontBack = 0.1f;
        mocap.rotationOffset_frontBack = 30f;

        // The bar of menus, always shown.
        Background("MenuBar", root, 0f, 395f, 1200f, 70f, Panel);
        // Each row gives the button object's name, its label, and the string argument passed to
        // SetMenuDisplayed. The Students button opens StudentControlMenu, not the name entry menu.
        string[,] bar =
        {
            { "Button_MainMenu", "Main", "MainMenu" }, { "Button_TransformMenu", "Transform", "TransformMenu" },
            { "Button_DetectorMenu", "Detector", "DetectorMenu" }, { "Button_ParticleMenu", "Particles", "ParticleMenu" },
            { "Button_StudentMenu", "Students", "StudentControlMenu" }
        };
        for (int i = 0; i < bar.GetLength(0); i++)
        {
            // The x positions are -487.5 + 195 i: 180-wide buttons with 15-unit gaps. The five
            // menu buttons fill slots -487.5 to 292.5, which leaves the sixth slot at 487.5 for
            // Close. The bar covers y 360 to 430, the top edge of the 860-unit canvas.
            Button(bar[i, 0], root, -487.5f + 195f * i, 395f, 180f, 54f, bar[i, 1], dmm, "SetMenuDisplayed", bar[i, 2]);
        }
        // No argument is given here, so Wire adds the listener without a static value.
        Button("Button_CloseMenu", root, 487.5f, 395f, 180f, 54f, "Close", dmm, "ToggleMenu");

        // The menus are built in bar order. Each builder returns its root, except StudentMenus,
        // which sets its own two fields on the manager.
        dmm.mainMenu = MainMenu(root, dmm, im);
        dmm.transformMenu = TransformMenu(root, dmm, im, modelPosition);
        dmm.detectorMenu = DetectorMenu(root, dmm, im, highlighters);
        dmm.particleMenu = ParticleMenu(root, dmm, im, prefabs);
        // StudentMenus must run before the SetActive calls below, because they dereference
        // studentNameEntryMenu and studentControlMenu, which it assigns.
        StudentMenus(root, dmm);

        // The marker template sits under the prefabs transform. Its Image makes it visible and it
        // carries a PointOfInterestController.
        dmm.pointOfInterestTimelineMarkerPrefab = Ui("PointOfInterestMarker", prefabs, 0f, 0f, 12f, 30f, typeof(Image), typeof(PointOfInterestController)).gameObject;

        // Only the detector menu is left active. The others are switched off after their controls
        // exist, so their references on the manager are already set.
        dmm.mainMenu.SetActive(false);
        dmm.transformMenu.SetActive(false);
        dmm.particleMenu.SetActive(false);
        dmm.studentNameEntryMenu.SetActive(false);
        dmm.studentControlMenu.SetActive(false);
        return dmm;
    }

    /// <summary>
    /// Each menu's rect runs from y -430 to 360 (790 tall, centred at -35). It fills the canvas
    /// under the bar exactly, and the Background call sets its panel 2 units behind the menu's
    /// controls.
    /// </summary>
    static Transform Menu(Transform root, string name)
    {
        var menu = Ui(name, root, 0f, -35f, 1200f, 790f);
        Background("Background", menu, 0f, 0f, 1200f, 790f, Panel);
        return menu;
    }

    /// <summary>
    /// Captions sit in a left column from x -570 to -370, level with the control they name.
    /// </summary>
    static void Caption(Transform menu, string name, float y, string text)
    {
        Text(name, menu, -470f, y, 200f, 50f, text);
    }

    static GameObject MainMenu(Transform root, DiegeticMenuManager dmm, InterfaceManager im)
    {
        var menu = Menu(root, "MainMenu");

        dmm.currentTimeText = Tmp("CurrentTime", menu, 0f, 340f, 400f, 44f, "0.000 ns");
        Caption(menu, "Caption_Time", 285f, "Time");
        // The timeline slider runs 0 to 1. Its value reaches SetCurrentTime as the event's own
        // value, because no argument is given.
        dmm.timelineSlider = Slider("Slider_Timeline", menu, 0f, 285f, 600f, 40f, 0f, 1f, 0f, im, "SetCurrentTime");

        dmm.timePausedToggle = Toggle("Toggle_Pause", menu, -470f, 215f, 200f, 50f, "Pause", false, im, "TogglePause");
        // The fine speed slider runs 0 to 2 and starts at 1.
        dmm.timescaleFineSlider = Slider("Slider_SpeedFine", menu, -60f, 215f, 400f, 40f, 0f, 2f, 1f, im, "SetPlaybackSpeedFine");
        // This slider uses the time-scale label component instead of LabelledSlider. Its label
        // goes where LabelledSlider would put it: -60 + 400/2 + 70 = 210.
        var fineLabel = dmm.timescaleFineSlider.gameObject.AddComponent<SliderWithValue_TimeScale>();
        fineLabel.slider = dmm.timescaleFineSlider;
        fineLabel.numberLabel = Text("Slider_SpeedFineValue", menu, 210f, 215f, 130f, 40f, "");
        fineLabel.unit = "x";
        fineLabel.decimals = 2;

        Caption(menu, "Caption_SpeedLog", 150f, "Speed x 10^");
        // The log speed slider runs -2 to 2 with one decimal, matching the "Speed x 10^" caption.
        // Its value 0 sits in the middle.
        dmm.timescaleLogSlider = LabelledSlider("Slider_SpeedLog", menu, -60f, 150f, 400f, 40f, -2f, 2f, 0f, "", 1, im, "SetPlaybackSpeedLog");

        dmm.loopToggle = Toggle("Toggle_Loop", menu, -470f, 80f, 200f, 50f, "Loop", false, im, "SetTimeLoopOnOff");
        Button("Button_LoopStartNow", menu, -250f, 80f, 200f, 50f, "Loop start = now", im, "SetTimeLoopStartTimeToCurrentTime");
        dmm.startLoopTimeText = Tmp("StartLoopTime", menu, -80f, 80f, 120f, 50f, "");
        Button("Button_LoopEndNow", menu, 110f, 80f, 200f, 50f, "Loop end = now", im, "SetTimeLoopEndTimeToCurrentTime");
        dmm.endLoopTimeText = Tmp("EndLoopTime", menu, 280f, 80f, 120f, 50f, "");
        Caption(menu, "Caption_LoopStart", 15f, "Loop start (ns)");
        // The loop start and end sliders are not stored on the manager; only their handlers see
        // them. They span 0 to 100 and start at the two ends.
        LabelledSlider("Slider_LoopStart", menu, -60f, 15f, 400f, 40f, 0f, 100f, 0f, "ns", 1, im, "SetTimeLoopStartTime");
        Caption(menu, "Caption_LoopEnd", -50f, "Loop end (ns)");
        LabelledSlider("Slider_LoopEnd", menu, -60f, -50f, 400f, 40f, 0f, 100f, 100f, "ns", 1, im, "SetTimeLoopEndTime");

        // The audio toggle starts on, so the icon below starts on spriteOne to match.
        var audio = Toggle("Toggle_Audio", menu, -470f, -130f, 200f, 50f, "Audio", true, im, "ToggleAudio");
        var icon = audio.gameObject.AddComponent<ToggleUIImages>();
        icon.spriteOne = Sprite("AudioOn");
        icon.spriteTwo = Sprite("AudioOff");
        // The icon sits 70 units right of the toggle's centre. It takes no raycasts, so the gaze
        // still hits the toggle under it.
        icon.imageUI = Image("Icon", audio.transform, 70f, 0f, 40f, 40f, Color.white);
        icon.imageUI.raycastTarget = false;
        icon.imageUI.sprite = icon.spriteOne;
        // This is a second persistent listener on the same event. Each change runs ToggleAudio on
        // the interface manager and ToggleImage on the icon.
        Wire(audio.onValueChanged, icon, "ToggleImage");
        LabelledSlider("Slider_Volume", menu, -60f, -130f, 400f, 40f, 0f, 1f, 1f, "", 2, im, "SetAudioVolume");

        Button("Button_AttachToCamera", menu, -400f, -300f, 260f, 60f, "Attach to camera", dmm, "AttachToCamera");
        Button("Button_ResetOrientation", menu, -110f, -300f, 260f, 60f, "Reset orientation", dmm, "ResetOrientation");
        Button("Button_Exit", menu, 400f, -300f, 200f, 60f, "Exit", dmm, "SelectedExit");
        return menu.gameObject;
    }

    static GameObject TransformMenu(Transform root, DiegeticMenuManager dmm, InterfaceManager im, Vector3 modelPosition)
    {
        var menu = Menu(root, "TransformMenu");

        Text("Label_X", menu, -450f, 340f, 60f, 44f, "X");
        // The displays start from the model position, formatted under the invariant culture that
        // Player.Start sets (0.5 shows as "0.5").
        dmm.xTranslationDisplay = Tmp("XTranslation", menu, -330f, 340f, 160f, 44f, modelPosition.x.ToString());
        Text("Label_Y", menu, -150f, 340f, 60f, 44f, "Y");
        dmm.yTranslationDisplay = Tmp("YTranslation", menu, -30f, 340f, 160f, 44f, modelPosition.y.ToString());
        Text("Label_Z", menu, 150f, 340f, 60f, 44f, "Z");
        dmm.zTranslationDisplay = Tmp("ZTranslation", menu, 270f, 340f, 160f, 44f, modelPosition.z.ToString());

        Caption(menu, "Caption_TranslationX", 275f, "X (m)");
        // Each axis slider spans -10 to 10 m and starts at the model's coordinate. Unity's Slider
        // clamps a start value outside that range.
        LabelledSlider("Slider_TranslationX", menu, -60f, 275f, 400f, 40f, -10f, 10f, modelPosition.x, "m", 2, im, "SetBelleIIXTranslation");
        Caption(menu, "Caption_TranslationY", 220f, "Y (m)");
        LabelledSlider("Slider_TranslationY", menu, -60f, 220f, 400f, 40f, -10f, 10f, modelPosition.y, "m", 2, im, "SetBelleIIYTranslation");
        Caption(menu, "Caption_TranslationZ", 165f, "Z (m)");
        LabelledSlider("Slider_TranslationZ", menu, -60f, 165f, 400f, 40f, -10f, 10f, modelPosition.z, "m", 2, im, "SetBelleIIZTranslation");

        string[,] steps =
        {
            { "Up", "TransformBelleIIUp" }, { "Down", "TransformBelleIIDown" }, { "Forward", "TransformBelleIIForward" },
            { "Back", "TransformBelleIIBack" }, { "Left", "TransformBelleIILeft" }, { "Right", "TransformBelleIIRight" }
        };
        for (int i = 0; i < steps.GetLength(0); i++)
        {
            // The six step buttons sit at x = -475 + 190 i, from -475 to 475, on one row.
            Button("Button_" + steps[i, 0], menu, -475f + 190f * i, 90f, 170f, 50f, steps[i, 0], im, steps[i, 1]);
        }
        // These call the same handlers as the Up and Down step buttons but pass 0.01 as a static
        // argument; the step buttons pass none.
        Button("Button_Up1cm", menu, -475f, 30f, 170f, 50f, "Up 1 cm", im, "TransformBelleIIUp", 0.01f);
        Button("Button_Down1cm", menu, -285f, 30f, 170f, 50f, "Down 1 cm", im, "TransformBelleIIDown", 0.01f);

        string[,] relative =
        {
            { "Away", "TransformBelleIIRelative_Away" }, { "Toward", "TransformBelleIIRelative_Toward" },
            { "Left", "TransformBelleIIRelative_Left" }, { "Right", "TransformBelleIIRelative_Right" }
        };
        // Each relative direction gets a column: the plain step on the row at y -40, and the 0.01
        // step under it at y -100.
        for (int i = 0; i < relative.GetLength(0); i++)
        {
            Button("Button_Relative" + relative[i, 0], menu, -475f + 190f * i, -40f, 170f, 50f, relative[i, 0], im, relative[i, 1]);
            Button("Button_Relative" + relative[i, 0] + "1cm", menu, -475f + 190f * i, -100f, 170f, 50f, relative[i, 0] + " 1 cm", im, relative[i, 1], 0.01f);
        }

        Caption(menu, "Caption_Scale", -180f, "Scale");
        // Both scale sliders start at 0 while their texts read "1". The sliders' positions and the
        // shown scale are separate values here.
        dmm.absoluteScaleSlider = Slider("Slider_ScaleAbsolute", menu, -60f, -180f, 400f, 40f, 0f, 1f, 0f, im, "SetBelleIIScaleAbsolute");
        dmm.absoluteScaleText = Tmp("ScaleAbsolute", menu, 220f, -180f, 120f, 44f, "1");
        Caption(menu, "Caption_ScaleRelative", -240f, "Scale about me");
        dmm.relativeScaleSlider = Slider("Slider_ScaleRelative", menu, -60f, -240f, 400f, 40f, 0f, 1f, 0f, im, "SetBelleIIScaleRelative");
        dmm.relativeScaleText = Tmp("ScaleRelative", menu, 220f, -240f, 120f, 44f, "1");

        var zoom = Toggle("Toggle_Zoom", menu, -440f, -330f, 260f, 50f, "Zoom keys [ ]", false);
        // The toggle object itself is the static argument, so the handler receives the control,
        // not its bool.
        Wire(zoom.onValueChanged, dmm, "SetZoomHotkeysEnabled", zoom);
        Button("Button_ResetTransform", menu, 400f, -330f, 220f, 60f, "Reset", im, "ResetBelleIITransform");
        return menu.gameObject;
    }

    static GameObject DetectorMenu(Transform root, DiegeticMenuManager dmm, InterfaceManager im, Dictionary<string, MeshHighlighter> highlighters)
    {
        var menu = Menu(root, "DetectorMenu");

        // One handler takes "active", "presets" or "passive" to choose which submenu to show.
        Button("Button_ActiveModels", menu, -300f, 340f, 200f, 50f, "Active", dmm, "SetModelMenuSubmenuDisplayed", "active");
        Button("Button_Presets", menu, 0f, 340f, 200f, 50f, "Presets", dmm, "SetModelMenuSubmenuDisplayed", "presets");
        Button("Button_PassiveModels", menu, 300f, 340f, 200f, 50f, "Passive", dmm, "SetModelMenuSubmenuDisplayed", "passive");

        // The all-sections toggle and slider of each list stay outside the lists (the presets count 11 and 9).
        var allActive = Toggle("Toggle_ActiveModel", menu, -510f, 275f, 120f, 44f, "All", true);
        // The all-sections controls go to DiegeticMenuManager, while each row's controls go to
        // InterfaceManager. Each passes its own control as the argument.
        Wire(allActive.onValueChanged, dmm, "ToggleBelleIIModelSection", allActive);
        var allActiveSlider = Slider("Slider_ActiveModel", menu, -300f, 275f, 240f, 36f, 0f, 1f, 1f);
        Wire(allActiveSlider.onValueChanged, dmm, "SetModelSectionTransparency", allActiveSlider);
        var allPassive = Toggle("Toggle_PassiveModel", menu, 90f, 275f, 120f, 44f, "All", true);
        Wire(allPassive.onValueChanged, dmm, "ToggleBelleIIModelSection", allPassive);
        var allPassiveSlider = Slider("Slider_PassiveModel", menu, 300f, 275f, 240f, 36f, 0f, 1f, 1f);
        Wire(allPassiveSlider.onValueChanged, dmm, "SetModelSectionTransparency", allPassiveSlider);

        // The lists are centred at x -300 and 300 and are 580 wide, so they span -590 to -10 and
        // 10 to 590 with a 20-unit gap.
        dmm.activeModelUISection = ModelList(menu, "ActiveModelUISection", -300f, ViewerScene.ActiveSections, dmm, im, highlighters);
        dmm.passiveModelUISection = ModelList(menu, "PassiveModelUISection", 300f, ViewerScene.PassiveSections, dmm, im, highlighters);

        // The load buttons are a child section of the presets, so the manager can switch them
        // apart from the store buttons.
        var presets = Ui("PresetsModelUISection", menu, 0f, 0f, 700f, 400f);
        Text("Caption_Store", presets, -300f, 100f, 150f, 60f, "Store");
        // The preset slot numbers 1 and 2 are static int arguments.
        Button("Button_StorePreset1", presets, -100f, 100f, 160f, 60f, "Store 1", dmm, "StorePreset", 1);
        Button("Button_StorePreset2", presets, 100f, 100f, 160f, 60f, "Store 2", dmm, "StorePreset", 2);
        var load = Ui("PresetsLoadUISection", presets, 0f, -40f, 700f, 100f);
        Text("Caption_Load", load, -300f, 0f, 150f, 60f, "Load");
        Button("Button_LoadPreset1", load, -100f, 0f, 160f, 60f, "1", dmm, "LoadPreset", 1);
        Button("Button_LoadPreset2", load, 100f, 0f, 160f, 60f, "2", dmm, "LoadPreset", 2);
        dmm.presetsModelUISection = presets.gameObject;
        dmm.presetsLoadUISection = load.gameObject;
        // The presets section is switched off only after both references are set on the manager.
        presets.gameObject.SetActive(false);

        // Clicking a section's name highlights its model (MeshHighlighter); this clears every highlight.
        var clear = Button("Button_ClearHighlight", menu, 0f, -340f, 260f, 50f, "Clear highlight");
        // Each highlighter gets one listener, so a single click runs Dehighlight on all of them.
        // With no highlighters, the button does nothing.
        foreach (MeshHighlighter highlighter in highlighters.Values)
        {
            Wire(clear.onClick, highlighter, "Dehighlight");
        }
        return menu.gameObject;
    }

    // A list of model sections: one row per section, named after it (the handlers read the row's name), with the
    // section's name (highlights it), its visibility toggle, its transparency slider and "only this" button.
    static GameObject ModelList(Transform menu, string name, float x, string[,] sections, DiegeticMenuManager dmm, InterfaceManager im, Dictionary<string, MeshHighlighter> highlighters)
    {
        // The list spans y -260 to 240. Rows sit at 220 - 44 i and are 40 tall, so row 10 covers
        // -240 to -200, and 11 rows fit.
        var list = Ui(name, menu, x, -10f, 580f, 500f);
        for (int i = 0; i < sections.GetLength(0); i++)
        {
            // The row takes the section key as its name. The same key indexes the highlighters,
            // which throw if a section has no entry.
            var row = Ui(sections[i, 0], list, 0f, 220f - 44f * i, 580f, 40f);
            // Across the 580-wide row: label -285 to -85, toggle -75 to -35, slider -15 to 205,
            // Only button 210 to 280.
            Button("Label", row, -185f, 0f, 200f, 38f, sections[i, 1], highlighters[sections[i, 0]], "Highlight");
            // A null label gives the toggle no Label child. Its check mark lands at -40/2 + 38/2 =
            // -1.
            var toggle = Toggle("Toggle", row, -55f, 0f, 40f, 38f, null, true);
            Wire(toggle.onValueChanged, im, "ToggleBelleIIModelSection", toggle);
            var slider = Slider("Slider", row, 95f, 0f, 220f, 30f, 0f, 1f, 1f);
            Wire(slider.onValueChanged, im, "SetBelleIIModelSectionTransparency", slider);
            var only = Button("Button_HideAllButThis", row, 245f, 0f, 70f, 38f, "Only");
            // The button passes itself, which lets the handler reach the row and its name.
            Wire(only.onClick, dmm, "HideAllButThisModel", only);
        }
        return list.gameObject;
    }

    static GameObject ParticleMenu(Transform root, DiegeticMenuManager dmm, InterfaceManager im, Transform prefabs)
    {
        var menu = Menu(root, "ParticleMenu");

        // With eight visible items, the template list is 8 x 50 = 400 tall, hanging below the
        // dropdown.
        dmm.eventsList = Dropdown("Dropdown_Events", menu, -200f, 330f, 560f, 50f, 8);
        Button("Button_LoadEvent", menu, 250f, 330f, 180f, 50f, "Load", dmm, "LoadEvent");
        // Both toggles call the same handler, told apart by the static ints 0 and 1.
        dmm.eventCycleToggle = Toggle("Toggle_EventCycle", menu, -400f, 260f, 260f, 50f, "Cycle events", true, im, "SetEventLoopHandling", 0);
        dmm.eventLoopToggle = Toggle("Toggle_EventLoop", menu, -110f, 260f, 260f, 50f, "Loop event", false, im, "SetEventLoopHandling", 1);

        Text("Caption_ParticleTypes", menu, -400f, 195f, 260f, 40f, "Particle types");
        var list = Ui("ParticleTypeList", menu, -200f, 0f, 760f, 360f);
        // The content rect is one cell in size, placed at the list's top left. Its ListLayout
        // stacks each active child in columns of 10 rows of 250 x 34 cells, so item 13 goes to
        // (250, -102).
        var content = Ui("Content", list, -250f, 160f, 240f, 34f);
        content.gameObject.AddComponent<ListLayout>();
        var scrollView = list.gameObject.AddComponent<MenuParticleTypeSelectionScrollViewController>();
        scrollView.scrollviewContentTransform = content;
        scrollView.itemPrefab = ParticleTypeItemPrefab(prefabs);
        dmm.particleSelectionScrollViewController = scrollView;

        dmm.showHideDeadParticlesToggle = Toggle("Toggle_DeadParticles", menu, 440f, 160f, 260f, 50f, "Dead particles", true, im, "ShowDeadParticles");
        dmm.detectorHitsToggle = Toggle("Toggle_DetectorHits", menu, 440f, 95f, 260f, 50f, "Detector hits", true, im, "SetParticleDetectorInteractionObjectsDisplayState");
        Text("Caption_ParticleSize", menu, 440f, 35f, 260f, 40f, "Particle size");
        // The size slider's label goes at 370 + 200/2 + 70 = 540.
        LabelledSlider("Slider_ParticleSize", menu, 370f, -15f, 200f, 36f, 0.25f, 4f, 1f, "x", 2, im, "SetParticleSize");
        Button("Button_DeselectAll", menu, 440f, -100f, 260f, 50f, "Deselect all", im, "DeselectAllParticles");
        Button("Button_Unfocus", menu, 440f, -165f, 260f, 50f, "Unfocus", im, "UnfocusParticleChains");
        return menu.gameObject;
    }

    // An item of the particle-type list: its label first (the list reads the first Text), then its toggle.
    static GameObject ParticleTypeItemPrefab(Transform prefabs)
    {
        // The item template is kept under the prefabs transform, out of the menu.
        var item = Ui("ParticleTypeItem", prefabs, 0f, 0f, 240f, 32f);
        Text("Label", item, 20f, 0f, 200f, 32f, "");
        // The toggle gets a null label, so it adds no Text, and "Label" stays the item's only
        // Text.
        var toggle = Toggle("Toggle", item, -103f, 0f, 32f, 32f, null, true);
        item.gameObject.AddComponent<MenuParticleTypeSelectionItemController>().myToggle = toggle;
        return item.gameObject;
    }

    // Name entry: one row per student whose UserEntryController shows the name typed in its field. Control: push
    // and pull buttons per student and a push to all.
    static void StudentMenus(Transform root, DiegeticMenuManager dmm)
    {
        var entry = Menu(root, "StudentNameEntryMenu");
        var control = Menu(root, "StudentControlMenu");
        PushPullSimulationDataButtonController first = null;
        // Four students, one row each, at y 250, 160, 70 and -20 in both menus.
        for (int i = 0; i < 4; i++)
        {
            string student = "Student " + (i + 1);
            var entryRow = Ui("StudentEntry" + (i + 1), entry, 0f, 250f - 90f * i, 1000f, 70f);
            var user = entryRow.gameObject.AddComponent<UserEntryController>();
            Text("Name", entryRow, -300f, 0f, 300f, 60f, student);
            // No argument is given, so SetName receives the field's text as it changes.
            InputField("InputField_Name", entryRow, 150f, 0f, 460f, 60f, user, "SetName");

            var controlRow = Ui("Student" + (i + 1), control, 0f, 250f - 90f * i, 1000f, 70f);
            var pushPull = controlRow.gameObject.AddComponent<PushPullSimulationDataButtonController>();
            // This keeps the first row's controller, which the push-to-all button below is wired
            // to.
            first = first ?? pushPull;
            Text("Name", controlRow, -300f, 0f, 300f, 60f, student);
            Button("Button_Push", controlRow, 50f, 0f, 200f, 60f, "Push", pushPull, "PushToThisStudent");
            Button("Button_Pull", controlRow, 280f, 0f, 200f, 60f, "Pull", pushPull, "PullFromThisStudent");
        }
        // Done switches to the control menu with the same string argument the bar's Students
        // button uses.
        Button("Button_Done", entry, 0f, -250f, 240f, 60f, "Done", dmm, "SetMenuDisplayed", "StudentControlMenu");
        Button("Button_PushToAll", control, 0f, -200f, 260f, 60f, "Push to all", first, "PushToAllStudents");
        Button("Button_EditNames", control, 0f, -290f, 260f, 60f, "Edit names", dmm, "SetMenuDisplayed", "StudentNameEntryMenu");
        dmm.studentNameEntryMenu = entry.gameObject;
        dmm.studentControlMenu = control.gameObject;
    }
}
