using UnityEngine;

// SKELETON: written in full by the NPC issue
public class NPCDialogue : ScriptableObject
{
    public string npcName;
    public Sprite npcPortrait;
    public string[] dialogueLines;
    public float typingSpeed = 0.05f;
    public AudioClip voiceSound;
    public float voicePitch = 1f;
    public bool[] autoProgressLines;
    public float autoProgressDelay = 1.5f;
    public bool[] endDialogueLines;
    public DialogueChoice[] choices;
    public Quest quest;
    public int questInProgressIndex;
    public int questCompletedIndex;
    public float closeDialogueDelay = 1f;
    public bool autoCloseDialogue = true;
}
