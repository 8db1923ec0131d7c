/*
 * Connects menu controls to the simulation managers and keeps the in-world menu in step with them.
 * Setter methods forward a change to the manager that owns it and raise a dirty flag for that
 * area. Each frame, Update runs UpdateInterfacesWithAllInfo, which gathers fresh values for each
 * raised flag, pushes them to DiegeticMenuManager and clears the flag. Event-manager callbacks
 * wired in Start switch eventReady off while an event is parsing and on after it is loaded, which
 * gates time, loop and per-type calls. Awake publishes the instance before other scripts' Start
 * reads it, and Start in turn needs every manager's instance already set.
 */
using System.Collections.Generic;
using UnityEngine;

using UnityEngine.UI;

public class InterfaceManager : MonoBehaviour {
	/* ================================================================================================================ *\
	| * Inspector                                                                                                      * |
	\* ================================================================================================================ */

	// Model handling
	public GameObject belleII;
	/// <summary>
	/// The direct children of these two objects are the model sections listed by
	/// GatherModelSectionsInfo, keyed by GameObject name.
	/// </summary>
	public GameObject activeModelsParent;
	public GameObject passiveModelsParent;


	/* ================================================================================================================ *\
	| * Variables                                                                                                       * |
	\* ================================================================================================================ */

	// Status variables
	private bool eventReady = false;
	/// <summary>
	/// Each b…Changed flag is raised by a setter and cleared by its matching Update…Info method, so
	/// several changes in one frame cause one menu refresh.
	/// </summary>
	private bool bLoopChanged = false;
	private bool bEventLabelInfoChanged = false;
	private bool bModelTransformInfoChanged = false;
	private bool bModelSectionsInfoChanged = false;
	private bool bParticleDetectorInteractionInfoChanged = false;
	private bool bDeadParticleDisplayInfoChanged = false;

	// Cached variables
	private Vector3 modelTranslation;

	// Manager references
	private EventManager eventManager;
	private TimeManager timeManager;
	private SimulationTransformManager simulationTransformManager;
	private DetectorModelManager detectorModelManager;
	private ParticleSystemsManager particleSystemsManager;
	private ParticleDetectorInteractionManager particleDetectorInteractionManager;
	private ParticlePathLinesManager particlePathLinesManager;
	private DiegeticMenuManager diegeticMenuManager;
	/// <summary>
	/// Cached in Start; GatherModelTransformInfo reads position and scale from it.
	/// </summary>
	private Transform belleIITransform;


	// Non-transform cached variables
	private List<string> particleTypes = new List<string>();
	/// <summary>
	/// Buffers that GatherModelSectionsInfo clears and refills, so DiegeticMenuManager receives the
	/// same dictionary instances on each refresh.
	/// </summary>
	private Dictionary<string, bool> activeSectionsOnOffByName = new Dictionary<string, bool>();
	private Dictionary<string, float> activeSectionsTransparencyByName = new Dictionary<string, float>();
	private Dictionary<string, bool> passiveSectionsOnOffByName = new Dictionary<string, bool>();
	private Dictionary<string, float> passiveSectionsTransparencyByName = new Dictionary<string, float>();


	/* ================================================================================================================ *\
	| * Properties                                                                                                       * |
	\* ================================================================================================================ */

	/** single class instance */
	public static InterfaceManager instance { get; private set; }


	/* ================================================================================================================ *\
	| * Functions (Public)                                                                                              * |
	\* ================================================================================================================ */

	/**
	 * Called when the script is first created before any Start function is called.
	 * 
	 * @see https://docs.unity3d.com/ScriptReference/Awake.html
	 */
	void Awake() {
		// A later Awake of another InterfaceManager would replace this reference.
		instance = this;
	}


