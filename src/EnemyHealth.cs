using UnityEngine;

public class EnemyHealth : MonoBehaviour, IDamageable
{
    [Header("Enemy ID")]
    [SerializeField] private string enemyID;
    
    [Header("Health Settings")]
    [SerializeField] private float maxHealth = 100f;
    [SerializeField] private float currentHealth;
    [SerializeField] private bool isDead = false;
    
    [Header("Respawn Settings")]
    [SerializeField] private bool canRespawnOnBenchRest = true;
    [SerializeField] private bool respawnAtFullHealth = true;
    [SerializeField] private bool destroyOnDeath = false;
    
    [Header("Damage Effects")]
    [SerializeField] private float invulnerabilityTime = 0.2f; // Brief invulnerability after taking damage
    [SerializeField] private Color damageFlashColor = Color.red;
    [SerializeField] private float flashDuration = 0.1f;
    
    [Header("Knockback Settings")]
    [SerializeField] private float knockbackForce = 5f;
    [SerializeField] private float knockbackDuration = 0.2f;
    
    [Header("Death Settings")]
    [SerializeField] private float deathDelay = 2f;
    
    // Components
    private SpriteRenderer spriteRenderer;
    private Color originalColor;
    private Rigidbody2D rb;
    
    // State tracking
    private float lastDamageTime = -1f;
    private bool isKnockedBack = false;
    private bool isResetting = false; // Flag to prevent reset loops
    
    // Safe Area Detection
    private int lastFrameChecked = -1;
    private Vector3 spawnPosition;
    private Vector3 originalSpawnPosition; // Store original initial spawn position
    private bool isInSafeArea = false;
    private Collider2D[] overlapResults;
    private bool damageFlashEnabled = true;
    
    // Drop System Reference
    private EnemyDropSystem dropSystem;

    private void Start()
    {
        // Health starts full on every Start, before any save data is loaded through LoadSaveData.
        currentHealth = maxHealth;
        spriteRenderer = GetComponent<SpriteRenderer>();
        rb = GetComponent<Rigidbody2D>();
        dropSystem = GetComponent<EnemyDropSystem>();
        
        // Store spawn position for respawn
        spawnPosition = transform.position;
        
        // Store original spawn position for bench rest resets (never changes)
        originalSpawnPosition = transform.position;
        
        // Generate unique ID if not set
        if (string.IsNullOrEmpty(enemyID))
        {
            enemyID = GenerateUniqueEnemyID();
        }
        
        // Store original color for damage flash
        if (spriteRenderer != null)
        {
            // The color captured here is what every flash, revive and reset returns to, so it must
            // be taken before any flash can run.
            originalColor = spriteRenderer.color;
        }
        
        // Register with save system
        RegisterWithSaveSystem();
    }

    private void Update()
    {
        // Runtime-only safe area detection and movement prevention
        if (!Application.isPlaying) return;
        
        CheckSafeAreaMovement();
    }

    private void CheckSafeAreaMovement()
    {
        // Prevent multiple checks in the same frame
        if (lastFrameChecked == Time.frameCount) return;
        lastFrameChecked = Time.frameCount;
        
        // While dead or knocked back, the stored safe area flag is left unchanged, so enter and
        // exit are detected against the state from before the knockback.
        if (isDead || isKnockedBack) return;
        
        bool currentlyInSafeArea = IsInSafeArea();
        
        // Handle safe area state changes
        if (currentlyInSafeArea && !isInSafeArea)
        {
            OnEnterSafeArea();
        }
        else if (!currentlyInSafeArea && isInSafeArea)
        {
            OnExitSafeArea();
        }
        
        isInSafeArea = currentlyInSafeArea;
        
        // Prevent aggressive movement when in safe area
        if (isInSafeArea)
        {
            PreventSafeAreaMovement();
        }
    }

