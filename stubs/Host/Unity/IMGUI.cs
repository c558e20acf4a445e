// Stands in for Unity's immediate-mode GUI (GUI, GUILayout, GUIStyle, GUISkin, GUIContent, Event,
// EventType, KeyCode, Rect, RectOffset, Texture2D). Nothing is rendered: every control drawn in a
// pass is written to GUI.Drawn, and the host can press a button (by its text) or a key: that input
// is one OnGUI pass over every behaviour, as the engine sends it.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x; this.y = y; this.width = width; this.height = height;
        }

        public override string ToString()
        {
            return "(" + x + ", " + y + ", " + width + ", " + height + ")";
        }
    }

    public partial class RectOffset
    {
        public int left, right, top, bottom;

        public RectOffset() { }

        public RectOffset(int left, int right, int top, int bottom)
        {
            this.left = left; this.right = right; this.top = top; this.bottom = bottom;
        }
    }

    public enum EventType
    {
        MouseDown = 0, MouseUp = 1, MouseMove = 2, MouseDrag = 3, KeyDown = 4, KeyUp = 5,
        ScrollWheel = 6, Repaint = 7, Layout = 8, Used = 12
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        A = 97, B = 98, C = 99, D = 100, E = 101, F = 102, N = 110, Q = 113, Y = 121, F1 = 282
    }

    public partial class Event
    {
        private static Event _current = new Event { type = EventType.Repaint };

        public EventType type;
        public KeyCode keyCode;
        /// <summary>Stand-in only: a press aimed at the button whose text starts with this.</summary>
        internal string pressText;

        /// <summary>The event of the OnGUI pass that runs now; a Repaint between input passes.</summary>
        public static Event current
        {
            get { return _current; }
            set { _current = value ?? new Event { type = EventType.Repaint }; }
        }

        /// <summary>Marks the event handled, so later controls and behaviours in this pass skip it.</summary>
        public void Use()
        {
            type = EventType.Used;
        }

        /// <summary>The host presses a key: one KeyDown pass over every behaviour's OnGUI.</summary>
        public static void Key(KeyCode key)
        {
            Pass(new Event { type = EventType.KeyDown, keyCode = key });
        }

        /// <summary>The host clicks the button whose text starts with the given text; true if one took it.</summary>
        public static bool Press(string buttonText)
        {
            Event e = new Event { type = EventType.MouseUp, pressText = buttonText };
            Pass(e);
            return e.type == EventType.Used;
        }

        private static void Pass(Event e)
        {
            GUI.Drawn.Clear();
            current = e;
            try { EngineLoop.Gui(); }
            finally { current = null; }
        }
    }

    public partial class Texture2D
    {
        private static Texture2D _white;
        private readonly Color[] _pixels;

        public int width { get; private set; }
        public int height { get; private set; }

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            _pixels = new Color[width * height];
        }

        public static Texture2D whiteTexture
        {
            get
            {
                if (_white == null)
                {
                    _white = new Texture2D(4, 4);
                    for (int i = 0; i < _white._pixels.Length; i++) _white._pixels[i] = new Color(1f, 1f, 1f, 1f);
                }
                return _white;
            }
        }

        public void SetPixel(int x, int y, Color color)
        {
            _pixels[y * width + x] = color;
        }

        public void Apply()
        {
        }
    }

    public partial class GUIContent
    {
        public static readonly GUIContent none = new GUIContent("");
        public string text;

        public GUIContent(string text)
        {
            this.text = text;
        }
    }

    public partial class GUIStyleState
    {
        public Texture2D background;
    }

    public partial class GUIStyle
    {
        public int fontSize;
        public bool wordWrap;
        public bool richText;
        public RectOffset padding = new RectOffset();
        public GUIStyleState normal = new GUIStyleState();

        public GUIStyle() { }

        public GUIStyle(GUIStyle other)
        {
            fontSize = other.fontSize;
            wordWrap = other.wordWrap;
            richText = other.richText;
            padding = new RectOffset(other.padding.left, other.padding.right, other.padding.top, other.padding.bottom);
            normal = new GUIStyleState { background = other.normal.background };
        }
    }

    public partial class GUISkin
    {
        public GUIStyle label = new GUIStyle { fontSize = 13 };
        public GUIStyle button = new GUIStyle { fontSize = 13 };
        public GUIStyle box = new GUIStyle { fontSize = 13 };
    }

    public sealed class GUILayoutOption { }

    public static partial class GUI
    {
        /// <summary>Stand-in only: what the current pass drew, one line per control.</summary>
        public static readonly List<string> Drawn = new List<string>();

        public static GUISkin skin { get; set; } = new GUISkin();
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        public static Color color { get; set; } = new Color(1f, 1f, 1f, 1f);

        public static void Box(Rect position, GUIContent content, GUIStyle style)
        {
            Drawn.Add("Box " + content.text);
        }

        public static bool Button(Rect position, string text, GUIStyle style)
        {
            return Pressed(text);
        }

        public static void DrawTexture(Rect position, Texture2D image)
        {
            Drawn.Add("Texture " + position + " " + color);
        }

        /// <summary>A button is drawn, and takes a mouse-up aimed at a text its own starts with.</summary>
        internal static bool Pressed(string text)
        {
            Drawn.Add("Button " + text);
            Event e = Event.current;
            if (e.type != EventType.MouseUp || !text.StartsWith(e.pressText, StringComparison.Ordinal)) return false;
            e.Use();
            return true;
        }
    }

    /// <summary>Layout controls; areas and scroll views must be closed in the order they were opened.</summary>
    public static partial class GUILayout
    {
        private static readonly Stack<string> Open = new Stack<string>();

        public static void BeginArea(Rect screenRect, GUIStyle style)
        {
            Open.Push("Area");
            GUI.Drawn.Add("Area " + screenRect);
        }

        public static void EndArea()
        {
            Close("Area");
        }

        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options)
        {
            Open.Push("ScrollView");
            return scrollPosition;
        }

        public static void EndScrollView()
        {
            Close("ScrollView");
        }

        private static void Close(string what)
        {
            if (Open.Count == 0 || Open.Peek() != what)
                throw new InvalidOperationException("GUI Error: End" + what + " without a matching Begin" + what);
            Open.Pop();
        }

        public static void Space(float pixels)
        {
        }

        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options)
        {
            GUI.Drawn.Add("Label " + text);
        }

        public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options)
        {
            return GUI.Pressed(text);
        }

        public static GUILayoutOption ExpandHeight(bool expand)
        {
            return new GUILayoutOption();
        }
    }
}