	/**
	 * Called on the frame when a script is enabled just before any of the Update methods are called the first time.
	 * 
	 * @see https://docs.unity3d.com/ScriptReference/Start.html
	 */
	void Start () {
		// Always set up audio on start
		AudioListener.pause = false;
		AudioListener.volume = 1f;
		SetAudioVolume(1f);

		// Get managers
		eventManager = EventManager.instance;
		// Start reads each manager's instance; a null eventManager or timeManager makes the
		// subscriptions below throw.
		timeManager = TimeManager.instance;
		simulationTransformManager = SimulationTransformManager.instance; 
		detectorModelManager = DetectorModelManager.instance;
		particleSystemsManager = ParticleSystemsManager.instance;
		particleDetectorInteractionManager = ParticleDetectorInteractionManager.instance;
		particlePathLinesManager = ParticlePathLinesManager.instance;
		diegeticMenuManager = DiegeticMenuManager.instance;

		// Cache variables
		belleIITransform = belleII.transform;

		// Subscribe to manager events
		eventManager.OnEventListLoaded += EventListLoaded;
		eventManager.OnEventParsing += EventLoading;
		eventManager.OnEventLoaded += EventLoaded;
		// Besides the per-frame refresh while the menu is enabled, every time update from the time
		// manager is pushed straight to the menu.
		timeManager.OnCurrentTimeUpdated += UpdateTimeInfo;
	}


	/**
	 * Called every frame, if the MonoBehaviour is enabled.
	 * 
	 * @see https://docs.unity3d.com/ScriptReference/MonoBehaviour.Update.html
	 */
	void Update() {
		// Dirty-flag refreshes happen here, one frame after the setter that raised them at the
		// latest.
		UpdateInterfacesWithAllInfo();
	}


	/* --------------------------------------------------------------------------------- *\
	| - Masters' Functions - Message Senders: Run From GUI Objects                        -
	\* --------------------------------------------------------------------------------- */

	public void ResetBelleIITransform() {
		// Like the setters below, this does the change first and lets the next Update refresh the
		// menu with the gathered transform.
		simulationTransformManager.ResetBelleIITransform();
		bModelTransformInfoChanged = true;
	}


	// Translation
	public void SetBelleIIXTranslation(float newX) {
		simulationTransformManager.SetBelleIIXTranslation(newX);
		bModelTransformInfoChanged = true;
	}

	public void SetBelleIIYTranslation(float newY) {
		simulationTransformManager.SetBelleIIYTranslation(newY);
		bModelTransformInfoChanged = true;
	}

	public void SetBelleIIZTranslation(float newZ) {
		simulationTransformManager.SetBelleIIZTranslation(newZ);
		bModelTransformInfoChanged = true;
	}

	// Translation directional shortcut
	public void TransformBelleIIUp() {
		// The overloads without an amount leave the step size to the transform manager.
		simulationTransformManager.TransformBelleIIUp();
		bModelTransformInfoChanged = true;
	}

	public void TransformBelleIIUp(float amount) {
		simulationTransformManager.TransformBelleIIUp(amount);
		bModelTransformInfoChanged = true;
	}

	public void TransformBelleIIDown() {
		simulationTransformManager.TransformBelleIIDown();
		bModelTransformInfoChanged = true;
	}

	public void TransformBelleIIDown(float amount) {
		simulationTransformManager.TransformBelleIIDown(amount);
		bModelTransformInfoChanged = true;
	}

	public void TransformBelleIIForward() {
		simulationTransformManager.TransformBelleIIForward();
		bModelTransformInfoChanged = true;
	}

	public void TransformBelleIIBack() {
		simulationTransformManager.TransformBelleIIBack();
		bModelTransformInfoChanged = true;
	}

	public void TransformBelleIIRight() {
		simulationTransformManager.TransformBelleIIRight();
		bModelTransformInfoChanged = true;
	}

	public void TransformBelleIILeft() {
		simulationTransformManager.TransformBelleIILeft();
		bModelTransformInfoChanged = true;
	}
	public void TransformBelleIIRelative_Away() {
		// The Relative_ variants map to the manager's moves away from, toward, right of or left of
		// the user.
		simulationTransformManager.TransformBelleIIRelative_AwayFromUser();
		bModelTransformInfoChanged = true;
	}

