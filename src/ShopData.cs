using System.Collections.Generic;
using UnityEngine;

// SKELETON: written in full by the shop issue
public class ShopData : ScriptableObject
{
    public Sprite shopkeeperPortrait;
    public string shopkeeperName;
    public string welcomeMessage;
    public List<ShopItem> shopItems = new List<ShopItem>();
}
