using UnityEngine;

public class WeaponVisualController : MonoBehaviour
{
    public enum AttackDirection { Up, Down, Left, Right }

    // SKELETON: written in full by the combat issue
    public void UpdateWeaponDirection(Vector2 direction) { }
    public void OnWeaponEquipped(WeaponItem weapon) { }
    public void OnWeaponUnequipped(WeaponItem weapon) { }
    public void OnAttackStart(AttackDirection direction) { }
    public void OnAttackEnd() { }
}
