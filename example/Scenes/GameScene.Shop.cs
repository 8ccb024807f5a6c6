using UnityEngine;
using static SceneKit;

public static partial class GameScene
{
    /// <summary>Shop: shopkeeper, ShopUIController, CurrencyUI, the player page, notifications (shop issue)</summary>
    static void BuildShop()
    {
    }
}
