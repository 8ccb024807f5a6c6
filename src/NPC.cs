using UnityEngine;
using System.Collections;
using TMPro;

// NPC interaction script
public class NPC : MonoBehaviour, IInteractable
{
    public NPCDialogue dialogueData;  // Reference to the ScriptableObject for the NPC's dialogue
    private DialogueController dialogueUI;  // Reference to the DialogueController

    private int dialogueIndex;  // Tracks which line of dialogue the NPC is on
    private bool isTyping;  //tracks if currently typing a dialogue line
    private bool isDialogueActive;  // Tracks if the dialogue is currently active

    private enum QuestState { NotStarted, InProgress, Completed }
    private QuestState questState = QuestState.NotStarted;

    void Start()
    {
        // Start the initialization process
        StartCoroutine(InitializeDialogueController());
    }

    /// <summary>
    /// Waits two frames so the DialogueController has a chance to set its singleton first. The
    /// lookup runs only once, so if it fails here, dialogueUI stays null and CanInteract stays
    /// false for the rest of this object's life.
    /// </summary>
    private System.Collections.IEnumerator InitializeDialogueController()
    {
        // Wait a few frames to ensure DialogueController has initialized
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        // Try to find the dialogue UI using the DialogueController singleton
        if (DialogueController.Instance != null)
        {
            dialogueUI = DialogueController.Instance;
        }
        else
        {
            // Fallback: try to find it directly
            dialogueUI = FindObjectOfType<DialogueController>();
        }

        if (dialogueUI == null)
        {
            Debug.LogError("DialogueController not found for NPC: " + gameObject.name + ". Make sure it exists in the scene.", this);
        }
        else
        {
            Debug.Log("NPC " + gameObject.name + " successfully found DialogueController");
        }
    }

    /// <summary>
    /// This stays true while a conversation is running, so the interact key reaches Interact, which
    /// advances it.
    /// </summary>
    public bool CanInteract() => dialogueUI != null && dialogueData != null;

    public void Interact()
    {
        if (dialogueData == null)
        {
            Debug.LogError("No dialogue data assigned to NPC: " + gameObject.name, this);
            return;
        }

        if (dialogueUI == null)
        {
            Debug.LogError("DialogueController is null for NPC: " + gameObject.name, this);
            return;
        }

        // The game is paused by StartDialogue itself. So a paused game only blocks starting a new
        // conversation, never advancing the current one.
        if (PauseController.IsGamePaused && !isDialogueActive) return;

        if (isDialogueActive)
        {
            NextLine();
        }
        else
        {
            StartDialogue();
        }
    }

    private void StartDialogue()
    {
        if (dialogueData.dialogueLines == null || dialogueData.dialogueLines.Length == 0)
        {
            Debug.LogError("Dialogue lines are empty for NPC: " + gameObject.name, this);
            return;
        }

        // Sync quest state before starting dialogue
        try
        {
            SyncQuestState();
            Debug.Log($"NPC {gameObject.name} quest state: {questState}");
        }
        catch (System.Exception e)
        {
            Debug.LogError("Error syncing quest state for NPC " + gameObject.name + ": " + e.Message, this);
            // Any sync failure falls back to the opening line at index 0.
            questState = QuestState.NotStarted;
        }

        // Determine starting dialogue based on quest status
        if (questState == QuestState.NotStarted)
        {
            dialogueIndex = 0;
            Debug.Log($"NPC {gameObject.name}: Starting at dialogue index 0 (quest not started)");
        }
        else if (questState == QuestState.InProgress)
        {
            dialogueIndex = dialogueData.questInProgressIndex;
            Debug.Log($"NPC {gameObject.name}: Starting at dialogue index {dialogueIndex} (quest in progress)");
        }
        else if (questState == QuestState.Completed)
        {
            dialogueIndex = dialogueData.questCompletedIndex;
            Debug.Log($"NPC {gameObject.name}: Starting at dialogue index {dialogueIndex} (quest completed)");
        }

        // Ensure dialogue index is valid
        if (dialogueIndex >= dialogueData.dialogueLines.Length)
        {
            // Only the upper bound is checked here. An out-of-range in-progress or completed index
            // falls back to the opening line.
            Debug.LogWarning($"Dialogue index {dialogueIndex} is out of bounds for NPC {gameObject.name}. Using index 0.", this);
            dialogueIndex = 0;
        }

        isDialogueActive = true;
        dialogueUI.SetNPCInfo(dialogueData.npcName, dialogueData.npcPortrait);
        // Dialogue is shown and the game is paused before the first line starts typing.
        dialogueUI.ShowDialogueUI(true);

        // Pause the game when dialogue starts
        PauseController.SetPause(true);

        DisplayCurrentLine();
    }

