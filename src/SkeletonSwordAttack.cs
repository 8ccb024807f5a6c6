/*
 * Deals one hit of damage and knockback to the Player-tagged object that enters this trigger
 * collider, then spawns an optional effect and plays an optional sound. The hit flag is cleared in
 * OnEnable, so enabling the object starts a swing, and at most one hit lands until the object is
 * disabled and enabled again. Damage comes from the parent SkeletonEnemy found in Start, and this
 * component's own damage value is used only when no such parent exists.
 */
using UnityEngine;

public class SkeletonSwordAttack : MonoBehaviour
{
    [Header("Attack Settings")]
    public float damage = 15f;
    public float knockbackForce = 8f;
    
    [Header("Attack Effects")]
    public GameObject hitEffect;
    public string hitSoundName = "SwordHit";
    
    [Header("Debug Settings")]
    public bool showDebugLogs = true;
    
    private SkeletonEnemy skeletonEnemy;
    /// <summary>
    /// Set on the first Player contact of a swing, before the health checks run, so touching a dead
    /// player or one without PlayerHealth also uses up the swing.
    /// </summary>
    private bool hasHitThisAttack = false;
    
    void Start()
    {
        // Get reference to parent skeleton enemy
        skeletonEnemy = GetComponentInParent<SkeletonEnemy>();
        
        if (skeletonEnemy == null)
        {
            Debug.LogError("SkeletonSwordAttack must be a child of a SkeletonEnemy!");
        }
        
        if (showDebugLogs)
        {
            Debug.Log($"SkeletonSwordAttack initialized on {gameObject.name}");
        }
    }
    
    /// <summary>
    /// Toggling this object active for each swing is what rearms the one-hit limit; a collider left
    /// enabled hits once and then ignores the player until it is re-enabled.
    /// </summary>
    void OnEnable()
    {
        // Reset hit flag when attack starts
        hasHitThisAttack = false;
        
        if (showDebugLogs)
        {
            Debug.Log($"Attack collider {gameObject.name} enabled - ready to hit");
        }
    }
    
    void OnDisable()
    {
        if (showDebugLogs)
        {
            Debug.Log($"Attack collider {gameObject.name} disabled");
        }
    }
    
    void OnTriggerEnter2D(Collider2D other)
    {
        if (showDebugLogs)
        {
            Debug.Log($"SkeletonSwordAttack trigger hit: {other.gameObject.name} with tag: {other.tag}");
        }
        
        // Check if we hit the player and haven't hit yet this attack
        if (other.CompareTag("Player") && !hasHitThisAttack)
        {
            hasHitThisAttack = true;
            
            // Get player health component
            PlayerHealth playerHealth = other.GetComponent<PlayerHealth>();
            
            if (playerHealth != null && !playerHealth.IsDead())
            {
                // Calculate knockback direction
                Vector2 knockbackDirection = Vector2.zero;
                // Without a parent skeleton the direction stays zero, so the knockback passed on
                // is zero whatever knockbackForce is.
                if (skeletonEnemy != null)
                {
                    // Direction from skeleton to player
                    knockbackDirection = (other.transform.position - skeletonEnemy.transform.position).normalized;
                }
                
                // Get attack damage from skeleton enemy (use enemy's damage setting)
                float attackDamage = skeletonEnemy != null ? skeletonEnemy.attackDamage : this.damage;
                
                if (showDebugLogs)
                {
                    Debug.Log($"Skeleton attacking player for {attackDamage} damage with knockback direction: {knockbackDirection}");
                }
                
                // Check if player has IDamageable interface
                IDamageable damageable = other.GetComponent<IDamageable>();
                if (damageable != null)
                {
                    // The knockback vector is the unit direction times knockbackForce: a player 3
                    // right and 4 up from the skeleton gives (0.6, 0.8) × 8 = (4.8, 6.4).
                    damageable.TakeDamage(attackDamage, knockbackDirection * knockbackForce);
                    if (showDebugLogs)
                    {
                        Debug.Log("Used IDamageable interface for damage");
                    }
                }
                else
                {
                    // This path passes no knockback, so only IDamageable receivers are pushed.
                    playerHealth.TakeDamage(attackDamage);
                    if (showDebugLogs)
                    {
                        Debug.Log("Used PlayerHealth.TakeDamage fallback");
                    }
                }
                
                // Play hit effect
                PlayHitEffect(other.transform.position);
                
                // Play hit sound
                PlayHitSound();
                
                if (showDebugLogs)
                {
                    Debug.Log($"Skeleton sword hit player for {attackDamage} damage!");
                }
            }
            else
            {
                if (playerHealth == null)
                {
                    Debug.LogWarning("Player has no PlayerHealth component!");
                }
                else if (playerHealth.IsDead() && showDebugLogs)
                {
                    Debug.Log("Player is already dead, no damage dealt");
                }
            }
        }
        else if (other.CompareTag("Player") && hasHitThisAttack && showDebugLogs)
        {
            Debug.Log("Player hit but already damaged this attack - ignoring");
        }
    }
    
