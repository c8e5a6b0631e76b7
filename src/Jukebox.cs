using UnityEngine;

// Background music. Lives across scene loads; a second copy destroys itself.
// The volume is stored under the same key MenuScript reads.
[RequireComponent(typeof(AudioSource))]
public class Jukebox : MonoBehaviour
{
    public static Jukebox Instance { get; private set; }

    public AudioClip track;

    private const string MusicKey = "MusicVolume";
    private const float DefaultVolume = 0.75f;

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

    void Start()
    {
        source.clip = track;
        source.loop = true;
        source.volume = PlayerPrefs.GetFloat(MusicKey, DefaultVolume);
        source.Play();
    }

    public void SetVolume(float value)
    {
        source.volume = value;
        PlayerPrefs.SetFloat(MusicKey, value);
    }
}
