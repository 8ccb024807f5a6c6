/*
 * Deals damage to the Player-tagged object at most once per attackCooldown seconds while it stays
 * inside this object's 2D trigger; trigger enter and exit track contact, and Update applies the
 * damage.
 */
using UnityEngine;

public class EnemyAttack : MonoBehaviour
{
    public float damage = 10f;
    public float attackCooldown = 1f;
    private float lastAttackTime;
    private PlayerHealth playerHealth;
    private bool playerInContact;

    void Start()
    {
        GameObject player = GameObject.FindGameObjectWithTag("Player");
        if (player != null)
        {
            playerHealth = player.GetComponent<PlayerHealth>();
        }
    }

    void Update()
    {
        // lastAttackTime starts at 0, so with a cooldown of 1 and contact at 0.5 seconds the first
        // hit lands at 1.0 seconds. If no Player existed at Start, playerHealth stays null and no
        // damage is ever dealt.
        if (playerInContact && Time.time >= lastAttackTime + attackCooldown && playerHealth != null && !playerHealth.IsDead())
        {
            playerHealth.TakeDamage(damage);
            lastAttackTime = Time.time;
            Debug.Log($"Enemy dealt {damage} damage to player!");
        }
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        if (other.CompareTag("Player"))
        {
            playerInContact = true;
        }
    }

    void OnTriggerExit2D(Collider2D other)
    {
        if (other.CompareTag("Player"))
        {
            playerInContact = false;
        }
    }
} 
