/*
 * The store overlay's hook: gamePaused is true while a store overlay pauses the game, and
 * PlayerController ignores input meanwhile. No store runs here, so nothing sets it.
 */
using UnityEngine;

public class StoreIntegration : MonoBehaviour
{
    public bool gamePaused = false;

    public static StoreIntegration instance { get; private set; }

    void Awake()
    {
        instance = this;
    }
}
