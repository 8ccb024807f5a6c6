using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using static SceneKit;

public static partial class GameScene
{
    static readonly string[] Directions = { "Up", "Down", "Left", "Right" };

    /// <summary>Combat: the player's combat setup, equipment, weapon prefab, enemies, safe area, health HUD</summary>
    static void BuildCombat()
    {
        // ---- the player ----
        var playerAnimator = new RuntimeAnimatorController { name = "PlayerAnimator" };
        Loop(playerAnimator, "Player_Idle");
        var attack = Player.GetComponent<PlayerAttack>();
        foreach (var d in Directions)
            Set(attack, $"attack{d}Clip", Once(playerAnimator, "Player_Attack" + d, 0.4f, "Player_Idle"));
        Player.GetComponent<Animator>().runtimeAnimatorController = playerAnimator;
        attack.enemyLayers = 1 << LayerMask.NameToLayer("Enemy");

        var health = Player.GetComponent<PlayerHealth>();
        health.deathDelay = 1f;
        health.fadeDuration = 1f;
        // The inspector's Death Behavior; the example takes it from RPG_DEATH_BEHAVIOR
        // (LoadSave, ShowMainMenu or Respawn).
        if (Enum.TryParse(Environment.GetEnvironmentVariable("RPG_DEATH_BEHAVIOR"), true, out PlayerHealth.DeathBehavior behavior))
            health.deathBehavior = behavior;

        var weaponSprite = Sprite2D("Weapon", "iron_sword", Player.transform, 0, -0.5f).GetComponent<SpriteRenderer>();
        weaponSprite.enabled = false;
        Set(Player.GetComponent<WeaponVisualController>(), "weaponRenderer", weaponSprite);

        // ---- the weapon item prefab: stats from its preset ----
        var sword = ItemPrefabs["IronSword"];
        sword.GetComponent<WeaponItem>().weaponIcon = Sprite("iron_sword");
        Set(sword.AddComponent<SampleWeapons>(), "weaponPresets", new[]
        {
            Preset("Iron Sword", 15f, 1f, 1f, WeaponItem.WeaponType.Sword, "A reliable iron sword with balanced stats."),
            Preset("Swift Dagger", 8f, 0.7f, 0.6f, WeaponItem.WeaponType.Dagger, "A quick dagger that sacrifices damage and range for speed."),
            Preset("Steel Spear", 12f, 1.5f, 1.3f, WeaponItem.WeaponType.Spear, "A long spear with extended reach but slower attacks."),
            Preset("War Hammer", 25f, 0.9f, 1.5f, WeaponItem.WeaponType.Hammer, "A devastating hammer that deals massive damage but attacks slowly."),
            Preset("Mystic Staff", 18f, 1.2f, 0.9f, WeaponItem.WeaponType.Staff, "A magical staff that enhances both damage and range."),
        });

        // ---- enemies, east of the spawn point beyond their detection ranges ----
        var slime = Enemy("Slime", "slime", 22, 2);
        var slimeAI = slime.AddComponent<SlimeEnemy>();
        var slimeAnimator = new RuntimeAnimatorController { name = "SlimeAnimator" };
        slimeAI.walkIdleClip = Loop(slimeAnimator, "Slime_Idle");
        slimeAI.chaseIdleClip = Loop(slimeAnimator, "Slime_ChaseIdle");
        foreach (var d in Directions)
        {
            Set(slimeAI, $"walk{d}Clip", Loop(slimeAnimator, "Slime_Walk" + d));
            Set(slimeAI, $"chase{d}Clip", Loop(slimeAnimator, "Slime_Chase" + d));
        }
        slimeAI.deathClip = Once(slimeAnimator, "Slime_Death", 0.6f);
        EnemyParts(slime, slimeAnimator, "Slime_01", 20f, 10f, ItemPrefabs["Coin"], 1, 3);

        var bat = Enemy("Bat", "bat", 22, 14);
        var batAI = bat.AddComponent<BatEnemy>();
        var batAnimator = new RuntimeAnimatorController { name = "BatAnimator" };
        batAI.circleRadius = 1.5f; // close enough to be hit while it circles
        batAI.wingFlapClip = Loop(batAnimator, "Bat_WingFlap");
        batAI.deathClip = Once(batAnimator, "Bat_Death", 0.6f);
        EnemyParts(bat, batAnimator, "Bat_01", 15f, 5f, ItemPrefabs["Apple"], 1, 1);

        var skeleton = Enemy("Skeleton", "skeleton", 22, -14);
        var skeletonAI = skeleton.AddComponent<SkeletonEnemy>();
        var skeletonAnimator = new RuntimeAnimatorController { name = "SkeletonAnimator" };
        skeletonAI.idleClip = Loop(skeletonAnimator, "Skeleton_Idle");
        Vector2[] reach = { Vector2.up, Vector2.down, Vector2.left, Vector2.right };
        for (int i = 0; i < Directions.Length; i++)
        {
            string d = Directions[i];
            Set(skeletonAI, $"walk{d}Clip", Loop(skeletonAnimator, "Skeleton_Walk" + d));
            Set(skeletonAI, $"attack{d}Clip", Once(skeletonAnimator, "Skeleton_Attack" + d, 0.5f, "Skeleton_Idle"));
            // One sword hitbox per direction, switched on by the skeleton for each swing.
            var hitbox = Obj("SwordAttack" + d, skeleton.transform, reach[i].x * 0.8f, reach[i].y * 0.8f);
            var box = hitbox.AddComponent<BoxCollider2D>();
            box.isTrigger = true;
            box.size = reach[i].x != 0 ? new Vector2(0.8f, 0.6f) : new Vector2(0.6f, 0.8f);
            hitbox.AddComponent<SkeletonSwordAttack>();
            Set(skeletonAI, $"attack{d}Collider", hitbox);
        }
        skeletonAI.deathClip = Once(skeletonAnimator, "Skeleton_Death", 0.8f);
        EnemyParts(skeleton, skeletonAnimator, "Skeleton_01", 30f, 0f, ItemPrefabs["Coin"], 3, 5);
        // The skeleton stays dead when the player rests at the bench; only a new game brings it back.
        Set(skeleton.GetComponent<EnemyHealth>(), "canRespawnOnBenchRest", false);

        // ---- a safe area between the spawn point and the enemies ----
        var safeArea = Sprite2D("SafeArea", "safe_area", null, 14, 0);
        safeArea.AddComponent<BoxCollider2D>().size = new Vector2(5, 5);
        safeArea.AddComponent<SafeArea>();

        // ---- health HUD: bar with text, and hearts ----
        var healthUI = Panel("HealthPanel", HudCanvas.transform, -400, 300).AddComponent<HealthUI>();
        healthUI.healthBar = Slider("HealthBar", healthUI.transform, 1f);
        healthUI.healthBarFill = Panel("Fill", healthUI.healthBar.transform, 0, 0, "bar_fill").GetComponent<Image>();
        healthUI.healthText = (TMPro.TextMeshProUGUI)Tmp("HealthText", healthUI.transform, "", 0, -30);

        var hearts = Panel("HeartsPanel", HudCanvas.transform, -400, 240).AddComponent<HeartHealthUI>();
        hearts.heartContainer = hearts.transform;
        hearts.heartPrefab = GameObject.CreatePrefab("Heart", typeof(RectTransform));
        hearts.heartPrefab.AddComponent<Image>().sprite = Sprite("heart_full");
        hearts.fullHeartSprite = Sprite("heart_full");
        hearts.threeQuarterHeartSprite = Sprite("heart_three_quarter");
        hearts.halfHeartSprite = Sprite("heart_half");
        hearts.quarterHeartSprite = Sprite("heart_quarter");
        hearts.emptyHeartSprite = Sprite("heart_empty");

        // Test keys X and Z.
        Obj("DamageExample").AddComponent<DamageExample>();
    }

