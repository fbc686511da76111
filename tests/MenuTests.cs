/*
 * Checks the menu scene without a server. Settings written through the helper before Load are what
 * the scene shows, and changes made in the scene are read back from settings.json in the test's
 * own data folder. Run and RunUntil step frames so that fades, music and the change to the table
 * have time to happen.
 */
using System.IO;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The menu scene offline: opening, settings and the way to the single-player table.
/// </summary>
public class MenuTests : GameTest
{
    /// <summary>
    /// The file the tests read back, in the folder this test set as GAME_DATA_PATH.
    /// </summary>
    private string SettingsFile => Path.Combine(dataPath, "settings.json");

    [Fact]
    public void M1_MenuOpens()
    {
        Settings(x => { x.coins = 37; x.musicVolume = 0.4f; x.sfxVolume = 0.3f; });
        Load("Menu");
        MenuController menu = Get<MenuController>();
        // After one frame the fade is fully black, and after one more second it is clear.
        Engine.Step(1 / 30f);
        Assert.Equal(1f, menu.fadeHandler.black.color.a);
        Run(1);
        Assert.Equal(0f, menu.fadeHandler.black.color.a);
        Assert.NotNull(Find("PlayerMode"));
        Assert.Null(Find("Settings"));
        Assert.Equal("37", menu.playerCoins.text.text);
        Assert.Equal("v1.0.0", Get<VersionText>().GetComponent<TextMeshProUGUI>().text);

        // The intro (3 s), then its loop; music and sound at the saved volumes.
        AudioSource intro = Find("MusicIntro").GetComponent<AudioSource>();
        AudioSource loop = Find("MusicLoop").GetComponent<AudioSource>();
        Assert.True(intro.isPlaying && !loop.isPlaying);
        // Adding 2.5 s gives 3.5 s in all, past the 3 s intro, so only the loop plays.
        Run(2.5f);
        Assert.True(!intro.isPlaying && loop.isPlaying);
        Assert.Equal(0.4f, intro.volume);
        Assert.Equal(0.4f, loop.volume);
        Assert.Equal(0.3f, menu.audioSource.volume);
    }

    [Fact]
    public void M2_SettingsAreSavedAtOnceAndShownAgain()
    {
        Load("Menu");
        Run(1);
        Click("settingsButton");
        Run(1.5f);
        Find("musicVolumeSlider").GetComponent<Slider>().value = 0.25f;
        Find("sfxVolumeSlider").GetComponent<Slider>().value = 0.5f;
        Click("dsMode");
        Find("usernameInput").GetComponent<TMP_InputField>().text = "Ann";
        // The file is read before any further frame or Back, so each change must be saved at once.
        JObject saved = JObject.Parse(File.ReadAllText(SettingsFile));
        Assert.Equal(0.25f, (float)saved["musicVolume"]);
        Assert.Equal(0.5f, (float)saved["sfxVolume"]);
        Assert.True((bool)saved["dsMode"]);
        Assert.Equal("Ann", (string)saved["username"]);

        Click("settingsBackButton");
        Run(1.5f);
        Assert.NotNull(Find("PlayerMode"));
        Assert.Null(Find("Settings"));

        // A fresh load must restore all four values from the file.
        Load("Menu");
        Run(0.1f);
        MenuController menu = Get<MenuController>();
        Assert.Equal(0.25f, menu.musicVolumeSlider.value);
        Assert.Equal(0.5f, menu.sfxVolumeSlider.value);
        Assert.True(menu.dsMode.isOn);
        Assert.Equal("Ann", menu.usernameInput.text);
    }

    [Fact]
    public void M2_FirstStartSavesTheDefaultsAndKeepsThePlayerId()
    {
        // Without a file there is no Discord id either: DiscordController logs its failed start.
        expectErrors = true;
        File.Delete(SettingsFile);
        Load("Menu");
        Run(0.1f);
        // With no file, the first load writes the defaults: music 1, dsMode off, the local server
        // address, a new playerId, and 10 coins shown.
        JObject saved = JObject.Parse(File.ReadAllText(SettingsFile));
        Assert.Equal(1f, (float)saved["musicVolume"]);
        Assert.False((bool)saved["dsMode"]);
        Assert.Equal("10", Get<MenuController>().playerCoins.text.text);
        Assert.Equal("http://127.0.0.1:5000/", (string)saved["serverHttpUrl"]);
        string id = (string)saved["playerId"];
        Assert.NotEmpty(id);

        Load("Menu");
        Run(0.1f);
        // The second load must reuse the saved id rather than make a new one.
        Assert.Equal(id, GameManager.playerId);
    }

    [Fact]
    public void M3_SinglePlayerOpensTheTable()
    {
        // Left over from an online match.
        GameManager.multiplayer = true;
        Load("Menu");
        Run(1);
        Click("noFriendsButton");
        Assert.Equal("startClip", Get<MenuController>().audioSource.oneShots[0].name);
        RunUntil(() => Find("GameManager") != null, 3, "the table");
        Run(0.1f);
        // Single player clears multiplayer, hides the online UI, and seats one bot, bot1, because
        // botCount is 1.
        Assert.False(GameManager.multiplayer);
        Assert.Null(Find("onlineUI"));
        Assert.Equal(new[] { "bot1" }, Get<GameManager>().opponents.Keys);
    }
}
