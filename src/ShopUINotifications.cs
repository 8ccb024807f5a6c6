/*
 * Shows one timed, colour-coded message at a time on a panel that hides itself after
 * notificationDuration seconds; a new message cancels the running timer and starts a fresh one.
 * The single Instance survives scene loads, and ShowSuccess, ShowError, ShowWarning and ShowInfo
 * each pass their type on to ShowNotification.
 */
using UnityEngine;
using TMPro;

public class ShopUINotifications : MonoBehaviour
{
    [Header("Notification UI")]
    public GameObject notificationPanel;
    public TMP_Text notificationText;
    public float notificationDuration = 3f;

    [Header("Notification Types")]
    public Color successColor = Color.green;
    public Color errorColor = Color.red;
    public Color warningColor = Color.yellow;
    public Color infoColor = Color.white;

    private Coroutine currentNotification;

    // Public instance
    public static ShopUINotifications Instance { get; private set; }

    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    void Start()
    {
        if (notificationPanel != null)
            notificationPanel.SetActive(false);
    }

    public void ShowNotification(string message, NotificationType type = NotificationType.Info)
    {
        if (notificationPanel == null || notificationText == null)
            return;

        // Stop current notification if running
        if (currentNotification != null)
            StopCoroutine(currentNotification);

        // Set message and color
        notificationText.text = message;
        // Stopping the previous coroutine first means a second message arriving 2 seconds into a 3
        // second display stays up the full 3 seconds instead of vanishing after 1.
        notificationText.color = GetColorForType(type);

        // Start notification
        currentNotification = StartCoroutine(ShowNotificationCoroutine());
    }

    private System.Collections.IEnumerator ShowNotificationCoroutine()
    {
        notificationPanel.SetActive(true);

        // WaitForSecondsRealtime ignores Time.timeScale, so the panel still hides while the shop
        // holds the game at scale 0.
        yield return new WaitForSecondsRealtime(notificationDuration);

        notificationPanel.SetActive(false);
        currentNotification = null;
    }

    private Color GetColorForType(NotificationType type)
    {
        switch (type)
        {
            case NotificationType.Success: return successColor;
            case NotificationType.Error: return errorColor;
            case NotificationType.Warning: return warningColor;
            case NotificationType.Info: return infoColor;
            // Any value outside the four known types falls back to the info colour.
            default: return infoColor;
        }
    }

    // Convenience methods for common notifications
    public void ShowSuccess(string message) => ShowNotification(message, NotificationType.Success);
    public void ShowError(string message) => ShowNotification(message, NotificationType.Error);
    public void ShowWarning(string message) => ShowNotification(message, NotificationType.Warning);
    public void ShowInfo(string message) => ShowNotification(message, NotificationType.Info);
}
