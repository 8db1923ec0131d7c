/*
 * Brightens or darkens the materials on this object and on all its child renderers by a fixed
 * amount, and tracks the current state so that a repeated Highlight or Dehighlight call does
 * nothing.
 */
using UnityEngine;

/// <summary>
/// https://forum.unity3d.com/threads/any-way-to-lighten-or-darken-a-color.37414/
/// </summary>
public class MeshHighlighter : MonoBehaviour {

    // keep track of the state just to avoid unnecessary work
    private bool bHighlighted;
    // lighten or darken by this amount
    private float highlightValue = 0.7f;

    /// <summary>
    /// Adds highlightValue to red, green and blue of every material and leaves alpha alone, so a
    /// channel at 0.2 becomes 0.9.
    /// </summary>
    public void Highlight() {
        if(!bHighlighted) {
            Debug.Log("i am "+gameObject.name+" turning on highlight");
            // GetComponentsInChildren also returns this object's own transform, so its own
            // renderer is included.
            Transform[] children = GetComponentsInChildren<Transform>();
            foreach(Transform child in children) {
                Renderer childMr = child.gameObject.GetComponent<Renderer>();
                if(childMr) {
                    Material[] mats = childMr.materials;
                    for(int j=0; j < mats.Length; j++){
                        Color col = mats[j].color;
                        mats[j].color = new Color(col.r+highlightValue, col.g+highlightValue, col.b+highlightValue, col.a);
                    }
                }
            }
            bHighlighted = true;
        }
        return;
    }
    /// <summary>
    /// Subtracts the same amount that Highlight added, which undoes the offset on each channel, so
    /// 0.9 goes back to 0.2.
    /// </summary>
    public void Dehighlight() {
        if(bHighlighted) {
            Debug.Log("i am "+gameObject.name+" turning off highlight");
            Transform[] children = GetComponentsInChildren<Transform>();
            foreach(Transform child in children) {
                Renderer childMr = child.gameObject.GetComponent<Renderer>();
                if(childMr) {
                    Material[] mats = childMr.materials;
                    for(int j=0; j < mats.Length; j++){
                        Color col = mats[j].color;
                        mats[j].color = new Color(col.r-highlightValue, col.g-highlightValue, col.b-highlightValue, col.a);
                    }
                }
            }
            bHighlighted = false;
        }
        return;
    }
}
