using UnityEngine;
using static SceneKit;

public static partial class GameScene
{
    /// <summary>Combat: the player's combat setup, equipment, weapon prefab, enemies, safe area, health HUD (combat issue)</summary>
    static void BuildCombat()
    {
    }
}
