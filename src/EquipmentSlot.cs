using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One equipment slot of the given type. The equipped item is parented under this slot and kept
/// inactive while worn, and only the Weapon slot tells the attack and weapon-display components
/// about changes.
/// </summary>
public class EquipmentSlot : MonoBehaviour
{
    [Header("Slot Settings")]
    public EquipmentType slotType;

    [Header("UI References")]
    public Image slotImage;
    public Button slotButton;

    [Header("Current Equipment")]
    public GameObject currentItem;

    [Header("Visual Settings")]
    [SerializeField] private Sprite emptySlotSprite;
    [SerializeField] private Color emptySlotColor = Color.white;
    [SerializeField] private Color occupiedSlotColor = Color.white;

    // References
    private ItemDictionary itemDictionary;
    private PlayerAttack playerAttack;
    private WeaponVisualController weaponVisualController;

    /// <summary>
    /// References are looked up once here, so a player spawned after this slot starts leaves
    /// playerAttack and weaponVisualController null, and weapon changes are then silently not
    /// passed on.
    /// </summary>
    private void Start()
    {
        // Find references
        itemDictionary = FindObjectOfType<ItemDictionary>();
        if (itemDictionary == null)
        {
            Debug.LogError("ItemDictionary not found in scene!");
        }

        // Try multiple ways to find player references
        GameObject playerObj = GameObject.FindWithTag("Player");
        // Falls back to any PlayerAttack in the scene when nothing is tagged Player.
        if (playerObj == null)
        {
            // Try to find by PlayerAttack component
            playerObj = FindObjectOfType<PlayerAttack>()?.gameObject;
        }

        if (playerObj != null)
        {
            playerAttack = playerObj.GetComponent<PlayerAttack>();
            weaponVisualController = playerObj.GetComponent<WeaponVisualController>();

            if (playerAttack == null)
            {
                Debug.LogError("PlayerAttack component not found on player!");
            }
            if (weaponVisualController == null)
            {
                Debug.LogError("WeaponVisualController component not found on player!");
            }
        }
        else
        {
            Debug.LogError("Player object not found! Make sure player has 'Player' tag or PlayerAttack component.");
        }

        // Setup UI
        if (slotImage == null) slotImage = GetComponent<Image>();
        if (slotButton == null) slotButton = GetComponent<Button>();

        if (slotButton != null)
        {
            // The listener is added on every Start, so re-enabling a destroyed and rebuilt slot is
            // fine, but calling Start again by hand would add a second click handler.
            slotButton.onClick.AddListener(OnSlotClicked);
        }

        // Initialize slot appearance
        UpdateSlotUI();
    }

    /// <summary>
    /// Returns false for null or for an item that does not fit this slot; in both cases the item
    /// already in the slot is left untouched.
    /// </summary>
    public bool TryEquipItem(GameObject item)
    {
        if (item == null)
        {
            Debug.LogWarning("Cannot equip null item");
            return false;
        }

        // Check if item can be equipped in this slot
        if (!CanEquipItem(item))
        {
            Debug.LogWarning($"Cannot equip {item.name} in {slotType} slot");
            return false;
        }

        // If slot already has an item, unequip it first
        if (currentItem != null)
        {
            // The old item is unequipped, not returned to the inventory: it is unparented and
            // reactivated at its current world position, and the weapon listeners are told before
            // the new weapon is announced.
            UnequipCurrentItem();
        }

        // Equip the new item
        currentItem = item;
        // Parenting to the slot means destroying the slot also destroys the equipped item.
        currentItem.transform.SetParent(transform);
        currentItem.SetActive(false); // Hide in equipment slot

        // Notify relevant systems
        NotifyPlayerSystems();

        // Update slot appearance
        UpdateSlotUI();

        Debug.Log($"Equipped {item.name} in {slotType} slot");
        return true;
    }

    /// <summary>
    /// Returns the removed item, now active and at the scene root, or null when the slot was empty.
    /// The caller decides where it goes.
    /// </summary>
    public GameObject UnequipCurrentItem()
    {
        if (currentItem == null) return null;

        GameObject unequippedItem = currentItem;
        // Cleared before the listeners run so that they see the slot as already empty.
        currentItem = null;

        // Move item out of equipment slot
        unequippedItem.transform.SetParent(null);
        unequippedItem.SetActive(true);

        // Notify systems about unequipping
        if (slotType == EquipmentType.Weapon)
        {
            WeaponItem weapon = unequippedItem.GetComponent<WeaponItem>();
            if (weapon != null)
            {
                if (playerAttack != null)
                {
                    playerAttack.OnWeaponUnequipped(weapon);
                }
                if (weaponVisualController != null)
                {
                    weaponVisualController.OnWeaponUnequipped(weapon);
                }
            }
        }

        // Update slot appearance immediately
        UpdateSlotUI();

        Debug.Log($"Unequipped {unequippedItem.name} from {slotType} slot");
        return unequippedItem;
    }

