using System.Collections.Generic;
using UnityEngine;

public class InventoryController : MonoBehaviour
{
    public static InventoryController Instance { get; private set; }

    // SKELETON: written in full by the inventory issue
    public bool IsInitialized() => true;
    public bool AddItem(GameObject item) => false;
    public List<InventorySaveData> GetInventoryItems() => new List<InventorySaveData>();
    public void SetInventoryItems(List<InventorySaveData> items) { }
    public Dictionary<int, int> GetItemCounts() => new Dictionary<int, int>();
    public void RemoveItemsFromInventory(int itemID, int amount) { }

    void Awake() { Instance = this; }
}
