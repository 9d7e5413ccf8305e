/*
 * Moves a projectile at a fixed velocity for up to five seconds and damages only the player. Any
 * other collision destroys it without dealing damage.
 */
using UnityEngine;

public class TankProjectile : MonoBehaviour
{
    private int damage;
    private float speed;
    private GameObject owner;
    private Player player;
    private Rigidbody rb;

    public void Start()
    {
        // The player is looked up once here, and OnCollisionEnter compares each hit against this
        // player's root.
        player = Object.FindAnyObjectByType<Player>();

    }

    public void Initialize(GameObject shooter, Vector3 direction, float projectileSpeed, int projectileDamage)
    {
        owner = shooter;
        speed = projectileSpeed;
        damage = projectileDamage;
        rb = GetComponent<Rigidbody>();

        rb.linearVelocity = direction.normalized * speed;

        Destroy(gameObject, 5f);
    }

    void OnCollisionEnter(Collision collision)
    {
        GameObject hit = collision.gameObject;

        // Anything other than the player or one of its children destroys the projectile without
        // dealing damage.
        if(hit.transform.root != player.transform.root)
        {
            Destroy(gameObject);
            return;
        }

        // A hit on the shooter's own hierarchy is ignored, and the projectile flies on.
        if (owner != null && hit.transform.root == owner.transform.root)
            return;

        HealthComponent health = hit.GetComponentInParent<HealthComponent>();
        if (health != null)
        {
            // The HealthComponent is searched from the hit object upward, so a hit on a child
            // collider still reaches it.
            health.damage(damage, false);
        }

        Destroy(gameObject);
    }
}
