using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Specialized slot component for barrel storage containers
/// Inherits from Slot and adds barrel-specific functionality
/// </summary>
public class BarrelSlot : Slot
{
    /// <summary>
    /// Set by Barrel when it creates the slot; log messages only appear once it is set.
    /// </summary>
    [HideInInspector] public Barrel parentBarrel;

    /// <summary>
    /// Defers entirely to Slot; the override adds no barrel-specific rule yet.
    /// </summary>
    public override bool CanAcceptItem(GameObject item)
    {
        // Barrel slots accept any item by default
        return base.CanAcceptItem(item);
    }

    public override bool CanAcceptItem(GameObject item, int quantity)
    {
        // Barrel slots accept items based on quantity capacity
        return base.CanAcceptItem(item, quantity);
    }

    public override void OnItemAdded(GameObject item)
    {
        base.OnItemAdded(item);

        if (parentBarrel != null)
        {
            Debug.Log($"Item {item.name} added to barrel storage");
        }
    }

    public override void OnItemRemoved(GameObject item)
    {
        base.OnItemRemoved(item);

        if (parentBarrel != null)
        {
            Debug.Log($"Item {item.name} removed from barrel storage");
        }
    }
}
