using UnityEngine;

/// <summary>
/// Example script showing how to apply damage to the player
/// This is for testing purposes
/// </summary>
public class DamageExample : MonoBehaviour
{
    [Header("Testing")]
    public KeyCode damageKey = KeyCode.X;
    public KeyCode healKey = KeyCode.Z;
    public float damageAmount = 10f;
    public float healAmount = 15f;
    
    private PlayerHealth playerHealth;

    private void Start()
    {
        // Find the player health component
        playerHealth = FindObjectOfType<PlayerHealth>();
        
        if (playerHealth == null)
        {
            Debug.LogWarning("PlayerHealth not found! Make sure PlayerHealth component is attached to the player.");
        }
    }

    private void Update()
    {
        // Both the keys and the public methods do nothing when no PlayerHealth was found at Start;
        // the lookup is not retried.
        if (playerHealth == null) return;

        // Damage testing
        if (Input.GetKeyDown(damageKey))
        {
            // Keys are read through the legacy Input class, which needs legacy input handling
            // enabled in the player settings.
            playerHealth.TakeDamage(damageAmount);
            Debug.Log($"Applied {damageAmount} damage with {damageKey} key");
        }

        // Healing testing
        if (Input.GetKeyDown(healKey))
        {
            playerHealth.Heal(healAmount);
            Debug.Log($"Applied {healAmount} healing with {healKey} key");
        }
    }

    // Public methods that other scripts can call to damage/heal the player
    public void DealDamage(float damage)
    {
        if (playerHealth != null)
        {
            playerHealth.TakeDamage(damage);
        }
    }

    public void HealPlayer(float healing)
    {
        if (playerHealth != null)
        {
            playerHealth.Heal(healing);
        }
    }
}