    /// <summary>
    /// Does nothing for non-weapon slots or items without WeaponItem, so armor and similar items
    /// never reach the player systems.
    /// </summary>
    private void NotifyPlayerSystems()
    {
        if (slotType == EquipmentType.Weapon && currentItem != null)
        {
            WeaponItem weapon = currentItem.GetComponent<WeaponItem>();
            if (weapon != null)
            {
                if (playerAttack != null)
                {
                    playerAttack.OnWeaponEquipped(weapon);
                    Debug.Log($"Notified PlayerAttack about weapon: {weapon.weaponName}");
                }

                if (weaponVisualController != null)
                {
                    weaponVisualController.OnWeaponEquipped(weapon);
                    Debug.Log($"Notified WeaponVisualController about weapon: {weapon.weaponName}");
                }
            }
        }
    }

    private void UpdateSlotUI()
    {
        // Without an Image the slot still works; it only has no visuals.
        if (slotImage == null) return;

        if (currentItem != null)
        {
            // Show equipped item icon
            Item itemComponent = currentItem.GetComponent<Item>();
            if (itemComponent != null && itemComponent.icon != null)
            {
                slotImage.sprite = itemComponent.icon;
                slotImage.color = occupiedSlotColor;
            }
            else
            {
                // Fallback to empty icon if no icon found
                slotImage.sprite = emptySlotSprite;
                // Keeps the occupied colour even without an icon so the slot still reads as
                // filled.
                slotImage.color = occupiedSlotColor; // Still show it's equipped
                Debug.LogWarning($"No icon found for equipped item {currentItem.name}");
            }
        }
        else
        {
            // Show empty slot appearance
            if (emptySlotSprite != null)
            {
                slotImage.sprite = emptySlotSprite;
                slotImage.color = emptySlotColor;
            }
            else
            {
                // No empty sprite, use default slot appearance
                slotImage.sprite = null; // Let the background image show through
                // Alpha 0.3 clears the 0.1 visibility check below, so this fallback is never
                // brightened.
                slotImage.color = new Color(0.8f, 0.8f, 0.8f, 0.3f); // Semi-transparent gray
            }
        }

        // Ensure the slot image is visible
        if (slotImage.color.a < 0.1f)
        {
            Color color = slotImage.color;
            color.a = 0.8f; // Make sure it's visible
            slotImage.color = color;
            Debug.LogWarning($"Fixed invisible slot image on {slotType} slot");
        }
    }

    // Handle clicking on equipment slot
    private void OnSlotClicked()
    {
        if (currentItem != null)
        {
            // Find inventory to put item back
            InventoryController inventory = InventoryController.Instance;
            if (inventory != null)
            {
                // Unequip and add back to inventory
                GameObject unequippedItem = UnequipCurrentItem();
                if (unequippedItem != null)
                {
                    // The add method is chosen by name through reflection and called with
                    // SendMessage, so the first name the inventory has wins; the call's result is
                    // not checked, so a full inventory is not detected here.
                    if (HasMethod(inventory, "AddItemToInventory"))
                    {
                        inventory.SendMessage("AddItemToInventory", unequippedItem, SendMessageOptions.DontRequireReceiver);
                    }
                    else if (HasMethod(inventory, "AddItem"))
                    {
                        inventory.SendMessage("AddItem", unequippedItem, SendMessageOptions.DontRequireReceiver);
                    }
                    else if (HasMethod(inventory, "AddToInventory"))
                    {
                        inventory.SendMessage("AddToInventory", unequippedItem, SendMessageOptions.DontRequireReceiver);
                    }
                    else
                    {
                        Debug.LogWarning("Could not find inventory add method, dropping item in world");
                        // Dropped two units above the slot's own position, which for a UI slot is
                        // a screen-space point rather than a spot near the player.
                        unequippedItem.transform.position = transform.position + Vector3.up * 2;
                        unequippedItem.SetActive(true);
                    }
                }
            }
            else
            {
                // No inventory, just drop the item
                GameObject unequippedItem = UnequipCurrentItem();
                if (unequippedItem != null)
                {
                    unequippedItem.transform.position = transform.position + Vector3.up * 2;
                    unequippedItem.SetActive(true);
                }
            }
        }
    }

