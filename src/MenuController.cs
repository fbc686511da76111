using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;
using UnityEngine.UI;
using System.Text;
using UnityEngine.Networking;
using Newtonsoft.Json;
using HybridWebSocket;

public class MenuController : MonoBehaviour {

    // Main UI components
    [Header("Main UI")]
    public GameObject Lobby;
    public FadeHandler fadeHandler;
    public NumberHandler playerCoins;

    // Settings UI components
    [Header("Settings")]
    public GameObject Settings;
    public Slider musicVolumeSlider;
    public Slider sfxVolumeSlider;
    public Toggle dsMode;
    public TMP_InputField usernameInput;
    public MenuButton settingsBackButton;
    
    // Player mode UI components
    [Header("Player Mode")]
    public GameObject PlayerMode;
    public TextMeshProUGUI PlayerModeError;
    public MenuButton noFriendsButton;
    public MenuButton vsButton;
    public MenuButton settingsButton;

    // Join/Create lobby selection UI components
    [Header("Join Options")]
    public GameObject JoinCreateLobby;
    public MenuButton privateGameButton;
    public MenuButton publicGameButton;
    public MenuButton joinOptionsBackButton;

    // Join/Create lobby UI components
    [Header("Join/Create Lobby")]
    public GameObject JoinOptionsButtons;
    public MenuButton joinLobbyButton;
    public MenuButton createLobbyButton;
    public MenuButton joinCreateLobbyBackButton;

    // Private lobby join UI components
    [Header("Private Lobby Join")]
    public GameObject PrivateLobbyJoin;
    public MenuButton privateLobbyJoinBackButton;
    public TMP_InputField privateLobbyJoinLobbyID;
    public MenuButton privateLobbyJoinArrowButton;

    // Public lobby UI components
    [Header("Public Lobby Join")]
    public GameObject PublicLobbySearching;
    public MenuButton PublicLobbySearchingBackButton;

    // Active lobby UI components
    [Header("Lobby")]
    public TextMeshProUGUI LobbyCode;
    public List<TextMeshProUGUI> LobbyNames;
    public MenuButton LobbyStartButton;
    public MenuButton LobbyBackButton;
    public TMP_InputField lobbyMessageInput;
    public GameObject messagePrefab;
    public Transform messageContainer;
    public MenuButton roundsUpButton;
    public MenuButton roundsDownButton;
    public Toggle useTimer;
    public List<RoundsUIElement> roundsUIElements;

    // SFX Effects
    public AudioSource audioSource;
    public AudioClip startClip;
    public AudioClip pressClip;
    public AudioClip backClip;
    public AudioClip joinClip;
    public AudioClip leaveClip;
    public AudioClip messageClip;
    public AudioClip buzzerClip;
    public AudioClip cursorClip;
    public AudioFader menuMusicFader;

    // Current state of the menu
    public MenuControllerState state;

