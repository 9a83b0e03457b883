/*
 * Drives a health-based screen overlay and a two-beat heartbeat sound from the player's health and
 * exertion. The constructor reads settings, loads the overlay texture and starts four timers.
 * HRProcessor runs every 16 ms: it builds up and decays HRMod, fires the second beat and retunes
 * the interval of BeatTimer, which fires the first beat. PressureProcessor turns health and HRMod
 * into BPressure, which scales the volume of both beats. gfxDraw runs each frame: it moves the
 * shown HP toward real health, sets the Healing and Regening flags, and draws the overlay.
 * RegenProcessor then uses Regening to add health.
 */
using System;
using System.IO;
using System.Drawing;
using GTA;
using GTA.Native;
using NAudio.Wave;

namespace DynamicHUD.net
{
    class UserControl1
    {
        public UserControl1()
        {
        }
    }
}
public class DynHUD : Script
{
    private Texture HPSheet;
    /// <summary>
    /// Both WAV readers are opened once when the type is first used, from the game install folder.
    /// Each beat rewinds and replays the same stream rather than reopening the file.
    /// </summary>
    private static WaveFileReader BeatStream = new WaveFileReader(Game.InstallFolder + "\\scripts\\DynamicHud\\Sounds\\Beat0.wav");
    private static WaveChannel32 BeatChannel = new WaveChannel32(BeatStream);
    private static DirectSoundOut BeatPlayer = new DirectSoundOut();
    private static WaveFileReader Beat2Stream = new WaveFileReader(Game.InstallFolder + "\\scripts\\DynamicHud\\Sounds\\Beat1.wav");
    private static WaveChannel32 Beat2Channel = new WaveChannel32(Beat2Stream);
    private static DirectSoundOut Beat2Player = new DirectSoundOut();
    private Timer BeatTimer;
    private Timer HRTimer;
    private Timer BPTimer;
    private Timer RegenTimer;

    /// <summary>
    /// HP is the shown health, which climbs toward the character's health by one point per frame.
    /// RealHP follows HP down, but rises only while Healing is set.
    /// </summary>
    public static int HP = 100;
    public static int RealHP = 100;

    public static bool Regening = false;
    public static bool Healing = false;
    public static float BeatVolume = 0.5F;
    public static float BPressure = 0;
    public bool debug = false;
    private int SheetColor = 0;
    /// <summary>
    /// BeatForce is the pulse strength. It is set to 100 on the first beat and 65 on the second,
    /// and decays every 16 ms. Beat is 1 only while a second beat is still due.
    /// </summary>
    private int BeatForce = 50;
    private float BlackoutPower = 1.0F;
    private int Beat = 3;
    private int MainSqz = 0;
    private int BeatSpeed = 0;
    /// <summary>
    /// HRMod is exertion, kept in 0..1000 by HRProcessor.
    /// </summary>
    private int HRMod = 0;
    public DynHUD()
    {
        // The setting is a percent, clamped to 0..1, so a value of 150 becomes 1.5 and then 1.
        BlackoutPower = Settings.GetValueInteger("Blackout Power", "variables", 100) * 0.01F;
        if (BlackoutPower < 0.0F)
        {
            BlackoutPower = 0F;
        }
        if (BlackoutPower > 1.0F)
        {
            BlackoutPower = 1F;
        }

        BeatVolume = Settings.GetValueInteger("Heartbeat Volume", "variables", 50) * 0.01F;
        if (BeatVolume < 0.0F)
        {
            BeatVolume = 0F;
        }
        if (BeatVolume > 1.0F)
        {
            BeatVolume = 1F;
        }

        debug = Settings.GetValueBool("Debug Mode", "variables", false);

        PerFrameDrawing += gfxDraw;
        // The texture path is relative to the working directory, while the sound paths start from
        // Game.InstallFolder.
        HPSheet = new Texture(File.ReadAllBytes(".\\scripts\\DynamicHud\\Blackout.png"));

        BeatTimer = new Timer();
        HRTimer = new Timer();
        BPTimer = new Timer();
        RegenTimer = new Timer();
        BeatTimer.Tick += BeatProcessor;
        // 1071 ms is the slowest beat. HRProcessor overwrites this interval on every tick.
        BeatTimer.Interval = 1071;
        BeatTimer.Start();
        HRTimer.Tick += HRProcessor;
        HRTimer.Interval = 16;
        HRTimer.Start();
        BPTimer.Tick += PressureProcessor;
        BPTimer.Interval = 16;
        BPTimer.Start();
        RegenTimer.Tick += RegenProcessor;
        RegenTimer.Interval = 250;
        RegenTimer.Start();
    }

