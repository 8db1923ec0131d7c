using System.Collections.Generic;
using UnityEngine;
using System;

/* ParticleSystemController implements the particle display system. I. e. here are implemented all updates and 
 * animations of the particles.
 ******************************************************************************************************************/
public class ParticleSystemController : MonoBehaviour
{
    /*****
     * Booleans, flags and arrays used to keep track of the status of the particle system object
     * *******************************************************************************************************************************/

    // Index of the particle from which ReceiveData resumes processing in the next frame.
    int startOfLoop;
    int particlesFirstIndex; // First index of the particle list to contain particles of the type associated with this particle system.
    int particlesLastIndex; // Last index of the particle list to contain particles of the type associated with this particle system.
    List<ParticleData> particles; // List of all single particles of the event.
    List<ParticleDataMeasurement> particleMeasurements; // List of all the single particles' positions in time. Contains differente information on different sub-detectors.
    List<float> particleTimeStamps; // List of all time stamps of the particles' measurements. Used to store measurements times for faster updating.
    EventManager eventManager;
    ParticleSystemsManager particleSystemsManager;
    ParticleConstantsManager particleConstantsManager;
    ParticleDetectorInteractionManager particleDetectorInteractionManager;

    // Transform used to scale the particles dimentions with the scene scale
    Transform belleIITransform;

    [HideInInspector]
    public ParticleSystem.Particle[] points; // Array containing all the particles displeyed by the particle system object.

    private Vector3 faraway = Vector3.down * 10000f; // Useful position used to move particles to "invisible" positions.

    ParticleSystemRenderer myParticleSystemRenderer; // The Unity mesh renderer object for the particles of this type.

    ParticleSystem myParticleSystem; // Unity ParticleSystem object that contains the particles.

    private int nParticlesByType; // Number of particles this particle system must handle.

    // Colors of different types of particle. These are the actual colors:
    Color32 clearColor = Color.clear; // Invisible particle;
    Color32 whiteColor = Color.white; // Bright particle;
    Color32 darkgrayColor = new Color32(64, 64, 64, 255); // Dim particle; for particles (tracks) the didn't generate signal in any detectors. 

    Color32 photonHitColor = Color.yellow;
    Color32 darkPhotonHitColor = new Color32(51, 51, 0, 255);

    Color32 deadParticleColor = Color.clear; // Color of dead particles. May depend on whether we want to see/hide them.

    // The particle data of the current particle being handled
    ParticleData theParticleData; // The particle data of the current particle being processed
    Color32[] trailColors = new Color32[ParticleTrail.trailLength4]; // List of current trail colors, which are derived from the particle's color and alpha (intensity).

    // Trail stuff
    ParticleTrail theTrail; // The particle trail of the current particle being processed
    LinesDrawer trailsDrawer; // The particle trails drawer object that will draw the line of this kind of particle.
    private float trailRadiusNominal; // Radius of the cylinder that will be used to draw the particle trail (nominal value).
    private float trailRadius; // Radius of the cylinder that will be used to draw the particle trail (scaled value).

    // Colors used to draw the trails' vertices. Intensities are used to make the trail tail fade away.
    static readonly byte[] clearIntensities = new byte[ParticleTrail.trailLength]; // These intensities are associated with invisible trails.
    static readonly byte[] dimIntensities = new byte[ParticleTrail.trailLength]; // These intensities are associated with dim trails.
    static readonly byte[] brightIntensities = new byte[ParticleTrail.trailLength]; // These intensities are associated with bright trails.

    // The trail vertices and normals of the current trail being displayed.
    Vector3[] theTrailVertices;
    Vector3[] theTrailNormals;

    // Distance used to determine when the particle position is different enough from its trail that we need to change trail vertices.
    const float sqrMinVertexDistance = 0.0001f; // square of distance to simplify computation and be faster.
    float sqrMinVertexDistanceScaled = sqrMinVertexDistance; // Scaling the distance due to the Unity scene's scale adjustments.

    // Particle properties (single particle)
    private float charge; // Electric charge of the current particle being processed.
    private bool isOpticalPhoton; // Flag to tell whether this is an optical photon.

    // Useful constants in the ParticleDataMeasurement.volumeIndex and .detectorIndex properties.
    private int TOPsensor; // ParticleDataMeasurement.volumeIndex of TOP's quartz photan detection surfaces.
    private int ARICHsensor; // ParticleDataMeasurement.volumeIndex of ARICH photan detection surfaces.
    private int TOPdetector; // ParticleDataMeasurement.detectorIndex of the TOP.
    private int ARICHdetector; // ParticleDataMeasurement.detectorIndex of the ARICH.

    private Color32 theColor; // Bright particle color
    private Color32 darkColor; // Dim particle color

    // Sprite radius used when checking whether a particle is near a ray
    public float spriteRadius; // Radius of the particle sprite.
    private float spriteRadiusNeg; // Negative of the sprite radius to simplify computation.
    private float spriteRadiusSq; // Square of the sprite radius to simplify computation.

    // Variables used to store updated measurements from the ParticleSystemsManager class
    private bool checkParticleRayCollision; // Whether to check for collision between particles and a ray.
    private float currentTime; // The current time to determine particles' positions.
    private bool changedRay; // Whether the ray has changed in size, position and/or direction and we need to check for collisions with the particles.
    private bool showDeadParticles; // Whether to show dead particles on screen or hide them.
    private Vector3 rayPosition; // Ray position (again, needed for collision detection).
    private Vector3 rayDirection; // Ray direction (again, needed for collision detection).

