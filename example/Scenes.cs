using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The game's scenes, built in code as the engine would load them: each a tree of GameObjects
/// holding the scene's components and their references. The builders name only lists, objects
/// shared between components, components that must sit on one object, values and prefabs; Fill
/// gives every other reference a blank placeholder, as a scene file would hold one.
/// </summary>
public static class Scenes
{
    public static void Register()
    {
        Engine.RegisterScene("Menu", MenuScene);
        Engine.RegisterScene("Main", MainScene);
        Engine.RegisterScene("Error", ErrorScene);
    }

    static void MenuScene()
    {
        GameObject root = new GameObject("Menu");
        // First, so that its client is up when the controllers' Start report the presence.
        Add<DiscordController>("DiscordController", root);
        MenuController mc = Add<MenuController>("MenuController", root);
        mc.Lobby = Obj("Lobby", root);
        mc.LobbyNames = Enumerable.Range(1, 4).Select(i => Add<TextMeshProUGUI>("LobbyName" + i, mc.Lobby)).ToList();
        // Each round preset shows at its count, and its button goes on to the next: 3, 5, 7, 3.
        mc.roundsUIElements = new[] { 3, 5, 7 }.Select(n =>
        {
            GameObject go = Obj("Rounds" + n, mc.Lobby);
            return new RoundsUIElement { gameObject = go, button = Add<MenuButton>("rounds" + n + "Button", go), onAt = n, goesTo = n == 7 ? 3 : n + 2 };
        }).ToList();
        mc.messagePrefab = Add<PlayerMessageHandler>("ChatLine", Prefabs()).gameObject;

        // The menu music: the intro, then its loop.
        mc.menuMusicFader = Add<AudioFader>("MenuMusic", root);
        PlayAfterFirst music = mc.menuMusicFader.gameObject.AddComponent<PlayAfterFirst>();
        music.startSource1 = Music("MusicIntro", mc.menuMusicFader.gameObject, 3);
        music.startSource2 = Music("MusicLoop", mc.menuMusicFader.gameObject, 60);
        music.startSource2.loop = true;
        mc.menuMusicFader.audioSources = new List<AudioSource> { music.startSource1, music.startSource2 };

        Add<TextMeshProUGUI>("VersionText", root).gameObject.AddComponent<VersionText>();
        Add<AudioVolumeController>("AudioVolumeController", root);
        Add<EventSystem>("EventSystem", root);
        Fill();

        // Each screen holds its own controls, so that only the open one's can be clicked.
        Into(mc.PlayerMode, mc.PlayerModeError, mc.noFriendsButton, mc.vsButton, mc.settingsButton);
        Into(mc.Settings, mc.musicVolumeSlider, mc.sfxVolumeSlider, mc.dsMode, mc.usernameInput, mc.settingsBackButton);
        Into(mc.JoinOptionsButtons, mc.privateGameButton, mc.publicGameButton, mc.joinOptionsBackButton);
        Into(mc.JoinCreateLobby, mc.joinLobbyButton, mc.createLobbyButton, mc.joinCreateLobbyBackButton);
        Into(mc.PrivateLobbyJoin, mc.privateLobbyJoinLobbyID, mc.privateLobbyJoinArrowButton, mc.privateLobbyJoinBackButton);
        Into(mc.PublicLobbySearching, mc.PublicLobbySearchingBackButton);
        Into(mc.Lobby, mc.LobbyCode, mc.LobbyStartButton, mc.LobbyBackButton, mc.lobbyMessageInput, mc.messageContainer,
            mc.roundsUpButton, mc.roundsDownButton, mc.useTimer);
        // Shown once the lobby holds two players.
        mc.LobbyStartButton.gameObject.SetActive(false);
    }