	public void TransformBelleIIRelative_Toward() {
		simulationTransformManager.TransformBelleIIRelative_TowardUser();
		bModelTransformInfoChanged = true;
	}

	public void TransformBelleIIRelative_Right() {
		simulationTransformManager.TransformBelleIIRelative_RightFromUser();
		bModelTransformInfoChanged = true;
	}

	public void TransformBelleIIRelative_Left() {
		simulationTransformManager.TransformBelleIIRelative_LeftFromUser();
		bModelTransformInfoChanged = true;
	}

	public void TransformBelleIIRelative_Away( float amount ) {
		simulationTransformManager.TransformBelleIIRelative_AwayFromUser( amount );
		bModelTransformInfoChanged = true;
	}

	public void TransformBelleIIRelative_Toward( float amount ) {
		simulationTransformManager.TransformBelleIIRelative_TowardUser( amount );
		bModelTransformInfoChanged = true;
	}

	public void TransformBelleIIRelative_Right( float amount ) {
		simulationTransformManager.TransformBelleIIRelative_RightFromUser( amount );
		bModelTransformInfoChanged = true;
	}

	public void TransformBelleIIRelative_Left( float amount ) {
		simulationTransformManager.TransformBelleIIRelative_LeftFromUser( amount );
		bModelTransformInfoChanged = true;
	}


	// Scale
	public void SetBelleIIScaleRelative(float newLogScale) {
		// Maps a 0–1 slider value to 50^x: 0 gives 1, 0.5 gives about 7.07, 1 gives 50; negative
		// input gives scales below 1.
		float newScale = Mathf.Exp( newLogScale * Mathf.Log(50f) ); // logscale goes from 1 to 50
		simulationTransformManager.SetBelleIIScaleRelative(newScale);
		bModelTransformInfoChanged = true;
	}
	
	public void SetBelleIIScaleAbsolute(float newLogScale) {
		// Same 50^x mapping as the relative setter, passed on as an absolute scale.
		float newScale = Mathf.Exp( newLogScale * Mathf.Log(50f) ); // logscale goes from 1 to 50
		simulationTransformManager.SetBelleIIScaleAbsolute( newScale );
		bModelTransformInfoChanged = true;
	}

	/// <summary>
	/// The delta goes to the manager unchanged, without the logarithmic mapping above.
	/// </summary>
	public void ModifyBelleIIScaleAbsolute(float delta) {
		simulationTransformManager.ModifyBelleIIScaleAbsolute(delta);
		bModelTransformInfoChanged = true;
	}

	// --

	public void InitializeBelleIIModelInterfaces() {
		// Only raises the flag; the section lists are built in the next Update.
		bModelSectionsInfoChanged = true;
	}

	public void ToggleBelleIIModelSection(UnityEngine.UI.Toggle inToggle) {
		// The section name comes from the toggle's parent GameObject, so that parent must be named
		// exactly as the model section.
		ToggleBelleIIModelSection(inToggle.transform.parent.gameObject.name, inToggle.isOn);
	}

	public void ToggleBelleIIModelSection(string modelName, bool bOnOff) {
		detectorModelManager.ToggleModel(modelName, bOnOff);
		bModelSectionsInfoChanged = true;
	}

	public void SetBelleIIModelSectionTransparency(UnityEngine.UI.Slider inSlider) {
		// As with the toggle, the slider's parent name selects the section.
		SetBelleIIModelSectionTransparency(inSlider.transform.parent.gameObject.name, inSlider.value);
	}

	public void SetBelleIIModelSectionTransparency(string modelName, float newTransparency) {
		detectorModelManager.SetModelTransparency(modelName, newTransparency);
		bModelSectionsInfoChanged = true;
	}

	// --

	public void SetParticleDisplayStateByType(string particleType, bool bStateOnOff) {
		// Ignored until an event is loaded; the name's position in typeByIndex is the index the
		// particle manager uses, and an unknown name yields -1, which is passed on as is.
		if (eventReady) {
			int particleIndex = eventManager.typeByIndex.IndexOf(particleType);
			particleSystemsManager.SetParticleDisplayStateByType(particleIndex, bStateOnOff);
		}
	}