    // Variables used to store current belle2Scale factor, its inverse and scaled sizes/distance (e.g. particle sprite size)
    private float belleIIScale; // Belle II object scale (used to compute current particle size, distances, etc, so that they fit the scene current scale).
    private float inverseBelleIIScale; // Inverse is used to transform to belle2 coordinate system. Saves some divisions by belleIIScale.
    private float currentSpriteSizeScale = 1f; // Scale factor which adds the user selecter particle size to the Belle II geometry scale factor.
    private float userSpriteSizeScale = 1f; // Particle size selected by the user

    // Named delegates/actions are used for updating particles. Only one is used/assigned for each instance of this class (one instance per particle type).
    Action updateAction;

    public float kineticEnergyThreshold = 0.05f; // Kinetic energy limit below which particles are assumed to be dead. 

    // Other handy constants
    public float spriteRadiusDefault = 0.025f; // Default particle sprite radius prior to any scene transformation (Belle2 object transformation).
    private float epsilon  = 0.0001f; // Threshold for distance computations.

    private bool displayState = true; // Whether this particle system is displayed or not.

    static ParticleSystemController()
    {
        // The intensities of each new instance of this class are the same (static constructor)
        var i = 19;
        var di = i;
        for (var ii = 0; ii < ParticleTrail.trailLength; ii++)
        {
            clearIntensities[ii] = 0;
            dimIntensities[ii] = (byte)(di < 128 ? di : 128);
            brightIntensities[ii] = (byte)(di < 255 ? di : 255);
            di += i;
        }
    }

    // Use this for initialization
    void Awake()
    {
        myParticleSystem = GetComponent<ParticleSystem>();
        myParticleSystemRenderer = myParticleSystem.GetComponent<ParticleSystemRenderer>();
        eventManager = EventManager.instance;
        particleSystemsManager = ParticleSystemsManager.instance;
        particleConstantsManager = ParticleConstantsManager.instance;
        particleDetectorInteractionManager = ParticleDetectorInteractionManager.instance;

        // Transform used to scale the particles dimentions with the scene scale
        belleIITransform = SimulationTransformManager.instance.GetBelleIITransform();

        // Variables for particles list and timestamps list
        particles = eventManager.particles;
        particleMeasurements = eventManager.particleMeasurements;
        particleTimeStamps = eventManager.particleTimeStamps;

        // Temporarily, use a fixed particle size
        spriteRadius = spriteRadiusDefault * userSpriteSizeScale;
        spriteRadiusNeg = -spriteRadius;
        spriteRadiusSq = spriteRadius * spriteRadius;
    }

    // To call this method we must know which particles will go into this ParticleSystem, and the line drawer that it
    // will use to create the trails.
    public void PrepareToReceiveData(KeyValuePair<int, int> particleCountByTypePair, int _particlesFirstIndex, LinesDrawer _trailsDrawer)
    {
        // Arrays of coordinates used by the ParticleSystem to display the particles
        nParticlesByType = particleCountByTypePair.Value;
        particlesFirstIndex = _particlesFirstIndex;
        particlesLastIndex = particlesFirstIndex + nParticlesByType;
        startOfLoop = particlesFirstIndex;
        theParticleData = particles[particlesFirstIndex];

        string particleType = eventManager.typeByIndex[particleCountByTypePair.Key];
        charge = eventManager.chargeByIndex[particleCountByTypePair.Key];
        isOpticalPhoton = eventManager.isOpticalPhotonByIndex[particleCountByTypePair.Key];

        // Use to check particle - detector interactions later
        TOPsensor = eventManager.volumeByIndex.IndexOf("TOP.moduleSensitive");
        ARICHsensor = eventManager.volumeByIndex.IndexOf("moduleWindow");
        TOPdetector = eventManager.detectorByIndex.IndexOf("TOP");
        ARICHdetector = eventManager.detectorByIndex.IndexOf("ARICH");

        // Arraysof coordinates used by the ParticleSystem to display the particles
        points = new ParticleSystem.Particle[nParticlesByType];

        myParticleSystemRenderer.material = particleConstantsManager.GetMaterialByType(particleType);
        myParticleSystemRenderer.material.mainTexture = particleConstantsManager.GetTextureByType(particleType);

        // Colors of particles depend on the particle being handled
        theColor = particleConstantsManager.GetColorByType(particleType);
        darkColor = theColor;
        darkColor.r /= 5;
        darkColor.g /= 5;
        darkColor.b /= 5;

        // The scene scale and the inverse
        transform.localScale = belleIITransform.localScale;
        belleIIScale = belleIITransform.localScale.x;
        inverseBelleIIScale = 1 / belleIIScale;

        // Sprite radius must scale with the scale of the scene and with the user selected particle size.
        currentSpriteSizeScale = userSpriteSizeScale * inverseBelleIIScale;
        
        // Trails
        trailsDrawer = _trailsDrawer; // The ParticleSystem that will use this drawer
        trailRadiusNominal = isOpticalPhoton ? .0015f : .003f;
        trailRadius = trailRadiusNominal * inverseBelleIIScale; // Radius of the cylinder that will simulate the trail
        sqrMinVertexDistanceScaled = sqrMinVertexDistance * (inverseBelleIIScale * inverseBelleIIScale); // This is used to check if a new circular sector is needed when drawing the trail.

        // All the colors of the trail vertices are the same as the corresponding particle's color.
        for (var i = 0; i < ParticleTrail.trailLength4; i++)
        {
            trailColors[i] = theColor;
        }

        // The update method depends on the particle's charge and type.
        if (charge != 0f) updateAction = UpdateCharged;
        else if (particleType.Equals("neutron", StringComparison.Ordinal)) updateAction = UpdateNeutrons;
        else if (isOpticalPhoton) updateAction = UpdateOpticalPhotons;
        else updateAction = UpdateNeutrals;

        // A reused system starts shown, as the new event's type toggles do.
        SetDisplayState(true);
    }

