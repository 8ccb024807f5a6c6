using UnityEngine;

public class Slot : MonoBehaviour
{
    public GameObject currentItem;
    
    // Virtual method to allow EquipmentSlot to override validation
    public virtual bool CanAcceptItem(GameObject item)
    {
        // An empty slot accepts anything, including null.
        if (currentItem == null) return true;
        if (item == null) return false;
        
        Item newItem = item.GetComponent<Item>();
        Item existingItem = currentItem.GetComponent<Item>();
        
        // Stacking needs an Item on both objects, equal IDs, and room for the incoming item's own
        // quantity.
        return newItem != null && existingItem != null && 
               newItem.ID == existingItem.ID && 
               existingItem.CanAddToStack(newItem.quantity);
    }
    
    // Virtual method to allow EquipmentSlot to override validation with quantity
    public virtual bool CanAcceptItem(GameObject item, int quantity)
    {
        if (currentItem == null) return true;
        if (item == null) return false;
        
        Item newItem = item.GetComponent<Item>();
        Item existingItem = currentItem.GetComponent<Item>();
        
        // Same rule as above, except that the quantity passed in is checked instead of the item's.
        return newItem != null && existingItem != null && 
               newItem.ID == existingItem.ID && 
               existingItem.CanAddToStack(quantity);
    }
    
    // Virtual method called when an item is added to this slot
    public virtual void OnItemAdded(GameObject item)
    {
        currentItem = item;
    }
    
    // Virtual method called when an item is removed from this slot
    public virtual void OnItemRemoved(GameObject item)
    {
        // Removing an item other than the one held leaves the slot unchanged.
        if (currentItem == item)
        {
            currentItem = null;
        }
    }
}
