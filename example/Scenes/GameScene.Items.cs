using System.Collections.Generic;
using UnityEngine;
using static SceneKit;

public static partial class GameScene
{
    /// <summary>Items: ItemDictionary and item prefabs, inventory, hotbar, pickup popup, chest, barrel, items in the world (inventory issue)</summary>
    static void BuildItems()
    {
        Obj("ItemDictionary").AddComponent<ItemDictionary>().itemPrefabs = new List<Item>();
        Panel("InventoryPanel", MenuCanvas.transform, -200, 0).AddComponent<InventoryController>();
        Panel("HotbarPanel", HudCanvas.transform, 0, -300).AddComponent<HotbarController>();
    }
}
