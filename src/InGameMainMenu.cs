using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.IO;

/// <summary>
/// Pauses play while its panel is open and hands the load-or-reset choice to SaveController,
/// through a direct call when it is ready and through static flags otherwise.
/// </summary>
public class InGameMainMenu : MonoBehaviour
{
    [Header("Main Menu UI")]
    public GameObject mainMenuPanel;
    public Button continueButton;
    public Button newGameButton;
    public Button quitButton;
    public Button linkButton;

    [Header("Game References")]
    public GameObject playerObject;
    public GameObject gameUI;

    [Header("Settings")]
    public string linkURL = "https://your-website.com";
    public bool showDebugLogs = true;

    /// <summary>
    /// Starts true because Start always opens the menu; the Escape toggle reads this to decide
    /// which way to flip.
    /// </summary>
    private bool isInMainMenu = true;
    private string saveLocation;
    private bool gameStarted = false;
    /// <summary>
    /// Public static so other scripts can read them, but InitializeGameState clears both once it
    /// has passed the choice on, so they only hold a value between a button press and that call.
    /// </summary>
    public static bool ShouldLoadSave = false;
    public static bool IsNewGame = false;

    void Start()
    {
        // Initialize variables
        saveLocation = Path.Combine(Application.persistentDataPath, "saveData.json");

        // Initialize the main menu
        InitializeMainMenu();
        SetupButtonListeners();
        
        // Show main menu on start
        ShowMainMenu();
    }

    /// <summary>
    /// Escape does nothing until a game has been started, so the menu shown at launch can only be
    /// left with Continue or New Game.
    /// </summary>
    void Update()
    {
        // Toggle menu with Escape key (only when game is running)
        if (Input.GetKeyDown(KeyCode.Escape) && gameStarted)
        {
            if (isInMainMenu)
            {
                HideMainMenu();
            }
            else
            {
                ShowMainMenu();
            }
        }
    }

    void LogDebug(string message)
    {
        if (showDebugLogs)
        {
            Debug.Log($"[InGameMainMenu] {message}");
        }
    }

    void InitializeMainMenu()
    {
        // Check if save file exists
        bool saveExists = CheckSaveFileExists();
        // Continue stays clickable only when the save file exists; ContinueGame checks again
        // because the file can be deleted between refresh and click.
        continueButton.interactable = saveExists;
        
        LogDebug($"Save file exists: {saveExists}");

        // Update continue button text
        Text continueButtonText = continueButton.GetComponentInChildren<Text>();
        if (continueButtonText != null)
        {
            if (saveExists)
            {
                continueButtonText.text = "Continue";
                continueButtonText.color = Color.white;
            }
            else
            {
                continueButtonText.text = "No Save Found";
                continueButtonText.color = Color.gray;
            }
        }

        // Start menu background music
        try
        {
            // Runs on every refresh of the menu after a game has started, not only at launch, so
            // this must tolerate being called more than once.
            SoundEffectManager.StartBackgroundMusic();
            LogDebug("Menu background music started");
        }
        catch (System.Exception ex)
        {
            Debug.LogError($"Failed to start menu music: {ex.Message}");
        }
    }

    bool CheckSaveFileExists()
    {
        try
        {
            // Any exception is treated as "no save", which disables Continue rather than throwing
            // out of Start.
            return File.Exists(saveLocation);
        }
        catch (System.Exception ex)
        {
            Debug.LogError($"Error checking save file: {ex.Message}");
            return false;
        }
    }

    /// <summary>
    /// Listeners are cleared first so a second call cannot leave a button firing its handler twice.
    /// </summary>
    void SetupButtonListeners()
    {
        // Clear existing listeners
        continueButton.onClick.RemoveAllListeners();
        newGameButton.onClick.RemoveAllListeners();
        quitButton.onClick.RemoveAllListeners();

        // Add new listeners
        continueButton.onClick.AddListener(ContinueGame);
        newGameButton.onClick.AddListener(NewGame);
        quitButton.onClick.AddListener(QuitGame);

        // The link button is optional; the other three are dereferenced without a check and must
        // be assigned.
        if (linkButton != null)
        {
            linkButton.onClick.RemoveAllListeners();
            linkButton.onClick.AddListener(OpenLink);
        }

        LogDebug("Button listeners setup complete");
    }

    /// <summary>
    /// Setting timeScale to 0 stops scaled time only; the player script is also disabled so it
    /// cannot act on input while the menu is open.
    /// </summary>
    public void ShowMainMenu()
    {
        isInMainMenu = true;
        mainMenuPanel.SetActive(true);

        // Pause the game
        Time.timeScale = 0f;

        // Hide game UI if it exists
        if (gameUI != null)
        {
            gameUI.SetActive(false);
        }

        // Pause player movement
        if (playerObject != null)
        {
            PlayerMovement playerMovement = playerObject.GetComponent<PlayerMovement>();
            if (playerMovement != null)
            {
                playerMovement.enabled = false;
            }
        }

        // Update continue button state
        if (gameStarted)
        {
            InitializeMainMenu(); // Refresh continue button state
        }

        LogDebug("Main menu shown");
    }

