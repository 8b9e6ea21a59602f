/*
 * Short-lived textured particle that is thrown upward with a random sideways push when created. It
 * relies on the destructing-entity update for ground impact and pass destruction. It then applies
 * its own gravity on each update and removes itself once its lifetime passes five seconds. Drawing
 * borrows the main screen's shared effect, switches it to a textured camera-facing quad, and
 * restores the effect before the base draw.
 */
using System;
using Carthage.Graphics;
using Carthage.Screens;
using Carthage.World;
using Carthage.World.Entities;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NapalmMorning.Screens;

namespace NapalmMorning.World.Entities
{
    public class Gib : DestructingEntity
    {
		#region Appearance
	    public static Texture2D GibTexture;
		#endregion

		#region Behavior
        public TimeSpan LifeTime { get; private set; }

	    public Gib(WorldPlanar world, Vector3 position)
            : base(world, "Gib", position, Vector3.Zero,
		            0.05f, 8.0f, 0.025f, 4.0f)
	    {
		    collisionBox = new BoundingBox(new Vector3(-0.25f, -0.25f, -0.25f), new Vector3(0.25f, 0.25f, 0.25f));
			collisions = true;

			viewBox = new BoundingBox(new Vector3(-0.5f, -0.5f, -0.5f), new Vector3(0.5f, 0.5f, 0.5f));
			viewable = true;

			if (Soldier.LudicrousGibsMode)
            {
                // Random.Next excludes its upper bound, so each sideways component is a whole
                // number from -8 to 7.
                velocity = new Vector3(0, 48, 0) + new Vector3(rand.Next(-8, 8), 0, rand.Next(-8,8));
			}
            else
            {
                velocity = new Vector3(0, 16, 0) + new Vector3(rand.Next(-8, 8), 0, rand.Next(-8, 8));
            }
	    }

		public override Entity Clone()
		{
			// Only the position carries over; the copy gets a fresh random velocity and zero
			// lifetime.
			return new Gib(world, position);
		}

		#region Gameplay & Logic
		public static Random rand = new Random();

		/// <summary>
		/// A 0.5-unit square in the XY plane, ordered for a two-triangle strip.
		/// </summary>
		private static VertexPositionNormalTexture[ ] baseVerts = new VertexPositionNormalTexture[ ]
		{
			new VertexPositionNormalTexture(new Vector3(-0.25f, -0.25f,  0.0f), Vector3.UnitZ, new Vector2(1.0f, 1.0f)),
			new VertexPositionNormalTexture(new Vector3( 0.25f, -0.25f,  0.0f), Vector3.UnitZ, new Vector2(0.0f, 1.0f)),
			new VertexPositionNormalTexture(new Vector3(-0.25f,  0.25f,  0.0f), Vector3.UnitZ, new Vector2(1.0f, 0.0f)),
			new VertexPositionNormalTexture(new Vector3( 0.25f,  0.25f,  0.0f), Vector3.UnitZ, new Vector2(0.0f, 0.0f))
		};

		public static float FallAcceleration = 1.0f;

        public static TimeSpan MaxLifeTime = TimeSpan.FromSeconds(5.0);

		public override void Update(GameTime gameTime)
		{
			base.Update(gameTime);

			// Gravity is applied once per update and is not scaled by elapsed time, so a plain gib
			// starting at 16 upward stops rising after 16 updates.
			velocity.Y -= FallAcceleration;

            LifeTime += gameTime.ElapsedGameTime;

            if (LifeTime.TotalSeconds > MaxLifeTime.TotalSeconds)
            {
                world.entityManager.Rem(this);
            }
		}
		#endregion

		public override void Draw( GameTime gameTime )
		{
			BasicEffect effect = (world.screen as MainGameScreen).effect;

			effect.VertexColorEnabled = false;
			effect.LightingEnabled = false;
			effect.TextureEnabled = true;

			// The billboard turns the quad toward the viewport lens so the flat sprite faces the
			// camera.
			effect.World = Matrix.CreateBillboard(position,world.viewPort.GetLensPosition(),world.viewPort.UpVector,null);
			effect.Texture = GibTexture;

			foreach (EffectPass pass in effect.CurrentTechnique.Passes)
			{
				pass.Apply();
				world.screen.carthage.GraphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleStrip, baseVerts, 0, 2);
			}

			// Other drawing shares this effect, so its world matrix, lighting and vertex colours
			// are put back.
			effect.World = Matrix.Identity;

			effect.TextureEnabled = false;
			effect.LightingEnabled = true;
			effect.VertexColorEnabled = true;

            base.Draw(gameTime);
		}
		#endregion
	}
}
