// Stand-in for the Discord GameSDK's activity manager: presence goes to stdout, and the events
// that the host raises wait for the next Discord.RunCallbacks.
using System;
using System.Collections.Concurrent;

namespace Discord
{
    public enum ActivityActionType
    {
        Join = 1
    }

    public enum ActivityJoinRequestReply
    {
        No,
        Yes
    }

    public enum ActivityPartyPrivacy
    {
        Public = 1
    }

    public struct User
    {
        public long Id;
        public string Username;
    }

    public struct ActivityTimestamps
    {
        public long Start;
    }

    public struct ActivityAssets
    {
        public string LargeImage;
        public string LargeText;
    }

    public struct PartySize
    {
        public int CurrentSize;
        public int MaxSize;
    }

    public struct ActivityParty
    {
        public string Id;
        public PartySize Size;
        public ActivityPartyPrivacy Privacy;
    }

    public struct ActivitySecrets
    {
        public string Join;
    }

    public struct Activity
    {
        public string State;
        public string Details;
        public ActivityTimestamps Timestamps;
        public ActivityAssets Assets;
        public ActivityParty Party;
        public ActivitySecrets Secrets;
        public bool Instance;
    }

    public class ActivityManager
    {
        public delegate void UpdateActivityHandler(Result result);
        public delegate void SendRequestReplyHandler(Result result);
        public delegate void ActivityInviteHandler(ActivityActionType type, ref User user, ref Activity activity);
        public delegate void ActivityJoinHandler(string secret);
        public delegate void ActivityJoinRequestHandler(ref User user);

        public event ActivityInviteHandler OnActivityInvite;
        public event ActivityJoinHandler OnActivityJoin;
        public event ActivityJoinRequestHandler OnActivityJoinRequest;

        /// <summary>
        /// Events raised by the host, waiting for the next RunCallbacks of a live client.
        /// </summary>
        internal static ConcurrentQueue<Action<ActivityManager>> raised = new ConcurrentQueue<Action<ActivityManager>>();

        /// <summary>
        /// Here the activity is only printed and the callback runs at once with Result.Ok, inside
        /// this call; the Discord GameSDK hands it to the Discord client and calls back later, from
        /// RunCallbacks, with the client's result.
        /// </summary>
        public void UpdateActivity(Activity activity, UpdateActivityHandler callback)
        {
            Console.WriteLine(string.Format("Discord: activity state \"{0}\", details \"{1}\", party \"{2}\" {3}/{4}, join secret \"{5}\"",
                activity.State, activity.Details, activity.Party.Id, activity.Party.Size.CurrentSize, activity.Party.Size.MaxSize, activity.Secrets.Join));
            callback(Result.Ok);
        }

        /// <summary>
        /// The reply is likewise only printed, and the callback gets Result.Ok at once instead of
        /// waiting for RunCallbacks as in the GameSDK.
        /// </summary>
        public void SendRequestReply(long userId, ActivityJoinRequestReply reply, SendRequestReplyHandler callback)
        {
            Console.WriteLine("Discord: join request of user " + userId + " answered " + reply);
            callback(Result.Ok);
        }

        /// <summary>
        /// The player joins from Discord with a party's join secret.
        /// </summary>
        public static void RaiseJoin(string secret)
        {
            raised.Enqueue(m => m.OnActivityJoin?.Invoke(secret));
        }

        /// <summary>
        /// The player accepts an invite to join the party partyId.
        /// </summary>
        public static void RaiseInvite(string partyId)
        {
            raised.Enqueue(m =>
            {
                User user = new User();
                Activity activity = new Activity();
                activity.Party.Id = partyId;
                m.OnActivityInvite?.Invoke(ActivityActionType.Join, ref user, ref activity);
            });
        }

        /// <summary>
        /// Another user asks to join the player's party.
        /// </summary>
        public static void RaiseJoinRequest(long userId, string username)
        {
            raised.Enqueue(m =>
            {
                User user = new User { Id = userId, Username = username };
                m.OnActivityJoinRequest?.Invoke(ref user);
            });
        }
    }
}
