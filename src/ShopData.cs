using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A shopkeeper's stock and greeting, opened by ShopUIController.OpenShop. The asset's items are
/// changed in place, so stock bought stays bought while the game runs.
/// </summary>
[CreateAssetMenu(menuName = "Shop/Shop Data")]
public class ShopData : ScriptableObject
{
    [Header("Shopkeeper")]
    public Sprite shopkeeperPortrait;
    public string shopkeeperName;
    [TextArea] public string welcomeMessage;

    [Header("Items")]
    public List<ShopItem> shopItems = new List<ShopItem>();
}
