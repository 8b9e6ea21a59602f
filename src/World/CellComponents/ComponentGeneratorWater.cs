/*
 * Decides whether a terrain cell gets a water component by sampling the terrain generator at the
 * cell's four corners. When the water level lies above the lowest corner height, it fills the
 * component tag and returns true; otherwise it returns false.
 */
using System.Linq;
using Carthage;
using Carthage.NBTLib.Tags;
using Carthage.Types;
using Carthage.World;
using Microsoft.Xna.Framework;

namespace NapalmMorning.World.CellComponents
{
    public class ComponentGeneratorWater : ComponentGenerator
    {
        public ComponentGeneratorWater()
            : base("Water")
        {
        }

        public override bool GenerateCell(WorldPlanar world, FloatRect bounds, TerrainGenerator generator, TagCompound componentTag)
        {
            base.SetBasicTagData(componentTag, Vector3.Zero, Vector3.Zero, false, true);

            float topLeft = generator.GetValue(bounds.left, bounds.top, 0);
            float topRight = generator.GetValue(bounds.right, bounds.top, 0);
            float bottomLeft = generator.GetValue(bounds.left, bounds.bottom, 0);
            float bottomRight = generator.GetValue(bounds.right, bounds.bottom, 0);
            float minTop = MathHelper.Min(topLeft, topRight);
            float minBottom = MathHelper.Min(bottomLeft, bottomRight);
            float maxTop = MathHelper.Max(topLeft, topRight);
            float maxBottom = MathHelper.Max(bottomLeft, bottomRight);
            // Corner samples are multiplied by heightMult before they are compared with
            // waterLevel. Example: scaled corners of 2, 3, 5 and 4 with a waterLevel of 4 give
            // water, because 2 < 4, and mark it shallow, because 5 > 4. If every corner is above
            // 4, the cell gets no water.
            if (CellComponentWater.waterLevel > MathHelper.Min(minTop, minBottom) * ComponentGeneratorGround.heightMult)
            {
                componentTag.Set(new TagByte("shallow", (byte)(MathHelper.Max(maxTop, maxBottom) * ComponentGeneratorGround.heightMult > CellComponentWater.waterLevel ? 1 : 0)));
                componentTag.Set(new TagFloat("D", generator.GetValue(bounds.left, bounds.top, 24)));
                return true;
            }
            return false;
        }
    }
}
