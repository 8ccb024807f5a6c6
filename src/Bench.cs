using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI; // For UI text components

/// <summary>
/// Rest bench: seats and hides the player, drives the bench Animator, types a random message, then
/// saves. Standing up needs minimumSitTime to pass, except through Interact and ForceStopSitting.
/// </summary>
public class Bench : MonoBehaviour, IInteractable
{
    [Header("Bench Settings")]
    public Transform sitPosition;
    public string benchID = "bench_01";
    
    [Header("Sitting Duration")]
    public float minimumSitTime = 2f; // Minimum time player must sit before getting up
    
    [Header("UI References")]
    public GameObject saveTextPanel; // Panel that appears when saving
    public Text saveText; // Text component for the rest message
    
    [Header("Bench Animation")]
    public Animator benchAnimator; // Assign in Inspector
    public string benchSitTrigger = "Sit"; // Trigger name for bench sitting animation
    public string benchIdleTrigger = "Idle"; // Trigger name to return bench to idle
    
    [Header("Animation State Names (for reference)")]
    [SerializeField] private string sittingStateName = "Sitting"; // Main sitting state name
    [SerializeField] private string startSleepingStateName = "StartSleeping"; // Transition state name
    [SerializeField] private string sleepingStateName = "Sleeping"; // Loop state name
    
    [Header("Player Reference")]
    public GameObject playerGameObject; // Assign the player GameObject in Inspector
    
    [Header("Player Layer Management")]
    public string hiddenSortingLayer = "Background"; // Layer to move player to when sitting
    public int hiddenOrderInLayer = -10; // Order in layer when hidden
    
    [Header("Text Animation")]
    public float typewriterSpeed = 0.05f; // Speed of typewriter effect
    
    private bool playerIsSitting = false;
    private float sitStartTime;
    private GameObject currentPlayer;
    private PlayerMovement playerMovement;
    private Vector3 originalPlayerPosition; // Store original position
    private Coroutine saveTextCoroutine;
    private Coroutine typewriterCoroutine;
    private Coroutine animationSequenceCoroutine;
    private SaveController saveController;
    
    // Store original states
    private bool originalPlayerVisibility;
    private float originalPlayerAlpha;
    private SpriteRenderer playerSpriteRenderer;
    private string originalSortingLayer;
    private int originalOrderInLayer;
    
    // Save message variations
    private List<string> saveMessages = new List<string>
    {
        "Taking a moment to rest...",
        "Reflecting on your journey...",
        "Organizing your thoughts...",
        "Catching your breath...",
        "Planning your next move...",
        "Enjoying the peaceful moment...",
        "Documenting your adventure...",
        "Taking stock of your journey...",
        "Preserving your memories...",
        "Recording your achievements...",
        "Noting your discoveries...",
        "Contemplating your path...",
        "Gathering your strength...",
        "Preparing for what's ahead...",
        "Listening to the gentle sounds around you...",
        "Feeling the weight of your adventures...",
        "Breathing in the tranquil atmosphere...",
        "Letting your mind wander peacefully...",
        "Appreciating this moment of calm...",
        "Resting your weary bones..."
    };
    
    void Start()
    {
        // Find the SaveController
        saveController = Object.FindObjectOfType<SaveController>();
        
        // Auto-assign animator if not set
        if (benchAnimator == null)
        {
            benchAnimator = GetComponent<Animator>();
        }
        
        // Verify animator is assigned
        if (benchAnimator == null)
        {
            Debug.LogWarning($"No Animator found on bench {benchID}! Bench animations will not work.");
        }
        
        // Hide save text panel initially
        if (saveTextPanel != null)
        {
            saveTextPanel.SetActive(false);
        }
        
        // Auto-assign sit position if not set
        if (sitPosition == null)
        {
            // Without a sit point, the player is placed at the bench's own position.
            sitPosition = transform;
        }
        
        // Verify player GameObject is assigned
        if (playerGameObject == null)
        {
            Debug.LogWarning($"No player GameObject assigned to bench {benchID}! Please drag the player into the 'Player Game Object' field in the inspector.");
        }
    }
    