    // Helper method to check if an inventory has a method
    private bool HasMethod(object obj, string methodName)
    {
        if (obj == null) return false;
        return obj.GetType().GetMethod(methodName) != null;
    }

    /// <summary>
    /// Weapons need a WeaponItem; the other slot types accept any Item, so a helmet slot would take
    /// boots.
    /// </summary>
    private bool CanEquipItem(GameObject item)
    {
        if (item == null) return false;

        switch (slotType)
        {
            case EquipmentType.Weapon:
                // Check if it's a weapon item
                return item.GetComponent<WeaponItem>() != null;
            case EquipmentType.Helmet:
            case EquipmentType.Armor:
            case EquipmentType.Boots:
            case EquipmentType.Accessory:
                // Check if it's an equipable item for later slots
                return item.GetComponent<Item>() != null;
            default:
                return false;
        }
    }

    // Method to handle when item is added to this slot
    public void OnItemAdded(GameObject item)
    {
        if (item != null)
        {
            Debug.Log($"OnItemAdded called for {item.name} on {slotType} slot");
            TryEquipItem(item);
        }
    }

    // Method to handle when item is removed from this slot
    public void OnItemRemoved()
    {
        Debug.Log($"OnItemRemoved called on {slotType} slot");
        // Don't automatically clear - let the inventory handle this
    }

    // Overloaded method to handle item removal with specific item
    public void OnItemRemoved(GameObject item)
    {
        Debug.Log($"OnItemRemoved called with {(item != null ? item.name : "null")} on {slotType} slot");
        if (item != null && currentItem == item)
        {
            currentItem = null;
            UpdateSlotUI();
        }
    }

    // Method to check if slot can accept an item dragged from inventory
    public bool CanAcceptItem(GameObject item)
    {
        if (item == null) return false;
        bool canAccept = CanEquipItem(item);
        Debug.Log($"CanAcceptItem: {item.name} -> {slotType} = {canAccept}");
        return canAccept;
    }

    // Method to get the currently equipped item
    public GameObject GetEquippedItem()
    {
        return currentItem;
    }

    // Method to check if slot has an equipped item
    public bool HasItemEquipped()
    {
        return currentItem != null;
    }

    // Method to check if slot is empty
    public bool IsEmpty()
    {
        return currentItem == null;
    }

    // Method to check if slot is occupied/has item
    public bool IsOccupied()
    {
        return currentItem != null;
    }

    // Method to get current item
    public GameObject GetItem()
    {
        return currentItem;
    }

    // Method to set item directly (used by drag and drop)
    public void SetItem(GameObject item)
    {
        TryEquipItem(item);
    }

    // Method to clear slot
    public void ClearSlot()
    {
        if (currentItem != null)
        {
            // Destroy the item completely instead of returning it
            Destroy(UnequipCurrentItem());

            // Update UI
            UpdateSlotUI();
        }
    }

    // Method to unequip item (return to inventory)
    public void UnequipItem()
    {
        Debug.Log($"UnequipItem called on {slotType} slot");

        if (currentItem != null)
        {
            // Get inventory and add back
            InventoryController inventory = InventoryController.Instance;
            if (inventory != null)
            {
                GameObject unequippedItem = UnequipCurrentItem();

                if (unequippedItem != null)
                {
                    try
                    {
                        if (HasMethod(inventory, "AddItemToInventory"))
                        {
                            inventory.SendMessage("AddItemToInventory", unequippedItem, SendMessageOptions.DontRequireReceiver);
                        }
                        else if (HasMethod(inventory, "AddItem"))
                        {
                            inventory.SendMessage("AddItem", unequippedItem, SendMessageOptions.DontRequireReceiver);
                        }
                        else if (HasMethod(inventory, "TryAddItem"))
                        {
                            inventory.SendMessage("TryAddItem", unequippedItem, SendMessageOptions.DontRequireReceiver);
                        }
                        else
                        {
                            Debug.LogWarning("Could not return item to inventory, destroying item");
                            Destroy(unequippedItem);
                        }
                    }
                    catch (System.Exception e)
                    {
                        Debug.LogError($"Error returning item to inventory: {e.Message}");
                        Destroy(unequippedItem);
                    }
                }
            }
            else
            {
                // No inventory found, just destroy the item
                Destroy(currentItem);
                currentItem = null;
                UpdateSlotUI();
            }
        }
    }

