using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Collections;

public class Reset : MonoBehaviour
{
    [Header("UI Component to Open")]
    [SerializeField] private GameObject uiComponent;
    
    [Header("Optional: Button to Trigger Reset")]
    [SerializeField] private Button resetButton;
    
    [Header("Settings")]
    [SerializeField] private bool openUIAfterReload = true;
    /// <summary>
    /// Measured in scaled time, so with Time.timeScale at 0 the menu waits until time resumes.
    /// </summary>
    [SerializeField] private float delayBeforeOpeningUI = 0.1f;

    // Set by a reset that reopens the UI; the loaded scene's Reset opens its own uiComponent
    private static bool openUIOnNextLoad;

    private void Start()
    {
        // Attach button if assigned
        if (resetButton != null)
        {
            // Paired with RemoveListener in OnDestroy, which matches this same method group.
            resetButton.onClick.AddListener(ResetScene);
        }

        if (openUIOnNextLoad)
        {
            openUIOnNextLoad = false;
            StartCoroutine(OpenUIAfterReload());
        }
    }

    // Main reset function - Call this from buttons or other scripts
    public void ResetScene()
    {
        // Mark the UI to be reopened after the reload
        if (openUIAfterReload && uiComponent != null)
        {
            // This object and the UI go with the old scene, so the reloaded scene's Reset opens its copy
            openUIOnNextLoad = true;
        }
        
        // Reload current scene
        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
    }

    // Reset specific scene by index
    public void ResetSceneByIndex(int sceneIndex)
    {
        if (openUIAfterReload && uiComponent != null)
        {
            // The loaded scene's Reset opens its own uiComponent
            openUIOnNextLoad = true;
        }
        
        // This is the build-settings index; an index outside the build list does not load.
        SceneManager.LoadScene(sceneIndex);
    }

    // Coroutine to open UI after scene reload
    private IEnumerator OpenUIAfterReload()
    {
        // Wait the configured delay before opening the UI
        yield return new WaitForSeconds(delayBeforeOpeningUI);
        
        if (uiComponent != null)
        {
            OpenUIComponent();
        }
    }

    // Method to open the UI component
    public void OpenUIComponent()
    {
        if (uiComponent != null)
        {
            uiComponent.SetActive(true);
            
            // A disabled Canvas hides the UI even when its object is active, so both are switched
            // on.
            Canvas canvas = uiComponent.GetComponent<Canvas>();
            if (canvas != null)
            {
                canvas.enabled = true;
            }
            
            // If it's an animated UI, trigger the open animation
            Animator uiAnimator = uiComponent.GetComponent<Animator>();
            if (uiAnimator != null)
            {
                uiAnimator.SetTrigger("Open");
            }
        }
        else
        {
            Debug.LogWarning("UI Component is not assigned in the Reset script!");
        }
    }
    
    // Additional method to close UI if needed
    public void CloseUIComponent()
    {
        if (uiComponent != null)
        {
            Animator uiAnimator = uiComponent.GetComponent<Animator>();
            // With an Animator the object stays active here, and the Close animation is left to
            // hide it.
            if (uiAnimator != null)
            {
                uiAnimator.SetTrigger("Close");
            }
            else
            {
                uiComponent.SetActive(false);
            }
        }
    }
    
    // Reset with or without reopening the UI
    public void ResetAndOpenUI()
    {
        // The flag stays changed for every later reset from this instance.
        openUIAfterReload = true;
        ResetScene();
    }
    
    public void ResetWithoutUI()
    {
        openUIAfterReload = false;
        ResetScene();
    }
    
    // Clean up listener on destroy
    private void OnDestroy()
    {
        if (resetButton != null)
        {
            resetButton.onClick.RemoveListener(ResetScene);
        }
    }
}
