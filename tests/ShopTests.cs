/*
 * Exercises the shop, currency and player page through the host. AtTheShop starts a new game and
 * walks to the shopkeeper; tests then click entries by their visible text and read the printed
 * screen. Gold, Held and Page read CurrencyController, InventoryController and the page's text
 * objects directly. Expected amounts follow from the starting 100 gold and the prices the screen
 * shows. AtTheShop hands back an undisposed session, so each caller owns it through using.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using Xunit;

public class ShopTests
{
    /// <summary>A new game, then a walk up to the shopkeeper and E.</summary>
    static TestGame AtTheShop()
    {
        var game = new TestGame();
        game.StartNewGame();
        // Holding W for 0.4 game seconds brings the player within reach of the shopkeeper before E
        // opens the shop.
        game.Do("hold W 0.4");
        game.Do("press E");
        return game;
    }

    static int Gold => CurrencyController.Instance.CurrentCurrency;

    /// <summary>
    /// Counts by the prefab Item's ID; GetValueOrDefault gives 0 for an item not held.
    /// </summary>
    static int Held(string item)
        => InventoryController.Instance.GetItemCounts().GetValueOrDefault(GameScene.ItemPrefabs[item].GetComponent<Item>().ID);

    static void Give(string item, int count)
    {
        // Adds one unit per call, passing the prefab itself to AddItem.
        for (int i = 0; i < count; i++) InventoryController.Instance.AddItem(GameScene.ItemPrefabs[item]);
    }

    /// <summary>The value under a player-page label, e.g. Page("Coins").</summary>
    internal static string Page(string label) => GameHost.FindObject(label.Replace(" ", "") + "Label/Value").GetComponent<TMP_Text>().text;

    [Fact]
    public void BuyingFromTheShopkeeper()
    {
        using var game = AtTheShop();
        string screen = game.Do("screen");
        // The shop pauses the game while open.
        Assert.Contains("(paused)", screen);
        Assert.Contains("Mira the Merchant", screen);
        Assert.Contains("Welcome, traveller!", screen);
        Assert.Contains("Gold: 100", screen);
        Assert.Contains("[Iron Sword]", screen);
        Assert.Contains("Stock: 1", screen);

        game.Do("click Apple");
        screen = game.Do("screen");
        Assert.Contains("A crisp red apple.", screen);
        Assert.Contains("[PURCHASE]  <PurchaseButton>", screen);
        // The apple costs 20, so 100 becomes 80, shown both on the shop's Gold line and the HUD
        // Coins line.
        game.Do("click PURCHASE");
        Assert.Equal(80, Gold);
        Assert.Equal(1, Held("Apple"));
        screen = game.Do("screen");
        Assert.Contains("Gold: 80", screen);
        Assert.Contains("Coins: 80", screen);

        // The limited item: the second time it is sold out.
        game.Do("click Leather Helmet");
        // The helmet's single stock is bought for 40 (80 to 40); reopening it shows sold out with
        // a disabled button, so a further click is refused and gold stays 40.
        game.Do("click PURCHASE");
        game.Do("click Leather Helmet");
        screen = game.Do("screen");
        Assert.Contains("SOLD OUT", screen);
        Assert.Contains("[SOLD OUT] (disabled)", screen);
        Assert.Contains("can't be clicked", game.Do("click PurchaseButton"));
        Assert.Equal(40, Gold);
        Assert.Equal(1, Held("LeatherHelmet"));

        // Closing unpauses the game and removes the greeting.
        game.Do("click Close");
        screen = game.Do("screen");
        Assert.DoesNotContain("(paused)", screen);
        Assert.DoesNotContain("Welcome, traveller!", screen);
        Assert.Empty(game.Errors);
    }

    [Fact]
    public void GoldAndTradeItemsAreCheckedThenTaken()
    {
        using var game = AtTheShop();
        game.Do("click Iron Sword");
        string screen = game.Do("screen");
        // The sword needs 80 gold and one Wood; with 100 gold but no Wood the button stays
        // disabled, so both parts of the cost are checked.
        Assert.Contains("80 Gold + 1x Wood", screen);
        Assert.Contains("[CAN'T AFFORD] (disabled)", screen); // the gold is there, the Wood is not

        Give("Wood", 1);
        game.Do("click Iron Sword");
        // The entry is clicked again after Give so its button reflects the Wood; buying takes 80
        // gold (100 to 20) and the Wood.
        game.Do("click PURCHASE");
        Assert.Equal(20, Gold);
        Assert.Equal(0, Held("Wood"));
        Assert.Equal(1, Held("IronSword"));

        // 20 gold buys one apple, and then not another.
        game.Do("click Apple");
        game.Do("click PURCHASE");
        // The 20 remaining gold buys one apple, leaving 0 and a disabled button.
        game.Do("click Apple");
        Assert.Contains("[CAN'T AFFORD] (disabled)", game.Do("screen"));
        Assert.Equal(0, Gold);

        // Escape closes the shop and restores time scale 1.
        game.Do("press Escape");
        Assert.Equal(1f, Time.timeScale);
        Assert.Null(GameHost.FindObject("ShopPanel"));
    }

    [Fact]
    public void AnUndeliverablePurchaseIsRefunded()
    {
        using var game = AtTheShop();
        // A full inventory refuses the helmet: the gold and the stock come back.
        Give("IronSword", InventoryController.Instance.slotCount);
        game.Do("click Leather Helmet");
        game.Do("click PURCHASE");
        Assert.Equal(100, Gold);
        Assert.Contains("Stock: 1", game.Do("screen"));

        // An entry whose item prefab was left empty cannot be delivered either.
        game.Find<Shopkeeper>().shopData.shopItems[0].itemPrefab = null;
        game.Do("click Apple");
        game.Do("click PURCHASE");
        Assert.Equal(100, Gold);

        // Nor can anything be delivered without the inventory.
        Object.DestroyImmediate(InventoryController.Instance);
        game.Do("click Leather Helmet");
        game.Do("click PURCHASE");
        Assert.Equal(100, Gold);
        Assert.Contains("Stock: 1", game.Do("screen"));
        Assert.False(game.Logged("Successfully purchased"));
    }

    [Fact]
    public void CoinsAreEarnedAndSpentWithinTheirLimits()
    {
        using var game = new TestGame();
        game.StartNewGame();
        // menu runs an inspector context command on the named object; adding 100 then spending 50
        // leaves 150 with both totals recorded.
        game.Do("menu CurrencyController \"Add 100 Currency\"");
        game.Do("menu CurrencyController \"Spend 50 Currency\"");
        string screen = game.Do("screen");
        Assert.Contains("Coins: 150", screen);
        Assert.Contains("Total Earned: 100", screen);
        Assert.Contains("Total Spent: 50", screen);

        CurrencyController.Instance.SetCurrency(30);
        // Spending more than is held is refused with a log and no change.
        game.Do("menu CurrencyController \"Spend 50 Currency\"");
        Assert.Equal(30, Gold);
        Assert.True(game.Logged("Insufficient funds. Have: 30, Need: 50"));

        // Earning past the cap is refused whole.
        CurrencyController.Instance.SetCurrency(999950);
        game.Do("menu CurrencyController \"Add 100 Currency\"");
        Assert.Equal(999950, Gold);
        // The HUD formats large amounts with thousands separators.
        Assert.Contains("Coins: 999,950", game.Do("screen"));
    }

    [Fact]
    public void TabMenuShowsThePlayerPage()
    {
        using var game = new TestGame();
        game.StartNewGame();
        // One sword gives Items collected a value of 1.
        Give("IronSword", 1);
        game.Do("press Tab");
        Assert.True(GameScene.MenuCanvas.activeSelf);
        Assert.Equal("100", Page("Coins"));
        Assert.Equal("1", Page("Level"));
        Assert.Equal("100 / 100", Page("Health"));
        Assert.Equal("0", Page("Quests completed"));
        Assert.Equal("1", Page("Items collected"));

        // Equipping the sword raises Damage above the base 5 after Refresh; Unequip All returns it
        // to 5 and the sword to the inventory.
        game.Do("drag IronSword WeaponSlot");
        game.Do("click Refresh");
        Assert.Contains("(5 + ", Page("Damage"));
        game.Do("click Unequip All");
        Assert.Equal("5", Page("Damage"));
        Assert.Equal(1, Held("IronSword"));

        // The page buttons add 100 and take 50, reaching 150 on both the page and the HUD.
        game.Do("click +100");
        game.Do("click -50");
        Assert.Equal("150", Page("Coins"));
        Assert.Contains("Coins: 150", game.Do("screen"));

        // Tab first closes the menu; after the death command a further Tab must not open it.
        game.Do("press Tab");
        game.Do("menu Player \"Test Death\"");
        game.Do("press Tab");
        Assert.False(GameScene.MenuCanvas.activeSelf);
        Assert.True(game.Logged("Cannot open menu - player is dead"));
    }

    [Fact]
    public void NotificationsShowInTheirColourForTheirDuration()
    {
        using var game = AtTheShop(); // the shopkeeper's notification, while time is paused
        var text = ShopUINotifications.Instance.notificationText;
        Assert.Contains("Trading with Mira the Merchant", game.Do("screen"));
        // The shopkeeper's message shows in white.
        Assert.Equal(Color.white, text.color);

        ShopUINotifications.Instance.ShowError("Not enough gold");
        Assert.Equal(Color.red, text.color);
        // 1.5 seconds in, the error is replaced before it expires.
        game.Do("wait 1.5");
        ShopUINotifications.Instance.ShowSuccess("Purchased!"); // replaces it and restarts the timer
        game.Do("wait 0.8");
        string screen = game.Do("screen");
        Assert.Contains("Purchased!", screen);
        Assert.DoesNotContain("Not enough gold", screen);
        Assert.Equal(Color.green, text.color);
        // The success text still shows 0.8 s after it started and is gone 2.2 s after, so its
        // duration lies between those.
        game.Do("wait 1.4");
        Assert.DoesNotContain("Purchased!", game.Do("screen"));
    }
}
