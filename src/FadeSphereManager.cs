/*
 * Keeps one persistent sphere attached to the main camera and controls its visibility through its
 * material's alpha. Awake claims the static instance, caches the renderer and its material,
 * parents the sphere to the camera and calls Show so it starts opaque. Fade restarts a coroutine
 * that lowers alpha from 1 to 0 over duration and then disables the renderer. Show and Hide stop
 * any running fade and jump straight to opaque or clear. fadeCoroutineActive, shared by all four,
 * says whether fadeCoroutine may be stopped.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// used for main fade screen
// after transition between rooms
// this is a black sphere mesh renderer
// fader fades from black
public class FadeSphereManager : MonoBehaviour
{
    // singleton set
    public static FadeSphereManager instance { get; private set; }

    private Transform cameraTransform;
    private MeshRenderer meshRenderer;
    private Material fadeMaterial;
    private Coroutine fadeCoroutine;
    /// <summary>
    /// Set on entry and cleared on completion by FadeSphere, and cleared by Show and Hide after
    /// they stop the coroutine.
    /// </summary>
    private bool fadeCoroutineActive;

    /// <summary>
    /// Fade length in seconds.
    /// </summary>
    private const float duration = 3.0f;
    private Color32 color;

    // set singleton
    // set the local transform and
    private void Awake() 
    {

        if (instance == null)
        {
            // singleton set
            instance = this;
            // keeps the object between scenes
            DontDestroyOnLoad(gameObject);
            // Camera.main must exist when this runs, since the later steps use its transform.
            cameraTransform = Camera.main.transform;
            meshRenderer = gameObject.GetComponent<MeshRenderer>();
            // instances material that is being used
            // when referencintg it in play mode, it will generate new instance of it
            fadeMaterial = meshRenderer.material;
            transform.localPosition = Vector3.zero;
            // Assigning parent keeps the current world position, so Show moves the sphere onto the
            // camera afterwards.
            transform.parent = cameraTransform;
            Show();
        }
        else 
        {

            // makes sure its the only fadersphere object in the scene
            DestroyImmediate(gameObject); 
        }

    }

    //Call this method from other classes anytime you want a proper centered fade effect ☺
    // involves coroutine
    // main working function of fader script
    public void Fade()
    {
        //if the coroutine is already active, stop it
        if (fadeCoroutineActive)
        { 
            StopCoroutine(fadeCoroutine);
        }
        fadeCoroutine = StartCoroutine(FadeSphere());
    }

    public void Show()
    {
        if (fadeCoroutineActive)
        {
            StopCoroutine(fadeCoroutine);
        }
        fadeCoroutineActive = false;
        bool getting_hidden_object = false;
        if (getting_hidden_object==false)
        {
            transform.position = cameraTransform.position; 
            //Let's reset the alpha back to 100 to prepare for our next fade in
            var color = fadeMaterial.color;
            color.a = 1.0f;
            fadeMaterial.color = color;
            meshRenderer.enabled = true;
        }

    }

    public void Hide()
    {
            meshRenderer.enabled = false;
        
        //Lets reset the alpha to 0 and flip our is active switch back to false
        if (fadeCoroutineActive)
        {
            StopCoroutine(fadeCoroutine);
        }
        fadeCoroutineActive = false;
        var color = fadeMaterial.color;
        color.a = 0f;
        fadeMaterial.color = color;
    }


    // fades the black sphere and then turns off the mesh renderer.
    IEnumerator FadeSphere() 
    {
        fadeCoroutineActive = true;

        var color = fadeMaterial.color;
        color.a = 1.0f;
        fadeMaterial.color = color;
        meshRenderer.enabled = true;
        float elapsed = 0;

        while (elapsed < duration) {
            // Alpha falls linearly: with duration 3 and elapsed 1.5, alpha is 1 - 0.5 = 0.5.
            color.a = Mathf.Min(1.0f, 1.0f-(elapsed / duration));
            fadeMaterial.color = color;
            elapsed += Time.deltaTime;
            yield return null;
        }
        // The last frame may leave alpha above zero, so alpha is forced to 0 here and the renderer
        // is hidden.
        meshRenderer.enabled = false;
        color.a = 0.0f;
        fadeMaterial.color = color;
        fadeCoroutineActive = false;
    }
}
