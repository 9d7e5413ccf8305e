/*
 * Static fields hold run state that outlives scene loads: the level reached, player upgrade
 * bonuses and enemy multipliers. WaveManager writes the level and the multipliers, and
 * WeaponComponent reads the damage and fire-rate bonuses. ResetProgress puts every field back to
 * its start value.
 */
using UnityEngine;

public static class GameProgress
{
    public static int CurrentLevel = 1;
    public static int MaxLevel = 5;

    public static void ResetProgress()
    {
        CurrentLevel = 1;
        MaxLevel = 5;

        ReturningFromUpgrade = false;

        BonusPlayerHealth = 0;
        BonusPlayerDamage = 0;
        BonusPlayerMoveSpeed = 0;
        BonusPlayerFireRate = 0;

        EnemyHealthMultiplier = 1f;
        EnemyDamageMultiplier = 1f;
        EnemySpeedMultiplier = 1f;

        UpgradeAlreadyTakenThisScene = false;
    }

    /// <summary>
    /// Set by WaveManager before it loads the upgrade scene, and cleared again in the next
    /// WaveManager Start.
    /// </summary>
    public static bool ReturningFromUpgrade = false;

    public static float BonusPlayerHealth = 0f;
    public static float BonusPlayerDamage = 0f;
    public static float BonusPlayerMoveSpeed = 0f;
    public static float BonusPlayerFireRate = 0f; // Wird abgezogen von der fireRate!

    // Saved schwieriger máchen
    public static float EnemyHealthMultiplier = 1f;
    public static float EnemyDamageMultiplier = 1f;
    public static float EnemySpeedMultiplier = 1f;

    public static bool UpgradeAlreadyTakenThisScene = false;
}