    private bool IsInSafeArea()
    {
        // Runtime-only safe area detection
        if (!Application.isPlaying) return false;
        
        if (overlapResults == null)
        {
            overlapResults = new Collider2D[5];
        }
        
        // Check for overlaps within a small radius around enemy center
        int overlaps = Physics2D.OverlapCircleNonAlloc(transform.position, 0.1f, overlapResults);
        
        // Check if any overlapping collider is a safe area
        for (int i = 0; i < overlaps; i++)
        {
            if (overlapResults[i] != null)
            {
                SafeArea safeArea = overlapResults[i].GetComponent<SafeArea>();
                if (safeArea != null)
                {
                    return true;
                }
            }
        }
        
        return false;
    }

    private void OnEnterSafeArea()
    {
        Debug.Log($"{gameObject.name} entered safe area - stopping aggressive behavior");
        
        // Stop any movement
        if (rb != null)
        {
            // Entering a safe area zeroes velocity once, including velocity from a knockback that
            // just ended.
            rb.velocity = Vector2.zero;
        }
        
        // Notify enemy components that they should stop aggressive behavior
        NotifyEnemyComponentsOfSafeArea(true);
    }

    private void OnExitSafeArea()
    {
        Debug.Log($"{gameObject.name} exited safe area - resuming normal behavior");
        
        // Notify enemy components that they can resume normal behavior
        NotifyEnemyComponentsOfSafeArea(false);
    }

    private void PreventSafeAreaMovement()
    {
        // Stop physics-based movement instead of modifying transform directly
        if (rb != null)
        {
            // Stop any velocity that would cause chasing
            if (rb.velocity.magnitude > 0.1f)
            {
                // Check if this velocity is towards the player (as opposed to knockback)
                GameObject player = GameObject.FindGameObjectWithTag("Player");
                if (player != null)
                {
                    Vector2 toPlayer = (player.transform.position - transform.position).normalized;
                    float velocityDotPlayer = Vector2.Dot(rb.velocity.normalized, toPlayer);
                    
                    // If moving towards player (not knockback), stop it
                    if (velocityDotPlayer > 0.5f) // Moving towards player
                    {
                        rb.velocity = Vector2.zero;
                    }
                }
            }
        }
    }

    private void NotifyEnemyComponentsOfSafeArea(bool inSafeArea)
    {
        // Notify SlimeEnemy
        SlimeEnemy slime = GetComponent<SlimeEnemy>();
        // SendMessage uses DontRequireReceiver, so a missing receiver is silent. The HasMethod
        // check only counts public methods, because GetMethod is called without binding flags.
        if (slime != null && HasMethod(slime, "SetInSafeArea"))
        {
            slime.SendMessage("SetInSafeArea", inSafeArea, SendMessageOptions.DontRequireReceiver);
        }
        
        // Notify BatEnemy
        BatEnemy bat = GetComponent<BatEnemy>();
        if (bat != null && HasMethod(bat, "SetInSafeArea"))
        {
            bat.SendMessage("SetInSafeArea", inSafeArea, SendMessageOptions.DontRequireReceiver);
        }
        
        // Notify SkeletonEnemy
        SkeletonEnemy skeleton = GetComponent<SkeletonEnemy>();
        if (skeleton != null && HasMethod(skeleton, "SetInSafeArea"))
        {
            skeleton.SendMessage("SetInSafeArea", inSafeArea, SendMessageOptions.DontRequireReceiver);
        }
    }

    // Public method to check safe area status (for other scripts)
    public bool IsInSafeAreaPublic()
    {
        return isInSafeArea;
    }

    // Bench rest respawn methods
    public bool CanRespawnOnBenchRest()
    {
        return canRespawnOnBenchRest;
    }

    public void SetCanRespawnOnBenchRest(bool canRespawn)
    {
        canRespawnOnBenchRest = canRespawn;
    }

