using UnityEngine;

/// <summary>
/// A slot that holds only single items, centred in the slot.
/// </summary>
public class HotbarSlot : Slot
{
    [Header("Hotbar Settings")]
    public bool isHotbarSlot = true;
    
    // Override to prevent accepting items with quantity > 1
    public override bool CanAcceptItem(GameObject item)
    {
        // Base rules are checked first, and this only adds restrictions.
        if (!base.CanAcceptItem(item))
            return false;
            
        // Check if this is a hotbar slot and item has quantity > 1
        if (isHotbarSlot && item != null)
        {
            Item itemComponent = item.GetComponent<Item>();
            // Items without an Item component pass this check.
            if (itemComponent != null && itemComponent.quantity > 1)
                return false;
        }
        
        return true;
    }
    
    // Override to prevent stack operations for hotbar slots
    public override bool CanAcceptItem(GameObject item, int quantity)
    {
        // This overload checks the quantity argument, and below also the item's own Item.quantity,
        // as the whole item is what lands in the slot.
        if (!base.CanAcceptItem(item, quantity))
            return false;
            
        // Always reject if quantity > 1 for hotbar slots
        if (isHotbarSlot && (quantity > 1 || !CanAcceptItem(item)))
            return false;
            
        return true;
    }
    
    // Override OnItemAdded to force quantity 1 and proper positioning
    public override void OnItemAdded(GameObject item)
    {
        base.OnItemAdded(item);
        
        if (isHotbarSlot && item != null)
        {
            // Ensure the item has quantity 1
            Item itemComponent = item.GetComponent<Item>();
            if (itemComponent != null && itemComponent.quantity > 1)
            {
                Debug.LogWarning($"Item {itemComponent.Name} added to hotbar with quantity {itemComponent.quantity}. Setting to 1.");
                // The quantity is overwritten, not split, and nothing here moves the extra
                // anywhere.
                itemComponent.quantity = 1;
                itemComponent.UpdateQuantityDisplay();
            }
            
            // Center the item in the slot
            RectTransform itemRect = item.GetComponent<RectTransform>();
            if (itemRect != null)
            {
                itemRect.localScale = Vector3.one;
                
                // Set anchor and pivot to center
                itemRect.anchorMin = new Vector2(0.5f, 0.5f);
                itemRect.anchorMax = new Vector2(0.5f, 0.5f);
                itemRect.pivot = new Vector2(0.5f, 0.5f);
                
                // Position at center of slot
                itemRect.anchoredPosition = Vector2.zero;
                // Set last, so the item ends at the slot's local origin, which is the anchored
                // centre when the slot's pivot is centred.
                itemRect.localPosition = Vector3.zero;
            }
        }
    }
}
