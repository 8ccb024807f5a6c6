using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The host's part of the player: starts a play session with the game's scenes, runs frames and
/// carries out typed commands (press, hold, wait, click, drag, menu, screen, quit).
/// </summary>
public class GameHost
{
    static Dictionary<FieldInfo, object> staticSnapshot;
    readonly StringBuilder output = new StringBuilder();

    public static readonly string[] Commands =
    {
        "press <key>              press and release a key (E, Q, Tab, Escape, X, Z, 1-9, W, A, S, D, Return)",
        "hold <key> <seconds>     hold a key down",
        "wait <seconds>           let the game run",
        "click <button>           click a button, by object name or label",
        "drag <item> <slot>       drag an item onto a slot (\"none\": drop it over nothing)",
        "menu <object> <command>  run an inspector [ContextMenu] command",
        "screen                   show the UI texts and the visible world objects",
        "quit                     end the run",
    };

    public bool Quit => Engine.QuitRequested;

    /// <summary>
    /// A fresh play session, as pressing Play in the editor: engine and the game's static fields
    /// reset (Unity's domain reload), scenes registered in build order, the first scene loaded.
    /// </summary>
    public void Start(string sceneName = null)
    {
        Engine.Reset();
        DomainReload();
        SceneKit.ForgetAssets();
        Physics2D.gravity = Vector2.zero; // top-down project settings
        LayerMask.DefineLayer("Player", 6);
        LayerMask.DefineLayer("Enemy", 7);
        AudioSource.Played -= OnSoundPlayed;
        AudioSource.Played += OnSoundPlayed;
        SceneManager.RegisterScene("MainMenu", MainMenuScene.Build);
        SceneManager.RegisterScene("GameScene", GameScene.Build);
        SceneManager.LoadSceneNow(sceneName ?? "MainMenu");
        Engine.Frame();
    }

    static void OnSoundPlayed(AudioSource source, AudioClip clip) => Debug.Log($"[Sound] {source.name} plays {clip.name}");