	public void ShowDeadParticles(bool bOnOff) {
		particleSystemsManager.SetShowDeadParticles(bOnOff);
		// The dead-particle flag makes the menu re-read bShowDeadParticles on the next Update.
		bDeadParticleDisplayInfoChanged = true;
	}

	public void ToggleDeadParticles() {
		particleSystemsManager.ToggleDeadParticles();
		bDeadParticleDisplayInfoChanged = true;
	}

	public void UnfocusParticleChains() {
		// No flag is raised here, so the menu is not refreshed by this call.
		particleSystemsManager.UnfocusParticleChains();
	}

	public void SetParticleSize(float newSize) {
		particleSystemsManager.SetParticleSize(newSize);
	}

	public void SetParticleDetectorInteractionObjectsDisplayState(bool bNewState) {
		particleDetectorInteractionManager.SetDisplayState(bNewState);
		bParticleDetectorInteractionInfoChanged = true;
	}

	public void ToggleDetectorHits() {
		particleDetectorInteractionManager.ToggleDisplayState();
		bParticleDetectorInteractionInfoChanged = true;
	}

	public void SetPathLinesDisplayStateByType(string particleType, bool bStateOnOff) {
		if (eventReady) {
			// Uses the same type-to-index lookup and eventReady gate as the particle display
			// setter.
			int particleIndex = eventManager.typeByIndex.IndexOf(particleType);
			particlePathLinesManager.SetDisplayStateByType(particleIndex, bStateOnOff);
		}
	}

	// --

	public void SetTimeLoopOnOff(bool bOnOff) {
		// The loop flag is honoured only once eventReady is true, so loop changes made while
		// loading reach the menu via EventLoaded.
		timeManager.SetLoopStatus( bOnOff );
		bLoopChanged = true;
	}

	public void SetTimeLoopStartTime(float newVal) {
		timeManager.SetLoopStartTime(newVal);
		bLoopChanged = true;
	}

	public void SetTimeLoopEndTime(float newVal) {
		timeManager.SetLoopEndTime(newVal);
		bLoopChanged = true;
	}

	public void SetTimeLoopStartTimeToCurrentTime() {
		timeManager.SetLoopStartTimeToCurrentTime();
		bLoopChanged = true;
	}
	
	public void SetTimeLoopEndTimeToCurrentTime() {
		timeManager.SetLoopEndTimeToCurrentTime();
		bLoopChanged = true;
	}

	// --

	public void SetPlaybackSpeedLog(float newSpeed) {
		// Playback speed has no flag; the menu sees it through UpdateTimeInfo.
		timeManager.SetLogPlaybackSpeed(newSpeed);
	}

	public void SetPlaybackSpeedFine(float newSpeed) {
		timeManager.SetFinePlaybackSpeed(newSpeed);
	}

	public void ModifyFinePlaybackSpeed(float delta) {
		timeManager.ModifyFinePlaybackSpeed( delta );
	}

	// --

	public void SetCurrentTime(float newTime) {
		if( eventReady ) {
			// Setting the time is ignored until an event is loaded.
			timeManager.SetCurrentTime(newTime);
		}
	}

	public void ModifyCurrentTime(float delta) {
		// The delta is scaled by the current playback speed, e.g. 0.1 at speed 2 moves time by
		// 0.2; this call is not gated by eventReady.
		timeManager.ModifyCurrentTime( delta * timeManager.GetPlaybackSpeed() );
	}

	public void TogglePause() {
		timeManager.TogglePause();
	}

	public void LoadEvent(string eventLabel) {
		// An unknown label gives IndexOf -1 and nothing is loaded.
		int eventIndex = eventManager.eventLabels.IndexOf(eventLabel);
		if( eventIndex >= 0 ) {
			eventManager.LoadEvent(eventIndex);
		}
	}
	public void LoadEvent(int eventIndex) {
		// The index goes straight to the event manager without a range check here.
		eventManager.LoadEvent(eventIndex);
	}

