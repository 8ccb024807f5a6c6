using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Singleton that survives scene loads. Slot references are resolved once in Awake, and every
/// public method works from that cached list.
/// </summary>
public class EquipmentController : MonoBehaviour
{
    public static EquipmentController Instance { get; private set; }

    [Header("Equipment Slots")]
    [SerializeField] private EquipmentSlot weaponSlot;
    [SerializeField] private EquipmentSlot helmetSlot;
    [SerializeField] private EquipmentSlot armorSlot;
    [SerializeField] private EquipmentSlot bootsSlot;
    [SerializeField] private EquipmentSlot accessorySlot;

    private List<EquipmentSlot> allEquipmentSlots;
    private bool isInitialized = false;

    private void Awake()
    {
        // The first instance wins. A later copy comes with a reloaded scene: the live instance
        // finds that scene's slots again, and the copy destroys itself.
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
            InitializeEquipmentSlots();
        }
        else
        {
            Debug.LogWarning($"Duplicate EquipmentController found on {gameObject.name}. Destroying duplicate.");
            Instance.ForceReinitialize();
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// The check skips RegisterWithSaveController on a duplicate that is still pending destruction.
    /// </summary>
    private void Start()
    {
        // Only proceed if this is the authoritative instance
        if (Instance == this)
        {
            RegisterWithSaveController();
        }
    }

    /// <summary>
    /// Only the live instance clears Instance, so destroying a duplicate cannot null out the
    /// survivor.
    /// </summary>
    private void OnDestroy()
    {
        // Clear static instance reference only if this is the current instance
        if (Instance == this)
        {
            Instance = null;
        }
    }

    private void InitializeEquipmentSlots()
    {
        try
        {
            allEquipmentSlots = new List<EquipmentSlot>();

            // Find equipment slots if not assigned
            if (weaponSlot == null) weaponSlot = FindEquipmentSlot(EquipmentSlot.EquipmentType.Weapon);
            // Only fields left unassigned in the inspector are searched for. If several slots
            // share a type, the first one found is used and the rest are ignored.
            if (helmetSlot == null) helmetSlot = FindEquipmentSlot(EquipmentSlot.EquipmentType.Helmet);
            if (armorSlot == null) armorSlot = FindEquipmentSlot(EquipmentSlot.EquipmentType.Armor);
            if (bootsSlot == null) bootsSlot = FindEquipmentSlot(EquipmentSlot.EquipmentType.Boots);
            if (accessorySlot == null) accessorySlot = FindEquipmentSlot(EquipmentSlot.EquipmentType.Accessory);

            // Add non-null slots to the list
            if (weaponSlot != null) allEquipmentSlots.Add(weaponSlot);
            if (helmetSlot != null) allEquipmentSlots.Add(helmetSlot);
            if (armorSlot != null) allEquipmentSlots.Add(armorSlot);
            if (bootsSlot != null) allEquipmentSlots.Add(bootsSlot);
            if (accessorySlot != null) allEquipmentSlots.Add(accessorySlot);

            // This flag is set even when no slot was found. IsInitialized() additionally requires
            // at least one slot, so the two can disagree.
            isInitialized = true;
            Debug.Log($"EquipmentController initialized with {allEquipmentSlots.Count} equipment slots");
        }
        catch (Exception e)
        {
            Debug.LogError($"Error initializing equipment slots: {e.Message}");
            // The list may be partly filled here, but with the flag false every guarded method
            // returns early.
            isInitialized = false;
        }
    }

    private EquipmentSlot FindEquipmentSlot(EquipmentSlot.EquipmentType slotType)
    {
        try
        {
            // FindObjectsOfType skips inactive objects, so a slot on a disabled GameObject is not
            // found here. The whole scene is scanned again for each slot type.
            EquipmentSlot[] allSlots = FindObjectsOfType<EquipmentSlot>();
            return allSlots.FirstOrDefault(slot => slot != null && slot.slotType == slotType);
        }
        catch (Exception e)
        {
            Debug.LogError($"Error finding equipment slot {slotType}: {e.Message}");
            return null;
        }
    }

    private void RegisterWithSaveController()
    {
        Debug.Log("EquipmentController registered and ready for save/load operations");
    }

    #region Save/Load Integration

    /// <summary>
    /// Get save data for all equipment slots
    /// </summary>
    /// <returns>List of equipment save data</returns>
    public List<EquipmentSaveData> GetEquipmentSaveData()
    {
        var saveDataList = new List<EquipmentSaveData>();

        // Callers always get a list, never null. It is empty when not initialized.
        if (!isInitialized)
        {
            Debug.LogWarning("EquipmentController not initialized, returning empty equipment data");
            return saveDataList;
        }

        try
        {
            // Produces one entry per slot whose GetSaveData is non-null. An exception partway
            // through returns only the entries gathered so far.
            foreach (var slot in allEquipmentSlots)
            {
                if (slot != null)
                {
                    EquipmentSaveData slotData = slot.GetSaveData();
                    if (slotData != null)
                    {
                        saveDataList.Add(slotData);
                    }
                }
            }

            Debug.Log($"Generated save data for {saveDataList.Count} equipment slots");
        }
        catch (Exception e)
        {
            Debug.LogError($"Error getting equipment save data: {e.Message}");
        }

        return saveDataList;
    }

    /// <summary>
    /// Load equipment data from save data
    /// </summary>
    /// <param name="equipmentData">List of equipment save data to load</param>
    public void LoadEquipmentData(List<EquipmentSaveData> equipmentData)
    {
        if (!isInitialized)
        {
            Debug.LogWarning("EquipmentController not initialized, cannot load equipment data");
            return;
        }

        // Null or empty input is a no-op. Slots keep their current contents rather than being
        // cleared.
        if (equipmentData == null || equipmentData.Count == 0)
        {
            Debug.Log("No equipment data to load");
            return;
        }

        try
        {
            Debug.Log($"Loading equipment data for {equipmentData.Count} slots");

            // Entries are applied in list order. Two entries of the same type both go to the same
            // slot. If an exception occurs, entries already applied stay applied and the rest are
            // skipped.
            foreach (var slotData in equipmentData)
            {
                if (slotData != null)
                {
                    // Find the slot that matches this save data
                    EquipmentSlot targetSlot = FindSlotByType(slotData.slotType);

                    if (targetSlot != null)
                    {
                        targetSlot.LoadSaveData(slotData);
                    }
                    else
                    {
                        Debug.LogWarning($"Could not find equipment slot for type: {slotData.slotType}");
                    }
                }
            }

            Debug.Log("Equipment data loaded successfully");
        }
        catch (Exception e)
        {
            Debug.LogError($"Error loading equipment data: {e.Message}");
        }
    }

    /// <summary>
    /// Reset all equipment slots to empty state (for new game)
    /// </summary>
    public void ResetAllEquipment()
    {
        if (!isInitialized)
        {
            Debug.LogWarning("EquipmentController not initialized, cannot reset equipment");
            return;
        }

        try
        {
            Debug.Log("Resetting all equipment slots for new game");

            foreach (var slot in allEquipmentSlots)
            {
                if (slot != null)
                {
                    slot.ResetToEmpty();
                }
            }

            Debug.Log("All equipment slots reset successfully");
        }
        catch (Exception e)
        {
            Debug.LogError($"Error resetting equipment: {e.Message}");
        }
    }

    /// <summary>
    /// Find equipment slot by type name string
    /// </summary>
    /// <param name="slotTypeString">Slot type as string</param>
    /// <returns>EquipmentSlot or null if not found</returns>
    private EquipmentSlot FindSlotByType(string slotTypeString)
    {
        try
        {
            // Parse slot type from string
            if (Enum.TryParse<EquipmentSlot.EquipmentType>(slotTypeString, out EquipmentSlot.EquipmentType slotType))
            {
                return allEquipmentSlots.FirstOrDefault(slot => slot != null && slot.slotType == slotType);
            }
        }
        catch (Exception e)
        {
            Debug.LogError($"Error finding slot by type {slotTypeString}: {e.Message}");
        }

        return null;
    }

    #endregion

    #region Public Interface for Other Systems

    /// <summary>
    /// Get equipment slot by type
    /// </summary>
    /// <param name="slotType">Type of slot to find</param>
    /// <returns>EquipmentSlot or null if not found</returns>
    public EquipmentSlot GetEquipmentSlot(EquipmentSlot.EquipmentType slotType)
    {
        // Returns null rather than throwing when not initialized.
        if (!isInitialized || allEquipmentSlots == null)
        {
            return null;
        }

        return allEquipmentSlots.FirstOrDefault(slot => slot != null && slot.slotType == slotType);
    }

    /// <summary>
    /// Get equipped weapon (for other systems that need weapon data)
    /// </summary>
    /// <returns>Currently equipped WeaponItem or null</returns>
    public WeaponItem GetEquippedWeapon()
    {
        // Reads the weaponSlot field directly, with no initialization check. It returns null when
        // no weapon slot exists.
        return weaponSlot?.GetEquippedWeapon();
    }

    /// <summary>
    /// Check if equipment controller is ready for use
    /// </summary>
    /// <returns>True if initialized and ready</returns>
    public bool IsInitialized()
    {
        // False when initialization succeeded but found zero slots.
        return isInitialized && allEquipmentSlots != null && allEquipmentSlots.Count > 0;
    }

    /// <summary>
    /// Get count of equipped items
    /// </summary>
    /// <returns>Number of equipped items</returns>
    public int GetEquippedItemCount()
    {
        if (!isInitialized)
        {
            return 0;
        }

        int count = 0;
        try
        {
            foreach (var slot in allEquipmentSlots)
            {
                // A slot counts as equipped when currentItem is set, so the result ranges from 0
                // to the number of slots.
                if (slot != null && slot.currentItem != null)
                {
                    count++;
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogError($"Error counting equipped items: {e.Message}");
        }

        return count;
    }

    #endregion

    #region Debug and Utility Methods

    /// <summary>
    /// Force re-initialization (for debugging)
    /// </summary>
    public void ForceReinitialize()
    {
        Debug.Log("Force reinitializing EquipmentController...");
        // Fields that already hold a slot keep it. Only null fields are searched again, and a
        // destroyed slot compares equal to null, so it is searched for again too.
        isInitialized = false;
        InitializeEquipmentSlots();
    }

    /// <summary>
    /// Debug method to show equipment status
    /// </summary>
    [ContextMenu("Show Equipment Status")]
    public void ShowEquipmentStatus()
    {
        Debug.Log("=== EQUIPMENT STATUS ===");
        Debug.Log($"Instance Available: {Instance != null}");
        Debug.Log($"Initialized: {isInitialized}");
        Debug.Log($"Total Slots: {allEquipmentSlots?.Count ?? 0}");
        Debug.Log($"Equipped Items: {GetEquippedItemCount()}");

        if (allEquipmentSlots != null)
        {
            foreach (var slot in allEquipmentSlots)
            {
                if (slot != null)
                {
                    string itemName = slot.currentItem != null ? slot.currentItem.name : "Empty";
                    Debug.Log($"{slot.slotType}: {itemName}");
                }
                else
                {
                    Debug.LogWarning("Found null slot in equipment slots list");
                }
            }
        }
        else
        {
            Debug.LogWarning("allEquipmentSlots is null");
        }
        Debug.Log("=======================");
    }

    /// <summary>
    /// Find equipment slots manually (for debugging)
    /// </summary>
    [ContextMenu("Force Find Equipment Slots")]
    public void DebugFindEquipmentSlots()
    {
        Debug.Log("=== SEARCHING FOR EQUIPMENT SLOTS ===");

        // Find all equipment slot objects in scene
        EquipmentSlot[] foundSlots = FindObjectsOfType<EquipmentSlot>();
        Debug.Log($"Found {foundSlots.Length} EquipmentSlot objects in scene:");

        foreach (var slot in foundSlots)
        {
            if (slot != null)
            {
                Debug.Log($"  - {slot.name}: Type = {slot.slotType}, Active = {slot.gameObject.activeInHierarchy}");
            }
        }

        Debug.Log("===================================");
    }

    #endregion
}
