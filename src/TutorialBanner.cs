using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// Dialog-style banner for tutorial steps. Unlike ObjectiveBanner (which auto-
// hides after a few seconds), this one stays on screen until the player
// presses the dismiss input — so they have time to read the interaction
// instructions before moving on.
//
// Use Show("text") to surface a tutorial line; use ShowWithAvatar to swap in
// a character portrait for specific steps.
//
// Input handling: while open, this banner pushes GameInputLock so gameplay
// input is ignored. We poll for dismiss input directly (keyboard E/Space,
// controller button 1 by default) rather than relying on EventSystem UI
// navigation, which proved unreliable in our setup.

[RequireComponent(typeof(CanvasGroup))]
public class TutorialBanner : MonoBehaviour
{
    [Header("References")]
    public TMP_Text bodyLabel;
    public TMP_Text speakerLabel;
    public Image avatarImage;
    public GameObject dismissHint;
    public Sprite defaultAvatar;

    [Header("Content")]
    public string defaultSpeaker = "";
    [TextArea(2, 6)]
    public string startingText = "";

    [Header("Behavior")]
    public bool playOnEnable = false;
    public bool lockInputWhileOpen = true;
    public string dialogId = "";
    public bool showOncePerSession = false;

    [Header("Dismiss")]
    public KeyCode dismissKey = KeyCode.E;
    public KeyCode dismissButton = KeyCode.JoystickButton1;
    public KeyCode altDismissKey = KeyCode.Space;

    [Header("Grounded Gate")]
    public bool waitForGroundedBeforeLock = false;
    public PlayerControl player;
    public float groundedWaitTimeout = 5f;

    [Header("Playback")]
    public float fadeInDuration = 0.25f;
    public float fadeOutDuration = 0.25f;
    public float autoHideAfter = 0f;

    CanvasGroup group;
    Coroutine running;
    Coroutine lockRoutine;
    bool isOpen;
    bool inputLocked;
    int openedFrame = -1;

    /// <summary>
    /// Static, so ids are shared by every banner and survive scene loads for the whole session. An
    /// id is recorded as soon as Show is called, not when the player dismisses it.
    /// </summary>
    static readonly HashSet<string> shownIds = new HashSet<string>();

    void Awake()
    {
        group = GetComponent<CanvasGroup>();
        group.alpha = 0f;
        group.interactable = false;
        group.blocksRaycasts = false;
        if (dismissHint != null) dismissHint.SetActive(false);
    }

    void OnEnable()
    {
        if (playOnEnable && !string.IsNullOrEmpty(startingText)) Show(startingText);
    }

    void OnDisable()
    {
        // Disabling stops coroutines without running Hide, so the lock is popped here to keep each
        // Push paired with one Pop.
        ReleaseLock();
        isOpen = false;
    }

    // Direct polling for dismiss input. We do this in Update rather than
    // relying on EventSystem UI navigation, which proved unreliable in our
    // project setup. Polling also means the banner has zero dependency on
    // EventSystem state, camera assignments, or selected GameObject — it
    // just works whenever it's open.
    void Update()
    {
        if (!isOpen) return;

        // Skip the very frame we opened — if both E and the dismiss trigger
        // are the same key in some rebind, we don't want the same press to
        // both open and close the banner.
        if (Time.frameCount == openedFrame) return;

        if (Input.GetKeyDown(dismissKey) ||
            Input.GetKeyDown(dismissButton) ||
            Input.GetKeyDown(altDismissKey))
        {
            Hide();
        }
    }

    /// Show text-only dialog (uses defaultSpeaker + defaultAvatar).
    public void Show(string text)
    {
        ShowFull(text, defaultSpeaker, defaultAvatar);
    }

    /// Show with a custom avatar for this step (still uses defaultSpeaker).
    public void ShowWithAvatar(Sprite avatar, string text)
    {
        ShowFull(text, defaultSpeaker, avatar);
    }

