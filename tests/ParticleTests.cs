using System;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// What the model and particle tests share: an event of a few families and a user's ways to reach things in the viewer.
static class Viewer
{
    public static readonly Vector3 Origin = new Vector3(0f, 1.5f, 0f), Head = new Vector3(5.78f, 1.5f, -5.29f);
    static readonly string[] Cdc = Enumerable.Repeat("CDC.SenseLayers:CDC", 8).ToArray();
    static readonly string[] Muon = new[] { "BeamPipe.vacuum", "PXD.Layer1.Sensor:PXD", "SVD.Layer3.Sensor:SVD" }.Concat(Cdc).Concat(new[] { "ECL.BarrelCrystal:ECL", "ECL.BarrelCrystal:ECL" }).ToArray();

    // Beams -6/-7; muons 1 (losing momentum) and 2; 1's children 3 and 9, grandchild 4, great-grandchild 123456; 2's secondary
    // -12 and child 8; photon 5 and pion 6 from the collision.
    public static readonly string Family = Events.Header
        + Events.Track(-6, 0, "e-", 0.511f, -1f, 7000f, Vector3.forward, new Vector3(0f, 0f, -600f), -2f, 150f, "BeamPipe.vacuum", "BeamPipe.vacuum", "BeamPipe.vacuum", "BeamPipe.vacuum")
        + Events.Track(-7, 0, "e+", 0.511f, 1f, 4000f, Vector3.back, new Vector3(0f, 0f, 600f), -2f, 150f, "BeamPipe.vacuum", "BeamPipe.vacuum", "BeamPipe.vacuum", "BeamPipe.vacuum")
        + Slowing(Events.Track(1, 0, "mu-", 105.66f, -1f, 1000f, Vector3.right, Vector3.zero, 0f, 100f, Muon), 0.05f)
        + Events.Track(2, 0, "mu+", 105.66f, 1f, 1000f, new Vector3(-1f, 0.2f, 0f), Vector3.zero, 0f, 100f, Muon)
        + Events.Track(3, 1, "e-", 0.511f, -1f, 50f, new Vector3(1f, 1f, 0f), new Vector3(400f, 0f, 0f), 1.34f, 100f, Cdc.Take(5).ToArray())
        + Events.Track(4, 3, "gamma", 0f, 0f, 20f, Vector3.up, new Vector3(612f, 212f, 0f), 2.4f, 100f, "ECL.BarrelCrystal:ECL", "ECL.BarrelCrystal:ECL")
        + Events.Track(123456, 4, "e+", 0.511f, 1f, 10f, Vector3.right, new Vector3(612f, 412f, 0f), 3.1f, 100f, "CDC.SenseLayers:CDC")
        + Events.Track(9, 1, "e-", 0.511f, -1f, 40f, new Vector3(1f, -1f, 0f), new Vector3(800f, 0f, 0f), 2.68f, 100f, "CDC.SenseLayers:CDC")
        + Events.Track(-12, 2, "e-", 0.511f, -1f, 30f, Vector3.down, new Vector3(-500f, 100f, 0f), 1.7f, 100f, Cdc.Take(4).ToArray())
        + Events.Track(8, 2, "gamma", 0f, 0f, 15f, new Vector3(-1f, 1f, 0f), new Vector3(-700f, 140f, 0f), 2.35f, 100f, "ECL.BarrelCrystal:ECL")
        + Events.Track(5, 0, "gamma", 0f, 0f, 500f, new Vector3(0f, 0.3f, 1f), Vector3.zero, 0f, 100f, Enumerable.Repeat("ECL.BarrelCrystal:ECL", 12).ToArray())
        + Events.Track(6, 0, "pi+", 139.57f, 1f, 800f, new Vector3(0f, -1f, 0.3f), Vector3.zero, 0f, 100f, Cdc.Concat(Cdc.Take(3)).ToArray());

    // Pions 1-17 from the collision, fanned out across the view from the head, losing momentum (8 steps of 100 mm).
    public static readonly string Fan = Events.Header + string.Concat(Enumerable.Range(1, 17).Select(id => Slowing(Events.Track(id, 0, "pi+", 139.57f, 1f, 800f,
        Mathf.Cos(id * 0.3696f) * Vector3.up + Mathf.Sin(id * 0.3696f) * new Vector3(5.29f, 0f, 5.78f).normalized, Vector3.zero, 0f, 100f, Enumerable.Repeat("CDC.SenseLayers:CDC", 8).ToArray()), 0.05f)));