    public void HideMainMenu()
    {
        isInMainMenu = false;
        mainMenuPanel.SetActive(false);

        // Resume the game
        Time.timeScale = 1f;

        // Show game UI if it exists
        if (gameUI != null)
        {
            gameUI.SetActive(true);
        }

        // Resume player movement
        if (playerObject != null)
        {
            PlayerMovement playerMovement = playerObject.GetComponent<PlayerMovement>();
            if (playerMovement != null)
            {
                playerMovement.enabled = true;
            }
        }

        LogDebug("Main menu hidden");
    }

    public void ContinueGame()
    {
        LogDebug("Continue Game button clicked");

        // Without a save there is nothing to continue, so the flags are left untouched and the
        // menu stays open.
        if (!CheckSaveFileExists())
        {
            Debug.LogWarning("No save file found! Cannot continue game.");
            return;
        }

        try
        {
            // Set the load flag before starting
            ShouldLoadSave = true;
            IsNewGame = false;
            
            StartGame();
        }
        catch (System.Exception ex)
        {
            Debug.LogError($"Error continuing game: {ex.Message}");
        }
    }

    public void NewGame()
    {
        LogDebug("New Game button clicked");

        // Order matters: the file goes first so SaveController cannot read the old save, and the
        // flags must be set before StartGame reads them.
        try
        {
            // STEP 1: Delete save file FIRST (before any other operations)
            DeleteSaveFileIfExists();

            // STEP 2: Reset immediate game state (things that don't need SaveController)
            ResetGameStateForNewGame();

            // STEP 3: Set new game flags BEFORE starting game
            ShouldLoadSave = false;
            IsNewGame = true;
            
            // STEP 4: Start the game (this will handle the rest of the reset)
            StartGame();
        }
        catch (System.Exception ex)
        {
            Debug.LogError($"Error starting new game: {ex.Message}");
        }
    }
    
    /// <summary>
    /// Reset game state that doesn't require SaveController (called before SaveController exists)
    /// </summary>
    void ResetGameStateForNewGame()
    {
        LogDebug("Performing immediate new game resets...");
        
        // Reset player to starting position immediately
        ResetPlayerToStart();
        
        // Reset basic game state
        ResetGameState();
        
        // The same pause reset also runs inside ResetGameState; an exception here only produces a
        // debug log and does not stop the new game.
        try
        {
            // Reset pause state (this should be safe immediately)
            PauseController.SetPause(false);
            
            LogDebug("Immediate new game resets completed");
        }
        catch (System.Exception ex)
        {
            LogDebug($"Some immediate resets failed: {ex.Message}");
        }
    }

    /// <summary>
    /// gameStarted is set before hiding so Escape works from now on; InitializeGameState runs last
    /// because it consumes and clears the static flags.
    /// </summary>
    void StartGame()
    {
        gameStarted = true;
        HideMainMenu();
        
        // Initialize the loaded game state
        InitializeGameState();
        
        LogDebug($"Game started (Should Load Save: {ShouldLoadSave}, Is New Game: {IsNewGame})");
    }

    /// <summary>
    /// SaveController has its own IsNewGame and ShouldLoadSave; when it is not ready for direct
    /// calls, those are set instead and acted on by that class.
    /// </summary>
    void InitializeGameState()
    {
        // Find and activate SaveController if needed
        SaveController saveController = FindObjectOfType<SaveController>();
        if (saveController != null)
        {
            if (IsNewGame)
            {
                LogDebug("Initializing NEW GAME state...");
                
                // Ensure SaveController is ready and call the direct method first
                if (saveController.IsReadyForDirectCalls())
                {
                    LogDebug("SaveController ready - starting new game directly");
                    
                    // Call the direct method that properly resets everything
                    saveController.StartNewGameDirectly();
                    
                    LogDebug("New game started directly - chests and enemies should be reset");
                }
                else
                {
                    LogDebug("SaveController not ready - setting flags for new game");
                    
                    // Fallback: Set static flags to tell SaveController to load fresh data
                    SaveController.IsNewGame = true;
                    SaveController.ShouldLoadSave = false;
                    
                    LogDebug("New game requested via SaveController flags");
                }
            }
            else if (ShouldLoadSave)
            {
                LogDebug("Initializing CONTINUE GAME state...");
                
                // Ensure SaveController is ready and call the direct method first
                if (saveController.IsReadyForDirectCalls())
                {
                    saveController.LoadGameDirectly();
                    
                    LogDebug("Save game loaded directly");
                }
                else
                {
                    // Fallback: Set flags to load existing save
                    SaveController.ShouldLoadSave = true;
                    SaveController.IsNewGame = false;
                    
                    LogDebug("Save load requested via SaveController flags");
                }
            }
            else
            {
                // Default case - this shouldn't happen normally
                if (saveController.IsReadyForDirectCalls())
                {
                    // Try to load if save exists, otherwise start fresh
                    saveController.LoadGameDirectly();
                    
                    LogDebug("Default game load (will be fresh if no save exists)");
                }
                else
                {
                    SaveController.ShouldLoadSave = true;
                    SaveController.IsNewGame = false;
                    
                    LogDebug("Default load requested via SaveController flags");
                }
            }
        }
        else
        {
            // If no SaveController is found, nothing is loaded or reset, and the flags below are
            // still cleared.
            Debug.LogError("SaveController not found! Cannot initialize game state.");
        }
        
        // Reset the static flags
        ShouldLoadSave = false;
        IsNewGame = false;
    }

