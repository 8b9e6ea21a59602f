/*
 * Water surface for a terrain cell: a flat quad at a fixed height, with a collision box from the
 * cell floor up to that height. The quad's colour is picked from the water ramp by the cell's
 * destruction. Whether units can cross comes from the shallow byte in the saved tag. That byte is
 * read both on Load and when passability is asked of a tag directly.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Carthage.Graphics;
using Carthage.NBTLib.Tags;
using Carthage.World;

namespace NapalmMorning.World.CellComponents
{
    public class CellComponentWater : CellComponentDestructible
    {
        /// <summary>
        /// Height of the water plane; tree generation also compares terrain height against it.
        /// </summary>
        public readonly static float waterLevel = 13f;
        public static BasicEffectSettings effectSettings;
        public static Color[] watermap;
        public static int waterMapWidth;

        private bool passable;

        /// <summary>
        /// Shared render settings: slightly transparent and light blue, with a tight grey specular
        /// highlight.
        /// </summary>
        static CellComponentWater()
        {
            CellComponentWater.effectSettings = new BasicEffectSettings("Water");
            CellComponentWater.effectSettings.Alpha = 0.875f;
            CellComponentWater.effectSettings.SpecularPower = 64;
            CellComponentWater.effectSettings.DiffuseColor = Color.LightBlue.ToVector3();
            CellComponentWater.effectSettings.SpecularColor = Color.Gray.ToVector3();
        }

        public CellComponentWater()
            :base("Water")
        {
            this.collisionBox = new BoundingBox(Vector3.Zero, new Vector3(CellLow.cellWidth, waterLevel, CellLow.cellWidth));
            this.passable = false;
        }

        public override void GetDrawData(ClusterDrawData drawData)
        {
            // Destruction is scaled to the last ramp index and truncated. For example, with a
            // 256-pixel ramp the width is 255, so destruction 0.5 picks entry 127. The index stays
            // in range only while destruction is between 0 and 1.
            Color vertColor = CellComponentWater.watermap[(int)(this.cell.Destruction * CellComponentWater.waterMapWidth)];
            // The four corners of the cell at water height all face up; indices 0,1,2 and 2,1,3
            // form the two triangles of the quad.
            drawData.AddVertex(new VertexPositionNormalColor(new Vector3(0, waterLevel, 0), Vector3.Up, vertColor));
            drawData.AddVertex(new VertexPositionNormalColor(new Vector3(this.cell.bounds.width, waterLevel, 0), Vector3.Up, vertColor));
            drawData.AddVertex(new VertexPositionNormalColor(new Vector3(0, waterLevel, this.cell.bounds.height), Vector3.Up, vertColor));
            drawData.AddVertex(new VertexPositionNormalColor(new Vector3(this.cell.bounds.width, waterLevel, this.cell.bounds.height), Vector3.Up, vertColor));

            drawData.AddIndices(new short[] { 0, 1, 2, 2, 1, 3 });
        }

        public override CellComponent Clone()
        {
            // The clone is a fresh default instance that shares the cell; passable and the loaded
            // boxes are not carried over.
            CellComponentWater cloned = new CellComponentWater();
            cloned.cell = this.cell;
            return cloned;
        }

        public override bool GetPassable()
        {
            return this.passable;
        }

        public override bool GetPassable(TagCompound componentTag)
        {
            return componentTag.Get<TagByte>("shallow").Value > 0;
        }

        public override void Load(CellHigh cell, TagCompound tag)
        {
            base.Load(cell, tag);
            // Any non-zero shallow value makes the water passable.
            this.passable = tag.Get<TagByte>("shallow").Value > 0;

            Vector3 minBounds = new Vector3(0, 0, 0);
            Vector3 maxBounds = new Vector3(CellLow.cellWidth, CellComponentWater.waterLevel, CellLow.cellWidth);
            this.viewable = true;
            this.viewBox = new BoundingBox(minBounds, maxBounds);
            this.collisions = true;
            this.collisionBox = new BoundingBox(minBounds, maxBounds);
        }
    }
}