    // A track whose momentum drops by `loss` of its first value at each step.
    public static string Slowing(string track, float loss)
    {
        var rows = track.TrimEnd('\n').Split('\n');
        for (int i = 0; i < rows.Length; i++)
        {
            var c = rows[i].Split(',');
            foreach (int k in new[] { 19, 20, 21, 27, 28, 29 })
            {
                c[k] = (float.Parse(c[k], CultureInfo.InvariantCulture) * (1f - loss * (k < 27 ? i : i + 1))).ToString("R", CultureInfo.InvariantCulture);
            }
            rows[i] = string.Join(",", c);
        }
        return string.Join("\n", rows) + "\n";
    }

    // The viewer with one event listed, run past the intro and the countdown until the event plays, then paused at 0.4 ns
    // (files are read on other threads, so the event starts a few frames earlier or later).
    public static Session Open(string csv)
    {
        var session = new Session(("events.lis", "fam, fam.csv, fam.root, none.png\n"), ("fam.csv", csv));
        session.Run("seconds 24");
        while (EventManager.instance.eventState != EventState.Animating) session.Run("frames 1");
        session.Run("key X");
        At(session, 0.4f);
        return session;
    }

    // Scrubs with the arrow keys from the event's start to the first step at or past `ns`.
    public static void At(Session s, float ns)
    {
        s.Run("key LeftArrow 60");
        while (Session.Now < ns - 0.001f) s.Run("key RightArrow");
    }

    public static int Index(int trackID) => EventManager.instance.particles.FindIndex(0, EventManager.instance.nParticlesInUse, p => p.trackID == trackID);

    // Where a particle is drawn: the model's origin plus its position at the model's scale.
    public static Vector3 WorldOf(int trackID)
    {
        ParticleData particle = EventManager.instance.particles[Index(trackID)];
        Transform model = SimulationTransformManager.instance.GetBelleIITransform();
        return model.position + model.localScale.x * Controller(particle.particleTypeIndex).GetPosition(Index(trackID) - EventManager.instance.particleFirstIndexByType[particle.particleTypeIndex]);
    }

    public static ParticleSystemController Controller(int type) => ParticleSystemsManager.instance.transform.GetChild(type).GetComponent<ParticleSystemController>();

    public static ParticleSystem.Particle[] Drawn(Component c)
    {
        var system = c.GetComponent<ParticleSystem>();
        var particles = new ParticleSystem.Particle[system.particleCount];
        system.GetParticles(particles);
        return particles.Where(p => p.startColor.a > 0 && c.GetComponent<Renderer>().enabled).ToArray();
    }

    // Aims at a particle and presses Space.
    public static void Pick(Session s, int trackID)
    {
        Player.Aim(WorldOf(trackID));
        s.Run("frames 5\nkey Space");
    }

    public static ParticleDisplayUIController Panel(int trackID) => Engine.FindComponents<ParticleDisplayUIController>().FirstOrDefault(p => p.particleUIText_IDValue.text == "#" + trackID);

    public static string Text(string path) => Player.Find(path).GetComponent<TMP_Text>().text;
}

public class ParticleTests
{
    const string Systems = "BelleIISimulation/BelleII/ParticleSystems", Menu = "DiegeticMenu/ParticleMenu/";

    static int Type(string name) => EventManager.instance.typeByIndex.IndexOf(name);

    static int DrawnCount() => Enumerable.Range(0, EventManager.instance.particleCountByType.Count).Sum(t => Viewer.Drawn(Viewer.Controller(t)).Length);

    static ParticleData Data(int trackID) => EventManager.instance.particles[Viewer.Index(trackID)];

    static Toggle TypeToggle(string type) => Engine.FindComponents<MenuParticleTypeSelectionItemController>().Single(i => i.GetComponentInChildren<Text>().text == type).myToggle;

    // The path lines' colours, by the colour of their type.
    static ILookup<Color32, byte> Lines() => Player.Find("BelleIISimulation/BelleII/ParticlePathLines/PathLinesDrawer/LinesDrawerMeshRenderer(Clone)")
        .GetComponent<MeshFilter>().sharedMesh.colors32.ToLookup(c => new Color32(c.r, c.g, c.b, 255), c => c.a);

