// Does the script hook's part: creates DynHUD in the built game folder (this program's folder) and
// plays a scenario file frame by frame, 16 ms of game time a frame. Each line of the file is a
// number of frames and the player's state for them, e.g. "120 health=60 shooting".
using System;
using System.IO;
using System.Linq;
using GTA;

static class Program
{
    static readonly string[] States = { "shooting", "sprinting", "running", "fighting", "onfire", "faded" };

    static void Main(string[] args)
    {
        var lines = File.ReadAllLines(args[0]);
        // The game runs its scripts from its own folder; DynHUD's sounds load as soon as Play is compiled.
        Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
        Play(lines);
    }

    static void Play(string[] lines)
    {
        var hud = new DynHUD();
        var ped = Game.LocalPlayer.Character;
        for (int n = 0; n < lines.Length; n++)
        {
            var words = lines[n].Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) continue;
            var state = words.Skip(1).ToList();
            int? health = null;
            bool read = int.TryParse(words[0], out int frames) && frames >= 0;
            foreach (var w in state)
            {
                if (w.StartsWith("health=") && int.TryParse(w.Substring(7), out int h)) health = h;
                else if (!States.Contains(w)) read = false;
            }
            if (!read)
            {
                Console.WriteLine($"line {n + 1} cannot be read, skipped: {lines[n]}");
                continue;
            }
            if (health != null) ped.Health = health.Value;
            ped.isShooting = state.Contains("shooting");
            ped.Animation.Playing = state.Contains("sprinting") ? "move_player sprint" : state.Contains("running") ? "move_player run" : "";
            ped.InMelee = state.Contains("fighting");
            ped.isOnFire = state.Contains("onfire");
            Game.FadedOut = state.Contains("faded");
            for (int f = 0; f < frames; f++)
            {
                hud.Frame(16);
                Console.WriteLine($"{Game.Time} ms: health {ped.Health}, HP {DynHUD.HP}, RealHP {DynHUD.RealHP}, BPressure {DynHUD.BPressure:0.00}");
            }
        }
    }
}
