/*
 * Plays a sound effect or switches a 2D light when something enters this object's trigger. With
 * requireState off, any entering collider plays the clip, not only the player. With it on, the
 * collider must be tagged Player and have a PlayerControl whose CheckKeys() result reaches
 * requiredValue, and splashEffect then decides what happens to splashEffectObj's Light2D.
 */
using UnityEngine;
using UnityEngine.Rendering.Universal;

public class AudioSplash : MonoBehaviour
{
    [Header("Audio")]
    [SerializeField] private AudioClip splashSound;
    [SerializeField, Range(0f, 1f)] private float splashVolume = 0.8f;
    [SerializeField, Range(0f, 1f)] private float splashPitch = 1f;
    [SerializeField] private bool requireState;
    [SerializeField] private int requiredValue;
    [SerializeField] private GameObject splashEffectObj;
    /// <summary>
    /// Values other than 1 or 2 behave like 0: the switch has no matching case, so a qualifying
    /// player entry does nothing at all.
    /// </summary>
    [SerializeField] private int splashEffect; //0 = none, 1 = deactivate, 2 = activate

    void OnTriggerEnter2D(Collider2D other)
    {
        if (requireState)
        {
            if (other.CompareTag("Player"))
            {
                PlayerControl playerControl = other.GetComponent<PlayerControl>();

                if (playerControl != null && playerControl.CheckKeys() >= requiredValue)
                {
                    switch (splashEffect)
                    {
                        case 1:
                            SFXManager.Instance.PlaySFX(splashSound, splashVolume, splashPitch);
                            splashEffectObj.GetComponent<Light2D>().enabled = false;
                            break;
                        // Switches the light on without playing any sound.
                        case 2:
                            splashEffectObj.GetComponent<Light2D>().enabled = true;
                            break;
                    }
                    
                        
                }
                    
            }
        }
        else
        {
            if (SFXManager.Instance != null)
                SFXManager.Instance.PlaySFX(splashSound, splashVolume, splashPitch);
        }
    }
}
