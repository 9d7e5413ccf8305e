/*
 * Runs the in-game UI. It hides all panels at start, redraws the player health bar every frame,
 * toggles pause with Escape, and shows the upgrade, win and game-over panels. Pausing, the upgrade
 * panel, winning and losing set the time scale to 0. Resuming, hiding upgrades and every scene
 * change set it back to 1, and restarting or leaving for the menu also clear GameProgress.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class UIManager_Spiel : MonoBehaviour
{
    [Header("Panels")]
    public GameObject winPanel;
    public GameObject endPanel;
    public GameObject upgradePanel;
    public GameObject pausePanel;

    [Header("Texts")]
    public TextMeshProUGUI waveText;
    public TextMeshProUGUI infoText;
    public TextMeshProUGUI enemyCountText;

    [Header("Player Health Bar")]
    public Image playerHealthFillImage;

    [Header("References")]
    public HealthComponent playerHealth;

    private bool isPaused = false;
    /// <summary>
    /// ShowWin and ShowGameOver set this flag, and while it is true Escape does nothing. It is
    /// cleared only just before a scene load.
    /// </summary>
    private bool isGameOver = false;

    public void Start()
    {
        if (winPanel != null) winPanel.SetActive(false);
        if (endPanel != null) endPanel.SetActive(false);
        if (upgradePanel != null) upgradePanel.SetActive(false);
        if (pausePanel != null) pausePanel.SetActive(false);

        if (playerHealth != null)
            UpdatePlayerHealthBar(playerHealth.getHealth(), playerHealth.maxHealth);
    }

    public void Update()
    {
        if (playerHealth != null)
        {
            UpdatePlayerHealthBar(playerHealth.getHealth(), playerHealth.maxHealth);
        }
        if (Input.GetKeyDown(KeyCode.Escape) && !isGameOver)
        {
            // Escape is ignored while the upgrade panel is open, so pause cannot be toggled over
            // the upgrade screen, which holds its own time stop.
            if (upgradePanel != null && upgradePanel.activeSelf)
            {
                return;
            }

            if (isPaused)
            {

                ResumeGame();
            }
            else
            {

                PauseGame();
            }
        }
    }

    // Wave Update
    public void UpdateWaveText(int currentWave)
    {
        if (waveText != null)
            waveText.text = currentWave.ToString();
    }

    public void UpdateEnemyCountText(int enemyCount)
    {
        if (enemyCountText != null)
            enemyCountText.text = "Enemies: " + enemyCount;
    }

    public void UpdatePlayerHealthBar(float currentHealth, float maxHealth)
    {
        // Without a positive maximum the bar is left unchanged, which also avoids dividing by
        // zero.
        if (playerHealthFillImage != null && maxHealth > 0)
        {
            float healthPercentage = currentHealth / maxHealth;

            healthPercentage = Mathf.Clamp01(healthPercentage);

            playerHealthFillImage.fillAmount = healthPercentage;

            Color highHealthColor = Color.green;
            Color lowHealthColor = new Color(0.8f, 0f, 0f);

            // The color runs from dark red at 0 to green at 1, so half health gives (0.4, 0.5, 0).
            playerHealthFillImage.color = Color.Lerp(lowHealthColor, highHealthColor, healthPercentage);
        }
    }

    // Info Text anzeigen
    public void ShowInfo(string message)
    {
        if (infoText != null)
        {
            infoText.text = message;

            // Cancelling first restarts the timer, so each new message stays the full 2.5 seconds.
            // Invoke counts scaled time, so the text is not cleared while the game is paused.
            CancelInvoke("ClearInfo");
            Invoke("ClearInfo", 2.5f);
        }
    }

    void ClearInfo()
    {
        if (infoText != null)
            infoText.text = "";
    }

    // Upgrade Panel
    public void ShowUpgradePanel()
    {
        if (upgradePanel != null)
        {
            upgradePanel.SetActive(true);
            Time.timeScale = 0f;
        }
    }

    public void HideUpgradePanel()
    {
        if (upgradePanel != null)
        {
            upgradePanel.SetActive(false);
            Time.timeScale = 1f;
        }
    }

    // ---------------- BUTTONS ----------------

    public void PauseGame()
    {
        if (pausePanel != null)
        {
            pausePanel.SetActive(true);
        }

        isPaused = true;
        Time.timeScale = 0f;
    }


    public void ResumeGame()
    {
        if (pausePanel != null) pausePanel.SetActive(false);
        isPaused = false;
        Time.timeScale = 1f;
        // Resuming leaves the cursor visible and confined to the window.
        Cursor.lockState = CursorLockMode.Confined;
        Cursor.visible = true;
    }

    public void ShowWin()
    {
        if (winPanel != null)
            winPanel.SetActive(true);

        isPaused = false;
        isGameOver = true;
        Time.timeScale = 0f;
    }

    public void ShowGameOver()
    {
        // Game over hides the pause panel in case it was open.
        if (pausePanel != null) pausePanel.SetActive(false);
        if (endPanel != null) endPanel.SetActive(true);
        isPaused = false;
        isGameOver = true;
        Time.timeScale = 0f;
    }

    public void RestartGame()
    {
        isPaused = false;
        isGameOver = false;
        Time.timeScale = 1f;
        GameProgress.ResetProgress();
        SceneManager.LoadScene("Main_Scene");
    }

    public void LoadMenu()
    {
        isPaused = false;
        isGameOver = false;
        Time.timeScale = 1f;
        GameProgress.ResetProgress();
        SceneManager.LoadScene("Main_Menu_Scene");
    }

    public void QuitGame()
    {
        Time.timeScale = 1f;
        Application.Quit();
        Debug.Log("Spiel beendet");
    }
}
