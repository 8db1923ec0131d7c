using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class DetectorModelManager : MonoBehaviour
{
    private Dictionary<string, UnityEngine.Material> uniqueMaterials = new Dictionary<string, UnityEngine.Material>();
    private Dictionary<string, List<UnityEngine.Material>> modelMaterials = new Dictionary<string, List<UnityEngine.Material>>();
    private Dictionary<string, List<float>> modelEmissions = new Dictionary<string, List<float>>();
    private Dictionary<string, GameObject> modelObjects = new Dictionary<string, GameObject>();
    private List<GameObject> containerObjects = new List<GameObject>();
    private List<GameObject> cryostatObjects = new List<GameObject>();

    bool eklmContainerRenderQueueChanged;
    bool cryostatRenderQueueChanged;

    public GameObject activeModelsParent;
    public GameObject passiveModelsParent;
    public GameObject containersParent;
    public GameObject detectorIdentifiers;

    public bool initialVisibility_Active_ARICH_AerogelSupport;
    public float initialTransparency_Active_ARICH_AerogelSupport;
    public bool initialVisibility_Active_ARICH_ModuleWindow;
    public float initialTransparency_Active_ARICH_ModuleWindow;
    public bool initialVisibility_Active_BKLM_Gas;
    public float initialTransparency_Active_BKLM_Gas;
    public bool initialVisibility_Active_BKLM_Scint;
    public float initialTransparency_Active_BKLM_Scint;
    public bool initialVisibility_Active_CDC;
    public float initialTransparency_Active_CDC;
    public bool initialVisibility_Active_ECL;
    public float initialTransparency_Active_ECL;
    public bool initialVisibility_Active_EKLM;
    public float initialTransparency_Active_EKLM;
    public bool initialVisibility_Active_PXD;
    public float initialTransparency_Active_PXD;
    public bool initialVisibility_Active_SVD;
    public float initialTransparency_Active_SVD;
    public bool initialVisibility_Active_TOP_Cuttest;
    public float initialTransparency_Active_TOP_Cuttest;
    public bool initialVisibility_Active_TOP_Sensitive;
    public float initialTransparency_Active_TOP_Sensitive;
    public bool initialVisibility_Passive_ARICH;
    public float initialTransparency_Passive_ARICH;
    public bool initialVisibility_Passive_BKLM;
    public float initialTransparency_Passive_BKLM;
    public bool initialVisibility_Passive_CDC;
    public float initialTransparency_Passive_CDC;
    public bool initialVisibility_Passive_Coil;
    public float initialTransparency_Passive_Coil;
    public bool initialVisibility_Passive_Cryostat;
    public float initialTransparency_Passive_Cryostat;
    public bool initialVisibility_Passive_IR;
    public float initialTransparency_Passive_IR;
    public bool initialVisibility_Passive_PXD;
    public float initialTransparency_Passive_PXD;
    public bool initialVisibility_Passive_SVD;
    public float initialTransparency_Passive_SVD;
    public bool initialVisibility_Passive_TOP;
    public float initialTransparency_Passive_TOP;

    public static DetectorModelManager instance { get; private set; }

    public Canvas timeBoardCanvas1;
    public Canvas timeBoardCanvas2;
    public Canvas timeBoardCanvas3;
    public Canvas timeBoardCanvas4;
    [HideInInspector] public bool introFinished = false;

    public GameObject countdown1;
    public GameObject countdown2;
    public GameObject countdown3;
    public GameObject countdown4;
    private string[] digit = { "9", "8", "7", "6", "5", "4", "3", "2", "1", "0" };

    private void Awake()
    {
        instance = this;
    }

    void Start()
    {
        SetupModelObjects();
        StartCoroutine(FadeContainer());
    }

    private void SetupModelObjects()
    {
        //make identifiers invisible
        detectorIdentifiers.SetActive(false);

        //loop to set up each active model
        foreach(Transform child in activeModelsParent.transform)
        {
            GameObject go = child.gameObject;
            string name = go.name;

            //add to models dictionary
            modelObjects.Add(name, go);

            //consolidate meshes for relevant models
            if (name.Equals("Active_SVD"))
            {
                CombineMeshes(child, go, 1);
            }
            else if (name.Equals("Active_PXD"))
            {
                CombineMeshes(child, go, 1);
            }
            else if (name.Equals("Active_TOP_Sensitive"))
            {
                CombineMeshes(child, go, 1);
            }
            else if (name.Equals("Active_TOP_Cuttest"))
            {
                CombineMeshes(child, go, 1);
            }
            else if (name.Equals("Active_EKLM"))
            {
                CombineMeshes(child, child.Find("Endcap_1").gameObject, 4);
                CombineMeshes(child, child.Find("Endcap_2").gameObject, 4);
            }
            else if (name.Equals("Active_BKLM_Gas"))
            {
                CombineMeshes(child, go, 1);
            }
            else if (name.Equals("Active_BKLM_Scint"))
            {
                CombineMeshes(child, go, 9);
            }

            //gather the list of materials for this model
            GatherMaterials(go, go.name);
        }

        //loop to set up each passive model
        foreach (Transform child in passiveModelsParent.transform)
        {
            GameObject go = child.gameObject;
            string name = go.name;

            //add to models dictionary
            modelObjects.Add(name, go);

            if (name.Contains("Cryostat")) { cryostatObjects.Add(go); }
            else if (name.Equals("Passive_TOP"))
            {
                //first level 0 is Passive_TOP
                //second level 1 is Passive_TOP/subobjects and Passive_TOP/Top
                //our desitination is a parent at level 2 = undefined/Beast2/Passive_TOP
                //Passive_TOP/subobjects at level 3
                //and Passive_TOP/Top at level 4

                CombineMeshes(child, child.Find("subobjects").gameObject, 2);
                CombineMeshes(child, child.Find("Top").gameObject, 4);
                
            }

            //gather the list of materials for this model
            GatherMaterials(go, name);
        }

        //loop to set up each container
        foreach (Transform child in containersParent.transform)
        {
            GameObject go = child.gameObject;
            string name = go.name;

            //add to models list
            containerObjects.Add(go);

            //gather the list of materials for this model
            GatherMaterials(go, name);
        }

        //start with the containers fully opaque
        SetContainerTransparency(1.0f);

        ToggleModel("Active_ARICH_AerogelSupportPlate", initialVisibility_Active_ARICH_AerogelSupport);
        SetModelTransparency("Active_ARICH_AerogelSupportPlate", initialTransparency_Active_ARICH_AerogelSupport);
        ToggleModel("Active_ARICH_ModuleWindow", initialVisibility_Active_ARICH_ModuleWindow);
        SetModelTransparency("Active_ARICH_ModuleWindow", initialTransparency_Active_ARICH_ModuleWindow);
        ToggleModel("Active_BKLM_Gas", initialVisibility_Active_BKLM_Gas);
        SetModelTransparency("Active_BKLM_Gas", initialTransparency_Active_BKLM_Gas);
        ToggleModel("Active_BKLM_Scint", initialVisibility_Active_BKLM_Scint);
        SetModelTransparency("Active_BKLM_Scint", initialTransparency_Active_BKLM_Scint);
        ToggleModel("Active_CDC", initialVisibility_Active_CDC);
        SetModelTransparency("Active_CDC", initialTransparency_Active_CDC);
        ToggleModel("Active_ECL", initialVisibility_Active_ECL);
        SetModelTransparency("Active_ECL", initialTransparency_Active_ECL);
        ToggleModel("Active_EKLM", initialVisibility_Active_EKLM);
        SetModelTransparency("Active_EKLM", initialTransparency_Active_EKLM);
        ToggleModel("Active_PXD", initialVisibility_Active_PXD);
        SetModelTransparency("Active_PXD", initialTransparency_Active_PXD);
        ToggleModel("Active_SVD", initialVisibility_Active_SVD);
        SetModelTransparency("Active_SVD", initialTransparency_Active_SVD);
        ToggleModel("Active_TOP_Cuttest", initialVisibility_Active_TOP_Cuttest);
        SetModelTransparency("Active_TOP_Cuttest", initialTransparency_Active_TOP_Cuttest);
        ToggleModel("Active_TOP_Sensitive", initialVisibility_Active_TOP_Sensitive);
        SetModelTransparency("Active_TOP_Sensitive", initialTransparency_Active_TOP_Sensitive);

        ToggleModel("Passive_ARICH", initialVisibility_Passive_ARICH);
        SetModelTransparency("Passive_ARICH", initialTransparency_Passive_ARICH);
        ToggleModel("Passive_BKLM", initialVisibility_Passive_BKLM);
        SetModelTransparency("Passive_BKLM", initialTransparency_Passive_BKLM);
        ToggleModel("Passive_CDC", initialVisibility_Passive_CDC);
        SetModelTransparency("Passive_CDC", initialTransparency_Passive_CDC);
        ToggleModel("Passive_Coil", initialVisibility_Passive_Coil);
        SetModelTransparency("Passive_Coil", initialTransparency_Passive_Coil);
        ToggleModel("Passive_IR", initialVisibility_Passive_IR);
        SetModelTransparency("Passive_IR", initialTransparency_Passive_IR);
        ToggleModel("Passive_PXD", initialVisibility_Passive_PXD);
        SetModelTransparency("Passive_PXD", initialTransparency_Passive_PXD);
        ToggleModel("Passive_SVD", initialVisibility_Passive_SVD);
        SetModelTransparency("Passive_SVD", initialTransparency_Passive_SVD);
        ToggleModel("Passive_TOP", initialVisibility_Passive_TOP);
        SetModelTransparency("Passive_TOP", initialTransparency_Passive_TOP);


        //now that we are all set up
        //set details for the interfaces
        InterfaceManager.instance.InitializeBelleIIModelInterfaces();
    }

    void CombineMeshes(Transform parent, GameObject go, int depth)
    {
        //https://docs.unity3d.com/ScriptReference/Mesh.CombineMeshes.html

        //find all the mesh filters in all the child objects
        MeshFilter[] meshFilters = go.GetComponentsInChildren<MeshFilter>();

        //set up the array of combine instances for the submeshes to combine
        CombineInstance[] combine = new CombineInstance[meshFilters.Length];

        //instaintiate the parent and name it with a ""_Combined" suffix
        GameObject newParent = Instantiate(meshFilters[0].gameObject, Vector3.zero, Quaternion.identity, parent);
        newParent.transform.localPosition = Vector3.zero;
        newParent.name = go.name + "_Combined";

        //add in each mesh
        for (int i = 0; i < meshFilters.Length; i++)
        {
            //the the mesh from a mesh filter
            combine[i].mesh = meshFilters[i].sharedMesh;

            //store local transform
            Transform tr = meshFilters[i].transform;

            //store the combined matrix, initially just the local transform
            Matrix4x4 mat = Matrix4x4.TRS(tr.localPosition, tr.localRotation, tr.localScale);
            
            //walk back up the object chain, combining transforms at every level to get us to the desired depth
            for (int j = 1; j < depth; j++)
            {
                //get the next level up's transform
                tr = tr.parent;

                //create a matrix for it
                Matrix4x4 localToParent = Matrix4x4.TRS(tr.localPosition, tr.localRotation, tr.localScale);

                //combine it together with the current matrix
                mat = localToParent * mat;
            }

            //store the combiona matrix
            combine[i].transform = mat;

            //turn off all the meshes
            meshFilters[i].gameObject.SetActive(false);
        }

        //create a new mesh to combine the meshes into
        newParent.GetComponent<MeshFilter>().mesh = new Mesh();

        //combine the meshes, using the above combin definitions
        newParent.GetComponent<MeshFilter>().mesh.CombineMeshes(combine);
    }

    void AddHighlighterToTopLevelModelObjects()
    {
        //add a highlighter to each top-level model object
        //for coloring of the Model Chooser Atlas sprites
        foreach (KeyValuePair<string, GameObject> pair in modelObjects)
        {
            GameObject detectorObject = pair.Value;
            detectorObject.AddComponent<MeshHighlighter>();
        }
    }

    void AddMeshColliderToGeometryModelObjects()
    {
        //add a mesh collider to each model object that has Mesh Filter
        //this allows us to hit them when raycasting and
        //reports them correctly to our interface manager for proper information printing
        Transform[] allChildren = activeModelsParent.transform.parent.gameObject.GetComponentsInChildren<Transform>();
        foreach (Transform child in allChildren)
        {
            MeshFilter mf = child.gameObject.GetComponent<MeshFilter>();
            if (mf)
            {
                MeshCollider mc = child.gameObject.AddComponent<MeshCollider>();
                mc.sharedMesh = mf.mesh;
                mc.convex = true;
                mc.isTrigger = true;
            }
        }
    }

    public void ToggleModel(string modelName, bool onOffVal)
    {
        //turn a detector on or off
        GameObject go;
        if (modelObjects.TryGetValue(modelName, out go))
        {
            go.SetActive(onOffVal);
        }
    }

    public void SetModelTransparency(string modelName, float alpha)
    {
        //set the transparency of a model
        GameObject go;
        if (modelObjects.TryGetValue(modelName, out go))
        {
            SetTransparencyForGameObjectAndChildren(go, alpha);
        }
    }

    private void SetContainerTransparency(float alpha)
    {
        //set the transparency of a container
        //and all container children
        foreach (GameObject go in containerObjects)
        {
            if (!eklmContainerRenderQueueChanged && alpha < 1.0f && go.name.Equals("eklm-container") && modelMaterials.ContainsKey(go.name))
            {
                eklmContainerRenderQueueChanged = true;
                foreach (UnityEngine.Material m in modelMaterials[go.name])
                {
                    m.renderQueue = 3050;
                }
            }
            SetTransparencyForGameObjectAndChildren(go, alpha);
        }
        foreach(GameObject cryostat in cryostatObjects)
        {
            if (!cryostatRenderQueueChanged && alpha < 1.0f && modelMaterials.ContainsKey(cryostat.name))
            {
                cryostatRenderQueueChanged = true;
                foreach (UnityEngine.Material m in modelMaterials[cryostat.name])
                {
                    m.renderQueue = 3050;
                }
            }
            if (alpha >= initialTransparency_Passive_Cryostat)
            {
                SetTransparencyForGameObjectAndChildren(cryostat, alpha);
            }
        }
    }

    private void GatherMaterials(GameObject go, string goName)
    {
        //when a model gets stored in a collider, we need to instantiate a copy of its material
        //to be able to custom alter that object's transparency/visibility
        //if we don't do this, every other model that uses that same meterial will also have its settings changed
        //this is a workaround to "materials" that are actually hybrid mesh objects with multiple materials applied to them
        //https://answers.unity.com/questions/1228452/copying-all-child-materials-from-an-object-to-some.html

        //order is important here, because we record the materials, then create unique ones, finally we record these
        modelMaterials[goName] = new List<UnityEngine.Material>();
        modelEmissions[goName] = new List<float>();

        Renderer[] renderers = go.GetComponentsInChildren<Renderer>();
        for (int i = 0; i < renderers.Length; i++)
        {
            // Make copies of these materials
            UnityEngine.Material[] materialsInstances = renderers[i].sharedMaterials;
            UnityEngine.Material[] newMaterialInstances = new UnityEngine.Material[materialsInstances.Length];
            for (int j = 0; j < materialsInstances.Length; j++)
            {
                //find the key that would get us a material unique to this model
                string keyName = materialsInstances[j].name + "/" + goName;
                
                //if we haven't seen this material before, store it
                if (!uniqueMaterials.ContainsKey(keyName))
                {
                    uniqueMaterials[keyName] = Instantiate(materialsInstances[j]);
                    modelMaterials[goName].Add(uniqueMaterials[keyName]);
                    modelEmissions[goName].Add(uniqueMaterials[keyName].GetFloat("_Emission"));
                }
                
                //set the list, specific to this model, to the instantiate unique entries
                newMaterialInstances[j] = uniqueMaterials[keyName];
            }
            renderers[i].sharedMaterials = newMaterialInstances;
        }
    }

    private void SetTransparencyForGameObjectAndChildren(GameObject go, float alpha)
    {
        if (alpha >= 1.0f) { alpha = 1.0f; }

        //set the transparency of all children of a particular gameobject
        if (modelMaterials.ContainsKey(go.name))
        {
            //retrieve the list of unique materials for this model
            List<UnityEngine.Material> sharedMats = modelMaterials[go.name];
            for (int i = 0; i < sharedMats.Count; i++)
            {
                //current material
                UnityEngine.Material m = sharedMats[i];

                //current color, store, alter .a channel, reset
                //did not work by strallying local material.color.a
                Color col = m.color;
                col.a = alpha;
                m.color = col;

                //if we are fully visible
                if (alpha == 1.0f)
                {
                    //make it fully visible
                    m.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.One);
                    m.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.Zero);
                    m.SetInt("_ZWrite", 1);
                }
                else
                {
                    //turn on transparency handling, make it less visible
                    m.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
                    m.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
                    m.SetInt("_ZWrite", 1);
                }
            }
        }
    }

    public float GetTransparencyValueFromGameObjectsChildren(GameObject go)
    {
        //return the transparency value for a particular detector's renders
        if (modelMaterials.ContainsKey(go.name) && modelMaterials[go.name].Count > 0)
        {
            //so we just pull the first one, since one detector's materials should all have the same alpha value
            //this may not be a proper assumption in the future, later consider looping and asserting
            return modelMaterials[go.name][0].color.a;
        }
        else
        {
            return 1.0f;
        }
    }

    public void HighlightDetector(string detectorName, float intensity)
    {
        GameObject go;
        switch (detectorName)
        {
            case "PXD":

                //set emission for the model
                if (modelObjects.TryGetValue("Active_PXD", out go) ) {
                    SetMaterialEmissionForGameObjectAndChildren(go, intensity);
                }
                break;
            case "SVD":
                //set emission for the model
                if (modelObjects.TryGetValue("Active_SVD", out go))
                {
                    SetMaterialEmissionForGameObjectAndChildren(go, intensity);
                }
                break;
            case "CDC":
                //set emission for the model
                if (modelObjects.TryGetValue("Active_CDC", out go))
                {
                    SetMaterialEmissionForGameObjectAndChildren(go, intensity);
                }
                break;
            case "TOP":
                //set emission for the model
                if (modelObjects.TryGetValue("Active_TOP_Sensitive", out go))
                {
                    SetMaterialEmissionForGameObjectAndChildren(go, intensity);
                }
                if (modelObjects.TryGetValue("Active_TOP_Cuttest", out go))
                {
                    SetMaterialEmissionForGameObjectAndChildren(go, intensity);
                }
                break;
            case "ARICH":
                //set emission for the model
                if (modelObjects.TryGetValue("Active_ARICH_AerogelSupportPlate", out go))
                {
                    SetMaterialEmissionForGameObjectAndChildren(go, intensity);
                }
                if (modelObjects.TryGetValue("Active_ARICH_ModuleWindow", out go))
                {
                    SetMaterialEmissionForGameObjectAndChildren(go, intensity);
                }
                break;
            case "ECL":
                //set emission for the model
                if (modelObjects.TryGetValue("Active_ECL", out go))
                {
                    SetMaterialEmissionForGameObjectAndChildren(go, intensity);
                }
                break;
            case "BKLM":
                //set emission for the model
                if (modelObjects.TryGetValue("Active_BKLM_Scint", out go))
                {
                    SetMaterialEmissionForGameObjectAndChildren(go, intensity);
                }
                if (modelObjects.TryGetValue("Active_BKLM_Gas", out go))
                {
                    SetMaterialEmissionForGameObjectAndChildren(go, intensity);
                }
                break;
            case "EKLM":
                //set emission for the model
                if (modelObjects.TryGetValue("Active_EKLM", out go))
                {
                    SetMaterialEmissionForGameObjectAndChildren(go, intensity);
                }
                break;
        }
    }

    public void DeHighlightDetector(string detectorName)
    {
        HighlightDetector(detectorName, -1f);
    }

    private void SetMaterialEmissionForGameObjectAndChildren(GameObject go, float newVal)
    {
        //set the emission for all children of a particular gameobject
        //if newVal is negative, return everything to their original level
        if (modelMaterials.ContainsKey(go.name))
        {
            List<UnityEngine.Material> sharedMats = modelMaterials[go.name];
            List<float> modEmi = modelEmissions[go.name];
            for (int i = 0; i < sharedMats.Count; i++)
            {
                sharedMats[i].SetFloat("_Emission", (newVal < 0f) ? modEmi[i] : newVal);
            }
        }
    }

    int advanceFadeCounter = 0;
    void FixedUpdate()
    {
        advanceFadeCounter++;
    }

    private IEnumerator FadeContainer()
    {
        //turn off the timeboard initially
        timeBoardCanvas1.enabled = false;
        timeBoardCanvas2.enabled = false;
        timeBoardCanvas3.enabled = false;
        timeBoardCanvas4.enabled = false;

        //turn on the countdown initially
        countdown1.SetActive(true);
        countdown2.SetActive(true);
        countdown3.SetActive(true);
        countdown4.SetActive(true);

        //countdown vars
        Transform countdownTransform1 = countdown1.transform.GetChild(0);
        Transform countdownTransform2 = countdown2.transform.GetChild(0);
        Transform countdownTransform3 = countdown3.transform.GetChild(0);
        Transform countdownTransform4 = countdown4.transform.GetChild(0);

        Image countdownArc1 = countdownTransform1.Find("Foreground").GetComponent<Image>();
        Image countdownArc2 = countdownTransform2.Find("Foreground").GetComponent<Image>();
        Image countdownArc3 = countdownTransform3.Find("Foreground").GetComponent<Image>();
        Image countdownArc4 = countdownTransform4.Find("Foreground").GetComponent<Image>();

        TextMeshProUGUI countdownDigit1 = countdownTransform1.Find("Digit").GetComponent<TextMeshProUGUI>();
        TextMeshProUGUI countdownDigit2 = countdownTransform2.Find("Digit").GetComponent<TextMeshProUGUI>();
        TextMeshProUGUI countdownDigit3 = countdownTransform3.Find("Digit").GetComponent<TextMeshProUGUI>();
        TextMeshProUGUI countdownDigit4 = countdownTransform4.Find("Digit").GetComponent<TextMeshProUGUI>();

        while (EventManager.instance.eventLabels.Count == 0)
        {
            yield return null;
        }
        //start fading after a two second delay
        yield return new WaitForSeconds(2.0f);

        //calculate the number of frames per second
        int frameCountPerSecond = (int)((1.0f / Time.fixedDeltaTime) + 0.5f);
        //calculate the number of frames it will take to ramp the fading
        int countdownFrameCount = 10 * frameCountPerSecond;

        bool paused = TimeManager.instance.GetPausedStatus();
        advanceFadeCounter = 0;
        for (int i=0, oldQ=0; ; )
        {
            int q = i/frameCountPerSecond;
            int r = i%frameCountPerSecond;
            if( q != oldQ ) countdownDigit1.text = countdownDigit2.text = countdownDigit3.text = countdownDigit4.text = digit[q];
            oldQ = q;
            float fillAmount = (float)r/(float)frameCountPerSecond;
            countdownArc1.fillAmount = countdownArc2.fillAmount = countdownArc3.fillAmount = countdownArc4.fillAmount = fillAmount;

            //calculate transparency alpha based on the frame count percent,
            //and use that percentage to setup the lerp of the color from transparent to visible
            float alphaval = Math.Min(1.5f * (countdownFrameCount - i) / countdownFrameCount, 1.0f);
            SetContainerTransparency(alphaval);
            if(TimeManager.instance.GetPausedStatus() != paused) {paused = !paused;}
            if(!paused) {i+=advanceFadeCounter;}
            if( i >= countdownFrameCount ) break;
            advanceFadeCounter = 0;
            yield return null;
        }

        //turn off the container system
        containersParent.SetActive(false);

        //make the cryostat visible
        ToggleModel("Passive_Cryostat", initialVisibility_Passive_Cryostat);
        SetModelTransparency("Passive_Cryostat", initialTransparency_Passive_Cryostat);
        InterfaceManager.instance.InitializeBelleIIModelInterfaces();

        //make the detector identifiers appear
        detectorIdentifiers.SetActive(true);

        //turn off the countdown
        countdown1.SetActive(false);
        countdown2.SetActive(false);
        countdown3.SetActive(false);
        countdown4.SetActive(false);

        //turn on the timeboard
        timeBoardCanvas1.enabled = true;
        timeBoardCanvas2.enabled = true;
        timeBoardCanvas3.enabled = true;
        timeBoardCanvas4.enabled = true;

        //wait for half second more
        //need this delay so the particle visualizer doesn't blast the container transparencies
        yield return new WaitForSeconds(0.5f);

        //HACK: when everything else is transparent, we want the PXD to render above the strip to not clip it
        //but we get a Z-fighting sparkling effect, so just set the PXD strips to be rendered one render queue level higher than "Default"
        foreach (KeyValuePair<string, UnityEngine.Material> unq in uniqueMaterials)
        {
            //PXD is the only one regular queue right now, as it's partially transparency and we need this rendering correctly
            if (unq.Key.StartsWith("PXD_", StringComparison.Ordinal))
            {
                unq.Value.renderQueue = 2450;
            }
        }

        introFinished = true;
    }
}
