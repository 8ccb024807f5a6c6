/*
 * Spawns loot around an enemy after it dies. Each configured entry rolls its percentage chance,
 * and the entries that pass are spawned either all at once or one per dropDelay seconds through a
 * coroutine. Each spawn lands at a random point within dropRadius and can get an outward impulse.
 * Quantities above an item's maximum stack size are split into several stacks. The hasDropped flag
 * limits the drop to once until ResetDropSystem or TestDropItems clears it.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One loot table entry: a prefab, an inclusive quantity range, a percentage chance and whether to
/// split the amount by stack size.
/// </summary>
[System.Serializable]
public class DropItem
{
    [Header("Item Settings")]
    public GameObject itemPrefab;
    public int minQuantity = 1;
    public int maxQuantity = 1;

    [Header("Drop Chance")]
    [Range(0f, 100f)]
    public float dropChance = 100f; // Percentage chance to drop

    [Header("Stack Settings")]
    public bool respectMaxStackSize = true;

    public int GetRandomQuantity()
    {
        // Integer Random.Range excludes its upper bound, so the +1 makes maxQuantity reachable:
        // min 1 and max 3 yield 1, 2 or 3.
        return Random.Range(minQuantity, maxQuantity + 1);
    }

    public bool ShouldDrop()
    {
        // Float Random.Range includes both ends, so a chance of 100 always passes and 25 passes on
        // about a quarter of rolls.
        return Random.Range(0f, 100f) <= dropChance;
    }
}

public class EnemyDropSystem : MonoBehaviour
{
    [Header("Drop Configuration")]
    [SerializeField] private List<DropItem> dropItems = new List<DropItem>();

    [Header("Drop Physics")]
    [SerializeField] private float dropForce = 5f;
    [SerializeField] private float dropRadius = 1.5f;
    [SerializeField] private bool addRandomForce = true;
    [SerializeField] private float randomForceMultiplier = 0.5f;

    [Header("Drop Timing")]
    [SerializeField] private float dropDelay = 0.1f; // Delay between each item drop
    [SerializeField] private bool dropAllAtOnce = false;

    [Header("Visual Effects")]
    [SerializeField] private bool showDropEffect = true;
    [SerializeField] private GameObject dropEffectPrefab;

    private EnemyHealth enemyHealth;
    /// <summary>
    /// Set at the start of DropItems, so later death events or forced drops spawn nothing more.
    /// </summary>
    private bool hasDropped = false;

    private void Start()
    {
        enemyHealth = GetComponent<EnemyHealth>();
        if (enemyHealth == null)
        {
            Debug.LogError($"EnemyDropSystem on {gameObject.name} requires an EnemyHealth component!");
        }
    }

    public void OnDeathAnimationComplete()
    {
        // This method should be called by animation event at the end of death animation
        if (!hasDropped && enemyHealth != null && enemyHealth.IsDead())
        {
            // This path drops only when the enemy is dead, and never if EnemyHealth was missing at
            // Start; ForceDropItems skips that check.
            DropItems();
        }
    }

    // Alternative method if you don't want to use animation events
    public void ForceDropItems()
    {
        if (!hasDropped)
        {
            DropItems();
        }
    }

    private void DropItems()
    {
        // Set first, so an empty table or a round in which nothing rolls still counts as the one
        // drop.
        hasDropped = true;

        if (dropItems == null || dropItems.Count == 0)
        {
            Debug.Log($"No items configured to drop for {gameObject.name}");
            return;
        }

        // All chances are rolled before anything spawns, so the delayed coroutine works from a
        // fixed list.
        List<DropItem> itemsToDrop = new List<DropItem>();

        // Determine which items will actually drop
        foreach (DropItem dropItem in dropItems)
        {
            if (dropItem.itemPrefab == null)
            {
                Debug.LogWarning($"Drop item has null prefab on {gameObject.name}");
                continue;
            }

            if (dropItem.ShouldDrop())
            {
                itemsToDrop.Add(dropItem);
            }
        }

        if (itemsToDrop.Count == 0)
        {
            Debug.Log($"No items rolled to drop for {gameObject.name}");
            return;
        }

        // Drop items either all at once or with delays
        if (dropAllAtOnce)
        {
            foreach (DropItem dropItem in itemsToDrop)
            {
                CreateDroppedItem(dropItem);
            }
        }
        else
        {
            // Entries spawn over time; if this object is destroyed, Unity stops the coroutine and
            // the remaining items never spawn.
            StartCoroutine(DropItemsWithDelay(itemsToDrop));
        }
    }

    private System.Collections.IEnumerator DropItemsWithDelay(List<DropItem> itemsToDrop)
    {
        foreach (DropItem dropItem in itemsToDrop)
        {
            CreateDroppedItem(dropItem);

            // A zero or negative dropDelay skips the wait, so every entry spawns in one frame,
            // just as with dropAllAtOnce.
            if (dropDelay > 0)
            {
                yield return new WaitForSeconds(dropDelay);
            }
        }
    }

    private void CreateDroppedItem(DropItem dropItem)
    {
        // One quantity is drawn per entry and then split across stacks if needed.
        int quantity = dropItem.GetRandomQuantity();

        if (dropItem.respectMaxStackSize)
        {
            // Check if item has Item component to get max stack size
            Item itemComponent = dropItem.itemPrefab.GetComponent<Item>();
            if (itemComponent != null)
            {
                int maxStack = itemComponent.maxStackSize;

                // Split into multiple stacks if necessary
                while (quantity > 0)
                {
                    // With 25 rolled and a maximum stack of 10, the loop spawns stacks of 10, 10
                    // and 5.
                    int stackSize = Mathf.Min(quantity, maxStack);
                    SpawnItemDrop(dropItem.itemPrefab, stackSize);
                    quantity -= stackSize;
                }
            }
            else
            {
                // If no Item component, just spawn the full quantity
                SpawnItemDrop(dropItem.itemPrefab, quantity);
            }
        }
        else
        {
            // Spawn regardless of stack size
            SpawnItemDrop(dropItem.itemPrefab, quantity);
        }
    }

    private void SpawnItemDrop(GameObject itemPrefab, int quantity)
    {
        // Calculate random drop position around enemy
        Vector2 randomOffset = Random.insideUnitCircle * dropRadius;
        // insideUnitCircle scaled by dropRadius gives a point up to dropRadius from the enemy in
        // the x-y plane, keeping the enemy's z.
        Vector3 dropPosition = transform.position + new Vector3(randomOffset.x, randomOffset.y, 0f);

        // Instantiate the item
        GameObject droppedItem = Instantiate(itemPrefab, dropPosition, Quaternion.identity);

        // Set quantity if the item has an Item component
        Item itemComponent = droppedItem.GetComponent<Item>();
        if (itemComponent != null)
        {
            itemComponent.quantity = quantity;
            itemComponent.UpdateQuantityDisplay();
        }

        // Add physics force for dramatic drop effect
        Rigidbody2D itemRigidbody = droppedItem.GetComponent<Rigidbody2D>();
        if (itemRigidbody != null)
        {
            // Calculate drop direction (away from enemy center)
            Vector2 dropDirection = randomOffset.normalized;
            // A zero offset has no direction, so a fresh random direction is drawn for the push.
            if (dropDirection == Vector2.zero)
            {
                dropDirection = Random.insideUnitCircle.normalized;
            }

            Vector2 forceVector = dropDirection * dropForce;

            // Add additional random force
            if (addRandomForce)
            {
                // With dropForce 5 and a multiplier of 0.5, up to 2.5 units of random force are
                // added in any direction.
                Vector2 randomForce = Random.insideUnitCircle * (dropForce * randomForceMultiplier);
                forceVector += randomForce;
            }

            // Impulse mode applies the whole force at once, so items burst outward instead of
            // being pushed over time.
            itemRigidbody.AddForce(forceVector, ForceMode2D.Impulse);
        }

        // Add visual effect if available
        if (showDropEffect && dropEffectPrefab != null)
        {
            Instantiate(dropEffectPrefab, dropPosition, Quaternion.identity);
        }

        // Falls back to the prefab name when the spawned item has no Item component.
        Debug.Log($"Dropped {quantity}x {itemComponent?.Name ?? itemPrefab.name} from {gameObject.name}");
    }

    // Public methods for runtime configuration
    public void AddDropItem(GameObject itemPrefab, int minQty, int maxQty, float chance = 100f)
    {
        // Entries added here keep the default respectMaxStackSize of true.
        DropItem newDropItem = new DropItem
        {
            itemPrefab = itemPrefab,
            minQuantity = minQty,
            maxQuantity = maxQty,
            dropChance = chance
        };

        dropItems.Add(newDropItem);
    }

    public void ClearDropItems()
    {
        dropItems.Clear();
    }

    public int GetDropItemCount()
    {
        return dropItems.Count;
    }

    // Editor/Debug methods
    [ContextMenu("Preview Drop Results")]
    public void PreviewDropResults()
    {
        Debug.Log($"=== Drop Preview for {gameObject.name} ===");

        foreach (DropItem dropItem in dropItems)
        {
            if (dropItem.itemPrefab == null) continue;

            // Rolls fresh values on each call, so the preview does not predict what DropItems will
            // actually do.
            bool willDrop = dropItem.ShouldDrop();
            int quantity = dropItem.GetRandomQuantity();

            string itemName = dropItem.itemPrefab.GetComponent<Item>()?.Name ?? dropItem.itemPrefab.name;

            Debug.Log($"Item: {itemName} | Will Drop: {willDrop} | Quantity: {quantity} | Chance: {dropItem.dropChance}%");
        }
    }

    [ContextMenu("Test Drop Items")]
    public void TestDropItems()
    {
        // Clearing the flag lets the editor test drop repeat on an enemy that has already dropped;
        // the death check is skipped here.
        hasDropped = false; // Reset the flag
        DropItems();
    }

    // Method to reset drop system (useful for enemy respawning)
    public void ResetDropSystem()
    {
        hasDropped = false;
    }

    private void OnDrawGizmosSelected()
    {
        // Visualize drop radius
        Gizmos.color = Color.yellow;

        // Draw drop radius circle
        int segments = 32;
        // 32 segments give 11.25 degrees per step; starting at angle 0 and ending at step 32, or
        // 360 degrees, closes the circle.
        float angleStep = 360f / segments;
        Vector3 previousPoint = transform.position + new Vector3(dropRadius, 0f, 0f);

        for (int i = 1; i <= segments; i++)
        {
            float angle = i * angleStep * Mathf.Deg2Rad;
            Vector3 currentPoint = transform.position + new Vector3(
                Mathf.Cos(angle) * dropRadius,
                Mathf.Sin(angle) * dropRadius,
                0f
            );

            Gizmos.DrawLine(previousPoint, currentPoint);
            previousPoint = currentPoint;
        }

        // Draw center point
        Gizmos.color = Color.red;
        // A small box marks the enemy position, the centre of the drop area.
        Gizmos.DrawWireCube(transform.position, Vector3.one * 0.2f);
    }
}
