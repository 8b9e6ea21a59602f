/*
 * Checks fighting: orders given by key and right click to the soldiers in the commissar's range,
 * bullets and flames that add to the destruction counter, and enemies that attack, defect or die
 * through their morale. Scenes are built with Scene helpers and changed directly inside game.Do,
 * for example lethal damage or a job given by hand. Orders go through real key and mouse events.
 * Holding q first raises morale, so that enough soldiers pass the 0.5 threshold used here to pick
 * who is expected to obey.
 */
using System;
using System.Linq;
using Carthage.World;
using Microsoft.Xna.Framework;
using NapalmMorning.AI;
using NapalmMorning.AI.Tasks;
using NapalmMorning.Screens;
using NapalmMorning.World.CellComponents;
using NapalmMorning.World.Entities;
using Xunit;

namespace NapalmMorning.Tests
{
    public class CombatTests
    {
        [Fact]
        public void RAndFSendTheKeenSoldiersInRangeToShootAndBurnTheTarget()
        {
            TestGame game = GameHost.NewGame();
            MainGameScreen screen = game.MainGameScreen;
            Vector3 commissar = game.Do(() => screen.commissar.position);
            Scene.ClearTrees(game, commissar);
            EnemySoldier enemy = Scene.PlaceEnemy(game, commissar + new Vector3(-25, 0, 0));
            game.Frames(2);
            Scene.Select(game, enemy);
            float destructionCaused = CellHigh.DestructionCounter;

            Input.Key(game, "q", 60);
            Soldier[] keen = Scene.SoldiersInRange(game).Where(s => Math.Abs(s.Morale) > 0.5f).ToArray();
            Assert.NotEmpty(keen);
            // r orders the keen soldiers to shoot the selected enemy: each gets a job and keeps
            // its flamethrower off.
            Input.Key(game, "r");
            Assert.All(keen, s => Assert.False(s.Flamethrower));
            Assert.All(keen, s => Assert.NotEmpty(s.Jobs));
            int[] jobs = game.Do(() => keen.Select(s => s.Jobs.Count).ToArray());
            // Shift with r queues further jobs on top of the existing ones instead of replacing
            // them, so the total job count must grow.
            Input.Xdotool("keydown Shift_L");
            Input.Key(game, "r");
            Input.Xdotool("keyup Shift_L");
            Assert.True(game.Do(() => keen.Select(s => s.Jobs.Count).Sum()) > jobs.Sum());

            // This waits for a bullet and a rise in the global destruction counter. The HUD's
            // first line must then show the counter times 100, rounded.
            game.WaitUntil(() => screen.world.entityManager.entities.OfType<Bullet>().Any() && CellHigh.DestructionCounter > destructionCaused, 60);
            var hud = game.Do(() => (shown: screen.ScoreText.text, caused: Math.Round(CellHigh.DestructionCounter * 100)));
            Assert.StartsWith("Destruction Caused: " + hud.caused + "\n", hud.shown);

            // An attack on a target dead out of reach finishes, and sends no one after it. The
            // enemy may have shot some of the keen soldiers by now.
            EnemySoldier fallen = Scene.PlaceEnemy(game, commissar + new Vector3(0, 0, 100));
            // Everything runs in one game.Do, so no frame passes between killing the enemy and
            // setting the job. Health >= 0 picks a soldier still alive.
            Soldier chaser = game.Do(() =>
            {
                fallen.DoDamage(9001);
                Soldier standing = keen.First(s => s.Health >= 0);
                standing.Jobs.Clear();
                standing.AddJob(new Job(new TaskAttack(standing, fallen)));
                return standing;
            });
            game.WaitUntil(() => chaser.Jobs.Count == 0, 10);

            // The first enemy may be dead of the bullets by now.
            Scene.Select(game, Scene.PlaceEnemy(game, commissar + new Vector3(0, 0, -25)));
            Input.Key(game, "q", 30);
            keen = Scene.SoldiersInRange(game).Where(s => Math.Abs(s.Morale) > 0.5f).ToArray();
            Assert.NotEmpty(keen);
            // Morale is recorded after q, so each soldier's loss to the flames can be compared
            // with its own earlier value.
            float[] morale = keen.Select(s => s.Morale).ToArray();
            destructionCaused = CellHigh.DestructionCounter;
            Input.Key(game, "f");
            Assert.All(keen, s => Assert.True(s.Flamethrower));
            game.WaitUntil(() => screen.world.entityManager.entities.OfType<Flame>().Any() && CellHigh.DestructionCounter > destructionCaused, 60);
            // Each flame costs its thrower 2% of its morale.
            game.WaitUntil(() => keen.Where((s, i) => Math.Abs(s.Morale) < Math.Abs(morale[i]) * 0.99f).Any(), 30);
        }

