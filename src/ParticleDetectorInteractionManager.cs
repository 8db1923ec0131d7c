using UnityEngine;
using System.Collections.Generic;

public class ParticleDetectorInteractionManager : MonoBehaviour
{
    private ParticleSystem myParticleSystem;
    private ParticleSystem.Particle[] points;
    private int pointsCapacity;
    private ParticleSystemRenderer particleSystemRenderer;
    private int nHits;
    private bool bInitialized = false;

    AudioSource[] audioSources;

    const int maxHits = Const.Hits;

    List<int> hitParticleIndices = new List<int>(maxHits);
    List<Vector3> hitPositions = new List<Vector3>(maxHits);
    List<Vector3> hitPositionsCDC = new List<Vector3>(maxHits);
    List<Vector3> hitPositionsECL = new List<Vector3>(maxHits);
    List<float> hitSizes = new List<float>(maxHits);
    List<float> hitTimes = new List<float>(maxHits);
    List<Color32> hitBrightColors = new List<Color32>(maxHits);
    List<Color32> hitDarkColors = new List<Color32>(maxHits);

    List<AudioSource> hitAudioSources = new List<AudioSource>(maxHits);
    List<GameObject> hitAudioGOs = new List<GameObject>(maxHits);
    List<Transform> hitAudioTransforms = new List<Transform>(maxHits);
    List<bool> hitAudioPlaying = new List<bool>(maxHits);

    // avoid drawing detector hits sitting on top of each other using a simple clustering
    // 2.5 mm in ECL, 8 mm in CDC (which will not work for seed hits which have no z information)
    const float nearbyDistanceECL = 2.5f / 100;
    const float nearbyDistanceCDC = 0.8f / 100;

    // optimized colliding with detector parts?
    private int CDCindex;
    private int ECLindex;

    // optimize drawing hits?
    private float previousTime;

    // time and event data
    private TimeManager timeManager;
    private EventManager eventManager;
    private List<ParticleData> particles;
    private List<ParticleDataMeasurement> particleMeasurements;
    private List<float> particleTimeStamps;

    Color32 clearColor = new Color32(0,0,0,0);

    // single instance singleton
    public static ParticleDetectorInteractionManager instance { get; private set; }
    void Awake()
    {
        instance = this;
        myParticleSystem = GetComponent<ParticleSystem>();
        particleSystemRenderer = GetComponent<ParticleSystemRenderer>();
    }
    
    // then override the Start user function to execute this class' initialization logic
    void Start()
    {
        // initial hits capacity
        // note it is automatically increased as needed
        pointsCapacity = maxHits;
        // preallocate the hits buffer, as large as we think is ever likely to be necessary
        points = new ParticleSystem.Particle[pointsCapacity];
        // prepare the audio sources
        audioSources = GetComponentsInChildren<AudioSource>();
        foreach(var source in audioSources) {
            source.gameObject.SetActive(false);
        }
        for(int hit = 0; hit < maxHits; hit++) {
            AudioSource audioSource = Instantiate(audioSources[0], transform);
            GameObject audioGO = audioSource.gameObject;
            audioGO.SetActive(false);
            hitAudioSources.Add(audioSource);
            hitAudioGOs.Add(audioGO);
            hitAudioTransforms.Add(audioGO.transform);
            hitAudioPlaying.Add(false);
        }
        cdcSensewireRadii = DetectorConstantsManager.instance.CDCSensewireRadii;
        // pass through some stuff ahead of time for performance
        belleIITransform = SimulationTransformManager.instance.GetBelleIITransform();
        // get time controls for motion
        timeManager = TimeManager.instance;
        eventManager = EventManager.instance;
        particles = eventManager.particles;
        particleMeasurements = eventManager.particleMeasurements;
        particleTimeStamps = eventManager.particleTimeStamps;
        // start shown
        displayState = true;
    }

    /// <summary>
    /// A new event has been triggered so all the detector hits are cleared. 
    /// </summary>
    public void ClearDetectorHits() {
        hitParticleIndices.Clear();
        hitPositions.Clear();
        hitPositionsCDC.Clear();
        hitPositionsECL.Clear();
        hitSizes.Clear();
        hitTimes.Clear();
        hitBrightColors.Clear();
        hitDarkColors.Clear();
        // then update all audio sources and GOs
        for (int hit = 0; hit < hitAudioSources.Count; hit++) {
            hitAudioGOs[hit].SetActive(false);
            hitAudioPlaying[hit] = false;
        }

        // optimize colliding with detector parts?
        CDCindex = eventManager.detectorByIndex.IndexOf("CDC");
        ECLindex = eventManager.detectorByIndex.IndexOf("ECL");

        // hide
        particleSystemRenderer.enabled = false;
        bInitialized = false;
        return;
    }

    float[] cdcSensewireRadii;

