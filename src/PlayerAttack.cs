/*
 * Runs the player's four-direction melee attack, starting from the Q key or an Input System
 * callback. Both inputs pass the same pause, busy and cooldown checks. The attack direction comes
 * from the last movement input, which is tracked only between attacks. A coroutine then plays the
 * matching clip, waits a delay, damages every live IDamageable inside an overlap box, and ends the
 * attack. Weapon equip and unequip recompute cached damage, range and speed modifiers, which feed
 * the cooldown, the timing, the animator speed and the hit box. isAttacking and the static
 * PlayerMovement.IsPlayerAttacking are set together when an attack starts and cleared together
 * when it ends.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class PlayerAttack : MonoBehaviour
{
    [Header("Attack Animation Clips")]
    public AnimationClip attackUpClip;
    public AnimationClip attackDownClip;
    public AnimationClip attackLeftClip;
    public AnimationClip attackRightClip;

    [Header("Base Attack Settings")]
    [Tooltip("Base damage without any weapon")]
    public float baseDamage = 5f;
    public float attackCooldown = 0.5f;
    /// <summary>
    /// -1 sets every bit of the mask, so by default the overlap query sees colliders on all layers.
    /// </summary>
    public LayerMask enemyLayers = -1;

    [Header("Attack Duration")]
    [Tooltip("Maximum time an attack animation will play (prevents infinite loops)")]
    public float maxAttackDuration = 1f;
    [Tooltip("Time after attack starts when damage is dealt")]
    public float damageDelay = 0.3f;

    [Header("Base Attack Area Settings")]
    [SerializeField] private AttackAreaSettings baseUpAttackSettings = new AttackAreaSettings { 
        range = 1f, areaSize = new Vector2(0.8f, 0.8f), offset = Vector2.zero 
    };
    [SerializeField] private AttackAreaSettings baseDownAttackSettings = new AttackAreaSettings { 
        range = 1f, areaSize = new Vector2(0.8f, 0.8f), offset = Vector2.zero 
    };
    [SerializeField] private AttackAreaSettings baseLeftAttackSettings = new AttackAreaSettings { 
        range = 1f, areaSize = new Vector2(0.8f, 0.8f), offset = Vector2.zero 
    };
    [SerializeField] private AttackAreaSettings baseRightAttackSettings = new AttackAreaSettings { 
        range = 1f, areaSize = new Vector2(0.8f, 0.8f), offset = Vector2.zero 
    };

    // Weapon system
    private WeaponVisualController weaponVisualController;
    private WeaponItem equippedWeapon;
    /// <summary>
    /// Cached by UpdateAttackStats so each attack reads the values without querying the weapon
    /// again.
    /// </summary>
    private float currentAttackDamage;
    private float currentRangeModifier = 1f;
    /// <summary>
    /// Larger values mean slower attacks, because this value multiplies the cooldown and both waits
    /// and divides the animator speed. For example, 2 gives a cooldown of 0.5 × 2 = 1 s and an
    /// animator speed of 0.5.
    /// </summary>
    private float currentAttackSpeedModifier = 1f;
    
    // Attack state
    private Animator animator;
    /// <summary>
    /// Set by StartAttack and cleared by EndAttack. While it is true, new attacks are refused and
    /// lastMovementDirection stays frozen.
    /// </summary>
    private bool isAttacking = false;
    private float lastAttackTime = 0f;
    /// <summary>
    /// Starts as down so that an attack made before any movement input faces Down. Only normalized
    /// input above the 0.1 threshold is ever stored here, so it never becomes zero.
    /// </summary>
    private Vector2 lastMovementDirection = Vector2.down;
    private AttackDirection currentAttackDirection;
    private float attackStartTime = 0f;
    /// <summary>
    /// Cleared at start and at end, and set after PerformAttack, so each sequence applies damage
    /// once.
    /// </summary>
    private bool hasDealtDamage = false;
    
    // Coroutine tracking
    private Coroutine attackCoroutine;

    [System.Serializable]
    public class AttackAreaSettings
    {
        [Tooltip("How far from the player the attack area is positioned")]
        public float range = 1f;
        [Tooltip("The size of the attack area (width x height)")]
        public Vector2 areaSize = new Vector2(0.8f, 0.8f);
        [Tooltip("Additional offset for fine-tuning attack position")]
        public Vector2 offset = Vector2.zero;
    }

    /// <summary>
    /// Kept separate from WeaponVisualController.AttackDirection; ConvertToVisualDirection maps one
    /// to the other.
    /// </summary>
    enum AttackDirection
    {
        Up,
        Down, 
        Left,
        Right
    }

    /// <summary>
    /// Caches components and runs UpdateAttackStats, so currentAttackDamage equals baseDamage
    /// before any weapon is equipped.
    /// </summary>
    void Start()
    {
        animator = GetComponent<Animator>();
        weaponVisualController = GetComponent<WeaponVisualController>();
        
        if (animator == null)
        {
            Debug.LogError("PlayerAttack: No Animator component found!");
        }
        
        if (weaponVisualController == null)
        {
            Debug.LogError("PlayerAttack: No WeaponVisualController component found!");
        }
        
        // Initialize with base stats
        UpdateAttackStats();
    }

    /// <summary>
    /// The Q key is polled through the legacy Input class alongside the Input System Attack
    /// callback. Both lead to TriggerAttack, so the same checks apply to each.
    /// </summary>
    void Update()
    {
        // Handle keyboard attack input
        if (Input.GetKeyDown(KeyCode.Q))
        {
            TriggerAttack();
        }

        // Update attack direction tracking for weapon visual
        if (!isAttacking)
        {
            Vector2 currentInput = GetCurrentMovementInput();
            // Input at or below 0.1 is ignored, so releasing the keys or centring the stick keeps
            // the last facing direction.
            if (currentInput.magnitude > 0.1f)
            {
                // Stored normalized. A WASD diagonal of (1,1), with magnitude 1.414, is stored as
                // (0.707,0.707).
                lastMovementDirection = currentInput.normalized;
                
                // Update weapon visual direction continuously when not attacking
                if (weaponVisualController != null)
                {
                    weaponVisualController.UpdateWeaponDirection(lastMovementDirection);
                }
            }
        }
    }

    // Called by WeaponManager when a weapon is equipped
    public void OnWeaponEquipped(WeaponItem weapon)
    {
        equippedWeapon = weapon;
        // Stats are recomputed before the visual controller is told about the new weapon.
        UpdateAttackStats();
        
        // Notify weapon visual controller
        if (weaponVisualController != null)
        {
            weaponVisualController.OnWeaponEquipped(weapon);
        }
        
        Debug.Log($"Weapon equipped: {weapon.weaponName} (+{weapon.GetWeaponDamage()} damage, x{weapon.GetRangeModifier()} range)");
    }

    // Called by WeaponManager when a weapon is unequipped
    public void OnWeaponUnequipped(WeaponItem weapon)
    {
        // Only the currently equipped weapon is cleared. Unequipping any other weapon does nothing
        // here.
        if (equippedWeapon == weapon)
        {
            // Notify weapon visual controller
            if (weaponVisualController != null)
            {
                weaponVisualController.OnWeaponUnequipped(weapon);
            }
            
            equippedWeapon = null;
            UpdateAttackStats();
            Debug.Log($"Weapon unequipped: {weapon.weaponName}");
        }
    }

    // Update attack stats based on equipped weapon
    private void UpdateAttackStats()
    {
        if (equippedWeapon != null)
        {
            // Damage is additive: a baseDamage of 5 and a weapon damage of 3 give 8. The two
            // modifiers are taken from the weapon as they are, replacing the previous values.
            currentAttackDamage = baseDamage + equippedWeapon.GetWeaponDamage();
            currentRangeModifier = equippedWeapon.GetRangeModifier();
            currentAttackSpeedModifier = equippedWeapon.GetAttackSpeedModifier();
        }
        else
        {
            // With no weapon, both modifiers return to the neutral value 1.
            currentAttackDamage = baseDamage;
            currentRangeModifier = 1f;
            currentAttackSpeedModifier = 1f;
        }
        
        Debug.Log($"Attack stats updated - Damage: {currentAttackDamage}, Range: x{currentRangeModifier}, Speed: x{currentAttackSpeedModifier}");
    }

    // Get current attack damage (for other systems)
    public float GetCurrentAttackDamage()
    {
        return currentAttackDamage;
    }

    // Get equipped weapon (for other systems)
    public WeaponItem GetEquippedWeapon()
    {
        return equippedWeapon;
    }

    // Called by Input System when attack button is pressed
    public void Attack(InputAction.CallbackContext context)
    {
        // The callback fires on several phases of one press; only the performed phase triggers, so
        // each press attacks once.
        if (!context.performed) return;
        
        TriggerAttack();
    }

    private void TriggerAttack()
    {
        // The direction must be fixed before StartAttack, because StartAttack converts
        // currentAttackDirection for the weapon visual.
        if (!CanAttack()) return;

        DetermineAttackDirection();
        StartAttack();
    }

    private bool CanAttack()
    {
        // Returns false while the game is paused or the player is dead.
        if (!PauseController.CanPlayerMove()) return false;
        if (isAttacking) return false;
        
        // Apply weapon attack speed modifier (affects cooldown)
        float modifiedCooldown = attackCooldown * currentAttackSpeedModifier;
        // lastAttackTime is set when an attack starts, so the cooldown runs from the start and
        // overlaps the attack. With a cooldown of 0.5 and a modifier of 0.8, the next attack is
        // allowed 0.4 s after the previous one began, once isAttacking has also cleared.
        if (Time.time < lastAttackTime + modifiedCooldown) return false;
        
        return true;
    }

    private void DetermineAttackDirection()
    {
        // The dominant axis wins, and ties go to the vertical axis. A diagonal of (0.707,0.707)
        // gives Up, and (0.707,-0.707) gives Down.
        Vector2 direction = lastMovementDirection;
        
        // Determine primary attack direction
        if (Mathf.Abs(direction.x) > Mathf.Abs(direction.y))
        {
            if (direction.x > 0)
                currentAttackDirection = AttackDirection.Right;
            else
                currentAttackDirection = AttackDirection.Left;
        }
        else
        {
            if (direction.y > 0)
                currentAttackDirection = AttackDirection.Up;
            else
                currentAttackDirection = AttackDirection.Down;
        }

        Debug.Log($"Player attacking in direction: {currentAttackDirection}");
    }

    private void StartAttack()
    {
        isAttacking = true;
        // A static flag read by PlayerMovement, so it must be cleared on every path that ends an
        // attack.
        PlayerMovement.IsPlayerAttacking = true;
        lastAttackTime = Time.time;
        attackStartTime = Time.time; // Track when attack actually starts
        hasDealtDamage = false;
        
        // Start weapon visual attack
        if (weaponVisualController != null)
        {
            WeaponVisualController.AttackDirection visualDirection = ConvertToVisualDirection(currentAttackDirection);
            weaponVisualController.OnAttackStart(visualDirection);
        }
        
        // Start attack coroutine with safety timeout
        if (attackCoroutine != null)
        {
            // Stops any earlier sequence so that it cannot end or damage on behalf of this new
            // attack.
            StopCoroutine(attackCoroutine);
        }
        attackCoroutine = StartCoroutine(AttackSequence());
        
        // The manager is searched for before each call to the static Play.
        if (FindObjectOfType<SoundEffectManager>() != null)
            SoundEffectManager.Play("AttackSwing");
    }

    /// <summary>
    /// Timing example with the defaults and a modifier of 1. The hit lands at 0.3 s. With a clip
    /// length of 0.6, the remaining wait is min(0.6-0.3, 1-0.3) = 0.3, so the attack ends at 0.6 s.
    /// With a modifier of 2, the hit lands at 0.6 s and the remaining wait is min(1.2-0.6, 2-0.6) =
    /// 0.6. That matches the clip running at animator speed 0.5.
    /// </summary>
    private System.Collections.IEnumerator AttackSequence()
    {
        // Play attack animation
        PlayAttackAnimation();
        
        // Set animator parameters
        SetAnimatorParameters(true);
        
        // Wait for damage delay (can be affected by weapon attack speed)
        float modifiedDamageDelay = damageDelay * currentAttackSpeedModifier;
        yield return new WaitForSeconds(modifiedDamageDelay);
        
        // Deal damage
        if (!hasDealtDamage)
        {
            PerformAttack();
            hasDealtDamage = true;
        }
        
        // Wait for attack animation to finish or timeout
        AnimationClip currentClip = GetAttackAnimationClip();
        // Without a clip, the attack lasts the whole scaled maxAttackDuration.
        float remainingTime = (maxAttackDuration * currentAttackSpeedModifier) - modifiedDamageDelay;
        
        if (currentClip != null)
        {
            // Wait for animation to complete, but cap at maxAttackDuration (modified by weapon speed)
            remainingTime = Mathf.Min(currentClip.length * currentAttackSpeedModifier - modifiedDamageDelay, remainingTime);
        }
        
        // The value is negative when the clip is shorter than the damage delay; the attack then
        // ends right after the hit.
        if (remainingTime > 0)
        {
            yield return new WaitForSeconds(remainingTime);
        }
        
        // End attack
        EndAttack();
    }

    /// <summary>
    /// The animator state is looked up by the clip's name. The animator speed is set to 1/modifier
    /// so the clip finishes as the scaled wait in AttackSequence ends. On failure, or with no clip,
    /// ForceEndAttack is started next to AttackSequence, which keeps running and still reaches its
    /// hit.
    /// </summary>
    private void PlayAttackAnimation()
    {
        AnimationClip clip = GetAttackAnimationClip();
        
        if (clip != null && animator != null)
        {
            try
            {
                // Play attack animation
                animator.Play(clip.name, 0, 0f); // Force play from beginning
                
                // Adjust animator speed based on weapon attack speed
                animator.speed = 1f / currentAttackSpeedModifier;
                
                Debug.Log($"Playing attack animation: {clip.name} at speed {animator.speed}");
                
                // Animation will end via AttackSequence coroutine
            }
            catch (System.Exception e)
            {
                Debug.LogWarning($"Failed to play attack animation '{clip.name}': {e.Message}");
                // Force end attack if animation fails
                StartCoroutine(ForceEndAttack(0.5f));
            }
        }
        else
        {
            Debug.LogWarning($"No animation clip found for {currentAttackDirection} direction!");
            // Force end attack if no animation clip
            StartCoroutine(ForceEndAttack(0.3f));
        }
    }
    
    /// <summary>
    /// Not stored in attackCoroutine. The delay is fixed and is not scaled by the weapon's attack
    /// speed.
    /// </summary>
    private System.Collections.IEnumerator ForceEndAttack(float delay)
    {
        yield return new WaitForSeconds(delay);
        EndAttack();
    }

    /// <summary>
    /// Each SetBool is guarded by HasAnimatorParameter, so controllers missing some parameters
    /// still work. When attacking, all four direction flags are cleared before one is set, so at
    /// most one is true.
    /// </summary>
    private void SetAnimatorParameters(bool attacking)
    {
        if (animator == null) return;
        
        try
        {
            // Set general attack state
            if (HasAnimatorParameter("isAttacking"))
            {
                animator.SetBool("isAttacking", attacking);
            }
            
            // Set directional attack parameters
            if (attacking)
            {
                // Clear all directions first
                if (HasAnimatorParameter("attackUp")) animator.SetBool("attackUp", false);
                if (HasAnimatorParameter("attackDown")) animator.SetBool("attackDown", false);
                if (HasAnimatorParameter("attackLeft")) animator.SetBool("attackLeft", false);
                if (HasAnimatorParameter("attackRight")) animator.SetBool("attackRight", false);
                
                // Set current direction
                switch (currentAttackDirection)
                {
                    case AttackDirection.Up:
                        if (HasAnimatorParameter("attackUp")) animator.SetBool("attackUp", true);
                        break;
                    case AttackDirection.Down:
                        if (HasAnimatorParameter("attackDown")) animator.SetBool("attackDown", true);
                        break;
                    case AttackDirection.Left:
                        if (HasAnimatorParameter("attackLeft")) animator.SetBool("attackLeft", true);
                        break;
                    case AttackDirection.Right:
                        if (HasAnimatorParameter("attackRight")) animator.SetBool("attackRight", true);
                        break;
                }
            }
            else
            {
                // Clear all attack parameters when not attacking
                if (HasAnimatorParameter("attackUp")) animator.SetBool("attackUp", false);
                if (HasAnimatorParameter("attackDown")) animator.SetBool("attackDown", false);
                if (HasAnimatorParameter("attackLeft")) animator.SetBool("attackLeft", false);
                if (HasAnimatorParameter("attackRight")) animator.SetBool("attackRight", false);
            }
        }
        catch (System.Exception e)
        {
            Debug.LogWarning($"Error setting animator parameters: {e.Message}");
        }
    }
    
    /// <summary>
    /// A linear scan of animator.parameters on every call, matching by name only and ignoring the
    /// parameter type.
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
    /// Any clip may be unassigned and return null; both callers check for null.
    /// </summary>
    private AnimationClip GetAttackAnimationClip()
    {
        switch (currentAttackDirection)
        {
            case AttackDirection.Up:
                return attackUpClip;
            case AttackDirection.Down:
                return attackDownClip;
            case AttackDirection.Left:
                return attackLeftClip;
            case AttackDirection.Right:
                return attackRightClip;
            default:
                return attackDownClip;
        }
    }

    /// <summary>
    /// The box is axis-aligned (angle 0) and centred by GetAttackPosition. Colliders without an
    /// IDamageable, or with one that is dead, are skipped, yet they are still counted in the final
    /// log.
    /// </summary>
    private void PerformAttack()
    {
        // Calculate attack area
        Vector2 attackPosition = GetAttackPosition();
        Vector2 attackSize = GetAttackAreaSize();

        // Find enemies in attack area
        Collider2D[] hitEnemies = Physics2D.OverlapBoxAll(attackPosition, attackSize, 0f, enemyLayers);

        // Deal damage to each hit enemy (using weapon damage)
        foreach (Collider2D enemy in hitEnemies)
        {
            IDamageable damageable = enemy.GetComponent<IDamageable>();
            if (damageable != null && !damageable.IsDead())
            {
                // Points from the player's centre to the enemy's centre. An enemy to the right at
                // (2,0) gets a knockback of (1,0).
                Vector2 knockbackDirection = (enemy.transform.position - transform.position).normalized;
                damageable.TakeDamage(currentAttackDamage, knockbackDirection);
                
                // Play hit sound effect
                if (FindObjectOfType<SoundEffectManager>() != null)
                    SoundEffectManager.Play("AttackHit");
                
                Debug.Log($"Player hit {enemy.name} for {currentAttackDamage} damage with {(equippedWeapon != null ? equippedWeapon.weaponName : "bare hands")}!");
            }
        }

        Debug.Log($"Attack hit {hitEnemies.Length} enemies at position {attackPosition}");
    }

    private Vector2 GetAttackPosition()
    {
        // Example: a range of 1 with a modifier of 1.5, facing Right, puts the box at the player
        // position + (1.5,0) + the unscaled offset.
        Vector2 playerPos = transform.position;
        AttackAreaSettings settings = GetCurrentAttackSettings();
        
        // Start with base offset from player center (only in attack direction)
        Vector2 directionOffset = Vector2.zero;
        float distance = settings.range * currentRangeModifier;
        
        switch (currentAttackDirection)
        {
            case AttackDirection.Up:
                directionOffset = Vector2.up * distance;
                break;
            case AttackDirection.Down:
                directionOffset = Vector2.down * distance;
                break;
            case AttackDirection.Left:
                directionOffset = Vector2.left * distance;
                break;
            case AttackDirection.Right:
                directionOffset = Vector2.right * distance;
                break;
        }
        
        // Apply direction-specific offset
        return playerPos + directionOffset + settings.offset;
    }

    private Vector2 GetAttackAreaSize()
    {
        AttackAreaSettings settings = GetCurrentAttackSettings();
        // A 0.8×0.8 area with a range modifier of 1.5 becomes 1.2×1.2.
        return settings.areaSize * currentRangeModifier;
    }
    
    /// <summary>
    /// The default branch is unreachable with the four enum values; it falls back to Down, as
    /// GetAttackAnimationClip does.
    /// </summary>
    private AttackAreaSettings GetCurrentAttackSettings()
    {
        switch (currentAttackDirection)
        {
            case AttackDirection.Up:
                return baseUpAttackSettings;
            case AttackDirection.Down:
                return baseDownAttackSettings;
            case AttackDirection.Left:
                return baseLeftAttackSettings;
            case AttackDirection.Right:
                return baseRightAttackSettings;
            default:
                return baseDownAttackSettings;
        }
    }

    /// <summary>
    /// Maps the private enum to the visual controller's enum by matching case names.
    /// </summary>
    private WeaponVisualController.AttackDirection ConvertToVisualDirection(AttackDirection attackDir)
    {
        switch (attackDir)
        {
            case AttackDirection.Up:
                return WeaponVisualController.AttackDirection.Up;
            case AttackDirection.Down:
                return WeaponVisualController.AttackDirection.Down;
            case AttackDirection.Left:
                return WeaponVisualController.AttackDirection.Left;
            case AttackDirection.Right:
                return WeaponVisualController.AttackDirection.Right;
            default:
                return WeaponVisualController.AttackDirection.Down;
        }
    }

    private void EndAttack()
    {
        // Reached from AttackSequence and ForceEndAttack. It undoes every state that StartAttack
        // and PlayAttackAnimation set, except the coroutine reference.
        isAttacking = false;
        // Cleared together with isAttacking so that movement resumes when the attack ends.
        PlayerMovement.IsPlayerAttacking = false;
        hasDealtDamage = false; // Reset for next attack
        
        // Reset weapon visual attack state
        if (weaponVisualController != null)
        {
            weaponVisualController.OnAttackEnd();
        }
        
        // Reset animator parameters
        SetAnimatorParameters(false);
        
        // Reset animator speed to normal
        if (animator != null)
        {
            // Restores the speed changed by PlayAttackAnimation, so later animations do not keep
            // the attack's rate.
            animator.speed = 1f;
        }
        
        // The coroutine reference is kept: a sequence still running after ForceEndAttack ended its
        // attack is stopped by the next StartAttack.
        
        Debug.Log("Attack finished");
    }

    /// <summary>
    /// Reads the devices directly rather than through actions. Any WASD key outweighs the gamepad,
    /// and opposite keys cancel each other out. The raw result may exceed length 1; Update
    /// normalizes it.
    /// </summary>
    private Vector2 GetCurrentMovementInput()
    {
        Gamepad gamepad = Gamepad.current;
        Keyboard kb = Keyboard.current;
        Vector2 dir = Vector2.zero;

        if (kb != null)
        {
            if (kb.wKey.isPressed) dir.y += 1;
            if (kb.sKey.isPressed) dir.y -= 1;
            if (kb.aKey.isPressed) dir.x -= 1;
            if (kb.dKey.isPressed) dir.x += 1;
        }

        // The stick is read only when the keys sum to zero, including when W and S are held
        // together.
        if (gamepad != null && dir.magnitude == 0)
        {
            dir = gamepad.leftStick.ReadValue();
        }

        return dir;
    }

    public bool IsAttacking()
    {
        return isAttacking;
    }

    // Debug visualization
    void OnDrawGizmosSelected()
    {
        // Uses the same formula as GetAttackPosition and GetAttackAreaSize. Outside play mode the
        // range modifier is treated as 1.
        Vector2 playerPos = transform.position;
        float weaponRangeMod = Application.isPlaying ? currentRangeModifier : 1f;
        
        // Draw attack areas for all directions
        Gizmos.color = Color.red;
        Gizmos.DrawWireCube(playerPos + Vector2.up * (baseUpAttackSettings.range * weaponRangeMod) + baseUpAttackSettings.offset, baseUpAttackSettings.areaSize * weaponRangeMod);
        
        Gizmos.color = Color.blue;
        Gizmos.DrawWireCube(playerPos + Vector2.down * (baseDownAttackSettings.range * weaponRangeMod) + baseDownAttackSettings.offset, baseDownAttackSettings.areaSize * weaponRangeMod);
        
        Gizmos.color = Color.green;
        Gizmos.DrawWireCube(playerPos + Vector2.left * (baseLeftAttackSettings.range * weaponRangeMod) + baseLeftAttackSettings.offset, baseLeftAttackSettings.areaSize * weaponRangeMod);
        
        Gizmos.color = Color.yellow;
        Gizmos.DrawWireCube(playerPos + Vector2.right * (baseRightAttackSettings.range * weaponRangeMod) + baseRightAttackSettings.offset, baseRightAttackSettings.areaSize * weaponRangeMod);
        
        if (equippedWeapon != null)
        {
            Gizmos.color = Color.white;
        }
    }
}
