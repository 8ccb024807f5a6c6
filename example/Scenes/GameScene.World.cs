using UnityEngine;
using static SceneKit;

public static partial class GameScene
{
    /// <summary>World: map areas, area transitions, map panel, bench, Reset, manual save button (save issue)</summary>
    static void BuildWorld()
    {
    }
}
