// Stand-in for the Carthage engine, which is not to be had: the things a world holds, entities
// and the components of its cells, with their boxes and what they can reach.
using System.Collections.Generic;
using Carthage.NBTLib.Tags;
using Carthage.Registries;
using Microsoft.Xna.Framework;

namespace Carthage.World
{
    public abstract class WorldObject
    {
        public Vector3 position, rotation;
        public bool viewable, collisions, interactions;
        public BoundingBox viewBox, collisionBox;
        /// <summary>Centred on the object's position plus the sphere's own centre.</summary>
        public BoundingSphere interactionSphere;
        /// <summary>What the interaction sphere reached this frame: entities and cell components.</summary>
        public List<WorldObject> interactionRangeObjects = new List<WorldObject>();

        /// <summary>The point that the boxes are relative to.</summary>
        protected virtual Vector3 origin
        {
            get { return position; }
        }

        public BoundingBox absViewBox
        {
            get { return new BoundingBox(viewBox.Min + origin, viewBox.Max + origin); }
        }

        public BoundingBox absCollisionBox
        {
            get { return new BoundingBox(collisionBox.Min + origin, collisionBox.Max + origin); }
        }
    }

    public abstract class CellComponent : WorldObject
    {
        public string identifier;
        public CellHigh cell;
        bool passable;

        protected CellComponent(string identifier)
        {
            this.identifier = identifier;
        }

        /// <summary>The cell's corner plus the component's position in it.</summary>
        public Vector3 absPosition
        {
            get { return new Vector3(cell.bounds.left, 0, cell.bounds.top) + position; }
        }

        protected override Vector3 origin
        {
            get { return absPosition; }
        }

        /// <summary>Takes the cell and what ComponentGenerator.SetBasicTagData wrote.</summary>
        public virtual void Load(CellHigh cell, TagCompound tag)
        {
            this.cell = cell;
            position = ComponentGenerator.ReadVector(tag.Get<TagCompound>("P"));
            rotation = ComponentGenerator.ReadVector(tag.Get<TagCompound>("R"));
            passable = GetPassable(tag);
        }

        /// <summary>Adds the component's vertices, relative to the cell's corner, and its indices.</summary>
        public abstract void GetDrawData(ClusterDrawData drawData);

        public abstract CellComponent Clone();

        public virtual bool GetPassable()
        {
            return passable;
        }

        public virtual bool GetPassable(TagCompound componentTag)
        {
            return componentTag.Get<TagByte>("passable").Value > 0;
        }
    }

    public abstract class ComponentGenerator
    {
        public string identifier;

        protected ComponentGenerator(string identifier)
        {
            this.identifier = identifier;
        }

        /// <summary>Fills the tag and answers whether the cell gets this component.</summary>
        public abstract bool GenerateCell(WorldPlanar world, Types.FloatRect bounds, TerrainGenerator generator, TagCompound componentTag);

        /// <summary>
        /// Writes what every component loads: its position in the cell, its rotation and whether
        /// it can be walked over. The engine reads nothing of the last flag.
        /// </summary>
        public void SetBasicTagData(TagCompound tag, Vector3 position, Vector3 rotation, bool passable, bool visible)
        {
            tag.Set(WriteVector("P", position));
            tag.Set(WriteVector("R", rotation));
            tag.Set(new TagByte("passable", (byte)(passable ? 1 : 0)));
        }

        static TagCompound WriteVector(string name, Vector3 v)
        {
            TagCompound tag = new TagCompound(name);
            tag.Set(new TagFloat("X", v.X));
            tag.Set(new TagFloat("Y", v.Y));
            tag.Set(new TagFloat("Z", v.Z));
            return tag;
        }

        internal static Vector3 ReadVector(TagCompound tag)
        {
            return new Vector3(tag.Get<TagFloat>("X").Value, tag.Get<TagFloat>("Y").Value, tag.Get<TagFloat>("Z").Value);
        }
    }
}
