/*
 * Runs the per-frame display of a loaded event's particles. Start creates pools once and reuses
 * them across events: one ParticleSystemController per particle type, plus selection rings, info
 * panels, trail slots and a highlight ring. EventManager drives the lifecycle: parsing a new event
 * tears everything down, and loading refills the controllers in a coroutine that spreads the data
 * copy over frames and then sets bReady. Once ready, FixedUpdate paces gaze-ray hit tests that
 * Update consumes. Update advances particles to the TimeManager time, highlights and selects the
 * gazed particle, keeps selected particles' panels in step, and switches the scene at the event's
 * end time. UI calls toggle dead-particle display, size, per-type visibility and focus on one
 * Monte Carlo parent/child chain, all through bit flags in each particle's isHidden value.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ParticleSystemsManager : MonoBehaviour {
    public GameObject particleSystemPrefab;
    public GameObject highlightRingPrefab;
    public GameObject selectionRingPrefab;
    public GameObject displayUIPrefab;
    public GameObject trailsDrawerPrefab;
    GameObject trailsDrawerGO;
    LinesDrawer trailsDrawer;

    /// <summary>
    /// Controllers at list positions below this count are the ones handed out for the current
    /// event; the rest are idle pool entries.
    /// </summary>
    int nParticleSystemControllersInUse = 0;
    /// <summary>
    /// Pool sized to Const.Types up front and grown on demand by GetNextParticleSystemController.
    /// </summary>
    List<ParticleSystemController> particleSystemControllers = new List<ParticleSystemController>(Const.Types);
    /// <summary>
    /// Maps a particle type key from the event to the controller filled with that type's data; only
    /// types present in the loaded event appear, and it is rebuilt on every load.
    /// </summary>
    Dictionary<int, ParticleSystemController> particleSystemControllersByType = new Dictionary<int, ParticleSystemController>(Const.Types);
    /// <summary>
    /// When true, particles past their death are still drawn; in-use controllers are told to
    /// refresh their states whenever this is changed through the UI methods.
    /// </summary>
    [HideInInspector]
    public bool bShowDeadParticles = true;

    /// <summary>
    /// isFocused is set while a parent/child chain is isolated; reachedEndOfEvent makes the
    /// end-of-event hide and the later restore run once per crossing; bReady gates Update until the
    /// coroutine has finished filling controllers.
    /// </summary>
    bool isFocused = false;
    bool reachedEndOfEvent = false;
    bool bReady = false;

    /// <summary>
    /// Selection rings and display panels are parallel pools: the first n entries of each list are
    /// in use, and deselecting moves a freed entry to the back so that stays true.
    /// </summary>
    int nSelectionRingsInUse = 0;
    List<GameObject> selectionRings = new List<GameObject>(Const.SelectedParticles);
    /// <summary>
    /// Keyed by a particle's global index in eventManager.particles, which is also how Update tells
    /// whether a particle is already selected.
    /// </summary>
    Dictionary<int, GameObject> selectedParticleSelectionRings = new Dictionary<int, GameObject>(Const.SelectedParticles);
    /// <summary>
    /// Prefab scales are captured once in Start so the pooled objects' scales can be recomputed
    /// whenever the detector scale or the user sprite size changes.
    /// </summary>
    Vector3 selectionRingScale;

    int nParticleDisplayUIsInUse = 0;
    List<ParticleDisplayUIController> particleDisplayUIControllers = new List<ParticleDisplayUIController>(Const.SelectedParticles);
    Dictionary<int, ParticleDisplayUIController> selectedParticleDisplayUIControllers = new Dictionary<int, ParticleDisplayUIController>(Const.SelectedParticles);
    Vector3 particleDisplayUIControllerScale;

    GameObject highlightRing;
    Vector3 highlightRingScale;

    /// <summary>
    /// Global indices of particles the gaze ray found in the latest hit test; the list is cleared
    /// only on frames that run a new test, so between tests the last result is reused.
    /// </summary>
    [HideInInspector]
    public List<int> nearestParticleIndex = new List<int>(100);
    [HideInInspector]
    public float nearestParticleDistance;
    /// <summary>
    /// Whether the ray origin or direction moved since the previous hit test; forced true after an
    /// event loads.
    /// </summary>
    [HideInInspector]
    public bool changedRay = true;
    [HideInInspector]
    public Vector3 rayPosition, rayDirection;
    Vector3 oldRayPosition = Vector3.zero;
    Vector3 oldRayDirection = Vector3.zero;
    /// <summary>
    /// Raised by FixedUpdate every fixedUpdateCounterStart physics steps and cleared by Update
    /// after one pass, so the hit test runs about 18 times per second rather than every frame.
    /// </summary>
    bool checkRayParticleCollision;

    int fixedUpdateCounter;

    EventManager eventManager;
    TimeManager timeManager;
    ParticleConstantsManager particleConstantsManager;
    ParticleDetectorInteractionManager particleDetectorInteractionManager;
    ParticlePathLinesManager particlePathLinesManager;
    DetectorModelManager detectorModelManager;
    GazePointerManager gazePointerManager;
    Transform belleIITransform;
    Transform cameraTransform;
    PlayerController playerController;

    Color32 whiteColor = Color.white;
    Color32 blackColor = Color.black;
    Color32 grayColor = Color.gray;
    Color32 lightGrayColor = new Color32(192, 192, 192, 255);
    /// <summary>
    /// Target spacing of gaze hit tests in seconds; turned into a whole number of physics steps
    /// when an event finishes loading.
    /// </summary>
    float fixedUpdateInterval = 1f / 18f;
    int fixedUpdateCounterStart = 5;

    // storing trails of multiple particles
    [HideInInspector]
    public List<ParticleTrail> particleTrails = new List<ParticleTrail>(Const.LiveTrackIDs);
    /// <summary>
    /// Free-list over trail slot ids: positions below nParticleTrailFreeIndices hold free ids and
    /// the rest hold ids in use, while reverseIndices maps each id back to its position, so taking
    /// and releasing a slot are constant-time swaps.
    /// </summary>
    List<int> particleTrailFreeIndices = new List<int>(Const.LiveTrackIDs);
    List<int> reverseIndices = new List<int>(Const.LiveTrackIDs);
    int nParticleTrailFreeIndices = Const.LiveTrackIDs;

    // for dealing with Monte Carlo parents/children
    Dictionary<int, ParticleData> particlesByTrackID = new Dictionary<int, ParticleData>();
    /// <summary>
    /// Both maps are filled lazily on the first focus request and cleared on teardown;
    /// particlesByParentID groups particles under their parent's track ID.
    /// </summary>
    Dictionary<int, List<ParticleData>> particlesByParentID = new Dictionary<int, List<ParticleData>>();
    /// <summary>
    /// The focused chain regrouped by particle type index, rebuilt on each focus.
    /// </summary>
    Dictionary<int, List<ParticleData>> familyTree = new Dictionary<int, List<ParticleData>>(Const.Types);

    /// <summary>
    /// Last seen detector x scale; this object takes the detector's local scale, so pooled sprites
    /// divide their prefab scale by it to keep a constant apparent size.
    /// </summary>
    float belleIIScale = 1.0f;
    float userSpriteSizeScale = 1.0f;

    /// <summary>
    /// Set in Awake so other components can reach it during their own Start.
    /// </summary>
    public static ParticleSystemsManager instance { get; private set; }

    void Awake() {
        instance = this;
    }

    /// <summary>
    /// Caches the other singletons, then builds every pool before any event arrives; the event
    /// handlers subscribed at the end rely on these pools already existing.
    /// </summary>
    void Start() {
        eventManager = EventManager.instance;
        timeManager = TimeManager.instance;
        particleConstantsManager = ParticleConstantsManager.instance;
        particleDetectorInteractionManager = ParticleDetectorInteractionManager.instance;
        particlePathLinesManager = ParticlePathLinesManager.instance;
        detectorModelManager = DetectorModelManager.instance;
        gazePointerManager = GazePointerManager.instance;
        belleIITransform = SimulationTransformManager.instance.GetBelleIITransform();
        cameraTransform = GameObject.FindWithTag("MainCamera").transform;
        playerController = PlayerController.instance;

        for (int i = 0; i < Const.Types; i++) {
            GameObject go = Instantiate(particleSystemPrefab, Vector3.zero, Quaternion.identity, this.transform);
            go.transform.localPosition = Vector3.zero;
            particleSystemControllers.Add(go.GetComponent<ParticleSystemController>());
        }

        // Every trail id starts free and at its own position, the same identity layout
        // DestroyParticleSystemControllers restores.
        for (int i = 0; i < Const.LiveTrackIDs; i++) {
            particleTrails.Add(new ParticleTrail());
            particleTrailFreeIndices.Add(i);
            reverseIndices.Add(i);
        }

        for (int i = 0; i < Const.SelectedParticles; i++) {
            GameObject go = Instantiate(selectionRingPrefab, Vector3.zero, Quaternion.identity, this.transform);
            // Pooled objects start inactive and are switched on only when handed out.
            go.SetActive(false);
            selectionRings.Add(go);
        }

        for (int i = 0; i < Const.SelectedParticles; i++) {
            GameObject go = Instantiate(displayUIPrefab, Vector3.zero, Quaternion.identity, this.transform);
            go.SetActive(false);
            particleDisplayUIControllers.Add(go.GetComponent<ParticleDisplayUIController>());
        }

        trailsDrawerGO = Instantiate(trailsDrawerPrefab, Vector3.zero, Quaternion.identity, this.transform);
        trailsDrawerGO.name = "TrailsDrawer";
        trailsDrawerGO.transform.localPosition = Vector3.zero;
        trailsDrawer = trailsDrawerGO.GetComponent<LinesDrawer>();
        trailsDrawer.Initialize(150000);

        highlightRing = Instantiate(highlightRingPrefab, Vector3.zero, Quaternion.identity, this.transform);
        highlightRing.SetActive(false);

        highlightRingScale = highlightRingPrefab.transform.localScale;
        selectionRingScale = selectionRingPrefab.transform.localScale;
        particleDisplayUIControllerScale = displayUIPrefab.transform.localScale;

        // Matching the detector's scale puts particle positions in detector-local units; the
        // sprite scales below divide by that scale, so a detector scale of 0.5 doubles a ring's
        // local scale and its world size stays at the prefab's.
        this.transform.localScale = belleIITransform.localScale;
        belleIIScale = belleIITransform.localScale.x;
        highlightRing.transform.localScale = highlightRingScale * userSpriteSizeScale / belleIIScale;

        for (int i = 0; i < selectionRings.Count; i++) {
            selectionRings[i].transform.localScale = selectionRingScale * userSpriteSizeScale / belleIIScale;
            particleDisplayUIControllers[i].transform.localScale = particleDisplayUIControllerScale / belleIIScale;
        }

        // Teardown runs when a new event starts parsing and rebuild once it has loaded, so Update
        // is stopped before the event data changes and resumes only after the rebuild.
        eventManager.OnEventParsing += DestroyParticleSystemControllers;
        eventManager.OnEventLoaded += CreateParticleSystemControllers;
    }

    /// <summary>
    /// Resets per-event state at once and leaves the data copy to a coroutine; bReady, cleared by
    /// teardown, stays false until the coroutine ends.
    /// </summary>
    void CreateParticleSystemControllers() {
        // setting PSC initialization parameters
        isFocused = false;
        particleDetectorInteractionManager.ClearDetectorHits();
        particleSystemControllersByType.Clear();
        nParticleSystemControllersInUse = 0;

        StartCoroutine(CreatePSCs());
    }

    /// <summary>
    /// Fills one pooled controller per type present in the event, spreading the work over frames:
    /// the yield counter is shared across types, and while ReceiveData returns true the counter is
    /// reset and the coroutine waits a frame before calling it again.
    /// </summary>
    IEnumerator CreatePSCs() {
        int measurementsYieldCounter = 0;
        int measurementsYieldLimit = 20000;
        foreach (KeyValuePair<int, int> pair in eventManager.particleCountByType) {
            ParticleSystemController thePSC = GetNextParticleSystemController();
            thePSC.PrepareToReceiveData(pair, eventManager.particleFirstIndexByType[pair.Key], trailsDrawer);

            // filling PSC with its ParticleData structs
            while (thePSC.ReceiveData(ref measurementsYieldCounter, measurementsYieldLimit)) {
                measurementsYieldCounter = 0;
                // Wait until next frame
                yield return null;
            }

            // Because the counter carries over between types, a type that finishes with the
            // counter past 20000 also costs one frame here before the next type starts.
            if (measurementsYieldCounter > measurementsYieldLimit) {
                measurementsYieldCounter = 0;
                // Wait until next frame
                yield return null;
            }

            // collecting PSCs by type
            particleSystemControllersByType.Add(pair.Key, thePSC);
        }

        particleDetectorInteractionManager.InitializeDetectorHits();

        // used to calculate whether the cursor ray hit any particle
        oldRayPosition = Vector3.zero;
        // Vector3.one is not a unit vector, so it cannot equal camera.forward on the first hit
        // test.
        oldRayDirection = Vector3.one;
        changedRay = true;

        // used to calculate whether the cursor ray hit any particle
        fixedUpdateCounterStart = (int)((fixedUpdateInterval / Time.fixedDeltaTime) + 0.5f);
        // The step count is rounded to the nearest integer: with fixedDeltaTime 0.02, (0.0556 /
        // 0.02) + 0.5 = 3.28 becomes 3, one test every 0.06 s; a result of 0 or 1 makes the
        // countdown fire on every step.
        fixedUpdateCounter = fixedUpdateCounterStart;

        // set ready to true once done initializing
        reachedEndOfEvent = false;
        // Set only after every type has been added, so Update never walks a partly built
        // dictionary.
        bReady = true;
    }

    /// <summary>
    /// Counts physics steps down and arms the hit test on reaching zero; it runs even before an
    /// event is ready, but Update ignores the flag until then.
    /// </summary>
    public void FixedUpdate() {
        if ((--fixedUpdateCounter) <= 0) {
            fixedUpdateCounter = fixedUpdateCounterStart;
            checkRayParticleCollision = true;
        }
    }

    void Update() {
        if (!bReady) {
            return;
        }

        float newBelleIIScale = belleIITransform.localScale.x;
        // When the detector is rescaled, path lines get old over new as a ratio (going from 1 to 2
        // gives 0.5), and the pooled sprites are recomputed against the new scale.
        if (newBelleIIScale != belleIIScale) {
            float scaleRatio = belleIIScale / newBelleIIScale;
            particlePathLinesManager.RescaleAllLines(scaleRatio);

            belleIIScale = newBelleIIScale;
            highlightRing.transform.localScale = highlightRingScale * userSpriteSizeScale / belleIIScale;

            for (int i = 0; i < selectionRings.Count; i++) {
                selectionRings[i].transform.localScale = selectionRingScale * userSpriteSizeScale / belleIIScale;
                particleDisplayUIControllers[i].transform.localScale = particleDisplayUIControllerScale / belleIIScale;
            }
        }

        float currentTime = timeManager.GetCurrentTime();

        if (checkRayParticleCollision) {
            // The ray origin is taken relative to the detector's position, not in world space.
            rayPosition = cameraTransform.position - belleIITransform.position;
            rayDirection = cameraTransform.forward;
            changedRay = (rayPosition != oldRayPosition) || (rayDirection != oldRayDirection);
            oldRayPosition = rayPosition;
            oldRayDirection = rayDirection;

            nearestParticleIndex.Clear();
            // Both nearest-particle fields are public and reset here, before the controllers run
            // with the test flag set and may fill nearestParticleIndex.
            nearestParticleDistance = (cameraTransform.position - gazePointerManager.transform.position).magnitude;
        }

        // The trail buffer is rebuilt every frame: cleared here, refilled while each controller
        // updates, and drawn once all have run.
        trailsDrawer.ClearAndReset();
        foreach (KeyValuePair<int, ParticleSystemController> pair in particleSystemControllersByType) {
            // update each active particle's renderer and collider
            pair.Value.UpdateParticles(currentTime, bShowDeadParticles, checkRayParticleCollision);
        }
        // Cleared only after every controller has seen it, so one armed test serves all types in
        // the same frame.
        checkRayParticleCollision = false;
        trailsDrawer.Draw();

        if (nearestParticleIndex.Count > 0) {
            // When several particles qualify, one is picked at random on every frame.
            int randomNearestParticleIndex = nearestParticleIndex[Random.Range(0, nearestParticleIndex.Count)];
            ParticleData theParticleData = eventManager.particles[randomNearestParticleIndex];
            int particleTypeIndex = theParticleData.particleTypeIndex;
            // Global index minus the first index of its type gives the entry inside that type's
            // controller, e.g. global 120 in a type starting at 100 is entry 20.
            int particleIndex = randomNearestParticleIndex - eventManager.particleFirstIndexByType[particleTypeIndex];
            Vector3 nearestParticlePosition = particleSystemControllers[particleTypeIndex].GetPosition(particleIndex);
            highlightRing.transform.localPosition = nearestParticlePosition;
            if (!highlightRing.activeSelf) {
                highlightRing.SetActive(true);
            }

            Vector3 newGazeTransformPosition = cameraTransform.position;
            // Converts the particle's detector-local position to world space by scale and offset
            // only, e.g. local (0,0,2) with scale 0.5 and the detector at the origin is 1 unit
            // along z, and places the gaze pointer that far along the ray.
            float distance = (newGazeTransformPosition - (nearestParticlePosition * belleIIScale + belleIITransform.position)).magnitude;
            gazePointerManager.SetPosition(newGazeTransformPosition + (rayDirection * distance), rayDirection, false);
            gazePointerManager.meshRendererMaterial.color = Color.yellow;

            // A particle already in the selection map is not selected twice.
            if (playerController.GetSubmitButtonDown() && !selectedParticleSelectionRings.ContainsKey(randomNearestParticleIndex)) {
                SelectParticle(randomNearestParticleIndex, nearestParticlePosition);
            }
        } else {
            if (highlightRing.activeSelf) {
                highlightRing.SetActive(false);
            }
        }
        UpdateSelectedParticleDisplayUIs(currentTime);

        // reachedEndOfEvent makes each branch run once per crossing of the end time, so scrubbing
        // back before the end restores lines, particles and hits only once.
        if (currentTime >= timeManager.GetEndTime()) {
            if (!reachedEndOfEvent) {
                reachedEndOfEvent = true;
                particlePathLinesManager.HideAllLines();
                // Uses eventBit so this hide can be undone later without touching the focusBit set
                // by chain focusing.
                HideAllParticles(ParticleData.eventBit);
                highlightRing.SetActive(false);
                particleDetectorInteractionManager.ForceDisplayState(true);
                particleDetectorInteractionManager.ShowHitsForAllParticles();
            }
        } else {
            if (reachedEndOfEvent) {
                reachedEndOfEvent = false;
                particlePathLinesManager.ShowAllLines();
                ShowAllParticles(ParticleData.eventBit);
                // Reapplies the user's own display state after the forced one set at the end of
                // the event.
                particleDetectorInteractionManager.SetDisplayState(particleDetectorInteractionManager.GetDisplayState());
                particleDetectorInteractionManager.ShowHitsForVisibleParticles();
            }
        }
    }

    // user selects a particle
    public void SelectParticle(int selectedParticleIndex, Vector3 selectedParticlePosition) {
        // selection ring
        GameObject selectionRing = GetNextSelectionRing();
        // add to map from index to selection ring
        selectedParticleSelectionRings[selectedParticleIndex] = selectionRing;
        // Takes a ring and a panel from the pools and keys both by the particle's global index,
        // which UpdateSelectedParticleDisplayUIs and DeselectParticle use to find them.
        selectionRing.transform.localPosition = selectedParticlePosition;

        // display information
        ParticleDisplayUIController nextParticleDisplayUIController = GetNextParticleDisplayUIController();
        // add to map from index to displayer
        selectedParticleDisplayUIControllers[selectedParticleIndex] = nextParticleDisplayUIController;
        nextParticleDisplayUIController.transform.localPosition = selectedParticlePosition;
        // -1 means the panel is not tied to any detector.
        nextParticleDisplayUIController.SetInhabitedDetectorIndex(-1);

        int particleTypeIndex = eventManager.particles[selectedParticleIndex].particleTypeIndex;
        string particleType = eventManager.typeByIndex[particleTypeIndex];

        ParticleData particleData = eventManager.particles[selectedParticleIndex];
        int trackID = particleData.trackID;

        Color32 spriteColor = eventManager.spriteColorByIndex[particleTypeIndex];
        // Sums the sprite's channels on a 0 to 3 scale and uses white text on dark sprites and
        // black on light ones: (200, 200, 0) gives 400 / 255 = 1.57, so black.
        float spriteIntensity = (spriteColor.r + spriteColor.g + spriteColor.b) / 255f;
        Color colorForBitsOfSelectedParticleDisplay = (spriteIntensity < 1.5f ? whiteColor : blackColor);
        TMPro.TextMeshProUGUI[] tmp_TextComponents = nextParticleDisplayUIController.transform.GetComponentsInChildren<TMPro.TextMeshProUGUI>();
        for (int i = 0, tmp_TextComponents_Length = tmp_TextComponents.Length; i < tmp_TextComponents_Length; i++) {
            tmp_TextComponents[i].color = colorForBitsOfSelectedParticleDisplay;
        }
        nextParticleDisplayUIController.braceImage.color = colorForBitsOfSelectedParticleDisplay;

        // Both buttons are reset to enabled first because the panel is pooled and may still carry
        // the disabled look from an earlier particle.
        nextParticleDisplayUIController.focusButton.enabled = true;
        nextParticleDisplayUIController.focusText.color = blackColor;
        nextParticleDisplayUIController.focusButton.image.color = whiteColor;

        nextParticleDisplayUIController.saveButton.enabled = true;
        nextParticleDisplayUIController.saveText.color = blackColor;
        nextParticleDisplayUIController.saveButton.image.color = whiteColor;

        // Particles with negative track IDs cannot be focused; of those, only -6 and -7 keep the
        // save button.
        if (trackID < 0) {
            nextParticleDisplayUIController.focusButton.enabled = false;
            nextParticleDisplayUIController.focusText.color = grayColor;
            nextParticleDisplayUIController.focusButton.image.color = lightGrayColor;

            if (trackID != -6 && trackID != -7) {
                nextParticleDisplayUIController.saveButton.enabled = false;
                nextParticleDisplayUIController.saveText.color = grayColor;
                nextParticleDisplayUIController.saveButton.image.color = lightGrayColor;
            }
        }

        string particleName = particleConstantsManager.GetFriendlyNameByType(particleType);
        Sprite particleSprite = particleConstantsManager.GetSpriteByType(particleType);
        nextParticleDisplayUIController.InitializeParticleDisplayInfo(selectedParticleIndex, particleName, particleSprite);
    }

    // user deselects a particle
    public void DeselectParticle(int selectedParticleIndex) {
        // selection ring
        GameObject particleSelectionRing = selectedParticleSelectionRings[selectedParticleIndex];
        // The indexer lookups in this method throw for an index that is not selected. Moving the
        // freed ring to the back keeps the in-use rings in the first nSelectionRingsInUse slots.
        particleSelectionRing.SetActive(false);
        selectionRings.Remove(particleSelectionRing);
        selectionRings.Add(particleSelectionRing);
        // decrement in-use counter
        nSelectionRingsInUse--;
        // remove from map from index to selection ring
        selectedParticleSelectionRings.Remove(selectedParticleIndex);

        // display information
        ParticleDisplayUIController selectedParticleDisplayUIController = selectedParticleDisplayUIControllers[selectedParticleIndex];
        selectedParticleDisplayUIController.gameObject.SetActive(false);

        int inhabitedDetectorIndex = selectedParticleDisplayUIController.GetInhabitedDetectorIndex();
        // Any detector this panel highlighted is released before the panel returns to the pool.
        if (inhabitedDetectorIndex >= 0) {
            detectorModelManager.DeHighlightDetector(eventManager.detectorByIndex[inhabitedDetectorIndex]);
        }
        selectedParticleDisplayUIController.SetInhabitedDetectorIndex(-1);

        particleDisplayUIControllers.Remove(selectedParticleDisplayUIController);
        particleDisplayUIControllers.Add(selectedParticleDisplayUIController);
        // decrement in-use counter
        nParticleDisplayUIsInUse--;
        // remove from map from index to displayer
        selectedParticleDisplayUIControllers.Remove(selectedParticleIndex);
    }

    /// <summary>
    /// Runs every frame for each selected particle: hidden ones have ring and panel switched off
    /// and are skipped, and visible ones are moved to the particle and shown the measurement for
    /// the current time.
    /// </summary>
    void UpdateSelectedParticleDisplayUIs(float currentTime) {
        foreach (KeyValuePair<int, GameObject> pair in selectedParticleSelectionRings) {
            int selectedParticleIndex = pair.Key;
            ParticleData theParticleData = eventManager.particles[selectedParticleIndex];
            int particleTypeIndex = theParticleData.particleTypeIndex;
            int particleIndex = selectedParticleIndex - eventManager.particleFirstIndexByType[particleTypeIndex];
            Vector3 selectedParticlePosition = particleSystemControllers[particleTypeIndex].GetPosition(particleIndex);

            GameObject selectionRing = pair.Value;
            ParticleDisplayUIController selectedParticleDisplayUIController = selectedParticleDisplayUIControllers[selectedParticleIndex];

            // isHidden is a bit set, so any set bit, from the event end or from focusing, hides
            // the selection.
            if (theParticleData.isHidden == 0) {
                if (!selectionRing.activeSelf) {
                    selectionRing.SetActive(true);
                    selectedParticleDisplayUIController.gameObject.SetActive(true);
                }
            } else {
                if (selectionRing.activeSelf) {
                    selectionRing.SetActive(false);
                    selectedParticleDisplayUIController.gameObject.SetActive(false);
                }
                continue;
            }

            selectionRing.transform.localPosition = selectedParticlePosition;
            selectedParticleDisplayUIController.transform.localPosition = selectedParticlePosition;

            int oldInhabitedDetectorIndex = selectedParticleDisplayUIController.GetInhabitedDetectorIndex();

            int searchIndex = theParticleData.measurementsFirstIndex;
            int lastKnownMeasurementIndexForDetail = theParticleData.measurementsLastIndex;
            ParticleState particleCurrentState = theParticleData.currentState;

            if (particleCurrentState == ParticleState.Alive) {
                // Searches only this particle's measurement range; a miss returns the complement
                // of the next larger index, so ~result - 1 is the last timestamp before
                // currentTime: stamps 1, 3, 5 and time 4 give ~2, hence index 1.
                searchIndex = eventManager.particleTimeStamps.BinarySearch(searchIndex, lastKnownMeasurementIndexForDetail - searchIndex + 1, currentTime, null);
                if (searchIndex < 0) {
                    searchIndex = ~searchIndex - 1;
                }
                ParticleDataMeasurement particleMeasurement = eventManager.particleMeasurements[searchIndex];
                int newlyInhabitedDetectorIndex = particleMeasurement.detectorIndex;
                // Detector highlighting changes only when the particle enters a different
                // detector, so the same one is not re-highlighted every frame.
                if (newlyInhabitedDetectorIndex != oldInhabitedDetectorIndex) {
                    if (oldInhabitedDetectorIndex >= 0) {
                        detectorModelManager.DeHighlightDetector(eventManager.detectorByIndex[oldInhabitedDetectorIndex]);
                    }
                    if (newlyInhabitedDetectorIndex >= 0) {
                        detectorModelManager.HighlightDetector(eventManager.detectorByIndex[newlyInhabitedDetectorIndex], 0.3f);
                    }
                    selectedParticleDisplayUIController.SetInhabitedDetectorIndex(newlyInhabitedDetectorIndex);
                }
            } else if (particleCurrentState == ParticleState.Dead) {
                if (oldInhabitedDetectorIndex >= 0) {
                    detectorModelManager.DeHighlightDetector(eventManager.detectorByIndex[oldInhabitedDetectorIndex]);
                }
                selectedParticleDisplayUIController.SetInhabitedDetectorIndex(-1);
                // A dead particle shows its last measurement; any other state leaves searchIndex
                // at the first one.
                searchIndex = lastKnownMeasurementIndexForDetail;
            }

            int trackID = theParticleData.trackID;
            // Same rule as the focus button in SelectParticle: negative track IDs other than -6
            // and -7.
            bool isDaughterOrMother = ((trackID < 0) && (trackID != -6) && (trackID != -7));
            selectedParticleDisplayUIController.UpdateParticleDisplayInfo(searchIndex, particleCurrentState, isDaughterOrMother, isFocused);
        }
    }

    /// <summary>
    /// Stops Update first, then returns every pooled resource: controllers are killed and the count
    /// reset, all trail ids are freed in identity order, selections are dropped, and the track maps
    /// are emptied so the next focus rebuilds them for the new event.
    /// </summary>
    private void DestroyParticleSystemControllers() {
        bReady = false;

        // set all particles to invisible
        HideAllParticles(ParticleData.eventBit);

        // set all particle system controllers to dead
        for (int i = 0; i < nParticleSystemControllersInUse; i++) {
            particleSystemControllers[i].Kill();
        }
        nParticleSystemControllersInUse = 0;

        particleSystemControllersByType.Clear();

        // trail
        nParticleTrailFreeIndices = particleTrailFreeIndices.Count;
        for (int t = 0; t < nParticleTrailFreeIndices; t++) {
            // Resets the free-list to id t at position t for every slot, including slots added by
            // growth.
            particleTrailFreeIndices[t] = reverseIndices[t] = t;
        }

        // tear down all the fixtures that serve no purpose without the event
        DeselectAllParticles();
        highlightRing.SetActive(false);

        particlesByTrackID.Clear();
        particlesByParentID.Clear();
    }

    // methods to be called by UI

    // ToggleDeadParticles() toggles (whether particles begin to show crosses) after its particles' deaths
    public void ToggleDeadParticles() {
        bShowDeadParticles = !bShowDeadParticles;
        // possibly shows crosses when someone presses a "ToggleDeadParticles" button
        for (int i = 0; i < nParticleSystemControllersInUse; i++) {
            // Only the controllers in use for this event are refreshed.
            particleSystemControllers[i].UpdateParticleStates();
        }
    }

    public void SetShowDeadParticles(bool bOnOff) {
        bShowDeadParticles = bOnOff;
        // possibly shows crosses when someone presses a "ToggleDeadParticles" button
        for (int i = 0; i < nParticleSystemControllersInUse; i++) {
            particleSystemControllers[i].UpdateParticleStates();
        }
    }

    // SetParticleDisplayStateByType() controls visibility of particles after birth 
    public void SetParticleDisplayStateByType(int typeIndex, bool bStateOnOff) {
        ParticleSystemController theParticleSystemController;
        // Types absent from the current event are ignored, but hits are still refreshed.
        if (particleSystemControllersByType.TryGetValue(typeIndex, out theParticleSystemController)) {
            theParticleSystemController.SetDisplayState(bStateOnOff);
        }
        particleDetectorInteractionManager.ShowHitsForVisibleParticles();
    }

    public void SetParticleSize(float newVal) {
        userSpriteSizeScale = newVal;
        for (int i = 0; i < nParticleSystemControllersInUse; i++) {
            particleSystemControllers[i].SetParticleSize(userSpriteSizeScale);
        }
        highlightRing.transform.localScale = highlightRingScale * userSpriteSizeScale / belleIIScale;

        // Ring scales include the user size; panels are rescaled for the detector scale only.
        for (int i = 0; i < selectionRings.Count; i++) {
            selectionRings[i].transform.localScale = selectionRingScale * userSpriteSizeScale / belleIIScale;
            particleDisplayUIControllers[i].transform.localScale = particleDisplayUIControllerScale / belleIIScale;
        }
    }

    /// <summary>
    /// Hands out controllers in order; when the pool is exhausted it grows by half its size,
    /// repeatedly if needed, so with 4 controllers a fifth request grows it to 6.
    /// </summary>
    public ParticleSystemController GetNextParticleSystemController() {
        int index = nParticleSystemControllersInUse;

        nParticleSystemControllersInUse++;
        int count = particleSystemControllers.Count;
        if (nParticleSystemControllersInUse > count) {
            while (nParticleSystemControllersInUse > count) {
                count += count / 2;
            }

            particleSystemControllers.Capacity = count;
            int addCount = count - particleSystemControllers.Count;
            for (int i = 0; i < addCount; i++) {
                GameObject go = Instantiate(particleSystemPrefab, Vector3.zero, Quaternion.identity, this.transform);
                go.transform.localPosition = Vector3.zero;
                particleSystemControllers.Add(go.GetComponent<ParticleSystemController>());
            }
        }

        return particleSystemControllers[index];
    }

    /// <summary>
    /// Takes the last free id, which then sits at the first in-use position. With none free the
    /// pool grows by half: when 4 slots are in use, new ids 4 and 5 take free positions 0 and 1,
    /// the ids that were there move to positions 4 and 5, and two slots become free.
    /// </summary>
    public int GetNextParticleTrail() {
        if (nParticleTrailFreeIndices == 0) {
            int count = particleTrailFreeIndices.Count;
            int newCount = count + (count / 2);

            particleTrails.Capacity = newCount;
            particleTrailFreeIndices.Capacity = newCount;

            nParticleTrailFreeIndices = newCount - particleTrailFreeIndices.Count;
            for (int i = particleTrailFreeIndices.Count; i < newCount; i++) {
                // the new trail takes a place in the free region at the front, whose trail in use moves to the end
                int free = i - count;
                int inUse = particleTrailFreeIndices[free];
                particleTrails.Add(new ParticleTrail());
                particleTrailFreeIndices.Add(inUse);
                reverseIndices[inUse] = i;
                particleTrailFreeIndices[free] = i;
                reverseIndices.Add(free);
            }
        }

        nParticleTrailFreeIndices--;
        int next = particleTrailFreeIndices[nParticleTrailFreeIndices];
        // head and size are reset because the slot may still hold an earlier trail.
        particleTrails[next].head = 0;
        particleTrails[next].size = 0;
        return next;
    }

    /// <summary>
    /// Swaps the released id n with the first in-use id at position nParticleTrailFreeIndices, then
    /// widens the free region by one; n must be an id currently in use.
    /// </summary>
    public void ReleaseParticleTrail(int n) {
        int index = reverseIndices[n];
        if (index != nParticleTrailFreeIndices) {
            int inUse = particleTrailFreeIndices[nParticleTrailFreeIndices];
            particleTrailFreeIndices[index] = inUse;
            particleTrailFreeIndices[nParticleTrailFreeIndices] = n;
            reverseIndices[inUse] = index;
            reverseIndices[n] = nParticleTrailFreeIndices;
        }
        nParticleTrailFreeIndices++;
    }

    /// <summary>
    /// Same half-size growth as the controller pool; the ring returned is activated.
    /// </summary>
    public GameObject GetNextSelectionRing() {
        int index = nSelectionRingsInUse;

        nSelectionRingsInUse++;
        int count = selectionRings.Count;
        if (nSelectionRingsInUse > count) {
            while (nSelectionRingsInUse > count) {
                count += count / 2;
            }

            selectionRings.Capacity = count;
            int addCount = count - selectionRings.Count;
            for (int i = 0; i < addCount; i++) {
                GameObject go = Instantiate(selectionRingPrefab, Vector3.zero, Quaternion.identity, this.transform);
                selectionRings.Add(go);
            }
        }

        GameObject sr = selectionRings[index];
        sr.SetActive(true);
        return sr;
    }

    /// <summary>
    /// Works like GetNextSelectionRing and also clears the detector link of the reused panel.
    /// </summary>
    public ParticleDisplayUIController GetNextParticleDisplayUIController() {
        int index = nParticleDisplayUIsInUse;

        nParticleDisplayUIsInUse++;
        int count = particleDisplayUIControllers.Count;
        if (nParticleDisplayUIsInUse > count) {
            while (nParticleDisplayUIsInUse > count) {
                count += count / 2;
            }

            particleDisplayUIControllers.Capacity = count;
            int addCount = count - particleDisplayUIControllers.Count;
            for (int i = 0; i < addCount; i++) {
                GameObject go = Instantiate(displayUIPrefab, Vector3.zero, Quaternion.identity, this.transform);
                particleDisplayUIControllers.Add(go.GetComponent<ParticleDisplayUIController>());
            }
        }

        GameObject displayGO = particleDisplayUIControllers[index].gameObject;
        displayGO.SetActive(true);
        particleDisplayUIControllers[index].SetInhabitedDetectorIndex(-1);

        return particleDisplayUIControllers[index];
    }

    /// <summary>
    /// Switches off every ring and panel in use, releases the detectors they highlighted and resets
    /// both counters.
    /// </summary>
    public void DeselectAllParticles() {
        for (int i = 0; i < nSelectionRingsInUse; i++) {
            selectionRings[i].SetActive(false);
        }
        nSelectionRingsInUse = 0;

        for (int i = 0; i < nParticleDisplayUIsInUse; i++) {
            ParticleDisplayUIController displayUI = particleDisplayUIControllers[i];
            displayUI.gameObject.SetActive(false);

            int displayUIDetector = displayUI.GetInhabitedDetectorIndex();
            if (displayUIDetector >= 0) {
                detectorModelManager.DeHighlightDetector(eventManager.detectorByIndex[displayUIDetector]);
            }
            displayUI.SetInhabitedDetectorIndex(-1);
        }
        nParticleDisplayUIsInUse = 0;

        selectedParticleSelectionRings.Clear();
    }

    /// <summary>
    /// Hides only particles with non-negative track IDs, so those with negative IDs stay visible
    /// while a chain is focused.
    /// </summary>
    void HideAllNonBeamParticles(int hideBit) {
        List<ParticleData> particles = eventManager.particles;
        for (int i = 0, particles_Count = particles.Count; i < particles_Count; i++) {
            ParticleData particle = particles[i];
            if (particle.trackID >= 0) {
                particle.isHidden |= hideBit;
                particle.currentState = ParticleState.Undefined;
            }
        }
    }

    /// <summary>
    /// Sets the given bit on every particle; ShowAllParticles clears only that bit, so a particle
    /// stays hidden while another bit is still set.
    /// </summary>
    void HideAllParticles(int hideBit) {
        List<ParticleData> particles = eventManager.particles;
        for (int i = 0, particles_Count = particles.Count; i < particles_Count; i++) {
            ParticleData particle = particles[i];
            particle.isHidden |= hideBit;
            particle.currentState = ParticleState.Undefined;
        }
    }

    /// <summary>
    /// Clears just the given bit, leaving any other hide bit in place.
    /// </summary>
    void ShowAllParticles(int hideBit) {
        int revHideBit = ~hideBit;
        List<ParticleData> particles = eventManager.particles;
        for (int i = 0, particles_Count = particles.Count; i < particles_Count; i++) {
            ParticleData particle = particles[i];
            particle.isHidden &= revHideBit;
            particle.currentState = ParticleState.Undefined;
        }
    }

    /// <summary>
    /// Indexes every particle of the event by its own track ID and by its parent's; Dictionary.Add
    /// throws if two particles share a track ID.
    /// </summary>
    void FillDictionariesByTrackAndParentID() {
        foreach (KeyValuePair<int, int> pair in eventManager.particleCountByType) {
            int firstIndex = eventManager.particleFirstIndexByType[pair.Key];
            int lastIndex = firstIndex + eventManager.particleCountByType[pair.Key];
            for (int i = firstIndex; i < lastIndex; i++) {
                ParticleData particleData = eventManager.particles[i];
                particlesByTrackID.Add(particleData.trackID, particleData);
                if (!particlesByParentID.ContainsKey(particleData.parentTrackID)) {
                    particlesByParentID.Add(particleData.parentTrackID, new List<ParticleData>());
                }
                particlesByParentID[particleData.parentTrackID].Add(particleData);
            }
        }
    }

    public bool IsFocused() {
        return isFocused;
    }

    /// <summary>
    /// Clears focusBit on all particles, then refreshes lines and hits from the resulting
    /// visibility.
    /// </summary>
    public void UnfocusParticleChains() {
        ShowAllParticles(ParticleData.focusBit);
        particlePathLinesManager.ShowLinesForVisibleParticles();
        particleDetectorInteractionManager.ShowHitsForVisibleParticles();

        isFocused = false;
    }

    /// <summary>
    /// Acts as a toggle: while focused, any call unfocuses whatever trackID is passed; otherwise it
    /// isolates the chain through trackID.
    /// </summary>
    public void FocusParticleChain(int trackID) {
        if (isFocused) {
            ShowAllParticles(ParticleData.focusBit);
            particlePathLinesManager.ShowLinesForVisibleParticles();
            particleDetectorInteractionManager.ShowHitsForVisibleParticles();
            isFocused = false;
        } else {
            isFocused = true;
            AggregateParentChildChain(trackID);
            particlePathLinesManager.ShowLinesForVisibleParticles();
            particleDetectorInteractionManager.ShowHitsForVisibleParticles();
        }
    }

    /// <summary>
    /// Hides every particle with a non-negative track ID, then unhides the chain: ancestors by
    /// following parentTrackID upward while the ID is positive and known, and all descendants
    /// recursively through the parent map.
    /// </summary>
    void AggregateParentChildChain(int trackID) {
        // create lookup dictionary invented for Belle II, with keys = Monte Carlo
        // ID and values = particle indices, faster than brute force recursive
        // searches for particles with parent index = this index, and parent
        // indices of this index (also recursive)
        if (particlesByTrackID.Count == 0) {
            FillDictionariesByTrackAndParentID();
        }

        // hide all but beampipe
        HideAllNonBeamParticles(ParticleData.focusBit);

        familyTree.Clear();

        // parents
        int searchTrackID = trackID;
        // IDs of 0 or below end the walk; the starting particle itself is added here, so the child
        // pass adds only descendants.
        while (searchTrackID > 0) {
            ParticleData theParticleData;
            if (particlesByTrackID.TryGetValue(searchTrackID, out theParticleData)) {
                AddParticleToFamilyTree(theParticleData);
                searchTrackID = theParticleData.parentTrackID;
            } else {
                break;
            }
        }

        // children
        if (particlesByParentID.ContainsKey(trackID)) {
            AddChildrenToFamilyTree(trackID);
        }
    }

    /// <summary>
    /// Clearing focusBit makes the particle visible again unless another hide bit is set.
    /// </summary>
    void AddParticleToFamilyTree(ParticleData particleData) {
        int particleType = particleData.particleTypeIndex;
        if (!familyTree.ContainsKey(particleType)) {
            familyTree.Add(particleType, new List<ParticleData>());
        }

        particleData.isHidden &= ~ParticleData.focusBit;
        particleData.currentState = ParticleState.Undefined;
        familyTree[particleType].Add(particleData);
    }

    /// <summary>
    /// Depth-first over particlesByParentID; the recursion depth equals the longest descendant
    /// chain.
    /// </summary>
    void AddChildrenToFamilyTree(int trackID) {
        List<ParticleData> children;
        if (particlesByParentID.TryGetValue(trackID, out children)) {
            foreach (ParticleData child in children) {
                AddParticleToFamilyTree(child);
                AddChildrenToFamilyTree(child.trackID);
            }
        }
    }
}
