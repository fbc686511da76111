using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// One engine a process: each test starts from a reset engine, the game's statics as at launch,
/// and a settings folder of its own; scenes are built by the example's builders.
/// </summary>
public abstract class GameTest : IDisposable
{
    private static bool registered;
    private readonly StringWriter log = new StringWriter();
    private readonly TextWriter console = Console.Out;
    protected readonly string dataPath = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));

    protected GameTest()
    {
        Environment.SetEnvironmentVariable("GAME_DATA_PATH", dataPath);
        Engine.Reset();
        if (!registered)
        {
            Scenes.Register();
            registered = true;
        }
        GameManager.multiplayer = false;
        GameManager.useBots = false;
        GameManager.botCount = 1;
        GameManager.inGame = false;
        GameManager.newRoundStart = true;
        GameManager.opponentsToExpect = 0;
        GameManager.gameId = "A";
        GameManager.soundsToPlay.Clear();
        MenuController.lobbyToJoin = "";
        UnityEngine.Random.InitState(1);
        // A Discord application id turns presence on, as a player's settings file may.
        Settings(x => x.discordApplicationId = "123");
        Console.SetOut(log);
    }

    /// <summary>
    /// Everything the game printed (Debug.Log, the Discord stand-in) since the test began.
    /// </summary>
    protected string Log => log.ToString();

    /// <summary>
    /// Set by a test that expects the game to log an exception.
    /// </summary>
    protected bool expectErrors;

    protected static void Settings(Action<GameSettings> change)
    {
        GameSettings.Load();
        change(GameSettings.instance);
        GameSettings.Save();
    }

    protected static void Load(string scene) => SceneManager.LoadScene(scene);

    protected static void Run(float seconds)
    {
        for (float t = 0; t < seconds; t += 1 / 30f) Engine.Step(1 / 30f);
    }

    /// <summary>
    /// Steps frames until the condition holds; fails after the given game time.
    /// </summary>
    protected static void RunUntil(Func<bool> condition, float seconds = 30, string what = "condition")
    {
        for (float t = 0; !condition(); t += 1 / 30f)
        {
            Assert.True(t < seconds, "timed out waiting for " + what);
            Engine.Step(1 / 30f);
        }
    }

    protected static GameObject Find(string name) =>
        Engine.Objects.FirstOrDefault(o => o.name == name && o.activeInHierarchy);

    protected static void Click(string name)
    {
        GameObject go = Find(name);
        Assert.True(go != null, name + " is not shown");
        Engine.Click(go);
    }

    protected static T Get<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectsOfType<T>(true).First();

    public void Dispose()
    {
        Engine.Reset();
        Console.SetOut(console);
        if (!expectErrors) Assert.DoesNotContain("Exception", Log);
        try { Directory.Delete(dataPath, true); } catch (IOException) { }
    }
}