    static Color32 Colour(string type) => EventManager.instance.spriteColorByIndex[Type(type)];

    // The path-line quads the text view counts as drawn.
    static int Quads(Session s) => int.Parse(s.Run("show BelleIISimulation/BelleII/ParticlePathLines").Split(" quads ")[1].Split('\n')[0]);

    // The list holds the event's types; a type's toggle hides and shows its particles and path lines (one pressed
    // while the next event loads changes nothing); B hides and shows dead particles; the size slider; Y and the hits toggle.
    [Fact]
    public void TypesDeadParticlesSizesAndHitsShowAndHide()
    {
        using var s = Viewer.Open(Viewer.Family);
        Viewer.At(s, 3.4f);
        s.Run("key Return\nkey Alpha3");
        Assert.Equal("e+ e- gamma mu+ mu- pi+", string.Join(" ", Engine.FindComponents<MenuParticleTypeSelectionItemController>().Select(i => i.GetComponentInChildren<Text>().text).OrderBy(t => t, StringComparer.Ordinal)));

        var states = EventManager.instance.particles.Take(EventManager.instance.nParticlesInUse).ToList();
        int alive = states.Count(p => p.currentState == ParticleState.Alive && p.isHidden == 0), dead = states.Count(p => p.currentState == ParticleState.Dead && p.trackID > 0);
        Assert.True(dead > 0);
        Assert.Equal(alive + dead, DrawnCount());
        s.Run("key B");
        Assert.Equal(alive, DrawnCount());
        s.Run("key B");
        Assert.Equal(alive + dead, DrawnCount());

        float size = Viewer.Drawn(Viewer.Controller(Type("mu-")))[0].startSize;
        s.Slide(Menu + "Slider_ParticleSize", 0.5f);
        Assert.Equal(2.125f * size, Viewer.Drawn(Viewer.Controller(Type("mu-")))[0].startSize, 4);

        Assert.Equal(3, Viewer.Drawn(Viewer.Controller(Type("gamma"))).Length);
        s.Press(TypeToggle("gamma"));
        Assert.Equal(Lines().SelectMany(g => g).Count(a => a > 0) / 4, Quads(s)); // the quads not hidden by a zero alpha
        Assert.Contains("| particles 0 | renderer off", s.Run("show " + Systems));
        Assert.Empty(Viewer.Drawn(Viewer.Controller(Type("gamma"))));
        Assert.Equal(new byte[] { 0 }, Lines()[Colour("gamma")].Distinct());
        Assert.Equal(new byte[] { 0x4D }, Lines()[Colour("mu-")].Distinct());
        s.Press(TypeToggle("gamma"));
        Assert.Equal(3, Viewer.Drawn(Viewer.Controller(Type("gamma"))).Length);
        Assert.Equal(new byte[] { 0x4D }, Lines()[Colour("gamma")].Distinct());

        const string hits = "BelleIISimulation/BelleII/DetectorHits";
        s.Run("key Y");
        Assert.StartsWith("DetectorHits @(0.00, 1.50, 0.00) | particles 0 | renderer off", s.Run("show " + hits).Split('\n')[1]);
        Assert.False(Player.Find(Menu + "Toggle_DetectorHits").GetComponent<Toggle>().isOn);
        s.Run("key Y");
        Assert.True(Player.Find(hits).GetComponent<Renderer>().enabled);
        s.Press(Menu + "Toggle_DetectorHits");
        Assert.False(Player.Find(hits).GetComponent<Renderer>().enabled);
        s.Press(Menu + "Toggle_DetectorHits");
        Assert.True(Player.Find(hits).GetComponent<Renderer>().enabled);

        // Hidden before the next event, shown again by its fresh list.
        s.Press(TypeToggle("mu-"));
        s.Press(Menu + "Button_LoadEvent");
        s.Press(TypeToggle("gamma"));
        s.Run("key X\nframes 10\nkey X");
        Viewer.At(s, 3.4f);
        Assert.True(TypeToggle("gamma").isOn && TypeToggle("mu-").isOn);
        Assert.Equal(alive + dead, DrawnCount());
        Assert.Equal(new byte[] { 0x4D }, Lines().SelectMany(g => g).Distinct());
    }