    static void MainScene()
    {
        GameObject root = new GameObject("Main");
        Add<DiscordController>("DiscordController", root);
        List<Sprite> faces = Enum.GetNames(typeof(CardType)).Select(Blank).ToList();
        Sprite back = Blank("Back");

        // The camera: its shake drives its Animator; cameraUpanims moves it up and down.
        Camera camera = Add<Camera>("Camera", root);
        camera.transform.position = new Vector3(0, 2, -10);
        Animator cameraAnimator = camera.gameObject.AddComponent<Animator>();
        DorriraCameraShake shake = camera.gameObject.AddComponent<DorriraCameraShake>();
        Animation cameraAnimation = camera.gameObject.AddComponent<Animation>();

        DSModeHandler ds = Add<DSModeHandler>("DSModeHandler", root);
        GameManager gm = Add<GameManager>("GameManager", root);
        gm.cameraUpanims = new[] { cameraAnimation };
        gm.Luigi = Add<Animator>("Luigi", root);
        ds.camera = camera;
        ds.dorriraCameraShake = shake;
        ds.animators = new List<Animator> { gm.Luigi, cameraAnimator };
        ds.animations = new List<Animation> { cameraAnimation };
        ds.coinCountUp = gm.coinCountUp = Add<CoinCountUp>("CoinCountUp", root);
        Coin coin = Add<Coin>("Coin", Prefabs());
        coin.moveToTargetLength = 0.3f;
        gm.coinCountUp.coinPrefab = coin.gameObject;

        gm.playerCardManager = Hand("PlayerCards", "Card", root, faces, back);
        Opponent[] seats = Enumerable.Range(1, 3).Select(i =>
        {
            CardSetManager hand = Hand("Opponent" + i, "Opp" + i + "Card", root, faces, back);
            return new Opponent { cardSetManager = hand, seat = hand.gameObject };
        }).ToArray();
        gm.opponent1 = seats[0];
        gm.opponent2 = seats[1];
        gm.opponent3 = seats[2];
        gm.TwoPlayerOpponentPosition = new OpponentPosition { position = new Vector3(0, 200, 0) };
        gm.mpOpponentPositions = new List<OpponentPosition>
        {
            new OpponentPosition { position = new Vector3(-250, 150, 0), rotation = new Vector3(0, 0, -10), scale = new Vector3(0.8f, 0.8f, 1) },
            new OpponentPosition { position = new Vector3(0, 200, 0), scale = new Vector3(0.8f, 0.8f, 1) },
            new OpponentPosition { position = new Vector3(250, 150, 0), rotation = new Vector3(0, 0, 10), scale = new Vector3(0.8f, 0.8f, 1) },
        };

        gm.cardCompare = Add<CardCompare>("CardCompare", root);
        gm.cardCompare.red = faces.Select(x => Picture("CompareRed", gm.cardCompare.gameObject, x)).ToList();
        gm.cardCompare.green = faces.Select(x => Picture("CompareGreen", gm.cardCompare.gameObject, x)).ToList();
        gm.scoreBoard = Add<ScoreBoard>("ScoreBoard", root);
        gm.scoreBoard.rows = new[] { Score.FiveOfAKind, Score.FourOfAKind, Score.FullHouse, Score.ThreeOfAKind, Score.TwoPair, Score.Pair }
            .Select(x => Text("Row" + x, gm.scoreBoard.gameObject, x + " x" + (int)x).gameObject).ToList();
        gm.winLoose = Add<WinLoose>("WinLoose", root);
        gm.winLoose.win = Picture("Win", gm.winLoose.gameObject);
        gm.winLoose.loose = Picture("Lose", gm.winLoose.gameObject);
        gm.winLoose.draw = Picture("Draw", gm.winLoose.gameObject);
        gm.winLoose.Luigi = gm.Luigi;
        gm.winLoose.camShake = shake;
        gm.gameOverUI = Picture("GameOver", root);

        gm.starHandler = Add<StarHandler>("StarHandler", root);
        gm.starHandler.smallStarLayoutGroup = Add<VerticalLayoutGroup>("SmallStars", gm.starHandler.gameObject);
        Sprite star = Blank("SmallStar");
        gm.starHandler.smallStars = Enumerable.Range(1, 5)
            .Select(i => Picture("Star" + i, gm.starHandler.smallStarLayoutGroup.gameObject, star).AddComponent<Star>()).ToList();

        gm.WinnerText = Obj("WinnerText", root);
        gm.WinnerTextPlayers = new[] { "WinnerP1", "WinnerP2", "WinnerP3", "WinnerP4", "WinnerShared" }
            .Select(x => Picture(x, gm.WinnerText)).ToList();
        gm.playerNamesController = Add<PlayerNamesController>("PlayerNames", root);
        gm.playerNamesController.names = Enumerable.Range(1, 4).Select(i => Add<TextMeshProUGUI>("NameP" + i, gm.playerNamesController.gameObject)).ToList();

        gm.drawHoldButton = Add<DrawHoldButton>("drawHoldButton", root);
        gm.drawHoldButton.button = gm.drawHoldButton.gameObject.AddComponent<Button>();
        gm.drawHoldButton.image = gm.drawHoldButton.gameObject.AddComponent<Image>();
        gm.audioFader = Add<AudioFader>("Music", root);
        gm.audioFader.audioSources = new List<AudioSource> { Music("TableMusic", gm.audioFader.gameObject, 60) };
        gm.audioFader.audioSources[0].loop = true;
        gm.messagePrefab = Add<PlayerMessageHandler>("ChatLine", Prefabs()).gameObject;

        // The waiter walks a square that starts again where it ends.
        Transform[] points = new[] { new Vector3(-3, 0, 2), new Vector3(3, 0, 2), new Vector3(3, 0, 6), new Vector3(-3, 0, 6) }
            .Select((x, i) => { Transform t = Obj("WayPoint" + i, root).transform; t.position = x; return t; }).ToArray();
        ToadWaiter toad = Add<ToadWaiter>("Toad", root);
        typeof(ToadWaiter).GetField("paths", BindingFlags.Instance | BindingFlags.NonPublic)
            .SetValue(toad, new[] { new ToadPath { wayPoints = points, startPoints = new[] { points[3] } } });

        Add<AudioVolumeController>("AudioVolumeController", root);
        Add<EventSystem>("EventSystem", root);
        Fill();

        foreach (Opponent o in seats)
        {
            Into(o.seat, o.feed, o.coinSprite, o.coinUI, o.nameText);
        }
        Into(gm.pauseMenu, gm.continueButton, gm.quitButton);
        Into(gm.onlineUI, gm.messageContainer, gm.messageInput, gm.roundHandler);
        Into(gm.betMultiplier, gm.betMultiplierText);
        // Shown when their time comes.
        foreach (GameObject go in gm.cardCompare.red.Concat(gm.cardCompare.green).Concat(new[] { gm.winLoose.win, gm.winLoose.loose,
            gm.winLoose.draw, gm.gameOverUI, gm.pauseMenu, gm.countDown.gameObject }))
        {
            go.SetActive(false);
        }
    }

