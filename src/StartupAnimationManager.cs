/*
 * Plays the intro of the Startup scene: its elapsed time advances by the frame time times its own
 * time scale unless paused or while the quit panel is up, and the user can move it and change its
 * speed. The loading canvas shows the progress; when the intro has run introLength seconds the
 * event viewer scene (build index 1) is loaded.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;

public class StartupAnimationManager : MonoBehaviour
{
    // Inspector
    public float introLength = 10f; // seconds at time scale 1
    public GameObject loadingCanvas;
    public GameObject confirmQuitCanvas;
    public TextMeshProUGUI progressText; // optional, on the loading canvas

    private float elapsed = 0f;
    private float timeScale = 1f;
    private bool paused = false;
    private bool loadingScene = false;

    public static StartupAnimationManager instance { get; private set; }

    void Awake()
    {
        instance = this;
        ShowLoadingCanvas();
    }

    void Update()
    {
        if (!paused && !confirmQuitCanvas.activeSelf)
        {
            elapsed += Time.deltaTime * timeScale;
        }

        if (progressText != null)
        {
            progressText.text = Mathf.Min(100, (int)(100f * elapsed / introLength)) + " %";
        }

        if (elapsed >= introLength && !loadingScene)
        {
            loadingScene = true;
            SceneManager.LoadSceneAsync(1);
        }
    }

    public void AdjustElapsed(float delta)
    {
        elapsed = Mathf.Max(0f, elapsed + delta);
    }

    public void AdjustTimeScale(float delta)
    {
        timeScale = Mathf.Max(0f, timeScale + delta);
    }

    public void TogglePause()
    {
        paused = !paused;
    }

    public void ShowConfirmQuitCanvas()
    {
        loadingCanvas.SetActive(false);
        confirmQuitCanvas.SetActive(true);
    }

    public void ShowLoadingCanvas()
    {
        confirmQuitCanvas.SetActive(false);
        loadingCanvas.SetActive(true);
    }
}
