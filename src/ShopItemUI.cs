using UnityEngine;

public class ShopItemUI : MonoBehaviour
{
    // SKELETON: written in full by the shop issue
    public void SetupShopItem(ShopItem item, ShopUIController controller) { }
    public void RefreshDisplay() { }
}
