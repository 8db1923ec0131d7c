using System.Linq;
using UnityEngine;
using Xunit;

// The rules that event loading and playback rest on: how EventManager reads fields and rows and orders particles, and how the clock
// ends and loops an event.
public class EventRuleTests
{
    static EventManager Parse(string csv)
    {
        using (var s = new Session(("events.lis", "Rule, r.csv, r.root, r.png\n"), ("r.csv", csv))) EventTests.Parsed(s);
        return EventManager.instance;
    }

    static string Row(string fields) => fields + "\n";

    static void Same(Vector3 expected, Vector3 actual) => Assert.True((expected - actual).magnitude < 1e-6f, expected + " read as " + actual);

    // Signs, exponents, leading blanks and a bare point are read; a field with a stray character reads 0.
    [Fact]
    public void FieldsReadSignsExponentsAndMalformedAsZero()
    {
        var e = Parse(Events.Header
            + Row("+3,-5,mu-,105.7,-1,+1,fAlive,CDC.SenseLayers,CDC,G4_AIR,1,0,0,1,T,-1.5e+2,+3,1e-3,0.5,1.2.3x,  2.5E1,-.25,300,7x,1e5x,5.,1.0,100,0,0,300")
            + Row("4x,3,gamma,0,0,1,fAlive,ECL.BarrelCrystal,ECL,G4_AIR,1,0,0,1,T,1,2,3,1.5,10,0,0,10,-2.5e-1,1E+3,12,2,10,0,0,10"));
        Assert.Equal(new[] { (3, -5), (0, 3) }, e.particles.Take(2).Select(p => (p.trackID, p.parentTrackID)));
        Same(new Vector3(-0.15f, 0.003f, 1e-6f), e.particleMeasurements[0].position);
        Same(new Vector3(0f, 25f, -0.25f), e.particleMeasurements[0].momentum);
        Same(new Vector3(0f, 0f, 0.005f), e.particleMeasurements[1].position);
        Same(new Vector3(-0.00025f, 1f, 0.012f), e.particleMeasurements[3].position);
        Assert.Equal(new[] { 0.5f, 1f }, e.particleTimeStamps.Take(2));
    }

    // A particle's rows (steps 1, 2, ...) make one particle whose measurements are its pre-point and each post-point.
    [Fact]
    public void RowsOfOneParticleBecomeItsMeasurements()
    {
        var e = Parse(Events.Header
            + Events.Track(1, 0, "pi+", 139.57f, 1f, 300f, Vector3.right, Vector3.zero, 0f, 100f, "CDC.SenseLayers:CDC", "CDC.SenseLayers:CDC", "ECL.BarrelCrystal:ECL")
            + Events.Track(2, 0, "pi+", 139.57f, 1f, 300f, Vector3.up, Vector3.zero, 1f, 100f, "ECL.BarrelCrystal:ECL")
            + Events.Track(3, 1, "pi+", 139.57f, 1f, 300f, Vector3.forward, Vector3.zero, 2f, 100f, "Belle2.Envelope", "CDC.SenseLayers:CDC")
            + Events.Track(4, 3, "opticalphoton", 0f, 0f, 3e-6f, Vector3.back, Vector3.zero, 2f, 100f, "TOP.QBB", "TOP.moduleSensitive:TOP"));
        Assert.Equal(4, e.nParticlesInUse);
        // An optical photon keeps its size at every point (its kinetic energy is far below the small-sprite threshold).
        Assert.All(e.particleMeasurements.Skip(9).Take(3), m => Assert.Equal(0.06f, m.spriteSize));
        Assert.Equal(new[] { (1, 0, 3), (2, 4, 5), (3, 6, 8) }, e.particles.Take(3).Select(p => (p.trackID, p.measurementsFirstIndex, p.measurementsLastIndex)));
        Assert.Equal(new[] { 0f, 0.1f, 0.2f, 0.3f }, e.particleMeasurements.Take(4).Select(m => (float)System.Math.Round(m.position.x, 4)));
        Assert.Equal(new[] { 2, 2, 5 }, e.particleMeasurements.Take(3).Select(m => m.detectorIndex));
        Assert.Equal(new[] { -1, 2 }, e.particleMeasurements.Skip(6).Take(2).Select(m => m.detectorIndex));
        float speed = 299.792458f * 300f / Mathf.Sqrt(300f * 300f + 139.57f * 139.57f);
        Assert.Equal(2f + 200f / speed, e.particleTimeStamps[8], 4);
        Assert.Equal(0f, e.earliestTime);
        Assert.Equal(e.particleTimeStamps[8], e.latestTime);
    }

    // Particles of types met out of order are sorted by type (then track ID), and each type's first index follows.
    [Fact]
    public void UnsortedTypesAreSortedWithTheirFirstIndices()
    {
        string Track(int id, string type, Vector3 start) => Events.Track(id, 0, type, 0f, 0f, 100f, Vector3.right, start, 0f, 100f, "Belle2.Envelope");
        var e = Parse(Events.Header + Track(5, "gamma", Vector3.up * 5) + Track(2, "e-", Vector3.up * 2) + Track(1, "gamma", Vector3.up)
            + Track(4, "mu-", Vector3.up * 4) + Track(3, "e-", Vector3.up * 3));
        Assert.Equal(new[] { "gamma", "e-", "mu-" }, e.typeByIndex);
        Assert.Equal(new[] { 1, 5, 2, 3, 4 }, e.particles.Take(5).Select(p => p.trackID));
        Assert.Equal(new[] { 1f, 5f, 2f, 3f, 4f }, e.particles.Take(5).Select(p => Mathf.Round(e.particleMeasurements[p.measurementsFirstIndex].position.y * 1000f)));
        Assert.Equal(new[] { (0, 0), (1, 2), (2, 4) }, e.particleFirstIndexByType.OrderBy(p => p.Key).Select(p => (p.Key, p.Value)));
        Assert.Equal(new[] { 2, 2, 1 }, e.particleCountByType.OrderBy(p => p.Key).Select(p => p.Value));
    }

    // Past the end the clock holds the "hits only" view for 3 s each time; with looping on it then goes back to the
    // loop start of the same event.
    [Fact]
    public void ClockHoldsPastTheEndThenLoops()
    {
        using var s = new Session(("events.lis", "One, l.csv, l.root, l.png\nTwo, e.csv, e.root, e.png\n"), ("l.csv", EventTests.Long()), ("e.csv", EventTests.Long()));
        EventTests.Play(s);
        EventTests.Menu(s, "Main");
        s.Press(EventTests.Main + "Toggle_Loop");
        float end = TimeManager.instance.GetEndTime();
        for (int pass = 0; pass < 2; pass++)
        {
            EventTests.Until(s, () => Session.Now > end);
            float from = Time.time;
            Assert.Contains("\"Hits only\" RGBA(1.000, 1.000, 0.000, 1.000)", s.Run("show " + EventTests.Board));
            EventTests.Until(s, () => Session.Now <= end);
            Assert.InRange(Time.time - from, 2.95f, 3.05f);
            Assert.InRange(Session.Now, 0f, 0.02f);
            Assert.Equal((0, EventState.Animating), (EventManager.instance.currentEventIndex, EventManager.instance.eventState));
        }
    }
}
