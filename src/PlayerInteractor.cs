/*
 * Finds, once per frame, the nearest interactable in range of any enabled PlayerInteractor and
 * publishes it through the static CurrentCandidate properties that other code can read. Every
 * instance's Update calls the shared scan, but a frame stamp means only the first call does the
 * work. The scan runs FindClosest on each registered instance and keeps the smallest squared
 * distance. Only the instance that owns the winner goes on to check its keys. A second frame stamp
 * caps dispatch at one Interact call per frame.
 */
using System.Collections.Generic;
using UnityEngine;

// Sits on the player. Each frame, elects exactly one winner among all nearby
// interactables across ALL loaded players (closest wins), then dispatches
// Interact() only if this instance is the winner and its key is pressed.
public class PlayerInteractor : MonoBehaviour
{
    [Header("Input")]
    public KeyCode interactKey = KeyCode.E;
    public KeyCode interactButton = KeyCode.JoystickButton1;

    [Header("Detection")]
    public float interactRadius = 1.5f;
    public LayerMask interactableLayers = ~0;

    /// <summary>
    /// Shared by all instances; OnEnable checks for an existing entry so a re-enabled player is
    /// never listed twice.
    /// </summary>
    private static readonly List<PlayerInteractor> instances = new List<PlayerInteractor>();
    private static int lastDispatchFrame = -1;
    private static int lastPreviewFrame = -1;

    public static IInteractable CurrentCandidate { get; private set; }
    public static Transform CurrentCandidateTransform { get; private set; }
    public static PlayerInteractor CurrentCandidateInteractor { get; private set; }

    private void OnEnable()
    {
        if (!instances.Contains(this))
            instances.Add(this);
    }

    private void OnDisable()
    {
        instances.Remove(this);
        // Clears the published winner only if this player owned it, so a disabled player's target
        // is not left visible until the next scan.
        if (CurrentCandidateInteractor == this)
        {
            CurrentCandidate = null;
            CurrentCandidateTransform = null;
            CurrentCandidateInteractor = null;
        }
    }

    private void Update()
    {
        InputDeviceTracker.Poll();
        UpdatePreview();

        if (GameInputLock.IsLocked || CurrentCandidateInteractor != this)
            return;

        if (!Input.GetKeyDown(interactKey) && !Input.GetKeyDown(interactButton))
            return;

        // Only one dispatch per frame, even if multiple players have the script.
        if (lastDispatchFrame == Time.frameCount)
            return;
        lastDispatchFrame = Time.frameCount;

        DispatchClosest();
    }

    private static void UpdatePreview()
    {
        if (lastPreviewFrame == Time.frameCount)
            return;
        lastPreviewFrame = Time.frameCount;

        IInteractable best = null;
        Transform bestTransform = null;
        PlayerInteractor bestInteractor = null;
        float bestDist = float.MaxValue;

        foreach (var inst in instances)
        {
            if (inst == null || !inst.isActiveAndEnabled) continue;

            // d is a squared distance; comparing squares across players keeps the same order as
            // comparing true distances.
            inst.FindClosest(out IInteractable cand, out Transform candTransform, out float d);
            // Strict less-than means that on a tie the player registered earlier keeps the win.
            if (cand != null && d < bestDist)
            {
                best = cand;
                bestTransform = candTransform;
                bestInteractor = inst;
                bestDist = d;
            }
        }

        CurrentCandidate = best;
        CurrentCandidateTransform = bestTransform;
        CurrentCandidateInteractor = bestInteractor;
    }

    private static void DispatchClosest()
    {
        // Within the same frame this returns at once on the frame stamp, so dispatch reuses the
        // candidate chosen at the start of Update.
        UpdatePreview();
        if (CurrentCandidate != null && CurrentCandidateInteractor != null)
            CurrentCandidate.Interact(CurrentCandidateInteractor.gameObject);
    }

    private void FindClosest(out IInteractable closest, out Transform closestTransform, out float closestDistSqr)
    {
        closest = null;
        closestTransform = null;
        closestDistSqr = float.MaxValue;

        Collider2D[] hits = Physics2D.OverlapCircleAll(transform.position, interactRadius, interactableLayers);
        foreach (var c in hits)
        {
            var inter = c.GetComponentInParent<IInteractable>();
            if (inter == null) continue;

            // Measured from the collider's own transform in 2D (z ignored); for a player at (0,0)
            // and a collider at (1,1), d = 2.
            float d = ((Vector2)c.transform.position - (Vector2)transform.position).sqrMagnitude;
            if (d >= closestDistSqr) continue;

            closest = inter;
            // Reports the interactable's own transform when it is a MonoBehaviour, otherwise the
            // collider's.
            closestTransform = (inter is MonoBehaviour mb) ? mb.transform : c.transform;
            closestDistSqr = d;
        }
    }

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.yellow;
        Gizmos.DrawWireSphere(transform.position, interactRadius);
    }
}
