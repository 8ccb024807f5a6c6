using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

/// <summary>
/// Component for interactable barrel containers that store items
/// </summary>
public class Barrel : MonoBehaviour, IInteractable
{
    /// <summary>
    /// Slot container that stores items, opens its UI beside the player inventory while pausing
    /// play, and saves its contents by slot index.
    /// </summary>
    [Header("Barrel Settings")]
    [SerializeField] public int storageSlots = 12;
    public GameObject slotPrefab;
    public string barrelID;
    private List<Slot> barrelSlots = new List<Slot>();

    [Header("UI References")]
    public GameObject barrelUI;
    public Transform slotContainer;
    public GameObject inventoryMenu; // Reference to the player's inventory

    private bool isOpen = false;
    private InventoryController inventoryController;
    private bool hasBeenInitializedBySaveSystem = false;
    private bool wasPausedBeforeOpening = false; // Track previous state

    private void Start()
    {
        // The ID is made from the scene and the x and y position, so two barrels at one spot share
        // it and moving a barrel changes it; set barrelID by hand to keep such saves matching.
        if (string.IsNullOrEmpty(barrelID))
        {
            // Use more stable ID based on position and scene
            barrelID = $"Barrel_{gameObject.scene.name}_{transform.position.x:F1}_{transform.position.y:F1}";
        }
        inventoryController = InventoryController.Instance;
        InitializeBarrelSlots();

        if (barrelUI != null)
        {
            barrelUI.SetActive(false);
        }

        // Register with save system after a proper delay
        StartCoroutine(RegisterWithSaveSystemWhenReady());
    }

    /// <summary>
    /// Registration is deferred by two frame ends and 0.1 seconds so the SaveController can be
    /// found after it initialises.
    /// </summary>
    private System.Collections.IEnumerator RegisterWithSaveSystemWhenReady()
    {
        // Wait for all scripts to initialize properly
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame(); // Extra frame for SaveController
        yield return new WaitForSeconds(0.1f); // Small delay

        SaveController saveController = FindObjectOfType<SaveController>();
        if (saveController != null)
        {
            saveController.RegisterBarrel(this);
            Debug.Log($"Barrel {barrelID} registered with save system");
        }
        else
        {
            Debug.LogWarning("SaveController not found - barrel will not be saved");
        }
    }

    private void OnDestroy()
    {
        // Unregister from save system when destroyed
        SaveController saveController = FindObjectOfType<SaveController>();
        if (saveController != null)
        {
            saveController.UnregisterBarrel(this);
        }

        // Restore time scale if barrel was destroyed while open
        if (isOpen && !wasPausedBeforeOpening)
        {
            PauseController.SetPause(false);
        }
    }

    /// <summary>
    /// Get the unique ID of this barrel for save system
    /// </summary>
    public string GetBarrelID()
    {
        return barrelID;
    }

    /// <summary>
    /// Create save data for this barrel
    /// </summary>
    public BarrelSaveData GetSaveData()
    {
        BarrelSaveData saveData = new BarrelSaveData
        {
            barrelID = barrelID,
            position = transform.position,
            barrelItems = new List<InventorySaveData>()
        };

        // Save items from barrel slots by slot index
        for (int i = 0; i < barrelSlots.Count; i++)
        {
            Slot slot = barrelSlots[i];
            if (slot != null && slot.currentItem != null)
            {
                Item item = slot.currentItem.GetComponent<Item>();
                if (item != null)
                {
                    InventorySaveData itemData = new InventorySaveData
                    {
                        itemID = item.ID,
                        quantity = item.quantity,
                        slotIndex = i
                    };
                    saveData.barrelItems.Add(itemData);
                }
            }
        }

        Debug.Log($"Barrel {barrelID} saved with {saveData.barrelItems.Count} items");
        return saveData;
    }

    /// <summary>
    /// Load barrel data from save file
    /// </summary>
    public void LoadSaveData(BarrelSaveData saveData)
    {
        if (saveData == null)
        {
            return;
        }

        Debug.Log($"Loading barrel {barrelID} with {saveData.barrelItems.Count} items");

        // Clear existing items first
        ClearAllItems();

        // Mark as initialized so we don't spawn default items
        hasBeenInitializedBySaveSystem = true;

        // Load items from save data
        ItemDictionary itemDictionary = FindObjectOfType<ItemDictionary>();
        if (itemDictionary == null)
        {
            Debug.LogError("ItemDictionary not found - cannot load barrel items");
            return;
        }

        foreach (InventorySaveData itemData in saveData.barrelItems)
        {
            // Entries whose slot index is outside the current slot count are skipped, which
            // matters if storageSlots has shrunk.
            if (itemData.slotIndex >= 0 && itemData.slotIndex < barrelSlots.Count)
            {
                GameObject itemPrefab = itemDictionary.GetItemPrefab(itemData.itemID);
                if (itemPrefab != null)
                {
                    // Instantiate the item prefab
                    GameObject item = Instantiate(itemPrefab, barrelSlots[itemData.slotIndex].transform);

                    // Set quantity
                    Item itemComponent = item.GetComponent<Item>();
                    if (itemComponent != null)
                    {
                        itemComponent.quantity = itemData.quantity;
                        itemComponent.UpdateQuantityDisplay();
                    }

                    // Center the item within the slot
                    RectTransform itemRect = item.GetComponent<RectTransform>();
                    if (itemRect != null)
                    {
                        itemRect.anchoredPosition = Vector2.zero;
                        itemRect.localScale = Vector3.one;
                    }

                    // Put item in slot
                    barrelSlots[itemData.slotIndex].currentItem = item;
                    barrelSlots[itemData.slotIndex].OnItemAdded(item);
                }
            }
        }
    }