    void PlayHitEffect(Vector3 position)
    {
        if (hitEffect != null)
        {
            GameObject effect = Instantiate(hitEffect, position, Quaternion.identity);
            
            // Destroy effect after its particle lifetime, or after a short time if it has no particle system
            ParticleSystem particles = effect.GetComponent<ParticleSystem>();
            if (particles != null)
            {
                // Lifetime is the system's duration plus its largest start lifetime, so particles
                // emitted near the end can finish; for example, a duration of 1 and a start
                // lifetime of 0.5 destroy the effect after 1.5 s.
                Destroy(effect, particles.main.duration + particles.main.startLifetime.constantMax);
            }
            else
            {
                Destroy(effect, 2f);
            }
            
            if (showDebugLogs)
            {
                Debug.Log("Hit effect played");
            }
        }
    }
    
    /// <summary>
    /// Searches the scene for a SoundEffectManager on each call and only then calls the static
    /// Play; when the manager is missing and the name is also empty, the empty-name message is the
    /// one logged.
    /// </summary>
    void PlayHitSound()
    {
        // Try to play hit sound through SoundEffectManager if available
        if (FindObjectOfType<SoundEffectManager>() != null && !string.IsNullOrEmpty(hitSoundName))
        {
            SoundEffectManager.Play(hitSoundName, false);
            
            if (showDebugLogs)
            {
                Debug.Log("Hit sound played: " + hitSoundName);
            }
        }
        else if (showDebugLogs && string.IsNullOrEmpty(hitSoundName))
        {
            Debug.Log("No hit sound name specified");
        }
        else if (showDebugLogs)
        {
            Debug.Log("SoundEffectManager not found");
        }
    }
    
    // Public method to modify damage dynamically
    public void SetDamage(float newDamage)
    {
        // This value decides the damage only when no parent SkeletonEnemy was found; otherwise the
        // skeleton's attackDamage is used.
        damage = newDamage;
        if (showDebugLogs)
        {
            Debug.Log($"Attack damage set to: {newDamage}");
        }
    }
    
    // Public method to modify knockback dynamically
    public void SetKnockbackForce(float newForce)
    {
        // Takes effect on the next hit, since the knockback vector is built inside
        // OnTriggerEnter2D.
        knockbackForce = newForce;
        if (showDebugLogs)
        {
            Debug.Log($"Knockback force set to: {newForce}");
        }
    }
    
    // Method to test damage setup in Unity Inspector
    [ContextMenu("Test Collider Setup")]
    private void TestColliderSetup()
    {
        // Checks the Collider2D on this object, whose trigger contacts drive OnTriggerEnter2D, and
        // stops at the first problem it finds.
        var collider = GetComponent<Collider2D>();
        if (collider == null)
        {
            Debug.LogError("No Collider2D found on attack object!");
            return;
        }
        
        if (!collider.isTrigger)
        {
            Debug.LogError("Collider2D is not set as trigger!");
            return;
        }
        
        Debug.Log($"Collider setup OK: Type={collider.GetType().Name}, IsTrigger={collider.isTrigger}, Enabled={collider.enabled}");
    }
}