    private void SyncQuestState()
    {
        if (dialogueData?.quest == null)
        {
            questState = QuestState.NotStarted;
            Debug.Log($"NPC {gameObject.name}: No quest assigned, state = NotStarted");
            return;
        }

        // Check if QuestController exists before calling its methods
        if (QuestController.Instance == null)
        {
            Debug.LogWarning($"QuestController.Instance is null when syncing quest state for NPC: {gameObject.name}", this);
            questState = QuestState.NotStarted;
            return;
        }

        // Add null check for quest ID
        string questID = dialogueData.quest.questID;
        if (string.IsNullOrEmpty(questID))
        {
            Debug.LogWarning($"Quest ID is null or empty for NPC: {gameObject.name}", this);
            questState = QuestState.NotStarted;
            return;
        }

        try
        {
            // Completed and handed-in both count as Completed, and they take precedence over an
            // active quest.
            if (QuestController.Instance.IsQuestCompleted(questID) || QuestController.Instance.IsQuestHandedIn(questID))
            {
                questState = QuestState.Completed;
                Debug.Log($"NPC {gameObject.name}: Quest {questID} is completed/handed in");
            }
            else if (QuestController.Instance.IsQuestActive(questID))
            {
                questState = QuestState.InProgress;
                Debug.Log($"NPC {gameObject.name}: Quest {questID} is in progress");
            }
            else
            {
                questState = QuestState.NotStarted;
                Debug.Log($"NPC {gameObject.name}: Quest {questID} not started");
            }
        }
        catch (System.Exception e)
        {
            Debug.LogError($"Error checking quest state for NPC {gameObject.name}: {e.Message}", this);
            questState = QuestState.NotStarted;
        }
    }

    private void NextLine()
    {
        Debug.Log($"NPC {gameObject.name}: NextLine called, current index: {dialogueIndex}, isTyping: {isTyping}");

        // If currently typing, complete the line immediately
        if (isTyping)
        {
            // Stops the typing coroutine, and also any pending auto-progress or close-delay wait,
            // because all of them run on this component.
            StopAllCoroutines();
            // Show the complete line
            if (dialogueIndex < dialogueData.dialogueLines.Length)
            {
                dialogueUI.SetDialogueText(dialogueData.dialogueLines[dialogueIndex]);
                Debug.Log($"NPC {gameObject.name}: Completed typing for line {dialogueIndex}");
            }
            // After a skip, the player must press again to advance unless the line has choices.
            // The skip alone never moves the index.
            isTyping = false;

            // Check for choices immediately after completing the line
            if (CheckAndDisplayChoices())
            {
                Debug.Log($"NPC {gameObject.name}: Choices displayed after completing typing for line {dialogueIndex}");
                return;
            }

            // If no choices, don't automatically move to next - player must press again
            return;
        }

        // Always clear choices when normally progressing through dialogue
        if (dialogueUI != null)
        {
            // This runs before the end and choice checks. If the current line has choices, they
            // are cleared and then rebuilt by CheckAndDisplayChoices below.
            dialogueUI.ClearChoices();
            Debug.Log($"NPC {gameObject.name}: Cleared choices before processing line {dialogueIndex}");
        }

        // First check if current line ends dialogue
        if (ShouldEndDialogue())
        {
            // The end flag is checked before choices here. A line flagged to end that also has
            // choices ends the conversation on a manual press. HandleLineCompletion checks these
            // in the opposite order.
            Debug.Log($"NPC {gameObject.name}: End dialogue flag set for line {dialogueIndex}");
            EndDialogue();
            return;
        }

        // Check for choices on the current line BEFORE advancing
        if (CheckAndDisplayChoices())
        {
            Debug.Log($"NPC {gameObject.name}: Choices displayed for line {dialogueIndex}, stopping progression");
            return;
        }

        // No choices and not the end, move to next line
        dialogueIndex++;
        // Running past the last line ends the conversation just as an end flag would, through the
        // delayed close.
        if (dialogueIndex < dialogueData.dialogueLines.Length)
        {
            Debug.Log($"NPC {gameObject.name}: Moving to next line {dialogueIndex}");
            DisplayCurrentLine();
        }
        else
        {
            Debug.Log($"NPC {gameObject.name}: Reached end of dialogue lines");
            EndDialogue();
        }
    }