    static void ErrorScene()
    {
        Add<ErrorController>("ErrorController", new GameObject("Error"));
        Fill();
    }

    /// <summary>
    /// A hand: a CardSetManager with five cards, each on its own object with its Image.
    /// </summary>
    static CardSetManager Hand(string name, string cardName, GameObject parent, List<Sprite> faces, Sprite back)
    {
        CardSetManager hand = Add<CardSetManager>(name, parent);
        hand.cards = Enumerable.Range(1, 5).Select(i =>
        {
            Cards card = Add<Image>(cardName + i, hand.gameObject).gameObject.AddComponent<Cards>();
            card.faces = faces;
            card.back = back;
            return card;
        }).ToList();
        return hand;
    }

    static GameObject Obj(string name, GameObject parent)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent.transform);
        return go;
    }

    static T Add<T>(string name, GameObject parent) where T : Component
    {
        return Obj(name, parent).AddComponent<T>();
    }

    /// <summary>
    /// An object showing an image, by default a blank one of its own name.
    /// </summary>
    static GameObject Picture(string name, GameObject parent, Sprite sprite = null)
    {
        GameObject go = Obj(name, parent);
        go.AddComponent<Image>().sprite = sprite ?? Blank(name);
        return go;
    }

    static TextMeshProUGUI Text(string name, GameObject parent, string text)
    {
        TextMeshProUGUI t = Add<TextMeshProUGUI>(name, parent);
        t.text = text;
        return t;
    }

    static Sprite Blank(string name)
    {
        return new Sprite { name = name };
    }

    static AudioClip Clip(string name, float seconds)
    {
        return AudioClip.Create(name, (int)(seconds * 1000), 1, 1000, false);
    }

    static AudioSource Music(string name, GameObject parent, float seconds)
    {
        AudioSource source = Add<AudioSource>(name, parent);
        source.clip = Clip(name, seconds);
        source.gameObject.AddComponent<AudioSourceType>().type = AudioSourceTypeEnum.Music;
        return source;
    }

    /// <summary>
    /// The inactive holder of the scene's prefabs, so that a clone is active under its new parent.
    /// </summary>
    static GameObject Prefabs()
    {
        GameObject prefabs = Engine.Objects.FirstOrDefault(x => x.name == "Prefabs") ?? new GameObject("Prefabs");
        prefabs.SetActive(false);
        return prefabs;
    }

    /// <summary>
    /// Moves placed objects, or the objects of components, under a screen or seat.
    /// </summary>
    static void Into(GameObject parent, params object[] items)
    {
        foreach (object item in items)
        {
            (item is Component c ? c.gameObject : (GameObject)item).transform.SetParent(parent.transform);
        }
    }

    /// <summary>
    /// Gives each serialized reference of the game's components that is still empty a blank
    /// placeholder named after its field, as a scene file would: a GameObject or a component on a
    /// new child of the object holding the field, a blank Sprite or AudioClip, a new instance of a
    /// serializable class; an empty list or array, a "" string. Placeholders are filled in turn.
    /// </summary>
    static void Fill()
    {
        Assembly game = typeof(GameManager).Assembly;
        Queue<(object, GameObject)> todo = new Queue<(object, GameObject)>(Engine.Objects.ToList()
            .SelectMany(go => go.GetComponents<Component>().Select(c => ((object)c, go))));
        while (todo.Count > 0)
        {
            (object target, GameObject owner) = todo.Dequeue();
            for (Type type = target.GetType(); type.Assembly == game; type = type.BaseType)
            {
                foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!f.IsPublic && !f.IsDefined(typeof(SerializeField)) || f.IsDefined(typeof(NonSerializedAttribute)) || f.IsInitOnly) continue;
                    Type t = f.FieldType;
                    object value = f.GetValue(target);
                    bool serializable = t.Assembly == game && t.IsClass && t.IsDefined(typeof(SerializableAttribute));
                    if (value != null)
                    {
                        if (serializable) todo.Enqueue((value, owner));
                        continue;
                    }
                    if (t == typeof(GameObject)) value = Obj(f.Name, owner);
                    else if (t == typeof(Transform) || t == typeof(RectTransform)) value = Obj(f.Name, owner).transform;
                    else if (typeof(Component).IsAssignableFrom(t))
                    {
                        GameObject go = Obj(f.Name, owner);
                        value = go.AddComponent(t);
                        todo.Enqueue((value, go));
                    }
                    else if (t == typeof(Sprite)) value = Blank(f.Name);
                    else if (t == typeof(AudioClip)) value = Clip(f.Name, 0.5f);
                    else if (t == typeof(string)) value = "";
                    else if (t.IsArray) value = Array.CreateInstance(t.GetElementType(), 0);
                    else if (typeof(IList).IsAssignableFrom(t)) value = Activator.CreateInstance(t);
                    else if (serializable) todo.Enqueue((value = Activator.CreateInstance(t), owner));
                    else continue;
                    f.SetValue(target, value);
                }
            }
        }
    }
}
