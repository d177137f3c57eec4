// Stand-in for the Unity engine's Input: no devices; the player program presses keys and mouse
// buttons through the Simulate* calls, which take effect from the next frame.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Exclaim = 33, DoubleQuote = 34, Hash = 35, Dollar = 36, Percent = 37, Ampersand = 38, Quote = 39,
        LeftParen = 40, RightParen = 41, Asterisk = 42, Plus = 43, Comma = 44, Minus = 45, Period = 46, Slash = 47,
        Alpha0 = 48, Alpha1 = 49, Alpha2 = 50, Alpha3 = 51, Alpha4 = 52, Alpha5 = 53, Alpha6 = 54, Alpha7 = 55, Alpha8 = 56, Alpha9 = 57,
        Colon = 58, Semicolon = 59, Less = 60, Equals = 61, Greater = 62, Question = 63, At = 64,
        LeftBracket = 91, Backslash = 92, RightBracket = 93, Caret = 94, Underscore = 95, BackQuote = 96,
        A = 97, B = 98, C = 99, D = 100, E = 101, F = 102, G = 103, H = 104, I = 105, J = 106, K = 107, L = 108, M = 109,
        N = 110, O = 111, P = 112, Q = 113, R = 114, S = 115, T = 116, U = 117, V = 118, W = 119, X = 120, Y = 121, Z = 122,
        Delete = 127,
        Keypad0 = 256, Keypad1 = 257, Keypad2 = 258, Keypad3 = 259, Keypad4 = 260, Keypad5 = 261, Keypad6 = 262, Keypad7 = 263,
        Keypad8 = 264, Keypad9 = 265, KeypadPeriod = 266, KeypadDivide = 267, KeypadMultiply = 268, KeypadMinus = 269,
        KeypadPlus = 270, KeypadEnter = 271, KeypadEquals = 272,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, Insert = 277, Home = 278, End = 279, PageUp = 280, PageDown = 281,
        F1 = 282, F2 = 283, F3 = 284, F4 = 285, F5 = 286, F6 = 287, F7 = 288, F8 = 289, F9 = 290, F10 = 291, F11 = 292, F12 = 293,
        F13 = 294, F14 = 295, F15 = 296,
        Numlock = 300, CapsLock = 301, ScrollLock = 302, RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306,
        RightAlt = 307, LeftAlt = 308, RightCommand = 309, RightApple = 309, LeftCommand = 310, LeftApple = 310, LeftWindows = 311, RightWindows = 312,
        AltGr = 313, Help = 315, Print = 316, SysReq = 317, Break = 318, Menu = 319,
        Mouse0 = 323, Mouse1 = 324, Mouse2 = 325, Mouse3 = 326, Mouse4 = 327, Mouse5 = 328, Mouse6 = 329
    }

    public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> _held = new HashSet<KeyCode>(), _down = new HashSet<KeyCode>(), _up = new HashSet<KeyCode>();
        static readonly List<(KeyCode key, bool down)> _pending = new List<(KeyCode, bool)>();

        /// <summary>Virtual buttons (Input Manager axes) and the keys that press them.</summary>
        public static readonly Dictionary<string, KeyCode[]> ButtonKeys = new Dictionary<string, KeyCode[]>
        {
            ["Cancel"] = new[] { KeyCode.Escape },
            ["Submit"] = new[] { KeyCode.Return, KeyCode.KeypadEnter, KeyCode.Space },
            ["Jump"] = new[] { KeyCode.Space },
            ["Fire1"] = new[] { KeyCode.LeftControl, KeyCode.Mouse0 },
            ["Tools_Screenshot"] = new[] { KeyCode.F12 },
        };

        public static bool multiTouchEnabled { get; set; } = true;
        public static bool simulateMouseWithTouches { get; set; } = true;
        public static bool anyKey => _held.Count > 0;
        public static bool anyKeyDown => _down.Count > 0;
        public static bool mousePresent => true;
        public static bool touchSupported => false;
        public static int touchCount => 0;
        public static Touch GetTouch(int index) => throw new System.ArgumentException("Index out of bounds.");
        public static Vector3 mousePosition { get; private set; }
        /// <summary>
        /// The scroll delta is always zero in this stub, while Unity reports the wheel movement of
        /// the current frame.
        /// </summary>
        public static Vector2 mouseScrollDelta => Vector2.zero;
        /// <summary>
        /// This stub always gives an empty string, while Unity gives the characters typed in the
        /// current frame.
        /// </summary>
        public static string inputString => "";

        public static bool GetKey(KeyCode key) => _held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => _down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => _up.Contains(key);
        /// <summary>
        /// A name that matches no KeyCode member, after spaces are removed and case is ignored,
        /// gives false in this stub, while Unity throws an ArgumentException for an unknown key
        /// name.
        /// </summary>
        public static bool GetKey(string name) => TryKey(name, out var k) && GetKey(k);
        public static bool GetKeyDown(string name) => TryKey(name, out var k) && GetKeyDown(k);
        public static bool GetKeyUp(string name) => TryKey(name, out var k) && GetKeyUp(k);
        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);
        /// <summary>
        /// A button name missing from ButtonKeys gives false in this stub, while Unity throws an
        /// ArgumentException for a button that is not set up.
        /// </summary>
        public static bool GetButton(string name) => AnyOf(name, GetKey);
        public static bool GetButtonDown(string name) => AnyOf(name, GetKeyDown);
        public static bool GetButtonUp(string name) => AnyOf(name, GetKeyUp);
        /// <summary>
        /// Both axis reads always give 0 in this stub, whatever the keys, while Unity reports the
        /// axis value and throws for an axis that is not set up.
        /// </summary>
        public static float GetAxis(string name) => 0f;
        public static float GetAxisRaw(string name) => 0f;
        public static void ResetInputAxes() { _held.Clear(); _down.Clear(); _up.Clear(); }

        static bool AnyOf(string name, System.Func<KeyCode, bool> test)
        {
            if (!ButtonKeys.TryGetValue(name, out var keys)) return false;
            foreach (var k in keys) if (test(k)) return true;
            return false;
        }
        static bool TryKey(string name, out KeyCode k) => System.Enum.TryParse(name.Replace(" ", ""), true, out k);

        // ---- driven by the player program ----

        /// <summary>The key goes down for exactly the next frame and is released in the frame after.</summary>
        public static void SimulateKeyDown(KeyCode key) { _pending.Add((key, true)); _pending.Add((key, false)); }
        /// <summary>Presses (true) or releases (false) the key from the next frame on.</summary>
        public static void SimulateKey(KeyCode key, bool down) => _pending.Add((key, down));
        /// <summary>Presses or releases a mouse button (0 left) from the next frame on.</summary>
        public static void SimulateMouseButton(int button, bool down) => SimulateKey(KeyCode.Mouse0 + button, down);
        /// <summary>Moves the pointer (screen pixels, origin bottom left).</summary>
        public static void SimulateMousePosition(Vector3 position) => mousePosition = position;

        /// <summary>Rolls the key state at the start of a frame: one press or release per key a frame.</summary>
        internal static void NextFrame()
        {
            _down.Clear(); _up.Clear();
            var seen = new HashSet<KeyCode>();
            for (int i = 0; i < _pending.Count;)
            {
                var (key, down) = _pending[i];
                if (seen.Contains(key)) { i++; continue; }
                seen.Add(key);
                _pending.RemoveAt(i);
                if (down && _held.Add(key)) _down.Add(key);
                else if (!down && _held.Remove(key)) _up.Add(key);
            }
        }

        internal static void ResetState()
        {
            _held.Clear(); _down.Clear(); _up.Clear(); _pending.Clear();
            mousePosition = Vector3.zero; multiTouchEnabled = true;
        }
    }
}