    private bool CheckAndDisplayChoices()
    {
        if (dialogueData.choices == null || dialogueData.choices.Length == 0)
        {
            Debug.Log($"NPC {gameObject.name}: No choices array or empty choices");
            return false;
        }

        Debug.Log($"NPC {gameObject.name}: Checking for choices at dialogue index {dialogueIndex}");
        Debug.Log($"NPC {gameObject.name}: Total choices available: {dialogueData.choices.Length}");

        // Log all choices for debugging
        for (int i = 0; i < dialogueData.choices.Length; i++)
        {
            var choice = dialogueData.choices[i];
            if (choice != null)
            {
                Debug.Log($"NPC {gameObject.name}: Choice set {i} is configured for dialogue index {choice.dialogueIndex}");
            }
            else
            {
                Debug.LogWarning($"NPC {gameObject.name}: Choice set {i} is null!");
            }
        }

        foreach (DialogueChoice choice in dialogueData.choices)
        {
            if (choice == null)
            {
                Debug.LogWarning($"NPC {gameObject.name}: Found null dialogue choice");
                continue;
            }

            Debug.Log($"NPC {gameObject.name}: Checking choice with dialogueIndex {choice.dialogueIndex} against current {dialogueIndex}");

            // Only the first choice set whose dialogueIndex matches is used. Later sets with the
            // same index are ignored.
            if (choice.dialogueIndex == dialogueIndex)
            {
                Debug.Log($"NPC {gameObject.name}: MATCH! Found choices for dialogue index {dialogueIndex}");

                // Validate choice data before displaying
                if (choice.choices == null || choice.choices.Length == 0)
                {
                    Debug.LogError($"NPC {gameObject.name}: Choice at index {dialogueIndex} has no choice options!");
                    // A badly configured set returns false, so the caller treats the line as
                    // having no choices and moves on to the next line.
                    return false;
                }

                if (choice.nextDialogueIndexes == null || choice.nextDialogueIndexes.Length == 0)
                {
                    Debug.LogError($"NPC {gameObject.name}: Choice at index {dialogueIndex} has no next dialogue indexes!");
                    return false;
                }

                if (choice.choices.Length != choice.nextDialogueIndexes.Length)
                {
                    Debug.LogError($"NPC {gameObject.name}: Choice at index {dialogueIndex} has mismatched array lengths!");
                    return false;
                }

                DisplayChoices(choice);
                return true; // Choices found and displayed
            }
        }

        Debug.Log($"NPC {gameObject.name}: No choices found for dialogue index {dialogueIndex}");
        return false; // No choices found
    }

    private bool ShouldEndDialogue()
    {
        if (dialogueData.endDialogueLines == null)
        {
            Debug.Log($"NPC {gameObject.name}: No endDialogueLines array");
            return false;
        }

        // The flag arrays may be shorter than dialogueLines. A missing entry counts as false, not
        // as an error.
        if (dialogueIndex >= dialogueData.endDialogueLines.Length)
        {
            Debug.LogWarning($"NPC {gameObject.name}: dialogueIndex {dialogueIndex} out of bounds for endDialogueLines (length: {dialogueData.endDialogueLines.Length})");
            return false;
        }

        bool result = dialogueData.endDialogueLines[dialogueIndex];
        Debug.Log($"NPC {gameObject.name}: EndDialogue check for line {dialogueIndex}: {result}");
        return result;
    }

