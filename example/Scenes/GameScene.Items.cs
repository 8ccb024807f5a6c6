using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using static SceneKit;

public static partial class GameScene
{
    /// <summary>The item prefabs by name, in ItemDictionary order (IDs 1, 2, ...).</summary>
    public static readonly Dictionary<string, GameObject> ItemPrefabs = new Dictionary<string, GameObject>();

    /// <summary>Items: ItemDictionary and item prefabs, inventory, hotbar, pickup popup, chest, barrel, items in the world (inventory issue)</summary>
    static void BuildItems()
    {
        ItemPrefabs.Clear();
        ItemPrefab("Apple", "apple");
        ItemPrefab("Wood", "wood");
        ItemPrefab("Coin", "coin").GetComponent<Item>().isCurrencyItem = true;
        ItemPrefabs["Coin"].GetComponent<Item>().currencyValue = 10;
        var sword = ItemPrefab("IronSword", "iron_sword", weapon: true).GetComponent<WeaponItem>();
        sword.weaponName = "Iron Sword";
        ItemPrefab("LeatherHelmet", "leather_helmet");

        var dictionary = Obj("ItemDictionary").AddComponent<ItemDictionary>();
        dictionary.itemPrefabs = new List<Item>();
        foreach (var prefab in ItemPrefabs.Values) dictionary.itemPrefabs.Add(prefab.GetComponent<Item>());

        Panel("InventoryPanel", MenuCanvas.transform, -200, 0).AddComponent<InventoryController>();
        Panel("HotbarPanel", HudCanvas.transform, 0, -300).AddComponent<HotbarController>();
    }

    /// <summary>
    /// An item prefab: shown as an Image in slots and as a sprite when lying in the world, tagged
    /// "Item" with a trigger so the player picks it up.
    /// </summary>
    static GameObject ItemPrefab(string name, string sprite, bool weapon = false)
    {
        var go = GameObject.CreatePrefab(name, typeof(RectTransform));
        go.tag = "Item";
        go.AddComponent<Image>().sprite = Sprite(sprite);
        go.AddComponent<SpriteRenderer>().sprite = Sprite(sprite);
        var pickup = go.AddComponent<CircleCollider2D>();
        pickup.isTrigger = true;
        pickup.radius = 0.3f;
        var item = weapon ? go.AddComponent<WeaponItem>() : go.AddComponent<Item>();
        item.Name = name;
        item.icon = Sprite(sprite);
        go.AddComponent<BounceEffect>();
        Tmp("Quantity", go.transform, "");
        ItemPrefabs[name] = go;
        return go;
    }
}
