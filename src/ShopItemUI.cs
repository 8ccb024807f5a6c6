using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// One row of the shop list: shows a ShopItem and selects it in the ShopUIController when its
/// button is clicked.
/// </summary>
public class ShopItemUI : MonoBehaviour
{
    [Header("Row UI")]
    [SerializeField] private Image itemIcon;
    [SerializeField] private TMP_Text itemNameText;
    [SerializeField] private TMP_Text priceText;
    [SerializeField] private TMP_Text stockText;
    [SerializeField] private Button selectButton;

    private ShopItem shopItem;

    public void SetupShopItem(ShopItem item, ShopUIController controller)
    {
        shopItem = item;

        if (selectButton != null)
            selectButton.onClick.AddListener(() => controller.SelectShopItem(shopItem));

        RefreshDisplay();
    }

    /// <summary>
    /// Shows the item again; called after every purchase, so the stock and "SOLD OUT" follow it.
    /// </summary>
    public void RefreshDisplay()
    {
        if (shopItem == null)
            return;

        if (itemIcon != null)
            itemIcon.sprite = shopItem.itemIcon;

        if (itemNameText != null)
            itemNameText.text = shopItem.itemName;

        if (priceText != null)
            priceText.text = $"{shopItem.currencyPrice} Gold";

        // Unlimited items show no stock line.
        if (stockText != null)
        {
            if (!shopItem.CanPurchase())
                stockText.text = "SOLD OUT";
            else
                stockText.text = shopItem.hasLimitedStock ? $"Stock: {shopItem.currentStock}" : "";
        }
    }
}
