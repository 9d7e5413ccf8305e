/*
 * Shows a rotating pickup that, while the player's root object is inside its trigger and the
 * interact key is pressed, adds its extra values to the GameProgress bonuses. Health and speed
 * bonuses are also applied at once to the current Player, and then the pickup destroys itself.
 * GameProgress.UpgradeAlreadyTakenThisScene is set on pickup and checked when the player enters,
 * in Update, and in ApplyUpgrade, so no pickup applies while that flag is set.
 */
using UnityEngine;

public class UpgradePickup : MonoBehaviour
{
    [Header("Interaction")]
    public KeyCode interactKey = KeyCode.E;

    [Header("Upgrade Values")]
    public float extraHealth = 0f;
    public float extraDamage = 0f;
    public float extraSpeed = 0f;
    public float extraFireRate = 0f;

    private bool playerInRange = false;
    private bool pickedUp = false;
    private Player player;

    void OnTriggerEnter(Collider other)
    {
        if (pickedUp) return;
        if (GameProgress.UpgradeAlreadyTakenThisScene) return;
        if (!other.transform.root.CompareTag("Player")) return;

        playerInRange = true;
        // If the root object has no Player, only the GameProgress values change when the upgrade
        // is taken.
        player = other.transform.root.GetComponent<Player>();
        Debug.Log(gameObject.name +
            " betreten -> extraHealth: " +
            extraHealth +
            " | extraDamage: " +
            extraDamage +
            " | extraSpeed: " +
            extraSpeed +
            " | extraFireRate: " +
            extraFireRate);
    }

    void OnTriggerExit(Collider other)
    {
        if (!other.transform.root.CompareTag("Player")) return;

        playerInRange = false;
        player = null;
    }

    void Update()
    {
        // The pickup keeps spinning even after upgrades have been locked.
        gameObject.transform.Rotate(0f, 20f * Time.deltaTime, 0f);

        if (GameProgress.UpgradeAlreadyTakenThisScene) return;
        if (!playerInRange || pickedUp) return;

        if (Input.GetKeyDown(interactKey))
        {
            ApplyUpgrade();
        }
    }

    void ApplyUpgrade()
    {
        if (GameProgress.UpgradeAlreadyTakenThisScene) return;

        pickedUp = true;
        GameProgress.UpgradeAlreadyTakenThisScene = true;

        if (extraHealth != 0f)
        {
            GameProgress.BonusPlayerHealth += extraHealth;

            if (player != null)
            {
                HealthComponent playerHealth = player.GetComponent<HealthComponent>();
                if (playerHealth != null)
                {
                    // This raises the current maximum directly and refills health to it.
                    playerHealth.maxHealth += extraHealth;
                    playerHealth.setCurrentHealth(playerHealth.maxHealth);
                }
            }
        }

        if (extraDamage != 0f)
        {
            GameProgress.BonusPlayerDamage += extraDamage;
        }

        if (extraSpeed != 0f)
        {
            GameProgress.BonusPlayerMoveSpeed += extraSpeed;

            if (player != null)
            {
                // ApplySavedStats also sets max health to its base value plus BonusPlayerHealth
                // and refills health.
                player.ApplySavedStats();
            }
        }

        if (extraFireRate != 0f)
        {
            GameProgress.BonusPlayerFireRate += extraFireRate;
        }

        Debug.Log(
            "Upgrade genommen. Weitere Upgrades in dieser Szene gesperrt. -> " +
            "Health: " + GameProgress.BonusPlayerHealth +
            " | Damage: " + GameProgress.BonusPlayerDamage +
            " | Speed: " + GameProgress.BonusPlayerMoveSpeed +
            " | FireRate: " + GameProgress.BonusPlayerFireRate
        );
        Destroy(gameObject);
    }
}
