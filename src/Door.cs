using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

/// <summary>
/// Door MonoBehaviour that handles animated door opening and closing using existing animations.
/// Attach to a door prefab with the required animator, sprite, and optional audio components.
/// Uses the existing "Closed", "Opening", "Open", "Closing" animation names.
/// </summary>
public class Door : MonoBehaviour, IInteractable
{
    /// <summary>
    /// Saved state is matched to this door by this ID, so two doors sharing one ID would overwrite
    /// each other's saved state.
    /// </summary>
    [Header("Door Identity")]
    [SerializeField] private string doorID = ""; // Unique identifier for this door
    
    [Header("Door Unlock Conditions")]
    [SerializeField] private bool requiresUnlock = false;
    /// <summary>
    /// Only consulted when requiresUnlock is true; with requiresUnlock off the door always opens
    /// regardless of this flag.
    /// </summary>
    [SerializeField] private bool isUnlocked = false;
    
    [Header("Unlock Messages")]
    [SerializeField] private string lockedMessage = "This door is locked.";
    [SerializeField] private string unlockedMessage = "The door is now unlocked!";
    
    [Header("Quest Requirements")]
    [SerializeField] private string requiredQuestID = "";
    [SerializeField] private bool questMustBeComplete = true; // if false, quest just needs to be active
    
    [Header("Item Requirements")]
    [SerializeField] private int requiredItemID = 0;
    [SerializeField] private int requiredItemQuantity = 1;
    
    [Header("Level Requirements")]
    [SerializeField] private int requiredPlayerLevel = 0;
    
    [Header("Sprite Rendering")]
    [SerializeField] private Animator doorAnimator;
    [SerializeField] private bool useAnimation = true;
    [SerializeField] private string openAnimationTrigger = "Open";
    [SerializeField] private string closeAnimationTrigger = "Close";
    
    [Header("Door Settings")]
    [SerializeField] private bool isOpen = false;
    [SerializeField] private bool canInteract = true;
    [SerializeField] private float interactionCooldown = 1f;
    [SerializeField] private SpriteRenderer spriteRenderer;
    
    /// <summary>
    /// Sorting layer names must exist in the project's tag and layer settings for the renderer to
    /// use them.
    /// </summary>
    [SerializeField] private string collisionLayer = "Collision";
    [SerializeField] private string walkInFrontLayer = "WalkInFront";
    
    [Header("Colliders")]
    [SerializeField] private Collider2D doorCollider;
    [SerializeField] private Collider2D interactionTrigger;
    
    [Header("Audio (Optional)")]
    [SerializeField] private AudioSource audioSource;
    [SerializeField] private AudioClip openSound;
    [SerializeField] private AudioClip closeSound;
    
    private bool isAnimating = false;
    private Coroutine currentAnimation;

    void Start()
    {
        // Generate unique ID if not set
        if (string.IsNullOrEmpty(doorID))
        {
            // Runs before registration so the SaveController never sees an empty ID from this
            // door.
            GenerateUniqueID();
        }
        
        // Register this door with the SaveController
        RegisterWithSaveController();
        
        // Auto-find animator if not assigned
        if (doorAnimator == null)
        {
            doorAnimator = GetComponent<Animator>();
        }
        
        // Auto-find sprite renderer if not assigned
        if (spriteRenderer == null)
        {
            spriteRenderer = GetComponent<SpriteRenderer>();
        }
        
        // Auto-find colliders if not assigned
        if (doorCollider == null || interactionTrigger == null)
        {
            // The first trigger collider becomes the interaction trigger and the first solid one
            // the blocking collider; with several of each, later ones are ignored.
            Collider2D[] colliders = GetComponents<Collider2D>();
            foreach (Collider2D col in colliders)
            {
                if (col.isTrigger && interactionTrigger == null)
                {
                    interactionTrigger = col;
                }
                else if (!col.isTrigger && doorCollider == null)
                {
                    doorCollider = col;
                }
            }
        }
        
        // Auto-find audio source if not assigned
        if (audioSource == null)
        {
            audioSource = GetComponent<AudioSource>();
        }
        
        // Set initial door state
        SetDoorState(isOpen);
    }
    
