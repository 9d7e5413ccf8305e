/*
 * Checks enemy behaviour through the Game helper: each test loads a scene or resets the engine,
 * advances frames with Play commands, then asserts positions, animator flags, health and UI. Robot
 * and tank prefabs are found by name and cloned, while AttackComponent and the tank movement
 * scripts are also built on bare objects. Drive runs one scripted sequence against both Tank and
 * TankMovement, using the generic Tank builder, which wires the turret field by reflection.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;
using Xunit;

public class EnemyTests
{
    [Fact]
    public void RobotChasesAttacksInRangeThenShootsAndDies()
    {
        // LoadQuiet switches the WaveManager off, so the robot placed below is the only enemy. The
        // first frame's aim=0,20 turns the player toward +z before the robot appears.
        Game.LoadQuiet();
        Game.Play("1 aim=0,20");
        GameObject robot = Object.Instantiate(Game.Named("Robot"), new Vector3(12f, 0f, 0f), Quaternion.identity);
        Animator animator = robot.GetComponent<Animator>();
        // 50 frames after spawning at x 12, the robot is expected about 3 units nearer, at x 9.
        Game.Play("50");
        Assert.Equal(9f, robot.transform.position.x, 1);
        // Steps one frame at a time until the attack flag is set; the 200-frame bound ends the
        // loop even if it never is.
        for (int i = 0; i < 200 && !animator.GetBool("attack"); i++) Game.Play("1");
        // Attack begins with the robot between 4.8 and 5 on x, so it stops short rather than
        // walking onto the player.
        Assert.InRange(robot.transform.position.x, 4.8f, 5f);
        // No damage lands when the attack starts; 35 frames later the player has lost exactly 5.
        Assert.Equal(100f, Game.Player.GetComponent<HealthComponent>().getHealth());
        Game.Play("35");
        Assert.Equal(95f, Game.Player.GetComponent<HealthComponent>().getHealth());

        // 50 non-critical damage is expected to kill the robot. Two frames later it is dieing but
        // not yet dead, and dead is set only within the next 55 frames.
        robot.GetComponent<HealthComponent>().damage(50f, false);
        Game.Play("2");
        Assert.True(animator.GetBool("dieing"));
        Assert.False(animator.GetBool("dead"));
        Game.Play("55");
        Assert.True(animator.GetBool("dead"));
    }

    [Fact]
    public void AttackPositionIsTheOffsetOpponentOnTheGroundPlane()
    {
        // Engine.Reset leaves an empty world, so only the objects built here exist.
        Engine.Reset();
        GameObject opponent = new GameObject("Player");
        opponent.transform.position = new Vector3(1f, 0f, 1f);
        AttackComponent attack = new GameObject("Robot").AddComponent<AttackComponent>();
        attack.range = 1f;
        // attackPattern picks the attackLocations entry used as an x/z offset from the opponent:
        // entry 1 is (2,3), so the opponent at (1,0,1) gives (3,0,4).
        attack.attackLocations = new List<Vector2> { new Vector2(0f, 0f), new Vector2(2f, 3f) };
        attack.attackPattern = 1;
        Assert.Equal(new Vector3(3f, 0f, 4f), attack.getAttackPosition(opponent));
        // Range is taken from the attack position on the ground plane. At (3,50,4.5) the robot is
        // 0.5 from (3,4) horizontally, inside range 1. On the opponent's spot it is about 3.6 away
        // and out of range.
        attack.transform.position = new Vector3(3f, 50f, 4.5f);
        Assert.True(attack.isInRange(opponent));
        attack.transform.position = opponent.transform.position;
        Assert.False(attack.isInRange(opponent));

        // Left at its defaults, and after one engine frame, the component is expected to attack
        // from the opponent's own position.
        AttackComponent plain = new GameObject("Robot").AddComponent<AttackComponent>();
        Engine.Frame();
        Assert.Equal(opponent.transform.position, plain.getAttackPosition(opponent));
    }

    /// <summary>
    /// Builds a bare tank at position, facing the origin, with a Turret child 1.5 up. NavMeshAgent
    /// and Animator are added before T so both already exist when T is added. T's public field
    /// turret is set by reflection, so a T without that field fails here.
    /// </summary>
    static GameObject Tank<T>(Vector3 position, out Transform turretTransform) where T : MonoBehaviour, new()
    {
        GameObject tank = new GameObject("Tank");
        tank.transform.position = position;
        tank.transform.rotation = Quaternion.LookRotation(-position);
        tank.AddComponent<NavMeshAgent>();
        tank.AddComponent<Animator>();
        GameObject turret = new GameObject("Turret");
        turret.transform.parent = tank.transform;
        turret.transform.localPosition = new Vector3(0f, 1.5f, 0f);
        T movement = tank.AddComponent<T>();
        typeof(T).GetField("turret").SetValue(movement, turret.transform);
        turretTransform = turret.transform;
        return tank;
    }

    /// <summary>
    /// Tank and TankMovement must both pass the same scenario in Drive.
    /// </summary>
    [Fact]
    public void TankApproachesBacksOffIdlesWithThePlayerBehindAndLimitsItsTurret() => Drive<Tank>();

    [Fact]
    public void TankMovementApproachesBacksOffIdlesWithThePlayerBehindAndLimitsItsTurret() => Drive<TankMovement>();

    /// <summary>
    /// Spawns the tank 40 along z and takes it through four phases. It approaches to 20 and idles
    /// with the turret on the player. It backs off when the player comes closer. It stays parked
    /// with the player behind. Last, its turret holds still for a target behind it and turns for
    /// one ahead.
    /// </summary>
    static void Drive<T>() where T : MonoBehaviour, new()
    {
        Game.LoadQuiet();
        Transform player = Game.Player.transform;
        GameObject tank = Tank<T>(new Vector3(0f, 0f, 40f), out Transform turret);
        Animator animator = tank.GetComponent<Animator>();
        // Distance is measured in 3D. TurretOff flattens y so that the turret's 1.5 height doesn't
        // count as aim error.
        float Distance() => Vector3.Distance(tank.transform.position, player.position);
        float TurretOff()
        {
            Vector3 toPlayer = player.position - turret.position;
            toPlayer.y = 0f;
            return Vector3.Angle(turret.forward, toPlayer);
        }

        // By 350 frames the tank has closed from 40 to just under 20, and MoveForward has given
        // way to Idle.
        Game.Play("50");
        Assert.True(animator.GetBool("MoveForward"));
        Game.Play("300");
        Assert.InRange(Distance(), 19.9f, 20f);
        Assert.True(animator.GetBool("Idle") && !animator.GetBool("MoveForward"));
        Assert.True(TurretOff() < 1f);

        // With the player moved to z 12, the tank reverses to 20–20.1 away and still faces -z, so
        // it backs off without turning round.
        player.position = new Vector3(0f, 0f, 12f);
        Game.Play("50");
        Assert.True(animator.GetBool("MoveBackward"));
        Game.Play("200");
        Assert.InRange(Distance(), 20f, 20.1f);
        Assert.True(Vector3.Angle(tank.transform.forward, -Vector3.forward) < 1f);

        // With the player 8 behind it, the tank neither moves nor turns and shows Idle.
        Vector3 parked = tank.transform.position;
        player.position = parked + new Vector3(0f, 0f, 8f);
        Game.Play("50");
        Assert.Equal(parked, tank.transform.position);
        Assert.True(animator.GetBool("Idle"));

        // A player at (15,10) from the parked tank, still behind it, leaves the turret where it
        // was. One at (5,-15), ahead, gets the turret on it within a degree while the hull stays
        // put.
        Quaternion aimed = turret.rotation;
        player.position = parked + new Vector3(15f, 0f, 10f);
        Game.Play("50");
        Assert.Equal(0f, Quaternion.Angle(aimed, turret.rotation), 2);
        player.position = parked + new Vector3(5f, 0f, -15f);
        Game.Play("50");
        Assert.True(TurretOff() < 1f);
        Assert.Equal(parked, tank.transform.position);
    }

    [Fact]
    public void TankFiresOnItsRateAndItsShellsHurtOnlyThePlayer()
    {
        Game.LoadQuiet();
        Game.Play("1 aim=0,20");
        // The tank at z 15 faces -z toward the player. A Robot box at z 8 lies between them, and
        // for 60 frames there is no active shell and neither loses health.
        Object.Instantiate(Game.Named("Tank"), new Vector3(0f, 0f, 15f), Quaternion.LookRotation(-Vector3.forward));
        HealthComponent player = Game.Player.GetComponent<HealthComponent>();
        GameObject robot = Game.Box("Robot", new Vector3(0f, 0f, 8f), new Vector3(2f, 3f, 1f));
        HealthComponent robotHealth = robot.AddComponent<HealthComponent>();
        robotHealth.maxHealth = 50f;
        Game.Play("60");
        Assert.Empty(Game.All<TankProjectile>());
        Assert.Equal(50f, robotHealth.getHealth());
        Assert.Equal(100f, player.getHealth());

        // Once the robot is deactivated, shells land: 10 damage by 80 frames and another 10 over
        // the next 100, which fixes the firing rhythm.
        robot.SetActive(false);
        Game.Play("80");
        Assert.Equal(90f, player.getHealth());
        Game.Play("100");
        Assert.Equal(80f, player.getHealth());

        // A Shield box parented to the player at z 4 is expected not to block: the next shell
        // still costs 10.
        Game.Box("Shield", new Vector3(0f, 0f, 4f), new Vector3(2f, 3f, 1f)).transform.parent = player.transform;
        Game.Play("100");
        Assert.Equal(70f, player.getHealth());
    }

    [Fact]
    public void PlayerShotsWearDownASpawnedTanksScaledHealth()
    {
        // Level 2 with waves and only the tank prefab. Crit chance 0 keeps every hit at base
        // damage. After 140 frames two tanks remain, each with 375 max health at this level.
        Game.Load("Main_Scene", 2);
        WaveManager waves = Game.Find<WaveManager>();
        waves.enemyPrefabs = new[] { Game.Named("Tank") };
        Game.Player.GetComponentInChildren<WeaponComponent>().critChance = 0f;
        Game.Play("140");
        Assert.Equal(2, waves.RemainingEnemies);
        TankHealth tank = Game.Find<TankHealth>();
        Assert.Equal(375, tank.GetMaxHealth());
        string aim = Game.Aim(tank.transform.position);
        // Two frames of aim plus fire shoot, then 60 aimed frames without firing let the shot
        // land. The result is one popup reading 25 and a bar at 350/375.
        Game.Play("2 Mouse1 Mouse0 " + aim);
        Game.Play("60 Mouse1 " + aim);
        DamagePopup popup = Assert.Single(Game.All<DamagePopup>());
        Assert.Equal("25", popup.damageText.text);
        Image bar = tank.GetComponentInChildren<EnemyHealthBar>().healthFillImage;
        Assert.Equal(350f / 375f, bar.fillAmount, 4);

        // Fires every frame until the tank is destroyed, which Unity's overloaded == reports as
        // null. The bar survives at 0, and the count and its text drop to 1.
        for (int i = 0; i < 600 && tank != null; i++) Game.Play("1 Mouse1 Mouse0 " + aim);
        Assert.True(tank == null);
        Assert.Equal(0f, bar.fillAmount);
        Assert.Equal(1, waves.RemainingEnemies);
        Assert.Equal("Enemies: 1", Game.Text("EnemyCountText"));

        // On a fresh level-1 load, two lethal hits on one tank still leave RemainingEnemies at 1.
        Game.Load("Main_Scene");
        waves = Game.Find<WaveManager>();
        waves.enemyPrefabs = new[] { Game.Named("Tank") };
        Game.Play("140");
        tank = Game.Find<TankHealth>();
        tank.TakeDamage(1000);
        tank.TakeDamage(1000);
        Assert.Equal(1, waves.RemainingEnemies);
    }

    [Fact]
    public void LevelsAndDifficultyScaleEnemyHealthAndSpeed()
    {
        Game.LoadQuiet();
        GameObject tank = Object.Instantiate(Game.Named("Tank"), new Vector3(0f, 0f, 25f), Quaternion.identity);
        TankHealth health = tank.GetComponent<TankHealth>();
        NavMeshAgent agent = tank.GetComponent<NavMeshAgent>();
        // Base 300, then 10 per level above 1: level 4 gives 330 and LevelUp to 5 gives 340. Level
        // 0 gives 300, no lower than level 1.
        Assert.Equal(300, health.GetMaxHealth());
        health.SetLevel(4);
        Assert.Equal(330, health.GetMaxHealth());
        health.LevelUp();
        Assert.Equal(340, health.GetMaxHealth());
        health.SetLevel(0);
        Assert.Equal(300, health.GetMaxHealth());

        // Each call multiplies again: 300 × 1.5 × 1.5 = 675. Level 2 then adds 22, which is the 10
        // step times 2.25 rounded down.
        tank.GetComponent<EnemyScaler>().ApplyScaling(1.5f, 1f, 2f);
        tank.GetComponent<EnemyScaler>().ApplyScaling(1.5f, 1f, 2f);
        Assert.Equal(675, health.GetMaxHealth());
        health.SetLevel(2);
        Assert.Equal(675 + 22, health.GetMaxHealth());
        Assert.Equal(8f, agent.speed);
    }
}
