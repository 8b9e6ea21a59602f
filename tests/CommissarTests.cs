using System;
using System.Linq;
using Carthage.World;
using Microsoft.Xna.Framework;
using NapalmMorning.AI.Tasks;
using NapalmMorning.Screens;
using NapalmMorning.World.CellComponents;
using NapalmMorning.World.Entities;
using Xunit;

namespace NapalmMorning.Tests
{
    public class CommissarTests
    {
        static Vector3 Ground(WorldPlanar world, float x, float z)
        {
            return new Vector3(x, world.generator.GetValue(x, z, 0) * ComponentGeneratorGround.heightMult, z);
        }

        static Soldier[] SoldiersInRange(TestGame game)
        {
            return game.Do(() => game.MainGameScreen.commissar.interactionRangeObjects.OfType<Soldier>().ToArray());
        }

        static void RaiseMorale(TestGame game, int frames)
        {
            Input.Key(game, "q", frames);
        }

        /// <summary>
        /// Takes the trees out of the cells around a point: a tree's collision box reaches 20
        /// units or more, and takes in any bullet, flame or gib that starts inside it at once.
        /// </summary>
        public static void ClearTrees(TestGame game, Vector3 centre)
        {
            WorldPlanar world = game.MainGameScreen.world;
            game.Do(() =>
            {
                for (int x = -64; x <= 64; x += 8)
                    for (int z = -64; z <= 64; z += 8)
                        world.GetCellHigh(new Vector2(centre.X + x, centre.Z + z)).cellComponents.Remove("Tree");
            });
        }

        /// <summary>Clicks the first of the objects that shows under the cursor at its middle.</summary>
        public static T Select<T>(TestGame game, params T[] objects) where T : WorldObject
        {
            WorldPlanar world = game.MainGameScreen.world;
            var target = game.Do(() => objects.Select(o => (o, at: game.ScreenOf((o.absViewBox.Min + o.absViewBox.Max) / 2)))
                .First(t => t.at.X > 10 && t.at.X < 1270 && t.at.Y > 10 && t.at.Y < 710 && world.GetWorldObject(t.at.X, t.at.Y) == t.o));
            Input.Click(game, target.at.X, target.at.Y);
            Assert.Contains(target.o, game.MainGameScreen.selectedObjects);
            return target.o;
        }

        [Fact]
        public void CommissarWalksWithTheCameraAndEnjoysTheDestruction()
        {
            TestGame game = GameHost.NewGame();
            MainGameScreen screen = game.MainGameScreen;
            Commissar commissar = screen.commissar;
            float yaw = game.Do(() => screen.world.viewPort.Location.Yaw);
            Vector3 forward = new Vector3(-(float)Math.Cos(yaw), 0, -(float)Math.Sin(yaw));

            Vector3 start = game.Do(() => commissar.position);
            Input.Key(game, "w", 30);
            Vector3 walked = game.Do(() => commissar.position) - start;
            walked.Y = 0;
            Assert.True(walked.Length() > 1);
            Assert.True(Vector3.Dot(Vector3.Normalize(walked), forward) > 0.99f);
            start = game.Do(() => commissar.position);
            Input.Key(game, "d", 30);
            walked = game.Do(() => commissar.position) - start;
            walked.Y = 0;
            Assert.True(Vector3.Dot(Vector3.Normalize(walked), Vector3.Cross(forward, Vector3.Up)) > 0.99f);

            game.Do(() => ((CellComponentDestructible)screen.world.GetCellHigh(new Vector2(commissar.position.X, commissar.position.Z)).cellComponents["Ground"]).AddDestruction(1));
            game.WaitUntil(() => commissar.Joy > 0.8f, 10);
            game.Frames(2);
            Assert.EndsWith("Joy Level: Giddy", screen.ScoreText.text);
            Assert.Equal("Sugar Plum", screen.music.Name);
            Assert.True(game.Do(() => screen.music.IsPlaying));

            CellHigh calm = game.Do(() => Enumerable.Range(0, 400).Select(i => screen.world.GetCellHigh(new Vector2(commissar.position.X + i % 20 * 8, commissar.position.Z + i / 20 * 8)))
                .Where(c => !c.cellComponents.ContainsKey("Water")).MinBy(c => c.Destruction));
            Assert.True(calm.Destruction < 0.4f);
            game.Do(() => commissar.position = Ground(screen.world, calm.bounds.left + 4, calm.bounds.top + 4));
            game.WaitUntil(() => commissar.Joy < 0.4f, 10);
            game.Frames(2);
            Assert.EndsWith(commissar.Joy > 0.2f ? "Joy Level: Unsatisfied" : "Joy Level: Bored", screen.ScoreText.text);
            Assert.Equal("Dangerous", screen.music.Name);
            Assert.True(game.Do(() => screen.music.IsPlaying));
        }

        [Fact]
        public void QRaisesTheMoraleOfThoseInRangeOnly()
        {
            TestGame game = GameHost.NewGame();
            MainGameScreen screen = game.MainGameScreen;
            Vector3 near = game.Do(() => screen.commissar.position + new Vector3(3, 0, 0));
            EnemySoldier enemy = game.Do(() =>
            {
                EnemySoldier e = new EnemySoldier(screen.world, Ground(screen.world, near.X, near.Z), Vector3.Zero);
                screen.world.entityManager.Add(e);
                return e;
            });
            game.Frames(2);
            Soldier[] inRange = SoldiersInRange(game);
            Assert.NotEmpty(inRange);
            Soldier[] outOfRange = game.Do(() => screen.world.entityManager.entities.OfType<Soldier>().Except(inRange).ToArray());

            RaiseMorale(game, 20);
            Assert.All(inRange, s => Assert.InRange(s.Morale, 0.2f, 1f));
            Assert.True(enemy.Morale > 0.15f);
            Assert.All(outOfRange, s => Assert.Equal(0, s.Morale));
        }

        [Fact]
        public void EExecutesTheFirstSelectedSoldierInRange()
        {
            TestGame game = GameHost.NewGame();
            MainGameScreen screen = game.MainGameScreen;
            Soldier[] inRange = SoldiersInRange(game);
            Assert.True(inRange.Length > 1);
            Soldier executed = Select(game, inRange);
            ClearTrees(game, executed.position);
            int gibs = game.Do(() => screen.world.entityManager.entities.OfType<Gib>().Count());

            // Gibs fall for less than a second; at a few frames a second they are looked for at once.
            Input.Xdotool("keydown e");
            var entities = game.Do(() => screen.world.entityManager.entities.ToList());
            game.WaitUntil(() => !(entities = screen.world.entityManager.entities.ToList()).Contains(executed), 5);
            Input.Xdotool("keyup e");
            Assert.DoesNotContain(executed.Floatie, entities);
            Assert.DoesNotContain(executed, screen.selectedObjects);
            Assert.True(entities.OfType<Gib>().Count() >= gibs + 8, $"{gibs} {entities.OfType<Gib>().Count()} {string.Join(" ", entities.OfType<Gib>().Select(g => g.LifeTime.TotalMilliseconds + "/" + (g.position - executed.position)))}");
            Assert.Contains(inRange, s => s.Morale == -0.25f);
            Assert.All(inRange.Where(s => s != executed), s => Assert.True(s.Morale == -0.25f || !game.Do(() => screen.commissar.interactionRangeObjects.Contains(s))));
        }
    }
}
