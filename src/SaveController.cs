/*
 * Saves the game to a single JSON file in the persistent data folder and rebuilds the scene from
 * it, and keeps one map area GameObject active at a time. On Start a coroutine finds the areas and
 * switches them off. It then polls for the inventory, hotbar, health, currency and equipment
 * components, and only after that reads the static menu flags to load the save, delete it and
 * start fresh, or load by default. Enemies, barrels, doors and NPCs come only from the lists
 * filled through the Register methods. Saving goes through CanSaveGame, ValidateComponents and
 * CreateSaveData, and loading falls back to StartFreshGame on any failure.
 */
using System.Collections.Generic;
using System.Linq;
using Cinemachine;
using UnityEngine;
using System.IO;
using System;
using System.Collections;
using System.Text;


/// <summary>
/// Holds no save data between calls: each save builds a new SaveData from the live components, and
/// each load pushes a parsed SaveData back into them.
/// </summary>
public class SaveController : MonoBehaviour
{
    /// <summary>
    /// When left empty in the Inspector, this list is filled at startup from active
    /// PolygonCollider2D objects whose names contain "area", "map" or "zone" in any case; the area
    /// methods switch these objects on and off.
    /// </summary>
    [Header("Area Management")]
    [SerializeField] private List<GameObject> allMapAreas = new List<GameObject>();
    /// <summary>
    /// Must match the name of a GameObject in allMapAreas before ActivateStartingArea or the first
    /// tier of FindStartingAreaBounds can use it; an empty value makes ActivateStartingArea take
    /// the first list entry instead.
    /// </summary>
    [SerializeField] private string startingAreaName = "StartingArea";

    /// <summary>
    /// Assigned at the start of InitializeAndLoad and read by HasSaveFile, DeleteSaveFile and
    /// LoadGame, so those calls depend on Start having run.
    /// </summary>
    private string saveLocation;
    /// <summary>
    /// These component references are filled by InitializeComponents and can still be null if
    /// WaitForCriticalComponents timed out; their users null-check them or run after
    /// ValidateComponents has passed.
    /// </summary>
    private InventoryController inventoryController;
    private HotbarController hotbarController;
    private PlayerHealth playerHealth;
    /// <summary>
    /// Chests are found by a scene search rather than by registration, and the search repeats only
    /// while this array is null or empty, so chests that appear after the first non-empty result
    /// are left out.
    /// </summary>
    private Chest[] chests;
    private EquipmentController equipmentController;
    private CurrencyController currencyController;
    
    /// <summary>
    /// Becomes true once the startup waits finish, just before the menu flags are handled; until
    /// then LoadGame returns at once and CanSaveGame refuses.
    /// </summary>
    private bool isFullyInitialized = false;
    private bool hasAttemptedLoad = false;
    /// <summary>
    /// True while InitializeAndLoad runs, so a repeated Start does not launch a second startup
    /// coroutine and IsReadyForDirectCalls reports false during the initial load.
    /// </summary>
    private bool isInitializing = false;
    
    /// <summary>
    /// Maps each area's GameObject name to the object; names need to be unique, because a later
    /// object with the same name replaces the earlier entry while DeactivateAllAreas still walks
    /// the full list.
    /// </summary>
    private Dictionary<string, GameObject> areaLookup = new Dictionary<string, GameObject>();
    /// <summary>
    /// Name of the area ActivateArea last switched on, or null after DeactivateAllAreas or after
    /// that area is switched off; it is saved and tried first by LoadActiveArea.
    /// </summary>
    private string currentActiveArea;

    /// <summary>
    /// Destroyed barrels are pruned from this list when barrels are saved or reset.
    /// </summary>
    private List<Barrel> registeredBarrels = new List<Barrel>();

    /// <summary>
    /// Static, so these request flags survive scene loads; the Directly methods set them when
    /// called before startup finishes, and HandleMenuRequests reads them and clears the one it acts
    /// on.
    /// </summary>
    public static bool ShouldLoadSave = false;
    public static bool IsNewGame = false;

    /// <summary>
    /// Save, load, reset and bench respawn act only on objects registered in these lists, and saved
    /// entries are matched back to them by ID.
    /// </summary>
    private List<EnemyHealth> registeredEnemies = new List<EnemyHealth>();    
    private List<Door> registeredDoors = new List<Door>();
    private List<WaypointMover> registeredNPCs = new List<WaypointMover>();

    /// <summary>
    /// Startup runs as a coroutine because it waits several frames and polls for other components
    /// before any load is attempted.
    /// </summary>
    void Start()
    {
        // Prevents a second concurrent startup when a startup coroutine is already running.
        if (!isInitializing)
        {
            StartCoroutine(InitializeAndLoad());
        }
    }

    /// <summary>
    /// The order matters. Areas are indexed and switched off first. The frame waits then let other
    /// objects finish their own startup, and components are polled. HandleMenuRequests comes last,
    /// because LoadGame returns immediately until isFullyInitialized is true. Worked example: even
    /// when every component is ready on the first poll, two end-of-frame yields, one fixed step,
    /// 0.1 s and 0.2 s still pass, which is at least about 0.3 s before any load.
    /// </summary>
    private IEnumerator InitializeAndLoad()
    {
        isInitializing = true;
        
        Debug.Log("SaveController: Starting initialization...");
        
        // There is one save slot, and every save, load, existence check and delete uses this same
        // path.
        saveLocation = Path.Combine(Application.persistentDataPath, "saveData.json");
        Debug.Log($"Save location: {saveLocation}");
        
        // Initialize area management FIRST
        InitializeAreaManagement();
        
        // Wait for scene to stabilize
        yield return new WaitForEndOfFrame();
        // The waits give other scripts' Start and first-frame setup time to run before their
        // singletons and IsInitialized results are polled.
        yield return new WaitForEndOfFrame();
        yield return new WaitForFixedUpdate();
        
        // Additional delay to ensure all managers are ready
        yield return new WaitForSeconds(0.1f);
        
        // Wait for all critical components to be ready
        yield return StartCoroutine(WaitForCriticalComponents());
        
        // Additional safety delay
        yield return new WaitForSeconds(0.2f);
        
        // Both flags are set before HandleMenuRequests so that the LoadGame it calls passes its
        // isFullyInitialized check.
        isFullyInitialized = true;
        hasAttemptedLoad = true;
        
        Debug.Log("SaveController: Initialization complete, checking menu flags...");
        Debug.Log($"SaveController flags - ShouldLoadSave: {ShouldLoadSave}, IsNewGame: {IsNewGame}");
        Debug.Log($"SimpleMainMenuManager flags - ShouldLoadSave: {SimpleMainMenuManager.ShouldLoadSave}, IsNewGame: {SimpleMainMenuManager.IsNewGame}");
        
        // Handle menu requests AFTER area system is initialized
        HandleMenuRequests();
        
        // Cleared only after the menu request has been handled, so IsReadyForDirectCalls stays
        // false through the synchronous part of the initial load or fresh-game setup.
        isInitializing = false;
    }
    
    /// <summary>
    /// Builds the area list and the name lookup, then switches every area off, so that a load or a
    /// fresh game can turn exactly one area back on.
    /// </summary>
    private void InitializeAreaManagement()
    {
        Debug.Log("Initializing area management system...");
        
        // Auto-find map areas if not manually assigned
        if (allMapAreas.Count == 0)
        {
            // FindObjectsOfType returns active objects only, so areas must be active in the scene
            // at startup to be discovered here. Example: "ForestZone" and "MAP_Cave" match through
            // ToLower, while "Room1" does not.
            PolygonCollider2D[] foundAreas = FindObjectsOfType<PolygonCollider2D>();
            foreach (var area in foundAreas)
            {
                if (!string.IsNullOrEmpty(area.name) && 
                    (area.name.ToLower().Contains("area") || 
                     area.name.ToLower().Contains("map") || 
                     area.name.ToLower().Contains("zone")))
                {
                    allMapAreas.Add(area.gameObject);
                }
            }
        }
        
        // Build lookup dictionary
        areaLookup.Clear();
        foreach (var area in allMapAreas)
        {
            if (area != null)
            {
                // The indexer, unlike Add, does not throw on a repeated name; it keeps the last
                // object with that name.
                areaLookup[area.name] = area;
            }
        }
        
        Debug.Log($"Found {allMapAreas.Count} map areas for management");
        
        // Start with all areas deactivated
        DeactivateAllAreas();
    }

