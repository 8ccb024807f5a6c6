using UnityEngine;
using static SceneKit;

public static partial class GameScene
{
    /// <summary>NPCs: the NPC with its dialogue and quest, DialogueController, RewardsController, QuestController, doors (NPC issue)</summary>
    static void BuildNpcs()
    {
    }
}
