// Stand-in for Unity's Application, Screen and SystemInfo (engine not available here).
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        // Host-facing: set by Quit.
        public static bool quitRequested;

        public static bool isShowingSplashScreen
        {
            get { return false; }
        }

        public static string temporaryCachePath
        {
            get { return Folder("cache"); }
        }

        private static string Folder(string name)
        {
            string path = Path.Combine(Path.GetTempPath(), "GameStandIn", name);
            Directory.CreateDirectory(path);
            return path;
        }

        public static void OpenURL(string url)
        {
            // This only logs, where Unity opens the address in the platform's browser or handler.
            Debug.Log("[OpenURL] " + url);
        }

        public static void Quit()
        {
            // Nothing exits here, where Unity ends the player.
            quitRequested = true;
            Debug.Log("[Quit]");
        }
    }

    public static class Screen
    {
        public static int width
        {
            get { return 1920; }
        }

        public static int height
        {
            get { return 1080; }
        }

        public static float dpi
        {
            get { return 400f; }
        }
    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier
        {
            get
            {
                int hash = 17;
                foreach (char c in Environment.MachineName)
                {
                    hash = hash * 31 + c;
                }
                return "device-" + hash.ToString("x8");
            }
        }

        public static string deviceModel
        {
            get { return "StandIn Phone"; }
        }

        public static string operatingSystem
        {
            get { return "Android OS 6.0 (stand-in)"; }
        }
    }
}
