using UnityEngine;

/// <summary>
/// One item for sale: what the player gets, its price in gold and, optionally, in trade items,
/// and an optional limited stock.
/// </summary>
[System.Serializable]
public class ShopItem
{
    [Header("Item")]
    public string itemName;
    [TextArea] public string description;
    public Sprite itemIcon;
    public GameObject itemPrefab;

    [Header("Price")]
    public int currencyPrice;
    public bool requiresTradeItem;
    public GameObject tradeItemPrefab;
    public int tradeItemQuantity = 1;

    [Header("Stock")]
    public bool hasLimitedStock;
    public int currentStock;

    // Unlimited items can always be bought; limited ones until the stock runs out.
    public bool CanPurchase() => !hasLimitedStock || currentStock > 0;

    public void PurchaseItem()
    {
        if (hasLimitedStock)
            currentStock--;
    }
}
