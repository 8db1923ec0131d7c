/*
 * Play-mode tests that drive the detector viewer through a Session, pressing menu controls, keys
 * and sliders and then reading the scene back through Player.Find and the text view. The static
 * helpers build scene paths from two roots: the model root for sections and particles, and the
 * menu root for the rows that control them. The first test walks one event through section
 * visibility, fading, emission, "only this" and presets. The second moves and scales the model and
 * checks that particles, hits, path lines, rings and cursor keep their places. Approx lets vector
 * asserts pass within a distance.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using BlendMode = UnityEngine.Rendering.BlendMode;

public class ModelTests
{
    const string Menu = "DiegeticMenu/DetectorMenu/", Model = "BelleIISimulation/BelleII/";

    /// <summary>
    /// The folder is chosen by prefix, so "Passive_TOP" resolves to Model +
    /// "PassiveModels/Passive_TOP" and any name starting "Active" goes to ActiveModels.
    /// </summary>
    static GameObject Section(string name) => Player.Find(Model + (name.StartsWith("Active") ? "ActiveModels/" : "PassiveModels/") + name);

    /// <summary>
    /// Passing true includes inactive renderers, so a hidden section still yields its material for
    /// the alpha and emission checks.
    /// </summary>
    static Material Material(string name) => Section(name).GetComponentsInChildren<Renderer>(true).Last().sharedMaterial; // a combined mesh comes last

    /// <summary>
    /// Uses the same Active/Passive prefix rule as Section, but against the menu's UI sections, and
    /// reads the row slider's current value.
    /// </summary>
    static float Slider(string row) => Player.Find(Menu + (row.StartsWith("Active") ? "ActiveModelUISection/" : "PassiveModelUISection/") + row + "/Slider").GetComponent<Slider>().value;

    /// <summary>
    /// Lists only direct children whose own activeSelf is true, so a section counts as shown even
    /// if a parent were inactive.
    /// </summary>
    static string[] Shown(string list) => Player.Find(Model + list).transform.Cast<Transform>().Where(t => t.gameObject.activeSelf).Select(t => t.name).ToArray();

    // Section toggles and sliders, the all-section toggles and sliders, "only this", presets, the submenus, and the
    // selected particle's detector lighting up.
    [Fact]
    public void SectionsShowHideFadeAndComeBackFromAPreset()
    {
        using var s = Viewer.Open(Viewer.Family);
        Assert.Equal(0.15f, Slider("Passive_Cryostat"), 3); // as the countdown left it
        Viewer.Pick(s, 1); // the muon is in the PXD at 0.4 ns
        // Picking the muon while it is in the PXD raises that section's emission to 0.3.
        Assert.Equal(0.3f, Material("Active_PXD").GetFloat("_Emission"));
        Assert.Contains("emission 0.3", s.Run("show " + Model + "ActiveModels/Active_PXD"));
        // At 1.5 ns the muon has moved into the CDC, so the emission follows it from PXD to CDC.
        Viewer.At(s, 1.5f);
        Assert.Equal(0f, Material("Active_PXD").GetFloat("_Emission"));
        Assert.Equal(0.3f, Material("Active_CDC").GetFloat("_Emission"));
        // Closing the muon's panel deselects it, which clears the CDC emission as well.
        s.Press(Viewer.Panel(1).transform.Find("Button_Close"));
        Assert.Equal(0f, Material("Active_CDC").GetFloat("_Emission"));

        // Return brings up the diegetic menu so its rows can be pressed.
        s.Run("key Return");
        // The first press hides the CDC, so the text view stops listing it with " @". The second
        // press restores it.
        s.Press(Menu + "ActiveModelUISection/Active_CDC/Toggle");
        Assert.DoesNotContain("Active_CDC @", s.Run("show " + Model + "ActiveModels"));
        s.Press(Menu + "ActiveModelUISection/Active_CDC/Toggle");
        Assert.True(Section("Active_CDC").activeSelf);

        Material pxd = Material("Active_PXD");
        // A fully opaque section uses One/Zero blending. Fading it to 0.5 switches to alpha
        // blending, and the alpha is rounded because the float is not exact.
        Assert.Equal((1f, BlendMode.One, BlendMode.Zero), (pxd.color.a, (BlendMode)pxd.GetInt("_SrcBlend"), (BlendMode)pxd.GetInt("_DstBlend")));
        s.Slide(Menu + "ActiveModelUISection/Active_PXD/Slider", 0.5f);
        Assert.Equal((0.5f, BlendMode.SrcAlpha, BlendMode.OneMinusSrcAlpha), ((float)System.Math.Round(pxd.color.a, 3), (BlendMode)pxd.GetInt("_SrcBlend"), (BlendMode)pxd.GetInt("_DstBlend")));

        s.Slide(Menu + "Slider_PassiveModel", 0.25f);
        // Only every second entry of PassiveSections is checked, at 3 decimals.
        Assert.All(ViewerScene.PassiveSections.Cast<string>().Where((n, i) => i % 2 == 0), n => Assert.Equal(0.25f, Material(n).color.a, 3));
        Assert.NotSame(Material("Active_TOP_Sensitive"), Material("Passive_TOP")); // bars of one material, faded apart
        // The all-active toggle hides every active section and then shows all 11 again.
        s.Press(Menu + "Toggle_ActiveModel");
        Assert.Empty(Shown("ActiveModels"));
        s.Press(Menu + "Toggle_ActiveModel");
        Assert.Equal(11, Shown("ActiveModels").Length);
        s.Press(Menu + "ActiveModelUISection/Active_ECL/Button_HideAllButThis");
        Assert.Equal(new[] { "Active_ECL" }, Shown("ActiveModels"));
        Assert.Empty(Shown("PassiveModels"));

        s.Press(Menu + "Button_Presets");
        Assert.Contains("PresetsModelUISection", s.Run("show DiegeticMenu"));
        Assert.DoesNotContain("ActiveModelUISection", s.Run("show DiegeticMenu"));
        s.Press(Menu + "PresetsModelUISection/PresetsLoadUISection/Button_LoadPreset2"); // not stored: nothing changes
        Assert.Equal(new[] { "Active_ECL" }, Shown("ActiveModels"));
        // Preset 1 stores the state left by "only this": ECL alone shown and the sliders as they
        // stand.
        s.Press(Menu + "PresetsModelUISection/Button_StorePreset1");
        // Every section is shown and both all-section sliders are moved, so that loading the
        // preset has something to undo.
        s.Press(Menu + "Button_ActiveModels");
        s.Press(Menu + "Toggle_ActiveModel");
        s.Press(Menu + "Toggle_ActiveModel");
        s.Slide(Menu + "Slider_ActiveModel", 0.9f);
        s.Press(Menu + "Button_PassiveModels");
        Assert.DoesNotContain("ActiveModelUISection", s.Run("show DiegeticMenu"));
        s.Press(Menu + "Toggle_PassiveModel");
        s.Press(Menu + "Toggle_PassiveModel");
        s.Slide(Menu + "Slider_PassiveModel", 0.75f);
        Assert.Equal(0.9f, Material("Active_ECL").color.a, 2);
        Assert.Equal(11, Shown("ActiveModels").Length);
        Assert.Equal(9, Shown("PassiveModels").Length);

        s.Press(Menu + "Button_Presets");
        s.Press(Menu + "PresetsModelUISection/PresetsLoadUISection/Button_LoadPreset1");
        Assert.Equal(new[] { "Active_ECL" }, Shown("ActiveModels"));
        Assert.Empty(Shown("PassiveModels"));
        // The preset restores the slider values, not just visibility. PXD 0.5 comes from the
        // earlier row slide, and the passive 0.25 from the all-passive slider.
        Assert.Equal("0.3 0.5 0.25 0.25", string.Join(" ", new[] { "Active_ECL", "Active_PXD", "Passive_CDC", "Passive_IR" }.Select(n => Slider(n).ToString("0.###"))));
        // The materials follow the restored sliders, not only the UI.
        Assert.Equal("0.3 0.25", Material("Active_ECL").color.a.ToString("0.###") + " " + Material("Passive_IR").color.a.ToString("0.###"));
    }

    // Translation fields and steps, absolute and relative scale, zoom keys, reset; the menu shows the transform and
    // the particles, hits and path lines follow the scale.
    [Fact]
    public void ModelMovesAndScalesWithItsParticlesHitsAndLines()
    {
        const string menu = "DiegeticMenu/TransformMenu/";
        using var s = Viewer.Open(Viewer.Family);
        Transform model = SimulationTransformManager.instance.GetBelleIITransform();
        // Reads the five transform text fields in order: x, y and z translation, then absolute and
        // relative scale.
        string Shown() => string.Join(" ", new[] { "XTranslation", "YTranslation", "ZTranslation", "ScaleAbsolute", "ScaleRelative" }.Select(n => Viewer.Text(menu + n)));
        s.Run("key Return\nkey Alpha1");
        // Starting from the origin (0, 1.5, 0): Up adds 0.1 to y, Right 0.1 to x, Forward 0.1 to
        // z, and Down1cm takes 0.01 off y, giving (0.1, 1.59, 0.1).
        foreach (string button in new[] { "Button_Up", "Button_Right", "Button_Forward", "Button_Down1cm" }) s.Press(menu + button);
        Assert.Equal(new Vector3(0.1f, 1.59f, 0.1f), model.localPosition, new Approx());
        Assert.Equal(string.Format("{0} {1} {2} 1 1", model.localPosition.x, model.localPosition.y, model.localPosition.z), Shown());
        Player.Aim(Player.Centre(Player.Find(menu + "Button_RelativeAway")));
        // The step moves 0.1 along the camera's forward with its vertical part dropped and
        // renormalised.
        Vector3 before = model.position, forward = Camera.main.transform.forward;
        s.Run("key Space");
        Assert.Equal(0.1f * new Vector3(forward.x, 0f, forward.z).normalized, model.position - before, new Approx());
        s.Slide(menu + "Slider_TranslationX", 0.75f);
        Assert.Equal(5f, model.localPosition.x, 3);
        Assert.Equal(model.localPosition.x.ToString(), Viewer.Text(menu + "XTranslation"));
        s.Press(menu + "Button_ResetTransform");
        Assert.Equal("0 1.5 0 1 1", Shown());

        // Bracket keys leave the scale at 1 until Toggle_Zoom is on.
        s.Run("key RightBracket 60");
        Assert.Equal(1f, model.localScale.x);
        s.Press(menu + "Toggle_Zoom");
        s.Run("key RightBracket 60");
        // Sixty RightBracket steps raise the scale by 0.48, or 0.008 each. Thirty LeftBracket
        // steps then take off half of that, giving 1.24.
        Assert.Equal("0 1.5 0 1.48 1.48", Shown());
        s.Run("key LeftBracket 30");
        Assert.Equal(1.24f, model.localScale.x, 3);
        s.Slide(menu + "Slider_ScaleAbsolute", 0.5f);
        Assert.Equal("0 1.5 0 7.071 7.071", Shown());

        // At 7.07 times: the muon and its hits as the text view draws them, its path line's quads, the rings and the cursor.
        s.Run("key Return");
        float scale = model.localScale.x;
        Vector3 muon = Viewer.WorldOf(1);
        // After the reset the model's position equals Origin, so a drawn position is Origin plus
        // scale times the controller's local position.
        Assert.Equal(Viewer.Origin + scale * Viewer.Controller(EventManager.instance.typeByIndex.IndexOf("mu-")).GetPosition(0), muon, new Approx());
        Assert.Contains("    " + muon + "\n", s.Run("show " + Model + "ParticleSystems"));
        var hits = Viewer.Drawn(Player.Find(Model + "DetectorHits").transform);
        string drawnHits = s.Run("show " + Model + "DetectorHits");
        // Each visible hit's scaled world position must appear in the text view's listing.
        Assert.All(hits, h => Assert.Contains((Viewer.Origin + scale * h.position).ToString(), drawnHits));
        var lines = Player.Find(Model + "ParticlePathLines/PathLinesDrawer/LinesDrawerMeshRenderer(Clone)").transform;
        Vector3 corner = lines.GetComponent<MeshFilter>().sharedMesh.vertices[0];
        // The path mesh's first vertex, put through the line renderer's transform, lands at the
        // same scaled point.
        Assert.Equal(Viewer.Origin + scale * corner, lines.TransformPoint(corner), new Approx());
        Player.Aim(muon);
        s.Run("frames 5\nkey Space");
        foreach (string marker in new[] { "ParticleSystems/HighlightRing(Clone)", "ParticleSystems/SelectionRing(Clone)" })
        {
            Assert.Equal(muon, Player.Find(Model + marker).transform.position, new Approx(0.01f));
        }
        Assert.Equal(muon, GazePointerManager.instance.transform.position, new Approx(0.01f));

        // Scaling about the user keeps the user's place in the model.
        Vector3 place = model.InverseTransformPoint(Viewer.Head);
        s.Run("key Return");
        s.Slide(menu + "Slider_ScaleRelative", 0.75f);
        Assert.Equal(18.8f, model.localScale.x, 1);
        // The head maps to the same model-space point after scaling, so the model's position
        // shifts to keep the user in place.
        Assert.Equal(place, model.InverseTransformPoint(Viewer.Head), new Approx(0.001f));
        // The "##.###" format shows the scale with up to three decimals, matching the menu's text.
        Assert.Equal(string.Format("{0} {1} {2} {3:##.###} {3:##.###}", model.localPosition.x, model.localPosition.y, model.localPosition.z, model.localScale.x), Shown());
    }
}

// Vectors equal within a tolerance.
sealed class Approx : System.Collections.Generic.IEqualityComparer<Vector3>
{
    /// <summary>
    /// The largest distance between two vectors that still counts as equal. It defaults to 0.001.
    /// </summary>
    readonly float tolerance;
    public Approx(float tolerance = 0.001f) { this.tolerance = tolerance; }
    /// <summary>
    /// The comparison is by Euclidean distance, so the error may lie along any axis.
    /// </summary>
    public bool Equals(Vector3 a, Vector3 b) => (a - b).magnitude <= tolerance;
    /// <summary>
    /// Every vector hashes to 0, because values equal within a tolerance cannot be given matching
    /// hashes. Lookups therefore fall back on Equals.
    /// </summary>
    public int GetHashCode(Vector3 v) => 0;
}