	public void DeselectAllParticles() {
		particleSystemsManager.DeselectAllParticles();
	}

	public void SetEventLoopHandling(int optionNum) {
		// Option 0 turns looping off; any other value turns it on.
		timeManager.SetLoopStatus(optionNum != 0);
		bLoopChanged = true;
	}


	public void ToggleAudio() {
		// Flips the global audio pause shared by every AudioListener.
		AudioListener.pause = !AudioListener.pause;
	}

	public void SetAudioVolume(float val) {
		AudioListener.volume = val;
	}


	/* --------------------------------------------------------------------------------- *\
	| - Masters' Functions - Data Gatherers                                             -
	\* --------------------------------------------------------------------------------- */

	public void GatherEventInfo(ref string eventName) {
		// Reads the label at the current event index, so an event list must be loaded.
		eventName = eventManager.eventLabels[ eventManager.currentEventIndex ];
	}

	public void GatherSimulationTimeInfo(ref float startTime, ref float endTime, ref float currentTime, ref float finePlaybackSpeed, ref float logPlaybackSpeed, ref bool bPaused) {
		startTime = timeManager.GetStartTime();
		endTime = timeManager.GetEndTime();
		currentTime = timeManager.GetCurrentTime();
		finePlaybackSpeed = timeManager.GetFinePlaybackSpeed();
		logPlaybackSpeed = timeManager.GetLogPlaybackSpeed();
		bPaused = timeManager.GetPausedStatus();
	}

	public void GatherSimulationLoopInfo(ref bool bLoop, ref float startLoopTime, ref float endLoopTime) {
		bLoop = timeManager.GetLoopStatus();
		startLoopTime = timeManager.GetLoopStartTime();
		endLoopTime = timeManager.GetLoopEndTime();
	}

	public void GatherParticleTypeInfo(ref List<string> info) {
		info.Clear();
		// Lists one name per key in particleCountByType, mapped through typeByIndex, then sorts
		// them with the default string comparer.
		foreach( KeyValuePair<int, int> pair in eventManager.particleCountByType ) {
			info.Add( eventManager.typeByIndex[pair.Key] );
		}
		info.Sort();
	}

	public void GatherModelTransformInfo(ref Vector3 translation, ref float scale) {
		translation = belleIITransform.localPosition;
		scale = belleIITransform.localScale.x; // scale is uniform
	}

	public void GatherModelSectionsInfo(
		ref Dictionary<string, bool> activeSectionsOnOff,
		ref Dictionary<string, float> activeSectionsTransparency,
		ref Dictionary<string, bool> passiveSectionsOnOff,
		ref Dictionary<string, float> passiveSectionsTransparency
	) {
		// Wipe caches
		activeSectionsOnOff.Clear();
		activeSectionsTransparency.Clear();
		passiveSectionsOnOff.Clear();
		passiveSectionsTransparency.Clear();

		// Get Active Models Info
		foreach( Transform modelTransform in activeModelsParent.transform ) {
			// Dictionary.Add throws on a repeated key, so child names must be unique under each
			// parent; activeSelf is the child's own flag, not whether its parents are active.
			activeSectionsOnOff.Add(modelTransform.gameObject.name, modelTransform.gameObject.activeSelf);
			activeSectionsTransparency.Add(modelTransform.gameObject.name, detectorModelManager.GetTransparencyValueFromGameObjectsChildren(modelTransform.gameObject));
		}

		// Get Passive Models Info
		foreach( Transform modelTransform in passiveModelsParent.transform ) {
			passiveSectionsOnOff.Add(modelTransform.gameObject.name, modelTransform.gameObject.activeSelf);
			passiveSectionsTransparency.Add(modelTransform.gameObject.name, detectorModelManager.GetTransparencyValueFromGameObjectsChildren(modelTransform.gameObject));
		}
	}


	public void GatherParticleDetectorInteractionInfo(ref bool bDisplayStatus) {
		bDisplayStatus = particleDetectorInteractionManager.GetDisplayState();
	}