    public void Interact()
    {
        if (!playerIsSitting)
        {
            // Use the assigned player GameObject
            if (playerGameObject != null)
            {
                StartSitting(playerGameObject);
            }
            else
            {
                Debug.LogWarning("No player GameObject assigned to bench! Please drag the player into the 'Player Game Object' field in the inspector.");
            }
        }
        else
        {
            // This path stands the player up without checking minimumSitTime.
            StopSitting();
        }
    }
    
    /// <summary>
    /// False while sitting, so standing up then goes through Update, the trigger exit or
    /// ForceStopSitting.
    /// </summary>
    public bool CanInteract()
    {
        // Check if bench animator is assigned and player GameObject is assigned
        return !playerIsSitting && benchAnimator != null && playerGameObject != null;
    }
    
    void OnTriggerExit2D(Collider2D other)
    {
        // Don't allow player to leave until they've been sitting for the minimum time
        if (playerIsSitting && currentPlayer != null)
        {
            // Check if the player GameObject or one of its children left the trigger
            if (other.gameObject == currentPlayer || other.transform.IsChildOf(currentPlayer.transform))
            {
                // Children are matched too, so a collider on a child object of the player counts.
                // Exits before minimumSitTime are ignored, and no further exit fires until the
                // player enters the trigger again.
                if (CanPlayerStandUp())
                {
                    StopSitting();
                }
            }
        }
    }
    
    bool CanPlayerStandUp()
    {
        float sitDuration = Time.time - sitStartTime;
        return sitDuration >= minimumSitTime;
    }
    
    void Update()
    {
        // Allow player to stand up with movement input (with time constraint)
        if (playerIsSitting && playerMovement != null)
        {
            // PlayerMovement is disabled while seated, but GetMoveInput is still called on it
            // here.
            Vector2 moveInput = playerMovement.GetMoveInput();
            if (moveInput.magnitude > 0.1f)
            {
                if (CanPlayerStandUp())
                {
                    StopSitting();
                }
                else
                {
                    // Show feedback that player can't stand up yet
                    float timeRemaining = minimumSitTime - (Time.time - sitStartTime);
                    Debug.Log($"Must sit for {timeRemaining:F1} more seconds...");
                }
            }
        }
        
        // Allow keyboard controls to stand up (with time constraint)
        if (playerIsSitting)
        {
            // Read through the legacy Input class. A press before minimumSitTime has passed only
            // logs the time left.
            if (Input.GetKeyDown(KeyCode.E) || Input.GetButtonDown("Submit"))
            {
                if (CanPlayerStandUp())
                {
                    StopSitting();
                }
                else
                {
                    float timeRemaining = minimumSitTime - (Time.time - sitStartTime);
                    Debug.Log($"Must sit for {timeRemaining:F1} more seconds...");
                }
            }
        }
    }
    
