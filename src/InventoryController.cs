using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The player's inventory: a grid of slots built from a slot prefab under the inventory panel.
/// Items are added as copies, stacked by ID, counted, removed, and saved per occupied slot.
/// </summary>
public class InventoryController : MonoBehaviour
{
    public static InventoryController Instance { get; private set; }

    [Header("Inventory Setup")]
    public GameObject inventoryPanel;
    public GameObject slotPrefab;
    public int slotCount = 12;
    public GameObject inventoryMenu; // The menu that shows the inventory panel

    /// <summary>Raised whenever the inventory's contents change.</summary>
    public event Action OnInventoryChanged;

    private List<Slot> slots = new List<Slot>();
    private bool openedForStorage;

    void Awake()
    {
        Instance = this;
        slots = BuildSlots(slotPrefab, inventoryPanel, slotCount, "InventorySlot");
    }

    /// <summary>Slots from the slot prefab under a panel, named prefix1, prefix2, ... (shared with the hotbar).</summary>
    public static List<Slot> BuildSlots(GameObject slotPrefab, GameObject panel, int count, string namePrefix)
    {
        List<Slot> built = new List<Slot>();
        for (int i = 0; i < count; i++)
        {
            Slot slot = Instantiate(slotPrefab, panel.transform).GetComponent<Slot>();
            slot.name = $"{namePrefix}{i + 1}";
            built.Add(slot);
        }
        return built;
    }

    /// <summary>The item held in a slot, or null when it is empty (shared with the hotbar).</summary>
    public static Item ItemIn(Slot slot)
    {
        return slot.currentItem != null ? slot.currentItem.GetComponent<Item>() : null;
    }

    /// <summary>
    /// Shows the inventory menu beside a storage container; Barrel finds this by name.
    /// </summary>
    public void OpenInventory()
    {
        openedForStorage = !inventoryMenu.activeSelf;
        inventoryMenu.SetActive(true);
    }

    /// <summary>Hides the inventory menu again, unless it was already open before OpenInventory.</summary>
    public void CloseInventory()
    {
        if (openedForStorage)
        {
            inventoryMenu.SetActive(false);
        }
        openedForStorage = false;
    }

    public bool IsInitialized()
    {
        return slots.Count > 0;
    }

    /// <summary>
    /// Adds a copy of the item (a prefab or a live pickup): equal IDs are stacked first, the rest
    /// goes to the first empty slots. The whole quantity is added or nothing. Currency items are
    /// not stored but turned into currency.
    /// </summary>
    public bool AddItem(GameObject itemObject)
    {
        Item itemToAdd = itemObject != null ? itemObject.GetComponent<Item>() : null;
        if (itemToAdd == null) return false;

        if (itemToAdd.isCurrencyItem)
        {
            return itemToAdd.ConvertToCurrency();
        }

        // Check the room first so a partial add never happens
        int room = 0;
        foreach (Slot slot in slots)
        {
            Item existing = ItemIn(slot);
            if (existing == null) room += itemToAdd.maxStackSize;
            else if (existing.ID == itemToAdd.ID) room += existing.GetRemainingStackSpace();
        }
        if (room < itemToAdd.quantity)
        {
            Debug.Log($"Inventory full - cannot add {itemToAdd.quantity}x {itemToAdd.Name}");
            return false;
        }

        int remaining = itemToAdd.quantity;
        foreach (Slot slot in slots)
        {
            Item existing = ItemIn(slot);
            if (remaining > 0 && existing != null && existing.ID == itemToAdd.ID)
            {
                remaining -= existing.AddToStackWithOverflow(remaining);
            }
        }
        foreach (Slot slot in slots)
        {
            if (remaining > 0 && slot.currentItem == null)
            {
                int amount = Mathf.Min(remaining, itemToAdd.maxStackSize);
                PlaceCopy(itemToAdd, amount, slot);
                remaining -= amount;
            }
        }

        Debug.Log($"Added {itemToAdd.quantity}x {itemToAdd.Name} to inventory");
        OnInventoryChanged?.Invoke();
        return true;
    }

    /// <summary>
    /// Takes back an item the player wore (EquipmentSlot sends this name first): a copy goes into
    /// the slots and the item itself is destroyed, as a picked-up world item is.
    /// </summary>
    public void AddItemToInventory(GameObject item)
    {
        if (AddItem(item))
        {
            Destroy(item);
        }
    }

    /// <summary>Item ID to the total quantity held.</summary>
    public Dictionary<int, int> GetItemCounts()
    {
        Dictionary<int, int> counts = new Dictionary<int, int>();
        foreach (Slot slot in slots)
        {
            Item item = ItemIn(slot);
            if (item != null)
            {
                counts.TryGetValue(item.ID, out int count);
                counts[item.ID] = count + item.quantity;
            }
        }
        return counts;
    }

    /// <summary>Takes the amount from stacks of that ID; emptied items are destroyed.</summary>
    public void RemoveItemsFromInventory(int itemID, int amount)
    {
        foreach (Slot slot in slots)
        {
            if (amount <= 0) break;
            Item item = ItemIn(slot);
            if (item == null || item.ID != itemID) continue;

            amount -= item.RemoveFromStack(amount);
            if (item.quantity <= 0)
            {
                slot.OnItemRemoved(item.gameObject);
                Destroy(item.gameObject);
            }
        }
        OnInventoryChanged?.Invoke();
    }

    /// <summary>Tells the listeners after items were moved by hand (drag and drop).</summary>
    public void NotifyInventoryChanged()
    {
        OnInventoryChanged?.Invoke();
    }

    public List<InventorySaveData> GetInventoryItems()
    {
        return GetSlotItems(slots);
    }

    public void SetInventoryItems(List<InventorySaveData> inventorySaveData)
    {
        SetSlotItems(slots, inventorySaveData);
        OnInventoryChanged?.Invoke();
    }

    /// <summary>One entry per occupied slot (shared with the hotbar).</summary>
    public static List<InventorySaveData> GetSlotItems(List<Slot> slotList)
    {
        List<InventorySaveData> items = new List<InventorySaveData>();
        for (int i = 0; i < slotList.Count; i++)
        {
            Item item = ItemIn(slotList[i]);
            if (item != null)
            {
                items.Add(new InventorySaveData { itemID = item.ID, quantity = item.quantity, slotIndex = i });
            }
        }
        return items;
    }

    /// <summary>
    /// Empties the slots, then fills them from ItemDictionary prefabs with the saved quantities
    /// (shared with the hotbar).
    /// </summary>
    public static void SetSlotItems(List<Slot> slotList, List<InventorySaveData> items)
    {
        foreach (Slot slot in slotList)
        {
            if (slot.currentItem != null)
            {
                GameObject old = slot.currentItem;
                slot.OnItemRemoved(old);
                Destroy(old);
            }
        }

        ItemDictionary itemDictionary = FindObjectOfType<ItemDictionary>();
        foreach (InventorySaveData data in items)
        {
            if (data.slotIndex < 0 || data.slotIndex >= slotList.Count) continue;
            GameObject prefab = itemDictionary.GetItemPrefab(data.itemID);
            if (prefab != null)
            {
                PlaceCopy(prefab.GetComponent<Item>(), data.quantity, slotList[data.slotIndex]);
            }
        }
    }

    /// <summary>Puts a copy of the item with the given quantity into an empty slot.</summary>
    public static GameObject PlaceCopy(Item source, int quantity, Slot slot)
    {
        GameObject copy = source.CloneItem(quantity, slot.transform);
        copy.name = source.Name;
        copy.transform.localPosition = Vector3.zero;
        slot.OnItemAdded(copy);
        return copy;
    }
}