    void Start() {        
        // Allow automatic screen rotation
        Screen.orientation = ScreenOrientation.AutoRotation;

        // Load game settings
        GameSettings.Load();
        // Init menu settings
        musicVolumeSlider.SetValueWithoutNotify(GameSettings.instance.musicVolume);
        sfxVolumeSlider.SetValueWithoutNotify(GameSettings.instance.sfxVolume);
        dsMode.SetIsOnWithoutNotify(GameSettings.instance.dsMode);
        usernameInput.text = GameSettings.instance.username;

        // Init player coins
        playerCoins.SetInstant(GameSettings.instance.coins);

        // Fade screen from black
        fadeHandler.UpdateState(FadeHandlerState.FadeFromBlack);

        // Update state to game mode selection menu
        UpdateState(MenuControllerState.GameModeSelect);

        // Update discord status
        DiscordController.instance.UpdateActivityText("In Menu");

        // Cap the framerate at 60 with vsync
        Application.targetFrameRate = -1;
        QualitySettings.vSyncCount = 1;
        Application.targetFrameRate = 60;

        // Completes every FadeToMenu call: when the fade reaches full opacity the stored target
        // state is applied. A later FadeToMenu before this fires replaces the target, so only the
        // last one is applied.
        fadeHandler.OnFadeAtMaxAlpha.AddListener(delegate {
            UpdateState(afterFadeState);
        });

        // Button to start single player game
        noFriendsButton.onPressed.AddListener(delegate {
            // Presses during a fade are ignored, so a second press cannot overwrite afterFadeState
            // or start a second fade. The other navigation buttons below use the same guard.
            if (state == MenuControllerState.WaitForFadeThenTransition) {
                return;
            }
            audioSource.PlayOneShot(startClip);
            FadeToMenu(MenuControllerState.StartSinglePlayer);
        });

        // Button to active multi player section
        vsButton.onPressed.AddListener(delegate {
            if (state == MenuControllerState.WaitForFadeThenTransition) {
                return;
            }
            audioSource.PlayOneShot(pressClip);
            FadeToMenu(MenuControllerState.JoinOptions);
        });

        // Button to enter settings menu
        settingsButton.onPressed.AddListener(delegate {
            if (state == MenuControllerState.WaitForFadeThenTransition) { 
                return;
            }
            audioSource.PlayOneShot(pressClip);
            FadeToMenu(MenuControllerState.Settings);
        });
        
        // Button to create private game
        privateGameButton.onPressed.AddListener(delegate {
            if (state == MenuControllerState.WaitForFadeThenTransition) {
                return;
            }
            audioSource.PlayOneShot(pressClip);
            FadeToMenu(MenuControllerState.JoinCreateLobby);
        });

        // Button to start a multi player game with the server
        publicGameButton.onPressed.AddListener(delegate {
            if (state == MenuControllerState.WaitForFadeThenTransition) {
                return;
            }
            audioSource.PlayOneShot(pressClip);
            FadeToMenu(MenuControllerState.SearchOpponent);
        });

        // Button to return to game mode selection menu from the join/create lobby
        joinOptionsBackButton.onPressed.AddListener(delegate {
            if (state == MenuControllerState.WaitForFadeThenTransition) {
                return;
            }
            audioSource.PlayOneShot(backClip);
            FadeToMenu(MenuControllerState.GameModeSelect);
        });

        // Button to navigate to join private lobby page
        joinLobbyButton.onPressed.AddListener(delegate {
            if (state == MenuControllerState.WaitForFadeThenTransition) {
                return;
            }
            audioSource.PlayOneShot(pressClip);
            FadeToMenu(MenuControllerState.PrivateLobbyJoin);
        });

        // Button to navigate to create private lobby page
        createLobbyButton.onPressed.AddListener(delegate {
            if (state == MenuControllerState.WaitForFadeThenTransition) {
                return;
            }
            audioSource.PlayOneShot(pressClip);
            FadeToMenu(MenuControllerState.PrivateLobbyCreate);
        });

        joinCreateLobbyBackButton.onPressed.AddListener(delegate {
            if (state == MenuControllerState.WaitForFadeThenTransition) {
                return;
            }
            audioSource.PlayOneShot(backClip);
            FadeToMenu(MenuControllerState.JoinOptions);
        });

        // Button to return to join/create lobby from joining a private lobby
        privateLobbyJoinBackButton.onPressed.AddListener(delegate {
            if (state == MenuControllerState.WaitForFadeThenTransition) {
                return;
            }
            audioSource.PlayOneShot(backClip);
            FadeToMenu(MenuControllerState.JoinCreateLobby);
        });

        // Button to request a join from an arrow button for a private lobby
        privateLobbyJoinArrowButton.onPressed.AddListener(delegate {
            if (state == MenuControllerState.WaitForFadeThenTransition) {
                return;
            }
            audioSource.PlayOneShot(pressClip);
            JoinLobby(privateLobbyJoinLobbyID.text);
        });

        // Button to leave public lobby search screen to return to join/create screen
        PublicLobbySearchingBackButton.onPressed.AddListener(delegate {
            if (state == MenuControllerState.WaitForFadeThenTransition) {
                return;
            }
            audioSource.PlayOneShot(backClip);
            // The flag is set before Close so the OnClose and OnError handlers take this as a user
            // exit rather than a dropped connection.
            expectedSearchWSClose = true;
            searchOpponentWS.Close();
            menuMusicFader.FadeTo(1.0f);
            FadeToMenu(MenuControllerState.JoinOptions);
        });

        // Button to send a message that the private lobby should start
        LobbyStartButton.onPressed.AddListener(delegate {
            if (state == MenuControllerState.WaitForFadeThenTransition) {
                return;
            }
            // The host tells the server to start and then follows the same path as a received
            // "Start" message: flags are set, the socket is closed as expected, and Update opens
            // the match once the close has arrived.
            SendLobbyWSMessage<string>(new WebsocketMessage<string>() { type="Start" });
            
            // Signal to MainController that it just started a new game
            GameManager.newRoundStart = true;
            
            // Transition to multiplayer game
            transitionToPrivateLobby = true;     

            // Remember the current game id as the private lobby code
            privateLobbyCode = GameManager.gameId;

            // Close Lobby Websocket
            expectedLobbyWSClose = true;
            lobbyWS.Close();
        });

        // Button to go back to the join/create lobby from an active lobby
        LobbyBackButton.onPressed.AddListener(delegate {
            if (state == MenuControllerState.WaitForFadeThenTransition) {
                return;
            }
            audioSource.PlayOneShot(backClip);

            // Close Websocket
            expectedLobbyWSClose = true;
            lobbyWS.Close();

            // Fade in music
            menuMusicFader.FadeTo(1.0f);

            FadeToMenu(MenuControllerState.JoinCreateLobby);
        });

        lobbyMessageInput.onSubmit.AddListener(delegate(string value) {
            // Empty submissions are ignored; nothing is sent or shown.
            if (String.IsNullOrEmpty(value)) {
                return;
            }

            WebsocketMessage<string> msg = new WebsocketMessage<string>() {
                type = "ChatMessage",
                data = value,
                id = GameManager.playerId,
                name=GameManager.playerName
            };

            SendLobbyWSMessage<string>(msg);

            // The sender's own message is added to the chat right away instead of waiting for a
            // server echo, and the field is cleared and refocused for the next line.
            InstantiateMessage(msg);
            lobbyMessageInput.text = "";
            lobbyMessageInput.ActivateInputField();
        });

        // Each round preset sets the count directly, then all preset buttons are held down briefly
        // together.
        foreach (RoundsUIElement r in roundsUIElements) {
            r.button.onPressed.AddListener(delegate {
                UpdateRounds(r.goesTo);

                roundsUIElements.ForEach(x => x.button.ForceDown(0.15f) );
            });
        }

        roundsUpButton.onPressed.AddListener(delegate {
            // Round counts move in steps of two: 3, 5, 7. UpdateRounds clamps anything outside
            // 3..7 and plays the buzzer.
            UpdateRounds(currentLobby.roundCount + 2);
        });

        roundsDownButton.onPressed.AddListener(delegate {
            UpdateRounds(currentLobby.roundCount - 2);
        });

        roundsUpButton.onPressedNotInteractable.AddListener(delegate {
            audioSource.PlayOneShot(buzzerClip);
        });
        
        roundsDownButton.onPressedNotInteractable.AddListener(delegate {
            audioSource.PlayOneShot(buzzerClip);
        });

        // A change made by the local user is sent to the lobby; updates from the server use
        // SetIsOnWithoutNotify inside UpdateUseTimer, so they do not echo back.
        useTimer.onValueChanged.AddListener(delegate (bool value) {
            UpdateUseTimer(value);
        });

        // Button to leave game settings to go back to main menu
        settingsBackButton.onPressed.AddListener(delegate {
            if (state == MenuControllerState.WaitForFadeThenTransition) {
                return;
            }
            audioSource.PlayOneShot(backClip);
            FadeToMenu(MenuControllerState.GameModeSelect);
        });

        // Each settings change is saved right away, so one edit of the name field saves once per
        // character.
        usernameInput.onValueChanged.AddListener(delegate (string value) {
            GameSettings.instance.username = value;
            GameSettings.Save();
        });

        sfxVolumeSlider.onValueChanged.AddListener(delegate (float value) {
            GameSettings.instance.sfxVolume = value;
            GameSettings.Save();
        });

        musicVolumeSlider.onValueChanged.AddListener(delegate (float value) {
            GameSettings.instance.musicVolume = value;
            GameSettings.Save();
        });

        dsMode.onValueChanged.AddListener(delegate (bool value) {
            GameSettings.instance.dsMode = value;
            GameSettings.Save();
        });

        // Automatically join a lobby from the first screen
        if (lobbyToJoin != "") {
            string lobbyCode = lobbyToJoin;
            lobbyToJoin = "";
            JoinLobby(lobbyCode);
        }

        // The instance is assigned only at the end of Start, so until then MenuController.instance
        // still points to nothing or to an earlier controller.
        instance = this;

        // Update game state in case it is set to false
        GameManager.inGame = false;
    }

