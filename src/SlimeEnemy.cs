/*
 * Runs a slime that wanders around its spawn point, chases the Player-tagged object when it comes
 * close, and plays a timed death sequence when EnemyHealth reports death. Update drives a
 * three-state machine, sets facing and animation from the Rigidbody2D velocity, and then holds the
 * sprite on a target colour. The colour set comes from the chosen variant or from custom colours;
 * state changes swap the target between patrol and chase shades, and a colour written by other
 * code is allowed to show for 0.1 s before the target is restored. Start must run first, because
 * it caches the components, the spawn point and the player.
 */
using UnityEngine;

public class SlimeEnemy : MonoBehaviour
{
    [Header("Patrol Settings")]
    public float patrolSpeed = 2f;
    public float chaseSpeed = 4f;
    public float detectionRange = 6f;
    /// <summary>
    /// Kept larger than detectionRange (8 against 6 by default) so a player near the edge does not
    /// flip the slime between chasing and patrolling every frame.
    /// </summary>
    public float loseTargetRange = 8f;
    public float patrolDistance = 5f;
    /// <summary>
    /// Chase halts within this distance of the player instead of pushing into it.
    /// </summary>
    public float stoppingDistance = 1f;
    
    [Header("Color Variants")]
    [SerializeField] private SlimeVariant slimeVariant = SlimeVariant.Green;
    [SerializeField] private bool useCustomColors = false;
    [SerializeField] private Color customBaseColor = Color.white;
    [SerializeField] private Color customPatrolColor = Color.green;
    [SerializeField] private Color customChaseColor = Color.red;
    
    [Header("Legacy Colors (Overridden by Variant)")]
    public Color patrolColor = Color.green;
    public Color chaseColor = Color.red;

    [Header("Animation Clips - Walk")]
    public AnimationClip walkUpClip;
    public AnimationClip walkDownClip;
    public AnimationClip walkLeftClip;
    public AnimationClip walkRightClip;
    public AnimationClip walkIdleClip;

    [Header("Animation Clips - Chase")]
    public AnimationClip chaseUpClip;
    public AnimationClip chaseDownClip;
    public AnimationClip chaseLeftClip;
    public AnimationClip chaseRightClip;
    public AnimationClip chaseIdleClip;
    
    [Header("Death Animation")]
    public AnimationClip deathClip;
    
    public enum SlimeVariant
    {
        Green, Blue, Red, Purple, Yellow, Orange, Pink, Black, White, Brown, Cyan, Custom
    }

    private enum FacingDirection { Up, Down, Left, Right }
    private enum SlimeState { Patrolling, Chasing, Dead }

    private SlimeState state = SlimeState.Patrolling;
    private Vector3 startPosition;
    private Vector3 patrolTarget;
    private Vector2 lastMovement = Vector2.down;
    private Transform player;
    private Rigidbody2D rb;
    private SpriteRenderer spriteRenderer;
    private Animator animator;
    private FacingDirection facing = FacingDirection.Down;
    private EnemyHealth enemyHealth;

    /// <summary>
    /// Last clip sent to the Animator; null makes the next UpdateAnimation play its chosen clip
    /// again.
    /// </summary>
    private AnimationClip currentClip = null;
    /// <summary>
    /// Makes PlayDeathAnimation run once per life; ResetToInitialState clears it.
    /// </summary>
    private bool deathAnimationPlayed = false;
    
    // Color management with cooldown system
    private Color baseColor;
    private Color variantPatrolColor;
    private Color variantChaseColor;
    /// <summary>
    /// The colour the sprite is held to; it starts as baseColor, and after Start only
    /// SetTargetColor changes it.
    /// </summary>
    private Color currentTargetColor;
    /// <summary>
    /// True while a colour set by other code is being allowed to show; colorResetTimer counts down
    /// the time it has left.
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
        
        // Initialize color variant immediately
        InitializeColorVariant();
        
        startPosition = transform.position;
        // Must follow the startPosition assignment, because patrol targets are offsets from it.
        patrolTarget = GetNewPatrolTarget();
        