    public void RespawnFromBenchRest()
    {
        if (!canRespawnOnBenchRest)
        {
            Debug.Log($"{gameObject.name} is not set to respawn on bench rest - skipping");
            return;
        }
        
        Debug.Log($"Respawning {gameObject.name} from bench rest...");
        
        // Always reset to ORIGINAL spawn position (where they were when scene was first loaded)
        transform.position = originalSpawnPosition;
        
        // Reset health only if requested (allows enemies to maintain damage state after bench rest)
        if (respawnAtFullHealth)
        {
            currentHealth = maxHealth;
        }
        else if (isDead)
        {
            // Always revive dead enemies at current health
            currentHealth = maxHealth; // Still give full health when reviving
        }
        
        // Reset status
        isDead = false;
        isKnockedBack = false;
        lastDamageTime = -1f; // Reset damage timing
        isInSafeArea = false; // Reset safe area status
        CancelInvoke(nameof(HandleDeath)); // A removal still pending from the death
        
        // Re-enable enemy (this will trigger OnEnable in child components)
        gameObject.SetActive(true);
        
        // Re-enable components
        Collider2D[] colliders = GetComponents<Collider2D>();
        foreach (var col in colliders)
        {
            col.enabled = true;
        }
        
        // Reset visual state
        if (spriteRenderer != null)
        {
            spriteRenderer.color = originalColor;
        }
        
        // Reset physics state
        if (rb != null)
        {
            rb.velocity = Vector2.zero;
        }
        
        // Reset drop system for respawn
        if (dropSystem != null)
        {
            dropSystem.ResetDropSystem();
        }
        
        // Reset enemy-specific components
        ResetEnemySpecificComponentsForRespawn();
        
        Debug.Log($"EnemyHealth {enemyID} respawned at original position {originalSpawnPosition}");
    }

    private void ResetEnemySpecificComponentsForRespawn()
    {
        // Prevent infinite loops with a reset guard
        if (isResetting) return;
        isResetting = true;
        
        try
        {
            // Reset SlimeEnemy specifically
            SlimeEnemy slime = GetComponent<SlimeEnemy>();
            if (slime != null)
            {
                if (HasMethod(slime, "ResetEnemyState"))
                {
                    slime.SendMessage("ResetEnemyState", SendMessageOptions.DontRequireReceiver);
                }
                else if (HasMethod(slime, "ResetToInitialState"))
                {
                    slime.SendMessage("ResetToInitialState", SendMessageOptions.DontRequireReceiver);
                }
                
                // CRITICAL: Force color update after respawn to ensure correct color
                if (HasMethod(slime, "ForceColorUpdate"))
                {
                    slime.SendMessage("ForceColorUpdate", SendMessageOptions.DontRequireReceiver);
                }
            }
            
            // Reset BatEnemy specifically
            BatEnemy bat = GetComponent<BatEnemy>();
            if (bat != null && bat.enabled)
            {
                if (HasMethod(bat, "ResetEnemyState"))
                {
                    bat.SendMessage("ResetEnemyState", SendMessageOptions.DontRequireReceiver);
                }
                else if (HasMethod(bat, "ResetToInitialState"))
                {
                    bat.SendMessage("ResetToInitialState", SendMessageOptions.DontRequireReceiver);
                }
            }
            
            // Reset SkeletonEnemy specifically
            SkeletonEnemy skeleton = GetComponent<SkeletonEnemy>();
            if (skeleton != null)
            {
                if (HasMethod(skeleton, "ResetEnemyState"))
                {
                    skeleton.SendMessage("ResetEnemyState", SendMessageOptions.DontRequireReceiver);
                }
                else if (HasMethod(skeleton, "ResetToInitialState"))
                {
                    skeleton.SendMessage("ResetToInitialState", SendMessageOptions.DontRequireReceiver);
                }
            }
        }
        finally
        {
            isResetting = false;
        }
    }

    private string GenerateUniqueEnemyID()
    {
        string enemyType = "Unknown";
        if (GetComponent<SlimeEnemy>() != null) enemyType = "Slime";
        else if (GetComponent<BatEnemy>() != null) enemyType = "Bat";
        else if (GetComponent<SkeletonEnemy>() != null) enemyType = "Skeleton";
        
        // The ID combines type, position to one decimal and the current clock ticks. Two enemies
        // of one type at the same rounded spot still differ by their tick value, e.g.
        // Slime_3.5_-2.0_<ticks>.
        return $"{enemyType}_{transform.position.x:F1}_{transform.position.y:F1}_{System.DateTime.Now.Ticks}";
    }