    /// <summary>
    /// Reset barrel to empty state
    /// </summary>
    public void ResetToInitialState()
    {
        Debug.Log($"Resetting barrel {barrelID} to initial state");
        ClearAllItems();
        hasBeenInitializedBySaveSystem = true;
    }

    /// <summary>
    /// Clear all items from barrel slots
    /// </summary>
    private void ClearAllItems()
    {
        Debug.Log($"Clearing all items from barrel {barrelID}");
        foreach (Slot slot in barrelSlots)
        {
            if (slot != null && slot.currentItem != null)
            {
                GameObject item = slot.currentItem;
                slot.OnItemRemoved(item);
                // DestroyImmediate removes the item at once, so slots are empty before a load
                // fills them again in the same frame.
                DestroyImmediate(item);
                slot.currentItem = null;
            }
        }
    }

    /// <summary>
    /// Instantiate and initialize all barrel slots
    /// </summary>
    private void InitializeBarrelSlots()
    {
        if (slotPrefab == null || slotContainer == null)
        {
            Debug.LogError("Barrel: Missing slot prefab or container reference!");
            return;
        }

        // Clear any existing slots
        for (int i = slotContainer.childCount - 1; i >= 0; i--)
        {
            // Existing children are removed immediately, from the last so none is skipped, and the
            // container holds exactly storageSlots fresh slots.
            DestroyImmediate(slotContainer.GetChild(i).gameObject);
        }

        barrelSlots.Clear();

        // Create storage slots
        for (int i = 0; i < storageSlots; i++)
        {
            GameObject newSlot = Instantiate(slotPrefab, slotContainer);
            Slot slotComponent = newSlot.GetComponent<Slot>();

            if (slotComponent != null)
            {
                slotComponent.currentItem = null;
                barrelSlots.Add(slotComponent);

                // Add barrel-specific component
                BarrelSlot barrelSlot = newSlot.GetComponent<BarrelSlot>();
                if (barrelSlot == null)
                {
                    barrelSlot = newSlot.AddComponent<BarrelSlot>();
                }
                // Each slot is linked back to this barrel; slots without a Slot component are
                // neither counted nor linked.
                barrelSlot.parentBarrel = this;
            }
        }

        Debug.Log($"Initialized {barrelSlots.Count} empty barrel slots for {barrelID}");
    }

    // IInteractable Implementation
    public bool CanInteract()
    {
        // Only allow interaction if player is alive
        return PauseController.CanOpenMenu();
    }

    public void Interact()
    {
        if (!isOpen && PauseController.CanOpenMenu())
        {
            Debug.Log("Barrel: Opening via Interact()");
            // Opening waits until the frame ends, likely so the same key press isn't also read as
            // a close.
            StartCoroutine(OpenBarrelWithDelay());
        }
    }

    private System.Collections.IEnumerator OpenBarrelWithDelay()
    {
        yield return new WaitForEndOfFrame();
        OpenBarrel();
    }

    // Barrel Functions
    public void OpenBarrel()
    {
        if (isOpen) return;

        // Check if player can open menu (is alive)
        if (!PauseController.CanOpenMenu())
        {
            Debug.Log("Cannot open barrel - player is dead");
            return;
        }

        // Store the current pause state before opening
        wasPausedBeforeOpening = PauseController.IsGamePaused;

        // Pause the game if not already paused
        if (!wasPausedBeforeOpening)
        {
            PauseController.SetPause(true);
            Debug.Log("Game paused due to barrel opening");
        }

        isOpen = true;

        // Register with input handler
        BarrelInputHandler.Instance.RegisterOpenBarrel(this);

        // Open barrel UI
        if (barrelUI != null)
        {
            barrelUI.SetActive(true);
        }

        // Open player inventory
        if (inventoryMenu != null)
        {
            inventoryMenu.SetActive(true);
        }
        else if (inventoryController != null)
        {
            // With no inventoryMenu set, the inventory is opened through the controller by
            // reflection.
            TryOpenInventory();
        }

        Debug.Log("Barrel opened");
    }