        GameObject playerObj = GameObject.FindGameObjectWithTag("Player");
        if (playerObj != null)
        {
            player = playerObj.transform;
        }
        
        // Set initial color but don't apply damage flash interference
        currentTargetColor = baseColor;
        // The state starts as Patrolling and SwitchState ignores a switch to the current state, so
        // the patrol shade first appears only after a chase ends; until then the sprite shows
        // baseColor.
        spriteRenderer.color = baseColor;
        
        // Disable damage flash so it doesn't override our variant colors
        if (enemyHealth != null)
        {
            enemyHealth.SetDamageFlashEnabled(false);
        }
    }
    
    void InitializeColorVariant()
    {
        // Set color based on variant
        if (useCustomColors || slimeVariant == SlimeVariant.Custom)
        {
            // Custom and useCustomColors both lead here, so SetSlimeVariant(Custom) keeps using
            // the stored custom colours.
            baseColor = customBaseColor;
            variantPatrolColor = customPatrolColor;
            variantChaseColor = customChaseColor;
        }
        else
        {
            // Each case pairs a base colour with a lighter patrol shade and a darker chase shade;
            // for example, Green is (0.2, 0.8, 0.2), (0.3, 0.9, 0.3) and (0.1, 0.6, 0.1). The
            // three-argument Color constructor leaves alpha at 1.
            switch (slimeVariant)
            {
                case SlimeVariant.Green:
                    baseColor = new Color(0.2f, 0.8f, 0.2f);
                    variantPatrolColor = new Color(0.3f, 0.9f, 0.3f);
                    variantChaseColor = new Color(0.1f, 0.6f, 0.1f);
                    break;
                case SlimeVariant.Blue:
                    baseColor = new Color(0.2f, 0.4f, 0.9f);
                    variantPatrolColor = new Color(0.3f, 0.5f, 1f);
                    variantChaseColor = new Color(0.1f, 0.2f, 0.7f);
                    break;
                case SlimeVariant.Red:
                    baseColor = new Color(0.9f, 0.2f, 0.2f);
                    variantPatrolColor = new Color(1f, 0.3f, 0.3f);
                    variantChaseColor = new Color(0.7f, 0.1f, 0.1f);
                    break;
                case SlimeVariant.Purple:
                    baseColor = new Color(0.6f, 0.2f, 0.8f);
                    variantPatrolColor = new Color(0.7f, 0.3f, 0.9f);
                    variantChaseColor = new Color(0.4f, 0.1f, 0.6f);
                    break;
                case SlimeVariant.Yellow:
                    baseColor = new Color(0.9f, 0.9f, 0.2f);
                    variantPatrolColor = new Color(1f, 1f, 0.4f);
                    variantChaseColor = new Color(0.8f, 0.8f, 0.1f);
                    break;
                case SlimeVariant.Orange:
                    baseColor = new Color(1f, 0.5f, 0.1f);
                    variantPatrolColor = new Color(1f, 0.6f, 0.2f);
                    variantChaseColor = new Color(0.8f, 0.3f, 0f);
                    break;
                case SlimeVariant.Pink:
                    baseColor = new Color(1f, 0.4f, 0.7f);
                    variantPatrolColor = new Color(1f, 0.6f, 0.8f);
                    variantChaseColor = new Color(0.8f, 0.2f, 0.5f);
                    break;
                case SlimeVariant.Black:
                    baseColor = new Color(0.2f, 0.2f, 0.2f);
                    variantPatrolColor = new Color(0.3f, 0.3f, 0.3f);
                    variantChaseColor = new Color(0.1f, 0.1f, 0.1f);
                    break;
                case SlimeVariant.White:
                    baseColor = new Color(0.9f, 0.9f, 0.9f);
                    variantPatrolColor = new Color(1f, 1f, 1f);
                    variantChaseColor = new Color(0.7f, 0.7f, 0.7f);
                    break;
                case SlimeVariant.Brown:
                    baseColor = new Color(0.6f, 0.4f, 0.2f);
                    variantPatrolColor = new Color(0.7f, 0.5f, 0.3f);
                    variantChaseColor = new Color(0.4f, 0.3f, 0.1f);
                    break;
                case SlimeVariant.Cyan:
                    baseColor = new Color(0.2f, 0.8f, 0.8f);
                    variantPatrolColor = new Color(0.3f, 0.9f, 0.9f);
                    variantChaseColor = new Color(0.1f, 0.6f, 0.6f);
                    break;
                // Custom never reaches the switch, so this case runs only for an integer cast to
                // SlimeVariant outside its named values.
                default:
                    baseColor = new Color(0.2f, 0.8f, 0.2f); // Default to green
                    variantPatrolColor = new Color(0.3f, 0.9f, 0.3f);
                    variantChaseColor = new Color(0.1f, 0.6f, 0.1f);
                    break;
            }
        }
    }

    void Update()
    {
        // Without a tagged Player found in Start the slime neither patrols nor chases, but it still
        // plays its death sequence.
        if (player == null && (enemyHealth == null || !enemyHealth.IsDead())) return;

        // Zero when there is no player, which happens only on the death path that returns just
        // below.
        float distToPlayer = player != null ? Vector3.Distance(transform.position, player.position) : 0f;

        // Check if enemy is dead
        if (enemyHealth != null && enemyHealth.IsDead())
        {
            // The guard starts the death coroutine once; later frames return here until the
            // coroutine disables the script.
            if (state != SlimeState.Dead)
            {
                SwitchState(SlimeState.Dead);
                StartCoroutine(HandleDeathSequence());
            }
            return;
        }

        // Skip movement updates during knockback
        if (enemyHealth != null && enemyHealth.IsKnockedBack())
        {
            // This script leaves the velocity alone during knockback and also skips facing,
            // animation and colour upkeep for those frames, so the colour timer pauses too.
            return;
        }

        switch (state)
        {
            case SlimeState.Patrolling:
                Patrol();
                // The state is checked after Patrol or Chase has already moved for this frame, so
                // the new state's behaviour starts on the next frame.
                if (distToPlayer < detectionRange)
                {
                    SwitchState(SlimeState.Chasing);
                }
                break;

            case SlimeState.Chasing:
                // player is non-null here, since Update returns early without one unless the slime
                // is dead.
                Chase();
                if (distToPlayer > loseTargetRange)
                {
                    SwitchState(SlimeState.Patrolling);
                }
                break;
                
            case SlimeState.Dead:
                // Handled in HandleDeathSequence coroutine
                break;
        }

        // Facing and animation read the velocity just set by Patrol or Chase; a speed under 0.1
        // counts as standing still.
        UpdateFacingDirection(rb.velocity);
        UpdateAnimation(rb.velocity.magnitude > 0.1f);
        
        // Simple color management with cooldown
        HandleColorManagement();
    }

    /// <summary>
    /// Runs once per death: it stops the body, plays the death clip, and waits the clip length plus
    /// 0.2 s (1.2 s when there is no clip). It then lets EnemyHealth finish and disables this
    /// script, which stops Update.
    /// </summary>
    System.Collections.IEnumerator HandleDeathSequence()
    {
        Debug.Log($"{gameObject.name} starting death sequence...");
        
        // Stop all movement
        rb.velocity = Vector2.zero;
        
        // Play death animation
        PlayDeathAnimation();
        
        // Wait for death animation to complete (with timeout fallback)
        float deathDuration = deathClip != null ? deathClip.length : 1f;
        Debug.Log($"Waiting {deathDuration + 0.2f} seconds for death animation...");
        yield return new WaitForSeconds(deathDuration + 0.2f);
        
        Debug.Log($"{gameObject.name} death animation completed");
        
        // Tell EnemyHealth that animation is complete so it can trigger destruction
        EnemyHealth health = GetComponent<EnemyHealth>();
        if (health != null)
        {
            health.OnDeathAnimationComplete();
        }
        
        // Disable this script to stop all further updates
        this.enabled = false;
    }

    void Patrol()
    {
        MoveTowards(patrolTarget, patrolSpeed);
        // The 0.5 arrival radius is checked after moving; when it is met a new random target is
        // drawn, and MoveTowards heads for it on the next frame.
        if (Vector3.Distance(transform.position, patrolTarget) < 0.5f)
        {
            patrolTarget = GetNewPatrolTarget();
        }
    }

    void Chase()
    {
        // Inside stoppingDistance the slime stands still, so UpdateAnimation picks chaseIdleClip.
        if (Vector3.Distance(transform.position, player.position) > stoppingDistance)
        {
            MoveTowards(player.position, chaseSpeed);
        }
        else
        {
            rb.velocity = Vector2.zero;
        }
    }

    void MoveTowards(Vector3 target, float speed)
    {
        // A target at the current position normalizes to zero, which stops the body; otherwise the
        // velocity magnitude equals speed, so a target 3 right and 4 up at speed 2 gives (1.2,
        // 1.6).
        Vector2 dir = (target - transform.position).normalized;
        rb.velocity = dir * speed;
        lastMovement = dir;
    }

    void SwitchState(SlimeState newState)
    {
        // Repeated calls with the same state do nothing, so the target colour is not reapplied
        // each frame.
        if (state == newState) return;

        state = newState;
        
        // The state's variant colour becomes the target; an outside colour still shows out its delay
        if (newState == SlimeState.Chasing) SetTargetColor(variantChaseColor);
        else if (newState == SlimeState.Patrolling) SetTargetColor(variantPatrolColor);
    }


    Vector3 GetNewPatrolTarget()
    {
        // Float Random.Range can return both of its ends, so the target lies in a square of side 2
        // × patrolDistance around the spawn point; with the default 5, that is anywhere from −5 to
        // +5 on each axis.
        float x = Random.Range(-patrolDistance, patrolDistance);
        float y = Random.Range(-patrolDistance, patrolDistance);
        return startPosition + new Vector3(x, y, 0f);
    }

    void UpdateFacingDirection(Vector2 velocity)
    {
        // Below 0.1 the previous facing is kept, so a stopped slime keeps looking the way it last
        // moved.
        if (velocity.magnitude < 0.1f) return;

        // The larger axis wins and a tie goes vertical: velocity (3, −4) faces Down, and (4, −4)
        // also faces Down.
        if (Mathf.Abs(velocity.x) > Mathf.Abs(velocity.y))
        {
            facing = velocity.x > 0 ? FacingDirection.Right : FacingDirection.Left;
        }
        else
        {
            facing = velocity.y > 0 ? FacingDirection.Up : FacingDirection.Down;
        }
    }

    void UpdateAnimation(bool isMoving)
    {
        if (animator == null) return;

        AnimationClip clipToPlay = null;

        // Don't update animations if dead
        if (state == SlimeState.Dead)
        {
            return;
        }

        if (state == SlimeState.Chasing)
        {
            clipToPlay = isMoving ? GetChaseClip(facing) : chaseIdleClip;
        }
        else
        {
            clipToPlay = isMoving ? GetWalkClip(facing) : walkIdleClip;
        }

        // Only switch animation if it's different
        if (clipToPlay != null && clipToPlay != currentClip)
        {
            // Animator.Play looks up a state by name, so each clip's name must match a state in
            // the controller; a null clip leaves the current animation playing.
            animator.Play(clipToPlay.name);
            currentClip = clipToPlay;
        }
    }

    AnimationClip GetWalkClip(FacingDirection dir)
    {
        switch (dir)
        {
            case FacingDirection.Up: return walkUpClip;
            case FacingDirection.Down: return walkDownClip;
            case FacingDirection.Left: return walkLeftClip;
            case FacingDirection.Right: return walkRightClip;
            default: return walkIdleClip;
        }
    }

    AnimationClip GetChaseClip(FacingDirection dir)
    {
        switch (dir)
        {
            case FacingDirection.Up: return chaseUpClip;
            case FacingDirection.Down: return chaseDownClip;
            case FacingDirection.Left: return chaseLeftClip;
            case FacingDirection.Right: return chaseRightClip;
            default: return chaseIdleClip;
        }
    }
    
    void PlayDeathAnimation()
    {
        Debug.Log($"PlayDeathAnimation called - Animator: {animator != null}, DeathClip: {deathClip != null}, AlreadyPlayed: {deathAnimationPlayed}");
        
        // A missing animator or clip, or a second call, logs a warning and plays nothing, but the
        // death wait in HandleDeathSequence still runs.
        if (animator == null || deathClip == null || deathAnimationPlayed) 
        {
            Debug.LogWarning($"Cannot play death animation: animator={animator != null}, deathClip={deathClip != null}, alreadyPlayed={deathAnimationPlayed}");
            return;
        }
        
        deathAnimationPlayed = true;
        
        // Plays from normalized time 0 on layer 0, so the clip restarts even if that state was
        // already active.
        try 
        {
            // Play death animation immediately
            animator.Play(deathClip.name, 0, 0f);
            
            Debug.Log($"Successfully started death animation: {deathClip.name}");
            
            // Check if animator has isDead parameter before setting it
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

    /// <summary>
    /// Scans the controller's parameters by name so that isDead is only set on controllers that
    /// declare it.
    /// </summary>
    bool HasAnimatorParameter(string paramName)
    {
        if (animator == null) return false;
        
        foreach (AnimatorControllerParameter param in animator.parameters)
        {
            if (param.name == paramName)
                return true;
        }
        return false;
    }
    
    void HandleColorManagement()
    {
        if (spriteRenderer == null) return;
        
        // Only enforce color if it's significantly different from our target
        // This prevents interference with damage flash system
        if (!colorOverridden && !ColorApproximatelyEqual(spriteRenderer.color, currentTargetColor, 0.01f))
        {
            // A change is detected when any channel, alpha included, differs by more than 0.01;
            // the check is skipped while an override is already counting down.
            colorOverridden = true;
            // Set once when the difference is first seen, so the outside change shows for
            // COLOR_RESET_DELAY before the target colour is restored.
            colorResetTimer = COLOR_RESET_DELAY;
        }
        
        // Update cooldown timer
        if (colorOverridden)
        {
            // With the default 0.1 s at 60 frames per second, about six frames pass before the
            // target colour is written back.
            colorResetTimer -= Time.deltaTime;
            if (colorResetTimer <= 0f)
            {
                // Time to reset to target color
                spriteRenderer.color = currentTargetColor;
                colorOverridden = false;
            }
        }
    }
    
    void SetTargetColor(Color color)
    {
        // The target is stored either way, so a pending override ends on the new colour.
        currentTargetColor = color;
        
        // Don't immediately apply - let the cooldown system handle it
        if (!colorOverridden)
        {
            spriteRenderer.color = color;
        }
    }
    
    bool ColorApproximatelyEqual(Color a, Color b, float tolerance = 0.01f)
    {
        return Mathf.Abs(a.r - b.r) <= tolerance &&
               Mathf.Abs(a.g - b.g) <= tolerance &&
               Mathf.Abs(a.b - b.b) <= tolerance &&
               Mathf.Abs(a.a - b.a) <= tolerance;
    }
    
    // Public method to change slime variant at runtime
    public void SetSlimeVariant(SlimeVariant variant)
    {
        // Clearing useCustomColors first means a named variant replaces custom colours; the target
        // becomes baseColor even mid-chase and stays so until the next state change.
        slimeVariant = variant;
        useCustomColors = false;
        InitializeColorVariant();
        SetTargetColor(baseColor);
    }
    
    // Public method to set custom colors
    public void SetCustomColors(Color baseCol, Color patrolCol, Color chaseCol)
    {
        // Both flags are set so that InitializeColorVariant takes the custom branch with the new
        // colours.
        useCustomColors = true;
        slimeVariant = SlimeVariant.Custom;
        customBaseColor = baseCol;
        customPatrolColor = patrolCol;
        customChaseColor = chaseCol;
        InitializeColorVariant();
        SetTargetColor(baseColor);
    }
    
    // Get current variant info
    public SlimeVariant GetSlimeVariant()
    {
        return slimeVariant;
    }
    
    public Color GetBaseColor()
    {
        return baseColor;
    }
    
    public string GetVariantName()
    {
        return slimeVariant.ToString();
    }
    
    // Temporarily flash a color (e.g., when taking damage)
    public void FlashColor(Color flashColor, float duration = 0.1f)
    {
        // Let EnemyHealth handle the visual flash and reset
        // We don't interfere with the visual system
    }
    
    System.Collections.IEnumerator FlashColorCoroutine(Color flashColor, float duration)
    {
        // Flash coroutine simplified - EnemyHealth handles visual feedback
        yield break;
    }
    
    // Force a color update immediately (useful for manual color changes)
    public void ForceColorUpdate()
    {
        SetTargetColor(baseColor);
    }
    
    // Called when damage flash is triggered - we should NOT set colors here
    public void HandleDamageFlash(Color flashColor, float duration)
    {
        // Do nothing - let EnemyHealth handle visual feedback
    }

    /// <summary>
    /// Reset the enemy to its initial state for pooling
    /// </summary>
    public void ResetToInitialState()
    {
        // Undoes a death so the object can be reused: it stops coroutines, returns to Patrolling
        // at the spawn point saved in Start, clears the death and animation flags, and re-enables
        // the script that HandleDeathSequence disabled.
        Debug.Log("ResetToInitialState called for SlimeEnemy");
        
        // A death sequence still running would end the new life too
        StopAllCoroutines();
        
        // Reset all state variables
        SwitchState(SlimeState.Patrolling);
        
        // Reset position and movement
        transform.position = startPosition;
        patrolTarget = GetNewPatrolTarget();
        
        if (rb != null)
        {
            rb.velocity = Vector2.zero;
        }
        
        // Reset facing and animation
        facing = FacingDirection.Down;
        lastMovement = Vector2.down;
        deathAnimationPlayed = false;
        currentClip = null;
        
        // Reset color management
        if (spriteRenderer != null)
        {
            // If an override was pending, SetTargetColor leaves the sprite as it is; because the
            // flag is cleared afterwards, the next HandleColorManagement sees the difference and
            // restores baseColor after the delay.
            SetTargetColor(baseColor);
            colorOverridden = false;
            colorResetTimer = 0f;
        }
        
        // Reset animator
        if (animator != null)
        {
            if (HasAnimatorParameter("isDead"))
            {
                // Cleared so the controller's isDead parameter matches the new life.
                animator.SetBool("isDead", false);
            }
            
            // Start with idle animation
            if (walkIdleClip != null)
            {
                animator.Play(walkIdleClip.name);
                currentClip = walkIdleClip;
            }
        }
        
        // Ensure enabled state is properly set
        this.enabled = true;
        
        Debug.Log("SlimeEnemy reset to initial state");
    }
    
    /// <summary>
    /// Reset to spawn position (called after death animation)
    /// </summary>
    public void ResetToSpawnPosition()
    {
        // Reset position and state for spawning
        transform.position = startPosition;
        // Moves only the body; state, colours, animation and the death flag stay as they are.
        patrolTarget = GetNewPatrolTarget();
        
        // Reset physics and velocity
        if (rb != null)
        {
            rb.velocity = Vector2.zero;
        }
        
        Debug.Log($"SlimeEnemy reset to spawn position: {startPosition}");
    }
    
    [ContextMenu("Randomize Variant")]
    void RandomizeVariant()
    {
        SlimeVariant[] variants = (SlimeVariant[])System.Enum.GetValues(typeof(SlimeVariant));
        // Integer Random.Range excludes its upper bound, so with twelve values it picks index 0 to
        // 10, and Custom at index 11 is never chosen.
        SlimeVariant randomVariant = variants[Random.Range(0, variants.Length - 1)]; // -1 to exclude Custom
        SetSlimeVariant(randomVariant);
        Debug.Log($"Set slime variant to: {randomVariant}");
    }
}
