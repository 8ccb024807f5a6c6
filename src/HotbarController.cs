using System.Collections.Generic;
using UnityEngine;

public class HotbarController : MonoBehaviour
{
    // SKELETON: written in full by the inventory issue
    public List<InventorySaveData> GetHotbarItems() => new List<InventorySaveData>();
    public void SetHotbarItems(List<InventorySaveData> items) { }
}