    // Aiming at a live particle rings it and turns the cursor yellow; Space selects it: a selection ring and a panel
    // with its type, ID and energy and momentum, initial, current (following the time) and final; Close; deselect all.
    [Fact]
    public void AimedParticlesAreRingedSelectedAndDescribed()
    {
        using var s = Viewer.Open(Viewer.Family);
        Vector3 muon = Viewer.WorldOf(1);
        Player.Aim(muon);
        string view = s.Run("frames 5\nshow " + Systems + "\nshow Player");
        Assert.Contains("HighlightRing(Clone) @" + muon, view);
        Assert.Equal(muon, GazePointerManager.instance.transform.position, new Approx());
        Assert.Contains(" | renderer on " + (Color)Color.yellow, view.Substring(view.IndexOf("CursorMesh")));
        Assert.DoesNotContain("SelectionRing", view);

        s.Run("key Space");
        var panel = Viewer.Panel(1);
        string Values(int column) => string.Join(",", new[] { "E", "px", "py", "pz" }.Select(row => panel.transform.Find(row + "_" + column).GetComponent<TMP_Text>().text.Trim()));
        Assert.Contains("SelectionRing(Clone) @" + muon, s.Run("show " + Systems));
        Assert.Equal("muon #1", panel.particleUIText_TypeValue.text + " " + panel.particleUIText_IDValue.text);
        Assert.Equal("1005.6,1000.0,0.0,0.0 955.9,950.0,0.0,0.0 365.6,350.0,0.0,0.0", Values(0) + " " + Values(1) + " " + Values(2));
        Viewer.At(s, 2.3f); // the muon is past 600 mm, with 70% of its momentum left
        Assert.Equal("707.9,700.0,0.0,0.0", Values(1));

        s.Press(panel.transform.Find("Button_Close"));
        Assert.DoesNotContain("SelectionRing", s.Run("show " + Systems));
        Assert.Null(Viewer.Panel(1));
        Viewer.Pick(s, 1);
        Viewer.Pick(s, 2);
        Assert.Equal(2, Engine.FindComponents<ParticleDisplayUIController>().Count());
        s.Run("key Return\nkey Alpha3");
        s.Press(Menu + "Button_DeselectAll");
        Assert.Empty(Engine.FindComponents<ParticleDisplayUIController>());
        Assert.DoesNotContain("SelectionRing", s.Run("show " + Systems));
        s.Run("key Return");
        Viewer.At(s, 3.2f);
        Viewer.Pick(s, 123456);
        Assert.NotNull(Viewer.Panel(123456)); // "#123456", all six digits
    }

    // Focus shows only the particle's family (and the beams); pressing it again, or Unfocus, shows all; a secondary's
    // Focus does nothing.
    [Fact]
    public void FocusShowsOneFamily()
    {
        using var s = Viewer.Open(Viewer.Family);
        Viewer.At(s, 2.3f);
        int all = DrawnCount();
        Viewer.Pick(s, 1);
        s.Press(Viewer.Panel(1).focusButton);
        Assert.Equal("Unfocus", Viewer.Panel(1).focusText.text);
        // the muon, its child 3 and the secondary -12 (secondaries are not hidden); not 2, 5 or 6
        Assert.Equal(new[] { Viewer.WorldOf(-12), Viewer.WorldOf(3), Viewer.WorldOf(1) }.Select(p => p.ToString()), Drawn(s.Run("show " + Systems)));
        Viewer.At(s, -1.9f);
        Assert.Equal(new[] { Viewer.WorldOf(-6), Viewer.WorldOf(-7) }.Select(p => p.ToString()), Drawn(s.Run("show " + Systems)));
        Viewer.At(s, 2.3f);
        s.Press(Viewer.Panel(1).focusButton);
        Assert.Equal(all, DrawnCount());

        s.Press(Viewer.Panel(1).focusButton);
        Assert.Equal(3, DrawnCount());
        s.Run("key Return\nkey Alpha3");
        s.Press(Menu + "Button_Unfocus");
        Assert.Equal(all, DrawnCount());

        s.Run("key Return");
        Viewer.Pick(s, -12);
        Assert.False(Viewer.Panel(-12).focusButton.enabled);
        s.Press(Viewer.Panel(-12).focusButton);
        Assert.False(ParticleSystemsManager.instance.IsFocused());
        Assert.Equal(all, DrawnCount());
    }

