using UnityEngine;
using UnityEngine.Events;
using System.Collections;

/// <summary>
/// Owns health, regeneration and the death/revive cycle. While isDead is set, damage, healing and
/// regeneration are all ignored. OnHealthChanged is raised after each change with (current, max).
/// </summary>
public class PlayerHealth : MonoBehaviour
{
    [Header("Health Settings")]
    public float maxHealth = 100f;
    /// <summary>
    /// A value at or below zero when Start runs is replaced by maxHealth, so a scene can preset
    /// partial health but not zero.
    /// </summary>
    public float currentHealth;        
    
    [Header("Regeneration Settings")]
    public bool enableHealthRegen = true;
    public float regenRate = 5f; // Health per second
    public float regenDelay = 3f; // Seconds after taking damage before regen starts
    
    [Header("Death Settings")]
    public bool enableDeathFade = true;
    public float fadeDuration = 2f;
    /// <summary>
    /// Seconds between Die and the chosen death behavior. This runs independently of fadeDuration:
    /// a shorter delay reaches Revive, which stops the fade coroutine before it finishes.
    /// </summary>
    public float deathDelay = 2f;
    
    public enum DeathBehavior
    {
        LoadSave,
        ShowMainMenu,
        Respawn
    }
    
    [Header("Death Behavior")]
    public DeathBehavior deathBehavior = DeathBehavior.LoadSave;
    
    [Header("Events")]
    public UnityEvent<float, float> OnHealthChanged; // (currentHealth, maxHealth)
    public UnityEvent OnPlayerDeath;
    public UnityEvent OnPlayerRevive;
    
    // Private variables
    private Coroutine regenCoroutine;
    private Coroutine fadeCoroutine;
    private Coroutine deathCoroutine;
    private float lastDamageTime;
    private bool isDead;
    private Renderer[] playerRenderers;
    /// <summary>
    /// Both arrays are flat over every renderer's materials in renderer order. Index i in one
    /// matches index i in the other.
    /// </summary>
    private Material[] originalMaterials;
    private Material[] fadeMaterials;
    
    void Start()
    {
        // Get all renderers from the player and its children
        playerRenderers = GetComponentsInChildren<Renderer>();
        if (playerRenderers.Length == 0)
        {
            Debug.LogWarning("No Renderer components found on PlayerHealth GameObject or its children! Fade effect will not work.");
        }
        else
        {
            SetupFadeMaterials();
        }
        
        // Initialize health if not set
        if (currentHealth <= 0)
        {
            currentHealth = maxHealth;
        }
        
        // Notify UI of initial health state
        OnHealthChanged?.Invoke(currentHealth, maxHealth);
        
        // Start health regeneration if enabled
        if (enableHealthRegen)
        {
            StartHealthRegen();
        }
    }
    
    /// <summary>
    /// Walks the flat array in the same order SetupFadeMaterials filled it. It relies on each
    /// renderer still having the material count it had at Start.
    /// </summary>
    void RestoreOriginalMaterials()
    {
        if (playerRenderers.Length == 0 || originalMaterials == null)
            return;
            
        // Restore each renderer's original materials
        int materialIndex = 0;
        foreach (Renderer renderer in playerRenderers)
        {
            Material[] currentMaterials = new Material[renderer.materials.Length];
            for (int i = 0; i < renderer.materials.Length; i++)
            {
                currentMaterials[i] = originalMaterials[materialIndex];
                materialIndex++;
            }
            renderer.materials = currentMaterials;
        }
        
        Debug.Log("Original materials restored - player should be fully visible");
    }
    
    /// <summary>
    /// Builds one fade copy per original material, in the same order, so the restore and fade-out
    /// index walks line up.
    /// </summary>
    void SetupFadeMaterials()
    {
        // Store original materials and create fade materials for all renderers
        System.Collections.Generic.List<Material> allOriginalMaterials = new System.Collections.Generic.List<Material>();
        System.Collections.Generic.List<Material> allFadeMaterials = new System.Collections.Generic.List<Material>();
        
        foreach (Renderer renderer in playerRenderers)
        {
            foreach (Material originalMat in renderer.materials)
            {
                allOriginalMaterials.Add(originalMat);
                
                // Create a fade material instance
                Material fadeMat = new Material(originalMat);
                
                // Set up the material for transparency
                if (fadeMat.HasProperty("_Mode"))
                {
                    fadeMat.SetFloat("_Mode", 3); // Transparent mode
                    fadeMat.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
                    fadeMat.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
                    // Depth writes are off so faded parts do not hide what is behind them.
                    fadeMat.SetInt("_ZWrite", 0);
                    fadeMat.DisableKeyword("_ALPHATEST_ON");
                    fadeMat.EnableKeyword("_ALPHABLEND_ON");
                    fadeMat.DisableKeyword("_ALPHAPREMULTIPLY_ON");
                    // 3000 is Unity's Transparent queue, so these draw after opaque geometry.
                    fadeMat.renderQueue = 3000;
                }
                
                allFadeMaterials.Add(fadeMat);
            }
        }
        
        originalMaterials = allOriginalMaterials.ToArray();
        fadeMaterials = allFadeMaterials.ToArray();
    }
    
