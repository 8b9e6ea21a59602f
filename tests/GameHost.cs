using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Carthage.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using NapalmMorning;
using NapalmMorning.Screens;
using NapalmMorning.World.Entities;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NapalmMorning.Tests
{
    /// <summary>The game, with a way for a test to run code between its frames.</summary>
    public class TestGame : NapalmMorningGame
    {
        readonly ConcurrentQueue<Action> actions = new ConcurrentQueue<Action>();
        public readonly TaskCompletionSource ended = new TaskCompletionSource();

        /// <summary>
        /// Runs the function on the game's thread after a frame is drawn: once a turn of the loop,
        /// which reads the input anew each turn but may update several times in one.
        /// </summary>
        public T Do<T>(Func<T> function)
        {
            var result = new TaskCompletionSource<T>();
            actions.Enqueue(() =>
            {
                try { result.SetResult(function()); }
                catch (Exception e) { result.SetException(e); }
            });
            Task.WaitAny(result.Task, ended.Task);
            if (ended.Task.IsCompleted && !result.Task.IsCompleted)
                ended.Task.GetAwaiter().GetResult();
            return result.Task.GetAwaiter().GetResult();
        }

        public void Do(Action action)
        {
            Do(() => { action(); return 0; });
        }

        /// <summary>Waits until the condition holds, looking after every frame on the game's thread.</summary>
        public void WaitUntil(Func<bool> condition, int seconds = 120)
        {
            var met = new TaskCompletionSource<bool>();
            void Check()
            {
                if (met.Task.IsCompleted)
                    return;
                try
                {
                    if (condition())
                        met.TrySetResult(true);
                    else
                        actions.Enqueue(Check);
                }
                catch (Exception e) { met.TrySetException(e); }
            }
            actions.Enqueue(Check);
            Task.WaitAny(new Task[] { met.Task, ended.Task }, TimeSpan.FromSeconds(seconds));
            if (ended.Task.IsCompleted && !met.Task.IsCompleted)
                ended.Task.GetAwaiter().GetResult();
            met.TrySetResult(false);
            Assert.True(met.Task.GetAwaiter().GetResult(), "Timed out waiting for the game");
        }

        public void Frames(int count)
        {
            for (int i = 0; i < count; i++)
                Do(() => 0);
        }

        public string TopScreen
        {
            get { return Do(() => ScreenManager.TopScreen.name); }
        }

        /// <summary>Where a world position shows in the window; on the game's thread.</summary>
        public Point ScreenOf(Vector3 position)
        {
            OrbitCamera camera = MainGameScreen.world.viewPort;
            Vector3 p = GraphicsDevice.Viewport.Project(position, camera.projection, camera.view, Matrix.Identity);
            return new Point((int)p.X, (int)p.Y);
        }

        TaskCompletionSource<Color[]> capture;

        protected override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);
            if (capture != null)
            {
                Color[] pixels = new Color[GraphicsDevice.PresentationParameters.BackBufferWidth * GraphicsDevice.PresentationParameters.BackBufferHeight];
                GraphicsDevice.GetBackBufferData(pixels);
                capture.SetResult(pixels);
                capture = null;
            }
            for (int count = actions.Count; count > 0 && actions.TryDequeue(out Action action); count--)
                action();
        }

        /// <summary>The colour of a pixel of the next frame drawn.</summary>
        public Color PixelAt(int x, int y)
        {
            var next = new TaskCompletionSource<Color[]>();
            Do(() => capture = next);
            int width = Do(() => GraphicsDevice.PresentationParameters.BackBufferWidth);
            return next.Task.Result[y * width + x];
        }
    }

    /// <summary>
    /// The one game of the test run: MonoGame takes the thread that starts it for its own and
    /// allows one game a process. Each test takes it back to the main menu first.
    /// </summary>
    public static class GameHost
    {
        static TestGame game;
        /// <summary>The X window of the game.</summary>
        public static string window;

        public static TestGame Menu()
        {
            if (game == null)
            {
                var started = new TaskCompletionSource<TestGame>();
                new Thread(() =>
                {
                    TestGame testGame = new TestGame();
                    started.SetResult(testGame);
                    try { testGame.Run(); testGame.ended.SetResult(); }
                    catch (Exception e) { testGame.ended.SetException(e); }
                }) { IsBackground = true, Name = "Game" }.Start();
                game = started.Task.Result;
                game.Do(() => game.Window.Title = "Napalm Morning under test");
                window = Input.Xdotool("search --name \"Napalm Morning under test\"");
            }
            // Another program's window (the exit test's) may have taken the keyboard with it.
            Input.Xdotool($"windowfocus {window}");
            game.Do(() =>
            {
                while (game.ScreenManager.TopScreen != null)
                    game.ScreenManager.UnloadScreen();
                game.ScreenManager.LoadScreen("MainMenuScreen");
                game.Console.open = false;
                MainGameScreen.showPickingDebug = false;
                DestructingEntity.ShowDebugVolumes = false;
                Soldier.LudicrousGibsMode = false;
            });
            Input.Move(game, 20, 700);
            return game;
        }

        /// <summary>From the main menu, starts a game and waits until its world is populated.</summary>
        public static TestGame NewGame()
        {
            TestGame game = Menu();
            Input.Click(game, 640, 264);
            game.WaitUntil(() => game.MainGameScreen.commissar?.world == game.MainGameScreen.world);
            // The camera eases from its starting distance to the farthest allowed.
            OrbitCamera camera = game.MainGameScreen.world.viewPort;
            game.WaitUntil(() => Math.Abs(camera.CurrentDistance - camera.maxDistance) < 0.01f, 10);
            // The commissar and his soldiers start at random points of one square: a start that
            // leaves fewer than three of them in his range is played again.
            return Scene.SoldiersInRange(game).Length < 3 ? NewGame() : game;
        }
    }

    /// <summary>A player's mouse and keyboard, through the X server the game's window is on.</summary>
    public static class Input
    {
        public static string Xdotool(string arguments)
        {
            using Process process = Process.Start(new ProcessStartInfo("xdotool", arguments) { RedirectStandardOutput = true });
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return output.Trim();
        }

        /// <summary>
        /// Moves the pointer to a point in the game's window. Under Xvfb, SDL reads the pointer
        /// again only after a button event, so the move ends with a click of the unused button 8.
        /// </summary>
        public static void Move(TestGame game, int x, int y)
        {
            Rectangle window = game.Do(() => game.Window.ClientBounds);
            Xdotool($"mousemove {window.X + x} {window.Y + y} click 8");
            game.Frames(2);
        }

        public static void Click(TestGame game, int x, int y, int button = 1)
        {
            Move(game, x, y);
            Xdotool($"mousedown {button}");
            game.Frames(3);
            Xdotool($"mouseup {button}");
            game.Frames(3);
        }

        /// <summary>Holds a key (an X key name) down for some frames.</summary>
        public static void Key(TestGame game, string key, int frames = 3)
        {
            Xdotool($"keydown {key}");
            game.Frames(frames);
            Xdotool($"keyup {key}");
            game.Frames(2);
        }
    }
}
