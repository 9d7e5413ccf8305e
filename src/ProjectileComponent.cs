/*
 * Moves a projectile forward each frame and destroys it once the distance it has travelled passes
 * its range. On a collision it damages the HealthComponent on the hit object, or failing that on
 * one of its parents. The firing weapon sets the damage and calls Initialize right after spawning,
 * passing the range, the critical flag and the owner name used to ignore hits on the shooter.
 */
using System;
using UnityEngine;

public class ProjectileComponent : MonoBehaviour
{
    public float speed = 20;
    public float range = 20;
    public float damage = 10;
    public float scale = 1;
    private bool isCritical = false;
    private float distanceTravelled = 0;
    private String from;

    public void Start(){
        this.gameObject.transform.localScale *= scale;
    }
    
    public void Initialize(float range, bool isCritical, String from){
        this.range = range;
        this.isCritical = isCritical;
        this.from = from;
    }

    public void Update(){

        float speedPerFrame = speed * Time.deltaTime;
        this.gameObject.transform.position += this.gameObject.transform.forward * speedPerFrame;
        distanceTravelled += speedPerFrame;
        // Example: speed 20 and range 20 give about one second of flight.
        if(distanceTravelled > range){
            Destroy(this.gameObject);
        }
    }

    public void OnCollisionEnter(Collision opponent){
        if(opponent.gameObject.name.Equals(from)){
            return;
        }

        HealthComponent health = opponent.gameObject.GetComponent<HealthComponent>();
        if(health == null)
    {
        health = opponent.gameObject.GetComponentInParent<HealthComponent>();
    }
      
      

      // A hit on an object without health does not destroy the projectile.
      if (health == null)
      {
          return;
      }
      health.damage(damage, isCritical);

        Destroy(this.gameObject);
    }
}
