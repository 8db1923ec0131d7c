/*
 * Keeps the world-space menu canvas in step with the rest of the program and routes what the user
 * does in it. Other systems push state into it through the Update*Info methods, and UI callbacks
 * either forward choices to PlayerController and InterfaceManager or copy a master control's value
 * onto the toggles and sliders of a model section. Awake registers the instance and caches the
 * Canvas. Start then caches the camera, collects the section toggles and sliders once, and hides
 * the canvas. Those cached arrays are shared by the broadcast, name-lookup and preset methods.
 * Every menu switch, show or hide closes the events dropdown popup, and Update sets the popup's
 * scrollbar once each time it reopens.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class DiegeticMenuManager : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake with no check for an existing instance, so the last menu to wake is the
    /// one other code reaches.
    /// </summary>
    public static DiegeticMenuManager instance { get; private set; }

    public GameObject mainMenu;
    public GameObject transformMenu;
    public GameObject detectorMenu;
    public GameObject particleMenu;
    public GameObject studentNameEntryMenu;
    public GameObject studentControlMenu;

    public TextMeshProUGUI xTranslationDisplay;
    public TextMeshProUGUI yTranslationDisplay;
    public TextMeshProUGUI zTranslationDisplay;
    public Slider absoluteScaleSlider;
    public Slider relativeScaleSlider;
    public TextMeshProUGUI relativeScaleText;
    public TextMeshProUGUI absoluteScaleText;

    public GameObject activeModelUISection;
    public GameObject passiveModelUISection;
    public GameObject presetsModelUISection;
    public GameObject presetsLoadUISection;

    public Toggle detectorHitsToggle;
    public Toggle showHideDeadParticlesToggle;

    public Toggle eventCycleToggle;
    public Toggle eventLoopToggle;
    public Dropdown eventsList;
    public MenuParticleTypeSelectionScrollViewController particleSelectionScrollViewController;
    /// <summary>
    /// True once the scrollbar of the current popup has been handled, and reset when the popup is
    /// gone, so each opening is positioned exactly once.
    /// </summary>
    bool eventsListScrollbarPositioned = false;

    public Slider timelineSlider;
    public TextMeshProUGUI currentTimeText;
    public Slider timescaleFineSlider;
    public Slider timescaleLogSlider;
    public Toggle timePausedToggle;

    public Toggle loopToggle;
    public TextMeshProUGUI startLoopTimeText;
    public TextMeshProUGUI endLoopTimeText;

    public GameObject pointOfInterestTimelineMarkerPrefab;

    Transform mainCameraTransform;
    Canvas canvas;
    /// <summary>
    /// Written by HideMenu and read by ShowMenu; it stays at zero if ShowMenu runs before any
    /// HideMenu.
    /// </summary>
    Vector3 savedCanvasPosition = Vector3.zero;

    /// <summary>
    /// Local x positions that time 0 and timelineSlider.maxValue are mapped onto when placing
    /// point-of-interest markers.
    /// </summary>
    float timelineSliderLeftmostXPositionValue = -288;
    float timelineSliderRightmostXPositionValue = 299;
    List<GameObject> timelinePointsOfInterest = new List<GameObject>();

    TimeManager timeManager;

    /// <summary>
    /// Filled once in Start. Array indices are what presets store, so the child order must not
    /// change between StorePreset and LoadPreset. GetComponentsInChildren is called without
    /// includeInactive, so only controls active at Start are collected.
    /// </summary>
    Toggle[] activeModelUISectionToggleComponentsInChildren;
    Slider[] activeModelUISectionSliderComponentsInChildren;
    Toggle[] passiveModelUISectionToggleComponentsInChildren;
    Slider[] passiveModelUISectionSliderComponentsInChildren;

    /// <summary>
    /// Two slots addressed by 1-based numbers; StorePreset and LoadPreset subtract one, so only 1
    /// and 2 are valid.
    /// </summary>
    readonly ModelPresetDataStructure[] modelPresets = new ModelPresetDataStructure[2];

    void Awake()
    {
        // Runs before any Start, so other components can reach the instance in their own Start.
        instance = this;
        canvas = GetComponent<Canvas>();
    }

    void Start()
    {
        mainCameraTransform = Camera.main.transform;
        GatherChildUIComponents();
        // The menu begins hidden; ToggleMenu or ShowMenu reveals it.
        canvas.enabled = false;
        timeManager = TimeManager.instance;
    }

    void Update()
    {
        if (particleMenu.activeSelf) // Cannot access dropdown buttons & lists if inactive
        {
            // Unity's Dropdown creates this child only while its popup is open, and Update polls
            // for it each frame.
            Transform eventsListDropdownList = eventsList.transform.Find("Dropdown List");

            if (eventsListDropdownList != null) // If list is loaded
            {
                if (!eventsListScrollbarPositioned) // If scrollbar hasn't been arranged
                {
                    if (eventsListDropdownList.childCount == 2) // If scrollbar is loaded
                    {
                        Transform scrollbar = eventsListDropdownList.GetChild(1);
                        if (scrollbar != null)
                        {
                            // Puts the current option in view: with 5 options and value 0 the
                            // result is 1 - 0/4.001 = 1 (top), and with value 4 it is about
                            // 0.00025 (bottom). Subtracting 0.999 instead of 1 keeps the divisor
                            // non-zero when there is one option: 1 - 0/0.001 = 1.
                            scrollbar.GetComponent<Scrollbar>().value =
                                1 - eventsList.value / (eventsList.options.Count - 0.999f); // Set value of scrollbar to the current option
                        }
                    }

                    // Set even when the scrollbar child was not there yet, so positioning is tried
                    // only on the first frame the popup exists.
                    eventsListScrollbarPositioned = true;
                }
            }
            else
            {
                // Popup closed, so the next opening is positioned again.
                eventsListScrollbarPositioned = false;
            }
        }
    }

    void GatherChildUIComponents()
    {
        activeModelUISectionToggleComponentsInChildren = activeModelUISection.transform.GetComponentsInChildren<Toggle>();
        activeModelUISectionSliderComponentsInChildren = activeModelUISection.transform.GetComponentsInChildren<Slider>();
        passiveModelUISectionToggleComponentsInChildren = passiveModelUISection.transform.GetComponentsInChildren<Toggle>();
        passiveModelUISectionSliderComponentsInChildren = passiveModelUISection.transform.GetComponentsInChildren<Slider>();
    }

    /// <summary>
    /// Each known name activates one of the six menus and deactivates the other five. An unknown
    /// name changes no menu, but the dropdown popup is still closed.
    /// </summary>
    public void SetMenuDisplayed(string menuToDisplay)
    {
        DestroyEventsDropdownList();

        switch (menuToDisplay)
        {
            case "MainMenu":
                mainMenu.SetActive(true);
                transformMenu.SetActive(false);
                detectorMenu.SetActive(false);
                particleMenu.SetActive(false);
                studentNameEntryMenu.SetActive(false);
                studentControlMenu.SetActive(false);
                break;
            case "TransformMenu":
                mainMenu.SetActive(false);
                transformMenu.SetActive(true);
                detectorMenu.SetActive(false);
                particleMenu.SetActive(false);
                studentNameEntryMenu.SetActive(false);
                studentControlMenu.SetActive(false);
                break;
            case "DetectorMenu":
                mainMenu.SetActive(false);
                transformMenu.SetActive(false);
                detectorMenu.SetActive(true);
                particleMenu.SetActive(false);
                studentNameEntryMenu.SetActive(false);
                studentControlMenu.SetActive(false);
                break;
            case "ParticleMenu":
                mainMenu.SetActive(false);
                transformMenu.SetActive(false);
                detectorMenu.SetActive(false);
                particleMenu.SetActive(true);
                studentNameEntryMenu.SetActive(false);
                studentControlMenu.SetActive(false);
                break;
            case "StudentNameEntryMenu":
                mainMenu.SetActive(false);
                transformMenu.SetActive(false);
                detectorMenu.SetActive(false);
                particleMenu.SetActive(false);
                studentNameEntryMenu.SetActive(true);
                studentControlMenu.SetActive(false);
                break;
            case "StudentControlMenu":
                mainMenu.SetActive(false);
                transformMenu.SetActive(false);
                detectorMenu.SetActive(false);
                particleMenu.SetActive(false);
                studentNameEntryMenu.SetActive(false);
                studentControlMenu.SetActive(true);
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Compares case-sensitively, unlike the name checks below. Any other string leaves all three
    /// sections as they were.
    /// </summary>
    public void SetModelMenuSubmenuDisplayed(string submenuToDisplay)
    {
        if (submenuToDisplay.Equals("active"))
        {
            activeModelUISection.SetActive(true);
            passiveModelUISection.SetActive(false);
            presetsModelUISection.SetActive(false);
        }

        if (submenuToDisplay.Equals("passive"))
        {
            activeModelUISection.SetActive(false);
            passiveModelUISection.SetActive(true);
            presetsModelUISection.SetActive(false);
        }

        if (submenuToDisplay.Equals("presets"))
        {
            activeModelUISection.SetActive(false);
            passiveModelUISection.SetActive(false);
            presetsModelUISection.SetActive(true);
        }
    }

    /// <summary>
    /// Forwards the toggle's current state to PlayerController.
    /// </summary>
    public void SetZoomHotkeysEnabled(Toggle zoomToggle)
    {
        PlayerController.instance.SetZoomHotkeysEnabled(zoomToggle.isOn);
    }

    /// <summary>
    /// Copies a master toggle's state to every collected toggle of the section its name selects,
    /// ignoring case. Other names do nothing. Setting isOn fires each child toggle's
    /// onValueChanged.
    /// </summary>
    public void ToggleBelleIIModelSection(Toggle inToggle)
    {
        string name = inToggle.gameObject.name;

        if (name.Equals("Toggle_ActiveModel", StringComparison.OrdinalIgnoreCase))
        {
            for (int i = 0; i < activeModelUISectionToggleComponentsInChildren.Length; ++i)
                activeModelUISectionToggleComponentsInChildren[i].isOn = inToggle.isOn;
        }
        else if (name.Equals("Toggle_PassiveModel", StringComparison.OrdinalIgnoreCase))
        {
            for (int i = 0; i < passiveModelUISectionToggleComponentsInChildren.Length; ++i)
                passiveModelUISectionToggleComponentsInChildren[i].isOn = inToggle.isOn;
        }
    }

    /// <summary>
    /// Same broadcast as the master toggles, but copies a master slider's value to every collected
    /// slider of the section.
    /// </summary>
    public void SetModelSectionTransparency(Slider inSlider)
    {
        string name = inSlider.gameObject.name;

        if (name.Equals("Slider_ActiveModel", StringComparison.OrdinalIgnoreCase))
        {
            for (int i = 0; i < activeModelUISectionSliderComponentsInChildren.Length; ++i)
                activeModelUISectionSliderComponentsInChildren[i].value = inSlider.value;
        }
        else if (name.Equals("Slider_PassiveModel", StringComparison.OrdinalIgnoreCase))
        {
            for (int i = 0; i < passiveModelUISectionSliderComponentsInChildren.Length; ++i)
                passiveModelUISectionSliderComponentsInChildren[i].value = inSlider.value;
        }
    }

    /// <summary>
    /// Turns on only toggles whose parent has the same name as the button's parent, compared
    /// without case, and turns off every other toggle in both sections. A button under an object
    /// named X leaves on only the toggles under objects named X.
    /// </summary>
    public void HideAllButThisModel(Button inButton)
    {
        string parentName = inButton.transform.parent.gameObject.name;

        foreach (Toggle tgl in activeModelUISectionToggleComponentsInChildren)
            tgl.isOn = tgl.transform.parent.gameObject.name.Equals(parentName, StringComparison.OrdinalIgnoreCase);

        foreach (Toggle tgl in passiveModelUISectionToggleComponentsInChildren)
            tgl.isOn = tgl.transform.parent.gameObject.name.Equals(parentName, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Skipped while the canvas is hidden, so the timeline shows stale values until the next call
    /// after it is shown. The time text comes from TimeManager, not from currentTime.
    /// </summary>
    public void UpdateTimeInfo(float startTime, float endTime, float currentTime, float finePlaybackSpeed, float logPlaybackSpeed, bool bPaused)
    {
        if (canvas.enabled)
        {
            timelineSlider.SetRange(startTime, endTime);
            timelineSlider.SetValue(currentTime);
            currentTimeText.text = timeManager.GetCurrentTimeString();
            timescaleFineSlider.SetValue(finePlaybackSpeed);
            timescaleLogSlider.SetValue(logPlaybackSpeed);
            timePausedToggle.SetValue(bPaused);
        }
    }

    /// <summary>
    /// The cycle and loop toggles are always set opposite to each other. The format has positive,
    /// negative and zero sections: 12.5 gives "12.5", 0 gives "0", and 0.25 gives ".25" because #
    /// drops the leading zero.
    /// </summary>
    public void UpdateLoopInfo(bool bLoop, float startLoopTime, float endLoopTime)
    {
        loopToggle.SetValue(bLoop);
        eventCycleToggle.SetValue(!bLoop);
        eventLoopToggle.SetValue(bLoop);
        startLoopTimeText.text = String.Format("{0:###.###;-###.###;0}", startLoopTime);
        endLoopTimeText.text = String.Format("{0:###.###;-###.###;0}", endLoopTime);
    }

    public void UpdateParticleTypeInfo(List<string> particleTypes)
    {
        particleSelectionScrollViewController.SetParticleTypesList(particleTypes);
    }

    public void UpdateParticleSelectionInfo(Dictionary<string, bool> particleSelectionOnOffByName)
    {
        particleSelectionScrollViewController.UpdateParticleSelections(particleSelectionOnOffByName);
    }

    public void UpdateParticleDetectorInteractionInfo(bool bDisplayStatus)
    {
        detectorHitsToggle.isOn = bDisplayStatus;
    }

    public void UpdateDeadParticleDisplayInfo(bool bDisplayStatus)
    {
        showHideDeadParticlesToggle.isOn = bDisplayStatus;
    }

    /// <summary>
    /// eventLabels must hold at least one label, since options[0] is read to set the caption.
    /// </summary>
    public void UpdateEventLabelInfo(List<string> eventLabels)
    {
        eventsList.ClearOptions();
        eventsList.AddOptions(eventLabels);
        eventsList.value = 0; // Set to first option
        eventsList.captionText.text = eventsList.options[0].text;
    }

    /// <summary>
    /// currentEventIndex must lie inside the current options list.
    /// </summary>
    public void UpdateCurrentEventLabelInfo(int currentEventIndex)
    {
        eventsList.SetValue(currentEventIndex);
        eventsList.captionText.text = eventsList.options[currentEventIndex].text;
    }

    public void UpdateModelTransformInfo(Vector3 translation, float scale)
    {
        xTranslationDisplay.text = translation.x.ToString();
        yTranslationDisplay.text = translation.y.ToString();
        zTranslationDisplay.text = translation.z.ToString();

        // Log base 50 of the scale: 50 gives 1, 1 gives 0, 0.02 gives -1. Both sliders show the
        // same value. "##.###" turns 0.5 into ".5".
        float logScale = Mathf.Log(scale) / Mathf.Log(50f);
        absoluteScaleSlider.SetValue(logScale);
        relativeScaleSlider.SetValue(logScale);
        absoluteScaleText.text = String.Format("{0:##.###}", scale);
        relativeScaleText.text = String.Format("{0:##.###}", scale);
    }

    /// <summary>
    /// Keys are matched against the names of the controls' parent objects. Transparencies are
    /// applied after on/off states, so a transparency of 0 switches a section off even if its
    /// on/off entry said on.
    /// </summary>
    public void UpdateModelSectionsInfo(Dictionary<string, bool> activeSectionsOnOffByName,
                                  Dictionary<string, float> activeSectionsTransparencyByName,
                                  Dictionary<string, bool> passiveSectionsOnOffByName,
                                  Dictionary<string, float> passiveSectionsTransparencyByName)
    {
        foreach (KeyValuePair<string, bool> item in activeSectionsOnOffByName)
            SetModelToggleIsOn(item.Key, item.Value);

        foreach (KeyValuePair<string, float> item in activeSectionsTransparencyByName)
            SetModelTransparencySlider(item.Key, item.Value);

        foreach (KeyValuePair<string, bool> item in passiveSectionsOnOffByName)
            SetModelToggleIsOn(item.Key, item.Value);

        foreach (KeyValuePair<string, float> item in passiveSectionsTransparencyByName)
            SetModelTransparencySlider(item.Key, item.Value);
    }

    /// <summary>
    /// Markers are named with a prefix and found again by that name, so a label already on the
    /// timeline adds nothing. Markers are parented to the timeline slider so they sit on it.
    /// </summary>
    void AddPointOfInterest(string label, float time, Vector3 position)
    {
        label = "PointOfInterest_" + label;
        bool pointAlreadyInList = false;
        foreach (GameObject point in timelinePointsOfInterest)
        {
            if (point.name == label)
            {
                pointAlreadyInList = true;
            }
        }

        if (!pointAlreadyInList)
        {
            GameObject newMarker = Instantiate(pointOfInterestTimelineMarkerPrefab, timelineSlider.transform);
            newMarker.transform.localRotation = new Quaternion(0, 0, 0, 0);
            newMarker.transform.localScale = new Vector3(1, 1, 1);
            newMarker.transform.localPosition = new Vector3(0, 14, 0);
            newMarker.name = label;
            // Passes the event time, the slider's range from 0 to maxValue and the two x limits to
            // Utility.Map to get the marker's x position.
            float viewablePosition = Utility.Map(time,
                                                 0,
                                                 timelineSlider.maxValue,
                                                 timelineSliderLeftmostXPositionValue,
                                                 timelineSliderRightmostXPositionValue);
            newMarker.transform.localPosition = new Vector3(viewablePosition,
                                                            transform.localPosition.y,
                                                            transform.localPosition.z);
            timelinePointsOfInterest.Add(newMarker);
        }
    }

    /// <summary>
    /// Searches the active section before the passive one, matching the parent name without case,
    /// and stops at the first match. A name with no match changes nothing.
    /// </summary>
    void SetModelToggleIsOn(string objectName, bool isOn)
    {
        for (int i = 0; i < activeModelUISectionToggleComponentsInChildren.Length; ++i)
        {
            if (objectName.Equals(activeModelUISectionToggleComponentsInChildren[i].transform.parent.gameObject.name, StringComparison.OrdinalIgnoreCase))
            {
                activeModelUISectionToggleComponentsInChildren[i].isOn = isOn;
                return;
            }
        }
        for (int i = 0; i < passiveModelUISectionToggleComponentsInChildren.Length; ++i)
        {
            if (objectName.Equals(passiveModelUISectionToggleComponentsInChildren[i].transform.parent.gameObject.name, StringComparison.OrdinalIgnoreCase))
            {
                passiveModelUISectionToggleComponentsInChildren[i].isOn = isOn;
                return;
            }
        }
    }

    /// <summary>
    /// Same lookup as SetModelToggleIsOn, but for sliders. A value of exactly 0 also switches the
    /// matching toggle off, through a fresh name lookup.
    /// </summary>
    void SetModelTransparencySlider(string objectName, float val)
    {
        for (int i = 0; i < activeModelUISectionSliderComponentsInChildren.Length; ++i)
        {
            if (objectName.Equals(activeModelUISectionSliderComponentsInChildren[i].transform.parent.gameObject.name, StringComparison.OrdinalIgnoreCase))
            {
                activeModelUISectionSliderComponentsInChildren[i].SetValue(val);
                if (val == 0)
                    SetModelToggleIsOn(objectName, false);
                return;
            }
        }
        for (int i = 0; i < passiveModelUISectionSliderComponentsInChildren.Length; ++i)
        {
            if (objectName.Equals(passiveModelUISectionSliderComponentsInChildren[i].transform.parent.gameObject.name, StringComparison.OrdinalIgnoreCase))
            {
                passiveModelUISectionSliderComponentsInChildren[i].SetValue(val);
                if (val == 0)
                    SetModelToggleIsOn(objectName, false);
                return;
            }
        }
    }

    /// <summary>
    /// presetNum is 1-based: 1 becomes index 0 and 2 becomes index 1, and other numbers throw. A
    /// slot's structure is created the first time it is stored and reused afterwards.
    /// </summary>
    public void StorePreset(int presetNum)
    {
        presetNum -= 1;

        if (!modelPresets[presetNum])
        {
            modelPresets[presetNum] = new ModelPresetDataStructure();
        }

        // Values are stored by position in the cached arrays, so LoadPreset restores them to the
        // controls at the same positions.
        for (int i = 0; i < activeModelUISectionToggleComponentsInChildren.Length; ++i)
        {
            modelPresets[presetNum].activeToggles[i] = activeModelUISectionToggleComponentsInChildren[i].isOn;
        }

        for (int i = 0; i < passiveModelUISectionToggleComponentsInChildren.Length; ++i)
        {
            modelPresets[presetNum].passiveToggles[i] = passiveModelUISectionToggleComponentsInChildren[i].isOn;
        }

        for (int i = 0; i < activeModelUISectionSliderComponentsInChildren.Length; ++i)
        {
            modelPresets[presetNum].activeOpacities[i] = activeModelUISectionSliderComponentsInChildren[i].value;
        }

        for (int i = 0; i < passiveModelUISectionSliderComponentsInChildren.Length; ++i)
        {
            modelPresets[presetNum].passiveOpacities[i] = passiveModelUISectionSliderComponentsInChildren[i].value;
        }

        // Marks the stored slot: any Text in the load section whose text parses to this 1-based
        // number, such as "2" for preset 2, has its parent Image turned yellow.
        Text[] textChildren = presetsLoadUISection.transform.GetComponentsInChildren<Text>();

        for (int i = 0; i < textChildren.Length; ++i)
        {
            if (int.TryParse(textChildren[i].text, out int preset)
                && preset - 1 == presetNum)
            {
                textChildren[i].transform.parent.gameObject.GetComponent<Image>().color = new Color(1f, 1f, 0f);
            }
        }
    }

    /// <summary>
    /// Same 1-based numbering as StorePreset. An empty slot is ignored.
    /// </summary>
    public void LoadPreset(int presetNum)
    {
        presetNum -= 1;

        if (modelPresets[presetNum] is null)
        {
            return;
        }

        // Setting isOn and value fires each control's change callbacks, so the model is updated as
        // if the user had changed each control.
        for (int i = 0; i < activeModelUISectionToggleComponentsInChildren.Length; ++i)
        {
            activeModelUISectionToggleComponentsInChildren[i].isOn = modelPresets[presetNum].activeToggles[i];
        }

        for (int i = 0; i < passiveModelUISectionToggleComponentsInChildren.Length; ++i)
        {
            passiveModelUISectionToggleComponentsInChildren[i].isOn = modelPresets[presetNum].passiveToggles[i];
        }

        for (int i = 0; i < activeModelUISectionSliderComponentsInChildren.Length; ++i)
        {
            activeModelUISectionSliderComponentsInChildren[i].value = modelPresets[presetNum].activeOpacities[i];
        }

        for (int i = 0; i < passiveModelUISectionSliderComponentsInChildren.Length; ++i)
        {
            passiveModelUISectionSliderComponentsInChildren[i].value = modelPresets[presetNum].passiveOpacities[i];
        }
    }

    /// <summary>
    /// Only asks InterfaceManager to load the selected index when that option's label is not empty.
    /// </summary>
    public void LoadEvent()
    {
        if (eventsList.options[eventsList.value].text.Length > 0)
        {
            InterfaceManager.instance.LoadEvent(eventsList.value);
        }
    }

    /// <summary>
    /// Parents the menu to the camera 0.25 units ahead in camera space, so it then moves with the
    /// view.
    /// </summary>
    public void AttachToCamera()
    {
        transform.SetParent(mainCameraTransform);
        transform.localPosition = Vector3.forward * 0.25f;
        // Rotation is set in prefab
    }

    /// <summary>
    /// When shown, the menu is placed 1 unit ahead of the camera facing the same way. When hidden,
    /// it keeps its position.
    /// </summary>
    public void ToggleMenu()
    {
        canvas.enabled = !canvas.enabled;
        if (canvas.enabled)
        {
            transform.position = mainCameraTransform.position + mainCameraTransform.forward * 1.0f;
            transform.rotation = mainCameraTransform.rotation;
        }
        DestroyEventsDropdownList();
    }

    /// <summary>
    /// Saves the position so ShowMenu can put the menu back where it was.
    /// </summary>
    public void HideMenu()
    {
        savedCanvasPosition = transform.position;
        canvas.enabled = false;
        DestroyEventsDropdownList();
    }

    public void ShowMenu()
    {
        transform.position = savedCanvasPosition;
        canvas.enabled = true;
        DestroyEventsDropdownList();
    }

    public bool Enabled()
    {
        return canvas.enabled;
    }

    public void SelectedExit()
    {
        PlayerController.instance.ConfirmQuit();
    }

    public void ResetOrientation()
    {
        PlayerController.instance.ResetOrientation();
    }

    /// <summary>
    /// Destroying the popup object closes it; Update then sees no list and resets
    /// eventsListScrollbarPositioned.
    /// </summary>
    void DestroyEventsDropdownList()
    {
        Transform eventsListDropdownList = eventsList.transform.Find("Dropdown List");

        if (eventsListDropdownList != null) // If list is loaded
        {
            Destroy(eventsListDropdownList.gameObject);
        }
    }
}