    private IEnumerator TypeLine()
    {
        isTyping = true;

        Debug.Log($"NPC {gameObject.name}: Starting to type line {dialogueIndex}");

        // Clear text immediately at start of typing
        if (dialogueUI != null)
        {
            // Letters are appended to whatever text the UI already shows, so the text must start
            // empty or the previous line would remain in front.
            dialogueUI.SetDialogueText("");
        }

        // Validate dialogue index
        if (dialogueIndex >= dialogueData.dialogueLines.Length)
        {
            Debug.LogError($"Dialogue index {dialogueIndex} out of bounds for NPC: {gameObject.name}", this);
            isTyping = false;
            yield break;
        }

        // Get the current line of text to display
        string currentLine = dialogueData.dialogueLines[dialogueIndex];

        // Handle empty or null lines
        if (string.IsNullOrEmpty(currentLine))
        {
            Debug.LogWarning($"NPC {gameObject.name}: Line {dialogueIndex} is null or empty");
            isTyping = false;
            yield break;
        }

        Debug.Log($"NPC {gameObject.name}: Typing line {dialogueIndex}: '{currentLine}'");

        // Type out the dialogue line letter by letter
        foreach (char letter in currentLine)
        {
            // Add the character to the dialogue text
            if (dialogueUI?.dialogueText != null)
            {
                // The text is rebuilt from the UI's current text on every letter. For example,
                // "Hi" takes two appends, two voice plays and 2 × typingSpeed seconds in total.
                dialogueUI.SetDialogueText(dialogueUI.dialogueText.text + letter);
            }

            // Play the voice sound if it is assigned
            if (dialogueData.voiceSound != null)
            {
                SoundEffectManager.PlayVoice(dialogueData.voiceSound, dialogueData.voicePitch);
            }

            // Wait before showing the next letter
            yield return new WaitForSeconds(dialogueData.typingSpeed);
        }

        // isTyping drops before the completion wait. A press during an auto-progress or close
        // delay is therefore handled by NextLine as a normal advance, not as a skip.
        isTyping = false;
        Debug.Log($"NPC {gameObject.name}: Finished typing line {dialogueIndex}");

        // After typing, handle completion of the line
        yield return StartCoroutine(HandleLineCompletion());
    }

    private IEnumerator HandleLineCompletion()
    {
        // Check for choices after typing is done
        if (CheckAndDisplayChoices())
        {
            // Choices take priority over the end flag and auto-progress once typing finishes
            // naturally.
            Debug.Log($"NPC {gameObject.name}: Choices found and displayed for line {dialogueIndex}");
            yield break; // Don't auto-progress if there are choices
        }

        // If current line ends dialogue, end it after delay
        if (ShouldEndDialogue())
        {
            Debug.Log($"NPC {gameObject.name}: Line {dialogueIndex} should end dialogue");

            // Use the configured close delay
            float closeDelay = dialogueData != null ? dialogueData.closeDialogueDelay : 5f;

            // The 5-second value applies only when dialogueData is null. Otherwise the configured
            // delay is used, even if it is zero.
            Debug.Log($"NPC {gameObject.name}: Starting end dialogue delay of {closeDelay} seconds");
            yield return new WaitForSeconds(closeDelay);
            // This path closes at once, unpauses the game and may pay the quest reward. The manual
            // EndDialogue path pays it too, but leaves closing and unpausing to the dialogue UI.
            EndDialogueImmediate();
            yield break;
        }

        // Check for auto-progression
        bool shouldAutoProgress = ShouldAutoProgress();
        Debug.Log($"NPC {gameObject.name}: Should auto progress line {dialogueIndex}: {shouldAutoProgress}");

        if (shouldAutoProgress)
        {
            Debug.Log($"NPC {gameObject.name}: Auto progressing after {dialogueData.autoProgressDelay} seconds");
            // The state may change during this wait, so the conditions are checked again before
            // advancing.
            yield return new WaitForSeconds(dialogueData.autoProgressDelay);

            // Only auto-progress if dialogue is still active and no choices appeared
            if (isDialogueActive && !ShouldEndDialogue() && !HasChoicesAtCurrentLine())
            {
                // This goes through the non-typing branch of NextLine, so the end and choice
                // checks run again for the current line.
                NextLine();
            }
            else
            {
                Debug.Log($"NPC {gameObject.name}: Auto progress cancelled - dialogue inactive, should end, or choices present");
            }
        }
        // If not auto-progressing, wait for player input
    }

