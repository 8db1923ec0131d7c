// Scene 1, the event viewer, built in code: the managers with their inspector values, the detector model
// (BelleIISimulation/BelleII with its active and passive sections, containers and identifiers, and the particle,
// hit and path-line managers that draw in its space), the room (Environment with its door labels, logo wall,
// timeboards, countdowns and saved-particle wall), the prefabs the managers copy, and the diegetic menu
// (ViewerMenus.cs). The player rig, main camera, gaze input, cursor, fade sphere and quit panel come from scene 0,
// kept by DontDestroyOnLoad.
using System;
using System.Collections.Generic;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Build;

/// <summary>
/// Create builds the viewer's whole hierarchy in one pass: managers first, then the detector model,
/// the room and finally the menu. Each manager's fields are assigned once the objects they point at
/// exist. Templates for particles, rings, info panels, line drawers and saved-particle rows are
/// made under one holder that is deactivated before anything is added to it, and the managers
/// receive those templates. A name-keyed dictionary of MeshHighlighter components, filled from both
/// section tables, is handed to ViewerMenus.Build together with the model's local position. The two
/// tables pair each model section name with a short menu label.
/// </summary>
static class ViewerScene
{
    // Model sections as DetectorModelManager names them, with the menu's label for each.
    public static readonly string[,] ActiveSections =
    {
        { "Active_ARICH_AerogelSupportPlate", "ARICH aerogel" }, { "Active_ARICH_ModuleWindow", "ARICH window" },
        { "Active_BKLM_Gas", "BKLM gas" }, { "Active_BKLM_Scint", "BKLM scint." }, { "Active_CDC", "CDC" },
        { "Active_ECL", "ECL" }, { "Active_EKLM", "EKLM" }, { "Active_PXD", "PXD" }, { "Active_SVD", "SVD" },
        { "Active_TOP_Cuttest", "TOP cut test" }, { "Active_TOP_Sensitive", "TOP sensitive" }
    };

    /// <summary>
    /// Same layout as ActiveSections: column 0 is the section name and column 1 the label. Every
    /// name here starts with Passive_ and every active one with Active_, so both tables can key the
    /// same highlighters dictionary without overwriting an entry.
    /// </summary>
    public static readonly string[,] PassiveSections =
    {
        { "Passive_ARICH", "ARICH" }, { "Passive_BKLM", "BKLM" }, { "Passive_CDC", "CDC" }, { "Passive_Coil", "Coil" },
        { "Passive_Cryostat", "Cryostat" }, { "Passive_IR", "IR" }, { "Passive_PXD", "PXD" }, { "Passive_SVD", "SVD" },
        { "Passive_TOP", "TOP" }
    };