    void StartSitting(GameObject player)
    {
        if (playerIsSitting || player == null) return;
        
        Debug.Log($"Player starting to sit at bench {benchID}");
        Debug.Log($"Player GameObject name: {player.name}");
        
        currentPlayer = player;
        playerIsSitting = true;
        sitStartTime = Time.time;
        // Taken before the player is moved to sitPosition. StopSitting uses it to place the player
        // when standing.
        originalPlayerPosition = player.transform.position;
        
        // Get player components
        playerMovement = player.GetComponent<PlayerMovement>();
        playerSpriteRenderer = player.GetComponent<SpriteRenderer>();
        
        // Store original layer info
        if (playerSpriteRenderer != null)
        {
            // Captured before HidePlayerWithLayer overwrites them; ShowPlayerWithLayer restores
            // exactly these values.
            originalSortingLayer = playerSpriteRenderer.sortingLayerName;
            originalOrderInLayer = playerSpriteRenderer.sortingOrder;
            Debug.Log($"Found SpriteRenderer on player. Original layer: {originalSortingLayer}, order: {originalOrderInLayer}");
        }
        else
        {
            Debug.LogError($"No SpriteRenderer found on player '{player.name}'! Layer hiding will not work.");
            // List all components on the player to debug
            Component[] components = player.GetComponents<Component>();
            Debug.Log("Components on player:");
            foreach (Component comp in components)
            {
                Debug.Log($"  - {comp.GetType().Name}");
            }
        }
        
        // Disable player movement
        if (playerMovement != null)
        {
            // Disabling PlayerMovement keeps the player from walking off while seated; StopSitting
            // re-enables it.
            playerMovement.enabled = false;
            Debug.Log("Player movement disabled");
        }
        else
        {
            Debug.LogWarning("PlayerMovement component not found!");
        }
        
        // Position player at sit position
        player.transform.position = sitPosition.position;
        
        // Hide player using layer system
        if (playerSpriteRenderer != null)
        {
            HidePlayerWithLayer();
        }
        
        // Start bench animation sequence with state monitoring
        StartBenchAnimationSequence();
        
        // Start save process
        StartSaveProcess();
    }
    
    void StopSitting()
    {
        if (!playerIsSitting || currentPlayer == null) return;
        
        Debug.Log($"Player stopping sitting at bench {benchID}");
        
        // Stop all coroutines
        if (saveTextCoroutine != null)
        {
            StopCoroutine(saveTextCoroutine);
            saveTextCoroutine = null;
        }
        
        if (typewriterCoroutine != null)
        {
            StopCoroutine(typewriterCoroutine);
            typewriterCoroutine = null;
        }
        
        // Stop animation monitoring
        if (animationSequenceCoroutine != null)
        {
            StopCoroutine(animationSequenceCoroutine);
            animationSequenceCoroutine = null;
        }
        
        // Hide save text panel
        if (saveTextPanel != null)
        {
            saveTextPanel.SetActive(false);
        }
        
        // Stop bench animations
        StopBenchAnimations();
        
        // Show player (restore using layer system)
        if (playerSpriteRenderer != null)
        {
            ShowPlayerWithLayer();
        }
        
        // Re-enable player movement
        if (playerMovement != null)
        {
            playerMovement.enabled = true;
        }
        
        // Move player to a safe position (slightly away from bench)
        Vector3 safePosition = originalPlayerPosition;
        // Places the player 0.5 units further from the seat than where they stood. For example,
        // from (2, 0) with the seat at (0, 0), the player ends at (2.5, 0). If both points match,
        // the direction is zero and the player returns to the same spot.
        Vector2 direction = (originalPlayerPosition - sitPosition.position).normalized;
        safePosition += new Vector3(direction.x * 0.5f, direction.y * 0.5f, 0f);
        currentPlayer.transform.position = safePosition;
        
        // Cleared last, because the restore steps above read these fields. The next sit fetches
        // the components again.
        playerIsSitting = false;
        currentPlayer = null;
        playerSpriteRenderer = null;
        playerMovement = null;
    }
    
    void HidePlayerWithLayer()
    {
        if (playerSpriteRenderer == null)
        {
            Debug.LogWarning("Cannot hide player - no SpriteRenderer found!");
            return;
        }
        
        Debug.Log($"Hiding player - Moving from layer '{playerSpriteRenderer.sortingLayerName}' (order {playerSpriteRenderer.sortingOrder}) to '{hiddenSortingLayer}' (order {hiddenOrderInLayer})");
        
        // Hiding works only by sorting the sprite behind others on hiddenSortingLayer; the
        // renderer stays enabled.
        playerSpriteRenderer.sortingLayerName = hiddenSortingLayer;
        playerSpriteRenderer.sortingOrder = hiddenOrderInLayer;
        
        Debug.Log($"Player successfully hidden on layer: {hiddenSortingLayer}, order: {hiddenOrderInLayer}");
    }
    