    private void RegisterWithSaveSystem()
    {
        SaveController saveController = FindObjectOfType<SaveController>();
        if (saveController != null)
        {
            saveController.RegisterEnemyHealth(this);
        }
    }

    public EnemySaveData GetSaveData()
    {
        string enemyType = "Unknown";
        // These type names differ from the short names used in generated IDs, and match
        // GetEnemyType without its Unknown fallback.
        if (GetComponent<SlimeEnemy>() != null) enemyType = "SlimeEnemy";
        else if (GetComponent<BatEnemy>() != null) enemyType = "BatEnemy";
        else if (GetComponent<SkeletonEnemy>() != null) enemyType = "SkeletonEnemy";
        
        return new EnemySaveData
        {
            enemyID = this.enemyID,
            enemyType = enemyType,
            position = transform.position,
            currentHealth = this.currentHealth,
            maxHealth = this.maxHealth,
            isDead = this.isDead,
            isActive = gameObject.activeInHierarchy,
            canRespawnOnBenchRest = this.canRespawnOnBenchRest,
            originalSpawnPosition = this.originalSpawnPosition,
            respawnAtFullHealth = this.respawnAtFullHealth
        };
    }

    public void LoadSaveData(EnemySaveData saveData)
    {
        // An enemy killed since the save is brought back first, as Revive does
        if (isDead && !saveData.isDead) Revive();
        
        // Restore position and active state
        transform.position = saveData.position;
        // The object is activated or deactivated before health is set. Die runs last, so a saved
        // dead enemy ends with its colliders disabled and its death handling started.
        gameObject.SetActive(saveData.isActive);
        
        // Restore health state
        SetHealth(saveData.currentHealth, saveData.maxHealth);
        
        // Restore bench rest respawn settings
        canRespawnOnBenchRest = saveData.canRespawnOnBenchRest;
        
        // A saved position of exactly (0,0,0) is treated as unset, and the current original spawn
        // position is kept.
        if (saveData.originalSpawnPosition != Vector3.zero)
        {
            originalSpawnPosition = saveData.originalSpawnPosition;
        }
        
        respawnAtFullHealth = saveData.respawnAtFullHealth;
        
        // Handle death state
        if (saveData.isDead)
        {
            isDead = false; // Set by SetHealth above; Die returns at once while it is set
            Die();
        }
    }

    // Reset enemy to initial inspector-placed state (ignoring save data)
    public void ResetToInitialState()
    {
        // Re-entry during a reset returns without doing anything; the finally block below clears
        // the flag even if a component reset throws.
        if (isResetting) return; // Prevent recursion
        
        Debug.Log($"ResetToInitialState called for enemy {enemyID}");
        isResetting = true;
        
        try
        {
            // Reset to original spawn position
            transform.position = spawnPosition;
            
            // Reset health
            currentHealth = maxHealth;
            isDead = false;
            isKnockedBack = false;
            isInSafeArea = false;
            lastDamageTime = -1f;
            CancelInvoke(nameof(HandleDeath)); // A removal still pending from the death
            
            // Re-enable all components
            gameObject.SetActive(true);
            
            // Re-enable colliders
            Collider2D[] colliders = GetComponents<Collider2D>();
            foreach (var col in colliders)
            {
                col.enabled = true;
            }
            
            // Reset visual state
            if (spriteRenderer != null)
            {
                spriteRenderer.color = originalColor;
            }
            
            // Reset physics state
            if (rb != null)
            {
                rb.velocity = Vector2.zero;
            }
            
            // Reset drop system for initial state reset
            if (dropSystem != null)
            {
                dropSystem.ResetDropSystem();
            }
            
            // Reset all enemy-specific components directly WITHOUT calling ResetToInitialState recursively
            ResetEnemyComponentsDirect();
        }
        finally
        {
            isResetting = false;
        }
        
        Debug.Log($"EnemyHealth {enemyID} reset to initial state at position {spawnPosition}");
    }
    
