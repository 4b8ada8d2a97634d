// A stand-in for the Unity engine's immediate-mode GUI: styles, events, buttons with a hot
// control, scroll views and the GUI matrix. Nothing is drawn: in the Repaint pass labels, buttons
// and textures are recorded with their rect on screen, for the player's `screen` command.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, MiddleLeft, MiddleCenter, MiddleRight }
    public enum FontStyle { Normal, Bold, Italic }
    public enum TextClipping { Overflow, Clip }
    public enum ScaleMode { StretchToFill, ScaleAndCrop, ScaleToFit }
    public enum EventType { MouseDown, MouseUp, MouseDrag, KeyDown, ScrollWheel, Repaint, Layout, Used }

    public enum KeyCode
    {
        None, Space, Tab, Escape, P, B, F5, LeftBracket, RightBracket,
        Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9
    }

    public class Event
    {
        public static Event current { get; internal set; }
        public EventType type;
        public int button, clickCount;
        public KeyCode keyCode;
        public Vector2 delta;
        // Where the mouse is on screen; mousePosition gives it in the GUI space of the moment.
        internal Vector2 screenMouse;
        public Vector2 mousePosition => GUI.ToGui(screenMouse);
        public void Use() { type = EventType.Used; }
    }

    public class GUIStyleState
    {
        public Color textColor;
    }

    public class GUIStyle
    {
        public TextAnchor alignment;
        public int fontSize;
        public FontStyle fontStyle;
        public bool wordWrap;
        public TextClipping clipping;
        public GUIStyleState normal = new GUIStyleState();
        public GUIStyle() { }
        public GUIStyle(GUIStyle other)
        {
            alignment = other.alignment; fontSize = other.fontSize; fontStyle = other.fontStyle;
            wordWrap = other.wordWrap; clipping = other.clipping; normal.textColor = other.normal.textColor;
        }
        // There is no font here: a glyph is taken as 0.52 of the size wide and a line as 1.2 high.
        public Vector2 CalcSize(GUIContent c)
        {
            int size = fontSize > 0 ? fontSize : 13;
            return new Vector2((c.text ?? "").Length * size * 0.52f, size * 1.2f);
        }
    }

    public class GUIContent
    {
        public string text;
        public GUIContent(string text) { this.text = text; }
        public static GUIContent none => new GUIContent("");
    }

    public class GUISkin
    {
        public GUIStyle label = new GUIStyle { fontSize = 13, alignment = TextAnchor.UpperLeft, normal = { textColor = Color.white } };
        public GUIStyle button = new GUIStyle { fontSize = 13, alignment = TextAnchor.MiddleCenter, normal = { textColor = Color.white } };
    }

    public static class GUI
    {
        // What the last Repaint pass drew: kind ("label", "button", "texture"), text, rect on screen.
        public struct Drawn
        {
            public string kind, text;
            public Rect rect;
        }

        struct ScrollView
        {
            public Vector2 offset;
            public Rect clip;
        }

        public static GUISkin skin { get; private set; } = new GUISkin();
        public static Color color = Color.white, backgroundColor = Color.white;
        public static bool enabled = true;
        public static Matrix4x4 matrix = Matrix4x4.identity;
        internal static readonly List<Drawn> drawing = new List<Drawn>();
        static readonly List<ScrollView> views = new List<ScrollView>();
        static int hotControl, nextControl;

        internal static void Reset() { skin = new GUISkin(); hotControl = 0; drawing.Clear(); }

        // Called before each OnGUI: the state that Unity resets between passes.
        internal static void BeginPass()
        {
            color = backgroundColor = Color.white; enabled = true; matrix = Matrix4x4.identity;
            views.Clear(); nextControl = 0;
        }

        static Vector2 Offset()
        {
            Vector2 o = Vector2.zero;
            foreach (var v in views) o += v.offset;
            return o;
        }

        internal static Vector2 ToGui(Vector2 screen)
        {
            Vector3 p = matrix.inverse.MultiplyPoint(screen);
            return new Vector2(p.x, p.y) - Offset();
        }

        // The rect on screen, through the open scroll views and the matrix, clipped by the views.
        static Rect ToScreen(Rect r)
        {
            Vector2 o = Offset();
            float x0 = float.MaxValue, y0 = float.MaxValue, x1 = float.MinValue, y1 = float.MinValue;
            foreach (var c in new[] { new Vector2(r.x, r.y), new Vector2(r.xMax, r.y), new Vector2(r.x, r.yMax), new Vector2(r.xMax, r.yMax) })
            {
                Vector3 p = matrix.MultiplyPoint(c + o);
                x0 = Math.Min(x0, p.x); y0 = Math.Min(y0, p.y); x1 = Math.Max(x1, p.x); y1 = Math.Max(y1, p.y);
            }
            foreach (var v in views)
            {
                x0 = Math.Max(x0, v.clip.x); y0 = Math.Max(y0, v.clip.y);
                x1 = Math.Min(x1, v.clip.xMax); y1 = Math.Min(y1, v.clip.yMax);
            }
            return new Rect(x0, y0, Math.Max(0f, x1 - x0), Math.Max(0f, y1 - y0));
        }

        static void Record(string kind, string text, Rect r)
        {
            if (Event.current == null || Event.current.type != EventType.Repaint) return;
            Rect s = ToScreen(r);
            if (s.width > 0f && s.height > 0f) drawing.Add(new Drawn { kind = kind, text = text, rect = s });
        }

        // Whether the mouse is over r and not clipped away by an open scroll view.
        static bool Over(Rect r, Event e) => r.Contains(e.mousePosition) && ToScreen(r).Contains(e.screenMouse);

        public static void Label(Rect r, string text, GUIStyle style) { Record("label", text, r); }

        public static void DrawTexture(Rect r, Texture t) { Record("texture", null, r); }
        public static void DrawTexture(Rect r, Texture t, ScaleMode mode) { Record("texture", null, r); }
        public static void DrawTexture(Rect r, Texture t, ScaleMode mode, bool alphaBlend) { Record("texture", null, r); }
        public static void DrawTextureWithTexCoords(Rect r, Texture t, Rect texCoords) { Record("texture", null, r); }

        public static bool Button(Rect r, GUIContent content) => Button(r, content.text);

        // A MouseDown over the button takes the hot control; the MouseUp that follows returns true
        // when it is still over the button.
        public static bool Button(Rect r, string text)
        {
            int id = ++nextControl;
            Event e = Event.current;
            switch (e.type)
            {
                case EventType.Repaint:
                    Record("button", text, r);
                    break;
                case EventType.MouseDown:
                    if (enabled && Over(r, e)) { hotControl = id; e.Use(); }
                    break;
                case EventType.MouseUp:
                    if (hotControl == id)
                    {
                        hotControl = 0; e.Use();
                        return Over(r, e);
                    }
                    break;
            }
            return false;
        }

        // Content is laid out from (0, 0) at the view's top-left, less the scroll; the wheel over
        // the view scrolls it, 20 px a notch.
        public static Vector2 BeginScrollView(Rect position, Vector2 scroll, Rect viewRect)
        {
            Event e = Event.current;
            if (e.type == EventType.ScrollWheel && Over(position, e))
            {
                scroll.y += e.delta.y * 20f;
                e.Use();
            }
            scroll.x = Mathf.Clamp(scroll.x, 0f, Math.Max(0f, viewRect.width - position.width));
            scroll.y = Mathf.Clamp(scroll.y, 0f, Math.Max(0f, viewRect.height - position.height));
            Rect clip = ToScreen(position);
            views.Add(new ScrollView { offset = new Vector2(position.x, position.y) - scroll, clip = clip });
            return scroll;
        }

        public static void EndScrollView()
        {
            if (views.Count > 0) views.RemoveAt(views.Count - 1);
        }
    }
}
