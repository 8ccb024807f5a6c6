using System.Collections;
using UnityEngine;

/// <summary>
/// Flying enemy run as a state machine: idle wander, chase, circle the player, swoop, then death.
/// It moves by Rigidbody2D velocity, except swoops, which set the position directly.
/// </summary>
public class BatEnemy : MonoBehaviour
{
    [Header("Animation")]
    public AnimationClip wingFlapClip;
    public AnimationClip deathClip;

    [Header("Movement Settings")]
    public float idleSpeed = 1.5f;
    public float chaseSpeed = 3f;
    public float detectionRange = 8f;
    public float loseTargetRange = 12f;
    public float idleRadius = 4f;

    [Header("Circle and Attack Behavior")]
    public float circleRadius = 2f;
    public float circleSpeed = 2f;
    public float attackCooldown = 3f;
    public float attackSpeed = 6f;
    public float attackDistance = 4f;

    // Private fields
    private BatState state;
    private Vector3 startPosition;
    private Vector3 idleTarget;
    private Transform player;
    private Rigidbody2D rb;
    private SpriteRenderer spriteRenderer;
    private bool facingRight = true;
    private Animator animator;
    private EnemyHealth enemyHealth;
    
    // Circle and attack variables
    private float circleAngle = 0f;
    private Vector3 circleCenter;
    private float lastAttackTime = 0f;
    private bool isAttacking = false;
    private Vector3 attackStartPos;
    private Vector3 attackTargetPos;
    private float attackProgress = 0f;
    
    // Animation state tracking
    private AnimationClip currentClip;
    private bool deathAnimationPlayed = false;

    private enum BatState { Idling, Chasing, Circling, Attacking, Dead }

    void Start()
    {
        rb = GetComponent<Rigidbody2D>();
        spriteRenderer = GetComponent<SpriteRenderer>();
        animator = GetComponent<Animator>();
        enemyHealth = GetComponent<EnemyHealth>();
        startPosition = transform.position;
        idleTarget = GetNewIdleTarget();

        // Find player
        GameObject playerObj = GameObject.FindGameObjectWithTag("Player");
        if (playerObj != null)
            player = playerObj.transform;

        // Play wing flap animation
        PlayWingFlapAnimation();
        
        // Enable damage flash
        if (enemyHealth != null)
        {
            enemyHealth.SetDamageFlashEnabled(true);
        }
    }

    void Update()
    {
        if (player == null) 
        {
            return;
        }

        float distanceToPlayer = Vector3.Distance(transform.position, player.position);

        // Check if enemy is dead using EnemyHealth
        if (enemyHealth != null && enemyHealth.IsDead())
        {
            if (state != BatState.Dead)
            {
                // Enemy just died, trigger death sequence
                SwitchState(BatState.Dead);
                // The state is already Dead at this point, so later frames never reach this branch
                // and the coroutine starts only once.
                StartCoroutine(HandleDeathSequence());
            }
            return; // Stop all other behavior when dead
        }
        
        // Don't process AI during knockback
        if (enemyHealth != null && enemyHealth.IsKnockedBack())
        {
            // This return also skips the facing and animation updates while knocked back.
            return;
        }

        switch (state)
        {
            case BatState.Idling:
                IdleBehavior();
                if (distanceToPlayer < detectionRange)
                    SwitchState(BatState.Chasing);
                break;

            case BatState.Chasing:
                ChaseBehavior();
                // Losing the player is checked before circling. With circleRadius 2, circling
                // begins once the player is closer than 3 units.
                if (distanceToPlayer > loseTargetRange)
                    SwitchState(BatState.Idling);
                else if (distanceToPlayer < circleRadius + 1f)
                    SwitchState(BatState.Circling);
                break;

            case BatState.Circling:
                CircleBehavior();
                if (distanceToPlayer > loseTargetRange)
                    SwitchState(BatState.Idling);
                else if (Time.time >= lastAttackTime + attackCooldown)
                    SwitchState(BatState.Attacking);
                break;

            case BatState.Attacking:
                AttackBehavior();
                // An attack ends only by finishing its swoop or by the player moving beyond
                // loseTargetRange.
                if (distanceToPlayer > loseTargetRange)
                    SwitchState(BatState.Idling);
                break;

            case BatState.Dead:
                // Do nothing - death sequence is handled by HandleDeathSequence coroutine
                break;
        }

        UpdateFacing();
        UpdateAnimation();
    }

    void IdleBehavior()
    {
        MoveTowards(idleTarget, idleSpeed);
        if (Vector3.Distance(transform.position, idleTarget) < 0.5f)
            idleTarget = GetNewIdleTarget();
    }

    void ChaseBehavior()
    {
        MoveTowards(player.position, chaseSpeed);
    }

