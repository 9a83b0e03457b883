// Stand-in for the game's .NET script hook API (namespaces GTA and GTA.Native): only the members
// DynHUD calls, plus the hook's own side: game time that fires started timers, one
// PerFrameDrawing a frame, and the player's state that a caller sets. Drawing and text print a line.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;

namespace GTA
{
    /// <summary>
    /// Each new Script becomes Loading, and each Timer then joins the list of whichever Script set
    /// Loading last; Frame adds game time, runs that Script's started timers, then raises
    /// PerFrameDrawing once. Settings come from scripts/&lt;assembly name&gt;.ini under the current
    /// directory, with keys matched case-insensitively as category/name.
    /// </summary>
    public delegate void GraphicsEventHandler(object sender, GraphicsEventArgs e);

    public class Script
    {
        internal static Script Loading;
        internal readonly List<Timer> Timers = new List<Timer>();
        public event GraphicsEventHandler PerFrameDrawing;
        public SettingsFile Settings { get; }
        public Player Player => Game.LocalPlayer;

        public Script()
        {
            Loading = this;
            Settings = new SettingsFile(Path.Combine(Game.InstallFolder, "scripts", GetType().Assembly.GetName().Name + ".ini"));
        }

        // The hook's side: one frame of ms game time fires the due timers, then the frame is drawn.
        public void Frame(int ms)
        {
            Game.Time += ms;
            foreach (var timer in Timers) timer.Run();
            PerFrameDrawing?.Invoke(this, new GraphicsEventArgs());
        }
    }

    public class SettingsFile
    {
        private readonly Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public SettingsFile(string path)
        {
            if (!File.Exists(path)) return;
            string category = "";
            foreach (var raw in File.ReadAllLines(path))
            {
                var line = raw.Trim();
                int eq = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]")) category = line.Substring(1, line.Length - 2).Trim();
                else if (eq > 0) values[category + "/" + line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
            }
        }

        public int GetValueInteger(string name, string category, int defaultValue) =>
            values.TryGetValue(category + "/" + name, out var s) && int.TryParse(s, out var v) ? v : defaultValue;

        public bool GetValueBool(string name, string category, bool defaultValue) =>
            values.TryGetValue(category + "/" + name, out var s) && bool.TryParse(s, out var v) ? v : defaultValue;
    }

    public class Timer
    {
        private bool started;
        private int last;
        public int Interval { get; set; }
        public event EventHandler Tick;

        public Timer() { Script.Loading.Timers.Add(this); }

        public void Start() { started = true; last = Game.Time; }

        internal void Run()
        {
            if (!started || Game.Time - last < Interval) return;
            last = Game.Time;
            Tick?.Invoke(this, EventArgs.Empty);
        }
    }

    public static class Game
    {
        public static int Time;
        public static bool FadedOut;
        public static string InstallFolder => Directory.GetCurrentDirectory();
        public static Player LocalPlayer { get; } = new Player();
        /// <summary>
        /// The resolution is fixed at 1280x720 here, whereas the game reports its real screen size.
        /// </summary>
        public static Size Resolution => new Size(1280, 720);
        public static string Shown;

        public static void DisplayText(string text)
        {
            Shown = text;
            Console.WriteLine("text: " + text.Replace(Environment.NewLine, ", "));
        }
    }

    public class Player
    {
        public Ped Character { get; } = new Ped();
    }

    public class Ped
    {
        private int health = 100;
        public bool isShooting, isOnFire, InMelee;
        public PedAnimation Animation { get; } = new PedAnimation();
        public bool isAlive => health > 0;
        public int Health { get => health; set => health = Math.Max(0, Math.Min(100, value)); }
    }

    public class PedAnimation
    {
        public string Playing = "";
        public bool isPlaying(AnimationSet set, string name) => Playing == set.Name + " " + name;
    }

    public class AnimationSet
    {
        public string Name { get; }
        public AnimationSet(string name) { Name = name; }
    }

    public class Texture
    {
        public Texture(byte[] data) { }
    }

    public class GraphicsEventArgs : EventArgs
    {
        public Graphics Graphics { get; } = new Graphics();
    }

    public class Graphics
    {
        public static SizeF Size;
        public static Color Color;

        public void DrawSprite(Texture texture, float x, float y, float width, float height, float rotation, Color color)
        {
            Size = new SizeF(width, height);
            Color = color;
            Console.WriteLine($"sprite: centre {x},{y} size {width:0}x{height:0} {color}");
        }
    }
}

namespace GTA.Native
{
    public static class Function
    {
        public static T Call<T>(string name, params object[] args)
        {
            switch (name)
            {
                case "IS_SCREEN_FADED_OUT": return (T)(object)Game.FadedOut;
                case "IS_CHAR_IN_MELEE_COMBAT": return (T)(object)((Ped)args[0]).InMelee;
                default: throw new NotSupportedException(name);
            }
        }
    }
}
