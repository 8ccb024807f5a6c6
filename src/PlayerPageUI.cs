/*
 * Fills a player page with currency totals, a level derived from currency, health, combat figures
 * and progress counts, rereading each value from scene singletons or found components on every
 * refresh. RefreshPlayerPage runs the four update groups and is called from Start, from Update
 * every refreshInterval seconds while autoRefresh is on, and from the refresh and unequip buttons.
 * Currency changes also redraw just the currency texts through a listener added in Start and
 * removed in OnDestroy. A null text, bar or slot field skips that value. Equipment slots are only
 * held here, handed out by type, checked for items or cleared together.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

/// <summary>
/// Manages the player page UI, displaying currency, stats, and equipment information
/// </summary>
public class PlayerPageUI : MonoBehaviour
{
    [Header("Currency Display")]
    [SerializeField] private TextMeshProUGUI currentCurrencyText;
    [SerializeField] private TextMeshProUGUI totalEarnedText;
    [SerializeField] private TextMeshProUGUI totalSpentText;
    [SerializeField] private Image currencyIcon;
    
    [Header("Player Stats")]
    [SerializeField] private TextMeshProUGUI playerNameText;
    [SerializeField] private TextMeshProUGUI playerLevelText;
    [SerializeField] private TextMeshProUGUI healthText;
    [SerializeField] private Slider healthBar;
    
    [Header("Equipment Slots")]
    [SerializeField] private EquipmentSlot weaponSlot;
    [SerializeField] private EquipmentSlot helmetSlot;
    [SerializeField] private EquipmentSlot armorSlot;
    [SerializeField] private EquipmentSlot bootsSlot;
    [SerializeField] private EquipmentSlot accessorySlot;
    
    [Header("Combat Stats Display")]
    [SerializeField] private TextMeshProUGUI attackDamageText;
    [SerializeField] private TextMeshProUGUI attackRangeText;
    [SerializeField] private TextMeshProUGUI attackSpeedText;
    
    [Header("Game Progress")]
    [SerializeField] private TextMeshProUGUI questsCompletedText;
    [SerializeField] private TextMeshProUGUI areasDiscoveredText;
    [SerializeField] private TextMeshProUGUI enemiesDefeatedText;
    [SerializeField] private TextMeshProUGUI itemsCollectedText;
    
    [Header("UI Settings")]
    [SerializeField] private string currencyFormat = "N0";
    [SerializeField] private bool autoRefresh = true;
    [SerializeField] private float refreshInterval = 1f;
    
    /// <summary>
    /// Time.time of the last timed refresh; it starts at zero and Start does not set it, so the
    /// first timed refresh comes once the game clock passes refreshInterval.
    /// </summary>
    private float lastRefreshTime;
    /// <summary>
    /// Looked up once in Start; if none exists then, the combat texts are never written by this
    /// page.
    /// </summary>
    private PlayerAttack playerAttack;
    
    void Start()
    {
        // Find references
        playerAttack = FindObjectOfType<PlayerAttack>();
        
        // Initial refresh
        RefreshPlayerPage();
        
        // Subscribe to currency events
        if (CurrencyController.Instance != null)
        {
            // Only the currency texts are redrawn on this event, not the level that depends on
            // TotalEarned; the level catches up on the next full refresh.
            CurrencyController.Instance.OnCurrencyChanged.AddListener(OnCurrencyChanged);
        }
        
        // Subscribe to equipment slot changes
        SubscribeToEquipmentChanges();
    }
    
    void Update()
    {
        // Auto-refresh UI at specified interval
        if (autoRefresh && Time.time - lastRefreshTime > refreshInterval)
        {
            // The comparison is strict, so with the default interval of 1 second a refresh happens
            // on the first frame after more than one second has passed since the last one.
            RefreshPlayerPage();
            lastRefreshTime = Time.time;
        }
    }
    
    void OnDestroy()
    {
        // Unsubscribe from events
        if (CurrencyController.Instance != null)
        {
            // Removal only runs if the singleton still exists when this page is destroyed.
            CurrencyController.Instance.OnCurrencyChanged.RemoveListener(OnCurrencyChanged);
        }
    }
    
    void SubscribeToEquipmentChanges()
    {
    }
    
    private void OnCurrencyChanged(int newAmount)
    {
        // The amount argument is not used; UpdateCurrencyDisplay rereads all three values from the
        // controller.
        UpdateCurrencyDisplay();
    }
    
    /// <summary>
    /// Refresh all player page information
    /// </summary>
    public void RefreshPlayerPage()
    {
        // Each group reads its own sources, so one that finds nothing leaves the others untouched.
        UpdateCurrencyDisplay();
        UpdatePlayerStats();
        UpdateCombatStats();
        UpdateGameProgress();
    }
    
    private void UpdateCurrencyDisplay()
    {
        // Without the currency singleton all three currency texts keep whatever they last showed.
        if (CurrencyController.Instance == null) return;
        
        // Current currency
        if (currentCurrencyText != null)
        {
            currentCurrencyText.text = CurrencyController.Instance.CurrentCurrency.ToString(currencyFormat);
        }
        
        // Total earned
        if (totalEarnedText != null)
        {
            totalEarnedText.text = CurrencyController.Instance.TotalEarned.ToString(currencyFormat);
        }
        
        // Total spent
        if (totalSpentText != null)
        {
            totalSpentText.text = CurrencyController.Instance.TotalSpent.ToString(currencyFormat);
        }
    }
    
    private void UpdatePlayerStats()
    {
        // Player name
        if (playerNameText != null)
        {
            // The name is a fixed string, not read from any save or profile.
            playerNameText.text = "Player";
        }
        
        // Player level (calculated from total currency earned)
        if (playerLevelText != null)
        {
            // The level is computed and written to PlayerPrefs only when playerLevelText is
            // assigned, so without that field the stored level is not updated here.
            int level = CalculatePlayerLevel();
            PlayerPrefs.SetInt("PlayerLevel", level); // read by level-locked doors
            playerLevelText.text = level.ToString();
        }
        
        // Health display
        UpdateHealthDisplay();
    }
    
    private void UpdateCombatStats()
    {
        if (playerAttack == null) return;
        
        // Attack damage
        if (attackDamageText != null)
        {
            float damage = playerAttack.GetCurrentAttackDamage();
            WeaponItem weapon = playerAttack.GetEquippedWeapon();
            if (weapon != null)
            {
                // Shown as a total followed by its parts, e.g. 25 (10 + 15); F0 rounds each figure
                // separately, so the shown parts may not add up exactly to the shown total.
                attackDamageText.text = $"{damage:F0} ({playerAttack.baseDamage:F0} + {weapon.GetWeaponDamage():F0})";
            }
            else
            {
                attackDamageText.text = $"{damage:F0}";
            }
        }
        
        // Attack range
        if (attackRangeText != null)
        {
            WeaponItem weapon = playerAttack.GetEquippedWeapon();
            if (weapon != null)
            {
                // Shown as a multiplier with one decimal, e.g. a modifier of 1.5 shows x1.5.
                attackRangeText.text = $"x{weapon.GetRangeModifier():F1}";
            }
            else
            {
                attackRangeText.text = "x1.0";
            }
        }
        
        // Attack speed
        if (attackSpeedText != null)
        {
            WeaponItem weapon = playerAttack.GetEquippedWeapon();
            if (weapon != null)
            {
                // The modifier is inverted for display: 0.5 shows as x2.0 and 2 shows as x0.5.
                float speedMultiplier = 1f / weapon.GetAttackSpeedModifier();
                attackSpeedText.text = $"x{speedMultiplier:F1}";
            }
            else
            {
                attackSpeedText.text = "x1.0";
            }
        }
    }
    
    private void UpdateHealthDisplay()
    {
        // Searched for on every call, so once per refreshInterval with autoRefresh on; with no
        // PlayerHealth in the scene both health fields keep their old values.
        PlayerHealth playerHealth = FindObjectOfType<PlayerHealth>();
        if (playerHealth != null)
        {
            float currentHealth = playerHealth.GetCurrentHealth();
            float maxHealth = playerHealth.GetMaxHealth();
            
            if (healthText != null)
            {
                healthText.text = $"{currentHealth:F0} / {maxHealth:F0}";
            }
            
            if (healthBar != null)
            {
                // A fraction of max health, e.g. 40 of 100 gives 0.4, so the bar fills fully only
                // with the slider's default 0 to 1 range.
                healthBar.value = currentHealth / maxHealth;
            }
        }
    }
    
    private void UpdateGameProgress()
    {
        // Quests completed
        if (questsCompletedText != null)
        {
            int questsCompleted = GetCompletedQuestCount();
            questsCompletedText.text = questsCompleted.ToString();
        }
        
        // Areas discovered
        if (areasDiscoveredText != null)
        {
            int areasDiscovered = GetDiscoveredAreaCount();
            areasDiscoveredText.text = areasDiscovered.ToString();
        }
        
        // Enemies defeated
        if (enemiesDefeatedText != null)
        {
            int enemiesDefeated = GetEnemiesDefeatedCount();
            enemiesDefeatedText.text = enemiesDefeated.ToString();
        }
        
        // Items collected
        if (itemsCollectedText != null)
        {
            int itemsCollected = GetItemsCollectedCount();
            itemsCollectedText.text = itemsCollected.ToString();
        }
    }
    
    private int CalculatePlayerLevel()
    {
        if (CurrencyController.Instance == null) return 1;
        
        // Simple level calculation based on total currency earned
        int totalEarned = CurrencyController.Instance.TotalEarned;
        // Integer division gives one level per full 1000 earned: 999 gives 1, 1000 gives 2, 2500
        // gives 3; Max keeps the result at least 1.
        return Mathf.Max(1, (totalEarned / 1000) + 1);
    }
    
    private int GetCompletedQuestCount()
    {
        // Count completed active quests plus handed-in quests
        try
        {
            if (QuestController.Instance != null)
            {
                int completed = 0;
                // Counts only completed entries among activateQuests, then adds every handed-in
                // ID; a null handinQuestIDs adds 0.
                foreach (var quest in QuestController.Instance.activateQuests)
                {
                    if (quest.IsCompleted)
                        completed++;
                }
                
                return completed + (QuestController.Instance.handinQuestIDs?.Count ?? 0);
            }
        }
        catch (System.Exception e)
        {
            // Any exception while reading quests is logged and the count falls back to 0.
            Debug.LogError("Error getting completed quest count: " + e.Message);
        }
        
        return 0;
    }
    
    private int GetDiscoveredAreaCount()
    {
        try
        {
            if (MapController_Dynamic.Instance != null)
            {
                // A null list here throws inside the try, which is logged and gives 0.
                return MapController_Dynamic.Instance.GetDiscoveredAreas().Count;
            }
        }
        catch (System.Exception e)
        {
            Debug.LogError("Error getting discovered area count: " + e.Message);
        }
        
        return 0;
    }
    
    private int GetEnemiesDefeatedCount()
    {
        return 0;
    }
    
    private int GetItemsCollectedCount()
    {
        try
        {
            if (InventoryController.Instance != null)
            {
                var items = InventoryController.Instance.GetInventoryItems();
                // The shown figure is the size of the list GetInventoryItems returns; a null list
                // gives 0.
                return items?.Count ?? 0;
            }
        }
        catch (System.Exception e)
        {
            Debug.LogError("Error getting items collected count: " + e.Message);
        }
        
        return 0;
    }
    
    /// <summary>
    /// Get weapon slot for weapon effects
    /// </summary>
    public EquipmentSlot GetWeaponSlot()
    {
        // Returns the inspector-assigned slot, which may be null.
        return weaponSlot;
    }
    
    /// <summary>
    /// Refresh combat stats when equipment changes
    /// </summary>
    public void RefreshCombatStats()
    {
        // Updates only the combat texts, for callers that change equipment and need no full
        // refresh.
        UpdateCombatStats();
    }
    
    /// <summary>
    /// Check if player has equipment in specific slot
    /// </summary>
    public bool HasEquippedItem(EquipmentSlot.EquipmentType slotType)
    {
        EquipmentSlot slot = GetEquipmentSlot(slotType);
        // False when the type has no assigned slot or the slot holds no item.
        return slot != null && slot.currentItem != null;
    }
    
    /// <summary>
    /// Get equipment slot by type
    /// </summary>
    public EquipmentSlot GetEquipmentSlot(EquipmentSlot.EquipmentType slotType)
    {
        switch (slotType)
        {
            case EquipmentSlot.EquipmentType.Weapon: return weaponSlot;
            case EquipmentSlot.EquipmentType.Helmet: return helmetSlot;
            case EquipmentSlot.EquipmentType.Armor: return armorSlot;
            case EquipmentSlot.EquipmentType.Boots: return bootsSlot;
            case EquipmentSlot.EquipmentType.Accessory: return accessorySlot;
            // Any type outside the five handled cases maps to null, which HasEquippedItem reports
            // as not equipped.
            default: return null;
        }
    }
    
    /// <summary>
    /// Manual refresh button handler
    /// </summary>
    public void OnRefreshButtonPressed()
    {
        RefreshPlayerPage();
    }
    
    /// <summary>
    /// Test methods for currency (can be called from UI buttons)
    /// </summary>
    public void OnTestAddCurrency()
    {
        if (CurrencyController.Instance != null)
        {
            // Fixed test amounts: this button earns 100 and the spend button below spends 50.
            CurrencyController.Instance.EarnCurrency(100);
        }
    }
    
    public void OnTestSpendCurrency()
    {
        if (CurrencyController.Instance != null)
        {
            CurrencyController.Instance.SpendCurrency(50);
        }
    }
    
    /// <summary>
    /// Emergency unequip all functionality - call this method from a UI button
    /// </summary>
    public void OnUnequipAllPressed()
    {
        Debug.Log("Unequipping all items...");
        
        // Unequip all equipment slots
        if (weaponSlot != null && weaponSlot.currentItem != null)
        {
            // Each slot is unequipped only when assigned and holding an item, so empty or missing
            // slots are skipped before the page refresh.
            weaponSlot.UnequipItem();
        }
        
        if (helmetSlot != null && helmetSlot.currentItem != null)
        {
            helmetSlot.UnequipItem();
        }
        
        if (armorSlot != null && armorSlot.currentItem != null)
        {
            armorSlot.UnequipItem();
        }
        
        if (bootsSlot != null && bootsSlot.currentItem != null)
        {
            bootsSlot.UnequipItem();
        }
        
        if (accessorySlot != null && accessorySlot.currentItem != null)
        {
            accessorySlot.UnequipItem();
        }
        
        // Refresh the UI to show changes
        RefreshPlayerPage();
        
        Debug.Log("All items unequipped successfully");
    }
}
