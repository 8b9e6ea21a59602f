/*
 * Covers the pause menu over a running game. Escape puts the pause menu on top and deactivates the
 * game screen, so held keys no longer move the commissar. Resume brings the game back. The main
 * menu button saves the world under a fixed name, clears the selection and stops the music. The
 * test then loads that save into a second world and compares the view and 200 cells. A new game
 * afterwards deletes the save and makes a new world.
 */
using System.IO;
using System.Linq;
using Carthage.World;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using NapalmMorning.Screens;
using Xunit;

namespace NapalmMorning.Tests
{
    public class PauseTests
    {
        [Fact]
        public void EscapePausesTheGameAndResumeGoesOn()
        {
            TestGame game = GameHost.NewGame();
            MainGameScreen screen = game.MainGameScreen;
            Input.Key(game, "Escape");
            Assert.Equal("PauseMenu", game.TopScreen);
            Assert.False(screen.activeScreen);

            // The commissar's position is read on the game's thread, so it is compared against a
            // value the game is not writing meanwhile.
            Vector3 start = game.Do(() => screen.commissar.position);
            Input.Key(game, "w", 20);
            Assert.Equal(start, game.Do(() => screen.commissar.position));
            Assert.NotEqual(new Color(72, 128, 156), game.PixelAt(100, 600));

            // Resume sits at y 296 in the pause menu. Once it is clicked, the same held key moves
            // the commissar again.
            Input.Click(game, 640, 296);
            Assert.Equal("MainGameScreen", game.TopScreen);
            Assert.True(screen.activeScreen);
            Input.Key(game, "w", 20);
            Assert.NotEqual(start, game.Do(() => screen.commissar.position));
        }

        [Fact]
        public void MainMenuLeavesTheGameAndSavesItsWorld()
        {
            TestGame game = GameHost.NewGame();
            MainGameScreen screen = game.MainGameScreen;
            WorldPlanar world = screen.world;
            string save = Path.Combine(WorldLoader.worldSaveDirectory, "TestWorld.nbt");
            // Selects a soldier first, so the check that leaving empties the selection and its
            // floaties has something to empty.
            Scene.Select(game, Scene.SoldiersInRange(game));
            Cue music = screen.music;
            Input.Key(game, "Escape");

            Input.Click(game, 640, 424);
            Assert.Equal("MainMenuScreen", game.TopScreen);
            Assert.False(screen.activeScreen);
            Assert.True(File.Exists(save));
            Assert.Empty(screen.selectedObjects);
            Assert.Empty(screen.selectedObjectFloaties);
            Assert.True(game.Do(() => music.IsStopped));

            // Builds a second world from the save, which only works while the file written by
            // leaving is still there.
            WorldPlanar loaded = game.Do(() => new WorldPlanar(screen, "TestWorld"));
            // Unloaded at once, yet the checks below still read its view port and cells.
            game.Do(() => loaded.UnloadWorld(false));
            Assert.Equal(world.viewPort.Location.Position, loaded.viewPort.Location.Position);
            Assert.Equal(world.viewPort.Location.Yaw, loaded.viewPort.Location.Yaw);
            // A 20 by 10 grid stepping 13 across and 11 back. For example, i = 0 gives (16320,
            // 16320), and i = 199 gives (16320 + 19·13, 16320 − 9·11) = (16567, 16221).
            var cells = Enumerable.Range(0, 200).Select(i => new Vector2(16320 + i % 20 * 13, 16320 - i / 20 * 11));
            foreach (Vector2 at in cells)
            {
                CellHigh before = game.Do(() => world.GetCellHigh(at)), after = game.Do(() => loaded.GetCellHigh(at));
                Assert.Equal(before.Destruction, after.Destruction);
                Assert.Equal(before.cellComponents.Keys, after.cellComponents.Keys);
                // Each component is matched by key and compared on its view box, so a key missing
                // from the loaded cell also fails.
                Assert.All(before.cellComponents.Keys, k => Assert.Equal(before.cellComponents[k].absViewBox, after.cellComponents[k].absViewBox));
            }

            Input.Click(game, 640, 264);
            // Starting a new game from the menu removes the save and puts a new world on the
            // screen.
            Assert.False(File.Exists(save));
            Assert.NotSame(world, screen.world);
        }
    }
}