    void OnDestroy()
    {
        // Unregister from SaveController when destroyed
        UnregisterFromSaveController();
    }
    
    /// <summary>
    /// Generates a unique ID for this door based on its location and scene.
    /// </summary>
    private void GenerateUniqueID()
    {
        // Create ID from scene name and position
        string sceneName = gameObject.scene.name;
        Vector3 position = transform.position;
        // Positions rounded to one decimal, e.g. (3.04, -1.96, 0) gives "Door_Town_3.0_-2.0_0.0";
        // doors closer than about 0.1 units apart can get the same ID, and moving a door changes
        // its ID and orphans its old save entry.
        doorID = $"Door_{sceneName}_{position.x:F1}_{position.y:F1}_{position.z:F1}";
        
        Debug.Log($"Generated Door ID: {doorID}");
    }
    
    /// <summary>
    /// Registers this door with the SaveController.
    /// </summary>
    private void RegisterWithSaveController()
    {
        // A door spawned with no SaveController in the scene is never registered and so is not
        // saved.
        SaveController saveController = FindObjectOfType<SaveController>();
        if (saveController != null)
        {
            saveController.RegisterDoor(this);
        }
    }
    
    /// <summary>
    /// Unregisters this door from the SaveController.
    /// </summary>
    private void UnregisterFromSaveController()
    {
        SaveController saveController = FindObjectOfType<SaveController>();
        if (saveController != null)
        {
            saveController.UnregisterDoor(this);
        }
    }
    
    /// <summary>
    /// Gets the door's unique ID.
    /// </summary>
    public string GetDoorID()
    {
        return doorID;
    }
    
    /// <summary>
    /// Gets the current save data for this door.
    /// </summary>
    public DoorSaveData GetSaveData()
    {
        DoorSaveData saveData = new DoorSaveData
        {
            doorID = doorID,
            isUnlocked = isUnlocked,
            isOpen = isOpen,
            position = transform.position
        };
        
        Debug.Log($"Door {doorID}: Saving data - Unlocked={saveData.isUnlocked}, Open={saveData.isOpen}");
        return saveData;
    }
    
    /// <summary>
    /// Loads save data and applies it to this door.
    /// </summary>
    public void LoadSaveData(DoorSaveData saveData)
    {
        if (saveData == null)
        {
            Debug.LogWarning($"Door {doorID}: SaveData is null, using default state");
            return;
        }
        
        Debug.Log($"Door {doorID}: Loading data - Unlocked={saveData.isUnlocked}, Open={saveData.isOpen}");
        
        // Apply saved state
        bool oldUnlocked = isUnlocked;
        // Loading overwrites the flags directly without running unlock checks, sound or the
        // interaction coroutine.
        isUnlocked = saveData.isUnlocked;
        Debug.Log($"Door {doorID}: Unlock state changed from {oldUnlocked} to {isUnlocked}");
        
        bool oldOpen = isOpen;
        isOpen = saveData.isOpen;
        Debug.Log($"Door {doorID}: Open state changed from {oldOpen} to {isOpen}");
        
        // Update visual state immediately
        SetDoorState(isOpen);
        
        // If using animation, properly set the animator state after a frame
        if (useAnimation && doorAnimator != null)
        {
            // Without this, the animator would keep playing its default state, so a door loaded
            // open could visually sit closed while its collider is already disabled.
            StartCoroutine(SetAnimatorStateAfterLoad(isOpen));
        }
        
        Debug.Log($"Door {doorID}: Load complete - Final state: Unlocked={isUnlocked}, Open={isOpen}");
    }
    
