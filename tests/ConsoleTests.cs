/*
 * Types console commands into the running game as a player would and reads back the console
 * output. It also checks that each toggle flips the static flag it names. GameHost.Menu clears
 * those flags and closes the console before each test, so every toggle starts off.
 */
using System.Linq;
using Carthage.Screens;
using Microsoft.Xna.Framework;
using NapalmMorning.Screens;
using NapalmMorning.World.Entities;
using Xunit;

namespace NapalmMorning.Tests
{
    public class ConsoleTests
    {
        /// <summary>Opens the console if needed and types a line into it, as a player would.</summary>
        static string[] Type(TestGame game, string line)
        {
            // grave is the X name of the backtick key, which opens the console here.
            if (!game.Do(() => game.Console.open))
                Input.Key(game, "grave");
            Assert.True(game.Do(() => game.Console.open));
            // Lines are counted before typing so that only the output after them is returned.
            // Skipping one fewer than the count keeps the last line, which later text may
            // continue.
            int before = ConsoleScreen.outputStream.ToString().Split('\n').Length;
            // xdotool types into the focused window with 20 ms between keys, and Return submits
            // the line.
            Input.Xdotool($"type --delay 20 \"{line}\"");
            Input.Xdotool("key Return");
            game.Frames(3);
            // Lines are trimmed and blanks are dropped, so a command yields its "> " echo followed
            // by the answer.
            return ConsoleScreen.outputStream.ToString().Split('\n').Skip(before - 1).Select(l => l.Trim()).Where(l => l != "").ToArray();
        }

        [Fact]
        public void TogglePickingDebugShowsAndHidesTheRayAndBoxes()
        {
            TestGame game = GameHost.NewGame();
            Assert.Equal(new[] { "> togglepickingdebug", "Picking debug enabled." }, Type(game, "togglepickingdebug"));
            Assert.True(MainGameScreen.showPickingDebug);
            Assert.Equal(new[] { "> togglepickingdebug", "Picking debug disabled." }, Type(game, "togglepickingdebug"));
            Assert.False(MainGameScreen.showPickingDebug);
        }

        [Fact]
        public void ToggleEntityDebugVolumesShowsAndHidesTheVolumes()
        {
            TestGame game = GameHost.NewGame();
            Assert.Equal(new[] { "> toggleentitydebugvolumes", "Entity debug volumes enabled." }, Type(game, "toggleentitydebugvolumes"));
            Assert.True(DestructingEntity.ShowDebugVolumes);
            Assert.Equal(new[] { "> toggleentitydebugvolumes", "Entity debug volumes disabled." }, Type(game, "toggleentitydebugvolumes"));
            Assert.False(DestructingEntity.ShowDebugVolumes);
        }

        [Fact]
        public void ToggleLudicrousGibsMakesADeathThrowThirtyTwoGibs()
        {
            TestGame game = GameHost.NewGame();
            MainGameScreen screen = game.MainGameScreen;
            Assert.Equal(new[] { "> toggleludicrousgibs", "Ludicrous Gibs enabled." }, Type(game, "toggleludicrousgibs"));
            Assert.True(Soldier.LudicrousGibsMode);
            // grave again closes the console before the execution is played out.
            Input.Key(game, "grave");
            Assert.False(game.Do(() => game.Console.open));

            Soldier[] inRange = Scene.SoldiersInRange(game);
            Soldier executed = Scene.Select(game, Scene.Apart(game, inRange));
            int gibs = game.Do(() => screen.world.entityManager.entities.OfType<Gib>().Count());
            var entities = Scene.Execute(game, executed);
            // With the mode on, an execution must throw at least 32 gibs, compared with 8 without
            // it.
            Assert.True(entities.OfType<Gib>().Count() >= gibs + 32);

            Assert.Equal(new[] { "> toggleludicrousgibs", "Ludicrous Gibs disabled." }, Type(game, "toggleludicrousgibs"));
            Assert.False(Soldier.LudicrousGibsMode);
        }

        [Fact]
        public void AnUnknownCommandIsAnsweredAndChangesNothing()
        {
            TestGame game = GameHost.NewGame();
            MainGameScreen screen = game.MainGameScreen;
            Vector3 commissar = game.Do(() => screen.commissar.position);
            // The answer names only the first word of the line. Afterwards no flag is on, the main
            // game screen is still on top and the commissar has not moved.
            Assert.Equal(new[] { "> dance wildly", "Unknown command: dance" }, Type(game, "dance wildly"));
            Assert.False(MainGameScreen.showPickingDebug || DestructingEntity.ShowDebugVolumes || Soldier.LudicrousGibsMode);
            Assert.Equal("MainGameScreen", game.TopScreen);
            Assert.Equal(commissar, game.Do(() => screen.commissar.position));
        }
    }
}
