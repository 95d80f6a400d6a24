using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using SweetMeat;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Plays Unity's part: builds the boot scene, registers the content of the other scenes and runs
/// frames of a fixed 1/60 s of game time, driven by commands (wait, click, tap, hold, key, show, quit).
/// </summary>
public static class Host
{
    public const float FRAME = Engine.FRAME;

    private static string loadedScenes;
    private static Dictionary<FieldInfo, object> initialStatics;
    private static readonly MethodInfo MEMBERWISE_CLONE = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

    /// <summary>
    /// Starts the game afresh: a new engine, the game's static state as at a process start, the
    /// scenes registered and the boot scene built.
    /// </summary>
    public static void Start()
    {
        ResetStatics(typeof(SceneController).Assembly);
        Engine.Reset();
        loadedScenes = null;

        Backend.successfulConnectionListeners += () => Console.WriteLine("[host] connected to the game server: " + Player.TweetCoins + " coins, high score " + Player.HighScore);
        Backend.failedConnectionListeners += () => Console.WriteLine("[host] the connection to the game server failed");

        Prefabs.Register();
        PreloaderScene.Register();
        PlayScene.Register();
        BootScene.Build();
    }

    /// <summary>
    /// Runs one command; returns false on quit, or once the game has quit, as the player then ends.
    /// </summary>
    public static bool Execute(string line)
    {
        int comment = line.IndexOf('#');
        if (comment >= 0)
        {
            line = line.Substring(0, comment);
        }
        string[] words = line.Trim().Split(new char[] { ' ', '\t' }, 2, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
        {
            return true;
        }
        string argument = words.Length > 1 ? words[1].Trim() : string.Empty;
        switch (words[0])
        {
            case "wait":
                Wait(float.Parse(argument, CultureInfo.InvariantCulture));
                break;
            case "click":
                if (!Click(argument))
                {
                    Console.WriteLine("[host] no active button named " + argument);
                }
                break;
            case "tap":
                Tap();
                break;
            case "hold":
                Hold(float.Parse(argument, CultureInfo.InvariantCulture));
                break;
            case "key":
                Key((KeyCode)Enum.Parse(typeof(KeyCode), argument));
                break;
            case "show":
                Console.Write(Show());
                break;
            case "quit":
                return false;
            default:
                Console.WriteLine("[host] unknown command: " + words[0]);
                break;
        }
        return !Application.quitRequested;
    }

    public static void Step()
    {
        Engine.Step(FRAME);
        string scenes = string.Empty;
        for (int i = 0; i < SceneManager.sceneCount; i++)
        {
            Scene scene = SceneManager.GetSceneAt(i);
            scenes += (i > 0 ? ", " : string.Empty) + scene.name + (scene == SceneManager.GetActiveScene() ? " (active)" : string.Empty);
        }
        if (scenes != loadedScenes)
        {
            loadedScenes = scenes;
            Console.WriteLine("[host] scenes: " + scenes);
        }
    }

    public static void Wait(float seconds)
    {
        int frames = Mathf.RoundToInt(seconds / FRAME);
        for (int i = 0; i < frames && !Application.quitRequested; i++)
        {
            Step();
        }
    }

    /// <summary>
    /// Presses the active button of that name, as a touch on it would; false if there is none. While
    /// the dialogs' shadow is up (a dialog or the loading gears), it takes every touch but the
    /// dialog's own.
    /// </summary>
    public static bool Click(string name)
    {
        DialogsManager dialogs = UnityEngine.Object.FindObjectOfType<DialogsManager>();
        bool shadowUp = dialogs != null && ((GameObject)Wiring.Get(dialogs, "shadowObj")).GetComponent<CanvasGroup>().blocksRaycasts;
        foreach (GameObject gameObject in AllObjects())
        {
            Button button = gameObject.GetComponent<Button>();
            if ((gameObject.name == name || (gameObject.transform.parent != null && gameObject.transform.parent.name == name)) && button != null && button.enabled && button.interactable && OnScreen(gameObject, true)
                && (!shadowUp || gameObject.transform.IsChildOf(((GameObject)Wiring.Get(dialogs, "dialogObj")).transform)))
            {
                button.onClick.Invoke();
                Step();
                return true;
            }
        }
        return false;
    }

    public static void Tap()
    {
        UnityEngine.Input.SetTouch(true);
        Step();
        UnityEngine.Input.SetTouch(false);
        Step();
    }

    public static void Hold(float seconds)
    {
        UnityEngine.Input.SetTouch(true);
        Wait(seconds);
        UnityEngine.Input.SetTouch(false);
        Step();
    }

    public static void Key(KeyCode key)
    {
        UnityEngine.Input.SetKey(key, true);
        Step();
        UnityEngine.Input.SetKey(key, false);
        Step();
    }

    /// <summary>
    /// What is on screen: the active UI objects, buttons and texts, one a line, with their path.
    /// </summary>
    public static string Show()
    {
        StringBuilder builder = new StringBuilder();
        builder.AppendLine("[show] scene " + SceneManager.GetActiveScene().name);
        foreach (GameObject gameObject in AllObjects())
        {
            if (!OnScreen(gameObject, false))
            {
                continue;
            }
            Text text = gameObject.GetComponent<Text>();
            Button button = gameObject.GetComponent<Button>();
            if (text != null && text.enabled && !string.IsNullOrEmpty(text.text))
            {
                builder.AppendLine("  " + PathOf(gameObject) + ": \"" + text.text.Replace("\n", "\\n") + "\"");
            }
            else if (button != null && button.enabled)
            {
                builder.AppendLine("  " + PathOf(gameObject) + " [button]");
            }
            else if (gameObject.name == "handGO")
            {
                builder.AppendLine("  " + PathOf(gameObject) + " [tutorial hand]");
            }
        }
        return builder.ToString();
    }

    /// <summary>
    /// Every object of every loaded scene, parents before children.
    /// </summary>
    public static List<GameObject> AllObjects()
    {
        List<GameObject> objects = new List<GameObject>();
        for (int i = 0; i < SceneManager.sceneCount; i++)
        {
            foreach (GameObject root in SceneManager.GetSceneAt(i).GetRootGameObjects())
            {
                Collect(root.transform, objects);
            }
        }
        return objects;
    }

    public static GameObject Find(string name)
    {
        foreach (GameObject gameObject in AllObjects())
        {
            if (gameObject.name == name)
            {
                return gameObject;
            }
        }
        return null;
    }

    /// <summary>
    /// Active, and not faded out (or, for a press, not made non-interactable) by a CanvasGroup above it.
    /// </summary>
    private static bool OnScreen(GameObject gameObject, bool pressable)
    {
        if (!gameObject.activeInHierarchy)
        {
            return false;
        }
        PlaySceneController play = UnityEngine.Object.FindObjectOfType<PlaySceneController>();
        Dictionary<RectTransform, Vector2> inPositions = play != null ? (Dictionary<RectTransform, Vector2>)Wiring.Get(play, "inPositions") : null;
        Dictionary<RectTransform, Vector2> outPositions = play != null ? (Dictionary<RectTransform, Vector2>)Wiring.Get(play, "outPositions") : null;
        TerrainBuilder terrain = UnityEngine.Object.FindObjectOfType<TerrainBuilder>();
        if (terrain != null && inPositions != null)
        {
            // The terrain slides its tweet display and threat icon in and out the same way.
            inPositions = new Dictionary<RectTransform, Vector2>(inPositions);
            outPositions = new Dictionary<RectTransform, Vector2>(outPositions);
            foreach (string panel in new string[] { "tweetDisplay", "threatIcon" })
            {
                RectTransform rect = (RectTransform)Wiring.Get(terrain, panel + "Transform");
                if (rect != null)
                {
                    inPositions[rect] = (Vector2)Wiring.Get(terrain, panel + "InPosition");
                    outPositions[rect] = (Vector2)Wiring.Get(terrain, panel + "OutPosition");
                }
            }
        }
        for (Transform transform = gameObject.transform; transform != null; transform = transform.parent)
        {
            CanvasGroup group = transform.GetComponent<CanvasGroup>();
            if (group != null && (group.alpha < 0.01f || (pressable && !group.interactable)))
            {
                return false;
            }
            // A panel the play screen slid out is off screen: nearer its out-position than its in-position.
            RectTransform rect = transform as RectTransform;
            if (rect != null && inPositions != null && inPositions.ContainsKey(rect) && outPositions.ContainsKey(rect)
                && Vector2.Distance(rect.anchoredPosition, outPositions[rect]) < Vector2.Distance(rect.anchoredPosition, inPositions[rect]))
            {
                return false;
            }
        }
        return true;
    }

    private static void Collect(Transform transform, List<GameObject> objects)
    {
        objects.Add(transform.gameObject);
        for (int i = 0; i < transform.childCount; i++)
        {
            Collect(transform.GetChild(i), objects);
        }
    }

    private static string PathOf(GameObject gameObject)
    {
        Transform parent = gameObject.transform.parent;
        return parent == null ? gameObject.name : PathOf(parent.gameObject) + "/" + gameObject.name;
    }

    /// <summary>
    /// Puts every static field of the game back as a new process has it, so that each start, and so
    /// each test, begins from the same state: the first call records the values the static
    /// constructors give, later calls put back copies of them.
    /// </summary>
    private static void ResetStatics(Assembly assembly)
    {
        if (initialStatics == null)
        {
            initialStatics = new Dictionary<FieldInfo, object>();
            foreach (Type type in assembly.GetTypes())
            {
                if (type.IsGenericTypeDefinition)
                {
                    continue;
                }
                RuntimeHelpers.RunClassConstructor(type.TypeHandle);
                foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!field.IsLiteral && (!field.IsInitOnly || !field.FieldType.IsValueType))
                    {
                        initialStatics[field] = Copy(field.GetValue(null));
                    }
                }
            }
        }
        foreach (KeyValuePair<FieldInfo, object> initial in initialStatics)
        {
            if (!initial.Key.IsInitOnly)
            {
                initial.Key.SetValue(null, Copy(initial.Value));
            }
            else if (initial.Value != null && !(initial.Value is string || initial.Value is Array || initial.Value is Type || initial.Value is UnityEngine.Object))
            {
                // A read-only field keeps its object: its fields are put back instead.
                object current = initial.Key.GetValue(null);
                for (Type type = current.GetType(); type != null; type = type.BaseType)
                {
                    foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        field.SetValue(current, Copy(field.GetValue(initial.Value)));
                    }
                }
            }
        }
    }

    private static object Copy(object value)
    {
        if (value == null || value is string || value is Delegate || value is Type || value is UnityEngine.Object || value.GetType().IsPrimitive || value.GetType().IsEnum)
        {
            return value is Delegate ? null : value;
        }
        Array array = value as Array;
        if (array != null)
        {
            Array copy = (Array)array.Clone();
            for (int i = 0; i < copy.Length; i++)
            {
                copy.SetValue(Copy(copy.GetValue(i)), i);
            }
            return copy;
        }
        object clone = MEMBERWISE_CLONE.Invoke(value, null);
        for (Type type = value.GetType(); type != null; type = type.BaseType)
        {
            foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (!field.FieldType.IsValueType)
                {
                    field.SetValue(clone, Copy(field.GetValue(value)));
                }
            }
        }
        return clone;
    }
}