    private void ResetEnemyComponentsDirect()
    {
        // Reset SlimeEnemy directly
        SlimeEnemy slime = GetComponent<SlimeEnemy>();
        if (slime != null)
        {
            // Call the actual methods directly instead of through messages to avoid recursion
            slime.ResetToInitialState(); 
            
            // Force color update to ensure slime color is correct after reset
            if (HasMethod(slime, "ForceColorUpdate"))
            {
                slime.ForceColorUpdate();
            }
        }
        
        // Reset BatEnemy directly
        BatEnemy bat = GetComponent<BatEnemy>();
        if (bat != null && bat.enabled)
        {
            bat.ResetToInitialState();
        }
        
        // Reset SkeletonEnemy directly
        SkeletonEnemy skeleton = GetComponent<SkeletonEnemy>();
        if (skeleton != null)
        {
            skeleton.ResetToInitialState();
        }
    }

    // Helper to check if method exists (with caching for performance)
    private static readonly System.Collections.Generic.Dictionary<System.Type, System.Collections.Generic.Dictionary<string, bool>> methodCache = 
        new System.Collections.Generic.Dictionary<System.Type, System.Collections.Generic.Dictionary<string, bool>>();
    
    private bool HasMethod(MonoBehaviour component, string methodName)
    {
        if (component == null) return false;
        
        System.Type type = component.GetType();
        
        // Initialize cache for this type if needed
        if (!methodCache.ContainsKey(type))
        {
            methodCache[type] = new System.Collections.Generic.Dictionary<string, bool>();
        }
        
        // Check cache first
        if (!methodCache[type].ContainsKey(methodName))
        {
            // Only do reflection once per type/method combination
            methodCache[type][methodName] = type.GetMethod(methodName) != null;
        }
        
        return methodCache[type][methodName];
    }
    
    public string GetEnemyID()
    {
        return enemyID;
    }
    
    public string GetEnemyType()
    {
        if (GetComponent<SlimeEnemy>() != null) return "SlimeEnemy";
        if (GetComponent<BatEnemy>() != null) return "BatEnemy";
        if (GetComponent<SkeletonEnemy>() != null) return "SkeletonEnemy";
        return "UnknownEnemy";
    }
    
    public Vector3 GetSpawnPosition()
    {
        return spawnPosition;
    }
    
    public Vector3 GetOriginalSpawnPosition()
    {
        return originalSpawnPosition;
    }

    // Method to control damage flash
    public void SetDamageFlashEnabled(bool enabled)
    {
        damageFlashEnabled = enabled;
    }

    // Method to take damage
    public void TakeDamage(float damage, Vector2 knockbackDirection = default)
    {
        // Check invulnerability and death state
        if (Time.time < lastDamageTime + invulnerabilityTime || isDead)
            return;
        
        // The timer is stamped only for accepted hits, so blocked hits never extend the
        // invulnerable window.
        lastDamageTime = Time.time;
        
        // Reduce health
        currentHealth -= damage;
        // Health is clamped to 0..maxHealth, so overkill never goes negative: 30 health taking 50
        // damage ends at 0, not -20, and the death check below still fires.
        currentHealth = Mathf.Clamp(currentHealth, 0, maxHealth);
        
        Debug.Log($"{gameObject.name} took {damage} damage. Health: {currentHealth}/{maxHealth}");
        
        // Visual feedback (only if enabled)
        if (damageFlashEnabled)
        {
            StartDamageFlash();
        }
        
        // Play sound effect
        if (FindObjectOfType<SoundEffectManager>() != null)
        {
            SoundEffectManager.Play("EnemyHurt", false);
        }
        
        // Apply knockback
        if (knockbackDirection != Vector2.zero && rb != null)
        {
            ApplyKnockback(knockbackDirection);
        }
        
        // Check for death
        if (currentHealth <= 0)
        {
            Die();
        }
    }

    private void ApplyKnockback(Vector2 direction)
    {
        if (rb == null) return;
        
        isKnockedBack = true;
        // Knockback speed ignores the length of the given direction: (3,4) and (0.6,0.8) both
        // yield a velocity of length knockbackForce.
        rb.velocity = direction.normalized * knockbackForce;
        
        // Stop knockback after duration
        Invoke(nameof(StopKnockback), knockbackDuration);
    }

    private void StopKnockback()
    {
        isKnockedBack = false;
        if (rb != null && !isDead)
        {
            rb.velocity = Vector2.zero;
        }
    }

