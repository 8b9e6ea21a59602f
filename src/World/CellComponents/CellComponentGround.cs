/*
 * Holds per-vertex height, normal and colour-row values for one ground cell, reads them from
 * tagged data in Load, and emits them as a coloured triangle mesh in GetDrawData. With highRes
 * set, the grid is 3x3 and is drawn as eight triangles; otherwise it is 2x2 and drawn as two.
 * Vertex colour is read from the shared static colour map, indexed by the cell's destruction and
 * each vertex's stored row fraction, so the map and its sizes must be set before any cell draws.
 */
using System;
using Carthage.World;
using Carthage.NBTLib.Tags;
using Carthage.Types;
using Carthage.Graphics;
using Carthage.Utils.Enums;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace NapalmMorning.World.CellComponents
{
    /// <summary>
    /// A 3x3 heightmap of the ground on each cell
    /// </summary>
    public class CellComponentGround : CellComponentDestructible
    {
        public static readonly bool highRes = true;
        public static BasicEffectSettings effectSettings = new BasicEffectSettings("Ground");
        /// <summary>
        /// One row per vertex: [0] height, [1..3] normal, [4] colour-map row fraction; 9 rows at
        /// high resolution, 4 otherwise.
        /// </summary>
        float[,] vertexVals;
        public static Color[,] colourmap;
        public static int colourMapWidth, colourMapHeight;
        static CellComponentGround()
        {
            CellComponentGround.effectSettings.Alpha = 1.0f;
            CellComponentGround.effectSettings.SpecularPower = 8.0f;
            CellComponentGround.effectSettings.DiffuseColor = Vector3.One;
            CellComponentGround.effectSettings.SpecularColor = new Vector3(0.25f, 0.25f, 0.25f);
        }
        public CellComponentGround()
            : base("Ground")
        {
            vertexVals = new float[(highRes ? 9 : 4), 5];
        }

        public override void GetDrawData(ClusterDrawData drawData)
        {
            // A half-width step gives samples at 0, w/2 and w, three per axis; a full-width step
            // gives two. Vertices come out row by row with f as Z and g as X, so index l = row * 3
            // + column, matching the index lists below.
            float step = highRes ? cell.bounds.width / 2 : cell.bounds.width;
            int l = 0;
            for (float f = 0.0f; f <= cell.bounds.width; f += step)
            {
                for (float g = 0.0f; g <= cell.bounds.width; g += step)
                {
                    var normal = new Vector3(vertexVals[l, 1], vertexVals[l, 2], vertexVals[l, 3]);
                    // Both fractions are scaled to map indices by truncation; destruction 0.5 on a
                    // 64-wide map selects column 32.
                    var color = colourmap[(int)(cell.Destruction * colourMapWidth), (int)(vertexVals[l, 4] * colourMapHeight)];
                    drawData.AddVertex( new VertexPositionNormalColor(new Vector3 (g, vertexVals[l, 0], f), normal , color));
                    l++;
                }
            }

            if (highRes)
            {
                // Grid indices run 0 1 2 / 3 4 5 / 6 7 8 and each of the four quads is split into
                // two triangles sharing a diagonal.
                drawData.AddIndices(new short[] {
                    0, 1, 3,
                    3, 1, 4,
                    1, 2, 4,
                    4, 2, 5,
                    3, 4, 6,
                    6, 4, 7,
                    4, 5, 7,
                    7, 5, 8
                });                
            } else {
                // Indices run 0 1 / 2 3, so the single quad is two triangles sharing the 1-2
                // diagonal.
                drawData.AddIndices(new short[] {0, 1, 2, 2, 1, 3}); 
            }
        }

        public override CellComponent Clone()
        {
        	CellComponentGround newComp = new CellComponentGround();
        	newComp.cell = cell;
        	// Array.Copy treats both 2D arrays as flat row-major blocks, and Length is the total
        	// element count, so every vertex row is copied.
        	Array.Copy(vertexVals, newComp.vertexVals , vertexVals.Length);
        	return newComp;
        }

        public override void Load(CellHigh cell, TagCompound tag)
        {
            base.Load(cell, tag);
            for (int i = 0; i < (highRes ? 9 : 4); i++)
            {
            	// Each vertex has its own compound tag keyed by index, e.g. "V|4" for the centre
            	// vertex at high resolution.
            	TagCompound vertexTag = tag.Get<TagCompound>("V|" + i);
                vertexVals[i,0] = vertexTag.Get<TagFloat>("H").Value;
                vertexVals[i,1] = vertexTag.Get<TagFloat>("NX").Value;
                vertexVals[i,2] = vertexTag.Get<TagFloat>("NY").Value;
                vertexVals[i,3] = vertexTag.Get<TagFloat>("NZ").Value;
                vertexVals[i,4] = vertexTag.Get<TagFloat>("CY").Value;
            }

            // The box spans the full cell width in X and Z; its Y range starts at 0 and grows to
            // the tallest vertex, so heights below 0 leave the bottom at 0.
            Vector3 minPos = new Vector3(0.0f);
            Vector3 maxPos = new Vector3(CellLow.cellWidth, 0.0f, CellLow.cellWidth);
            for (int i = 0; i < (highRes ? 9 : 4); i++)
            {
                if (vertexVals[i, 0] > maxPos.Y)
                {
                    maxPos.Y = vertexVals[i, 0];
                }
            }

            viewable = true;
            this.viewBox = new BoundingBox(minPos, maxPos);
            this.collisions = false;
            this.collisionBox = new BoundingBox(minPos, maxPos);
        }
    }
}