    // ParticleSystem uses this method to retrieve data which. A measurementsYieldLimit value is used to split the processing of all the data on
    // several frames. This helps avoiding a strain on the system that will end up causing some noticeable lag at times.
    public bool ReceiveData(ref int measurementsYieldCounter, int measurementsYieldLimit)
    {
        for (var ii = startOfLoop; ii < particlesLastIndex; ii++)
        {
            int i0 = ii - particlesFirstIndex; // This is the index of the particle list with which we must deal in this update cycle.
            theParticleData = particles[ii];

            int firstIndex = theParticleData.measurementsFirstIndex;
            int lastIndex = theParticleData.measurementsLastIndex;

            int nMeasurements = lastIndex - firstIndex;
            theParticleData.measurementsPreviousIndex = firstIndex;
            theParticleData.currentState = ParticleState.Undefined;
            points[i0].startColor = clearColor;
            points[i0].position = faraway;
            points[i0].startSize = currentSpriteSizeScale * particleMeasurements[firstIndex].spriteSize;

            // Count interactions with detectors and no. of measurements for the sub-detectors of interest.
            if (charge != 0)
            {
                for (var j = firstIndex; j < lastIndex; ++j)
                {
                    ParticleDataMeasurement theMeasurement = particleMeasurements[j];

                    // The detectorIndex is -1 if the particle was not measured by a Belle II detector subsystem.
                    int nDetector = theMeasurement.detectorIndex;

                    // Hits in TOP or ARICH are not registered for charged particles.
                    if (nDetector >= 0 && nDetector != TOPdetector && nDetector != ARICHdetector)
                    {
                        nMeasurements += 10; // Each hit adds to the processing load.
                        particleDetectorInteractionManager.AddHit(ii, j, theColor, darkColor, .012f); // The detectorInteraction effect lasts 12ms
                    }
                }
            }
            else if (isOpticalPhoton)
            {
                for (var j = firstIndex; j < lastIndex; ++j)
                {
                    ParticleDataMeasurement theMeasurement = particleMeasurements[j];

                    // All the measurements in which the photons are on regions not used for photon detection can be ignored (they are used only to update the photon's position). 
                    int nVolume = theMeasurement.volumeIndex;
                    if (nVolume == TOPsensor || nVolume == ARICHsensor)
                    {
                        nMeasurements += 2; // Each photon detected by TOP or ARICH adds to the processing load.
                        particleDetectorInteractionManager.AddHit(ii, j, photonHitColor, darkPhotonHitColor, .005f); // The detectorInteraction effect lasts 5ms
                    }
                }
            }

            measurementsYieldCounter += nMeasurements;

            // must not process all at once, to avoid bad frame-rates at times.
            if (measurementsYieldCounter > measurementsYieldLimit)
            {
                startOfLoop = ii + 1; // Continue updating the following frame.
                return startOfLoop < particlesLastIndex;
            }
        }

        return false;
    }

    // We have delayed updating the particles system due to processing the high no. of measurements data in several update cycles. This
    // helps having a steadier frame rate.
    // When we eventually have all the data stored the new particlesystem uses this to update the particles.
    public void UpdateParticles(float _currentTime, bool _showDeadParticles, bool _checkParticleRayCollision)
    {
        if(!displayState) { return; }

        // Update variables that never change through the method execution (i.e. no need to update it in every inner loop)
        currentTime = _currentTime;

        // Update data relating to the state of the system as a whole.
        showDeadParticles = _showDeadParticles;
        deadParticleColor = showDeadParticles ? darkgrayColor : clearColor;
        checkParticleRayCollision = _checkParticleRayCollision;
        if (checkParticleRayCollision)
        {
            changedRay = particleSystemsManager.changedRay;
            rayPosition = particleSystemsManager.rayPosition;
            rayDirection = particleSystemsManager.rayDirection;
        }

        // Here we update the particle sprite size and trail radius so that these values will fit the current screne scale.
        // If the scene scale did not change this will be skipped.
        float newBelleIIScale = belleIITransform.localScale.x;
        if (newBelleIIScale != belleIIScale)
        {
            transform.localScale = belleIITransform.localScale;
            belleIIScale = newBelleIIScale;
            inverseBelleIIScale = 1 / belleIIScale;
            currentSpriteSizeScale = userSpriteSizeScale * inverseBelleIIScale;
            sqrMinVertexDistanceScaled = sqrMinVertexDistance * (inverseBelleIIScale * inverseBelleIIScale);

            // Update sprite sizes of the dead particles.
            for (var ii = particlesFirstIndex; ii < particlesLastIndex; ii++)
            {
                theParticleData = particles[ii];
                if (theParticleData.currentState == ParticleState.Dead)
                {
                    var i0 = ii - particlesFirstIndex;
                    var last = particleMeasurements[theParticleData.measurementsLastIndex];
                    points[i0].startSize = currentSpriteSizeScale * last.spriteSize;
                }
            }

            trailRadius = trailRadiusNominal * inverseBelleIIScale;
        }

        updateAction(); // Updade the particles.
        myParticleSystem.SetParticles(points, nParticlesByType); // Update the ParticleSystem with the new values.
    }