    /// <summary>
    /// Acts on the first flag found set, in this order: SaveController load, SaveController new
    /// game, menu manager load, menu manager new game. Only that flag is cleared, and any others
    /// stay set. Example: if SaveController.ShouldLoadSave and SimpleMainMenuManager.IsNewGame are
    /// both true, the save is loaded and the menu manager's IsNewGame remains true. With no flag
    /// set, LoadGame still runs, and it starts fresh when no file exists.
    /// </summary>
    private void HandleMenuRequests()
    {
        // Check SaveController flags first
        if (ShouldLoadSave)
        {
            Debug.Log("Menu requested save load - loading game...");
            LoadGame();
            ShouldLoadSave = false;
            return;
        }

        if (IsNewGame)
        {
            Debug.Log("Menu requested new game - deleting save and loading fresh...");
            // A new game is a delete followed by a load: LoadGame then finds no file and goes to
            // StartFreshGame. If the delete fails, the failure is only logged and LoadGame loads
            // the existing file.
            DeleteSaveFile();
            LoadGame();
            IsNewGame = false;
            return;
        }

        // Also check SimpleMainMenuManager flags
        if (SimpleMainMenuManager.ShouldLoadSave)
        {
            Debug.Log("SimpleMainMenuManager requested save load - loading game...");
            LoadGame();
            SimpleMainMenuManager.ShouldLoadSave = false;
            return;
        }

        if (SimpleMainMenuManager.IsNewGame)
        {
            Debug.Log("SimpleMainMenuManager requested new game - deleting save and loading fresh...");
            DeleteSaveFile();
            LoadGame();
            SimpleMainMenuManager.IsNewGame = false;
            return;
        }

        // Default behavior - try to load existing save
        Debug.Log("No menu flags set, using default behavior...");
        LoadGame();
    }

    /// <summary>
    /// Polls once per fixed step, up to 200 times; at Unity's default 0.02 s fixed timestep that is
    /// about 4 seconds. On timeout it only logs and returns, so startup continues with whatever was
    /// found, and later code has to cope with null components.
    /// </summary>
    private IEnumerator WaitForCriticalComponents()
    {
        int maxAttempts = 200;
        int attempts = 0;
        
        Debug.Log("SaveController: Waiting for critical components...");
        
        while (attempts < maxAttempts)
        {
            // Try to find components each frame
            InitializeComponents();
            
            // InitializeComponents, called just before this check, fills only the fields that are
            // still null, so components found on an earlier poll are kept while the rest are
            // retried.
            if (AreAllCriticalComponentsReady())
            {
                Debug.Log("All critical components found and ready!");
                break;
            }
            
            // The counter is incremented after the readiness check, so a successful break always
            // leaves attempts below maxAttempts.
            attempts++;
            yield return new WaitForFixedUpdate();
        }
        
        // attempts reaches maxAttempts only when the loop ran out without hitting the break.
        if (attempts >= maxAttempts)
        {
            Debug.LogError("Failed to find all critical components after maximum attempts!");
            // Continue anyway - graceful degradation
        }
    }
    
    /// <summary>
    /// Hotbar, health and currency count as ready as soon as they are found, while inventory and
    /// equipment also need their own IsInitialized to return true. The status is logged on every
    /// poll, so a slow startup writes one line per fixed step.
    /// </summary>
    private bool AreAllCriticalComponentsReady()
    {
        bool inventoryReady = inventoryController != null && inventoryController.IsInitialized();
        bool hotbarReady = hotbarController != null;
        bool healthReady = playerHealth != null;
        bool currencyReady = currencyController != null;
        bool equipmentReady = equipmentController != null && equipmentController.IsInitialized();
        
        Debug.Log($"Component status - Inventory: {(inventoryReady ? "Ready" : "Not Ready")}, " +
                 $"Hotbar: {(hotbarReady ? "Ready" : "Not Ready")}, " +
                 $"Health: {(healthReady ? "Ready" : "Not Ready")}, " +
                 $"Currency: {(currencyReady ? "Ready" : "Not Ready")}, " +
                 $"Equipment: {(equipmentReady ? "Ready" : "Not Ready")}");
        
        return inventoryReady && hotbarReady && healthReady && currencyReady && equipmentReady;
    }
    
    /// <summary>
    /// Inventory and equipment try their static Instance first and fall back to a scene search;
    /// currency uses only CurrencyController.Instance, so it stays null until that instance exists.
    /// The "is null" tests compare the C# reference rather than Unity's destroyed-object equality,
    /// so a field that holds a destroyed component is not looked up again.
    /// </summary>
    private void InitializeComponents() 
    {
        // Outside play mode it returns at once and leaves every field as it was.
        if (!Application.isPlaying)
            return;
            
        try
        {
            if (inventoryController is null)
                inventoryController = InventoryController.Instance ?? FindObjectOfType<InventoryController>();
            
            if (hotbarController is null)
                hotbarController = FindObjectOfType<HotbarController>();
            
            if (playerHealth is null)
                playerHealth = FindObjectOfType<PlayerHealth>();

            if (currencyController is null)
                currencyController = CurrencyController.Instance;

            if (equipmentController is null)
                equipmentController = EquipmentController.Instance ?? FindObjectOfType<EquipmentController>();

            // Chests are searched once again only when no chest was found before.
            if (chests == null || chests.Length == 0)
                chests = FindObjectsOfType<Chest>();
                
            // The registration lists are initialized where they are declared, so these checks
            // recreate a list only if something has set it to null.
            if (registeredDoors == null)
                registeredDoors = new List<Door>();
                
            if (registeredNPCs == null)
                registeredNPCs = new List<WaypointMover>();

            if (registeredEnemies == null)
                registeredEnemies = new List<EnemyHealth>();
                
            if (registeredBarrels == null)
                registeredBarrels = new List<Barrel>();
        }
        catch (Exception e)
        {
            Debug.LogError($"Error initializing components: {e.Message}");
        }
    }

    // Area management methods
    public void ActivateArea(string areaName)
    {
        // An unknown or empty name only logs a warning and leaves the current area on. Otherwise
        // the previous area is switched off before the new one is switched on, so at most one
        // managed area is active through these calls. Example: with "Cave" active,
        // ActivateArea("Forest") deactivates Cave, clears currentActiveArea, and then activates
        // Forest and records it.
        if (string.IsNullOrEmpty(areaName) || !areaLookup.ContainsKey(areaName))
        {
            Debug.LogWarning($"Area '{areaName}' not found in area lookup");
            return;
        }
        
        // Deactivate current area first
        if (!string.IsNullOrEmpty(currentActiveArea) && currentActiveArea != areaName)
        {
            DeactivateArea(currentActiveArea);
        }
        
        // Activate the requested area
        GameObject area = areaLookup[areaName];
        // If the requested area is already active in the hierarchy, nothing is set, and that
        // includes currentActiveArea.
        if (area != null && !area.activeInHierarchy)
        {
            area.SetActive(true);
            currentActiveArea = areaName;
            Debug.Log($"Activated area: {areaName}");
        }
    }
    
    /// <summary>
    /// Unknown names are ignored without a log. currentActiveArea is cleared only when this call
    /// actually switches the named area off.
    /// </summary>
    public void DeactivateArea(string areaName)
    {
        if (string.IsNullOrEmpty(areaName) || !areaLookup.ContainsKey(areaName))
            return;
            
        GameObject area = areaLookup[areaName];
        if (area != null && area.activeInHierarchy)
        {
            area.SetActive(false);
            Debug.Log($"Deactivated area: {areaName}");
            
            if (currentActiveArea == areaName)
            {
                currentActiveArea = null;
            }
        }
    }
    
    /// <summary>
    /// Walks the list rather than the lookup, so areas that share a name are all switched off.
    /// currentActiveArea is cleared even when no area was active.
    /// </summary>
    public void DeactivateAllAreas()
    {
        Debug.Log("Deactivating all map areas...");
        
        foreach (var area in allMapAreas)
        {
            if (area != null && area.activeInHierarchy)
            {
                area.SetActive(false);
            }
        }
        
        currentActiveArea = null;
        Debug.Log($"Deactivated {allMapAreas.Count} areas");
    }
    
    /// <summary>
    /// Uses the configured starting area name; with no name set, it takes the first entry of
    /// allMapAreas.
    /// </summary>
    public void ActivateStartingArea()
    {
        if (!string.IsNullOrEmpty(startingAreaName))
        {
            ActivateArea(startingAreaName);
        }
        else
        {
            Debug.LogWarning("Starting area name not set - activating first available area");
            // Example: with startingAreaName empty and allMapAreas holding [Meadow, Cave], Meadow
            // is activated; with an empty list or a null first entry, only the warning is logged.
            if (allMapAreas.Count > 0 && allMapAreas[0] != null)
            {
                ActivateArea(allMapAreas[0].name);
            }
        }
    }
    
