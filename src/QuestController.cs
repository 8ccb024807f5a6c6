using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The player's quests: the active ones with their objective progress, and the IDs of those handed
/// in. CollectItem objectives (objectiveID holding the item's ID) follow the inventory's item
/// counts; the other objective kinds have no reporter and stay as they are.
/// </summary>
public class QuestController : MonoBehaviour
{
    public static QuestController Instance { get; private set; }

    public List<QuestProgress> activateQuests = new List<QuestProgress>();
    public List<string> handinQuestIDs = new List<string>();

    private void Awake()
    {
        Instance = this;
    }

    private void Start()
    {
        InventoryController.Instance.OnInventoryChanged += UpdateCollectObjectives;
    }

    private void OnDestroy()
    {
        if (InventoryController.Instance != null)
        {
            InventoryController.Instance.OnInventoryChanged -= UpdateCollectObjectives;
        }
    }

    public void AcceptQuest(Quest quest)
    {
        if (IsQuestActive(quest.questID)) return;

        activateQuests.Add(new QuestProgress(quest));
        // Items already held count at once
        UpdateCollectObjectives();
    }

    public bool IsQuestActive(string questID) => activateQuests.Exists(q => q.QuestID == questID);

    /// <summary>
    /// Completed means active with every objective complete; a handed-in quest is no longer active.
    /// </summary>
    public bool IsQuestCompleted(string questID) => activateQuests.Exists(q => q.QuestID == questID && q.IsCompleted);

    public bool IsQuestHandedIn(string questID) => handinQuestIDs.Contains(questID);

    public void HandInQuest(string questID)
    {
        activateQuests.RemoveAll(q => q.QuestID == questID);
        if (!handinQuestIDs.Contains(questID))
        {
            handinQuestIDs.Add(questID);
        }
        Debug.Log($"Quest handed in: {questID}");
    }

    public void LoadQuestProgress(List<QuestProgress> savedQuests)
    {
        activateQuests = savedQuests;
        UpdateCollectObjectives();
    }

    public void ResetAllQuestData()
    {
        activateQuests = new List<QuestProgress>();
        handinQuestIDs = new List<string>();
    }

    /// <summary>
    /// Sets each CollectItem objective to the number of its items the inventory holds.
    /// </summary>
    private void UpdateCollectObjectives()
    {
        Dictionary<int, int> itemCounts = InventoryController.Instance.GetItemCounts();
        foreach (QuestProgress quest in activateQuests)
        {
            foreach (QuestObjective objective in quest.objectives)
            {
                if (objective.type != ObjectiveType.CollectItem || !int.TryParse(objective.objectiveID, out int itemID))
                    continue;

                int held = itemCounts.GetValueOrDefault(itemID, 0);
                if (objective.currentAmount != held)
                {
                    objective.currentAmount = held;
                    Debug.Log($"Quest objective {objective.description}: {held}/{objective.requiredAmount}");
                }
            }
        }
    }
}
