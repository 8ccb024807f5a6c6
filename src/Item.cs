using TMPro;
using UnityEngine;

public class Item : MonoBehaviour {
   public int ID;
   public int quantity = 1;
   public string Name;
   public Sprite icon;
   private TMP_Text quantityText;

   [Header("Stack Settings")]
   public int maxStackSize = 64;

   [Header("Currency Settings")]
   public bool isCurrencyItem = false;
   public int currencyValue = 1;

   void Awake()
   {
      // Found once here; clones run Awake on instantiate and find their own text child.
      quantityText = GetComponentInChildren<TMP_Text>();

      // Auto-assign icon from Image component if not set
      if (icon == null)
      {
         var image = GetComponent<UnityEngine.UI.Image>();
         if (image != null)
         {
            icon = image.sprite;
         }
      }

      UpdateQuantityDisplay();
   }

   public void AddToStack(int amount = 1)
   {
      int newQuantity = quantity + amount;
      // Excess above maxStackSize is dropped; use AddToStackWithOverflow to learn how much did not
      // fit.
      quantity = Mathf.Min(newQuantity, maxStackSize);
      UpdateQuantityDisplay();
   }

   public int AddToStackWithOverflow(int amount)
   {
      int previousQuantity = quantity;
      int newQuantity = quantity + amount;
      quantity = Mathf.Min(newQuantity, maxStackSize);
      UpdateQuantityDisplay();
      // Returns how many were actually added, which is less than amount when the stack caps; the
      // caller keeps amount minus this as overflow. At 60 of 64, adding 10 sets 64 and returns 4.
      return quantity - previousQuantity;
   }

   public int RemoveFromStack(int amount = 1)
   {
      // Clamped to what is held, so quantity never goes below zero; the return value is what was
      // removed.
      int amountToRemove = Mathf.Min(amount, quantity);
      quantity -= amountToRemove;
      UpdateQuantityDisplay();
      return amountToRemove;
   }

   public bool CanAddToStack(int amount = 1)
   {
      return (quantity + amount <= maxStackSize);
   }

   public int GetRemainingStackSpace()
   {
      return maxStackSize - quantity;
   }

   public bool IsStackFull()
   {
      return quantity >= maxStackSize;
   }

   public bool ConvertToCurrency(bool showPopup = true)
   {
      if (!isCurrencyItem)
      {
         Debug.LogWarning("Item " + Name + " is not marked as a currency item");
         return false;
      }

      if (CurrencyController.Instance == null)
      {
         Debug.LogError("CurrencyController not found! Cannot convert item to currency");
         return false;
      }

      // Whole stack converts at once, e.g. 5 items worth 3 each give 15.
      int totalCurrency = currencyValue * quantity;
      // Nothing is shown when EarnCurrency refuses, and the item keeps its quantity in either
      // case.
      if (CurrencyController.Instance.EarnCurrency(totalCurrency))
      {
         Debug.Log($"Converted {quantity}x {Name} to {totalCurrency} currency");
         
         // Show currency pickup popup (this will handle the item notification)
         if (showPopup && ItemPickupUIController.Instance != null)
         {
            // Null-conditional so a missing Image sends a null icon rather than throwing.
            Sprite itemIcon = GetComponent<UnityEngine.UI.Image>()?.sprite;
            ItemPickupUIController.Instance.ShowCurrencyPickup(Name, itemIcon, totalCurrency);
         }
         
         return true;
      }
      else
      {
         Debug.LogWarning("Failed to convert " + Name + " to currency - possibly at max currency limit");
         return false;
      }
   }

   public int GetTotalCurrencyValue()
   {
      return currencyValue * quantity;
   }

   /// <summary>
   /// Clone this item instance with a specific quantity
   /// </summary>
   public GameObject CloneItem(int newQuantity)
   {
      // Instantiate a copy of this item's GameObject as a root UI element
      GameObject clone = Instantiate(gameObject);
      // worldPositionStays false keeps the copied local layout values instead of recalculating
      // them for the new parent.
      clone.transform.SetParent(null, false); // Detach from current parent
      
      // Get the cloned item component
      Item clonedItem = clone.GetComponent<Item>();
      
      // Set the quantity (respecting max stack size)
      clonedItem.quantity = Mathf.Min(newQuantity, clonedItem.maxStackSize);
      
      // Update the display
      clonedItem.UpdateQuantityDisplay();
      
      // Copy RectTransform properties from original item
      RectTransform cloneRectTransform = clone.GetComponent<RectTransform>();
      RectTransform originalRectTransform = GetComponent<RectTransform>();
      
      if (cloneRectTransform != null && originalRectTransform != null)
      {
         // Copy size and scaling to match the original item
         cloneRectTransform.localScale = originalRectTransform.localScale;
         cloneRectTransform.anchorMin = originalRectTransform.anchorMin;
         cloneRectTransform.anchorMax = originalRectTransform.anchorMax;
         cloneRectTransform.pivot = originalRectTransform.pivot;
         cloneRectTransform.sizeDelta = originalRectTransform.sizeDelta;
         // Placed at the anchor point; callers position it afterwards.
         cloneRectTransform.anchoredPosition = Vector2.zero;
      }
      
      return clone;
   }

   /// <summary>
   /// Clone this item and set it as a child of a specific parent
   /// </summary>
   public GameObject CloneItem(int newQuantity, Transform parent)
   {
      GameObject clone = CloneItem(newQuantity);
      if (parent != null)
      {
         // Skipped for a null parent, leaving the clone at the root.
         clone.transform.SetParent(parent, false);
      }
      return clone;
   }

   public void UpdateQuantityDisplay()
   {
      if (quantityText != null)
      {
         // A count of one or less shows blank text, so single items carry no number.
         quantityText.text = quantity > 1 ? quantity.ToString() : "";
      }
   }

   // Virtual method that subclasses can override to define their use behavior
   public virtual void UseItem()
   {
      // Base implementation does nothing specific
      Debug.Log("Using item " + Name);
   }

   public virtual void ShowPopUp()
   {
      // Don't show item popup for currency items (they use ConvertToCurrency instead)
      if (isCurrencyItem)
      {
         return;
      }

      // Unlike ConvertToCurrency this assumes an Image is present and throws if it is not.
      Sprite itemIcon = GetComponent<UnityEngine.UI.Image>().sprite;
      
      // Show item pickup popup
      if (ItemPickupUIController.Instance != null)
      {
         ItemPickupUIController.Instance.ShowItemPickup(Name, itemIcon);
      }
   }
}