    /// <summary>
    /// Sets the animator to the correct state after loading to prevent weird animation behavior.
    /// </summary>
    private IEnumerator SetAnimatorStateAfterLoad(bool shouldBeOpen)
    {
        // Wait one frame to ensure all state changes are processed
        yield return null;
        
        if (doorAnimator == null)
        {
            Debug.LogWarning($"Door {doorID}: Animator is null during state setting");
            yield break;
        }
        
        // Clear any pending triggers first
        doorAnimator.ResetTrigger(openAnimationTrigger);
        // Stale triggers from before the load could otherwise fire a transition right after Play
        // and undo the forced state.
        doorAnimator.ResetTrigger(closeAnimationTrigger);
        
        // Wait one more frame for trigger reset
        yield return null;
        
        // Use Play() to force the animator to the correct state without transitions
        string targetState = shouldBeOpen ? "Open" : "Closed";
        
        try
        {
            // This checks clip names, not state names, so it only works when each state shares its
            // clip's name.
            if (HasAnimationState(targetState))
            {
                // Normalized time 1 jumps to the final frame, so the door appears fully open or
                // closed with no visible animation.
                doorAnimator.Play(targetState, 0, 1f);
                Debug.Log($"Door {doorID}: Set animator to {targetState} state via Play()");
                yield break;
            }
            
            Debug.LogWarning($"Door {doorID}: Animation state '{targetState}' not found, trying triggers");
            
            // Fallback: Use triggers to force the state change
            if (shouldBeOpen)
            {
                // The trigger fallback plays the full opening or closing animation instead of
                // snapping.
                doorAnimator.SetTrigger(openAnimationTrigger);
                Debug.Log($"Door {doorID}: Set open trigger '{openAnimationTrigger}'");
                yield break;
            }
            
            doorAnimator.SetTrigger(closeAnimationTrigger);
            Debug.Log($"Door {doorID}: Set close trigger '{closeAnimationTrigger}'");
        }
        catch (System.Exception e)
        {
            Debug.LogError($"Door {doorID}: Error setting animator state: {e.Message}");
        }
    }
    
