using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using static SceneKit;

public static partial class GameScene
{
    /// <summary>The item prefabs by name, in ItemDictionary order (IDs 1, 2, ...).</summary>
    public static readonly Dictionary<string, GameObject> ItemPrefabs = new Dictionary<string, GameObject>();

    /// <summary>Items: ItemDictionary and item prefabs, inventory, hotbar, pickup popup, chest, barrel, items in the world</summary>
    static void BuildItems()
    {
        ItemPrefabs.Clear();
        ItemPrefab("Apple", "apple");
        ItemPrefab("Wood", "wood");
        ItemPrefab("Coin", "coin").GetComponent<Item>().isCurrencyItem = true;
        ItemPrefabs["Coin"].GetComponent<Item>().currencyValue = 10;
        var sword = ItemPrefab("IronSword", "iron_sword", weapon: true).GetComponent<WeaponItem>();
        sword.weaponName = "Iron Sword";
        sword.maxStackSize = 1;
        ItemPrefab("LeatherHelmet", "leather_helmet").GetComponent<Item>().maxStackSize = 1;

        var dictionary = Obj("ItemDictionary").AddComponent<ItemDictionary>();
        dictionary.itemPrefabs = new List<Item>();
        foreach (var prefab in ItemPrefabs.Values) dictionary.itemPrefabs.Add(prefab.GetComponent<Item>());

        // Inventory page of the Tab menu: 12 slots built from the slot prefab
        var inventoryPanel = Panel("InventoryPanel", MenuCanvas.transform, -200, 0);
        var inventory = inventoryPanel.AddComponent<InventoryController>();
        inventory.inventoryPanel = inventoryPanel;
        inventory.slotPrefab = SlotPrefab<Slot>("Slot");
        inventory.inventoryMenu = MenuCanvas;

        var hotbarPanel = Panel("HotbarPanel", HudCanvas.transform, 0, -300);
        var hotbar = hotbarPanel.AddComponent<HotbarController>();
        hotbar.hotbarPanel = hotbarPanel;
        hotbar.slotPrefab = SlotPrefab<HotbarSlot>("HotbarSlot");

        // Pickup popups: one row (icon and text) per pickup
        var popups = Panel("PickupPopups", HudCanvas.transform, 300, 200).AddComponent<ItemPickupUIController>();
        popups.popupContainer = popups.transform;
        popups.popupPrefab = GameObject.CreatePrefab("PickupPopup", typeof(RectTransform));
        popups.popupPrefab.AddComponent<Image>();
        Tmp("Text", popups.popupPrefab.transform);

        // Chest beside the path right of the spawn; it drops an apple below itself
        var chest = Sprite2D("Chest", "chest_closed", null, 3, 0).AddComponent<Chest>();
        chest.gameObject.AddComponent<BoxCollider2D>();
        chest.itemPrefab = ItemPrefabs["Apple"];
        chest.openedSprite = Sprite("chest_open");

        // Items lying below the chest and the spawn
        WorldItem("Apple", 4, -1);
        WorldItem("Coin", 1, -2.5f);
        WorldItem("Coin", 2, -2.5f);
        WorldItem("Wood", -1, -2.5f);

        // Barrel left of the spawn; its panel opens with the Tab menu's inventory (through InventoryController)
        var barrelPanel = Panel("BarrelPanel", HudCanvas.transform, 0, 200);
        Text("Title", barrelPanel.transform, "Barrel", 0, 80);
        var barrel = Sprite2D("Barrel", "barrel", null, -3, 0).AddComponent<Barrel>();
        barrel.gameObject.AddComponent<BoxCollider2D>();
        barrel.barrelID = "Barrel_Spawn_1";
        barrel.slotPrefab = SlotPrefab<BarrelSlot>("BarrelSlot");
        barrel.barrelUI = barrelPanel;
        barrel.slotContainer = Panel("Slots", barrelPanel.transform).transform;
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
        item.ID = ItemPrefabs.Count + 1; // as ItemDictionary numbers them
        item.Name = name;
        item.icon = Sprite(sprite);
        go.AddComponent<BounceEffect>();
        go.AddComponent<CanvasGroup>();
        go.AddComponent<ItemDragHandler>();
        Tmp("Quantity", go.transform, "");
        ItemPrefabs[name] = go;
        return go;
    }

    /// <summary>A prefab instance placed in the scene.</summary>
    static GameObject WorldItem(string item, float x, float y)
    {
        var go = Object.Instantiate(ItemPrefabs[item], new Vector3(x, y, 0), Quaternion.identity);
        go.name = item;
        return go;
    }

    /// <summary>A slot prefab: a slot frame with the given Slot component.</summary>
    static GameObject SlotPrefab<T>(string name) where T : Slot
    {
        var go = GameObject.CreatePrefab(name, typeof(RectTransform));
        go.AddComponent<Image>().sprite = Sprite("slot");
        go.AddComponent<T>();
        return go;
    }
}
