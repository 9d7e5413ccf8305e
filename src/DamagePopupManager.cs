/*
 * Gives enemies one shared entry point that spawns a damage number from a prefab and sets it up as
 * a normal or critical hit.
 */
using UnityEngine;

public class DamagePopupManager : MonoBehaviour
{
    public static DamagePopupManager Instance;

    public GameObject damagePopupPrefab;

    void Awake()
    {
        // Each Awake overwrites the static reference, so with several managers the last one to
        // wake serves every call.
        Instance = this;
    }

    public void ShowDamage(Vector3 worldPosition, float damage, bool isCrit)
    {
        if (damagePopupPrefab == null)
        {
            Debug.LogError("damagePopupPrefab ist NULL!");
            return;
        }

        GameObject popup = Instantiate(damagePopupPrefab, worldPosition, Quaternion.identity);
        DamagePopup popupScript = popup.GetComponent<DamagePopup>();

        if (popupScript != null)
        {
            popupScript.Setup(damage, isCrit);
        }
        else
        {
            Debug.LogError("DamagePopup Script fehlt auf dem Prefab!");
        }
    }
}
