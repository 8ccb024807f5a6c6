using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Cinemachine;
using UnityEngine;
using Xunit;

/// <summary>Save and load, both main menus, the bench, map areas and the scene reset.</summary>
public class SaveTests
{
    static string SaveFolderWith(string saveText)
    {
        // A fresh folder for each call keeps tests from reading or deleting each other's save
        // file.
        string folder = Path.Combine(Path.GetTempPath(), "rpg-test-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        // The game reads its save from this file name inside the folder, which is what
        // game.SavePath names.
        File.WriteAllText(Path.Combine(folder, "saveData.json"), saveText);
        return folder;
    }

    /// <summary>Continue on the title menu, then on the in-game menu.</summary>
    internal static void Continue(TestGame game)
    {
        game.Do("click Continue");
        // The scene switch needs this time before the second Continue can find the in-game menu's
        // button.
        game.Do("wait 0.2");
        game.Do("click Continue");
    }

    static Vector3 PlayerPosition(TestGame game) => game.Find<PlayerHealth>().transform.position;

    /// <summary>Where a save made at the bench puts the player: its seat.</summary>
    static Vector3 Seat(TestGame game) => game.Find<Bench>().sitPosition.position;

    /// <summary>Walks from the spawn point into the forest to the bench and sits down; returns the game time it sat at.</summary>
    static float SitOnTheBench(TestGame game)
    {
        // From the spawn point, 1.7 s of walking right ends at the bench; if the walk speed or the
        // bench's place changes, E sits on nothing.
        game.Do("hold D 1.7");
        game.Do("press E");
        Assert.True(game.Find<Bench>().IsPlayerSitting());
        // This is taken right after sitting, so StandUp counts the minimum sit time from here.
        return Time.time;
    }

    /// <summary>Presses E once the bench's minimum sit time has passed since sat.</summary>
    static void StandUp(TestGame game, float sat)
    {
        // Before minimumSitTime has passed, E is refused with "Must sit for" and the player stays
        // seated.
        game.RunUntil(() => Time.time - sat >= game.Find<Bench>().minimumSitTime, 3f);
        game.Do("press E");
    }

    internal static void SaveAtTheBench(TestGame game)
    {
        float sat = SitOnTheBench(game);
        // The bench saves only after the player has sat a while, so this waits up to 4 s for it.
        Assert.True(game.RunUntil(() => game.Logged("Game saved successfully from bench!"), 4f));
        StandUp(game, sat);
    }

    /// <summary>Puts the player next to the named object, as when walking up to it.</summary>
    static void MoveNextTo(TestGame game, string name, float dx, float dy)
    {
        Vector3 at = GameHost.FindObject(name).transform.position;
        NpcTests.MovePlayer(game, at.x + dx, at.y + dy);
    }

    /// <summary>
    /// Opens the chest, takes an apple onto the hotbar, takes wood, buys the sword with it and
    /// equips it, stores more wood in the barrel, opens a door, takes an apple and accepts the
    /// villager's quest for it, and gets hurt.
    /// </summary>
    static void PlayAWhile(TestGame game)
    {
        MoveNextTo(game, "Chest", -1, 0);
        game.Do("press E");
        MoveNextTo(game, "Apple", 0, 0.9f);
        MoveNextTo(game, "Wood", 0, 0.9f);
        // The sword costs 80 gold plus 1 Wood, so the Wood picked up just before pays for it.
        MoveNextTo(game, "Shopkeeper", 0, -1);
        game.Do("press E");
        game.Do("click Iron Sword");
        game.Do("click PURCHASE");
        game.Do("click Close");
        // The drags work only while Tab holds the inventory open.
        game.Do("press Tab");
        game.Do("drag IronSword WeaponSlot");
        game.Do("drag Apple HotbarSlot1");
        game.Do("press Tab");
        // This is a second Wood; it goes into the barrel, not the shop.
        MoveNextTo(game, "Wood", 0, 0.9f);
        MoveNextTo(game, "Barrel", 0.8f, 0);
        game.Do("press E");
        game.Do("drag Wood BarrelSlot(Clone)");
        game.Do("press E");
        MoveNextTo(game, "Door", 0, -1);
        game.Do("press E");
        MoveNextTo(game, "WaypointA", 0, 0.7f); // below the first of the villager's apples
        MoveNextTo(game, "Villager", 0.9f, 0);
        game.Do("press E");
        game.Do("wait 1");
        game.Do("press E");
        Assert.True(game.RunUntil(() => game.Do("screen").Contains("[Sure, I'll help]"), 4f));
        game.Do("click Sure, I'll help");
        // The quest dialogue pauses the game, and moves made before it resumes would not count.
        Assert.True(game.RunUntil(() => !PauseController.IsGamePaused, 3f));
        NpcTests.MovePlayer(game, 0, 0);
        game.Do("press X");
        game.Do("press X");
    }

    /// <summary>The save file, with the run-bound instance IDs left out.</summary>
    static JsonObject Saved(TestGame game)
        => (JsonObject)JsonNode.Parse(Regex.Replace(File.ReadAllText(game.SavePath), "\"instanceID\": -?\\d+", "\"instanceID\": 0"));

    /// <summary>What the game saves now.</summary>
    static JsonObject SaveNow(TestGame game)
    {
        game.Find<SaveController>().SaveGame();
        return Saved(game);
    }

    [Fact]
    public void ContinueOnTheTitleMenuRestoresEverySavedPieceAfterARestart()
    {
        using var first = new TestGame();
        first.StartNewGame();
        PlayAWhile(first);
        // A slime that no longer comes back at the bench, nor at full health
        var slime = first.Find<EnemyHealth>("Slime");
        slime.SetCanRespawnOnBenchRest(false);
        SceneKit.Set(slime, "respawnAtFullHealth", false);
        SaveAtTheBench(first);
        var saved = Saved(first);
        // Two areas, the starting one and the forest the bench stands in.
        Assert.Equal(2, saved["discoveredAreas"].AsArray().Count);
        Assert.Single(saved["inventorySaveData"].AsArray());
        Assert.Single(saved["hotbarSaveData"].AsArray());
        Assert.Contains("\"weaponDamage\":15", saved["equipmentSaveData"].ToJsonString());
        Assert.Contains("\"isOpened\":true", saved["chestSavaData"].ToJsonString());
        Assert.Single(saved["barrelSaveData"][0]["barrelItems"].AsArray());
        Assert.Contains("\"isOpen\":true", saved["doorSaveData"].ToJsonString());
        Assert.NotEqual(0, (int)saved["questProgressData"][0]["objectives"][0]["currentAmount"]);
        // The 80 is the sword's gold price.
        Assert.Equal(80, (int)saved["currencySaveData"]["totalSpent"]);
        Assert.True((float)saved["healthSaveData"]["currentHealth"] < 100);

        // A second game over the first game's save folder stands for a restart.
        using var game = new TestGame("MainMenu", first.SaveFolder);
        Assert.Contains("[Continue]", game.Do("screen"));
        Continue(game);
        Assert.True(game.RunUntil(() => game.Logged("Existing save game loaded successfully!")));
        var loaded = SaveNow(game);
        // The barrels load later than the rest, so they are compared only after "Loaded barrel:"
        // is logged.
        foreach (var piece in saved.Where(p => p.Key != "barrelSaveData"))
            Assert.Equal((piece.Key, piece.Value.ToJsonString()), (piece.Key, loaded[piece.Key].ToJsonString()));
        Assert.True(game.RunUntil(() => game.Logged("Loaded barrel:")));
        Assert.Equal(saved["barrelSaveData"].ToJsonString(), SaveNow(game)["barrelSaveData"].ToJsonString());
        Assert.Equal(Seat(game), PlayerPosition(game));
        // 5 base damage plus the sword's saved weaponDamage of 15 gives 20.
        Assert.Equal(20f, game.Find<PlayerAttack>().GetCurrentAttackDamage()); // the loaded sword's stats
        Assert.True(QuestController.Instance.IsQuestActive(game.Find<NPC>("Villager").dialogueData.quest.questID));
        Assert.Contains("Total Spent: 80", game.Do("screen"));
        Assert.Empty(game.Errors);
    }

    [Fact]
    public void NewGameOnTheTitleMenuDeletesTheSave()
    {
        // Any existing save file, even "{}", enables Continue on the title menu.
        using var game = new TestGame("MainMenu", SaveFolderWith("{}"));
        Assert.Contains("[Continue]", game.Do("screen"));
        game.StartNewGame();
        Assert.True(game.Logged("Previous save file deleted for new game."));
        Assert.False(File.Exists(game.SavePath));
    }

    [Fact]
    public void QuitAndTheLinkOnBothMenus()
    {
        foreach (string scene in new[] { "MainMenu", "GameScene" })
        {
            using var game = new TestGame(scene);
            game.Do("click Visit our website");
            // The host logs the link instead of opening it.
            Assert.True(game.Logged("Application.OpenURL: https://your-website.com"));
            game.Do("click Quit");
            Assert.True(game.Host.Quit);
        }
    }

    [Fact]
    public void TheOverlayOpensAtLaunchAndEscapeTogglesItOncePlaying()
    {
        using var game = new TestGame();
        game.Do("click New Game");
        game.Do("wait 0.2");
        // Right after New Game the overlay still shows the game as paused.
        Assert.Contains("(paused)", game.Do("screen"));
        game.Do("press Escape");
        Assert.Contains("[New Game]", game.Do("screen"));

        game.Do("click New Game");
        Assert.True(game.RunUntil(() => game.Logged("Fresh game setup complete!")));
        // Once playing, Escape opens the paused menu and a second Escape closes it.
        game.Do("press Escape");
        string menu = game.Do("screen");
        Assert.Contains("(paused)", menu);
        Assert.Contains("[New Game]", menu);
        game.Do("press Escape");
        Assert.DoesNotContain("[New Game]", game.Do("screen"));

        // New Game again from the overlay: back to the start, without loading the scene again.
        game.Do("hold D 1.5");
        game.Do("press Escape");
        game.Do("click New Game");
        // The first completion log came from the earlier New Game, so a second one marks this
        // reset.
        Assert.True(game.RunUntil(() => game.Logs.Count(l => l.text == "Fresh game setup complete!") == 2));
        Assert.Equal(Vector3.zero, PlayerPosition(game));
        Assert.Equal("StartingArea", game.Find<SaveController>().GetCurrentActiveArea());
        // A single initialization log shows the scene was not loaded again.
        Assert.Single(game.Logs, l => l.text == "SaveController: Starting initialization...");
    }

    [Fact]
    public void TheResetButtonReloadsTheScene()
    {
        using var game = new TestGame();
        game.StartNewGame();
        game.Find<SaveController>().SaveGame();
        game.Do("press Tab");
        game.Do("click Reset");
        game.Do("wait 0.1");
        // Two initialization logs mean the scene loaded twice.
        Assert.Equal(2, game.Logs.Count(l => l.text == "SaveController: Starting initialization..."));
        Assert.Contains("[New Game]", game.Do("screen"));
        // The equipment controller kept from the first load works with the reloaded slots
        Assert.Equal(5, EquipmentController.Instance.GetEquipmentSaveData().Count);

        // Continue plays on: the Tab menu's pause does not outlive the reload
        game.Do("click Continue");
        Assert.True(game.RunUntil(() => game.Logged("Existing save game loaded successfully!"), 3f));
        // Moving left shows time runs again after the reload.
        game.Do("hold A 0.4");
        Assert.True(PlayerPosition(game).x < -0.5f, "walks");
        game.Do("press Tab");
        Assert.True(game.Find<MenuController>().menuCanvas.activeSelf);

        // With a panel to reopen, as the scene's editor may set it: the reloaded scene's own panel
        // opens once time runs again, and the old one goes with its scene
        static GameObject HiddenPanel() { var panel = new GameObject("ResetPanel"); panel.SetActive(false); return panel; }
        var before = HiddenPanel();
        SceneKit.Set(game.Find<Reset>(), "uiComponent", before);
        game.Do("click Reset");
        var after = HiddenPanel();
        // Find now returns the reloaded scene's Reset, so the new panel goes on that one.
        SceneKit.Set(game.Find<Reset>(), "uiComponent", after);
        game.Do("wait 0.1");
        game.Do("click Continue");
        game.Do("wait 0.2");
        // A destroyed GameObject compares as false, so the old panel went with its scene.
        Assert.False(before);
        Assert.True(after.activeSelf);
    }

    [Fact]
    public void TheBenchSeatsThePlayerTypesARestMessageAndSaves()
    {
        using var game = new TestGame();
        game.StartNewGame();
        float sat = SitOnTheBench(game);
        // This gives the Animator time to reach its Sitting state.
        game.Do("wait 0.3");
        Assert.Equal("Sitting", game.Find<Animator>("Bench").CurrentState);
        game.Do("press E");
        Assert.True(game.Logged("Must sit for"));
        Assert.True(game.Find<Bench>().IsPlayerSitting());

        Assert.True(game.RunUntil(() => game.Logged("Game saved successfully from bench!"), 4f));
        // A bench save also goes through the general save, which logs its own success.
        Assert.True(game.Logged("Game saved successfully!"));
        Assert.Contains(game.Find<Bench>().saveText.text, game.Do("screen"));
        Assert.Equal("Sleeping", game.Find<Animator>("Bench").CurrentState);
        Assert.True(File.Exists(game.SavePath));

        StandUp(game, sat);
        Assert.False(game.Find<Bench>().IsPlayerSitting());
        Assert.Equal("Idle", game.Find<Animator>("Bench").CurrentState);
    }

    [Fact]
    public void TheManualSaveButtonOnlySaysToUseABench()
    {
        using var game = new TestGame();
        game.StartNewGame();
        game.Do("press Tab");
        game.Do("click Save");
        Assert.True(game.Logged("Manual save disabled - use a bench to save your game"));
        Assert.False(File.Exists(game.SavePath));
    }

    [Fact]
    public void DyingReloadsTheSave()
    {
        using var game = new TestGame();
        game.StartNewGame();
        SaveAtTheBench(game);
        // Walking away from the seat means the position check proves the reload moved the player
        // back.
        game.Do("hold A 0.5");
        game.Do("menu Player \"Test Death\"");
        Assert.True(game.RunUntil(() => game.Logged("Loading game after player death..."), 3f));
        Assert.False(game.Find<PlayerHealth>().IsDead());
        Assert.Equal(Seat(game), PlayerPosition(game));
    }

    [Fact]
    public void WalkingAcrossTheBorderSwitchesTheActiveAreaAndDiscoversIt()
    {
        using var game = new TestGame();
        game.StartNewGame();
        Assert.Contains("StartingArea at", game.Do("screen"));
        game.Do("press Tab");
        // The count is 0 at the start and 2 after the first crossing.
        Assert.Equal("0", ShopTests.Page("Areas discovered"));
        game.Do("press Tab");

        game.Do("hold D 1.5");
        string screen = game.Do("screen");
        Assert.Contains("ForestArea at", screen);
        Assert.DoesNotContain("StartingArea at", screen);
        // The camera's confiner follows the active area's shape.
        Assert.Equal("ForestArea", game.Find<CinemachineConfiner>().m_BoundingShape2D.name);
        game.Do("press Tab");
        Assert.Contains("ForestArea (you are here)", game.Do("screen"));
        Assert.Equal("2", ShopTests.Page("Areas discovered"));
        game.Do("press Tab");

        game.Do("hold A 1.5");
        Assert.Equal("StartingArea", game.Find<SaveController>().GetCurrentActiveArea());
        // Walking back discovers nothing new, so the count stays 2.
        Assert.Equal(2, MapController_Dynamic.Instance.GetDiscoveredAreas().Count);
    }

    [Theory]
    [InlineData("")]
    [InlineData("{ not json")]
    public void AnEmptyOrBrokenSaveFileStartsAFreshGame(string saveText)
    {
        // Empty text and invalid JSON both fall back to a fresh game rather than failing the load.
        using var game = new TestGame("MainMenu", SaveFolderWith(saveText));
        Continue(game);
        Assert.True(game.RunUntil(() => game.Logged("Fresh game setup complete!")));
        Assert.Equal("StartingArea", game.Find<SaveController>().GetCurrentActiveArea());
    }

    [Fact]
    public void SavingIsBlockedWhileThePlayerIsDead()
    {
        string save = JsonUtility.ToJson(new SaveData
        {
            playerPosition = new Vector3(8.5f, 0, 0),
            currentActiveArea = "ForestArea",
            healthSaveData = new HealthSaveData { maxHealth = 100, isDead = true }
        });
        using var game = new TestGame("MainMenu", SaveFolderWith(save));
        Continue(game);
        Assert.True(game.RunUntil(() => game.Logged("Existing save game loaded successfully!")));
        game.Do("wait 0.1");
        game.Do("press E");
        // E at the loaded position tries a save, and the dead flag from the file refuses it.
        Assert.True(game.RunUntil(() => game.Logged("Save blocked - player is dead"), 4f));
        // The blocked save leaves the file byte for byte as written.
        Assert.Equal(save, File.ReadAllText(game.SavePath));
    }

    [Fact]
    public void QuestAndDoorIDsAreAssignedWhenTheyLoad()
    {
        using var game = new TestGame("GameScene");
        var door = game.Find<Door>("Door");
        Vector3 at = door.transform.position;
        // The ID is built from the scene name and the position rounded to one decimal place.
        Assert.Equal($"Door_GameScene_{at.x:F1}_{at.y:F1}_{at.z:F1}", door.GetDoorID());
        Assert.False(game.Logged("Generated Door ID"));

        var quest = ScriptableObject.CreateInstance<Quest>();
        quest.questName = "Lost Cat";
        quest.Loaded();
        string id = quest.questID;
        // A second Loaded keeps the ID that is already set.
        quest.Loaded();
        // The ID is the quest name followed by a 36-character GUID.
        Assert.Matches("^Lost Cat[0-9a-f-]{36}$", id);
        Assert.Equal(id, quest.questID);
    }
}