    public static void Create()
    {
        // Prefabs: kept under an inactive holder, so they never run; their copies are active where they are put.
        var prefabs = Go("Prefabs", null);
        prefabs.SetActive(false);

        // --- managers (outside BelleIISimulation, which the quit panel hides: their coroutines must go on) ---
        var managers = Go("Managers", null).transform;

        var eventManager = Add<EventManager>("EventManager", managers);
        eventManager.defaultEventTitleImage = Sprite("DefaultEventTitle");

        var timeManager = Add<TimeManager>("TimeManager", managers);
        timeManager.hitsOnlyDuration = 3f;
        timeManager.maxFinePlaybackSpeed = 2f;

        Add<DetectorConstantsManager>("DetectorConstantsManager", managers).CDCSensewireRadii = SenseWireRadii();

        var particleConstants = Add<ParticleConstantsManager>("ParticleConstantsManager", managers);
        // The particle table is read from ParticleConstants.csv in the application's base
        // directory while the scene is built. If the file is missing, File.ReadAllBytes throws and
        // the rest of Create does not run.
        particleConstants.particleConstantsDataFile = new TextAsset(File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "ParticleConstants.csv")));
        particleConstants.defaultSprite = Sprite("DefaultParticle");
        particleConstants.defaultMaterial = Material("Particles");
        particleConstants.defaultAudioClip = Clip("Hit");
        particleConstants.defaultVolume = 0.3f;

        Add<ParticleAudioclipManager>("ParticleAudioclipManager", managers).defaultAudioclip = Clip("Hit");

        var modelManager = Add<DetectorModelManager>("DetectorModelManager", managers);
        var interfaceManager = Add<InterfaceManager>("InterfaceManager", managers);
        var transformManager = Add<SimulationTransformManager>("SimulationTransformManager", managers);
        transformManager.translationStep = 0.1f;
        Add<XboxControllerTester>("XboxControllerTester", managers);

        // --- the detector model, real size (metres), its centre 1.5 m above the floor ---
        var simulation = Go("BelleIISimulation", null).transform;
        var belleII = Go("BelleII", simulation, new Vector3(0f, 1.5f, 0f)).transform;
        transformManager.belleIITransform = belleII;
        interfaceManager.belleII = belleII.gameObject;

        var activeModels = Go("ActiveModels", belleII).transform;
        // Gets one MeshHighlighter per active and passive section, keyed by the section name from
        // the tables, and is passed to the menu at the end.
        var highlighters = new Dictionary<string, MeshHighlighter>();
        for (int i = 0; i < ActiveSections.GetLength(0); i++)
        {
            string name = ActiveSections[i, 0];
            GameObject section;
            // Most sections take the default branch, whose material name is the section name plus
            // _Material. The cases list the exceptions: sections whose material name differs or
            // that pass extra numbers to Section, and EKLM, which is made of two endcaps.
            switch (name)
            {
                case "Active_SVD":
                case "Active_BKLM_Gas":
                    section = Section(name, activeModels, name + "_Material", 1, 2);
                    break;
                case "Active_PXD":
                    section = Section(name, activeModels, "PXD_Active", 1, 2);
                    break;
                case "Active_BKLM_Scint":
                    section = Section(name, activeModels, name + "_Material", 9, 2);
                    break;
                case "Active_TOP_Sensitive": // the quartz bars, whose material the passive TOP's bars share
                    section = Section(name, activeModels, "TOP_Quartz");
                    break;
                case "Active_EKLM":
                    section = Go(name, activeModels);
                    // The two endcaps sit at +2.2 and -1.6 on the model's z axis and both use
                    // EKLM_Material.
                    SectionMeshes(Go("Endcap_1", section.transform, new Vector3(0f, 0f, 2.2f)).transform, "EKLM_Material", 3, 2);
                    SectionMeshes(Go("Endcap_2", section.transform, new Vector3(0f, 0f, -1.6f)).transform, "EKLM_Material", 3, 2);
                    break;
                default:
                    section = Section(name, activeModels, name + "_Material");
                    break;
            }
            highlighters[name] = section.AddComponent<MeshHighlighter>();
        }

        var passiveModels = Go("PassiveModels", belleII).transform;
        for (int i = 0; i < PassiveSections.GetLength(0); i++)
        {
            string name = PassiveSections[i, 0];
            GameObject section;
            // Passive TOP is the only passive section built from child groups: subobjects with its
            // own material, and Top with the quartz material.
            if (name == "Passive_TOP")
            {
                section = Go(name, passiveModels);
                SectionMeshes(Go("subobjects", section.transform).transform, "Passive_TOP_Material", 1, 2);
                SectionMeshes(Go("Top", section.transform).transform, "TOP_Quartz", 3, 2);
            }
            else
            {
                section = Section(name, passiveModels, name + "_Material");
            }
            highlighters[name] = section.AddComponent<MeshHighlighter>();
        }

        // The containers are not in the section tables and get no MeshHighlighter.
        var containers = Go("Containers", belleII).transform;
        Section("belle2-container", containers, "Container_Material");
        Section("eklm-container", containers, "EKLMContainer_Material");

        // Label positions are in BelleII's local space, so they move with the model. Every label
        // has x 0, and y and z spread them out; for example, BKLM is 2.6 up at z 0 and EKLM is 2.2
        // up at z 2.9.
        var identifiers = Go("DetectorIdentifiers", belleII).transform;
        Identifier(identifiers, "PXD", new Vector3(0f, 0.15f, 0.3f));
        Identifier(identifiers, "SVD", new Vector3(0f, 0.3f, -0.3f));
        Identifier(identifiers, "CDC", new Vector3(0f, 0.8f, 0.6f));
        Identifier(identifiers, "TOP", new Vector3(0f, 1.25f, -0.4f));
        Identifier(identifiers, "ARICH", new Vector3(0f, 0.9f, 1.8f));
        Identifier(identifiers, "ECL", new Vector3(0f, 1.6f, 0.5f));
        Identifier(identifiers, "BKLM", new Vector3(0f, 2.6f, 0f));
        Identifier(identifiers, "EKLM", new Vector3(0f, 2.2f, 2.9f));

        // The model manager and the interface manager are given the same active and passive
        // parents.
        modelManager.activeModelsParent = activeModels.gameObject;
        modelManager.passiveModelsParent = passiveModels.gameObject;
        modelManager.containersParent = containers.gameObject;
        modelManager.detectorIdentifiers = identifiers.gameObject;
        interfaceManager.activeModelsParent = activeModels.gameObject;
        interfaceManager.passiveModelsParent = passiveModels.gameObject;
        // Start visibility and transparency are set after all four parents are assigned.
        InitialModelState(modelManager);

        // Particles, hits and path lines are drawn in the model's space (their managers match its scale).
        var particleSystems = Add<ParticleSystemsManager>("ParticleSystems", belleII);
        particleSystems.particleSystemPrefab = ParticleSystemPrefab(prefabs.transform);
        // Both rings are the quad that Ring builds, scaled to 0.06 for highlight and 0.08 for
        // selection, so the selection ring is the larger one.
        particleSystems.highlightRingPrefab = Ring(prefabs.transform, "HighlightRing", 0.06f);
        particleSystems.selectionRingPrefab = Ring(prefabs.transform, "SelectionRing", 0.08f);
        particleSystems.displayUIPrefab = ParticleDisplayUIPrefab(prefabs.transform);
        particleSystems.trailsDrawerPrefab = LinesDrawerPrefab(prefabs.transform, "TrailsDrawer", "Trails");

        // The hits object carries its own particle system, renderer and interaction manager. Its
        // material is set on the next line, and the audio sources below become its children.
        var hits = Go("DetectorHits", belleII, typeof(ParticleSystem), typeof(ParticleSystemRenderer), typeof(ParticleDetectorInteractionManager));
        hits.GetComponent<ParticleSystemRenderer>().sharedMaterial = Material("Hits");
        // The first source is the one copied for every hit; then one per detector in EventManager's order.
        string[] hitSounds = { "Default", "PXD", "SVD", "CDC", "TOP", "ARICH", "ECL", "BKLM", "EKLM" };
        // For each name the child is HitAudio_ plus the name and its clip is Hit_ plus the name,
        // for example HitAudio_CDC playing Hit_CDC, each at volume 0.3.
        foreach (string detector in hitSounds)
        {
            var source = Add<AudioSource>("HitAudio_" + detector, hits.transform);
            source.clip = Clip("Hit_" + detector);
            source.volume = 0.3f;
        }

        var pathLines = Add<ParticlePathLinesManager>("ParticlePathLines", belleII);
        // The path-lines manager gets two templates: a controller object, and a lines drawer made
        // by the same helper as the trails drawer but with the PathLines material.
        pathLines.pathLinesControllerPrefab = Go("PathLinesController", prefabs.transform, typeof(ParticlePathLinesController));
        pathLines.linesDrawerPrefab = LinesDrawerPrefab(prefabs.transform, "PathLinesDrawer", "PathLines");

        // --- the room ---
        var environment = Go("Environment", null).transform;
        Shape("Floor", environment, new Vector3(0f, -2.5f, 0f), Quad(20f), Material("Floor")).transform.localRotation = Quaternion.Euler(-90f, 0f, 0f);

        var cubeUI = Go("CubeIntegratedUI", environment).transform;
        DoorLabel(cubeUI, "DoorExitLabelFront", new Vector3(9.9f, 2.2f, 4f));
        DoorLabel(cubeUI, "DoorExitLabelBack", new Vector3(9.9f, 2.2f, -4f));

        var logos = Canvas("CubeWallLogos", environment, new Vector3(-9.9f, 2.5f, 0f), Quaternion.Euler(0f, -90f, 0f), 0.005f, 1600f, 600f, false).transform;
        string[] logoNames = { "Logo_BelleII", "Logo_KEK", "Logo_University", "Logo_Partners" };
        // Logos are 350 wide and placed 400 apart, centred at x -600, -200, 200 and 600. This
        // leaves 50-unit gaps between them, and their outer edges at -775 and 775 keep the row
        // centred on the 1600-wide canvas.
        for (int i = 0; i < logoNames.Length; i++)
        {
            Image(logoNames[i], logos, -600f + 400f * i, 0f, 350f, 350f, Color.white).sprite = Sprite(logoNames[i]);
        }

        // Four timeboards and four countdowns around the detector, read from outside.
        var timeboards = new Canvas[4];
        var countdowns = new GameObject[4];
        for (int i = 0; i < 4; i++)
        {
            // Boards go at 45, 135, 225 and 315 degrees on a 5.5 m circle, 5.2 up; for i = 0 the
            // place is about (3.89, 5.2, 3.89). The second point given to Facing lies on the same
            // line from the origin, twice as far out.
            float angle = (45f + 90f * i) * Mathf.Deg2Rad;
            var place = new Vector3(5.5f * Mathf.Cos(angle), 5.2f, 5.5f * Mathf.Sin(angle));
            var facing = Facing(place, place * 2f);
            var timeboard = Canvas("Timeboard" + (i + 1), environment, place, facing, 0.004f, 700f, 260f, false);
            Tmp("Title", timeboard.transform, 0f, 90f, 650f, 60f, "Time (ns)");
            // Both the time text and the hits-only text get a TimeboardController.
            Tmp("Time", timeboard.transform, 0f, 10f, 650f, 90f, "0.000").gameObject.AddComponent<TimeboardController>();
            Tmp("HitsOnly", timeboard.transform, 0f, -85f, 650f, 70f, "Hits only").gameObject.AddComponent<TimeboardController>();
            // The countdown for each corner shares that timeboard's place and facing.
            var countdown = Canvas("Countdown" + (i + 1), environment, place, facing, 0.004f, 300f, 300f, false);
            var dial = Ui("Dial", countdown.transform, 0f, 0f, 300f, 300f);
            Image("Background", dial, 0f, 0f, 280f, 280f, new Color(1f, 1f, 1f, 0.2f));
            var arc = Image("Foreground", dial, 0f, 0f, 280f, 280f, Color.white);
            // The foreground is a Filled image that starts at fillAmount 0, so only the faint
            // background shows until the fill is raised; the digit starts as 9.
            arc.type = UnityEngine.UI.Image.Type.Filled;
            arc.fillAmount = 0f;
            Tmp("Digit", dial, 0f, 0f, 200f, 200f, "9");
            timeboards[i] = timeboard;
            countdowns[i] = countdown.gameObject;
        }
        // The manager takes the boards and countdowns as separate numbered fields, so the loop
        // order fixes the numbering: the board at 45 degrees is 1, the one at 135 is 2, and so on.
        modelManager.timeBoardCanvas1 = timeboards[0];
        modelManager.timeBoardCanvas2 = timeboards[1];
        modelManager.timeBoardCanvas3 = timeboards[2];
        modelManager.timeBoardCanvas4 = timeboards[3];
        modelManager.countdown1 = countdowns[0];
        modelManager.countdown2 = countdowns[1];
        modelManager.countdown3 = countdowns[2];
        modelManager.countdown4 = countdowns[3];

        // The loading board hangs over the room centre at 5.6 and turns to the camera, unlike the
        // fixed timeboards.
        var loading = Canvas("EventLoadingBoard", environment, new Vector3(0f, 5.6f, 0f), Quaternion.identity, 0.004f, 700f, 100f, false);
        loading.gameObject.AddComponent<FaceCamera>();
        Tmp("LoadingText", loading.transform, 0f, 0f, 680f, 90f, "Loading event...").gameObject.AddComponent<EventLoadingTextController>();

        // The wall of saved particles, on the front wall; rows are 0.25 of its units apart.
        var wall = Go("SavedParticleDataWall", environment, new Vector3(1.5f, 3.4f, 9.9f));
        // The wall is scaled by 0.5, so the 0.25-unit step between rows comes to 0.125 in the
        // room.
        wall.transform.localScale = Vector3.one * 0.5f;
        var savedManager = wall.AddComponent<SavedParticleDataDisplayManager>();
        savedManager.savedParticleDataDisplayPrefab = SavedParticleRowPrefab(prefabs.transform);
        var header = Canvas("Header", wall.transform, new Vector3(0f, -0.4f, 0f), Quaternion.identity, 0.001f, 1800f, 160f, false);
        string[] columns = { "ID", "Type", "Saved at (ns)", "Q", "Initial E, px, py, pz (GeV)", "Current E, px, py, pz", "Final E, px, py, pz" };
        // These x values match the value positions in SavedParticleRowPrefab, and the header
        // canvas uses the same 0.001 argument as a row's canvas, so each title sits over its
        // column. The first four titles are 130 wide and the momentum titles 300.
        float[] columnX = { -770f, -640f, -500f, -400f, -210f, 100f, 410f };
        for (int i = 0; i < columns.Length; i++)
        {
            Tmp("Column" + i, header.transform, columnX[i], 0f, i < 4 ? 130f : 300f, 80f, columns[i]);
        }

        // --- the menu ---
        ViewerMenus.Build(interfaceManager, highlighters, prefabs.transform, belleII.localPosition);
    }

    // The 56 CDC sense-wire layer radii in metres: 8 layers 10 mm apart from 168 mm in the inner superlayer, then
    // 48 layers (eight superlayers of 6) evenly out to 1111.4 mm.
    static float[] SenseWireRadii()
    {
        var radii = new float[56];
        for (int i = 0; i < 8; i++)
        {
            radii[i] = 0.168f + 0.010f * i;
        }
        // The inner layers run 0.168, 0.178 and so on up to 0.238 for i = 0 to 7. From i = 8 the
        // step is (1.1114 - 0.257) / 47, about 0.01818, so i = 8 gives 0.257 and i = 55 gives
        // 1.1114.
        for (int i = 8; i < 56; i++)
        {
            radii[i] = 0.257f + (1.1114f - 0.257f) * (i - 8) / 47f;
        }
        return radii;
    }

    /// <summary>
    /// Sets one start visibility and one transparency per section, in the order of the two tables.
    /// Only BKLM gas and the coil start hidden, and the active PXD is the only section at 1.
    /// </summary>
    static void InitialModelState(DetectorModelManager m)
    {
        m.initialVisibility_Active_ARICH_AerogelSupport = true; m.initialTransparency_Active_ARICH_AerogelSupport = 0.4f;
        m.initialVisibility_Active_ARICH_ModuleWindow = true; m.initialTransparency_Active_ARICH_ModuleWindow = 0.4f;
        m.initialVisibility_Active_BKLM_Gas = false; m.initialTransparency_Active_BKLM_Gas = 0.2f;
        m.initialVisibility_Active_BKLM_Scint = true; m.initialTransparency_Active_BKLM_Scint = 0.2f;
        m.initialVisibility_Active_CDC = true; m.initialTransparency_Active_CDC = 0.15f;
        m.initialVisibility_Active_ECL = true; m.initialTransparency_Active_ECL = 0.3f;
        m.initialVisibility_Active_EKLM = true; m.initialTransparency_Active_EKLM = 0.2f;
        m.initialVisibility_Active_PXD = true; m.initialTransparency_Active_PXD = 1f;
        m.initialVisibility_Active_SVD = true; m.initialTransparency_Active_SVD = 0.8f;
        m.initialVisibility_Active_TOP_Cuttest = true; m.initialTransparency_Active_TOP_Cuttest = 0.4f;
        m.initialVisibility_Active_TOP_Sensitive = true; m.initialTransparency_Active_TOP_Sensitive = 0.4f;
        m.initialVisibility_Passive_ARICH = true; m.initialTransparency_Passive_ARICH = 0.2f;
        m.initialVisibility_Passive_BKLM = true; m.initialTransparency_Passive_BKLM = 0.1f;
        m.initialVisibility_Passive_CDC = true; m.initialTransparency_Passive_CDC = 0.1f;
        m.initialVisibility_Passive_Coil = false; m.initialTransparency_Passive_Coil = 0.1f;
        m.initialVisibility_Passive_Cryostat = true; m.initialTransparency_Passive_Cryostat = 0.15f;
        m.initialVisibility_Passive_IR = true; m.initialTransparency_Passive_IR = 0.5f;
        m.initialVisibility_Passive_PXD = true; m.initialTransparency_Passive_PXD = 0.5f;
        m.initialVisibility_Passive_SVD = true; m.initialTransparency_Passive_SVD = 0.5f;
        m.initialVisibility_Passive_TOP = true; m.initialTransparency_Passive_TOP = 0.2f;
    }

    // A detector's floating name, turned to the viewer.
    static void Identifier(Transform parent, string detector, Vector3 localPosition)
    {
        // Each label is its own small canvas named Identifier_ plus the detector, and its text is
        // the detector name.
        var label = Canvas("Identifier_" + detector, parent, localPosition, Quaternion.identity, 0.002f, 200f, 60f, false);
        label.gameObject.AddComponent<FaceCamera>();
        Tmp("Label", label.transform, 0f, 0f, 200f, 60f, detector);
    }

    // An exit label on the room's +x wall, read from inside the room.
    static void DoorLabel(Transform parent, string name, Vector3 position)
    {
        var label = Canvas(name, parent, position, Quaternion.Euler(0f, 90f, 0f), 0.004f, 300f, 100f, false);
        Tmp("Text", label.transform, 0f, 0f, 300f, 100f, "Exit");
    }

    static GameObject ParticleSystemPrefab(Transform prefabs)
    {
        // The template gets a ParticleSystemController alongside its own particle system and
        // renderer.
        return Go("ParticleSystem", prefabs, typeof(ParticleSystem), typeof(ParticleSystemRenderer), typeof(ParticleSystemController));
    }

    static GameObject Ring(Transform prefabs, string name, float size)
    {
        // The material is looked up by the ring's own name, so HighlightRing and SelectionRing
        // each need a material of that name.
        var ring = Shape(name, prefabs, Vector3.zero, Quad(1f), Material(name));
        ring.transform.localScale = Vector3.one * size;
        ring.AddComponent<FaceCamera>();
        return ring;
    }

    static GameObject LinesDrawerPrefab(Transform prefabs, string name, string material)
    {
        // The drawer's material name is passed separately from its object name; for example,
        // TrailsDrawer uses Trails.
        var drawer = Add<LinesDrawer>(name, prefabs);
        drawer.lineMaterial = Material(material);
        return drawer.gameObject;
    }

    // The info panel of a selected particle: a canvas at the particle, turned to the viewer, the panel to its right.
    static GameObject ParticleDisplayUIPrefab(Transform prefabs)
    {
        // The canvas is only 20 by 20; the panel is drawn past its right edge, centred at x 300.
        var canvas = Canvas("ParticleDisplayUI", prefabs, Vector3.zero, Quaternion.identity, 0.001f, 20f, 20f);
        var root = canvas.transform;
        canvas.gameObject.AddComponent<FaceCamera>();
        var ui = canvas.gameObject.AddComponent<ParticleDisplayUIController>();
        ui.particleUIPanel = Background("Panel", root, 300f, 0f, 500f, 320f, Color.white);
        // The outer panel is moved 2 units along local z, apart from the inner panel. The inner
        // panel is 10 units smaller each way, so a 5-unit white border shows around it.
        ui.particleUIPanel.transform.localPosition += new Vector3(0f, 0f, 2f);
        ui.particleUIInnerPanel = Background("InnerPanel", root, 300f, 0f, 490f, 310f, Panel);
        ui.braceImage = Image("Brace", root, 40f, 0f, 16f, 320f, Color.white);
        ui.particleImageGO = Image("ParticleImage", root, 100f, 110f, 70f, 70f, Color.white).gameObject;
        ui.particleUIText_TypeValue = Tmp("TypeValue", root, 260f, 110f, 220f, 40f, "");
        ui.particleUIText_IDValue = Tmp("IDValue", root, 450f, 110f, 140f, 40f, "");
        Tmp("Initial", root, 230f, 65f, 110f, 30f, "initial");
        Tmp("Current", root, 350f, 65f, 110f, 30f, "current");
        Tmp("Final", root, 470f, 65f, 110f, 30f, "final");
        string[] rows = { "E", "px", "py", "pz" };
        var values = new TextMeshProUGUI[4, 3];
        // The values form a 4 by 3 grid. The rows E, px, py and pz sit at y 30, -2, -34 and -66,
        // and the columns at x 230, 350 and 470 under the initial, current and final headings.
        // Each values[r, c] is then handed to the matching controller field.
        for (int r = 0; r < 4; r++)
        {
            Tmp("Label_" + rows[r], root, 110f, 30f - 32f * r, 60f, 30f, rows[r]);
            for (int c = 0; c < 3; c++)
            {
                values[r, c] = Tmp(rows[r] + "_" + c, root, 230f + 120f * c, 30f - 32f * r, 110f, 30f, "");
            }
        }
        ui.particleUIText_InitialEnergyValue = values[0, 0];
        ui.particleUIText_CurrentEnergyValue = values[0, 1];
        ui.particleUIText_FinalEnergyValue = values[0, 2];
        ui.particleUIText_InitialMomentumXValue = values[1, 0];
        ui.particleUIText_CurrentMomentumXValue = values[1, 1];
        ui.particleUIText_FinalMomentumXValue = values[1, 2];
        ui.particleUIText_InitialMomentumYValue = values[2, 0];
        ui.particleUIText_CurrentMomentumYValue = values[2, 1];
        ui.particleUIText_FinalMomentumYValue = values[2, 2];
        ui.particleUIText_InitialMomentumZValue = values[3, 0];
        ui.particleUIText_CurrentMomentumZValue = values[3, 1];
        ui.particleUIText_FinalMomentumZValue = values[3, 2];
        // Handlers are named by string, for example FocusParticleChain, so the compiler does not
        // check them against the controller's methods.
        ui.focusButton = Button("Button_Focus", root, 160f, -125f, 120f, 44f, "Focus", ui, "FocusParticleChain", null, true);
        // The label is found as the button's child named Text; if Button made no such child, Find
        // returns null and GetComponent throws.
        ui.focusText = ui.focusButton.transform.Find("Text").GetComponent<TextMeshProUGUI>();
        ui.saveButton = Button("Button_Save", root, 300f, -125f, 120f, 44f, "Save", ui, "SaveParticleDataToWall", null, true);
        ui.saveText = ui.saveButton.transform.Find("Text").GetComponent<TextMeshProUGUI>();
        Button("Button_Close", root, 440f, -125f, 120f, 44f, "Close", ui, "CloseParticleDisplay", null, true);
        return canvas.gameObject;
    }

    // One row of the saved-particle wall: its own canvas (a thousandth of the wall's units) with the
    // include-in-sum toggle over the whole row, the values, the sum lines and the remove button.
    static GameObject SavedParticleRowPrefab(Transform prefabs)
    {
        var row = Go("SavedParticleDataRow", prefabs);
        var display = row.AddComponent<SavedParticleDataDisplayController>();
        var canvas = Canvas("Canvas", row.transform, Vector3.zero, Quaternion.identity, 0.001f, 1800f, 200f).transform;

        // The toggle spans 1680 units centred at -60, covering x -900 to 780, and is moved 2 units
        // along local z. Its faint image serves as the toggle's target graphic.
        var toggleRect = Ui("IncludeInSum", canvas, -60f, 0f, 1680f, 200f, typeof(Image), typeof(Toggle));
        toggleRect.localPosition += new Vector3(0f, 0f, 2f);
        toggleRect.GetComponent<Image>().color = new Color(1f, 1f, 1f, 0.1f);
        display.canvasToggle = toggleRect.GetComponent<Toggle>();
        display.canvasToggle.targetGraphic = toggleRect.GetComponent<Image>();
        // Changes of the toggle go to ToggleIncludeInSum on the row's own controller.
        Wire(display.canvasToggle.onValueChanged, display, "ToggleIncludeInSum");

        display.checkmark = Tmp("Checkmark", canvas, -860f, 0f, 80f, 120f, "\u2713");
        display.particleIDValue = Tmp("ParticleID", canvas, -770f, 0f, 130f, 120f, "");
        display.particleTypeValue = Tmp("ParticleType", canvas, -640f, 0f, 130f, 120f, "");
        display.particleTimeSavedValue = Tmp("TimeSaved", canvas, -500f, 0f, 130f, 120f, "");
        display.chargeValue = Tmp("Charge", canvas, -400f, 0f, 60f, 120f, "");
        display.initialMomentumValue = Tmp("InitialMomentum", canvas, -210f, 0f, 300f, 120f, "");
        display.currentMomentumValue = Tmp("CurrentMomentum", canvas, 100f, 0f, 300f, 120f, "");
        display.finalMomentumValue = Tmp("FinalMomentum", canvas, 410f, 0f, 300f, 120f, "");
        // Each sum line has the x and width of the value it sits over, at y 80: 60 wide over the
        // charge and 300 over each momentum.
        display.sumLineCharge = SumLine(canvas, "SumLineCharge", -400f, 60f);
        display.sumLineInitialMomentum = SumLine(canvas, "SumLineInitialMomentum", -210f, 300f);
        display.sumLineCurrentMomentum = SumLine(canvas, "SumLineCurrentMomentum", 100f, 300f);
        display.sumLineFinalMomentum = SumLine(canvas, "SumLineFinalMomentum", 410f, 300f);
        display.removeButton = Button("Button_Remove", canvas, 820f, 0f, 140f, 140f, "Remove", display, "Remove", null, true);
        return row;
    }

    static GameObject SumLine(Transform canvas, string name, float x, float width)
    {
        // Every sum line starts inactive.
        var line = Image(name, canvas, x, 80f, width, 6f, Color.white).gameObject;
        line.SetActive(false);
        return line;
    }
}
