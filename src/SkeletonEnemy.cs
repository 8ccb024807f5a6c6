/*
 * Drives a 2D skeleton enemy through a patrol, chase and attack cycle and plays its death
 * sequence. Each frame Update reads the shared EnemyHealth component first: a death switches to a
 * death coroutine, and a knockback or a running attack pauses the AI. Otherwise the state switch
 * moves the Rigidbody2D, and facing and walk or idle clips follow from the resulting velocity.
 * Attacks run as a coroutine that aims once, enables one directional hitbox object for a fixed
 * window and then returns to chasing or patrolling. Sprite tint comes from a variant palette, and
 * any outside change to the sprite colour is undone after a short delay.
 */
using System.Collections;
using UnityEngine;

public class SkeletonEnemy : MonoBehaviour
{
    [Header("Color Variants")] [SerializeField]
    private SkeletonVariant skeletonVariant = SkeletonVariant.Bone;

    /// <summary>
    /// When true this wins over skeletonVariant, so the custom colour is used whatever variant is
    /// selected.
    /// </summary>
    [SerializeField] private bool useCustomColors = false;
    [SerializeField] private Color customBaseColor = Color.white;

    [Header("Animation Clips - Movement")]
    public AnimationClip walkUpClip;

    public AnimationClip walkDownClip;
    public AnimationClip walkLeftClip;
    public AnimationClip walkRightClip;
    public AnimationClip idleClip;

    [Header("Animation Clips - Attacks")]
    public AnimationClip attackUpClip;

    public AnimationClip attackDownClip;
    public AnimationClip attackLeftClip;
    public AnimationClip attackRightClip;

    [Header("Death Animation")]
    public AnimationClip deathClip;

    [Header("Attack Colliders")]
    [SerializeField] private GameObject attackUpCollider;

    [SerializeField] private GameObject attackDownCollider;
    [SerializeField] private GameObject attackLeftCollider;
    [SerializeField] private GameObject attackRightCollider;

    /// <summary>
    /// Speeds are written straight into Rigidbody2D.velocity, so they are world units per second.
    /// </summary>
    public float patrolSpeed = 1.5f;
    public float chaseSpeed = 3f;
    /// <summary>
    /// Detection uses a strict less-than test while losing the target needs a distance beyond
    /// loseTargetRange; with 6 and 8 the skeleton keeps chasing anywhere between them, which avoids
    /// flipping states at one boundary.
    /// </summary>
    public float detectionRange = 6f;
    public float loseTargetRange = 8f;
    public float patrolDistance = 5f;
    /// <summary>
    /// Compared with less-or-equal against the centre-to-centre distance, not against collider
    /// edges.
    /// </summary>
    public float attackRange = 1.2f;

    [Header("Combat Settings")]
    public float attackDamage = 15f;

    /// <summary>
    /// Measured from the start of an attack. With the defaults an attack lasts 0.3 + 0.2 + 0.5 =
    /// 1.0 s, so the next one can begin 0.5 s after recovery ends.
    /// </summary>
    public float attackCooldown = 1.5f;
    public float attackWindupTime = 0.3f;
    public float attackRecoveryTime = 0.5f;

    private enum SkeletonState
    {
        Patrolling,
        Chasing,
        Attacking,
        Dead
    }

    public enum SkeletonVariant
    {
        Bone,
        Dark,
        Rusty,
        Golden,
        Frost,
        Flame,
        Poison,
        Ancient,
        Custom
    }

    private enum FacingDirection
    {
        Up,
        Down,
        Left,
        Right
    }

    /// <summary>
    /// Not assigned before Start, so the skeleton begins in Patrolling, the enum's first value.
    /// </summary>
    private SkeletonState state;
    private Vector3 startPosition;
    private Vector3 patrolTarget;
    private Transform player;
    private Rigidbody2D rb;
    private SpriteRenderer spriteRenderer;
    private Animator animator;
    private EnemyHealth enemyHealth;

