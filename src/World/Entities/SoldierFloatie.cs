/*
 * Draws a marker floating above a world object: a five-pointed star coloured by soldier morale,
 * with a pentagon in its middle coloured by health. A static constructor builds the shared
 * template geometry once. Each instance copies those vertices so it can recolour them without
 * touching the templates. Update puts the marker above the top of the object's view box, turns it
 * to face the camera and recomputes both colours. Draw renders the star and then the pentagon with
 * lighting off, and restores the shared effect afterwards.
 */
using System;
using System.Linq;
using Carthage;
using Carthage.World;
using Carthage.World.Entities;
using Carthage.Graphics;
using Carthage.Screens;
using Carthage.Screens.ScreenComponents;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using NapalmMorning.Screens;

namespace NapalmMorning.World.Entities
{
    public class SoldierFloatie : Entity
    {
        /// <summary>
        /// Height of the marker above the top of the object's view box.
        /// </summary>
        public static readonly float floatHeight = 1f;

        /// <summary>
        /// Index 0 is the star's centre, 1 to 5 are its outer points and 6 to 10 its inner corners.
        /// </summary>
        public static readonly VertexPositionNormalColor[] verts = new VertexPositionNormalColor[11];

        /// <summary>
        /// Each row holds two triangles joining one outer point to the centre and its two
        /// neighbouring inner corners. Five rows give the 10 triangles drawn in Draw.
        /// </summary>
        public static readonly short[] inds = new short[]
        {
            1, 9, 0, 0, 8, 1,
            2, 10, 0, 0, 9, 2,
            3, 6, 0, 0, 10, 3,
            4, 7, 0, 0, 6, 4,
            5, 8, 0, 0, 7, 5,
        };

        public static readonly VertexPositionNormalColor[] sVerts = new VertexPositionNormalColor[6];

        /// <summary>
        /// A fan of five triangles from centre vertex 0 around ring vertices 1 to 5.
        /// </summary>
        public static readonly short[] sInds = new short[]
        {
            1, 0, 2, 2, 0, 3, 3, 0, 4, 4, 0, 5, 5, 0, 1,
        };

        VertexPositionNormalColor[] statusVerts;
        VertexPositionNormalColor[] moraleVerts;
        public WorldObject obj { get; protected set; }

        static SoldierFloatie()
        {
            // The pentagon's centre sits at z 0.25 and the star's at 0.125, so the pentagon lies
            // in front of the star along +Z, the side facing the camera.
            verts[0] = new VertexPositionNormalColor(new Vector3(0, 0, 0.125f), Vector3.Backward, Color.DarkRed);
            sVerts[0] = new VertexPositionNormalColor(new Vector3(0, 0, 0.25f), Vector3.Backward, Color.Green);

            for (int i = 0; i < 5; ++i)
            {
                // Steps of 72 degrees for the five points.
                float angle = MathHelper.TwoPi * (i / 5f);

                Vector3 tVert1 = new Vector3(0, -1, 0);

                // The star goes round clockwise, the way its index rows are wound to face the
                // camera.
                verts[i + 1] = new VertexPositionNormalColor(Vector3.Transform(tVert1, Quaternion.CreateFromAxisAngle(Vector3.UnitZ, -angle)),
                                                              Vector3.Backward, Color.DarkRed);

                Vector3 tVert2 = new Vector3(0, 0.5f, 0.125f);

                // Pointing opposite tVert1 turns the inner ring two and a half steps of 72 degrees,
                // so each inner corner lies between two outer points.
                verts[i + 6] = new VertexPositionNormalColor(Vector3.Transform(tVert2, Quaternion.CreateFromAxisAngle(Vector3.UnitZ, -angle)),
                                                              Vector3.Backward, Color.DarkRed);
                // Uses the same corners as the inner ring, anticlockwise for the fan's winding, so
                // the health pentagon fills the middle of the star.
                sVerts[i + 1] = new VertexPositionNormalColor(Vector3.Transform(tVert2, Quaternion.CreateFromAxisAngle(Vector3.UnitZ, angle)),
                                                              Vector3.Backward, Color.Green);
            }
        }

