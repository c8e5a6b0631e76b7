/*
 * Runs a pause and settings menu as a single object that survives scene loads. Start applies saved
 * music, SFX and input-scheme values from PlayerPrefs, then hooks up the widget listeners. The
 * toggle key or button opens and closes the panel. Opening pushes GameInputLock and may freeze
 * time. Closing pops the lock, restores the time scale and saves PlayerPrefs.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

public class MenuScript : MonoBehaviour
{
    [Header("References")]
    public GameObject menuPanel;
    public AudioMixer audioMixer;
    public Slider musicSlider;
    public Slider sfxSlider;
    public TMP_Dropdown inputSchemeDropdown;

    [Header("Mixer Parameters")]
    public string musicVolumeParam = "MusicVolume";
    public string sfxVolumeParam = "SFXVolume";

    [Header("Input")]
    public KeyCode toggleKey = KeyCode.Escape;
    public KeyCode toggleButton = KeyCode.JoystickButton9;

    [Header("Behavior")]
    public bool pauseTime = true;
    public bool startOpen;

    private const string MusicKey = "MusicVolume";
    /// <summary>
    /// Changing these key strings leaves previously saved values unread, so the defaults apply.
    /// </summary>
    private const string SfxKey = "sfx_volume";
    private const string InputSchemeKey = "input_scheme";
    private const float DefaultVolume = 0.75f;
    /// <summary>
    /// Keeps the decibel conversion away from log10(0): a slider at 0 is raised to 0.0001, which
    /// maps to -80 dB.
    /// </summary>
    private const float MinVolume = 0.0001f;

    /// <summary>
    /// Holds the first menu created; later copies destroy themselves in Awake, so only one responds
    /// to the toggle key.
    /// </summary>
    private static MenuScript instance;
    private bool isOpen;
    private float previousTimeScale = 1f;

    void Awake()
    {
        if (instance != null && instance != this)
        {
            Destroy(gameObject);
            return;
        }

        instance = this;
        DontDestroyOnLoad(gameObject);
        // Only the kept instance reaches this line, because duplicates return first, so a scene
        // containing another copy doesn't reset the time scale.
        Time.timeScale = 1f;
    }

    // Destroys the persistent menu, since its root survives scene loads
    // and wouldn't get wiped by a scene reload on its own.
    public static void DestroyPersistent()
    {
        if (instance != null)
        {
            Destroy(instance.gameObject);
            instance = null;
        }
    }

    void Start()
    {
        if (menuPanel != null)
        {
            menuPanel.SetActive(startOpen);
        }

        // Settings load before listeners are added, and SetValueWithoutNotify keeps the loaded
        // values from being written straight back.
        LoadSettings();

        if (musicSlider != null)
        {
            musicSlider.onValueChanged.AddListener(OnMusicVolumeChanged);
        }

        if (sfxSlider != null)
        {
            sfxSlider.onValueChanged.AddListener(OnSfxVolumeChanged);
        }

        if (inputSchemeDropdown != null)
        {
            inputSchemeDropdown.onValueChanged.AddListener(OnInputSchemeChanged);
        }

        if (startOpen)
        {
            Open();
        }
    }

    void Update()
    {
        if (Input.GetKeyDown(toggleKey) || Input.GetKeyDown(toggleButton))
        {
            Toggle();
        }
    }

    public void Toggle()
    {
        if (isOpen)
        {
            Close();
        }
        else
        {
            Open();
        }
    }

    public void Open()
    {
        // The isOpen guard keeps GameInputLock pushes and pops paired one for one.
        if (isOpen || menuPanel == null)
        {
            return;
        }

        isOpen = true;
        menuPanel.SetActive(true);
        GameInputLock.Push();

        if (pauseTime)
        {
            // Saved so that Close returns to whatever scale was active, not always 1.
            previousTimeScale = Time.timeScale;
            Time.timeScale = 0f;
        }
    }

    public void Close()
    {
        if (!isOpen)
        {
            return;
        }

        isOpen = false;

        if (menuPanel != null)
        {
            menuPanel.SetActive(false);
        }

        GameInputLock.Pop();

        if (pauseTime)
        {
            Time.timeScale = previousTimeScale;
        }

        // Writes the volume and scheme changes made while the menu was open to disk.
        PlayerPrefs.Save();
    }

    public void QuitGame()
    {
        PlayerPrefs.Save();
        Application.Quit();
    }

    void LoadSettings()
    {
        float musicVolume = PlayerPrefs.GetFloat(MusicKey, DefaultVolume);
        float sfxVolume = PlayerPrefs.GetFloat(SfxKey, DefaultVolume);
        int scheme = PlayerPrefs.GetInt(InputSchemeKey, 0);

        ApplyVolume(musicVolumeParam, musicVolume);
        ApplyVolume(sfxVolumeParam, sfxVolume);

        if (musicSlider != null)
        {
            musicSlider.SetValueWithoutNotify(musicVolume);
        }

        if (sfxSlider != null)
        {
            sfxSlider.SetValueWithoutNotify(sfxVolume);
        }

        if (inputSchemeDropdown != null)
        {
            inputSchemeDropdown.SetValueWithoutNotify(scheme);
        }
    }

    void OnMusicVolumeChanged(float value)
    {
        // Music now lives in Jukebox; route changes through it so the slider
        // both persists and updates the playing track's volume.
        if (Jukebox.Instance != null)
        {
            Jukebox.Instance.SetVolume(value);
        }
        else
        {
            ApplyVolume(musicVolumeParam, value);
            PlayerPrefs.SetFloat(MusicKey, value);
        }
    }

    void OnSfxVolumeChanged(float value)
    {
        ApplyVolume(sfxVolumeParam, value);
        PlayerPrefs.SetFloat(SfxKey, value);
    }

    void OnInputSchemeChanged(int value)
    {
        PlayerPrefs.SetInt(InputSchemeKey, value);
    }

    void ApplyVolume(string param, float value)
    {
        if (audioMixer == null || string.IsNullOrEmpty(param))
        {
            return;
        }

        // Converts a linear 0–1 value to decibels: 1 gives 0 dB, 0.75 about -2.5 dB and 0.5 about
        // -6 dB.
        float db = Mathf.Log10(Mathf.Max(value, MinVolume)) * 20f;
        audioMixer.SetFloat(param, db);
    }

    void OnDisable()
    {
        // If the object is deactivated or destroyed while open, this releases the input lock and
        // restores the time scale.
        Close();
    }
}
