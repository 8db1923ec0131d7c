/*
 * Keeps a reusable pool of list items under the scroll view content, one per particle type name.
 * Three parallel lists hold each item's GameObject, Text and Toggle at the same index, so items
 * are always added to all three together. SetParticleTypesList fills the pool on first use, grows
 * it when more names arrive, writes the names and hides leftover items. UpdateParticleSelections
 * later sets the toggles from a name-to-state map.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

public class MenuParticleTypeSelectionScrollViewController : MonoBehaviour
{
    
    public Transform scrollviewContentTransform;

    public GameObject itemPrefab;

    /// <summary>
    /// Created empty with capacity Const.Types; the first SetParticleTypesList call uses that
    /// capacity as the size of the first batch.
    /// </summary>
    private List<GameObject> particleTypeGOs = new List<GameObject>(Const.Types);
    private List<Text> particleTypes = new List<Text>(Const.Types);
    private List<Toggle> particleToggles = new List<Toggle>(Const.Types);

    private void CreateGOs(int count)
    {
        for (int i = 0; i < count; i++)
        {
            GameObject go = Instantiate(itemPrefab,Vector3.zero,Quaternion.identity,scrollviewContentTransform);
            // New items start inactive; SetParticleTypesList activates only those it fills.
            go.SetActive(false);
            go.transform.localRotation = Quaternion.identity;
            go.transform.localPosition = Vector3.zero;
            go.transform.localScale = Vector3.one;
            particleTypeGOs.Add(go);
            particleTypes.Add(go.GetComponentInChildren<Text>(true));
            particleToggles.Add(go.GetComponentInChildren<Toggle>(true));
        }
    }

    private void CreateMoreParticleTypeGOs(int n)
    {
        int currentCount = particleTypes.Count;
        // The target grows by half its size each pass until it covers n, e.g. 10 items and n = 20
        // give 15 then 22, so 12 new items are made.
        while (n > currentCount)
        {
            currentCount = currentCount + currentCount/2;
        }
        particleTypeGOs.Capacity = currentCount;
        particleTypes.Capacity = currentCount;
        particleToggles.Capacity = currentCount;
        CreateGOs(currentCount - particleTypes.Count);
    }

    public void SetParticleTypesList(List<string> types)
    {
        if(particleTypes.Count == 0)
        {
            CreateGOs(particleTypes.Capacity);
        }

        if (types.Count > particleTypes.Count)
        {
            CreateMoreParticleTypeGOs(types.Count);
        }

        for (int i = 0; i < types.Count; i++)
        {
            particleTypes[i].text = types[i];
            particleTypeGOs[i].SetActive(true);
            // Every shown item is reset to on; call UpdateParticleSelections afterwards to apply
            // stored states.
            particleToggles[i].isOn = true;
        }

        for (int i = types.Count; i < particleTypes.Count; i++)
        {
            particleTypeGOs[i].SetActive(false);
        }
    }

    public void UpdateParticleSelections(Dictionary<string,bool> particleSelectionOnOffByName)
    {
        for (int i = 0; i < particleTypes.Count; i++)
        {
            // Hidden items are skipped, and names absent from the map keep their current toggle
            // state.
            if (particleTypeGOs[i].activeSelf)
            {
                string name = particleTypes[i].text;
                if (particleSelectionOnOffByName.ContainsKey(name))
                {
                    particleToggles[i].isOn = particleSelectionOnOffByName[name];
                }
            }
        }
    }
}
