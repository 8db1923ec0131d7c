/*
 * Drives one particle's info panel, showing its type, its track ID, and its energy and momentum at
 * the first, current and last measurements. Button actions go to the particle systems and
 * saved-display managers. Awake caches the manager singletons and the event's particle and
 * measurement lists, so it must run before InitializeParticleDisplayInfo, which must run before
 * any UpdateParticleDisplayInfo. Numbers are written digit by digit into fixed-size StringBuilders
 * instead of through number formatting. The current-value builders come in pairs, and sbSelector
 * switches between them on each write.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Text;
using System.Reflection;

public class ParticleDisplayUIController : MonoBehaviour
{
    public void SaveParticleDataToWall()
    {
        // Saves with the measurement index last set by Initialize or Update, so the saved values
        // match what the panel shows.
        savedParticleDataDisplayManager.SaveParticle(particleData, currentMeasurementIndex);
    }

    public void CloseParticleDisplay()
    {
        // Uses the particle index from InitializeParticleDisplayInfo, while focusing uses the
        // track ID.
        particleSystemsManager.DeselectParticle(myParticleIndex);
    }

    public void FocusParticleChain()
    {
        particleSystemsManager.FocusParticleChain(myTrackID);
    }

    /// <summary>
    /// Starts at -1 until SetInhabitedDetectorIndex is called.
    /// </summary>
    public int GetInhabitedDetectorIndex() { return inhabitedDetectorIndex; }
    public void SetInhabitedDetectorIndex(int detIndex) { inhabitedDetectorIndex = detIndex; }


    public Image particleUIPanel;
    public Image particleUIInnerPanel;
    public GameObject particleImageGO;
    public TextMeshProUGUI particleUIText_TypeValue;
    public TextMeshProUGUI particleUIText_IDValue;
    public TextMeshProUGUI particleUIText_InitialEnergyValue;
    public TextMeshProUGUI particleUIText_CurrentEnergyValue;
    public TextMeshProUGUI particleUIText_FinalEnergyValue;
    public TextMeshProUGUI particleUIText_InitialMomentumXValue;
    public TextMeshProUGUI particleUIText_InitialMomentumYValue;
    public TextMeshProUGUI particleUIText_InitialMomentumZValue;
    public TextMeshProUGUI particleUIText_CurrentMomentumXValue;
    public TextMeshProUGUI particleUIText_CurrentMomentumYValue;
    public TextMeshProUGUI particleUIText_CurrentMomentumZValue;
    public TextMeshProUGUI particleUIText_FinalMomentumXValue;
    public TextMeshProUGUI particleUIText_FinalMomentumYValue;
    public TextMeshProUGUI particleUIText_FinalMomentumZValue;

    public Image braceImage;
    public Button focusButton;
    public Button saveButton;
    public TextMeshProUGUI focusText;
    public TextMeshProUGUI saveText;

    /// <summary>
    /// Replaced in InitializeParticleDisplayInfo by the particle type's sprite colour;
    /// transparentColor then becomes that colour with alpha 205.
    /// </summary>
    private Color32 aliveColor = new Color32(255,255,255,255);
    private Color32 transparentColor = new Color32(255,255,255,128);
    private Color32 whiteColor = new Color32(255,255,255,255);
    private Color32 blackColor = new Color32(0,0,0,255);
    private Color32 grayColor = new Color32(128,128,128,255);
    private Color32 lightGrayColor = new Color32(192, 192, 192, 255);


    private static readonly char[] digit = { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9' };
    /// <summary>
    /// Capacity and maximum capacity are both 8, so every formatted string must fit in eight
    /// characters; setting Length above 8 throws.
    /// </summary>
    private StringBuilder sbIDValue = new StringBuilder(8, 8);
    private StringBuilder sbInitialEnergy = new StringBuilder(8,8);
    /// <summary>
    /// In each pair, sbSelector picks the builder for the next current-value write, so consecutive
    /// writes go to different builders.
    /// </summary>
    private StringBuilder[] sbCurrentEnergy = { new StringBuilder(8, 8), new StringBuilder(8, 8) };
    private StringBuilder sbFinalEnergy = new StringBuilder(8, 8);
    private StringBuilder sbInitialMomentumX = new StringBuilder(8, 8);
    private StringBuilder sbInitialMomentumY = new StringBuilder(8, 8);
    private StringBuilder sbInitialMomentumZ = new StringBuilder(8, 8);
    private StringBuilder[] sbCurrentMomentumX = { new StringBuilder(8, 8), new StringBuilder(8, 8) };
    private StringBuilder[] sbCurrentMomentumY = { new StringBuilder(8, 8), new StringBuilder(8, 8) }; 
    private StringBuilder[] sbCurrentMomentumZ = { new StringBuilder(8, 8), new StringBuilder(8, 8) };
    private StringBuilder sbFinalMomentumX = new StringBuilder(8, 8);
    private StringBuilder sbFinalMomentumY = new StringBuilder(8, 8);
    private StringBuilder sbFinalMomentumZ = new StringBuilder(8, 8);
    private int sbSelector;

    private int inhabitedDetectorIndex = -1;
    private float sqrMass;
    private ParticleData particleData;
    private List<ParticleData> particles;
    private List<ParticleDataMeasurement> particleMeasurements;
    private int myParticleIndex;
    private int myTrackID;
    private int currentMeasurementIndex;

    private EventManager eventManager;
    private ParticleSystemsManager particleSystemsManager;
    private SavedParticleDataDisplayManager savedParticleDataDisplayManager;

    private void Awake()
    {
        eventManager = EventManager.instance;
        particleSystemsManager = ParticleSystemsManager.instance;
        savedParticleDataDisplayManager = SavedParticleDataDisplayManager.instance;
        particles = eventManager.particles;
        particleMeasurements = eventManager.particleMeasurements;
    }

    public void InitializeParticleDisplayInfo(int particleIndex, string name, Sprite sprite)
    {
        myParticleIndex = particleIndex;
        particleUIText_TypeValue.text = name;
        particleImageGO.GetComponent<Image>().sprite = sprite;

        // particleIndex must be a valid index into the event's particle list.
        particleData = particles[particleIndex];
        myTrackID = particleData.trackID;

        particleUIText_IDValue.text = IDToString(myTrackID, sbIDValue);

        aliveColor = eventManager.spriteColorByIndex[particleData.particleTypeIndex];
        transparentColor = aliveColor;
        transparentColor.a = 205;



        particleUIPanel.color = aliveColor;
        particleUIInnerPanel.color = transparentColor;
        particleUIPanel.fillCenter = false;
        focusText.text = "Focus";

        // Mass is squared once here and reused by every later update.
        float mass = eventManager.massByIndex[particleData.particleTypeIndex];
        sqrMass = mass * mass;

        // Current values start from measurementsPreviousIndex, which is also what a save uses
        // until the first update.
        currentMeasurementIndex = particleData.measurementsPreviousIndex;
        ParticleDataMeasurement firstMeasurement, currentMeasurement, lastMeasurement;
        firstMeasurement = particleMeasurements[particleData.measurementsFirstIndex];
        currentMeasurement = particleMeasurements[particleData.measurementsPreviousIndex];
        lastMeasurement = particleMeasurements[particleData.measurementsLastIndex];

        // Energy follows E = sqrt(|p|^2 + m^2) with c = 1; e.g. momentum (3, 0, 4) with mass 0
        // gives 5.0.
        float firstEnergy = Mathf.Sqrt(firstMeasurement.momentum.sqrMagnitude + sqrMass);
        float currentEnergy = Mathf.Sqrt(currentMeasurement.momentum.sqrMagnitude + sqrMass);
        float lastEnergy = Mathf.Sqrt(lastMeasurement.momentum.sqrMagnitude + sqrMass);

        // The initial writes use builder 0 of each pair; the flip at the end makes the first
        // update write into builder 1.
        sbSelector = 0;
        particleUIText_InitialEnergyValue.text = FloatToStringN1(firstEnergy, sbInitialEnergy);
        particleUIText_CurrentEnergyValue.text = FloatToStringN1(currentEnergy, sbCurrentEnergy[0]);
        particleUIText_FinalEnergyValue.text = FloatToStringN1(lastEnergy, sbFinalEnergy);
        particleUIText_InitialMomentumXValue.text = FloatToStringN1(firstMeasurement.momentum.x, sbInitialMomentumX);
        particleUIText_InitialMomentumYValue.text = FloatToStringN1(firstMeasurement.momentum.y, sbInitialMomentumY);
        particleUIText_InitialMomentumZValue.text = FloatToStringN1(firstMeasurement.momentum.z, sbInitialMomentumZ);
        particleUIText_CurrentMomentumXValue.text = FloatToStringN1(currentMeasurement.momentum.x, sbCurrentMomentumX[0]);
        particleUIText_CurrentMomentumYValue.text = FloatToStringN1(currentMeasurement.momentum.y, sbCurrentMomentumY[0]);
        particleUIText_CurrentMomentumZValue.text = FloatToStringN1(currentMeasurement.momentum.z, sbCurrentMomentumZ[0]);
        particleUIText_FinalMomentumXValue.text = FloatToStringN1(lastMeasurement.momentum.x, sbFinalMomentumX);
        particleUIText_FinalMomentumYValue.text = FloatToStringN1(lastMeasurement.momentum.y, sbFinalMomentumY);
        particleUIText_FinalMomentumZValue.text = FloatToStringN1(lastMeasurement.momentum.z, sbFinalMomentumZ);

        sbSelector = 1 - sbSelector;
    }

    public void UpdateParticleDisplayInfo(int measurementIndex,ParticleState particleState, bool isDimmedBeamParticle, bool isFocused)
    {
        currentMeasurementIndex = measurementIndex;
        particleUIPanel.color = (particleState == ParticleState.Alive) ? aliveColor : blackColor;

        if (isFocused)
        {
            focusText.text = "Unfocus";
        }
        else
        {
            focusText.text = "Focus";
        }

        // When the saved display is full, the save button is disabled and greyed. Otherwise it is
        // re-enabled only for particles that are not dimmed beam particles, and a dimmed beam
        // particle's button keeps whatever state it had.
        if (SavedParticleDataDisplayManager.instance.IsFull())
        {
            saveButton.enabled = false;
            saveText.color = grayColor;
            saveButton.image.color = lightGrayColor;
        }
        else if (!isDimmedBeamParticle)
        {
            saveButton.enabled = true;
            saveText.color = blackColor;
            saveButton.image.color = whiteColor;
        }

        // Only the current energy and momentum change here; initial and final values stay as set
        // at initialization.
        ParticleDataMeasurement particleMeasurement = particleMeasurements[measurementIndex];
        Vector3 momentum = particleMeasurement.momentum;
        float energy = Mathf.Sqrt(momentum.sqrMagnitude + sqrMass);

        particleUIText_CurrentEnergyValue.text = FloatToStringN1(energy, sbCurrentEnergy[sbSelector]);
        particleUIText_CurrentMomentumXValue.text = FloatToStringN1(momentum.x, sbCurrentMomentumX[sbSelector]);
        particleUIText_CurrentMomentumYValue.text = FloatToStringN1(momentum.y, sbCurrentMomentumY[sbSelector]);
        particleUIText_CurrentMomentumZValue.text = FloatToStringN1(momentum.z, sbCurrentMomentumZ[sbSelector]);

        sbSelector = 1 - sbSelector;
    }

    /// <summary>
    /// Writes '#', an optional '-', then the magnitude without leading zeros, for magnitudes of up
    /// to six digits. E.g. 4072 splits into digits 0, 0, 4, 0, 7 with remainder 2, takes the
    /// thousands branch and yields "#4072".
    /// </summary>
    private string IDToString(int val, StringBuilder sb)
    {
        bool neg = (val < 0);
        int t = neg ? -val : val;
        int tdigit6 = t / 100000;
        t -= tdigit6 * 100000;
        int tdigit5 = t / 10000;
        t -= tdigit5 * 10000;
        int tdigit4 = t / 1000;
        t -= tdigit4 * 1000;
        int tdigit3 = t / 100;
        t -= tdigit3 * 100;
        int tdigit2 = t / 10;
        t -= tdigit2 * 10;

        // Length is first set to the full 8 so indexed writes stay in range, then trimmed to the
        // characters actually written.
        sb.Length = 8;
        int i = 0;
        sb[i++] = '#';
        if (neg) sb[i++] = '-';
        if (tdigit6 > 0) sb[i++] = digit[tdigit6];
        if (tdigit6 > 0 || tdigit5 > 0)
        {
            sb[i++] = digit[tdigit5];
            sb[i++] = digit[tdigit4];
            sb[i++] = digit[tdigit3];
            sb[i++] = digit[tdigit2];
        }
        else if (tdigit4 > 0)
        {
            sb[i++] = digit[tdigit4];
            sb[i++] = digit[tdigit3];
            sb[i++] = digit[tdigit2];
        }
        else if (tdigit3 > 0)
        {
            sb[i++] = digit[tdigit3];
            sb[i++] = digit[tdigit2];
        }
        else if (tdigit2 > 0)
        {
            sb[i++] = digit[tdigit2];
        }
        sb[i++] = digit[t];

        sb.Length = i;
        return sb.ToString();
    }

    /// <summary>
    /// Rounds |val| to tenths, then right-aligns it into exactly eight characters: padding spaces,
    /// the sign just before the first digit, up to five integer digits, a point and one decimal.
    /// E.g. -12.34 gives t = 123, integer part 12 and tenths 3, takes the tens branch and yields "
    /// -12.3".
    /// </summary>
    private string FloatToStringN1(float val, StringBuilder sb)//added n1 to name to distinguish from future functions, indicates format - 1 decimal point
    {
        bool neg = (val < 0);
        // Adding 0.5 before truncating rounds halves up, e.g. 7.25 becomes 72.5 + 0.5 = 73 tenths.
        int t = (int)(Mathf.Abs(val) * 10 + .5f);
        int t2 = t / 10;
        t -= t2 * 10;

        int tdigit7 = t2 / 100000;
        t2 -= tdigit7 * 100000;
        int tdigit6 = t2 / 10000;
        t2 -= tdigit6 * 10000;
        int tdigit5 = t2 / 1000;
        t2 -= tdigit5 * 1000;
        int tdigit4 = t2 / 100;
        t2 -= tdigit4 * 100;
        int tdigit3 = t2 / 10;
        t2 -= tdigit3 * 10;

        sb.Length = 8;
        // Each branch starts at the highest non-zero digit and pads on the left, so every result
        // is eight characters wide.
        if (tdigit6 > 0)
        {
            sb[0] = neg ? '-' : ' ';
            sb[1] = digit[tdigit6];
            sb[2] = digit[tdigit5];
            sb[3] = digit[tdigit4];
            sb[4] = digit[tdigit3];
        }
        else if (tdigit5 > 0)
        {
            sb[0] = ' ';
            sb[1] = neg ? '-' : ' ';
            sb[2] = digit[tdigit5];
            sb[3] = digit[tdigit4];
            sb[4] = digit[tdigit3];
        }
        else if (tdigit4 > 0)
        {
            sb[0] = ' ';
            sb[1] = ' ';
            sb[2] = neg ? '-' : ' ';
            sb[3] = digit[tdigit4];
            sb[4] = digit[tdigit3];
        }
        else if (tdigit3 > 0)
        {
            sb[0] = ' ';
            sb[1] = ' ';
            sb[2] = ' ';
            sb[3] = neg ? '-' : ' ';
            sb[4] = digit[tdigit3];
        }
        else
        {
            // For an integer part below 10 only the sign slot precedes the units digit, e.g. 0
            // yields "     0.0".
            sb[0] = ' ';
            sb[1] = ' ';
            sb[2] = ' ';
            sb[3] = ' ';
            sb[4] = neg ? '-' : ' ';
        }
        sb[5] = digit[t2];
        sb[6] = '.';
        sb[7] = digit[t];

        return sb.ToString();
    }
}