    void ShowPlayerWithLayer()
    {
        if (playerSpriteRenderer == null)
        {
            Debug.LogWarning("Cannot show player - no SpriteRenderer found!");
            return;
        }
        
        Debug.Log($"Showing player - Restoring to layer: {originalSortingLayer}, order: {originalOrderInLayer}");
        
        playerSpriteRenderer.sortingLayerName = originalSortingLayer;
        playerSpriteRenderer.sortingOrder = originalOrderInLayer;
        
        Debug.Log($"Player successfully restored to layer: {originalSortingLayer}, order: {originalOrderInLayer}");
    }
    
    void StartBenchAnimationSequence()
    {
        // Stop any existing animation monitoring
        if (animationSequenceCoroutine != null)
        {
            StopCoroutine(animationSequenceCoroutine);
        }
        
        // Start monitoring the bench animator state using string names
        animationSequenceCoroutine = StartCoroutine(MonitorBenchAnimationSequence());
    }
    
    IEnumerator MonitorBenchAnimationSequence()
    {
        // This coroutine only logs the bench state every 0.1 s. It ends when playerIsSitting goes
        // false or StopBenchAnimations stops it.
        if (benchAnimator == null)
        {
            Debug.LogWarning("No bench animator assigned! Bench animations will not play.");
            yield break;
        }
        
        // Trigger the initial sit animation
        Debug.Log("Triggering bench sitting animation");
        // The one-frame wait below lets this trigger take effect before the state is read.
        benchAnimator.SetTrigger(benchSitTrigger);
        
        // Wait one frame for the transition to begin
        yield return null;
        
        // Monitor the animation states and transitions using string names
        while (playerIsSitting)
        {
            // Get current animator state info
            AnimatorStateInfo currentStateInfo = benchAnimator.GetCurrentAnimatorStateInfo(0);
            
            // Check if we're transitioning between states
            if (benchAnimator.IsInTransition(0))
            {
                // During transitions, just wait - no special logic needed
                yield return null;
                continue;
            }
            
            // Check if we're in the sitting state using string comparison
            if (currentStateInfo.IsName(sittingStateName))
            {
                Debug.Log("Currently in Sitting state");
            }
            // Check if we're in the start sleeping state
            else if (currentStateInfo.IsName(startSleepingStateName))
            {
                Debug.Log("Currently in StartSleeping state");
            }
            // Check if we're in the sleeping state
            else if (currentStateInfo.IsName(sleepingStateName))
            {
                Debug.Log("Currently in Sleeping state (should be looping)");
            }
            
            // Wait a bit before checking again
            yield return new WaitForSeconds(0.1f);
        }
    }
    
    void StopBenchAnimations()
    {
        // Stop animation monitoring
        if (animationSequenceCoroutine != null)
        {
            StopCoroutine(animationSequenceCoroutine);
            animationSequenceCoroutine = null;
        }
        
        // Trigger return to idle animation
        if (benchAnimator != null && !string.IsNullOrEmpty(benchIdleTrigger))
        {
            Debug.Log("Triggering return to idle state");
            benchAnimator.SetTrigger(benchIdleTrigger);
        }
    }
    
    void StartSaveProcess()
    {
        // Stop any existing save coroutine
        if (saveTextCoroutine != null)
        {
            StopCoroutine(saveTextCoroutine);
        }
        
        saveTextCoroutine = StartCoroutine(SaveProcessCoroutine());
    }
    
