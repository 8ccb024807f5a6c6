using System.Collections.Generic;
using UnityEngine;

public class QuestController : MonoBehaviour
{
    public static QuestController Instance { get; private set; }
    public List<QuestProgress> activateQuests = new List<QuestProgress>();
    public List<string> handinQuestIDs = new List<string>();

    // SKELETON: written in full by the quest issue
    public bool IsQuestActive(string questID) => false;
    public bool IsQuestCompleted(string questID) => false;
    public bool IsQuestHandedIn(string questID) => false;
    public void AcceptQuest(Quest quest) { }
    public void HandInQuest(string questID) { }
    public void LoadQuestProgress(List<QuestProgress> saved) { }
    public void ResetAllQuestData() { }

    void Awake() { Instance = this; }
}