    IEnumerator FadeOut()
    {
        if (playerRenderers.Length == 0) yield break;
        
        // Apply fade materials to all renderers
        int materialIndex = 0;
        // Renderers must be moved onto the fade materials before animating, because SetAlpha only
        // ever touches fadeMaterials.
        foreach (Renderer renderer in playerRenderers)
        {
            Material[] currentMaterials = new Material[renderer.materials.Length];
            for (int i = 0; i < renderer.materials.Length; i++)
            {
                currentMaterials[i] = fadeMaterials[materialIndex];
                materialIndex++;
            }
            renderer.materials = currentMaterials;
        }
        
        float elapsedTime = 0f;
        float startAlpha = 1f;
        float endAlpha = 0f;
        
        while (elapsedTime < fadeDuration)
        {
            elapsedTime += Time.deltaTime;
            // Example: fadeDuration 2 and 0.5 s elapsed gives alpha 0.75. Lerp clamps its factor,
            // so the last frame's overshoot stays at 0. With fadeDuration 0 the loop is skipped
            // and only the final SetAlpha applies.
            float currentAlpha = Mathf.Lerp(startAlpha, endAlpha, elapsedTime / fadeDuration);
            
            SetAlpha(currentAlpha);
            
            yield return null;
        }
        
        // Ensure final alpha is 0 (invisible)
        SetAlpha(0f);
    }
    
    IEnumerator FadeIn()
    {
        if (playerRenderers.Length == 0) yield break;
        
        // Start with invisible materials
        SetAlpha(0f);
        
        float elapsedTime = 0f;
        
        while (elapsedTime < fadeDuration)
        {
            elapsedTime += Time.deltaTime;
            float currentAlpha = Mathf.Lerp(0f, 1f, elapsedTime / fadeDuration);
            
            SetAlpha(currentAlpha);
            
            yield return null;
        }
        
        // Ensure final alpha is 1 (fully visible)
        SetAlpha(1f);
        
        // Restore original materials after fade in
        RestoreOriginalMaterials();
    }
    
    /// <summary>
    /// Prefers _Color, falls back to _BaseColor, and leaves materials with neither unchanged. It is
    /// visible only while the fade materials are assigned.
    /// </summary>
    void SetAlpha(float alpha)
    {
        // Set alpha for all fade materials
        foreach (Material material in fadeMaterials)
        {
            if (material.HasProperty("_Color"))
            {
                Color color = material.color;
                color.a = alpha;
                material.color = color;
            }
            else if (material.HasProperty("_BaseColor"))
            {
                Color color = material.GetColor("_BaseColor");
                color.a = alpha;
                material.SetColor("_BaseColor", color);
            }
        }
    }
    
    /// <summary>
    /// Damage is ignored while dead. A negative value heals, but still clamps to maxHealth.
    /// </summary>
    public void TakeDamage(float damage)
    {
        if (isDead) return;
        
        currentHealth -= damage;
        currentHealth = Mathf.Clamp(currentHealth, 0f, maxHealth);
        // This is stamped even for zero damage, which postpones regeneration by another
        // regenDelay.
        lastDamageTime = Time.time;
        
        // Notify UI
        OnHealthChanged?.Invoke(currentHealth, maxHealth);
        
        // Check for death
        if (currentHealth <= 0f && !isDead)
        {
            // The early return above means Die runs at most once per life through this path.
            Die();
        }
        
        Debug.Log($"Player took {damage} damage. Current health: {currentHealth}/{maxHealth}");
    }
    
    /// <summary>
    /// Clamping means a negative amount can bring health down to zero but never calls Die.
    /// </summary>
    public void Heal(float healAmount)
    {
        if (isDead) return;
        
        currentHealth += healAmount;
        currentHealth = Mathf.Clamp(currentHealth, 0f, maxHealth);
        
        // Notify UI
        OnHealthChanged?.Invoke(currentHealth, maxHealth);
        
        Debug.Log($"Player healed for {healAmount}. Current health: {currentHealth}/{maxHealth}");
    }
    
