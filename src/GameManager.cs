/*
 * Runs one card-game table scene as a per-frame state machine: a local player faces up to three
 * opponent slots, each filled by a local bot or by a remote player reached over a lobby websocket.
 * Start wires UI, card-set and keyboard events to handlers. Update then polls timers and card-set
 * states and moves GameManagerState through shuffle, deal, draw/hold, scoring, the win/loss
 * display and the coin transfer before the next round. Socket callbacks only queue text, which
 * HandleWSMessage applies from Update to keep the opponents dictionary in step with the lobby.
 * Static members reach the live scene object through instance, which Start assigns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Newtonsoft.Json;

using HybridWebSocket;
using TMPro;

public class GameManager : MonoBehaviour
{
    /// <summary>
    /// Seat layouts used by UpdatePlayerLayout in dictionary key order when two or three opponents
    /// take part; indexes 0 to 2 must exist once three opponents play.
    /// </summary>
    public List<OpponentPosition> mpOpponentPositions = new List<OpponentPosition>();
    /// <summary>
    /// Layout used instead when exactly one opponent takes part.
    /// </summary>
    public OpponentPosition TwoPlayerOpponentPosition = new OpponentPosition();
    public GameObject gameOverUI;
    public bool firstRound = true;
    public PlayerNamesController playerNamesController;
    public TextMeshProUGUI betMultiplierText;
    public GameObject betMultiplier;
    public TextMeshProUGUI countDown;
    public AudioFader audioFader;
    /// <summary>
    /// Durations in seconds that Update compares against the matching start-time fields. In
    /// ShowResults, showResultsLength is reset every frame to 0.5 for a win or 2 otherwise.
    /// shuffleLength is picked from the long or short value at each NewRound.
    /// </summary>
    private float showResultsLength = 0.5f;
    private float newRoundLength = 1f;
    private float gameOverCardsMovedLeftLength = 2f;
    private float shuffleLength = 2f;
    private float shuffleLengthLong = 2f;
    private float shuffleLengthShort = 1f;
    private float showWinLooseLength = 2f;
    private float showWinnerLength = 5f;
    private float showWinnerRemoveUILength = 1.3f;
    private float WaitAfterCoinsLength = 1f;
    /// <summary>
    /// Count of deals in progress; UpdateLuigiDeal keeps the animator's Deal flag on while it is
    /// above zero.
    /// </summary>
    public static int currentDeals = 0;
    /// <summary>
    /// Coin balance for the current online match only, starting at 30; myCoins reads and writes it
    /// whenever multiplayer is set.
    /// </summary>
    private int _mpCoins = 30;
    public CardSetManager playerCardManager;
    public Opponent opponent1;
    public Opponent opponent2;
    public Opponent opponent3;
    public NumberHandler playerCoins;
    public CoinSprite playerCoinSprite;
    public GameManagerState state;
    public DrawHoldButton drawHoldButton;
    public ScoreBoard scoreBoard;
    public CardCompare cardCompare;
    public WinLoose winLoose;
    public PlayerFeed playerFeed;
    public Button betButton;
    public CoinsAdded coinsAdded;
    public FadeHandler fadeHandler;
    public MenuButton luigiToggle;
    public GameObject WinnerText;
    public List<GameObject> WinnerTextPlayers;
    public RoundHandler roundHandler;
    public StarHandler starHandler;
    [Header("Audio")]
    public AudioClip autoBetClip;
    public AudioClip betClip;
    public AudioClip buzzerClip;
    public AudioClip drawHoldClip;
    public AudioClip messageClip;
    public AudioClip joinClip;
    public AudioClip leaveClip;
    public AudioClip promptClip;
    public AudioClip gameOverClip;
    public AudioClip letsStartClip;
    public AudioClip buttonClip;
    public AudioClip onlineWinClip;
    public AudioClip onlineLoseClip;
    public AudioClip onlineDrawClip;
    /// <summary>
    /// Static queue so static and callback code can request clips; Update plays them in order and
    /// empties it every frame.
    /// </summary>
    public static List<AudioClip> soundsToPlay = new List<AudioClip>();
    public AudioSource audioSource;
    [Header("Pause")]
    public GameObject pauseMenu;
    public RawImage cameraRender;
    public MenuButton continueButton;
    public MenuButton quitButton;
    public GameObject onlineUI;
    public GameObject messagePrefab;
    public Transform messageContainer;
    public TMP_InputField messageInput;
    public Animator Luigi;
    public TextMeshProUGUI localUsername;
    public CoinCountUp coinCountUp;
    /// <summary>
    /// Read in Update: the first round waits until the opponents dictionary holds at least this
    /// many entries after a lobby update.
    /// </summary>
    public static int opponentsToExpect = 0;
    /// <summary>
    /// Chooses how that first round starts: true starts it at once, false waits until every
    /// opponent has reported ReadyForNextRound.
    /// </summary>
    public static bool newRoundStart = true;

    /// <summary>
    /// Keyed by remote player id online, or by bot1 to bot3 offline. Each value wraps one of the
    /// scene slots opponent1 to opponent3 through its cardSetManager, and comparing card set
    /// managers is how slots are matched back to entries.
    /// </summary>
    public Dictionary<string, Opponent> opponents = new Dictionary<string, Opponent>();
    public List<string> queuedWSMessages = new List<string>();
    private bool firstUpdate = true;



    private float roundStartTime;
    /// <summary>
    /// Reset when the socket opens; LobbyUpdated and Update send the scene to Error only when ten
    /// seconds have passed since this time with no opponents seated.
    /// </summary>
    private DateTime webSocketOpenTime = DateTime.Now;
    public Lobby currentLobby = new Lobby(); //processed from websocket message
    public Animation[] cameraUpanims;
    public bool cameraUp;
    public static string gameId = "A";
    public static bool randomBet = false;
    public static bool multiplayer = false;
    public static bool useBots = false;
    public static int botCount = 1;
    public static bool inGame = false;
    public bool giveBackBetOnQuit;
    private WebSocket ws;
    /// <summary>
    /// Filled from socket callbacks under a lock on the list itself, and drained in Update.
    /// </summary>
    public List<string> wsMessagesToProcess = new List<string>();
    private float showResultsStartTime;
    private float newRoundStartTime;
    private float gameOverCardsMovedLeftStartTime;
    private float shuffleStartTime;
    private float showWinLooseStartTime;
    private float showWinnerStartTime;
    private float showWinnerRemoveUIStartTime;
    private float WaitAfterCoinsStartTime;
    /// <summary>
    /// Results of IsPlayerWinner, read later in the same round by TriggerWinLoose and UpdateCoins.
    /// </summary>
    private bool roundWon;
    private bool isDraw;
    /// <summary>
    /// Set once the local hand has been sent, so SendCards sends at most once per round; cleared at
    /// NewRound.
    /// </summary>
    private bool sentCards;

    private bool drawHoldPressed;
    /// <summary>
    /// False until the first Deal. ToggleCameraView ignores requests while it is false, and only
    /// that first Deal lowers the camera.
    /// </summary>
    private bool allowTab;

    public Score winnerScore;

    /// <summary>
    /// Mutes through the fader's multiplier, and UnpauseAudio restores it to 1; both act through
    /// instance, so they work only after Start has run.
    /// </summary>
    public static void PauseAudio()
    {
        instance.audioFader.volumeMultiplier = 0f;
    }

    public static void UnpauseAudio()
    {
        instance.audioFader.volumeMultiplier = 1f;
    }

    public static void UpdateLuigiDeal()
    {
        if (currentDeals > 0)
        {
            instance.Luigi.SetBool("Deal", true);
            return;
        }

        instance.Luigi.SetBool("Deal", false);
    }

    /// <summary>
    /// True while layer 0 of the Luigi animator is in a state named Deal.
    /// </summary>
    public static bool IsDealingAnimationReady()
    {

        return instance.Luigi.GetCurrentAnimatorStateInfo(0).IsName("Deal");
    }

    public static string serverHttpUrl
    {
        get
        {
            return GameSettings.instance.serverHttpUrl;
        }
    }

    public static string serverWSUrl
    {
        get
        {
            return GameSettings.instance.serverWSUrl;
        }
    }

    public static string playerName
    {
        get
        {
            return GameSettings.instance.username;
        }
    }

    public static string playerId
    {
        get
        {
            return GameSettings.instance.playerId;
        }
    }

    /// <summary>
    /// Online this is the per-match _mpCoins. Offline it is the stored GameSettings balance, and
    /// every write saves settings at once, so each bet and payout offline is persisted immediately.
    /// </summary>
    public int myCoins
    {
        get
        {
            if (multiplayer)
            {
                return _mpCoins;
            }
            return GameSettings.instance.coins;
        }
        set
        {
            if (multiplayer)
            {
                _mpCoins = value;
            }
            else
            {
                GameSettings.instance.coins = value;
                GameSettings.Save();
            }
        }
    }

    /// <summary>
    /// Assigned in Start; every static member that touches the scene goes through it.
    /// </summary>
    public static GameManager instance;
    public bool playerCompletedDrawHold;

    public bool paused = false;
    /// <summary>
    /// Card-set and button listeners are attached before playerCardManager.Start. Bots, if any, are
    /// added before the first BeforeNewRound. The slot initialisation and the layout pass come
    /// last, so they see the filled dictionary.
    /// </summary>
    private void Start()
    {
        inGame = true;
        // Static fields outlive scene loads, so the counter and lobby are reset for the new table.
        currentDeals = 0;
        currentLobby = new Lobby();
        GameSettings.Load();
        fadeHandler.UpdateState(FadeHandlerState.FadeFromWhite);
        ResetLuigiAnimator();
        Debug.Log("Start method called");

        onlineUI.SetActive(multiplayer);
        localUsername.text = playerName == "" ? "Local Username" : playerName;

        WinnerText.SetActive(false);

        // An empty submit is ignored. Otherwise the text is sent and shown locally at once through
        // the same InstantiateMessage path used for received chat, and the field is cleared and
        // refocused.
        messageInput.onSubmit.AddListener((string value) =>
        {
            if (string.IsNullOrEmpty(value)) return;
            WebsocketMessage<string> msg = new WebsocketMessage<string>()
            {
                type = "ChatMessage",
                data = value,
                name = playerName,
                id = playerId
            };
            SendWSMessage(msg);
            InstantiateMessage(msg);
            messageInput.text = "";
            messageInput.ActivateInputField();
        });
        // Online games without bots open the lobby socket; their opponents then arrive through
        // LobbyUpdated messages instead of the bot setup below.
        if (multiplayer && !useBots)
        {
            HandleWebSocket();

        }
        instance = this;
        if (!multiplayer)
        {
            MoveCamUp();
        }

        Application.targetFrameRate = -1; 
        QualitySettings.vSyncCount = 1;
        Application.targetFrameRate = 60;
        luigiToggle.onPressed.AddListener(() => { ToggleCameraView(); });
        luigiToggle.gameObject.SetActive(!GameSettings.instance.dsMode);

        playerCoins.SetInstant(myCoins);

        drawHoldButton.gameObject.SetActive(false);
        betButton.gameObject.SetActive(!multiplayer);
        starHandler.Reset();
        betButton.onClick.AddListener(() => { OnBet(); });

        // Each selection change flips the button to Draw when any card is selected or to Hold when
        // none is. Online it also sends the selected indexes so other clients mirror them through
        // SelectedCardsChanged.
        playerCardManager.onCardSelectedChanged.AddListener(() =>
        {
            drawHoldButton.UpdateState(playerCardManager.selectedCards > 0 ? DrawHoldButtonState.Draw : DrawHoldButtonState.Hold);
            SendWSMessage(new WebsocketMessage<List<int>> { type = "SelectedCardsChanged", data = playerCardManager.cards.Where(x => x.state == CardState.Selected).Select(x => x.index).ToList() });
        });
        playerCardManager.onHideDrawHoldButtonRequested.AddListener(() => { drawHoldButton.gameObject.SetActive(false); });
        playerCardManager.onShowDrawHoldButtonRequested.AddListener(() => { drawHoldButton.gameObject.SetActive(true); });
        drawHoldButton.onClick.AddListener(() => { DrawHoldPressed(); });
        // When the local draw/hold finishes, offline bots make their draws here.
        // AfterDrawHoldFinished then checks whether everyone is done.
        playerCardManager.onDrawHoldFinished.AddListener(() =>
        {
            if (!multiplayer || useBots)
            {
                opponent1.DrawBot();
                opponent2.DrawBot();
                opponent3.DrawBot();
            }
            playerCompletedDrawHold = true;
            AfterDrawHoldFinished();
        });

        // Each slot's finish marks the dictionary entry wrapping that slot as done, found by
        // comparing card set managers, then reruns the shared gate.
        opponent1.cardSetManager.onDrawHoldFinished.AddListener(() => {
            opponents.FirstOrDefault(x => x.Value.cardSetManager == opponent1.cardSetManager).Value.completedDrawHold = true;
            AfterDrawHoldFinished();
        });
        opponent2.cardSetManager.onDrawHoldFinished.AddListener(() => {
            opponents.FirstOrDefault(x => x.Value.cardSetManager == opponent2.cardSetManager).Value.completedDrawHold = true;
            AfterDrawHoldFinished();
        });
        opponent3.cardSetManager.onDrawHoldFinished.AddListener(() => {
            opponents.FirstOrDefault(x => x.Value.cardSetManager == opponent3.cardSetManager).Value.completedDrawHold = true;
            AfterDrawHoldFinished();
        });

        playerCardManager.Start();

        // Offline or bot games seat up to three bots by botCount, each with 50 coins, then start
        // the lead-in timer through BeforeNewRound. With botCount 2, bot1 takes opponent1 as P2
        // and bot2 takes opponent2 as P3.
        if (!multiplayer || useBots)
        {
            if (botCount >= 1)
            {
                opponent1.SetCoinsInstant(50);
                opponents.Add("bot1", opponent1.GetWithName("bot1",multiplayer, Color.white,"bot1", playerNumber:PlayerNumber.P2));
            }
            if (botCount >= 2)
            {
                opponent2.SetCoinsInstant(50);
                opponents.Add("bot2", opponent2.GetWithName("bot2",multiplayer, Color.white,"bot2", playerNumber:PlayerNumber.P3));
            }
            if (botCount >= 3)
            {
                opponent3.SetCoinsInstant(50);
                opponents.Add("bot3", opponent3.GetWithName("bot3", multiplayer, Color.white,"bot3", playerNumber:PlayerNumber.P4));
            }
            UpdateState(GameManagerState.BeforeNewRound);
        }

        quitButton.onPressed.AddListener(() => { QuitGame(); });
        // Ignored while the menu is closed, so a stray press neither plays the click nor changes
        // the pause state.
        continueButton.onPressed.AddListener(() => {
            if (!paused) return;
            soundsToPlay.Add(buttonClip);
            UpdatePauseMenu(false);
        });

        if (multiplayer)
        {
            betMultiplier.SetActive(false);
        }

        // All three slots are initialised whatever the mode; UpdatePlayerLayout then shows only
        // the slots backed by a dictionary entry.
        opponent1.Init(true, multiplayer && !useBots ? Player.Remote : Player.Bot);
        opponent2.Init(true, multiplayer && !useBots ? Player.Remote : Player.Bot);
        opponent3.Init(true, multiplayer && !useBots ? Player.Remote : Player.Bot);
        UpdatePlayerLayout();
    }

    /// <summary>
    /// Opening takes effect at once. Closing waits 0.5 s unless instant, and the render stays black
    /// during that delay. paused changes immediately either way, and audio fades to half volume
    /// while the menu is open.
    /// </summary>
    public void UpdatePauseMenu(bool open, bool instant = false) {
        paused = open;
        if (instant || open) {
            cameraRender.color = open ? Color.black : Color.white;
            pauseMenu.SetActive(open);

        } else {
            StartCoroutine(Utils.DelayBy(0.5f, () => {
                cameraRender.color = open ? Color.black : Color.white;
                pauseMenu.SetActive(open);
            }));
        }
        audioFader.FadeTo(open ? 0.5f : 1f);
    }

    /// <summary>
    /// Positions the first N keys of the dictionary in its enumeration order, where N counts
    /// participating entries, not only the participating entries themselves. Two participants put
    /// keys 0 and 1 on mpOpponentPositions 0 and 1 with separation 80. One puts key 0 on the
    /// two-player spot with separation 100. Zero moves nothing.
    /// </summary>
    public void UpdatePlayerLayout() {
        var count = opponents.Count(x => x.Value.participatingThisRound);
        Debug.Log("Using " + count + " opponents");
        if(count == 1) {
            opponents[opponents.Keys.ToList()[0]].SetOpponentPosition(TwoPlayerOpponentPosition);
            opponents[opponents.Keys.ToList()[0]].SetCardSeperation(100);
        } else if(count > 1) {
            opponents[opponents.Keys.ToList()[0]].SetOpponentPosition(mpOpponentPositions[0]);
            opponents[opponents.Keys.ToList()[0]].SetCardSeperation(80);
            opponents[opponents.Keys.ToList()[1]].SetOpponentPosition(mpOpponentPositions[1]);
            opponents[opponents.Keys.ToList()[1]].SetCardSeperation(80);
            if(count > 2) {
                opponents[opponents.Keys.ToList()[2]].SetOpponentPosition(mpOpponentPositions[2]);
                opponents[opponents.Keys.ToList()[2]].SetCardSeperation(80);
            }
        }


        // A slot is shown only when some dictionary entry uses its card set manager, so unassigned
        // slots stay hidden.
        opponent1.SetActive(opponents.Any(x => x.Value.cardSetManager == opponent1.cardSetManager));
        opponent2.SetActive(opponents.Any(x => x.Value.cardSetManager == opponent2.cardSetManager));
        opponent3.SetActive(opponents.Any(x => x.Value.cardSetManager == opponent3.cardSetManager));
    }

    /// <summary>
    /// When giveBackBetOnQuit is set, the current bet multiplier is refunded to myCoins first. The
    /// game is then left through the same path used at the end of a match.
    /// </summary>
    public void QuitGame()
    {
        DiscordController.instance.PartyLeft();
        soundsToPlay.Add(buttonClip);

        if (giveBackBetOnQuit)
        {
            myCoins += currentLobby.betMultiplier;
        }
        TransitionToMainMenu();
    }

    /// <summary>
    /// Sends Disconnect unless the close is already expected. The Menu scene loads when the fade
    /// reaches full alpha. TransitioningToMenu is one of the two states UpdateState still accepts
    /// after game over.
    /// </summary>
    private void TransitionToMainMenu()
    {
        if (!expectedClose) Disconnect();

        fadeHandler.UpdateState(FadeHandlerState.FadeToBlack);
        audioFader.FadeTo(0);
        fadeHandler.OnFadeAtMaxAlpha.AddListener(() => { SceneManager.LoadScene("Menu"); });

        UpdateState(GameManagerState.TransitioningToMenu);
    }

    /// <summary>
    /// Shared by the button, the Space key and the countdown timeout; each is ignored while the
    /// button is hidden or disabled. Setting drawHoldPressed stops the countdown from firing again
    /// this round.
    /// </summary>
    private void DrawHoldPressed()
    {
        if (!drawHoldButton.isActiveAndEnabled) return;
        drawHoldPressed = true;
        audioSource.PlayOneShot(drawHoldClip);
        playerCardManager.UpdateState(CardSetManagerState.DrawSelectedCardsNew);
        betButton.gameObject.SetActive(false);
        SendWSMessage(new WebsocketMessage<string> { type = "DrawHoldPressed"});
    }

    /// <summary>
    /// Uses the lobby name and colour when the sender id is in the current lobby. Otherwise it uses
    /// the name carried in the message, in white.
    /// </summary>
    private void InstantiateMessage(WebsocketMessage<string> msg)
    {
        GameObject obj = Instantiate(messagePrefab, messageContainer);
        var player = currentLobby.players.FirstOrDefault(x => x.id == msg.id);
        obj.GetComponent<PlayerMessageHandler>().SetText(player == null? msg.name: player.name, msg.data, player == null?new Color(1f, 1f, 1f): player.GetColor());
        soundsToPlay.Add(messageClip);
    }

    /// <summary>
    /// Runs after each participant's draw/hold finishes, and goes on only once the local player and
    /// every participating opponent are done. Offline, scoring starts directly. Online, the local
    /// hand is sent and scoring waits for every opponent's MyCards in HandleWSMessage. The
    /// countdown is hidden in both cases.
    /// </summary>
    private void AfterDrawHoldFinished()
    {
        Debug.Log("Player completed: " + playerCompletedDrawHold);
        if (opponents.All(x => x.Value.completedDrawHold || !x.Value.participatingThisRound) && playerCompletedDrawHold)
        {
            if (!multiplayer || useBots)
            {
                ScoreTesting();
                playerCardManager.UpdateState(CardSetManagerState.OrderCardsAndCalculareScore);
                UpdateOpponentsState(CardSetManagerState.OrderCardsAndCalculareScore);
                UpdateState(GameManagerState.WaitingForDoneSignal);
            }
            SendCards();
            countDown.gameObject.SetActive(false);
        }
    }

    private void ResetLuigiAnimator()
    {
        Luigi.SetBool("Deal",false);
        Luigi.SetBool("Shuffle",false);
        Luigi.SetBool("Clap",false);
    }

    /// <summary>
    /// Only participating opponents are driven, so players seated mid-round keep their state until
    /// the next NewRound.
    /// </summary>
    public void UpdateOpponentsState(CardSetManagerState state)
    {
        foreach (var opponent in opponents.Values)
        {
            if (opponent.participatingThisRound)
                opponent.cardSetManager.UpdateState(state);
        }
    }

    /// <summary>
    /// Sends the local hand's card types in card order. It is called from AfterDrawHoldFinished and
    /// from every MyCards message; the flag keeps it to one send per round.
    /// </summary>
    private void SendCards()
    {
        if (!sentCards)
        {
            SendWSMessage(new WebsocketMessage<List<CardType>> { type = "MyCards", data = playerCardManager.cards.Select(x => x.GetCardType()).ToList()});
            sentCards = true;
        }
    }

    

    /// <summary>
    /// Opens the lobby socket for gameId. Callbacks only set fields or queue text, leaving game
    /// changes to Update: OnOpen sets connected so Update sends Hello, and an unexpected close sets
    /// transitionToError so Update loads Error. A failing Connect is logged and not rethrown.
    /// </summary>
    private void HandleWebSocket()
    {
        Debug.Log("Opening WS for game id " + gameId);
        ws = WebSocketFactory.CreateInstance(serverWSUrl +"lobbies/" + gameId + Utils.GetVersionQueryString());

        ws.OnMessage += bytes => {
            var msg = System.Text.Encoding.UTF8.GetString(bytes);
            Debug.Log("MP Msg recieved: " + msg);
            lock (wsMessagesToProcess) wsMessagesToProcess.Add(msg);
        };

        ws.OnOpen += () => {
            webSocketOpenTime = DateTime.Now;
            Debug.Log("MP Websocket opened. Updating sending GameReady event to server");
            SendWSMessage<string>(new WebsocketMessage<string> { type = "GameReady" });
            connected = true;
        };
        ws.OnClose += (code) => {
            Debug.Log("MP Websocket closed: " + code);
            if (!expectedClose)
                transitionToError = true;
        };
        Debug.Log("Connecting to WS");

        try
        {
            ws.Connect();
        }
        catch (Exception e)
        {
            Debug.Log("Error connecting to WS: " + e);
        }
        Debug.Log("Connected to WS");
    }

    /// <summary>
    /// Identifies this client to the server with the stored login token; sent once after the socket
    /// opens and again at the start of every round.
    /// </summary>
    private void SendHello()
    {
        SendWSMessage<string>(new WebsocketMessage<string> { type = "Hello", login = GameSettings.instance.loginToken });
    }

    /// <summary>
    /// Returns without sending offline, with bots, or while the socket is not open, so callers need
    /// not check the mode. Every outgoing message is stamped with the local id and name, replacing
    /// any values the caller set, and is serialized with Unity's JsonUtility.
    /// </summary>
    public void SendWSMessage<T>(WebsocketMessage<T> msg)
    {
        if (!multiplayer || useBots) 
            return;

        if (ws.GetState() != WebSocketState.Open) 
            return;

        msg.id = playerId;
        msg.name = playerName;
        var message = JsonUtility.ToJson(msg);
        ws.SendString(message);
    }

    /// <summary>
    /// Online only. Shows the round clamped to the total, so round 6 of 5 displays as 5 of 5. Once
    /// the count passes the total it moves to ShowWinnerRemoveUI a single time, because
    /// showedWinner stops later calls from repeating it. Returns true whenever the match is over.
    /// </summary>
    public bool CheckRound()
    {
        if (!multiplayer) return false;
        roundHandler.SetRound(Math.Min(currentLobby.currentRound, currentLobby.roundCount), currentLobby.roundCount);

        if (currentLobby.currentRound > currentLobby.roundCount)
        {
            if (!showedWinner)
                UpdateState(GameManagerState.ShowWinnerRemoveUI);
            showedWinner = true;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Dispatches one queued message by its type field. The text is read once for type, id and name
    /// only, then read again into the payload type the chosen case needs. Malformed JSON is logged
    /// and dropped, and unknown types are ignored.
    /// </summary>
    public void HandleWSMessage(string msg)
    {
        WebsocketMessageTypeContainer msgType;
        try
        {
            msgType = JsonConvert.DeserializeObject<WebsocketMessageTypeContainer>(msg);
        }
        catch
        {
            Debug.Log("Fuck that idiot who sent an invalid JSON to the websocket");
            return;
        }
        switch (msgType.type)
        {
            case "SelectedCardsChanged":
                {
                    Debug.Log(msgType.id + " - " + msgType.name + " selected cards changed");
                    Opponent selectingOpponent;
                    // Messages from unknown ids, or from players sitting out this round, are
                    // ignored; DrawHoldPressed and MyCards use the same guard.
                    if (!TryGetOpponent(msgType.id, out selectingOpponent) || !selectingOpponent.participatingThisRound)
                    {
                        break;
                    }
                    WebsocketMessage<List<int>> selectedCardMsg = JsonConvert.DeserializeObject<WebsocketMessage<List<int>>>(msg);
                    if (selectedCardMsg == null || selectedCardMsg.data == null)
                    {
                        break;
                    }
                    int selectableCount = selectingOpponent.cardSetManager.cards.Count();
                    // Indexes outside the opponent's hand are dropped: with five cards, [0, 4, 7,
                    // -1] becomes [0, 4].
                    List<int> selectedIndexes = selectedCardMsg.data.Where(x => x >= 0 && x < selectableCount).ToList();
                    selectingOpponent.cardSetManager.SetSelectedCards(selectedIndexes, true);
                    break;
                }
            case "DrawHoldPressed":
                {
                    Debug.Log(msgType.id + " - " + msgType.name + " pressed draw hold");
                    Opponent drawingOpponent;
                    if (!TryGetOpponent(msgType.id, out drawingOpponent) || !drawingOpponent.participatingThisRound)
                    {
                        break;
                    }
                    audioSource.PlayOneShot(drawHoldClip);
                    drawingOpponent.cardSetManager.UpdateState(CardSetManagerState.DrawSelectedCardsNew);
                    break;
                }
            case "MyCards":
                {
                    Debug.Log(msgType.id + " - " + msgType.name + " sent cards");
                    Opponent sendingOpponent;
                    if (!TryGetOpponent(msgType.id, out sendingOpponent) || !sendingOpponent.participatingThisRound)
                    {
                        break;
                    }
                    WebsocketMessage<List<CardType>> cards = JsonConvert.DeserializeObject<WebsocketMessage<List<CardType>>>(msg);
                    if (cards == null || cards.data == null)
                    {
                        break;
                    }
                    // Copies only as many types as both the message and the hand hold, so a short
                    // or long list cannot index past either one.
                    int cardCount = Math.Min(cards.data.Count, sendingOpponent.cardSetManager.cards.Count());
                    for (int i = 0; i < cardCount; i++)
                    {
                        sendingOpponent.cardSetManager.cards[i].SetCardType(cards.data[i]);
                    }
                    sendingOpponent.recievedCards = true;
                    // Once every participating opponent's hand has arrived, the table waits for
                    // all draw/hold animations, and SendCards answers with the local hand if it
                    // has not been sent yet.
                    if (opponents.All(x => x.Value.recievedCards || !x.Value.participatingThisRound))
                    {
                        UpdateState(GameManagerState.WaitingForWaitingForDrawSignal);
                    }
                    SendCards();
                    break;
                }
            case "LobbyUpdated":
                {
                    // The lobby snapshot replaces currentLobby entirely. Players neither in game
                    // nor registered are removed first, so they never get a seat.
                    var lobbyUpdatedMsg = JsonConvert.DeserializeObject<WebsocketMessage<Lobby>>(msg);
                    lobbyUpdatedMsg.data.players.RemoveAll(x => x.inGame == false && x.registered == false);
                    currentLobby = lobbyUpdatedMsg.data;

                    betMultiplierText.text = "Bet: " + lobbyUpdatedMsg.data.betMultiplier;

                    List<string> ids = new List<string>();
                    int oldCount = opponents.Count;
                    for (int i = 0; i < lobbyUpdatedMsg.data.players.Count; i++)
                    {
                        // The local player's entry, or one with an empty id, only sets the local
                        // name colour and gets no seat.
                        if (lobbyUpdatedMsg.data.players[i].id == playerId || lobbyUpdatedMsg.data.players[i].id == "")
                        {
                            localUsername.color = lobbyUpdatedMsg.data.players[i].GetColor();
                            continue;

                        }
                        // A new id gets a placeholder, then the first slot among opponent1 to
                        // opponent3 not already among the values. It starts with
                        // participatingThisRound false, so a mid-round joiner waits for the next
                        // NewRound. With no free slot the placeholder keeps no card set manager.
                        if (!opponents.ContainsKey(lobbyUpdatedMsg.data.players[i].id))
                        {
                            opponents.Add(lobbyUpdatedMsg.data.players[i].id, new Opponent());
                        }
                        if (opponents[lobbyUpdatedMsg.data.players[i].id].cardSetManager == null)
                        {
                            List<Opponent> possibleOpponents = new List<Opponent>() {opponent1, opponent2, opponent3 };
                            possibleOpponents.RemoveAll(x => opponents.Values.Contains(x));
                            if (possibleOpponents.Count > 0)
                            {
                                Debug.Log("Assigning first of " + possibleOpponents.Count + " available card set managers to " + lobbyUpdatedMsg.data.players[i].id + " - " + lobbyUpdatedMsg.data.players[i].name +".");
                                opponents[lobbyUpdatedMsg.data.players[i].id] = possibleOpponents[0].GetWithName(lobbyUpdatedMsg.data.players[i].name, true, lobbyUpdatedMsg.data.players[i].GetColor(), lobbyUpdatedMsg.data.players[i].id, playerNumber:lobbyUpdatedMsg.data.players[i].playerNumber);
								opponents[lobbyUpdatedMsg.data.players[i].id].participatingThisRound = false;
                            } else {
                                Debug.Log("No available card set managers to assign to " + lobbyUpdatedMsg.data.players[i].id + " - " + lobbyUpdatedMsg.data.players[i].name +".");
                            }
                        }
                        // Known players are refreshed on every update so name, colour and player
                        // number follow the lobby. The reported coins are applied to the display
                        // at the next NewRound.
                        opponents[lobbyUpdatedMsg.data.players[i].id].GetWithName(lobbyUpdatedMsg.data.players[i].name,
                            true,
                            lobbyUpdatedMsg.data.players[i].GetColor(),
                            lobbyUpdatedMsg.data.players[i].id,
                            playerNumber:lobbyUpdatedMsg.data.players[i].playerNumber
                            );
                        opponents[lobbyUpdatedMsg.data.players[i].id].reportedCoins = lobbyUpdatedMsg.data.players[i].coins;
                        ids.Add(lobbyUpdatedMsg.data.players[i].id);
                    }
                    // Entries missing from the lobby are removed. The id is cleared on the entry
                    // first, and i steps back because the removal shifts the later keys down by
                    // one.
                    for (int i = 0; i < opponents.Count; i++)
                    {
                        if (!ids.Contains(opponents.Keys.ToList()[i]))
                        {
                            opponents[opponents.Keys.ToList()[i]].id = "";
                            opponents.Remove(opponents.Keys.ToList()[i]);
                            i--;
                        }
                    }
                    Debug.Log("Count of opponents: " + opponents.Count);
                    // If nobody plays this round but someone is waiting, this client reports ready
                    // and starts a round, so a table left with only new joiners does not stall.
                    if (opponents.Count(x => x.Value.participatingThisRound) < 1)
                    {
                        if (opponents.Count(x => x.Value.participatingThisRound == false) > 0)
                        {
                            SendWSMessage(new WebsocketMessage<string> { type = "ReadyForNextRound" });
                            UpdateState(GameManagerState.NewRound);
                        }
                    }
                    // An empty table ends in the Error scene once ten seconds have passed since
                    // the socket opened.
                    if (opponents.Count < 1)
                    {
                        if (webSocketOpenTime.AddSeconds(10) < DateTime.Now)
                        {
                            SceneManager.LoadScene("Error");
                        }
                    }

                    // The join and leave sounds follow the net change in entries, so one join and
                    // one leave in the same update play nothing.
                    if (opponents.Count > oldCount)
                        audioSource.PlayOneShot(joinClip);
                    if (opponents.Count < oldCount)
                        audioSource.PlayOneShot(leaveClip);

                    playerNamesController.UpdateUsernames(lobbyUpdatedMsg.data.players);
                    UpdatePlayerLayout();

                    lobbyUpdated = true;
                    CheckRound();
                    break;
                }
            case "ChatMessage":
                {
                    var messageMsg = JsonConvert.DeserializeObject<WebsocketMessage<string>>(msg);
                    InstantiateMessage(messageMsg);
                    break;
                }
            // Sets the sender's coin display at once. Like ReadyForNextRound, it applies to any
            // known id without checking participation.
            case "MyCoins":
                {
                    var coinsMessage = JsonConvert.DeserializeObject<WebsocketMessage<int>>(msg);
                    Opponent coinsOpponent;
                    if (coinsMessage == null || !TryGetOpponent(coinsMessage.id, out coinsOpponent))
                    {
                        break;
                    }
                    coinsOpponent.SetCoinsInstant(coinsMessage.data);
                    break;
                }
            case "ReadyForNextRound":
                {
                    Opponent readyOpponent;
                    if (TryGetOpponent(msgType.id, out readyOpponent))
                    {
                        readyOpponent.isReadyForNewRound = true;
                    }
                    break;
                }
            default:
                break;
        }
    }

    /// <summary>
    /// True only for a non-null id mapped to a non-null entry; opponent is null whenever it returns
    /// false.
    /// </summary>
    private bool TryGetOpponent(string id, out Opponent opponent)
    {
        opponent = null;
        return id != null && opponents.TryGetValue(id, out opponent) && opponent != null;
    }

    /// <summary>
    /// Offline only. Each press raises the bet multiplier by one, up to 5, and pays one coin at
    /// once: from multiplier 2 with 7 coins, a press gives multiplier 3 and 6 coins. At 5, or with
    /// no coins left, the buzzer plays and nothing changes.
    /// </summary>
    private void OnBet()
    {
        if (multiplayer) return;
        if (!betButton.isActiveAndEnabled)
        {
            return;
        }
        if (currentLobby.betMultiplier >= 5 || myCoins <= 0)
        {
            Debug.Log("Bet already at " + 5);
            audioSource.PlayOneShot(buzzerClip);
            return;
        }
        currentLobby.betMultiplier++;
        betMultiplierText.text = "Bet: " + currentLobby.betMultiplier;

        myCoins--;
        playerCoins.Set(myCoins);
        audioSource.PlayOneShot(betClip);

        Debug.Log("Bet increased to " + currentLobby.betMultiplier + ". New coins: " + myCoins);
    }

    /// <summary>
    /// Marks the coming close as expected so OnClose does not redirect to Error, then tells the
    /// server.
    /// </summary>
    public void Disconnect()
    {
        expectedClose = true;
        SendWSMessage(new WebsocketMessage<string> { type = "Disconnect", data = "" });
    }

    /// <summary>
    /// Online without bots the socket is closed first; offline the stored balance is set to 10. The
    /// GameOver state then moves all hands away, and after that only its follow-up state and the
    /// menu transition are accepted.
    /// </summary>
    public void GameOver()
    {
        if (multiplayer && !useBots)
            Disconnect();
        if (!multiplayer)
            myCoins = 10;
        UpdateState(GameManagerState.GameOver);
    }

    /// <summary>
    /// Starts ten seconds in the past so the first NewRound always passes the four-second check:
    /// Time.time 0 minus -10 is 10, which is more than 4.
    /// </summary>
    private float lastRoundIncrement = -10f;
    /// <summary>
    /// Finds this round's winner among the local player and the participating opponents, shows
    /// every score, and sets isDraw, winnerId, winnerScore and roundWon. The local hand is wrapped
    /// in a temporary Opponent so all hands are compared the same way. Returns true only for an
    /// outright local win.
    /// </summary>
    public bool IsPlayerWinner()
    {
        isDraw = false;
        playerFeed.Show(playerCardManager.score);
        Opponent currentHighest = new Opponent { cardSetManager = playerCardManager, name = playerName, id = playerId};
        foreach (var opponent in opponents.Values)
        {
            if (opponent.participatingThisRound)
            {
                opponent.feed.Show(opponent.cardSetManager.score);
            }
        }
        var opponentCopy = opponents.Values.Where(x => x.participatingThisRound).ToList();
        opponentCopy.Add(currentHighest);

        currentHighest = opponentCopy.OrderByDescending(x => x.cardSetManager.score).First();
        // Only hands tied at the best score remain; with scores 4, 4 and 2, the two 4s go on to
        // the tie-break.
        opponentCopy.RemoveAll(x => x.cardSetManager.score < currentHighest.cardSetManager.score);

        // Tie-break: entries are grouped by their GetHighestCardScore text, and the greatest text
        // in string order wins. More than one entry in that winning group makes the round a draw.
        Dictionary<string, List<Opponent>> highestCardScore = new Dictionary<string, List<Opponent>>();
        foreach (var item in opponentCopy)
        {
            string s = item.GetHighestCardScore();
            if (!highestCardScore.ContainsKey(s))
                highestCardScore.Add(s, new List<Opponent>());
            highestCardScore[s].Add(item);
        }

        List<Opponent> winners = highestCardScore[highestCardScore.Keys.OrderByDescending(x => x).ToList()[0]];

        // Taken from the winning group, so it is set for draws too; UpdateCoins multiplies it by
        // the bet.
        winnerScore = winners[0].cardSetManager.score;
        if (winners.Count > 1)
        {
            isDraw = true;
        }
        else
        {
            isDraw = false;
            winnerId = winners[0].id;

            //determine locations
            int location = 0;
            // Finds the first character position where the tie-break texts differ, then groups
            // them by the digit at that position. With texts 531 and 521, position 1 differs and
            // the groups are 3 and 2. With a single text the position stays 0.
            List<string> keys = highestCardScore.Keys.ToList();
            for (int i = 0; i < keys[0].Length; i++)
            {
                if (keys.Select(n => n[i]).Distinct().Count() > 1)
                {
                    location = i;
                    break;
                }
            }

            //order
            Dictionary<int, List<string>> ordered = new Dictionary<int, List<string>>();
            foreach (var item in keys)
            {
                foreach (var opponent in highestCardScore[item])
                {
                    // The character at that position is parsed as one decimal digit, so every text
                    // must hold a digit there.
                    int convertedValue = int.Parse(item[location].ToString());
                    Debug.Log(opponent.id + " - " + convertedValue);
                    if (!ordered.ContainsKey(convertedValue))
                    {
                        ordered.Add(convertedValue, new List<string>());
                    }
                    ordered[convertedValue].Add(item);
                }
            }
            var orderKeys = ordered.Keys.OrderByDescending(x => x).ToList();

            // With two or more groups, every tied hand flashes its cards at that position, and
            // beaterPlayer records the local player's rank among the groups, with 0 as the best.
            if (orderKeys.Count >= 2 && (!multiplayer || multiplayer && !isDraw))
            {
                int beaterPlayer = -1;
                for (int i = 0; i < orderKeys.Count; i++)
                {
                    foreach (string card in ordered[orderKeys[i]])
                    {
                        foreach (var opponent in highestCardScore[card])
                        {
                            if (opponent.id == playerId)
                            {
                                beaterPlayer = i;
                            }
                            opponent.cardSetManager.highestCardsIndex = location;
                            opponent.cardSetManager.UpdateState(CardSetManagerState.FlashHighestCards);
                        }
                    }
                }
                // With exactly two groups, the compare panel shows the local player's digit first,
                // cast to CardType. If the local player is not among them, the best digit is shown
                // first.
                if (orderKeys.Count <= 2)
                {
                    if (beaterPlayer == -1 || beaterPlayer == 0)
                    {
                        cardCompare.Set((CardType)orderKeys[0], (CardType)orderKeys[1]);
                    }
                    else if (beaterPlayer == 1)
                    {
                        cardCompare.Set((CardType)orderKeys[1], (CardType)orderKeys[0]);
                    }
                }
            }

        }
        roundWon = !isDraw && playerId == winnerId;
        Debug.Log("Winner is " + winnerId);
        Debug.Log("Is draw: " + isDraw);
        return roundWon;
    }
    public string winnerId = "";

    /// <summary>
    /// Every call refreshes the activity text before the block check. It then stores the new state
    /// and runs that state's entry actions. Timed states only record a start time here, and Update
    /// moves them on.
    /// </summary>
    public void UpdateState(GameManagerState state)
    {
        if (multiplayer)
        {
            DiscordController.instance.UpdateActivityText($"Playing online with a party of {currentLobby.players.Count}") ;
        }
        else
        {
            DiscordController.instance.UpdateActivityText($"Playing against Luigi - {myCoins} coins");
        }
        // Once GameOver or GameOverCardsMovedLeft is reached, blocked is true for every state but
        // GameOverCardsMovedLeft and TransitioningToMenu. A late websocket message or timer
        // therefore cannot restart a round after game over.
        bool blocked =  ((this.state == GameManagerState.GameOver || this.state == GameManagerState.GameOverCardsMovedLeft) && state != GameManagerState.GameOverCardsMovedLeft && state != GameManagerState.TransitioningToMenu);
        if (blocked)
            return;
        this.state = state;
        Debug.Log("Settings state to " + state);
        switch (state)
        {
            // Clears the table: all hands move left, and opponent and local UI are hidden. Update
            // moves on to GameOverCardsMovedLeft once every hand reaches None.
            case GameManagerState.GameOver:
                {
                    playerCardManager.UpdateState(CardSetManagerState.MoveCardsLeft);
                    UpdateOpponentsState(CardSetManagerState.MoveCardsLeft);
                    foreach (var opponent in opponents.Values)
                    {
                        if (opponent.participatingThisRound)
                            opponent.DisableUI();
                    }
                    playerFeed.Reset();
                    winLoose.Reset();
                    drawHoldButton.gameObject.SetActive(false);
                    betButton.gameObject.SetActive(false);
                    onlineUI.SetActive(false);
                    betMultiplier.SetActive(false);
                    scoreBoard.gameObject.SetActive(false);
                    cardCompare.gameObject.SetActive(false);
                    localUsername.gameObject.SetActive(false);

                    break;
                }
            case GameManagerState.GameOverCardsMovedLeft:
                {
                    audioSource.PlayOneShot(gameOverClip);
                    gameOverUI.SetActive(true);
                    gameOverCardsMovedLeftStartTime = Time.time;
                    break;
                }
            // Only the first Deal of the scene lowers the camera, 0.7 s in. Later deals leave the
            // view where the player put it.
            case GameManagerState.Deal:
                {
                    Luigi.SetBool("Shuffle", false);
                    playerCardManager.UpdateState(CardSetManagerState.Deal);
                    UpdateOpponentsState(CardSetManagerState.Deal);
                    if (!allowTab)
                    {
                        StartCoroutine(Utils.DelayBy(0.7f, () => {
                            MoveCamDown();
                        }));
                    }
                    allowTab = true;
                    break;
                }
            // Starts the 30-second countdown clock. The countdown is shown only online, and only
            // when the lobby uses a timer.
            case GameManagerState.DealDone:
                {
                    roundStartTime = Time.time;
                    countDown.gameObject.SetActive(currentLobby.useTimer && multiplayer);
                    betButton.gameObject.SetActive(!multiplayer);
                    audioSource.PlayOneShot(promptClip);
                    firstRound = false;
                    break;
                }
            case GameManagerState.ShuffleCards:
                {
                    shuffleStartTime = Time.time;
                    Luigi.SetBool("Shuffle", true);
                    break;
                }
            case GameManagerState.BeforeNewRound:
                {
                    playerCardManager.UpdateState(CardSetManagerState.NewRound);
                    UpdateOpponentsState(CardSetManagerState.NewRound);
                    newRoundStartTime = Time.time;
                    break;
                }
            // Online, the round counter is raised and sent at most once per four seconds, so two
            // NewRound entries close together count once; if that ends the match, nothing else
            // runs. Per-round flags then reset, every opponent takes part, the layout is
            // recomputed, Hello is re-sent, and the state chains straight into ShuffleCards.
            case GameManagerState.NewRound:
                {
                    scoreBoard.Reset();
                    cardCompare.Reset();
                    playerFeed.Reset();
                    opponent1.feed.Reset();
                    opponent2.feed.Reset();
                    opponent3.feed.Reset();
                    winLoose.Reset();
                    coinsAdded.gameObject.SetActive(true);
                    coinsAdded.Reset();
                    coinCountUp.UpdateState(CoinCountUpState.HideAll);
                    coinCountUp.multiplayer = multiplayer;


                    if (multiplayer && Time.time - lastRoundIncrement > 4f)
                    {
                        currentLobby.currentRound++;
                        lastRoundIncrement = Time.time;
                        SendWSMessage(new WebsocketMessage<int>() { type = "SetRoundCount", data = currentLobby.currentRound });
                    }

                    if (CheckRound()) break;

                    // Opponents' displayed coins take the values last reported in LobbyUpdated.
                    if (!useBots)
                    {
                        foreach (var opponent in opponents.Values)
                        {
                            opponent.SetCoinsInstant(opponent.reportedCoins);
                        }    
                    }


                    WinnerText.SetActive(false);

                    // The long shuffle is used for the first round only, because DealDone clears
                    // firstRound.
                    shuffleLength = firstRound ? shuffleLengthLong : shuffleLengthShort;

                    drawHoldPressed = false;
                    if (multiplayer)
                    {
                        SendWSMessage(new WebsocketMessage<int>() { type = "MyCoins", data = myCoins });
                    }
                    else
                    {
                        starHandler.UpdateState(StarHandlerState.UpdateBetMultiplier);
                        // The bet could not be paid: GameOver has taken over the hands.
                        if (this.state == GameManagerState.GameOver) break;
                    }

                    // Everyone seated, including players who joined mid-round, plays from this
                    // round on.
                    foreach (var opponent in opponents.Values)
                    {
                        opponent.participatingThisRound = true;
                    }

                    playerCardManager.UpdateState(CardSetManagerState.NewRound);
                    UpdateOpponentsState(CardSetManagerState.NewRound);

                    UpdatePlayerLayout();

                    SendHello();

                    playerCoins.Set(myCoins);
                    playerCompletedDrawHold = false;
                    foreach (var opponent in opponents.Values)
                    {
                        opponent.Reset();
                    }
                    sentCards = false;

                    // With randomBet, asks the lobby for a bet from 1 to 5, since the integer
                    // Random.Range excludes its upper bound.
                    if (randomBet)
                        SendWSMessage(new WebsocketMessage<int>() { type = "LobbyBetChange", data = UnityEngine.Random.Range(1,6) });
                    UpdateState(GameManagerState.ShuffleCards);
                    break;
                }

            case GameManagerState.ShowResults:
                {
                    showResultsStartTime = Time.time;
                    break;
                }
            case GameManagerState.WaitAfterCoins:
                {
                    WaitAfterCoinsStartTime = Time.time;
                    break;
                }
            case GameManagerState.ShowWinLoose:
                {
                    showWinLooseStartTime = Time.time;
                    break;
                }
            // Ends an online match. Final coins are sent, hands move left, round UI is hidden and
            // audio fades out. Update reaches ShowWinner after the removal delay.
            case GameManagerState.ShowWinnerRemoveUI:
                {
                    if (multiplayer)
                    {
                        SendWSMessage(new WebsocketMessage<int>() { type = "MyCoins", data = myCoins });
                    }
                    showWinnerRemoveUIStartTime = Time.time;
                    playerCardManager.UpdateState(CardSetManagerState.MoveCardsLeft);
                    UpdateOpponentsState(CardSetManagerState.MoveCardsLeft);
                    foreach (var opponent in opponents.Values)
                    {
                        if (opponent.participatingThisRound)
                            opponent.DisableUI();
                    }
                    playerFeed.Reset();
                    winLoose.Reset();
                    coinsAdded.Reset();
                    coinCountUp.UpdateState(CoinCountUpState.HideAll);
                    drawHoldButton.gameObject.SetActive(false);
                    betButton.gameObject.SetActive(false);
                    scoreBoard.gameObject.SetActive(false);
                    cardCompare.gameObject.SetActive(false);
                    audioFader.FadeTo(0f);

                    break;
                }
            // Picks the match winner by coins among the local player and participating opponents.
            // expectedClose keeps the coming socket close from leading to Error. Equal top two
            // balances show the draw text at index 4. Otherwise the winner's player-number text is
            // shown, with the win or lose clip chosen by comparing that number with the local
            // player's.
            case GameManagerState.ShowWinner:
                {
                    showWinnerStartTime = Time.time;

                    expectedClose = true;

                    Dictionary<string, int> allCoins = new Dictionary<string, int>();

                    foreach (var opponent in opponents.Values)
                    {
                        if (!opponent.participatingThisRound) continue;
                        allCoins.Add(opponent.id, opponent.coins);
                        Debug.Log(opponent.id + " - " + opponent.coins);
                    }
                    allCoins.Add(playerId, myCoins);
                    Debug.Log(playerId + " - " + myCoins);
                    allCoins = allCoins.OrderByDescending(x => x.Value).ToDictionary(x => x.Key, x => x.Value);

                    winnerId = allCoins.First().Key;

                    WinnerText.SetActive(true);
                    WinnerTextPlayers.ForEach(x => x.SetActive(false));
                    if (allCoins.Skip(1).First().Value == allCoins.First().Value)
                    {
                        WinnerTextPlayers[4].SetActive(true);
                        soundsToPlay.Add(onlineDrawClip);
                        break;
                    }
                    

                    PlayerNumber num = currentLobby.players.First(x=> x.id == winnerId).playerNumber;
                    if(currentLobby.players.First(x=>x.id == playerId).playerNumber == num) {
                        audioSource.PlayOneShot(onlineWinClip);
                    }else{
                        audioSource.PlayOneShot(onlineLoseClip);
                    }
                    WinnerTextPlayers[(int)num].SetActive(true);
                    break;
                }
        }
    }

    /// <summary>
    /// Shows the round result. Offline, a win adds a star and an outright loss removes one; a draw
    /// leaves the stars unchanged.
    /// </summary>
    public void TriggerWinLoose()
    {
        winLoose.ShowWin(roundWon, isDraw);
        if (roundWon && !multiplayer)
        {
            starHandler.UpdateState(StarHandlerState.AddStar);
        }
        if (!roundWon && !isDraw && !multiplayer)
        {
            starHandler.UpdateState(StarHandlerState.RemoveStar);
        }
    }

    public void UpdateCoins()
    {
        winLoose.Reset();
        playerFeed.Reset();
        opponent1.feed.Reset();
        opponent2.feed.Reset();
        opponent3.feed.Reset();
        if (multiplayer)
        {
            // Online, every participating loser pays winnerScore times the bet, capped at their
            // balance, and the winner gets the sum through the count-up. With winnerScore casting
            // to 3 and a bet of 2, the cost is 6; losers holding 10 and 4 pay 6 and 4, so the
            // winner gets 10. A draw moves nothing.
            int winAdded = 0;
            int cost = (int)winnerScore * currentLobby.betMultiplier;
            int winnerCoins = 0;
            Debug.Log("winner: " + winnerCoins);
            Debug.Log("Looser: " + -cost);

            int takeCoins = 0;
            bool playerIsWinner = false;
            CoinSprite winnerSprite = null;

            coinCountUp.sourceCoins.Clear();
            coinCountUp.coinUIs.Clear();

            if (playerId != winnerId && !isDraw)
            {
                takeCoins = cost;
                if (cost > myCoins)
                {
                    takeCoins = myCoins;
                }
                winnerCoins += takeCoins;

                // Only the local loser's balance changes directly here. Opponents' and the
                // winner's displays are driven by coinCountUp through the source and target lists.
                AddCoins(-takeCoins);
                winAdded = -takeCoins;
                coinCountUp.sourceCoins.Add(playerCoinSprite);
                coinCountUp.coinUIs.Add(playerCoins);
            }
            else if (playerId == winnerId && !isDraw)
            {
                winnerSprite = playerCoinSprite;
                playerIsWinner = true;
            }


            // The same capped payment is repeated for each slot with a participating entry;
            // takeCoins is reused from slot to slot.
            if (opponents.Any(x => x.Value.cardSetManager == opponent1.cardSetManager && x.Value.participatingThisRound))
            {
                if (opponent1.id != winnerId && !isDraw)
                {
                    takeCoins = cost;
                    if (cost > opponent1.coins)
                    {
                        takeCoins = opponent1.coins;
                    }
                    winnerCoins += takeCoins;
                    coinCountUp.sourceCoins.Add(opponent1.coinSprite);
                    coinCountUp.coinUIs.Add(opponent1.coinUI);
                }
                else if (opponent1.id == winnerId && !isDraw)
                {
                    winnerSprite = opponent1.coinSprite;
                }
            }

            if (opponents.Any(x => x.Value.cardSetManager == opponent2.cardSetManager && x.Value.participatingThisRound))
            {
                if (opponent2.id != winnerId && !isDraw)
                {

                    takeCoins = cost;
                    if (cost > opponent2.coins)
                    {
                        takeCoins = opponent2.coins;
                    }

                    winnerCoins += takeCoins;
                    coinCountUp.sourceCoins.Add(opponent2.coinSprite);
                    coinCountUp.coinUIs.Add(opponent2.coinUI);
                }
                else if (opponent2.id == winnerId && !isDraw)
                {
                    winnerSprite = opponent2.coinSprite;
                }
            }

            if (opponents.Any(x => x.Value.cardSetManager == opponent3.cardSetManager && x.Value.participatingThisRound))
            {
                if (opponent3.id != winnerId && !isDraw)
                {

                    takeCoins = cost;
                    if (cost > opponent3.coins)
                    {
                        takeCoins = opponent3.coins;
                    }

                    winnerCoins += takeCoins;
                    coinCountUp.sourceCoins.Add(opponent3.coinSprite);
                    coinCountUp.coinUIs.Add(opponent3.coinUI);
                }
                else if (opponent3.id == winnerId && !isDraw)
                {
                    winnerSprite = opponent3.coinSprite;
                }
            }
            // winAdded feeds the local banner: the negative payment for a loser, the collected
            // total for a winner, and 0 on a draw.
            if (playerIsWinner)
                winAdded = winnerCoins;
            if (!isDraw)
            {
                coinCountUp.SetTargetCoins(winnerSprite);
                coinCountUp.countTo = winnerCoins;
                coinsAdded.SetNumber(winAdded);
                coinCountUp.UpdateState(CoinCountUpState.CountUp);
            }
            if(roundWon) {
                scoreBoard.Flash(playerCardManager.score);
            }
        }
        else
        {
            // Offline, the bet was already paid in OnBet, so a loss takes nothing more and only
            // shows minus the bet. A win pays bet times hand score through the count-up, so bet 3
            // with score 4 gives 12. A draw refunds the bet at once.
            giveBackBetOnQuit = false;
            int winnerCoins = 0;
            if (roundWon) 
            {
                winnerCoins = currentLobby.betMultiplier * (int)playerCardManager.score;
            }
            else if (isDraw)
            {
                winnerCoins = currentLobby.betMultiplier;
                playerCoins.SetInstant(myCoins + winnerCoins);
                myCoins += winnerCoins;

            }
            if (roundWon)
            {
                coinCountUp.SetTargetCoins(playerCoinSprite);
                coinCountUp.countTo = winnerCoins;
                coinsAdded.SetNumber(winnerCoins);
                coinCountUp.UpdateState(CoinCountUpState.CountUp);
                scoreBoard.Flash(playerCardManager.score);
            } else
            {
                if(!isDraw) {
                    coinsAdded.SetNumber(-currentLobby.betMultiplier);
                }
            }
        }
    }

    /// <summary>
    /// Ignored before the first Deal. Otherwise it flips cameraUp and plays the matching clip on
    /// every camera animation.
    /// </summary>
    private void ToggleCameraView()
    {
        if (!allowTab) return;

        cameraUp = !cameraUp;
        foreach (var item in cameraUpanims)
        {
            item.Play(cameraUp ? "Cam Up" : "Cam Down");
        }
    }

    /// <summary>
    /// Reports this client ready and waits. Update starts the next round once all participating
    /// opponents are ready, or at once offline or with bots.
    /// </summary>
    public void DisplayCoinsDone()
    {
        SendWSMessage(new WebsocketMessage<string> { type = "ReadyForNextRound" });
        UpdateState(GameManagerState.WaitingForOpponents);
    }

    public bool lobbyUpdated = false;
    private bool showedWinner;

    /// <summary>
    /// Handles error exits and input, plays queued sounds, applies socket messages and runs the
    /// countdown, then checks each state's exit condition. The state checks are separate ifs, so a
    /// change made earlier in a frame can be acted on by a later check in the same frame.
    /// </summary>
    private void Update()
    {
        if (transitionToError)
        {
            SceneManager.LoadScene("Error");
        }
        // A table left without opponents goes to the Error scene once the 10 s grace has passed,
        // also when no later LobbyUpdated comes.
        if (lobbyUpdated && opponents.Count < 1 && webSocketOpenTime.AddSeconds(10) < DateTime.Now)
        {
            SceneManager.LoadScene("Error");
        }
        if (Input.GetKeyDown(KeyCode.Tab))
        {
            ToggleCameraView();
        }

        if (Input.GetKeyDown(KeyCode.Space))
        {
            DrawHoldPressed();
        }

        if (Input.GetKeyDown(KeyCode.E) && !multiplayer)
        {
            OnBet();
        }

        // Number keys 1 to 5 and the letters C, V, B, N and M click the cards at index 0 to 4.
        if (Input.GetKeyDown(KeyCode.Alpha1) || Input.GetKeyDown(KeyCode.C))
        {
            playerCardManager.CardClicked(0);
        }
        if (Input.GetKeyDown(KeyCode.Alpha2) || Input.GetKeyDown(KeyCode.V))
        {
            playerCardManager.CardClicked(1);
        }
        if (Input.GetKeyDown(KeyCode.Alpha3) || Input.GetKeyDown(KeyCode.B))
        {
            playerCardManager.CardClicked(2);
        }
        if (Input.GetKeyDown(KeyCode.Alpha4) || Input.GetKeyDown(KeyCode.N))
        {
            playerCardManager.CardClicked(3);
        }
        if (Input.GetKeyDown(KeyCode.Alpha5) || Input.GetKeyDown(KeyCode.M))
        {
            playerCardManager.CardClicked(4);
        }

        while (soundsToPlay.Count > 0)
        {
            audioSource.PlayOneShot(soundsToPlay[0]);
            soundsToPlay.RemoveAt(0);
        }
        
        // Websocket callbacks only queue raw strings in wsMessagesToProcess. They are handled here
        // on the main thread, oldest first, so Unity objects are only touched from Update. Each is
        // taken off before it is handled, so one that throws is dropped.
        lock (wsMessagesToProcess)
        while (wsMessagesToProcess.Count > 0)
        {
            string msg = wsMessagesToProcess[0];
            wsMessagesToProcess.RemoveAt(0);
            HandleWSMessage(msg);
        }
        // Set from OnOpen; Hello is sent once from here and the flag is cleared.
        if (connected)
        {
            SendHello();
            connected = false;
        }
        // Escape toggles the pause menu instantly, skipping the close delay.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            UpdatePauseMenu(!pauseMenu.activeInHierarchy, true);
        }

        if (countDown.gameObject.activeInHierarchy)
        {
            // Shows the seconds left from 30, rounded, so 12.4 s in shows 18. At 30 s the hand is
            // drawn automatically if the player has not pressed. After a press the number keeps
            // falling until it drops below zero and is hidden.
            int timer = 30 - Mathf.RoundToInt(Time.time - roundStartTime);
            countDown.text = timer.ToString();

            if (Time.time - roundStartTime >= 30 && !drawHoldPressed)
            {
                DrawHoldPressed();
                countDown.gameObject.SetActive(false);
            } else if(drawHoldPressed)
            {
                if(timer < 0) {
                    countDown.gameObject.SetActive(false);
                }
            }

        }


        // First update:
        if (lobbyUpdated && firstUpdate && opponents.Count >= opponentsToExpect)
        {
            if (newRoundStart)
            {
                UpdateState(GameManagerState.NewRound);
                firstUpdate = false;
            }
            else if (opponents.All(x => x.Value.isReadyForNewRound))
            {
                UpdateState(GameManagerState.NewRound);
                firstUpdate = false;
            }
        }
        // Update opponents:
        if (state == GameManagerState.Deal)
            if (playerCardManager.state == CardSetManagerState.Select)
            {
                // Dealing ends when the local hand and every participating opponent's hand have
                // reached Select.
                if (opponents.All(x => x.Value.cardSetManager.state == CardSetManagerState.Select || !x.Value.participatingThisRound))
                {
                    UpdateState(GameManagerState.DealDone);
                }
            }

        if (state == GameManagerState.ShuffleCards && Time.time - shuffleStartTime >= shuffleLength)
        {
            UpdateState(GameManagerState.Deal);
        }
        // A win waits 0.5 s before the banner; any other result waits 2 s.
        if (state == GameManagerState.ShowResults)
        {
            if (roundWon)
            {
                showResultsLength = 0.5f;
            }
            else
            {
                showResultsLength = 2;
            }
            if (Time.time - showResultsStartTime >= showResultsLength)
            {
                TriggerWinLoose();
                UpdateState(GameManagerState.ShowWinLoose);
            }
        }
        // ManageCoins is set before UpdateCoins runs, and Update leaves it once the count-up
        // reports Done.
        if (state == GameManagerState.ShowWinLoose && Time.time - showWinLooseStartTime >= showWinLooseLength)
        {
            UpdateState(GameManagerState.ManageCoins);
            UpdateCoins();
        }
        if (state == GameManagerState.ShowWinnerRemoveUI)
        {
            if (Time.time - showWinnerRemoveUIStartTime >= showWinnerRemoveUILength)
            {
                UpdateState(GameManagerState.ShowWinner);
            }
        }
        if (state == GameManagerState.ShowWinner)
        {
            if (Time.time - showWinnerStartTime >= showWinnerLength)
            {
                TransitionToMainMenu();
            }
        }
        if (state == GameManagerState.ManageCoins && coinCountUp.state == CoinCountUpState.Done)
        {
            UpdateState(GameManagerState.WaitAfterCoins);
        }
        if (state == GameManagerState.WaitAfterCoins && Time.time - WaitAfterCoinsStartTime >= WaitAfterCoinsLength)
        {
            DisplayCoinsDone();
        }
        if (state == GameManagerState.WaitingForOpponents)
        {
            if (opponents.All(x => x.Value.isReadyForNewRound || !x.Value.participatingThisRound) || !multiplayer || useBots)
            {
                UpdateState(GameManagerState.NewRound);
            }
        }
        // Scoring waits until every hand has finished ordering. IsPlayerWinner runs inside the log
        // call, so it is evaluated once here.
        if (state == GameManagerState.WaitingForDoneSignal && playerCardManager.state == CardSetManagerState.Done)
        {
            if (opponents.All(x => x.Value.cardSetManager.state == CardSetManagerState.Done || !x.Value.participatingThisRound))
            {
                Debug.Log("Winner is " + (IsPlayerWinner()? "Player":"Opponent") + ": " + winnerId);
                UpdateState(GameManagerState.ShowResults);
            }
        }
        // Online scoring starts once every participating hand is either waiting for the others or
        // already Done.
        if (state == GameManagerState.WaitingForWaitingForDrawSignal && playerCardManager.state == CardSetManagerState.WaitingForOpponentDrawHold)
        {
            if (opponents.All(x => x.Value.cardSetManager.state == CardSetManagerState.WaitingForOpponentDrawHold || x.Value.cardSetManager.state == CardSetManagerState.Done || !x.Value.participatingThisRound))
            {
                ScoreTesting();

                playerCardManager.UpdateState(CardSetManagerState.OrderCardsAndCalculareScore);
                UpdateOpponentsState(CardSetManagerState.OrderCardsAndCalculareScore);
                UpdateState(GameManagerState.WaitingForDoneSignal);
            }
        }
        // Offline lead-in: after one second the start clip plays and the first round begins.
        if (state == GameManagerState.BeforeNewRound && Time.time - newRoundStartTime >= newRoundLength)
        {
            audioSource.PlayOneShot(letsStartClip);
            UpdateState(GameManagerState.NewRound);
        }
        if (state == GameManagerState.GameOverCardsMovedLeft)
        {
            if(Time.time - gameOverCardsMovedLeftStartTime >= gameOverCardsMovedLeftLength)
            {
                TransitionToMainMenu();
            }
        }
        // GameOver is left once the local hand and all participating opponents' hands have reached
        // None.
        if (state == GameManagerState.GameOver)
        {
            if(playerCardManager.state == CardSetManagerState.None)
                if(opponents.All(x => x.Value.cardSetManager.state == CardSetManagerState.None || !x.Value.participatingThisRound))
                {
                    UpdateState(GameManagerState.GameOverCardsMovedLeft);
                }
        }
    }

    public void ScoreTesting()
    {
    }

    /// <summary>
    /// Adds one coin to whoever holds winnerId: the local balance if it matches playerId, otherwise
    /// the first entry with that id.
    /// </summary>
    public static void AddCoinToWinner()
    {
        if (playerId == instance.winnerId)
        {
            instance.myCoins++;
            instance.playerCoins.SetInstant(instance.myCoins);
        }
        else
        {
            var opponent = instance.opponents.FirstOrDefault(x => x.Value.id == instance.winnerId).Value;
            opponent.AddCoinsInstant(1);
        }
    }

    /// <summary>
    /// Changes the balance and animates the display, unlike the static helpers, which set the
    /// display instantly.
    /// </summary>
    private void AddCoins(int coins)
    {
        myCoins += coins;
        playerCoins.Set(myCoins);
    }

    /// <summary>
    /// Takes one coin from the local balance and updates the display at once.
    /// </summary>
    public static void SubtractCoin()
    {
        instance.myCoins--;
        instance.playerCoins.SetInstant(instance.myCoins);
    }

    /// <summary>
    /// Returns when the camera is already up, and MoveCamDown mirrors this, so repeated calls do
    /// not replay the animations.
    /// </summary>
    public static void MoveCamUp()
    {
        if (instance.cameraUp) return;

        instance.cameraUp = true;
        foreach (var item in instance.cameraUpanims)
        {
            item.Play("Cam Up");
        }
    }

    public static void MoveCamDown()
    {
        if (!instance.cameraUp) return;

        instance.cameraUp = false;
        foreach (var item in instance.cameraUpanims)
        {
            item.Play("Cam Down");
        }
    }

    
    /// <summary>
    /// Set from socket callbacks and read in Update. transitionToError leads to the Error scene,
    /// expectedClose suppresses that for deliberate closes, and connected triggers the first Hello.
    /// </summary>
    private bool transitionToError = false;
    private bool expectedClose = false;
    private bool connected;
}