    // Returns the position of a particle in the array of all the particles handled by the ParticleSystem
    public Vector3 GetPosition(int i0)
    {
        return points[i0].position;
    }

    // Retrieves the specified particle's state.
    ParticleState GetState(int i, int i0)
    {
        // Find the state the particle is in, then sets it according to the current time.
        var state = (currentTime < particleTimeStamps[theParticleData.measurementsFirstIndex]) ? ParticleState.Potential
            : ((currentTime < particleTimeStamps[theParticleData.measurementsLastIndex]) ? ParticleState.Alive : ParticleState.Dead);

        // if this is a change in state, state specific setup is made
        if (state != theParticleData.currentState)
        {
            theParticleData.currentState = state;
            points[i0].startColor = GetColor(); //  shows the particle or not

            if (state == ParticleState.Potential)
            {
                if (theParticleData.trailIndex >= 0)
                {
                    particleSystemsManager.ReleaseParticleTrail(theParticleData.trailIndex);
                    theParticleData.trailIndex = -1;
                }
                points[i0].position = faraway;
            }
            else if (state == ParticleState.Dead)
            {
                if (theParticleData.trailIndex >= 0)
                {
                    particleSystemsManager.ReleaseParticleTrail(theParticleData.trailIndex);
                    theParticleData.trailIndex = -1;
                }
                var last = particleMeasurements[theParticleData.measurementsLastIndex];
                points[i0].startSize = currentSpriteSizeScale * last.spriteSize;
                points[i0].position = last.position;
                theParticleData.checkDeadParticleRayCollision = true; // Make sure dead particles on ray will be detected.
            }
            else if (theParticleData.trailIndex < 0) // Running, get a ParticleTrail from the particle system manager
            {
                theParticleData.trailIndex = particleSystemsManager.GetNextParticleTrail();
            }
        }

        return state;
    }

    void UpdateNeutrons()
    {
        // Because we are dealing with multiple particle data using non-async, we must count particles relative to particlesFirstIndex
        for (var ii = particlesFirstIndex; ii < particlesLastIndex; ii++)
        {
            theParticleData = particles[ii];
            int i0 = ii - particlesFirstIndex; // This relative particle index is used to access particle properties in the particles' lists.
            var isShown = theParticleData.isHidden == 0;

            ParticleState state = GetState(ii, i0);
            if (state == ParticleState.Alive)
            {
                int previousIndex = theParticleData.measurementsPreviousIndex; // Retrieve where we ended the computations last time.

                // move forward if we need to, stopping at the particle's last measurement if we overshoot.
                if (currentTime >= particleTimeStamps[previousIndex + 1])
                {
                    int lastIndex = theParticleData.measurementsLastIndex; // This is the last measurement for the current particle
                    ++previousIndex;
                    for (; previousIndex < lastIndex; ++previousIndex)
                    {
                        // This loops goes from theParticleData.measurementsPreviousIndex + 1 to theParticleData.measurementsLastIndex
                        if (currentTime < particleTimeStamps[previousIndex + 1])
                        {
                            break;
                        }
                    }

                    theParticleData.measurementsPreviousIndex = previousIndex; // Update the particle for next validation.
                }
                else if (currentTime < particleTimeStamps[previousIndex])
                {
                    // Search backward, stopping at the particle's first measurement if we overshoot.
                    int firstIndex = theParticleData.measurementsFirstIndex;
                    --previousIndex;
                    for (; previousIndex > firstIndex; --previousIndex)
                    {
                        if (currentTime > particleTimeStamps[previousIndex])
                        {
                            break;
                        }
                    }

                    theParticleData.measurementsPreviousIndex = previousIndex;
                }

                // We need the next measurementsPosition object, because we do a linear interpolation to get the final particle position on the display.
                var this0 = particleMeasurements[previousIndex];
                var next0 = particleMeasurements[previousIndex + 1];

                // interpolate position based on time, but don't go beyond the last position
                var position = this0.position;
                var timeA = particleTimeStamps[previousIndex];
                var delta = particleTimeStamps[previousIndex + 1] - timeA;
                if (delta > 0f)
                {
                    float ratio = (currentTime - timeA) / delta;
                    position += (next0.position - position) * ratio;
                }

                // Update the particle for display on the screen.
                points[i0].startSize = currentSpriteSizeScale * this0.spriteSize;
                points[i0].position = position;
                theTrail = particleSystemsManager.particleTrails[theParticleData.trailIndex];
                UpdateTrail(position, isShown ? brightIntensities : clearIntensities);

                // Vertex position has changed; see if the particle intersects the ray.
                if (checkParticleRayCollision && isShown && theParticleData.kineticEnergyAboveThreshold)
                {
                    CheckParticleRayCollision(ii, points[i0].position);
                }
            }
            else if(state == ParticleState.Dead && showDeadParticles && checkParticleRayCollision
                && (isShown && theParticleData.kineticEnergyAboveThreshold))
            {
                if (changedRay || theParticleData.checkDeadParticleRayCollision)
                {
                    theParticleData.checkDeadParticleRayCollision = CheckParticleRayCollision(ii, points[i0].position);
                }
            }
            // else it is Potential, nothing to do, other than to have released resources.
        }
    }

