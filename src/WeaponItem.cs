using UnityEngine;

/// <summary>
/// A weapon's item: an Item, so it is saved, loaded and found by ID through ItemDictionary like any
/// other item, plus the combat stats PlayerAttack applies while it is equipped.
/// </summary>
public class WeaponItem : Item
{
    public enum WeaponType { Sword, Dagger, Spear, Hammer, Staff }

    [Header("Weapon Info")]
    public string weaponName;
    public WeaponType weaponType;
    public string weaponDescription;
    public Sprite weaponIcon;

    [Header("Weapon Stats")]
    [Tooltip("Added to the player's base damage")]
    public float weaponDamage;
    [Tooltip("Scales the attack box's distance and size; 1 is the base reach")]
    public float rangeModifier = 1f;
    [Tooltip("Multiplies attack cooldown and length; above 1 is slower, below 1 faster (never 0)")]
    public float attackSpeedModifier = 1f;

    public float GetWeaponDamage() => weaponDamage;
    public float GetRangeModifier() => rangeModifier;
    public float GetAttackSpeedModifier() => attackSpeedModifier;
}