    /// <summary>An enemy body on layer "Enemy": sprite, rigidbody, collider. Its AI script is added next.</summary>
    static GameObject Enemy(string name, string sprite, float x, float y)
    {
        var go = Sprite2D(name, sprite, null, x, y);
        go.layer = LayerMask.NameToLayer("Enemy");
        var body = go.AddComponent<Rigidbody2D>();
        body.gravityScale = 0;
        body.freezeRotation = true;
        go.AddComponent<CircleCollider2D>().radius = 0.4f;
        return go;
    }

    /// <summary>
    /// The parts after the AI script: animator, health with a fixed ID (saves match enemies by it),
    /// contact damage when above 0, one loot entry. EnemyHealth comes after the AI so its safe-area
    /// stop runs after the AI has steered.
    /// </summary>
    static void EnemyParts(GameObject go, RuntimeAnimatorController controller, string id, float maxHealth, float contactDamage, GameObject loot, int min, int max)
    {
        controller.AddBool("isDead");
        go.AddComponent<Animator>().runtimeAnimatorController = controller;
        var health = go.AddComponent<EnemyHealth>();
        Set(health, "enemyID", id);
        Set(health, "maxHealth", maxHealth);
        Set(health, "deathDelay", 1f);
        if (contactDamage > 0)
        {
            // Contact damage needs a trigger, reaching the player where a chase stops (1 unit): the
            // body's one collider, so the death code switches it off and an attack hits it once.
            go.AddComponent<EnemyAttack>().damage = contactDamage;
            var contact = go.GetComponent<CircleCollider2D>();
            contact.isTrigger = true;
            contact.radius = 0.8f;
        }
        Set(go.AddComponent<EnemyDropSystem>(), "dropItems", new List<DropItem> { new DropItem { itemPrefab = loot, minQuantity = min, maxQuantity = max } });
    }

    // One animator state per clip, named after it.
    static AnimationClip Loop(RuntimeAnimatorController controller, string name) { controller.AddState(name, 0.5f, true); return controller.clips[^1]; }
    static AnimationClip Once(RuntimeAnimatorController controller, string name, float length, string then = null) { controller.AddState(name, length, false, then); return controller.clips[^1]; }

    static SampleWeapons.WeaponPreset Preset(string name, float damage, float range, float speed, WeaponItem.WeaponType type, string description)
        => new SampleWeapons.WeaponPreset { name = name, damage = damage, rangeModifier = range, speedModifier = speed, type = type, description = description };
}
