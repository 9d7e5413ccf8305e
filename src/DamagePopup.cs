/*
 * Shows a floating damage number that rises and turns to face the main camera, and is destroyed
 * lifeTime seconds after Setup.
 */
using UnityEngine;
using TMPro;

public class DamagePopup : MonoBehaviour
{
    public TextMeshProUGUI damageText;
    public float moveSpeed = 1.5f;
    public float lifeTime = 1f;
    public float damageTextSize = 1f;
    public float critDamageTextSize = 2f;
    private Camera mainCam;

    public void Setup(float damage, bool isCrit)
    {
        if (damageText == null)
            return;

        mainCam = Camera.main;

        // The cast drops the fraction, so 12.9 shows as 12.
        damageText.text = ((int)damage).ToString();

        if (isCrit)
        {
            damageText.color = new Color(0.5f, 0f, 0f);
            damageText.fontSize = critDamageTextSize;
            damageText.fontStyle = FontStyles.Bold;
        }
        else
        {
            damageText.color = Color.white;
            damageText.fontSize = damageTextSize;
            damageText.fontStyle = FontStyles.Normal;
        }

        Destroy(gameObject, lifeTime);
    }

    void Update()
    {
        transform.position += Vector3.up * moveSpeed * Time.deltaTime;

        // mainCam is set only in Setup, so until then the popup rises without turning.
        if (mainCam != null)
        {
            transform.forward = mainCam.transform.forward;
        }
    }
}
