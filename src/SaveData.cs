/*
 * Plain records that make up one save: SaveData holds the player's place and then one field or
 * list per system, and the classes after it are the element types those fields carry, all marked
 * Serializable with public fields only.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The whole save file, written by SaveController.CreateSaveData and read back by LoadSaveData.
/// </summary>
[System.Serializable]
public class SaveData
{
    public Vector3 playerPosition;
    public string mapBoundary; // Name of the confiner's bounding-shape GameObject
    public string currentActiveArea;
    public List<InventorySaveData> inventorySaveData;
    public List<InventorySaveData> hotbarSaveData;
    public List<EquipmentSaveData> equipmentSaveData;
    public List<ChestSavaData> chestSavaData;
    public List<BarrelSaveData> barrelSaveData;
    /// <summary>
    /// MapController_Dynamic keeps these names in a HashSet; each must equal a map area's
    /// GameObject name to be drawn again.
    /// </summary>
    public List<string> discoveredAreas;
    public HealthSaveData healthSaveData;
    public List<EnemySaveData> enemySaveData;
    public List<DoorSaveData> doorSaveData;
    /// <summary>
    /// QuestController.LoadQuestProgress takes this list as the active quests and then recounts
    /// every CollectItem objective from the inventory, so the saved counts for those objectives are
    /// replaced by the items held at load.
    /// </summary>
    public List<QuestProgress> questProgressData;
    public List<string> handInQuestIDs;
    public List<NPCSaveData> npcSaveData;
    public CurrencySaveData currencySaveData;
}

/// <summary>
/// One occupied slot: which item, how many, and where.
/// </summary>
[System.Serializable]
public class InventorySaveData
{
    public int itemID;
    public int slotIndex;
    public int quantity;
}

[System.Serializable]
public class ChestSavaData
{
    public string chestID;
    public bool isOpened;
}

[System.Serializable]
public class BarrelSaveData
{
    public string barrelID;
    public Vector3 position;
    public List<InventorySaveData> barrelItems;
}

/// <summary>
/// One equipment slot. itemID is the Item.ID as text; the weapon fields are filled only for weapons.
/// </summary>
[System.Serializable]
public class EquipmentSaveData
{
    public string slotType;
    public bool hasItem;
    public string itemName;
    public string itemID;
    public float weaponDamage;
    public float rangeModifier;
    public float attackSpeedModifier;
    public string weaponName;
    public string weaponDescription;
    public string weaponType;
}

[System.Serializable]
public class EnemySaveData
{
    public string enemyID;
    public string enemyType;
    public Vector3 position;
    public float currentHealth;
    public float maxHealth;
    public bool isDead;
    public bool isActive;
    public bool canRespawnOnBenchRest;
    public Vector3 originalSpawnPosition;
    public bool respawnAtFullHealth;
}

[System.Serializable]
public class DoorSaveData
{
    public string doorID;
    public bool isUnlocked;
    public bool isOpen;
    public Vector3 position;
}

/// <summary>
/// WaypointMover fills this from its ID and position, and its LoadSaveData restores only the
/// position, leaving the waypoint index and waiting state as they are.
/// </summary>
[System.Serializable]
public class NPCSaveData
{
    /// <summary>
    /// The inspector ID, or when that is empty one built from the scene name and start position to
    /// one decimal: a start at (3.04, -1.46) gives a name ending _3.0_-1.5.
    /// </summary>
    public string npcID;
    public Vector3 position;
}

[System.Serializable]
public class CurrencySaveData
{
    public int currentCurrency;
    public int totalEarned;
    public int totalSpent;
}

[System.Serializable]
public class HealthSaveData
{
    public float currentHealth;
    public float maxHealth;
    public bool isDead;
}
