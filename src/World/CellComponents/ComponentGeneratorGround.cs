/*
 * Generates stored terrain data for a ground cell. It samples the height function on a regular
 * grid across the cell. For each grid point it stores the height, a smoothed surface normal and a
 * colour coordinate as a numbered vertex tag. It also stores one value from generator channel 24
 * at the top-left corner under D.
 */
using System;
using Carthage;
using Carthage.World;
using Carthage.NBTLib.Tags;
using Carthage.Graphics;
using Carthage.Types;
using Microsoft.Xna.Framework;

namespace NapalmMorning.World.CellComponents
{
    public class ComponentGeneratorGround : ComponentGenerator
    {
        public ComponentGeneratorGround()
            : base("Ground")
        {
        }


        /// <summary>
        /// Scales generator output to world height; tree placement uses the same factor.
        /// </summary>
        public readonly static float heightMult = 64;
        public override bool GenerateCell(WorldPlanar world, FloatRect bounds, TerrainGenerator generator, TagCompound componentTag)
        {
            SetBasicTagData(componentTag, Vector3.Zero, Vector3.Zero, true, true);

            float normalRes = 0;
            // High resolution halves the grid step. A 16-wide cell gets points at 0, 8 and 16 on
            // each axis (9 vertices) instead of 0 and 16 (4 vertices).
            if (CellComponentGround.highRes)
                normalRes = (bounds.width / 2);
            else
                normalRes = (bounds.width);

            int i = 0;
            // Bounds are inclusive, so both edges are sampled; vertex tags are numbered V|0, V|1
            // and on, row by row.
            for (float y = bounds.top; y <= bounds.bottom; y += normalRes)
            {
                for (float x = bounds.left; x <= bounds.right; x += normalRes)
                {
                    TagCompound vertTag = new TagCompound("V|" + i);

                    float height = generator.GetValue(x, y, 0) * heightMult;
                    vertTag.Set(new TagFloat("H", height));

                    // Making some gross temporary vars so my normal lines up nicer.
                    float w, e, n, s;
                    // Neighbours one step away are sampled even outside the cell, so edge normals
                    // follow the terrain beyond it.
                    w = generator.GetValue(x - normalRes, y, 0) * heightMult;
                    e = generator.GetValue(x + normalRes, y, 0) * heightMult;
                    n = generator.GetValue(x, y - normalRes, 0) * heightMult;
                    s = generator.GetValue(x, y + normalRes, 0) * heightMult;

                    // Hopefully this will make a nice super smooth normal map that is totally worthwhile.
                    Vector3 vert = new Vector3(x, height, y);
                    Vector3 wn = Vector3.Normalize(new Vector3(x - normalRes, w, y) - vert);
                    Vector3 nn = Vector3.Normalize(new Vector3(x, n, y - normalRes) - vert);
                    Vector3 en = Vector3.Normalize(new Vector3(x + normalRes, e, y) - vert);
                    Vector3 sn = Vector3.Normalize(new Vector3(x, s, y + normalRes) - vert);

                    // Each cross product of two adjacent neighbour directions is the normal of one
                    // quadrant, negated to point up. On flat ground, west and north give (0,-1,0),
                    // which is negated to (0,1,0). Summing the four and normalizing averages them.
                    Vector3 sf1 = -Vector3.Cross(wn, nn);
                    Vector3 sf2 = -Vector3.Cross(nn, en);
                    Vector3 sf3 = -Vector3.Cross(en, sn);
                    Vector3 sf4 = -Vector3.Cross(sn, wn);

                    Vector3 nl = sf1 + sf2 + sf3 + sf4;
                    nl.Normalize();

                    vertTag.Set(new TagFloat("NX", nl.X));
                    vertTag.Set(new TagFloat("NY", nl.Y));
                    vertTag.Set(new TagFloat("NZ", nl.Z));

                    // The colour coordinate runs opposite to height: height 0 gives 1 and height
                    // heightMult gives 0.
                    vertTag.Set(new TagFloat("CY", 1f - height / heightMult));

                    componentTag.Set(vertTag);
                    i++;
                }
            }

            componentTag.Set(new TagFloat("D", generator.GetValue(bounds.left, bounds.top, 24)));

            return true;
        }
    }
}