    /// <summary>
    /// Entry point for area changes. Empty names are dropped without a warning, and other names go
    /// through ActivateArea's lookup check.
    /// </summary>
    public void OnAreaTransition(string newAreaName)
    {
        if (!string.IsNullOrEmpty(newAreaName))
        {
            ActivateArea(newAreaName);
        }
    }
    
    /// <summary>
    /// Can be null, which LoadActiveArea treats as "fall back to the saved boundary name".
    /// </summary>
    public string GetCurrentActiveArea()
    {
        return currentActiveArea;
    }

    // ==================== PUBLIC METHODS FOR DIRECT CALLS ====================
    
    public void LoadGameDirectly()
    {
        // Before startup finishes, the request is stored in the static flags with IsNewGame
        // cleared, so the load wins; HandleMenuRequests acts on it once the components are ready.
        if (!isFullyInitialized)
        {
            Debug.LogWarning("SaveController not fully initialized yet, setting flag for later load");
            ShouldLoadSave = true;
            IsNewGame = false;
            return;
        }
        
        Debug.Log("Loading game directly from menu...");
        LoadGame();
    }
    
    public void StartNewGameDirectly()
    {
        // The deferred form sets IsNewGame and clears ShouldLoadSave, so HandleMenuRequests takes
        // the delete-and-fresh path instead of loading.
        if (!isFullyInitialized)
        {
            Debug.LogWarning("SaveController not fully initialized yet, setting flag for new game");
            ShouldLoadSave = false;
            IsNewGame = true;
            return;
        }
        
        Debug.Log("Starting new game directly from menu...");
        DeleteSaveFile();
        LoadGame();
    }
    
    /// <summary>
    /// False while the startup coroutine is still running, even after isFullyInitialized has become
    /// true.
    /// </summary>
    public bool IsReadyForDirectCalls()
    {
        return isFullyInitialized && !isInitializing;
    }

    // ==================== SAVE/LOAD ENTRY POINTS ====================

    public bool CanSaveGamePublic()
    {
        // Gives the same answer as CanSaveGame. On refusal it adds one summary line, where a
        // missing component is reported as false through the ?? operators.
        bool canSave = CanSaveGame();
        if (!canSave)
        {
            Debug.Log($"Save blocked. Fully initialized: {isFullyInitialized}, " +
                     $"Inventory initialized: {inventoryController?.IsInitialized() ?? false}, " +
                     $"Player dead: {playerHealth?.IsDead() ?? false}");
        }
        return canSave;
    }

    /// <summary>
    /// Saving happens only through SaveGameFromBench; this entry point only logs and writes
    /// nothing.
    /// </summary>
    public void ManualSave()
    {
        Debug.Log("Manual save disabled - use a bench to save your game");
    }

    /// <summary>
    /// Eligible enemies are respawned before SaveGame, so their restored state is what gets
    /// written. CanSaveGame is checked here and again inside SaveGame. If ValidateComponents, the
    /// player lookup or the confiner check then fails inside SaveGame, the enemies have still been
    /// respawned but nothing is written.
    /// </summary>
    public void SaveGameFromBench()
    {
        if (CanSaveGame())
        {
            RespawnEligibleEnemies();
            SaveGame();
            Debug.Log("Game saved from bench!");
        }
        else
        {
            Debug.LogWarning("Bench save blocked - conditions not met");
        }
    }

    /// <summary>
    /// Prunes destroyed enemies first, then lets each remaining enemy decide through
    /// CanRespawnOnBenchRest whether it comes back, and counts the ones that do for the log.
    /// </summary>
    private void RespawnEligibleEnemies()
    {
        if (registeredEnemies == null) return;
        
        // The lambda's == null uses Unity's equality, so destroyed components are removed as well
        // as true nulls.
        registeredEnemies.RemoveAll(enemy => enemy == null);
        
        int respawnedCount = 0;
        foreach (EnemyHealth enemy in registeredEnemies)
        {
            if (enemy != null && enemy.CanRespawnOnBenchRest())
            {
                enemy.RespawnFromBenchRest();
                respawnedCount++;
            }
        }
        
        if (respawnedCount > 0)
        {
            Debug.Log($"Respawned {respawnedCount} enemies from bench rest");
        }
    }

    /// <summary>
    /// Any exception is logged and reported as "no file".
    /// </summary>
    public bool HasSaveFile()
    {
        try
        {
            return File.Exists(saveLocation);
        }
        catch (Exception e)
        {
            Debug.LogError($"Error checking save file: {e.Message}");
            return false;
        }
    }

    /// <summary>
    /// A missing file is not an error. Failures are logged and swallowed, so callers cannot tell
    /// from the call whether the file is gone.
    /// </summary>
    public void DeleteSaveFile()
    {
        try
        {
            if (File.Exists(saveLocation))
            {
                File.Delete(saveLocation);
                Debug.Log("Save file deleted successfully!");
            }
        }
        catch (Exception e)
        {
            Debug.LogError($"Failed to delete save file: {e.Message}");
        }
    }

    // ==================== REGISTRATION METHODS ====================

    public void RegisterEnemyHealth(EnemyHealth enemyHealth)
    {
        // Duplicate registrations are ignored through Contains, which is a linear scan; the
        // enemy's ID is what LoadEnemiesState later matches saved entries against.
        if (enemyHealth == null) return;
        
        if (registeredEnemies == null)
            registeredEnemies = new List<EnemyHealth>();
        
        if (!registeredEnemies.Contains(enemyHealth))
        {
            registeredEnemies.Add(enemyHealth);
            Debug.Log($"Registered enemy: {enemyHealth.GetEnemyID()} ({enemyHealth.GetEnemyType()})");
        }
    }

    /// <summary>
    /// Removing an enemy that was never registered does nothing; once removed, an enemy is no
    /// longer saved, loaded, reset or respawned.
    /// </summary>
    public void UnregisterEnemyHealth(EnemyHealth enemyHealth)
    {
        if (enemyHealth == null || registeredEnemies == null) return;
        
        if (registeredEnemies.Contains(enemyHealth))
        {
            registeredEnemies.Remove(enemyHealth);
            Debug.Log($"Unregistered enemy: {enemyHealth.GetEnemyID()} ({enemyHealth.GetEnemyType()})");
        }
    }

    /// <summary>
    /// The per-type overloads only forward the EnemyHealth found on the same GameObject, so an
    /// enemy without one is never registered.
    /// </summary>
    public void RegisterEnemy(SlimeEnemy enemy)
    {
        if (enemy != null)
        {
            EnemyHealth enemyHealth = enemy.GetComponent<EnemyHealth>();
            if (enemyHealth != null)
            {
                RegisterEnemyHealth(enemyHealth);
            }
        }
    }

    /// <summary>
    /// Mirror of the slime overload: it removes the registration of the EnemyHealth on the same
    /// GameObject.
    /// </summary>
    public void UnregisterEnemy(SlimeEnemy enemy)
    {
        if (enemy != null)
        {
            EnemyHealth enemyHealth = enemy.GetComponent<EnemyHealth>();
            if (enemyHealth != null)
            {
                UnregisterEnemyHealth(enemyHealth);
            }
        }
    }

    /// <summary>
    /// Same forwarding as the slime overload; registrations from different enemy types share one
    /// list and one ID space.
    /// </summary>
    public void RegisterEnemy(BatEnemy enemy)
    {
        if (enemy != null)
        {
            EnemyHealth enemyHealth = enemy.GetComponent<EnemyHealth>();
            if (enemyHealth != null)
            {
                RegisterEnemyHealth(enemyHealth);
            }
        }
    }

    public void UnregisterEnemy(BatEnemy enemy)
    {
        if (enemy != null)
        {
            EnemyHealth enemyHealth = enemy.GetComponent<EnemyHealth>();
            if (enemyHealth != null)
            {
                UnregisterEnemyHealth(enemyHealth);
            }
        }
    }

    /// <summary>
    /// Same forwarding as the other overloads; a skeleton that has no EnemyHealth is left out
    /// silently.
    /// </summary>
    public void RegisterEnemy(SkeletonEnemy enemy)
    {
        if (enemy != null)
        {
            EnemyHealth enemyHealth = enemy.GetComponent<EnemyHealth>();
            if (enemyHealth != null)
            {
                RegisterEnemyHealth(enemyHealth);
            }
        }
    }

