using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The console player: builds the scenes, loads "Menu" and runs the frame loop in real time, about
/// 60 frames a second. Typed commands are read on a background thread and applied between frames.
/// </summary>
public static class Program
{
    public static void Main()
    {
        BlockingCollection<string> commands = new BlockingCollection<string>();
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                commands.Add(line);
            }
            commands.CompleteAdding();
        }) { IsBackground = true }.Start();

        Scenes.Register();
        SceneManager.LoadScene("Menu");

        Stopwatch clock = Stopwatch.StartNew();
        double last = 0, waitUntil = 0;
        while (true)
        {
            double now = clock.Elapsed.TotalSeconds;
            Engine.Step((float)(now - last));
            last = now;

            // A wait holds back the commands after it while the frames go on.
            while (now >= waitUntil && commands.TryTake(out string command))
            {
                string[] words = command.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0) continue;
                if (words[0] == "quit") return;
                try
                {
                    if (words[0] == "wait") waitUntil = now + double.Parse(words[1], CultureInfo.InvariantCulture);
                    else Run(words[0], words.Length > 1 ? words[1] : "");
                }
                catch (Exception e)
                {
                    Console.WriteLine(command + ": " + e.Message);
                }
            }
            // End of input: exit once every queued command has run.
            if (commands.IsCompleted && now >= waitUntil) return;

            Thread.Sleep(Math.Max(0, (int)((last + 1 / 60.0 - clock.Elapsed.TotalSeconds) * 1000)));
        }
    }

    static void Run(string command, string args)
    {
        switch (command)
        {
            case "show": Show(); return;
            case "key": Engine.PressKey(Enum.Parse<KeyCode>(args)); return;
            case "discord-join": Discord.ActivityManager.RaiseJoin(args); return;
            case "discord-invite": Discord.ActivityManager.RaiseInvite(args); return;
            case "discord-request": Discord.ActivityManager.RaiseJoinRequest(1, args); return;
            case "click": case "type": case "submit": case "slide": break;
            default: Console.WriteLine("unknown command " + command); return;
        }

        // The other commands name an object: the first active one of that name.
        string[] words = args.Split(' ', 2);
        string text = words.Length > 1 ? words[1] : "";
        GameObject go = GameObject.Find(words[0]);
        if (go == null)
        {
            Console.WriteLine("no active object named " + words[0]);
            return;
        }
        switch (command)
        {
            case "click": Engine.Click(go); break;
            case "type": go.GetComponent<TMP_InputField>().text = text; break;
            case "submit": go.GetComponent<TMP_InputField>().onSubmit.Invoke(go.GetComponent<TMP_InputField>().text); break;
            case "slide": go.GetComponent<Slider>().value = float.Parse(text, CultureInfo.InvariantCulture); break;
        }
    }

    /// <summary>
    /// Prints what a player sees: each active object's texts, slider values, toggles and the
    /// sprites of its enabled images, one line an object. A part of a script's object (a button's
    /// image, a number's text) is named after its parent too: "playerCoins/text: 10". A name that
    /// stands alone is what the other commands take.
    /// </summary>
    static void Show()
    {
        foreach (GameObject go in Engine.Objects.Where(x => x.activeInHierarchy))
        {
            string[] seen = go.GetComponents<TextMeshProUGUI>().Where(x => x.enabled).Select(x => x.text)
                .Concat(go.GetComponents<TMP_InputField>().Select(x => x.text))
                .Concat(go.GetComponents<Slider>().Select(x => x.value.ToString(CultureInfo.InvariantCulture)))
                .Concat(go.GetComponents<Toggle>().Select(x => x.isOn ? "on" : "off"))
                .Concat(go.GetComponents<Image>().Where(x => x.enabled).Select(x => (x.overrideSprite ?? x.sprite)?.name))
                .Where(x => !string.IsNullOrEmpty(x)).ToArray();
            if (seen.Length == 0) continue;
            Transform parent = go.transform.parent;
            string name = parent != null && !Scripted(go) && Scripted(parent.gameObject) ? parent.name + "/" + go.name : go.name;
            Console.WriteLine(name + ": " + string.Join(" ", seen));
        }
    }

    /// <summary>
    /// Whether one of the game's scripts sits on the object.
    /// </summary>
    static bool Scripted(GameObject go)
    {
        return go.GetComponents<MonoBehaviour>().Any(x => x.GetType().Assembly == typeof(GameManager).Assembly);
    }
}
