using UnityEngine;
using TMPro;
using UnityEngine.UI;

/// <summary>
/// Simple UI component that displays current currency and updates automatically.
/// Attach this to any UI element to show currency information.
/// </summary>
public class CurrencyUI : MonoBehaviour
{
    [Header("UI References")]
    [SerializeField] private TextMeshProUGUI currencyText;
    [SerializeField] private TextMeshProUGUI totalEarnedText;
    [SerializeField] private TextMeshProUGUI totalSpentText;
    [SerializeField] private Image currencyIcon;
    
    [Header("Display Settings")]
    [SerializeField] private string currencyPrefix = "Coins: ";
    [SerializeField] private string currencyFormat = "N0"; // Number format (e.g., "N0" = 1,234)
    [SerializeField] private bool showCurrencyIcon = true;
    
    [Header("Animation Settings")]
    [SerializeField] private bool enablePulseAnimation = true;
    [SerializeField] private float pulseScale = 1.2f;
    [SerializeField] private float pulseDuration = 0.3f;

    private Coroutine pulseCoroutine;
    private Vector3 textBaseScale = Vector3.one;
    
    private void Start()
    {
        if (currencyText != null)
        {
            // The base scale is captured once, so every pulse returns to the authored scale even
            // when one interrupts another midway.
            textBaseScale = currencyText.transform.localScale;
        }

        // Subscribe to currency events
        if (CurrencyController.Instance != null)
        {
            // OnCurrencyChanged refreshes the statistics text too: a load or reset changes them
            // without an earn or spend.
            CurrencyController.Instance.OnCurrencyChanged.AddListener(UpdateCurrencyDisplay);
            CurrencyController.Instance.OnCurrencyEarned.AddListener(OnCurrencyEarned);
            CurrencyController.Instance.OnCurrencySpent.AddListener(OnCurrencySpent);
            
            // Initial display
            UpdateCurrencyDisplay(CurrencyController.Instance.CurrentCurrency);
            UpdateStatisticsDisplay();
        }
        else
        {
            Debug.LogError("CurrencyController.Instance not found! Make sure CurrencyController is in the scene.");
        }
        
        // Setup currency icon
        if (currencyIcon != null)
        {
            currencyIcon.gameObject.SetActive(showCurrencyIcon);
        }
    }

    private void OnDestroy()
    {
        // Unsubscribe from events
        if (CurrencyController.Instance != null)
        {
            // The controller persists across scenes, so without removing these listeners it would
            // keep calling into destroyed UI.
            CurrencyController.Instance.OnCurrencyChanged.RemoveListener(UpdateCurrencyDisplay);
            CurrencyController.Instance.OnCurrencyEarned.RemoveListener(OnCurrencyEarned);
            CurrencyController.Instance.OnCurrencySpent.RemoveListener(OnCurrencySpent);
        }
    }

    /// <summary>
    /// Update the main currency display
    /// </summary>
    private void UpdateCurrencyDisplay(int newAmount)
    {
        if (currencyText != null)
        {
            currencyText.text = currencyPrefix + newAmount.ToString(currencyFormat);
        }
        UpdateStatisticsDisplay();
    }

    /// <summary>
    /// Update statistics display (total earned/spent)
    /// </summary>
    private void UpdateStatisticsDisplay()
    {
        if (CurrencyController.Instance == null) return;
        
        if (totalEarnedText != null)
        {
            totalEarnedText.text = "Total Earned: " + CurrencyController.Instance.TotalEarned.ToString(currencyFormat);
        }
        
        if (totalSpentText != null)
        {
            totalSpentText.text = "Total Spent: " + CurrencyController.Instance.TotalSpent.ToString(currencyFormat);
        }
    }

    /// <summary>
    /// Handle currency earned event
    /// </summary>
    private void OnCurrencyEarned(int amount)
    {
        if (enablePulseAnimation && currencyText != null)
        {
            if (pulseCoroutine != null)
            {
                // A pulse already running is stopped and restarted from the base scale, so rapid
                // earnings never compound the scale.
                StopCoroutine(pulseCoroutine);
            }
            pulseCoroutine = StartCoroutine(PulseAnimation());
        }
        
        // Update statistics
        UpdateStatisticsDisplay();
        
        Debug.Log($"UI: Currency earned notification - {amount}");
    }
    
    /// <summary>
    /// Handle currency spent event
    /// </summary>
    private void OnCurrencySpent(int amount)
    {
        // Update statistics
        UpdateStatisticsDisplay();
        
        Debug.Log($"UI: Currency spent notification - {amount}");
    }

    /// <summary>
    /// Pulse animation for currency display
    /// </summary>
    private System.Collections.IEnumerator PulseAnimation()
    {
        if (currencyText == null) yield break;
        
        Vector3 originalScale = textBaseScale;
        Vector3 targetScale = originalScale * pulseScale;
        
        // Scale up
        float elapsed = 0f;
        while (elapsed < pulseDuration / 2f)
        {
            elapsed += Time.deltaTime;
            // With pulseDuration 0.3, each half lasts 0.15 s; t can pass 1 on the last frame,
            // which Vector3.Lerp clamps.
            float t = elapsed / (pulseDuration / 2f);
            currencyText.transform.localScale = Vector3.Lerp(originalScale, targetScale, t);
            yield return null;
        }
        
        // Scale down
        elapsed = 0f;
        while (elapsed < pulseDuration / 2f)
        {
            elapsed += Time.deltaTime;
            float t = elapsed / (pulseDuration / 2f);
            currencyText.transform.localScale = Vector3.Lerp(targetScale, originalScale, t);
            yield return null;
        }
        
        // The final snap removes any leftover from the last frame, so the text always ends at
        // exactly the base scale.
        currencyText.transform.localScale = originalScale;
    }

    /// <summary>
    /// Manual refresh method (useful for debugging)
    /// </summary>
    public void RefreshDisplay()
    {
        if (CurrencyController.Instance != null)
        {
            UpdateCurrencyDisplay(CurrencyController.Instance.CurrentCurrency);
            UpdateStatisticsDisplay();
        }
    }
}
