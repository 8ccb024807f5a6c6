/*
 * Fills a sibling WeaponItem's combat stats from inspector presets or from fixed sample values.
 * Awake runs first: if setupOnStart is set and presetIndex is below the array length, it copies
 * that whole preset, name included. Start then looks up a preset whose name equals the item's
 * current weaponName and copies its stats, so a name set in Awake or beforehand picks the preset.
 * The static Setup methods overwrite every field with hard-coded values and need no instance or
 * presets.
 */
using UnityEngine;

public class SampleWeapons : MonoBehaviour
{
    [System.Serializable]
    public class WeaponPreset
    {
        /// <summary>
        /// Acts as the lookup key, compared with weaponItem.weaponName in ApplyPresetToWeapon.
        /// </summary>
        public string name;
        public float damage;
        public float rangeModifier;
        public float speedModifier;
        public WeaponItem.WeaponType type;
        public string description;
    }

    [Header("Weapon Presets")]
    [SerializeField] private WeaponPreset[] weaponPresets;

    [Header("Quick Setup")]
    [SerializeField] private bool setupOnStart = false;
    /// <summary>
    /// Read only by Awake, and only when setupOnStart is true.
    /// </summary>
    [SerializeField] private int presetIndex = 0;

    private void Start()
    {
        // Runs after this component's Awake, so a name written there is already set for the
        // lookup.
        ApplyPresetToWeapon();
    }

    private void ApplyPresetToWeapon()
    {
        WeaponItem weaponItem = GetComponent<WeaponItem>();
        if (weaponItem == null) return;

        // The weapon name should already be set from the item data
        // We'll find the matching preset and apply the combat stats
        foreach (WeaponPreset preset in weaponPresets)
        {
            // The string comparison is ordinal and case-sensitive. The first matching preset wins,
            // and without a match the item keeps its existing stats.
            if (preset.name == weaponItem.weaponName)
            {
                weaponItem.weaponDamage = preset.damage;
                weaponItem.rangeModifier = preset.rangeModifier;
                weaponItem.attackSpeedModifier = preset.speedModifier;
                weaponItem.weaponType = preset.type;
                weaponItem.weaponDescription = preset.description;
                break;
            }
        }
    }

    // Helpers to quickly set up sample weapons
    public static void SetupBasicSword(WeaponItem weapon)
    {
        // Each helper sets all six fields, name included, and ignores weaponPresets entirely.
        weapon.weaponName = "Iron Sword";
        weapon.weaponDamage = 15f;
        weapon.rangeModifier = 1.0f;
        weapon.attackSpeedModifier = 1.0f;
        weapon.weaponType = WeaponItem.WeaponType.Sword;
        weapon.weaponDescription = "A reliable iron sword with balanced stats.";
    }

    public static void SetupFastDagger(WeaponItem weapon)
    {
        weapon.weaponName = "Swift Dagger";
        weapon.weaponDamage = 8f;
        weapon.rangeModifier = 0.7f;
        weapon.attackSpeedModifier = 0.6f;
        weapon.weaponType = WeaponItem.WeaponType.Dagger;
        weapon.weaponDescription = "A quick dagger that sacrifices damage and range for speed.";
    }

    public static void SetupLongSpear(WeaponItem weapon)
    {
        weapon.weaponName = "Steel Spear";
        weapon.weaponDamage = 12f;
        weapon.rangeModifier = 1.5f;
        weapon.attackSpeedModifier = 1.3f;
        weapon.weaponType = WeaponItem.WeaponType.Spear;
        weapon.weaponDescription = "A long spear with extended reach but slower attacks.";
    }

    public static void SetupHeavyHammer(WeaponItem weapon)
    {
        weapon.weaponName = "War Hammer";
        weapon.weaponDamage = 25f;
        weapon.rangeModifier = 0.9f;
        weapon.attackSpeedModifier = 1.5f;
        weapon.weaponType = WeaponItem.WeaponType.Hammer;
        weapon.weaponDescription = "A devastating hammer that deals massive damage but attacks slowly.";
    }

    public static void SetupMagicStaff(WeaponItem weapon)
    {
        weapon.weaponName = "Mystic Staff";
        weapon.weaponDamage = 18f;
        weapon.rangeModifier = 1.2f;
        weapon.attackSpeedModifier = 0.9f;
        weapon.weaponType = WeaponItem.WeaponType.Staff;
        weapon.weaponDescription = "A magical staff that enhances both damage and range.";
    }

    // Auto-setup from the selected preset
    private void Awake()
    {
        // When this guard fails nothing is copied here, but Start still applies any preset whose
        // name matches the item's current name.
        if (setupOnStart && weaponPresets != null && presetIndex < weaponPresets.Length)
        {
            WeaponItem weaponItem = GetComponent<WeaponItem>();
            if (weaponItem != null)
            {
                var preset = weaponPresets[presetIndex];
                // Copying the name means Start's lookup later finds this preset, or an earlier one
                // with the same name, and applies it.
                weaponItem.weaponName = preset.name;
                weaponItem.weaponDamage = preset.damage;
                weaponItem.rangeModifier = preset.rangeModifier;
                weaponItem.attackSpeedModifier = preset.speedModifier;
                weaponItem.weaponType = preset.type;
                weaponItem.weaponDescription = preset.description;
            }
        }
    }
}
