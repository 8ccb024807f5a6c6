/*
 * Drives a fresh TestGame through text commands such as press, hold, wait, drag, click and menu,
 * then checks the result through component state, the "screen" text and the game's log lines. The
 * tests cover walking, attacks and their knockback, equipping the sword, enemy contact damage,
 * loot and removal, health regeneration with its HUD, the three death behaviours and enemies
 * coming back. NewGame sets RPG_DEATH_BEHAVIOR only while a game is built and started, then clears
 * it, so no later test sees it. The helpers place the player beside an enemy, fill the inventory
 * and open the menu, and kill the player with the X test key. Saving and continuing come from
 * SaveTests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class CombatTests
{
    /// <summary>
    /// A null deathBehavior leaves the variable unset; the death-with-load-save test relies on that
    /// default. The finally clears the variable even when building or starting the game throws.
    /// </summary>
    static TestGame NewGame(string deathBehavior = null)
    {
        Environment.SetEnvironmentVariable("RPG_DEATH_BEHAVIOR", deathBehavior);
        try
        {
            var game = new TestGame();
            game.StartNewGame();
            return game;
        }
        finally { Environment.SetEnvironmentVariable("RPG_DEATH_BEHAVIOR", null); }
    }

    static Vector3 PlayerAt(TestGame game) => game.Find<PlayerHealth>().transform.position;

    /// <summary>Puts the player one unit left of the enemy, facing it.</summary>
    static void StandLeftOf(TestGame game, string enemy)
    {
        game.Find<PlayerHealth>().transform.position = game.Find<EnemyHealth>(enemy).transform.position + Vector3.left * 1.1f;
        // The single press of D turns the player to face right, toward the enemy placed 1.1 units
        // to its right.
        game.Do("press D");
    }

    /// <summary>
    /// Bare hands give 5; the Iron Sword adds 15, so an equipped sword reads 5 + 15 = 20.
    /// </summary>
    static float Damage(TestGame game) => game.Find<PlayerAttack>().GetCurrentAttackDamage();

    /// <summary>Puts the items into the first inventory slots and opens the Tab menu.</summary>
    static void OpenInventoryWith(TestGame game, params string[] items)
    {
        // Slot indexes follow the argument order (0, 1, ...), each item with quantity 1 and its ID
        // taken from the prefab's Item component.
        InventoryController.Instance.SetInventoryItems(items.Select((item, i) => new InventorySaveData
            { slotIndex = i, itemID = GameScene.ItemPrefabs[item].GetComponent<Item>().ID, quantity = 1 }).ToList());
        game.Do("press Tab");
    }

    static void Die(TestGame game)
    {
        // Each X applies 10 damage, so ten presses take the full 100 health; the assert fails if
        // fewer were needed for death or the death log is missing.
        for (int i = 0; i < 10; i++) game.Do("press X");
        Assert.True(game.Logged("Player has died!"));
    }

    [Fact]
    public void WasdWalksThePlayer()
    {
        using var game = NewGame();
        game.Do("hold D 0.5");
        game.Do("hold W 0.5");
        // Half a second of D and then of W lands between 2 and 3 units on each axis, that is a
        // speed of about 4 to 6 units per second.
        Assert.InRange(PlayerAt(game).x, 2f, 3f);
        Assert.InRange(PlayerAt(game).y, 2f, 3f);
        game.Do("hold A 0.5");
        game.Do("hold S 0.5");
        // Walking back for the same times must return to within 0.3 of the start.
        Assert.InRange(PlayerAt(game).magnitude, 0f, 0.3f);
    }

    [Fact]
    public void PlayerStandsStillWhileAttackingPausedOrSeated()
    {
        using var game = NewGame();
        game.Do("press Q");
        game.Do("hold D 0.2");
        // Q starts an attack, and holding D during it may move the player at most 0.15.
        Assert.InRange(PlayerAt(game).x, 0f, 0.15f);

        // Without a clip an attack ends on a timer; what is left of it does not end the next one early.
        game.Do("wait 0.5");
        // Clearing the clip sends the attack down the timer path.
        game.Find<PlayerAttack>().attackDownClip = null;
        game.Do("press Q");
        game.Do("wait 0.9");
        game.Do("press Q");
        game.Do("hold D 0.2");
        Assert.InRange(PlayerAt(game).x, 0f, 0.15f);

        // The Tab menu pauses movement; the second Tab below closes it again.
        game.Do("press Tab");
        game.Do("hold D 0.3");
        Assert.InRange(PlayerAt(game).x, 0f, 0.15f);
        game.Do("press Tab");

        // Seated at the bench, movement is disabled; moving still stands the player up once allowed.
        game.Do("hold D 1.7");
        game.Do("press E");
        var seat = PlayerAt(game);
        game.Do("hold D 0.3");
        // Exact equality: no drift at all is allowed while seated.
        Assert.Equal(seat, PlayerAt(game));
        Assert.True(game.Logged("more seconds..."));
        // After the 2 s cooldown a hold of D stands the player up and walks more than half a unit.
        game.Do("wait 2");
        game.Do("hold D 0.3");
        Assert.True(game.Logged("Player stopping sitting at bench"));
        Assert.True(PlayerAt(game).x > seat.x + 0.5f);
    }

    [Fact]
    public void DraggingTheSwordToTheWeaponSlotEquipsItWithItsPresetStats()
    {
        using var game = NewGame();
        OpenInventoryWith(game, "IronSword");
        game.Do("drag IronSword WeaponSlot");
        Assert.True(game.Logged("Weapon equipped: Iron Sword (+15 damage, x1 range)"));
        Assert.Equal(20f, Damage(game));
        Assert.Single(game.Logs, l => l.text == "Showing weapon: Iron Sword"); // told twice, shown once
        game.Do("press Tab");
        // The menu is closed first so the world view lists the weapon object with its iron_sword
        // sprite.
        Assert.Contains("Weapon at (0.0, -0.5) iron_sword", game.Do("screen"));

        var weapon = GameHost.FindObject("Weapon").transform;
        StandLeftOf(game, "Slime");
        // Facing right, the resting weapon sits at -90 degrees around z; the swing turns it away,
        // and after 0.5 s it is back.
        Assert.Equal(-90f, weapon.localEulerAngles.z, 1);
        game.Do("press Q");
        Assert.NotEqual(-90f, weapon.localEulerAngles.z, 1);
        game.Do("wait 0.5");
        Assert.Equal(-90f, weapon.localEulerAngles.z, 1);
        Assert.True(game.Logged("Player hit Slime for 20 damage with Iron Sword!"));
        // The slime starts with 20 health (15 left after a 5-damage hit, below), so one 20-damage
        // sword hit kills it.
        Assert.True(game.Find<EnemyHealth>("Slime").IsDead());
        // No errors may be logged during the whole equip-and-attack sequence.
        Assert.Empty(game.Errors);
    }

    [Fact]
    public void ClickingTheWeaponSlotPutsTheSwordBackAndDamageBackToBase()
    {
        using var game = NewGame();
        OpenInventoryWith(game, "IronSword");
        game.Do("drag IronSword WeaponSlot");
        game.Do("click WeaponSlot");
        // Clicking the filled slot unequips the sword: damage is 5 again and the sword is back
        // among the inventory items by its ID.
        Assert.Equal(5f, Damage(game));
        Assert.Contains(InventoryController.Instance.GetInventoryItems(), i => i.itemID == GameScene.ItemPrefabs["IronSword"].GetComponent<Item>().ID);
        string screen = game.Do("screen");
        Assert.DoesNotContain("Weapon at", screen);
        Assert.DoesNotContain("IronSword at", screen); // taken back, not left lying in the world
    }

    [Fact]
    public void OnlyWeaponsGoInTheWeaponSlotWhileOtherSlotsTakeAnyItem()
    {
        using var game = NewGame();
        OpenInventoryWith(game, "Apple", "Wood");
        game.Do("drag Apple WeaponSlot");
        // The weapon slot refuses the apple: it stays empty and both items stay in the inventory.
        Assert.True(game.Logged("CanAcceptItem: Apple -> Weapon = False"));
        Assert.Null(game.Find<EquipmentSlot>("WeaponSlot").currentItem);
        Assert.Equal(2, InventoryController.Instance.GetInventoryItems().Count);
        game.Do("drag Wood HelmetSlot");
        // Other slots take any item, and a non-weapon there leaves damage at 5.
        Assert.Equal("Wood", game.Find<EquipmentSlot>("HelmetSlot").GetEquippedItemName());
        Assert.Equal(5f, Damage(game));
    }

    [Fact]
    public void NewGameAndLoadingASaveTakeTheWeaponBonusAway()
    {
        using var game = NewGame();
        // The save is made before the sword is equipped, so dying with the default behaviour
        // reloads an empty weapon slot and base damage.
        SaveTests.SaveAtTheBench(game);
        OpenInventoryWith(game, "IronSword");
        game.Do("drag IronSword WeaponSlot");
        game.Do("press Tab");
        Die(game);
        Assert.True(game.RunUntil(() => game.Logged("Loaded empty slot for Weapon"), 3f));
        Assert.Equal(5f, Damage(game));

        OpenInventoryWith(game, "IronSword");
        game.Do("drag IronSword WeaponSlot");
        game.Do("press Tab");
        // Escape opens the main menu, and New Game must clear the equipped sword as well.
        game.Do("press Escape");
        game.Do("click New Game");
        Assert.True(game.RunUntil(() => game.Logged("Weapon slot reset to empty"), 3f));
        Assert.Equal(5f, Damage(game));
    }

    [Fact]
    public void AttackingASlimeKnocksItBackKillsItAndDropsItsLoot()
    {
        using var game = NewGame();
        var slime = game.Find<EnemyHealth>("Slime");
        StandLeftOf(game, "Slime");
        float before = slime.transform.position.x;
        game.Do("press Q");
        // Knockback has to begin within half a second of the attack.
        Assert.True(game.RunUntil(() => slime.IsKnockedBack(), 0.5f));
        game.Do("wait 0.2");
        Assert.True(game.Logged("Player hit Slime for 5 damage with bare hands!"));
        // 20 - 5 = 15 health left after the first bare-hand hit.
        Assert.Equal(15f, slime.GetCurrentHealth());
        Assert.True(slime.transform.position.x > before + 0.5f, "knocked back");

        // At 5 per hit the remaining 15 take three more hits; the loop allows six and repositions
        // the player before each one, since knockback moves the slime away.
        for (int i = 0; i < 6 && !slime.IsDead(); i++)
        {
            StandLeftOf(game, "Slime");
            game.Do("press Q");
            game.Do("wait 0.5");
        }
        Assert.True(slime.IsDead());
        // A dead enemy is removed by deactivation within 3 s.
        Assert.True(game.RunUntil(() => !slime.gameObject.activeSelf, 3f), "removed");
        // Only the tail of the line is matched because the coin count in it varies.
        Assert.True(game.Logged("x Coin from Slime"));
        Assert.Empty(game.Errors);
    }

    [Fact]
    public void SlimeAndSkeletonTintedFromOutsideTakeTheirOwnColourBack()
    {
        using var game = NewGame();
        foreach (var name in new[] { "Slime", "Skeleton" })
        {
            var sprite = game.Find<SpriteRenderer>(name);
            Color own = sprite.color;
            // An outside tint is undone within 0.3 s, back to each enemy's own colour.
            sprite.color = Color.blue;
            game.Do("wait 0.3");
            Assert.Equal(own, sprite.color);
        }
    }

    [Fact]
    public void BatAndSkeletonDieDropTheirLootAndAreRemoved()
    {
        using var game = NewGame();
        // The bat dies from one 25-damage menu hit; the skeleton is hit twice, 0.3 s apart.
        game.Do("menu Bat \"Take 25 Damage\"");
        game.Do("menu Skeleton \"Take 25 Damage\"");
        game.Do("wait 0.3");
        game.Do("menu Skeleton \"Take 25 Damage\"");
        Assert.True(game.RunUntil(() => game.Logged("Dropped 1x Apple from Bat") && game.Logged("x Coin from Skeleton"), 3f));
        Assert.True(game.RunUntil(() => !game.Find<EnemyHealth>("Skeleton").gameObject.activeSelf && !game.Find<EnemyHealth>("Bat").gameObject.activeSelf, 2f));
    }

    [Fact]
    public void LootDroppedBesideThePlayerIsCollectedOnce()
    {
        using var game = NewGame();
        var slime = game.Find<EnemyHealth>("Slime");
        // A drop radius of 0 puts the loot on the slime's spot, 0.3 units from the player, who
        // collects it.
        SceneKit.Set(slime.GetComponent<EnemyDropSystem>(), "dropRadius", 0f);
        game.Find<PlayerHealth>().transform.position = slime.transform.position + Vector3.left * 0.3f;
        game.Do("menu Slime \"Kill Enemy\"");
        Assert.True(game.RunUntil(() => game.Logged("x Coin from Slime"), 3f));
        game.Do("wait 0.2");
        // The first line starting with "Dropped " is split on spaces and its count read from word
        // two, e.g. "Dropped 3x Coin from Slime" gives 3, so 30 must have been earned at 10 per
        // coin, counted once.
        int coins = int.Parse(game.Logs.First(l => l.text.StartsWith("Dropped ")).text.Split(' ')[1].TrimEnd('x'));
        Assert.Equal(10 * coins, CurrencyController.Instance.TotalEarned);
    }

    [Fact]
    public void EnemiesHurtThePlayer()
    {
        using var game = NewGame();
        var health = game.Find<PlayerHealth>();
        StandLeftOf(game, "Slime");
        game.Do("wait 0.2");
        // Standing touching the slime costs 10 within 0.2 s.
        Assert.True(game.Logged("Enemy dealt 10 damage to player!"));

        StandLeftOf(game, "Skeleton");
        Assert.True(game.RunUntil(() => game.Logged("Skeleton sword hit player for 15 damage!"), 3f));
        // 100 - 10 from the slime - 15 from the skeleton = 75, so the slime hit only once before
        // the player moved away.
        Assert.Equal(75f, health.GetCurrentHealth());
    }

    [Fact]
    public void HealthRegeneratesAndTheHudFollows()
    {
        using var game = NewGame();
        var fill = game.Find<Image>("Fill");
        game.Do("press X");
        // Right after a hit the bar fill flashes red, then is green again 0.3 s later.
        Assert.Equal(Color.red, fill.color);
        Assert.Contains("90/100", game.Do("screen"));
        Assert.Contains("heart_quarter", game.Do("screen"));
        game.Do("wait 0.3");
        Assert.Equal(Color.green, fill.color);
        Assert.True(game.RunUntil(() => game.Find<PlayerHealth>().GetCurrentHealth() > 90f, 4f), "regenerates");

        // At low health the hearts beat out to their beat scale and back to their own size
        for (int i = 0; i < 8; i++) game.Do("press X");
        // Eight more presses leave the player at low health; the beat is sampled every frame for
        // 75 frames.
        var heart = GameHost.FindObject("Heart(Clone)").transform;
        var scales = new List<float>();
        for (int i = 0; i < 75; i++) { Engine.Frame(); scales.Add(heart.localScale.x); }
        Assert.Equal(1.1f, scales.Max(), 3);
        // The peak must reach 1.1 and, from frame 40 on, the scale must come back down to 1.
        Assert.Equal(1f, scales.Skip(40).Min(), 3);
    }

    [Fact]
    public void TestKeysDamageAndHeal()
    {
        using var game = NewGame();
        game.Do("press X");
        game.Do("press X");
        game.Do("press Z");
        Assert.True(game.Logged("Applied 10 damage with X key"));
        Assert.True(game.Logged("Applied 15 healing with Z key"));
        // 100 - 10 - 10 + 15 = 95.
        Assert.Equal(95f, game.Find<PlayerHealth>().GetCurrentHealth());
    }

    [Fact]
    public void DeathWithRespawnRevivesAtTheSpawnPoint()
    {
        using var game = NewGame("Respawn");
        game.Do("hold D 0.4");
        // The menu is open at the moment of death, to check that death closes it.
        game.Do("press Tab");
        Die(game);
        Assert.True(game.Logged("Menu force closed due to player death"));
        Assert.Contains("DEAD", game.Do("screen"));
        game.Do("press Q");
        // Q while dead must not start an attack.
        Assert.False(game.Logged("Player attacking in direction"));
        game.Do("wait 1.2");
        Assert.Equal(Vector3.zero, PlayerAt(game));
        Assert.True(game.Logged("Player revived with 50/100 health"));
        // A material alpha between 0.1 and 0.5 shows the sprite still fading back in.
        Assert.InRange(game.Find<SpriteRenderer>("Player").material.color.a, 0.1f, 0.5f); // fading back in
        // The menu closed at death leaves no pause behind
        game.Do("hold D 0.3");
        Assert.True(PlayerAt(game).x > 0.5f, "walks");
        game.Do("press Tab");
        // Tab must open the menu again after the respawn.
        Assert.True(game.Find<MenuController>().menuCanvas.activeSelf);
    }

    [Fact]
    public void DeathWithShowMainMenuOpensTheOverlay()
    {
        using var game = NewGame("ShowMainMenu");
        Die(game);
        game.Do("wait 1.2");
        // The death overlay is the main menu with its New Game button.
        Assert.Contains("[New Game]", game.Do("screen"));
    }

    [Fact]
    public void DeathWithLoadSaveRevivesWithoutASaveAndRegeneratesAfterLoadingOne()
    {
        using var game = NewGame();
        var health = game.Find<PlayerHealth>();
        Die(game);
        game.Do("wait 1.2");
        // Without a save the default behaviour revives at 50 health instead of loading.
        Assert.True(game.Logged("No save file found! Player will respawn with default health."));
        Assert.Equal(50f, health.GetCurrentHealth());

        SaveTests.SaveAtTheBench(game);
        game.Do("menu Slime \"Kill Enemy\""); // after the save, which has it alive
        // 2.5 s lets the killed slime be removed before the second death.
        game.Do("wait 2.5");
        Die(game);
        Assert.True(game.RunUntil(() => game.Logged("Loading game after player death...") && !health.IsDead(), 3f));
        float loaded = health.GetCurrentHealth();
        // Health must rise above its loaded value within 4 s.
        Assert.True(game.RunUntil(() => health.GetCurrentHealth() > loaded, 4f), "regenerates");
        var slime = game.Find<SlimeEnemy>();
        // The save has the slime alive, so loading re-enables its behaviour and collider.
        Assert.True(slime.enabled && slime.GetComponent<Collider2D>().enabled, "the slime is back");
    }

    [Fact]
    public void EnemiesStopChasingInsideTheSafeArea()
    {
        using var game = NewGame();
        var slime = game.Find<EnemyHealth>("Slime");
        // The player stands at x = 13, inside the safe area; the slime starts at x = 18 and chases
        // until it enters.
        game.Find<PlayerHealth>().transform.position = new Vector3(13, 0, 0);
        slime.transform.position = new Vector3(18, 0, 0);
        Assert.True(game.RunUntil(() => game.Logged("Slime entered safe area - stopping aggressive behavior"), 3f));
        var stop = slime.transform.position;
        game.Do("wait 0.5");
        // After stopping, the slime moves less than 0.2 in half a second and never deals contact
        // damage.
        Assert.True(Vector3.Distance(stop, slime.transform.position) < 0.2f);
        Assert.False(game.Logged("Enemy dealt"));
    }

    [Fact]
    public void RevivedEnemiesLiveAndDieAgainWithTheirLoot()
    {
        using var game = NewGame();
        string[] names = { "Slime", "Bat", "Skeleton" };
        foreach (var name in names) game.Do($"menu {name} \"Kill Enemy\"");
        game.Do("wait 2");
        foreach (var name in names) game.Do($"menu {name} \"Revive Enemy\"");
        // 0.6 s after reviving, each enemy must still be active and out of its Death animation
        // state before being killed again.
        game.Do("wait 0.6");
        foreach (var name in names)
        {
            var enemy = game.Find<EnemyHealth>(name);
            Assert.True(enemy.gameObject.activeSelf, name + " stays");
            Assert.DoesNotContain("Death", enemy.GetComponent<Animator>().CurrentState);
            game.Do($"menu {name} \"Kill Enemy\"");
        }
        Assert.True(game.RunUntil(() => names.All(n => !game.Find<EnemyHealth>(n).gameObject.activeSelf), 4f), "removed");
        foreach (var name in names)
            Assert.Equal(2, game.Logs.Count(l => l.text.StartsWith("Dropped ") && l.text.EndsWith("from " + name)));
    }

    [Fact]
    public void KilledEnemiesComeBackAtTheBenchButTheSkeletonOnlyWithANewGame()
    {
        using var first = NewGame();
        // The slime dies touching the player: its contact damage ends with it, also once it is back.
        StandLeftOf(first, "Slime");
        first.Do("wait 0.2");
        first.Do("menu Slime \"Take 25 Damage\"");
        // Log count after the slime's death, so the check below looks only at later lines.
        int killed = first.Logs.Count;
        first.Do("menu Skeleton \"Take 25 Damage\"");
        first.Do("wait 0.3");
        first.Do("menu Skeleton \"Take 25 Damage\"");
        // 2.5 s lets both dead enemies be removed.
        first.Do("wait 2.5");
        Assert.DoesNotContain("Slime at", first.Do("screen"));
        // Back at the origin before saving at the bench.
        first.Find<PlayerHealth>().transform.position = Vector3.zero;
        SaveTests.SaveAtTheBench(first);
        first.Do("wait 1.2");
        Assert.DoesNotContain(first.Logs.Skip(killed), l => l.text.StartsWith("Enemy dealt"));
        string screen = first.Do("screen");
        Assert.Contains("Slime at", screen);
        Assert.DoesNotContain("Slime_Death", screen);
        // The slime is back and not in its death animation; the skeleton stays gone.
        Assert.DoesNotContain("Skeleton at", screen);

        // The save holds the dead skeleton; a restart loads it dead.
        using var game = new TestGame("MainMenu", first.SaveFolder);
        // The second game starts at the main menu over the first game's save folder and continues
        // from it.
        SaveTests.Continue(game);
        Assert.True(game.RunUntil(() => game.Logged("Existing save game loaded successfully!")));
        var skeleton = game.Find<EnemyHealth>("Skeleton");
        Assert.True(skeleton.IsDead());
        Assert.False(skeleton.gameObject.activeSelf);
        Assert.False(skeleton.GetComponent<Collider2D>().enabled);

        game.Do("press Escape");
        game.Do("click New Game");
        game.Do("wait 0.5");
        // New Game brings the skeleton back alive, and no errors may have been logged.
        Assert.Contains("Skeleton at", game.Do("screen"));
        Assert.DoesNotContain("Skeleton_Death", game.Do("screen"));
        Assert.Empty(game.Errors);
    }
}