    public void SetMaxHealth(float newMaxHealth)
    {
        // The health ratio is kept across the change: 50/100 with a new max of 200 becomes
        // 100/200. This assumes the old maxHealth is nonzero and does no death check.
        float healthPercentage = currentHealth / maxHealth;
        maxHealth = newMaxHealth;
        currentHealth = healthPercentage * maxHealth; // Maintain health percentage
        
        OnHealthChanged?.Invoke(currentHealth, maxHealth);
    }
    
    void Die()
    {
        // Set first so any damage, heal or regen tick arriving during the sequence is ignored.
        isDead = true;
        Debug.Log("Player has died!");
        
        // Stop health regeneration
        if (regenCoroutine != null)
        {
            StopCoroutine(regenCoroutine);
        }
        
        // Start fade out effect if enabled
        if (enableDeathFade && playerRenderers.Length > 0)
        {
            if (fadeCoroutine != null)
            {
                StopCoroutine(fadeCoroutine);
            }
            
            fadeCoroutine = StartCoroutine(FadeOut());
            Debug.Log("Starting death fade out effect");
        }
        
        // Close any open menus to prevent conflicts
        MenuController menuController = FindObjectOfType<MenuController>();
        if (menuController != null)
        {
            menuController.ForceCloseMenu();
        }
        
        // Trigger death events
        OnPlayerDeath?.Invoke();
        
        // Handle death with delay
        deathCoroutine = StartCoroutine(HandleDeathSequence(deathDelay));
    }
    
    IEnumerator HandleDeathSequence(float delay)
    {
        yield return new WaitForSeconds(delay);
        
        // There is no default case. Any value outside the three listed leaves the player dead.
        switch (deathBehavior)
        {
            case DeathBehavior.LoadSave:
                HandleLoadSaveDeath();
                break;
                
            case DeathBehavior.ShowMainMenu:
                HandleMainMenuDeath();
                break;
                
            case DeathBehavior.Respawn:
                HandleRespawnDeath();
                break;
        }
    }
    
    /// <summary>
    /// Falls back to reviving at half health when either the SaveController or its save file is
    /// missing.
    /// </summary>
    void HandleLoadSaveDeath()
    {
        SaveController saveController = FindObjectOfType<SaveController>();
        if (saveController != null)
        {
            if (saveController.HasSaveFile())
            {
                Debug.Log("Loading game after player death...");
                saveController.LoadGame();
            }
            else
            {
                Debug.LogWarning("No save file found! Player will respawn with default health.");
                // Fallback to respawn if no save file
                Revive(0.5f);
            }
        }
        else
        {
            Debug.LogError("SaveController not found! Using fallback respawn.");
            Revive(0.5f);
        }
    }
    
    void HandleMainMenuDeath()
    {
        Debug.Log("Player died - showing main menu");
        InGameMainMenu inGameMenu = FindObjectOfType<InGameMainMenu>();
        
        if (inGameMenu != null)
        {
            inGameMenu.ShowMainMenuFromGame();
        }
        else
        {
            // This fallback can itself end in a half-health revive.
            Debug.LogWarning("No in-game menu system found! Falling back to load save behavior.");
            HandleLoadSaveDeath();
        }
    }
    
    void HandleRespawnDeath()
    {
        Debug.Log("Player died - respawning at current location");
        
        // Respawn at a designated spawn point if one exists
        GameObject spawnPoint = GameObject.FindWithTag("SpawnPoint");
        if (spawnPoint != null)
        {
            // Only position is moved; rotation and any physics velocity are left as they were.
            transform.position = spawnPoint.transform.position;
            Debug.Log("Player respawned at spawn point");
        }
        else
        {
            Debug.Log("No spawn point found - respawning at death location");
        }
        
        Revive(0.5f);
    }
    