        [Fact]
        public void RightClickOnTheGroundSendsTheSoldiersInRangeThere()
        {
            TestGame game = GameHost.NewGame();
            MainGameScreen screen = game.MainGameScreen;
            Soldier[] inRange = Scene.SoldiersInRange(game);
            Assert.NotEmpty(inRange);
            Scene.ClearTrees(game, screen.commissar.position);
            var target = game.Do(() =>
            {
                Vector3 hit = Vector3.Zero;
                // Scans a 20 by 20 grid of screen points from (100, 100), 54 pixels apart across
                // and 27 down. It takes the first point that picks ground more than 24 units from
                // the commissar.
                Point at = Enumerable.Range(0, 400).Select(i => new Point(100 + i % 20 * 54, 100 + i / 20 * 27))
                    .First(p => screen.world.GetWorldObject(p.X, p.Y, ref hit) is CellComponentGround && Vector3.Distance(hit, screen.commissar.position) > 24);
                screen.world.GetWorldObject(at.X, at.Y, ref hit);
                return (at, hit);
            });
            // Button 3 is the right mouse button.
            Input.Click(game, target.at.X, target.at.Y, 3);
            // Each soldier's goal is the point clicked, moved by the game's random steps; one whose
            // goal has no path (deep water) is left out.
            Soldier[] sent = game.Do(() => inRange.Where(s => s.Jobs.Count > 0).ToArray());
            // At least half of the soldiers in range must have been given a move.
            Assert.True(sent.Length * 2 >= inRange.Length);
            Vector2[] goals = game.Do(() => sent.Select(s => ((TaskMove)s.Jobs.Peek().GetCurrentTask()).path.Last()).ToArray());
            // The spread allowed is 8 units per soldier in range: with 4 soldiers a goal may lie
            // up to 32 units from the clicked point.
            Assert.All(goals, g => Assert.True(Vector2.Distance(g, new Vector2(target.hit.X, target.hit.Z)) < 8 * inRange.Length));
            float[] before = sent.Select((s, i) => Vector2.Distance(new Vector2(s.position.X, s.position.Z), goals[i])).ToArray();
            // Each sent soldier must end 5 units nearer its goal, or within 2 of it if it began
            // closer than 7. A soldier starting 12 away must get under 7.
            game.WaitUntil(() => sent.Select((s, i) => Vector2.Distance(new Vector2(s.position.X, s.position.Z), goals[i]) < Math.Max(before[i] - 5, 2)).All(b => b), 60);
        }

        [Fact]
        public void EnemiesAttackSoldiersNearbyAndDefectOrDieOfTheirMorale()
        {
            TestGame game = GameHost.NewGame();
            MainGameScreen screen = game.MainGameScreen;
            Soldier soldier = game.Do(() => screen.world.entityManager.entities.OfType<Soldier>().First());
            Scene.ClearTrees(game, soldier.position);
            // An enemy placed 20 units from a soldier must start a TaskEnemyAttack job on its own
            // and fire.
            EnemySoldier attacker = Scene.PlaceEnemy(game, soldier.position + new Vector3(20, 0, 0));
            game.WaitUntil(() => attacker.Jobs.Any(j => j.GetCurrentTask() is TaskEnemyAttack), 10);
            game.WaitUntil(() => screen.world.entityManager.entities.OfType<Bullet>().Any(), 30);
            // Killing the soldiers in its range finishes its attacks on them.
            Job attack = game.Do(() =>
            {
                // Every soldier in the enemy's interaction range is killed in one game.Do, and the
                // job at the head of its queue is then watched until it finishes.
                foreach (Soldier s in attacker.interactionRangeObjects.OfType<Soldier>().ToList())
                    s.DoDamage(9001);
                return attacker.Jobs.Peek();
            });
            game.WaitUntil(() => attack.state == Job.jobState.finished, 10);

            Vector3 commissar = game.Do(() => screen.commissar.position);
            EnemySoldier defector = Scene.PlaceEnemy(game, commissar + new Vector3(2, 0, 0));
            game.Frames(2);
            // Holding q beside an enemy 2 units from the commissar must turn it into a soldier.
            // Its entity leaves the list, and a soldier stands at its exact x and z.
            Input.Xdotool("keydown q");
            game.WaitUntil(() => !screen.world.entityManager.entities.Contains(defector), 30);
            Input.Xdotool("keyup q");
            Assert.Contains(game.Do(() => screen.world.entityManager.entities.OfType<Soldier>().ToList()), s => s.position.X == defector.position.X && s.position.Z == defector.position.Z);
            Assert.True(defector.Morale > 0.9f);

            EnemySoldier doomed = Scene.PlaceEnemy(game, commissar + new Vector3(-2, 0, 0));
            // Full destruction of the ground under the enemy drags its morale down. Below -0.91 it
            // is still in the world, but one frame of q then removes it with negative health.
            game.Do(() => ((CellComponentDestructible)screen.world.GetCellHigh(new Vector2(doomed.position.X, doomed.position.Z)).cellComponents["Ground"]).AddDestruction(1));
            game.WaitUntil(() => doomed.Morale < -0.91f, 60);
            Assert.Contains(doomed, game.Do(() => screen.world.entityManager.entities.ToList()));
            Input.Key(game, "q", 1);
            Assert.DoesNotContain(doomed, game.Do(() => screen.world.entityManager.entities.ToList()));
            Assert.True(doomed.Health < 0);
        }
    }
}
