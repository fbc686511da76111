// Stand-in for the Discord GameSDK: a client that prints the presence it is given and delivers
// the join, invite and join request events that the host raises.
using System;

namespace Discord
{
    public enum Result
    {
        Ok
    }

    public enum CreateFlags
    {
        NoRequireDiscord = 1
    }

    public enum LogLevel
    {
        Debug
    }

    public delegate void SetLogHookHandler(LogLevel level, string message);

    public class Discord
    {
        private ActivityManager activityManager = new ActivityManager();
        private SetLogHookHandler logHook;
        private bool disposed;

        public Discord(long clientId, ulong flags)
        {
            Console.WriteLine("Discord: client for application " + clientId);
        }

        public void SetLogHook(LogLevel minLevel, SetLogHookHandler hook)
        {
            logHook = hook;
        }

        public ActivityManager GetActivityManager()
        {
            return activityManager;
        }

        /// <summary>
        /// Delivers the events raised since the last call to their handlers.
        /// </summary>
        public void RunCallbacks()
        {
            if (disposed) return;
            while (ActivityManager.raised.TryDequeue(out Action<ActivityManager> deliver))
            {
                logHook?.Invoke(LogLevel.Debug, "delivering an activity event");
                deliver(activityManager);
            }
        }

        public void Dispose()
        {
            disposed = true;
        }
    }
}
