// Stand-in for Unity's legacy Input class and KeyCode (not Unity). The host presses and releases
// keys; a key pressed before a frame is "down" during that frame, as Unity reports it.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127, UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
        LeftShift = 304, LeftControl = 306, Mouse0 = 323, Mouse1 = 324,
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> pressedPending = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> releasedPending = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();

        /// <summary>Host: the key goes down before the next frame.</summary>
        public static void PressKey(KeyCode key) { pressedPending.Add(key); }
        /// <summary>Host: the key goes up before the next frame.</summary>
        public static void ReleaseKey(KeyCode key) { releasedPending.Add(key); }
        public static bool IsHeld(KeyCode key) => held.Contains(key);

        internal static void BeginFrame()
        {
            foreach (var k in pressedPending) if (held.Add(k)) down.Add(k);
            pressedPending.Clear();
            foreach (var k in releasedPending) held.Remove(k);
            releasedPending.Clear();
        }
        internal static void EndFrame() { down.Clear(); }
        internal static void Reset() { held.Clear(); pressedPending.Clear(); releasedPending.Clear(); down.Clear(); }

        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetKey(KeyCode key) => held.Contains(key);

        /// <summary>"Submit" is Return or Space, as in Unity's default input settings.</summary>
        public static bool GetButtonDown(string buttonName)
            => buttonName == "Submit" && (down.Contains(KeyCode.Return) || down.Contains(KeyCode.Space));
    }
}
