/*
 * Awake keeps the first instance as Instance and caches its required AudioSource, which every
 * PlaySFX call shares. PlaySFX returns on a null clip and sets the source's pitch before each
 * one-shot, so that pitch stays for later sounds; volume is passed per call.
 */
using UnityEngine;

// One-shot sound effects. Lives across scene loads; a second copy destroys itself.
[RequireComponent(typeof(AudioSource))]
public class SFXManager : MonoBehaviour
{
    public static SFXManager Instance { get; private set; }

    private AudioSource source;

    void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
        DontDestroyOnLoad(gameObject);
        source = GetComponent<AudioSource>();
    }

    public void PlaySFX(AudioClip clip, float volume, float pitch)
    {
        if (clip == null) return;
        source.pitch = pitch;
        source.PlayOneShot(clip, volume);
    }
}