    private FacingDirection facing = FacingDirection.Down;
    private Vector2 lastMovement = Vector2.down;
    private AnimationClip currentClip;
    /// <summary>
    /// Keeps the death clip from being restarted within one life; ResetToInitialState clears it.
    /// </summary>
    private bool deathAnimationPlayed = false;
    /// <summary>
    /// isDying is set when death is first seen, isFullyDead only after the death coroutine
    /// finishes; Update needs both to tell "play the sequence once" from "do nothing at all".
    /// </summary>
    private bool isDying = false;
    private bool isFullyDead = false;

    private float lastAttackTime = -999f; // Start with negative time so first attack can happen immediately
    /// <summary>
    /// True for the whole windup, hit window and recovery; while set, Update skips movement,
    /// facing, animation and colour handling.
    /// </summary>
    private bool isAttacking = false;

    private Color baseColor = Color.white;
    private Color currentTargetColor;
    /// <summary>
    /// Set while a colour other than currentTargetColor is on the sprite and its reset countdown is
    /// running.
    /// </summary>
    private bool colorOverridden = false;
    private float colorResetTimer = 0f;
    private const float COLOR_RESET_DELAY = 0.1f;

    void Start()
    {
        rb = GetComponent<Rigidbody2D>();
        spriteRenderer = GetComponent<SpriteRenderer>();
        animator = GetComponent<Animator>();
        enemyHealth = GetComponent<EnemyHealth>();
        // Must run before currentTargetColor is copied from baseColor below, or the sprite would
        // start with the default white.
        InitializeColorVariant();
        // startPosition has to be recorded before the first patrol target is drawn, since targets
        // are offsets from it.
        startPosition = transform.position;
        patrolTarget = GetNewPatrolTarget();
        // Looked up once; if no Player-tagged object exists now, Update returns immediately on
        // every later frame.
        GameObject playerObj = GameObject.FindGameObjectWithTag("Player");
        if (playerObj != null)
        {
            player = playerObj.transform;
        }

        currentTargetColor = baseColor;
        spriteRenderer.color = baseColor;

        // Ensure attack colliders are disabled at start
        DisableAllAttackColliders();

        // Ensure the EnemyHealth component doesn't handle damage flash
        if (enemyHealth != null)
        {
            enemyHealth.SetDamageFlashEnabled(false);
        }
    }

    private void InitializeColorVariant()
    {
        // Custom never reaches the switch, so the default branch only catches values outside the
        // named members.
        if (useCustomColors || skeletonVariant == SkeletonVariant.Custom)
        {
            baseColor = customBaseColor;
            return;
        }

        // Predefined color variants for skeletons
        switch (skeletonVariant)
        {
            case SkeletonVariant.Bone:
                baseColor = new Color(0.9f, 0.9f, 0.85f); // Classic bone white
                break;
            case SkeletonVariant.Dark:
                baseColor = new Color(0.3f, 0.3f, 0.4f); // Dark blue-gray
                break;
            case SkeletonVariant.Rusty:
                baseColor = new Color(0.7f, 0.5f, 0.3f); // Rust orange
                break;
            case SkeletonVariant.Golden:
                baseColor = new Color(1f, 0.8f, 0.2f); // Golden
                break;
            case SkeletonVariant.Frost:
                baseColor = new Color(0.7f, 0.9f, 1f); // Ice blue
                break;
            case SkeletonVariant.Flame:
                baseColor = new Color(1f, 0.4f, 0.2f); // Fire orange
                break;
            case SkeletonVariant.Poison:
                baseColor = new Color(0.6f, 0.8f, 0.3f); // Toxic green
                break;
            case SkeletonVariant.Ancient:
                baseColor = new Color(0.6f, 0.5f, 0.4f); // Ancient brown
                break;
            default:
                baseColor = new Color(0.9f, 0.9f, 0.85f);
                break;
        }
    }

