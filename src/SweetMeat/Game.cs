/*
 * Turns the server's title data and catalog into static settings that the rest of the game reads.
 * ParseTitleData replaces every setting and chunk list, loading each chunk prefab by name from
 * Resources, and can then notify movementInfoListeners. SetCharacters rebuilds the character table
 * from the catalog and keeps Session.Character pointing at an entry of the new table. Both methods
 * assign new collections rather than clearing the old ones, so a reference kept elsewhere to an
 * old list still sees the old contents.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using PlayFab.ClientModels;
using PlayFab.Json;
using UnityEngine;

namespace SweetMeat
{
    /// <summary>
    /// Game settings from the server. Title data keys: "MovementInfo" and "TerrainInfo" (JSON objects
    /// with the fields of those classes), "CharacterDefaultStrength", "MysteryBoxCost",
    /// "MinRunsNeededToOfferAdrenalineShot" (numbers), the chunk lists "initialChunks", "easyChunks",
    /// "mediumChunks", "hardChunks", "restChunks", "billboardChunks" (comma-separated prefab names
    /// under Resources/Chunks/) and "threatChunks" (a JSON object from a threat's chunk set name to
    /// such a list). Characters come from the catalog items of class "Character".
    /// </summary>
    public static class Game
    {
        /// <summary>
        /// Invoked only at the end of ParseTitleData when notify is true, after every setting has
        /// been replaced.
        /// </summary>
        public static Action movementInfoListeners;

        /// <summary>
        /// Each list holds only the prefabs that were found, so a list can be shorter than its name
        /// list, or empty.
        /// </summary>
        public static List<GameObject> initialChunks = new List<GameObject>();
        public static List<GameObject> easyChunks = new List<GameObject>();
        public static List<GameObject> mediumChunks = new List<GameObject>();
        public static List<GameObject> hardChunks = new List<GameObject>();
        public static List<GameObject> restChunks = new List<GameObject>();
        public static List<GameObject> billboardChunks = new List<GameObject>();
        /// <summary>
        /// Keyed by a threat's chunk set name, as given in the "threatChunks" JSON.
        /// </summary>
        public static Dictionary<string, List<GameObject>> threatChunks = new Dictionary<string, List<GameObject>>();

        private static MovementInfo movementInfo = new MovementInfo();
        private static TerrainInfo terrainInfo = new TerrainInfo();
        private static Dictionary<string, Character> characters = new Dictionary<string, Character>();
        private static float characterDefaultStrength;
        private static int mysteryBoxCost;
        private static int minRunsNeededToOfferAdrenalineShot;

        public static MovementInfo MovementInfo { get { return movementInfo; } }
        public static TerrainInfo TerrainInfo { get { return terrainInfo; } }
        public static Dictionary<string, Character> Characters { get { return characters; } }
        public static float CharacterDefaultStrength { get { return characterDefaultStrength; } }
        public static int MysteryBoxCost { get { return mysteryBoxCost; } }
        public static int MinRunsNeededToOfferAdrenalineShot { get { return minRunsNeededToOfferAdrenalineShot; } }

        /// <summary>
        /// A missing key or a value that does not parse throws, as with "minBuildRequired".
        /// </summary>
        public static void ParseTitleData(Dictionary<string, string> titleData, bool notify)
        {
            // Each field is assigned as soon as its value parses, so a throw partway through
            // leaves the earlier fields with new values and the later ones with those of the
            // previous call.
            movementInfo = JsonWrapper.DeserializeObject<MovementInfo>(titleData["MovementInfo"]);
            terrainInfo = JsonWrapper.DeserializeObject<TerrainInfo>(titleData["TerrainInfo"]);
            // The invariant culture keeps "1.5" parsing the same on devices whose locale uses a
            // decimal comma.
            characterDefaultStrength = float.Parse(titleData["CharacterDefaultStrength"], CultureInfo.InvariantCulture);
            mysteryBoxCost = int.Parse(titleData["MysteryBoxCost"]);
            minRunsNeededToOfferAdrenalineShot = int.Parse(titleData["MinRunsNeededToOfferAdrenalineShot"]);

            initialChunks = Prefabs(titleData["initialChunks"]);
            easyChunks = Prefabs(titleData["easyChunks"]);
            mediumChunks = Prefabs(titleData["mediumChunks"]);
            hardChunks = Prefabs(titleData["hardChunks"]);
            restChunks = Prefabs(titleData["restChunks"]);
            billboardChunks = Prefabs(titleData["billboardChunks"]);
            // A new dictionary, so chunk sets that are no longer in the data do not carry over
            // from an earlier call.
            threatChunks = new Dictionary<string, List<GameObject>>();
            foreach (var pair in JsonWrapper.DeserializeObject<Dictionary<string, string>>(titleData["threatChunks"]))
            {
                threatChunks[pair.Key] = Prefabs(pair.Value);
            }

            if (notify && movementInfoListeners != null)
            {
                movementInfoListeners();
            }
        }

        /// <summary>
        /// The session character is swapped for its new data, or set to the first free character
        /// when it has none or is no longer sold.
        /// </summary>
        public static void SetCharacters(List<CatalogItem> catalog, bool notify)
        {
            // On a duplicate handler, the later catalog item replaces the earlier one.
            characters = new Dictionary<string, Character>();
            Character first = null;
            for (int i = 0; i < catalog.Count; i++)
            {
                if (catalog[i].ItemClass != "Character")
                {
                    continue;
                }
                Character character = new Character(catalog[i]);
                characters[character.Handler] = character;
                // Keeps the first character in catalog order unless it has a price, then takes the
                // first free one. With prices 50, 0, 0 the second item is chosen; with no free
                // character it stays the first; with no characters it stays null.
                if (first == null || (first.Price > 0 && character.Price == 0))
                {
                    first = character;
                }
            }
            // The out argument overwrites Session.Character even on a miss, which leaves it null,
            // and first then takes its place.
            if (Session.Character == null || !characters.TryGetValue(Session.Character.Handler, out Session.Character))
            {
                Session.Character = first;
            }
        }

        public static string GetKindName(int kind)
        {
            switch (kind)
            {
                case Character.RareKind: return I18N.UI.Get("rare");
                case Character.LegendaryKind: return I18N.UI.Get("legendary");
                // Any other kind value, including an unknown one, is shown as common.
                default: return I18N.UI.Get("common");
            }
        }

        private static List<GameObject> Prefabs(string names)
        {
            var prefabs = new List<GameObject>();
            // Empty entries are dropped and names are trimmed, so "a, b,,c" loads a, b and c.
            foreach (string name in names.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                GameObject prefab = Resources.Load<GameObject>("Chunks/" + name.Trim());
                if (prefab == null)
                {
                    // A missing prefab is logged and skipped instead of throwing.
                    Debug.LogError("Missing chunk prefab Chunks/" + name.Trim());
                }
                else
                {
                    prefabs.Add(prefab);
                }
            }
            return prefabs;
        }
    }
}