    private bool ShouldAutoProgress()
    {
        if (dialogueData.autoProgressLines == null)
        {
            Debug.Log($"NPC {gameObject.name}: No autoProgressLines array");
            return false;
        }

        if (dialogueIndex >= dialogueData.autoProgressLines.Length)
        {
            Debug.LogWarning($"NPC {gameObject.name}: dialogueIndex {dialogueIndex} out of bounds for autoProgressLines (length: {dialogueData.autoProgressLines.Length})");
            return false;
        }

        bool result = dialogueData.autoProgressLines[dialogueIndex];
        Debug.Log($"NPC {gameObject.name}: Auto progress check for line {dialogueIndex}: {result}");
        return result;
    }

    private bool HasChoicesAtCurrentLine()
    {
        if (dialogueData?.choices == null) return false;

        foreach (DialogueChoice choice in dialogueData.choices)
        {
            if (choice != null && choice.dialogueIndex == dialogueIndex)
                return true;
        }
        return false;
    }

    private void DisplayChoices(DialogueChoice choice)
    {
        // Add comprehensive null checks
        if (choice?.choices == null || choice.nextDialogueIndexes == null)
        {
            Debug.LogError($"Choice data is null or incomplete for NPC: {gameObject.name}", this);
            return;
        }

        if (choice.choices.Length != choice.nextDialogueIndexes.Length)
        {
            Debug.LogError($"Choice arrays length mismatch for NPC: {gameObject.name}. Choices: {choice.choices.Length}, NextIndexes: {choice.nextDialogueIndexes.Length}", this);
            return;
        }

        if (dialogueUI == null)
        {
            Debug.LogError($"DialogueUI is null when trying to display choices for NPC: {gameObject.name}", this);
            return;
        }

        Debug.Log($"NPC {gameObject.name}: Displaying {choice.choices.Length} choices");

        // Show buttons for the choice options by passing the text and next dialogue index
        for (int i = 0; i < choice.choices.Length; i++)
        {
            if (i < choice.nextDialogueIndexes.Length)
            {
                // Only the upper bound of each next index is checked, and that happens later, in
                // ChooseOption.
                int nextIndex = choice.nextDialogueIndexes[i];  // Get next dialogue index

                // Get givesQuest flag with proper bounds checking
                bool givesQuest = (choice.givesQuest != null && i < choice.givesQuest.Length)
                    ? choice.givesQuest[i]
                    : false;

                // If givesQuest is missing or shorter than the choices, the missing entries mean
                // the option gives no quest.
                Debug.Log($"NPC {gameObject.name}: Choice {i}: '{choice.choices[i]}' -> index {nextIndex}, gives quest: {givesQuest}");

                // Create captured variables to avoid closure issues
                int capturedIndex = nextIndex;
                bool capturedGivesQuest = givesQuest;

                // The callback uses per-iteration copies, so each button keeps its own target
                // index and quest flag.
                dialogueUI.CreateChoiceButton(choice.choices[i], () => ChooseOption(capturedIndex, capturedGivesQuest));
            }
        }
    }

    private void ChooseOption(int nextIndex, bool givesQuest)
    {
        Debug.Log($"NPC {gameObject.name}: Option chosen, next index: {nextIndex}, gives quest: {givesQuest}");

        // Handle quest acceptance if this choice gives a quest
        if (givesQuest)
        {
            if (dialogueData?.quest != null && QuestController.Instance != null)
            {
                try
                {
                    // A quest is accepted only when both the quest and the QuestController are
                    // present. Otherwise the option just continues the dialogue.
                    QuestController.Instance.AcceptQuest(dialogueData.quest);
                    // The state is set locally so the rest of this conversation acts as in
                    // progress without syncing again.
                    questState = QuestState.InProgress;
                    Debug.Log($"NPC {gameObject.name}: Quest accepted: {dialogueData.quest.questName}");
                }
                catch (System.Exception e)
                {
                    Debug.LogError($"Error accepting quest for NPC {gameObject.name}: {e.Message}", this);
                }
            }
        }

        if (dialogueUI != null)
        {
            dialogueUI.ClearChoices();  // Clear the choice buttons
        }

        // Validate next dialogue index
        if (nextIndex >= dialogueData.dialogueLines.Length)
        {
            // Any index at or past the line count closes the conversation immediately instead of
            // typing.
            Debug.LogError($"Next dialogue index {nextIndex} is out of bounds for NPC {gameObject.name}. Ending dialogue.", this);
            EndDialogueImmediate();
            return;
        }

        dialogueIndex = nextIndex;  // Set the index to the next dialogue line
        DisplayCurrentLine();  // Continue dialogue
    }

