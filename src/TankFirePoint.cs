/*
 * Fires a projectile along the fire point's forward every fireRate seconds, from the first frame
 * on and without checking for a target. It hands the projectile its owner, speed and damage.
 */
using UnityEngine;

public class TankFirePoint : MonoBehaviour
{
    public GameObject projectilePrefab;

    public Transform firePoint;

    [SerializeField] private float fireRate = 0.5f;
    [SerializeField] private float projectileSpeed = 20f;
    [SerializeField] private int projectileDamage = 10;
    [SerializeField] private float spawnOffset = 0.5f;

    private float nextFireTime = 0f;

    void Update()
    {
        if (Time.time >= nextFireTime)
        {
            Shoot();
            // The next time is set even when Shoot returns early because the prefab or fire point
            // is missing.
            nextFireTime = Time.time + fireRate;
        }
    }

    void Shoot()
    {
        if (projectilePrefab == null || firePoint == null)
            return;

        Vector3 spawnPos = firePoint.position + firePoint.forward * spawnOffset;

        GameObject proj = Instantiate(projectilePrefab, spawnPos, Quaternion.LookRotation(firePoint.forward));

        TankProjectile projScript = proj.GetComponent<TankProjectile>();
        if (projScript != null)
        {
            projScript.Initialize(gameObject, firePoint.forward, projectileSpeed, projectileDamage);
        }

    }
}
