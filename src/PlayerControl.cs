/*
 * Drives a 2D platformer character. Update reads input and decides on a jump, FixedUpdate applies
 * velocity and finds pushable objects, and LateUpdate feeds the Animator. Update hands a chosen
 * jump to the next physics step through jumpRequested. Jumps use coyote time and input buffering.
 * Walking into a Pushable while grounded slows the player and marks that object as pushed. It also
 * counts collected keys.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody2D))]
public class PlayerControl : MonoBehaviour
{
    [Header("Movement")]
    public float moveSpeed = 8f;
    public float jumpForce = 12f;

    [Header("Ground Check")]
    public Transform groundCheck;
    public float groundCheckRadius = 0.1f;
    public LayerMask groundLayer;

    [Header("Jump Feel")]
    public float coyoteTime = 0.12f;
    public float jumpBufferTime = 0.12f;

    [Header("Push")]
    public Transform pushCheckOrigin;
    public Vector2 pushCheckSize = new Vector2(0.2f, 0.8f);
    public float pushCheckDistance = 0.05f;
    [Range(0.1f, 1f)] public float pushSpeedMultiplier = 0.6f;

    [Header("Animation")]
    public Animator animator;

    private Rigidbody2D rb;
    private float horizontalInput;
    private bool jumpRequested;
    private bool isGrounded;
    private float coyoteTimeCounter;
    private float jumpBufferCounter;
    private Pushable currentPushable;
    private bool isPushing;

    public bool IsGrounded => isGrounded;
    public bool IsPushing => isPushing;

    private int keysCollected;

    private void Awake()
    {
        rb = GetComponent<Rigidbody2D>();
        rb.freezeRotation = true;
        if (animator == null)
            animator = GetComponentInChildren<Animator>();
    }

    private void Update()
    {
        // While GameInputLock.IsLocked is true, input and the jump buffer are cleared and any push
        // ends, so FixedUpdate sets horizontal velocity to zero.
        if (GameInputLock.IsLocked)
        {
            horizontalInput = 0f;
            jumpBufferCounter = 0f;
            ClearPush();
            return;
        }

        horizontalInput = Input.GetAxisRaw("Horizontal");

        // A press resets the buffer, and otherwise it keeps counting down below zero. Pressing 0.1
        // s before landing, with jumpBufferTime 0.12, leaves 0.02 s to jump on landing.
        if (Input.GetButtonDown("Jump"))
            jumpBufferCounter = jumpBufferTime;
        else
            jumpBufferCounter -= Time.deltaTime;

        if (groundCheck != null)
            isGrounded = Physics2D.OverlapCircle(groundCheck.position, groundCheckRadius, groundLayer);
        else
            isGrounded = false;

        // With coyoteTime 0.12, walking off a ledge still allows a jump for about 0.12 s.
        if (isGrounded)
            coyoteTimeCounter = coyoteTime;
        else
            coyoteTimeCounter -= Time.deltaTime;

        // Both counters must be positive, and the buffer is zeroed so that one press yields one
        // jump.
        if (jumpBufferCounter > 0f && coyoteTimeCounter > 0f)
        {
            jumpRequested = true;
            jumpBufferCounter = 0f;
        }
    }

    private void FixedUpdate()
    {
        DetectPushable();

        // With the defaults, pushing moves at 8 * 0.6 = 4.8 units per second.
        float effectiveSpeed = isPushing ? moveSpeed * pushSpeedMultiplier : moveSpeed;
        // Only x is set, so gravity and the current vertical motion are kept.
        rb.linearVelocity = new Vector2(horizontalInput * effectiveSpeed, rb.linearVelocity.y);

        if (jumpRequested)
        {
            // Setting y directly, instead of adding force, gives the same jump whether falling or
            // rising.
            rb.linearVelocity = new Vector2(rb.linearVelocity.x, jumpForce);
            jumpRequested = false;
        }

        // Flips facing by the sign of the x scale and keeps its size, so no input keeps the last
        // facing.
        if (horizontalInput != 0f)
            transform.localScale = new Vector3(Mathf.Sign(horizontalInput) * Mathf.Abs(transform.localScale.x), transform.localScale.y, transform.localScale.z);
    }

    private void DetectPushable()
    {
        // A push counts only while grounded and moving, and otherwise any current push ends.
        if (!isGrounded || Mathf.Approximately(horizontalInput, 0f))
        {
            ClearPush();
            return;
        }

        Vector2 origin = pushCheckOrigin != null ? (Vector2)pushCheckOrigin.position : (Vector2)transform.position;
        Vector2 direction = new Vector2(Mathf.Sign(horizontalInput), 0f);

        // Casts a box the size of pushCheckSize a short distance in the movement direction, and
        // the first hit with a Pushable on it or a parent is taken.
        RaycastHit2D[] hits = Physics2D.BoxCastAll(origin, pushCheckSize, 0f, direction, pushCheckDistance);
        Pushable found = null;

        foreach (RaycastHit2D hit in hits)
        {
            if (hit.collider == null)
                continue;

            // Skip own collider(s) in case origin is inside or near own body.
            if (hit.collider.transform.IsChildOf(transform))
                continue;

            Pushable pushable = hit.collider.GetComponentInParent<Pushable>();
            if (pushable != null)
            {
                found = pushable;
                break;
            }
        }

        // When the target changes, the old one is told its push ended. SetPushed(true) is sent
        // every step, but Pushable ignores repeats.
        if (found != currentPushable)
        {
            if (currentPushable != null)
                currentPushable.SetPushed(false);
            currentPushable = found;
        }

        isPushing = currentPushable != null;

        if (currentPushable != null)
            currentPushable.SetPushed(true);
    }

    /// <summary>
    /// Ends the current push, if any, which raises that Pushable's end event.
    /// </summary>
    private void ClearPush()
    {
        if (currentPushable != null)
        {
            currentPushable.SetPushed(false);
            currentPushable = null;
        }
        isPushing = false;
    }

    private void LateUpdate()
    {
        if (animator == null)
            return;

        // These parameter names must match the ones in the Animator controller.
        animator.SetFloat("Speed", Mathf.Abs(rb.linearVelocity.x));
        animator.SetBool("Grounded", isGrounded);
        animator.SetFloat("VerticalVelocity", rb.linearVelocity.y);
        animator.SetBool("Pushing", isPushing);
    }

    private void OnDrawGizmosSelected()
    {
        if (groundCheck != null)
        {
            Gizmos.color = Color.green;
            Gizmos.DrawWireSphere(groundCheck.position, groundCheckRadius);
        }

        Vector3 pushOriginPos = pushCheckOrigin != null ? pushCheckOrigin.position : transform.position;
        Gizmos.color = Color.yellow;
        Gizmos.DrawWireCube(pushOriginPos, pushCheckSize);
    }

    /// <summary>
    /// Each call adds one key, and CheckKeys returns the running total, which starts at zero.
    /// </summary>
    public void UpdateKeys()
    {
        keysCollected += 1;
        Debug.Log($"Keys collected: {keysCollected}");
    }

    public int CheckKeys()
    {
        return keysCollected;
    }
}
