/*
 * Adds each trigger-entered object tagged Item with an Item component to the inventory found at
 * Start.
 */
using UnityEngine;

public class PlayerItemCollector : MonoBehaviour
{
    private InventoryController inventoryController;

    void Start()
    {
        inventoryController = FindObjectOfType<InventoryController>();
    }

    void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.CompareTag("Item"))
        {
            Item item = collision.GetComponent<Item>();
            // The popup and destroy run only when AddItem returns true, so a refused item stays in
            // the scene.
            if (item != null && inventoryController.AddItem(collision.gameObject))
            {
                item.ShowPopUp();
                Destroy(collision.gameObject); // Destroy the original collider object to prevent multi-collider duplicates
            }
        }
    }
}
