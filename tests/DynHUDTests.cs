/*
 * Tests drive DynHUD through the stub hook and check what the stub records: the size and colour of
 * the last sprite, the last text shown, timer intervals and private fields read by reflection. The
 * player, the game clock and DynHUD's statics are shared by every test, so Load resets them before
 * building each new script. Game.Time is never reset, but timers measure from their own Start, so
 * only differences count.
 */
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
        // Script reads its ini under Game.InstallFolder, which is the current directory, so both
        // it and Load's relative path must resolve to the output folder.
        Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
    }

    private DynHUD Load(string settings = "")
    {
        // The file must be written before the DynHUD is created, since SettingsFile reads it only
        // in its constructor.
        File.WriteAllText("scripts/DynamicHUD.net.ini", "[variables]\n" + settings);
        ped.Health = 100;
        ped.isShooting = ped.isOnFire = ped.InMelee = Game.FadedOut = false;
        ped.Animation.Playing = "";
        // These statics outlive each DynHUD instance, so without this reset one test's state would
        // carry into the next.
        DynHUD.HP = DynHUD.RealHP = 100;
        DynHUD.Healing = DynHUD.Regening = false;
        return new DynHUD();
    }

    private static void Run(DynHUD hud, int frames)
    {
        // A timer fires at most once a frame, on the first frame with at least Interval ms since
        // its last run; an interval of 1071 fires on frame 67, since 67 × 16 = 1072.
        for (int i = 0; i < frames; i++) hud.Frame(16);
    }

    // Reads a value that lives only in the script's private fields.
    private static T Field<T>(DynHUD hud, string name) =>
        (T)typeof(DynHUD).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static).GetValue(hud);

    [Fact]
    public void StartReadsAndClampsSettingsAndDebugTextFollowsDebugMode()
    {
        // Out-of-range values are expected to be clamped: volume 250 reads as 1 and -5 as 0, and
        // Blackout Power -40 and 400 give sprites 8 and 4 screen widths wide at full health.
        var hud = Load("Blackout Power=-40\nHeartbeat Volume=250\nDebug Mode=true\n");
        Assert.Equal(1F, DynHUD.BeatVolume);
        hud.Frame(16);
        Assert.Equal(8 * 1280, Graphics.Size.Width);
        Assert.StartsWith("Health: 100" + Environment.NewLine + "HP: 100", Game.Shown);

        hud = Load("Blackout Power=400\nHeartbeat Volume=-5\n");
        // Shown still holds the previous script's text, so it is cleared to show that nothing is
        // displayed without Debug Mode.
        Game.Shown = null;
        hud.Frame(16);
        Assert.Equal(0F, DynHUD.BeatVolume);
        Assert.Equal(4 * 1280, Graphics.Size.Width);
        Assert.Null(Game.Shown);
    }

    [Fact]
    public void BeatsSetVolumesFromPressureAndStaySilentWhenFadedOrDead()
    {
        var hud = Load();
        hud.Frame(16);
        ped.Health = 80;
        ped.isShooting = true;  // keeps HRMod at its cap, so the pressure stays at 0.2 + 0.5
        Run(hud, 80);
        Assert.Equal(0.7F, DynHUD.BPressure, 4);
        // Each expected volume is a fixed factor times 0.5 times the pressure, e.g. 0.4 × 0.5 ×
        // 0.7 = 0.14 for BeatChannel.
        Assert.Equal(0.4F * 0.5F * 0.7F, Field<WaveChannel32>(hud, "BeatChannel").Volume, 4);
        Assert.Equal(0.1F * 0.5F * 0.7F, Field<WaveChannel32>(hud, "Beat2Channel").Volume, 4);

        // Health changes while faded and then at zero must leave both volumes as they were.
        Game.FadedOut = true;
        ped.Health = 60;
        Run(hud, 80);
        Game.FadedOut = false;
        ped.Health = 0;
        Run(hud, 80);
        Assert.Equal(0.4F * 0.5F * 0.7F, Field<WaveChannel32>(hud, "BeatChannel").Volume, 4);
        Assert.Equal(0.1F * 0.5F * 0.7F, Field<WaveChannel32>(hud, "Beat2Channel").Volume, 4);
    }

    [Fact]
    public void HeartRateFollowsExertionAndDamageAndDecaysToRest()
    {
        var hud = Load();
        var beat = Field<Timer>(hud, "BeatTimer");
        hud.Frame(16);
        Assert.Equal(1071, beat.Interval);
        ped.isShooting = true;
        Run(hud, 3);
        Assert.Equal(846, beat.Interval);
        ped.isShooting = false;
        Run(hud, 500);
        Assert.Equal(0, Field<int>(hud, "HRMod"));
        Assert.Equal(1071, beat.Interval);

        // The stub's isPlaying compares the whole "set name" string, so this value matches only a
        // move_rifle set with the name sprint_turn_l.
        ped.Animation.Playing = "move_rifle sprint_turn_l";
        ped.InMelee = true;
        hud.Frame(16);
        Assert.Equal(5, Field<int>(hud, "HRMod"));
        ped.Animation.Playing = "move_player run";
        ped.InMelee = false;
        hud.Frame(16);
        Assert.Equal(4, Field<int>(hud, "HRMod"));

        ped.Health = 10;
        Run(hud, 2);
        Assert.Equal(306, beat.Interval);
    }

    // HRTimer ticks from a beat to the second heart sound.
    private static int TicksToDub(DynHUD hud)
    {
        // ticks stays -1 until a beat; this handler is added after DynHUD's own, so it runs after
        // it in the same frame, and the beat frame itself counts as the first tick.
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
        // A fresh script at full health is expected to take 15 frames, 240 ms, while health 30
        // must take fewer, but at least 2.
        int atRest = TicksToDub(Load());
        var hud = Load();
        hud.Frame(16);
        ped.Health = 30;
        int fast = TicksToDub(hud);
        Assert.Equal(15, atRest);
        Assert.InRange(fast, 2, atRest - 1);
    }

    [Fact]
    public void VignetteShrinksFlashesOnDamageAndGoesBlackAtZero()
    {
        var hud = Load();
        hud.Frame(16);
        // The first damaged frame flashes LightCoral with a sprite narrower than the full-health 4
        // screen widths, and the next frame must already be back to an opaque colour.
        ped.Health = 60;
        hud.Frame(16);
        float width = Graphics.Size.Width;
        Assert.Equal(Color.LightCoral, Graphics.Color);
        Assert.InRange(width, 1280, 4 * 1280 - 1);
        hud.Frame(16);
        Assert.NotEqual(Color.LightCoral, Graphics.Color);
        Assert.Equal(255, Graphics.Color.A);

        ped.isOnFire = true;
        ped.Health = 50;
        hud.Frame(16);
        Assert.InRange(Graphics.Color.R, 64, 254);
        Assert.Equal(0, Graphics.Color.G);
        Assert.InRange(Graphics.Size.Width, 1280, width - 1);

        // At zero health the sprite must cover exactly the 1280x720 screen in black.
        ped.Health = 0;
        hud.Frame(16);
        Assert.Equal(new SizeF(1280, 720), Graphics.Size);
        Assert.Equal(Color.Black, Graphics.Color);
    }

    [Fact]
    public void RegenerationWaitsForCalmStopsAtOneAndAHalfRealHPAndPausesWhileHealing()
    {
        var hud = Load();
        hud.Frame(16);
        ped.Health = 20;
        // 490 frames, 7840 ms, pass with no regeneration; within 40 more it has begun, then gains
        // 4 points in 64 frames and stops at 30, one and a half times the 20 set here.
        Run(hud, 490);
        Assert.Equal(20, ped.Health);
        Run(hud, 40);
        int health = ped.Health;
        Run(hud, 64);
        Assert.Equal(health + 4, ped.Health);
        Run(hud, 200);
        Assert.Equal(30, ped.Health);

        // A rise in health is expected to set Healing within 29 frames, leaving health at 60 and
        // RealHP at 48.
        ped.Health = 60;
        Run(hud, 29);
        Assert.True(DynHUD.Healing);
        Assert.Equal(60, ped.Health);
        Assert.Equal(48, DynHUD.RealHP);
    }
}
