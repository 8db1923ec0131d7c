/*
 * Serves an audio clip per particle type through a static instance that Awake sets.
 */
using UnityEngine;

public class ParticleAudioclipManager : MonoBehaviour
{
    public AudioClip defaultAudioclip;

    // single instance singleton
    public static ParticleAudioclipManager instance { get; private set; }
    void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// Every particle type gets the default clip.
    /// </summary>
    public AudioClip GetAudioclipByParticleType(string particleType) {
        return defaultAudioclip;
    }
}
