/*
 * Shows health as a grid of heart images built from a prefab, one heart per healthPerHeart points
 * of maximum health. Start subscribes to the health component's events, builds the hearts and
 * pushes the current values. Each change rebuilds the grid if the heart count changed, then sets
 * every heart's sprite and colour from the slice of health it covers. A drop in health shakes the
 * container, and health at or below a quarter of maximum starts a beat loop that scales non-empty
 * hearts. heartObjects and heartImages are filled together and read by index as pairs.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class HeartHealthUI : MonoBehaviour
{
    [Header("Heart Settings")]
    public GameObject heartPrefab;
    public Transform heartContainer;
    public float heartSpacing = 50f;
    /// <summary>
    /// Kept as a float. PositionHeart divides by it as a float for the row and casts it to int for
    /// the column.
    /// </summary>
    public float heartsPerRow = 5f;
    public float rowSpacing = 60f;
    
    [Header("Heart States")]
    public Sprite fullHeartSprite;
    public Sprite threeQuarterHeartSprite;
    public Sprite halfHeartSprite;
    public Sprite quarterHeartSprite;
    public Sprite emptyHeartSprite;
    
    [Header("Heart Colors")]
    public Color fullHeartColor = Color.red;
    public Color damagedHeartColor = new Color(0.8f, 0.3f, 0.3f, 1f);
    public Color emptyHeartColor = new Color(0.3f, 0.3f, 0.3f, 1f);
    
    [Header("Animation Settings")]
    public bool enableHeartBeat = true;
    public float heartBeatSpeed = 1.5f;
    public float heartBeatScale = 1.1f;
    public bool enableDamageShake = true;
    public float shakeIntensity = 10f;
    public float shakeDuration = 0.3f;
    
    [Header("Health Per Heart")]
    public float healthPerHeart = 20f; // Each heart represents 20 HP
    
    private PlayerHealth playerHealth;
    private List<GameObject> heartObjects = new List<GameObject>();
    private List<Image> heartImages = new List<Image>();
    /// <summary>
    /// Health from the previous update, compared to spot damage. It starts at 0, so the first
    /// update from Start never shakes.
    /// </summary>
    private float currentDisplayedHealth;
    /// <summary>
    /// Heart count derived from maximum health at the last rebuild, used to detect when a rebuild
    /// is needed.
    /// </summary>
    private int totalHearts;
    private Coroutine heartBeatCoroutine;
    /// <summary>
    /// Rest position that the shake offsets from and returns to, captured once in Start.
    /// </summary>
    private Vector3 originalContainerPosition;
    
    void Start()
    {
        // Find the player health component
        playerHealth = FindObjectOfType<PlayerHealth>();
        
        if (playerHealth == null)
        {
            Debug.LogError("PlayerHealth component not found!");
            return;
        }
        
        // Store original position for shake effect
        if (heartContainer != null)
        {
            originalContainerPosition = heartContainer.localPosition;
        }
        
        // Subscribe to health changes
        playerHealth.OnHealthChanged.AddListener(UpdateHeartDisplay);
        playerHealth.OnPlayerDeath.AddListener(OnPlayerDeath);
        playerHealth.OnPlayerRevive.AddListener(OnPlayerRevive);
        
        // Initialize hearts
        InitializeHearts();
        UpdateHeartDisplay(playerHealth.GetCurrentHealth(), playerHealth.GetMaxHealth());
    }
    
    private void InitializeHearts()
    {
        // Clear existing hearts
        ClearHearts();
        
        // Calculate number of hearts needed
        totalHearts = Mathf.CeilToInt(playerHealth.GetMaxHealth() / healthPerHeart);
        
        // Create heart objects
        for (int i = 0; i < totalHearts; i++)
        {
            CreateHeart(i);
        }
        
        Debug.Log($"Created {totalHearts} hearts for {playerHealth.GetMaxHealth()} max health");
    }
    
    private void CreateHeart(int index)
    {
        if (heartPrefab == null || heartContainer == null)
        {
            Debug.LogError("Heart prefab or container not assigned!");
            return;
        }
        
        // Instantiate heart
        GameObject heartObj = Instantiate(heartPrefab, heartContainer);
        Image heartImage = heartObj.GetComponent<Image>();
        
        // On this path nothing is added to either list, so the two lists stay the same length and
        // index-aligned.
        if (heartImage == null)
        {
            Debug.LogError("Heart prefab must have an Image component!");
            return;
        }
        
        // Position the heart
        PositionHeart(heartObj, index);
        
        // Set initial state
        heartImage.sprite = fullHeartSprite;
        heartImage.color = fullHeartColor;
        
        // Store references
        heartObjects.Add(heartObj);
        heartImages.Add(heartImage);
    }
    
    private void PositionHeart(GameObject heart, int index)
    {
        RectTransform rt = heart.GetComponent<RectTransform>();
        
        // Calculate row and column
        int row = Mathf.FloorToInt(index / heartsPerRow);
        int col = index % (int)heartsPerRow;
        
        // Set position
        float xPos = col * heartSpacing;
        float yPos = -row * rowSpacing;
        rt.anchoredPosition = new Vector2(xPos, yPos);
    }
    
    public void UpdateHeartDisplay(float currentHealth, float maxHealth)
    {
        // Check if we need to add/remove hearts due to max health change
        if (Mathf.CeilToInt(maxHealth / healthPerHeart) != totalHearts)
        {
            InitializeHearts();
        }
        
        // Update each heart
        for (int i = 0; i < heartImages.Count; i++)
        {
            // Each heart works out its own slice of health from its index, so the loop needs no
            // running total.
            UpdateSingleHeart(i, currentHealth);
        }
        
        // Handle damage shake
        if (currentHealth < currentDisplayedHealth && enableDamageShake)
        {
            // The coroutine is not stored, so a second hit during a shake starts a second one.
            // Each shake ends by putting the container back at its rest position.
            StartCoroutine(ShakeHearts());
        }
        
        // Handle heart beat for low health
        if (enableHeartBeat)
        {
            // With 100 maximum, the beat starts at 25 or below and above zero. The null check
            // keeps it from starting twice.
            if (currentHealth <= maxHealth * 0.25f && currentHealth > 0)
            {
                if (heartBeatCoroutine == null)
                {
                    heartBeatCoroutine = StartCoroutine(HeartBeatEffect());
                }
            }
            else if (heartBeatCoroutine != null)
            {
                // Leaving the band, including reaching zero, stops the beat and sets every heart
                // back to unit scale.
                StopCoroutine(heartBeatCoroutine);
                heartBeatCoroutine = null;
                ResetHeartScales();
            }
        }
        
        // Stored last so the next update compares against this one.
        currentDisplayedHealth = currentHealth;
    }
    
    private void UpdateSingleHeart(int heartIndex, float currentHealth)
    {
        if (heartIndex >= heartImages.Count) return;
        
        Image heartImage = heartImages[heartIndex];
        // Heart i covers health above i times healthPerHeart up to (i+1) times healthPerHeart.
        // With 20 per heart and 47 health, hearts 0 and 1 are full, heart 2 is partial and heart 3
        // is empty.
        float heartStartHealth = heartIndex * healthPerHeart;
        float heartEndHealth = (heartIndex + 1) * healthPerHeart;
        
        // Determine heart state
        if (currentHealth <= heartStartHealth)
        {
            // Empty heart
            heartImage.sprite = emptyHeartSprite;
            heartImage.color = emptyHeartColor;
        }
        else if (currentHealth >= heartEndHealth)
        {
            // Full heart
            heartImage.sprite = fullHeartSprite;
            heartImage.color = fullHeartColor;
        }
        else
        {
            // Partial heart - calculate percentage (should only be one at a time)
            float heartFillPercentage = (currentHealth - heartStartHealth) / healthPerHeart;
            
            if (heartFillPercentage > 0.75f)
            {
                // Each partial sprite falls back to the full sprite when unassigned. The colour
                // still differs for the two lower levels.
                heartImage.sprite = threeQuarterHeartSprite ?? fullHeartSprite;
                heartImage.color = fullHeartColor;
            }
            else if (heartFillPercentage > 0.5f)
            {
                heartImage.sprite = halfHeartSprite ?? fullHeartSprite;
                heartImage.color = Color.Lerp(damagedHeartColor, fullHeartColor, 0.7f);
            }
            else if (heartFillPercentage > 0.25f)
            {
                heartImage.sprite = quarterHeartSprite ?? fullHeartSprite;
                heartImage.color = damagedHeartColor;
            }
            else
            {
                // A quarter or less left is shown as empty
                heartImage.sprite = emptyHeartSprite;
                heartImage.color = emptyHeartColor;
            }
        }
    }
    
    private System.Collections.IEnumerator ShakeHearts()
    {
        float elapsed = 0f;
        
        while (elapsed < shakeDuration)
        {
            // Offsets are drawn fresh each frame around the rest position rather than accumulated,
            // so the container does not drift.
            float x = Random.Range(-shakeIntensity, shakeIntensity);
            float y = Random.Range(-shakeIntensity, shakeIntensity);
            
            heartContainer.localPosition = originalContainerPosition + new Vector3(x, y, 0);
            
            elapsed += Time.deltaTime;
            yield return null;
        }
        
        // Reset position
        heartContainer.localPosition = originalContainerPosition;
    }
    
    private System.Collections.IEnumerator HeartBeatEffect()
    {
        while (true)
        {
            // Scale up
            for (int i = 0; i < heartObjects.Count; i++)
            {
                // Empty hearts are told apart by their colour, so they stay still during the beat.
                if (heartImages[i].color != emptyHeartColor)
                {
                    // Each scale step runs as its own coroutine, so stopping the beat loop does
                    // not stop steps already running.
                    StartCoroutine(ScaleHeart(heartObjects[i], heartBeatScale, heartBeatSpeed / 0.6f));
                }
            }
            
            // Up and down phases split the cycle 60/40, and each scale step is sped up to last its
            // phase. At speed 1.5 they last 0.4 s and about 0.27 s.
            yield return new WaitForSeconds(0.6f / heartBeatSpeed);
            
            // Scale back down
            for (int i = 0; i < heartObjects.Count; i++)
            {
                if (heartImages[i].color != emptyHeartColor)
                {
                    StartCoroutine(ScaleHeart(heartObjects[i], 1f, heartBeatSpeed / 0.4f));
                }
            }
            
            yield return new WaitForSeconds(0.4f / heartBeatSpeed);
        }
    }
    
    private System.Collections.IEnumerator ScaleHeart(GameObject heart, float targetScale, float speed)
    {
        Vector3 startScale = heart.transform.localScale;
        Vector3 endScale = Vector3.one * targetScale;
        float elapsed = 0f;
        
        while (elapsed < 1f / speed)
        {
            elapsed += Time.deltaTime;
            // On the last frame t passes 1. Lerp clamps it, and the assignment after the loop
            // snaps to the exact end scale.
            float t = elapsed * speed;
            heart.transform.localScale = Vector3.Lerp(startScale, endScale, t);
            yield return null;
            // A stopped beat has reset the scales; the step ends there too
            if (heartBeatCoroutine == null) yield break;
        }
        
        heart.transform.localScale = endScale;
    }
    
    private void ResetHeartScales()
    {
        foreach (GameObject heart in heartObjects)
        {
            heart.transform.localScale = Vector3.one;
        }
    }
    
    private void OnPlayerDeath()
    {
        // Stop heart beat
        if (heartBeatCoroutine != null)
        {
            StopCoroutine(heartBeatCoroutine);
            heartBeatCoroutine = null;
        }
        
        // All hearts go dark
        foreach (Image heartImage in heartImages)
        {
            // Overrides the per-heart states with all-empty until the next health update redraws
            // them.
            heartImage.sprite = emptyHeartSprite;
            heartImage.color = emptyHeartColor;
        }
        
        // Clears any scale left by beat steps that were part-way through when the loop stopped.
        ResetHeartScales();
    }
    
    private void OnPlayerRevive()
    {
        // Hearts will update based on current health in UpdateHeartDisplay
        Debug.Log("Player revived - hearts will update");
    }
    
    private void ClearHearts()
    {
        foreach (var heart in heartObjects)
        {
            if (heart != null)
            {
                // DestroyImmediate removes the hearts at once rather than at the end of the frame,
                // so the old ones are gone before replacements are created in the same call.
                DestroyImmediate(heart);
            }
        }
        heartObjects.Clear();
        heartImages.Clear();
    }
    
    void OnDestroy()
    {
        if (playerHealth != null)
        {
            // Unsubscribing keeps the health events from calling into this destroyed component.
            playerHealth.OnHealthChanged.RemoveListener(UpdateHeartDisplay);
            playerHealth.OnPlayerDeath.RemoveListener(OnPlayerDeath);
            playerHealth.OnPlayerRevive.RemoveListener(OnPlayerRevive);
        }
    }
    
    // Method to change health per heart (e.g., for different difficulty)
    public void SetHealthPerHeart(float newHealthPerHeart)
    {
        healthPerHeart = newHealthPerHeart;
        // Rebuilds even when the count is unchanged, so the update after it finds the count
        // matching and does not rebuild again. Changing from 20 to 10 per heart at 100 maximum
        // goes from 5 to 10 hearts.
        InitializeHearts();
        UpdateHeartDisplay(playerHealth.GetCurrentHealth(), playerHealth.GetMaxHealth());
    }
    
    // Method to get current heart count
    public int GetTotalHearts()
    {
        return totalHearts;
    }
}
