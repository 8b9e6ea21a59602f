using System.Collections.Generic;
using System.Linq;
using Carthage.World;
using Carthage.World.Entities;
using Microsoft.Xna.Framework;
using NapalmMorning.World.CellComponents;
using NapalmMorning.World.Entities;
using Xunit;

namespace NapalmMorning.Tests
{
    /// <summary>What the tests set up in a game's world, and how they pick things in it.</summary>
    public static class Scene
    {
        public static Vector3 Ground(WorldPlanar world, float x, float z)
        {
            return new Vector3(x, world.generator.GetValue(x, z, 0) * ComponentGeneratorGround.heightMult, z);
        }

        public static EnemySoldier PlaceEnemy(TestGame game, Vector3 near)
        {
            WorldPlanar world = game.MainGameScreen.world;
            return game.Do(() =>
            {
                EnemySoldier enemy = new EnemySoldier(world, Ground(world, near.X, near.Z), Vector3.Zero);
                world.entityManager.Add(enemy);
                return enemy;
            });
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

        /// <summary>What the cursor picks at a point well inside the window, else null; on the game's thread.</summary>
        public static WorldObject PickedAt(WorldPlanar world, Point at)
        {
            return at.X > 10 && at.X < 1270 && at.Y > 10 && at.Y < 710 ? world.GetWorldObject(at.X, at.Y) : null;
        }

        /// <summary>Clicks the first of the objects that shows under the cursor at its middle.</summary>
        public static T Select<T>(TestGame game, params T[] objects) where T : WorldObject
        {
            WorldPlanar world = game.MainGameScreen.world;
            var target = game.Do(() => objects.Select(o => (o, at: game.ScreenOf((o.absViewBox.Min + o.absViewBox.Max) / 2)))
                .First(t => PickedAt(world, t.at) == t.o));
            Input.Click(game, target.at.X, target.at.Y);
            Assert.Contains(target.o, game.MainGameScreen.selectedObjects);
            return target.o;
        }
    
        /// <summary>
        /// Clears the trees round the soldier, holds E until he is gone and answers the entities of
        /// that frame. Gibs fall for under a second, and a slow frame here runs up to half a second
        /// of updates, so the key is sent from the game's thread with the watch already on.
        /// </summary>
        public static List<Entity> Execute(TestGame game, Soldier soldier)
        {
            ClearTrees(game, soldier.position);
            List<Entity> entities = null;
            bool pressed = false;
            game.WaitUntil(() =>
            {
                if (!pressed)
                {
                    Input.Xdotool("keydown e");
                    return !(pressed = true);
                }
                return !(entities = game.MainGameScreen.world.entityManager.entities.ToList()).Contains(soldier);
            }, 5);
            Input.Xdotool("keyup e");
            return entities;
        }
    
        /// <summary>
        /// The soldiers that stand two units or more from any other soldier or the commissar: a
        /// gib that flies through another's collision box is taken in by it.
        /// </summary>
        public static Soldier[] Apart(TestGame game, Soldier[] soldiers)
        {
            return game.Do(() =>
            {
                var standing = game.MainGameScreen.world.entityManager.entities.Where(e => e is Soldier || e is EnemySoldier || e is Commissar).ToList();
                return soldiers.Where(s => standing.All(e => e == s || Vector2.Distance(new Vector2(e.position.X, e.position.Z), new Vector2(s.position.X, s.position.Z)) >= 2)).ToArray();
            });
        }

        public static Soldier[] SoldiersInRange(TestGame game)
        {
            return game.Do(() => game.MainGameScreen.commissar.interactionRangeObjects.OfType<Soldier>().ToArray());
        }
    }
}
