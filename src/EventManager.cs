/*
 * Loads a list of simulated particle events, reads one event's comma-separated step records as raw
 * bytes, and parses them into pooled particle and measurement lists that other components read to
 * animate the event. Start loads two asset bundles and runs ReadListOfEventFiles, which fills the
 * parallel per-event lists and then calls LoadEvent for event 0. ReadEvent and ParseEvent run as
 * coroutines and hand data over through eventContents and eventContentsLength: ParseEvent waits
 * while the length is zero and sets it back to zero when it finishes. Update then moves a parsed
 * event to Animating and raises OnEventLoaded. PreloadNextEvent only reads the next event, and
 * LoadNextEvent parses whatever has been read, so reading can run ahead of parsing.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using System.Text;
using AssetBundles;

/// <summary>
/// Singleton component that owns the event list, the raw bytes of the current event and all parsed
/// particle state.
/// </summary>
public class EventManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so the most recently awakened instance is the one returned.
    /// </summary>
    public static EventManager instance { get; private set; }

    public delegate void EventListLoadedHandler();
    /// <summary>
    /// Raised once the per-event label lists are filled, either from an events list file or from
    /// the embedded title sprites.
    /// </summary>
    public event EventListLoadedHandler OnEventListLoaded;

    public delegate void EventParsingHandler();
    /// <summary>
    /// Raised at the start of ParseEvent, as soon as read bytes are available and before any state
    /// is cleared.
    /// </summary>
    public event EventParsingHandler OnEventParsing;

    public delegate void EventLoadedHandler();
    /// <summary>
    /// Raised by Update when a Parsed event is moved to Animating and its title image has been
    /// picked.
    /// </summary>
    public event EventLoadedHandler OnEventLoaded;

    /// <summary>
    /// Handles kept so LoadEvent can stop a read or parse that is still running; the matching flags
    /// are set at the start and cleared at the end of each coroutine.
    /// </summary>
    private Coroutine readCoroutine;
    private Coroutine parseCoroutine;
    private bool readCoroutineActive;
    private bool parseCoroutineActive;
    [HideInInspector]
    public Sprite eventTitleImage;
    public Sprite defaultEventTitleImage;
    /// <summary>
    /// Overwritten in Start with a file URL for an "events" folder next to the data folder, and
    /// replaced by a remote base URL if one is found and its list downloads.
    /// </summary>
    public string eventsURL;

    [HideInInspector]
    public List<string> eventLabels = new List<string>();
    private List<int> eventTitleImageIndices = new List<int>();
    /// <summary>
    /// When built from a list file, entry 0 is the default image, and any event whose image fails
    /// to load points at index 0.
    /// </summary>
    private List<Sprite> eventTitleImages = new List<Sprite>();

    private List<string> eventCSVFilenames = new List<string>();
    private List<string> eventROOTFilenames = new List<string>();

    /// <summary>
    /// Filled by ImageDownloadHandler and then decoded with Texture2D.LoadImage.
    /// </summary>
    private byte[] rawImageBuffer = new byte[Const.ImageSize];
    /// <summary>
    /// Resized to each decoded texture before Sprite.Create, so the sprite covers the whole
    /// texture; the pivot is its centre.
    /// </summary>
    private Rect rect = new Rect(0, 0, 1, 1);
    private Vector2 pivot = Vector2.one * 0.5f;

    private ParticleComparer particleComparer;
    /// <summary>
    /// Raw bytes of the event being read or parsed; eventContentsLength being nonzero is the signal
    /// that a read has finished.
    /// </summary>
    private List<byte> eventContents;
    private int eventContentsLength;

    // These are the offsets for different fields in a line read from the file
    private const int TRACKID = 0;
    /// <summary>
    /// Column ordinals of a step line; field c lies between byte positions columnIndex[c] + 1 and
    /// columnIndex[c + 1].
    /// </summary>
    private const int PARENT_TRACKID = 1;
    private const int PARTICLETYPE = 2;
    private const int MASS = 3;
    private const int CHARGE = 4;
    private const int STEP_NUMBER = 5;
    private const int STATUS = 6;
    private const int VOLUME_NAME = 7;
    private const int DETECTOR_NAME = 8;
    private const int MATERIAL_NAME = 9;
    private const int IS_FIRST_STEP_IN_VOLUME = 10;
    private const int IS_LAST_STEP_IN_VOLUME = 11;
    private const int ENERGY_DEPOSIT = 12;
    private const int PROCESS_TYPE = 13;
    private const int PROCESS_NAME = 14;
    private const int PREPOINT_X = 15;
    private const int PREPOINT_Y = 16;
    private const int PREPOINT_Z = 17;
    private const int PREPOINT_TIME = 18;
    private const int PREPOINT_MOMENTUM_X = 19;
    private const int PREPOINT_MOMENTUM_Y = 20;
    private const int PREPOINT_MOMENTUM_Z = 21;
    private const int PREPOINT_ENERGY = 22;

    private const int POSTPOINT_X = 23;
    private const int POSTPOINT_Y = 24;
    private const int POSTPOINT_Z = 25;
    private const int POSTPOINT_TIME = 26;
    private const int POSTPOINT_MOMENTUM_X = 27;
    private const int POSTPOINT_MOMENTUM_Y = 28;
    private const int POSTPOINT_MOMENTUM_Z = 29;
    private const int POSTPOINT_ENERGY = 30;
    /// <summary>
    /// NCOLUMNS fields per line; columnIndex has one extra slot so the last field's end is the end
    /// of the line.
    /// </summary>
    private const int NCOLUMNS = 31;

    /// <summary>
    /// Compared with the kinetic energy at a track's first point to set
    /// kineticEnergyAboveThreshold.
    /// </summary>
    private const float kineticEnergyThreshold = 0.05f;

    /// <summary>
    /// columnIndex[0] holds the LF before the line, columnIndex[1..30] the comma positions, and
    /// columnIndex[31] the line end.
    /// </summary>
    private int[] columnIndex = new int[NCOLUMNS + 1];

    /// <summary>
    /// Bytes of the most recently parsed particle type name, so a run of tracks of the same type
    /// skips the string and dictionary work.
    /// </summary>
    private byte[] currentParticleType = new byte[mutableStringCapacity];
    private const int mutableStringCapacity = 20;
    /// <summary>
    /// Reusable builder capped at mutableStringCapacity characters; every string field read from
    /// the buffer is truncated to that length.
    /// </summary>
    private StringBuilder mutableString;
    private int currentParticleTypeLength;
    private int currentParticleTypeIndex;
    /// <summary>
    /// ASCII byte values compared directly against the raw buffer, which is never decoded as text.
    /// </summary>
    private const byte SPACE = 32;
    private const byte PLUS = 43;
    private const byte MINUS = 45;
    private const byte PERIOD = 46;
    private const byte COMMA = 44;
    private const byte LOWER_E = 101;
    private const byte UPPER_E = 69;
    private const byte ZERO = 48;
    private const byte ONE = 49;
    private const byte NINE = 57;
    private const byte TAB = 9;
    private const byte LF = 10;
    private const byte CR = 13;

    /// <summary>
    /// Each loaded flag is set when its loading coroutine finishes; AssetBundlesLoaded requires
    /// both.
    /// </summary>
    private AssetBundle eventDataBundle;
    private AssetBundle eventTitlesBundle;
    private List<Sprite> bundleEventTitleImages = new List<Sprite>();
    private bool eventDataBundleLoaded;
    private bool eventTitlesBundleLoaded;

    private enum EventLoadingMethod
    {
        ReadEventsForEventCSV,
        UseInternalEvents
    }

    /// <summary>
    /// Starts as ReadEventsForEventCSV (the first enum value) and switches to UseInternalEvents for
    /// good once a list or event download fails.
    /// </summary>
    private EventLoadingMethod eventLoadingMethod;

    [HideInInspector]
    public EventState eventState;
    /// <summary>
    /// Stays -1 until ReadListOfEventFiles sets it to 0; ReadEvent sets it only after the bytes
    /// have been read.
    /// </summary>
    [HideInInspector]
    public int currentEventIndex = -1;
    [HideInInspector]
    public float earliestTime;
    [HideInInspector]
    public float latestTime;
    /// <summary>
    /// Number of pool entries filled by the current parse; the pools themselves keep their length
    /// and are reused.
    /// </summary>
    private int nMeasurementsInUse;
    [HideInInspector]
    public int nParticlesInUse;

    [HideInInspector]
    public List<string> typeByIndex = new List<string>(Const.Types);
    private Dictionary<string, int> indexByType = new Dictionary<string, int>(Const.Types);
    [HideInInspector]
    public List<float> massByIndex = new List<float>(Const.Types);
    [HideInInspector]
    public List<float> chargeByIndex = new List<float>(Const.Types);
    [HideInInspector]
    public List<bool> isOpticalPhotonByIndex = new List<bool>(Const.Types);
    [HideInInspector]
    public List<Color32> spriteColorByIndex = new List<Color32>(Const.Types);

    [HideInInspector]
    public List<ParticleDataMeasurement> particleMeasurements = new List<ParticleDataMeasurement>(Const.Measurements);
    [HideInInspector]
    public List<float> particleTimeStamps = new List<float>(Const.Measurements);
    [HideInInspector]
    public List<ParticleData> particles = new List<ParticleData>(Const.TrackIDs);

    [HideInInspector]
    public Dictionary<int, int> particleCountByType = new Dictionary<int, int>(Const.Types);
    [HideInInspector]
    public Dictionary<int, int> particleFirstIndexByType = new Dictionary<int, int>(Const.Types);
    [HideInInspector]
    public Dictionary<int, int> measurementsByType = new Dictionary<int, int>(Const.Types);

    /// <summary>
    /// Keys are names right-padded with spaces to mutableStringCapacity characters so they match
    /// the strings built by GetStringIndex; values are positions in volumeByIndex.
    /// </summary>
    private Dictionary<string, int> indexByVolume = new Dictionary<string, int>(10);
    [HideInInspector]
    public List<string> volumeByIndex = new List<string>(10);
    [HideInInspector]
    public Dictionary<string, int> indexByDetector = new Dictionary<string, int>(10);
    [HideInInspector]
    public List<string> detectorByIndex = new List<string>(10);

    /// <summary>
    /// Splits downloaded list text on CRLF or LF; empty entries are dropped.
    /// </summary>
    private string[] delimiters = { "\r\n", "\n" };
    /// <summary>
    /// Shared by the event and image download handlers, which run one at a time.
    /// </summary>
    private byte[] downloadBuffer = new byte[Const.BufferSize];

    private TimeManager timeManager;
    private ParticleConstantsManager particleConstantsManager;

    /// <summary>
    /// Latches true once the detector intro reports it has finished; until then Update does nothing
    /// else.
    /// </summary>
    private bool initializationDone;

    private void Awake()
    {
        instance = this;

        // Fills the pools up to their initial capacity so that parsing can index slots directly
        // instead of adding.
        CreateParticles();
        CreateParticleMeasurements();

        // Filled with 20 spaces; Length is reset before each use.
        mutableString = new StringBuilder(mutableStringCapacity, mutableStringCapacity);
        mutableString.Append(' ', mutableStringCapacity);

        // Produces the format "{0,-20}", which left-aligns a name in 20 characters, so "PXD"
        // becomes "PXD" followed by 17 spaces.
        string dictionaryStringKeyFormat = string.Format("{{0,-{0}}}", mutableStringCapacity);

        volumeByIndex.Add("TOP.moduleSensitive");
        // The current Count is the index of the name just added, keeping dictionary values equal
        // to list positions.
        indexByVolume.Add(string.Format(dictionaryStringKeyFormat, volumeByIndex[0]), indexByVolume.Count);

        volumeByIndex.Add("moduleWindow");
        indexByVolume.Add(string.Format(dictionaryStringKeyFormat, volumeByIndex[1]), indexByVolume.Count);

        detectorByIndex.Add("PXD");
        indexByDetector.Add(string.Format(dictionaryStringKeyFormat, detectorByIndex[0]), indexByDetector.Count);

        detectorByIndex.Add("SVD");
        indexByDetector.Add(string.Format(dictionaryStringKeyFormat, detectorByIndex[1]), indexByDetector.Count);

        detectorByIndex.Add("CDC");
        indexByDetector.Add(string.Format(dictionaryStringKeyFormat, detectorByIndex[2]), indexByDetector.Count);

        detectorByIndex.Add("TOP");
        indexByDetector.Add(string.Format(dictionaryStringKeyFormat, detectorByIndex[3]), indexByDetector.Count);

        detectorByIndex.Add("ARICH");
        indexByDetector.Add(string.Format(dictionaryStringKeyFormat, detectorByIndex[4]), indexByDetector.Count);

        detectorByIndex.Add("ECL");
        indexByDetector.Add(string.Format(dictionaryStringKeyFormat, detectorByIndex[5]), indexByDetector.Count);

        detectorByIndex.Add("BKLM");
        indexByDetector.Add(string.Format(dictionaryStringKeyFormat, detectorByIndex[6]), indexByDetector.Count);

        detectorByIndex.Add("EKLM");
        indexByDetector.Add(string.Format(dictionaryStringKeyFormat, detectorByIndex[7]), indexByDetector.Count);
    }

    private void Start()
    {
        // The two bundles load in parallel; ReadEvent and ReadListOfEventFiles wait on
        // AssetBundlesLoaded before using them.
        StartCoroutine(LoadEventDataBundle());
        StartCoroutine(LoadEventTitlesBundle());

        StartCoroutine(FadeScene());

        // Created here, before ReadListOfEventFiles can reach ReadEvent, which passes it to the
        // download handler.
        eventContents = new List<byte>(Const.FileSize);
        particleComparer = new ParticleComparer();

        timeManager = TimeManager.instance;
        particleConstantsManager = ParticleConstantsManager.instance;

        eventsURL = "file:///" + Application.dataPath.Substring(0, Application.dataPath.LastIndexOf('/')) + "/events/";
        StartCoroutine(ReadListOfEventFiles());
    }

    private void Update()
    {
        if (!initializationDone)
        {
            // Nothing is promoted while the intro runs, so a parsed event waits in the Parsed
            // state.
            initializationDone = DetectorModelManager.instance.introFinished;
        }
        else if (!timeManager.GetPausedStatus() && eventState == EventState.Parsed)
        {
            eventState = EventState.Animating;
            eventTitleImage = eventTitleImages[eventTitleImageIndices[currentEventIndex]];
            OnEventLoaded();
        }
    }

    public void PreloadNextEvent()
    {
        // Ignored while any read or parse is running; the index wraps from the last event back to
        // 0.
        if (!readCoroutineActive && !parseCoroutineActive)
        {
            int nextEventIndex = currentEventIndex + 1;
            if (nextEventIndex >= eventLabels.Count)
            {
                nextEventIndex = 0;
            }
            // Only reads; the bytes wait in eventContents until LoadNextEvent starts a parse.
            readCoroutine = StartCoroutine(ReadEvent(nextEventIndex));
        }
    }

    public void LoadNextEvent()
    {
        if (!parseCoroutineActive)
        {
            // The parse waits until eventContentsLength becomes nonzero, so it may be started
            // before or after the read.
            parseCoroutine = StartCoroutine(ParseEvent());
        }
    }

    public void LoadEvent(int eventIndex)
    {
        if (readCoroutineActive)
        {
            StopCoroutine(readCoroutine);
        }

        if (parseCoroutineActive)
        {
            StopCoroutine(parseCoroutine);
        }

        // Cleared before starting the parse so it cannot consume bytes left over from an
        // interrupted read.
        eventContentsLength = 0;
        readCoroutine = StartCoroutine(ReadEvent(eventIndex));
        parseCoroutine = StartCoroutine(ParseEvent());
    }

    /// <summary>
    /// Fills eventContents and eventContentsLength for one event, trying the listed file, then the
    /// same name with ".gz", then the embedded data bundle.
    /// </summary>
    private System.Collections.IEnumerator ReadEvent(int eventIndex)
    {
        readCoroutineActive = true;

        eventState = EventState.Reading;

        if (eventLoadingMethod == EventLoadingMethod.ReadEventsForEventCSV)
        {
            UnityWebRequest eventWWW = new UnityWebRequest(eventCSVFilenames[eventIndex]);
            var eventDownloadHandler = new EventDownloadHandler(downloadBuffer, eventContents);
            eventWWW.downloadHandler = eventDownloadHandler;
            eventWWW.disposeDownloadHandlerOnDispose = true;

            yield return eventWWW.SendWebRequest();

            // A response code of 0, as for file URLs, counts as success even if the HTTP error
            // flag is set.
            if (!eventWWW.isNetworkError && (!eventWWW.isHttpError || eventWWW.responseCode == 0))
            {
                // The length comes from the download handler, which writes into eventContents.
                eventContentsLength = eventDownloadHandler.GetInflatedLength();
            }
            else
            {
                UnityWebRequest eventWWWGzip = new UnityWebRequest(eventCSVFilenames[eventIndex] + ".gz");
                var eventDownloadHandlerGzip = new EventDownloadHandler(downloadBuffer, eventContents);
                eventWWWGzip.downloadHandler = eventDownloadHandlerGzip;
                eventWWWGzip.disposeDownloadHandlerOnDispose = true;

                yield return eventWWWGzip.SendWebRequest();

                if (!eventWWWGzip.isNetworkError && (!eventWWWGzip.isHttpError || eventWWWGzip.responseCode == 0))
                {
                    eventContentsLength = eventDownloadHandlerGzip.GetInflatedLength();
                }
                else
                {
                    // Both downloads failed: the labels are replaced by the embedded event names
                    // and the same eventIndex is read from the bundle in the block below.
                    eventLoadingMethod = EventLoadingMethod.UseInternalEvents;
                    AssignInternalEventLabels();
                }

                eventWWWGzip.Dispose();
            }

            eventWWW.Dispose();
        }

        if (eventLoadingMethod == EventLoadingMethod.UseInternalEvents)
        {
            // The embedded path needs the data bundle, and the labels come from the titles bundle.
            while (!AssetBundlesLoaded())
            {
                yield return null;
            }

            eventContents.Clear();
            // Event text assets are looked up by their label, which AssignInternalEventLabels
            // takes from the title sprite names.
            var textAsset = eventDataBundle.LoadAsset(eventLabels[eventIndex]) as TextAsset;
            eventContents.AddRange(textAsset.bytes);
            eventContentsLength = eventContents.Count;
        }

        currentEventIndex = eventIndex;

        readCoroutineActive = false;
    }

    /// <summary>
    /// Turns the step lines in eventContents into particle tracks, each a contiguous range of
    /// measurements, and computes per-type counts, time range and display values; yields every 2000
    /// lines to spread the work over frames.
    /// </summary>
    private System.Collections.IEnumerator ParseEvent()
    {
        parseCoroutineActive = true;

        while (eventContentsLength == 0)
        {
            yield return null;
        }

        OnEventParsing();

        eventState = EventState.Parsing;

        earliestTime = 1e35f;
        latestTime = -1e35f;

        ParticleData theParticleData = null;
        ParticleDataMeasurement theMeasurement = null;

        int index = 0;

        // Clearing the cached type length forces the first type of this event to be looked up
        // again, since indexByType is rebuilt below.
        currentParticleTypeLength = 0;
        currentParticleTypeIndex = 0;

        particleFirstIndexByType.Clear();
        particleCountByType.Clear();
        measurementsByType.Clear();

        isOpticalPhotonByIndex.Clear();
        massByIndex.Clear();
        chargeByIndex.Clear();
        spriteColorByIndex.Clear();

        nParticlesInUse = 0;
        nMeasurementsInUse = 0;

        typeByIndex.Clear();
        indexByType.Clear();

        float mass = 0.0f;
        float charge = 0.0f;

        bool isOpticalPhoton = false;

        bool sortedByType = true;

        int yieldCounter = 2000;

        // Everything before the first LF is skipped as a header line.
        int startOfLineIndex = eventContents.IndexOf(LF, 0, eventContentsLength);

        while (startOfLineIndex < eventContentsLength)
        {
            // The code is optimized for reading trusted files
            // Sanity checks on the data type formatting are performed at a minimum

            yieldCounter--;
            if (yieldCounter <= 0)
            {
                yieldCounter = 2000;
                yield return null;
            }

            // The post-increment moves past the LF, so the first field starts at the byte after
            // it.
            columnIndex[TRACKID] = startOfLineIndex++;
            int endOfLineIndex = eventContents.IndexOf(LF, startOfLineIndex, eventContentsLength - startOfLineIndex);
            // A last line without a trailing LF ends at the end of the buffer.
            if (endOfLineIndex < startOfLineIndex)
            {
                endOfLineIndex = eventContentsLength;
            }

            // A blank line, or a trailing LF at the end of the buffer, gives an empty range; the
            // next pass starts from this LF, so the loop still advances and ends.
            if (endOfLineIndex == startOfLineIndex)
            {
                continue;
            }

            // Missing trailing columns get the line end as their position, so their fields read as
            // empty and parse as 0, -1 or false.
            for (int column = 1; column < NCOLUMNS; column++)
            {
                int startColumn = columnIndex[column - 1] + 1;
                if (startColumn < endOfLineIndex)
                {
                    columnIndex[column] = eventContents.IndexOf(COMMA, startColumn, endOfLineIndex - startColumn);
                    if (columnIndex[column] < startColumn)
                    {
                        columnIndex[column] = endOfLineIndex;
                    }
                }
                else
                {
                    columnIndex[column] = endOfLineIndex;
                }
            }

            columnIndex[NCOLUMNS] = endOfLineIndex;

            int stepNumber = GetInt(columnIndex[STEP_NUMBER] + 1, columnIndex[STATUS]);
            // Step 1 starts a new track: the previous track is closed and a new particle gets a
            // first measurement from the pre-step point.
            if (stepNumber == 1)
            {
                if (index > 0)
                {
                    // index is still the last post-point of the previous track, so a track whose
                    // first measurement is 10 and last 14 adds 4 segments to its type.
                    theParticleData.measurementsLastIndex = index;
                    measurementsByType[theParticleData.particleTypeIndex] += index - theParticleData.measurementsFirstIndex;
                    latestTime = Mathf.Max(latestTime, particleTimeStamps[index]);
                }

                int particleIndex = GetNextParticleIndex();

                theParticleData = particles[particleIndex];

                theParticleData.trailIndex = -1;

                theParticleData.trackID = GetInt(columnIndex[TRACKID] + 1, columnIndex[PARENT_TRACKID]);

                theParticleData.parentTrackID = GetInt(columnIndex[PARENT_TRACKID] + 1, columnIndex[PARTICLETYPE]);

                index = GetNextMeasurementIndex();

                theMeasurement = particleMeasurements[index];

                // Positions are scaled by 0.001, so 1500 becomes 1.5.
                theMeasurement.position.x = GetFloat(columnIndex[PREPOINT_X] + 1, columnIndex[PREPOINT_Y]) * 0.001f;
                theMeasurement.position.y = GetFloat(columnIndex[PREPOINT_Y] + 1, columnIndex[PREPOINT_Z]) * 0.001f;
                theMeasurement.position.z = GetFloat(columnIndex[PREPOINT_Z] + 1, columnIndex[PREPOINT_TIME]) * 0.001f;

                particleTimeStamps[index] = GetFloat(columnIndex[PREPOINT_TIME] + 1, columnIndex[PREPOINT_MOMENTUM_X]);
                earliestTime = Mathf.Min(earliestTime, particleTimeStamps[index]);

                theMeasurement.momentum.x = GetFloat(columnIndex[PREPOINT_MOMENTUM_X] + 1, columnIndex[PREPOINT_MOMENTUM_Y]);
                theMeasurement.momentum.y = GetFloat(columnIndex[PREPOINT_MOMENTUM_Y] + 1, columnIndex[PREPOINT_MOMENTUM_Z]);
                theMeasurement.momentum.z = GetFloat(columnIndex[PREPOINT_MOMENTUM_Z] + 1, columnIndex[PREPOINT_ENERGY]);
                theMeasurement.scaledDirection = 0.0f;

                int typeIndex = GetParticleTypeIndex(columnIndex[PARTICLETYPE] + 1, columnIndex[MASS]);

                theParticleData.particleTypeIndex = typeIndex;

                theParticleData.measurementsPreviousIndex = index;
                theParticleData.measurementsFirstIndex = index;
                theParticleData.currentState = ParticleState.Undefined;
                theParticleData.isHidden = 0;

                if (!particleCountByType.ContainsKey(typeIndex))
                {
                    // nParticlesInUse - 1 is the slot just taken, so this records where the first
                    // track of a new type sits.
                    particleFirstIndexByType.Add(typeIndex, nParticlesInUse - 1);
                    particleCountByType.Add(typeIndex, 0);
                    measurementsByType.Add(typeIndex, 0);

                    string typeString = typeByIndex[typeIndex];

                    isOpticalPhotonByIndex.Add(typeString.Equals("opticalphoton", System.StringComparison.OrdinalIgnoreCase));
                    // Mass and charge are read only from a type's first track and reused for all
                    // later tracks of that type.
                    massByIndex.Add(GetFloat(columnIndex[MASS] + 1, columnIndex[CHARGE]));
                    chargeByIndex.Add(GetFloat(columnIndex[CHARGE] + 1, columnIndex[STEP_NUMBER]));
                    spriteColorByIndex.Add(particleConstantsManager.GetColorByType(typeString));
                }
                else
                {
                    // A type already seen that does not follow a track of the same type means the
                    // types are not grouped; for example e-, gamma, e- clears the flag on the
                    // third track.
                    if (particleIndex > 0)
                    {
                        if (typeIndex != particles[particleIndex - 1].particleTypeIndex)
                        {
                            sortedByType = false;
                        }
                    }
                }

                mass = massByIndex[typeIndex];
                // Kinetic energy is sqrt(p² + m²) - m; momentum (0.3, 0.4, 0) with mass 0 gives
                // 0.5.
                float kineticEnergy = Mathf.Sqrt(theMeasurement.momentum.sqrMagnitude + mass * mass) - mass;

                theParticleData.kineticEnergyAboveThreshold = kineticEnergy > kineticEnergyThreshold;

                charge = chargeByIndex[typeIndex];
                isOpticalPhoton = isOpticalPhotonByIndex[typeIndex];

                // 0.038197186 is 0.06·2/π, so the arctangent curve meets 0.012 at 0.065 and rises
                // toward 0.06; energy 0.5 gives 0.0382·atan(2.5) ≈ 0.045, and optical photons
                // always keep 0.06.
                theMeasurement.spriteSize = 0.06f;
                if (!isOpticalPhotonByIndex[typeIndex] && kineticEnergy < 2.5f)
                {
                    if (kineticEnergy < 0.065f)
                    {
                        theMeasurement.spriteSize = 0.012f;
                    }
                    else
                    {
                        theMeasurement.spriteSize = 0.038197186f * Mathf.Atan(kineticEnergy * 5.0f);
                    }
                }

                particleCountByType[typeIndex]++;
            }

            // Volume and detector of a step go on its starting measurement: the fresh pre-point on
            // a track's first line, otherwise the post-point made by the previous line.
            theMeasurement.volumeIndex = GetStringIndex(columnIndex[VOLUME_NAME] + 1, columnIndex[DETECTOR_NAME], ref indexByVolume);
            theMeasurement.detectorIndex = GetStringIndex(columnIndex[DETECTOR_NAME] + 1, columnIndex[MATERIAL_NAME], ref indexByDetector);

            ParticleDataMeasurement oldMeasurement = particleMeasurements[index];

            // Every line adds one post-step measurement, so a track of k steps uses k + 1
            // consecutive measurements.
            index = GetNextMeasurementIndex();
            theMeasurement = particleMeasurements[index];

            theMeasurement.position.x = GetFloat(columnIndex[POSTPOINT_X] + 1, columnIndex[POSTPOINT_Y]) * 0.001f;
            theMeasurement.position.y = GetFloat(columnIndex[POSTPOINT_Y] + 1, columnIndex[POSTPOINT_Z]) * 0.001f;
            theMeasurement.position.z = GetFloat(columnIndex[POSTPOINT_Z] + 1, columnIndex[POSTPOINT_TIME]) * 0.001f;
            particleTimeStamps[index] = GetFloat(columnIndex[POSTPOINT_TIME] + 1, columnIndex[POSTPOINT_MOMENTUM_X]);
            theMeasurement.momentum.x = GetFloat(columnIndex[POSTPOINT_MOMENTUM_X] + 1, columnIndex[POSTPOINT_MOMENTUM_Y]);
            theMeasurement.momentum.y = GetFloat(columnIndex[POSTPOINT_MOMENTUM_Y] + 1, columnIndex[POSTPOINT_MOMENTUM_Z]);
            theMeasurement.momentum.z = GetFloat(columnIndex[POSTPOINT_MOMENTUM_Z] + 1, columnIndex[POSTPOINT_ENERGY]);

            // mass, charge and isOpticalPhoton keep the values set on the track's first line, so
            // continuation lines use the track's type constants.
            if (charge != 0.0f)
            {
                float spi = oldMeasurement.momentum.magnitude;

                if (spi > 0.0f)
                {
                    float gamma = Mathf.Sqrt(spi * spi + mass * mass);

                    // For |p| = 1, mass 0 and a time step of 2, omega is 0.2998, delt is 0.5996
                    // and scaledDirection is 0.5996.
                    float omega = 2.99792458E-1f * (oldMeasurement.momentum.magnitude / gamma);
                    float delt = omega * (particleTimeStamps[index] - particleTimeStamps[index - 1]);

                    oldMeasurement.scaledDirection = delt / spi;

                    Vector3 normalizedPreMomentum = oldMeasurement.momentum.normalized;
                    Vector3 normalizedPositionDifference = (theMeasurement.position - oldMeasurement.position).normalized;

                    // The sign is flipped when the displacement is almost exactly along the
                    // starting momentum.
                    if (Vector3.Dot(normalizedPreMomentum, normalizedPositionDifference) > 0.9999)
                    {
                        oldMeasurement.scaledDirection = -oldMeasurement.scaledDirection;
                    }
                }
            }

            theMeasurement.scaledDirection = 0.0f; // calculated at measurement index
            theMeasurement.spriteSize = 0.06f;

            if (!isOpticalPhoton)
            {
                float kineticEnergy = Mathf.Sqrt(theMeasurement.momentum.sqrMagnitude + mass * mass) - mass;

                if (kineticEnergy < 2.5f)
                {
                    if (kineticEnergy < 0.065f)
                    {
                        theMeasurement.spriteSize = 0.012f;
                    }
                    else
                    {
                        theMeasurement.spriteSize = 0.038197186f * Mathf.Atan(kineticEnergy * 5.0f);
                    }
                }
            }

            // The next line starts at this line's LF, which the next pass skips with its
            // post-increment.
            startOfLineIndex = endOfLineIndex;
        }

        // Closes the last track; nMeasurementsInUse - 1 is the same value as index here.
        theParticleData.measurementsLastIndex = nMeasurementsInUse - 1;
        measurementsByType[theParticleData.particleTypeIndex] += nMeasurementsInUse - theParticleData.measurementsFirstIndex - 1;
        latestTime = Mathf.Max(latestTime, particleTimeStamps[index]);

        if (!sortedByType)
        {
            // Sorting moves only ParticleData entries; their measurement ranges are stored as
            // indices, so the measurement pool stays in place.
            SortByType();
        }

        eventState = EventState.Parsed;

        // Resetting the length and buffer means a later ParseEvent waits for a fresh read instead
        // of parsing these bytes again.
        eventContentsLength = 0;
        eventContents.Clear();

        parseCoroutineActive = false;
    }

    /// <summary>
    /// Sorts the used particle slots with ParticleComparer and rebuilds particleFirstIndexByType by
    /// recording the slot wherever the type index changes; the rebuild relies on the sort leaving
    /// same-type tracks next to each other.
    /// </summary>
    private void SortByType()
    {
        particles.Sort(0, nParticlesInUse, particleComparer);

        particleFirstIndexByType.Clear();

        int storedType = particles[0].particleTypeIndex;
        particleFirstIndexByType.Add(storedType, 0);

        for (int particle = 1; particle < nParticlesInUse; particle++)
        {
            ParticleData particleData = particles[particle];
            int particleTypeIndex = particleData.particleTypeIndex;

            if (particleTypeIndex != storedType)
            {
                particleFirstIndexByType.Add(particleTypeIndex, particle);
            }

            storedType = particleTypeIndex;
        }
    }

    /// <summary>
    /// Builds the event list from an events.lis file, remote if events.url points to one and local
    /// otherwise, and falls back to the embedded events if no usable entry is found; it always ends
    /// by loading event 0 once particle constants are ready.
    /// </summary>
    private System.Collections.IEnumerator ReadListOfEventFiles()
    {
        string[] eventIdentifiers = null;

        UnityWebRequest remoteEventsURL = new UnityWebRequest(eventsURL + "events.url");
        var downloadHandlerBuffer = new DownloadHandlerBuffer();
        remoteEventsURL.downloadHandler = downloadHandlerBuffer;
        yield return remoteEventsURL.SendWebRequest();

        if (remoteEventsURL.error == null)
        {
            string[] remoteURL = downloadHandlerBuffer.text.Split(delimiters, System.StringSplitOptions.RemoveEmptyEntries);
            if (remoteURL.Length > 0)
            {
                // Only the first non-empty line is used, and only if it is an http or https URL;
                // files are appended to it directly, so it must end with a separator.
                if (remoteURL[0].StartsWith("http://", System.StringComparison.OrdinalIgnoreCase) || remoteURL[0].StartsWith("https://", System.StringComparison.OrdinalIgnoreCase))
                {
                    UnityWebRequest listOfRemoteEventsWWW = new UnityWebRequest(remoteURL[0] + "events.lis");
                    listOfRemoteEventsWWW.downloadHandler = new DownloadHandlerBuffer();
                    yield return listOfRemoteEventsWWW.SendWebRequest();
                    if (listOfRemoteEventsWWW.error == null)
                    {
                        // The remote base replaces eventsURL only after its list downloads, so
                        // later file paths are built against it.
                        eventsURL = remoteURL[0];
                        eventIdentifiers = listOfRemoteEventsWWW.downloadHandler.text.Split(delimiters, System.StringSplitOptions.RemoveEmptyEntries);
                    }
                    listOfRemoteEventsWWW.Dispose();
                }
            }
        }
        remoteEventsURL.Dispose();

        if (eventIdentifiers == null)
        {
            var listOfEventsWWW = new WWW(eventsURL + "events.lis");
            yield return listOfEventsWWW;
            if (listOfEventsWWW.error == null)
            {
                eventIdentifiers = listOfEventsWWW.text.Split(delimiters, System.StringSplitOptions.RemoveEmptyEntries);
            }
            listOfEventsWWW.Dispose();
        }

        if (eventIdentifiers != null)
        {
            Dictionary<string, int> eventTitleImageDictionary = new Dictionary<string, int>();

            eventTitleImages.Add(defaultEventTitleImage);

            for (int row = 0; row < eventIdentifiers.Length; row++)
            {
                string currentRow = eventIdentifiers[row];

                // Anything from '#' onward is a comment; lines that are empty after trimming are
                // skipped.
                int commentIndex = currentRow.IndexOf('#');
                if (commentIndex >= 0)
                {
                    currentRow = currentRow.Substring(0, commentIndex);
                }

                currentRow = currentRow.Trim();

                if (currentRow.Length > 0)
                {
                    string[] columns = currentRow.Split(',');
                    // Columns are label, event file, second file and title image; lines with fewer
                    // than four are skipped and extra columns are ignored.
                    if (columns.Length >= 4)
                    {
                        eventLabels.Add(columns[0].Trim());
                        eventCSVFilenames.Add(eventsURL + columns[1].Trim());
                        eventROOTFilenames.Add(eventsURL + columns[2].Trim());
                        string imageName = columns[3].Trim();

                        // Each distinct image name is downloaded once; a name that fails keeps the
                        // value 0, the default image.
                        if (!eventTitleImageDictionary.ContainsKey(imageName))
                        {
                            eventTitleImageDictionary[imageName] = 0;

                            UnityWebRequest imageWWW = new UnityWebRequest(eventsURL + imageName);
                            var imageDownloadHandler = new ImageDownloadHandler(downloadBuffer, rawImageBuffer);
                            imageWWW.downloadHandler = imageDownloadHandler;

                            yield return imageWWW.SendWebRequest();

                            if (!imageWWW.isNetworkError && (!imageWWW.isHttpError || imageWWW.responseCode == 0))
                            {
                                // The starting size is replaced by LoadImage, which resizes the
                                // texture to the decoded image.
                                Texture2D tex = new Texture2D(1000, 446, TextureFormat.RGBA32, true);
                                tex.filterMode = FilterMode.Bilinear;
                                tex.anisoLevel = 3;

                                if (tex.LoadImage(rawImageBuffer))
                                {
                                    eventTitleImageDictionary[imageName] = eventTitleImages.Count;
                                    rect.width = tex.width;
                                    rect.height = tex.height;
                                    eventTitleImages.Add(Sprite.Create(tex, rect, pivot));
                                }
                            }

                            imageWWW.Dispose();
                        }

                        eventTitleImageIndices.Add(eventTitleImageDictionary[imageName]);
                    }
                }
            }

            // A list file with no valid lines is treated the same as a missing one.
            if (eventLabels.Count == 0)
            {
                eventIdentifiers = null;
            }
            else
            {
                OnEventListLoaded();
            }
        }

        if (eventIdentifiers == null)
        {
            eventLoadingMethod = EventLoadingMethod.UseInternalEvents;

            while (!AssetBundlesLoaded())
            {
                yield return null;
            }

            AssignInternalEventLabels();
        }

        currentEventIndex = 0;
        // Parsing reads particle colours from ParticleConstantsManager, so the first load waits
        // for its data.
        while (!particleConstantsManager.bDataReady)
        {
            yield return null;
        }
        LoadEvent(currentEventIndex);
    }

    /// <summary>
    /// Fills the list up to its initial capacity with empty entries, so slots exist before any
    /// parse.
    /// </summary>
    private void CreateParticles()
    {
        int capacity = particles.Capacity;
        for (int index = 0; index < capacity; index++)
        {
            particles.Add(new ParticleData());
        }
    }

    private void CreateParticleMeasurements()
    {
        int capacity = particleMeasurements.Capacity;
        for (int index = 0; index < capacity; index++)
        {
            particleMeasurements.Add(new ParticleDataMeasurement());
            particleTimeStamps.Add(0.0f);
        }
    }

    /// <summary>
    /// Reserves the next particle slot and grows the pool by half its size until the slot exists;
    /// with 1000 slots, asking for the 1001st grows it to 1500 and adds 500 entries.
    /// </summary>
    private int GetNextParticleIndex()
    {
        int index = nParticlesInUse;

        nParticlesInUse++;

        int capacity = particles.Count;

        if (nParticlesInUse > capacity)
        {
            while (nParticlesInUse > capacity)
            {
                capacity += (capacity >> 1);
            }

            particles.Capacity = capacity;

            int amountToAdd = capacity - particles.Count;
            for (int addIndex = 0; addIndex < amountToAdd; addIndex++)
            {
                particles.Add(new ParticleData());
            }
        }

        return index;
    }

    /// <summary>
    /// Same growth as GetNextParticleIndex, applied to both measurements and time stamps so they
    /// stay the same length.
    /// </summary>
    private int GetNextMeasurementIndex()
    {
        int index = nMeasurementsInUse;

        nMeasurementsInUse++;

        int capacity = particleMeasurements.Count;

        if (nMeasurementsInUse > capacity)
        {
            while (nMeasurementsInUse > capacity)
            {
                capacity += (capacity >> 1);
            }

            particleMeasurements.Capacity = capacity;
            particleTimeStamps.Capacity = capacity;

            int amountToAdd = capacity - particleMeasurements.Count;
            for (int addIndex = 0; addIndex < amountToAdd; addIndex++)
            {
                particleMeasurements.Add(new ParticleDataMeasurement());
                particleTimeStamps.Add(0.0f);
            }
        }

        return index;
    }

    /// <summary>
    /// Returns the bytes in [i, n) as a string truncated to mutableStringCapacity characters and
    /// not padded; an empty range gives an empty string.
    /// </summary>
    private string GetString(int i, int n)
    {
        if (i >= n)
        {
            return string.Empty;
        }

        if (n > i + mutableStringCapacity)
        {
            n = i + mutableStringCapacity;
        }

        mutableString.Length = 0;

        for (; i < n; i++)
        {
            mutableString.Append((char)eventContents[i]);
        }

        return mutableString.ToString();
    }

    /// <summary>
    /// Returns the type index for the name in [i, n), truncated to 20 bytes, adding unseen names to
    /// typeByIndex; an empty field gives -1.
    /// </summary>
    private int GetParticleTypeIndex(int i, int n)
    {
        if (i >= n)
        {
            return -1;
        }

        if (n > i + mutableStringCapacity)
        {
            n = i + mutableStringCapacity;
        }

        int size = n - i;

        // Comparing bytes with the cached name avoids building a string when consecutive tracks
        // share a type.
        bool typesAreTheSame = (size == currentParticleTypeLength);

        if (typesAreTheSame)
        {
            for (int j = 0; j < size; j++)
            {
                if (eventContents[i + j] != currentParticleType[j])
                {
                    typesAreTheSame = false;
                    break;
                }
            }
        }

        if (!typesAreTheSame)
        {
            mutableString.Length = 0;

            for (int j = 0; j < size; j++)
            {
                mutableString.Append((char)eventContents[i + j]);
                currentParticleType[j] = eventContents[i + j];
            }

            currentParticleTypeLength = size;
            string particleType = mutableString.ToString();

            if (!indexByType.ContainsKey(particleType))
            {
                indexByType.Add(particleType, typeByIndex.Count);
                typeByIndex.Add(particleType);
            }

            currentParticleTypeIndex = indexByType[particleType];
        }

        return currentParticleTypeIndex;
    }

    /// <summary>
    /// Looks up a name after truncating or right-padding it to 20 characters, the same shape as the
    /// dictionary keys built in Awake; unknown or empty names give -1.
    /// </summary>
    private int GetStringIndex(int i, int n, ref Dictionary<string, int> dict)
    {
        if (i >= n)
        {
            return -1;
        }

        mutableString.Length = 0;

        if (n > i + mutableStringCapacity)
        {
            n = i + mutableStringCapacity;
        }

        int size = n - i;

        for (; i < n; i++)
        {
            mutableString.Append((char)eventContents[i]);
        }

        for (int j = size; j < mutableStringCapacity; j++)
        {
            mutableString.Append(' ');
        }

        string str = mutableString.ToString();

        return (dict.ContainsKey(str) ? dict[str] : -1);
    }

    /// <summary>
    /// Empty or all-blank fields give false.
    /// </summary>
    private bool GetBool(int i, int n)
    {
        if (i >= n)
        {
            return false;
        }

        while (i < n)
        {
            if (eventContents[i] != SPACE && eventContents[i] != TAB)
            {
                break;
            }

            i++;
        }

        if (i == n)
        {
            return false;
        }

        // returns true if the first non-whitespace character is '1'
        // returns false in all other cases
        return eventContents[i] == ONE;
    }

    /// <summary>
    /// Skips leading blanks, takes an optional sign and then digits until a blank, CR or LF; " -42"
    /// gives -42, while any other byte, as in "4x", makes the result 0.
    /// </summary>
    private int GetInt(int i, int n)
    {
        int result = 0;
        bool negative = false;

        while (i < n)
        {
            if (eventContents[i] != SPACE && eventContents[i] != TAB)
            {
                break;
            }

            i++;
        }

        if (i >= n)
        {
            return 0;
        }
        else if (eventContents[i] == MINUS)
        {
            negative = true;
            i++;
        }
        else if (eventContents[i] == PLUS)
        {
            i++;
        }

        while (i < n)
        {
            byte b = eventContents[i];

            // checking for whitespaces is not necessary for laid out columns
            if (b >= ZERO && b <= NINE)
            {
                result = (result * 10) + b - ZERO;
            }
            else if (b == CR || b == LF || b == SPACE || b == TAB)
            {
                break;
            }
            else
            {
                return 0;
            }
            i++;
        }

        return negative ? -result : result;
    }

    /// <summary>
    /// Parses sign, digits, one optional decimal point and an optional exponent; "-1.25e2" gives 1
    /// + 0.2 + 0.05 = 1.25, scaled to 125, then negated to -125.
    /// </summary>
    private float GetFloat(int i, int n)
    {
        float result = 0;
        bool negative = false;

        while (i < n)
        {
            if (eventContents[i] != SPACE && eventContents[i] != TAB)
            {
                break;
            }
            i++;
        }

        if (i >= n)
        {
            return 0.0f;
        }
        else if (eventContents[i] == MINUS)
        {
            negative = true;
            i++;
        }
        else if (eventContents[i] == PLUS)
        {
            i++;
        }

        bool exponent = false;
        bool integerPart = true;
        float divisor = 1;

        while (i < n)
        {
            byte b = eventContents[i];

            // checking for whitespaces is not necessary for laid out columns
            if (b >= ZERO && b <= NINE)
            {
                if (integerPart)
                {
                    result = (result * 10) + (b - ZERO);
                }
                else
                {
                    divisor *= (1.0f / 10);
                    result = result + ((b - ZERO) * divisor);
                }
            }
            else if (b == PERIOD)
            {
                if (!integerPart)
                {
                    // A second decimal point makes the whole field 0.
                    return 0.0f;
                }
                integerPart = false;
            }
            else if (b == LOWER_E || b == UPPER_E)
            {
                exponent = true;
                break;
            }
            else if (b == CR || b == LF || b == SPACE || b == TAB)
            {
                break;
            }
            else
            {
                return 0.0f;
            }
            i++;
        }

        if (exponent)
        {
            int exponentValue = 0;
            int exponentSign = 1;

            i++;
            if (i < n)
            {
                if (eventContents[i] == MINUS)
                {
                    exponentSign = -1;
                    i++;
                }
                else if (eventContents[i] == PLUS)
                {
                    i++;
                }

                while (i < n)
                {
                    byte b = eventContents[i];

                    // checking for whitespaces is not necessary for laid out columns
                    if (b >= ZERO && b <= NINE)
                    {
                        exponentValue = (exponentValue * 10) + b - ZERO;
                    }
                    else if (b == CR || b == LF || b == SPACE || b == TAB)
                    {
                        break;
                    }
                    else
                    {
                        return 0.0f;
                    }
                    i++;
                }
            }

            // An exponent with no digits, or one equal to 0, leaves the value unchanged.
            if (exponentValue != 0)
            {
                result *= Mathf.Pow(10.0f, exponentValue * exponentSign);
            }
        }

        return negative ? -result : result;
    }

    /// <summary>
    /// The loaded flag is set even if the bundle request returns null, so waiting code continues
    /// rather than hanging.
    /// </summary>
    private System.Collections.IEnumerator LoadEventDataBundle()
    {
        string path = Application.streamingAssetsPath + "/AssetBundles/" + AssetBundles.Utility.GetPlatformName() + "/eventdata";
        AssetBundleCreateRequest bundleRequest = AssetBundle.LoadFromFileAsync(path);
        yield return bundleRequest;
        this.eventDataBundle = bundleRequest.assetBundle;
        eventDataBundleLoaded = true;
    }
    /// <summary>
    /// Loads every sprite in the titles bundle across several frames, copies them into
    /// bundleEventTitleImages and then unloads the bundle with false, which keeps the loaded
    /// sprites.
    /// </summary>
    private System.Collections.IEnumerator LoadEventTitlesBundle()
    {
        string path = Application.streamingAssetsPath + "/AssetBundles/" + AssetBundles.Utility.GetPlatformName() + "/eventtitles";
        AssetBundleCreateRequest bundleRequest = AssetBundle.LoadFromFileAsync(path);
        yield return bundleRequest;
        this.eventTitlesBundle = bundleRequest.assetBundle;
        yield return null;
        Sprite[] images = eventTitlesBundle.LoadAllAssets<Sprite>();
        yield return null;
        bundleEventTitleImages.Clear();
        for (int n = 0; n < images.Length; n++)
        {
            bundleEventTitleImages.Add(images[n]);
        }
        yield return null;
        eventTitlesBundle.Unload(false);
        eventTitlesBundleLoaded = true;
    }

    /// <summary>
    /// Replaces every per-event list with one entry per embedded title sprite; the sprite name
    /// serves as the label and as the asset name ReadEvent loads from the data bundle.
    /// </summary>
    private void AssignInternalEventLabels()
    {
        eventCSVFilenames.Clear();
        eventROOTFilenames.Clear();
        eventLabels.Clear();
        eventTitleImageIndices.Clear();
        eventTitleImages.Clear();

        for (int e = 0; e < bundleEventTitleImages.Count; e++)
        {
            eventCSVFilenames.Add(bundleEventTitleImages[e].name);
            eventROOTFilenames.Add(string.Empty);
            eventLabels.Add(bundleEventTitleImages[e].name);
            eventTitleImageIndices.Add(e);
            eventTitleImages.Add(bundleEventTitleImages[e]);
        }
        OnEventListLoaded();
    }

    /// <summary>
    /// Fades the scene in once at least one event label exists, from either the list file or the
    /// embedded sprites.
    /// </summary>
    private System.Collections.IEnumerator FadeScene()
    {
        while (eventLabels.Count == 0)
        {
            yield return null;
        }

        FadeSphereManager.instance.Fade();
    }

    private bool AssetBundlesLoaded()
    {
        return eventDataBundleLoaded && eventTitlesBundleLoaded;
    }

    /// <summary>
    /// Unload(true) also destroys objects loaded from the bundles.
    /// </summary>
    public void OnDisable()
    {
        if (eventDataBundle != null)
        {
            eventDataBundle.Unload(true);
        }
        if (eventTitlesBundle != null)
        {
            eventTitlesBundle.Unload(true);
        }
    }
}