    /// <summary>
    /// Collect all the info about the detector hits. 
    /// </summary>
    public void AddHit(int particleIndex, int measurementIndex, Color brightColor, Color darkColor, float size)
    {
        // all measurements have exactly two position measurements - "before" & "after" crossing the detector boundary
        Vector3 posBefore = particleMeasurements[measurementIndex].position;
        Vector3 posAfter = particleMeasurements[measurementIndex + 1].position;
        Vector3 pos = 0.5f*(posBefore + posAfter);

        // multiple detector layers are tedious but needed sometimes
        int detectorIndex = particleMeasurements[measurementIndex].detectorIndex;

        // if there's already a hit close enough do not draw another one
        if(detectorIndex == CDCindex) {
            float rBefore = Mathf.Sqrt(posBefore.x*posBefore.x + posBefore.y*posBefore.y);
            float rAfter = Mathf.Sqrt(posAfter.x*posAfter.x + posAfter.y*posAfter.y);
            bool bFound = false;
            foreach(float sensewireR in cdcSensewireRadii) {
                if(rBefore <= sensewireR && rAfter >= sensewireR) {
                    Vector3 posBeforeUnit = posBefore / rBefore;
                    pos = posBefore + posBeforeUnit*(sensewireR - rBefore);
                    bFound = true;
                }
                else if(rAfter <= sensewireR && rBefore >= sensewireR) {
                    Vector3 posAfterUnit = posAfter / rAfter;
                    pos = posAfter + posAfterUnit*(sensewireR - rAfter);
                    bFound = true;
                }
                if(bFound) {
                    break;
                }
            }
            if(!bFound) {
                return;
            }
            float xPlus = pos.x + nearbyDistanceCDC;
            float xMinus = pos.x - nearbyDistanceCDC;
            float yPlus = pos.y + nearbyDistanceCDC;
            float yMinus = pos.y - nearbyDistanceCDC;
            float zPlus = pos.z + nearbyDistanceCDC;
            float zMinus = pos.z - nearbyDistanceCDC;
            int n = hitPositionsCDC.Count;
            for(int i = 0; i < n; i++) {
                var hit = hitPositionsCDC[i];
                if((xPlus > hit.x) && (xMinus < hit.x) &&
                   (yPlus > hit.y) && (yMinus < hit.y) &&
                   (zPlus > hit.z) && (zMinus < hit.z)) {
                    return;
                }
            }
            hitPositionsCDC.Add(pos);
        }
        else if(detectorIndex == ECLindex) {
            float xPlus = pos.x + nearbyDistanceECL;
            float xMinus = pos.x - nearbyDistanceECL;
            float yPlus = pos.y + nearbyDistanceECL;
            float yMinus = pos.y - nearbyDistanceECL;
            float zPlus = pos.z + nearbyDistanceECL;
            float zMinus = pos.z - nearbyDistanceECL;
            int n = hitPositionsECL.Count;
            for(int i = 0; i < n; i++) {
                var hit = hitPositionsECL[i];
                if((xPlus > hit.x) && (xMinus < hit.x) &&
                   (yPlus > hit.y) && (yMinus < hit.y) &&
                   (zPlus > hit.z) && (zMinus < hit.z)) {
                    return;
                }
            }
            hitPositionsECL.Add(pos);
        }

        // new closest hit!
        int nHits = hitParticleIndices.Count;
        if(nHits >= pointsCapacity){
            // increase the buffers
            while(nHits >= pointsCapacity) {
                pointsCapacity += pointsCapacity/2;
            }
            points = new ParticleSystem.Particle[pointsCapacity];
            hitParticleIndices.Capacity = pointsCapacity;
            hitPositions.Capacity = pointsCapacity;
            hitSizes.Capacity = pointsCapacity;
            hitTimes.Capacity = pointsCapacity;
            hitBrightColors.Capacity = pointsCapacity;
            hitDarkColors.Capacity = pointsCapacity;
            hitAudioSources.Capacity = pointsCapacity;
            for(int hit = hitAudioSources.Count; hit < pointsCapacity; hit++) {
                AudioSource audioSource = Instantiate(audioSources[0], transform);
                GameObject audioGO = audioSource.gameObject;
                audioGO.SetActive(false);
                hitAudioSources.Add(audioSource);
                hitAudioGOs.Add(audioGO);
                hitAudioTransforms.Add(audioGO.transform);
                hitAudioPlaying.Add(false);
            }
        }

        // number of hits must equal hit positions
        AudioSource otherAudioSource = audioSources[detectorIndex+1];
        AudioSource audioSourceTmp = hitAudioSources[nHits];
        audioSourceTmp.clip = otherAudioSource.clip;
        audioSourceTmp.volume = otherAudioSource.volume;
        hitParticleIndices.Add(particleIndex);
        hitPositions.Add(pos);
        hitSizes.Add(size);
        // should we save this in physics time instead?
        hitTimes.Add(0.5f*(particleTimeStamps[measurementIndex] + particleTimeStamps[measurementIndex+1]));
        hitBrightColors.Add(brightColor);
        hitDarkColors.Add(darkColor);
    }