    void CircleBehavior()
    {
        // Update circle center to follow player
        circleCenter = player.position;
        
        // Increment angle for circular motion
        circleAngle += circleSpeed * Time.deltaTime;
        
        // Calculate target position on circle around player
        Vector3 targetPos = circleCenter + new Vector3(
            Mathf.Cos(circleAngle) * circleRadius,
            Mathf.Sin(circleAngle) * circleRadius,
            0
        );
        
        MoveTowards(targetPos, chaseSpeed);
    }

    /// <summary>
    /// Position is written directly for the whole swoop, and velocity is zeroed at the end of each
    /// call so physics adds no extra motion.
    /// </summary>
    void AttackBehavior()
    {
        if (!isAttacking)
        {
            // Start new attack
            isAttacking = true;
            attackProgress = 0f;
            attackStartPos = transform.position;
            
            // Calculate attack target (slightly past player)
            Vector3 directionToPlayer = (player.position - transform.position).normalized;
            // The end point is fixed when the swoop starts, attackDistance beyond the player along
            // the approach line. With 4, that is 4 units past the player.
            attackTargetPos = player.position + (directionToPlayer * attackDistance);
            
            // The cooldown counts from the start of the swoop. With attackCooldown 3 and a 0.33 s
            // swoop, the bat circles about 2.67 s before the next one.
            lastAttackTime = Time.time;
        }
        
        // Continue attack movement
        attackProgress += attackSpeed * Time.deltaTime;
        
        // The swoop lerps toward the player's current position each frame, so it tracks a moving
        // player. With attackSpeed 6, each phase takes 1/6 s and the whole swoop about 0.33 s.
        if (attackProgress < 1f)
        {
            // Swoop phase: move from start to player position
            Vector3 targetPos = Vector3.Lerp(attackStartPos, player.position, attackProgress);
            transform.position = targetPos;
        }
        else if (attackProgress < 2f)
        {
            // Pass through phase: continue past player
            Vector3 targetPos = Vector3.Lerp(player.position, attackTargetPos, attackProgress - 1f);
            transform.position = targetPos;
        }
        else
        {
            // Attack complete, return to circling
            isAttacking = false;
            attackProgress = 0f;
            SwitchState(BatState.Circling);
        }
        
        // Override velocity during attack
        rb.velocity = Vector2.zero;
    }

    void MoveTowards(Vector3 target, float speed)
    {
        Vector2 direction = (target - transform.position).normalized;
        rb.velocity = direction * speed;
    }

    void SwitchState(BatState newState)
    {
        if (state == newState) return;
        
        BatState oldState = state;
        state = newState;

        switch (newState)
        {
            // Starting the angle at the bat's current bearing from the player keeps the circle
            // target next to the bat instead of jumping across the circle.
            case BatState.Circling:
                // Start circling from current angle to player
                circleAngle = Mathf.Atan2(transform.position.y - player.position.y, 
                                        transform.position.x - player.position.x);
                break;
                
            case BatState.Attacking:
                // Clearing this makes AttackBehavior capture a fresh start position and target on
                // its next call.
                isAttacking = false; // Will trigger new attack in AttackBehavior
                break;
        }
        
        Debug.Log($"Bat switched from {oldState} to {newState}");
    }

    Vector3 GetNewIdleTarget()
    {
        Vector2 randomDirection = Random.insideUnitCircle * idleRadius;
        // Targets are picked around the spawn point, not the current position, so wandering stays
        // within idleRadius of where the bat started.
        return startPosition + new Vector3(randomDirection.x, randomDirection.y, 0f);
    }

    void UpdateFacing()
    {
        Vector2 v = rb.velocity;
        
        // While attacking, face along the attack path
        if (state == BatState.Attacking && isAttacking)
        {
            // Velocity is zero while swooping, so facing comes from the swoop direction of the
            // current phase.
            Vector3 directionToMove = attackProgress < 1f ? 
                (player.position - attackStartPos).normalized : 
                (attackTargetPos - player.position).normalized;
            facingRight = directionToMove.x > 0;
        }
        else if (v.magnitude > 0.1f)
        {
            // Below 0.1 speed the last facing is kept, so the sprite does not flip while nearly
            // still.
            facingRight = v.x > 0;
        }
        
        if (spriteRenderer != null)
        {
            spriteRenderer.flipX = !facingRight;
        }
    }

    void UpdateAnimation()
    {
        if (animator == null) return;
        
        // Don't interrupt death animation
        if (state == BatState.Dead) return;

        if (wingFlapClip != null && currentClip != wingFlapClip)
        {
            PlayWingFlapAnimation();
        }
    }
    
    void PlayWingFlapAnimation()
    {
        if (animator != null && wingFlapClip != null)
        {
            animator.Play(wingFlapClip.name);
            currentClip = wingFlapClip;
        }
    }
    
