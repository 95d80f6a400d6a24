using System;
using System.Collections.Generic;
using System.Globalization;
using PlayFab.Json;
using UnityEngine;

namespace SweetMeat
{
    /// <summary>
    /// The game's texts by language. Each language is one file, Resources/I18N/{culture}.json, holding
    /// one object per bundle: {"UI": {"key": "text"}, "Dialogs": {...}}. The chosen language is kept
    /// in PlayerPrefs; the first start takes the system language when there is a file for it.
    /// </summary>
    public static class I18N
    {
        const string LANGUAGE_KEY = "language";

        /// <summary>
        /// The languages the selector offers, in its order.
        /// </summary>
        public static readonly string[] Languages = { "en", "es" };

        public static Action<string> cultureChangeListeners;

        private static string culture;
        private static Dictionary<string, I18NBundle> bundles;

        public static string CultureInfoName
        {
            get
            {
                Load();
                return culture;
            }
        }

        public static I18NBundle UI { get { return Bundle("UI"); } }
        public static I18NBundle Dialogs { get { return Bundle("Dialogs"); } }
        public static I18NBundle DailyMissions { get { return Bundle("DailyMissions"); } }
        public static I18NBundle Tweets { get { return Bundle("Tweets"); } }
        public static I18NBundle CallToActions { get { return Bundle("CallToActions"); } }

        /// <summary>
        /// Switches language, keeps the choice and tells the listeners. Unknown names fall back to the
        /// first language.
        /// </summary>
        public static void SetCulture(string cultureInfoName)
        {
            if (Array.IndexOf(Languages, cultureInfoName) < 0)
            {
                cultureInfoName = Languages[0];
            }
            PlayerPrefs.SetString(LANGUAGE_KEY, cultureInfoName);
            culture = cultureInfoName;
            bundles = new Dictionary<string, I18NBundle>();
            TextAsset file = Resources.Load<TextAsset>("I18N/" + cultureInfoName);
            if (file == null)
            {
                Debug.LogError("Missing language file I18N/" + cultureInfoName);
            }
            else
            {
                var data = JsonWrapper.DeserializeObject<Dictionary<string, Dictionary<string, string>>>(file.text);
                foreach (var pair in data)
                {
                    bundles[pair.Key] = new I18NBundle(pair.Value);
                }
            }
            if (cultureChangeListeners != null)
            {
                cultureChangeListeners(cultureInfoName);
            }
        }

        private static void Load()
        {
            if (culture != null)
            {
                return;
            }
            string name = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
            SetCulture(PlayerPrefs.GetString(LANGUAGE_KEY, name));
        }

        private static I18NBundle Bundle(string name)
        {
            Load();
            I18NBundle bundle;
            if (!bundles.TryGetValue(name, out bundle))
            {
                bundle = new I18NBundle(null);
                bundles[name] = bundle;
            }
            return bundle;
        }
    }
}