    void Update()
    {
        // A missing player halts everything, including the death check and colour management.
        if (player == null) return;

        if (isFullyDead) return;

        // Death is checked before knockback and attack so it can interrupt either.
        if (enemyHealth != null && enemyHealth.IsDead())
        {
            if (!isDying)
            {
                isDying = true;
                // Stopping all coroutines kills a PerformAttack mid-swing, which is why the flag
                // and colliders are cleared by hand right after.
                StopAllCoroutines();
                isAttacking = false;
                DisableAllAttackColliders();
                SwitchState(SkeletonState.Dead);
                StartCoroutine(HandleDeathSequence());
            }

            return;
        }

        if (isDying || state == SkeletonState.Dead) return;

        float distanceToPlayer = Vector3.Distance(transform.position, player.position);

        // Knockback returns before the state switch and before colour handling, leaving the
        // velocity set by the knockback untouched.
        if (enemyHealth != null && enemyHealth.IsKnockedBack())
        {
            return;
        }

        if (isAttacking)
        {
            return;
        }

        switch (state)
        {
            case SkeletonState.Patrolling:
                Patrol();
                if (distanceToPlayer < detectionRange)
                {
                    Debug.Log($"Skeleton detected player at distance {distanceToPlayer}");
                    SwitchState(SkeletonState.Chasing);
                }

                break;

            case SkeletonState.Chasing:
                // Add debug to see when attack should trigger
                Debug.Log(
                    $"Chasing - Distance: {distanceToPlayer:F2}, Attack Range: {attackRange}, Can Attack: {CanAttack()}");
                // When in range but still on cooldown, the else branch keeps calling Chase, so the
                // skeleton pushes into the player until the cooldown expires.
                if (distanceToPlayer <= attackRange && CanAttack())
                {
                    Debug.Log($"Skeleton starting attack - distance: {distanceToPlayer}");
                    SwitchState(SkeletonState.Attacking);
                    StartCoroutine(PerformAttack());
                }
                else
                {
                    // Chase runs before the lose check, so the frame that drops the target still
                    // sets a chase velocity; Patrol takes over on the next frame.
                    Chase();
                    if (distanceToPlayer > loseTargetRange)
                    {
                        Debug.Log($"Skeleton lost target - distance: {distanceToPlayer}");
                        SwitchState(SkeletonState.Patrolling);
                    }
                }

                break;

            case SkeletonState.Attacking:
                // Attack is handled by coroutine
                break;

            case SkeletonState.Dead:
                // Dead state does nothing
                break;
        }

        if (!isAttacking && !isDying)
        {
            // Facing and clip come from the physics velocity rather than the intended direction,
            // so a blocked skeleton with near-zero speed shows idle.
            UpdateFacingDirection(rb.velocity);
            // A speed above 0.1 counts as moving.
            UpdateAnimation(rb.velocity.magnitude > 0.1f);
        }

        HandleColorManagement();
    }

    IEnumerator HandleDeathSequence()
    {
        Debug.Log($"{gameObject.name} starting death sequence...");

        isAttacking = false;
        DisableAllAttackColliders();
        rb.velocity = Vector2.zero;

        PlayDeathAnimation();

        // Without a clip the wait is 1 s plus the 0.5 s margin, 1.5 s in total.
        float deathAnimationLength = deathClip != null ? deathClip.length : 1f;
        Debug.Log($"Waiting for death animation: {deathAnimationLength} seconds");

        yield return new WaitForSeconds(deathAnimationLength + 0.5f); // Slightly longer than animation

        Debug.Log($"{gameObject.name} death animation completed");

        isFullyDead = true;
        if (enemyHealth != null)
        {
            // Called only after the wait, so whatever EnemyHealth does on completion happens after
            // the death clip has had time to play.
            enemyHealth.OnDeathAnimationComplete();
        }

        // Disabling the component stops Update; ResetToInitialState turns it back on.
        enabled = false;
    }

    void Patrol()
    {
        MoveTowards(patrolTarget, patrolSpeed);
        // The 0.5 threshold keeps the skeleton from jittering around a point it can never hit
        // exactly at physics speed.
        if (Vector3.Distance(transform.position, patrolTarget) < 0.5f)
        {
            patrolTarget = GetNewPatrolTarget();
        }
    }

    void Chase()
    {
        MoveTowards(player.position, chaseSpeed);
    }

    void MoveTowards(Vector3 target, float speed)
    {
        // If target equals the current position, normalized gives a zero vector and the body
        // stops.
        Vector2 dir = (target - transform.position).normalized;
        rb.velocity = dir * speed;
        lastMovement = dir;
    }