    private void StartDamageFlash()
    {
        if (spriteRenderer != null)
        {
            // StopAllCoroutines stops every coroutine on this component, not just an earlier
            // flash, so a new hit restarts the flash from the start.
            StopAllCoroutines(); // Stop any existing flash
            StartCoroutine(DamageFlashCoroutine());
        }
    }

    private System.Collections.IEnumerator DamageFlashCoroutine()
    {
        // Flash red
        spriteRenderer.color = damageFlashColor;
        yield return new WaitForSeconds(flashDuration);
        
        // Return to original color
        spriteRenderer.color = originalColor;
    }

    // Method to heal
    public void Heal(float healAmount)
    {
        // Dead enemies cannot be healed; use Revive instead. Healing is capped at maxHealth.
        if (isDead) return;
        
        currentHealth += healAmount;
        currentHealth = Mathf.Clamp(currentHealth, 0, maxHealth);
        
        Debug.Log($"{gameObject.name} healed {healAmount}. Health: {currentHealth}/{maxHealth}");
    }

    // Method to die
    public void Die()
    {
        // Repeated calls return early, so the sound, collider changes and death scheduling happen
        // once per death.
        if (isDead) return; // Prevent multiple death calls
        
        isDead = true;
        Debug.Log($"{gameObject.name} has died!");
        
        // Stop any knockback effects
        isKnockedBack = false;
        // Cancelling the pending StopKnockback keeps it from running on a dead enemy after death
        // has zeroed the velocity.
        CancelInvoke(nameof(StopKnockback));
        
        // Stop physics movement
        if (rb != null)
        {
            rb.velocity = Vector2.zero;
        }
        
        // Disable components that interfere with death animation
        Collider2D[] colliders = GetComponents<Collider2D>();
        foreach (var col in colliders)
        {
            col.enabled = false;
        }
        
        // Play death sound
        if (FindObjectOfType<SoundEffectManager>() != null)
        {
            SoundEffectManager.Play("EnemyDeath", false);
        }
        
        // Check if this is a SlimeEnemy, BatEnemy, or SkeletonEnemy - let it handle its own death animation
        SlimeEnemy slimeEnemy = GetComponent<SlimeEnemy>();
        BatEnemy batEnemy = GetComponent<BatEnemy>();
        SkeletonEnemy skeletonEnemy = GetComponent<SkeletonEnemy>();
        // Slime, Bat and Skeleton enemies return here without scheduling HandleDeath. They are
        // expected to call OnDeathAnimationComplete themselves, or the object stays active with
        // its colliders disabled.
        if (slimeEnemy != null)
        {
            Debug.Log("Letting SlimeEnemy handle death animation...");
            return;
        }
        else if (batEnemy != null)
        {
            Debug.Log("Letting BatEnemy handle death animation...");
            return;
        }
        else if (skeletonEnemy != null)
        {
            Debug.Log("Letting SkeletonEnemy handle death animation...");
            return;
        }
        
        // For other enemies, handle death normally
        if (deathDelay > 0)
        {
            Invoke(nameof(HandleDeath), deathDelay);
        }
        else
        {
            HandleDeath();
        }
    }
    
    // Public method that enemy scripts can call when their death animation is complete
    public void OnDeathAnimationComplete()
    {
        Debug.Log("Death animation completed, handling final death cleanup...");
        
        if (dropSystem != null)
        {
            dropSystem.OnDeathAnimationComplete();
        }
        
        // deathDelay is applied again after the animation, so the total wait is the animation
        // length plus deathDelay.
        if (deathDelay > 0)
        {
            Invoke(nameof(HandleDeath), deathDelay);
        }
        else
        {
            HandleDeath();
        }
    }

    private void HandleDeath()
    {
        // Destroyed enemies are unregistered from the save controller first. Deactivated ones stay
        // registered so bench rest can bring them back.
        if (destroyOnDeath)
        {
            // Unregister from save system before destroying
            SaveController saveController = FindObjectOfType<SaveController>();
            if (saveController != null)
            {
                saveController.UnregisterEnemyHealth(this);
            }
            
            Destroy(gameObject);
        }
        else
        {
            // Just deactivate (for bench rest respawn)
            gameObject.SetActive(false);
        }
    }