    public void UnregisterEnemy(SkeletonEnemy enemy)
    {
        if (enemy != null)
        {
            EnemyHealth enemyHealth = enemy.GetComponent<EnemyHealth>();
            if (enemyHealth != null)
            {
                UnregisterEnemyHealth(enemyHealth);
            }
        }
    }

    /// <summary>
    /// Duplicates are ignored. The barrel ID logged here is the key LoadBarrelsStateDelayed matches
    /// saved entries on.
    /// </summary>
    public void RegisterBarrel(Barrel barrel)
    {
        if (barrel == null) return;
        
        if (registeredBarrels == null)
            registeredBarrels = new List<Barrel>();
        
        if (!registeredBarrels.Contains(barrel))
        {
            registeredBarrels.Add(barrel);
            Debug.Log($"Registered barrel: {barrel.GetBarrelID()}");
        }
    }

    /// <summary>
    /// A barrel removed here is no longer saved, loaded or reset.
    /// </summary>
    public void UnregisterBarrel(Barrel barrel)
    {
        if (barrel == null || registeredBarrels == null) return;
        
        if (registeredBarrels.Contains(barrel))
        {
            registeredBarrels.Remove(barrel);
            Debug.Log($"Unregistered barrel: {barrel.GetBarrelID()}");
        }
    }

    /// <summary>
    /// Duplicates are ignored. GetDoorID is the key LoadDoorsState matches saved entries on.
    /// </summary>
    public void RegisterDoor(Door door)
    {
        if (door == null) return;
        
        if (registeredDoors == null)
            registeredDoors = new List<Door>();
        
        if (!registeredDoors.Contains(door))
        {
            registeredDoors.Add(door);
            Debug.Log($"Registered door: {door.GetDoorID()}");
        }
    }

    public void UnregisterDoor(Door door)
    {
        if (door == null || registeredDoors == null) return;
        
        if (registeredDoors.Contains(door))
        {
            registeredDoors.Remove(door);
            Debug.Log($"Unregistered door: {door.GetDoorID()}");
        }
    }

    /// <summary>
    /// NPCs are tracked as WaypointMover components, and GetNPCID is the key LoadNPCsState matches
    /// saved entries on.
    /// </summary>
    public void RegisterNPC(WaypointMover npc)
    {
        if (npc == null) return;
        
        if (registeredNPCs == null)
            registeredNPCs = new List<WaypointMover>();
        
        if (!registeredNPCs.Contains(npc))
        {
            registeredNPCs.Add(npc);
            Debug.Log($"Registered NPC: {npc.GetNPCID()}");
        }
    }

    public void UnregisterNPC(WaypointMover npc)
    {
        if (npc == null || registeredNPCs == null) return;
        
        if (registeredNPCs.Contains(npc))
        {
            registeredNPCs.Remove(npc);
            Debug.Log($"Unregistered NPC: {npc.GetNPCID()}");
        }
    }

    // ==================== SAVE METHODS ====================

    public void SaveGame()
    {
        // Refuses to write unless the controller is ready, the four required components pass
        // ValidateComponents, a Player-tagged object exists, and the camera confiner has a
        // boundary shape, because the boundary's GameObject name goes into the file. An exception
        // raised while the data is being built happens before WriteAllText, so the existing file
        // is left untouched.
        if (!CanSaveGame())
        {
            Debug.LogWarning("Cannot save game - conditions not met");
            return;
        }

        try
        {
            if (!ValidateComponents())
            {
                Debug.LogError("Component validation failed, cannot save game");
                return;
            }

            GameObject player = GameObject.FindGameObjectWithTag("Player");
            if (player == null)
            {
                Debug.LogError("Player not found, cannot save game");
                return;
            }

            CinemachineConfiner confiner = FindObjectOfType<CinemachineConfiner>();
            // The ?. chain treats a missing confiner, a null bounding shape and a null shape
            // object all as null.
            if (confiner?.m_BoundingShape2D?.gameObject == null)
            {
                Debug.LogError("CinemachineConfiner or boundary not found, cannot save game");
                return;
            }

            SaveData saveData = CreateSaveData(player, confiner);
            // Written pretty-printed. JsonUtility writes only fields it can serialize, so each
            // SaveData member needs a serializable type to reach the file.
            string json = JsonUtility.ToJson(saveData, true);
            // Overwrites the whole file in one call; there is no second slot or backup.
            File.WriteAllText(saveLocation, json);

            Debug.Log($"Game saved successfully! Saved {saveData.enemySaveData.Count} enemies and {saveData.equipmentSaveData.Count} equipment items.");
        }
        catch (Exception e)
        {
            Debug.LogError($"Failed to save game: {e.Message}\n{e.StackTrace}");
        }
    }

    /// <summary>
    /// Reads every subsystem at this moment. Helpers return empty lists or a default object when
    /// their source is missing, except GetHealthData, which returns null; LoadHealthData skips that
    /// null. The boundary is stored by GameObject name and is found again with GameObject.Find on
    /// load.
    /// </summary>
    private SaveData CreateSaveData(GameObject player, CinemachineConfiner confiner)
    {
        return new SaveData
        {
            playerPosition = player.transform.position,
            mapBoundary = confiner.m_BoundingShape2D.gameObject.name,
            currentActiveArea = currentActiveArea,
            
            inventorySaveData = inventoryController.GetInventoryItems() ?? new List<InventorySaveData>(),
            hotbarSaveData = hotbarController.GetHotbarItems() ?? new List<InventorySaveData>(),
            equipmentSaveData = GetEquipmentData(),
            
            chestSavaData = GetChestsState(),
            barrelSaveData = GetBarrelsState(),
            discoveredAreas = GetDiscoveredAreas(),
            healthSaveData = GetHealthData(),
            enemySaveData = GetEnemiesState(),
            doorSaveData = GetDoorsState(),      
            
            questProgressData = QuestController.Instance?.activateQuests ?? new List<QuestProgress>(),
            handInQuestIDs = QuestController.Instance?.handinQuestIDs ?? new List<string>(),
            npcSaveData = GetNPCsState(),      
            currencySaveData = GetCurrencyData()
        };
    }

    // ==================== LOAD METHODS ====================

    public void LoadGame()
    {
        // Once initialized, every failure path ends in StartFreshGame: no file, empty text, a null
        // parse result, or any exception. Example: right after DeleteSaveFile, File.Exists is
        // false and the call goes straight to StartFreshGame.
        if (!isFullyInitialized)
        {
            Debug.LogWarning("Cannot load game - SaveController not fully initialized");
            return;
        }
        
        bool hasSaveFile = File.Exists(saveLocation);
        
        if (!hasSaveFile)
        {
            Debug.Log("No save file exists - starting fresh game instead");
            StartFreshGame();
            return;
        }

        try
        {
            string json = File.ReadAllText(saveLocation);
            
            if (string.IsNullOrEmpty(json))
            {
                Debug.LogError("Save file is empty - starting fresh game");
                StartFreshGame();
                return;
            }
            
            SaveData saveData = JsonUtility.FromJson<SaveData>(json);
            
            if (saveData == null)
            {
                Debug.LogError("Failed to parse save data - starting fresh game");
                StartFreshGame();
                return;
            }
            
            Debug.Log("Loading existing save data...");
            // An exception thrown partway through LoadSaveData also lands in the catch below,
            // which then runs StartFreshGame over whatever had already been applied.
            LoadSaveData(saveData);
            Debug.Log("Existing save game loaded successfully!");
        }
        catch (Exception e)
        {
            Debug.LogError($"Failed to load game: {e.Message}");
            Debug.Log("Starting fresh game due to load error");
            StartFreshGame();
        }
    }

    /// <summary>
    /// The area is activated before the position and boundary because GameObject.Find in
    /// LoadMapBoundaryAndGenerate sees only active objects; if the saved boundary is one of the
    /// managed areas, it must be switched on to be found. Inventory and barrels are applied by
    /// coroutines that finish later, and every other step runs synchronously in the order written.
    /// </summary>
    private void LoadSaveData(SaveData saveData)
    {
        // Load areas first
        LoadActiveArea(saveData.currentActiveArea, saveData.mapBoundary);
        
        // Load player position
        LoadPlayerPosition(saveData.playerPosition);
        
        // Load map boundary
        LoadMapBoundaryAndGenerate(saveData.mapBoundary);
        
        // Load other systems
        LoadDiscoveredAreas(saveData.discoveredAreas);
        // Started but not awaited: the inventory and hotbar are filled once InventoryController
        // reports initialized, after this method has returned.
        StartCoroutine(LoadInventoryAndHotbar(saveData));
        LoadHealthData(saveData.healthSaveData);
        LoadChestStates(saveData.chestSavaData);
        // Barrel data is applied after a short delay, so it lands after the steps that follow
        // here.
        LoadBarrelsState(saveData.barrelSaveData);
        LoadEnemiesState(saveData.enemySaveData);
        LoadDoorsState(saveData.doorSaveData);
        LoadEquipmentData(saveData.equipmentSaveData);
        LoadCurrencyData(saveData.currencySaveData);
        LoadNPCsState(saveData.npcSaveData);
        LoadQuestData(saveData);
    }

