using System.Collections.Generic;
using UnityEngine;
using static SceneKit;

public static partial class GameScene
{
    /// <summary>The quest's ID as its asset file holds it (written once by Quest.OnValidate in the editor).</summary>
    const string AppleQuestID = "Apple Harvest6f1c2d9e-4b7a-4e21-9a3d-58c0e7b14f62";

    /// <summary>NPCs: the NPC with its dialogue and quest, DialogueController, RewardsController, QuestController, doors</summary>
    static void BuildNpcs()
    {
        Obj("QuestController").AddComponent<QuestController>();
        Obj("RewardsController").AddComponent<RewardsController>();
        BuildDialogueUI();

        // Left of the spawn: the villager walks between two waypoints; three apples lie north of them.
        var npc = Sprite2D("Villager", "villager", null, -3, 2);
        npc.AddComponent<BoxCollider2D>().size = new Vector2(0.8f, 1f);
        npc.AddComponent<NPC>().dialogueData = VillagerDialogue();
        var mover = npc.AddComponent<WaypointMover>();
        Set(mover, "npcID", "NPC_Villager");
        Set(mover, "waypoints", new[] { Obj("WaypointA", null, -3, 2).transform, Obj("WaypointB", null, -5, 2).transform });
        Set(mover, "moveSpeed", 1f);
        Set(mover, "waitTime", 1f);
        for (int i = 0; i < 3; i++)
            WorldItem("Apple", -3 - i, 3.6f);

        // Four doors: a plain one up right of the spawn; down left, one opened by the handed-in
        // quest, one opened while holding wood and one opened from player level 2.
        Door("Door", 3, 3);
        var questDoor = Door("QuestDoor", -3, -3);
        Set(questDoor, "requiresUnlock", true);
        Set(questDoor, "requiredQuestID", AppleQuestID);
        var itemDoor = Door("ItemDoor", -5, -3);
        Set(itemDoor, "requiresUnlock", true);
        Set(itemDoor, "requiredItemID", 2); // Wood
        WorldItem("Wood", -5.5f, 0.5f);
        var levelDoor = Door("LevelDoor", -7, -3);
        Set(levelDoor, "requiresUnlock", true);
        Set(levelDoor, "requiredPlayerLevel", 2);
    }

    static NPCDialogue VillagerDialogue()
    {
        var quest = ScriptableObject.CreateInstance<Quest>();
        quest.name = "AppleHarvest";
        quest.questID = AppleQuestID;
        quest.questName = "Apple Harvest";
        quest.description = "Bring the villager three apples.";
        quest.objectives = new List<QuestObjective>
        {
            new QuestObjective { objectiveID = "1", description = "Collect apples", type = ObjectiveType.CollectItem, requiredAmount = 3 },
        };
        quest.questRewards = new List<QuestReward>
        {
            new QuestReward { type = RewardType.Item, rewardID = 5, amount = 1 }, // LeatherHelmet
            new QuestReward { type = RewardType.Gold, amount = 50 },
        };
        quest.Loaded();

        var dialogue = ScriptableObject.CreateInstance<NPCDialogue>();
        dialogue.name = "VillagerDialogue";
        dialogue.npcName = "Villager";
        dialogue.npcPortrait = Sprite("villager_portrait");
        dialogue.dialogueLines = new[]
        {
            "Hello, traveller!",                // 0
            "My apples fell from the trees.",   // 1 (goes on by itself)
            "Could you bring me 3 apples?",     // 2 (choices)
            "Thank you! They lie up north.",    // 3
            "Still looking for my apples?",     // 4 quest in progress
            "Maybe another time, then.",        // 5
            "Thanks for the apples, friend!",   // 6 quest completed
        };
        dialogue.autoProgressLines = new[] { false, true };
        dialogue.endDialogueLines = new[] { false, false, false, true, true, true, true };
        dialogue.choices = new[]
        {
            new DialogueChoice { dialogueIndex = 2, choices = new[] { "Sure, I'll help", "Not now" }, nextDialogueIndexes = new[] { 3, 5 }, givesQuest = new[] { true, false } },
        };
        dialogue.quest = quest;
        dialogue.questInProgressIndex = 4;
        dialogue.questCompletedIndex = 6;
        dialogue.typingSpeed = 0.02f;
        dialogue.autoProgressDelay = 0.5f;
        dialogue.closeDialogueDelay = 1f;
        dialogue.voiceSound = Clip("villager_voice", 0.05f);
        dialogue.voicePitch = 1.2f;
        dialogue.Loaded();
        return dialogue;
    }

    /// <summary>The dialogue box: name, portrait, typed text and a container for the choice buttons.</summary>
    static void BuildDialogueUI()
    {
        var canvas = Canvas("DialogueCanvas");
        var controller = canvas.AddComponent<DialogueController>();
        controller.dialoguePanel = Panel("DialoguePanel", canvas.transform, 0, -250, "dialogue_box");
        var panel = controller.dialoguePanel.transform;
        controller.portraitImage = Panel("Portrait", panel, -300, 0).GetComponent<UnityEngine.UI.Image>();
        controller.nameText = Tmp("NameText", panel, "", -150, 60);
        controller.dialogueText = Tmp("DialogueText", panel, "", 0, 0);
        controller.choiceContainer = Panel("ChoiceContainer", panel, 250, 0).transform;

        var choiceButton = GameObject.CreatePrefab("ChoiceButton", typeof(RectTransform));
        choiceButton.AddComponent<UnityEngine.UI.Image>().sprite = Sprite("button");
        choiceButton.AddComponent<UnityEngine.UI.Button>();
        Tmp("Label", choiceButton.transform, "");
        controller.choiceButtonPrefab = choiceButton;
    }

    /// <summary>
    /// A door: the root holds the door, its animator and the interaction trigger; the
    /// blocking collider sits on a child, so opening it does not take the door out of reach.
    /// </summary>
    static Door Door(string name, float x, float y)
    {
        var go = Sprite2D(name, "door_closed", null, x, y);
        go.AddComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController()
            .AddState("Closed", 0.1f)
            .AddState("Opening", 0.3f, thenState: "Open")
            .AddState("Open", 0.1f)
            .AddState("Closing", 0.3f, thenState: "Closed")
            .AddTrigger("Open", "Opening", "Closed")
            .AddTrigger("Close", "Closing", "Open");
        var trigger = go.AddComponent<BoxCollider2D>();
        trigger.isTrigger = true;
        trigger.size = new Vector2(1.5f, 2f);
        var block = Obj("Block", go.transform).AddComponent<BoxCollider2D>();
        go.AddComponent<AudioSource>();
        var door = go.AddComponent<Door>();
        Set(door, "doorCollider", block);
        Set(door, "openSound", Clip("door_open"));
        Set(door, "closeSound", Clip("door_close"));
        return door;
    }
}