    // The particle positions the text view lists.
    static string[] Drawn(string view) => view.Split('\n').Where(l => l.StartsWith("      (")).Select(l => l.Trim()).ToArray();

    // The family of a focused particle: every ancestor and every descendant, however far; not siblings, uncles or cousins.
    [Fact]
    public void FocusTakesAllAncestorsAndDescendants()
    {
        using var s = Viewer.Open(Viewer.Family);
        Viewer.At(s, 2.3f);
        Viewer.Pick(s, 3);
        s.Press(Viewer.Panel(3).focusButton);
        Assert.Equal(new[] { 2, 5, 6, 8, 9 }, new[] { -12, -7, -6, 1, 2, 3, 4, 5, 6, 123456, 8, 9 }.Where(id => (Data(id).isHidden & 1) != 0));
    }

    // The gaze ray picks the nearest live particles ahead of the head, all of them on a tie, none behind the head.
    [Fact]
    public void RayPicksTheNearestParticlesAheadOfTheHead()
    {
        Vector3 head = (Viewer.Head - Viewer.Origin) * 1000f, ahead = -head.normalized;
        string Proton(int id, float metres) => Events.Track(id, 0, "proton", 938.27f, 1f, 20f, ahead, head + ahead * metres * 1000f, -2f, 10f, "Air", "Air", "Air", "Air");
        using var s = Viewer.Open(Events.Header + Proton(1, -0.5f) + Proton(2, 3f) + Proton(3, 3f) + Proton(4, 5f));
        Player.Aim(Viewer.Origin);
        s.Run("frames 10");
        Assert.Equal(new[] { 2, 3 }, ParticleSystemsManager.instance.nearestParticleIndex.Select(i => EventManager.instance.particles[i].trackID).OrderBy(id => id));
        Assert.Equal(Viewer.WorldOf(2), Player.Find(Systems + "/HighlightRing(Clone)").transform.position, new Approx());
    }

    // CDC hits sit where a step from the collision crosses a sense wire's radius; one within 8 mm of an earlier one is
    // dropped; a step that crosses no sense wire leaves none.
    [Fact]
    public void CdcHitsSitOnSenseWiresAndNearOnesMerge()
    {
        string Track(int id, Vector3 start, Vector3 direction, int steps) => Events.Track(id, 0, "mu-", 105.66f, -1f, 1000f, direction, start, 0f, 100f, Enumerable.Repeat("CDC.SenseLayers:CDC", steps).ToArray());
        using var s = Viewer.Open(Events.Header + Track(1, Vector3.zero, Vector3.right, 3) + Track(2, Vector3.zero, new Vector3(1f, 0f, 0.02f), 3)
            + Track(3, Vector3.zero, new Vector3(1f, 0f, 0.1f), 3) + Track(4, new Vector3(250f, -50f, 0f), Vector3.up, 1));
        var system = Player.Find("BelleIISimulation/BelleII/DetectorHits").GetComponent<ParticleSystem>();
        var hits = new ParticleSystem.Particle[system.particleCount];
        system.GetParticles(hits);
        float[] radii = DetectorConstantsManager.instance.CDCSensewireRadii; // 168 mm, 178 mm, ... 238 mm, 257 mm, ...
        Assert.Equal(new[] { new Vector3(radii[0], 0f, 0f), new Vector3(radii[4], 0f, 0f), new Vector3(radii[0], 0f, radii[0] / 10f), new Vector3(radii[4], 0f, radii[4] / 10f) },
            hits.Select(h => h.position), new Approx(1e-5f));
    }

    static SavedParticleDataDisplayController[] Rows() => Engine.FindComponents<SavedParticleDataDisplayController>().OrderByDescending(r => r.transform.localPosition.y).ToArray();

    static SavedParticleDataDisplayController Row(int trackID) => Rows().SingleOrDefault(r => r.particleIDValue.enabled && r.particleIDValue.text == trackID.ToString());

    static SavedParticleDataDisplayController Sum() => Rows().SingleOrDefault(r => r.checkmark.text == "=Sum");

    static string Energies(SavedParticleDataDisplayController row) => string.Join(" ", new[] { row.initialMomentumValue, row.currentMomentumValue, row.finalMomentumValue }.Select(t => t.text.Split(',')[0]));