    /// <summary>
    /// Handle death sequence with animation
    /// </summary>
    private IEnumerator HandleDeathSequence()
    {
        Debug.Log($"Bat {gameObject.name} starting death sequence...");
        
        // Stop movement
        rb.velocity = Vector2.zero;
        isAttacking = false;
        
        // Play death animation
        PlayDeathAnimation();
        
        // Wait for death animation to complete
        float animationLength = deathClip != null ? deathClip.length : 1f;
        // Waits for the clip length plus 0.2 s, or 1.2 s when there is no death clip.
        yield return new WaitForSeconds(animationLength + 0.2f); // Wait a bit longer to ensure animation completes
        
        Debug.Log($"Bat {gameObject.name} death animation completed");

        // Tell EnemyHealth that death animation is complete
        if (enemyHealth != null)
        {
            // The bat is never destroyed here; cleanup is left to EnemyHealth after this call.
            enemyHealth.OnDeathAnimationComplete();
        }
        
        // Don't call Destroy here - let EnemyHealth handle it
        Debug.Log($"Bat {gameObject.name} waiting for EnemyHealth to handle final cleanup...");
    }
    
    /// <summary>
    /// Play the death animation
    /// </summary>
    private void PlayDeathAnimation()
    {
        // This flag makes the death clip play once per life, until ResetToInitialState clears it.
        if (animator == null || deathClip == null || deathAnimationPlayed) return;

        deathAnimationPlayed = true;
        
        // Animator.Play takes a state name, so a state on layer 0 must share the clip's name. The
        // 0f restarts it from the beginning.
        try
        {
            // Force play the death animation immediately
            animator.Play(deathClip.name, 0, 0f);
            
            Debug.Log($"Playing bat death animation: {deathClip.name}");
            
            // Optional: Set Animator parameter if your Animator uses one
            if (HasAnimatorParameter("isDead"))
            {
                animator.SetBool("isDead", true);
            }
        }
        catch (System.Exception e)
        {
            Debug.LogError($"Failed to play death animation: {e.Message}");
        }
    }
    
    /// <summary>
    /// Check if Animator has a specific parameter
    /// </summary>
    private bool HasAnimatorParameter(string paramName)
    {
        if (animator == null) return false;
        
        foreach (AnimatorControllerParameter param in animator.parameters)
        {
            if (param.name == paramName)
                return true;
        }
        return false;
    }
    
    /// <summary>
    /// Reset the bat enemy to its initial state
    /// </summary>
    public void ResetToInitialState()
    {
        // The switch to Idling also leaves Dead. SwitchState does nothing if the bat is already
        // idling.
        Debug.Log("ResetToInitialState called for BatEnemy");
        
        // A death sequence still running would end the new life too
        StopAllCoroutines();
        
        // Reset AI state
        SwitchState(BatState.Idling);
        
        // Reset position to start position
        transform.position = startPosition;
        
        // Generate new idle target
        idleTarget = GetNewIdleTarget();
        
        // Reset physics
        if (rb != null)
        {
            rb.velocity = Vector2.zero;
        }
        
        // Reset movement state
        isAttacking = false;
        attackProgress = 0f;
        // With lastAttackTime at 0, the first swoop may come as soon as Time.time reaches
        // attackCooldown.
        lastAttackTime = 0f;
        circleAngle = 0f;
        
        // Reset facing direction
        facingRight = true;
        
        // Reset sprite renderer
        if (spriteRenderer != null)
        {
            spriteRenderer.flipX = false;
        }
        
        // Reset animation
        deathAnimationPlayed = false;
        currentClip = null;
        PlayWingFlapAnimation();
        
        // Reset animator parameters
        if (animator != null && HasAnimatorParameter("isDead"))
        {
            animator.SetBool("isDead", false);
        }
        
        // Ensure the enemy is active and ready to function
        enabled = true; // Ensure the script is enabled
        
        Debug.Log("BatEnemy reset to initial state");
    }
    
    /// <summary>
    /// Reset to just position (for checkpoint respawns)
    /// </summary>
    public void ResetToSpawnPosition()
    {
        // Only position, wander target and velocity are reset; AI state, timers and animation stay
        // as they were.
        transform.position = startPosition;
        idleTarget = GetNewIdleTarget();
        
        if (rb != null)
        {
            rb.velocity = Vector2.zero;
        }
        
        Debug.Log($"BatEnemy reset to spawn position: {startPosition}");
    }

    // Debug methods
    [ContextMenu("Force Attack")]
    void ForceAttack()
    {
        if (state == BatState.Circling || state == BatState.Chasing)
        {
            SwitchState(BatState.Attacking);
        }
    }
    
    [ContextMenu("Reset to Idle")]
    void ForceIdle()
    {
        SwitchState(BatState.Idling);
        // Cleared after the switch so a later attack starts a fresh swoop.
        isAttacking = false;
    }
}