    void UpdateOpticalPhotons()
    {
        // Because we are dealing with multiple particle data using non-async, we must count particles relative to particlesFirstIndex
        for (var ii = particlesFirstIndex; ii < particlesLastIndex; ii++)
        {
            theParticleData = particles[ii];

            int i0 = ii - particlesFirstIndex; // This relative particle index is used to access particle properties in the particles' lists.

            if (GetState(ii, i0) != ParticleState.Alive) { continue; } // Optical photon is not alive/active. Yet.

            bool isShown = theParticleData.isHidden == 0;

            int previousIndex = theParticleData.measurementsPreviousIndex; // Retrieve where we ended the computations last time.
            int previousIndexCopy = previousIndex;

            // move forward if we need to, stopping at the particle's last measurement if we overshoot.
            if (currentTime >= particleTimeStamps[previousIndex + 1])
            {
                int range = theParticleData.measurementsLastIndex - previousIndex;
                previousIndex = particleTimeStamps.BinarySearch(previousIndex + 1, range, currentTime, null);
                if (previousIndex < 0) previousIndex = ~previousIndex - 1;
                theParticleData.measurementsPreviousIndex = previousIndex; // Update the particle for next validation.
            }
            else if (currentTime < particleTimeStamps[previousIndex])
            {
                // Search backward, stopping at the particle's first measurement if we overshoot.
                int range = (previousIndex - theParticleData.measurementsFirstIndex);
                previousIndex = particleTimeStamps.BinarySearch(theParticleData.measurementsFirstIndex, range, currentTime, null);
                if (previousIndex < 0) previousIndex = ~previousIndex - 1;
                theParticleData.measurementsPreviousIndex = previousIndex; // Update the particle for next validation.
            }

            // We need the next measurementsPosition object, becuase we do a linear interpolation to get the final particle position on the display.
            var this0 = particleMeasurements[previousIndex];
            var next0 = particleMeasurements[previousIndex+1]; 

            // interpolate position based on time, but don't go beyond the last position
            var position = this0.position;
            var timeA = particleTimeStamps[previousIndex];
            var delta = particleTimeStamps[previousIndex + 1] - timeA;
            if (delta > 0f)
            {
                float ratio = (currentTime - timeA) / delta;
                position += (next0.position - position) * ratio;
            }

            // Update the particle for display on the screen.
            points[i0].position = position;

            theTrail = particleSystemsManager.particleTrails[theParticleData.trailIndex];

            // Draw trails for cerenkov photons that have had more than one measurement set in this cycle.
            if (previousIndex != previousIndexCopy)
            {
                // photon's motion was away from last trail addition
                if(previousIndex > previousIndexCopy) // Following the trail forward
                {
                    // Use the trail's last measurement for the first line segment.
                    for (int jj = previousIndexCopy; jj < previousIndex; ++jj)
                    {
                        AddPointToTrail(particleMeasurements[jj + 1].position);
                    }
                }
                else // Backtracking the trail.
                {
                    for (int jj = previousIndexCopy; jj > previousIndex; --jj)
                    {
                        AddPointToTrail(particleMeasurements[jj].position);
                    }
                }
            }

            UpdateTrail(position, isShown ? brightIntensities : clearIntensities);
        }
    }

