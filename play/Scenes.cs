/*
 * Builds the menu, main, upgrade and end scenes in code and registers each builder with the engine
 * under the name the game loads it by. Each builder creates objects through Make, adds the game's
 * components and fills their fields directly, or through Set for private serialized ones. Enemy,
 * bullet, shell and popup templates are built as inactive root objects by Prefab and handed to the
 * scripts that clone them. Engine.LoadScene calls Awake only after a builder returns, so every
 * field set here is in place before any Awake runs.
 */
using System;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;

/// <summary>
/// Builds the four scenes that the scripts load by name from the game's own components, with the
/// field values that a scene file would hold. No art: plain objects with box colliders.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// Layer numbers; the masks built from them are 1 &lt;&lt; layer, so ground 8 gives 256 and
    /// wall 9 gives 512.
    /// </summary>
    public const int GroundLayer = 8;
    public const int WallLayer = 9;

    public static void Register()
    {
        // Names are matched exactly, case included; a load request for a name not registered here
        // only logs an error and loads nothing.
        Engine.RegisterScene("Main_Menu_Scene", BuildMenu);
        Engine.RegisterScene("Main_Scene", BuildMain);
        Engine.RegisterScene("Upgrade_Menu_scene", BuildUpgrade);
        Engine.RegisterScene("End_scene", BuildEnd);
    }

    static void BuildMenu()
    {
        GameObject canvas = Make("Canvas", Vector3.zero);
        GameUIManager menu = canvas.AddComponent<GameUIManager>();
        // The start menu stays active while the three panels below are built hidden.
        menu.startMenu = Make("StartMenu", Vector3.zero, canvas.transform);
        menu.aboutPanel = Panel("AboutPanel", canvas, false);
        menu.gameInfoPanel = Panel("GameInfoPanel", canvas, false);
        menu.upgradesPanel = Panel("UpgradesPanel", canvas, false);

        GameObject choice = Make("SkyboxDropdown", Vector3.zero, canvas.transform);
        Dropdown dropdown = choice.AddComponent<Dropdown>();
        SkyboxChanger changer = choice.AddComponent<SkyboxChanger>();
        // The options are taken from the skybox names, so option index i matches Skyboxes[i]: 0 is
        // Day and 1 is Night.
        changer.Skyboxes = new[] { new Material { name = "Day" }, new Material { name = "Night" } };
        dropdown.options.AddRange(Array.ConvertAll(changer.Skyboxes, skybox => skybox.name));
        // The handler drops the index, and ChangeSkybox is called with no argument.
        dropdown.onValueChanged = value => changer.ChangeSkybox();
    }

    static void BuildMain()
    {
        Ground();
        // The player is built before the camera and the UI, since both take references to it.
        GameObject player = Player();
        MainCamera(player);

        GameObject canvas = Make("Canvas", Vector3.zero);
        UIManager_Spiel ui = canvas.AddComponent<UIManager_Spiel>();
        // These four panels start active, unlike the menu's panels.
        ui.winPanel = Panel("WinPanel", canvas, true);
        ui.endPanel = Panel("EndPanel", canvas, true);
        ui.upgradePanel = Panel("UpgradePanel", canvas, true);
        ui.pausePanel = Panel("PausePanel", canvas, true);
        ui.waveText = Text("WaveText", canvas);
        ui.infoText = Text("InfoText", canvas);
        ui.enemyCountText = Text("EnemyCountText", canvas);
        ui.playerHealthFillImage = Make("HealthFill", Vector3.zero, canvas.transform).AddComponent<Image>();
        ui.playerHealth = player.GetComponent<HealthComponent>();

        // The popup template is an inactive root with a text child; when it is cloned, damageText
        // is pointed at the clone's own child.
        GameObject popup = Prefab("DamagePopup");
        popup.AddComponent<DamagePopup>().damageText = Text("Text", popup);
        Make("DamagePopupManager", Vector3.zero).AddComponent<DamagePopupManager>().damagePopupPrefab = popup;

        WaveManager waves = Make("WaveManager", Vector3.zero).AddComponent<WaveManager>();
        // Two levels of two waves each; the other counts and times are passed as they are to
        // WaveManager.
        waves.totalLevels = 2;
        waves.wavesPerLevel = 2;
        waves.baseEnemyCount = 2;
        waves.extraEnemiesPerWave = 1;
        waves.extraEnemiesPerLevel = 0;
        waves.timeBetweenWaves = 2f;
        waves.timeBetweenSpawns = 0.5f;
        waves.endlessSpawnInterval = 3f;
        waves.maxEnemiesDuringEscape = 2;
        // Masks from the layer numbers: 256 for the ground and 512 for the walls.
        waves.groundLayer = 1 << GroundLayer;
        waves.blockingLayer = 1 << WallLayer;
        waves.uiManager = ui;
        // Four spawn points, one at each corner, 15 units out on both axes.
        waves.spawnPoints = new[]
        {
            Make("SpawnPoint0", new Vector3(-15f, 0f, 15f)).transform, Make("SpawnPoint1", new Vector3(15f, 0f, 15f)).transform,
            Make("SpawnPoint2", new Vector3(-15f, 0f, -15f)).transform, Make("SpawnPoint3", new Vector3(15f, 0f, -15f)).transform,
        };
        // Each locked exit shares its position with the open gate of the same index: index 0 at z
        // = 28 and index 1 at z = -28. The locked exits are on the wall layer that blockingLayer
        // covers, and the gates start inactive.
        waves.lockedExits = new[] { Exit("LockedExit0", new Vector3(0f, 0f, 28f)), Exit("LockedExit1", new Vector3(0f, 0f, -28f)) };
        waves.openExits = new[] { Gate("OpenExit0", new Vector3(0f, 0f, 28f)), Gate("OpenExit1", new Vector3(0f, 0f, -28f)) };
        // Both enemy templates are inactive roots, so they take no part in frames until cloned.
        waves.enemyPrefabs = new[] { Robot(), Tank() };
    }

    static void BuildUpgrade()
    {
        Ground();
        MainCamera(Player());
        // Four trigger pickups in a row at z = 6 and x = -6, -2, 2 and 6; each box is 2 wide, so
        // neighbours have a gap of 2 and do not overlap.
        Pickup("HealthUpgrade", -6f).extraHealth = 25f;
        Pickup("DamageUpgrade", -2f).extraDamage = 10f;
        Pickup("SpeedUpgrade", 2f).extraSpeed = 2f;
        Pickup("FireRateUpgrade", 6f).extraFireRate = 0.1f;
        // The portal is a 3 by 3 trigger 12 units ahead of the player's start at the origin.
        GameObject portal = Make("UpgradePortal", new Vector3(0f, 0f, 12f));
        Box(portal, new Vector3(0f, 1.5f, 0f), new Vector3(3f, 3f, 1f), true);
        portal.AddComponent<UpgradePortal>();
    }

    static void BuildEnd()
    {
        GameObject canvas = Make("Canvas", Vector3.zero);
        EndCreditsCrawl credits = canvas.AddComponent<EndCreditsCrawl>();
        GameObject text = Make("CrawlText", Vector3.zero, canvas.transform);
        credits.crawlText = text.AddComponent<RectTransform>();
        text.AddComponent<TextMeshProUGUI>().text = "Thanks for playing";
        credits.backToMenuButton = Make("BackToMenuButton", Vector3.zero, canvas.transform);
        // The crawl's end position and button offset are plain numbers for EndCreditsCrawl; the
        // menu scene name must match a registered builder.
        credits.endYPosition = 600f;
        credits.buttonOffset = 150f;
        credits.menuSceneName = "Main_Menu_Scene";
    }

    /// <summary>The player, as in the main and the upgrade scene.</summary>
    static GameObject Player()
    {
        GameObject player = Make("Player", Vector3.zero);
        player.tag = "Player";
        player.AddComponent<Rigidbody>().linearDamping = 50f;
        // The box centre is 1 up with a height of 2, so it spans y 0 to 2 above a pivot on the
        // ground.
        Box(player, new Vector3(0f, 1f, 0f), new Vector3(1f, 2f, 1f));
        player.AddComponent<HealthComponent>().maxHealth = 100f;
        Player control = player.AddComponent<Player>();
        control.slideSpeed = 20f;
        // The aim mask covers only the ground layer (256).
        control.aimLayerMask = 1 << GroundLayer;
        control.slideSound = player.AddComponent<AudioSource>();
        control.slideClip1 = new AudioClip { name = "slide1" };
        control.slideClip2 = new AudioClip { name = "slide2" };
        control.slideDust = Make("SlideDust", Vector3.zero, player.transform).AddComponent<ParticleSystem>();
        Make("Model", Vector3.zero, player.transform).AddComponent<Animator>().clipLengths["dieing"] = 1f;

        // The gun sits half a unit to the side and 1 up, and its fire point is another 0.5 ahead
        // of it.
        GameObject gun = Make("Gun", new Vector3(0.5f, 1f, 0f), player.transform);
        WeaponComponent weapon = gun.AddComponent<WeaponComponent>();
        weapon.damage = 25f;
        weapon.firePoint = Make("FirePoint", new Vector3(0f, 0f, 0.5f), gun.transform).transform;
        weapon.projectile = Bullet("Bullet");
        weapon.shootSound = gun.AddComponent<AudioSource>();
        weapon.gunshotClips = new[] { new AudioClip { name = "gunshot" } };
        return player;
    }

    static GameObject Robot()
    {
        GameObject robot = Prefab("Robot");
        Box(robot, new Vector3(0f, 1f, 0f), new Vector3(1f, 2f, 1f));
        robot.AddComponent<HealthComponent>().maxHealth = 50f;
        robot.AddComponent<NavMeshAgent>().speed = 3f;
        Animator animator = robot.AddComponent<Animator>();
        animator.clipLengths["attack"] = 0.5f;
        animator.clipLengths["dieing"] = 1f;
        robot.AddComponent<AttackComponent>().range = 5f;
        robot.AddComponent<RoboterComponent>();

        GameObject gun = Make("Gun", new Vector3(0f, 1f, 0f), robot.transform);
        WeaponComponent weapon = gun.AddComponent<WeaponComponent>();
        weapon.fireRate = 1f;
        weapon.damage = 5f;
        weapon.critChance = 0f;
        weapon.firePoint = Make("FirePoint", new Vector3(0f, 0f, 0.5f), gun.transform).transform;
        // The bullet template is a separate root, so when the robot is cloned its weapon keeps
        // referring to this same template rather than to a copy.
        weapon.projectile = Bullet("RobotBullet");
        return robot;
    }

    static GameObject Tank()
    {
        GameObject tank = Prefab("Tank");
        Box(tank, new Vector3(0f, 1f, 0f), new Vector3(2f, 2f, 3f));
        tank.AddComponent<NavMeshAgent>().speed = 2f;
        tank.AddComponent<Animator>();
        // The tank gets TankHealth and no HealthComponent, plus its own health bar child below.
        tank.AddComponent<TankHealth>();
        tank.AddComponent<EnemyScaler>();
        TankMovement movement = tank.AddComponent<TankMovement>();
        movement.turret = Make("Turret", new Vector3(0f, 1.5f, 0f), tank.transform).transform;

        // The fire point script sits on the turret, and its fire point is 2 ahead of the turret,
        // so both turn with it.
        TankFirePoint fire = movement.turret.gameObject.AddComponent<TankFirePoint>();
        fire.firePoint = Make("FirePoint", new Vector3(0f, 0f, 2f), movement.turret).transform;
        // fireRate is private, so Set writes it through reflection. GetField finds only private
        // fields declared on the type itself, not inherited ones, and a wrong name gives null, on
        // which SetValue throws a NullReferenceException.
        Set(fire, "fireRate", 2f);
        // The shell template is its own inactive root, and its rigidbody, collider and script come
        // with each clone.
        GameObject shell = Prefab("Shell");
        shell.AddComponent<Rigidbody>();
        Box(shell, Vector3.zero, new Vector3(0.3f, 0.3f, 0.3f));
        shell.AddComponent<TankProjectile>();
        fire.projectilePrefab = shell;

        // The bar hangs 3 above the tank's pivot, clear of its 2-high box.
        GameObject bar = Make("HealthBar", new Vector3(0f, 3f, 0f), tank.transform);
        bar.AddComponent<EnemyHealthBar>().healthFillImage = Make("Fill", Vector3.zero, bar.transform).AddComponent<Image>();
        return tank;
    }

    /// <summary>
    /// Each call makes a new inactive template, so the player's and the robot's bullets are
    /// separate objects with their own names.
    /// </summary>
    static GameObject Bullet(string name)
    {
        GameObject bullet = Prefab(name);
        Box(bullet, Vector3.zero, new Vector3(0.3f, 0.3f, 0.3f));
        bullet.AddComponent<ProjectileComponent>();
        return bullet;
    }

    static UpgradePickup Pickup(string name, float x)
    {
        // Pickups stand on the row z = 6 at the given x, with the 2-high trigger box resting on
        // the ground.
        GameObject pickup = Make(name, new Vector3(x, 0f, 6f));
        Box(pickup, new Vector3(0f, 1f, 0f), new Vector3(2f, 2f, 2f), true);
        return pickup.AddComponent<UpgradePickup>();
    }

    static GameObject Exit(string name, Vector3 position)
    {
        GameObject exit = Make(name, position);
        // Placed on the wall layer, which blockingLayer (512) covers; the box is solid, 4 wide and
        // 3 high.
        exit.layer = WallLayer;
        Box(exit, new Vector3(0f, 1.5f, 0f), new Vector3(4f, 3f, 1f));
        return exit;
    }

    static GameObject Gate(string name, Vector3 position)
    {
        GameObject gate = Make(name, position);
        // Deactivated before its trigger is added, so LoadScene's Awake pass skips it.
        gate.SetActive(false);
        Box(gate, new Vector3(0f, 1.5f, 0f), new Vector3(4f, 3f, 2f), true);
        gate.AddComponent<ExitGateTrigger>();
        return gate;
    }

    static void Ground()
    {
        GameObject ground = Make("Ground", Vector3.zero);
        ground.layer = GroundLayer;
        // A slab 60 by 60 and 1 thick with its top at y = 0, covering x and z from -30 to 30, so
        // the exits at ±28 and the spawn points lie on it.
        Box(ground, new Vector3(0f, -0.5f, 0f), new Vector3(60f, 1f, 60f));
    }

    static void MainCamera(GameObject target)
    {
        // The camera starts 7 up and 10 behind, and is turned toward a point 1.5 above the target
        // before its Camera is added; the MainCamera tag is what Camera.main looks for.
        GameObject camera = Make("Main Camera", new Vector3(0f, 7f, -10f));
        camera.tag = "MainCamera";
        camera.transform.LookAt(target.transform.position + Vector3.up * 1.5f);
        camera.AddComponent<Camera>();
        camera.AddComponent<CameraFollow>().target = target.transform;
    }

    static GameObject Make(string name, Vector3 localPosition, Transform parent = null)
    {
        GameObject o = new GameObject(name);
        // The parent is set first, so the position is taken relative to it; a null parent leaves
        // the object a root.
        o.transform.parent = parent;
        o.transform.localPosition = localPosition;
        return o;
    }

    /// <summary>A prefab: an inactive object that the scene keeps aside.</summary>
    static GameObject Prefab(string name)
    {
        // Inactive from the start, so LoadScene never calls Awake on it and frames skip it; only
        // its clones run.
        GameObject o = Make(name, Vector3.zero);
        o.SetActive(false);
        return o;
    }

    static GameObject Panel(string name, GameObject canvas, bool active)
    {
        GameObject panel = Make(name, Vector3.zero, canvas.transform);
        panel.SetActive(active);
        return panel;
    }

    static TextMeshProUGUI Text(string name, GameObject parent) =>
        Make(name, Vector3.zero, parent.transform).AddComponent<TextMeshProUGUI>();

    public static void Box(GameObject o, Vector3 center, Vector3 size, bool trigger = false)
    {
        // A box is one added Collider given a centre and a size.
        Collider box = o.AddComponent<Collider>();
        box.center = center;
        box.size = size;
        box.isTrigger = trigger;
    }

    /// <summary>Sets a private [SerializeField] field, as a scene file does.</summary>
    static void Set(object target, string field, object value) =>
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
}
