/*
 * Shows one saved particle, or the summed total, as a UI row. It fills text fields from a
 * SavedParticleData and places itself each frame by asking the shared manager for its row index.
 * The manager fills the row through SetParticleData or SetSumData and sets its checkmark through
 * SetIncludeInSum. The row's own buttons call Remove and ToggleIncludeInSum, which only pass
 * trackID to the manager. trackID links this row to the manager's data.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class SavedParticleDataDisplayController : MonoBehaviour
{
    public Toggle canvasToggle;
    public Button removeButton;
    public TextMeshProUGUI particleIDValue, particleTypeValue, particleTimeSavedValue;
    public TextMeshProUGUI chargeValue, initialMomentumValue, currentMomentumValue, finalMomentumValue;
    public TextMeshProUGUI checkmark;
    public GameObject sumLineCharge, sumLineInitialMomentum, sumLineCurrentMomentum, sumLineFinalMomentum;

    /// <summary>
    /// Set only in SetParticleData; the summed row never sets it, so it keeps the default 0.
    /// </summary>
    [HideInInspector]
    public int trackID = 0;

    private SavedParticleDataDisplayManager savedParticleDataDisplayManager;
    /// <summary>
    /// One decimal place for energies and momentum components, e.g. 12.34 shows as "12.3".
    /// </summary>
    private string format = "0.0";
    /// <summary>
    /// White at alpha 26 of 255 (about 10% opacity), used for the sum row's toggle background.
    /// </summary>
    private Color32 sumBkgdColor = new Color32(255, 255, 255, 26);
    private Color32 sumTextColor = new Color32(255, 255, 255, 255);

    // Start is called before the first frame update
    void Start() {
        // The manager sets its instance in Awake. Rows are spawned inactive, so this Start runs
        // only once the row is first activated.
        savedParticleDataDisplayManager = SavedParticleDataDisplayManager.instance;
    }


     // Update is called once per frame
    void Update()
    {
        // GetRow gives this track's list index, or the count of rows in use if the ID is absent,
        // which puts the sum row just below the last saved row.
        int iRow = savedParticleDataDisplayManager.GetRow(trackID);
        // Rows step down 0.25 units from -0.65: row 0 sits at y -0.65 and row 2 at -1.15.
        this.transform.localPosition = Vector3.up*(iRow*-0.25f - 0.65f);
    }


    /// <summary>
    /// Each energy-momentum field reads "E, px, py, pz". All text takes the track's sprite colour,
    /// and the checkmark starts hidden.
    /// </summary>
    public void SetParticleData(SavedParticleData savedParticleData, float savedTime) {

        trackID = savedParticleData.trackID;
        particleIDValue.text = (savedParticleData.trackID).ToString("0");
        particleTypeValue.text = savedParticleData.particleType;
        particleTimeSavedValue.text = savedTime.ToString("0.000");

        chargeValue.text = savedParticleData.charge.ToString("0");

        initialMomentumValue.text = savedParticleData.initialEnergy.ToString(format)
            + ", " 
            + savedParticleData.initialMomentum.x.ToString(format) 
            + ", " 
            + savedParticleData.initialMomentum.y.ToString(format)
            + ", " 
            + savedParticleData.initialMomentum.z.ToString(format);

        currentMomentumValue.text = savedParticleData.currentEnergy.ToString(format)
            + ", " 
            + savedParticleData.currentMomentum.x.ToString(format) 
            + ", " 
            + savedParticleData.currentMomentum.y.ToString(format)
            + ", " 
            + savedParticleData.currentMomentum.z.ToString(format);

        finalMomentumValue.text = savedParticleData.finalEnergy.ToString(format)
            + ", " 
            + savedParticleData.finalMomentum.x.ToString(format) 
            + ", " 
            + savedParticleData.finalMomentum.y.ToString(format)
            + ", " 
            + savedParticleData.finalMomentum.z.ToString(format);


        checkmark.enabled = false;

        Color32 color = savedParticleData.spriteColor;
        particleIDValue.color = color;
        particleTypeValue.color = color;
        particleTimeSavedValue.color = color;
        chargeValue.color = color;
        initialMomentumValue.color = color;
        currentMomentumValue.color = color;
        finalMomentumValue.color = color;
    }


    /// <summary>
    /// Turns this row into the read-only sum row: the toggle and remove button stop responding, ID,
    /// type and time are hidden, and the checkmark is reused as an "=Sum" label. It is called after
    /// every change to the total and overwrites the same fields each time.
    /// </summary>
    public void SetSumData(SavedParticleData summedParticleData) {

        canvasToggle.image.color = sumBkgdColor;
        canvasToggle.enabled = false;
        removeButton.image.enabled = false;
        removeButton.enabled = false;
        particleIDValue.enabled = false;
        particleTypeValue.enabled = false;
        particleTimeSavedValue.enabled = false;
        checkmark.enabled = true;
        checkmark.text = "=Sum";

        // Charge prints with no decimals, so a summed charge of zero shows as "0".
        chargeValue.text = summedParticleData.charge.ToString("0");

        initialMomentumValue.text = summedParticleData.initialEnergy.ToString(format)
            + ", " 
            + summedParticleData.initialMomentum.x.ToString(format) 
            + ", " 
            + summedParticleData.initialMomentum.y.ToString(format)
            + ", " 
            + summedParticleData.initialMomentum.z.ToString(format);

        currentMomentumValue.text = summedParticleData.currentEnergy.ToString(format)
            + ", " 
            + summedParticleData.currentMomentum.x.ToString(format) 
            + ", " 
            + summedParticleData.currentMomentum.y.ToString(format)
            + ", " 
            + summedParticleData.currentMomentum.z.ToString(format);

        finalMomentumValue.text = summedParticleData.finalEnergy.ToString(format)
            + ", " 
            + summedParticleData.finalMomentum.x.ToString(format) 
            + ", " 
            + summedParticleData.finalMomentum.y.ToString(format)
            + ", " 
            + summedParticleData.finalMomentum.z.ToString(format);
        
        chargeValue.color = sumTextColor;
        initialMomentumValue.color = sumTextColor;
        currentMomentumValue.color = sumTextColor;
        finalMomentumValue.color = sumTextColor;
        checkmark.color = sumTextColor;
    }


    /// <summary>
    /// Checkmark visibility mirrors the manager's includeInSum flag for this track.
    /// </summary>
    public void SetIncludeInSum(bool enabled) {

        checkmark.enabled = enabled;
    }


    /// <summary>
    /// Both handlers only pass trackID on. The manager changes its lists and the sum, and rows move
    /// themselves in their next Update.
    /// </summary>
    public void Remove() {

        savedParticleDataDisplayManager.RemoveItem(trackID);
    }


    public void ToggleIncludeInSum() {

        savedParticleDataDisplayManager.ToggleIncludeInSum(trackID);
    }
}
