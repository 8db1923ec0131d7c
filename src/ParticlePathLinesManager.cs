using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// https://forum.unity.com/threads/drawing-a-thick-line.536068/
/// 
/// Particle path lines manager. This manager holds a set of ParticlePathLinesController to display the particles' path lines of the event. 
/// </summary>
public class ParticlePathLinesManager : MonoBehaviour
{
    public GameObject pathLinesControllerPrefab;

    // we only need one because drawing is instanced efficiently
    public GameObject linesDrawerPrefab;
    private GameObject linesDrawerGO;
    private LinesDrawer linesDrawer;

    private int nParticlePathLinesControllersInUse;
    private EventManager eventManager;
    private List<ParticlePathLinesController> particlePathLinesControllers = new List<ParticlePathLinesController>(Const.Types);

    // single instance singleton
    public static ParticlePathLinesManager instance { get; private set; }
    void Awake()
    {
        instance = this;
    }

    // Start is called before the first frame update
    void Start()
    {
        for (int i = 0; i < Const.Types; i++) {
            GameObject pathLinesControllerGO = Instantiate(pathLinesControllerPrefab, Vector3.zero, Quaternion.identity, transform);
            // maintain the small relative offset while springing to life
            pathLinesControllerGO.transform.localPosition = Vector3.zero;
            // ParticlePathLinesManager interacts directly with ParticlePathLinesController
            // everything else goes through the manager
            particlePathLinesControllers.Add(pathLinesControllerGO.GetComponent<ParticlePathLinesController>());
        }
        eventManager = EventManager.instance;
        eventManager.OnEventParsing += Kill;
        eventManager.OnEventLoaded += DrawLines;
        // this is also very greedy
        linesDrawerGO = Instantiate(linesDrawerPrefab, Vector3.zero, Quaternion.identity, transform);
        // maintain the small relative offset while springing to life
        linesDrawerGO.transform.localPosition = Vector3.zero;
        // now you can name the Prefab instance as you want
        linesDrawerGO.name = "PathLinesDrawer";
        linesDrawer = linesDrawerGO.GetComponent<LinesDrawer>();
        // this will always be too greedy because the mesh will be instantiated with this capacity at least
        // although its filled up to zero
        linesDrawer.Initialize(Const.Measurements);
    }

    void DrawLines()
    {
        nParticlePathLinesControllersInUse = 0;
        linesDrawer.ClearAndReset();
        foreach(var countByTypePair in eventManager.particleCountByType) {
            ParticlePathLinesController pppc = GetNextParticlePathLinesController();
            pppc.DrawLines(countByTypePair, ref linesDrawer);
        }
        linesDrawer.Draw();
        ShowAllLines();
        return;
    }

    /// <summary>
    /// Hide the particle path lines.
    /// </summary>
    public void HideAllLines()
    {
        linesDrawerGO.SetActive(false);
    }

    /// <summary>
    /// Show the particle path lines.
    /// </summary>
    public void ShowAllLines()
    {
        linesDrawerGO.SetActive(true);
    }

    public void RescaleAllLines(float scale) {
        linesDrawer.RescaleAllLines(scale);
    }

    public void SetDisplayStateByType(int typeIndex, bool bStateOnOff){
        // this function must not be used to set individual particle visibilities
        int nParticles = eventManager.particleCountByType[typeIndex];
        int particleFirstIndex = eventManager.particleFirstIndexByType[typeIndex];
        int particleLastIndex = particleFirstIndex + nParticles;
        for (int i = particleFirstIndex; i < particleLastIndex; i++) {
            ParticleData pd = eventManager.particles[i];
            if (bStateOnOff) {
                // show this particles if all particles of the type are visible
                pd.isHidden &= ~ParticleData.typeBit;
            }
            else {
                // always hide this particles
                pd.isHidden |= ParticleData.typeBit;
            }
        }
        ShowLinesForVisibleParticles();
        return;
    }

    public void ShowLinesForVisibleParticles() {
        linesDrawer.Reset();
        for(int i = 0; i < nParticlePathLinesControllersInUse; ++i) {
            ParticlePathLinesController pppc = particlePathLinesControllers[i];
            pppc.SetDisplayStateByParticleVisibility();
        }
        linesDrawer.Draw();
        return;
    }



    public ParticlePathLinesController GetNextParticlePathLinesController() {
        int thisController = nParticlePathLinesControllersInUse;
        nParticlePathLinesControllersInUse++;
        int count = particlePathLinesControllers.Count;
        if(nParticlePathLinesControllersInUse > count) {
            while(nParticlePathLinesControllersInUse > count) {
                count += count / 2;
            }
            particlePathLinesControllers.Capacity = count;
            int extraRequired = count - particlePathLinesControllers.Count;
            for(int i = 0; i < extraRequired; i++) {
                GameObject pathLinesControllerGO = Instantiate(pathLinesControllerPrefab, Vector3.zero, Quaternion.identity, transform);
                // maintain the small relative offset while springing to life
                pathLinesControllerGO.transform.localPosition = Vector3.zero;
                // ParticlePathLinesManager interacts directly with ParticlePathLinesController
                // everything else goes through the manager
                particlePathLinesControllers.Add(pathLinesControllerGO.GetComponent<ParticlePathLinesController>());
            }
        }
        return particlePathLinesControllers[thisController];
    }

    public void Kill() {
        for(int i = 0; i < nParticlePathLinesControllersInUse; ++i) {
            ParticlePathLinesController pppc = particlePathLinesControllers[i];
            pppc.Kill();
        }
        nParticlePathLinesControllersInUse = 0;
        return;
    }
}
