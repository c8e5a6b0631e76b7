using TMPro;
using UnityEngine;

// World-space "Press E to talk" prompt. Shows whenever a candidate is set
// on PlayerInteractor and chooses keyboard vs controller glyph text based
// on the active InputDeviceTracker device. The prompt itself is driven
// purely off of the resolved interactable's Prompt string.

public class InteractPromptUI : MonoBehaviour
{
    [Header("Anchor")]
    public Vector3 worldOffset = new Vector3(0f, 1f, 0f);

    [Header("References")]
    public TMP_Text label;
    public GameObject visualRoot;

    [Header("Format")]
    public string keyboardFormat = "Press E to {0}";
    public string controllerFormat = "Press B to {0}";

    IInteractable cachedCandidate;
    InputDeviceTracker.Device cachedDevice;
    bool initialized;

    Canvas cachedCanvas;

    void Awake()
    {
        cachedCanvas = GetComponent<Canvas>();
        AssignEventCamera();
        SetVisible(false);
    }

    // World-space Canvases need an eventCamera to forward pointer events;
    // assign the main camera at runtime when none was serialized.
    void AssignEventCamera()
    {
        if (cachedCanvas == null || cachedCanvas.renderMode != RenderMode.WorldSpace)
        {
            return;
        }
        if (cachedCanvas.worldCamera == null)
        {
            cachedCanvas.worldCamera = Camera.main;
        }
    }

    void LateUpdate()
    {
        IInteractable candidate = PlayerInteractor.CurrentCandidate;
        Transform anchor = PlayerInteractor.CurrentCandidateTransform;

        if (candidate == null || anchor == null)
        {
            if (cachedCandidate != null || !initialized)
            {
                SetVisible(false);
                cachedCandidate = null;
                initialized = true;
            }
            return;
        }

        SetVisible(true);
        transform.position = anchor.position + worldOffset;

        InputDeviceTracker.Device device = InputDeviceTracker.Current;
        if (candidate != cachedCandidate || device != cachedDevice || !initialized)
        {
            UpdateLabel(candidate, device);
            cachedCandidate = candidate;
            cachedDevice = device;
            initialized = true;
        }
    }

    void UpdateLabel(IInteractable candidate, InputDeviceTracker.Device device)
    {
        if (label == null)
        {
            return;
        }
        string format = device == InputDeviceTracker.Device.Controller ? controllerFormat : keyboardFormat;
        label.text = string.Format(format, candidate.Prompt);
    }

    void SetVisible(bool visible)
    {
        if (visualRoot != null && visualRoot != gameObject)
        {
            if (visualRoot.activeSelf != visible)
            {
                visualRoot.SetActive(visible);
            }
            return;
        }

        if (cachedCanvas != null && cachedCanvas.enabled != visible)
        {
            cachedCanvas.enabled = visible;
        }
    }
}
