using System;
using System.IO;
using GTA;
using Xunit;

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
        DynHUD.HP = DynHUD.RealHP = 100;
        DynHUD.Healing = DynHUD.Regening = false;
        return new DynHUD();
    }

    [Fact]
    public void StartReadsAndClampsSettings()
    {
        var hud = Load("Blackout Power=-40\nHeartbeat Volume=250\nDebug Mode=true\n");
        Assert.Equal(1F, DynHUD.BeatVolume);
        hud.Frame(16);
        Assert.Equal(8 * 1280, Graphics.Size.Width);
        Assert.StartsWith("Health: 100", Game.Shown);

        Load("Blackout Power=400\nHeartbeat Volume=-5\n").Frame(16);
        Assert.Equal(0F, DynHUD.BeatVolume);
        Assert.Equal(4 * 1280, Graphics.Size.Width);
    }
}
