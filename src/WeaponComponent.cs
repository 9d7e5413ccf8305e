/*
 * Fires projectile prefabs from a fire point, at most one shot per fire-rate interval. Awake finds
 * the owner. A Player among the parents marks this as the player's weapon, which gets the
 * GameProgress damage and fire-rate bonuses. Otherwise the nearest HealthComponent parent, or else
 * the root object, is the owner. Each shot rolls for a critical hit, passes damage, range and the
 * owner name to the projectile, and can play a random gunshot clip.
 */
using UnityEngine;
using System;


public class WeaponComponent : MonoBehaviour
{
    [Header("Weapon Stats")]
    public float fireRate = 0.3f;
    public float range = 20f;
    public float damage = 10f;
    /// <summary>
    /// A percent from 0 to 100, compared against a whole number drawn from 0 to 99.
    /// </summary>
    public float critChance = 10f;
    public float critMultiplier = 2f;

    System.Random random = new System.Random();

    // Sounds
    public AudioSource shootSound;
    public AudioClip[] gunshotClips;

    private float nextFireTime;
    private GameObject ownerObject;
    private bool isPlayerWeapon;
    public Transform firePoint; // Punkt wo die Projektile entstehen
    public GameObject projectile; // Prefab

    void Awake(){
        Player player = GetComponentInParent<Player>();

        if(player != null){
            isPlayerWeapon = true; //Erkenne wer den SFX verwenden kann
            ownerObject = player.gameObject;
        }else{
            HealthComponent ownerHealth = GetComponentInParent<HealthComponent>();

            if(ownerHealth != null){
                ownerObject = ownerHealth.gameObject;
            }else{
                ownerObject = transform.root.gameObject;
            }
        }

        Debug.Log("Weapon Owner: " + ownerObject.name + " | isPlayerWeapon: " + isPlayerWeapon);
    }

    public void shoot(){
        if(projectile == null || firePoint == null || ownerObject == null){
            return;
        }

        float currentDamage = damage;
        float currentFireRate = fireRate;

        if(isPlayerWeapon){
            currentDamage = damage + GameProgress.BonusPlayerDamage;
            // Example: fireRate 0.3 with a bonus of 0.1 gives 0.2 seconds between shots. The floor
            // keeps the gap at 0.05 or more.
            currentFireRate = Mathf.Max(0.05f, fireRate - GameProgress.BonusPlayerFireRate);
        }

        // A call during the cooldown spawns nothing and leaves nextFireTime unchanged.
        if(Time.time < nextFireTime){
            return;
        }

        // Spawned two units ahead of the fire point along its forward axis.
        GameObject newProjectile = Instantiate(projectile, firePoint.position + firePoint.forward * 2, firePoint.rotation);

        ProjectileComponent projectileComp = newProjectile.GetComponent<ProjectileComponent>();

       if (projectileComp != null)
       {
           // Example: critChance 10 makes draws 0 to 9 critical, so damage 10 becomes 20 with a
           // multiplier of 2.
           bool isCritical = random.Next(0, 100) < critChance;

           if (isCritical == true)
           {
               currentDamage *= critMultiplier;
           }

           projectileComp.damage = currentDamage;
           projectileComp.range = range;
           projectileComp.Initialize(range, isCritical, ownerObject.name);

           Debug.Log(
               "SHOT -> BaseDamage: " + damage +
               " | BonusDamage: " + GameProgress.BonusPlayerDamage +
               " | FinalDamage: " + currentDamage
           );
       }

       //Sound abspielen 
       if(shootSound != null && gunshotClips != null && gunshotClips.Length > 0)
       {
           int randomIndex = UnityEngine.Random.Range(0, gunshotClips.Length);
           shootSound.PlayOneShot(gunshotClips[randomIndex]);
       }

        // Set after every fired shot, including a shot whose prefab has no ProjectileComponent.
        nextFireTime = Time.time + currentFireRate;
    }
}
