using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test starts the program afresh: no objects, no input lock, no stored settings.
public abstract class GameTest
{
    // Stored settings go to a folder of the tests' own, not the player's.
    static GameTest() =>
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Path.GetTempPath(), "game-tests"));

    protected GameTest()
    {
        Engine.Reset();
        PlayerPrefs.DeleteAll();
        while (GameInputLock.IsLocked) GameInputLock.Pop();
        Scenes.Register();
    }

    protected static void Load(string scene) => SceneManager.LoadScene(scene);

    // Holds the inputs for that many frames at 60 a second, as the example's commands do:
    // a KeyCode, "Axis=value", or a virtual button name.
    protected static void Frames(int count, params object[] inputs)
    {
        Input.ReleaseAll();
        foreach (object input in inputs)
        {
            if (input is KeyCode key) Input.Hold(key);
            else if (((string)input).Split('=') is { Length: 2 } pair) Input.SetAxis(pair[0], float.Parse(pair[1]));
            else Input.Hold((string)input);
        }
        for (int i = 0; i < count; i++) Engine.Step(1f / 60f);
    }

    protected static T Find<T>(string name) => GameObject.Find(name).GetComponent<T>();

    protected static Vector2 At(string name) => GameObject.Find(name).transform.position;

    protected static void Place(string name, float x, float y) =>
        GameObject.Find(name).transform.position = new Vector3(x, y, 0f);

    // What the game printed (log lines and sounds) while the action ran.
    protected static string Output(Action action)
    {
        TextWriter before = Console.Out;
        var captured = new StringWriter();
        Console.SetOut(captured);
        try { action(); }
        finally { Console.SetOut(before); }
        return captured.ToString();
    }
}
