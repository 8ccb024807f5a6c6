/*
 * Serializable data: one dialogue index with arrays of choices, follow-up indexes and quest flags.
 */
using System;

[Serializable]
public class DialogueChoice
{
    public int dialogueIndex;
    public string[] choices;
    public int[] nextDialogueIndexes;
    public bool[] givesQuest;
}