    // Add debug methods to diagnose issues
    [ContextMenu("Test Weapon Visual")]
    public void TestWeaponVisual()
    {
        if (slotType == EquipmentType.Weapon && currentItem != null)
        {
            WeaponItem weapon = currentItem.GetComponent<WeaponItem>();
            if (weapon != null)
            {
                Debug.Log($"Testing weapon visual for: {weapon.weaponName}");
                Debug.Log($"Weapon icon: {(weapon.weaponIcon != null ? weapon.weaponIcon.name : "NULL")}");

                if (weaponVisualController != null)
                {
                    weaponVisualController.OnWeaponEquipped(weapon);
                    Debug.Log("Re-notified WeaponVisualController");
                }
            }
        }
    }

    [ContextMenu("Debug Slot UI")]
    public void DebugSlotUI()
    {
        Debug.Log($"=== {slotType} Slot UI Debug ===");

        if (slotImage != null)
        {
            Debug.Log($"SlotImage Color: {slotImage.color}");
            Debug.Log($"SlotImage Sprite: {(slotImage.sprite != null ? slotImage.sprite.name : "null")}");
            Debug.Log($"SlotImage Alpha: {slotImage.color.a}");
        }
        else
        {
            Debug.LogError("SlotImage is null!");
        }

        Debug.Log($"Has Item: {currentItem != null}");
        Debug.Log($"GameObject Active: {gameObject.activeInHierarchy}");
        Debug.Log($"========================");
    }

    [ContextMenu("Force Fix UI")]
    public void ForceFixUI()
    {
        Debug.Log($"Force fixing UI for {slotType} slot...");

        if (slotImage != null)
        {
            if (currentItem == null)
            {
                // Set to a visible empty state
                slotImage.color = new Color(0.8f, 0.8f, 0.8f, 0.5f);
                slotImage.sprite = emptySlotSprite;
            }
            else
            {
                // Force white color to show item properly
                slotImage.color = Color.white;
            }
        }

        UpdateSlotUI();
        Debug.Log("UI fix complete");
    }

    // Save system methods
    public EquipmentSaveData GetSaveData()
    {
        EquipmentSaveData data = new EquipmentSaveData();

        try
        {
            data.slotType = slotType.ToString();
            data.hasItem = currentItem != null;

            if (currentItem != null)
            {
                // Get item name - prefer Item component name, fallback to GameObject name
                Item itemComponent = currentItem.GetComponent<Item>();
                if (itemComponent != null)
                {
                    data.itemName = itemComponent.Name;
                    data.itemID = itemComponent.ID.ToString();
                }
                else
                {
                    data.itemName = currentItem.name;
                    data.itemID = "0"; // Default ID if not found
                }

                // If it's a weapon, save weapon-specific data
                WeaponItem weaponItem = currentItem.GetComponent<WeaponItem>();
                if (weaponItem != null)
                {
                    data.weaponDamage = weaponItem.weaponDamage;
                    data.rangeModifier = weaponItem.rangeModifier;
                    data.attackSpeedModifier = weaponItem.attackSpeedModifier;
                    data.weaponName = weaponItem.weaponName;
                    data.weaponDescription = weaponItem.weaponDescription;
                    data.weaponType = weaponItem.weaponType.ToString();
                }
            }
            else
            {
                data.itemName = "";
                data.itemID = "";
            }

            Debug.Log($"Generated save data for {slotType}: {(data.hasItem ? data.itemName : "Empty")}");
        }
        catch (System.Exception e)
        {
            Debug.LogError($"Error creating save data for {slotType}: {e.Message}");
            // Return empty save data in case of error
            data.hasItem = false;
            data.itemName = "";
            data.itemID = "";
        }

        return data;
    }