    /// <summary>
    /// Clamps to 3..7; an out-of-range request plays the buzzer and is snapped to the closer bound,
    /// for example 9 becomes 7 and 1 becomes 3. With notify false, used for server updates, no
    /// sound plays and nothing is sent back. Only the host sees the arrows and can press the preset
    /// buttons.
    /// </summary>
    public void UpdateRounds(int newRounds, bool notify=true) {
        if (newRounds < 3 || newRounds > 7) {
            if (notify) {
                audioSource.PlayOneShot(buzzerClip);
            }
            newRounds = newRounds < 3 ? 3 : 7;
        } else {
            if (notify) { 
                audioSource.PlayOneShot(cursorClip);
            }
        }

        foreach (RoundsUIElement r in roundsUIElements) {
            r.gameObject.SetActive(newRounds == r.onAt);
        }
        // Up is disabled at 7 and down at 3, so presses at the limit go to
        // onPressedNotInteractable, which plays the buzzer.
        roundsUpButton.SetInteractable(newRounds < 7);
        roundsUpButton.gameObject.SetActive(currentLobby.host == GameManager.playerId);
        roundsDownButton.SetInteractable(newRounds > 3);
        roundsDownButton.gameObject.SetActive(currentLobby.host == GameManager.playerId);
        roundsUIElements.ForEach(x => x.button.interactable = currentLobby.host == GameManager.playerId);

        if (notify) {
            SendLobbyWSMessage(new WebsocketMessage<int>() {
                type = "LobbyRoundChange",
                data = newRounds
            });
        }
    }

