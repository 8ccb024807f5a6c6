using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Quests/Quest")]
public class Quest : ScriptableObject
{
    public string questID;
    public string questName;
    public string description;

    public List<QuestObjective> objectives;
    public List<QuestReward> questRewards;
    /// <summary>
    /// Runs in the editor when the asset loads or changes. An ID is assigned once, as questName
    /// followed by a 36-character GUID with no separator, so renaming later keeps the old ID.
    /// </summary>
    void OnValidate()
    {
        if (string.IsNullOrEmpty(questID))
        {
            questID = questName + System.Guid.NewGuid().ToString();
        }
    }
}

[System.Serializable]
public class QuestObjective
{
    public string objectiveID;
    public string description;
    public ObjectiveType type;
    public int requiredAmount;
    public int currentAmount;

    /// <summary>
    /// A requiredAmount of zero or less counts as complete from the start.
    /// </summary>
    public bool IsCompleted => currentAmount >= requiredAmount;
}

[System.Serializable]
public class QuestProgress
{
    public Quest quest; // Reference to original quest
    public string questID; // Saved with the progress; JsonUtility keeps the quest reference only within one run
    public List<QuestObjective> objectives; // Copy of objectives with updated progress

    /// <summary>
    /// Objectives are copied so progress never writes into the shared quest asset.
    /// </summary>
    public QuestProgress(Quest quest)
    {
        this.quest = quest;
        this.questID = quest.questID;
        this.objectives = new List<QuestObjective>();
        foreach (var objective in quest.objectives)
        {
            this.objectives.Add(new QuestObjective
            {
                objectiveID = objective.objectiveID,
                description = objective.description,
                type = objective.type,
                requiredAmount = objective.requiredAmount,
                currentAmount = 0 // Start with zero progress
            });
        }
    }

    /// <summary>
    /// TrueForAll on an empty list is true, so a quest without objectives is complete immediately.
    /// </summary>
    public bool IsCompleted => objectives.TrueForAll(o => o.IsCompleted);
    public string QuestID => questID;
}

[System.Serializable]
public class QuestReward
{
    public RewardType type;
    public int rewardID; // itemID for itemReward, or abilityID for abilityReward
    public int amount = 1; // Used for itemReward, ignored for abilityReward
}