    public void LoadSaveData(EquipmentSaveData saveData)
    {
        if (saveData == null)
        {
            Debug.LogWarning($"Null save data for {slotType} slot");
            return;
        }

        try
        {
            Debug.Log($"Loading save data for {slotType}: {(saveData.hasItem ? saveData.itemName : "Empty")}");

            // Clear current item first
            if (currentItem != null)
            {
                Destroy(UnequipCurrentItem());
            }

            // If no item, show empty slot
            if (!saveData.hasItem || string.IsNullOrEmpty(saveData.itemID))
            {
                UpdateSlotUI();
                Debug.Log($"Loaded empty slot for {slotType}");
                return;
            }

            // Find ItemDictionary
            if (itemDictionary == null)
            {
                itemDictionary = FindObjectOfType<ItemDictionary>();
            }

            if (itemDictionary == null)
            {
                Debug.LogError("ItemDictionary not found - cannot load equipment");
                return;
            }

            // Start has not run yet while the menu holding this slot was hidden at load
            if (playerAttack == null)
            {
                playerAttack = FindObjectOfType<PlayerAttack>();
                weaponVisualController = FindObjectOfType<WeaponVisualController>();
            }

            // Parse item ID
            if (!int.TryParse(saveData.itemID, out int itemID))
            {
                Debug.LogError($"Invalid item ID: {saveData.itemID}");
                return;
            }

            // Get item prefab
            GameObject itemPrefab = itemDictionary.GetItemPrefab(itemID);
            if (itemPrefab == null)
            {
                Debug.LogError($"Item prefab not found for ID: {itemID} ({saveData.itemName})");
                return;
            }

            // Instantiate the item
            GameObject itemInstance = Instantiate(itemPrefab, transform);
            // Instantiate appends "(Clone)"; copying the prefab name keeps saved and displayed
            // names matching.
            itemInstance.name = itemPrefab.name; // Remove (Clone) suffix

            // Validate that the item can be equipped in this slot
            if (!CanEquipItem(itemInstance))
            {
                Debug.LogError($"Item {saveData.itemName} cannot be equipped in {slotType} slot");
                Destroy(itemInstance);
                return;
            }

            // Apply weapon customizations if it's a weapon
            WeaponItem weaponItem = itemInstance.GetComponent<WeaponItem>();
            // Saved stats apply only when weaponDamage is above 0, so a record with zero damage
            // keeps the prefab's stats.
            if (weaponItem != null && slotType == EquipmentType.Weapon && saveData.weaponDamage > 0)
            {
                // Update weapon stats from save data
                weaponItem.weaponDamage = saveData.weaponDamage;
                weaponItem.rangeModifier = saveData.rangeModifier;
                weaponItem.attackSpeedModifier = saveData.attackSpeedModifier;

                // Update weapon name if one was saved
                if (!string.IsNullOrEmpty(saveData.weaponName))
                {
                    weaponItem.weaponName = saveData.weaponName;
                }

                if (!string.IsNullOrEmpty(saveData.weaponDescription))
                {
                    weaponItem.weaponDescription = saveData.weaponDescription;
                }

                // Parse weapon type
                if (System.Enum.TryParse<WeaponItem.WeaponType>(saveData.weaponType, out WeaponItem.WeaponType loadedWeaponType))
                {
                    weaponItem.weaponType = loadedWeaponType;
                }
            }

            // Directly set the item without going through TryEquipItem to avoid validation issues
            currentItem = itemInstance;
            currentItem.SetActive(false); // Hide in equipment slot

            // Notify relevant systems
            NotifyPlayerSystems();

            // Update UI
            UpdateSlotUI();

            Debug.Log($"Successfully loaded {saveData.itemName} into {slotType} slot");
        }
        catch (System.Exception e)
        {
            Debug.LogError($"Error loading save data for {slotType}: {e.Message}\nStack: {e.StackTrace}");

            // Ensure we clean up if something went wrong
            if (currentItem != null)
            {
                Destroy(currentItem);
                currentItem = null;
                UpdateSlotUI();
            }
        }
    }

    /// <summary>
    /// Unequips and destroys the item, so the weapon listeners drop its stats.
    /// </summary>
    public void ResetToEmpty()
    {
        try
        {
            if (currentItem != null)
            {
                Destroy(UnequipCurrentItem());
            }
            UpdateSlotUI();
            Debug.Log($"{slotType} slot reset to empty");
        }
        catch (System.Exception e)
        {
            Debug.LogError($"Error resetting {slotType} slot: {e.Message}");
        }
    }

    // Get weapon data from equipped weapon (for UI or other systems)
    public WeaponItem GetEquippedWeapon()
    {
        if (slotType != EquipmentType.Weapon || currentItem == null)
            return null;

        return currentItem.GetComponent<WeaponItem>();
    }

    // Get equipped item name (for UI)
    public string GetEquippedItemName()
    {
        if (currentItem == null)
            return "Empty";

        Item itemComponent = currentItem.GetComponent<Item>();
        if (itemComponent != null)
            return itemComponent.Name;

        return currentItem.name;
    }

    /// <summary>
    /// The numbers are explicit, but saves store the name through ToString, so renaming a member
    /// breaks loading of that slot while reordering does not.
    /// </summary>
    public enum EquipmentType
    {
        Weapon = 0,
        Helmet = 1,
        Armor = 2,
        Boots = 3,
        Accessory = 4
    }
}