    void SwitchState(SkeletonState newState)
    {
        // Re-entering the same state is a no-op, so the leave-Attacking cleanup below only runs on
        // a real transition.
        if (state == newState) return;

        // Prevent state changes to attacking if we're dying
        if (isDying || isFullyDead || state == SkeletonState.Dead)
        {
            // Only Attacking is blocked here; moving out of Dead to Patrolling stays possible,
            // which ResetToInitialState uses.
            if (newState == SkeletonState.Attacking)
            {
                Debug.Log("Prevented attack state change - skeleton is dying/dead");
                return;
            }
        }

        SkeletonState oldState = state;
        state = newState;

        Debug.Log($"Skeleton switching from {oldState} to {newState}");

        // Any exit from Attacking switches all hitboxes off, even if the attack coroutine was cut
        // short.
        if (oldState == SkeletonState.Attacking && newState != SkeletonState.Attacking)
        {
            DisableAllAttackColliders();
        }
    }

    Vector3 GetNewPatrolTarget()
    {
        // The float Random.Range includes both ends, so with patrolDistance 5 the target lies
        // anywhere in a 10 by 10 square centred on startPosition.
        float randomX = Random.Range(-patrolDistance, patrolDistance);
        float randomY = Random.Range(-patrolDistance, patrolDistance);
        return startPosition + new Vector3(randomX, randomY, 0);
    }

    void UpdateFacingDirection(Vector2 velocity)
    {
        // Below 0.1 speed the old facing is kept, so a stopping skeleton does not snap to a new
        // direction.
        if (velocity.magnitude < 0.1f) return;

        // Ties go to the vertical axis; velocity (2, -3) gives Down and (3, 3) gives Up.
        if (Mathf.Abs(velocity.x) > Mathf.Abs(velocity.y))
            facing = velocity.x > 0 ? FacingDirection.Right : FacingDirection.Left;
        else
            facing = velocity.y > 0 ? FacingDirection.Up : FacingDirection.Down;
    }

    void UpdateAnimation(bool isMoving)
    {
        if (animator == null) return;

        AnimationClip newClip = null;

        if (state == SkeletonState.Dead)
        {
            // Don't change animations during death
            return;
        }

        if (state == SkeletonState.Attacking)
        {
            // Attack animations are handled separately in PerformAttack()
            return;
        }

        // Clip names are passed to Animator.Play as state names, so each animator state must carry
        // the same name as its clip.
        newClip = isMoving ? GetWalkClip(facing) : idleClip;

        // Playing only on a change keeps a looping walk from restarting every frame.
        if (newClip != null && newClip != currentClip)
        {
            animator.Play(newClip.name);
            currentClip = newClip;
        }
    }

    AnimationClip GetWalkClip(FacingDirection dir)
    {
        return dir switch
        {
            FacingDirection.Up => walkUpClip,
            FacingDirection.Down => walkDownClip,
            FacingDirection.Left => walkLeftClip,
            FacingDirection.Right => walkRightClip,
            _ => idleClip
        };
    }

    AnimationClip GetAttackClip(FacingDirection dir)
    {
        return dir switch
        {
            FacingDirection.Up => attackUpClip,
            FacingDirection.Down => attackDownClip,
            FacingDirection.Left => attackLeftClip,
            FacingDirection.Right => attackRightClip,
            _ => attackDownClip
        };
    }

    bool CanAttack()
    {
        // Don't allow attacks if we're dying or dead
        if (isDying || isFullyDead || state == SkeletonState.Dead || isAttacking) return false;
        // lastAttackTime starts at -999, so with cooldown 1.5 the first check is Time.time >=
        // -997.5, which is always true.
        return Time.time >= lastAttackTime + attackCooldown;
    }

