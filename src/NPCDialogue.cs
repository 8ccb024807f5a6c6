using UnityEngine;

/// <summary>
/// One NPC's conversation as an asset: the lines with their per-line flags, the choices offered on
/// some lines, the quest the NPC gives and where the conversation starts once that quest is taken.
/// </summary>
[CreateAssetMenu(fileName = "NewNPCDialogue", menuName = "NPC Dialogue")]
public class NPCDialogue : ScriptableObject
{
    [Header("Speaker")]
    public string npcName;
    public Sprite npcPortrait;

    [Header("Lines")]
    public string[] dialogueLines;
    // Both flag arrays run parallel to dialogueLines; a missing entry counts as false.
    public bool[] autoProgressLines;
    public bool[] endDialogueLines;
    public DialogueChoice[] choices; // Matched to a line by DialogueChoice.dialogueIndex

    [Header("Quest")]
    public Quest quest;
    public int questInProgressIndex; // First line while the quest is active
    public int questCompletedIndex;  // First line once it is completed or handed in

    [Header("Timing")]
    public float typingSpeed = 0.05f; // Seconds per letter
    public float autoProgressDelay = 1.5f;
    public float closeDialogueDelay = 1f;
    public bool autoCloseDialogue = true;

    [Header("Voice")]
    public AudioClip voiceSound; // Played once per typed letter
    public float voicePitch = 1f;
}
