using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows a popup row (icon and text) for each item or currency picked up; each row goes away
/// after a few seconds.
/// </summary>
public class ItemPickupUIController : MonoBehaviour
{
    public static ItemPickupUIController Instance { get; private set; }

    [Header("Popup Setup")]
    public GameObject popupPrefab; // Image for the icon, with a TMP_Text child
    public Transform popupContainer;
    public float popupDuration = 3f;

    void Awake()
    {
        Instance = this;
    }

    public void ShowItemPickup(string itemName, Sprite icon)
    {
        ShowPopup($"Picked up {itemName}", icon);
    }

    public void ShowCurrencyPickup(string itemName, Sprite icon, int amount)
    {
        ShowPopup($"+{amount} coins ({itemName})", icon);
    }

    private void ShowPopup(string message, Sprite icon)
    {
        GameObject popup = Instantiate(popupPrefab, popupContainer);
        popup.GetComponent<Image>().sprite = icon;
        popup.GetComponentInChildren<TMP_Text>().text = message;
        Destroy(popup, popupDuration);
    }
}