    IEnumerator SaveProcessCoroutine()
    {
        // Show save text panel immediately when player sits down
        if (saveTextPanel != null)
        {
            saveTextPanel.SetActive(true);
        }
        
        // Get a random save message
        string saveMessage = GetRandomSaveMessage();
        
        // Display the save message with typewriter effect
        Debug.Log($"Displaying save message: {saveMessage}");
        
        // Safety check: ensure saveText is assigned
        if (saveText != null)
        {
            // Saving waits for the typing plus 0.5 s. A 26-character message at 0.05 s per step
            // takes 1.35 s, so the save comes about 1.85 s after sitting. Standing up before then
            // stops this coroutine and skips the save.
            yield return typewriterCoroutine = StartCoroutine(TypewriterEffect(saveMessage));
        }
        
        // Small delay to let player read the message
        yield return new WaitForSeconds(0.5f);
        
        // Perform the actual save (but don't change UI text)
        if (saveController != null && saveController.CanSaveGamePublic())
        {
            // With no SaveController in the scene, or when CanSaveGamePublic is false, the bench
            // only shows the message.
            saveController.SaveGameFromBench();
            Debug.Log("Game saved successfully from bench!");
        }
        else
        {
            Debug.LogWarning("Cannot save game - conditions not met");
        }
        
        // Keep panel open while player is sitting - don't close it automatically
        while (playerIsSitting)
        {
            // Keeps the coroutine, and the open panel, alive until StopSitting stops it or
            // playerIsSitting goes false.
            yield return new WaitForSeconds(0.1f);
        }
    }
    
    IEnumerator TypewriterEffect(string message)
    {
        // This runs as its own coroutine, typewriterCoroutine, which StopSitting stops; the
        // playerIsSitting check in the loop ends typing too once the player stands.
        if (saveText == null || string.IsNullOrEmpty(message))
        {
            Debug.LogWarning("SaveText is null or message is empty!");
            yield break;
        }
        
        Debug.Log($"Starting typewriter effect for: '{message}'");
        
        // Clear the text first
        saveText.text = "";
        
        // Type out each character
        for (int i = 0; i <= message.Length; i++)
        {
            // Check if player is still sitting, if not, stop the typewriter effect
            if (!playerIsSitting)
            {
                Debug.Log("Player got up, stopping typewriter effect");
                yield break;
            }
            
            // The loop runs Length + 1 steps: i = 0 shows empty text and i = Length shows the
            // whole message.
            saveText.text = message.Substring(0, i);
            yield return new WaitForSeconds(typewriterSpeed);
        }
        
        Debug.Log("Typewriter effect completed!");
    }
    
    string GetRandomSaveMessage()
    {
        // RemoveSaveMessage can empty the list, so this fallback keeps a message available.
        if (saveMessages.Count == 0)
        {
            return "Taking a moment to rest..."; // Fallback message
        }
        
        // The int overload excludes the upper bound, so the index always falls within the list.
        int randomIndex = Random.Range(0, saveMessages.Count);
        return saveMessages[randomIndex];
    }
    
    // Method to add more save messages at runtime
    public void AddSaveMessage(string message)
    {
        // Duplicates are rejected so each message keeps equal odds.
        if (!string.IsNullOrEmpty(message) && !saveMessages.Contains(message))
        {
            saveMessages.Add(message);
        }
    }
    
    // Method to remove a save message
    public void RemoveSaveMessage(string message)
    {
        if (saveMessages.Contains(message))
        {
            saveMessages.Remove(message);
        }
    }
    
    // Method to get the current bench ID (useful for checkpoint tracking)
    public string GetBenchID()
    {
        return benchID;
    }
    
    // Method to check if a player is currently sitting at this bench
    public bool IsPlayerSitting()
    {
        return playerIsSitting;
    }
    
    // Method to force stop sitting (useful for scene transitions)
    public void ForceStopSitting()
    {
        // This bypasses minimumSitTime.
        if (playerIsSitting)
        {
            StopSitting();
        }
    }
    
    // Method to check if player can get up
    public bool CanPlayerGetUp()
    {
        // Not sitting counts as free to get up.
        if (!playerIsSitting) return true;
        return CanPlayerStandUp();
    }
    
    // Method to get remaining sit time
    public float GetRemainingSitTime()
    {
        if (!playerIsSitting) return 0f;
        
        float sitDuration = Time.time - sitStartTime;
        // Clamped at 0. For example, minimumSitTime 2 after 0.5 s seated gives 1.5.
        return Mathf.Max(0f, minimumSitTime - sitDuration);
    }
}
