using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Moves the player's Rigidbody2D from W/A/S/D or the gamepad's left stick, the same input
/// PlayerAttack reads for its direction. The player stands still while this component is disabled,
/// while PauseController says the player cannot move, and while an attack runs.
/// </summary>
public class PlayerMovement : MonoBehaviour
{
    /// <summary>
    /// Set by PlayerAttack for the length of an attack; movement stops while it is set.
    /// </summary>
    public static bool IsPlayerAttacking;

    [Header("Movement Settings")]
    [SerializeField] private float moveSpeed = 5f;

    private Rigidbody2D rb;

    void Start()
    {
        rb = GetComponent<Rigidbody2D>();
    }

    void Update()
    {
        if (!PauseController.CanPlayerMove() || IsPlayerAttacking)
        {
            rb.velocity = Vector2.zero;
            return;
        }

        Vector2 input = GetMoveInput();
        // Two keys together have length 1.41; capping at 1 keeps diagonals at moveSpeed while a
        // half-pushed stick still walks slower.
        if (input.magnitude > 1f)
        {
            input = input.normalized;
        }
        rb.velocity = input * moveSpeed;
    }

    void OnDisable()
    {
        // Nothing clears the velocity while disabled, so the player is stopped here (Bench, menus).
        if (rb != null)
        {
            rb.velocity = Vector2.zero;
        }
    }

    /// <summary>
    /// The current movement input, read even while this component is disabled (Bench reads it to
    /// stand the player up). Keyboard wins; the stick is read only when no key gives a direction.
    /// </summary>
    public Vector2 GetMoveInput()
    {
        Keyboard kb = Keyboard.current;
        Gamepad gamepad = Gamepad.current;
        Vector2 dir = Vector2.zero;

        if (kb != null)
        {
            if (kb.wKey.isPressed) dir.y += 1;
            if (kb.sKey.isPressed) dir.y -= 1;
            if (kb.aKey.isPressed) dir.x -= 1;
            if (kb.dKey.isPressed) dir.x += 1;
        }

        if (gamepad != null && dir.magnitude == 0)
        {
            dir = gamepad.leftStick.ReadValue();
        }

        return dir;
    }
}
