/*
 * Keeps a single GazeInputManager across scene loads and adds a GazeInputModule to it; a later
 * duplicate destroys its own GameObject.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class GazeInputManager : MonoBehaviour
{
    public static GazeInputManager instance { get; private set; }

    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
            gameObject.AddComponent<GazeInputModule>();
        } else
        {
            DestroyImmediate(gameObject);
        }
    }
}
