/*
 * Keeps a spider companion parked on the player and lets the player send it out to an aimed
 * surface. Each frame Update reads spawn/recall and hold-to-aim input, unless GameInputLock is
 * locked. Releasing aim on a valid target deploys the spider and puts it in MovingToTarget, and
 * FixedUpdate then drives the Rigidbody2D by state. On arrival it perches on the nearest surface
 * found by short raycasts, where scroll or stick input slides it along the surface or lowers it on
 * a web from a ceiling; if no surface is found it zips back. Recall runs the same zip coroutine,
 * which ends by reparenting the spider to the player, and LateUpdate then sets its rotation and
 * scale for the latched, perched or free pose.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Rendering.Universal;

[RequireComponent(typeof(Rigidbody2D))]
public class SpiderCompanion : MonoBehaviour
{
    /// <summary>
    /// Only FollowingPlayer, MovingToTarget, Returning and Perched get their own physics step in
    /// FixedUpdate; any other state just zeroes the velocity each step.
    /// </summary>
    public enum SpiderState
    {
        Idle,
        FollowingPlayer,
        MovingToTarget,
        Climbing,
        Webbing,
        Interacting,
        Perched,
        Returning,
        Stuck
    }

    /// <summary>
    /// World units per second that the aim indicator glides toward targetPosition.
    /// </summary>
    [SerializeField] private float indicatorSmoothSpeed = 15f;
    [Header("References")]
    public Transform player;
    public Transform aimIndicator;
    public PlayerInteractor interactor;
    /// <summary>
    /// Used three ways: by ValidateTarget's overlap test, by OnCollisionEnter2D to end travel
    /// early, and by the perch raycasts.
    /// </summary>
    public LayerMask validTargetLayers;
    /// <summary>
    /// A null or empty array accepts any collider on validTargetLayers.
    /// </summary>
    public string[] validTargetTags;
    public LineRenderer webLine;
    public GameObject rappelTutorial;
    /// <summary>
    /// Set the first time a ceiling perch takes input, so the banner is shown once per Awake.
    /// </summary>
    bool seenTutorial;

    [Header("Unlock")]
    public bool isUnlocked;

    [Header("Movement")]
    public float followSpeed = 6f;
    public float moveSpeed = 10f;
    public float returnSpeed = 8f;
    /// <summary>
    /// Arrival radius shared by following, moving to a target and returning.
    /// </summary>
    public float stopDistance = 0.2f;
    /// <summary>
    /// Local offset from the player while parked or latched, and the world offset from the player
    /// where Spawn places the spider.
    /// </summary>
    public Vector2 spawnOffset = new Vector2(-1.5f, 0f);

    [Header("Aiming")]
    public float aimRange = 8f;
    public float targetRadius = 0.24f;
    /// <summary>
    /// Stick magnitude below which the controller cursor stays still; above it speed ramps from
    /// zero at the deadzone to full at magnitude 1.
    /// </summary>
    [SerializeField] private float deadzone = 0.15f;
    [SerializeField] float controllerAimSpeed = 8f;
    private Vector2 lastAimDirection = Vector2.right;

    [Header("Input")]
    public KeyCode spawnKey = KeyCode.Q;
    public string spawnButton = "SpiderSpawn";
    public string aimButton = "Fire2";
    public string aimHorizontal = "AimHorizontal";
    public string aimVertical = "AimVertical";
    public string rightTrigger = "RightTrigger";
    /// <summary>
    /// Multiplies the wheel delta; it is not scaled by time, so with the default 0.5 one notch of
    /// delta 1 moves the target by 0.5 units.
    /// </summary>
    public float perchScrollSensitivity = 0.5f;
    /// <summary>
    /// Units per second at full stick deflection, applied as rate times deltaTime each frame.
    /// </summary>
    public float perchStickRate = 4f;
    [Range(0f, 0.9f)] public float perchStickDeadzone = 0.2f;

    [Header("Perch")]
    public float perchTravelLimit = 2.5f;
    public float perchMoveSpeed = 4f;
    /// <summary>
    /// Length of each of the four raycasts in TryPerchAtTarget.
    /// </summary>
    public float surfaceProbeDistance = 0.5f;

    [Header("Rappel")]
    public float maxRappelLength = 5f;
    public float rappelSpeed = 2f;
    /// <summary>
    /// A perch counts as a ceiling when the hit normal's y is below this; with -0.5 that covers
    /// surfaces whose downward normal is within 60 degrees of straight down.
    /// </summary>
    public float ceilingNormalThreshold = -0.5f;
    public Color webColor = Color.white;
    public float webWidth = 0.04f;
    string controllerTutorialText = "Use the Right Analog to move back and forth or rappel down from ceilings.";
    string mouseTutorialText = "Scroll the Mouse Wheel to move back and forth, hold shift while scrolling to rappel down from ceilings.";

    [Header("Feedback")]
    public Color validTargetColor = Color.green;
    public Color invalidTargetColor = Color.red;

    [Header("Recall")]
    public float recallZipDuration = 0.15f;

    [Header("Latched Orientation")]
    public float latchedYOffset = 0.3f;
    /// <summary>
    /// Z rotation in degrees while latched; it is negated for the hanging pose while rappelling.
    /// </summary>
    public float latchedClingAngle = 90f;
    /// <summary>
    /// World scale captured in Awake; ApplyNaturalScale divides it by the parent's lossy scale so
    /// the spider keeps this size under any parent.
    /// </summary>
    private Vector3 naturalWorldScale = Vector3.one;
    private float lastFacingSign = 1f;
    /// <summary>
    /// Sign of the last horizontal movement along a perch, used to mirror the sprite's x scale.
    /// </summary>
    private float perchFacingSign = 1f;

    public SpiderState state = SpiderState.Idle;

    Rigidbody2D rb;
    SpriteRenderer[] cachedRenderers;
    Light2D[] cachedLights;
    Collider2D[] cachedColliders;

    /// <summary>
    /// Restored by ExitPerch after a perch sets gravity to zero.
    /// </summary>
    float defaultGravityScale;
    /// <summary>
    /// Parent at Awake; deploying reparents the spider back to it.
    /// </summary>
    Transform originalParent;

    /// <summary>
    /// True while deployed; FixedUpdate and perch input run only then, and LatchToPlayer and
    /// ResetSpider clear it.
    /// </summary>
    bool spiderActive;
    /// <summary>
    /// Keeps Recall from starting a second zip coroutine while one is running.
    /// </summary>
    bool isZipping;
    bool isAiming;
    bool targetIsValid;

    Vector2 targetPosition;
    Vector2 controllerAimPoint;
    /// <summary>
    /// Perch rail: the spider sits at perchAnchor + perchTangent * perchOffset, and perchOffset
    /// eases toward perchOffsetTarget in FixedUpdate.
    /// </summary>
    Vector2 perchAnchor;
    Vector2 perchTangent;
    float perchOffset;
    float perchOffsetTarget;
    bool isCeilingPerch;
    /// <summary>
    /// Drop below a ceiling rail; currentRappelLength eases toward rappelLengthTarget, which input
    /// sets.
    /// </summary>
    float currentRappelLength;
    float rappelLengthTarget;
    float lastAimMagnitude;

    /// <summary>
    /// Stays true after DetachFromPlayer until MoveToTarget's first step clears it, so LateUpdate
    /// also checks the parent.
    /// </summary>
    bool latchedToPlayer;

    /// <summary>
    /// Runs after movement, so the pose set here wins each frame; the parent check keeps a stale
    /// latched flag from pinning a detached spider.
    /// </summary>
    private void LateUpdate()
    {
        if (player != null && transform.parent == player && latchedToPlayer)
        {
            ApplyLatchedOrientation();
        }
        else if (state == SpiderState.Perched)
        {
            ApplyPerchOrientation();
        }
        else
        {
            transform.localRotation = Quaternion.identity;
            ApplyNaturalScale();
        }
    }

    private void ApplyLatchedOrientation()
    {
        ApplyNaturalScale();

        float playerFacing = Mathf.Sign(player.localScale.x);
        if (Mathf.Approximately(playerFacing, 0f))
        {
            playerFacing = 1f;
        }

        // Player mirroring reaches the child through the parent transform, so local x is kept
        // positive here.
        Vector3 ls = transform.localScale;
        transform.localScale = new Vector3(Mathf.Abs(ls.x), ls.y, ls.z);

        transform.localRotation = Quaternion.Euler(0f, 0f, latchedClingAngle);
        // Re-pins the local position every frame so the latched spider cannot drift off its spot
        // on the player.
        transform.localPosition = spawnOffset + Vector2.up * latchedYOffset;

        lastFacingSign = playerFacing;
    }
    private void ApplyPerchOrientation()
    {
        ApplyNaturalScale();

        Vector3 ls = transform.localScale;

        // While hanging on a web the spider turns by the negated cling angle and is not mirrored.
        // Both lengths are checked so the pose switches as soon as a drop is requested, before the
        // length grows.
        if (isCeilingPerch && (currentRappelLength > 0.001f || rappelLengthTarget > 0.001f))
        {
            transform.localRotation = Quaternion.Euler(0f, 0f, -latchedClingAngle);
            transform.localScale = new Vector3(Mathf.Abs(ls.x), Mathf.Abs(ls.y), ls.z);
            return;
        }

        // Otherwise it is mirrored by its last slide direction, and flipped upside down with a
        // negative y scale on ceilings.
        transform.localRotation = Quaternion.identity;
        transform.localScale = new Vector3(
            Mathf.Abs(ls.x) * perchFacingSign,
            isCeilingPerch ? -Mathf.Abs(ls.y) : Mathf.Abs(ls.y),
            ls.z
        );
    }

    /// <summary>
    /// Order matters: the body and gravity are cached first, colliders are cached before
    /// IgnorePlayerCollisions loops over them, and ResetSpider runs last because it disables those
    /// cached parts and parents the spider to the player.
    /// </summary>
    void Awake()
    {
        rb = GetComponent<Rigidbody2D>();
        // Physics never rotates the body; all orientation comes from LateUpdate.
        rb.freezeRotation = true;
        defaultGravityScale = rb.gravityScale;
        originalParent = transform.parent;

        // Captured before ResetSpider reparents the spider, so this is its scale under its
        // original parent.
        naturalWorldScale = transform.lossyScale;

        // Passing true includes inactive children, so parts disabled at start are still toggled
        // later.
        cachedRenderers = GetComponentsInChildren<SpriteRenderer>(true);
        cachedLights = GetComponentsInChildren<Light2D>(true);
        cachedColliders = GetComponentsInChildren<Collider2D>(true);
        seenTutorial = false;
        EnsureWebLine();
        IgnorePlayerCollisions();
        ResetSpider();
    }

    /// <summary>
    /// Uses the assigned renderer, else one on this object, else adds one. It is set to two
    /// world-space points because every caller writes world positions, and it stays disabled until
    /// travel, a zip or a rappel shows it.
    /// </summary>
    void EnsureWebLine()
    {
        if (webLine == null)
        {
            webLine = GetComponent<LineRenderer>();

            if (webLine == null)
            {
                webLine = gameObject.AddComponent<LineRenderer>();
            }
        }

        webLine.positionCount = 2;
        webLine.startWidth = webWidth;
        webLine.endWidth = webWidth;
        webLine.useWorldSpace = true;

        // A material is made only when none is set, so an assigned material is kept.
        if (webLine.sharedMaterial == null)
        {
            webLine.material = new Material(Shader.Find("Sprites/Default"));
        }

        webLine.startColor = webColor;
        webLine.endColor = webColor;
        webLine.enabled = false;
    }

    /// <summary>
    /// Turns off contact between every spider collider and every player collider, inactive ones
    /// included, so the spider neither pushes nor is blocked by the player. It runs only from Awake
    /// and is skipped entirely with no player.
    /// </summary>
    void IgnorePlayerCollisions()
    {
        if (player == null)
        {
            return;
        }

        Collider2D[] playerColliders = player.GetComponentsInChildren<Collider2D>(true);

        foreach (Collider2D spiderCollider in cachedColliders)
        {
            if (spiderCollider == null)
            {
                continue;
            }

            foreach (Collider2D playerCollider in playerColliders)
            {
                if (playerCollider == null)
                {
                    continue;
                }

                Physics2D.IgnoreCollision(spiderCollider, playerCollider, true);
            }
        }
    }

    /// <summary>
    /// Toggles sprites, colliders, lights, physics simulation and the interactor together, skipping
    /// null entries. LatchToPlayer sets its own mix instead: visible, but with no colliders or
    /// physics.
    /// </summary>
    void SetSpiderEnabled(bool enabled)
    {
        if (cachedRenderers != null)
        {
            foreach (SpriteRenderer r in cachedRenderers)
            {
                if (r != null) r.enabled = enabled;
            }
        }

        if (cachedColliders != null)
        {
            foreach (Collider2D c in cachedColliders)
            {
                if (c != null) c.enabled = enabled;
            }
        }

        if (cachedLights != null)
        {
            foreach (Light2D l in cachedLights)
            {
                if (l != null) l.enabled = enabled;
            }
        }

        if (rb != null) rb.simulated = enabled;

        if (interactor != null) interactor.enabled = enabled;
    }

    /// <summary>
    /// A locked input clears isAiming before anything else, so releasing the aim button during a
    /// lock sends nothing and the indicator hides. Aim input runs before UpdateAimIndicator so the
    /// indicator uses this frame's target.
    /// </summary>
    void Update()
    {
        if (GameInputLock.IsLocked)
        {
            isAiming = false;
            UpdateAimIndicator();
            return;
        }

        HandleSpawnRecallInput();
        HandleAimInput();
        UpdateAimIndicator();

        if (spiderActive && state == SpiderState.Perched)
        {
            HandlePerchInput();
        }
    }

    /// <summary>
    /// Only moves the targets; HandlePerchMovement in FixedUpdate eases the spider toward them.
    /// Stick axes below perchStickDeadzone count as zero.
    /// </summary>
    void HandlePerchInput()
    {
        float mouseScroll = Input.mouseScrollDelta.y * perchScrollSensitivity;

        float stickHorizontal = !string.IsNullOrEmpty(aimHorizontal)
            ? Input.GetAxisRaw(aimHorizontal)
            : 0f;
        float stickVertical = !string.IsNullOrEmpty(aimVertical)
            ? Input.GetAxisRaw(aimVertical)
            : 0f;

        stickHorizontal = Mathf.Abs(stickHorizontal) < perchStickDeadzone ? 0f : stickHorizontal;
        stickVertical = Mathf.Abs(stickVertical) < perchStickDeadzone ? 0f : stickVertical;

        if (isCeilingPerch)
        {
            if (!seenTutorial && rappelTutorial != null)
            {
                rappelTutorial.GetComponent<TutorialBanner>().Show(mouseTutorialText);
                seenTutorial = true;
            }
            // Holding shift moves the wheel from sliding to rappelling.
            bool shiftHeld = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
            float mouseHorizontal = shiftHeld ? 0f : mouseScroll;
            float mouseVertical = shiftHeld ? mouseScroll : 0f;

            // Sliding is allowed only while fully retracted, so the rail point cannot move while
            // the spider hangs.
            if (currentRappelLength <= 0.001f && rappelLengthTarget <= 0.001f)
            {
                // Multiplying by the tangent's x sign makes positive input move right in world
                // space. For example, a floor tangent of (-1,0) gives -1, so offset -input times
                // the tangent is +input in x.
                float horizontalDirection = Mathf.Sign(perchTangent.x);
                if (Mathf.Approximately(horizontalDirection, 0f))
                {
                    horizontalDirection = 1f;
                }

                float stickHorizontalDelta = stickHorizontal * perchStickRate * Time.deltaTime;
                perchOffsetTarget = Mathf.Clamp(
                    perchOffsetTarget + horizontalDirection * (mouseHorizontal + stickHorizontalDelta),
                    -perchTravelLimit,
                    perchTravelLimit
                );
            }

            // Input is subtracted, so stick or wheel down lengthens the web. Stick at -1 with rate
            // 4 and deltaTime 0.02 adds 0.08 per frame, up to maxRappelLength.
            float stickVerticalDelta = stickVertical * perchStickRate * Time.deltaTime;
            rappelLengthTarget = Mathf.Clamp(
                rappelLengthTarget - mouseVertical - stickVerticalDelta,
                0f,
                maxRappelLength
            );
        }
        else
        {
            // On walls and floors the tangent's dominant axis picks which stick axis drives the
            // slide. A wall normal of (1,0) gives tangent (0,1), so vertical stick is used, and
            // the sign keeps stick up moving the spider up.
            bool tangentIsHorizontal = Mathf.Abs(perchTangent.x) > Mathf.Abs(perchTangent.y);
            float tangentDirection = tangentIsHorizontal
                ? Mathf.Sign(perchTangent.x)
                : Mathf.Sign(perchTangent.y);

            float primaryStick = (tangentIsHorizontal ? stickHorizontal : stickVertical);
            float stickDelta = primaryStick * perchStickRate * Time.deltaTime;

            perchOffsetTarget = Mathf.Clamp(
                perchOffsetTarget + tangentDirection * (mouseScroll + stickDelta),
                -perchTravelLimit,
                perchTravelLimit
            );
        }
    }

    void FixedUpdate()
    {
        if (!spiderActive)
        {
            return;
        }

        switch (state)
        {
            case SpiderState.FollowingPlayer:
                FollowPlayer();
                break;

            case SpiderState.MovingToTarget:
                MoveToTarget();
                break;

            case SpiderState.Returning:
                ReturnToPlayer();
                break;

            case SpiderState.Perched:
                HandlePerchMovement();
                break;

            default:
                rb.linearVelocity = Vector2.zero;
                break;
        }
    }

    /// <summary>
    /// One button toggles between the two: a deployed spider is recalled, and otherwise Spawn runs,
    /// which itself ends in a recall.
    /// </summary>
    void HandleSpawnRecallInput()
    {
        if (!isUnlocked)
        {
            return;
        }

        bool pressedSpawn = Input.GetKeyDown(spawnKey);

        bool pressedButton = !string.IsNullOrEmpty(spawnButton)
            && Input.GetButtonDown(spawnButton);

        bool pressed = pressedSpawn || pressedButton;

        if (!pressed)
        {
            return;
        }

        if (spiderActive)
        {
            Recall();
        }
        else
        {
            Spawn();
        }
    }

    /// <summary>
    /// Runs only once; later calls return early even with autoSpawn.
    /// </summary>
    public void Unlock(bool autoSpawn = false)
    {
        if (isUnlocked)
        {
            return;
        }

        isUnlocked = true;

        if (autoSpawn && !spiderActive)
        {
            Spawn();
        }
    }


    /// <summary>
    /// Hold to aim, release to send. Input is ignored while Returning or MovingToTarget so a trip
    /// in progress is not retargeted, but a perched spider can be re-aimed.
    /// </summary>
    void HandleAimInput()
    {
        if (!isUnlocked)
        {
            return;
        }

        if (state == SpiderState.Returning ||
            state == SpiderState.MovingToTarget)
        {
            return;
        }

        bool rightMouseHeld = Input.GetMouseButton(1);

        bool rightTriggerHeld =
            !string.IsNullOrEmpty(rightTrigger) &&
            Input.GetAxisRaw(rightTrigger) > 0.5f;

        bool aimHeld = rightMouseHeld || Input.GetButton(aimButton) || rightTriggerHeld;

        Vector2 aimPoint = GetAimPoint();

        if (aimHeld)
        {
            isAiming = true;

            // While held, the target is clamped and validated again every frame, so the indicator
            // color follows the cursor.
            targetPosition = ClampToRange(aimPoint);
            targetIsValid = ValidateTarget(targetPosition);
        }
        else if (isAiming)
        {
            isAiming = false;

            if (targetIsValid)
            {
                // When latched, the spider is first detached and given physics so that it can
                // travel.
                if (!spiderActive)
                {
                    Deploy();
                }

                SendToTarget(targetPosition);
            }
            else
            {
                InvalidTargetFeedback();
            }
        }
    }

    /// <summary>
    /// The right mouse button takes precedence and returns the raw mouse world point, which
    /// ClampToRange later limits. Otherwise the stick moves a cursor that restarts at the spider
    /// whenever aiming is not active.
    /// </summary>
    Vector2 GetAimPoint()
    {
        Vector2 point = transform.position;

        // Mouse input: aim directly at mouse.
        if (Input.GetMouseButton(1))
        {
            Camera cam = Camera.main;

            if (cam != null)
            {
                point = cam.ScreenToWorldPoint(Input.mousePosition);
            }

            return point;
        }

        // Controller input: controller acts like a cursor.
        if (!isAiming)
        {
            controllerAimPoint = transform.position;
        }

        float x = Input.GetAxisRaw(aimHorizontal);
        float y = Input.GetAxisRaw(aimVertical);

        Vector2 stickInput = new Vector2(x, y);

        float inputMagnitude = Mathf.Clamp01(stickInput.magnitude);

        if (inputMagnitude > deadzone)
        {
            // With deadzone 0.15, a stick magnitude of 0.575 maps to 0.5, so the cursor moves 0.5
            // * 8 = 4 units per second.
            float movementPercent = Mathf.InverseLerp(deadzone, 1f, inputMagnitude);

            Vector2 direction = stickInput.normalized;

            controllerAimPoint += direction * movementPercent * controllerAimSpeed * Time.deltaTime;
        }

        Vector2 offset = controllerAimPoint - (Vector2)transform.position;

        // The cursor is held on the aim-range circle, so it cannot wander off while the stick is
        // held outward.
        if (offset.sqrMagnitude > aimRange * aimRange)
        {
            controllerAimPoint =
                (Vector2)transform.position +
                offset.normalized * aimRange;
        }

        point = controllerAimPoint;

        return point;
    }

    /// <summary>
    /// Limits a point to aimRange from the spider; with the spider at (0,0) and range 8, (10,0)
    /// becomes (8,0).
    /// </summary>
    Vector2 ClampToRange(Vector2 point)
    {
        Vector2 delta = point - (Vector2)transform.position;

        if (delta.magnitude <= aimRange)
        {
            return point;
        }

        return (Vector2)transform.position + delta.normalized * aimRange;
    }

    bool ValidateTarget(Vector2 point)
    {
        // Only one overlapping collider is returned, so when several overlap the tag test looks at
        // just that one.
        Collider2D hit = Physics2D.OverlapCircle(point, targetRadius, validTargetLayers);

        if (hit == null)
        {
            return false;
        }

        if (validTargetTags == null || validTargetTags.Length == 0)
        {
            return true;
        }

        foreach (string tag in validTargetTags)
        {
            if (hit.CompareTag(tag))
            {
                return true;
            }
        }

        return false;
    }

    void SendToTarget(Vector2 point)
    {
        // Leaving a perch restores gravity and clears the rappel before the trip starts.
        ExitPerch();
        targetPosition = point;

        state = SpiderState.MovingToTarget;
    }

    void InvalidTargetFeedback()
    {
        Debug.Log("Spider target invalid. Aim at floor, wall, ceiling, switch, vent, or gap.");
    }

    /// <summary>
    /// Detaching first keeps the world position before physics and colliders come back on.
    /// </summary>
    void Deploy()
    {
        DetachFromPlayer();

        spiderActive = true;
        SetSpiderEnabled(true);

        if (rb != null)
        {
            rb.linearVelocity = Vector2.zero;
        }
    }

    void DetachFromPlayer()
    {
        Vector3 worldPos = transform.position;

        // SetParent with false keeps local values, so the world position is saved and reapplied
        // afterward.
        transform.SetParent(originalParent, false);
        transform.position = worldPos;
        ApplyNaturalScale();
    }

    /// <summary>
    /// Divides the captured world scale by the parent's lossy scale, sign included. A parent of
    /// (2,1,1) with natural (1,1,1) gives local (0.5,1,1), and a zero parent axis keeps the natural
    /// value to avoid dividing by zero.
    /// </summary>
    private void ApplyNaturalScale()
    {
        Transform parent = transform.parent;
        if (parent == null)
        {
            transform.localScale = naturalWorldScale;
            return;
        }

        Vector3 ps = parent.lossyScale;
        transform.localScale = new Vector3(
            Mathf.Approximately(ps.x, 0f) ? naturalWorldScale.x : naturalWorldScale.x / ps.x,
            Mathf.Approximately(ps.y, 0f) ? naturalWorldScale.y : naturalWorldScale.y / ps.y,
            Mathf.Approximately(ps.z, 0f) ? naturalWorldScale.z : naturalWorldScale.z / ps.z
        );
    }

    /// <summary>
    /// Places the spider beside the player and zips it straight back. The zip overwrites
    /// FollowingPlayer with Idle, so the spider ends latched.
    /// </summary>
    void Spawn()
    {
        if (player == null)
        {
            Debug.LogWarning("SpiderCompanion requires a player reference.");
            return;
        }

        Deploy();
        state = SpiderState.FollowingPlayer;

        transform.position = (Vector2)player.position + spawnOffset;
        Recall();
    }

    void Recall()
    {
        if (player == null || isZipping)
        {
            return;
        }

        ExitPerch();

        StartCoroutine(WebZipToPlayer());
    }

    /// <summary>
    /// Physics is off during the zip so it doesn't fight the direct transform writes. Each frame
    /// lerps from the start toward the player's current position, so a moving player is tracked.
    /// With duration 0.15 and deltaTime 0.05, f runs 0.33, 0.67, 1.0.
    /// </summary>
    IEnumerator WebZipToPlayer()
    {
        isZipping = true;
        state = SpiderState.Idle;

        if (rb != null)
        {
            rb.linearVelocity = Vector2.zero;
            rb.simulated = false;
        }

        if (webLine != null)
        {
            webLine.startColor = webColor;
            webLine.endColor = webColor;
            webLine.enabled = true;
        }

        Vector2 from = transform.position;
        float t = 0f;
        float duration = Mathf.Max(0.0001f, recallZipDuration);

        while (t < duration)
        {
            t += Time.deltaTime;
            float f = Mathf.Clamp01(t / duration);

            Vector2 pos = Vector2.Lerp(from, player.position, f);
            transform.position = pos;

            if (webLine != null)
            {
                webLine.SetPosition(0, player.position);
                webLine.SetPosition(1, pos);
            }

            yield return null;
        }

        LatchToPlayer();
        isZipping = false;
    }

    /// <summary>
    /// Leaves the spider visible and lit, but without colliders, interactor or physics, parked on
    /// the player. Clearing spiderActive stops FixedUpdate and makes the next spawn press call
    /// Spawn.
    /// </summary>
    void LatchToPlayer()
    {
        spiderActive = false;
        state = SpiderState.Idle;
        latchedToPlayer = true;
        isAiming = false;

        if (webLine != null)
        {
            webLine.enabled = false;
        }

        if (aimIndicator != null)
        {
            aimIndicator.gameObject.SetActive(false);
        }

        if (rb != null)
        {
            rb.linearVelocity = Vector2.zero;
            rb.simulated = false;
        }

        if (cachedRenderers != null)
        {
            foreach (SpriteRenderer r in cachedRenderers)
            {
                if (r != null) r.enabled = true;
            }
        }

        if (cachedLights != null)
        {
            foreach (Light2D l in cachedLights)
            {
                if (l != null) l.enabled = true;
            }
        }

        if (cachedColliders != null)
        {
            foreach (Collider2D c in cachedColliders)
            {
                if (c != null) c.enabled = false;
            }
        }

        if (interactor != null)
        {
            interactor.enabled = false;
        }

        transform.SetParent(player, false);
        transform.localPosition = spawnOffset + Vector2.up * latchedYOffset;

        ApplyNaturalScale();
        lastFacingSign = 0f;
    }

    /// <summary>
    /// Moves at a constant speed toward the player and goes Idle within stopDistance.
    /// </summary>
    void FollowPlayer()
    {
        if (player == null)
        {
            return;
        }

        Vector2 offset = (Vector2)player.position - rb.position;

        if (offset.magnitude <= stopDistance)
        {
            rb.linearVelocity = Vector2.zero;
            state = SpiderState.Idle;
            return;
        }

        rb.linearVelocity = offset.normalized * followSpeed;
    }

    /// <summary>
    /// Flies in a straight line at moveSpeed. It arrives either by this distance check or by
    /// OnCollisionEnter2D on a valid-layer collider.
    /// </summary>
    void MoveToTarget()
    {
        latchedToPlayer = false;

        Vector2 direction = targetPosition - rb.position;

        rb.linearVelocity = direction.normalized * moveSpeed;

        UpdateTravelWebLine();

        if (direction.magnitude <= stopDistance)
        {
            rb.linearVelocity = Vector2.zero;
            OnTargetReached();
        }
    }

    void UpdateTravelWebLine()
    {
        if (webLine == null)
        {
            return;
        }

        webLine.enabled = true;

        // The web runs from the target to the spider's body.
        webLine.SetPosition(0, targetPosition);
        webLine.SetPosition(1, rb.position);
    }

    void OnCollisionEnter2D(Collision2D collision)
    {
        if (state != SpiderState.MovingToTarget)
        {
            return;
        }

        // Turns the layer index into a bit, so layer 8 becomes 256, and tests it against the mask.
        // Any valid-layer contact counts as arrival, even short of the target.
        int hitLayerMask = 1 << collision.gameObject.layer;

        if ((validTargetLayers.value & hitLayerMask) == 0)
        {
            return;
        }

        rb.linearVelocity = Vector2.zero;

        OnTargetReached();
    }

    /// <summary>
    /// Returns at returnSpeed, then hands off to FollowingPlayer within stopDistance.
    /// </summary>
    void ReturnToPlayer()
    {
        if (player == null)
        {
            return;
        }

        Vector2 offset = (Vector2)player.position - rb.position;

        rb.linearVelocity = offset.normalized * returnSpeed;

        if (offset.magnitude <= stopDistance)
        {
            rb.linearVelocity = Vector2.zero;
            state = SpiderState.FollowingPlayer;
        }
    }

    void OnTargetReached()
    {
        Debug.Log("Spider reached target: " + state);

        if (webLine != null)
        {
            webLine.enabled = false;
        }

        // Only a trip perches or zips back; any other caller state just goes Idle.
        if (state == SpiderState.MovingToTarget)
        {
            if (TryPerchAtTarget())
            {
                state = SpiderState.Perched;
                return;
            }

            StartCoroutine(WebZipToPlayer());
        }
        else
        {
            state = SpiderState.Idle;
        }
    }

    /// <summary>
    /// Casts along the four axes and keeps the nearest hit; ties go to the earlier direction
    /// because the test is strict. The tangent is the normal turned 90 degrees counterclockwise: a
    /// floor (0,1) gives (-1,0) and a ceiling (0,-1) gives (1,0). Zero gravity keeps the spider on
    /// walls and ceilings.
    /// </summary>
    private bool TryPerchAtTarget()
    {
        Vector2 origin = rb.position;

        Vector2[] directions = { Vector2.down, Vector2.up, Vector2.left, Vector2.right };

        RaycastHit2D best = default;
        float bestDistance = float.MaxValue;

        foreach (Vector2 dir in directions)
        {
            RaycastHit2D hit = Physics2D.Raycast(
                origin,
                dir,
                surfaceProbeDistance,
                validTargetLayers
            );

            if (hit.collider != null && hit.distance < bestDistance)
            {
                best = hit;
                bestDistance = hit.distance;
            }
        }

        if (best.collider == null)
        {
            return false;
        }

        perchAnchor = rb.position;
        perchTangent = new Vector2(-best.normal.y, best.normal.x).normalized;
        perchOffset = 0f;
        perchOffsetTarget = 0f;

        isCeilingPerch = best.normal.y < ceilingNormalThreshold;
        currentRappelLength = 0f;
        rappelLengthTarget = 0f;

        rb.gravityScale = 0f;
        rb.linearVelocity = Vector2.zero;

        return true;
    }

    void HandlePerchMovement()
    {
        // Sliding is frozen while hanging. The facing comes from the horizontal part of the
        // movement, so sliding on a vertical wall (tangent x is 0) keeps the previous facing.
        if (!(isCeilingPerch && (currentRappelLength > 0.001f || rappelLengthTarget > 0.001f)))
        {
            float oldOffset = perchOffset;
            perchOffset = Mathf.MoveTowards(
                perchOffset,
                perchOffsetTarget,
                perchMoveSpeed * Time.fixedDeltaTime
            );

            float movedDelta = perchOffset - oldOffset;
            if (Mathf.Abs(movedDelta) > 0.0001f)
            {
                float movedHorizontal = perchTangent.x * Mathf.Sign(movedDelta);
                if (Mathf.Abs(movedHorizontal) > 0.0001f)
                {
                    perchFacingSign = Mathf.Sign(movedHorizontal);
                }
            }
        }

        if (isCeilingPerch)
        {
            currentRappelLength = Mathf.MoveTowards(
                currentRappelLength,
                rappelLengthTarget,
                rappelSpeed * Time.fixedDeltaTime
            );
        }

        ApplyPerchPosition();

        UpdateWebLine();
    }

    /// <summary>
    /// Anchor (3,5), tangent (1,0), offset -1 and a rappel of 2 on a ceiling give (2,3). The
    /// velocity is zeroed so gravity or contacts do not build up between steps.
    /// </summary>
    void ApplyPerchPosition()
    {
        Vector2 railPoint = perchAnchor + perchTangent * perchOffset;

        Vector2 finalPosition = isCeilingPerch
            ? railPoint + Vector2.down * currentRappelLength
            : railPoint;

        rb.MovePosition(finalPosition);
        rb.linearVelocity = Vector2.zero;
    }

    void UpdateWebLine()
    {
        if (webLine == null)
        {
            return;
        }

        // The web shows only while the spider actually hangs below the rail.
        bool showWebLine = isCeilingPerch && currentRappelLength > 0.001f;

        webLine.enabled = showWebLine;

        if (showWebLine)
        {
            Vector2 railPoint = perchAnchor + perchTangent * perchOffset;

            webLine.SetPosition(0, railPoint);
            webLine.SetPosition(1, rb.position);
        }
    }

    /// <summary>
    /// Runs on every send and recall, perched or not. perchOffset itself is left as it is;
    /// TryPerchAtTarget resets it on the next perch.
    /// </summary>
    void ExitPerch()
    {
        if (rb != null)
        {
            rb.gravityScale = defaultGravityScale;
        }

        isCeilingPerch = false;
        currentRappelLength = 0f;
        rappelLengthTarget = 0f;
        perchOffsetTarget = 0f;

        if (webLine != null)
        {
            webLine.enabled = false;
        }
    }

    /// <summary>
    /// The indicator glides toward the target while aiming. Otherwise it snaps to the spider so the
    /// next aim starts from there.
    /// </summary>
    void UpdateAimIndicator()
    {
        if (aimIndicator == null)
        {
            return;
        }

        aimIndicator.gameObject.SetActive(isAiming);

        if (isAiming)
        {
            aimIndicator.position = Vector3.MoveTowards(
                aimIndicator.position,
                targetPosition,
                indicatorSmoothSpeed * Time.deltaTime);

            SpriteRenderer renderer = aimIndicator.GetComponent<SpriteRenderer>();

            if (renderer != null)
            {
                renderer.color = targetIsValid ? validTargetColor : invalidTargetColor;
            }
        }
        else
        {
            aimIndicator.position = transform.position;
        }
    }

    /// <summary>
    /// Hides the spider, turns off physics and parks it under the player at spawnOffset, without
    /// the latched height. With no player it stays where it is.
    /// </summary>
    void ResetSpider()
    {
        spiderActive = false;
        state = SpiderState.Idle;
        isAiming = false;

        SetSpiderEnabled(false);

        if (aimIndicator != null)
        {
            aimIndicator.gameObject.SetActive(false);
        }

        if (player != null)
        {
            transform.SetParent(player, false);
            transform.localPosition = spawnOffset;
        }
    }

    /// <summary>
    /// Shows aimRange around the player and, while aiming, the target circle colored by validity.
    /// </summary>
    void OnDrawGizmosSelected()
    {
        if (player != null)
        {
            Gizmos.color = Color.cyan;
            Gizmos.DrawWireSphere(player.position, aimRange);
        }

        if (isAiming)
        {
            Gizmos.color = targetIsValid ? Color.green : Color.red;
            Gizmos.DrawWireSphere(targetPosition, targetRadius);
            Gizmos.DrawLine(transform.position, targetPosition);
        }
    }
}
