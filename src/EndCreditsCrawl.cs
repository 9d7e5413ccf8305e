/*
 * Scrolls a credits text upward each frame and shows a return button shortly before the text
 * reaches its end height. Update stops moving the text once it reaches that height. The button's
 * BackToMenu handler clears the saved run state and loads the menu scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class EndCreditsCrawl : MonoBehaviour
{
    [Header("References")]
    public RectTransform crawlText;
    public GameObject backToMenuButton;

    [Header("Scroll Settings")]
    public float scrollSpeed = 30f;
    [Tooltip("Wann der Text komplett fertig ist")]
    public float endYPosition = 2200f;
    [Tooltip("Wie viel früher der Button erscheinen soll")]
    public float buttonOffset = 400f;

    [Header("Scene")]
    public string menuSceneName = "UI";

    /// <summary>
    /// Once set, Update leaves the text where it is for good.
    /// </summary>
    bool finished = false;
    bool buttonShown = false;

    void Start()
    {
        //Nach Game Pausiert im end_scene laufen lassen
        Time.timeScale = 1f;

        if (backToMenuButton != null)
        {
            backToMenuButton.SetActive(false);
        }
    }

    void Update()
    {
        if (crawlText == null || finished)
        {
            return;
        }

        // Text nach oben scrollen
        crawlText.anchoredPosition += Vector2.up * scrollSpeed * Time.deltaTime;

        // Example with the defaults, starting from y 0: the button appears at y 1800 (2200 minus
        // 400) after 60 seconds at 30 units per second, and scrolling stops at y 2200 after about
        // 73 seconds.
        float currentY = crawlText.anchoredPosition.y;

        // Button früher anzeigen
        if (!buttonShown && currentY >= endYPosition - buttonOffset)
        {
            // Set even when no button is assigned, so this branch runs only once.
            buttonShown = true;

            if (backToMenuButton != null)
            {
                backToMenuButton.SetActive(true);
            }
        }

        // Text ist wirklich fertig
        if (currentY >= endYPosition)
        {
            finished = true;
        }
    }

    /// <summary>
    /// Resets GameProgress before loading, so the next run starts at level 1 with no bonuses and
    /// base enemy multipliers.
    /// </summary>
    public void BackToMenu()
    {
        GameProgress.ResetProgress();
        SceneManager.LoadScene(menuSceneName);
    }


}
