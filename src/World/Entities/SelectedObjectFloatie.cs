/*
 * Marker that hovers above a selected world object. Each update recentres it over the object's
 * view box and turns it to face the camera lens. It also tints an inner triangle from green to red
 * by the object's health or its cell's destruction. Drawing renders the fixed outer triangle and
 * the tinted one with lighting off, then restores the shared effect.
 */
using System;
using System.Linq;
using Carthage.World.Entities;
using Carthage.World;
using Carthage.Graphics;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using NapalmMorning.World.CellComponents;

namespace NapalmMorning.World.Entities
{
    public class SelectedObjectFloatie : Entity
    {
        public readonly static float floatHeight = 1f;
        /// <summary>
        /// The outer triangle points down with its tip at the origin. sVerts is a smaller triangle
        /// inside it, set 0.1 forward on Z.
        /// </summary>
        public readonly static VertexPositionNormalColor[] verts = new VertexPositionNormalColor[]
        {
            new VertexPositionNormalColor(Vector3.Zero, Vector3.Down, Color.DarkSlateBlue), 
            new VertexPositionNormalColor(new Vector3(-2, 2,  0), Vector3.Left, Color.DarkSlateBlue), 
            new VertexPositionNormalColor(new Vector3(2, 2,  0), Vector3.Right, Color.DarkSlateBlue)
        };
        public readonly static VertexPositionNormalColor[] sVerts = new VertexPositionNormalColor[]
        {
            new VertexPositionNormalColor(new Vector3(0, .5f,  0.1f), Vector3.Down, Color.DarkSlateBlue), 
            new VertexPositionNormalColor(new Vector3(-1, 1.5f,  0.1f), Vector3.Left, Color.DarkSlateBlue), 
            new VertexPositionNormalColor(new Vector3(1, 1.5f,  0.1f), Vector3.Right, Color.DarkSlateBlue)
        };

        public WorldObject obj { get; protected set; }

        private VertexPositionNormalColor[] statusVerts;

        public SelectedObjectFloatie(WorldPlanar world, WorldObject obj)
            : base(world, "SelectedObjectFloatie", obj.position + new Vector3(0, floatHeight, 0), Vector3.Zero)
        {
            this.obj = obj;
            this.viewable = true;
            this.viewBox = new BoundingBox(new Vector3(-0.5f, -0.5f , -0.5f ), new Vector3(0.5f, 0.5f, 0.5f));

            // Copied so each marker can recolour its own status triangle without changing the
            // shared template.
            this.statusVerts = new VertexPositionNormalColor[sVerts.Length];
            Array.Copy(sVerts, this.statusVerts, sVerts.Length);

            // One Update here places and tints the marker before its first draw.
            this.Update(new GameTime());
        }

        public override void Update(GameTime gameTime)
        {
            // X and Z come from the view box centre; Y sits floatHeight above the box's top.
            this.position = (this.obj.absViewBox.Min + this.obj.absViewBox.Max) / 2f;
            this.position.Y = this.obj.absViewBox.Max.Y + floatHeight;
            
            Vector3 lPos = this.world.viewPort.GetLensPosition();
            Vector3 difPos = lPos - this.position;
            // Atan2 of the X and Z offsets gives the yaw that turns the marker toward the lens.
            float angle = (float)Math.Atan2(difPos.X, difPos.Z);
            this.rotation.Y = angle;

            if (this.obj is EnemySoldier)
            {
                // Health is divided by 100, so 100 gives full green and 0 gives full red.
                Color statusColor = GetStatusColour(((EnemySoldier)this.obj).Health / 100f);
                for (int i = 0; i < this.statusVerts.Length; i++)
                    this.statusVerts[i].Color = statusColor;
            }
            else if (this.obj is CellComponentDestructible)
            {
                // Less destruction reads as healthier: destruction 0.25 gives status 0.75.
                Color statusColor = GetStatusColour(1f - ((CellComponentDestructible)this.obj).cell.Destruction);
                for (int i = 0; i < this.statusVerts.Length; i++)
                    this.statusVerts[i].Color = statusColor;
            }
        }

        private Color GetStatusColour(float status)
        {
            // Status is clamped to 0..1 and split between red and green. For example, 0.75 gives
            // red 63 and green 191.
            int red = (int)(MathHelper.Clamp(1f - status, 0, 1) * 255);
            int green = (int)(MathHelper.Clamp(status, 0, 1) * 255);
            return Color.FromNonPremultiplied(red, green, 0, 255);
        }

        public override void Draw(GameTime gameTime)
        {
            // The cast requires the world's screen to be the main game screen; its effect is
            // shared, which is why it is reset at the end.
            BasicEffect effect = ((Screens.MainGameScreen)this.world.screen).effect;
            effect.LightingEnabled = false;
            effect.World = Matrix.CreateRotationY(this.rotation.Y) * Matrix.CreateTranslation(this.position);

            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Apply();

                this.world.screen.carthage.GraphicsDevice.DrawUserIndexedPrimitives<VertexPositionNormalColor>(
                    PrimitiveType.TriangleList, SelectedObjectFloatie.verts, 0, 3, 
                    new short[] { 0, 1, 2 }, 0, 1, VertexPositionNormalColor.VertexDeclaration);

                this.world.screen.carthage.GraphicsDevice.DrawUserIndexedPrimitives<VertexPositionNormalColor>(
                    PrimitiveType.TriangleList, this.statusVerts, 0, 3,
                    new short[] { 0, 1, 2 }, 0, 1, VertexPositionNormalColor.VertexDeclaration);
            }

            // The reset keeps later draws with the shared effect from being placed at this marker
            // or left unlit.
            effect.World = Matrix.Identity;
            effect.LightingEnabled = true;
        }

        public override Entity Clone()
        {
            return new SelectedObjectFloatie(this.world, this.obj);
        }
    }
}