    public void UpdateUseTimer(bool useTimerBool, bool notify=true) {
        // Only the host can toggle the timer; other players see the server value.
        useTimer.interactable = currentLobby.host == GameManager.playerId;
        useTimer.SetIsOnWithoutNotify(useTimerBool);
        if (notify) {
            SendLobbyWSMessage(new WebsocketMessage<bool>()
            {
                type = "SetTimer",
                data = useTimerBool
            });
        }
    }

    private void InstantiateMessage(WebsocketMessage<string> msg) {
        GameObject go = Instantiate(messagePrefab, messageContainer);
        // The sender is matched by id with the current lobby's players to get their name and
        // color; if they are not in it, the name sent with the message is used, in white.
        LobbyPlayer p = currentLobby.players.FirstOrDefault(x => x.id == msg.id);
        go.GetComponent<PlayerMessageHandler>().SetText(
            p == null ? msg.name : p.name,
            msg.data,
            p == null ? new Color(1, 1, 1) : p.GetColor()
        );
        audioSource.PlayOneShot(messageClip);
    }

    /// <summary>
    /// Load the main game scene
    /// </summary>
    public void FadeToMain() {
        SceneManager.LoadScene("Main");
    }

    // Singleton instance from this class
    public static MenuController instance;

    /// <summary>
    /// Updates the current state of the menu game engine.
    /// </summary>
    /// <param name="state">MenuControllerState we are transitioning to</param>
    public void UpdateState(MenuControllerState state) {
        this.state = state;
        // Menu states hide all panels and show one; the Start states leave the scene. JoiningLobby
        // does nothing, and the fade set up in JoinLobby moves on to Lobby.
        switch (state) {
            case MenuControllerState.GameModeSelect:
                DisableAllMenus();
                PlayerModeError.gameObject.SetActive(false);
                PlayerMode.SetActive(true);
                break;

            case MenuControllerState.GameModeSelectError:
                DisableAllMenus();
                PlayerMode.SetActive(true);
                PlayerModeError.gameObject.SetActive(true);
                break;

            case MenuControllerState.StartSinglePlayer:
                GameManager.multiplayer = false;
                FadeToMain();
                break;

            case MenuControllerState.StartMultiPlayer:
                GameManager.multiplayer = true;
                FadeToMain();
                break;

            case MenuControllerState.JoinCreateLobby:
                DisableAllMenus();
                JoinCreateLobby.SetActive(true);
                break;

            case MenuControllerState.JoinOptions:
                DisableAllMenus();
                JoinOptionsButtons.SetActive(true);
                break;

            case MenuControllerState.Lobby:
                DisableAllMenus();

                // Fade down music
                menuMusicFader.FadeTo(0.5f);

                Lobby.SetActive(true);
                break;

            case MenuControllerState.Settings:
                DisableAllMenus();
                Settings.SetActive(true);
                break;

            case MenuControllerState.SearchOpponent:
                DisableAllMenus();
                PublicLobbySearching.SetActive(true);

                // Fade down music
                menuMusicFader.FadeTo(0.5f);

                // Start player search
                StartPlayerSearch();
                break;

            case MenuControllerState.PrivateLobbyJoin:
                DisableAllMenus();
                PrivateLobbyJoin.SetActive(true);
                EventSystemHandler.SetSelectedButton(privateLobbyJoinLobbyID.gameObject);
                break;

            case MenuControllerState.PrivateLobbyCreate:
                DisableAllMenus();
                Lobby.SetActive(true);

                // Start Create Lobby (we wait first so that the fade can be completed before processing)
                StartCoroutine(CreateAndJoinLobby());
                break;

            case MenuControllerState.JoiningLobby:
                // Wait so that network request is completed before processing
                break;
        }
    }

