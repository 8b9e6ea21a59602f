/*
 * Checks the orbit camera, window resizing, selection by click and drag, and the height of ground
 * picking boxes by driving the running game with real pointer and key events. Each test starts a
 * fresh game, sends input through Input, and reads state inside game.Do, so it is taken on the
 * game's thread between frames. The fixed screen points assume a 1280 by 720 window.
 * Scene.PickedAt and game.ScreenOf choose click points where the game itself picks the intended
 * object.
 */
using System;
using System.Linq;
using Carthage.Graphics;
using Carthage.World;
using Microsoft.Xna.Framework;
using NapalmMorning.World.CellComponents;
using NapalmMorning.World.Entities;
using Xunit;

namespace NapalmMorning.Tests
{
    public class CameraAndSelectionTests
    {
        [Fact]
        public void CameraPansZoomsTurnsAndFollowsTheGround()
        {
            TestGame game = GameHost.NewGame();
            OrbitCamera camera = game.Do(() => game.MainGameScreen.world.viewPort);
            Vector3 start = game.Do(() => camera.Location.Position);
            float yaw = camera.Location.Yaw;

            // Holding the pointer at the top edge for 20 frames must pan the camera along its
            // facing, (-cos yaw, 0, -sin yaw). Height is dropped before comparing because the
            // camera follows the ground as it pans.
            Input.Move(game, 640, 1);
            game.Frames(20);
            Input.Move(game, 640, 360);
            Vector3 moved = game.Do(() => camera.Location.Position) - start;
            moved.Y = 0;
            Assert.True(Vector3.Dot(Vector3.Normalize(moved), new Vector3((float)-Math.Cos(yaw), 0, (float)-Math.Sin(yaw))) > 0.99f);

            // X button 4 turns the wheel up. One notch takes the distance from its maximum to 66,
            // and four more take it to the minimum. Five notches of button 5 go back out to the
            // maximum.
            Input.Xdotool("click 4");
            game.WaitUntil(() => camera.Distance != camera.maxDistance, 2);
            Assert.Equal(66, camera.Distance, 3);
            Input.Xdotool("click --repeat 4 4");
            game.WaitUntil(() => camera.Distance == camera.minDistance, 2);
            Input.Xdotool("click --repeat 5 5");
            game.WaitUntil(() => camera.Distance == camera.maxDistance, 2);

            // A middle-button drag of 300 pixels to the right must turn the yaw by 0.3. The
            // 680-pixel drag upward must leave the pitch clamped at its lower limit.
            Input.Move(game, 640, 700);
            Input.Xdotool("mousedown 2");
            Input.Move(game, 940, 700);
            Input.Move(game, 940, 20);
            Input.Xdotool("mouseup 2");
            game.Frames(2);
            Assert.Equal(yaw + 0.3f, camera.Location.Yaw, 2);
            Assert.Equal(camera.minPitch, camera.Location.Pitch);
            Input.Move(game, 640, 360);

            // Location is the camera's goal and CurrentLocation its eased position. The goal's
            // height must equal the generated ground height, times heightMult, under the eased
            // position. The eased position must then catch up in place and in yaw.
            Vector3 target = game.Do(() => camera.Location.Position);
            float ground = game.Do(() => game.MainGameScreen.world.generator.GetValue(camera.CurrentLocation.Position.X, camera.CurrentLocation.Position.Z, 0)) * ComponentGeneratorGround.heightMult;
            Assert.Equal(ground, target.Y, 1);
            game.WaitUntil(() => Vector3.Distance(camera.CurrentLocation.Position, camera.Location.Position) < 0.1f
                && Math.Abs(camera.CurrentLocation.Yaw - camera.Location.Yaw) < 0.01f, 3);
        }

        [Fact]
        public void ResizingTheWindowReshapesTheScreens()
        {
            TestGame game = GameHost.NewGame();
            string window = GameHost.window;
            try
            {
                Input.Xdotool($"windowsize {window} 800 600");
                game.WaitUntil(() => BasicDrawing.screenSize == new Vector2(800, 600), 10);
                Assert.Equal(new Vector2(400, 300), BasicDrawing.screenCentre);
                Matrix projection = game.Do(() => game.MainGameScreen.world.viewPort.projection);
                // In an XNA perspective matrix, M22 is the vertical scale and M11 is that scale
                // divided by the aspect ratio. Their quotient is therefore width over height,
                // 800/600 here.
                Assert.Equal(800f / 600f, projection.M22 / projection.M11, 3);
            }
            finally
            {
                // The size is put back even when an assertion above fails, because the other tests
                // click at points of a 1280 by 720 window.
                Input.Xdotool($"windowsize {window} 1280 720");
                game.WaitUntil(() => BasicDrawing.screenSize == new Vector2(1280, 720), 10);
            }
        }

