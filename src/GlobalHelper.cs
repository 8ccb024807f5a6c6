/*
 * Builds an ID from the scene name plus X and Y position, ignoring Z.
 */
using UnityEngine;

public static class GlobalHelper 
{
    public static string GenerateUniqueID(GameObject obj)
    {
        return $"{obj.scene.name}_{obj.transform.position.x}_{obj.transform.position.y}";
    }
}
