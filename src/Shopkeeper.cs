using UnityEngine;

/// <summary>
/// A shopkeeper the player talks to through InteractionDetector; interacting opens its shop and
/// says so in a notification.
/// </summary>
public class Shopkeeper : MonoBehaviour, IInteractable
{
    public ShopData shopData;

    public bool CanInteract() => true;

    public void Interact()
    {
        if (ShopUIController.Instance != null)
            ShopUIController.Instance.OpenShop(shopData);

        if (ShopUINotifications.Instance != null)
            ShopUINotifications.Instance.ShowInfo($"Trading with {shopData.shopkeeperName}");
    }
}
