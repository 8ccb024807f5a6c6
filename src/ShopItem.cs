using UnityEngine;

// SKELETON: written in full by the shop issue
[System.Serializable]
public class ShopItem
{
    public string itemName;
    public string description;
    public Sprite itemIcon;
    public GameObject itemPrefab;
    public int currencyPrice;
    public bool requiresTradeItem;
    public GameObject tradeItemPrefab;
    public int tradeItemQuantity;
    public bool hasLimitedStock;
    public int currentStock;

    public bool CanPurchase() => true;
    public void PurchaseItem() { }
}
