/*
 * Drives the start menu. Each open button hides the menu and shows one panel, BackToMenu shows the
 * menu and hides all three panels, and the start and quit buttons first reset the time scale.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class GameUIManager : MonoBehaviour
{
    public GameObject startMenu;
    public GameObject aboutPanel;
    public GameObject gameInfoPanel;
    public GameObject upgradesPanel;

    // ---------------- BUTTONS ----------------

    public void StartGame()
    {
        // The in-game pause, upgrade and end screens set the time scale to 0, so it is restored
        // here, and progress is cleared before the main scene loads.
        Time.timeScale = 1f;
        GameProgress.ResetProgress();
        SceneManager.LoadScene("Main_Scene");
    }

    public void OpenAbout()
    {
        startMenu.SetActive(false);
        aboutPanel.SetActive(true);
    }

    public void OpenGameInfo()
    {
        startMenu.SetActive(false);
        gameInfoPanel.SetActive(true);
    }

    public void OpenUpgrades()
    {
        startMenu.SetActive(false);
        upgradesPanel.SetActive(true);
    }

    public void BackToMenu()
    {
        startMenu.SetActive(true);
        aboutPanel.SetActive(false);
        gameInfoPanel.SetActive(false);
        upgradesPanel.SetActive(false);
    }

    public void QuitGame()
    {
        Time.timeScale = 1f;
        Application.Quit();
        Debug.Log("Spiel beendet");
    }
}
