using Fabric.Twitter;

namespace SweetMeat
{
    /// <summary>
    /// Posts texts through the Twitter composer. Without a Twitter session the player logs in first
    /// (which also links the game account); the text is composed only if that login succeeds.
    /// </summary>
    public static class Sharer
    {
        private static string pendingText;

        public static void ShareTextOnTwitter(string text)
        {
            if (Twitter.Session != null)
            {
                Twitter.Compose(text, null, null, null);
                return;
            }
            // Removed first so repeated shares while logging in keep one pair of handlers; the last
            // text wins.
            pendingText = text;
            StopWaiting();
            Backend.twitterSuccessfulConnectionListeners += LoggedIn;
            Backend.twitterFailedConnectionListeners += StopWaiting;
            Backend.LoginWithTwitter();
        }

        private static void LoggedIn()
        {
            StopWaiting();
            Twitter.Compose(pendingText, null, null, null);
        }

        private static void StopWaiting()
        {
            Backend.twitterSuccessfulConnectionListeners -= LoggedIn;
            Backend.twitterFailedConnectionListeners -= StopWaiting;
        }
    }
}