    void UpdateNeutrals()
    {
        // Because we are dealing with multiple particle data using non-async, we must count particles relative to particlesFirstIndex
        for (var ii = particlesFirstIndex; ii < particlesLastIndex; ii++)
        {
            theParticleData = particles[ii];

            int i0 = ii - particlesFirstIndex; // This relative particle index is used to access particle properties in the particles' lists.

            var isShown = theParticleData.isHidden == 0;

            // Set the particle's displayed position to its current location, based on time.
            var state = GetState(ii, i0);
            if (state == ParticleState.Alive)
            {
                int previousIndex = theParticleData.measurementsPreviousIndex; // Retrieve where we ended the computations last time.
                var previousIndexCopy = previousIndex;

                // move forward if we need to, stopping at the particle's last measurement if we overshoot.
                if (currentTime >= particleTimeStamps[previousIndex + 1])
                {
                    int range = theParticleData.measurementsLastIndex - previousIndex;
                    previousIndex = particleTimeStamps.BinarySearch(previousIndex + 1, range, currentTime, null);
                    if (previousIndex < 0) previousIndex = ~previousIndex - 1;
                    theParticleData.measurementsPreviousIndex = previousIndex; // Update the particle for next validation.
                }
                else if (currentTime < particleTimeStamps[previousIndex])
                {
                    // Search backward, stopping at the particle's first measurement if we overshoot.
                    int range = (previousIndex - theParticleData.measurementsFirstIndex);
                    previousIndex = particleTimeStamps.BinarySearch(theParticleData.measurementsFirstIndex, range, currentTime, null);
                    if (previousIndex < 0) previousIndex = ~previousIndex - 1;
                    theParticleData.measurementsPreviousIndex = previousIndex; // Update the particle for next validation.
                }

                var this0 = particleMeasurements[previousIndex];
                var next0 = particleMeasurements[previousIndex + 1];

                // Interpolate position based on time, but don't go beyond the last position.
                var position = this0.position;
                var timeA = particleTimeStamps[previousIndex];
                var delta = particleTimeStamps[previousIndex + 1] - timeA;
                if (delta > 0f)
                {
                    float ratio = (currentTime - timeA) / delta;
                    position += (next0.position - position) * ratio;
                }

                // Update the particle for display on the screen.
                points[i0].startSize = currentSpriteSizeScale * this0.spriteSize;
                points[i0].position = position;
                theTrail = particleSystemsManager.particleTrails[theParticleData.trailIndex];

                // Draw trails for particles that have had more than one measurement set in this cycle.
                if (previousIndex != previousIndexCopy)
                {
                    // Update trail only if the travelled distance is higher than the minimum vertex distance.
                    if((position - theTrail.lastPosition).sqrMagnitude > sqrMinVertexDistanceScaled)
                    {
                        if (previousIndex > previousIndexCopy) // Following the trail forward
                        {
                            // Use the trail's last measurement for the first line segment.
                            for (int jj = previousIndexCopy; jj < previousIndex; ++jj)
                            {
                                AddPointToTrail(particleMeasurements[jj + 1].position);
                            }
                        }
                        else // Backtracking the trail.
                        {
                            for (int jj = previousIndexCopy; jj > previousIndex; --jj)
                            {
                                AddPointToTrail(particleMeasurements[jj].position);
                            }
                        }
                    }
                }
                UpdateTrail(position, isShown ? brightIntensities : clearIntensities);

                // Vertex position has changed; see if the particle intersects the ray.
                if (checkParticleRayCollision && isShown && theParticleData.kineticEnergyAboveThreshold)
                {
                    CheckParticleRayCollision(ii, points[i0].position);
                }
            }
            else if (state == ParticleState.Dead && showDeadParticles && checkParticleRayCollision
                && (isShown && theParticleData.kineticEnergyAboveThreshold))
            {
                if (changedRay || theParticleData.checkDeadParticleRayCollision)
                {
                    theParticleData.checkDeadParticleRayCollision = CheckParticleRayCollision(ii, points[i0].position);
                }
            }
            // else it is Potential, nothing to do, other than to have released resources.
        }
    }

    void UpdateCharged()
    {
        // Because we are dealing with multiple particle data using non-async, we must count particles relative to particlesFirstIndex
        for (var ii = particlesFirstIndex; ii < particlesLastIndex; ii++)
        {
            theParticleData = particles[ii];

            int i0 = ii - particlesFirstIndex; // This relative particle index is used to access particle properties in the particles' lists.

            var state = GetState(ii, i0);
            var isShown = theParticleData.isHidden == 0;

            if (state == ParticleState.Alive)
            {
                var intensities = theParticleData.trackID < 0 ? dimIntensities : brightIntensities;

                // find the two measurement positions between which we are
                int previousIndex = theParticleData.measurementsPreviousIndex; // Retrieve where we ended the computations last time.

                // move forward if we need to, stopping at the particle's last measurement if we overshoot.
                if (currentTime >= particleTimeStamps[previousIndex + 1])
                {
                    int range = theParticleData.measurementsLastIndex - previousIndex;
                    previousIndex = particleTimeStamps.BinarySearch(previousIndex + 1, range, currentTime, null);
                    if (previousIndex < 0) previousIndex = ~previousIndex - 1;
                    theParticleData.measurementsPreviousIndex = previousIndex; // Update the particle for next validation.
                }
                else if (currentTime < particleTimeStamps[previousIndex])
                {
                    // Search backward, stopping at the particle's first measurement if we overshoot.
                    int range = (previousIndex - theParticleData.measurementsFirstIndex);
                    previousIndex = particleTimeStamps.BinarySearch(theParticleData.measurementsFirstIndex, range, currentTime, null);
                    if (previousIndex < 0) previousIndex = ~previousIndex - 1;
                    theParticleData.measurementsPreviousIndex = previousIndex; // Update the particle for next validation.
                }

                // We need the next measurementsPosition object, because we do a linear interpolation to get the final particle position on the display.
                var next0 = particleMeasurements[previousIndex + 1];
                var this0 = particleMeasurements[previousIndex];

                // interpolate position based on time, but don't go beyond the last position
                var position = this0.position;
                var timeA = particleTimeStamps[previousIndex];
                var delta = particleTimeStamps[previousIndex + 1] - timeA;
                if (delta > 0f)
                {
                    float ratio = (currentTime - timeA) / delta;
                    var scaledDirection = this0.scaledDirection;
                    if (scaledDirection > 0f)
                    {
                        var momentum0 = this0.momentum * scaledDirection;
                        var momentum1 = next0.momentum * scaledDirection;

                        var deltaPosition = next0.position - position;
                        var a = deltaPosition + deltaPosition;
                        var b = a - (momentum0 + momentum1);

                        position += ratio * (momentum0 + ratio * (b + deltaPosition - momentum0 - ratio * b));
                    }
                    else
                    {
                        position += (next0.position - position) * ratio;
                    }
                }

                // Update the particle for display on the screen.
                points[i0].startSize = currentSpriteSizeScale * this0.spriteSize;
                points[i0].position = position;
                theTrail = particleSystemsManager.particleTrails[theParticleData.trailIndex];
                UpdateTrail(position, isShown ? intensities : clearIntensities);

                // Vertex position has changed; see if the particle intersects the ray.
                if (checkParticleRayCollision && isShown && theParticleData.kineticEnergyAboveThreshold)
                {
                    CheckParticleRayCollision(ii, points[i0].position);
                }
            }
            else if (state == ParticleState.Dead && showDeadParticles && checkParticleRayCollision
                && (isShown && theParticleData.kineticEnergyAboveThreshold))
            {
                if (changedRay || theParticleData.checkDeadParticleRayCollision)
                {
                    theParticleData.checkDeadParticleRayCollision = CheckParticleRayCollision(ii, points[i0].position);
                }
            }
            // else it is Potential, nothing to do, other than to have released resources.
        }
    }

