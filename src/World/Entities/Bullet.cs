/*
 * Simulates a short-lived projectile that falls under a fixed gravity step on each update. It
 * removes itself from the entity manager once its lifetime runs out. It is drawn as a small
 * textured quad, turned to face the camera while staying aligned with its direction of travel.
 */
using System;
using Carthage.NBTLib.Tags;
using Carthage.World;
using Carthage.World.Entities;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NapalmMorning.Screens;

namespace NapalmMorning.World.Entities
{
    public class Bullet : DestructingEntity
    {
        /// <summary>
        /// This value is subtracted from the vertical velocity once per Update call and is not
        /// scaled by elapsed time, so the drop depends on the update rate.
        /// </summary>
        public static float FallAcceleration = 0.001f;
        public static Texture2D BulletTexture;
        public static TimeSpan MaxLifeTime = TimeSpan.FromSeconds(3);

        public TimeSpan LifeTime
        {
            get;
            private set;
        }

        /// <summary>
        /// A 0.25-unit square drawn as a four-vertex triangle strip, which gives two triangles.
        /// </summary>
        private static VertexPositionNormalTexture[] baseVerts = new VertexPositionNormalTexture[] {
            new VertexPositionNormalTexture(new Vector3(0.125f, -0.125f, 0f), Vector3.UnitZ, new Vector2(1f, 1f)),
            new VertexPositionNormalTexture(new Vector3(-0.125f, -0.125f, 0f), Vector3.UnitZ, new Vector2(0f, 1f)),
			new VertexPositionNormalTexture(new Vector3(0.125f, 0.125f, 0f), Vector3.UnitZ, new Vector2(1f, 0f)),
			new VertexPositionNormalTexture(new Vector3(-0.125f, 0.125f, 0f), Vector3.UnitZ, new Vector2(0f, 0f))
		};

        public Bullet(WorldPlanar world, Vector3 position, Vector3 velocity)
            : base(world, "Bullet", position, Vector3.Zero, 0.005f, 8.0f, 0.025f, 0.5f)
        {
            collisionBox = new BoundingBox(new Vector3(-0.25f), new Vector3(0.25f));
            collisions = true;
            viewBox = new BoundingBox(new Vector3(-0.25f), new Vector3(0.25f));
            viewable = true;

            this.velocity = velocity;
        }

        public override Entity Clone()
        {
            // The copy starts with a LifeTime of zero, so it gets the full MaxLifeTime again.
            return new Bullet(world, this.position, this.velocity);
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            
            velocity.Y -= Bullet.FallAcceleration;

            LifeTime += gameTime.ElapsedGameTime;
            // The comparison is strictly greater, so a bullet at exactly 3 seconds survives until
            // the next update.
            if (LifeTime.TotalSeconds > MaxLifeTime.TotalSeconds)
            {
                world.entityManager.Rem(this);
            }
        }

        public override void Draw(GameTime gameTime)
        {
            BasicEffect effect = ((MainGameScreen)world.screen).effect;
            effect.VertexColorEnabled = false;
            effect.LightingEnabled = false;
            effect.TextureEnabled = true;
            // The constrained billboard spins the quad about the normalized velocity axis, so that
            // its face turns toward the camera lens.
            effect.World = Matrix.CreateConstrainedBillboard(this.position, this.world.viewPort.GetLensPosition(), Vector3.Normalize(this.velocity), null, null);
            effect.Texture = BulletTexture;
            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Apply();
                world.screen.carthage.GraphicsDevice.DrawUserPrimitives<VertexPositionNormalTexture>(PrimitiveType.TriangleStrip, baseVerts, 0, 2);
            }
            // The effect belongs to the screen and is shared with other drawing, so its flags are
            // put back to their vertex-colored, lit state.
            effect.World = Matrix.Identity;
            effect.TextureEnabled = false;
            effect.LightingEnabled = true;
            effect.VertexColorEnabled = true;

            base.Draw(gameTime);
        }
    }
}