    /// <summary>
    /// Chooses the saved active area first, then the saved boundary name, then the starting area.
    /// Example: a save with currentActiveArea null and mapBoundary "Cave" activates Cave. A chosen
    /// name missing from the lookup only warns, which leaves every area off.
    /// </summary>
    private void LoadActiveArea(string savedActiveArea, string mapBoundaryName)
    {
        Debug.Log($"Loading active area: {savedActiveArea ?? mapBoundaryName}");
        
        DeactivateAllAreas();
        
        if (!string.IsNullOrEmpty(savedActiveArea))
        {
            ActivateArea(savedActiveArea);
        }
        else if (!string.IsNullOrEmpty(mapBoundaryName))
        {
            ActivateArea(mapBoundaryName);
        }
        else
        {
            ActivateStartingArea();
        }
    }

    /// <summary>
    /// Without a Player-tagged object, the saved position is dropped silently.
    /// </summary>
    private void LoadPlayerPosition(Vector3 position)
    {
        GameObject player = GameObject.FindGameObjectWithTag("Player");
        if (player != null)
        {
            player.transform.position = position;
            Debug.Log($"Loaded player position: {position}");
        }
    }

    /// <summary>
    /// Points the confiner at the saved boundary's PolygonCollider2D and rebuilds the map from it.
    /// If the object has no collider, the confiner keeps its old shape and GenerateMap receives
    /// null. If no active object has that name, neither step runs; only an empty boundary name
    /// regenerates the map with null.
    /// </summary>
    private void LoadMapBoundaryAndGenerate(string mapBoundary)
    {
        if (!string.IsNullOrEmpty(mapBoundary))
        {
            GameObject mapBoundaryObject = GameObject.Find(mapBoundary);
            if (mapBoundaryObject != null)
            {
                PolygonCollider2D newBounds = mapBoundaryObject.GetComponent<PolygonCollider2D>();
                CinemachineConfiner confiner = FindObjectOfType<CinemachineConfiner>();
                
                if (confiner != null && newBounds != null)
                {
                    confiner.m_BoundingShape2D = newBounds;
                }
                
                if (MapController_Dynamic.Instance != null)
                {
                    MapController_Dynamic.Instance.GenerateMap(newBounds);
                }
            }
        }
        else if (MapController_Dynamic.Instance != null)
        {
            MapController_Dynamic.Instance.GenerateMap(null);
        }
    }

    /// <summary>
    /// Quest progress goes through LoadQuestProgress, while hand-in IDs are assigned straight to
    /// the field. Null lists in the file become empty lists.
    /// </summary>
    private void LoadQuestData(SaveData saveData)
    {
        if (QuestController.Instance != null)
        {
            QuestController.Instance.LoadQuestProgress(saveData.questProgressData ?? new List<QuestProgress>());
            QuestController.Instance.handinQuestIDs = saveData.handInQuestIDs ?? new List<string>();
        }
    }

    /// <summary>
    /// Blocks only on components that are present but not ready: a missing InventoryController or
    /// PlayerHealth does not block here, and SaveGame's ValidateComponents catches those cases. A
    /// dead player cannot save.
    /// </summary>
    private bool CanSaveGame()
    {
        if (!isFullyInitialized)
        {
            Debug.Log("Save blocked - SaveController not fully initialized");
            return false;
        }
            
        if (inventoryController != null && !inventoryController.IsInitialized())
        {
            Debug.Log("Save blocked - InventoryController not initialized");
            return false;
        }
            
        if (playerHealth != null && playerHealth.IsDead())
        {
            Debug.Log("Save blocked - player is dead");
            return false;
        }
        
        Debug.Log("Save conditions met - can save game");
        return true;
    }

    /// <summary>
    /// Requires inventory, hotbar, health and equipment, with IsInitialized also required for
    /// inventory and equipment. Currency is not required, because GetCurrencyData falls back to a
    /// default object. Outside play mode it reports success without checking anything.
    /// </summary>
    private bool ValidateComponents()
    {
        if (!Application.isPlaying)
            return true;
            
        bool inventoryReady = inventoryController != null && inventoryController.IsInitialized();
        bool hotbarReady = hotbarController != null;
        bool healthReady = playerHealth != null;
        bool equipmentReady = equipmentController != null && equipmentController.IsInitialized();
        
        bool allReady = inventoryReady && hotbarReady && healthReady && equipmentReady;
        
        if (!allReady)
        {
            StringBuilder debugInfo = new StringBuilder("Component validation failed:");
            if (!inventoryReady) debugInfo.Append(" InventoryController");
            if (!hotbarReady) debugInfo.Append(" HotbarController");
            if (!healthReady) debugInfo.Append(" PlayerHealth");
            if (!equipmentReady) debugInfo.Append(" EquipmentController");
            Debug.LogError(debugInfo.ToString());
        }
        
        return allReady;
    }

    /// <summary>
    /// Each reset helper catches its own exceptions, so one failing subsystem does not stop the
    /// rest; the outer catch covers only the calls made here directly. The starting area is
    /// switched on before ResetCameraBounds, so the keyword search in FindStartingAreaBounds, which
    /// sees only active objects, can find it. Barrels and inventory are reset by coroutines that
    /// finish after this method returns.
    /// </summary>
    private void StartFreshGame()
    {
        try
        {
            Debug.Log("Starting fresh game...");
            
            // Reset areas to starting area only
            DeactivateAllAreas();
            ActivateStartingArea();
            
            ResetPlayerToNewGameState();
            ResetCameraBounds();
            ResetCurrency();
            ResetEquipment();
            ResetNPCs();
            ResetBarrels();
            
            if (MapController_Dynamic.Instance != null)
            {
                // Discovery is cleared before GenerateMap(null), so the rebuilt map starts with
                // nothing discovered.
                MapController_Dynamic.Instance.ResetDiscovery();
                MapController_Dynamic.Instance.GenerateMap(null);
                Debug.Log("Map reset and regenerated");
            }
            
            ResetChests();
            ResetEnemies();
            ResetDoors();
            ResetQuests();
            
            StartCoroutine(SetupFreshInventory());
            
            Debug.Log("Fresh game setup complete!");
        }
        catch (Exception e)
        {
            Debug.LogError($"Error starting fresh game: {e.Message}");
        }
    }

