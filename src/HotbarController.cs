using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The hotbar: HotbarSlots built from a slot prefab under the hotbar panel. Keys 1 to 9 use the
/// item in that slot; the contents save and load like the inventory's.
/// </summary>
public class HotbarController : MonoBehaviour
{
    [Header("Hotbar Setup")]
    public GameObject hotbarPanel;
    public GameObject slotPrefab;
    public int slotCount = 9;

    private List<Slot> slots = new List<Slot>();

    void Awake()
    {
        slots = InventoryController.BuildSlots(slotPrefab, hotbarPanel, slotCount, "HotbarSlot");
    }

    void Update()
    {
        // Keys 1-9 use the item in the matching slot
        for (int i = 0; i < slots.Count && i < 9; i++)
        {
            if (Input.GetKeyDown(KeyCode.Alpha1 + i))
            {
                UseItemInSlot(i);
            }
        }
    }

    private void UseItemInSlot(int index)
    {
        Item item = InventoryController.ItemIn(slots[index]);
        if (item != null)
        {
            item.UseItem();
        }
    }

    public List<InventorySaveData> GetHotbarItems()
    {
        return InventoryController.GetSlotItems(slots);
    }

    public void SetHotbarItems(List<InventorySaveData> hotbarSaveData)
    {
        InventoryController.SetSlotItems(slots, hotbarSaveData);
    }
}
