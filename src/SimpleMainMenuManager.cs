/*
 * Runs the title screen: on Start it locates the save file under Application.persistentDataPath,
 * enables the continue button only if that file exists, wires the buttons and starts menu music.
 * Continue and New Game set the static ShouldLoadSave and IsNewGame flags, reset pause and time
 * state, and load gameSceneName; New Game deletes the save file first. Because the flags are
 * static they outlive the menu scene, so code in the loaded scene can read which path was chosen.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.IO;

public class SimpleMainMenuManager : MonoBehaviour
{
    [Header("Main Menu Buttons")]
    public Button continueButton;
    public Button newGameButton;
    public Button quitButton;

    [Header("Game Scene")]
    public string gameSceneName = "GameScene";

    [Header("Footer Link")]
    public Button linkButton;
    public string linkURL = "https://your-website.com";

    [Header("Debug")]
    public bool showDebugLogs = true;
    // Private variables
    private string saveLocation;

    // Public variables for communication with GameManager
    public static bool ShouldLoadSave = false;

    public static bool IsNewGame = false;

    void Start()
    {
        // Get save location
        saveLocation = Path.Combine(Application.persistentDataPath, "saveData.json");
        LogDebug($"Save location: {saveLocation}");

        // Initialize menu
        InitializeMenu();

        // Setup button listeners
        SetupButtonListeners();

        // Start menu music
        StartMenuMusic();
    }

    private void LogDebug(string message)
    {
        if (showDebugLogs)
        {
            Debug.Log($"[MainMenu] {message}");
        }
    }

    private void StartMenuMusic()
    {
        // Failures from SoundEffectManager are logged and swallowed, so the menu still comes up
        // without music.
        try
        {
            SoundEffectManager.StartBackgroundMusic();
            LogDebug("Menu background music started");
        }
        catch (System.Exception e)
        {
            Debug.LogError($"Failed to start menu music: {e.Message}");
        }
    }

    private void InitializeMenu()
    {
        // Check if save file exists
        bool saveExists = CheckSaveFileExists();

        // Enable/disable continue button based on save file existence
        continueButton.interactable = saveExists;

        LogDebug($"Save file exists: {saveExists}");

        // Update button text or appearance based on save existence
        if (!saveExists)
        {
            // The label is the first legacy UI Text found under the button; a button that uses TMP
            // text instead gets no label change.
            Text buttonText = continueButton.GetComponentInChildren<Text>();
            if (buttonText != null)
            {
                buttonText.text = "No Save Found";
                buttonText.color = Color.gray;
            }
        }
        else
        {
            Text buttonText = continueButton.GetComponentInChildren<Text>();
            if (buttonText != null)
            {
                buttonText.text = "Continue";
                buttonText.color = Color.white;
            }
        }
    }

    /// <summary>
    /// Any exception from File.Exists is logged and read as no save, which leaves Continue
    /// disabled.
    /// </summary>
    private bool CheckSaveFileExists()
    {
        try
        {
            return File.Exists(saveLocation);
        }
        catch (System.Exception e)
        {
            Debug.LogError($"Error checking save file: {e.Message}");
            return false;
        }
    }

    /// <summary>
    /// RemoveAllListeners clears only listeners added from script, so calling this again does not
    /// stack duplicate handlers, while listeners set in the Inspector stay.
    /// </summary>
    private void SetupButtonListeners()
    {
        // Clear existing listeners
        continueButton.onClick.RemoveAllListeners();
        newGameButton.onClick.RemoveAllListeners();
        quitButton.onClick.RemoveAllListeners();

        // Add new listeners
        continueButton.onClick.AddListener(ContinueGame);
        newGameButton.onClick.AddListener(NewGame);
        quitButton.onClick.AddListener(QuitGame);

        // Setup link button listener
        if (linkButton != null)
        {
            linkButton.onClick.RemoveAllListeners();
            linkButton.onClick.AddListener(OpenLink);
        }

        LogDebug("Button listeners setup complete");
    }

    // Button Methods
    public void ContinueGame()
    {
        LogDebug("Continue Game button clicked");

        // The file is checked again at click time, since it can be gone after the menu was built.
        if (!CheckSaveFileExists())
        {
            Debug.LogWarning("No save file found! Cannot continue game.");
            return;
        }

        try
        {
            // Set flag to load save data
            ShouldLoadSave = true;
            IsNewGame = false;

            LogDebug("Loading game scene for continue...");
            LoadGameScene();
        }
        catch (System.Exception e)
        {
            Debug.LogError($"Error continuing game: {e.Message}");
        }
    }

    public void NewGame()
    {
        LogDebug("New Game button clicked");

        // Deletion comes before the flags are set, and a failed delete is only logged inside
        // DeleteSaveFileIfExists, so the scene still loads.
        try
        {
            // Delete existing save file for new game
            DeleteSaveFileIfExists();

            // Set flags for new game
            ShouldLoadSave = false;
            IsNewGame = true;

            LogDebug("Loading game scene for new game...");
            LoadGameScene();
        }
        catch (System.Exception e)
        {
            Debug.LogError($"Error starting new game: {e.Message}");
        }
    }

    private void DeleteSaveFileIfExists()
    {
        if (CheckSaveFileExists())
        {
            try
            {
                File.Delete(saveLocation);
                LogDebug("Previous save file deleted for new game.");
            }
            catch (System.Exception e)
            {
                Debug.LogError($"Failed to delete save file: {e.Message}");
            }
        }
    }

    /// <summary>
    /// Resets global state before loading; exceptions from either step are logged, not thrown, so
    /// the menu stays on screen if loading throws.
    /// </summary>
    private void LoadGameScene()
    {
        try
        {
            // Reset game state before loading
            ResetGameState();

            LogDebug($"Loading scene: {gameSceneName} (Should Load Save: {ShouldLoadSave}, Is New Game: {IsNewGame})");
            SceneManager.LoadScene(gameSceneName);
        }
        catch (System.Exception e)
        {
            Debug.LogError($"Failed to load game scene: {e.Message}");
        }
    }

    private void ResetGameState()
    {
        // Each reset sits in its own try, so one failing, for example when PauseController or
        // PlayerMovement throws, does not stop the others.
        try
        {
            // Reset time scale (in case game was paused when returning to menu)
            Time.timeScale = 1f;
            LogDebug("Time scale reset to 1");

            try
            {
                PauseController.SetPause(false);
                LogDebug("Pause state reset");
            }
            catch (System.Exception e)
            {
                LogDebug($"Could not reset pause state: {e.Message}");
            }

            try
            {
                PlayerMovement.IsPlayerAttacking = false;
                LogDebug("Player attacking state reset");
            }
            catch (System.Exception e)
            {
                LogDebug($"Could not reset player attacking state: {e.Message}");
            }
        }
        catch (System.Exception e)
        {
            Debug.LogError($"Error in ResetGameState: {e.Message}");
        }
    }

    public void QuitGame()
    {
        LogDebug("Quit Game button clicked");
        // Application.Quit has no effect inside the Unity editor.
        Application.Quit();
    }

    public void OpenLink()
    {
        // An empty or null linkURL only logs a warning.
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

    // Utility method to check if save file exists
    public bool HasSaveFile()
    {
        return CheckSaveFileExists();
    }

    // Utility method to get save file info for display
    public string GetSaveFileInfo()
    {
        // Returns "Last Saved: " plus the file's local last-write time as month/day/year and
        // 24-hour hours:minutes, "No Save Data" without a file, and "Save Data Available" if
        // reading the time throws.
        if (!CheckSaveFileExists())
        {
            return "No Save Data";
        }

        try
        {
            FileInfo fileInfo = new FileInfo(saveLocation);
            return $"Last Saved: {fileInfo.LastWriteTime:MM/dd/yyyy HH:mm}";
        }
        catch (System.Exception e)
        {
            Debug.LogError($"Error getting save file info: {e.Message}");
            return "Save Data Available";
        }
    }
}
