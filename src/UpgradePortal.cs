/*
 * Tracks whether the player's root object is touching the portal, through either trigger or
 * collision callbacks. Pressing E while it is inside sets GameProgress.ReturningFromUpgrade and
 * loads targetScene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class UpgradePortal : MonoBehaviour
{
    [SerializeField] string targetScene = "Main_Scene";

    /// <summary>
    /// Trigger and collision events share this one flag, so an exit reported by either kind clears
    /// it.
    /// </summary>
    bool playerInside = false;

    void OnTriggerEnter(Collider other)
    {
        if (other.transform.root.CompareTag("Player"))
        {
            playerInside = true;
            Debug.Log("UpgradePortal: Player enter");
        }
    }

    void OnTriggerExit(Collider other)
    {
        if (other.transform.root.CompareTag("Player"))
        {
            playerInside = false;
            Debug.Log("UpgradePortal: Player exit");
        }
    }

    void OnCollisionEnter(Collision collision)
    {
        if (collision.transform.root.CompareTag("Player"))
        {
            playerInside = true;
            Debug.Log("UpgradePortal: Player enter");
        }
    }

    void OnCollisionExit(Collision collision)
    {
        if (collision.transform.root.CompareTag("Player"))
        {
            playerInside = false;
            Debug.Log("UpgradePortal: Player exit");
        }
    }

    void Update()
    {
        if (playerInside)
        {
            // This logs on every frame the player stays inside.
            Debug.Log("UpgradePortal: Player is inside portal");
        }

        if (playerInside && Input.GetKeyDown(KeyCode.E))
        {
            // The flag is set before loading, so code in the loaded scene can read it.
            GameProgress.ReturningFromUpgrade = true;
            SceneManager.LoadScene(targetScene);
        }
    }
}