    /// <summary>
    /// Does nothing unless dead. The percentage is not clamped: with maxHealth 100, the default
    /// gives 50 and 1.5 gives 150.
    /// </summary>
    public void Revive(float reviveHealthPercentage = 0.5f)
    {
        if (!isDead) return;
        
        isDead = false;
        currentHealth = maxHealth * reviveHealthPercentage;
        
        // Stop any fade coroutine
        if (fadeCoroutine != null)
        {
            StopCoroutine(fadeCoroutine);
        }
        
        // A death behavior still waiting out its delay no longer applies
        if (deathCoroutine != null)
        {
            StopCoroutine(deathCoroutine);
        }
        
        // Start fade in effect if enabled
        if (enableDeathFade && playerRenderers.Length > 0)
        {
            // The renderers keep the fade materials FadeOut gave them; FadeIn restores the originals
            fadeCoroutine = StartCoroutine(FadeIn());
            Debug.Log("Player revived - fading back in");
        }
        else
        {
            // Ensure player is fully visible
            RestoreOriginalMaterials();
        }
        
        // Trigger revive events
        OnPlayerRevive?.Invoke();
        // Raised after OnPlayerRevive, so revive listeners run before the health UI is updated.
        OnHealthChanged?.Invoke(currentHealth, maxHealth);
        
        // Restart health regeneration
        if (enableHealthRegen)
        {
            StartHealthRegen();
        }
        
        Debug.Log($"Player revived with {currentHealth}/{maxHealth} health");
    }
    
    /// <summary>
    /// This skips the isDead guard, so calling it on a dead player runs the whole death sequence
    /// again.
    /// </summary>
    public void ForceDeath()
    {
        currentHealth = 0f;
        Die();
    }
    
    public void ResetToMaxHealth()
    {
        if (isDead)
        {
            // Going through Revive means revive events fire and regeneration restarts.
            Revive(1f); // Revive with full health
        }
        else
        {
            currentHealth = maxHealth;
            OnHealthChanged?.Invoke(currentHealth, maxHealth);
        }
        
        Debug.Log("Player health reset to maximum");
    }
    
    // Method to check if player can be saved (not dead)
    public bool CanBeSaved()
    {
        return !isDead;
    }
    
    /// <summary>
    /// Stopping the previous loop first keeps at most one regeneration coroutine running.
    /// </summary>
    void StartHealthRegen()
    {
        if (regenCoroutine != null)
        {
            StopCoroutine(regenCoroutine);
        }
        regenCoroutine = StartCoroutine(HealthRegeneration());
    }
    
    IEnumerator HealthRegeneration()
    {
        while (true)
        {
            // WaitForSeconds uses scaled time, so regeneration pauses while timeScale is 0.
            yield return new WaitForSeconds(0.1f); // Check every 0.1 seconds
            
            if (!isDead && currentHealth < maxHealth)
            {
                // Check if enough time has passed since last damage
                if (Time.time - lastDamageTime >= regenDelay)
                {
                    // Example: regenRate 5 heals 0.5 per tick, about 5 per second.
                    float healAmount = regenRate * 0.1f; // Regen per 0.1 seconds
                    Heal(healAmount);
                }
            }
        }
    }
    
    // Getter methods for external scripts
    public float GetCurrentHealth() => currentHealth;
    public float GetMaxHealth() => maxHealth;
    /// <summary>
    /// A maxHealth of 0 makes this NaN or infinity.
    /// </summary>
    public float GetHealthPercentage() => currentHealth / maxHealth;
    public bool IsDead() => isDead;
    
    // Method to get health save data
    public HealthSaveData GetHealthSaveData()
    {
        return new HealthSaveData { currentHealth = currentHealth, maxHealth = maxHealth, isDead = isDead };
    }
    
    // Method to load health from save data
    public void LoadHealthData(HealthSaveData healthData)
    {
        // Null leaves state unchanged. isDead is written directly, so Die's fade and death
        // behavior do not run; regeneration is restarted for a living player.
        if (healthData != null)
        {
            currentHealth = healthData.currentHealth;
            maxHealth = healthData.maxHealth;
            isDead = healthData.isDead;
            
            OnHealthChanged?.Invoke(currentHealth, maxHealth);
            
            // If loaded dead state, ensure death UI shows
            if (isDead)
            {
                // Only the event fires; no death behavior is scheduled, so the player stays dead
                // until something calls Revive.
                OnPlayerDeath?.Invoke();
                // Set materials to invisible immediately
                if (enableDeathFade && playerRenderers.Length > 0)
                {
                    SetAlpha(0f);
                }
            }
            else
            {
                // Ensure player is visible if alive
                RestoreOriginalMaterials();
                if (enableHealthRegen) StartHealthRegen();
            }
        }
    }
    
    // Debug methods for testing
    [ContextMenu("Test Death")]
    public void TestDeath()
    {
        ForceDeath();
    }
    
    [ContextMenu("Test Revive")]
    public void TestRevive()
    {
        Revive(0.5f);
    }
    
    [ContextMenu("Reset Health")]
    public void TestResetHealth()
    {
        ResetToMaxHealth();
    }
}
