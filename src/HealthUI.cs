/*
 * Mirrors the player's health on a slider, a text label and a fill image. Start finds the health
 * component, subscribes to its change, death and revive events, and pushes the current values
 * once. Each change then stores a target fraction that Update eases the slider toward. The fill
 * colour comes from four bands, and two coroutines layer on top: a looping pulse at or below a
 * quarter health, and a short flash when the fraction drops. isPulsing and originalFillColor are
 * shared by the colour code, the pulse and its stop, so they must change together.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class HealthUI : MonoBehaviour
{
    [Header("UI References")]
    public Slider healthBar;
    public TextMeshProUGUI healthText;
    public Image healthBarFill;
    
    [Header("Health Bar Colors")]
    public Color fullHealthColor = Color.green;
    public Color mediumHealthColor = Color.yellow;
    public Color lowHealthColor = Color.red;
    public Color criticalHealthColor = new Color(0.8f, 0f, 0f, 1f);
    
    [Header("Animation Settings")]
    public bool enableSmoothTransition = true;
    public float transitionSpeed = 2f;
    public bool enablePulseOnLowHealth = true;
    public float pulseSpeed = 2f;
    
    [Header("Damage Flash Effect")]
    public bool enableDamageFlash = true;
    public Color damageFlashColor = Color.red;
    public float flashDuration = 0.2f;
    
    private PlayerHealth playerHealth;
    /// <summary>
    /// Fraction the slider eases toward. It also holds the previous fraction, which UpdateHealthUI
    /// compares against to detect damage.
    /// </summary>
    private float targetHealthPercentage;
    /// <summary>
    /// While true, band colour updates are not written to the image, so the pulse owns the fill
    /// colour.
    /// </summary>
    private bool isPulsing = false;
    private Color originalFillColor;
    private Coroutine pulseCoroutine;
    private Coroutine flashCoroutine;
    
    void Start()
    {
        // Find the player health component
        playerHealth = FindObjectOfType<PlayerHealth>();
        
        if (playerHealth == null)
        {
            Debug.LogError("PlayerHealth component not found! Make sure it's attached to the player.");
            return;
        }
        
        // Subscribe to health changes
        playerHealth.OnHealthChanged.AddListener(UpdateHealthUI);
        playerHealth.OnPlayerDeath.AddListener(OnPlayerDeath);
        playerHealth.OnPlayerRevive.AddListener(OnPlayerRevive);
        
        // Store original fill color
        if (healthBarFill != null)
        {
            originalFillColor = healthBarFill.color;
        }
        
        // Initialize UI
        UpdateHealthUI(playerHealth.GetCurrentHealth(), playerHealth.GetMaxHealth());
    }
    
    void Update()
    {
        // Smooth transition for health bar
        if (enableSmoothTransition && healthBar != null)
        {
            // Each frame moves a share of the remaining gap (deltaTime times transitionSpeed), so
            // the bar slows as it closes in. At speed 2 and a 0.016 s frame, that is about 3.2
            // percent of the gap per frame.
            healthBar.value = Mathf.Lerp(healthBar.value, targetHealthPercentage, Time.deltaTime * transitionSpeed);
        }
    }
    
    public void UpdateHealthUI(float currentHealth, float maxHealth)
    {
        // Calculate health percentage
        float healthPercentage = currentHealth / maxHealth;
        // Keeps the previous target before it is overwritten. On the first call from Start it is
        // still 0, so the initial fill never counts as damage.
        float shownPercentage = targetHealthPercentage;
        targetHealthPercentage = healthPercentage;
        
        // Update health bar
        if (healthBar != null && !enableSmoothTransition)
        {
            healthBar.value = healthPercentage;
        }
        
        // Update health text
        if (healthText != null)
        {
            // Rounds current health up, so 37.2 of 100 reads 38/100, and health above zero never
            // reads 0.
            healthText.text = Mathf.Ceil(currentHealth) + "/" + maxHealth;
        }
        
        // Update health bar color based on percentage
        UpdateHealthBarColor(healthPercentage);
        
        // Handle pulse effect for low health
        if (enablePulseOnLowHealth)
        {
            // The health check keeps a zero-health update from starting a pulse. An update at or
            // below 0.25 while already pulsing matches neither branch and leaves the pulse
            // running.
            if (healthPercentage <= 0.25f && !isPulsing && currentHealth > 0)
            {
                StartPulsing();
            }
            else if (healthPercentage > 0.25f && isPulsing)
            {
                StopPulsing();
            }
        }
        
        // Handle damage flash
        if (enableDamageFlash && healthPercentage < shownPercentage)
        {
            StartDamageFlash();
        }
    }
    
    private void UpdateHealthBarColor(float healthPercentage)
    {
        if (healthBarFill == null) return;
        
        Color newColor;
        
        // Bands blend toward the next colour up. At 0.6 the blend is Lerp(medium, full, 0.4), at
        // 0.4 it is Lerp(low, medium, 0.6), and at 0 it is pure critical.
        if (healthPercentage > 0.75f)
        {
            newColor = fullHealthColor;
        }
        else if (healthPercentage > 0.5f)
        {
            // Lerp between medium health and full health
            newColor = Color.Lerp(mediumHealthColor, fullHealthColor, (healthPercentage - 0.5f) * 4f);
        }
        else if (healthPercentage > 0.25f)
        {
            // Lerp between low health and medium health
            newColor = Color.Lerp(lowHealthColor, mediumHealthColor, (healthPercentage - 0.25f) * 4f);
        }
        else
        {
            // Lerp between critical and low health
            newColor = Color.Lerp(criticalHealthColor, lowHealthColor, healthPercentage * 4f);
        }
        
        if (!isPulsing)
        {
            healthBarFill.color = newColor;
            originalFillColor = newColor;
        }
    }
    
    private void StartPulsing()
    {
        if (pulseCoroutine != null)
        {
            StopCoroutine(pulseCoroutine);
        }
        isPulsing = true;
        pulseCoroutine = StartCoroutine(PulseEffect());
    }
    
    private void StopPulsing()
    {
        isPulsing = false;
        if (pulseCoroutine != null)
        {
            StopCoroutine(pulseCoroutine);
            pulseCoroutine = null;
        }
        
        // Restore original color
        if (healthBarFill != null)
        {
            healthBarFill.color = originalFillColor;
        }
    }
    
    private System.Collections.IEnumerator PulseEffect()
    {
        while (isPulsing)
        {
            // Recomputed each cycle from the base colour. Alpha is copied back so the 60 percent
            // darkening touches only the colour channels.
            Color darkColor = originalFillColor * 0.6f;
            darkColor.a = originalFillColor.a;
            
            float time = 0f;
            // One cycle lasts 1/pulseSpeed seconds. PingPong of time*pulseSpeed*2 rises to 1 at
            // mid-cycle and falls back, so at speed 2 the fill goes from dark to base by 0.25 s
            // and back to dark by 0.5 s.
            while (time < 1f / pulseSpeed && isPulsing)
            {
                time += Time.deltaTime;
                float t = Mathf.PingPong(time * pulseSpeed * 2f, 1f);
                healthBarFill.color = Color.Lerp(darkColor, originalFillColor, t);
                yield return null;
            }
        }
    }
    
    private void StartDamageFlash()
    {
        if (flashCoroutine != null)
        {
            StopCoroutine(flashCoroutine);
        }
        flashCoroutine = StartCoroutine(DamageFlashEffect());
    }
    
    private System.Collections.IEnumerator DamageFlashEffect()
    {
        Color originalColor = healthBarFill.color;
        healthBarFill.color = damageFlashColor;
        
        yield return new WaitForSeconds(flashDuration);
        
        healthBarFill.color = originalColor;
        flashCoroutine = null;
    }
    
    private void OnPlayerDeath()
    {
        Debug.Log("Player died - updating UI");
        // Ends the low-health pulse and restores the base colour, since a zero-health update
        // leaves a running pulse going.
        StopPulsing();
        
        // Make the UI show death state
        if (healthText != null)
        {
            healthText.text = "DEAD";
            healthText.color = Color.red;
        }
    }
    
    private void OnPlayerRevive()
    {
        Debug.Log("Player revived - updating UI");
        
        // Restore text color
        if (healthText != null)
        {
            // Only the colour is reset here; the DEAD text stays until UpdateHealthUI runs again.
            healthText.color = Color.white;
        }
    }
    
    void OnDestroy()
    {
        if (playerHealth != null)
        {
            // Unsubscribing keeps the health events from calling into this destroyed component.
            playerHealth.OnHealthChanged.RemoveListener(UpdateHealthUI);
            playerHealth.OnPlayerDeath.RemoveListener(OnPlayerDeath);
            playerHealth.OnPlayerRevive.RemoveListener(OnPlayerRevive);
        }
    }
}
