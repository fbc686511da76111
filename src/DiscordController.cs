/*
 * Shows the game's status as Discord rich presence and routes Discord join requests and invites
 * into the lobby code. Start builds the client from the id in GameSettings. If that fails, Client
 * stays null and every public method, Update and OnDestroy return early, so the game runs without
 * it. The presence lives in ClientActivity, and UpdateActivity resends it whole after each change.
 * Update pumps RunCallbacks every frame, which delivers the join events, and disposes of the
 * client if pumping throws.
 */
using Discord;
using System;
using UnityEngine;

public class DiscordController : MonoBehaviour
{
    private string ApplicationID = "REMOVED";
    private Discord.Discord Client;
    /// <summary>
    /// The start timestamp is taken when the component is created, so the elapsed time shown counts
    /// from then.
    /// </summary>
    private Activity ClientActivity = new Activity
    {
        State = "Main Menu",
        Details = null,

        Timestamps =
        {
            Start = new DateTimeOffset(DateTime.UtcNow).ToUnixTimeSeconds(),
        },
        Assets =
        {
            LargeImage = "picture_poker",
            LargeText = "Picture Poker",
        },
        Instance = true,
    };

    public static DiscordController instance;

    void Awake()
    {
        // Only the first component to wake becomes instance.
        if (!instance)
        {
            instance = this;
        }
        else
        {
            return;
        }
    }

    // Start is called before the first frame update
    void Start()
    {
        Debug.Log("Discord: init");
        // The id comes from the settings, loaded here whichever Start runs first.
        GameSettings.Load();
        ApplicationID = GameSettings.instance.discordApplicationId;

        try
        {
            // Parse throws on a non-numeric id, which lands in the catch with Client null.
            Client = new Discord.Discord(System.Int64.Parse(ApplicationID), (System.UInt64)Discord.CreateFlags.NoRequireDiscord);
        }
        catch (System.Exception exception)
        {
            Debug.LogError(string.Format("Discord Init: Error, Closing client: {0}", exception));
            Client = null;
        }

        if (Client == null) return;

        Client.SetLogHook(Discord.LogLevel.Debug, (level, message) =>
        {
            Debug.Log(string.Format("Discord: Log [{0}] {1}", level, message));
        });

        Client.GetActivityManager().OnActivityInvite += (Discord.ActivityActionType type, ref Discord.User user, ref Discord.Activity activity) =>
        {
            Debug.Log("Joining user " + user.Username + " in " + activity.Party.Id);
            Debug.Log("Discord: OnActivityInvite");
            if (type == ActivityActionType.Join)
            {
                JoinLobby(activity.Party.Id);
            }
        };
        
        Client.GetActivityManager().OnActivityJoin += (string secret) =>
        {
            // UpdateLobby builds the join secret as lobbyCode + " join". Taking the first four
            // characters gives the code back when it is four long, for example "ABCD join" to
            // "ABCD".
            JoinLobby(secret.Substring(0, 4));
        };
        Client.GetActivityManager().OnActivityJoinRequest += (ref Discord.User user) =>
        {
            Debug.Log("User " + user.Username + " wants to join. We're currently just accepting everything ;)");
            // The reply is No while a game is running or the current lobby already holds four or
            // more players, and Yes otherwise.
            Client.GetActivityManager().SendRequestReply(user.Id, (GameManager.inGame || MenuController.instance.currentLobby.players.Count >= 4) ? ActivityJoinRequestReply.No : ActivityJoinRequestReply.Yes, (Discord.Result result) =>
            {
                Debug.Log(string.Format("Discord: SendRequestReply {0}", result));
            });
        };

        UpdateActivity();
    }

    void JoinLobby(string id)
    {
        // Mid-game, the game is quit and the id is stored in MenuController.lobbyToJoin instead of
        // being joined now.
        if (GameManager.inGame == true)
        {
            GameManager.instance.QuitGame();
            MenuController.lobbyToJoin = id;
        } else
        {
            MenuController.instance.JoinLobby(id, true);
        }
    }

    private void UpdateActivity()
    {
        Client.GetActivityManager().UpdateActivity(ClientActivity, (result) =>
        {
            //call back
            Debug.Log(string.Format("Discord: Update Activity {0}", result));
        });
    }

    public void UpdateActivityText(string title = null, string subtitle = null)
    {
        if (Client == null) return;

        ClientActivity.State = title;
        ClientActivity.Details = subtitle;
        UpdateActivity();
    }

    public void PartyLeft()
    {
        if (Client == null) return;

        // Empty party and secrets replace the lobby data set by UpdateLobby.
        ClientActivity.Party = new ActivityParty();
        ClientActivity.Secrets = new ActivitySecrets();
        UpdateActivity();
    }

    public void UpdateLobby(string lobbyCode, int currentPlayerCount, int maxPlayerCount = 4)
    {
        if (Client == null) return;

        ClientActivity.Party = new ActivityParty()
        {
            Id = lobbyCode,
            Size = new PartySize()
            {
                CurrentSize = currentPlayerCount,
                MaxSize = maxPlayerCount,
            },
            Privacy = ActivityPartyPrivacy.Public,
        };
        ClientActivity.Secrets = new ActivitySecrets()
        {
            Join = lobbyCode + " join"
        };
        UpdateActivity();
    }

    // Update is called once per frame
    void Update()
    {
        if (Client == null)
        {
            return;
        }

        try
        {
            Client.RunCallbacks();
        }
        catch (System.Exception exception)
        {
            Debug.LogError(string.Format("Discord: Error, Closing client: {0}", exception));
            Client.Dispose();
            Client = null;
        }
    }

    private void OnDestroy()
    {
        if (Client == null)
        {
            return;
        }

        Client.Dispose();
        Client = null;
    }
}
