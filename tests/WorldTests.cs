/*
 * Starts a new game from the menu and checks what the generated world holds once loading ends. It
 * times the load and waits on the game's thread until the commissar belongs to the screen's world.
 * It then counts the soldiers, enemies and commissar, checks that nobody stands on water and that
 * a row of cells has ground, and reads the music, the score text and a drawn pixel.
 */
using System.Diagnostics;
using System.Linq;
using Carthage.World;
using Microsoft.Xna.Framework;
using NapalmMorning.Screens;
using NapalmMorning.World.CellComponents;
using NapalmMorning.World.Entities;
using Xunit;
using Xunit.Abstractions;

namespace NapalmMorning.Tests
{
    public class WorldTests
    {
        /// <summary>
        /// Receives the measured load time, which shows in the test's output.
        /// </summary>
        readonly ITestOutputHelper output;

        public WorldTests(ITestOutputHelper output)
        {
            this.output = output;
        }

        [Fact]
        public void NewGameGeneratesLoadsAndDrawsTheWorldWithItsPeople()
        {
            TestGame game = GameHost.Menu();
            Stopwatch watch = Stopwatch.StartNew();
            Input.Click(game, 640, 264);
            MainGameScreen screen = game.MainGameScreen;
            Assert.Equal("MainGameScreen", game.TopScreen);
            // Right after the click the generator still has queued work and the screen is black at
            // (640, 200), so these checks assume loading is not done within the click.
            Assert.True(game.Do(() => screen.world.GetGeneratorQueueLength()) > 0);
            Assert.Equal(Color.Black, game.PixelAt(640, 200));

            // The null check covers the time before the commissar exists.
            game.WaitUntil(() => screen.commissar?.world == screen.world);
            output.WriteLine("Loaded in " + watch.Elapsed);
            // Two more frames, so the loaded world is drawn before pixels are read.
            game.Frames(2);

            var entities = game.Do(() => screen.world.entityManager.entities.ToList());
            var soldiers = entities.OfType<Soldier>().ToList();
            Assert.Equal(16, soldiers.Count);
            Assert.All(soldiers, s => Assert.Contains(entities.OfType<SoldierFloatie>(), f => f.obj == s));
            int enemies = entities.OfType<EnemySoldier>().Count();
            Assert.InRange(enemies, 36, 84);
            Assert.Single(entities.OfType<Commissar>());
            Assert.All(entities.Where(e => e is Soldier || e is EnemySoldier || e is Commissar),
                e => Assert.False(game.Do(() => screen.world.GetCellHigh(new Vector2(e.position.X, e.position.Z)).cellComponents.ContainsKey("Water"))));

            // 64 cells along one row, from x 16320 to 16320 + 63·8 = 16824, at z 16320.
            var cells = game.Do(() => Enumerable.Range(0, 64).Select(i => screen.world.GetCellHigh(new Vector2(16320 + i * 8, 16320))).ToList());
            Assert.All(cells, c => Assert.True(c.cellComponents.ContainsKey("Ground")));
            // The game starts "Dangerous", and changes to "Sugar Plum" at once where the commissar
            // stands on a cell destroyed past 0.65.
            var music = game.Do(() => (name: screen.music.Name, joy: screen.commissar.Joy, playing: screen.music.IsPlaying));
            Assert.Equal(music.joy > 0.65f ? "Sugar Plum" : "Dangerous", music.name);
            Assert.True(music.playing);
            Assert.StartsWith("Destruction Caused: ", screen.ScoreText.text);
            Assert.NotEqual(new Color(72, 128, 156), game.PixelAt(640, 500));
        }
    }
}
