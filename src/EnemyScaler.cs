/*
 * Passes the three difficulty multipliers on to an EnemyBase on the same object, and does nothing
 * when there is none.
 */
using UnityEngine;

public class EnemyScaler : MonoBehaviour
{
    public void ApplyScaling(float healthMultiplier, float damageMultiplier, float speedMultiplier)
    {
        EnemyBase enemyBase = GetComponent<EnemyBase>();

        if (enemyBase != null)
        {
            enemyBase.ApplyDifficulty(healthMultiplier, damageMultiplier, speedMultiplier);
        }
    }
}