    /// <summary>
    /// Without a SpawnPoint-tagged object the player stays where it is, but health and the static
    /// attack flag are still reset.
    /// </summary>
    private void ResetPlayerToNewGameState()
    {
        try
        {
            GameObject player = GameObject.FindGameObjectWithTag("Player");
            if (player != null)
            {
                Transform spawnPoint = GameObject.FindWithTag("SpawnPoint")?.transform;
                if (spawnPoint != null)
                {
                    player.transform.position = spawnPoint.position;
                    Debug.Log($"Player position reset to spawn point: {spawnPoint.position}");
                }
                
                PlayerHealth health = player.GetComponent<PlayerHealth>();
                if (health != null)
                {
                    health.ResetToMaxHealth();
                    Debug.Log("Player health reset to maximum");
                }
                
                var playerMovement = player.GetComponent<PlayerMovement>();
                if (playerMovement != null)
                {
                    // IsPlayerAttacking is static, so it keeps its value across scene changes; it
                    // is cleared here only when the player has a PlayerMovement component.
                    PlayerMovement.IsPlayerAttacking = false;
                    Debug.Log("Player movement state reset");
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogError($"Error resetting player state: {e.Message}");
        }
    }

    /// <summary>
    /// Without a confiner this only logs an error. When no bounds are found, the confiner keeps
    /// whatever shape it already had.
    /// </summary>
    private void ResetCameraBounds()
    {
        try
        {
            Debug.Log("Resetting camera bounds to starting area...");
            
            CinemachineConfiner confiner = FindObjectOfType<CinemachineConfiner>();
            if (confiner == null)
            {
                Debug.LogError("CinemachineConfiner not found - cannot reset camera bounds");
                return;
            }

            // Find the starting area bounds
            PolygonCollider2D startingAreaBounds = FindStartingAreaBounds();
            
            if (startingAreaBounds != null)
            {
                confiner.m_BoundingShape2D = startingAreaBounds;
                Debug.Log($"Camera bounds reset to starting area: {startingAreaBounds.name}");
            }
            else
            {
                Debug.LogWarning("Starting area bounds not found - camera bounds not reset");
            }
        }
        catch (Exception e)
        {
            Debug.LogError($"Error resetting camera bounds: {e.Message}");
        }
    }

    /// <summary>
    /// Tries four sources in order and returns the first hit: the managed area named
    /// startingAreaName; any active object whose lower-cased name contains starting, spawn, initial
    /// or begin; the Default-layer collider whose transform is nearest the SpawnPoint; and finally
    /// any PolygonCollider2D at all. It returns null only when the first tier fails and no active
    /// PolygonCollider2D exists.
    /// </summary>
    private PolygonCollider2D FindStartingAreaBounds()
    {
        // 1. Try to find via managed areas first
        if (!string.IsNullOrEmpty(startingAreaName) && areaLookup.ContainsKey(startingAreaName))
        {
            // The component is read through the lookup, so this tier works even while the area
            // object is inactive.
            PolygonCollider2D startingAreaBounds = areaLookup[startingAreaName].GetComponent<PolygonCollider2D>();
            if (startingAreaBounds != null)
            {
                Debug.Log($"Found starting area bounds from managed areas: {startingAreaName}");
                return startingAreaBounds;
            }
        }
        
        // 2. Try to find by common starting area names
        GameObject[] allGameObjects = FindObjectsOfType<GameObject>();
        // The search order of the scene is not defined, so when several names match, which one
        // wins is arbitrary. Example: "SpawnRoom" matches "spawn" through ToLower. Matching
        // objects without a PolygonCollider2D are skipped.
        string[] startingAreaKeywords = { "starting", "spawn", "initial", "begin" };
        
        foreach (GameObject obj in allGameObjects)
        {
            if (startingAreaKeywords.Any(keyword => obj.name.ToLower().Contains(keyword)))
            {
                PolygonCollider2D bounds = obj.GetComponent<PolygonCollider2D>();
                if (bounds != null)
                {
                    Debug.Log($"Found starting area bounds by keyword: {obj.name}");
                    return bounds;
                }
            }
        }
        
        // 3. Try to find by spawn point proximity
        Transform spawnPoint = GameObject.FindWithTag("SpawnPoint")?.transform;
        if (spawnPoint != null)
        {
            // Distance is measured to each collider's transform position, not to its shape.
            // Example: colliders whose transforms sit 3 and 10 units from the spawn point give the
            // one at 3.
            PolygonCollider2D[] nearbyBounds = FindObjectsOfType<PolygonCollider2D>()
                .Where(bounds => bounds.gameObject.layer == LayerMask.NameToLayer("Default"))
                .OrderBy(bounds => Vector2.Distance(spawnPoint.position, bounds.transform.position))
                .ToArray();
                
            if (nearbyBounds.Length > 0)
            {
                Debug.Log($"Found closest bounds to spawn point: {nearbyBounds[0].name}");
                return nearbyBounds[0];
            }
        }
        
        // 4. Fallback to first available
        PolygonCollider2D fallbackBounds = FindObjectOfType<PolygonCollider2D>();
        if (fallbackBounds != null)
        {
            Debug.LogWarning($"Using fallback bounds: {fallbackBounds.name}");
        }
        
        return fallbackBounds;
    }

    /// <summary>
    /// Polls each fixed step until InventoryController exists and reports initialized, then passes
    /// empty lists to both the inventory and the hotbar.
    /// </summary>
    private IEnumerator SetupFreshInventory()
    {
        while (inventoryController == null || !inventoryController.IsInitialized())
            yield return new WaitForFixedUpdate();
            
        inventoryController?.SetInventoryItems(new List<InventorySaveData>());
        hotbarController?.SetHotbarItems(new List<InventorySaveData>());
        Debug.Log("Fresh game inventory setup complete");
    }

    /// <summary>
    /// Prunes destroyed NPCs, then returns each remaining one to its initial state; the count in
    /// the log covers only the live ones.
    /// </summary>
    private void ResetNPCs()
    {
        try
        {
            if (registeredNPCs != null)
            {
                registeredNPCs.RemoveAll(npc => npc == null);
                
                int resetCount = 0;
                foreach (WaypointMover npc in registeredNPCs)
                {
                    if (npc != null)
                    {
                        npc.ResetToInitialState();
                        resetCount++;
                    }
                }
                Debug.Log($"Reset {resetCount} NPCs to initial state");
            }
        }
        catch (Exception e)
        {
            Debug.LogError($"Error resetting NPCs: {e.Message}");
        }
    }

    /// <summary>
    /// Same prune-then-reset pattern as the NPCs, applied to registered doors.
    /// </summary>
    private void ResetDoors()
    {
        try
        {
            if (registeredDoors != null)
            {
                registeredDoors.RemoveAll(door => door == null);
                
                int resetCount = 0;
                foreach (Door door in registeredDoors)
                {
                    if (door != null)
                    {
                        door.ResetToInitialState();
                        resetCount++;
                    }
                }
                Debug.Log($"Reset {resetCount} doors to initial state");
            }
        }
        catch (Exception e)
        {
            Debug.LogError($"Error resetting doors: {e.Message}");
        }
    }

    /// <summary>
    /// Equipment is reset only through the found controller; a missing one is only logged.
    /// </summary>
    private void ResetEquipment()
    {
        try
        {
            if (equipmentController != null)
            {
                equipmentController.ResetAllEquipment();
                Debug.Log("Equipment reset for fresh game");
            }
            else
            {
                Debug.LogWarning("EquipmentController not found - cannot reset equipment");
            }
        }
        catch (Exception e)
        {
            Debug.LogError($"Error resetting equipment: {e.Message}");
        }
    }

    /// <summary>
    /// Uses the controller taken from CurrencyController.Instance during startup; if it was never
    /// found, currency is left as it is.
    /// </summary>
    private void ResetCurrency()
    {
        try
        {
            if (currencyController != null)
            {
                currencyController.ResetCurrency();
                Debug.Log("Currency reset for fresh game");
            }
            else
            {
                Debug.LogWarning("CurrencyController not found - cannot reset currency");
            }
        }
        catch (Exception e)
        {
            Debug.LogError($"Error resetting currency: {e.Message}");
        }
    }

    /// <summary>
    /// Closes every chest in the searched array, since chests come from a scene search rather than
    /// from registration.
    /// </summary>
    private void ResetChests()
    {
        try
        {
            if (chests != null)
            {
                foreach (Chest chest in chests)
                {
                    if (chest != null)
                    {
                        chest.SetOpened(false);
                    }
                }
                Debug.Log($"Reset {chests.Length} chests to closed state");
            }
        }
        catch (Exception e)
        {
            Debug.LogError($"Error resetting chests: {e.Message}");
        }
    }

    /// <summary>
    /// All quest state is delegated to QuestController's own reset.
    /// </summary>
    private void ResetQuests()
    {
        try
        {
            if (QuestController.Instance != null)
            {
                QuestController.Instance.ResetAllQuestData();
                Debug.Log("Quest system reset via QuestController.ResetAllQuestData()");
            }
            else
            {
                Debug.LogWarning("QuestController.Instance is null - cannot reset quest system");
            }
        }
        catch (Exception e)
        {
            Debug.LogError($"Error resetting quests: {e.Message}");
        }
    }

    /// <summary>
    /// Prunes destroyed enemies, then resets every live one, whether or not it could respawn at a
    /// bench.
    /// </summary>
    private void ResetEnemies()
    {
        try
        {
            if (registeredEnemies != null)
            {
                registeredEnemies.RemoveAll(enemy => enemy == null);
                
                int resetCount = 0;
                foreach (EnemyHealth enemy in registeredEnemies)
                {
                    if (enemy != null)
                    {
                        enemy.ResetToInitialState();
                        resetCount++;
                    }
                }
                Debug.Log($"Reset {resetCount} enemies to initial state");
            }
        }
        catch (Exception e)
        {
            Debug.LogError($"Error resetting enemies: {e.Message}");
        }
    }

    /// <summary>
    /// Runs through a delayed coroutine, so barrels are reset after StartFreshGame has returned.
    /// </summary>
    private void ResetBarrels()
    {
        StartCoroutine(ResetBarrelsDelayed());
    }

    /// <summary>
    /// Waits two end-of-frame yields and 0.2 s, so barrels that register in the meantime are
    /// included; the reset covers the list as it stands after the wait, not at the call.
    /// </summary>
    private IEnumerator ResetBarrelsDelayed()
    {
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        
        yield return new WaitForSeconds(0.2f);
        
        try
        {
            if (registeredBarrels != null)
            {
                registeredBarrels.RemoveAll(barrel => barrel == null);
                
                int resetCount = 0;
                foreach (Barrel barrel in registeredBarrels)
                {
                    if (barrel != null)
                    {
                        barrel.ResetToInitialState();
                        resetCount++;
                    }
                }
                Debug.Log($"Reset {resetCount} barrels to initial state (should be empty)");
            }
            else
            {
                Debug.Log("No barrels registered yet to reset");
            }
        }
        catch (Exception e)
        {
            Debug.LogError($"Error resetting barrels: {e.Message}");
        }
    }

    // ==================== DATA GATHERING METHODS ====================

    private List<EnemySaveData> GetEnemiesState() 
    {
        // Walks the list backwards so that RemoveAt on a destroyed entry does not shift indexes
        // still to be visited; the saved list therefore comes out in reverse registration order.
        // Example: registered [A, destroyed B, C] saves [C, A] and leaves the list as [A, C].
        if (!Application.isPlaying)
            return new List<EnemySaveData>();
            
        if (registeredEnemies == null)
            return new List<EnemySaveData>();
        
        List<EnemySaveData> enemyStates = new List<EnemySaveData>(registeredEnemies.Count);
        
        try
        {
            for (int i = registeredEnemies.Count - 1; i >= 0; i--)
            {
                if (registeredEnemies[i] == null)
                {
                    registeredEnemies.RemoveAt(i);
                    continue;
                }

                // An enemy that returns null data is skipped but stays registered.
                EnemySaveData data = registeredEnemies[i].GetSaveData();
                if (data != null)
                {
                    enemyStates.Add(data);
                }
            }
            
            if (Application.isPlaying)
            {
                Debug.Log($"Saving {enemyStates.Count} enemies");
            }
        }
        catch (Exception e)
        {
            // On an exception, the entries gathered so far are still returned, so the save can
            // hold a partial enemy list.
            Debug.LogError($"Error getting enemies state: {e.Message}");
        }
        
        return enemyStates;
    }

    /// <summary>
    /// Matches each saved entry to the first registered enemy with the same ID. Saved entries
    /// without a match only warn, and registered enemies missing from the save keep their current
    /// state. Each lookup scans the whole list, so the cost grows with the number of saved entries
    /// times the number of registered enemies.
    /// </summary>
    private void LoadEnemiesState(List<EnemySaveData> enemiesData)
    {
        if (enemiesData == null)
        {
            Debug.Log("No enemy data to load");
            return;
        }
        
        Debug.Log($"Loading {enemiesData.Count} enemies");
        
        try
        {
            if (registeredEnemies == null)
                registeredEnemies = new List<EnemyHealth>();
            
            foreach (EnemySaveData enemyData in enemiesData)
            {
                // Entries without an ID can never match, so they are skipped.
                if (enemyData == null || string.IsNullOrEmpty(enemyData.enemyID))
                    continue;
                
                EnemyHealth enemy = registeredEnemies.FirstOrDefault(e => 
                    e != null && e.GetEnemyID() == enemyData.enemyID);
                    
                if (enemy != null)
                {
                    enemy.LoadSaveData(enemyData);
                    Debug.Log($"Loaded enemy: {enemyData.enemyID} ({enemyData.enemyType}) at position {enemyData.position}");
                }
                else
                {
                    Debug.LogWarning($"Could not find enemy with ID: {enemyData.enemyID}");
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogError($"Error loading enemies state: {e.Message}");
        }
    }

    /// <summary>
    /// Same backwards prune-and-collect pattern as GetEnemiesState, so barrel entries are also
    /// saved in reverse registration order.
    /// </summary>
    private List<BarrelSaveData> GetBarrelsState() 
    {
        if (!Application.isPlaying)
            return new List<BarrelSaveData>();
            
        if (registeredBarrels == null)
            return new List<BarrelSaveData>();
        
        List<BarrelSaveData> barrelStates = new List<BarrelSaveData>(registeredBarrels.Count);
        
        try
        {
            for (int i = registeredBarrels.Count - 1; i >= 0; i--)
            {
                if (registeredBarrels[i] == null)
                {
                    registeredBarrels.RemoveAt(i);
                    continue;
                }

                BarrelSaveData data = registeredBarrels[i].GetSaveData();
                if (data != null)
                {
                    barrelStates.Add(data);
                }
            }
            
            if (Application.isPlaying)
            {
                Debug.Log($"Saving {barrelStates.Count} barrels");
            }
        }
        catch (Exception e)
        {
            Debug.LogError($"Error getting barrels state: {e.Message}");
        }
        
        return barrelStates;
    }

    /// <summary>
    /// A null list leaves the barrels as they are; otherwise the data is applied after the same
    /// delay that the barrel reset uses.
    /// </summary>
    private void LoadBarrelsState(List<BarrelSaveData> barrelsData)
    {
        if (barrelsData == null)
        {
            Debug.Log("No barrel data to load - barrels will remain empty");
            return;
        }
        
        Debug.Log($"Loading {barrelsData.Count} barrels");
        
        StartCoroutine(LoadBarrelsStateDelayed(barrelsData));
    }

    /// <summary>
    /// The wait lets barrels that register during the next frames be found by ID. The list passed
    /// in is the one read from the file at load time.
    /// </summary>
    private IEnumerator LoadBarrelsStateDelayed(List<BarrelSaveData> barrelsData)
    {
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        
        yield return new WaitForSeconds(0.2f);
        
        try
        {
            if (registeredBarrels == null)
                registeredBarrels = new List<Barrel>();
            
            foreach (BarrelSaveData barrelData in barrelsData)
            {
                if (barrelData == null || string.IsNullOrEmpty(barrelData.barrelID))
                    continue;
                
                Barrel barrel = registeredBarrels.FirstOrDefault(b => 
                    b != null && b.GetBarrelID() == barrelData.barrelID);
                    
                if (barrel != null)
                {
                    barrel.LoadSaveData(barrelData);
                    Debug.Log($"Loaded barrel: {barrelData.barrelID} with {barrelData.barrelItems.Count} items");
                }
                else
                {
                    Debug.LogWarning($"Could not find barrel with ID: {barrelData.barrelID}");
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogError($"Error loading barrels state: {e.Message}");
        }
    }

    /// <summary>
    /// A missing controller or an exception yields a newly constructed CurrencySaveData rather than
    /// null.
    /// </summary>
    private CurrencySaveData GetCurrencyData()
    {
        try
        {
            if (currencyController != null)
            {
                return currencyController.GetCurrencySaveData();
            }
        }
        catch (Exception e)
        {
            Debug.LogError($"Error getting currency data: {e.Message}");
        }
        return new CurrencySaveData();
    }

    /// <summary>
    /// Falls back to an empty list, so a save made without the controller writes no equipment.
    /// </summary>
    private List<EquipmentSaveData> GetEquipmentData()
    {
        try
        {
            if (equipmentController != null)
            {
                return equipmentController.GetEquipmentSaveData();
            }
        }
        catch (Exception e)
        {
            Debug.LogError($"Error getting equipment data: {e.Message}");
        }
        return new List<EquipmentSaveData>();
    }

    /// <summary>
    /// Unlike enemies and barrels, destroyed doors are pruned with RemoveAll first, and the rest
    /// are saved in registration order.
    /// </summary>
    private List<DoorSaveData> GetDoorsState()
    {
        List<DoorSaveData> doorStates = new List<DoorSaveData>();
        
        try
        {
            if (registeredDoors == null)
                return doorStates;
            
            registeredDoors.RemoveAll(door => door == null);
            
            foreach (Door door in registeredDoors)
            {
                if (door != null)
                {
                    DoorSaveData data = door.GetSaveData();
                    if (data != null)
                    {
                        doorStates.Add(data);
                    }
                }
            }
            
            Debug.Log($"Saving {doorStates.Count} doors");
        }
        catch (Exception e)
        {
            Debug.LogError($"Error getting doors state: {e.Message}");
        }
        
        return doorStates;
    }

    /// <summary>
    /// Same RemoveAll-then-collect pattern as doors, so NPCs are saved in registration order.
    /// </summary>
    private List<NPCSaveData> GetNPCsState()
    {
        List<NPCSaveData> npcStates = new List<NPCSaveData>();
        
        try
        {
            if (registeredNPCs == null)
                return npcStates;
            
            registeredNPCs.RemoveAll(npc => npc == null);
            
            foreach (WaypointMover npc in registeredNPCs)
            {
                if (npc != null)
                {
                    NPCSaveData data = npc.GetSaveData();
                    if (data != null)
                    {
                        npcStates.Add(data);
                    }
                }
            }
            
            Debug.Log($"Saving {npcStates.Count} NPCs");
        }
        catch (Exception e)
        {
            Debug.LogError($"Error getting NPCs state: {e.Message}");
        }
        
        return npcStates;
    }

    /// <summary>
    /// Returns null rather than a default object when PlayerHealth is missing or throws, and
    /// LoadHealthData treats that null as "keep current health".
    /// </summary>
    private HealthSaveData GetHealthData()
    {
        try
        {
            if (playerHealth != null)
            {
                return playerHealth.GetHealthSaveData();
            }
        }
        catch (Exception e)
        {
            Debug.LogError($"Error getting health data: {e.Message}");
        }
        return null;
    }

    /// <summary>
    /// ToList gives the SaveData its own list, built from the controller's discovered areas.
    /// </summary>
    private List<string> GetDiscoveredAreas()
    {
        try
        {
            if (MapController_Dynamic.Instance != null)
            {
                return MapController_Dynamic.Instance.GetDiscoveredAreas().ToList();
            }
        }
        catch (Exception e)
        {
            Debug.LogError($"Error getting discovered areas: {e.Message}");
        }
        return new List<string>();
    }

    /// <summary>
    /// Each live chest is reduced to its ID and opened flag.
    /// </summary>
    private List<ChestSavaData> GetChestsState()
    {
        List<ChestSavaData> chestStates = new List<ChestSavaData>();
        
        try
        {
            if (chests != null)
            {
                foreach (Chest chest in chests)
                {
                    if (chest != null)
                    {
                        ChestSavaData chestData = new ChestSavaData
                        {
                            chestID = chest.ChestID,
                            isOpened = chest.IsOpened
                        };
                        chestStates.Add(chestData);
                    }
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogError($"Error getting chest states: {e.Message}");
        }
        
        return chestStates;
    }

    // ==================== LOAD DATA METHODS ====================
    
    private void LoadNPCsState(List<NPCSaveData> npcsData)
    {
        // Same ID-matching approach as enemies: saved NPCs with no registered match only warn, and
        // unmatched registered NPCs are left as they are.
        if (npcsData == null)
        {
            Debug.Log("No NPC data to load");
            return;
        }
        
        Debug.Log($"Loading {npcsData.Count} NPCs");
        
        try
        {
            if (registeredNPCs == null)
                registeredNPCs = new List<WaypointMover>();
            
            foreach (NPCSaveData npcData in npcsData)
            {
                if (npcData == null || string.IsNullOrEmpty(npcData.npcID))
                    continue;
                
                WaypointMover npc = registeredNPCs.FirstOrDefault(n => 
                    n != null && n.GetNPCID() == npcData.npcID);
                    
                if (npc != null)
                {
                    npc.LoadSaveData(npcData);
                    Debug.Log($"Loaded NPC: {npcData.npcID} at position {npcData.position}");
                }
                else
                {
                    Debug.LogWarning($"Could not find NPC with ID: {npcData.npcID}");
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogError($"Error loading NPCs state: {e.Message}");
        }
    }

    /// <summary>
    /// Doors are matched by doorID against the registered list; entries without an ID are skipped.
    /// </summary>
    private void LoadDoorsState(List<DoorSaveData> doorsData)
    {
        if (doorsData == null)
        {
            Debug.Log("No door data to load");
            return;
        }
        
        Debug.Log($"Loading {doorsData.Count} doors");
        
        try
        {
            if (registeredDoors == null)
                registeredDoors = new List<Door>();
            
            foreach (DoorSaveData doorData in doorsData)
            {
                if (doorData == null || string.IsNullOrEmpty(doorData.doorID))
                    continue;
                
                Door door = registeredDoors.FirstOrDefault(d => 
                    d != null && d.GetDoorID() == doorData.doorID);
                    
                if (door != null)
                {
                    door.LoadSaveData(doorData);
                    Debug.Log($"Loaded door: {doorData.doorID} - Unlocked={doorData.isUnlocked}, Open={doorData.isOpen}");
                }
                else
                {
                    Debug.LogWarning($"Could not find door with ID: {doorData.doorID}");
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogError($"Error loading doors state: {e.Message}");
        }
    }

    /// <summary>
    /// The saved list is passed on as read, even when it is null.
    /// </summary>
    private void LoadEquipmentData(List<EquipmentSaveData> equipmentData)
    {
        try
        {
            if (equipmentController != null)
            {
                equipmentController.LoadEquipmentData(equipmentData);
                Debug.Log("Equipment data loaded successfully!");
            }
            else
            {
                Debug.LogWarning("EquipmentController not found - cannot load equipment data");
            }
        }
        catch (Exception e)
        {
            Debug.LogError($"Error loading equipment data: {e.Message}");
        }
    }

    /// <summary>
    /// The saved object is passed on as read.
    /// </summary>
    private void LoadCurrencyData(CurrencySaveData currencyData)
    {
        try
        {
            if (currencyController != null)
            {
                currencyController.LoadCurrencyData(currencyData);
                Debug.Log("Currency data loaded successfully!");
            }
            else
            {
                Debug.LogWarning("CurrencyController not found - cannot load currency data");
            }
        }
        catch (Exception e)
        {
            Debug.LogError($"Error loading currency data: {e.Message}");
        }
    }

    /// <summary>
    /// Waits for InventoryController to report initialized before writing. The hotbar is filled
    /// after the inventory but does not wait on HotbarController, and null saved lists are replaced
    /// with empty ones.
    /// </summary>
    private IEnumerator LoadInventoryAndHotbar(SaveData saveData)
    {
        while (inventoryController == null || !inventoryController.IsInitialized())
            yield return new WaitForFixedUpdate();
            
        if (inventoryController != null)
        {
            inventoryController.SetInventoryItems(saveData.inventorySaveData ?? new List<InventorySaveData>());
            Debug.Log("Loaded inventory data");
        }
        
        if (hotbarController != null)
        {
            hotbarController.SetHotbarItems(saveData.hotbarSaveData ?? new List<InventorySaveData>());
            Debug.Log("Loaded hotbar data");
        }
    }

    /// <summary>
    /// A null HealthSaveData, which is what gets saved when PlayerHealth was missing, leaves the
    /// current health unchanged.
    /// </summary>
    private void LoadHealthData(HealthSaveData healthData)
    {
        try
        {
            if (playerHealth != null && healthData != null)
            {
                playerHealth.LoadHealthData(healthData);
                Debug.Log("Health data loaded successfully!");
            }
        }
        catch (Exception e)
        {
            Debug.LogError($"Error loading health data: {e.Message}");
        }
    }

    /// <summary>
    /// Resets discovery before replaying the saved names, so areas discovered in the current
    /// session but missing from the save end up undiscovered; an empty or null list leaves nothing
    /// discovered.
    /// </summary>
    private void LoadDiscoveredAreas(List<string> discoveredAreas)
    {
        try
        {
            if (MapController_Dynamic.Instance != null)
            {
                MapController_Dynamic.Instance.ResetDiscovery();
                
                if (discoveredAreas != null && discoveredAreas.Count > 0)
                {
                    foreach (string areaName in discoveredAreas)
                    {
                        if (!string.IsNullOrEmpty(areaName))
                        {
                            MapController_Dynamic.Instance.DiscoverArea(areaName);
                        }
                    }
                    Debug.Log($"Loaded {discoveredAreas.Count} discovered areas");
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogError($"Error loading discovered areas: {e.Message}");
        }
    }

    /// <summary>
    /// Iterates the scene's chests and looks up each one's saved entry by ChestID. Chests without
    /// an entry keep their current opened state, and saved entries for chests not in the scene are
    /// ignored.
    /// </summary>
    private void LoadChestStates(List<ChestSavaData> chestStates)
    {
        try
        {
            if (chestStates != null && chests != null)
            {
                foreach (Chest chest in chests)
                {
                    if (chest != null)
                    {
                        var chestData = chestStates.FirstOrDefault(c => c != null && c.chestID == chest.ChestID);
                        if (chestData != null)
                        {
                            chest.SetOpened(chestData.isOpened);
                        }
                    }
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogError($"Error loading chest states: {e.Message}");
        }
    }

}
