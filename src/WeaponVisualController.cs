using System.Collections;
using UnityEngine;

/// <summary>
/// Shows the equipped weapon's sprite on the player, held out toward the last movement direction,
/// and swings it through an arc between OnAttackStart and OnAttackEnd. Every equip and unequip
/// arrives twice (from EquipmentSlot and from PlayerAttack), so a repeat changes nothing.
/// </summary>
public class WeaponVisualController : MonoBehaviour
{
    public enum AttackDirection { Up, Down, Left, Right }

    [Header("Weapon Display")]
    [Tooltip("Child renderer that shows the held weapon; hidden while nothing is equipped")]
    [SerializeField] private SpriteRenderer weaponRenderer;
    [Tooltip("How far from the player's centre the weapon is held")]
    [SerializeField] private float holdDistance = 0.5f;

    [Header("Swing")]
    [Tooltip("Degrees the weapon turns during one swing")]
    [SerializeField] private float swingArc = 120f;
    [Tooltip("Seconds of one swing at attack speed x1")]
    [SerializeField] private float swingDuration = 0.25f;

    private WeaponItem currentWeapon;
    private Vector2 facing = Vector2.down;
    private Coroutine swingCoroutine;

    public void OnWeaponEquipped(WeaponItem weapon)
    {
        if (weapon == null || weapon == currentWeapon) return;

        currentWeapon = weapon;
        if (weaponRenderer != null)
        {
            weaponRenderer.sprite = weapon.weaponIcon;
            weaponRenderer.enabled = true;
            HoldToward(facing);
        }
        Debug.Log($"Showing weapon: {weapon.weaponName}");
    }

    public void OnWeaponUnequipped(WeaponItem weapon)
    {
        // Only the shown weapon can be taken away, so the second notice (or a stale one) is ignored.
        if (weapon == null || weapon != currentWeapon) return;

        StopSwing();
        currentWeapon = null;
        if (weaponRenderer != null)
        {
            weaponRenderer.enabled = false;
            weaponRenderer.sprite = null;
        }
        Debug.Log($"Hiding weapon: {weapon.weaponName}");
    }

    /// <summary>
    /// Called every frame between attacks with the normalised movement direction.
    /// </summary>
    public void UpdateWeaponDirection(Vector2 direction)
    {
        facing = direction;
        if (swingCoroutine == null)
        {
            HoldToward(facing);
        }
    }

    public void OnAttackStart(AttackDirection direction)
    {
        facing = ToVector(direction);
        // Bare hands have nothing to swing.
        if (currentWeapon == null || weaponRenderer == null) return;

        StopSwing();
        swingCoroutine = StartCoroutine(Swing());
    }

    public void OnAttackEnd()
    {
        StopSwing();
        HoldToward(facing);
    }

    /// <summary>
    /// Turns the weapon from one side of the facing direction to the other. A slower weapon (speed
    /// modifier above 1) swings for longer, in step with PlayerAttack's timing.
    /// </summary>
    private IEnumerator Swing()
    {
        float duration = swingDuration * currentWeapon.GetAttackSpeedModifier();
        float baseAngle = AngleOf(facing);
        float elapsed = 0f;

        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            float angle = Mathf.Lerp(swingArc / 2f, -swingArc / 2f, elapsed / duration);
            weaponRenderer.transform.localEulerAngles = new Vector3(0f, 0f, baseAngle + angle);
            yield return null;
        }
        swingCoroutine = null;
    }

    private void StopSwing()
    {
        if (swingCoroutine != null)
        {
            StopCoroutine(swingCoroutine);
            swingCoroutine = null;
        }
    }

    private void HoldToward(Vector2 direction)
    {
        if (weaponRenderer == null) return;

        weaponRenderer.transform.localPosition = direction * holdDistance;
        weaponRenderer.transform.localEulerAngles = new Vector3(0f, 0f, AngleOf(direction));
    }

    // The weapon sprite points up, so facing up is 0 degrees and facing right is -90.
    private static float AngleOf(Vector2 direction) => Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg - 90f;

    private static Vector2 ToVector(AttackDirection direction)
    {
        switch (direction)
        {
            case AttackDirection.Up: return Vector2.up;
            case AttackDirection.Left: return Vector2.left;
            case AttackDirection.Right: return Vector2.right;
            default: return Vector2.down;
        }
    }
}
