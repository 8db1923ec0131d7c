/*
 * Keeps up to 16 saved particle tracks in a fixed pool of data objects, display rows and
 * controllers, created once in Start and reused. The three lists stay index-aligned: the first
 * nRowsInUse entries are the visible rows in display order, and the rest are spares. SaveParticle
 * adds or refreshes a track, RemoveItem and ClearList free rows, and ToggleIncludeInSum flips a
 * track's flag. Each change that affects the total recomputes the sum row from scratch.
 */
using System.Collections.Generic;
using UnityEngine;

public class SavedParticleDataDisplayManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake so that rows and Start, which read it later, find it; a second manager would
    /// replace the first.
    /// </summary>
    public static SavedParticleDataDisplayManager instance { get; private set; }

    private void Awake() {
        instance = this;
    }


    public GameObject savedParticleDataDisplayPrefab;
    /// <summary>
    /// Entry i of these three lists describes the same row, so every remove or reorder must apply
    /// to all three.
    /// </summary>
    private List<SavedParticleData> savedParticleData = new List<SavedParticleData>(Const.DisplayRows);//SavedParticleData object is allocated by new
    private List<GameObject> displayGOs = new List<GameObject>(Const.DisplayRows);//Game Object is allocated by Instantiate()
    private List<SavedParticleDataDisplayController> controllers = new List<SavedParticleDataDisplayController>(Const.DisplayRows);//Controller is found by GetComponent()
    /// <summary>
    /// Count of leading entries in use, from 0 to 16; GetRow, the sum and ClearList read only this
    /// prefix.
    /// </summary>
    private int nRowsInUse;

    private List<ParticleDataMeasurement> particleMeasurements;
    private SavedParticleData summedParticleData = new SavedParticleData();
    private GameObject sumDisplayGO;
    private SavedParticleDataDisplayController sumController;

    private TimeManager timeManager;
    private EventManager eventManager;


    // Start is called before the first frame update
    void Start()
    {
        // Pool size 16 must agree with IsFull and with the guard in SaveParticle.
        for (int i=0; i<Const.DisplayRows; i++) {

            // allocate memory for each data and display and controller objects just once (avoid allocating memory after that)
            savedParticleData.Add(new SavedParticleData());

            GameObject newGO = Instantiate(savedParticleDataDisplayPrefab,this.transform);
                newGO.SetActive(false);
                newGO.transform.localPosition = Vector3.zero;
                newGO.transform.localScale = Vector3.one;
            displayGOs.Add(newGO);

            SavedParticleDataDisplayController newController = newGO.GetComponent<SavedParticleDataDisplayController>();
            controllers.Add(newController);
        }

        nRowsInUse = 0;

        // The sum row is a separate prefab instance outside the pool, with its sum lines turned
        // on.
        sumDisplayGO = Instantiate(savedParticleDataDisplayPrefab,this.transform);
            sumDisplayGO.SetActive(false);
            sumDisplayGO.transform.localPosition = Vector3.zero;
            sumDisplayGO.transform.localScale = Vector3.one;
        sumController = sumDisplayGO.GetComponent<SavedParticleDataDisplayController>();
        sumController.sumLineCharge.SetActive(true);
        sumController.sumLineInitialMomentum.SetActive(true);
        sumController.sumLineCurrentMomentum.SetActive(true);
        sumController.sumLineFinalMomentum.SetActive(true);

        summedParticleData.trackID = -99999;
        ClearSummedParticleData();

        particleMeasurements = EventManager.instance.particleMeasurements;
        timeManager = TimeManager.instance;
        eventManager = EventManager.instance;

        // Loading a new event empties the list through ClearList.
        eventManager.OnEventLoaded += ClearList;
    }


    public bool IsFull() {
        return nRowsInUse >= Const.DisplayRows;
    }


    /// <summary>
    /// Linear search over rows in use; an unknown ID gets nRowsInUse, one past the last row.
    /// </summary>
    public int GetRow(int trackID) {
        for (int i=0; i<nRowsInUse; i++) {
            if (savedParticleData[i].trackID==trackID) {
                return i;
            }
        }
        return nRowsInUse;
    }


    public void SaveParticle(ParticleData particleData, int currentMeasurementIndex) {

        // With 16 rows in use the call returns at once, before the lookup for an already saved
        // track below.
        if (nRowsInUse >= Const.DisplayRows) {
            return;
        }

        float savedTime = timeManager.GetCurrentTime();
        int iParticleType = particleData.particleTypeIndex;
        float particleMass = eventManager.massByIndex[iParticleType];

        Vector3 currentMomentum = particleMeasurements[currentMeasurementIndex].momentum;
        // E = sqrt(|p|^2 + m^2): p = (3,0,0) with m = 4 gives E = 5.
        float currentEnergy = Mathf.Sqrt(currentMomentum.sqrMagnitude + particleMass*particleMass);


        // If the particle already in this list, update it's Current values and Spawn Location:
        GameObject displayGO;
        SavedParticleDataDisplayController controller;
        int iData = 0;
        // A track already listed keeps its initial and final values and takes only the new current
        // momentum and energy, then its row is redrawn with the new saved time.
        for (iData=0; iData<nRowsInUse; iData++) {

            if (savedParticleData[iData].trackID==particleData.trackID) {

                savedParticleData[iData].currentMomentum = currentMomentum;
                savedParticleData[iData].currentEnergy = currentEnergy;

                displayGO = displayGOs[iData];
                displayGO.transform.localPosition = Vector3.up*(iData*-0.25f - 0.65f);
                displayGO.transform.localScale = Vector3.one;

                controller = controllers[iData];
                controller.SetParticleData(savedParticleData[iData], savedTime);
                UpdateSavedParticleDataSum();
                return;
            }
        }


        // Create a new particle to Save:
        Vector3 initialMomentum = particleMeasurements[particleData.measurementsFirstIndex].momentum;
        float initialEnergy = Mathf.Sqrt(initialMomentum.sqrMagnitude + particleMass*particleMass);

        Vector3 finalMomentum = particleMeasurements[particleData.measurementsLastIndex].momentum;
        float finalEnergy = Mathf.Sqrt(finalMomentum.sqrMagnitude + particleMass*particleMass);


        // Update and Display:
        iData = nRowsInUse++;

        SavedParticleData savedParticleDataTemp = savedParticleData[iData];

        savedParticleDataTemp.trackID = particleData.trackID;
        savedParticleDataTemp.particleType = eventManager.typeByIndex[iParticleType];
        savedParticleDataTemp.charge = eventManager.chargeByIndex[iParticleType];
        savedParticleDataTemp.spriteColor = eventManager.spriteColorByIndex[iParticleType];
        // A new row always starts outside the sum, which also clears a flag left on this pooled
        // object by a removed track.
        savedParticleDataTemp.includeInSum = false;
        savedParticleDataTemp.initialMomentum = initialMomentum;
        savedParticleDataTemp.initialEnergy = initialEnergy;
        savedParticleDataTemp.currentMomentum = currentMomentum;
        savedParticleDataTemp.currentEnergy = currentEnergy;
        savedParticleDataTemp.finalMomentum = finalMomentum;
        savedParticleDataTemp.finalEnergy = finalEnergy;

        controller = controllers[iData];
        controller.SetParticleData(savedParticleData[iData], savedTime);
        UpdateSavedParticleDataSum();


        displayGO = displayGOs[iData];
        displayGO.transform.localPosition = Vector3.up*(iData*-0.25f - 0.65f);
        displayGO.transform.localScale = Vector3.one;

        // Activating last means the row's first Start and Update see its data already set.
        displayGO.SetActive(true);
    }


    /// <summary>
    /// Takes the matched entry out of all three lists and appends it at the end, so later rows
    /// shift up one index and the freed objects join the spares. For rows A, B, C, removing B
    /// leaves A and C in use and B as a spare. The sum is recomputed while the lists are one short,
    /// which works because it reads only the first nRowsInUse entries. Unknown IDs change nothing.
    /// </summary>
    public void RemoveItem(int trackID) {

        int totalCount = nRowsInUse;

        for (int i=0; i<totalCount; i++) {

            if (savedParticleData[i].trackID==trackID) {

                SavedParticleData dataTemp = savedParticleData[i];
                GameObject goTemp = displayGOs[i];
                SavedParticleDataDisplayController controllerTemp = controllers[i];

                goTemp.SetActive(false);

                savedParticleData.RemoveAt(i);
                displayGOs.RemoveAt(i);
                controllers.RemoveAt(i);
                nRowsInUse--;

                UpdateSavedParticleDataSum();

                savedParticleData.Add(dataTemp);
                displayGOs.Add(goTemp);
                controllers.Add(controllerTemp);

                return;
            }
        }
    }


    /// <summary>
    /// Flips the flag, mirrors it on the row's checkmark, then recomputes the sum; unknown IDs
    /// change nothing.
    /// </summary>
    public void ToggleIncludeInSum(int trackID) {

        for (int i=0; i<nRowsInUse; i++) {
            if (savedParticleData[i].trackID==trackID) {

                savedParticleData[i].includeInSum = !savedParticleData[i].includeInSum;

                SavedParticleDataDisplayController controller = controllers[i];
                controller.SetIncludeInSum(savedParticleData[i].includeInSum);
                
                UpdateSavedParticleDataSum();

                return;
            }
        }
    }


    /// <summary>
    /// Hides the rows in use and resets the count; their data objects stay as they are and are
    /// overwritten when reused.
    /// </summary>
    public void ClearList() {

        for (int i=0; i<nRowsInUse; i++) {

            GameObject displayGO = displayGOs[i];
            displayGO.SetActive(false);
        }
        nRowsInUse=0;

        sumDisplayGO.SetActive(false);
        ClearSummedParticleData();
    }


    private void ClearSummedParticleData() {

        summedParticleData.charge = 0.0f;
        summedParticleData.initialMomentum = Vector3.zero;
        summedParticleData.currentMomentum = Vector3.zero;
        summedParticleData.finalMomentum = Vector3.zero;
        summedParticleData.initialEnergy = 0.0f;
        summedParticleData.currentEnergy = 0.0f;
        summedParticleData.finalEnergy = 0.0f;
    }


    /// <summary>
    /// Rebuilds the total from zero over the rows in use, adding charge and energies as numbers and
    /// momenta as vectors. The sum row stays visible whenever any row is included, even if the
    /// result is zero, e.g. charges +1 and -1.
    /// </summary>
    private void UpdateSavedParticleDataSum() {

        ClearSummedParticleData();

        bool summedOnce = false;
        for (int i=0; i<nRowsInUse; i++) {
            if (savedParticleData[i].includeInSum) {

                summedOnce = true;

                summedParticleData.charge += savedParticleData[i].charge;
                summedParticleData.initialMomentum += savedParticleData[i].initialMomentum;
                summedParticleData.currentMomentum += savedParticleData[i].currentMomentum;
                summedParticleData.finalMomentum += savedParticleData[i].finalMomentum;
                summedParticleData.initialEnergy += savedParticleData[i].initialEnergy;
                summedParticleData.currentEnergy += savedParticleData[i].currentEnergy;
                summedParticleData.finalEnergy += savedParticleData[i].finalEnergy;
            }
        }

        // Updated even while hidden, so the row is current when it next appears.
        sumController.SetSumData(summedParticleData);
        sumDisplayGO.SetActive(summedOnce);
    }
}
