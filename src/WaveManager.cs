/*
 * Runs each level: a fixed number of waves of enemies placed on the ground near random spawn
 * points, then an escape phase in which one exit opens and enemies keep spawning. Start reads the
 * level from GameProgress, and StartLevel writes that level's enemy multipliers back there for new
 * spawns. The live count rises on each spawn and falls through EnemyDied, which each enemy's death
 * listener calls. When the count reaches zero the wave ends and the next wave or the escape phase
 * begins. PlayerEscaped, called from the exit trigger, loads the upgrade scene, or the end scene
 * after the last level.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

public class WaveManager : MonoBehaviour
{
    [Header("Level")]
    public int totalLevels = 5;
    public int wavesPerLevel = 5;

    [Header("Difficulty Per Level")]
    public int extraEnemiesPerLevel = 8;
    public float spawnDelayReductionPerLevel = 0.05f;

    /// <summary>
    /// Added once for each level past the first: level 3 gives 1.5 times health, 1.3 times damage
    /// and 1.2 times speed.
    /// </summary>
    public float healthMultiplierPerLevel = 0.25f;
    public float damageMultiplierPerLevel = 0.15f;
    public float speedMultiplierPerLevel = 0.1f;

    [Header("Escape Spawn")]
    public float endlessSpawnInterval = 0.2f;
    /// <summary>
    /// Spawning pauses while this many enemies are alive and resumes as they die.
    /// </summary>
    public int maxEnemiesDuringEscape = 100;

    [Header("Spawnpoints")]
    public Transform[] spawnPoints;

    [Header("Spawn Weights")]
    //Neu für "Verteilung der Enemies"
    public int prefab0Weight = 70;
    public int prefab1Weight = 30;

    [Header("Enemies")]
    public GameObject[] enemyPrefabs;

    [Header("Wave")]
    public int currentWave = 0;
    public int baseEnemyCount = 20;
    public int extraEnemiesPerWave = 5;
    public float timeBetweenSpawns = 0.5f;
    public float timeBetweenWaves = 3f;

    [Header("Spawn Settings")]
    public float raycastHeight = 10f;
    public float groundOffset = 0.1f;
    public float spawnCheckRadius = 1.5f;
    public int maxSpawnTries = 15;

    //Für gleiche Enemies beim spawn verhindern
    public float minDistanceBetweenSpawns = 3f;

    public LayerMask groundLayer;
    public LayerMask blockingLayer;

    [Header("Exits")]
    public GameObject[] lockedExits;
    public GameObject[] openExits;

    [Header("UI")]
    public UIManager_Spiel uiManager;

    //WaveManager für den Player verfügbar
    public int RemainingEnemies => enemiesAlive;
    public int CurrentLevel => currentLevel;
    public bool IsEscapePhaseActive => escapePhaseActive;

    int currentLevel = 1;
    /// <summary>
    /// Counts spawned enemies not yet reported dead. EnemyDied clamps it at zero.
    /// </summary>
    int enemiesAlive = 0;
    // Kept across scene loads, so the next level opens another exit.
    static int lastOpenedExit = -1;

    /// <summary>
    /// True while a wave is in its delay or spawn loop. It blocks a second wave start and keeps
    /// EnemyDied from ending the wave early.
    /// </summary>
    bool isStartingWave = false;
    bool escapePhaseActive = false;
    bool gameFinished = false;

    /// <summary>
    /// Kept so PlayerEscaped can stop the escape spawning before it leaves the scene.
    /// </summary>
    Coroutine endlessSpawnCoroutine;

    //Für gleiche Enemies beim spawn verhindern
    Vector3 lastSpawnPosition;
    bool hasLastSpawnPosition = false;

    void Start()
    {
        GameProgress.MaxLevel = totalLevels;

        // Both branches take the level from GameProgress. The upgrade flag is cleared only here.
        if (GameProgress.ReturningFromUpgrade)
        {
            currentLevel = GameProgress.CurrentLevel;
            GameProgress.ReturningFromUpgrade = false;
        }
        else
        {
            currentLevel = GameProgress.CurrentLevel;
        }

        StartLevel();
    }

    void StartLevel()
    {
        // StartLevel is called only from Start, so each level begins with a fresh scene load and
        // these values reset once per level.
        currentWave = 0;
        enemiesAlive = 0;
        isStartingWave = false;
        escapePhaseActive = false;
        gameFinished = false;
        hasLastSpawnPosition = false;
        lastSpawnPosition = Vector3.zero;

        ApplyLevelDifficulty();
        // Locks every exit so the level starts with all gates closed.
        ResetAllExits();

        Debug.Log("Level " + currentLevel + " startet");
        Debug.Log("Enemy HP Multiplier: " + GameProgress.EnemyHealthMultiplier);
        Debug.Log("Enemy Damage Multiplier: " + GameProgress.EnemyDamageMultiplier);
        Debug.Log("Enemy Speed Multiplier: " + GameProgress.EnemySpeedMultiplier);

        if (uiManager != null)
        {
            uiManager.UpdateWaveText(1);
            uiManager.UpdateEnemyCountText(0);
            uiManager.ShowInfo("Level " + currentLevel);
        }

        // The first wave also waits timeBetweenWaves before it spawns anything.
        StartCoroutine(StartNextWave());
    }

    void ApplyLevelDifficulty()
    {
        //Level 1 normal, danach Schritt für Schritt schwerer
        GameProgress.EnemyHealthMultiplier = 1f + ((currentLevel - 1) * healthMultiplierPerLevel);
        GameProgress.EnemyDamageMultiplier = 1f + ((currentLevel - 1) * damageMultiplierPerLevel);
        GameProgress.EnemySpeedMultiplier = 1f + ((currentLevel - 1) * speedMultiplierPerLevel);
    }

    IEnumerator StartNextWave()
    {
        // Stops a second wave coroutine while one is already running, and stops any wave after the
        // escape has begun.
        if (isStartingWave || escapePhaseActive || gameFinished)
        {
            yield break;
        }

        isStartingWave = true;

        yield return new WaitForSeconds(timeBetweenWaves);

        // Checked again after the wait, because the escape or the game end may have started during
        // it.
        if (escapePhaseActive || gameFinished)
        {
            isStartingWave = false;
            yield break;
        }

        currentWave++;

        // A wave number past the last one spawns nothing.
        if (currentWave > wavesPerLevel)
        {
            isStartingWave = false;
            yield break;
        }

        Debug.Log("Level " + currentLevel + " Wave " + currentWave);

        if (uiManager != null)
        {
            uiManager.UpdateWaveText(currentWave);
        }

        // Example at level 3 with the defaults: wave 1 spawns 20 + 0 + 16 = 36 enemies and wave 2
        // spawns 20 + 5 + 16 = 41.
        int enemiesToSpawn = baseEnemyCount + ((currentWave - 1) * extraEnemiesPerWave) + ((currentLevel - 1) * extraEnemiesPerLevel);

        // Never below 0.1 seconds. At level 10 the raw value 0.5 - 0.45 = 0.05 is raised to 0.1.
        float scaledSpawnDelay = Mathf.Max(0.1f,
            timeBetweenSpawns - ((currentLevel - 1) * spawnDelayReductionPerLevel));

        for (int i = 0; i < enemiesToSpawn; i++)
        {
            bool spawned = SpawnEnemy();

            // Failed spawns are not counted, so a wave can end up with fewer enemies than planned.
            if (spawned)
            {
                enemiesAlive++;

                if (uiManager != null)
                {
                    uiManager.UpdateEnemyCountText(enemiesAlive);
                }
            }

            yield return new WaitForSeconds(scaledSpawnDelay);
        }

        isStartingWave = false;

        // A wave whose spawns all failed, or whose enemies all died while it was still spawning,
        // ends here.
        if (enemiesAlive == 0)
        {
            WaveFinished();
        }
    }

    bool SpawnEnemy()
    {
        if (enemyPrefabs == null || enemyPrefabs.Length == 0)
        {
            Debug.LogError("Keine Enemy-Prefabs eingetragen");
            return false;
        }

        if (spawnPoints == null || spawnPoints.Length == 0)
        {
            Debug.LogError("Keine Spawnpoints eingetragen");
            return false;
        }

        // The prefab is chosen once per call, so every retry places the same enemy type.
        GameObject selectedEnemyPrefab = GetWeightedEnemyPrefab();

        if (selectedEnemyPrefab == null)
        {
            Debug.LogWarning("Kein gültiges Enemy-Prefab gefunden");
            return false;
        }

        for (int tries = 0; tries < maxSpawnTries; tries++)
        {
            // Each try picks a spawn point at random, and the same point may be picked again.
            int index = Random.Range(0, spawnPoints.Length);
            Transform spawnPoint = spawnPoints[index];

            if (spawnPoint == null)
            {
                continue;
            }

            Vector3 testPosition = spawnPoint.position;

            // Casts downward from raycastHeight above the point, over at most 50 units, to set the
            // enemy on the ground. A point with no ground below it is skipped.
            if (Physics.Raycast(spawnPoint.position + Vector3.up * raycastHeight,
                                Vector3.down,
                                out RaycastHit hit,
                                50f,
                                groundLayer))
            {
                testPosition = hit.point + Vector3.up * groundOffset;

                //Sicherstellen das enemies nicht am exakt selben Platz spawned
                if (hasLastSpawnPosition && Vector3.Distance(testPosition, lastSpawnPosition) < minDistanceBetweenSpawns)
                {
                    continue;
                }

                // Skips any spot where a blockingLayer collider lies within spawnCheckRadius.
                if (Physics.CheckSphere(testPosition, spawnCheckRadius, blockingLayer))
                {
                    continue;
                }

                GameObject enemy = Instantiate(selectedEnemyPrefab, testPosition, Quaternion.identity);

                EnemyBase enemyBase = enemy.GetComponent<EnemyBase>();
                if (enemyBase != null)
                {
                    enemyBase.waveManager = this;
                }

                // Scaled right after spawning, using the current level's multipliers from
                // GameProgress.
                EnemyScaler scaler = enemy.GetComponent<EnemyScaler>();
                if (scaler != null)
                {
                    scaler.ApplyScaling(GameProgress.EnemyHealthMultiplier, GameProgress.EnemyDamageMultiplier, GameProgress.EnemySpeedMultiplier);
                }

                // Every prefab must carry a HealthComponent, because the listeners below are added
                // without a null check.
                HealthComponent enemyHealth = enemy.GetComponent<HealthComponent>();

                // This listener is what lowers the count and removes the body. Wave completion
                // depends on it firing once per enemy. An EnemyBase keeps its own health and
                // reports its death itself, so neither listener fires for it.
                enemyHealth.addDiedListener(() =>
                {
                    EnemyDied();
                    Destroy(enemy);
                });

                // Shows each hit as a popup five units above the enemy's current position.
                enemyHealth.addDamageListener((damage, isCritical) =>
                {
                    Vector3 pos = enemy.transform.position;
                    pos.y += 5;

                    DamagePopupManager.Instance.ShowDamage(pos, damage, isCritical);
                });

                // Only a successful spawn updates the spacing reference.
                lastSpawnPosition = testPosition;
                hasLastSpawnPosition = true;

                return true;
            }
        }

        // Reached when every try hit a null point, found no ground, landed too close to the last
        // spawn, or was blocked.
        Debug.LogWarning("Kein freier Spawnplatz gefunden");
        return false;
    }

    GameObject GetWeightedEnemyPrefab()
    {
        // A single prefab is used whatever the weights are.
        if (enemyPrefabs.Length == 1)
        {
            return enemyPrefabs[0];
        }

        //Fallback Enemy
        if (enemyPrefabs[0] == null)
        {
            return null;
        }

        // If the second prefab is missing, every spawn uses the first.
        if (enemyPrefabs.Length < 2 || enemyPrefabs[1] == null)
        {
            return enemyPrefabs[0];
        }

        int totalWeight = prefab0Weight + prefab1Weight;

        if (totalWeight <= 0)
        {
            return enemyPrefabs[0];
        }

        // Example with weights 70 and 30: values 0 to 69 pick prefab 0 and values 70 to 99 pick
        // prefab 1.
        int randomValue = Random.Range(0, totalWeight);

        if (randomValue < prefab0Weight)
        {
            return enemyPrefabs[0];
        }

        return enemyPrefabs[1];
    }

    public void EnemyDied()
    {
        // Clamped so extra death reports cannot push the count below zero.
        enemiesAlive--;

        if (enemiesAlive < 0)
        {
            enemiesAlive = 0;
        }

        if (uiManager != null)
        {
            uiManager.UpdateEnemyCountText(enemiesAlive);
        }

        // During the escape phase an empty arena ends nothing. Only PlayerEscaped ends that phase.
        // A wave that is still spawning ends when its spawning does.
        if (!escapePhaseActive && !isStartingWave && enemiesAlive == 0)
        {
            WaveFinished();
        }
    }

    void WaveFinished()
    {
        // After the last wave, the level moves to the escape phase instead of starting another
        // wave.
        if (currentWave >= wavesPerLevel)
        {
            StartEscapePhase();
        }
        else
        {
            StartCoroutine(StartNextWave());
        }
    }

    void StartEscapePhase()
    {
        // This guard keeps a single escape phase from opening more than one exit or starting more
        // than one spawner.
        if (escapePhaseActive)
        {
            return;
        }

        escapePhaseActive = true;

        Debug.Log("Escape-Phase gestartet");
        OpenRandomExit();

        if (uiManager != null)
        {
            if (currentLevel >= totalLevels)
            {
                uiManager.ShowInfo("GEHE ZUM FINALEN PORTAL");
            }
            else
            {
                uiManager.ShowInfo("Fliehe durch das offene Tor");
            }
        }

        endlessSpawnCoroutine = StartCoroutine(SpawnEndlessEnemies());
    }

    IEnumerator SpawnEndlessEnemies()
    {
        // Ends on its own once escapePhaseActive turns false. PlayerEscaped also stops it
        // directly.
        while (escapePhaseActive)
        {
            // At the cap the loop only waits, so spawning resumes as soon as enemies die.
            if (enemiesAlive < maxEnemiesDuringEscape)
            {
                bool spawned = SpawnEnemy();

                if (spawned)
                {
                    enemiesAlive++;

                    if (uiManager != null)
                    {
                        uiManager.UpdateEnemyCountText(enemiesAlive);
                    }
                }
            }

            yield return new WaitForSeconds(endlessSpawnInterval);
        }
    }

    void OpenRandomExit()
    {
        // Closes all exits first, so afterwards only the chosen one is open.
        ResetAllExits();

        int count = Mathf.Min(lockedExits.Length, openExits.Length);

        if (count <= 0)
        {
            Debug.LogWarning("Keine Exits eingetragen");
            return;
        }

        int randomExit;

        if (count == 1)
        {
            randomExit = 0;
        }
        else
        {
            // Redraws until the pick differs from the exit opened last. With a single exit this
            // rule is skipped.
            do
            {
                randomExit = Random.Range(0, count);
            }
            while (randomExit == lastOpenedExit);
        }

        lastOpenedExit = randomExit;

        Debug.Log("Geöffneter Exit Index: " + randomExit);

        if (lockedExits[randomExit] != null)
        {
            lockedExits[randomExit].SetActive(false);
        }

        if (openExits[randomExit] != null)
        {
            openExits[randomExit].SetActive(true);
        }
    }

    void ResetAllExits()
    {
        for (int i = 0; i < lockedExits.Length; i++)
        {
            if (lockedExits[i] != null)
            {
                lockedExits[i].SetActive(true);
            }
        }

        for (int i = 0; i < openExits.Length; i++)
        {
            if (openExits[i] != null)
            {
                openExits[i].SetActive(false);
            }
        }
    }

    public void PlayerEscaped()
    {
        Debug.Log("PlayerEscaped wurde aufgerufen");
        Debug.Log("escapePhaseActive: " + escapePhaseActive);
        Debug.Log("gameFinished: " + gameFinished);
        Debug.Log("currentLevel: " + currentLevel);
        Debug.Log("totalLevels: " + totalLevels);

        // Ignored unless the escape phase is on, so touching the exit during the waves does
        // nothing.
        if (!escapePhaseActive || gameFinished)
        {
            Debug.LogWarning("PlayerEscaped abgebrochen, weil escapePhaseActive false ist oder gameFinished true ist");
            return;
        }

        // Cleared first, so SpawnEndlessEnemies and EnemyDied treat the phase as over.
        escapePhaseActive = false;

        if (endlessSpawnCoroutine != null)
        {
            StopCoroutine(endlessSpawnCoroutine);
            endlessSpawnCoroutine = null;
        }

        // Example with 5 levels: escaping levels 1 to 4 loads the upgrade scene with the next
        // level set, and level 5 loads the end scene.
        if (currentLevel >= totalLevels)
        {
            gameFinished = true;

            Debug.Log("Lade End_scene");
            SceneManager.LoadScene("End_scene");
        }
        else
        {
            currentLevel++;

            GameProgress.CurrentLevel = currentLevel;
            // These values carry over through GameProgress. The next Start reads CurrentLevel and
            // clears ReturningFromUpgrade.
            GameProgress.ReturningFromUpgrade = true;
            GameProgress.UpgradeAlreadyTakenThisScene = false;

            Debug.Log("Lade Upgrade_Menu_scene");
            SceneManager.LoadScene("Upgrade_Menu_scene");
        }
    }
}
