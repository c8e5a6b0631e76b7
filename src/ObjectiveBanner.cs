using System.Collections;
using TMPro;
using UnityEngine;

// Non-blocking objective/hint banner that fades in at the top of the screen,
// holds for a few seconds, and fades back out — no button, no time freeze,
// and it never steals input.
// Call Show("text") from any script that has a reference to this component
// (e.g. a trigger, the player, or an item pickup).

[RequireComponent(typeof(CanvasGroup))]
public class ObjectiveBanner : MonoBehaviour
{
    [Header("References")]
    public TMP_Text label;

    [Header("Content")]
    [TextArea(1, 3)]
    public string startingText = "Find a way out.";

    [Header("Playback")]
    public bool playOnEnable = true;
    public float fadeInDuration = 0.6f;
    public float holdDuration = 3.5f;
    public float fadeOutDuration = 1f;

    CanvasGroup group;
    Coroutine running;

    void Awake()
    {
        group = GetComponent<CanvasGroup>();
        if (label == null) label = GetComponentInChildren<TMP_Text>(true);
        group.alpha = 0f;
        group.interactable = false;
        group.blocksRaycasts = false;
    }

    void OnEnable()
    {
        if (playOnEnable) Show(startingText);
    }

    /// Show the banner with new text using the default hold duration.
    public void Show(string text)
    {
        ShowFor(text, holdDuration);
    }

    /// Show the banner with new text for a custom duration.
    public void ShowFor(string text, float holdSeconds)
    {
        if (label != null) label.text = text;
        if (running != null) StopCoroutine(running);
        running = StartCoroutine(PlayRoutine(holdSeconds));
    }

    /// Fade the banner out immediately (cancels any pending fade-out timer).
    public void Hide()
    {
        if (running != null) StopCoroutine(running);
        running = StartCoroutine(FadeRoutine(group.alpha, 0f, fadeOutDuration));
    }

    IEnumerator PlayRoutine(float holdSeconds)
    {
        yield return FadeRoutine(group.alpha, 1f, fadeInDuration);
        if (holdSeconds > 0f) yield return new WaitForSeconds(holdSeconds);
        yield return FadeRoutine(1f, 0f, fadeOutDuration);
        running = null;
    }

    IEnumerator FadeRoutine(float from, float to, float duration)
    {
        if (duration <= 0f)
        {
            group.alpha = to;
            yield break;
        }

        float t = 0f;
        while (t < duration)
        {
            t += Time.unscaledDeltaTime;
            group.alpha = Mathf.Lerp(from, to, Mathf.Clamp01(t / duration));
            yield return null;
        }
        group.alpha = to;
    }
}
