/*
 * Drives the main menu with real mouse input and reads back the top screen's name and single
 * pixels. Button state is checked by the colour drawn at a point inside the button. The menu's
 * music cue is private, so it is read by reflection on the game's thread. The exit test starts a
 * second copy of the program and drives it while the test's game is held inside a Do call.
 */
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using NapalmMorning.Screens;
using Xunit;

namespace NapalmMorning.Tests
{
    public class MenuTests
    {
        /// <summary>
        /// The colours a menu button is drawn in when idle, under the cursor and held down.
        /// </summary>
        static readonly Color Normal = new Color(150, 150, 150), Hover = new Color(200, 200, 120), Pressed = new Color(100, 100, 60);

        [Fact]
        public void StartShowsTheMenuWithItsMusicAndButtonFrames()
        {
            TestGame game = GameHost.Menu();
            Assert.Equal("MainMenuScreen", game.TopScreen);
            // The menu starts its music when it is made, as the game makes it on start.
            Cue music = game.Do(() =>
            {
                MainMenuScreen menu = new MainMenuScreen(game, "MainMenuScreen", game.soundBank);
                // Reads the private "music" field by name. Renaming that field makes GetValue fail
                // here.
                return (Cue)typeof(MainMenuScreen).GetField("music", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(menu);
            });
            Assert.Equal("Oppressive Gloom", music.Name);
            Assert.True(game.Do(() => music.IsPlaying));
            // Stopped at once so the cue from this second menu does not keep playing under the
            // game's own.
            game.Do(() => music.Stop(AudioStopOptions.Immediate));

            Input.Move(game, 20, 20);
            Assert.Equal(Normal, game.PixelAt(520, 240));
            Input.Move(game, 640, 264);
            Assert.Equal(Hover, game.PixelAt(520, 240));
            // Press while hovering, then wait two frames so the pressed colour is drawn. The
            // button below, at y 340, must stay idle.
            Input.Xdotool("mousedown 1");
            game.Frames(2);
            Assert.Equal(Pressed, game.PixelAt(520, 240));
            Assert.Equal(Normal, game.PixelAt(520, 340));
            // Moving off the button before releasing it means no click happens, so the menu stays
            // on top.
            Input.Move(game, 20, 20);
            Input.Xdotool("mouseup 1");
            game.Frames(2);
            Assert.Equal("MainMenuScreen", game.TopScreen);
        }

        [Fact]
        public void CreditsShowsItsScreenAndBackReturnsToTheMenu()
        {
            TestGame game = GameHost.Menu();
            // The button at y 360 opens the credits, and the one at y 520 on that screen leads
            // back.
            Input.Click(game, 640, 360);
            Assert.Equal("CreditsScreen", game.TopScreen);
            Assert.Equal(new Color(60, 60, 75), game.PixelAt(900, 300));

            Input.Click(game, 640, 520);
            Assert.Equal("MainMenuScreen", game.TopScreen);
        }

        /// <summary>The program itself, started as a player starts it; the test's game waits meanwhile.</summary>
        [Fact]
        public void ExitGameEndsTheProgramWithCodeZero()
        {
            TestGame game = GameHost.Menu();
            game.Do(() =>
            {
                string program = typeof(NapalmMorningGame).Assembly.Location;
                using Process process = Process.Start(new ProcessStartInfo("dotnet", "\"" + program + "\"") { WorkingDirectory = Path.GetDirectoryName(program) });
                // Gives the new program time to start and show its menu before the cursor moves to
                // the exit button at y 456.
                Thread.Sleep(6000);
                Input.Xdotool("mousemove 640 456 click 8");
                Thread.Sleep(300);
                Input.Xdotool("mousedown 1");
                Thread.Sleep(200);
                Input.Xdotool("mouseup 1");
                // WaitForExit returns false if the program still runs after 15 seconds, which
                // fails the test.
                Assert.True(process.WaitForExit(15000));
                Assert.Equal(0, process.ExitCode);
            });
        }
    }
}
