/*
 * Makes its Rigidbody2D a dynamic body set from the inspector fields, and tracks whether
 * PlayerControl is pushing it. It raises onPushBegan or onPushEnded only when that state changes.
 */
using UnityEngine;
using UnityEngine.Events;

// Dynamic Rigidbody2D that the PlayerControl pushes horizontally. Optional so
// scenes that don't use pushing aren't affected - just attach where needed.
[RequireComponent(typeof(Rigidbody2D))]
[RequireComponent(typeof(Collider2D))]
public class Pushable : MonoBehaviour
{
    [Header("Physics")]
    public float mass = 2f;
    public float linearDamping = 5f;
    public bool freezeRotation = true;

    [Header("Events")]
    public UnityEvent onPushBegan;
    public UnityEvent onPushEnded;

    private Rigidbody2D body;
    private bool isBeingPushed;

    public bool IsBeingPushed => isBeingPushed;

    private void Awake()
    {
        body = GetComponent<Rigidbody2D>();
        body.bodyType = RigidbodyType2D.Dynamic;
        // Field values are copied only in Awake, so later edits to these fields do not reach the
        // body.
        body.mass = mass;
        body.linearDamping = linearDamping;
        body.freezeRotation = freezeRotation;
    }

    public void SetPushed(bool pushed)
    {
        // Same-value calls return early, so the events do not repeat each physics step.
        if (isBeingPushed == pushed)
            return;

        isBeingPushed = pushed;
        if (pushed)
            onPushBegan?.Invoke();
        else
            onPushEnded?.Invoke();
    }
}