    IEnumerator PerformAttack()
    {
        if (isDying || isFullyDead || state == SkeletonState.Dead)
        {
            Debug.Log("Attack cancelled - skeleton is dying/dead");
            yield break;
        }

        // Set before any yield so Update stops steering on the same frame the attack starts.
        isAttacking = true;
        lastAttackTime = Time.time;

        Debug.Log("Skeleton performing attack sequence");

        rb.velocity = Vector2.zero;
        // Aim is taken once here; a player who moves during the windup is not tracked.
        Vector2 attackDirection = (player.position - transform.position).normalized;

        // Update facing direction BEFORE playing animation
        UpdateFacingDirectionTowardsTarget(attackDirection);

        AnimationClip attackClip = GetAttackClip(facing);

        if (attackClip != null && animator != null)
        {
            Debug.Log($"Playing attack animation: {attackClip.name} facing {facing}");
            animator.Play(attackClip.name);
            currentClip = attackClip;
        }

        Debug.Log($"Attack windup for {attackWindupTime} seconds");
        yield return new WaitForSeconds(attackWindupTime);

        // Check if we died during windup
        if (isDying || isFullyDead || state == SkeletonState.Dead)
        {
            Debug.Log("Attack cancelled during windup - skeleton died");
            isAttacking = false;
            DisableAllAttackColliders();
            yield break;
        }

        Debug.Log($"Enabling attack collider for direction: {facing}");
        // The hitbox uses the facing chosen before the windup, matching the attack clip that is
        // already playing.
        EnableAttackCollider(facing);

        // Keep collider active for a short duration
        yield return new WaitForSeconds(0.2f);

        Debug.Log("Disabling attack colliders");
        DisableAllAttackColliders();

        Debug.Log($"Attack recovery for {attackRecoveryTime} seconds");
        yield return new WaitForSeconds(attackRecoveryTime);

        // Cleared before the state switch so CanAttack and Update see the skeleton as free again.
        isAttacking = false;

        // Double-check we're not dead before switching states
        if (isDying || isFullyDead || state == SkeletonState.Dead)
        {
            Debug.Log("Attack sequence ended - skeleton is dead");
            yield break;
        }

        Debug.Log("Skeleton attack sequence complete");

        // Chooses the next state by loseTargetRange, not detectionRange, so a player 7 units away
        // is still chased with the default ranges.
        if (Vector3.Distance(transform.position, player.position) <= loseTargetRange)
            SwitchState(SkeletonState.Chasing);
        else
            SwitchState(SkeletonState.Patrolling);
    }

    void UpdateFacingDirectionTowardsTarget(Vector2 direction)
    {
        // Same axis rule as UpdateFacingDirection but with no speed threshold, since the aim
        // vector is already normalized.
        if (Mathf.Abs(direction.x) > Mathf.Abs(direction.y))
            facing = direction.x > 0 ? FacingDirection.Right : FacingDirection.Left;
        else
            facing = direction.y > 0 ? FacingDirection.Up : FacingDirection.Down;
    }

    void EnableAttackCollider(FacingDirection attackDirection)
    {
        // Clearing first ensures only one directional hitbox is active at a time.
        DisableAllAttackColliders();

        GameObject activeCollider = attackDirection switch
        {
            FacingDirection.Up => attackUpCollider,
            FacingDirection.Down => attackDownCollider,
            FacingDirection.Left => attackLeftCollider,
            FacingDirection.Right => attackRightCollider,
            _ => attackDownCollider
        };

        if (activeCollider != null)
        {
            Debug.Log($"Enabling attack collider: {activeCollider.name}");
            activeCollider.SetActive(true);
        }
        else
        {
            Debug.LogWarning($"Attack collider for direction {attackDirection} is null!");
        }
    }

    void DisableAllAttackColliders()
    {
        if (attackUpCollider != null) attackUpCollider.SetActive(false);
        if (attackDownCollider != null) attackDownCollider.SetActive(false);
        if (attackLeftCollider != null) attackLeftCollider.SetActive(false);
        if (attackRightCollider != null) attackRightCollider.SetActive(false);
    }