    // Checks whether the current position of the particle with index i in the particle list lies close enough to the ray.
    // pointPosition is the particle position and i is the particle's index in the list of selected particles. Returns true if the ray intersects the particle sprite.
    bool CheckParticleRayCollision(int i, Vector3 pointPosition)
    {
        float dx = pointPosition.y * belleIIScale - rayPosition.y;
        float dy = pointPosition.z * belleIIScale - rayPosition.z;
        float cX = dx * rayDirection.z - dy * rayDirection.y;
        if (cX > spriteRadius || cX < spriteRadiusNeg) { return false; }

        float dz = pointPosition.x * belleIIScale - rayPosition.x;
        float cY = dy * rayDirection.x - dz * rayDirection.z;
        if (cY > spriteRadius || cY < spriteRadiusNeg) { return false; }

        float cZ = dz * rayDirection.y - dx * rayDirection.x;
        if (cZ > spriteRadius || cZ < spriteRadiusNeg) { return false; }

        if (cX * cX + cY * cY + cZ * cZ < spriteRadiusSq)
        {
            // The ray intersected the particle if the particle is ahead of us.
            float distance = dz * rayDirection.x + dx * rayDirection.y + dy * rayDirection.z;
            if (distance > 0)
            {
                float nearestParticleDistance = particleSystemsManager.nearestParticleDistance;
                List<int> nearestParticleIndex = particleSystemsManager.nearestParticleIndex;

                if (distance < nearestParticleDistance - epsilon)
                {
                    nearestParticleIndex.Clear();
                    nearestParticleIndex.Add(i);
                    particleSystemsManager.nearestParticleDistance = distance;
                }
                else if (distance < nearestParticleDistance + epsilon)
                {
                    // to handle ties
                    nearestParticleIndex.Add(i);
                }
            }
            return true;
        }
        return false;
    }

    // Adds a point to the current particle's trail
    void AddPointToTrail(Vector3 position)
    {
        // The trail is still empty, so it has nothing to draw yet
        if (theTrail.size == 0)
        {
            theTrail.head = 0; // Particle trail begins at the first vertex of the ParticleSystemsManager's  particleTrailVertices array. 
            theTrail.lastPosition = position;
            theTrail.vertices[0] = theTrail.vertices[1] = theTrail.vertices[2] = theTrail.vertices[3] = position;
            theTrail.normals[0] = theTrail.normals[1] = theTrail.normals[2] = theTrail.normals[3] = Vector3.forward;
            theTrail.size = 1; // Initialize trail buffer with end coordinates for all vertices.
            return;
        }

        // Where the trail begins relative to the particleTrailVertices array from ParticleSystemManager. Since
        // we are using circular buffers we must be careful about the indices, particularly on the the trail tail.
        int tailIndex = theTrail.head + theTrail.size;
        if (tailIndex >= ParticleTrail.trailLength)
        {
            tailIndex -= ParticleTrail.trailLength;
        }

        trailsDrawer.GetVerticesAndNormals(ref theTrail, position, trailRadius, tailIndex);
        theTrail.lastPosition = position;

        // Next cycle use the new tail, unless we already reached the max. length of the trail
        if (theTrail.size == ParticleTrail.trailLength) // Trail is already fully set and we must shift to the right by one position
        {
            theTrail.head++;

            if (theTrail.head == ParticleTrail.trailLength)
            {
                theTrail.head = 0;
            }
        }
        else
        {
            theTrail.size++;
        }
    }

