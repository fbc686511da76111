using System;
using System.IO;
using UnityEngine;

/// <summary>
/// The player's settings, kept as settings.json in Application.persistentDataPath. The field
/// initializers are the defaults of a first start.
/// </summary>
[Serializable]
public class GameSettings
{
    public static GameSettings instance;

    public float musicVolume = 1f;
    public float sfxVolume = 1f;
    public bool dsMode = false;
    public string username = "";
    public int coins = 10;
    public string playerId = Guid.NewGuid().ToString();
    public string loginToken = "";
    public string serverHttpUrl = "http://127.0.0.1:5000/";
    public string serverWSUrl = "ws://127.0.0.1:5000/";
    public string discordApplicationId = "";

    // The first use loads the file, as an Awake (AudioVolumeController's) can read instance before
    // any Start has called Load.
    static GameSettings()
    {
        Load();
    }

    private static string FilePath
    {
        get
        {
            return Path.Combine(Application.persistentDataPath, "settings.json");
        }
    }

    /// <summary>
    /// Rereads the file on every call. Without a file the defaults are saved at once, so the new
    /// player id stays.
    /// </summary>
    public static void Load()
    {
        if (File.Exists(FilePath))
        {
            instance = JsonUtility.FromJson<GameSettings>(File.ReadAllText(FilePath));
            return;
        }

        instance = new GameSettings();
        Save();
    }

    public static void Save()
    {
        Directory.CreateDirectory(Application.persistentDataPath);
        File.WriteAllText(FilePath, JsonUtility.ToJson(instance));
    }
}