        public SoldierFloatie(WorldPlanar world, WorldObject obj)
            : base(world, "SelectedObjectFloatie", obj.position + new Vector3(0, floatHeight, 0), Vector3.Zero)
        {
            this.obj = obj;

            viewable = true;
            viewBox = new BoundingBox(new Vector3(-0.5f, -0.5f, -0.5f), new Vector3(0.5f, 0.5f, 0.5f));

            // Per-instance copies, so recolouring one marker leaves the shared templates
            // unchanged.
            moraleVerts = new VertexPositionNormalColor[verts.Length];
            Array.Copy(verts, moraleVerts, verts.Length);

            statusVerts = new VertexPositionNormalColor[sVerts.Length];
            Array.Copy(sVerts, statusVerts, sVerts.Length);

            // Runs Update once so the position and colours are set before the first draw; Update
            // never reads gameTime.
            Update(new GameTime());
        }

        public override void Update(GameTime gameTime)
        {
            // Centre of the object's view box in X and Z; Y is replaced below.
            position = (obj.absViewBox.Min + obj.absViewBox.Max) / 2;

            position.Y = obj.absViewBox.Max.Y + floatHeight;

            Vector3 dif = world.viewPort.GetLensPosition() - position;

            // Atan2(dx, dz) is the yaw that turns the marker's +Z face toward the camera; Draw
            // applies only this Y rotation.
            rotation.Y = (float)Math.Atan2(dif.X, dif.Z);

            // Health resets to green each update, so non-soldier objects show a green pentagon and
            // keep their star's previous colour.
            for (int i = 0; i < statusVerts.Length; ++i)
            {
                statusVerts[i].Color = Color.Green;
            }

            if (obj is Soldier)
            {
                // (Morale + 1) / 2 maps -1 to 0 and 1 to 1; a morale of 0 gives 0.5.
                Color c = GetMoraleStatusColour((((Soldier)obj).Morale + 1) / 2);

                for (int i = 0; i < moraleVerts.Length; ++i)
                {
                    moraleVerts[i].Color = c;
                }

                // A health of 100 maps to 1 and 50 to 0.5.
                Color c1 = GetHealthStatusColour(((Soldier)obj).Health / 100);

                for (int i = 0; i < statusVerts.Length; ++i)
                {
                    statusVerts[i].Color = c1;
                }
            }
        }

        private Color GetMoraleStatusColour(float status)
        {
            // Red stays at 255 while green scales with the status: 0 gives red, 1 gives yellow,
            // and 0.5 gives green 127, an orange.
            return Color.FromNonPremultiplied(255, (int)(255 * status), 0, 255);
        }

        private Color GetHealthStatusColour(float status)
        {
            // Red fades over the lower half and green grows over the upper half: 0 gives red 255,
            // 0.25 gives red 127, 0.5 gives black, 0.75 gives green 127 and 1 gives green 255.
            int r = (int)(MathHelper.Clamp(1f - status * 2, 0f, 1f) * 255);
            int g = (int)(MathHelper.Clamp((status - 0.5f) * 2, 0f, 1f) * 255);

            return Color.FromNonPremultiplied(r, g, 0, 255);
        }

        public override void Draw(GameTime gameTime)
        {
            BasicEffect basicEffect = ((MainGameScreen)world.screen).effect;

            //disable lighting
            basicEffect.LightingEnabled = false;

            // Rotation is applied before translation, so the marker turns about its own centre.
            basicEffect.World = Matrix.CreateRotationY(rotation.Y) * Matrix.CreateTranslation(position);

            foreach (EffectPass pass in basicEffect.CurrentTechnique.Passes)
            {
                pass.Apply();

                // 10 triangles for the star, then 5 for the pentagon, both from per-instance
                // vertex copies.
                world.screen.carthage.Device.DrawUserIndexedPrimitives<VertexPositionNormalColor>(PrimitiveType.TriangleList, moraleVerts,
                    0, verts.Length, inds, 0, 10, VertexPositionNormalColor.VertexDeclaration);

                world.screen.carthage.Device.DrawUserIndexedPrimitives<VertexPositionNormalColor>(PrimitiveType.TriangleList, statusVerts,
                    0, sVerts.Length, sInds, 0, 5, VertexPositionNormalColor.VertexDeclaration);
            }

            // Restores the shared effect's world matrix and lighting.
            basicEffect.World = Matrix.Identity;
            basicEffect.LightingEnabled = true;
        }

        public override Entity Clone()
        {
            return new SoldierFloatie(world, obj);
        }
    }
}
