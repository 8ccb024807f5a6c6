using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;

public class DialogueController : MonoBehaviour
{
    [Header("UI References")]
    public Transform choiceContainer;
    public GameObject choiceButtonPrefab;
    public GameObject dialoguePanel;
    public TMP_Text dialogueText;
    public TMP_Text nameText;
    public Image portraitImage;

    [Header("Close Dialogue Settings")]
    [Tooltip("Visual indicator shown during close delay (optional)")]
    public GameObject closeIndicator;

    private Coroutine closeDialogueCoroutine;
    private bool isClosingDialogue = false;

    public static DialogueController Instance { get; private set; }

    /// <summary>
    /// The first DialogueController becomes Instance; duplicates destroy their GameObject and skip
    /// validation. It does not persist across scenes.
    /// </summary>
    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Debug.LogWarning("Multiple DialogueController instances found. Destroying duplicate.", this);
            Destroy(gameObject);
            return;
        }
        
        ValidateComponents();
    }

    private void Start()
    {
        // Ensure dialogue UI is hidden at start
        if (dialoguePanel != null)
        {
            ShowDialogueUI(false);
        }
        
        // Ensure close indicator is hidden at start
        if (closeIndicator != null)
        {
            closeIndicator.SetActive(false);
        }
    }

    private void ValidateComponents()
    {
        bool hasErrors = false;
        
        if (dialoguePanel == null)
        {
            Debug.LogError("DialoguePanel is not assigned in DialogueController!", this);
            hasErrors = true;
        }
        
        if (dialogueText == null)
        {
            Debug.LogError("DialogueText is not assigned in DialogueController!", this);
            hasErrors = true;
        }
        
        if (nameText == null)
        {
            Debug.LogError("NameText is not assigned in DialogueController!", this);
            hasErrors = true;
        }
        
        if (portraitImage == null)
        {
            Debug.LogError("PortraitImage is not assigned in DialogueController!", this);
            hasErrors = true;
        }
        
        if (choiceContainer == null)
        {
            Debug.LogError("ChoiceContainer is not assigned in DialogueController!", this);
            hasErrors = true;
        }
        
        if (choiceButtonPrefab == null)
        {
            Debug.LogError("ChoiceButtonPrefab is not assigned in DialogueController!", this);
            hasErrors = true;
        }
        
        if (hasErrors)
        {
            Debug.LogError("DialogueController has missing references! Please assign them in the inspector.", this);
        }
    }

    /// <summary>
    /// Shows or hides the dialogue UI panel
    /// </summary>
    /// <param name="show">True to show dialogue, false to hide</param>
    public void ShowDialogueUI(bool show)
    {
        if (dialoguePanel != null)
        {
            // Hiding also cancels any pending delayed close, so a coroutine cannot fire
            // CloseDialogue on a panel that is already closed.
            dialoguePanel.SetActive(show);
            if (!show)
            {
                // Cancel any pending close coroutine when manually hiding
                CancelCloseDialogue();
            }
        }
        else
        {
            Debug.LogError("Cannot show/hide dialogue UI - dialoguePanel is null!", this);
        }
    }

    /// <summary>
    /// Sets the NPC's name and portrait in the dialogue UI
    /// </summary>
    /// <param name="npcName">The NPC's name</param>
    /// <param name="portrait">The NPC's portrait sprite</param>
    public void SetNPCInfo(string npcName, Sprite portrait)
    {
        if (nameText != null)
        {
            nameText.text = npcName ?? "";
        }
        else
        {
            Debug.LogError("Cannot set NPC name - nameText is null!", this);
        }
        
        if (portraitImage != null)
        {
            portraitImage.sprite = portrait;
            // Hide portrait image if no portrait is provided
            portraitImage.gameObject.SetActive(portrait != null);
        }
        else
        {
            Debug.LogError("Cannot set NPC portrait - portraitImage is null!", this);
        }
    }

    /// <summary>
    /// Sets the dialogue text to display
    /// </summary>
    /// <param name="text">The text to display</param>
    public void SetDialogueText(string text)
    {
        if (dialogueText != null)
        {
            dialogueText.text = text ?? "";
        }
        else
        {
            Debug.LogError("Cannot set dialogue text - dialogueText is null!", this);
        }
    }

    /// <summary>
    /// Clears all choice buttons from the dialogue UI
    /// </summary>
    public void ClearChoices()
    {
        if (choiceContainer != null)
        {
            foreach (Transform child in choiceContainer)
            {
                if (child != null)
                {
                    // Destroy is deferred to the end of the frame, so the old buttons still count
                    // as children until then.
                    Destroy(child.gameObject);
                }
            }
        }
        else
        {
            Debug.LogError("Cannot clear choices - choiceContainer is null!", this);
        }
    }

    /// <summary>
    /// Creates a choice button with the specified text and click action
    /// </summary>
    /// <param name="choiceText">Text to display on the button</param>
    /// <param name="onClick">Action to perform when clicked</param>
    /// <returns>The created button GameObject</returns>
    public GameObject CreateChoiceButton(string choiceText, UnityAction onClick)
    {
        if (choiceContainer == null)
        {
            Debug.LogError("Cannot create choice button - choiceContainer is null!", this);
            return null;
        }
        
        if (choiceButtonPrefab == null)
        {
            Debug.LogError("Cannot create choice button - choiceButtonPrefab is null!", this);
            return null;
        }
        
        // Empty labels are refused and return null, so callers must handle a null button.
        if (string.IsNullOrEmpty(choiceText))
        {
            Debug.LogError("Cannot create choice button - choiceText is null or empty!", this);
            return null;
        }

        try
        {
            GameObject buttonObj = Instantiate(choiceButtonPrefab, choiceContainer);
            
            // Set button text
            TMP_Text buttonText = buttonObj.GetComponentInChildren<TMP_Text>();
            if (buttonText != null)
            {
                buttonText.text = choiceText;
            }
            else
            {
                Debug.LogError("Choice button prefab doesn't have a TMP_Text component in children!", this);
                Destroy(buttonObj);
                return null;
            }
            
            // Add click listener
            Button button = buttonObj.GetComponent<Button>();
            if (button != null)
            {
                // Prefab listeners are removed so only onClick runs; a null onClick leaves a
                // button that does nothing.
                button.onClick.RemoveAllListeners(); // Clear any existing listeners
                if (onClick != null)
                {
                    button.onClick.AddListener(onClick);
                }
            }
            else
            {
                Debug.LogError("Choice button prefab doesn't have a Button component!", this);
                Destroy(buttonObj);
                return null;
            }
            
            return buttonObj;
        }
        catch (System.Exception e)
        {
            Debug.LogError($"Error creating choice button: {e.Message}", this);
            return null;
        }
    }

    /// <summary>
    /// Starts a delayed close of the dialogue with optional immediate cancellation
    /// </summary>
    /// <param name="delay">Time in seconds before closing</param>
    /// <param name="autoClose">True to automatically close after delay, false to just show indicator</param>
    public void StartCloseDialogueDelay(float delay, bool autoClose = true)
    {
        // Cancel any existing close coroutine
        CancelCloseDialogue();

        // A delay of zero or less closes at once when autoClose is set; otherwise nothing happens
        // and no indicator shows.
        if (delay <= 0f)
        {
            if (autoClose)
            {
                CloseDialogue();
            }
            return;
        }

        closeDialogueCoroutine = StartCoroutine(CloseDialogueAfterDelay(delay, autoClose));
    }

    /// <summary>
    /// Cancels any pending dialogue close action
    /// </summary>
    public void CancelCloseDialogue()
    {
        if (closeDialogueCoroutine != null)
        {
            StopCoroutine(closeDialogueCoroutine);
            closeDialogueCoroutine = null;
        }
        
        // The flag is reset even when no coroutine ran, so the check after the wait in
        // CloseDialogueAfterDelay sees the cancel.
        isClosingDialogue = false;
        
        // Hide close indicator if shown
        if (closeIndicator != null)
        {
            closeIndicator.SetActive(false);
        }
    }

    /// <summary>
    /// Immediately closes the dialogue and calls all cleanup methods
    /// </summary>
    public void CloseDialogue()
    {
        CancelCloseDialogue();
        ShowDialogueUI(false);
        // The order matters: the panel is hidden before the text is cleared and the game unpaused.
        OnDialogueClosed();
    }

    /// <summary>
    /// Called when dialogue is closed - override in derived classes for custom behavior
    /// </summary>
    protected virtual void OnDialogueClosed()
    {
        // Clear dialogue text
        if (dialogueText != null)
        {
            dialogueText.text = "";
        }
        
        // Unpause the game
        PauseController.SetPause(false);
        
        Debug.Log("Dialogue closed - game unpaused");
    }

    private System.Collections.IEnumerator CloseDialogueAfterDelay(float delay, bool autoClose)
    {
        isClosingDialogue = true;
        
        // Show close indicator if assigned
        if (closeIndicator != null)
        {
            closeIndicator.SetActive(true);
        }

        // WaitForSeconds uses scaled time, so the delay stretches or stalls if the pause sets
        // Time.timeScale to zero.
        yield return new WaitForSeconds(delay);

        if (isClosingDialogue) // Make sure we weren't cancelled
        {
            if (autoClose)
            {
                CloseDialogue();
            }
            else
            {
                // Just hide the indicator, let manual close happen
                if (closeIndicator != null)
                {
                    closeIndicator.SetActive(false);
                }
                // With autoClose false, the panel stays open and only the indicator goes away,
                // waiting for an explicit CloseDialogue.
                isClosingDialogue = false;
            }
        }
        
        // The handle is cleared here because CloseDialogue may already have nulled it, and a
        // finished coroutine must not be stopped later.
        closeDialogueCoroutine = null;
    }

    /// <summary>
    /// Checks if dialogue is currently in the process of closing
    /// </summary>
    public bool IsClosingDialogue()
    {
        return isClosingDialogue;
    }

    /// <summary>
    /// Checks if dialogue UI is currently visible
    /// </summary>
    public bool IsDialogueVisible()
    {
        return dialoguePanel != null && dialoguePanel.activeInHierarchy;
    }

    /// <summary>
    /// Checks if all required components are properly assigned
    /// </summary>
    public bool IsValid()
    {
        return dialoguePanel != null && 
               dialogueText != null && 
               nameText != null && 
               portraitImage != null && 
               choiceContainer != null && 
               choiceButtonPrefab != null;
    }

    private void OnDestroy()
    {
        CancelCloseDialogue();
        if (Instance == this)
        {
            Instance = null;
        }
    }
}