	private bool GatherDeadParticleDisplayInfo() {
		// Reads the manager's field directly rather than through a getter.
		return particleSystemsManager.bShowDeadParticles;
	}


	/* --------------------------------------------------------------------------------- *\
	| - Masters' Functions - Menu Updaters                                              -
	\* --------------------------------------------------------------------------------- */

	public void UpdateInterfacesWithAllInfo() {
		// Each flagged area is gathered and pushed at most once per frame, in this order.
		if (bEventLabelInfoChanged) {
			UpdateCurrentEventLabelInfo();
		}

		if (bModelTransformInfoChanged) {
			UpdateModelTransformInfo();
		}

		if (bModelSectionsInfoChanged) {
			UpdateModelSectionsInfo();
		}

		if (bParticleDetectorInteractionInfoChanged) {
			UpdateParticleDetectorInteractionInfo();
		}

		if (bDeadParticleDisplayInfoChanged) {
			UpdateDeadParticleDisplayInfo();
		}

		// Time and loop info need an event; while the menu is enabled, time is pushed every frame
		// even without a change.
		if( eventReady ) {
			// Time, playback and loop
			if( diegeticMenuManager.Enabled() ) {
				UpdateTimeInfo(); // gather info live when menu is enabled
			}

			if (bLoopChanged) {
				UpdateLoopInfo();
			}
		}
	}


	/* --------------------------------------------------------------------------------- *\
	| - Masters' Functions - Event Handlers                                             -
	\* --------------------------------------------------------------------------------- */

	private void EventListLoaded() {
		// Called when an event list is loaded, to prepare interfaces with file-specific preprogrammed content.
		UpdateEventLabelInfo();
	}

	/// <summary>
	/// Clearing eventReady stops time and loop refreshes and the per-type and SetCurrentTime calls
	/// until EventLoaded runs.
	/// </summary>
	private void EventLoading() {
		// Reset menu values that are irrelevant or not updated for ParticleMaster Events while loading
		eventReady = false;
	}

	private void EventLoaded() {
		// Called when an event is loaded, to prepare all interfaces with specific menu information for the currently configured event.

		// Update all interfaces
		UpdateCurrentEventLabelInfo();
		// These pushes run before eventReady is set, so the menu is filled without waiting for
		// Update.
		UpdateParticleTypeInfo();
		UpdateTimeInfo();
		UpdateLoopInfo();

		// Note that event is ready, use this flag to update things that should forever change when a new event is loaded.
		eventReady = true;
	}


	/* --------------------------------------------------------------------------------- *\
	| - WithInfo Functions - Mass Info Menu Updaters                                    -
	\* --------------------------------------------------------------------------------- */

	// *.WithInfo(...) : Update various interfaces with the relevant saved info, calling Gather if no info is provided. 

	public void UpdateTimeInfo() {
		// Called from Update, from EventLoaded and by the time manager's update event; the locals
		// are initialised because ref arguments must be assigned first.
		float startTime = 0f;
		float endTime = 0f;
		float currentTime = 0f;
		float finePlaybackSpeed = 0f;
		float logPlaybackSpeed = 0f;
		bool bPaused = false;

		GatherSimulationTimeInfo(ref startTime, ref endTime, ref currentTime, ref finePlaybackSpeed, ref logPlaybackSpeed, ref bPaused);

		diegeticMenuManager.UpdateTimeInfo(startTime, endTime, currentTime, finePlaybackSpeed, logPlaybackSpeed, bPaused);
	}

	private void UpdateLoopInfo() {
		// Resetting a flag.
		bLoopChanged = false;

		// Gather..
		bool bLooping = false;
		float startLoopTime = 0f;
		float endLoopTime = 0f;

		// The flag is cleared before gathering, so a loop change raised during the push is kept
		// for the next frame.
		GatherSimulationLoopInfo(ref bLooping, ref startLoopTime, ref endLoopTime);

		// Update..
		diegeticMenuManager.UpdateLoopInfo(bLooping, startLoopTime, endLoopTime);
	}

