/*
 * Gives the tank its health values, which EnemyBase reads in Awake: 300 at level 1 plus 10 for
 * each further level.
 */
using UnityEngine;

public class TankHealth : EnemyBase
{
    [Header("Tank Stats")]
    [SerializeField] private int tankBaseHealth = 300;
    [SerializeField] private int tankHealthPerLevel = 10;

    protected override void ApplyStats()
    {
        baseMaxHealth = tankBaseHealth;
        healthPerLevel = tankHealthPerLevel;

    }


}
