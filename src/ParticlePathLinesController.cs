/*
 * Turns the particles of one type into line segments on a shared LinesDrawer, and later rewrites
 * the alpha of those segments to follow each particle's visibility. DrawLines must run first,
 * because it stores the drawer, the data lists and the index range that
 * SetDisplayStateByParticleVisibility reuses. Both methods walk the same particles and the same
 * measurement pairs in the same order, so the nth alpha update lands on the nth drawn quad.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// ParticlePathLinesController controls the particle path lines of the track in each event, and their temporal evolution.
/// </summary>
public class ParticlePathLinesController : MonoBehaviour
{
    // the pool index of the first particle for this visualizer
    private int particleFirstIndex;
    /// <summary>
    /// Exclusive end of the particle range: the first index plus the count for the type.
    /// </summary>
    private int particleLastIndex;

    // particle and measurement data
    private List<ParticleDataMeasurement> particleMeasurements;
    private List<ParticleData> particles;

    private LinesDrawer linesDrawer;

    private EventManager eventManager;

    void Awake()
    {
        // common initializations
        eventManager = EventManager.instance;
        return;
    }

    /// <summary>
    /// Key is the particle type index and Value is the number of particles of that type.
    /// </summary>
    public void DrawLines(KeyValuePair<int, int> _countByTypePair, ref LinesDrawer _linesDrawer) {
        linesDrawer = _linesDrawer;
        particleMeasurements = eventManager.particleMeasurements;
        particles = eventManager.particles;
        this.particleFirstIndex = eventManager.particleFirstIndexByType[_countByTypePair.Key];
        this.particleLastIndex = particleFirstIndex + _countByTypePair.Value;
        // The first particle's type sets the color, the alpha and the width for the whole range,
        // so the range is taken to hold a single type.
        ParticleData pdt = particles[particleFirstIndex];
        int particleTypeIndex = pdt.particleTypeIndex;
        var lineColor = eventManager.spriteColorByIndex[particleTypeIndex];
        bool isOpticalPhoton = eventManager.isOpticalPhotonByIndex[particleTypeIndex];
        lineColor.a = isOpticalPhoton ? (byte)0x33 : (byte)0x4D;
        float belleIIscale = SimulationTransformManager.instance.GetBelleIITransform().localScale.x;
        // Width shrinks with the square root of the scale. At scale 4 the factor is 0.5, which
        // gives a radius of 0.0015 for ordinary particles and 0.00075 for optical photons.
        float inverseUndoLtransformScale = Mathf.Sqrt(1/belleIIscale);
        float radius = (isOpticalPhoton ? 0.0015f : 0.003f) * inverseUndoLtransformScale;
        for (int i = particleFirstIndex; i < particleLastIndex; i++)
        {
            pdt = particles[i];
            // we only draw trajectories from the interaction point outwards
            if (pdt.trackID < -7)
            {
                continue;
            }
            int measurementsStartIndex = pdt.measurementsFirstIndex;
            int measurementsEndIndex = pdt.measurementsLastIndex;
            // Each j pairs measurement j with measurement j+1, so a particle with measurements 10
            // to 13 yields the segments 10-11, 11-12 and 12-13.
            for (int j = measurementsStartIndex; j < measurementsEndIndex; j++){
                ParticleDataMeasurement pdm = particleMeasurements[j];
                Vector3 position = pdm.position;
                Vector3 positionNext = particleMeasurements[j+1].position;
                // Zero-length segments are skipped, and SetDisplayStateByParticleVisibility
                // applies the same test to stay in step with the drawn quads.
                if (position != positionNext) {
                    linesDrawer.AddLine(position, positionNext, radius, lineColor);
                }
            }
        }
        return;
    }

    /// <summary>
    /// Uses the state stored by DrawLines. The drawer's color index must point at the first quad,
    /// which the manager ensures by calling Reset before this runs.
    /// </summary>
    public void SetDisplayStateByParticleVisibility() {
        ParticleData pd = particles[particleFirstIndex];
        int particleTypeIndex = pd.particleTypeIndex;
        bool isOpticalPhoton = eventManager.isOpticalPhotonByIndex[particleTypeIndex];
        byte alpha = isOpticalPhoton ? (byte)0x33 : (byte)0x4D;
        for (int i = particleFirstIndex; i < particleLastIndex; i++)
        {
            pd = particles[i];
            // Hidden particles get alpha 0, so their quads disappear without the geometry being
            // rebuilt, while visible particles get back the type alpha that DrawLines used.
            byte newAlpha = (pd.isHidden == 0) ? alpha : (byte) 0;
            if (pd.trackID < -7)
            {
                continue;
            }
            int measurementsStartIndex = pd.measurementsFirstIndex;
            int measurementsEndIndex = pd.measurementsLastIndex;
            for (int j = measurementsStartIndex; j < measurementsEndIndex; j++){
                ParticleDataMeasurement pdm = particleMeasurements[j];
                Vector3 position = pdm.position;
                Vector3 positionNext = particleMeasurements[j+1].position;
                if (position != positionNext) {
                    linesDrawer.SetNextLineAlpha(newAlpha);
                }
            }
        }
        return;
    }

    // managing this through GameObjects turns out to be somewhat inconvenient for some reason that is unclear
    public void Kill() {
        return;
    }
}