    /// <summary>
    /// Checks if the animator has a specific animation state.
    /// </summary>
    private bool HasAnimationState(string stateName)
    {
        if (doorAnimator == null || doorAnimator.runtimeAnimatorController == null)
            return false;
            
        AnimationClip[] clips = doorAnimator.runtimeAnimatorController.animationClips;
        foreach (AnimationClip clip in clips)
        {
            if (clip.name == stateName)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Resets the door to its initial locked and closed state.
    /// </summary>
    public void ResetToInitialState()
    {
        Debug.Log($"Door {doorID}: Resetting to initial state...");
        
        // Store old values for logging
        bool oldUnlocked = isUnlocked;
        bool oldOpen = isOpen;
        
        // Reset to initial locked and closed state
        isUnlocked = false;  // Back to locked
        isOpen = false;      // Back to closed
        
        // Also reset interaction cooldown
        canInteract = true;
        // Clearing these before stopping the coroutine matters because the stopped coroutine never
        // reaches its own reset lines.
        isAnimating = false;
        
        Debug.Log($"Door {doorID}: Reset - Unlocked: {oldUnlocked} -> {isUnlocked}, Open: {oldOpen} -> {isOpen}");
        
        // Stop any ongoing animations
        if (currentAnimation != null)
        {
            StopCoroutine(currentAnimation);
            currentAnimation = null;
        }
        
        // Update visual state immediately
        SetDoorState(isOpen);
        
        // Reset animator to closed state
        if (useAnimation && doorAnimator != null)
        {
            // Forced directly because the animator may be mid-transition from an interrupted open
            // or close.
            doorAnimator.Play("Closed", 0, 1f);
        }
        
        Debug.Log($"Door {doorID}: Reset complete - Final state: Unlocked={isUnlocked}, Open={isOpen}");
    }
    
    /// <summary>
    /// Called when the player interacts with this door.
    /// Implements IInteractable interface.
    /// </summary>
    public void Interact()
    {
        // Blocks re-entry while a previous toggle is still animating or cooling down.
        if (!canInteract || isAnimating)
        {
            Debug.Log("Door: Cannot interact - cooldown active or animating");
            return;
        }
        
        // Check unlock conditions if door requires unlocking
        if (requiresUnlock && !isUnlocked)
        {
            // Try to unlock the door
            if (CheckUnlockConditions())
            {
                // Unlocking is permanent for this door; later interactions skip the condition
                // checks.
                UnlockDoor();
                Debug.Log("Door unlocked! Now opening...");
                // Continue with opening after unlock (don't return here)
            }
            else
            {
                Debug.Log($"Door: {lockedMessage}");
                return;
            }
        }
        
        // Toggle door state
        isOpen = !isOpen;
        
        Debug.Log($"Door: Interact called - Setting to {(isOpen ? "OPEN" : "CLOSED")}");
        
        // Stop any existing animation
        if (currentAnimation != null)
        {
            // Stopping the old coroutine skips its final flag reset, but the new coroutine sets
            // the same flags again.
            StopCoroutine(currentAnimation);
        }
        
        // Start new animation/state change
        currentAnimation = StartCoroutine(HandleDoorInteraction());
    }
    
    /// <summary>
    /// Checks if this door can be interacted with.
    /// </summary>
    public bool CanInteract()
    {
        return canInteract && !isAnimating;
    }
    
    /// <summary>
    /// Coroutine that handles the door interaction process.
    /// </summary>
    private IEnumerator HandleDoorInteraction()
    {
        isAnimating = true;
        // Both flags stay set for the animation, sound and the full cooldown, so a toggle takes at
        // least about interactionCooldown seconds.
        canInteract = false;
        
        // Play animation if available
        if (useAnimation && doorAnimator != null)
        {
            // Reset all triggers first
            doorAnimator.ResetTrigger(openAnimationTrigger);
            doorAnimator.ResetTrigger(closeAnimationTrigger);
            
            // Wait one frame for trigger reset
            yield return null;
            
            // Set the appropriate trigger
            string trigger = isOpen ? openAnimationTrigger : closeAnimationTrigger;
            // Triggers were reset one frame earlier so only this trigger is pending when the state
            // machine next evaluates.
            doorAnimator.SetTrigger(trigger);
            
            Debug.Log($"Door: Setting trigger '{trigger}'");
            
            // Wait one more frame to ensure trigger is processed
            yield return null;
            
            // Now wait for the complete animation sequence
            yield return StartCoroutine(WaitForAnimationSequence());
        }
        else
        {
            // Fallback: change state without animation
            yield return new WaitForSeconds(0.1f);
        }
        
        // Play sound effect
        if (audioSource != null)
        {
            AudioClip soundToPlay = isOpen ? openSound : closeSound;
            if (soundToPlay != null)
            {
                audioSource.PlayOneShot(soundToPlay);
            }
        }
        
        // Update door state
        SetDoorState(isOpen);
        
        // Wait for cooldown
        yield return new WaitForSeconds(interactionCooldown);
        
        isAnimating = false;
        canInteract = true;
        currentAnimation = null;
        
        Debug.Log($"Door {(isOpen ? "opened" : "closed")}");
    }
    
    /// <summary>
    /// Waits for the door animation sequence to complete with animator state machine.
    /// </summary>
    private IEnumerator WaitForAnimationSequence()
    {
        // For opening: wait for "Opening" -> "Open"
        // For closing: wait for "Closing" -> "Closed"
        string transitionState = isOpen ? "Opening" : "Closing";
        string endState = isOpen ? "Open" : "Closed";
        
        // Wait for the transition state to start AND finish completely
        float timeout = 5f;
        float elapsedTime = 0f;
        
        // First, wait for the transition state to begin
        while (elapsedTime < timeout)
        {
            AnimatorStateInfo currentState = doorAnimator.GetCurrentAnimatorStateInfo(0);
            
            if (currentState.IsName(transitionState))
            {
                Debug.Log($"Door: Entered {transitionState} state");
                break;
            }
            
            yield return null;
            // Time.deltaTime is added after the yield, so the timeout measures real frames elapsed
            // and scales with Time.timeScale.
            elapsedTime += Time.deltaTime;
        }
        
        // Then, wait for the end state to be reached completely
        // The transition is only done when we reach the end state AND it's not in transition
        elapsedTime = 0f;
        while (elapsedTime < timeout)
        {
            AnimatorStateInfo currentState = doorAnimator.GetCurrentAnimatorStateInfo(0);
            
            // Check if we've reached the end state AND the transition is complete
            if (currentState.IsName(endState) && currentState.normalizedTime >= 0.95f && !doorAnimator.IsInTransition(0))
            {
                Debug.Log($"Door: Reached {endState} state");
                break;
            }
            
            yield return null;
            elapsedTime += Time.deltaTime;
        }
        
        // Small buffer to ensure animation is completely finished
        yield return new WaitForSeconds(0.1f);
    }
    
    /// <summary>
    /// Sets the door's visual and interaction state.
    /// </summary>
    private void SetDoorState(bool open)
    {
        // Handle sprite sorting layer - this makes the door render in front of or behind player
        if (spriteRenderer != null)
        {
            // When door is open, put it on WalkInFront layer so it renders in front
            // When door is closed, put it on Collision layer so it blocks player movement
            string targetLayer = open ? walkInFrontLayer : collisionLayer;
            spriteRenderer.sortingLayerName = targetLayer;
        }
        
        // Handle door collider - only needed when closed to block movement
        if (doorCollider != null)
        {
            // The trigger collider is left alone so the player can still interact with an open
            // door.
            doorCollider.enabled = !open;
        }
    }
    
    /// <summary>
    /// Manually set the door to open or closed (useful for other scripts).
    /// </summary>
    /// <param name="open">True to open the door, false to close it</param>
    public void SetDoorOpen(bool open)
    {
        // Goes through Interact, so a locked door that fails its conditions stays closed and the
        // cooldown still applies.
        if (isOpen != open && !isAnimating)
        {
            Interact();
        }
    }
    
    /// <summary>
    /// Gets the current door state.
    /// </summary>
    public bool IsOpen => isOpen;
    
    /// <summary>
    /// Gets whether the door is unlocked.
    /// </summary>
    public bool IsUnlocked => isUnlocked;
    
    /// <summary>
    /// Checks all unlock conditions for this door.
    /// </summary>
    private bool CheckUnlockConditions()
    {
        Debug.Log($"Door: Checking unlock conditions...");
        
        // Check quest condition
        if (!string.IsNullOrEmpty(requiredQuestID))
        {
            // Conditions are checked in order quest, item, level and stop at the first failure;
            // all configured ones must pass.
            bool questConditionMet = CheckQuestCondition();
            Debug.Log($"Door: Quest condition ({requiredQuestID}): {questConditionMet}");
            if (!questConditionMet)
                return false;
        }
        
        // Check item condition
        if (requiredItemID > 0)
        {
            bool itemConditionMet = CheckItemCondition();
            Debug.Log($"Door: Item condition (ID: {requiredItemID}, Qty: {requiredItemQuantity}): {itemConditionMet}");
            if (!itemConditionMet)
                return false;
        }
        
        // Check level condition
        if (requiredPlayerLevel > 0)
        {
            bool levelConditionMet = CheckLevelCondition();
            Debug.Log($"Door: Level condition (Required: {requiredPlayerLevel}): {levelConditionMet}");
            if (!levelConditionMet)
                return false;
        }
        
        Debug.Log($"Door: All unlock conditions met!");
        return true; // All conditions met
    }
    
    /// <summary>
    /// Checks if the required quest is completed.
    /// </summary>
    private bool CheckQuestCondition()
    {
        if (QuestController.Instance != null)
        {
            // Check if quest was handed in OR is active and completed
            if (questMustBeComplete)
            {
                bool wasHandedIn = QuestController.Instance.IsQuestHandedIn(requiredQuestID);
                // Counts a quest that is completed but not yet handed in, so either state
                // satisfies the door.
                bool isStillActive = QuestController.Instance.IsQuestCompleted(requiredQuestID);
                bool questMet = wasHandedIn || isStillActive;
                
                Debug.Log($"Door: Quest '{requiredQuestID}' - Handed In: {wasHandedIn}, Still Active & Complete: {isStillActive}, Final Result: {questMet}");
                return questMet;
            }
            else
            {
                // Just need quest to be active
                bool questMet = QuestController.Instance.IsQuestActive(requiredQuestID);
                Debug.Log($"Door: Quest '{requiredQuestID}' active: {questMet}");
                return questMet;
            }
        }
        
        // If no QuestController found, quest condition fails
        Debug.LogWarning("QuestController not found! Door will remain locked.");
        return false;
    }
    
    /// <summary>
    /// Checks if the required item is in inventory.
    /// </summary>
    private bool CheckItemCondition()
    {
        if (InventoryController.Instance != null)
        {
            var itemCounts = InventoryController.Instance.GetItemCounts();
            // A null count map or a missing item both count as zero held; items are checked, never
            // consumed.
            int hasQuantity = itemCounts?.GetValueOrDefault(requiredItemID, 0) ?? 0;
            Debug.Log($"Door: Item {requiredItemID} - Have: {hasQuantity}, Need: {requiredItemQuantity}");
            return hasQuantity >= requiredItemQuantity;
        }
        
        // If no InventoryController found, item condition fails
        Debug.LogWarning("InventoryController not found! Door will remain locked.");
        return false;
    }
    
    /// <summary>
    /// Checks if the player has reached the required level.
    /// </summary>
    private bool CheckLevelCondition()
    {
        // Player level is read from PlayerPrefs
        int currentPlayerLevel = PlayerPrefs.GetInt("PlayerLevel", 1); // Default level 1
        
        Debug.Log($"Door: Player level: {currentPlayerLevel}, Required: {requiredPlayerLevel}");
        
        return currentPlayerLevel >= requiredPlayerLevel;
    }
    
    /// <summary>
    /// Marks the door as unlocked.
    /// </summary>
    private void UnlockDoor()
    {
        isUnlocked = true;
        Debug.Log($"Door: {unlockedMessage}");
    }
    
    /// <summary>
    /// Manually unlock the door (for debugging or story events).
    /// </summary>
    public void UnlockDoorManually()
    {
        // Does nothing on doors that do not require unlocking, since those ignore isUnlocked.
        if (requiresUnlock)
        {
            UnlockDoor();
        }
    }
    
    /// <summary>
    /// Checks if the door is currently locked.
    /// </summary>
    public bool IsLocked()
    {
        return requiresUnlock && !isUnlocked;
    }
    
    /// <summary>
    /// Context menu method to test door state and unlock conditions.
    /// </summary>
    [ContextMenu("Debug Door State")]
    public void DebugDoorState()
    {
        Debug.Log("=== DOOR STATE DEBUG ===");
        Debug.Log($"Door ID: {doorID}");
        Debug.Log($"Requires Unlock: {requiresUnlock}");
        Debug.Log($"Is Unlocked: {isUnlocked}");
        Debug.Log($"Is Open: {isOpen}");
        Debug.Log($"Can Interact: {canInteract}");
        Debug.Log($"Is Animating: {isAnimating}");
        Debug.Log($"Required Quest ID: {requiredQuestID}");
        Debug.Log($"Quest Must Be Complete: {questMustBeComplete}");
        Debug.Log($"Required Item ID: {requiredItemID}");
        Debug.Log($"Required Item Quantity: {requiredItemQuantity}");
        Debug.Log($"Required Player Level: {requiredPlayerLevel}");
        
        if (requiresUnlock && !isUnlocked)
        {
            Debug.Log("--- Checking Unlock Conditions ---");
            CheckUnlockConditions();
        }
        
        Debug.Log("========================");
    }
    
    /// <summary>
    /// Editor helper to auto-assign components.
    /// </summary>
    private void OnValidate()
    {
        // Auto-assign components in editor
        if (doorAnimator == null)
            doorAnimator = GetComponent<Animator>();
        
        if (spriteRenderer == null)
            spriteRenderer = GetComponent<SpriteRenderer>();
        
        if (doorCollider == null || interactionTrigger == null)
        {
            Collider2D[] colliders = GetComponents<Collider2D>();
            foreach (Collider2D col in colliders)
            {
                if (col.isTrigger && interactionTrigger == null)
                    interactionTrigger = col;
                else if (!col.isTrigger && doorCollider == null)
                    doorCollider = col;
            }
        }
        
        // Generate door ID in editor if not set
        if (string.IsNullOrEmpty(doorID) && !Application.isPlaying)
        {
            string sceneName = gameObject.scene.name;
            Vector3 position = transform.position;
            doorID = $"Door_{sceneName}_{position.x:F1}_{position.y:F1}_{position.z:F1}";
        }
    }
}