    // Searching opponents WebSocket object
    public WebSocket searchOpponentWS;
    private bool expectedSearchWSClose = false;
    private bool loadErrorScene = false;

    // Searching Opponents WebSocket variables
    public bool searchOpponentWSClosed = false;
    public List<string> searchOpponentWSMessagesToProcess = new List<string>();

    // Lobby WebSocket object
    public WebSocket lobbyWS;
    public Lobby currentLobby = new Lobby();

    // Lobby WebSocket variables
    public bool lobbyWSClosed = false;
    private string publicLobbyCode = "";
    private bool transitionToPublicLobby = false;
    private string privateLobbyCode = "";
    private bool transitionToPrivateLobby = false;
    private bool joiningMPGame = false;
    private bool expectedLobbyWSClose = false;
    public List<string> wsMessagesToProcess = new List<string>();

    // Connects to server to set up a random player match
    private void StartPlayerSearch() {

        // Connect to websocket
        searchOpponentWS = WebSocketFactory.CreateInstance(GameManager.serverWSUrl + "searchingforplayers" + Utils.GetVersionQueryString());

        // Add OnMessage event listener
        searchOpponentWS.OnMessage += delegate (byte[] b) {
            Debug.Log("ws msg length in bytes: " + b.Length);
            string msg = Encoding.UTF8.GetString(b);
            Debug.Log("Msg recieved from search opponent Websocket: " + msg);
            lock (searchOpponentWSMessagesToProcess) searchOpponentWSMessagesToProcess.Add(msg);
        };

        // Add OnOpen event listener
        searchOpponentWS.OnOpen += delegate {
            Debug.Log("Search opponent Websocket opened");
            searchOpponentWSClosed = false;
            // Unity's JsonUtility serializes the outgoing message, while lobby messages are parsed
            // with Newtonsoft; the two should agree on field names.
            searchOpponentWS.SendString(
                JsonUtility.ToJson(new WebsocketMessage<string>() { type = "Hello" })
            );
        };

        // Add OnClose event listener
        searchOpponentWS.OnClose += delegate (WebSocketCloseCode code) {
            Debug.Log("Search opponent Websocket closed: " + code);
            searchOpponentWSClosed = true;
            // Any close or error not flagged as expected sends the player back to the error menu.
            // The flag is reset after each close so the next close is checked again.
            if (!expectedSearchWSClose) {
                loadErrorScene = true;
                PlayerModeError.text = "Connection closed unexpectedly";
            }
            expectedSearchWSClose = false;
        };

        // Add OnError event listener
        searchOpponentWS.OnError += delegate (string e) {
            Debug.Log("Search opponent Websocket error: " + e);
            searchOpponentWSClosed = true;
            if (!expectedSearchWSClose) {
                loadErrorScene = true;
                PlayerModeError.text = "Connection closed unexpectedly";
            }
            expectedSearchWSClose = false;
        };

        // Use Websocket
        searchOpponentWS.Connect();
    }

