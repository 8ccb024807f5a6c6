/*
 * Drives a modal shop screen: OpenShop takes a ShopData, fills the shopkeeper header, builds one
 * prefab row per ShopItem, shows the panel and sets Time.timeScale to 0, while CloseShop hides it,
 * restores the time scale and clears the rows. Selecting a row stores selectedShopItem and fills
 * the details panel, whose purchase button is enabled when ShopItem.CanPurchase() holds and the
 * gold from CurrencyController and the trade items counted by InventoryController suffice. A
 * purchase takes gold first, then trade items, then adds the bought prefab to the inventory, and a
 * failed later step hands back what earlier steps took. currentShopData, selectedShopItem and the
 * row list carry the state between these steps.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;

public class ShopUIController : MonoBehaviour
{
    [Header("Shop UI References")]
    public GameObject shopPanel;
    public Image shopkeeperPortrait;
    public TMP_Text shopkeeperNameText;
    public TMP_Text welcomeMessageText;
    public TMP_Text playerCurrencyText;

    [Header("Shop Items UI")]
    public Transform shopItemsParent;
    public GameObject shopItemUIPrefab;
    public ScrollRect shopScrollRect;

    [Header("Item Details Panel")]
    public GameObject itemDetailsPanel;
    public Image itemDetailIcon;
    public TMP_Text itemDetailName;
    public TMP_Text itemDetailDescription;
    public TMP_Text itemDetailPrice;
    public Button purchaseButton;
    public TMP_Text purchaseButtonText;

    [Header("Buttons")]
    public Button closeShopButton;

    // Singleton
    public static ShopUIController Instance { get; private set; }

    // Private variables
    private ShopData currentShopData;
    /// <summary>
    /// Rows instantiated for the current shop, kept so ClearShopItems can destroy them and
    /// RefreshShopItemsDisplay can update them after a purchase.
    /// </summary>
    private List<ShopItemUI> shopItemUIList = new List<ShopItemUI>();
    private ShopItem selectedShopItem;

    /// <summary>
    /// Keeps the first controller as Instance and carries it across scene loads; any later copy
    /// destroys its own GameObject, so Instance keeps pointing at the first one.
    /// </summary>
    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Wires the close and purchase buttons and hides both panels, so the shop stays invisible
    /// until OpenShop runs.
    /// </summary>
    void Start()
    {
        // Setup button listeners
        if (closeShopButton != null)
            closeShopButton.onClick.AddListener(CloseShop);

        if (purchaseButton != null)
            purchaseButton.onClick.AddListener(PurchaseSelectedItem);

        // Hide shop panels initially
        if (shopPanel != null)
            shopPanel.SetActive(false);

        if (itemDetailsPanel != null)
            itemDetailsPanel.SetActive(false);
    }

    public void OpenShop(ShopData shopData)
    {
        // A null shop is ignored entirely, leaving the previous state and time scale untouched.
        if (shopData == null)
            return;

        currentShopData = shopData;
        // Header, rows and gold text are filled before the panel is switched on; PopulateShopItems
        // first clears any rows left from an earlier opening.
        SetupShopUI();
        PopulateShopItems();
        UpdatePlayerCurrency();

        if (shopPanel != null)
            shopPanel.SetActive(true);

        // Pause game
        Time.timeScale = 0f;
    }

    public void CloseShop()
    {
        if (shopPanel != null)
            shopPanel.SetActive(false);

        if (itemDetailsPanel != null)
            itemDetailsPanel.SetActive(false);

        // Resume normal game time
        Time.timeScale = 1f;

        // Dropping the shop and selection here means a later OpenShop starts from empty state; the
        // time scale above is set back to 1 whatever it was before the shop opened.
        currentShopData = null;
        selectedShopItem = null;
        ClearShopItems();
    }

    private void SetupShopUI()
    {
        if (currentShopData == null)
            return;

        // Setup shopkeeper info
        if (shopkeeperPortrait != null)
            shopkeeperPortrait.sprite = currentShopData.shopkeeperPortrait;

        if (shopkeeperNameText != null)
            shopkeeperNameText.text = currentShopData.shopkeeperName;

        if (welcomeMessageText != null)
            welcomeMessageText.text = currentShopData.welcomeMessage;
    }

    private void PopulateShopItems()
    {
        // Clear existing items
        ClearShopItems();

        // A shop with a null item list still opens, just with no rows.
        if (currentShopData == null || currentShopData.shopItems == null)
            return;

        // Create UI for each shop item
        foreach (ShopItem shopItem in currentShopData.shopItems)
        {
            CreateShopItemUI(shopItem);
        }
    }

    private void CreateShopItemUI(ShopItem shopItem)
    {
        // Without a prefab or a parent no row is created and that item simply does not appear.
        if (shopItemUIPrefab == null || shopItemsParent == null)
        {
            return;
        }

        GameObject shopItemUIObj = Instantiate(shopItemUIPrefab, shopItemsParent);
        ShopItemUI shopItemUI = shopItemUIObj.GetComponent<ShopItemUI>();

        // Only rows carrying a ShopItemUI component are given their item and this controller and
        // are tracked in shopItemUIList.
        if (shopItemUI != null)
        {
            shopItemUI.SetupShopItem(shopItem, this);
            shopItemUIList.Add(shopItemUI);
        }
    }

    private void ClearShopItems()
    {
        foreach (ShopItemUI shopItemUI in shopItemUIList)
        {
            // Unity's overloaded null check also catches rows already destroyed elsewhere, so they
            // are skipped instead of being destroyed again.
            if (shopItemUI != null && shopItemUI.gameObject != null)
            {
                Destroy(shopItemUI.gameObject);
            }
        }
        shopItemUIList.Clear();
    }

    /// <summary>
    /// Public entry for choosing an item; the details panel and button are rebuilt on every call,
    /// even when the same item is chosen again.
    /// </summary>
    public void SelectShopItem(ShopItem shopItem)
    {
        selectedShopItem = shopItem;
        UpdateItemDetailsPanel();
    }

    private void UpdateItemDetailsPanel()
    {
        // Without a selection nothing is shown; the panel is switched on only here and switched
        // off only by Start and CloseShop.
        if (selectedShopItem == null || itemDetailsPanel == null)
            return;

        itemDetailsPanel.SetActive(true);

        // Update item info
        if (itemDetailIcon != null)
            itemDetailIcon.sprite = selectedShopItem.itemIcon;

        if (itemDetailName != null)
            itemDetailName.text = selectedShopItem.itemName;

        if (itemDetailDescription != null)
            itemDetailDescription.text = selectedShopItem.description;

        UpdatePriceDisplay();
        UpdatePurchaseButton();
    }

    private void UpdatePriceDisplay()
    {
        if (itemDetailPrice == null || selectedShopItem == null)
            return;

        // Builds the price from up to two parts: gold when currencyPrice is above 0, and the trade
        // item when one is required. For example, 50 gold plus 2 of an item named Wood gives "50
        // Gold + 2x Wood"; with a price of 0 it is just "2x Wood", and with neither part the text
        // is empty.
        string priceText = "";

        if (selectedShopItem.currencyPrice > 0)
        {
            priceText += $"{selectedShopItem.currencyPrice} Gold";
        }

        if (selectedShopItem.requiresTradeItem && selectedShopItem.tradeItemPrefab != null)
        {
            string tradeItemName = "";
            // The display name comes from the trade prefab's Item component, falling back to
            // "Trade Item" when it has none.
            Item tradeItem = selectedShopItem.tradeItemPrefab.GetComponent<Item>();
            if (tradeItem != null)
                tradeItemName = tradeItem.Name;
            else
                tradeItemName = "Trade Item";

            // The separator is added only when a gold part already exists.
            if (!string.IsNullOrEmpty(priceText))
                priceText += " + ";

            priceText += $"{selectedShopItem.tradeItemQuantity}x {tradeItemName}";
        }

        itemDetailPrice.text = priceText;
    }

    private void UpdatePurchaseButton()
    {
        if (purchaseButton == null || selectedShopItem == null)
            return;

        // The button's interactable state follows the full check in CanPurchaseItem.
        bool canPurchase = CanPurchaseItem(selectedShopItem);
        purchaseButton.interactable = canPurchase;

        if (purchaseButtonText != null)
        {
            // Stock is tested before affordability, so an item whose CanPurchase() is false reads
            // "SOLD OUT" even if the player also lacks the gold.
            if (!selectedShopItem.CanPurchase())
                purchaseButtonText.text = "SOLD OUT";
            else if (!canPurchase)
                purchaseButtonText.text = "CAN'T AFFORD";
            else
                purchaseButtonText.text = "PURCHASE";
        }
    }

    /// <summary>
    /// Returns true only if ShopItem.CanPurchase() holds, the gold is affordable and the trade
    /// items are held. A price of 0 or less, or a missing CurrencyController, skips the gold check;
    /// a missing trade prefab skips the trade check.
    /// </summary>
    private bool CanPurchaseItem(ShopItem shopItem)
    {
        if (!shopItem.CanPurchase())
            return false;

        // Check currency
        if (shopItem.currencyPrice > 0 && CurrencyController.Instance != null)
        {
            if (!CurrencyController.Instance.CanAfford(shopItem.currencyPrice))
                return false;
        }

        // Check trade items
        if (shopItem.requiresTradeItem && shopItem.tradeItemPrefab != null)
        {
            if (!HasRequiredTradeItems(shopItem))
                return false;
        }

        return true;
    }

    private bool HasRequiredTradeItems(ShopItem shopItem)
    {
        if (!shopItem.requiresTradeItem || shopItem.tradeItemPrefab == null)
            return true;

        // An absent or uninitialised inventory counts as not holding the items, which keeps the
        // purchase button disabled for trade items.
        if (InventoryController.Instance == null || !InventoryController.Instance.IsInitialized())
            return false;

        Item tradeItem = shopItem.tradeItemPrefab.GetComponent<Item>();
        if (tradeItem == null)
            return false;

        // Counts are looked up by the trade item's ID, and an ID missing from the counts reads as
        // 0; needing 3 while holding 2 returns false.
        var itemCounts = InventoryController.Instance.GetItemCounts();
        int itemCount = itemCounts.GetValueOrDefault(tradeItem.ID, 0);

        return itemCount >= shopItem.tradeItemQuantity;
    }

    public void PurchaseSelectedItem()
    {
        // Rechecked at click time instead of relying on the button state, which is refreshed only
        // on selection and after a purchase.
        if (selectedShopItem == null || !CanPurchaseItem(selectedShopItem))
            return;

        // Delivery runs only after payment succeeds; when delivery fails, GiveItemToPlayer has
        // already refunded and the success message is skipped.
        if (ProcessPayment(selectedShopItem))
        {
            // Give item to player
            bool delivered = GiveItemToPlayer(selectedShopItem);

            // Mark as purchased
            selectedShopItem.PurchaseItem();

            // Update UI
            UpdatePlayerCurrency();
            // The button and every row are refreshed so stock and affordability changes from this
            // purchase show at once.
            UpdatePurchaseButton();
            RefreshShopItemsDisplay();

            if (delivered)
                Debug.Log($"Successfully purchased {selectedShopItem.itemName}!");
        }
    }

    /// <summary>
    /// Takes gold before trade items, so a failed trade removal only needs the gold handed back
    /// through EarnCurrency, leaving the balance as it was before the call. Returns true when every
    /// required part was paid or none was required.
    /// </summary>
    private bool ProcessPayment(ShopItem shopItem)
    {
        // Deduct currency
        if (shopItem.currencyPrice > 0 && CurrencyController.Instance != null)
        {
            if (!CurrencyController.Instance.SpendCurrency(shopItem.currencyPrice))
            {
                Debug.LogError("Failed to spend currency for purchase");
                return false;
            }
        }

        // Remove trade items from inventory
        if (shopItem.requiresTradeItem && shopItem.tradeItemPrefab != null)
        {
            if (!RemoveTradeItemsFromInventory(shopItem))
            {
                // Refund currency if trade items couldn't be removed
                if (shopItem.currencyPrice > 0 && CurrencyController.Instance != null)
                {
                    CurrencyController.Instance.EarnCurrency(shopItem.currencyPrice);
                }
                Debug.LogError("Failed to remove trade items from inventory");
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Checks the inventory, the prefab's Item component and the held count through
    /// HasRequiredTradeItems, logging which check failed, before removing the required quantity by
    /// the item's ID.
    /// </summary>
    private bool RemoveTradeItemsFromInventory(ShopItem shopItem)
    {
        if (!shopItem.requiresTradeItem || shopItem.tradeItemPrefab == null)
            return true;

        if (InventoryController.Instance == null || !InventoryController.Instance.IsInitialized())
        {
            Debug.LogError("InventoryController not available for trade item removal");
            return false;
        }

        Item tradeItem = shopItem.tradeItemPrefab.GetComponent<Item>();
        if (tradeItem == null)
        {
            Debug.LogError("Trade item prefab doesn't have Item component");
            return false;
        }

        // Check if player has enough of the trade item
        if (!HasRequiredTradeItems(shopItem))
        {
            Debug.LogError("Insufficient trade items for purchase");
            return false;
        }

        // Remove the required quantity of the trade item
        InventoryController.Instance.RemoveItemsFromInventory(tradeItem.ID, shopItem.tradeItemQuantity);
        Debug.Log($"Removed {shopItem.tradeItemQuantity}x {tradeItem.Name} from inventory for trade");
        return true;
    }

    /// <summary>
    /// Adds the bought prefab to the inventory and returns whether that worked; a missing prefab,
    /// an unavailable inventory and a rejected AddItem each call RefundPurchase before returning
    /// false.
    /// </summary>
    private bool GiveItemToPlayer(ShopItem shopItem)
    {
        if (shopItem.itemPrefab == null)
        {
            Debug.LogError("Shop item prefab is null!");
            RefundPurchase(shopItem);
            return false;
        }

        // Check inventory system
        if (InventoryController.Instance == null || !InventoryController.Instance.IsInitialized())
        {
            Debug.LogError("InventoryController not available - cannot give item to player");
            RefundPurchase(shopItem);
            return false;
        }

        bool success = InventoryController.Instance.AddItem(shopItem.itemPrefab);
        if (success)
        {
            Debug.Log($"Successfully added {shopItem.itemName} to player inventory");

            // Show pickup popup (if appropriate)
            Item item = shopItem.itemPrefab.GetComponent<Item>();

            // The popup comes from the prefab's Item component and is skipped for currency items
            // and for prefabs without one.
            if (item != null && !item.isCurrencyItem)
            {
                item.ShowPopUp();
            }
        }
        else
        {
            Debug.LogWarning($"Failed to add {shopItem.itemName} to inventory - inventory might be full");

            // Refund the purchase
            RefundPurchase(shopItem);
        }
        return success;
    }

    /// <summary>
    /// Reverses ProcessPayment: gold goes back through EarnCurrency and trade items are re-added
    /// with one AddItem call per unit, so a quantity of 3 makes three calls. For items with limited
    /// stock, currentStock is raised by one.
    /// </summary>
    private void RefundPurchase(ShopItem shopItem)
    {
        // Refund currency
        if (shopItem.currencyPrice > 0 && CurrencyController.Instance != null)
        {
            CurrencyController.Instance.EarnCurrency(shopItem.currencyPrice);
            Debug.Log($"Refunded {shopItem.currencyPrice} currency");
        }

        // Refund trade items
        if (shopItem.requiresTradeItem && shopItem.tradeItemPrefab != null)
        {
            for (int i = 0; i < shopItem.tradeItemQuantity; i++)
            {
                InventoryController.Instance.AddItem(shopItem.tradeItemPrefab);
            }

            Item tradeItem = shopItem.tradeItemPrefab.GetComponent<Item>();
            string tradeItemName = tradeItem != null ? tradeItem.Name : "trade item";
            Debug.Log($"Refunded {shopItem.tradeItemQuantity}x {tradeItemName}");
        }

        // Return item to stock if it was limited
        if (shopItem.hasLimitedStock)
        {
            shopItem.currentStock++;
        }
    }

    private void RefreshShopItemsDisplay()
    {
        foreach (ShopItemUI shopItemUI in shopItemUIList)
        {
            if (shopItemUI != null)
            {
                shopItemUI.RefreshDisplay();
            }
        }
    }

    /// <summary>
    /// Shows the balance as "Gold: " followed by CurrentCurrency, such as "Gold: 120"; nothing
    /// changes when the text or the controller is missing.
    /// </summary>
    private void UpdatePlayerCurrency()
    {
        if (playerCurrencyText != null && CurrencyController.Instance != null)
        {
            playerCurrencyText.text = $"Gold: {CurrencyController.Instance.CurrentCurrency}";
        }
    }

    // Update player currency display every frame when shop is open
    void Update()
    {
        // Update keeps running while Time.timeScale is 0, so the gold text keeps refreshing and
        // Escape still closes the shop while the game is paused.
        if (shopPanel.activeInHierarchy)
        {
            UpdatePlayerCurrency();
        }

        // Close shop with ESC key
        if (shopPanel.activeInHierarchy && Input.GetKeyDown(KeyCode.Escape))
        {
            CloseShop();
        }
    }
}
