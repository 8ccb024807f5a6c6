using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Drag and drop for an item in a slot. Dropped on a slot, it stacks onto an equal item, or moves
/// there, swapping with the slot's item when both slots accept; dropped on an equipment slot, it
/// is equipped. Anywhere else it goes back to its slot.
/// </summary>
public class ItemDragHandler : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    private Transform originalParent;
    private CanvasGroup canvasGroup;

    void Awake()
    {
        canvasGroup = GetComponent<CanvasGroup>();
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        originalParent = transform.parent;
        transform.SetParent(transform.root); // Drawn above the other UI while dragged
        canvasGroup.blocksRaycasts = false; // So the pointer finds the slot under the item
        canvasGroup.alpha = 0.6f;
    }

    public void OnDrag(PointerEventData eventData)
    {
        transform.position = eventData.position;
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        canvasGroup.blocksRaycasts = true;
        canvasGroup.alpha = 1f;

        Slot originalSlot = originalParent.GetComponent<Slot>();
        GameObject target = eventData.pointerEnter;
        Slot targetSlot = target != null ? target.GetComponentInParent<Slot>() : null;
        EquipmentSlot equipmentSlot = target != null ? target.GetComponentInParent<EquipmentSlot>() : null;

        bool moved = false;
        if (equipmentSlot != null)
        {
            moved = TryEquip(originalSlot, equipmentSlot);
        }
        else if (targetSlot != null && targetSlot != originalSlot)
        {
            moved = TryMove(originalSlot, targetSlot);
        }

        if (moved)
        {
            InventoryController.Instance.NotifyInventoryChanged();
        }
        else
        {
            // Back to the slot it came from
            PutInSlot(gameObject, originalParent);
        }
    }

    private bool TryMove(Slot originalSlot, Slot targetSlot)
    {
        Item item = GetComponent<Item>();
        GameObject other = targetSlot.currentItem;
        Item otherItem = other != null ? other.GetComponent<Item>() : null;

        // Equal IDs stack when the whole quantity fits
        if (otherItem != null && otherItem.ID == item.ID)
        {
            if (!targetSlot.CanAcceptItem(gameObject, item.quantity)) return false;
            otherItem.AddToStack(item.quantity);
            originalSlot.OnItemRemoved(gameObject);
            Destroy(gameObject);
            return true;
        }

        // Move, swapping with the slot's item, only when both slots accept
        if (!AcceptsInPlaceOf(targetSlot, gameObject) || !AcceptsInPlaceOf(originalSlot, other)) return false;

        originalSlot.OnItemRemoved(gameObject);
        if (other != null)
        {
            targetSlot.OnItemRemoved(other);
            PutInSlot(other, originalSlot.transform);
            originalSlot.OnItemAdded(other);
        }
        PutInSlot(gameObject, targetSlot.transform);
        targetSlot.OnItemAdded(gameObject);
        return true;
    }

    private bool TryEquip(Slot originalSlot, EquipmentSlot equipmentSlot)
    {
        if (!equipmentSlot.CanAcceptItem(gameObject)) return false;

        // The item worn so far comes back to this item's slot
        GameObject previous = equipmentSlot.GetItem();
        if (!AcceptsInPlaceOf(originalSlot, previous)) return false;

        originalSlot.OnItemRemoved(gameObject);
        if (previous != null)
        {
            PutInSlot(equipmentSlot.UnequipCurrentItem(), originalSlot.transform);
            originalSlot.OnItemAdded(previous);
        }
        equipmentSlot.SetItem(gameObject);
        return true;
    }

    /// <summary>Whether the slot would take the item once the item it holds has left.</summary>
    private static bool AcceptsInPlaceOf(Slot slot, GameObject item)
    {
        if (item == null) return true;
        GameObject held = slot.currentItem;
        slot.currentItem = null;
        bool accepts = slot.CanAcceptItem(item, item.GetComponent<Item>().quantity);
        slot.currentItem = held;
        return accepts;
    }

    private static void PutInSlot(GameObject item, Transform slot)
    {
        item.transform.SetParent(slot);
        item.transform.localPosition = Vector3.zero;
    }
}
