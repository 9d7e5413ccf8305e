/*
 * Exercises the game's wave, escape and upgrade flow through the Game test helper: each test loads
 * a scene, advances it with Game.Play, and asserts on WaveManager, GameProgress, the active scene
 * and UI texts. Enemies, KillEnemies, ClearWaves and Spawned share no fields and act on whatever
 * scene was loaded last. ClearWaves drives waves forward until one exit gate trigger exists, and
 * the level tests chain it with moving the player onto that exit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class WaveTests
{
    /// <summary>
    /// Enemies are every HealthComponent not tagged Player, so the player's own health is never
    /// counted or killed.
    /// </summary>
    static IEnumerable<HealthComponent> Enemies() => Game.All<HealthComponent>().Where(h => !h.CompareTag("Player"));

    static void KillEnemies()
    {
        foreach (HealthComponent enemy in Enemies()) enemy.damage(10000f, false);
    }

    /// <summary>
    /// Kills every enemy, each time a wave has stopped spawning, until the escape phase opens an
    /// exit, and returns that exit.
    /// </summary>
    static GameObject ClearWaves()
    {
        WaveManager waves = Game.Find<WaveManager>();
        // The 200-round cap bounds the loop; if no exit ever appears, Assert.Single below fails
        // instead of the test hanging.
        for (int i = 0; i < 200 && Game.All<ExitGateTrigger>().Count == 0; i++)
        {
            int count = waves.RemainingEnemies;
            Game.Play("30");
            // An unchanged RemainingEnemies across the 30-step play, for example 2 before and 2
            // after, is taken to mean the wave has stopped spawning, so every enemy is killed.
            if (count == waves.RemainingEnemies) KillEnemies();
            Game.Play("1");
        }
        // Assert.Single requires exactly one exit gate trigger, the one open exit.
        return Assert.Single(Game.All<ExitGateTrigger>()).gameObject;
    }

    [Fact]
    public void WavesThenTheOpenExitLeadToTheUpgradesAndAfterTheLastLevelToTheEnd()
    {
        Game.Load("Main_Scene");
        WaveManager waves = Game.Find<WaveManager>();
        Game.Play("130");
        Assert.Equal(2, waves.RemainingEnemies);
        Assert.Equal("Enemies: 2", Game.Text("EnemyCountText"));
        Assert.Equal("1", Game.Text("WaveText"));
        foreach (HealthComponent enemy in Enemies())
        {
            // Each enemy stands at y 0.1 to three decimals and within 2 units of some spawn point.
            Assert.Equal(0.1f, enemy.transform.position.y, 3);
            Assert.Contains(waves.spawnPoints, p => Vector3.Distance(p.position, enemy.transform.position) < 2f);
        }

        GameObject exit = ClearWaves();
        Assert.Equal("2", Game.Text("WaveText"));
        Assert.True(waves.IsEscapePhaseActive);
        Assert.Equal("Fliehe durch das offene Tor", Game.Text("InfoText"));
        int open = Array.IndexOf(waves.openExits, exit);
        Assert.False(waves.lockedExits[open].activeSelf);
        // The 1 - open index relies on exactly two exits: with open = 0, lockedExits[0] is hidden
        // and lockedExits[1] stays active.
        Assert.True(waves.lockedExits[1 - open].activeSelf);
        Game.Play("160");
        // Enemies keep spawning during the escape phase.
        Assert.True(waves.RemainingEnemies > 0);

        Game.Player.transform.position = exit.transform.position;
        Game.Play("2");
        Assert.Equal("Upgrade_Menu_scene", Game.Scene);
        Assert.Equal(2, GameProgress.CurrentLevel);

        // Level 2 is the last one here, so its exit leads to End_scene instead of the upgrade
        // menu.
        Game.Load("Main_Scene", 2);
        exit = ClearWaves();
        Assert.Equal("GEHE ZUM FINALEN PORTAL", Game.Text("InfoText"));
        Game.Player.transform.position = exit.transform.position;
        Game.Play("2");
        Assert.Equal("End_scene", Game.Scene);
    }

    static int Spawned(Action<WaveManager> setup, string name = null)
    {
        Game.Load("Main_Scene");
        WaveManager waves = Game.Find<WaveManager>();
        waves.baseEnemyCount = 6;
        setup(waves);
        Game.Play("260");
        // A null name counts every enemy; otherwise only clones with that exact name.
        return Enemies().Count(h => name == null || h.name == name);
    }

    [Fact]
    public void WeightedChoiceAndSpawnRefusals()
    {
        // One null entry among the prefabs stops all spawning, not just half of it.
        Assert.Equal(0, Spawned(w => w.enemyPrefabs = new[] { null, w.enemyPrefabs[0] }));
        Assert.Equal(6, Spawned(w => w.enemyPrefabs = new[] { w.enemyPrefabs[1] }, "Tank(Clone)"));
        // With both weights zero all six are Robot clones, while zeroing only prefab0Weight yields
        // six Tank clones.
        Assert.Equal(6, Spawned(w => w.prefab0Weight = w.prefab1Weight = 0, "Robot(Clone)"));
        Assert.Equal(6, Spawned(w => w.prefab0Weight = 0, "Tank(Clone)"));
        // With no ground layer, or with the ground layer marked as blocking, every spawn is
        // refused; a single spawn point allows only one enemy.
        Assert.Equal(0, Spawned(w => w.groundLayer = 0));
        Assert.Equal(1, Spawned(w => w.spawnPoints = new[] { w.spawnPoints[0] }));
        Assert.Equal(0, Spawned(w => w.blockingLayer = 1 << Scenes.GroundLayer));
    }

    [Fact]
    public void CountNeverDropsBelowZeroAndOnlyTheExitEndsTheEscape()
    {
        Game.Load("Main_Scene");
        WaveManager waves = Game.Find<WaveManager>();
        Game.Play("1");
        // Calling PlayerEscaped before any exit is open leaves the scene unchanged, and EnemyDied
        // with no enemies keeps the count at 0.
        waves.PlayerEscaped();
        waves.EnemyDied();
        Game.Play("1");
        Assert.Equal("Main_Scene", Game.Scene);
        Assert.Equal(0, waves.RemainingEnemies);
        Assert.Equal("Enemies: 0", Game.Text("EnemyCountText"));

        GameObject exit = ClearWaves();
        // After the exit opens, killing everything and waiting keeps the escape phase and the exit
        // active with the count still 0.
        KillEnemies();
        Game.Play("5");
        Assert.Equal(0, waves.RemainingEnemies);
        Assert.True(waves.IsEscapePhaseActive);
        Assert.True(exit.activeSelf);

        // A wave ends once it has stopped spawning and none of it lives: when all its spawns fail,
        // or when each enemy dies the frame it appears.
        Game.Load("Main_Scene");
        waves = Game.Find<WaveManager>();
        waves.groundLayer = 0;
        Game.Play("400");
        Assert.True(waves.IsEscapePhaseActive);

        Game.Load("Main_Scene");
        waves = Game.Find<WaveManager>();
        for (int frame = 0; frame < 340; frame++)
        {
            Game.Play("1");
            KillEnemies();
            if (frame == 280) Assert.False(waves.IsEscapePhaseActive);
        }
        Assert.Equal("2", Game.Text("WaveText"));
        Assert.True(waves.IsEscapePhaseActive);
    }

    [Fact]
    public void OnePickupASceneThenThePortalStartsTheNextLevelWithTheBonus()
    {
        Game.Load("Upgrade_Menu_scene", 2);
        Game.Play("1");
        Transform player = Game.Player.transform;
        HealthComponent health = player.GetComponent<HealthComponent>();
        Vector3 second = Game.Named("DamageUpgrade").transform.position;
        Vector3 portal = Game.Named("UpgradePortal").transform.position;
        player.position = Game.Named("HealthUpgrade").transform.position;
        // The press on the step the player arrives leaves maxHealth at 100; the press after a
        // further step grants the 25 bonus, giving 125 health.
        Game.Play("1 E");
        Assert.Equal(100f, health.maxHealth);
        Game.Play("1");
        Game.Play("1 E");
        Assert.Equal(25f, GameProgress.BonusPlayerHealth);
        Assert.Equal(125f, health.getHealth());

        // A second pickup in the same scene is refused: the damage bonus stays 0 and DamageUpgrade
        // remains.
        player.position = second;
        Game.Play("2");
        Game.Play("1 E");
        Assert.Equal(0f, GameProgress.BonusPlayerDamage);
        Assert.NotNull(GameObject.Find("DamageUpgrade"));

        Game.Named("UpgradePortal").GetComponent<Collider>().isTrigger = false;
        player.position = portal;
        Game.Play("2");
        // Pressing E away from the portal, at the origin, does not leave the upgrade scene.
        player.position = Vector3.zero;
        Game.Play("2");
        Game.Play("1 E");
        Assert.Equal("Upgrade_Menu_scene", Game.Scene);

        player.position = portal;
        Game.Play("2");
        Game.Play("1 E");
        // Pressing E at the portal loads Main_Scene at level 2, and the new player starts at 125
        // health from the bonus.
        Assert.Equal("Main_Scene", Game.Scene);
        Assert.Equal(125f, Game.Player.GetComponent<HealthComponent>().getHealth());
        Assert.Equal(2, Game.Find<WaveManager>().CurrentLevel);
    }
}
