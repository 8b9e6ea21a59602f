/*
 * A short-lived, falling flame particle drawn as a small textured quad that faces the camera. Each
 * update adds a fixed downward step to the velocity and adds the elapsed time to LifeTime. The
 * flame removes itself from the entity manager once it has lived longer than MaxLifeTime. Draw
 * borrows the main game screen's shared BasicEffect and switches it to textured, unlit drawing.
 * Afterwards it restores vertex colours, lighting and an identity world matrix for the next
 * drawers.
 */
using System;
using System.Linq;

using Carthage;
using Carthage.World;
using Carthage.World.Entities;
using Carthage.Graphics;
using Carthage.Screens;

using NapalmMorning.World.CellComponents;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using NapalmMorning.Screens;

namespace NapalmMorning.World.Entities
{
    public class Flame : DestructingEntity
    {
        public TimeSpan LifeTime { get; private set; }

        public static Texture2D FlameTexture;
        public static float FallAcceleration = 0.1f;
        public static TimeSpan MaxLifeTime = TimeSpan.FromSeconds(3);

        /// <summary>
        /// A half-unit square in the XY plane, in TL, TR, BL, BR order so a triangle strip yields
        /// two triangles. U runs from 1 on the left to 0 on the right, so the texture is mirrored
        /// horizontally.
        /// </summary>
        private static VertexPositionNormalTexture[] baseVerts = new VertexPositionNormalTexture[]
		{
			new VertexPositionNormalTexture(new Vector3(-0.25f, -0.25f, 0f), Vector3.UnitZ, new Vector2(1, 1)), //TL
            new VertexPositionNormalTexture(new Vector3(0.25f, -0.25f, 0f), Vector3.UnitZ, new Vector2(0, 1)), //TR
            new VertexPositionNormalTexture(new Vector3(-0.25f,  0.25f, 0f), Vector3.UnitZ, new Vector2(1, 0)), //BL
			new VertexPositionNormalTexture(new Vector3(0.25f,  0.25f, 0f), Vector3.UnitZ, new Vector2(0, 0)), //BR
		};

        public Flame(WorldPlanar world, Vector3 position, Vector3 velocity)
            : base(world, "Flame", position, Vector3.Zero, 0.0005f, 8.0f, 0.025f, 6.0f)
        {
            collisionBox = new BoundingBox(new Vector3(-0.25f, -0.25f, -0.25f), new Vector3(0.25f, 0.25f, 0.25f));
            collisions = true;

            viewBox = new BoundingBox(new Vector3(-0.25f, -0.25f, -0.25f), new Vector3(0.25f, 0.25f, 0.25f));
            viewable = true;

            // The base constructor receives a zero velocity, so the real launch velocity is set
            // here.
            this.velocity = velocity;
        }

        public override Entity Clone()
        {
            return new Flame(world, position, velocity);
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            // The step is applied per update, not per second: after 10 updates, vertical velocity
            // has dropped by 1.0.
            velocity.Y -= FallAcceleration;

            LifeTime += gameTime.ElapsedGameTime;

            // Removal happens on the first update where accumulated time exceeds 3 seconds.
            if (this.LifeTime.TotalSeconds > MaxLifeTime.TotalSeconds)
            {
                world.entityManager.Rem(this);
            }
        }

        public override void Draw(GameTime gameTime)
        {
            //Get the basic effect from the screens effect;
            BasicEffect basicEffect = ((MainGameScreen)world.screen).effect;

            //disable vert colours and lighting
            basicEffect.VertexColorEnabled = false;
            basicEffect.LightingEnabled = false;
            basicEffect.TextureEnabled = true;

            // The billboard matrix turns the quad's face toward the camera lens position, keeping
            // the viewport's up vector.
            basicEffect.World = Matrix.CreateBillboard(position, world.viewPort.GetLensPosition(), world.viewPort.UpVector, null);
            basicEffect.Texture = FlameTexture;

            foreach (EffectPass pass in basicEffect.CurrentTechnique.Passes)
            {
                pass.Apply();

                // Four strip vertices make the 2 primitives drawn.
                this.world.screen.carthage.GraphicsDevice.DrawUserPrimitives<VertexPositionNormalTexture>(PrimitiveType.TriangleStrip, baseVerts, 0, 2);
            }

            //disable textures and enable lighting
            basicEffect.World = Matrix.Identity;
            basicEffect.TextureEnabled = false;
            basicEffect.LightingEnabled = true;
            basicEffect.VertexColorEnabled = true;

            base.Draw(gameTime);
        }
    }
}