    /// Show the dialog with all fields specified: speaker name, custom text
    /// and avatar.
    public void ShowFull(string text, string speaker, Sprite avatar)
    {
        if (showOncePerSession && !string.IsNullOrEmpty(dialogId))
        {
            // A repeated id returns before any state changes, even if the banner is currently
            // open.
            if (shownIds.Contains(dialogId)) return;
            shownIds.Add(dialogId);
        }

        if (bodyLabel != null) bodyLabel.text = text;

        if (speakerLabel != null)
        {
            speakerLabel.text = speaker;
            speakerLabel.gameObject.SetActive(!string.IsNullOrEmpty(speaker));
        }

        if (avatarImage != null)
        {
            avatarImage.sprite = avatar;
            avatarImage.enabled = avatar != null;
        }

        isOpen = true;
        openedFrame = Time.frameCount;

        if (lockInputWhileOpen)
        {
            if (lockRoutine != null) StopCoroutine(lockRoutine);
            lockRoutine = StartCoroutine(AcquireLockRoutine());
        }

        if (running != null) StopCoroutine(running);
        running = StartCoroutine(OpenRoutine());
    }

    /// Optionally wait until the player is grounded, then lock input. Keeps
    /// the tutorial banner from interrupting an in-progress jump or fall.
    IEnumerator AcquireLockRoutine()
    {
        if (waitForGroundedBeforeLock)
        {
            if (player == null)
            {
                player = FindFirstObjectByType<PlayerControl>();
            }
            float elapsed = 0f;
            // Uses unscaled time, so the timeout still elapses while timeScale is 0. When it
            // expires, or no PlayerControl is found, the lock is taken anyway.
            while (isOpen && player != null && !player.IsGrounded && elapsed < groundedWaitTimeout)
            {
                elapsed += Time.unscaledDeltaTime;
                yield return null;
            }
        }

        // Hide may have run during the grounded wait, so a closed banner never pushes. The
        // inputLocked flag keeps a re-Show from pushing a second time without a matching Pop.
        if (isOpen && !inputLocked)
        {
            GameInputLock.Push();
            inputLocked = true;
        }

        lockRoutine = null;
    }

    public void Hide()
    {
        // A second dismiss or auto-hide does nothing, which prevents a double Pop.
        if (!isOpen) return;
        isOpen = false;

        if (lockRoutine != null)
        {
            StopCoroutine(lockRoutine);
            lockRoutine = null;
        }
        ReleaseLock();

        if (dismissHint != null) dismissHint.SetActive(false);

        if (running != null) StopCoroutine(running);
        // Fades from the current alpha, so cutting a fade-in short reverses smoothly instead of
        // jumping to 1.
        running = StartCoroutine(FadeRoutine(group.alpha, 0f, fadeOutDuration));
    }

    void ReleaseLock()
    {
        if (!inputLocked) return;
        GameInputLock.Pop();
        inputLocked = false;
    }

    IEnumerator OpenRoutine()
    {
        // Starting from the current alpha lets a re-Show during fade-out climb back without
        // flicker.
        yield return FadeRoutine(group.alpha, 1f, fadeInDuration);
        if (dismissHint != null) dismissHint.SetActive(true);

        if (autoHideAfter > 0f)
        {
            // The countdown starts only after the fade-in. For example, 0.25 s of fade plus
            // autoHideAfter 3 gives about 3.25 s before hiding.
            yield return new WaitForSecondsRealtime(autoHideAfter);
            // Hide started the fade-out and holds it in running; leave it there.
            if (isOpen) { Hide(); yield break; }
        }

        running = null;
    }

    IEnumerator FadeRoutine(float from, float to, float duration)
    {
        // A zero or negative duration snaps straight to the target alpha.
        if (duration <= 0f)
        {
            group.alpha = to;
            yield break;
        }

        float t = 0f;
        while (t < duration)
        {
            t += Time.unscaledDeltaTime;
            // The last frame can push t past duration, so Clamp01 keeps alpha within from..to.
            group.alpha = Mathf.Lerp(from, to, Mathf.Clamp01(t / duration));
            yield return null;
        }
        group.alpha = to;
    }
}