    // Processes the websocket message from finding a public lobby
    private void ProcessSearchOponentWSMessage(string msg) {
        // Any message on the search socket is read as a PlayerFound match; a parse failure is only
        // logged and the search goes on.
        try {
            PlayerFound pf = JsonUtility.FromJson<PlayerFound>(msg);
            Debug.Log("Found player. Using lobby " + pf.lobbyToUse);

            // Close Websocket
            expectedSearchWSClose = true;
            searchOpponentWS.Close();

            // Set opponents to expect
            GameManager.opponentsToExpect = pf.opponentsInLobby;

            // If this is the first player to the lobby...
            GameManager.newRoundStart = pf.opponentsInLobby == 1;
            
            // Set lobby, and queue room join and transition after websocket is closed
            publicLobbyCode = pf.lobbyToUse;
            transitionToPublicLobby = true;
        } catch (Exception ex) {
            Debug.LogError("Error processing search opponent websocket message: " + ex);
        }
    }

    public void OpenMPGame(string lobbyCode) {
        // Guards against opening the game twice. Update calls this every frame while its
        // transition flag and closed flag are both set, and a LobbyUpdated with inProgress can
        // call it again.
        if (joiningMPGame) {
            return;
        }
        joiningMPGame = true;
        Debug.Log("Starting mp game in " + lobbyCode);

        // Set which lobby the game took place on up as the game id
        GameManager.gameId = lobbyCode;

        // Audio effect for start the game
        audioSource.PlayOneShot(startClip);

        // Just fade to the menu for now
        UpdateState(MenuControllerState.StartMultiPlayer);
    }

    // Joins a lobby by its room code
    public void JoinLobby(string roomCode, bool transitionToLobby = true) {
        // Close WebSocket if it wasn't already
        if (lobbyWS != null && !lobbyWSClosed) {
            lobbyWS.Close();
        }
        Debug.Log("Joining lobby " + roomCode);
        GameManager.gameId = roomCode;
        UpdateState(MenuControllerState.JoiningLobby);
        // When the lobby was just created, the caller passes false, which picks the white fade to
        // follow the white hold from PrivateLobbyCreate.
        FadeToMenu(MenuControllerState.Lobby, !transitionToLobby);
        LobbyCode.text = roomCode;

        // Clear LobbyNames
        for (int i = 0; i<LobbyNames.Count; i++)
        {
            // Name slots are cleared and slot 0 shows the local player until the first
            // LobbyUpdated fills in the real list.
            LobbyNames[i].text = "";
        }

        // Set Name 0 to player name
        LobbyNames[0].text = GameManager.playerName;

        // Connect to websocket
        lobbyWS = WebSocketFactory.CreateInstance(GameManager.serverWSUrl + "lobbies/" + roomCode + Utils.GetVersionQueryString());
        // A socket that a later JoinLobby replaced no longer acts on the menu when it closes.
        WebSocket socket = lobbyWS;

        // Add OnOpen event listener
        lobbyWS.OnOpen += delegate {
            lobbyWSClosed = false;
            Debug.Log("Lobby Websocket opened");
            SendLobbyWSMessage<string>(new WebsocketMessage<string>() { 
                type = "Hello",
                id = GameManager.playerId,
                name = GameManager.playerName,
                login = GameSettings.instance.loginToken
            });
        };

        // Add OnClose event listener
        lobbyWS.OnClose += delegate (WebSocketCloseCode code) {
            if (socket != lobbyWS) return;
            // Every close of the current lobby socket, expected or not, ends the Discord party.
            lobbyWSClosed = true;
            Debug.Log("Lobby Websocket closed: " + code);
            DiscordController.instance.PartyLeft();

            if (!expectedLobbyWSClose) {
                loadErrorScene = true;
                PlayerModeError.text = "Cannot join running game";
            }
            expectedLobbyWSClose = false;
        };

        // Add OnError event listener
        lobbyWS.OnError += delegate (string e) {
            if (socket != lobbyWS) return;
            if (!expectedLobbyWSClose) {
                loadErrorScene = true;
                PlayerModeError.text = "Connection closed unexpectedly";
            }
        };

        // Add OnMessage event listener
        lobbyWS.OnMessage += delegate (byte[] b) {
            // The socket callbacks only queue the decoded text; Update processes it on the main
            // thread.
            string msg = Encoding.UTF8.GetString(b);
            Debug.Log("Msg recieved from lobby Websocket: " + msg);
            lock (wsMessagesToProcess) wsMessagesToProcess.Add(msg);
        };

        // Use Websocket
        lobbyWS.Connect();
    }

