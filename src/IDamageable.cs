/*
 * Contract for objects that take damage, with optional knockback direction, and report their
 * current health, max health and death state.
 */
using UnityEngine;

public interface IDamageable {
    void TakeDamage(float damage, Vector2 knockbackDirection = default);
    bool IsDead();
    float GetCurrentHealth();
    float GetMaxHealth();
}