    public void BeatProcessor(Object sender, EventArgs e)
    {
        BeatForce = 100;
        Beat = 1;
        if (!isScreenBlack())
        {
            BeatSound();
        }

    }

    public void PressureProcessor(Object sender, EventArgs e)
    {
        // For example, HP 70 with HRMod 400 gives (30 + 20) * 0.01 = 0.5. Only the upper bound is
        // clamped.
        BPressure = ((100 - HP) + (HRMod * 0.05F)) * 0.01F;
        if (BPressure > 1.0F)
        {
            BPressure = 1.0F;
        }
    }
    public void HRProcessor(Object sender, EventArgs e)
    {
        // The decay of 2 can take a value of 1 down to -1. The next tick then resets it to 0.
        if (HRMod > 0)
        {
            HRMod -= 2;
        }
        else
        {
            HRMod = 0;
        }

        if (Game.LocalPlayer.Character.isShooting)
        {
            HRMod += 400;
        }
        if (Player.Character.Health < HP)
        {
            // HP is lowered only in gfxDraw, so a drop counts here if this tick runs before the
            // next frame catches up. Losing 5 points adds 300.
            HRMod += (HP - Player.Character.Health) * 60;
        }
        if (isCharSprinting(Game.LocalPlayer.Character))
        {
            HRMod += 3;
        }
        if (isCharFighting(Game.LocalPlayer.Character))
        {
            HRMod += 2;
        }
        if (isCharRunning(Game.LocalPlayer.Character))
        {
            HRMod += 1;
        }
        if (HRMod > 1000)
        {
            HRMod = 1000;
        }


        // The check runs before the decay. At BeatSpeed 0 the force goes 100, 90, 81, 73 … 26, 23,
        // so the second beat lands on about the fifteenth tick. A faster heart raises the
        // threshold and brings the second beat sooner.
        if ((BeatForce < 25 + BeatSpeed) && (Beat == 1))
        {
            BeatForce = 65;
            Beat = 0;
            if (!isScreenBlack())
            {
                Beat2Sound();
            }
        }

        if (BeatForce > 2)
        {
            BeatForce = (int)(BeatForce / 1.1);
        }
        else
        {
            BeatForce = 0;
        }

        // HRMod counts at 0.025 health per unit. HP 100 with HRMod 0 gives 1071 ms, HP 50 gives
        // 621 ms, and HP 100 with HRMod 1000 gives 846 ms.
        BeatTimer.Interval = (int)(1071 - 900 * ((100 - (HP - (HRMod * 0.025))) * 0.01));
        if (BeatTimer.Interval < 306)
        {
            BeatTimer.Interval = 306;
        }

        // This ranges from 0 to (1071 - 306) * 0.025 = 19, so the second-beat threshold spans 25
        // to 44.
        BeatSpeed = (int)((1071 - BeatTimer.Interval) * 0.025F);

    }

    public void RegenProcessor(Object sender, EventArgs e)
    {
        // Each 250 ms tick adds at most one health point and clears the flag. gfxDraw must set it
        // again before the next point.
        if (Regening && HRMod == 0)
        {
            Player.Character.Health += 1;
            Regening = false;
        }
    }

