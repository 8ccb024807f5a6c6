using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class NpcTests
{
    static QuestController Quests => QuestController.Instance;
    /// <summary>
    /// Looked up on every use, as the villager walks.
    /// </summary>
    static NPC Villager => GameHost.FindObject("Villager").GetComponent<NPC>();
    static Quest AppleQuest => Villager.dialogueData.quest;
    static string Said => DialogueController.Instance.dialogueText.text;

    /// <summary>
    /// Puts the player there, as when walking up, and lets its triggers see what is in range. Items
    /// are reached 0.9 away, by the pickup range only, as when walking onto them.
    /// </summary>
    internal static void MovePlayer(TestGame game, float x, float y)
    {
        GameScene.Player.transform.position = new Vector3(x, y, 0);
        // The wait lets the trigger callbacks run at the new position.
        game.Do("wait 0.1");
    }

    /// <summary>Steps up to the villager wherever it walks and presses E.</summary>
    static void TalkToVillager(TestGame game)
    {
        var at = Villager.transform.position;
        // 0.9 to its right puts the villager in interaction range.
        MovePlayer(game, at.x + 0.9f, at.y);
        game.Do("press E");
    }

    static void CollectApples(TestGame game)
    {
        // Steps onto x -3, -4 and -5 in turn, one apple each, three in all.
        for (int x = -3; x >= -5; x--) MovePlayer(game, x, 2.7f);
    }

    [Fact]
    public void TalkingTypesTheLinesAdvancesWithEAndAcceptsTheQuest()
    {
        using var game = new TestGame();
        game.StartNewGame();
        TalkToVillager(game);
        var standing = Villager.transform.position;

        Assert.True(PauseController.IsGamePaused);
        Assert.StartsWith("H", Said);
        // Text is typed out letter by letter, so early on only part of the line shows.
        Assert.NotEqual("Hello, traveller!", Said);
        Assert.True(game.RunUntil(() => game.Logged("Finished typing line 0"), 1f));
        Assert.Contains("Villager", game.Do("screen"));
        Assert.Contains("Hello, traveller!", game.Do("screen"));

        game.Do("press E");
        Assert.True(game.RunUntil(() => Said == "My apples fell from the trees.", 1f), "E did not advance the conversation");
        Assert.True(game.RunUntil(() => game.Do("screen").Contains("[Sure, I'll help]"), 2f));
        game.Do("click Sure, I'll help");
        Assert.True(game.Logged("Quest accepted: Apple Harvest"));
        Assert.True(Quests.IsQuestActive(AppleQuest.questID));
        Assert.True(game.RunUntil(() => !PauseController.IsGamePaused, 2.5f), "the conversation did not close");
        // Taken after talking began, so equality means the villager did not walk while the
        // dialogue was open.
        Assert.Equal(standing, Villager.transform.position);

        TalkToVillager(game);
        Assert.True(game.RunUntil(() => Said == "Still looking for my apples?", 1f));
        Assert.Empty(game.Errors);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void HandingInTheCollectedApplesPaysItsRewardsOnce(bool skipTheThanks)
    {
        using var game = new TestGame();
        game.StartNewGame();
        Quests.AcceptQuest(AppleQuest);
        CollectApples(game);
        Assert.True(Quests.IsQuestCompleted(AppleQuest.questID));

        int gold = CurrencyController.Instance.CurrentCurrency;
        TalkToVillager(game);
        if (skipTheThanks)
        {
            // The first E shows the whole line at once instead of waiting for the typing.
            game.Do("press E"); // the whole line at once
            game.Do("press E"); // closes it, through the dialogue box's delay
        }
        Assert.True(game.RunUntil(() => Said == "Thanks for the apples, friend!", 1f));
        Assert.True(game.RunUntil(() => Quests.IsQuestHandedIn(AppleQuest.questID), 1.5f), "the quest was not handed in");
        Assert.False(Quests.IsQuestActive(AppleQuest.questID));
        // Item 5 is the helmet reward; one copy and 50 coins are paid.
        Assert.Equal(1, InventoryController.Instance.GetItemCounts()[5]);
        Assert.Equal(gold + 50, CurrencyController.Instance.CurrentCurrency);

        TalkToVillager(game);
        Assert.True(game.RunUntil(() => !PauseController.IsGamePaused, 2f));
        // Talking again after the hand-in must pay nothing more.
        Assert.Equal(1, InventoryController.Instance.GetItemCounts()[5]);
        Assert.Equal(gold + 50, CurrencyController.Instance.CurrentCurrency);
        Assert.Empty(game.Errors);
    }

    [Fact]
    public void PlainDoorOpensAndClosesWithE()
    {
        using var game = new TestGame();
        game.StartNewGame();
        var door = GameHost.FindObject("Door").GetComponent<Door>();
        MovePlayer(game, 2, 1.7f);
        MovePlayer(game, 2, 1.4f); // a small step back, the door still in range

        game.Do("press E");
        Assert.True(game.RunUntil(() => game.Logged("Door opened"), 3f));
        Assert.True(door.IsOpen);
        Assert.Equal("Open", door.GetComponent<Animator>().CurrentState);
        // Read from a private field; the collider is off while the door is open.
        Assert.False(((Collider2D)SceneKit.Get(door, "doorCollider")).enabled);

        game.Do("press E");
        Assert.True(game.RunUntil(() => game.Logged("Door closed"), 3f));
        Assert.Equal("Closed", door.GetComponent<Animator>().CurrentState);
        Assert.True(((Collider2D)SceneKit.Get(door, "doorCollider")).enabled);
        Assert.Empty(game.Errors);
    }

    [Fact]
    public void LockedDoorsOpenOnlyOnceTheQuestIsHandedInOrTheItemIsHeld()
    {
        using var game = new TestGame();
        game.StartNewGame();
        var questDoor = GameHost.FindObject("QuestDoor").GetComponent<Door>();
        var itemDoor = GameHost.FindObject("ItemDoor").GetComponent<Door>();

        MovePlayer(game, -3, -1.5f);
        game.Do("press E");
        Quests.AcceptQuest(AppleQuest);
        game.Do("press E");
        // Accepting the quest is not enough; only handing it in unlocks this door.
        Assert.False(questDoor.IsUnlocked);
        Quests.HandInQuest(AppleQuest.questID);
        game.Do("press E");
        Assert.True(questDoor.IsUnlocked);

        MovePlayer(game, -5, -1.5f);
        game.Do("press E");
        // This door wants one item 2 (wood), and none is held yet.
        Assert.True(game.Logged("Door: Item 2 - Have: 0, Need: 1"));
        Assert.False(itemDoor.IsUnlocked);
        MovePlayer(game, -5.5f, -0.4f); // over the wood
        MovePlayer(game, -5, -1.5f);
        game.Do("press E");
        Assert.True(itemDoor.IsUnlocked);
        // Unlocking keeps the wood in the inventory.
        Assert.Equal(1, InventoryController.Instance.GetItemCounts()[2]);
    }

    [Fact]
    public void TheLevelDoorOpensOnceThePlayerPageShowsLevelTwo()
    {
        using var game = new TestGame();
        game.StartNewGame();
        var levelDoor = GameHost.FindObject("LevelDoor").GetComponent<Door>();
        game.Do("press Tab"); // the page stores the level it shows
        game.Do("wait 0.1");
        game.Do("press Tab");
        MovePlayer(game, -7, -1.5f);
        game.Do("press E");
        // Level 1 is below the required 2, so the door stays locked.
        Assert.True(game.Logged("Door: Player level: 1, Required: 2"));
        Assert.False(levelDoor.IsUnlocked);

        game.Do("press Tab");
        // Ten clicks of +100 are 1000 in all; the wait lets the page show level 2.
        for (int i = 0; i < 10; i++) game.Do("click +100");
        game.Do("wait 1.1");
        Assert.Equal("2", ShopTests.Page("Level"));
        game.Do("press Tab");
        game.Do("press E");
        Assert.True(levelDoor.IsUnlocked);
        Assert.True(game.RunUntil(() => levelDoor.IsOpen, 2f));
    }

    [Fact]
    public void QuestStatesFollowAcceptingTheInventoryHandingInLoadingAndReset()
    {
        using var game = new TestGame("GameScene");
        game.Do("wait 0.1");
        string id = AppleQuest.questID;
        Quests.AcceptQuest(AppleQuest);
        // A second accept of the same quest adds no entry.
        Quests.AcceptQuest(AppleQuest);
        Assert.Single(Quests.activateQuests);
        Assert.True(Quests.IsQuestActive(id));
        Assert.False(Quests.IsQuestCompleted(id));

        InventoryController.Instance.SetInventoryItems(new List<InventorySaveData> { new InventorySaveData { itemID = 1, quantity = 3 } });
        // Holding three apples meets the objective as soon as the items are set.
        Assert.True(Quests.IsQuestCompleted(id));
        InventoryController.Instance.RemoveItemsFromInventory(1, 1);
        Assert.False(Quests.IsQuestCompleted(id));
        // Removing one apple drops progress from 3 to 2 and undoes the completion.
        Assert.Equal(2, Quests.activateQuests[0].objectives[0].currentAmount);

        Quests.HandInQuest(id);
        Assert.False(Quests.IsQuestActive(id));
        Assert.False(Quests.IsQuestCompleted(id));
        Assert.True(Quests.IsQuestHandedIn(id));

        // Loading sets CollectItem objectives from the items held; other kinds have no reporter
        var hunt = ScriptableObject.CreateInstance<Quest>();
        hunt.questID = "Hunt";
        hunt.objectives = new List<QuestObjective> { new QuestObjective { objectiveID = "1", type = ObjectiveType.DefeatEnemy, requiredAmount = 1 } };
        Quests.LoadQuestProgress(new List<QuestProgress> { new QuestProgress(AppleQuest), new QuestProgress(hunt) });
        // The apple objective is set again from the two apples still held.
        Assert.Equal(2, Quests.activateQuests[0].objectives[0].currentAmount);
        Assert.False(Quests.IsQuestCompleted("Hunt"));

        Quests.ResetAllQuestData();
        Assert.Empty(Quests.activateQuests);
        Assert.False(Quests.IsQuestHandedIn(id));
    }

    [Fact]
    public void AChoiceJumpsToItsLineAndOnePastTheLastLineClosesAtOnce()
    {
        using var game = new TestGame();
        game.StartNewGame();
        var choice = Villager.dialogueData.choices[0];
        choice.dialogueIndex = 0; // offered on the first line

        TalkToVillager(game);
        Assert.True(game.RunUntil(() => game.Do("screen").Contains("[Not now]"), 1f));
        game.Do("click Not now");
        // Choice 1 jumps to its own line and leaves the quest unaccepted.
        Assert.True(game.RunUntil(() => Said == "Maybe another time, then.", 1f));
        Assert.False(Quests.IsQuestActive(AppleQuest.questID));
        Assert.True(game.RunUntil(() => !PauseController.IsGamePaused, 2f));

        // There are 7 lines, so index 7 is one past the last; choosing it must close the dialogue
        // at once and log an error.
        choice.nextDialogueIndexes[1] = Villager.dialogueData.dialogueLines.Length;
        TalkToVillager(game);
        Assert.True(game.RunUntil(() => game.Do("screen").Contains("[Not now]"), 1f));
        game.Do("click Not now");
        Assert.False(PauseController.IsGamePaused);
        Assert.False(DialogueController.Instance.dialoguePanel.activeSelf);
        Assert.Contains(game.Errors, e => e.Contains("Next dialogue index 7 is out of bounds"));
    }

    [Fact]
    public void VillagerWalksBetweenItsWaypointsAndResetsToItsStart()
    {
        using var game = new TestGame();
        game.StartNewGame();
        var villager = Villager.transform;
        // (-5, 2) is the second waypoint; (-3, 2) is where the villager starts.
        Assert.True(game.RunUntil(() => villager.position == new Vector3(-5, 2, 0), 4f), "it did not reach the second waypoint");
        Assert.True(game.RunUntil(() => villager.position.x > -4.5f, 3f), "it did not head back");

        villager.GetComponent<WaypointMover>().ResetToInitialState();
        Assert.Equal(new Vector3(-3, 2, 0), villager.position);
    }
}