    void PlayDeathAnimation()
    {
        Debug.Log($"PlayDeathAnimation called - Animator: {animator != null}, DeathClip: {deathClip != null}, AlreadyPlayed: {deathAnimationPlayed}");

        // The guard makes a second call a no-op within one life and leaves the current animation
        // running when no death clip is assigned.
        if (animator == null || deathClip == null || deathAnimationPlayed)
        {
            Debug.LogWarning($"Cannot play death animation: animator={animator != null}, deathClip={deathClip != null}, alreadyPlayed={deathAnimationPlayed}");
            return;
        }

        deathAnimationPlayed = true;

        try
        {
            // Layer 0 with normalized time 0 forces the clip to start from its first frame even if
            // it was partly played.
            animator.Play(deathClip.name, 0, 0f);
            Debug.Log($"Successfully started death animation: {deathClip.name} (length: {deathClip.length}s)");

            // The parameter is set only when the controller defines it, so controllers without an
            // isDead bool still work.
            if (HasAnimatorParameter("isDead"))
            {
                animator.SetBool("isDead", true);
                Debug.Log("Set isDead parameter to true");
            }
        }
        catch (System.Exception e)
        {
            Debug.LogError($"Failed to play death animation: {e.Message}");
        }
    }

    private bool HasAnimatorParameter(string paramName)
    {
        if (animator == null) return false;

        // A linear scan over the controller's parameters; it runs at death and reset, not every
        // frame.
        foreach (AnimatorControllerParameter param in animator.parameters)
        {
            if (param.name == paramName)
                return true;
        }

        return false;
    }

    #region COLOR MANAGEMENT

    // Handle automatic color reset after damage effects
    private void HandleColorManagement()
    {
        if (spriteRenderer == null) return;

        // Check if current color is different from target
        if (!colorOverridden && !ColorApproximatelyEqual(spriteRenderer.color, currentTargetColor))
        {
            // Any colour written to the sprite from outside, such as a damage tint, is detected
            // here by comparison with currentTargetColor.
            colorOverridden = true;
            // The timer is armed once when the difference is first seen, so the outside colour
            // shows for COLOR_RESET_DELAY before the target colour is restored.
            colorResetTimer = COLOR_RESET_DELAY;
        }

        // Handle color reset countdown
        if (colorOverridden)
        {
            // Counting down with Time.deltaTime makes the 0.1 s delay independent of frame rate.
            colorResetTimer -= Time.deltaTime;
            if (colorResetTimer <= 0)
            {
                // Reset to target color
                spriteRenderer.color = currentTargetColor;
                colorOverridden = false;
            }
        }
    }

    // Set the color that the sprite should maintain
    private void SetTargetColor(Color color)
    {
        // While an override is counting down only the target changes; the sprite picks up the new
        // colour when the timer runs out.
        currentTargetColor = color;
        if (!colorOverridden)
        {
            spriteRenderer.color = color;
        }
    }

    // Check if two colors are approximately equal
    private bool ColorApproximatelyEqual(Color a, Color b, float tolerance = 0.01f)
    {
        // Every channel, alpha included, must lie within 0.01; a difference of 0.02 in red alone
        // counts as a change.
        return Mathf.Abs(a.r - b.r) <= tolerance &&
               Mathf.Abs(a.g - b.g) <= tolerance &&
               Mathf.Abs(a.b - b.b) <= tolerance &&
               Mathf.Abs(a.a - b.a) <= tolerance;
    }

    // External method to change the skeleton's color variant
    public void SetSkeletonVariant(SkeletonVariant variant)
    {
        // Clearing useCustomColors is needed, since InitializeColorVariant would otherwise keep
        // returning the custom colour.
        skeletonVariant = variant;
        useCustomColors = false;
        InitializeColorVariant();
        SetTargetColor(baseColor);
    }

    // External method to set custom colors
    public void SetCustomColors(Color baseCol)
    {
        // Both flags are set, so InitializeColorVariant takes its custom branch and copies
        // customBaseColor into baseColor.
        useCustomColors = true;
        skeletonVariant = SkeletonVariant.Custom;
        customBaseColor = baseCol;
        InitializeColorVariant();
        SetTargetColor(baseColor);
    }

    // Get current variant info
    public SkeletonVariant GetSkeletonVariant()
    {
        return skeletonVariant;
    }

    public Color GetBaseColor()
    {
        return baseColor;
    }

    // Method to get variant name as string
    public string GetVariantName()
    {
        return skeletonVariant.ToString();
    }

    public void FlashColor(Color flashColor, float duration = 0.1f)
    {
        // This method is kept for compatibility but does nothing
    }

