/*
 * Drives the game from text: it registers the scene builders, resets the engine and loads the main
 * menu, then reads standard input line by line. Each command is split on spaces and handed to Run.
 * Run either calls a public method on a live behaviour, picks a dropdown option, or holds a set of
 * keys and an aim point for a number of frames, advancing each frame through Step. After every
 * command that is not blank or a comment, one line is printed: Run's error text, or else the
 * Status summary of the active objects. The loop ends at the end of input or once the game has
 * asked to quit.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The start: plays the engine's host part. It builds the scenes, reads one command a line from
/// standard input, runs the frames and prints one status line after each command.
/// </summary>
public static class Program
{
    public static int Main()
    {
        // The default for new threads and the current thread both use the invariant culture, so
        // the float formats in Status write a dot as the decimal separator whatever the machine's
        // locale.
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        // Builders must be registered before the first load, since Engine.LoadScene throws for a
        // name it does not know.
        Scenes.Register();
        Engine.Reset();
        Engine.LoadScene("Main_Menu_Scene");
        // The first line shows the menu as built, before any command has run a frame.
        Console.WriteLine(Status());
        string line;
        // Stops at the end of input, or once the game has called Application.Quit during an
        // earlier command.
        while (!Application.quitRequested && (line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            // Blank lines and lines starting with # are skipped without output, so they do not
            // upset the pairing of one reply per command.
            if (line.Length == 0 || line.StartsWith("#")) continue;
            // Empty entries are dropped, so words[0] exists here: a line of only spaces was
            // already skipped after Trim.
            string error = Run(line.Split(' ', StringSplitOptions.RemoveEmptyEntries));
            Console.WriteLine(error ?? Status());
        }
        return 0;
    }

    /// <summary>
    /// "N [KEY ...] [aim=X,Z]", "click NAME" or "select N"; returns an error text or null.
    /// </summary>
    public static string Run(string[] words)
    {
        // click NAME: the target is the first live behaviour, in object creation order, whose type
        // has a public parameterless instance method of that name. method is set inside the
        // lambda, and FirstOrDefault stops at the first match, so it still holds that type's
        // method afterwards. With no name, the empty string matches nothing. Held keys from the
        // last frame command are not cleared, so they stay held during the one Step.
        if (words[0] == "click")
        {
            MethodInfo method = null;
            MonoBehaviour target = Engine.LiveBehaviours().FirstOrDefault(b =>
                (method = b.GetType().GetMethod(words.ElementAtOrDefault(1) ?? "", BindingFlags.Public | BindingFlags.Instance, Type.EmptyTypes)) != null);
            if (target == null) return "? no button " + words.ElementAtOrDefault(1);
            method.Invoke(target, null);
            Step();
            return null;
        }
        if (words[0] == "select")
        {
            // select N: takes the first active Dropdown, and N must index its options, so with two
            // options only 0 and 1 pass.
            Dropdown dropdown = UnityEngine.Object.FindAnyObjectByType<Dropdown>();
            if (dropdown == null || words.Length < 2 || !int.TryParse(words[1], out int option) ||
                option < 0 || option >= dropdown.options.Count) return "? no dropdown or option";
            dropdown.value = option;
            // The event is raised by hand with the same index, then one frame runs so the
            // handler's effects show in the status.
            dropdown.onValueChanged?.Invoke(option);
            Step();
            return null;
        }
        // Otherwise the first word is a frame count: "30 W aim=2,5" holds W for 30 frames with the
        // mouse on the ground point (2, 0, 5). A count of 0 passes and runs no frame, yet still
        // replaces the held keys.
        if (!int.TryParse(words[0], out int frames) || frames < 0) return "? unknown command " + words[0];
        Vector3? aim = null;
        HashSet<KeyCode> keys = new HashSet<KeyCode>();
        foreach (string word in words.Skip(1))
        {
            if (word.StartsWith("aim="))
            {
                string[] xz = word.Substring(4).Split(',');
                if (xz.Length != 2 || !float.TryParse(xz[0], NumberStyles.Float, CultureInfo.InvariantCulture, out float x) ||
                    !float.TryParse(xz[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float z)) return "? aim=X,Z";
                // The aim point lies on the ground plane y = 0.
                aim = new Vector3(x, 0f, z);
            }
            else if (Enum.TryParse(word, out KeyCode key) && key != KeyCode.None) keys.Add(key);
            else return "? unknown key " + word;
        }
        // Checked before any frame or input change, so a rejected aim leaves the previous keys
        // held; without a main camera the aim is ignored without an error.
        if (aim.HasValue && Camera.main != null)
        {
            Vector3 screen = Camera.main.WorldToScreenPoint(aim.Value);
            // A z at or below zero means the point is behind the camera; the other tests keep it
            // inside the pixel rectangle, edges included.
            if (screen.z <= 0f || screen.x < 0f || screen.y < 0f || screen.x > Camera.main.pixelWidth || screen.y > Camera.main.pixelHeight)
            {
                return "? the ground point " + words.First(w => w.StartsWith("aim=")).Substring(4) + " is off screen";
            }
        }
        // The held set is replaced, not merged: keys not named in this command are released, and
        // the named ones stay held after the command until the next frame command.
        Input.held.Clear();
        Input.held.UnionWith(keys);
        for (int i = 0; i < frames && !Application.quitRequested; i++)
        {
            // Recomputed every frame, since the camera may move between frames and the same ground
            // point then maps to another pixel.
            if (aim.HasValue && Camera.main != null) Input.mousePosition = Camera.main.WorldToScreenPoint(aim.Value);
            Step();
        }
        return null;
    }

    /// <summary>One frame; after a scene load one more, so that the new scene has started.</summary>
    static void Step()
    {
        // The handle is compared rather than the name, since reloading the same scene keeps its
        // name but gets a new handle.
        int scene = SceneManager.GetActiveScene().handle;
        Engine.Frame();
        if (SceneManager.GetActiveScene().handle != scene) Engine.Frame();
    }

    /// <summary>One line of what the screen shows.</summary>
    public static string Status()
    {
        // Inactive objects, prefabs and hidden panels among them, are left out of every part.
        List<GameObject> live = Engine.Objects.Where(o => o.activeInHierarchy).ToList();
        List<string> parts = new List<string> { "scene=" + SceneManager.GetActiveScene().name + " t=" + Time.time.ToString("0.00") };
        // Panels are found by name suffix only, in creation order; "-" stands for none.
        string panels = string.Join(",", live.Where(o => o.name.EndsWith("Panel") || o.name.EndsWith("Menu")).Select(o => o.name));
        parts.Add("panels: " + (panels.Length > 0 ? panels : "-"));
        // Texts under a damage popup's root are skipped here and reported as popups below.
        List<string> texts = live.Where(o => o.GetComponent<TextMeshProUGUI>() != null && o.transform.root.GetComponent<DamagePopup>() == null)
            .Select(o => o.name + "=\"" + o.GetComponent<TextMeshProUGUI>().text + "\"").ToList();
        if (texts.Count > 0) parts.Add("texts: " + string.Join(" ", texts));
        // Images under a root with a HealthComponent are skipped, since each such root gets its
        // own line below.
        List<string> fills = live.Where(o => o.GetComponent<Image>() != null && o.transform.root.GetComponent<HealthComponent>() == null)
            .Select(o => o.name + "=" + o.GetComponent<Image>().fillAmount.ToString("0.00")).ToList();
        if (fills.Count > 0) parts.Add("fills: " + string.Join(" ", fills));
        // One entry per root object with a HealthComponent. The Player tag marks the player and
        // any other is an enemy. The entry shows the fill of a health bar below it when there is
        // one, otherwise the health rounded to a whole number.
        foreach (GameObject o in live.Where(o => o.transform.parent == null && o.GetComponent<HealthComponent>() != null))
        {
            HealthComponent health = o.GetComponent<HealthComponent>();
            EnemyHealthBar bar = o.GetComponentInChildren<EnemyHealthBar>();
            string value = bar != null ? "bar=" + bar.healthFillImage.fillAmount.ToString("0.00") : "hp=" + health.getHealth().ToString("0");
            parts.Add((o.CompareTag("Player") ? "player" : "enemy " + o.name) + " at " + Position(o) + " " + value);
        }
        // Exits are listed only while active, so a hidden gate does not appear.
        foreach (GameObject o in live.Where(o => o.GetComponent<ExitGateTrigger>() != null)) parts.Add("open exit at " + Position(o));
        List<string> popups = live.Where(o => o.GetComponent<DamagePopup>() != null).Select(o => o.GetComponent<DamagePopup>().damageText.text).ToList();
        if (popups.Count > 0) parts.Add("popups: " + string.Join(",", popups));
        if (RenderSettings.skybox != null) parts.Add("skybox=" + RenderSettings.skybox.name);
        EndCreditsCrawl credits = UnityEngine.Object.FindAnyObjectByType<EndCreditsCrawl>();
        if (credits != null)
        {
            // The crawl's y position, rounded to a whole number, and whether the back button is
            // shown.
            parts.Add("credits y=" + credits.crawlText.anchoredPosition.y.ToString("0") + " button=" + (credits.backToMenuButton.activeSelf ? "shown" : "hidden"));
        }
        return string.Join(" | ", parts);
    }

    /// <summary>
    /// Only x and z, one decimal each; the height is left out.
    /// </summary>
    static string Position(GameObject o) =>
        "(" + o.transform.position.x.ToString("0.0") + "," + o.transform.position.z.ToString("0.0") + ")";
}
