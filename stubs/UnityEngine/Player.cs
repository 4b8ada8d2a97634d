// A stand-in for the Unity engine's player loop: it runs the frames of the components on one
// GameObject and feeds them the input typed as commands (see README.md). Starting a player starts
// the engine's state anew, as a fresh start of the game would.
using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
    /// <summary>
    /// Runs the GameObject's components one frame at a time: each frame adds a fixed 1/60 s to
    /// Time.time, calls Update, then calls OnGUI once for a Layout event and once for a Repaint
    /// event, while typed commands become mouse, key or scroll events, each after its own Layout
    /// pass, or a wait of whole frames.
    /// </summary>
    public class Player
    {
        /// <summary>
        /// Fixed here, whereas Unity's deltaTime follows the real time between frames; so "wait 1"
        /// runs exactly 60 frames.
        /// </summary>
        public const float FrameTime = 1f / 60f;
        public readonly GameObject gameObject = new GameObject("Game");
        Vector2 mouse;
        bool started;

        public Player()
        {
            Time.time = 0f; Time.deltaTime = FrameTime;
            Screen.Reset(); PlayerPrefs.Reload(); GUI.Reset(); Random.InitState(1);
            AudioListener.volume = 1f;
            Application.quitting = false;
            Event.current = null;
        }

        public bool Ended => Application.quitting;

        void GuiPass(Event e)
        {
            if (e.type == EventType.Repaint) GUI.drawing.Clear();
            foreach (var c in gameObject.components.ToArray())
            {
                Event.current = e;
                e.screenMouse = mouse;
                GUI.BeginPass();
                GameObject.Message(c, "OnGUI");
            }
            Event.current = null;
        }

        void Frame()
        {
            Time.time += FrameTime;
            foreach (var c in gameObject.components.ToArray()) GameObject.Message(c, "Update");
            GuiPass(new Event { type = EventType.Layout });
            GuiPass(new Event { type = EventType.Repaint });
            started = true;
        }

        void Input(Event e)
        {
            if (!started) Frame();
            GuiPass(new Event { type = EventType.Layout });
            GuiPass(e);
        }

        void Click(float x, float y, int button, int clickCount)
        {
            mouse = new Vector2(x, y);
            Input(new Event { type = EventType.MouseDown, button = button, clickCount = clickCount });
            Input(new Event { type = EventType.MouseUp, button = button, clickCount = clickCount });
        }

        static float Num(string s) => float.Parse(s, CultureInfo.InvariantCulture);

        // Runs one command and returns what it prints.
        public string Run(string line)
        {
            string[] w = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (w.Length == 0) return "";
            string rest = line.Trim().Substring(w[0].Length).Trim();
            if (!started) Frame();
            try
            {
                switch (w[0])
                {
                    case "screen":
                        return Screenful();
                    case "press":
                        int at = GUI.drawing.FindIndex(d => d.kind != "texture" && d.text.Contains(rest));
                        if (at < 0) return "nothing on screen says \"" + rest + "\"\n";
                        Vector2 c = GUI.drawing[at].rect.center;
                        Click(c.x, c.y, 0, 1);
                        break;
                    case "click": Click(Num(w[1]), Num(w[2]), 0, 1); break;
                    case "rclick": Click(Num(w[1]), Num(w[2]), 1, 1); break;
                    case "dclick": Click(Num(w[1]), Num(w[2]), 0, 1); Click(Num(w[1]), Num(w[2]), 0, 2); break;
                    case "key":
                        Input(new Event { type = EventType.KeyDown, keyCode = Enum.Parse<KeyCode>(w[1]) });
                        break;
                    case "scroll":
                        mouse = new Vector2(Num(w[1]), Num(w[2]));
                        Input(new Event { type = EventType.ScrollWheel, delta = new Vector2(0f, Num(w[3])) });
                        break;
                    case "wait":
                        for (int i = Mathf.RoundToInt(Num(w[1]) / FrameTime); i > 0 && !Ended; i--) Frame();
                        return "";
                    case "quit":
                        Application.Quit();
                        return "";
                    default:
                        return "unknown command: " + w[0] + "\n";
                }
            }
            catch (Exception e) when (e is IndexOutOfRangeException || e is FormatException || e is ArgumentException)
            {
                return "cannot read: " + line.Trim() + "\n";
            }
            if (!Ended) Frame();
            return "";
        }

        string Screenful()
        {
            var sb = new StringBuilder();
            foreach (var d in GUI.drawing)
            {
                if (d.kind == "texture" || string.IsNullOrEmpty(d.text)) continue;
                sb.Append(d.kind).Append(' ')
                  .Append(Mathf.RoundToInt(d.rect.x)).Append(' ').Append(Mathf.RoundToInt(d.rect.y)).Append(' ')
                  .Append(Mathf.RoundToInt(d.rect.width)).Append(' ').Append(Mathf.RoundToInt(d.rect.height)).Append(' ')
                  .Append(d.text.Replace('\n', ' ')).Append('\n');
            }
            return sb.ToString();
        }

        // Reads commands, one a line, until quit, the end of input, or Application.Quit().
        public void Run(TextReader input, TextWriter output)
        {
            string line;
            while (!Ended && (line = input.ReadLine()) != null)
            {
                output.Write(Run(line));
                output.Flush();
            }
        }
    }
}
