/*
 * Checks the commissar: walking relative to the camera, his joy with its HUD text and music as the
 * destruction around him changes, and what q and e do to the soldiers in his range. Movement is
 * driven by held keys, while destruction and his position are set directly inside game.Do.
 */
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
        [Fact]
        public void CommissarWalksWithTheCameraAndEnjoysTheDestruction()
        {
            TestGame game = GameHost.NewGame();
            MainGameScreen screen = game.MainGameScreen;
            Commissar commissar = screen.commissar;
            float yaw = game.Do(() => screen.world.viewPort.Location.Yaw);
            // The camera looks along (-cos yaw, 0, -sin yaw). The test expects w to walk that way,
            // and d to walk along its cross product with up, to the right.
            Vector3 forward = new Vector3(-(float)Math.Cos(yaw), 0, -(float)Math.Sin(yaw));

            Vector3 start = game.Do(() => commissar.position);
            Input.Key(game, "w", 30);
            Vector3 walked = game.Do(() => commissar.position) - start;
            // Height is dropped because walking follows the ground.
            walked.Y = 0;
            Assert.True(walked.Length() > 1);
            Assert.True(Vector3.Dot(Vector3.Normalize(walked), forward) > 0.99f);
            start = game.Do(() => commissar.position);
            Input.Key(game, "d", 30);
            walked = game.Do(() => commissar.position) - start;
            walked.Y = 0;
            Assert.True(Vector3.Dot(Vector3.Normalize(walked), Vector3.Cross(forward, Vector3.Up)) > 0.99f);

            // Full destruction of the cell under him must lift joy above 0.8, shown as Giddy, with
            // Sugar Plum playing.
            game.Do(() => ((CellComponentDestructible)screen.world.GetCellHigh(new Vector2(commissar.position.X, commissar.position.Z)).cellComponents["Ground"]).AddDestruction(1));
            game.WaitUntil(() => commissar.Joy > 0.8f, 10);
            game.Frames(2);
            Assert.EndsWith("Joy Level: Giddy", screen.ScoreText.text);
            Assert.Equal("Sugar Plum", screen.music.Name);
            Assert.True(game.Do(() => screen.music.IsPlaying));

            // Looks over a 20 by 20 grid of cells 8 units apart, starting from his position, for
            // the least destroyed cell without water. He is then set 4 units in from that cell's
            // left and top.
            CellHigh calm = game.Do(() => Enumerable.Range(0, 400).Select(i => screen.world.GetCellHigh(new Vector2(commissar.position.X + i % 20 * 8, commissar.position.Z + i / 20 * 8)))
                .Where(c => !c.cellComponents.ContainsKey("Water")).MinBy(c => c.Destruction));
            Assert.True(calm.Destruction < 0.4f);
            game.Do(() => commissar.position = Scene.Ground(screen.world, calm.bounds.left + 4, calm.bounds.top + 4));
            game.WaitUntil(() => commissar.Joy < 0.4f, 10);
            game.Frames(2);
            // Joy above 0.2 reads Unsatisfied and joy at or below it reads Bored. Either way the
            // music must switch to Dangerous.
            Assert.EndsWith(commissar.Joy > 0.2f ? "Joy Level: Unsatisfied" : "Joy Level: Bored", screen.ScoreText.text);
            Assert.Equal("Dangerous", screen.music.Name);
            Assert.True(game.Do(() => screen.music.IsPlaying));
        }

        [Fact]
        public void QRaisesTheMoraleOfThoseInRangeOnly()
        {
            TestGame game = GameHost.NewGame();
            MainGameScreen screen = game.MainGameScreen;
            EnemySoldier enemy = Scene.PlaceEnemy(game, game.Do(() => screen.commissar.position + new Vector3(3, 0, 0)));
            game.Frames(2);
            Soldier[] inRange = Scene.SoldiersInRange(game);
            Assert.NotEmpty(inRange);
            Soldier[] outOfRange = game.Do(() => screen.world.entityManager.entities.OfType<Soldier>().Except(inRange).ToArray());

            Input.Key(game, "q", 20);
            // Twenty frames of q must lift those in range into 0.2 to 1 and the enemy 3 units away
            // above 0.15. Soldiers out of range must stay at exactly 0.
            Assert.All(inRange, s => Assert.InRange(s.Morale, 0.2f, 1f));
            Assert.True(enemy.Morale > 0.15f);
            Assert.All(outOfRange, s => Assert.Equal(0, s.Morale));
        }

        [Fact]
        public void EExecutesTheFirstSelectedSoldierInRange()
        {
            TestGame game = GameHost.NewGame();
            MainGameScreen screen = game.MainGameScreen;
            Soldier[] inRange = Scene.SoldiersInRange(game);
            Assert.True(inRange.Length > 1);
            Soldier executed = Scene.Select(game, Scene.Apart(game, inRange));
            int gibs = game.Do(() => screen.world.entityManager.entities.OfType<Gib>().Count());

            var entities = Scene.Execute(game, executed);
            Assert.DoesNotContain(executed.Floatie, entities);
            Assert.DoesNotContain(executed, screen.selectedObjects);
            // The execution must remove the soldier's floatie and its selection and throw at least
            // 8 gibs. Every other soldier in range either drops to -0.25 morale or has left the
            // commissar's range.
            Assert.True(entities.OfType<Gib>().Count() >= gibs + 8);
            Assert.Contains(inRange, s => s.Morale == -0.25f);
            Assert.All(inRange.Where(s => s != executed), s => Assert.True(s.Morale == -0.25f || !game.Do(() => screen.commissar.interactionRangeObjects.Contains(s))));
        }
    }
}
