using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Event list, reading and parsing, playback, pause, time and speed, loop and cycle, loading a chosen event.
public class EventTests
{
    internal const string Hits = "BelleIISimulation/BelleII/DetectorHits", Systems = "BelleIISimulation/BelleII/ParticleSystems";
    internal const string Board = "Environment/Timeboard1", Main = "DiegeticMenu/MainMenu/", Particles = "DiegeticMenu/ParticleMenu/";
    const string Red = "RGBA(1.000, 0.000, 0.000, 1.000)", Green = "RGBA(0.000, 1.000, 0.000, 1.000)";
    static readonly Vector3 X = Vector3.right, Y = Vector3.up, Z = Vector3.forward;

    // A gamma flying 3.3 ns and a pi+ 1.7 ns from t0: an event that plays for a while.
    internal static string Long(float length = 100f, float t0 = 0f) => Events.Header
        + Events.Track(1, 0, "gamma", 0f, 0f, 500f, Y, Vector3.zero, t0, length, Enumerable.Repeat("Belle2.Envelope", 10).ToArray())
        + Events.Track(2, 0, "pi+", 139.57f, 1f, 300f, X, Vector3.zero, t0, 100f, "VXD.Envelope", "CDC.SenseLayers:CDC", "CDC.SenseLayers:CDC");

    // Runs until the event plays (the countdown ends at ~22.5 s, and files are read in real time), then 0.4 s more.
    internal static void Play(Session s)
    {
        s.Run("seconds 22");
        Until(s, () => EventManager.instance.eventState == EventState.Animating);
        s.Run("seconds 0.4");
    }

    // Runs until the first event is parsed (the viewer scene loads at 10.1 s).
    internal static void Parsed(Session s)
    {
        s.Run("seconds 10.5");
        Until(s, () => EventManager.instance.eventState == EventState.Parsed);
    }

    // Runs frames until done (at most 20 s).
    internal static void Until(Session s, Func<bool> done)
    {
        for (int i = 0; i < 1200 && !done(); i++) s.Run("frames 1");
    }

    // The loading text of each frame until the event reaches the state.
    static string Loading(Session s, EventState state)
    {
        string texts = "";
        Until(s, () => (texts += s.Run("frames 1\nshow Environment/EventLoadingBoard/LoadingText")) != null && EventManager.instance.eventState == state);
        return texts;
    }

    // Opens the menu on the given page (Main, Particle...).
    internal static void Menu(Session s, string page) => s.Run("key Return\naim DiegeticMenu/Button_" + page + "Menu\nkey Space");


    internal static ParticleSystem.Particle[] Shown(string path)
    {
        var system = Session.Get<ParticleSystem>(path);
        var all = new ParticleSystem.Particle[system.particleCount];
        system.GetParticles(all);
        return all;
    }

    // The particle positions the text view prints under a path.
    static List<Vector3> Positions(string shown) => shown.Split('\n').Where(l => l.TrimStart().StartsWith("(")).Select(l =>
    {
        float[] v = l.Trim().Trim('(', ')').Split(',').Select(float.Parse).ToArray();
        return new Vector3(v[0], v[1], v[2]);
    }).ToList();

    static bool Near(List<Vector3> points, Vector3 p) => points.Any(q => (q - p).magnitude < 0.015f);

