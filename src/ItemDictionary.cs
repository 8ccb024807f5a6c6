/*
 * Builds an ID-to-prefab lookup in Awake, numbering each non-null entry of itemPrefabs by list
 * position and mapping that ID to its GameObject; GetItemPrefab only works after Awake has run.
 */
using System.Collections.Generic;
using UnityEngine;

public class ItemDictionary : MonoBehaviour
{
    public List<Item> itemPrefabs;
    private Dictionary<int, GameObject> itemDictionary;

    void Awake()
    {
        itemDictionary = new Dictionary<int, GameObject>();

        // Assign IDs to items by their position in the list
        for (int i = 0; i < itemPrefabs.Count; i++)
        {
            if (itemPrefabs[i] != null)
            {
                // Overwrites any ID set on the prefab, so index 0 becomes ID 1 and a null slot
                // leaves a gap.
                itemPrefabs[i].ID = i + 1; // Start from 1
            }
        }

        // Populate the dictionary with items
        foreach (var item in itemPrefabs)
        {
            if (item == null)
            {
                continue;
            }
            itemDictionary[item.ID] = item.gameObject;
        }
    }

    public GameObject GetItemPrefab(int itemID)
    {
        // A missing ID leaves itemPrefab null, which is logged and returned.
        itemDictionary.TryGetValue(itemID, out var itemPrefab);
        if (itemPrefab == null)
        {
            Debug.LogWarning($"Item with ID {itemID} not found in dictionary");
        }
        return itemPrefab;
    }
}
