/*
 * Keeps a health value clamped between zero and maxHealth and calls registered callbacks when it
 * changes. damage and heal turn negative amounts into zero, apply the change through
 * setCurrentHealth, and then call their listeners. The died listeners are called once, on the
 * first damage call that leaves health at zero. Start sets health to maxHealth, so whatever health
 * was stored before Start runs is replaced.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Health stays within 0..maxHealth. Damage and heal listeners fire on every call, died listeners
/// only once. EnemyBase takes damage over and keeps its own health.
/// </summary>
public class HealthComponent : MonoBehaviour
{
    public float maxHealth;

    private float currentHealth;
    private bool dead;

    private List<Action<float, bool>> damageListeners = new List<Action<float, bool>>();
    private List<Action> healListeners = new List<Action>();
    private List<Action> diedListeners = new List<Action>();

    public void Start()
    {
        setCurrentHealth(maxHealth);
    }

    /// <summary>
    /// The parameter hides the field, which is why the last line needs this. Example with maxHealth
    /// 100: 130 is stored as 100, and -5 is stored as 0.
    /// </summary>
    public void setCurrentHealth(float currentHealth)
    {
        if (currentHealth < 0)
        {
            currentHealth = 0;
        }

        if (currentHealth > maxHealth)
        {
            currentHealth = maxHealth;
        }

        this.currentHealth = currentHealth;
    }

    /// <summary>
    /// Listeners get the clamped amount asked for, not the health actually lost. At 10 health,
    /// damage(25, false) reports 25 while health drops only by 10, to 0.
    /// </summary>
    public virtual void damage(float amount, bool isCritical)
    {
        if (amount < 0)
        {
            amount = 0;
        }

        float newHealth = currentHealth - amount;
        setCurrentHealth(newHealth);

        fireDamageListeners(amount, isCritical);

        // Only this flag stops the died listeners from firing again on later hits at zero health.
        // heal never clears it, so isDead stays true after healing.
        if (currentHealth == 0 && !dead)
        {
            dead = true;

            fireDiedListeners();
        }
    }

    /// <summary>
    /// Heal listeners fire even when nothing changes, for example with amount 0 or when health is
    /// already at maxHealth.
    /// </summary>
    public void heal(float amount)
    {
        if (amount < 0)
        {
            amount = 0;
        }

        float newHealth = currentHealth + amount;
        setCurrentHealth(newHealth);

        fireHealListeners();
    }

    public bool isDead()
    {
        return dead;
    }

    /// <summary>
    /// Listeners are called in the order they were added, and the same delegate can be added more
    /// than once.
    /// </summary>
    protected void fireDamageListeners(float damage, bool isCritical)
    {
        foreach (Action<float, bool> action in damageListeners)
        {
            action.Invoke(damage, isCritical);
        }
    }

    protected void fireHealListeners()
    {
        foreach (Action action in healListeners)
        {
            action.Invoke();
        }
    }

    protected void fireDiedListeners()
    {
        foreach (Action action in diedListeners)
        {
            action.Invoke();
        }
    }

    public void addDamageListener(Action<float, bool> action)
    {
        damageListeners.Add(action);
    }

    public void addHealListener(Action action)
    {
        healListeners.Add(action);
    }

    public void addDiedListener(Action action)
    {
        diedListeners.Add(action);
    }

    public float getHealth()
    {
        return currentHealth;
    }
}
