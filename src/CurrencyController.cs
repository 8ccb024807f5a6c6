using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Manages the player's currency/coins/gold.
/// Provides methods to earn, spend, and track currency.
/// Provides save data for the save system.
/// </summary>
public class CurrencyController : MonoBehaviour
{
    [Header("Currency Settings")]
    [SerializeField] private int startingCurrency = 0;
    [SerializeField] private int maxCurrency = 999999;
    
    [Header("Events")]
    public UnityEvent<int> OnCurrencyChanged;
    public UnityEvent<int> OnCurrencyEarned;
    public UnityEvent<int> OnCurrencySpent;
    public UnityEvent OnInsufficientFunds;
    
    // Current currency amount
    private int currentCurrency;
    
    // Track total earned/spent for statistics
    private int totalEarned = 0;
    private int totalSpent = 0;
    
    // Initialization state
    private bool isInitialized = false;

    // Singleton-like access for easy integration
    public static CurrencyController Instance { get; private set; }
    
    // Public properties
    public int CurrentCurrency => currentCurrency;
    public int TotalEarned => totalEarned;
    public int TotalSpent => totalSpent;
    public bool IsInitialized => isInitialized;

    private void Awake()
    {

        // The first instance wins and persists; later copies, such as the one in a reloaded scene,
        // destroy themselves, so their inspector values are ignored.
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
            Initialize();
        }
        else
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Initialize the currency system
    /// </summary>
    private void Initialize()
    {
        currentCurrency = startingCurrency;
        totalEarned = 0;
        totalSpent = 0;
        isInitialized = true;
        
        // Register with SaveController if it exists
        RegisterWithSaveController();
        
        Debug.Log($"CurrencyController initialized");
    }

    /// <summary>
    /// Register this CurrencyController with the SaveController
    /// </summary>
    private void RegisterWithSaveController()
    {
        // A SaveController is only looked up and logged here; saving still depends on it calling
        // GetCurrencySaveData and LoadCurrencyData.
        SaveController saveController = FindObjectOfType<SaveController>();
        if (saveController != null)
        {
            Debug.Log("CurrencyController registered with SaveController");
        }
    }



    /// <summary>
    /// Add currency to the player's wallet
    /// </summary>
    /// <param name="amount">Amount to earn (must be positive)</param>
    /// <returns>True if currency was added successfully</returns>
    public bool EarnCurrency(int amount)
    {
        // Zero or negative amounts are refused, so spending can never go through EarnCurrency and
        // statistics only grow.
        if (amount <= 0)
        {
            Debug.LogWarning("Cannot earn negative or zero currency");
            return false;
        }
        
        // Overflowing earnings are rejected whole, not clamped: at 999990 of 999999, earning 20
        // fails and adds nothing.
        if (currentCurrency + amount > maxCurrency)
        {
            Debug.LogWarning($"Cannot earn {amount} currency - would exceed maximum ({maxCurrency})");
            return false;
        }
        
        currentCurrency += amount;
        totalEarned += amount;
        
        // Notify listeners
        OnCurrencyChanged?.Invoke(currentCurrency);
        OnCurrencyEarned?.Invoke(amount);
        
        Debug.Log($"Earned {amount} currency. Total: {currentCurrency}");
        return true;
    }

    /// <summary>
    /// Spend currency from the player's wallet
    /// </summary>
    /// <param name="amount">Amount to spend (must be positive)</param>
    /// <returns>True if currency was spent successfully, false if insufficient funds</returns>
    public bool SpendCurrency(int amount)
    {
        if (amount <= 0)
        {
            Debug.LogWarning("Cannot spend negative or zero currency");
            return false;
        }
        
        // Insufficient funds leave every value untouched and raise only OnInsufficientFunds, never
        // OnCurrencySpent.
        if (currentCurrency < amount)
        {
            Debug.LogWarning($"Insufficient funds. Have: {currentCurrency}, Need: {amount}");
            OnInsufficientFunds?.Invoke();
            return false;
        }
        
        currentCurrency -= amount;
        totalSpent += amount;
        
        // Notify listeners
        OnCurrencyChanged?.Invoke(currentCurrency);
        OnCurrencySpent?.Invoke(amount);
        
        Debug.Log($"Spent {amount} currency. Remaining: {currentCurrency}");
        return true;
    }

    /// <summary>
    /// Check if player can afford a purchase
    /// </summary>
    /// <param name="amount">Amount to check</param>
    /// <returns>True if player has enough currency</returns>
    public bool CanAfford(int amount)
    {
        // Unlike SpendCurrency, there is no positivity check; zero or a negative amount always
        // reports affordable.
        return currentCurrency >= amount;
    }

    /// <summary>
    /// Set currency to a specific amount (for debugging or special events)
    /// </summary>
    /// <param name="amount">New currency amount</param>
    public void SetCurrency(int amount)
    {
        // SetCurrency leaves totalEarned and totalSpent unchanged, so the statistics can disagree
        // with the balance afterwards.
        currentCurrency = Mathf.Clamp(amount, 0, maxCurrency);
        OnCurrencyChanged?.Invoke(currentCurrency);
        
        Debug.Log($"Currency set to: {currentCurrency}");
    }

    /// <summary>
    /// Reset currency to starting amount and clear statistics
    /// </summary>
    public void ResetCurrency()
    {
        currentCurrency = startingCurrency;
        totalEarned = 0;
        totalSpent = 0;
        OnCurrencyChanged?.Invoke(currentCurrency);
        
        Debug.Log("Currency reset to starting amount");
    }


    /// <summary>
    /// Get save data for this CurrencyController (used by SaveController)
    /// </summary>
    public CurrencySaveData GetCurrencySaveData()
    {
        return new CurrencySaveData
        {
            currentCurrency = currentCurrency,
            totalEarned = totalEarned,
            totalSpent = totalSpent
        };
    }

    /// <summary>
    /// Load currency data from save (used by SaveController)
    /// </summary>
    public void LoadCurrencyData(CurrencySaveData saveData)
    {
        if (saveData != null)
        {
            // Only the current balance is clamped on load; the totals are taken as stored.
            currentCurrency = saveData.currentCurrency;
            totalEarned = saveData.totalEarned;
            totalSpent = saveData.totalSpent;
            
            // Ensure current currency doesn't exceed max
            currentCurrency = Mathf.Clamp(currentCurrency, 0, maxCurrency);
            
            // Notify listeners of the loaded currency
            OnCurrencyChanged?.Invoke(currentCurrency);
            
            Debug.Log($"Currency data loaded - Current: {currentCurrency}, Earned: {totalEarned}, Spent: {totalSpent}");
        }
        else
        {
            Debug.LogWarning("Currency save data is null, using default values");
            // A null save resets to the starting amount and clears statistics instead of keeping
            // the current values.
            ResetCurrency();
        }
    }


    // Debug methods
    [ContextMenu("Add 100 Currency")]
    public void DebugAdd100()
    {
        EarnCurrency(100);
    }

    [ContextMenu("Spend 50 Currency")]
    public void DebugSpend50()
    {
        SpendCurrency(50);
    }

    [ContextMenu("Show Currency Info")]
    public void DebugShowInfo()
    {
        Debug.Log($"=== CURRENCY INFO ===");
        Debug.Log($"Current: {currentCurrency}");
        Debug.Log($"Total Earned: {totalEarned}");
        Debug.Log($"Total Spent: {totalSpent}");
        Debug.Log($"Max Currency: {maxCurrency}");
        Debug.Log($"Initialized: {isInitialized}");
        Debug.Log($"====================");
    }
}
