/*
 * Drives the inventory through a TestGame host. Each test starts a session, then sets slots
 * directly with SetInventoryItems or acts through host commands such as moving the player, key
 * presses and drags. It reads the result back through GetInventoryItems, GetItemCounts or the
 * scene's slot objects. Slots are compared as text built by Contents. Stack builds save entries
 * whose item ID is the prefab's position in GameScene.ItemPrefabs plus one, so these tests depend
 * on that dictionary's key order.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class InventoryTests
{
    static InventoryController Inventory => InventoryController.Instance;

    /// <summary>
    /// Renders entries as space-separated slot:itemIDxquantity in list order; for example, slot 0
    /// holding two of item 1 gives "0:1x2", so the order GetInventoryItems returns is part of every
    /// comparison.
    /// </summary>
    static string Contents(List<InventorySaveData> items)
        => string.Join(" ", items.Select(i => $"{i.slotIndex}:{i.itemID}x{i.quantity}"));

    /// <summary>
    /// A name missing from ItemPrefabs gives IndexOf -1, so its ID becomes 0.
    /// </summary>
    static InventorySaveData Stack(int slot, string item, int quantity)
        => new InventorySaveData { slotIndex = slot, itemID = GameScene.ItemPrefabs.Keys.ToList().IndexOf(item) + 1, quantity = quantity };

    [Fact]
    public void ChestDropBouncesAndPickupsStackWithAPopup()
    {
        using var game = new TestGame();
        game.StartNewGame();
        NpcTests.MovePlayer(game, 1.8f, 0);
        game.Do("press E");

        // E opens the chest from beside it; the two-second limit is in game seconds, counted frame
        // by frame by RunUntil.
        Assert.True(game.RunUntil(() => GameHost.FindObject("Apple(Clone)") != null, 2f), "the chest dropped nothing");
        var drop = GameHost.FindObject("Apple(Clone)").transform;
        float highest = drop.position.y;
        // The condition always returns false, so this runs the whole second and only records the
        // highest point the drop reaches.
        game.RunUntil(() => { highest = Mathf.Max(highest, drop.position.y); return false; }, 1f);
        Assert.True(highest > -0.8f, "the drop did not bounce");
        // After that second the drop must rest exactly at (3, -1, 0), so the bounce has to finish
        // within it.
        Assert.Equal(new Vector3(3, -1, 0), drop.position);

        NpcTests.MovePlayer(game, 3, -0.1f);
        // A destroyed Unity object compares as false, so this checks that the pickup removed the
        // drop from the scene.
        Assert.False(drop);
        Assert.Contains("Picked up Apple", game.Do("screen"));
        // A second apple lies near x 4; picking it up must join the first in slot 0 rather than
        // take a new slot.
        NpcTests.MovePlayer(game, 4, -0.1f);
        Assert.Equal("0:1x2", Contents(Inventory.GetInventoryItems()));
        Assert.Empty(game.Errors);
    }

    [Fact]
    public void CoinsBecomeCurrencyAndAFullInventoryLeavesPickupsOnTheGround()
    {
        using var game = new TestGame();
        game.StartNewGame();
        // Walking over the coin adds 10 to the earnings and nothing to the inventory.
        NpcTests.MovePlayer(game, 1, -1.6f);
        Assert.Equal(10, CurrencyController.Instance.TotalEarned);
        Assert.Empty(Inventory.GetInventoryItems());
        Assert.Contains("+10 coins (Coin)", game.Do("screen"));

        // Twelve full stacks of Wood fill every slot, so the apple near x 4 has no room and stays
        // on the ground.
        Inventory.SetInventoryItems(Enumerable.Range(0, 12).Select(i => Stack(i, "Wood", 64)).ToList());
        NpcTests.MovePlayer(game, 4, -0.1f);
        Assert.NotNull(GameHost.FindObject("Apple"));
        Assert.DoesNotContain(Inventory.GetInventoryItems(), i => i.itemID == 1);
    }

    [Fact]
    public void AddItemFillsStacksThenEmptySlotsAllOrNothing()
    {
        // Starts directly in the game scene; the short wait lets time pass before the controller
        // is used.
        using var game = new TestGame("GameScene");
        game.Do("wait 0.1");
        var apples = Object.Instantiate(GameScene.ItemPrefabs["Apple"], new Vector3(50, 50, 0), Quaternion.identity).GetComponent<Item>();
        apples.quantity = 3;
        Inventory.SetInventoryItems(new List<InventorySaveData> { Stack(1, "Apple", 62) });

        // 62 + 3: two apples top slot 1 up to 64 and the last one goes to empty slot 0, so
        // existing stacks fill before empty slots.
        Assert.True(Inventory.AddItem(apples.gameObject));
        Assert.Equal("0:1x1 1:1x64", Contents(Inventory.GetInventoryItems()));

        // Eleven slots taken, one holds 63 apples: room for 1 + 64, not 66
        var full = Enumerable.Range(0, 11).Select(i => Stack(i, "Wood", 64)).Append(Stack(11, "Apple", 63)).ToList();
        Inventory.SetInventoryItems(full);
        apples.quantity = 66;
        // The refusal must leave every slot as it was, with no partial fill of the one free place.
        Assert.False(Inventory.AddItem(apples.gameObject));
        Assert.Equal(Contents(full), Contents(Inventory.GetInventoryItems()));

        // Removing 100 of item 2, the Wood, from 11 × 64 = 704 leaves 604, and the 63 apples are
        // untouched.
        Inventory.RemoveItemsFromInventory(2, 100);
        Assert.Equal(new Dictionary<int, int> { [2] = 604, [1] = 63 }, Inventory.GetItemCounts());
        // The wait lets a frame pass before slot children are counted; one Wood slot empties (64)
        // and 36 come off another, leaving ten Wood slots plus the apple slot.
        game.Do("wait 0.1");
        Assert.Equal(11, Engine.All<Slot>().Count(s => s.name.StartsWith("InventorySlot") && s.transform.childCount == 1));
    }

    [Fact]
    public void SavedSlotsComeBackByItemIDAndANewGameClearsThem()
    {
        using var game = new TestGame();
        game.StartNewGame();
        var hotbar = game.Find<HotbarController>();
        // ID 99 has no prefab; it must be logged and skipped, not placed in slot 0 where its
        // default slot index points.
        Inventory.SetInventoryItems(new List<InventorySaveData> { Stack(4, "LeatherHelmet", 1), Stack(0, "Wood", 5), new InventorySaveData { itemID = 99, quantity = 1 } });
        hotbar.SetHotbarItems(new List<InventorySaveData> { Stack(8, "IronSword", 1) });

        // Entries come back ordered by slot, not in the order they were set.
        Assert.Equal("0:2x5 4:5x1", Contents(Inventory.GetInventoryItems()));
        Assert.True(game.Logged("Item with ID 99 not found in dictionary"));
        // Hotbar index 8 shows in the object named HotbarSlot9, so slot names count from one.
        Assert.Equal("IronSword", GameHost.FindObject("HotbarSlot9").GetComponentInChildren<Item>().Name);
        Assert.Equal("8:4x1", Contents(hotbar.GetHotbarItems()));

        game.Do("press Escape");
        game.Do("click New Game");
        // StartNewGame already wrote this line once, so a second occurrence marks the reset done
        // by this New Game.
        Assert.True(game.RunUntil(() => game.Logs.Count(l => l.text == "Fresh game inventory setup complete") == 2));
        Assert.Empty(Inventory.GetInventoryItems());
        Assert.Empty(hotbar.GetHotbarItems());
    }

    [Fact]
    public void DraggedItemsMoveSwapAndFollowTheHotbarRule()
    {
        using var game = new TestGame();
        game.StartNewGame();
        Inventory.SetInventoryItems(new List<InventorySaveData> { Stack(0, "Apple", 2), Stack(1, "IronSword", 1), Stack(2, "Wood", 1) });
        game.Do("press Tab");

        // The two-apple stack is refused by the hotbar and the sword is dropped onto nothing, so
        // both stay where they were.
        game.Do("drag Apple HotbarSlot1");
        game.Do("drag IronSword none");
        Assert.Equal("0:1x2 1:4x1 2:2x1", Contents(Inventory.GetInventoryItems()));

        // The sword leaves slot 1 for the hotbar; the single Wood dropped on that occupied slot
        // swaps with it, putting the sword in Wood's old slot 2.
        game.Do("drag IronSword HotbarSlot1");
        game.Do("drag Wood HotbarSlot1");
        Assert.Equal("0:1x2 2:4x1", Contents(Inventory.GetInventoryItems()));
        game.Do("press Tab");
        // Key 1 uses the item in the first hotbar slot, now the Wood.
        game.Do("press 1");
        Assert.True(game.Logged("Using item Wood"));

        // A stack is refused even when the quantity passed is 1, as the whole item would land in the slot
        var hotbarSlot = GameHost.FindObject("HotbarSlot2").GetComponent<HotbarSlot>();
        var stack = Object.Instantiate(GameScene.ItemPrefabs["Wood"], new Vector3(50, 50, 0), Quaternion.identity);
        stack.GetComponent<Item>().quantity = 64;
        Assert.False(hotbarSlot.CanAcceptItem(stack, 1));
        Assert.Empty(game.Errors);
    }

    /// <summary>A second barrel, placed without an ID, whose slot panel already holds three slots.</summary>
    static Barrel BarrelWithoutID(TestGame game)
    {
        var sceneBarrel = game.Find<Barrel>();
        // Built by hand rather than taken from the scene; it borrows the scene barrel's slot
        // prefab and hangs its container under that barrel's UI.
        var barrel = new GameObject("StoreBarrel").AddComponent<Barrel>();
        barrel.transform.position = new Vector3(6, -2, 0);
        barrel.slotPrefab = sceneBarrel.slotPrefab;
        barrel.slotContainer = new GameObject("StoreSlots").transform;
        barrel.slotContainer.SetParent(sceneBarrel.barrelUI.transform);
        // These three slots exist before the barrel runs, so the test can see whether they are
        // replaced or added to.
        for (int i = 0; i < 3; i++) Object.Instantiate(barrel.slotPrefab, barrel.slotContainer);
        return barrel;
    }

    [Fact]
    public void ABarrelWithoutAnIDBuildsFreshSlotsAndGetsItsItemsBackAfterARestart()
    {
        using var first = new TestGame();
        first.StartNewGame();
        var barrel = BarrelWithoutID(first);
        // After the wait the container must hold exactly storageSlots children, so the three
        // earlier slots are gone.
        first.Do("wait 0.2");
        Assert.Equal(barrel.storageSlots, barrel.slotContainer.childCount);
        barrel.LoadSaveData(new BarrelSaveData { barrelItems = new List<InventorySaveData> { Stack(2, "Apple", 3) } });
        SaveTests.SaveAtTheBench(first);

        // A second session reuses the first one's save folder, starting from the title menu.
        using var game = new TestGame("MainMenu", first.SaveFolder);
        game.Do("click Continue");
        game.Do("wait 0.2");
        // Rebuilt before the in-game Continue so the barrel exists when loading runs; the log
        // names it by GetBarrelID and its slot 2 must again hold three apples.
        barrel = BarrelWithoutID(game);
        game.Do("click Continue");
        Assert.True(game.RunUntil(() => game.Logged("Loaded barrel: " + barrel.GetBarrelID())));
        Assert.Equal("2:1x3", Contents(barrel.GetSaveData().barrelItems));
    }

    [Fact]
    public void BarrelKeepsDraggedItemsAndMergesEqualOnes()
    {
        using var game = new TestGame();
        game.StartNewGame();
        Inventory.SetInventoryItems(new List<InventorySaveData> { Stack(0, "Apple", 2), Stack(1, "Apple", 3) });
        NpcTests.MovePlayer(game, -1.8f, 0);
        game.Do("press E");
        // Both stacks go into the first barrel slot, named #1 but saved as slot 0, where 2 and 3
        // apples merge into 5.
        game.Do("drag InventorySlot1/Apple BarrelSlot#1");
        game.Do("drag InventorySlot2/Apple BarrelSlot#1");
        // Tab with the barrel open only closes the barrel.
        game.Do("press Tab");
        Assert.True(game.Logged("Barrel closed"));
        Assert.Null(GameHost.FindObject("BarrelPanel"));
        Assert.Null(GameHost.FindObject("InventoryPanel")); // Tab closed the barrel without opening the menu

        game.Do("press E");
        var barrel = game.Find<Barrel>();
        Assert.True(barrel.IsOpen());
        Assert.Equal("0:1x5", Contents(barrel.GetSaveData().barrelItems));
        Assert.Empty(Inventory.GetInventoryItems());
        // Tab closes the reopened barrel again, leaving the game unpaused and the inventory panel
        // shut.
        game.Do("press Tab");
        Assert.False(PauseController.IsGamePaused);
        Assert.Null(GameHost.FindObject("InventoryPanel"));

        // Resetting must remove every item placed in barrel slots.
        barrel.ResetToInitialState();
        Assert.DoesNotContain(Engine.All<Item>(), i => i.transform.parent?.GetComponent<BarrelSlot>() != null);
    }
}
