using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using GTA;
using NAudio.Wave;
using Xunit;
using Graphics = GTA.Graphics;

// DynHUD as the hook runs it: created in the test's output folder, which the build lays out as a
// game folder, with 16 ms frames that fire the due timers and draw.
public class DynHUDTests
{
    private readonly Ped ped = Game.LocalPlayer.Character;

    public DynHUDTests()
    {
        Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
    }

    private DynHUD Load(string settings = "")
    {
        File.WriteAllText("scripts/DynamicHUD.net.ini", "[variables]\n" + settings);
        ped.Health = 100;
        ped.isShooting = ped.isOnFire = ped.InMelee = Game.FadedOut = false;
        ped.Animation.Playing = "";
        DynHUD.HP = DynHUD.RealHP = 100;
        DynHUD.Healing = DynHUD.Regening = false;
        return new DynHUD();
    }

    private static void Run(DynHUD hud, int frames)
    {
        for (int i = 0; i < frames; i++) hud.Frame(16);
    }

    // Reads a value that lives only in the script's private fields.
    private static T Field<T>(DynHUD hud, string name) =>
        (T)typeof(DynHUD).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static).GetValue(hud);

    [Fact]
    public void StartReadsAndClampsSettingsAndDebugTextFollowsDebugMode()
    {
        var hud = Load("Blackout Power=-40\nHeartbeat Volume=250\nDebug Mode=true\n");
        Assert.Equal(1F, DynHUD.BeatVolume);
        hud.Frame(16);
        Assert.Equal(8 * 1280, Graphics.Size.Width);
        Assert.StartsWith("Health: 100" + Environment.NewLine + "HP: 100", Game.Shown);

        hud = Load("Blackout Power=400\nHeartbeat Volume=-5\n");
        Game.Shown = null;
        hud.Frame(16);
        Assert.Equal(0F, DynHUD.BeatVolume);
        Assert.Equal(4 * 1280, Graphics.Size.Width);
        Assert.Null(Game.Shown);
    }

    // HRTimer ticks from a beat to the second heart sound.
    private static int TicksToDub(DynHUD hud)
    {
        int ticks = -1;
        Field<Timer>(hud, "BeatTimer").Tick += (s, e) => ticks = 0;
        while (ticks < 0 || Field<int>(hud, "Beat") == 1)
        {
            hud.Frame(16);
            if (ticks >= 0) ticks++;
        }
        return ticks;
    }

    [Fact]
    public void SecondHeartSoundWaitsForBeatForceToDecaySoonerForAFasterHeart()
    {
        int atRest = TicksToDub(Load());
        var hud = Load();
        hud.Frame(16);
        ped.Health = 30;
        int fast = TicksToDub(hud);
        Assert.Equal(15, atRest);
        Assert.InRange(fast, 2, atRest - 1);
    }

}
