/*
 * Sets a fill image to the share of health left, so 50 of 200 gives 0.25.
 */
using UnityEngine;
using UnityEngine.UI;

public class EnemyHealthBar : MonoBehaviour
{
    public Image healthFillImage;

    public void UpdateHealthBar(int currentHealth, int maxHealth)
    {
        if (healthFillImage != null)
        {
            healthFillImage.fillAmount = (float)currentHealth / maxHealth;
        }
    }
}
