/*
 * Decides whether a cell gets a tree and, if so, writes its placement. Cells whose lowest corner
 * lies under the water level are skipped. Otherwise a random point in the cell is tested against
 * generator channel 1, and values above the threshold give a tree chance that grows with the
 * value. A placed tree gets the ground height at that point, a random yaw and a random scale.
 */
using System;
using System.Linq;
using Carthage;
using Carthage.World;
using Carthage.NBTLib.Tags;
using Microsoft.Xna.Framework;
using Carthage.Types;

namespace NapalmMorning.World.CellComponents
{
    public class ComponentGeneratorTree : ComponentGenerator
    {
        public readonly static float genThreshold = 0.25f;
        private readonly static Random rand = new Random();

        public ComponentGeneratorTree()
            : base("Tree")
        {
        }

        public override bool GenerateCell(WorldPlanar world, FloatRect bounds, TerrainGenerator generator, TagCompound componentTag)
        {
            // Find the smallest height amongst the four corners of this cell.
            float topLeft = generator.GetValue(bounds.left, bounds.top, 0);
            float topRight = generator.GetValue(bounds.right, bounds.top, 0);
            float bottomLeft = generator.GetValue(bounds.left, bounds.bottom, 0);
            float bottomRight = generator.GetValue(bounds.right, bounds.bottom, 0);

            // Using the lowest corner means a cell that is only partly above water gets no tree.
            float top = MathHelper.Min(topLeft, topRight);
            float bottom = MathHelper.Min(bottomLeft, bottomRight);

            if(CellComponentWater.waterLevel > MathHelper.Min(top, bottom) * ComponentGeneratorGround.heightMult)
                return false;

            // Offsets are whole numbers from 0 to cellWidth - 1, because the random value is below
            // 1 and the cast truncates.
            float treeXPos = (int)(rand.NextDouble() * CellLow.cellWidth);
            float treeZPos = (int)(rand.NextDouble() * CellLow.cellWidth);

            float valueAtPos = generator.GetValue(
                bounds.left + treeXPos,
                bounds.top + treeZPos, 1);

            if (valueAtPos > genThreshold)
            {
                // Maps values above the threshold onto 0..1, then halves the result. For example,
                // 0.625 gives (0.625 - 0.25) / 0.75 = 0.5, which is a 25% chance.
                float chanceToGen = (valueAtPos - genThreshold) / (1 - genThreshold);
                if (rand.NextDouble() < chanceToGen / 2)
                {
                    // Find the ground height at the tree's position.
                    float treeYPos = generator.GetValue(
                                                            bounds.left + treeXPos,
                                                            bounds.top + treeZPos, 0)
                                                            * ComponentGeneratorGround.heightMult;

                    // Generate tree component.
                    SetBasicTagData(componentTag, new Vector3(treeXPos, treeYPos, treeZPos), new Vector3(0, (float)(rand.NextDouble() * MathHelper.TwoPi), 0), true, true);

                    // Scale is 2 raised to a power in -0.5..0.5, so it falls between about 0.71
                    // and 1.41.
                    componentTag.Set(new TagFloat("scale", (float)Math.Pow(2, rand.NextDouble() - 0.5)));
                    componentTag.Set(new TagFloat("D", generator.GetValue(bounds.left + treeXPos, bounds.top + treeZPos, 24)));

                    return true;
                }
            }

            return false;
        }
    }
}
