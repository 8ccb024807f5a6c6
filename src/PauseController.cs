using UnityEngine;

public class PauseController : MonoBehaviour
{
    public static bool IsGamePaused { get; private set; }
    /// <summary>
    /// Set once in Start. Until then, or if none is found, every dead-player check below passes.
    /// </summary>
    private static PlayerHealth playerHealth;

    void Start()
    {
        playerHealth = FindObjectOfType<PlayerHealth>();
        if (playerHealth == null)
        {
            Debug.LogWarning("PlayerHealth not found! PauseController may not work correctly.");
        }
    }

    /// <summary>
    /// Pausing is refused while the player is dead; lifting a pause is not, so a menu closed at
    /// death does not leave the game paused.
    /// </summary>
    public static void SetPause(bool pause)
    {
        if (pause && playerHealth != null && playerHealth.IsDead())
        {
            Debug.Log("Cannot pause/unpause - player is dead");
            return;
        }
        
        IsGamePaused = pause;
    }

    public static bool CanPlayerMove()
    {
        if (playerHealth != null && playerHealth.IsDead())
        {
            return false;
        }
        
        return !IsGamePaused;
    }

    public static bool CanOpenMenu()
    {
        if (playerHealth != null && playerHealth.IsDead())
        {
            return false;
        }
        
        return true;
    }

    public static bool IsPlayerDead()
    {
        return playerHealth != null && playerHealth.IsDead();
    }
}