    static void Save(Session s, int trackID)
    {
        Viewer.Pick(s, trackID);
        s.Press(Viewer.Panel(trackID).saveButton);
        s.Press(Viewer.Panel(trackID).transform.Find("Button_Close"));
    }

    // Save adds a row; saving again updates its current values; the include toggle shows the =Sum row; Remove takes a
    // row out and the rows below move up; a 17th save is refused; loading an event clears the wall.
    [Fact]
    public void SavedParticlesFillTheWall()
    {
        using var s = Viewer.Open(Viewer.Fan);
        Viewer.At(s, 0.9f);
        Save(s, 1);
        var row = Row(1);
        Assert.Equal("1 pi+ 0.960 1", string.Join(" ", new[] { row.particleIDValue, row.particleTypeValue, row.particleTimeSavedValue, row.chargeValue }.Select(t => t.text)));
        Assert.Equal("812.1 733.4 499.9", Energies(row)); // 800 MeV, then 90% of it in the third step, then 60% at the end
        Assert.Matches(@"^812\.1, -?\d+\.\d, -?\d+\.\d, -?\d+\.\d$", row.initialMomentumValue.text);
        Assert.Null(Sum());
        Viewer.At(s, 1.9f);
        Save(s, 1);
        Assert.Single(Rows());
        Assert.Equal("812.1 616.0 499.9", Energies(row)); // 75% in the sixth step
        Assert.Equal("1.920", row.particleTimeSavedValue.text);

        s.Press(row.canvasToggle);
        s.Run("frames 1");
        Assert.True(row.checkmark.enabled);
        Assert.Equal(Energies(row) + " " + row.chargeValue.text, Energies(Sum()) + " " + Sum().chargeValue.text);
        Assert.Contains("\"=Sum\"", s.Run("show Environment/SavedParticleDataWall"));
        Assert.Equal(new[] { -0.65f, -0.9f }, Rows().Select(r => (float)Math.Round(r.transform.localPosition.y, 3)));

        Save(s, 2);
        s.Press(row.removeButton);
        s.Run("frames 1");
        Assert.Equal(new[] { "2" }, Rows().Select(r => r.particleIDValue.text));
        Assert.Equal(-0.65f, Rows()[0].transform.localPosition.y, 3);

        for (int id = 3; id <= 17; id++) Save(s, id);
        Assert.Equal(16, Rows().Length);
        Viewer.Pick(s, 1);
        Assert.False(Viewer.Panel(1).saveButton.enabled);
        s.Press(Viewer.Panel(1).saveButton);
        Assert.Equal(16, Rows().Length);
        Assert.Null(Row(1));

        s.Run("key Return\nkey Alpha3");
        s.Press(Menu + "Button_LoadEvent");
        s.Run("key X\nframes 10");
        Assert.Empty(Rows());
        Assert.DoesNotContain("SavedParticleDataRow", s.Run("show Environment/SavedParticleDataWall"));
    }

    // Removing a row in the sum leaves the sum of the others, below the last row.
    [Fact]
    public void SumAfterARemoveCountsTheRest()
    {
        using var s = Viewer.Open(Viewer.Fan);
        Viewer.At(s, 0.9f);
        foreach (int id in new[] { 1, 2, 3 })
        {
            Save(s, id);
            s.Press(Row(id).canvasToggle);
        }
        s.Press(Row(2).removeButton);
        s.Run("frames 1");
        float[] Values(SavedParticleDataDisplayController r) => new[] { r.chargeValue, r.initialMomentumValue, r.currentMomentumValue, r.finalMomentumValue }
            .SelectMany(t => t.text.Split(',')).Select(v => float.Parse(v, CultureInfo.InvariantCulture)).ToArray();
        Assert.Equal(Values(Row(1)).Zip(Values(Row(3)), (a, b) => a + b), Values(Sum()), (a, b) => Math.Abs(a - b) < 0.15f);
        Assert.Equal(new[] { "1", "3", "" }, Rows().Select(r => r.particleIDValue.enabled ? r.particleIDValue.text : ""));
        Assert.Equal(new[] { -0.65f, -0.9f, -1.15f }, Rows().Select(r => (float)Math.Round(r.transform.localPosition.y, 3)));
    }
}