    // Method to force color update (useful for debugging)
    public void ForceColorUpdate()
    {
        // Reapplies baseColor as the target; during an override the sprite changes only when the
        // countdown ends.
        SetTargetColor(baseColor);
    }

    // Handle damage flash from EnemyHealth
    public void HandleDamageFlash(Color flashColor, float duration)
    {
    }

    public void ResetToInitialState()
    {
        Debug.Log("ResetToInitialState called for SkeletonEnemy");

        // A death sequence or attack still running would carry on into the new life
        StopAllCoroutines();

        // Reset flags
        isDying = false;
        // Flags are cleared before SwitchState so the move from Dead to Patrolling runs as a
        // normal transition.
        isFullyDead = false;
        deathAnimationPlayed = false;

        // Reset state
        SwitchState(SkeletonState.Patrolling);

        // Reset position to start
        transform.position = startPosition;
        // startPosition is not updated, so the skeleton always returns to where Start first found
        // it.
        patrolTarget = GetNewPatrolTarget();

        // Reset physics
        if (rb != null)
        {
            rb.velocity = Vector2.zero;
        }

        // Reset attack state
        isAttacking = false;
        // Restores the immediate first attack, as at startup.
        lastAttackTime = -999f;
        DisableAllAttackColliders();

        // Reset facing direction
        facing = FacingDirection.Down;
        lastMovement = Vector2.down;
        currentClip = null;

        // Reset colors
        if (spriteRenderer != null)
        {
            // If an override was running, SetTargetColor leaves the sprite as it is; after the
            // flag is cleared below, HandleColorManagement sees the mismatch and restores the
            // target after COLOR_RESET_DELAY.
            SetTargetColor(baseColor);
            colorOverridden = false;
            colorResetTimer = 0f;
        }

        // Reset animations
        if (animator != null)
        {
            // Clearing isDead lets a controller that moves to a death state on that bool leave it
            // before the idle clip is played.
            if (HasAnimatorParameter("isDead"))
            {
                animator.SetBool("isDead", false);
            }

            if (idleClip != null)
            {
                animator.Play(idleClip.name);
                currentClip = idleClip;
            }
        }

        // Re-enable the script
        enabled = true;

        Debug.Log("SkeletonEnemy reset to initial state");
    }

    /// <summary>
    /// Reset to spawn position only
    /// </summary>
    public void ResetToSpawnPosition()
    {
        // Only position, patrol target and velocity change; state, flags, cooldown and colour are
        // left as they are.
        transform.position = startPosition;
        patrolTarget = GetNewPatrolTarget();

        if (rb != null)
        {
            rb.velocity = Vector2.zero;
        }

        Debug.Log($"SkeletonEnemy reset to spawn position: {startPosition}");
    }

    void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.yellow;
        // Yellow marks detection, red the attack reach, blue the range at which a chase is
        // dropped.
        Gizmos.DrawWireSphere(transform.position, detectionRange);

        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(transform.position, attackRange);

        Gizmos.color = Color.blue;
        Gizmos.DrawWireSphere(transform.position, loseTargetRange);
    }

    #endregion

    [ContextMenu("Randomize Variant")]
    private void RandomizeVariant()
    {
        var variants = (SkeletonVariant[])System.Enum.GetValues(typeof(SkeletonVariant));
        // The int overload excludes its upper bound, so with nine members indices 0 to 7 are drawn
        // and Custom, the last, is never picked.
        var randomVariant = variants[Random.Range(0, variants.Length - 1)];
        SetSkeletonVariant(randomVariant);
        Debug.Log($"Set skeleton variant to: {randomVariant}");
    }

    [ContextMenu("Force Attack Test")]
    private void ForceAttackTest()
    {
        // Starts the attack coroutine directly, skipping the range and cooldown checks and leaving
        // state unchanged until the attack ends and picks Chasing or Patrolling.
        if (!isAttacking && !isDying && !isFullyDead && player != null)
        {
            Debug.Log("Forcing attack test...");
            StartCoroutine(PerformAttack());
        }
        else
        {
            Debug.Log(
                $"Cannot force attack - isAttacking: {isAttacking}, isDying: {isDying}, isFullyDead: {isFullyDead}, player: {player != null}");
        }
    }
}
