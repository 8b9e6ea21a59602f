// Stand-in for the Carthage engine, which is not to be had: moving things in a world, and the
// manager that updates and draws them.
using System.Collections.Generic;
using System.Linq;
using Carthage.World;
using Microsoft.Xna.Framework;

namespace Carthage.World.Entities
{
    public abstract class Entity : WorldObject
    {
        public WorldPlanar world;
        public string identifier;
        /// <summary>Units a second that the position moves by.</summary>
        public Vector3 velocity;

        protected Entity(WorldPlanar world, string identifier, Vector3 position, Vector3 rotation)
        {
            this.world = world;
            this.identifier = identifier;
            this.position = position;
            this.rotation = rotation;
        }

        public virtual void Update(GameTime gameTime)
        {
            position += velocity * (float)gameTime.ElapsedGameTime.TotalSeconds;
        }

        public virtual void Draw(GameTime gameTime) { }

        public abstract Entity Clone();
    }
}

namespace Carthage.World
{
    using Carthage.World.Entities;

    /// <summary>Adds and removals wait for the next update, so entities may make them in their own.</summary>
    public class EntityManager
    {
        readonly WorldPlanar world;
        public readonly List<Entity> entities = new List<Entity>();
        readonly List<Entity> added = new List<Entity>();
        readonly HashSet<Entity> removed = new HashSet<Entity>();

        public EntityManager(WorldPlanar world)
        {
            this.world = world;
        }

        public void Add(Entity entity)
        {
            added.Add(entity);
        }

        public void Rem(Entity entity)
        {
            removed.Add(entity);
        }

        void Apply()
        {
            entities.AddRange(added);
            added.Clear();
            entities.RemoveAll(removed.Contains);
            removed.Clear();
        }

        public void Update(GameTime gameTime)
        {
            Apply();
            foreach (Entity entity in entities.Where(e => e.interactions))
                entity.interactionRangeObjects = world.GetObjectsInSphere(entity);
            foreach (Entity entity in entities)
                entity.Update(gameTime);
            Apply();
        }

        public void Draw(GameTime gameTime)
        {
            foreach (Entity entity in entities)
                entity.Draw(gameTime);
        }

        internal void Clear()
        {
            entities.Clear();
            added.Clear();
            removed.Clear();
        }
    }
}
