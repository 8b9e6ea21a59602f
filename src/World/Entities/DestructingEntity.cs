/*
 * Base for entities that wear down terrain and hurt soldiers. Each update runs the base entity
 * update, then checks the entity against the generated ground height and against the objects in
 * its interaction range. On impact it adds destruction to a cell or damage to a soldier and
 * removes itself. Soldier, EnemySoldier and Commissar subclasses skip these checks. A static
 * constructor registers a console command that flips a shared flag, and while that flag is set
 * Draw outlines the view box, collision box and interaction sphere before drawing the entity
 * normally.
 */
using System;
using Carthage.Graphics;
using Carthage.Registries;
using Carthage.Screens;
using Carthage.World;
using Carthage.World.Entities;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NapalmMorning.Screens;
using NapalmMorning.World.CellComponents;
using System.Collections.Generic;

namespace NapalmMorning.World.Entities
{
    public abstract class DestructingEntity : Entity
    {
		#region Behavior
		/// <summary>
		/// Shared by all destructing entities; it is read in Draw and flipped by the console
		/// command registered below.
		/// </summary>
		public static bool ShowDebugVolumes = false;
			
		static DestructingEntity()
		{
			Carthage.Registries.CommandRegistry.Add("toggleentitydebugvolumes", ToggleEntityDebugVolumes);
		}

        /// <summary>
        /// Destruction added on every update to each destructible cell component in range, while
        /// the entity's speed is at least DestructionOnPassThreshold.
        /// </summary>
        public float DestructionOnPass { get; private set; }

        public float DestructionOnPassThreshold { get; private set; }

	    /// <summary>
	    /// Added to the ground cell when the entity sinks below the terrain, and multiplied by 100
	    /// as damage to a soldier whose collision box encloses this entity; zero or less disables
	    /// the ground impact.
	    /// </summary>
	    public float DestructionOnImpact { get; private set; }

	    public float DestructionRange { get; private set; }

	    public DestructingEntity( WorldPlanar world, string identifier,
		    Vector3 position, Vector3 rotation,
		    float destructionOnPass, float destructionOnPassThreshold, float destructionOnImpact, float destructionRange)
		    : base(world, identifier, position, rotation)
	    {
		    DestructionOnPass = destructionOnPass;
			DestructionOnPassThreshold = destructionOnPassThreshold;
		    DestructionOnImpact = destructionOnImpact;
			DestructionRange = destructionRange;
			interactions = true;
			// The sphere's centre is an offset from position, since Draw adds position to it.
			interactionSphere = new BoundingSphere(Vector3.Zero, DestructionRange);
	    }

	    #region Gameplay & Logic
	    public override void Update( GameTime gameTime )
	    {
			base.Update(gameTime);

		    // These subclasses use the entity machinery but never impact or wear down anything
		    // here.
		    if (this is Soldier || this is EnemySoldier || this is Commissar)
		    {
			    return;
		    }

		    // Impact starts once the entity is more than 3 units under the generated ground
		    // height: a ground height of 10 gives a limit of 7, so Y = 6.9 triggers it.
		    if (position.Y <= (world.generator.GetValue(position.X, position.Z, 0) * ComponentGeneratorGround.heightMult) - 3)
		    {
			    // With no impact destruction, the entity stays alive below ground and goes on to
			    // the interaction checks.
			    if (DestructionOnImpact > 0)
			    {
					world.GetCellHigh(new Vector2(position.X, position.Z)).AddDestruction(DestructionOnImpact);
					world.entityManager.Rem(this);
					return;
				}
		    }

			foreach (WorldObject worldObject in interactionRangeObjects)
			{
				// Bullets, flames and gibs never hit each other through this loop.
				if (worldObject is Bullet || worldObject is Flame || worldObject is Gib)
				{
					continue;
				}

				if (worldObject.collisions)
				{
					// Only full containment counts: the other object's box must enclose this
					// entity's box, so a partial overlap does nothing.
					if ((worldObject.absCollisionBox.Contains(absCollisionBox) == ContainmentType.Contains))
					{
						// For a Gib, an impact value of 0.025 becomes 2.5 damage.
						if (worldObject is Soldier)
						{
							(worldObject as Soldier).DoDamage(DestructionOnImpact * 100.0f);
						}

						if (worldObject is EnemySoldier)
						{
							(worldObject as EnemySoldier).DoDamage(DestructionOnImpact * 100.0f);
						}

						world.entityManager.Rem(this);
					}
				}

				// This runs for every object in range, so a fast entity wears down each
				// destructible on every update; a Gib launched at speed 16 passes the threshold of
				// 8 and adds 0.05 to each.
				if (velocity.Length() >= DestructionOnPassThreshold && worldObject is CellComponentDestructible)
				{
					(worldObject as CellComponentDestructible).AddDestruction(DestructionOnPass);
				}
			}
	    }