    Transform belleIITransform;

    float belleIIScale = 1;

    /// <summary>
    /// By the time hits are passed some translations and orientations/rotations of the particles and SceneTransformManager.instance have been done,
    /// two coordinate system need to be superposed - those of the "Physics World" and the "World".
    /// </summary>
    public void InitializeDetectorHits() {
        nHits = hitPositions.Count;

        // match size change
        transform.localScale = belleIITransform.localScale;
        belleIIScale = belleIITransform.localScale.x;
        float inverseUndoLtransformScale = 1/belleIIScale;
        // populate the list of hits positions
        for (int hit = 0; hit < nHits; hit++){
            points[hit].startColor = clearColor;
            points[hit].position = hitPositions[hit];
            hitAudioTransforms[hit].localPosition = hitPositions[hit]/belleIIScale;
            points[hit].startSize = hitSizes[hit]*inverseUndoLtransformScale;
        }
        myParticleSystem.SetParticles(points, nHits);
        previousTime = timeManager.GetCurrentTime();
        // reveal
        particleSystemRenderer.enabled = displayState;
        bInitialized = true;
        return;
    }

    void Update()
    {
        // do we need to do anything at all
        if(!bInitialized) {
            return;
        }

        // match size change
        float newLocalScale = belleIITransform.localScale.x;
        if(newLocalScale != belleIIScale) {
            transform.localScale = belleIITransform.localScale;
            belleIIScale = newLocalScale;
            float inverseUndoLtransformScale = 1/belleIIScale;
            for (int hit = 0; hit < nHits; hit++) {
                hitAudioTransforms[hit].localPosition = hitPositions[hit]/belleIIScale;
                points[hit].startSize = hitSizes[hit]*inverseUndoLtransformScale;
            }
        }

        float currentTime = timeManager.GetCurrentTime();
        for (int hit = 0; hit < nHits; hit++){
            // show hit if time passed or hide it if not
            if(currentTime < hitTimes[hit]) {
                points[hit].startColor = hitDarkColors[hit];
            }
            else {
                if(previousTime < hitTimes[hit]) {
                    if(!hitAudioPlaying[hit]) {
                        // check that audio is enabled
                        if (hitBrightColors[hit].a > 0) {
                            hitAudioGOs[hit].SetActive(true);
                            hitAudioSources[hit].Play();
                            hitAudioPlaying[hit] = true;
                        }
                    }
                }
                points[hit].startColor = hitBrightColors[hit];
            }
            if (hitAudioPlaying[hit] && !hitAudioSources[hit].isPlaying) {
                hitAudioGOs[hit].SetActive(false);
                hitAudioPlaying[hit] = false;
            }
        }
        myParticleSystem.SetParticles(points, nHits);
        previousTime = currentTime;
        return;
    }


    public void ShowHitsForVisibleParticles() {
        for (int hit = 0; hit < nHits; hit++){
            int particleIndex = hitParticleIndices[hit];
            ParticleData pdt = particles[particleIndex];
            byte alpha = (pdt.isHidden == 0) ? (byte)255 : (byte)0;
            // get the hit's colors
            var bBrightHitColor = hitBrightColors[hit];
            var bDarkHitColor = hitDarkColors[hit];
            // set the new alpha value
            bBrightHitColor.a = alpha;
            bDarkHitColor.a = alpha;
            // set the colors
            hitBrightColors[hit] = bBrightHitColor;
            hitDarkColors[hit] = bDarkHitColor;
        }
        return;
    }
    public void ShowHitsForAllParticles() {
        for (int hit = 0; hit < nHits; hit++){
            int particleIndex = hitParticleIndices[hit];
            ParticleData pdt = particles[particleIndex];
            // get the hit's color
            var bBrightHitColor = hitBrightColors[hit];
            // set the new alpha value
            bBrightHitColor.a = 255;
            // set the color
            hitBrightColors[hit] = bBrightHitColor;
        }
        return;
    }

    private bool displayState;
    public void ToggleDisplayState()
    {
        particleSystemRenderer.enabled = displayState = !particleSystemRenderer.enabled;
        return;
    }

    public void SetDisplayState(bool state)
    {
        particleSystemRenderer.enabled = displayState = state;
        return;
    }

    // not sure I will need this but it exists for consistency
    public void ForceDisplayState(bool state)
    {
        particleSystemRenderer.enabled = state;
        return;
    }

    public bool GetDisplayState() {
        return displayState;
    }
}
