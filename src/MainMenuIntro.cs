using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

// One-shot title-screen intro that plays automatically on scene load. While it runs:
//   - The camera's orthographic size eases from startSize -> endSize.
//   - If panDuringZoom is on, the camera also moves from startPosition to endPosition.
//   - The title overlay scales from overlayStartScale to overlayEndScale, either on
//     the zoom's curve or on its own overlayCurve.
//   - If overlayToScale is left null, the title asset stays static in the scene.
//   - An optional full-screen cover sprite fades out after coverFadeDelay.
// When the timer ends, onIntroComplete fires (so other UI can take over) and the
// title is waiting for any key to load the game.

[RequireComponent(typeof(Camera))]
public class MainMenuIntro : MonoBehaviour
{
    [Header("Zoom")]
    public float startSize = 2f;
    public float endSize = 8f;

    [Header("Pan")]
    public bool panDuringZoom = true;
    public Vector3 startPosition = new Vector3(0f, 0f, -10f);
    public Vector3 endPosition = new Vector3(-1f, 0f, -10f);

    [Header("Overlay")]
    public Transform overlayToScale;
    public Vector3 overlayStartScale = Vector3.one;
    public Vector3 overlayEndScale = new Vector3(4f, 4f, 1f);
    public bool useSeparateOverlayCurve = false;
    public AnimationCurve overlayCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);

    public SpriteRenderer overlaySpriteCover;
    public float coverFadeDelay = 0f;
    public float coverFadeDuration = 0.5f;

    [Header("Timing")]
    public float duration = 2.5f;
    public AnimationCurve curve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);

    [Header("Events")]
    public UnityEvent onIntroComplete;

    [Header("Next Scene")]
    public string nextSceneName = "Scene1_Inside";

    Camera cam;
    Coroutine running;
    Coroutine coverRoutine;
    bool completed;

    void Awake()
    {
        cam = GetComponent<Camera>();
        cam.orthographicSize = startSize;
        if (panDuringZoom) transform.position = startPosition;
        if (overlayToScale != null) overlayToScale.localScale = overlayStartScale;
        if (overlaySpriteCover != null) SetCoverAlpha(1f);
    }

    void Start()
    {
        running = StartCoroutine(PlayIntro());
        if (overlaySpriteCover != null) coverRoutine = StartCoroutine(FadeCoverRoutine());
    }

    // After the intro completes, wait for a keypress, then load the new game's scene.
    void Update()
    {
        if (!completed) return;
        if (Input.anyKeyDown) SceneManager.LoadScene(nextSceneName);
    }

    IEnumerator PlayIntro()
    {
        float t = 0f;
        while (t < duration)
        {
            t += Time.unscaledDeltaTime;
            float p = Mathf.Clamp01(t / duration);
            float eased = curve.Evaluate(p);
            cam.orthographicSize = Mathf.LerpUnclamped(startSize, endSize, eased);
            if (panDuringZoom) transform.position = Vector3.LerpUnclamped(startPosition, endPosition, eased);
            if (overlayToScale != null)
            {
                float overlayP = useSeparateOverlayCurve ? overlayCurve.Evaluate(p) : eased;
                overlayToScale.localScale = Vector3.LerpUnclamped(overlayStartScale, overlayEndScale, overlayP);
            }
            yield return null;
        }

        ApplyEndState();
        Complete();
    }

    void ApplyEndState()
    {
        cam.orthographicSize = endSize;
        if (panDuringZoom) transform.position = endPosition;
        if (overlayToScale != null) overlayToScale.localScale = overlayEndScale;
    }

    IEnumerator FadeCoverRoutine()
    {
        if (coverFadeDelay > 0f) yield return new WaitForSecondsRealtime(coverFadeDelay);

        float t = 0f;
        while (t < coverFadeDuration)
        {
            t += Time.unscaledDeltaTime;
            SetCoverAlpha(1f - Mathf.Clamp01(t / coverFadeDuration));
            yield return null;
        }
        SetCoverAlpha(0f);
        if (overlaySpriteCover != null) overlaySpriteCover.enabled = false;
        coverRoutine = null;
    }

    void SetCoverAlpha(float a)
    {
        if (overlaySpriteCover == null) return;
        Color c = overlaySpriteCover.color;
        c.a = a;
        overlaySpriteCover.color = c;
    }

    void Complete()
    {
        if (completed) return;
        completed = true;
        running = null;
        onIntroComplete?.Invoke();
    }
}
