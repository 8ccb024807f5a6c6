using UnityEngine;

public class WeaponItem : Item
{
    public enum WeaponType { Sword, Dagger, Spear, Hammer, Staff }

    // SKELETON: written in full by the combat issue
    public string weaponName;
    public float weaponDamage;
    public float rangeModifier = 1f;
    public float attackSpeedModifier = 1f;
    public WeaponType weaponType;
    public string weaponDescription;
    public Sprite weaponIcon;

    public float GetWeaponDamage() => weaponDamage;
    public float GetRangeModifier() => rangeModifier;
    public float GetAttackSpeedModifier() => attackSpeedModifier;
}