	/// <summary>
	/// GatherParticleTypeInfo clears and refills the particleTypes field in place, so the menu
	/// receives the same list object each time.
	/// </summary>
	private void UpdateParticleTypeInfo() {
		// Gather..
		GatherParticleTypeInfo(ref particleTypes);

		// Update..
		diegeticMenuManager.UpdateParticleTypeInfo(particleTypes);
	}
	
	public void UpdateParticleSelectionInfo(Dictionary<string, bool> particleSelectionOnOff) {
		/* This function has no variable or GatherInfo(...), since it is always called from outside the class with a local value anyway, and there is currently only one "gather" option. */
		diegeticMenuManager.UpdateParticleSelectionInfo(particleSelectionOnOff);
	}

	/// <summary>
	/// Pushed once per event list load from EventListLoaded, not on the per-frame flag path.
	/// </summary>
	private void UpdateEventLabelInfo() {
		// Update..
		diegeticMenuManager.UpdateEventLabelInfo( eventManager.eventLabels );
	}

	private void UpdateCurrentEventLabelInfo() {
		// Resetting a flag.
		bEventLabelInfoChanged = false;

		// Update..
		diegeticMenuManager.UpdateCurrentEventLabelInfo( eventManager.currentEventIndex );
	}

	private void UpdateModelTransformInfo() {
		// Resetting a flag.
		bModelTransformInfoChanged = false;

		// Gather..
		float newScale = 0f;
		// modelTranslation serves as a reusable output buffer for the gathered position.
		GatherModelTransformInfo(ref modelTranslation, ref newScale);

		// Update..
		diegeticMenuManager.UpdateModelTransformInfo(modelTranslation, newScale);
	}

	public void UpdateModelTransformInfo(Vector3 translation, float scale) {
		/* This function has no flag, since it is always called from the simulation transform class when the information updates */
		diegeticMenuManager.UpdateModelTransformInfo(translation, scale);
	}

	/// <summary>
	/// Gathers into the four field dictionaries and hands those same instances to the menu.
	/// </summary>
	private void UpdateModelSectionsInfo() {
		// Resetting a flag.
		bModelSectionsInfoChanged = false;

		// Gather..
		GatherModelSectionsInfo (ref activeSectionsOnOffByName, ref activeSectionsTransparencyByName, ref passiveSectionsOnOffByName, ref passiveSectionsTransparencyByName);

		// Update..
		diegeticMenuManager.UpdateModelSectionsInfo(activeSectionsOnOffByName, activeSectionsTransparencyByName, passiveSectionsOnOffByName, passiveSectionsTransparencyByName);
	}

	public void UpdateModelSectionsInfo(
		Dictionary<string, bool> activeSectionsOnOff, 
		Dictionary<string, float> activeSectionsTransparency, 
		Dictionary<string, bool> passiveSectionsOnOff, 
		Dictionary<string, float> passiveSectionsTransparency
	) {
		/* to allow the search buttons to force an update */
		diegeticMenuManager.UpdateModelSectionsInfo(activeSectionsOnOff, activeSectionsTransparency, passiveSectionsOnOff, passiveSectionsTransparency);
	}

	private void UpdateParticleDetectorInteractionInfo() {
		// Resetting a flag.
		bParticleDetectorInteractionInfoChanged = false;

		// Gather..
		bool bDisplayStatus = false;
		// Reads the current display state rather than trusting the value last set, so toggles are
		// reflected too.
		GatherParticleDetectorInteractionInfo(ref bDisplayStatus);

		// Update..
		diegeticMenuManager.UpdateParticleDetectorInteractionInfo(bDisplayStatus);
	}

	/// <summary>
	/// The dead-particle state shown is whatever the particle manager holds after the last change.
	/// </summary>
	private void UpdateDeadParticleDisplayInfo() {
		// Resetting a flag.
		bDeadParticleDisplayInfoChanged = false;

		// Gather..
		bool bShowDeadParticles = GatherDeadParticleDisplayInfo();

		// Update..
		diegeticMenuManager.UpdateDeadParticleDisplayInfo(bShowDeadParticles);
	}
}
