using UnityEngine;

public class ItemPickupUIController : MonoBehaviour
{
    public static ItemPickupUIController Instance { get; private set; }

    // SKELETON: written in full by the inventory issue
    public void ShowItemPickup(string itemName, Sprite icon) { }
    public void ShowCurrencyPickup(string itemName, Sprite icon, int amount) { }

    void Awake() { Instance = this; }
}