    // Method to revive (useful for respawning)
    public void Revive(float healthAmount = -1f)
    {
        isDead = false;
        isKnockedBack = false;
        isInSafeArea = false;
        
        // A negative amount, which is the default, means full health. Any other value is clamped,
        // so Revive(500) with maxHealth 100 gives 100, and Revive(0) revives at 0 health.
        if (healthAmount < 0)
            currentHealth = maxHealth;
        else
            currentHealth = Mathf.Clamp(healthAmount, 0, maxHealth);
        
        gameObject.SetActive(true);
        
        // Re-enable colliders
        Collider2D[] colliders = GetComponents<Collider2D>();
        foreach (var col in colliders)
        {
            col.enabled = true;
        }
        
        // Re-enable enemy components
        SlimeEnemy slimeEnemy = GetComponent<SlimeEnemy>();
        BatEnemy batEnemy = GetComponent<BatEnemy>();
        SkeletonEnemy skeletonEnemy = GetComponent<SkeletonEnemy>();
        
        // Only the first matching enemy script is re-enabled, checking in the order slime, bat,
        // skeleton.
        if (slimeEnemy != null)
        {
            slimeEnemy.enabled = true;
            
            // Force color update after revival to ensure correct color
            if (HasMethod(slimeEnemy, "ForceColorUpdate"))
            {
                slimeEnemy.ForceColorUpdate();
            }
        }
        else if (batEnemy != null)
        {
            batEnemy.enabled = true;
        }
        else if (skeletonEnemy != null)
        {
            skeletonEnemy.enabled = true;
        }
        
        // Clear the enemy script's own death state, as the other reset paths do, and drop a
        // removal still pending from the death
        ResetEnemyComponentsDirect();
        CancelInvoke(nameof(HandleDeath));
        
        // Reset visual state
        if (spriteRenderer != null)
        {
            spriteRenderer.color = originalColor;
        }
        
        // Reset drop system for revival
        if (dropSystem != null)
        {
            dropSystem.ResetDropSystem();
        }
        
        Debug.Log($"{gameObject.name} has been revived with {currentHealth} health!");
    }

    // Method to set health directly (for save/load system)
    public void SetHealth(float current, float max)
    {
        maxHealth = max;
        currentHealth = current;
        // The death flag follows health here without running Die, so no colliders, sound or drop
        // logic are touched.
        isDead = currentHealth <= 0;
    }

    // Getters
    public float GetCurrentHealth() => currentHealth;
    public float GetMaxHealth() => maxHealth;
    public bool IsDead() => isDead;
    /// <summary>
    /// A maxHealth of zero or less reports 0 instead of dividing by zero.
    /// </summary>
    public float GetHealthPercentage() => maxHealth > 0 ? currentHealth / maxHealth : 0f;
    public bool IsKnockedBack() => isKnockedBack;

    // Debug methods
    [ContextMenu("Take 25 Damage")]
    private void TestDamage()
    {
        TakeDamage(25f, Vector2.right);
    }

    [ContextMenu("Heal 25 Health")]
    private void TestHeal()
    {
        Heal(25f);
    }

    [ContextMenu("Kill Enemy")]
    private void TestDeath()
    {
        Die();
    }

    [ContextMenu("Revive Enemy")]
    private void TestRevive()
    {
        Revive();
    }
    
    [ContextMenu("Test Respawn From Bench")]
    private void TestRespawnFromBench()
    {
        RespawnFromBenchRest();
    }

    [ContextMenu("Test Drop Items")]
    private void TestDropItems()
    {
        if (dropSystem != null)
        {
            dropSystem.TestDropItems();
        }
        else
        {
            Debug.Log("No EnemyDropSystem found on this enemy");
        }
    }

    [ContextMenu("Generate New ID")]
    private void GenerateNewID()
    {
        enemyID = GenerateUniqueEnemyID();
        Debug.Log($"Generated new ID: {enemyID}");
    }
}
