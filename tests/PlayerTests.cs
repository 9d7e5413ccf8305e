/*
 * Drives the player with key, mouse and aim commands and checks the resulting movement, animator
 * flags, projectiles, health and camera pose. MovedX measures x travel over one command so speeds
 * can be compared with the Player's configured walk, run and slide speeds. AimedWeapon provides a
 * wave-free scene with the player facing +z for the weapon tests.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class PlayerTests
{
    /// <summary>
    /// Only x travel during this command counts, so earlier frames and motion on other axes don't
    /// affect it.
    /// </summary>
    static float MovedX(string command)
    {
        float x = Game.Player.transform.position.x;
        Game.Play(command);
        return Game.Player.transform.position.x - x;
    }

    [Fact]
    public void WalksRunsSlidesAimsShootsAndDies()
    {
        Game.LoadQuiet();
        GameObject player = Game.Player;
        Player control = player.GetComponent<Player>();
        Animator animator = player.GetComponentInChildren<Animator>();
        // Each measured run of 10 frames follows a few unmeasured frames with the same keys.
        // Covering 0.2 × speed in 10 frames means 0.02 s of movement per frame.
        Game.Play("2 D");
        Assert.Equal(0.2f * control.walkSpeed, MovedX("10 D"), 3);
        Assert.True(animator.GetBool("walk"));
        Game.Play("2 D LeftShift");
        Assert.Equal(0.2f * control.runSpeed, MovedX("10 D LeftShift"), 3);
        Assert.True(animator.GetBool("run"));

        // Control while running starts a slide at slideSpeed, plays the slide sound once and runs
        // the dust. Twenty frames later the slide is over and running pace returns.
        Game.Play("1 D LeftShift LeftControl");
        Assert.Equal(0.2f * control.slideSpeed, MovedX("10 D LeftShift LeftControl"), 3);
        Assert.True(animator.GetBool("slide"));
        Assert.Single(control.slideSound.playedClips);
        Assert.True(control.slideDust.isPlaying);
        Game.Play("20 D LeftShift");
        Assert.False(animator.GetBool("slide"));
        Assert.Equal(0.2f * control.runSpeed, MovedX("10 D LeftShift"), 3);
        // A second Control press right after gives no new slide: pace stays at run and the sound
        // count stays one.
        Game.Play("1 D LeftShift LeftControl");
        Assert.Equal(0.2f * control.runSpeed, MovedX("10 D LeftShift"), 3);
        Assert.Single(control.slideSound.playedClips);

        // Firing while pressing D keeps walking pace and leaves a live projectile.
        Game.Play("3 D Mouse0");
        Assert.Equal(0.2f * control.walkSpeed, MovedX("10 D Mouse0"), 3);
        Assert.NotEmpty(Game.All<ProjectileComponent>());

        Game.Play("10");
        Vector3 target = player.transform.position + new Vector3(-10f, 0f, 4f);
        // Mouse1 aims at a point 10 left and 4 ahead. It sets idleAim and turns the player's flat
        // facing onto it within a degree.
        Game.Play("3 Mouse1 " + Game.Aim(target));
        Assert.True(animator.GetBool("idleAim"));
        Vector3 toTarget = target - player.transform.position;
        toTarget.y = 0f;
        Assert.True(Vector3.Angle(player.transform.forward, toTarget) < 1f);
        // 30 idle frames let earlier shots expire. Mouse0 held with Mouse1 fires again.
        Game.Play("30");
        Assert.Empty(Game.All<ProjectileComponent>());
        Game.Play("3 Mouse1 Mouse0 " + Game.Aim(target));
        Assert.NotEmpty(Game.All<ProjectileComponent>());

        // After 1000 damage the player stays active while dying. Within 60 frames it is disabled,
        // the end panel shows and time stops.
        player.GetComponent<HealthComponent>().damage(1000f, false);
        Game.Play("2");
        Assert.True(animator.GetBool("dieing"));
        Assert.True(player.activeSelf);
        Game.Play("60");
        Assert.False(player.activeSelf);
        Assert.True(Game.Named("EndPanel").activeSelf);
        Assert.Equal(0f, Time.timeScale);
    }

    /// <summary>The player's weapon in Main_Scene without waves, the player facing +z.</summary>
    static WeaponComponent AimedWeapon()
    {
        Game.LoadQuiet();
        Game.Play("1 aim=0,20");
        return Game.Player.GetComponentInChildren<WeaponComponent>();
    }

    [Fact]
    public void ShotFliesFromTheFirePointPassesItsOwnerHurtsThroughAChildColliderAndEndsPastRange()
    {
        // With crits off, the shot travels toward a box named Player at z 5 that is not the
        // player. The Target behind it has no collider of its own, only its Armor child.
        WeaponComponent weapon = AimedWeapon();
        weapon.critChance = 0f;
        GameObject namesake = Game.Box("Player", new Vector3(0f, 0f, 5f), new Vector3(3f, 3f, 1f));
        HealthComponent namesakeHealth = namesake.AddComponent<HealthComponent>();
        GameObject target = new GameObject("Target");
        target.transform.position = new Vector3(0f, 0f, 10f);
        HealthComponent health = target.AddComponent<HealthComponent>();
        health.maxHealth = namesakeHealth.maxHealth = 100f;
        Game.Box("Armor", Vector3.zero, new Vector3(3f, 3f, 1f)).transform.parent = target.transform;
        Game.Play("1");

        weapon.shoot();
        ProjectileComponent shot = Game.Find<ProjectileComponent>();
        // The shot appears 2 units ahead of firePoint along its forward.
        Assert.Equal(0f, Vector3.Distance(weapon.firePoint.position + weapon.firePoint.forward * 2, shot.transform.position), 3);
        Game.Play("30");
        // Hitting the Armor child costs the Target 25 of 100 and ends the shot. The namesake keeps
        // 100, so the shot passes objects named Player.
        Assert.Equal(75f, health.getHealth());
        Assert.Equal(100f, namesakeHealth.getHealth());
        Assert.Empty(Game.All<ProjectileComponent>());

        // With the target off, a second shot is still flying past z 18 at 45 frames and gone 10
        // frames later, so range ends it. Each shot played one sound.
        target.SetActive(false);
        weapon.shoot();
        Game.Play("45");
        Assert.True(Game.Find<ProjectileComponent>().transform.position.z > 18f);
        Game.Play("10");
        Assert.Empty(Game.All<ProjectileComponent>());
        Assert.Equal(2, weapon.shootSound.playedClips.Count);
    }

    [Fact]
    public void PlayerBonusesCriticalHitsAndTheFireRateFloor()
    {
        WeaponComponent weapon = AimedWeapon();
        weapon.damage = 10f;
        weapon.critChance = 100f;
        weapon.critMultiplier = 3f;
        GameProgress.BonusPlayerDamage = 5f;
        // Damage is (base + bonus) × multiplier at 100 crit chance: (10 + 5) × 3 = 45.
        weapon.shoot();
        Assert.Equal(45f, Game.Find<ProjectileComponent>().damage);

        // A shoot attempt every frame for 60 frames, about 1.2 s, yields only 15–17 shots. So the
        // bonus cannot push the rate past a floor of about one shot per 0.075 s.
        weapon.fireRate = 0.2f;
        GameProgress.BonusPlayerFireRate = 1f;
        for (int i = 0; i < 60; i++)
        {
            Game.Play("1");
            weapon.shoot();
        }
        Assert.InRange(weapon.shootSound.playedClips.Count, 15, 17);
    }

    [Fact]
    public void HealthClampsAndReportsDeathOnce()
    {
        Engine.Reset();
        HealthComponent health = new GameObject("Target").AddComponent<HealthComponent>();
        health.maxHealth = 50f;
        Engine.Frame();
        List<float> damages = new List<float>();
        int heals = 0, deaths = 0;
        health.addDamageListener((amount, critical) => damages.Add(amount));
        health.addHealListener(() => heals++);
        health.addDiedListener(() => deaths++);

        // Negative damage is reported as 0 and changes nothing, and healing clamps at 50. Overkill
        // stops at 0 with one died call. Later damage is still reported, and every heal call is
        // counted, but none revives.
        health.damage(-5f, false);
        health.heal(20f);
        Assert.Equal(50f, health.getHealth());
        health.damage(30f, true);
        Assert.Equal(20f, health.getHealth());
        health.damage(100f, false);
        health.damage(10f, false);
        Assert.Equal(0f, health.getHealth());
        health.heal(10f);
        Assert.True(health.isDead());
        Assert.Equal(new[] { 0f, 30f, 100f, 10f }, damages);
        Assert.Equal(2, heals);
        Assert.Equal(1, deaths);
    }

    [Fact]
    public void CameraFollowsThePlayerAtItsOffset()
    {
        Game.LoadQuiet();
        // After 30 frames of diagonal movement, the camera sits exactly at player + offset and
        // looks at a point 1.5 above the player.
        Game.Play("30 D W");
        Transform camera = Camera.main.transform;
        Vector3 target = Game.Player.transform.position;
        Assert.Equal(0f, Vector3.Distance(target + camera.GetComponent<CameraFollow>().offset, camera.position), 3);
        Assert.True(Vector3.Angle(camera.forward, target + Vector3.up * 1.5f - camera.position) < 0.1f);
    }
}
