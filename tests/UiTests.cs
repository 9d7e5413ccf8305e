/*
 * Tests the game's screens: HUD text and health bar, pause, win and end panels with their buttons,
 * the menu panels and skybox dropdown, end credits, damage popups and the Readme asset. Buttons
 * are pressed with 'click' commands and the dropdown with 'select'.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class UiTests
{
    /// <summary>
    /// Uses activeSelf, so a panel counts as shown even under an inactive parent.
    /// </summary>
    static bool Shown(string name) => Game.Named(name).activeSelf;

    [Fact]
    public void HudShowsHealthWaveAndInfoAndTheButtonsPauseRestartLeaveAndQuit()
    {
        Game.Load("Main_Scene");
        Game.Play("1");
        Assert.Equal("1", Game.Text("WaveText"));
        Assert.Equal("Level 1", Game.Text("InfoText"));
        Assert.Equal("Enemies: 0", Game.Text("EnemyCountText"));
        Assert.False(Shown("PausePanel") || Shown("WinPanel") || Shown("EndPanel") || Shown("UpgradePanel"));
        // Half health gives a half-filled bar tinted 0.4 red and 0.5 green. The level info clears
        // within the next 125 frames.
        Game.Player.GetComponent<HealthComponent>().damage(50f, false);
        Game.Play("1");
        Image fill = Game.Named("HealthFill").GetComponent<Image>();
        Assert.Equal(0.5f, fill.fillAmount);
        Assert.Equal(0.4f, fill.color.r, 4);
        Assert.Equal(0.5f, fill.color.g, 4);
        Game.Play("125");
        Assert.Equal("", Game.Text("InfoText"));

        // Escape toggles pause, setting time scale to 0 and then back to 1. A frame without Escape
        // separates the two presses.
        Game.Play("1 Escape");
        Assert.True(Shown("PausePanel"));
        Assert.Equal(0f, Time.timeScale);
        Game.Play("1");
        Game.Play("1 Escape");
        Assert.False(Shown("PausePanel"));
        Assert.Equal(1f, Time.timeScale);

        // RestartGame from the win panel reloads Main_Scene at level 1 with time at 1 and panels
        // hidden. QuitGame sets quitRequested and LoadMenu opens the menu.
        Game.Find<UIManager_Spiel>().ShowWin();
        Assert.True(Shown("WinPanel"));
        GameProgress.CurrentLevel = 2;
        Game.Play("click RestartGame");
        Assert.Equal("Main_Scene", Game.Scene);
        Assert.Equal(1, GameProgress.CurrentLevel);
        Assert.Equal(1f, Time.timeScale);
        Assert.False(Shown("WinPanel") || Shown("EndPanel"));
        Assert.Equal("Level 1", Game.Text("InfoText"));
        Game.Play("click QuitGame");
        Assert.True(Application.quitRequested);
        Game.Play("click LoadMenu");
        Assert.Equal("Main_Menu_Scene", Game.Scene);
    }

    [Fact]
    public void EscapeIsIgnoredUnderTheUpgradePanelAndAfterTheEndAndANewInfoRestartsTheTimer()
    {
        Game.LoadQuiet();
        Game.Play("1");
        UIManager_Spiel ui = Game.Find<UIManager_Spiel>();
        // A second message restarts the timeout: it is still shown 100 frames later and cleared
        // within 30 more.
        ui.ShowInfo("first");
        Game.Play("100");
        ui.ShowInfo("second");
        Game.Play("100");
        Assert.Equal("second", Game.Text("InfoText"));
        Game.Play("30");
        Assert.Equal("", Game.Text("InfoText"));

        // Escape is ignored under the upgrade panel and after game over, and hiding the upgrade
        // panel leaves time at 1.
        ui.ShowUpgradePanel();
        Game.Play("1 Escape");
        Assert.False(Shown("PausePanel"));
        ui.HideUpgradePanel();
        Assert.Equal(1f, Time.timeScale);
        ui.ShowGameOver();
        Game.Play("1");
        Game.Play("1 Escape");
        Assert.False(Shown("PausePanel"));
        Assert.True(Shown("EndPanel"));
    }

    [Fact]
    public void MenuOpensEachPanelAndBackStartsAFreshGameAndQuits()
    {
        Game.Load("Main_Menu_Scene");
        Game.Play("1");
        // Each button replaces the start menu with its panel, and BackToMenu brings the menu back.
        foreach ((string button, string panel) in new[] { ("OpenAbout", "AboutPanel"), ("OpenGameInfo", "GameInfoPanel"), ("OpenUpgrades", "UpgradesPanel") })
        {
            Game.Play("click " + button);
            Assert.True(Shown(panel) && !Shown("StartMenu"));
            Game.Play("click BackToMenu");
            Assert.True(!Shown(panel) && Shown("StartMenu"));
        }
        // StartGame resets the level to 1 and bonus damage to 0 before Main_Scene loads.
        GameProgress.CurrentLevel = 3;
        GameProgress.BonusPlayerDamage = 5f;
        Time.timeScale = 0f;
        Game.Play("click StartGame");
        Assert.Equal("Main_Scene", Game.Scene);
        Assert.Equal(1, Game.Find<WaveManager>().CurrentLevel);
        Assert.Equal(0f, GameProgress.BonusPlayerDamage);

        Game.Load("Main_Menu_Scene");
        Game.Play("click QuitGame");
        Assert.True(Application.quitRequested);
    }

    [Fact]
    public void DropdownChoiceBecomesTheSkybox()
    {
        Game.Load("Main_Menu_Scene");
        Game.Play("1");
        // Option 1 gives Night and 0 gives Day. An index past the options returns a '? ' message
        // and keeps the skybox.
        Game.Play("select 1");
        Assert.Equal("Night", RenderSettings.skybox.name);
        Game.Play("select 0");
        Assert.Equal("Day", RenderSettings.skybox.name);
        Assert.StartsWith("? ", Program.Run(new[] { "select", "7" }));
        Assert.Equal("Day", RenderSettings.skybox.name);
    }

    [Fact]
    public void CreditsScrollShowTheButtonEarlyStopAtTheEndAndGoBackToAFreshMenu()
    {
        Game.Load("End_scene");
        // The crawl still advances with time scale 0. By 700 frames it is near 418 with the button
        // hidden, the button appears by 800, and the text stops near 600.
        Time.timeScale = 0f;
        EndCreditsCrawl credits = Game.Find<EndCreditsCrawl>();
        Game.Play("700");
        Assert.InRange(credits.crawlText.anchoredPosition.y, 415f, 421f);
        Assert.False(credits.backToMenuButton.activeSelf);
        Game.Play("100");
        Assert.True(credits.backToMenuButton.activeSelf);
        Game.Play("300");
        Assert.InRange(credits.crawlText.anchoredPosition.y, 600f, 601f);

        GameProgress.CurrentLevel = 2;
        // Going back to the menu also resets the level to 1.
        Game.Play("click BackToMenu");
        Assert.Equal("Main_Menu_Scene", Game.Scene);
        Assert.Equal(1, GameProgress.CurrentLevel);
    }

    [Fact]
    public void PopupShowsTheWholeDamageRisesFacesTheCameraAndGoes()
    {
        Game.LoadQuiet();
        Game.Play("1");
        // 12.9 shows as '12', so the amount is truncated. After 25 frames the popup has risen to
        // 2.75 and faces along the camera; 26 frames later it is destroyed.
        DamagePopupManager.Instance.ShowDamage(new Vector3(1f, 2f, 3f), 12.9f, false);
        DamagePopup popup = Game.Find<DamagePopup>();
        Assert.Equal("12", popup.damageText.text);
        Assert.Equal(FontStyles.Normal, popup.damageText.fontStyle);
        Assert.Equal(popup.damageTextSize, popup.damageText.fontSize);
        Game.Play("25");
        Assert.Equal(2.75f, popup.transform.position.y, 3);
        Assert.True(Vector3.Angle(popup.transform.forward, Camera.main.transform.forward) < 0.1f);
        Game.Play("26");
        Assert.True(popup == null);

        // A critical hit is bold, size 2 and 0.5 red.
        DamagePopupManager.Instance.ShowDamage(Vector3.zero, 40f, true);
        TextMeshProUGUI crit = Game.Find<DamagePopup>().damageText;
        Assert.Equal(FontStyles.Bold, crit.fontStyle);
        Assert.Equal(2f, crit.fontSize);
        Assert.Equal(0.5f, crit.color.r);
    }

    [Fact]
    public void ReadmeIsADataAssetTheEngineCanSerialize()
    {
        // Readme must be a ScriptableObject and Section must carry Serializable so the engine can
        // store them.
        Assert.True(typeof(ScriptableObject).IsAssignableFrom(typeof(Readme)));
        Assert.True(typeof(Readme.Section).IsDefined(typeof(SerializableAttribute), false));
        Readme readme = new Readme { title = "Game", sections = new[] { new Readme.Section { heading = "Play", url = "file:///" } } };
        Assert.Equal("Play", readme.sections[0].heading);
    }

    [Fact]
    public void ReadmeSampleGoesFromTheMenuIntoAWaveAndAHit()
    {
        Game.Load("Main_Menu_Scene");
        // Starts a game from the menu, waits for the wave, walks with S, then aims and fires. The
        // status must report Main_Scene, a tank at (-15,-15) with a bar value starting '0.', and a
        // popups line.
        foreach (string command in new[] { "click StartGame", "150", "20 S", "60 Mouse1 Mouse0 aim=-3.2,-6.2" }) Game.Play(command);
        string status = Program.Status();
        Assert.StartsWith("scene=Main_Scene", status);
        Assert.Contains("enemy Tank(Clone) at (-15.0,-15.0) bar=0.", status);
        Assert.Contains("popups: ", status);
    }
}