        [Fact]
        public void ClicksAndDragsSelectWithFloaties()
        {
            TestGame game = GameHost.NewGame();
            var screen = game.MainGameScreen;
            // Soldiers that the ray through their chest picks, as the cursor would.
            var soldiers = game.Do(() => screen.world.entityManager.entities.OfType<Soldier>()
                .Select(s => (soldier: s, at: game.ScreenOf(s.position + new Vector3(0, 0.9f, 0))))
                .Where(t => Scene.PickedAt(screen.world, t.at) == t.soldier)
                .Take(2).ToList());
            Assert.Equal(2, soldiers.Count);

            // A plain click replaces the selection with the clicked soldier and adds a
            // SelectedObjectFloatie whose obj is that soldier.
            Input.Click(game, soldiers[0].at.X, soldiers[0].at.Y);
            Assert.Equal(new WorldObject[] { soldiers[0].soldier }, screen.selectedObjects);
            Assert.Contains(game.Do(() => screen.world.entityManager.entities.OfType<SelectedObjectFloatie>().ToList()), f => f.obj == soldiers[0].soldier);

            // With Shift held, a click adds an unselected soldier and removes a selected one, so
            // only the second soldier is left.
            Input.Xdotool("keydown Shift_L");
            Input.Click(game, soldiers[1].at.X, soldiers[1].at.Y);
            Assert.Equal(2, screen.selectedObjects.Count);
            Input.Click(game, soldiers[0].at.X, soldiers[0].at.Y);
            Input.Xdotool("keyup Shift_L");
            Assert.Equal(new WorldObject[] { soldiers[1].soldier }, screen.selectedObjects);

            // The commissar and the floaties are not selectable; a click on one clears the selection.
            Point unselectable = game.Do(() => screen.world.entityManager.entities.Where(e => e is Commissar || e is SoldierFloatie)
                .Select(e => game.ScreenOf((e.absViewBox.Min + e.absViewBox.Max) / 2))
                .First(p => Scene.PickedAt(screen.world, p) is Commissar or SoldierFloatie));
            Input.Click(game, unselectable.X, unselectable.Y);
            Assert.Empty(screen.selectedObjects);
            // The selection empties at once, but its floaties go only after frames pass.
            game.Frames(2);
            Assert.Empty(game.Do(() => screen.world.entityManager.entities.OfType<SelectedObjectFloatie>().ToList()));

            Input.Move(game, 20, 20);
            // The box is (32, 32, 32) at an alpha of 32: it shows on a pixel with some light in it.
            var (watched, clear) = new[] { new Point(1250, 690), new Point(1000, 550), new Point(700, 400), new Point(300, 150) }
                .Select(p => (p, colour: game.PixelAt(p.X, p.Y))).First(t => Math.Max(t.colour.R, Math.Max(t.colour.G, t.colour.B)) >= 80);
            Input.Xdotool("mousedown 1");
            game.Frames(2);
            Input.Move(game, 1260, 700);
            Color boxed = game.PixelAt(watched.X, watched.Y);
            Input.Xdotool("mouseup 1");
            game.Frames(2);
            // Box colour 32 at alpha 32 over a channel c blends to about 32*32/255 + c*223/255,
            // which is 4 + c*223/255. A clear red of 100 should read near 91, within 3.
            Assert.True(new[] { (boxed.R, clear.R), (boxed.G, clear.G), (boxed.B, clear.B) }.All(c => Math.Abs(c.Item1 - (4 + c.Item2 * 223 / 255f)) <= 3),
                $"The drag shows its translucent box: {clear} became {boxed}");
            // Box selection must take exactly the enemy soldiers and trees the world reports
            // inside the dragged rectangle, compared as sets.
            var inBox = game.Do(() => screen.world.GetWorldObjects(20, 20, 1260, 700).Where(o => o is EnemySoldier || o is CellComponentTree).ToList());
            Assert.NotEmpty(inBox);
            Assert.Equal(inBox.ToHashSet(), screen.selectedObjects.ToHashSet());
        }

        /// <summary>The ground's box reaches its highest vertex, so a click lands on the cell under the cursor.</summary>
        [Fact]
        public void GroundBoxesStandAsHighAsTheirGround()
        {
            TestGame game = GameHost.NewGame();
            var world = game.MainGameScreen.world;
            var cell = game.Do(() => world.GetCellHigh(new Vector2(16324, 16324)));
            // Heights are sampled on a 3 by 3 grid, 4 units apart from the cell's left and top.
            // For i = 5 the offsets are 8 in x and 4 in z.
            float highest = Enumerable.Range(0, 9).Max(i => world.generator.GetValue(cell.bounds.left + i % 3 * 4, cell.bounds.top + i / 3 * 4, 0)) * ComponentGeneratorGround.heightMult;
            Assert.Equal(highest, cell.cellComponents["Ground"].absViewBox.Max.Y, 3);
        }
    }
}
