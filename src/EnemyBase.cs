/*
 * Health for enemies whose maximum grows with level. Subclasses supply the base and per-level
 * values in ApplyStats. Every hit path, including HealthComponent.damage, ends in ApplyDamage,
 * which updates the child health bar, shows a popup and kills once at zero. Death notifies the
 * WaveManager and destroys the object.
 */
using UnityEngine;

public class EnemyBase : HealthComponent
{
    [Header("Wave Manager")]
    public WaveManager waveManager;
    protected int CurrentHealth;

    protected int baseMaxHealth;
    protected int healthPerLevel;

    [Header("Level Scaling")]
    protected int level = 1;

    [Header("Damage Popup")]
    public Transform popupSpawnPoint;

    protected virtual void Awake()
    {
        // ApplyStats must run first, because the maximum is computed from the values it sets.
        ApplyStats();
        CurrentHealth = GetMaxHealth();
    }

    public int GetMaxHealth()
    {
        // A base of 300 with 10 per level gives 300 + 2 * 10 = 320 at level 3.
        return baseMaxHealth + (level - 1) * healthPerLevel;
    }

    protected virtual void ApplyStats()
    {
    }

    public void SetLevel(int newLevel)
    {
        // Levels below 1 are raised to 1, and any level change refills health to the new maximum.
        level = Mathf.Max(1, newLevel);
        CurrentHealth = GetMaxHealth();
    }

    public void LevelUp()
    {
        SetLevel(level + 1);
    }

    public virtual void TakeDamage(int damage)
    {
        ApplyDamage(damage, false);
    }

    public virtual void TakeCriticalDamage(int damage)
    {
        ApplyDamage(damage, true);
    }

    /// <summary>
    /// A hit through HealthComponent, as from a projectile, goes to the scaled health.
    /// </summary>
    public override void damage(float amount, bool isCritical)
    {
        ApplyDamage(Mathf.RoundToInt(amount), isCritical);
    }

    protected void ApplyDamage(int damage, bool isCrit)
    {
        bool wasAlive = CurrentHealth > 0;
        CurrentHealth -= damage;
        // Health never goes below zero, so the bar and the alive check see 0 rather than a
        // negative value.
        CurrentHealth = Mathf.Max(CurrentHealth, 0);

        EnemyHealthBar healthBar = GetComponentInChildren<EnemyHealthBar>();
        if (healthBar != null)
            healthBar.UpdateHealthBar(CurrentHealth, GetMaxHealth());

        if (DamagePopupManager.Instance != null)
        {
            Vector3 spawnPos = popupSpawnPoint != null
                ? popupSpawnPoint.position
                : transform.position + Vector3.up * 2f;

            DamagePopupManager.Instance.ShowDamage(spawnPos, damage, isCrit);
        }

        // Only the hit that takes the last health kills, so a second hit in the same frame does
        // not report the death again.
        if (wasAlive && CurrentHealth <= 0)
            Die();
    }

    protected virtual void Die()
    {
        if (waveManager != null)
        {
            waveManager.EnemyDied();
        }
        else
        {
            Debug.LogWarning("WaveManager ist auf diesem Gegner nicht gesetzt");
        }

        Destroy(this.gameObject);
    }

    public void ApplyDifficulty(float hpMulti, float dmgMulti, float speedMulti)
    {
        // Both values are scaled and rounded, then health is refilled. With hpMulti 1.5, a base of
        // 300 becomes 450 and 10 per level becomes 15.
        baseMaxHealth = Mathf.RoundToInt(baseMaxHealth * hpMulti);
        healthPerLevel = Mathf.RoundToInt(healthPerLevel * hpMulti);
        CurrentHealth = GetMaxHealth();

        var agent = GetComponent<UnityEngine.AI.NavMeshAgent>();
        if (agent != null)
        {
            agent.speed *= speedMulti;
        }

        Debug.Log(gameObject.name + " scaled HP: " + CurrentHealth);
    }
}
