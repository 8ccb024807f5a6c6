using UnityEngine;

public class PlayerMovement : MonoBehaviour
{
    public static bool IsPlayerAttacking;

    // SKELETON: written in full by the combat issue
    public Vector2 GetMoveInput() => Vector2.zero;
}
