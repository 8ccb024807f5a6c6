/*
 * Builds the shop part of GameScene: the currency controller's starting 100 gold, a three-entry
 * ShopData asset and the shopkeeper holding it, the shop screen, the HUD coin display, the player
 * page in the Tab menu and a notification canvas. Build calls it after BuildCore, which creates
 * the CurrencyController object, HudCanvas, MenuCanvas and EquipmentPanel used here. Most
 * component fields are filled through Set by field name, so each string must match a field of that
 * component.
 */
using UnityEngine;
using UnityEngine.UI;
using static SceneKit;

public static partial class GameScene
{
    /// <summary>Shop: shopkeeper, ShopUIController, CurrencyUI, the player page, notifications</summary>
    static void BuildShop()
    {
        // Found by object name, so this only works because BuildCore has already created the
        // CurrencyController object.
        Set(GameObject.Find("CurrencyController").GetComponent<CurrencyController>(), "startingCurrency", 100);

        // The shopkeeper's asset: an item for gold, one that also takes Wood, one in limited stock.
        var shopData = ScriptableObject.CreateInstance<ShopData>();
        shopData.name = "GeneralStore";
        shopData.shopkeeperPortrait = Sprite("merchant_portrait");
        shopData.shopkeeperName = "Mira the Merchant";
        shopData.welcomeMessage = "Welcome, traveller! Take a look at my wares.";
        // ShopEntry looks the name up in ItemPrefabs twice, so each of Apple, IronSword and
        // LeatherHelmet must be a key there.
        shopData.shopItems.Add(ShopEntry("Apple", "A crisp red apple.", 20));
        var sword = ShopEntry("IronSword", "A sturdy iron blade.", 80);
        // ShopEntry sets itemName to the prefab key, so entries whose shown name differs, like
        // this one, override it afterwards.
        sword.itemName = "Iron Sword";
        sword.requiresTradeItem = true;
        // On top of the 80 gold, buying the sword takes one Wood.
        sword.tradeItemPrefab = ItemPrefabs["Wood"];
        sword.tradeItemQuantity = 1;
        shopData.shopItems.Add(sword);
        var helmet = ShopEntry("LeatherHelmet", "The last one I have.", 40);
        helmet.itemName = "Leather Helmet";
        helmet.hasLimitedStock = true;
        // With a stock of 1 the helmet can be bought once.
        helmet.currentStock = 1;
        shopData.shopItems.Add(helmet);

        var keeper = Sprite2D("Shopkeeper", "merchant", null, 0, 3);
        keeper.AddComponent<BoxCollider2D>().size = new Vector2(0.8f, 1f);
        keeper.AddComponent<Shopkeeper>().shopData = shopData;

        // The shop screen: its own root canvas, as ShopUIController keeps itself across scene loads.
        var shopCanvas = Canvas("ShopCanvas");
        var shop = shopCanvas.AddComponent<ShopUIController>();
        shop.shopPanel = Panel("ShopPanel", shopCanvas.transform);
        var panel = shop.shopPanel.transform;
        shop.shopkeeperPortrait = Panel("Portrait", panel, -300, 200).GetComponent<Image>();
        shop.shopkeeperNameText = Tmp("ShopkeeperName", panel, "", -150, 220);
        shop.welcomeMessageText = Tmp("WelcomeMessage", panel, "", -150, 180);
        shop.playerCurrencyText = Tmp("PlayerGold", panel, "", 250, 220);
        var list = Panel("ItemList", panel, -150, 0);
        // The rows are parented under the same panel that carries the ScrollRect.
        shop.shopScrollRect = list.AddComponent<ScrollRect>();
        shop.shopItemsParent = list.transform;

        // A template row, not a scene object: ShopUIController receives it as shopItemUIPrefab.
        var row = GameObject.CreatePrefab("ShopItemRow", typeof(RectTransform));
        row.AddComponent<Image>();
        var rowUI = row.AddComponent<ShopItemUI>();
        Set(rowUI, "itemIcon", Panel("Icon", row.transform, -100, 0).GetComponent<Image>());
        var select = Button("SelectButton", row.transform, "", 0, 0, tmpLabel: true);
        Set(rowUI, "selectButton", select);
        // The item name is the select button's label, found with GetComponentInChildren, which is
        // why the button is made with tmpLabel set.
        Set(rowUI, "itemNameText", select.GetComponentInChildren<TMPro.TMP_Text>());
        Set(rowUI, "priceText", Tmp("Price", row.transform, "", 100, 0));
        Set(rowUI, "stockText", Tmp("Stock", row.transform, "", 180, 0));
        shop.shopItemUIPrefab = row;

        shop.itemDetailsPanel = Panel("ItemDetailsPanel", panel, 200, 0);
        var details = shop.itemDetailsPanel.transform;
        shop.itemDetailIcon = Panel("DetailIcon", details, 0, 100).GetComponent<Image>();
        shop.itemDetailName = Tmp("DetailName", details, "", 0, 60);
        shop.itemDetailDescription = Tmp("DetailDescription", details, "", 0, 20);
        shop.itemDetailPrice = Tmp("DetailPrice", details, "", 0, -20);
        shop.purchaseButton = Button("PurchaseButton", details, "PURCHASE", 0, -80, tmpLabel: true);
        // Same label lookup as the row: the purchase text is the PURCHASE button's own label.
        shop.purchaseButtonText = shop.purchaseButton.GetComponentInChildren<TMPro.TMP_Text>();
        shop.closeShopButton = Button("CloseShopButton", panel, "Close", 300, -220);

        // The coin display on the HUD.
        var coins = Obj("CurrencyUI", HudCanvas.transform, -350, 280);
        var currencyUI = coins.AddComponent<CurrencyUI>();
        Set(currencyUI, "currencyIcon", Panel("CoinIcon", coins.transform, -60, 0, "coin").GetComponent<Image>());
        Set(currencyUI, "currencyText", Tmp("CoinsText", coins.transform));
        Set(currencyUI, "totalEarnedText", Tmp("TotalEarnedText", coins.transform, "", 0, -25));
        Set(currencyUI, "totalSpentText", Tmp("TotalSpentText", coins.transform, "", 0, -50));

        // The player page in the Tab menu: labels with their value texts under them.
        var page = Panel("PlayerPage", MenuCanvas.transform, 0, 250).AddComponent<PlayerPageUI>();
        var p = page.transform;
        Set(page, "currencyIcon", Panel("CoinIcon", p, -260, 0, "coin").GetComponent<Image>());
        Stat(page, "currentCurrencyText", "Coins", 0);
        Stat(page, "totalEarnedText", "Total earned", 1);
        Stat(page, "totalSpentText", "Total spent", 2);
        Stat(page, "playerNameText", "Name", 3);
        Stat(page, "playerLevelText", "Level", 4);
        Stat(page, "healthText", "Health", 5);
        Set(page, "healthBar", Slider("HealthBar", p, 1, 0, -180));
        Stat(page, "attackDamageText", "Damage", 7);
        Stat(page, "attackRangeText", "Range", 8);
        Stat(page, "attackSpeedText", "Speed", 9);
        Stat(page, "questsCompletedText", "Quests completed", 10);
        Stat(page, "areasDiscoveredText", "Areas discovered", 11);
        Stat(page, "enemiesDefeatedText", "Enemies defeated", 12);
        Stat(page, "itemsCollectedText", "Items collected", 13);
        // Same order as the slot names in BuildCore, since GetChild(i) picks the i-th child
        // EquipmentPanel got there.
        string[] slotFields = { "weaponSlot", "helmetSlot", "armorSlot", "bootsSlot", "accessorySlot" };
        for (int i = 0; i < slotFields.Length; i++)
            Set(page, slotFields[i], EquipmentPanel.transform.GetChild(i).GetComponent<EquipmentSlot>());
        // Four buttons in a row at y -460, 100 units apart from x -150 to 150.
        Button("RefreshButton", p, "Refresh", -150, -460).onClick.AddListener(page.OnRefreshButtonPressed);
        Button("UnequipAllButton", p, "Unequip All", -50, -460).onClick.AddListener(page.OnUnequipAllPressed);
        Button("AddCurrencyButton", p, "+100", 50, -460).onClick.AddListener(page.OnTestAddCurrency);
        Button("SpendCurrencyButton", p, "-50", 150, -460).onClick.AddListener(page.OnTestSpendCurrency);

        // Timed notifications: a root canvas too, as ShopUINotifications persists.
        var notifications = Canvas("NotificationCanvas").AddComponent<ShopUINotifications>();
        notifications.notificationPanel = Panel("NotificationPanel", notifications.transform, 0, 300);
        notifications.notificationText = Tmp("NotificationText", notifications.notificationPanel.transform);
        // Each notification stays up for 2 seconds.
        notifications.notificationDuration = 2f;
    }

    /// <summary>A shop entry selling one of the item prefabs for gold.</summary>
    static ShopItem ShopEntry(string prefab, string description, int price) => new ShopItem
    {
        itemName = prefab,
        description = description,
        itemIcon = ItemPrefabs[prefab].GetComponent<Item>().icon,
        itemPrefab = ItemPrefabs[prefab],
        currencyPrice = price,
    };

    /// <summary>A player-page label with its value text under it, assigned to the page's field.</summary>
    static void Stat(PlayerPageUI page, string field, string label, int line)
    {
        var labelText = Tmp(label.Replace(" ", "") + "Label", page.transform, label, -150, -line * 30);
        // Every value text is named Value and told apart only by its parent label, 150 units to
        // its right.
        Set(page, field, Tmp("Value", labelText.transform, "", 150, 0));
    }
}