    public void gfxDraw(Object sender, GraphicsEventArgs e)
    {
        if (Player.Character.Health >= 0)
        {
            // Damage sets a red flash of 256, or a weaker 64 while on fire. That value is added to
            // the pulse term when drawing.
            if (Player.Character.Health < HP)
            {
                if (!Player.Character.isOnFire)
                {
                    SheetColor = 256;
                }
                else
                {
                    SheetColor = 64;
                }

                HP = Player.Character.Health;
                if (HP < RealHP) RealHP = HP;
            }

            // When health is more than one point ahead of HP, the gain counts as healing and
            // RealHP rises with it.
            if (Player.Character.Health > HP)
            {
                HP += 1;
                if (Player.Character.Health > HP + 1)
                {
                    RealHP += 1;
                    Healing = true;
                }
            }
            else
            {
                if (Healing)
                {
                    Healing = false;
                }
            }

            // Regeneration is allowed while HP is below 1.5 times RealHP. For example, RealHP 40
            // allows it up to HP 59.
            if (!Healing && HP < (RealHP + (RealHP * 0.5)))
            {
                Regening = true;
            }

            if (debug)
            {
                Game.DisplayText("Health: " + Game.LocalPlayer.Character.Health.ToString() + Environment.NewLine + "HP: " + HP.ToString() + Environment.NewLine + "RealHP: " + RealHP.ToString() + Environment.NewLine + "Healing?: " + Healing.ToString() + Environment.NewLine + "HRMod: " + HRMod.ToString() + Environment.NewLine + "Fighting?: " + Function.Call<bool>("IS_CHAR_IN_MELEE_COMBAT", Game.LocalPlayer.Character).ToString());
            }
        }



        if (HP > 0)
        {
            // At HP 100 the factor is 0, so MainSqz is 100. At HP 50, 1.0472^50 is about 10.03, so
            // a force of 100 takes 9 off and gives 41.
            MainSqz = HP - (int)(BeatForce * ((Math.Pow(1.0472, 100 - HP) - 1) * 0.01));

            // The divisor shrinks from 2.1 at full health to about 0.6 near zero, which
            // strengthens the pulse as health falls.
            if ((SheetColor + (int)(BeatForce / (2.1 - ((100 - HP) * 0.015)))) > 255)
            {
                // The sprite is width * (1 + 3 * 1.06^(MainSqz - 100)) wide, about 4 screens at
                // MainSqz 100 and about 1.1 at 41. A BlackoutPower below 1 enlarges it by up to 2
                // times.
                e.Graphics.DrawSprite(HPSheet, Game.Resolution.Width / 2, Game.Resolution.Height / 2, (Game.Resolution.Width + ((Game.Resolution.Width * 3) * (float)Math.Pow(1.06, MainSqz - 100))) * (1.0F + (1.0F - BlackoutPower)), (Game.Resolution.Height + ((Game.Resolution.Height * 3) * (float)Math.Pow(1.06, MainSqz - 100))) * (1.0F + (1.0F - BlackoutPower)), 0, Color.LightCoral);
                // After a flash, SheetColor is set so that the next red sum starts just under 255.
                SheetColor = (int)(255 - (BeatForce / (2.1 - ((100 - HP) * 0.015))));
            }
            else
            {
                // The vignette is drawn opaque, black tinted by the red; SheetColor then halves
                // each frame until it snaps to zero.
                e.Graphics.DrawSprite(HPSheet, Game.Resolution.Width / 2, Game.Resolution.Height / 2, (Game.Resolution.Width + ((Game.Resolution.Width * 3) * (float)Math.Pow(1.06, MainSqz - 100))) * (1.0F + (1.0F - BlackoutPower)), (Game.Resolution.Height + ((Game.Resolution.Height * 3) * (float)Math.Pow(1.06, MainSqz - 100))) * (1.0F + (1.0F - BlackoutPower)), 0, Color.FromArgb(255, (SheetColor + (int)(BeatForce / (2.1 - ((100 - HP) * 0.015)))), 0, 0));
                if (SheetColor > 2)
                {
                    SheetColor = SheetColor / 2;
                }
                else
                {
                    SheetColor = 0;
                }
            }
        }
        else
        {
            // At zero health a screen-sized black sprite covers the view.
            e.Graphics.DrawSprite(HPSheet, Game.Resolution.Width / 2, Game.Resolution.Height / 2, Game.Resolution.Width, Game.Resolution.Height, 0, Color.Black);
        }

    }