    void ResetPlayerToStart()
    {
        LogDebug("Resetting player to start state...");
        
        if (playerObject != null)
        {
            // Find spawn point
            Transform spawnPoint = GameObject.FindWithTag("SpawnPoint")?.transform;
            if (spawnPoint != null)
            {
                playerObject.transform.position = spawnPoint.position;
                LogDebug($"Player position reset to spawn point: {spawnPoint.position}");
            }
            
            // Reset player health
            PlayerHealth playerHealth = playerObject.GetComponent<PlayerHealth>();
            if (playerHealth != null)
            {
                playerHealth.ResetToMaxHealth();
                LogDebug("Player health reset to maximum");
            }
            
            // Reset player movement state
            PlayerMovement playerMovement = playerObject.GetComponent<PlayerMovement>();
            if (playerMovement != null)
            {
                // Reset static attack state
                PlayerMovement.IsPlayerAttacking = false;
                LogDebug("Player movement state reset");
            }
        }
    }

    void DeleteSaveFileIfExists()
    {
        if (CheckSaveFileExists())
        {
            try
            {
                // A failed delete is logged but NewGame still goes on, so SaveController may later
                // find the old file.
                File.Delete(saveLocation);
                LogDebug("Previous save file deleted for new game.");
            }
            catch (System.Exception ex)
            {
                Debug.LogError($"Failed to delete save file: {ex.Message}");
            }
        }
    }

    /// <summary>
    /// Each reset has its own try so one failure does not skip the next.
    /// </summary>
    void ResetGameState()
    {
        try
        {
            // Reset time scale
            Time.timeScale = 1f;
            LogDebug("Time scale reset to 1");

            // Reset pause state if it exists
            try
            {
                PauseController.SetPause(false);
                LogDebug("Pause state reset");
            }
            catch (System.Exception ex)
            {
                LogDebug($"Could not reset pause state: {ex.Message}");
            }

            // Reset any static variables if needed
            try
            {
                // Reset any static variables that might need resetting for new game
                PlayerMovement.IsPlayerAttacking = false;
                LogDebug("Player attacking state reset");
            }
            catch (System.Exception ex)
            {
                LogDebug($"Could not reset player attacking state: {ex.Message}");
            }
        }
        catch (System.Exception ex)
        {
            Debug.LogError($"Error in ResetGameState: {ex.Message}");
        }
    }

    public void QuitGame()
    {
        LogDebug("Quit Game button clicked");
        Application.Quit();
    }

    public void OpenLink()
    {
        if (!string.IsNullOrEmpty(linkURL))
        {
            Application.OpenURL(linkURL);
            LogDebug($"Opening URL: {linkURL}");
        }
        else
        {
            Debug.LogWarning("Link URL is empty or null!");
        }
    }

    // Method to show main menu from game (called from PauseController or other scripts)
    public void ShowMainMenuFromGame()
    {
        ShowMainMenu();
    }

    // Method to check if in main menu
    public bool IsInMainMenu()
    {
        return isInMainMenu;
    }

    // Method to get save file info for display
    public string GetSaveFileInfo()
    {
        if (CheckSaveFileExists())
        {
            try
            {
                FileInfo fileInfo = new FileInfo(saveLocation);
                // Uses the file's local last-write time, e.g. "Last Saved: 03/07/2024 14:05" in
                // month/day/year order.
                return $"Last Saved: {fileInfo.LastWriteTime:MM/dd/yyyy HH:mm}";
            }
            catch (System.Exception ex)
            {
                Debug.LogError($"Error getting save file info: {ex.Message}");
                return "Save Data Available";
            }
        }
        return "No Save Data";
    }
    
    /// <summary>
    /// Runs from the Inspector context menu and only touches SaveController; it leaves the save
    /// file, player and menu flags as they are.
    /// </summary>
    [ContextMenu("Test New Game Reset")]
    public void TestNewGameReset()
    {
        LogDebug("=== TESTING NEW GAME RESET ===");
        
        // Test with immediate SaveController access
        SaveController saveController = FindObjectOfType<SaveController>();
        if (saveController != null)
        {
            if (saveController.IsReadyForDirectCalls())
            {
                LogDebug("SaveController is ready - calling StartNewGameDirectly()");
                saveController.StartNewGameDirectly();
            }
            else
            {
                LogDebug("SaveController not ready - setting flags");
                SaveController.IsNewGame = true;
                SaveController.ShouldLoadSave = false;
            }
        }
        else
        {
            LogDebug("SaveController not found!");
        }
        
        LogDebug("=== END TEST ===");
    }
}