    private void DisplayCurrentLine()
    {
        // Always stop all coroutines first to ensure clean transition
        StopAllCoroutines();
        // Starting a new line always cancels any pending typing, completion or close wait, so two
        // lines never type at once.
        StartCoroutine(TypeLine());
    }

    public void EndDialogue()
    {
        // The conversation is marked inactive here, but the game is not unpaused and the dialogue
        // box is not hidden on this path. Closing is handed to the dialogue UI's delay.
        Debug.Log($"NPC {gameObject.name}: EndDialogue called - using delay system");

        // Get close delay from dialogue data, default to 5 seconds
        float closeDelay = dialogueData != null ? dialogueData.closeDialogueDelay : 5f;
        bool autoClose = dialogueData != null ? dialogueData.autoCloseDialogue : true;

        Debug.Log($"NPC {gameObject.name}: Starting close dialogue delay - {closeDelay} seconds, auto-close: {autoClose}");

        // A completed quest is handed in here too, as on the immediate path
        if (questState == QuestState.Completed && dialogueData?.quest != null && QuestController.Instance != null && !QuestController.Instance.IsQuestHandedIn(dialogueData.quest.questID))
        {
            HandleQuestCompletion(dialogueData.quest);
        }

        // Don't close immediately - use the dialogue UI's delay system
        isDialogueActive = false;
        if (dialogueUI != null)
        {
            dialogueUI.StartCloseDialogueDelay(closeDelay, autoClose);
        }
    }

    private void EndDialogueImmediate()
    {
        Debug.Log($"NPC {gameObject.name}: Ending dialogue immediately");

        // Handle quest completion if quest was completed
        try
        {
            // The reward is paid only when the state read at the start of the conversation was
            // Completed. The handed-in check keeps it from being paid twice on later
            // conversations.
            if (questState == QuestState.Completed)
            {
                if (dialogueData?.quest != null && QuestController.Instance != null && !QuestController.Instance.IsQuestHandedIn(dialogueData.quest.questID))
                {
                    HandleQuestCompletion(dialogueData.quest);
                }
            }
        }
        catch (System.Exception e)
        {
            Debug.LogError($"Error handling quest completion for NPC {gameObject.name}: {e.Message}", this);
        }

        // Stop any running coroutines immediately
        StopAllCoroutines();

        // Set to false immediately to stop the dialogue
        isDialogueActive = false;

        // Clear the dialogue
        if (dialogueUI != null)
        {
            dialogueUI.SetDialogueText("");  // Clear dialogue text
            dialogueUI.ClearChoices();  // Clear previous choices
            dialogueUI.ShowDialogueUI(false);  // Hide dialogue box
        }

        // Unpause the game when dialogue ends
        PauseController.SetPause(false);
    }

    private void HandleQuestCompletion(Quest quest)
    {
        if (quest == null) return;

        Debug.Log($"NPC {gameObject.name}: Handling quest completion for: {quest.questName}");

        try
        {
            // Give quest rewards
            if (RewardsController.Instance != null)
            {
                // The reward is given before the hand-in. If giving the reward throws, the hand-in
                // is skipped, so a later immediate end tries both again.
                RewardsController.Instance.GiveQuestReward(quest);
            }

            // Hand in the quest
            if (QuestController.Instance != null)
            {
                QuestController.Instance.HandInQuest(quest.questID);
            }
        }
        catch (System.Exception e)
        {
            Debug.LogError($"Error in HandleQuestCompletion for NPC {gameObject.name}: {e.Message}", this);
        }
    }
}