    public static void BeatSound()
    {

        if (Game.LocalPlayer.Character.isAlive)
        {
            BeatStream.CurrentTime = TimeSpan.Zero;
            // At full health with no exertion BPressure is 0, so the beat plays silent.
            BeatChannel.Volume = (0.4F * BeatVolume) * BPressure;
            BeatPlayer.Init(BeatChannel);
            BeatPlayer.Play();
        }
    }

    public static void Beat2Sound()
    {
        if (Game.LocalPlayer.Character.isAlive)
        {
            Beat2Stream.CurrentTime = TimeSpan.Zero;
            // The second beat is a quarter as loud as the first.
            Beat2Channel.Volume = (0.1F * BeatVolume) * BPressure;
            Beat2Player.Init(Beat2Channel);
            Beat2Player.Play();
        }
    }

    /// <summary>
    /// Both beat handlers skip sound while this native reports the screen faded out.
    /// </summary>
    public static bool isScreenBlack()
    {
        return Function.Call<bool>("IS_SCREEN_FADED_OUT");
    }

    private static bool isCharSprinting(Ped ped)
    {
        // This is true if any sprint or sprint-turn animation is playing in the player, rifle or
        // rocket-launcher movement sets.
        if (ped.Animation.isPlaying(new AnimationSet("move_player"), "sprint") || ped.Animation.isPlaying(new AnimationSet("move_player"), "sprint_turn_l") || ped.Animation.isPlaying(new AnimationSet("move_player"), "sprint_turn_r") || ped.Animation.isPlaying(new AnimationSet("move_rifle"), "sprint") || ped.Animation.isPlaying(new AnimationSet("move_rifle"), "sprint_turn_l") || ped.Animation.isPlaying(new AnimationSet("move_rifle"), "sprint_turn_r") || ped.Animation.isPlaying(new AnimationSet("move_rpg"), "sprint") || ped.Animation.isPlaying(new AnimationSet("move_rpg"), "sprint_turn_l") || ped.Animation.isPlaying(new AnimationSet("move_rpg"), "sprint_turn_r"))
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    private static bool isCharRunning(Ped ped)
    {
        if (ped.Animation.isPlaying(new AnimationSet("move_player"), "run") || ped.Animation.isPlaying(new AnimationSet("move_player"), "run_down") || ped.Animation.isPlaying(new AnimationSet("move_player"), "run_up") || ped.Animation.isPlaying(new AnimationSet("move_player"), "run_turn_l") || ped.Animation.isPlaying(new AnimationSet("move_player"), "run_turn_r") || ped.Animation.isPlaying(new AnimationSet("move_player"), "run_turn_l2") || ped.Animation.isPlaying(new AnimationSet("move_player"), "run_turn_r2") || ped.Animation.isPlaying(new AnimationSet("move_rifle"), "run") || ped.Animation.isPlaying(new AnimationSet("move_rifle"), "run_down") || ped.Animation.isPlaying(new AnimationSet("move_rifle"), "run_up") || ped.Animation.isPlaying(new AnimationSet("move_rifle"), "run_turn_l") || ped.Animation.isPlaying(new AnimationSet("move_rifle"), "run_turn_r") || ped.Animation.isPlaying(new AnimationSet("move_rifle"), "run_turn_l2") || ped.Animation.isPlaying(new AnimationSet("move_rifle"), "run_turn_r2") || ped.Animation.isPlaying(new AnimationSet("move_rpg"), "run") || ped.Animation.isPlaying(new AnimationSet("move_rpg"), "run_turn_l") || ped.Animation.isPlaying(new AnimationSet("move_rpg"), "run_turn_r") || ped.Animation.isPlaying(new AnimationSet("move_rpg"), "run_turn_l2") || ped.Animation.isPlaying(new AnimationSet("move_rpg"), "run_turn_r2"))
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    private static bool isCharFighting(Ped ped)
    {
        // The movement checks use animation names, but melee combat is read from this native.
        return Function.Call<bool>("IS_CHAR_IN_MELEE_COMBAT", ped);
    }
}