		public override void Draw( GameTime gameTime )
		{
			if (ShowDebugVolumes)
			{
				// 24 indices make the 12 edges of a box whose corners are indexed 0-3 on the bottom
				// face and 4-7 on the top.
				short[ ] boxEdgeIndices =
				{
					0, 1, 0, 2, 1, 3, 2, 3,
					0, 4, 1, 5, 2, 6, 3, 7,
					4, 5, 4, 6, 5, 7, 6, 7
				};

				// The world's screen must be a MainGameScreen, because the debug lines share its
				// effect.
				BasicEffect effect = (world.screen as MainGameScreen).effect;

				if (viewable)
				{
					BoundingBox viewBB = absViewBox;

					float bbX = viewBB.Max.X - viewBB.Min.X;
					float bbY = viewBB.Max.Y - viewBB.Min.Y;
					float bbZ = viewBB.Max.Z - viewBB.Min.Z;

					// Corners 0-3 lie on the bottom face in the order min, +X, +Z, +X+Z, and 4-7
					// repeat that order on the top face, which matches the index table.
					VertexPositionNormalColor[ ] boundingVerts = new VertexPositionNormalColor[ 8 ]
					{
						new VertexPositionNormalColor(viewBB.Min, Vector3.Up, Color.Red),
						new VertexPositionNormalColor(viewBB.Min + new Vector3(bbX, 0, 0), Vector3.Up, Color.Red),
						new VertexPositionNormalColor(viewBB.Min + new Vector3(0, 0, bbZ), Vector3.Up, Color.Red),
						new VertexPositionNormalColor(viewBB.Min + new Vector3(bbX, 0, bbZ), Vector3.Up, Color.Red),
						
						new VertexPositionNormalColor(viewBB.Min + new Vector3( 0, bbY,  0), Vector3.Up, Color.Red),
						new VertexPositionNormalColor(viewBB.Min + new Vector3(bbX, bbY,  0), Vector3.Up, Color.Red),
						new VertexPositionNormalColor(viewBB.Min + new Vector3( 0, bbY, bbZ), Vector3.Up, Color.Red),
						new VertexPositionNormalColor(viewBB.Min + new Vector3(bbX, bbY, bbZ), Vector3.Up, Color.Red)
					};

					foreach (EffectPass pass in effect.CurrentTechnique.Passes)
					{
						pass.Apply();
						world.screen.carthage.Device.DrawUserIndexedPrimitives(PrimitiveType.LineList, boundingVerts, 0, 8, boxEdgeIndices, 0, 12, VertexPositionNormalColor.VertexDeclaration);
					}
				}

				if (collisions)
				{
					BoundingBox collisionBB = absCollisionBox;

					float bbX = collisionBB.Max.X - collisionBB.Min.X;
					float bbY = collisionBB.Max.Y - collisionBB.Min.Y;
					float bbZ = collisionBB.Max.Z - collisionBB.Min.Z;

					VertexPositionNormalColor[ ] boundingVerts = new VertexPositionNormalColor[ 8 ]
					{
						new VertexPositionNormalColor(collisionBB.Min, Vector3.Up, Color.Green),
						new VertexPositionNormalColor(collisionBB.Min + new Vector3(bbX, 0, 0), Vector3.Up, Color.Green),
						new VertexPositionNormalColor(collisionBB.Min + new Vector3(0, 0, bbZ), Vector3.Up, Color.Green),
						new VertexPositionNormalColor(collisionBB.Min + new Vector3(bbX, 0, bbZ), Vector3.Up, Color.Green),
						
						new VertexPositionNormalColor(collisionBB.Min + new Vector3( 0, bbY,  0), Vector3.Up, Color.Green),
						new VertexPositionNormalColor(collisionBB.Min + new Vector3(bbX, bbY,  0), Vector3.Up, Color.Green),
						new VertexPositionNormalColor(collisionBB.Min + new Vector3( 0, bbY, bbZ), Vector3.Up, Color.Green),
						new VertexPositionNormalColor(collisionBB.Min + new Vector3(bbX, bbY, bbZ), Vector3.Up, Color.Green)
					};

					foreach (EffectPass pass in effect.CurrentTechnique.Passes)
					{
						pass.Apply();
						world.screen.carthage.Device.DrawUserIndexedPrimitives(PrimitiveType.LineList, boundingVerts, 0, 8, boxEdgeIndices, 0, 12, VertexPositionNormalColor.VertexDeclaration);
					}
				}

				if (interactions)
				{
					BoundingSphere interactionSphere = this.interactionSphere;

					List<VertexPositionNormalColor> verts = new List<VertexPositionNormalColor>();

					// Sixteen meridian rings of sixteen points: the top point (0, radius, 0) is
					// tilted about Z by the point step, then turned about Y by the ring step, so
					// every ring starts at the top.
					for (int y = 0; y < 16; y++)
					{
						float angleY = MathHelper.TwoPi * (y / 16.0f);
						for (int t = 0; t < 16; t++)
						{
							float angleT = MathHelper.TwoPi * (t / 16.0f);
							Vector3 temp = new Vector3(0, interactionSphere.Radius, 0);

							temp = Vector3.Transform(temp, Quaternion.CreateFromAxisAngle(Vector3.UnitZ, angleT));
							temp = Vector3.Transform(temp, Quaternion.CreateFromAxisAngle(Vector3.UnitY, angleY));

							verts.Add(new VertexPositionNormalColor(position + interactionSphere.Center + temp, Vector3.Normalize(temp), Color.Blue));
						}
					}

					// This closing vertex at the top finishes the last ring; the 257 points give
					// 256 line-strip segments, hence Count - 1.
					verts.Add(new VertexPositionNormalColor(position + interactionSphere.Center + new Vector3(0, interactionSphere.Radius, 0), Vector3.Up, Color.Blue));

					foreach (EffectPass pass in effect.CurrentTechnique.Passes)
					{
						pass.Apply();
						world.screen.carthage.GraphicsDevice.DrawUserPrimitives(PrimitiveType.LineStrip, verts.ToArray(), 0, verts.Count - 1, VertexPositionNormalColor.VertexDeclaration);
					}
				}
			}

			// The debug outlines are drawn before the entity itself.
			base.Draw(gameTime);
		}
		#endregion

		#region Debug Commands
        /// <summary>
        /// Bound to the console command in the static constructor; the command's arguments are
        /// ignored.
        /// </summary>
        private static void ToggleEntityDebugVolumes(string[ ] command)
        {
            ShowDebugVolumes = !ShowDebugVolumes;

	        if (ShowDebugVolumes)
            {
                ConsoleScreen.outputStream.WriteLine("Entity debug volumes enabled.");
                return;
            }

        	ConsoleScreen.outputStream.WriteLine("Entity debug volumes disabled.");
        }
		#endregion

		#endregion
	}
}
