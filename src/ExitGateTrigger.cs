/*
 * When a collider whose root object is tagged Player enters this trigger, it tells the scene's
 * WaveManager that the player has escaped. Any other entry or collision is only logged.
 */
using UnityEngine;

public class ExitGateTrigger : MonoBehaviour
{
    private WaveManager waveManager;

    void Awake()
    {
        waveManager = FindFirstObjectByType<WaveManager>();

        if (waveManager == null)
        {
            Debug.LogError("Kein WaveManager in der Szene gefunden");
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        Debug.Log("Exit Trigger berührt von: " + other.name);

        // Checks the root's tag, so any child collider of the player object still counts.
        if (!other.transform.root.CompareTag("Player"))
        {
            Debug.Log("Root hat nicht den Tag Player");
            return;
        }

        Debug.Log("Player hat das Exit-Tor betreten");

        if (waveManager != null)
        {
            waveManager.PlayerEscaped();
        }
    }

    private void OnCollisionEnter(Collision collision)
    {
        Debug.Log("Collided with: " + collision.gameObject.name);
    }
}