    // A w x h PNG (transparent), made the way the format says: zlib data and a CRC per chunk.
    internal static byte[] Png(int w, int h)
    {
        var zlib = new MemoryStream();
        using (var z = new ZLibStream(zlib, CompressionLevel.Fastest)) z.Write(new byte[h * (1 + 4 * w)]);
        var png = new MemoryStream();
        png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
        void Chunk(string type, byte[] data)
        {
            byte[] body = Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
            uint crc = ~0u;
            foreach (byte b in body)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc >> 1) ^ (0xEDB88320u & (uint)-(int)(crc & 1));
            }
            png.Write(BitConverter.GetBytes(data.Length).Reverse().ToArray());
            png.Write(body);
            png.Write(BitConverter.GetBytes(~crc).Reverse().ToArray());
        }
        Chunk("IHDR", BitConverter.GetBytes(w).Reverse().Concat(BitConverter.GetBytes(h).Reverse()).Concat(new byte[] { 8, 6, 0, 0, 0 }).ToArray());
        Chunk("IDAT", zlib.ToArray());
        Chunk("IEND", new byte[0]);
        return png.ToArray();
    }

    // events.lis (comments, blank lines, a short row) fills the Events dropdown and loads the title images;
    // events.url names an http folder that gives the list and files; with no list the bundles' events are listed.
    [Fact]
    public void EventListComesFromTheFolderTheUrlOrTheBundles()
    {
        using (var s = new Session(("events.lis", "# label, csv, root, title\n\nAlpha, a.csv, a.root, a.png  # first\n   \nshort, x.csv, x.root\n# Beta next\nBeta, b.csv, b.root, b.png\n"),
            ("a.csv", Long()), ("b.csv", Long())))
        {
            s.Write("a.png", Png(3, 2));
            s.Write("b.png", Png(5, 4));
            Play(s);
            Menu(s, "Particle");
            Assert.Contains("dropdown 0 of [Alpha, Beta]", s.Run("show " + Particles + "Dropdown_Events"));
            Assert.Equal((3, 2), (EventManager.instance.eventTitleImage.texture.width, EventManager.instance.eventTitleImage.texture.height));
        }

        var served = new List<string>();
        var files = new Dictionary<string, byte[]>
        {
            ["events.lis"] = Encoding.UTF8.GetBytes("Remote, r.csv, r.root, r.png\n"),
            ["r.csv"] = Encoding.UTF8.GetBytes(Events.Header + Events.Track(9, 0, "e-", 0.511f, -1f, 100f, X, Vector3.zero, 0f, 100f, "CDC.SenseLayers:CDC")),
            ["r.png"] = Png(5, 4),
        };
        var port = new TcpListener(IPAddress.Loopback, 0);
        port.Start();
        string url = "http://127.0.0.1:" + ((IPEndPoint)port.LocalEndpoint).Port + "/";
        port.Stop();
        var http = new HttpListener();
        http.Prefixes.Add(url);
        http.Start();
        Task.Run(() =>
        {
            while (http.IsListening)
            {
                HttpListenerContext c;
                try { c = http.GetContext(); } catch (HttpListenerException) { return; }
                string name = c.Request.Url.AbsolutePath.TrimStart('/');
                lock (served) served.Add(name);
                if (files.TryGetValue(name, out byte[] bytes)) c.Response.OutputStream.Write(bytes);
                else c.Response.StatusCode = 404;
                c.Response.Close();
            }
        });
        using (var s = new Session(("events.url", url + "\n"), ("events.lis", "Local, a.csv, a.root, a.png\n")))
        {
            Parsed(s);
            Menu(s, "Particle");
            Assert.Contains("dropdown 0 of [Remote]", s.Run("show " + Particles + "Dropdown_Events"));
            Assert.Equal(new[] { "e-" }, EventManager.instance.typeByIndex);
        }
        http.Stop();
        lock (served) Assert.Equal(new[] { "events.lis", "r.png", "r.csv" }, served);

        using (var s = new Session())
        {
            Parsed(s);
            Menu(s, "Particle");
            Assert.Contains("dropdown 0 of [mu_pair, tau_pair]", s.Run("show " + Particles + "Dropdown_Events"));
        }
    }

    // With only z.csv.gz there, the gzip is inflated and parsed: particles sorted by type, the file's masses
    // and charges, the constants' colours (the default for an unknown type); the loading text shows while reading.
    [Fact]
    public void GzippedEventIsReadAndParsed()
    {
        string csv = Events.Header
            + Events.Track(4, 0, "xyzzy", 1000f, 0f, 400f, Y, Vector3.zero, 0f, 100f, "Belle2.Envelope")
            + Events.Track(2, 0, "mu-", 105.7f, -1f, 500f, X, Vector3.zero, 0f, 100f, "CDC.SenseLayers:CDC", "CDC.SenseLayers:CDC")
            + Events.Track(3, 2, "xyzzy", 1000f, 0f, 400f, Z, Vector3.zero, 0f, 100f, "Belle2.Envelope");
        using var s = new Session(("events.lis", "Zipped, z.csv, z.root, z.png\n"), ("z.csv.gz", csv));
        s.Run("seconds 10.5");
        Assert.Contains("\"Loading event...\" " + Red, Loading(s, EventState.Parsed));
        Assert.Contains("\"Loading event...\" RGBA(1.000, 0.000, 0.000, 0.000)", s.Run("frames 1\nshow Environment/EventLoadingBoard/LoadingText"));

        var e = EventManager.instance;
        Assert.Equal(new[] { "xyzzy", "mu-" }, e.typeByIndex);
        Assert.Equal(new[] { 3, 4, 2 }, e.particles.Take(e.nParticlesInUse).Select(p => p.trackID));
        Assert.Equal(new[] { 1000f, 105.7f }, e.massByIndex);
        Assert.Equal(new[] { 0f, -1f }, e.chargeByIndex);
        Assert.Equal(new[] { new Color32(255, 0, 255, 50), new Color32(0, 210, 70, 255) }, e.spriteColorByIndex);
    }

    // After the countdown particles move along their tracks with trails and path lines; hits light up at
    // their times (CDC on sense-wire radii, ECL clustered, photons on TOP/ARICH sensors); past the end only the hits.
    [Fact]
    public void EventPlaysWithTrailsLinesAndHits()
    {
        string csv = Events.Header
            + Events.Track(1, 0, "mu-", 105.66f, -1f, 500f, X, new Vector3(100f, 0f, 0f), 0.2f, 100f, Enumerable.Repeat("CDC.SenseLayers:CDC", 4).Concat(Enumerable.Repeat("Belle2.Envelope", 6)).ToArray())
            + Events.Track(2, 0, "e+", 0.511f, 1f, 1000f, Y, new Vector3(0f, 1250f, 0f), 2f, 10f, Enumerable.Repeat("ECL.BarrelCrystal:ECL", 6).ToArray())
            + Events.Track(3, 0, "opticalphoton", 0f, 0f, 3e-6f, Z, new Vector3(500f, 0f, 1000f), 1f, 50f, "TOP.quartzBar:TOP", "TOP.quartzBar:TOP", "TOP.moduleSensitive:TOP")
            + Events.Track(4, 0, "opticalphoton", 0f, 0f, 3e-6f, Z, new Vector3(0f, 500f, 1600f), 1f, 40f, "ARICH.aerogelTile:ARICH", "moduleWindow:ARICH")
            + Events.Track(5, 0, "gamma", 0f, 0f, 500f, -Y, Vector3.zero, 0f, 100f, Enumerable.Repeat("Belle2.Envelope", 10).ToArray());
        using var s = new Session(("events.lis", "Play, p.csv, p.root, p.png\n"), ("p.csv", csv));
        Vector3 origin = new Vector3(0f, 1.5f, 0f);
        Play(s);
        s.Run("seconds 0.3");
        for (int i = 0; i < 2; i++)
        {
            s.Run("seconds 0.5");
            float t = Session.Now;
            var shown = Positions(s.Run("show " + Systems));
            Assert.True(Near(shown, origin + new Vector3(0.1f + 0.2933f * (t - 0.2f), 0f, 0f)), "mu- at " + t);
            Assert.True(Near(shown, origin - new Vector3(0f, 0.2998f * t, 0f)), "gamma at " + t);
        }
        Assert.True(Player.Find(Systems + "/TrailsDrawer").GetComponentsInChildren<MeshFilter>().Sum(m => m.mesh.vertexCount) > 0);
        Assert.Equal(4 * 31, Player.Find("BelleIISimulation/BelleII/ParticlePathLines/PathLinesDrawer").GetComponentsInChildren<MeshFilter>().Sum(m => m.mesh.vertexCount));

        var hits = Shown(Hits);
        float[] radii = DetectorConstantsManager.instance.CDCSensewireRadii;
        var cdc = hits.Where(h => h.position.y == 0f && h.position.z == 0f).ToList();
        Assert.Equal(4, cdc.Count);
        Assert.All(cdc, h => Assert.Contains(radii, r => Mathf.Abs(r - h.position.x) < 1e-5f));
        Assert.Equal(new Color32(0, 210, 70, 255), hits.Single(h => h.position.x == 0.168f).startColor); // t = 0.37 ns: lit
        var ecl = hits.Where(h => h.position.y > 1f).ToList();
        Assert.Equal(new[] { 1.255f, 1.285f }, ecl.Select(h => (float)Math.Round(h.position.y, 3)));
        Assert.All(ecl, h => Assert.Equal(new Color32(51, 10, 10, 255), h.startColor)); // t = 2 ns: not yet
        Assert.Equal(new[] { new Vector3(0.5f, 0f, 1.125f), new Vector3(0f, 0.5f, 1.66f) }.Select(v => v.ToString()),
            hits.Where(h => h.position.z > 1f).Select(h => h.position.ToString()));

        s.Run("seconds 3");
        Assert.True(Session.Now > TimeManager.instance.GetEndTime());
        Assert.Empty(Positions(s.Run("show " + Systems)));
        Assert.Equal(8, Positions(s.Run("show " + Hits)).Count);
        Assert.All(Shown(Hits), h => Assert.Contains(h.startColor, new[] { new Color32(255, 50, 50, 255), new Color32(0, 210, 70, 255), (Color32)Color.yellow }));
        string board = s.Run("show " + Board);
        Assert.Contains("\"Hits only\" RGBA(1.000, 1.000, 0.000, 1.000)", board);
    }

    // More types than the 30 particle systems and path-line controllers made at the start, and more particles in
    // flight than the 3500 trails made then: each type is drawn, and no two particles share a trail.
    [Fact]
    public void PoolsGrowForManyTypesAndParticles()
    {
        var csv = new StringBuilder(Events.Header);
        for (int i = 0; i < 3600; i++)
        {
            csv.Append(Events.Track(i + 1, 0, "type" + i * 31 / 3600, 1f, 0f, 500f, new Vector3(Mathf.Cos(i), Mathf.Sin(i), 0.1f), Vector3.zero, 0f, 100f, "Belle2.Envelope", "Belle2.Envelope"));
        }
        using var s = new Session(("events.lis", "Many, m.csv, m.root, m.png\n"), ("m.csv", csv.ToString()));
        Play(s);
        var e = EventManager.instance;
        Assert.Equal(31, e.typeByIndex.Count);
        Assert.InRange(Session.Now, 0.1f, 0.6f); // all in flight
        Assert.Equal(3600, Positions(s.Run("show " + Systems)).Count);
        Assert.Equal(4 * 2 * 3600, Player.Find("BelleIISimulation/BelleII/ParticlePathLines/PathLinesDrawer").GetComponentsInChildren<MeshFilter>().Sum(m => m.mesh.vertexCount));
        Assert.Equal(3600, e.particles.Take(e.nParticlesInUse).Select(p => p.trailIndex).Where(t => t >= 0).Distinct().Count());
    }

    // X and the menu's pause toggle pause and resume; the timeboard is red while paused, green while running.
    [Fact]
    public void PauseAndResume()
    {
        using var s = new Session(("events.lis", "Long, l.csv, l.root, l.png\n"), ("l.csv", Long()));
        Play(s);
        s.Run("key X");
        string paused = s.Run("show " + Board + "/Time");
        Assert.Contains(Red, paused);
        s.Run("seconds 1");
        Assert.Equal(paused.Substring(paused.IndexOf('\n')), s.Run("show " + Board + "/Time").Substring(paused.IndexOf('\n')));
        Menu(s, "Main");
        Assert.Contains("toggle on", s.Run("show " + Main + "Toggle_Pause"));
        float t = Session.Now;
        s.Press(Main + "Toggle_Pause");
        s.Run("seconds 1");
        Assert.Contains(Green, s.Run("show " + Board + "/Time"));
        Assert.Contains("toggle off", s.Run("show " + Main + "Toggle_Pause"));
        Assert.InRange(Session.Now - t, 1f, 1.1f);
    }

    // Arrows scrub the time and change the fine speed; the timeline, fine and log sliders set them (on an event
    // that starts past the timeline's first range).
    [Fact]
    public void TimeAndSpeedFollowArrowsAndSliders()
    {
        using var s = new Session(("events.lis", "Long, l.csv, l.root, l.png\n"), ("l.csv", Long(200f, 2f)));
        Play(s);
        Menu(s, "Main");
        float t = Session.Now;
        s.Run("key RightArrow 20");
        Assert.InRange(Session.Now - t, 20 * 0.096f + 0.3f, 20 * 0.096f + 0.4f); // a key gives 0.8 squared
        s.Run("key LeftArrow 20");
        Assert.InRange(Session.Now - t, 0.6f, 0.75f);
        s.Run("key UpArrow 5");
        float fine = TimeManager.instance.GetFinePlaybackSpeed();
        Assert.InRange(fine, 1.25f, 1.33f);
        Assert.Contains($"slider {fine:G4} [0..2]", s.Run("show " + Main + "Slider_SpeedFine"));

        s.Slide(Main + "Slider_Timeline", 0.25f);
        float quarter = Mathf.Lerp(TimeManager.instance.GetStartTime(), TimeManager.instance.GetEndTime(), 0.25f);
        Assert.InRange(Session.Now, quarter, quarter + 0.05f);
        Assert.Contains($"\"{Session.Now:N3} ns\"", s.Run("show " + Main + "CurrentTime"));
        s.Slide(Main + "Slider_SpeedFine", 0.25f);
        s.Slide(Main + "Slider_SpeedLog", 0.75f);
        Assert.Equal(5f, TimeManager.instance.GetPlaybackSpeed(), 3);
        string menu = s.Run("show DiegeticMenu/MainMenu");
        Assert.Contains("slider 0.5 [0..2]", menu);
        Assert.Contains("slider 1 [-2..2]", menu);
        t = Session.Now;
        s.Run("seconds 0.5");
        Assert.InRange(Session.Now - t, 2.45f, 2.55f);
    }

    // Loop on wraps the time between loop start and end set by their buttons; loop off (cycle) reads and
    // shows the next event at the end; the menu's loop and cycle toggles follow.
    [Fact]
    public void LoopWrapsAndCycleMovesOn()
    {
        using var s = new Session(("events.lis", "One, l.csv, l.root, l.png\nTwo, e.csv, e.root, e.png\n"), ("l.csv", Long()),
            ("e.csv", Events.Header + Events.Track(7, 0, "e-", 0.511f, -1f, 100f, Z, Vector3.zero, 0f, 100f, "CDC.SenseLayers:CDC")));
        Play(s);
        Menu(s, "Main");
        s.Press(Main + "Toggle_Loop");
        s.Run("seconds 0.5");
        s.Press(Main + "Button_LoopStartNow");
        float start = TimeManager.instance.GetLoopStartTime();
        Assert.InRange(Session.Now - start, 0f, 0.05f);
        s.Run("seconds 1");
        s.Press(Main + "Button_LoopEndNow");
        float end = TimeManager.instance.GetLoopEndTime();
        Assert.InRange(end - start, 1f, 1.1f);
        Assert.Contains($"\"{start:###.###}\"", s.Run("show " + Main + "StartLoopTime"));
        Assert.Contains($"\"{end:###.###}\"", s.Run("show " + Main + "EndLoopTime"));
        Assert.True(Session.Get<Toggle>(Particles + "Toggle_EventLoop").isOn);
        Assert.False(Session.Get<Toggle>(Particles + "Toggle_EventCycle").isOn);
        int wraps = 0;
        for (float last = Session.Now; wraps < 2 && Time.time < 40f; last = Session.Now)
        {
            s.Run("frames 1");
            Assert.InRange(Session.Now, start, end + 0.02f);
            wraps += Session.Now < last ? 1 : 0;
        }
        Assert.Equal(2, wraps);

        s.Run("aim DiegeticMenu/Button_ParticleMenu\nkey Space");
        s.Press(Particles + "Toggle_EventCycle");
        Assert.False(Session.Get<Toggle>(Main + "Toggle_Loop").isOn);
        Assert.Contains("toggle on", s.Run("show " + Particles + "Toggle_EventCycle"));
        Assert.Contains("toggle off", s.Run("show " + Particles + "Toggle_EventLoop"));
        s.Run("key Return"); // closed while its timeline is past the next event's end, opened again as that one plays
        Until(s, () => EventManager.instance.currentEventIndex == 1 && EventManager.instance.eventState == EventState.Animating);
        s.Run("seconds 0.2\nkey Return");
        Assert.InRange(Session.Now, 0.15f, 0.25f);
        Assert.Equal($"{TimeManager.instance.GetLoopEndTime():###.###}", Session.Get<TMP_Text>(Main + "EndLoopTime").text);
        Assert.Equal(new[] { "e-" }, EventManager.instance.typeByIndex);
        Assert.Contains("dropdown 1 of [One, Two]", s.Run("show " + Particles + "Dropdown_Events"));
        Assert.Single(Positions(s.Run("show " + Systems)));
    }

    // Choosing another event in the Events dropdown and pressing Load reads, parses and shows it, also while
    // the event loaded before it is still being parsed.
    [Fact]
    public void ChosenEventLoads()
    {
        using var s = new Session(("events.lis", "One, l.csv, l.root, l.png\nTwo, e.csv, e.root, e.png\nBig, b.csv, b.root, b.png\n"), ("l.csv", Long()),
            ("e.csv", Events.Header + Events.Track(7, 0, "e-", 0.511f, -1f, 100f, Z, Vector3.zero, 0f, 100f, "CDC.SenseLayers:CDC", "CDC.SenseLayers:CDC")),
            ("b.csv", Events.Header + Events.Track(1, 0, "gamma", 0f, 0f, 500f, Y, Vector3.zero, 0f, 0.01f, Enumerable.Repeat("Belle2.Envelope", 20000).ToArray())));
        Play(s);
        Menu(s, "Particle");
        s.Press(Particles + "Dropdown_Events");
        s.Press(Particles + "Dropdown_Events/Dropdown List/Viewport/Content/Item 2: Big");
        s.Press(Particles + "Button_LoadEvent");
        Until(s, () => EventManager.instance.eventState == EventState.Parsing);
        s.Press(Particles + "Dropdown_Events");
        s.Press(Particles + "Dropdown_Events/Dropdown List/Viewport/Content/Item 1: Two");
        Assert.Contains("dropdown 1 of [One, Two, Big]", s.Run("show " + Particles + "Dropdown_Events"));
        Assert.Equal(EventState.Parsing, EventManager.instance.eventState);
        s.Press(Particles + "Button_LoadEvent");
        Until(s, () => EventManager.instance.currentEventIndex == 1 && EventManager.instance.eventState == EventState.Animating);
        s.Run("seconds 0.5");
        Assert.Equal(new[] { "e-" }, EventManager.instance.typeByIndex);
        Assert.Contains("\"e-\"", s.Run("show " + Particles + "ParticleTypeList"));
        var shown = Positions(s.Run("show " + Systems));
        Assert.True(Near(shown, new Vector3(0f, 1.5f, 0.2998f * Session.Now)), "e- at " + Session.Now);
    }
}