    public void SendLobbyWSMessage<T>(WebsocketMessage<T> msg) {
        // Attach player info to message
        msg.id = GameManager.playerId;
        msg.name = GameManager.playerName;

        Debug.Log("Sending Lobby WS message: " + msg.type);
        // This throws if lobbyWS has not been created, for example when the host controls are used
        // before any join.
        lobbyWS.SendString(
            JsonUtility.ToJson(msg)
        );
    }

    private int lobbyPlayerCount = 0;

    // Process websocket message as JSON, supports LobbyUpdated, Start and ChatMessage types
    private void ProcessWSMessage(string msg) {
        // Sniff message type
        WebsocketMessageTypeContainer wsMessageTypeContainer;
        try {
            // Only the type field is read first; the full payload is parsed once the type is
            // known. Text that is not valid JSON is dropped.
            wsMessageTypeContainer = JsonConvert.DeserializeObject<WebsocketMessageTypeContainer>(msg);
        } catch {
            Debug.Log("Fuck that idiot who sent an invalid JSON to the lobby websocket");
            return;
        }

        switch (wsMessageTypeContainer.type) {
            case "LobbyUpdated":
                var lobbyUpdated = JsonConvert.DeserializeObject<WebsocketMessage<Lobby>>(msg);
                currentLobby = lobbyUpdated.data;

                // If game started, start the game instantly (for reconnection)
                if (lobbyUpdated.data.inProgress) {
                    GameManager.newRoundStart = false;
                    expectedLobbyWSClose = true;
                    lobbyWS.Close();
                    OpenMPGame(GameManager.gameId);
                }

                UpdateRounds(lobbyUpdated.data.roundCount, false);
                UpdateUseTimer(lobbyUpdated.data.useTimer, false);

                // Get unique set of players (get distinct)
                List<LobbyPlayer> uniquePlayers = new List<LobbyPlayer>();
                foreach (LobbyPlayer player in lobbyUpdated.data.players) {
                    if (!uniquePlayers.Any(x => x.id == player.id)) {
                        uniquePlayers.Add(player);
                    }
                }

                // Set ui items
                int prevPlayerCount = lobbyPlayerCount;
                for (int i = 0; i < LobbyNames.Count; i++) {
                    // Set player name
                    LobbyNames[i].text = i < uniquePlayers.Count ? uniquePlayers[i].name : "";
                    LobbyNames[i].color = i < uniquePlayers.Count ? uniquePlayers[i].GetColor() : new Color();
                }

                // Only registered players count toward the join and leave sounds, the opponent
                // count and the start button. With 3 registered players there are 2 opponents and
                // the start button shows; only the host can press it.
                lobbyPlayerCount = uniquePlayers.Where(x => x.registered).Count();
                if (lobbyPlayerCount > prevPlayerCount) {
                    audioSource.PlayOneShot(joinClip);
                } else if (lobbyPlayerCount < prevPlayerCount) {
                    audioSource.PlayOneShot(leaveClip);
                }

                //Set opponents to expect
                GameManager.opponentsToExpect = lobbyPlayerCount - 1;

                // Can only start the game if 2+ players are in the lobby
                LobbyStartButton.gameObject.SetActive(lobbyPlayerCount >= 2);
                LobbyStartButton.SetInteractable(GameManager.playerId == lobbyUpdated.data.host);

                // The Discord party is reported with a fixed size of 4 and the raw player count,
                // duplicates included.
                DiscordController.instance.UpdateLobby(currentLobby.id, currentLobby.players.Count, 4);

                break;

            case "Start":
                // Signal that this is the first game loaded so the pot isn't incremented
                GameManager.newRoundStart = true;

                // Transition to multiplayer game
                transitionToPrivateLobby = true;
                
                // Remember the current game id as the private lobby code
                privateLobbyCode = GameManager.gameId;

                // Close Lobby Websocket
                expectedLobbyWSClose = true;    
                lobbyWS.Close();

                break;

            case "ChatMessage":
                var messageDeserialized = JsonConvert.DeserializeObject<WebsocketMessage<string>>(msg);
                InstantiateMessage(messageDeserialized);
                break;

            default:
                // Do nothing
                break;
        }
    }