    /// <summary>Static fields of the game's classes go back to their first values, as after a domain reload.</summary>
    static void DomainReload()
    {
        var types = typeof(SaveController).Assembly.GetTypes().Where(t => !t.IsGenericTypeDefinition).ToList();
        if (staticSnapshot == null)
        {
            staticSnapshot = new Dictionary<FieldInfo, object>();
            foreach (var t in types)
            {
                RuntimeHelpers.RunClassConstructor(t.TypeHandle);
                foreach (var f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                    if (!f.IsLiteral) staticSnapshot[f] = f.GetValue(null);
            }
            return;
        }
        foreach (var (f, value) in staticSnapshot)
        {
            object current = f.GetValue(null);
            if (current is IDictionary d && ReferenceEquals(current, value)) d.Clear();
            else if (current is IList l && ReferenceEquals(current, value) && !l.IsFixedSize) l.Clear();
            else if (!f.IsInitOnly) f.SetValue(null, value);
        }
    }

    /// <summary>Runs one command and the frames it takes; returns what it printed.</summary>
    public string Execute(string line)
    {
        output.Clear();
        var parts = Split(line);
        if (parts.Count == 0) return "";
        string cmd = parts[0].ToLowerInvariant();
        try
        {
            switch (cmd)
            {
                case "press":
                    Press(Key(parts[1]));
                    break;
                case "hold":
                    var key = Key(parts[1]);
                    Input.PressKey(key);
                    Engine.Run(Seconds(parts, 2, 0.5f));
                    Input.ReleaseKey(key);
                    Engine.Frame();
                    break;
                case "wait":
                    Engine.Run(Seconds(parts, 1, 1f));
                    break;
                case "click":
                    Click(string.Join(" ", parts.Skip(1)));
                    Engine.Frame();
                    break;
                case "drag":
                    var item = FindObject(parts[1]) ?? throw new ArgumentException($"No object '{parts[1]}'");
                    var slot = parts.Count > 2 && parts[2] != "none" ? FindObject(parts[2]) ?? throw new ArgumentException($"No object '{parts[2]}'") : null;
                    ExecuteEvents.Drag(item, slot);
                    Engine.Frame();
                    break;
                case "menu":
                    RunContextMenu(parts[1], string.Join(" ", parts.Skip(2)));
                    Engine.Frame();
                    break;
                case "screen":
                    Print(Screen());
                    break;
                case "quit":
                    Engine.QuitRequested = true;
                    break;
                case "help":
                    foreach (var c in Commands) Print(c);
                    break;
                default:
                    Print($"Unknown command '{parts[0]}'. Commands:");
                    foreach (var c in Commands) Print("  " + c);
                    break;
            }
        }
        catch (Exception e) when (e is ArgumentException || e is ArgumentOutOfRangeException || e is FormatException)
        {
            Print("Error: " + (e is ArgumentOutOfRangeException ? "missing argument" : e.Message));
        }
        return output.ToString();
    }

    void Print(string text)
    {
        Console.Out.WriteLine(text);
        output.AppendLine(text);
    }

    static void Press(KeyCode key)
    {
        Input.PressKey(key);
        Engine.Frame();
        Input.ReleaseKey(key);
        Engine.Frame();
    }

    static float Seconds(List<string> parts, int index, float fallback)
        => parts.Count > index ? float.Parse(parts[index], CultureInfo.InvariantCulture) : fallback;

    static KeyCode Key(string name)
    {
        if (name.Length == 1 && char.IsDigit(name[0])) return KeyCode.Alpha0 + (name[0] - '0');
        if (name.Equals("Enter", StringComparison.OrdinalIgnoreCase)) return KeyCode.Return;
        if (name.Equals("Esc", StringComparison.OrdinalIgnoreCase)) return KeyCode.Escape;
        if (Enum.TryParse(name, true, out KeyCode key)) return key;
        throw new ArgumentException($"Unknown key '{name}'");
    }

    static List<string> Split(string line)
    {
        var parts = new List<string>();
        var current = new StringBuilder();
        bool quoted = false;
        foreach (char c in line.Trim())
        {
            if (c == '"') { quoted = !quoted; continue; }
            if (char.IsWhiteSpace(c) && !quoted) { if (current.Length > 0) { parts.Add(current.ToString()); current.Clear(); } continue; }
            current.Append(c);
        }
        if (current.Length > 0) parts.Add(current.ToString());
        return parts;
    }

    /// <summary>
    /// An active object by name (an instance's "(Clone)" may be left out), by path ending
    /// ("Panel/Slot"), or the n-th of that name ("Slot#3").
    /// </summary>
    public static GameObject FindObject(string spec, bool includeInactive = false)
    {
        int index = 1;
        int hash = spec.LastIndexOf('#');
        if (hash > 0 && int.TryParse(spec.Substring(hash + 1), out int n)) { index = n; spec = spec.Substring(0, hash); }
        var matches = Engine.SceneRoots().SelectMany(r => r.GetComponentsInChildren<Transform>(includeInactive))
            .Where(t => t.name.Equals(spec, StringComparison.OrdinalIgnoreCase) || t.name.Equals(spec + "(Clone)", StringComparison.OrdinalIgnoreCase) || Path(t).EndsWith("/" + spec, StringComparison.OrdinalIgnoreCase))
            .Select(t => t.gameObject).ToList();
        return index >= 1 && index <= matches.Count ? matches[index - 1] : null;
    }

    static string Path(Transform t) => t.parent == null ? t.name : Path(t.parent) + "/" + t.name;

    void Click(string spec)
    {
        var buttons = Engine.SceneRoots().SelectMany(r => r.GetComponentsInChildren<Button>()).ToList();
        var button = FindObject(spec)?.GetComponent<Button>()
                     ?? buttons.FirstOrDefault(b => Label(b).Equals(spec, StringComparison.OrdinalIgnoreCase))
                     ?? buttons.FirstOrDefault(b => Label(b).StartsWith(spec, StringComparison.OrdinalIgnoreCase));
        if (button == null) throw new ArgumentException($"No button '{spec}' on screen");
        if (!button.Click()) Print($"'{Label(button)}' can't be clicked");
    }

    static string Label(Button b)
    {
        var tmp = b.GetComponentInChildren<TMP_Text>();
        if (tmp != null) return tmp.text;
        var text = b.GetComponentInChildren<Text>();
        return text != null ? text.text : b.name;
    }

    void RunContextMenu(string objectSpec, string label)
    {
        // The Inspector runs commands on inactive objects too.
        var go = FindObject(objectSpec, true) ?? throw new ArgumentException($"No object '{objectSpec}'");
        foreach (var mb in go.GetComponents<MonoBehaviour>())
            foreach (var m in mb.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                if (m.GetCustomAttributes<UnityEngine.ContextMenu>().Any(a => a.menuItem.Equals(label, StringComparison.OrdinalIgnoreCase)))
                {
                    try { m.Invoke(mb, null); }
                    catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
                    return;
                }
        var labels = go.GetComponents<MonoBehaviour>().SelectMany(mb => mb.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            .SelectMany(m => m.GetCustomAttributes<UnityEngine.ContextMenu>()).Select(a => a.menuItem);
        throw new ArgumentException($"{go.name} has no command '{label}'. It has: {string.Join(", ", labels)}");
    }

    /// <summary>The host's display: active UI texts, buttons, sliders and images, then the visible world objects.</summary>
    public static string Screen()
    {
        var sb = new StringBuilder();
        sb.AppendLine($"== {SceneManager.GetActiveScene().name}  time {Time.time.ToString("F1", CultureInfo.InvariantCulture)}s{(Time.timeScale == 0 ? " (paused)" : "")} ==");
        foreach (var root in Engine.SceneRoots().Where(r => r.activeInHierarchy))
        {
            if (root.GetComponent<Canvas>() != null) { UiLines(root.transform, sb, 0); continue; }
            foreach (var t in root.GetComponentsInChildren<Transform>())
            {
                var sr = t.GetComponent<SpriteRenderer>();
                if (sr == null || !sr.enabled) continue;
                var p = t.position;
                string extra = sr.color.a < 0.99f ? $" alpha {sr.color.a:F2}" : "";
                var anim = t.GetComponent<Animator>();
                if (anim != null && anim.CurrentState != null) extra += $" [{anim.CurrentState}]";
                sb.AppendLine($"  {t.name} at ({p.x.ToString("F1", CultureInfo.InvariantCulture)}, {p.y.ToString("F1", CultureInfo.InvariantCulture)}) {sr.sprite?.name}{extra}");
            }
        }
        return sb.ToString().TrimEnd();
    }

    static void UiLines(Transform t, StringBuilder sb, int depth)
    {
        if (!t.gameObject.activeInHierarchy) return;
        string pad = new string(' ', 2 + depth * 2);
        var button = t.GetComponent<Button>();
        var text = t.GetComponent<Text>();
        var tmp = t.GetComponent<TMP_Text>();
        var slider = t.GetComponent<Slider>();
        var image = t.GetComponent<Image>();
        if (button != null) sb.AppendLine($"{pad}[{Label(button)}]{(button.interactable ? "" : " (disabled)")}  <{t.name}>");
        else if (text != null && text.enabled && t.parent?.GetComponent<Button>() == null) { if (text.text != "") sb.AppendLine($"{pad}{text.text}"); }
        else if (tmp != null && tmp.enabled && t.parent?.GetComponent<Button>() == null) { if (tmp.text != "") sb.AppendLine($"{pad}{tmp.text}"); }
        else if (slider != null) sb.AppendLine($"{pad}{t.name}: {slider.value.ToString("0.##", CultureInfo.InvariantCulture)}/{slider.maxValue.ToString("0.##", CultureInfo.InvariantCulture)}");
        else if (image != null && image.enabled && image.sprite != null && t.GetComponentsInChildren<Image>().Length == 1) sb.AppendLine($"{pad}<{t.name}: {image.sprite.name}>");
        foreach (Transform child in t)
            if (button == null || child.GetComponent<Button>() != null || (child.GetComponent<Text>() == null && child.GetComponent<TMP_Text>() == null))
                UiLines(child, sb, depth + 1);
    }
}