    // Updates the trail where the particle is placed, by changing its transparency accordingly. Always called after the particle position had been updated.
    void UpdateTrail(Vector3 currentPosition, byte[] intensities)
    {
        // If trail head was not set yet it rests at the beginning of the ParticleSystemManager's data structures for particle trails.
        int trailSize = theTrail.size; // Number of vertices in the trail. This number will increase up to the trail length, and stop changing.
        int head = theTrail.head; // Head of the queue

        // At every X distance travelled draw a new clinder
        if ((currentPosition - theTrail.lastPosition).sqrMagnitude > sqrMinVertexDistanceScaled)
        {
            // When we have just one vertex we just stretch its future postion. Therefore, we don't have to advance the trail head's position index ahead.
            AddPointToTrail(currentPosition);
            if (trailSize == ParticleTrail.trailLength) // If the trail already has the max. number of vertices then update heads position
            {
                ++head;
                if (head == ParticleTrail.trailLength)
                {
                    head = 0;
                }
            }
            else
            {
                trailSize++; // From now on, trail head's position index has to advance ahead.
            }
        }
        else if (trailSize > 0) // Just stretch it, since the travelled distance was too short for drawing a new cylinder.
        {
            // Where the trail ends relative to the particleTrailVertices array from ParticleSystem Manager.
            int tailIndex = head + trailSize;
            if (tailIndex >= ParticleTrail.trailLength)
            {
                tailIndex -= ParticleTrail.trailLength;
            }

            trailsDrawer.GetVerticesAndNormals(ref theTrail, currentPosition, trailRadius, tailIndex);

            // Next cycle use the new tail, unless we already reached the max. length of the trail
            if (trailSize == ParticleTrail.trailLength) // If the trail already has the max. number of vertices then update heads position
            {
                ++head;
                if (head == ParticleTrail.trailLength)
                {
                    head = 0;
                }
            }
            else
            {
                ++trailSize; // From now on trail head's position index has to advance ahead.
            }
        }

        if (trailSize < 2) { return; } // A trail must have at least 2 vertices (cylinder has 1, or can't form any lines)

        // Set the trail colors for the current trail tail and size. Trail size might not be maxTrailLength yet but the current tail always assume alpha
        // calculated with the max. trail length.
        int headTimesFour = head * 4;
        for (var i = 0; i < trailSize; i++)
        {
            trailColors[headTimesFour].a = trailColors[headTimesFour + 1].a = trailColors[headTimesFour + 2].a = trailColors[headTimesFour + 3].a = intensities[i];
            headTimesFour += 4;
            if(headTimesFour == ParticleTrail.trailLength4)
            {
                headTimesFour = 0;
            }
        }

        // Use trails drawer to draw the particle's trail, given the new tail position, trail size and color assigned to the particle currentState.
        trailsDrawer.AddLines(theTrail, trailColors, trailSize);
    }

    // Private methods

    // returns the current state and hide status for the item at the specified sprite ID.
    private Color32 GetColor()
    {
        // determine which state this particle is in
        var state = theParticleData.currentState;

        if (state == ParticleState.Potential) { return clearColor; }

        var trackID = theParticleData.trackID;
        if (state == ParticleState.Alive)
        {
            if (trackID < 0)
            {
                // clear the hidden bit of secondaries, since this particle is up and running
                theParticleData.isHidden &= ~ParticleData.beamParticleBit;

                // it it as a secondary, return a "dim" version of the particle
                // Secondaries are MC particles that were not borth in the experiment, for instance if anotehr tracks
                // collides with something or a particle suffers a transformation (what was one particle now is two)
                if (trackID != -6 && trackID != -7)
                {
                    return darkgrayColor;
                }
            }
            // hide particle when hide is set; when not set use brightColor
            return theParticleData.isHidden == 0 ? whiteColor : clearColor;
        }
        else // ParticleState.Dead
        {
            if (trackID < 0) // hide all secondaries that are dead
            {
                theParticleData.isHidden |= ParticleData.beamParticleBit;
            }
            // Hide the particle in the visualization if the bit is set or showDeadParticles is not set
            return theParticleData.isHidden == 0 ? deadParticleColor : clearColor;
        }
    }

    // We need to update particle visibility/state when the User decides to hide/show dead particles
    public void UpdateParticleStates()
    {
        // Aply direcly the value stored in particleSystemsManager.bShowDeadParticles.
        deadParticleColor = particleSystemsManager.bShowDeadParticles ? darkgrayColor : clearColor;

        // Update the ParticleSystem with the changes.
        for (var ii = particlesFirstIndex; ii < particlesLastIndex; ii++)
        {
            int i0 = ii - particlesFirstIndex; // This relative particle index is used to access particle properties in the particles' lists.
            theParticleData = particles[ii];
            points[i0].startColor = GetColor(); // Updates particle color based on changes in the deadParticleColor property.
        }

        myParticleSystem.SetParticles(points, nParticlesByType);
    }

    // Public methods

    public void SetDisplayState(bool bStateOnOff)
    {
        myParticleSystemRenderer.enabled = bStateOnOff;

        int showMask = ~ParticleData.typeBit;
        int hideMask = ParticleData.typeBit;
        for (var ii = particlesFirstIndex; ii < particlesLastIndex; ii++)
        {
            theParticleData = particles[ii];
            if (bStateOnOff) // show
            {
                theParticleData.isHidden &= showMask;
            }
            else // hide
            {
                theParticleData.isHidden |= hideMask;
            }
        }
        displayState = bStateOnOff;
    }

    public void SetParticleSize(float newUserScale)
    {
        currentSpriteSizeScale = newUserScale / belleIIScale;

        // Update sprite sizes of all particles.
        if(newUserScale != userSpriteSizeScale)
        {
            for (var ii = particlesFirstIndex; ii < particlesLastIndex; ii++)
            {
                theParticleData = particles[ii];
                int i0 = ii - particlesFirstIndex; // This relative particle index is used to access particle properties in the particles' lists.
                var previous = particleMeasurements[theParticleData.currentState == ParticleState.Dead ? theParticleData.measurementsLastIndex : theParticleData.measurementsPreviousIndex];
                points[i0].startSize = currentSpriteSizeScale * previous.spriteSize;
            }
        }

        userSpriteSizeScale = newUserScale;

        spriteRadius = spriteRadiusDefault * userSpriteSizeScale;
        spriteRadiusNeg = -spriteRadius;
        spriteRadiusSq = spriteRadius * spriteRadius;
    }

    public void Kill()
    {
        Destroy(myParticleSystemRenderer.material);
        myParticleSystem.Clear();
    }
}