    // Create a valid room code and join it
    public IEnumerator CreateAndJoinLobby() {
        using (UnityWebRequest www = UnityWebRequest.Get(GameManager.serverHttpUrl + "api/createlobby/")) {
            yield return www.SendWebRequest();

            // On success the returned code is joined without its own fade, since the screen is
            // already held white. On failure the player goes back to the error menu.
            if (www.result == UnityWebRequest.Result.Success) {
                PlayerFound res = JsonUtility.FromJson<PlayerFound>(www.downloadHandler.text);
                string roomCode = res.lobbyToUse;
                Debug.Log("Room code: " + roomCode);
                JoinLobby(roomCode, false);
            } else {
                Debug.Log("Error during room creation");
                loadErrorScene = true;
                PlayerModeError.text = "Multiplayer server not reachable";
            }
        }
    }

    // Hide all menus
    public void DisableAllMenus() {
        PlayerMode.SetActive(false);
        JoinCreateLobby.SetActive(false);
        JoinOptionsButtons.SetActive(false);
        PrivateLobbyJoin.SetActive(false);
        PublicLobbySearching.SetActive(false);
        Lobby.SetActive(false);
        Settings.SetActive(false);
    }

    public MenuControllerState afterFadeState;
    /// <summary>
    /// Every menu change goes through a fade: the state becomes WaitForFadeThenTransition, which
    /// makes the button handlers ignore presses, and the target is applied by the OnFadeAtMaxAlpha
    /// listener registered in Start. startWhite picks the white fade instead of black.
    /// </summary>
    public void FadeToMenu(MenuControllerState menu, bool startWhite = false) {
        UpdateState(MenuControllerState.WaitForFadeThenTransition);
        afterFadeState = menu;
        fadeHandler.UpdateState(startWhite ? FadeHandlerState.FadeToWhite : FadeHandlerState.FadeToBlack);
    }

    public static string lobbyToJoin = "";

    // Update is called once per frame
    void Update() {
        // Load back to main menu if error occurred trying to setup game
        if (loadErrorScene) {
            loadErrorScene = false;
            audioSource.PlayOneShot(buzzerClip);
            FadeToMenu(MenuControllerState.GameModeSelectError);
        }

        // Handle transitioning from public lobby search to lobby
        if (transitionToPublicLobby && searchOpponentWSClosed) {
            OpenMPGame(publicLobbyCode);
        }

        // Handle transition from lobby to multiplayer match
        if (transitionToPrivateLobby && lobbyWSClosed) {
            OpenMPGame(privateLobbyCode);
        }

        // Process all search opponent messages
        lock (searchOpponentWSMessagesToProcess)
        while (searchOpponentWSMessagesToProcess.Count > 0) {
            // The head of the queue is removed before it is processed, so a message that throws
            // inside processing is still dropped and cannot block the queue forever.
            string msg = searchOpponentWSMessagesToProcess[0];
            searchOpponentWSMessagesToProcess.RemoveAt(0);
            ProcessSearchOponentWSMessage(msg);
        }

        // Process all lobby messages
        lock (wsMessagesToProcess)
        while (wsMessagesToProcess.Count > 0) {
            // Lobby messages are queued by the socket callbacks and drained here on the main
            // thread, in arrival order, so UI and scene changes never run from the socket thread.
            // A message handler may close the socket or set transition flags, which are read on
            // the next frame. Each is taken off first, so one that throws is dropped.
            string msg = wsMessagesToProcess[0];
            wsMessagesToProcess.RemoveAt(0);
            ProcessWSMessage(msg);
        }

        // While a lobby is being created the fade is held on white every frame, until the join
        // changes the state away from PrivateLobbyCreate.
        if (state == MenuControllerState.PrivateLobbyCreate) {
            fadeHandler.UpdateState(FadeHandlerState.WaitWhite);
        }
    }
}

/// <summary>
/// UI Elements for setting the round number in lobby
/// </summary>
[Serializable]
public class RoundsUIElement {
    public GameObject gameObject;
    public MenuButton button;
    /// <summary>
    /// onAt is the round count at which this element is shown; goesTo is the count its button sets.
    /// </summary>
    public int onAt;
    public int goesTo;
}
