using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Runs the start's scenes with the stand-in's frames and the start's commands.</summary>
static class Game
{
    /// <summary>A fresh engine with the start's scenes, progress reset, and the scene loaded.</summary>
    public static void Load(string scene, int level = 1)
    {
        Scenes.Register();
        Engine.Reset();
        GameProgress.ResetProgress();
        GameProgress.CurrentLevel = level;
        Engine.LoadScene(scene);
    }

    /// <summary>A command of the start, such as "10 D LeftShift aim=3,4" or "click StartGame".</summary>
    public static void Play(string command) => Assert.Null(Program.Run(command.Split(' ')));

    public static T Find<T>() where T : class => Object.FindAnyObjectByType<T>();

    public static List<T> All<T>() where T : class =>
        Engine.Objects.Where(o => o.activeInHierarchy).Select(o => o.GetComponent<T>()).Where(c => c != null).ToList();

    /// <summary>Any live object of that name, inactive ones and prefabs included.</summary>
    public static GameObject Named(string name) => Engine.Objects.First(o => o.name == name);

    public static GameObject Player => GameObject.Find("Player");

    public static string Text(string name) => Named(name).GetComponent<TMPro.TextMeshProUGUI>().text;

    /// <summary>The start's mouse argument over a ground point.</summary>
    public static string Aim(Vector3 p) => System.FormattableString.Invariant($"aim={p.x},{p.z}");

    /// <summary>Main_Scene without its waves: the WaveManager never starts.</summary>
    public static void LoadQuiet()
    {
        Load("Main_Scene");
        Find<WaveManager>().gameObject.SetActive(false);
    }

    public static string Scene => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;

    /// <summary>A plain object with a box collider, built the way the start builds its scenes.</summary>
    public static GameObject Box(string name, Vector3 position, Vector3 size)
    {
        GameObject o = new GameObject(name);
        o.transform.position = position;
        Scenes.Box(o, new Vector3(0f, 1f, 0f), size);
        return o;
    }
}