    public void CloseBarrel()
    {
        if (!isOpen) return;

        isOpen = false;

        // Unregister from input handler
        BarrelInputHandler.Instance.UnregisterBarrel(this);

        // Close barrel UI
        if (barrelUI != null)
        {
            barrelUI.SetActive(false);
        }

        // Close player inventory
        if (inventoryMenu != null)
        {
            inventoryMenu.SetActive(false);
        }
        else if (inventoryController != null)
        {
            TryCloseInventory();
        }

        // Restore the pause state that existed before opening the barrel
        if (!wasPausedBeforeOpening)
        {
            PauseController.SetPause(false);
            Debug.Log("Game unpaused due to barrel closing");
        }
        // If it was already paused before, leave it paused

        Debug.Log("Barrel closed");
    }

    /// <summary>
    /// Calls the first public method found by these names, taking no parameters or one bool;
    /// otherwise it shows a public inventoryPanel field. Failures are logged, not thrown.
    /// </summary>
    private void TryOpenInventory()
    {
        try
        {
            // Common inventory opening methods
            var methods = new string[] { "OpenInventory", "ShowInventory", "ToggleInventory", "SetInventoryActive" };

            foreach (string methodName in methods)
            {
                var method = inventoryController.GetType().GetMethod(methodName);
                if (method != null)
                {
                    if (method.GetParameters().Length == 0)
                    {
                        method.Invoke(inventoryController, null);
                        return;
                    }
                    else if (method.GetParameters().Length == 1 && method.GetParameters()[0].ParameterType == typeof(bool))
                    {
                        method.Invoke(inventoryController, new object[] { true });
                        return;
                    }
                }
            }

            // If no public method found, try to access inventory panel directly
            var fieldInfo = inventoryController.GetType().GetField("inventoryPanel");
            if (fieldInfo != null)
            {
                GameObject inventoryPanel = fieldInfo.GetValue(inventoryController) as GameObject;
                if (inventoryPanel != null)
                {
                    inventoryPanel.SetActive(true);
                }
            }
        }
        catch (System.Exception e)
        {
            Debug.LogWarning($"Could not open inventory: {e.Message}");
        }
    }

    /// <summary>
    /// Mirror of TryOpenInventory, passing false to a method that takes one bool.
    /// </summary>
    private void TryCloseInventory()
    {
        try
        {
            // Common inventory closing methods
            var methods = new string[] { "CloseInventory", "HideInventory", "ToggleInventory", "SetInventoryActive" };

            foreach (string methodName in methods)
            {
                var method = inventoryController.GetType().GetMethod(methodName);
                if (method != null)
                {
                    if (method.GetParameters().Length == 0)
                    {
                        method.Invoke(inventoryController, null);
                        return;
                    }
                    else if (method.GetParameters().Length == 1 && method.GetParameters()[0].ParameterType == typeof(bool))
                    {
                        method.Invoke(inventoryController, new object[] { false });
                        return;
                    }
                }
            }

            // If no public method found, try to access inventory panel directly
            var fieldInfo = inventoryController.GetType().GetField("inventoryPanel");
            if (fieldInfo != null)
            {
                GameObject inventoryPanel = fieldInfo.GetValue(inventoryController) as GameObject;
                if (inventoryPanel != null)
                {
                    inventoryPanel.SetActive(false);
                }
            }
        }
        catch (System.Exception e)
        {
            Debug.LogWarning($"Could not close inventory: {e.Message}");
        }
    }

    // Public methods for external access
    public bool IsOpen()
    {
        return isOpen;
    }

    public List<Slot> GetBarrelSlots()
    {
        return barrelSlots;
    }

    public bool TryAddItem(GameObject item)
    {
        if (item == null) return false;

        Item itemComponent = item.GetComponent<Item>();
        if (itemComponent == null) return false;

        // Try to stack with existing items
        foreach (Slot slot in barrelSlots)
        {
            if (slot.currentItem != null)
            {
                Item existingItem = slot.currentItem.GetComponent<Item>();
                if (existingItem != null && existingItem.ID == itemComponent.ID)
                {
                    // An item is merged only when the whole quantity fits one stack; otherwise it
                    // goes to an empty slot instead of being split.
                    if (existingItem.CanAddToStack(itemComponent.quantity))
                    {
                        existingItem.AddToStack(itemComponent.quantity);
                        return true;
                    }
                }
            }
        }

        // Find empty slot
        foreach (Slot slot in barrelSlots)
        {
            if (slot.currentItem == null)
            {
                slot.currentItem = item;
                item.transform.SetParent(slot.transform);
                item.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
                item.transform.localScale = Vector3.one;
                slot.OnItemAdded(item);
                return true;
            }
        }

        return false; // Barrel is full
    }

    public bool TryRemoveItem(GameObject item)
    {
        foreach (Slot slot in barrelSlots)
        {
            if (slot.currentItem == item)
            {
                // The slot's currentItem is not cleared here.
                slot.OnItemRemoved(item);
                return true;
            }
        }
        return false;
    }
}
