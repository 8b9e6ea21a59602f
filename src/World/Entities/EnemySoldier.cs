/*
 * Runs an enemy figure that queues attack jobs against any Soldier inside its detection sphere and
 * processes those jobs one at a time. It stays snapped to the terrain and turns to face the
 * camera. Morale drifts down with the destruction of the cell the soldier stands in, and AddMorale
 * pushes it either way. Very low morale kills the soldier through DoDamage; very high morale
 * replaces it with a Soldier. Death removes it, spawns gibs and plays a sound cue. Drawing renders
 * a body quad and a tilted gun quad using the screen's shared effect.
 */
using System;
using System.Collections.Generic;
using Carthage.NBTLib.Tags;
using Carthage.World;
using Carthage.World.Entities;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NapalmMorning.AI;
using NapalmMorning.Screens;
using NapalmMorning.World.CellComponents;
using NapalmMorning.AI.Tasks;

namespace NapalmMorning.World.Entities
{
    public class EnemySoldier : DestructingEntity
    {
        public static Texture2D BaseTexture;
        public static Texture2D GunTexture;

        public static Random rand = new Random();

        /// <summary>
        /// The body quad is 0.9 wide and 1.8 tall and stands on the origin. It samples only the
        /// left half of BaseTexture, with U running from 0 to 0.5.
        /// </summary>
        private static VertexPositionNormalTexture[] baseVerts = new VertexPositionNormalTexture[] {
            new VertexPositionNormalTexture(new Vector3(0.45f, 0f, 0f), Vector3.UnitZ, new Vector2(0.5f, 1)),
			new VertexPositionNormalTexture(new Vector3(-0.45f, 0f, 0f), Vector3.UnitZ, new Vector2(0, 1)),
			new VertexPositionNormalTexture(new Vector3(0.45f, 1.8f, 0f), Vector3.UnitZ, new Vector2(0.5f, 0)),
			new VertexPositionNormalTexture(new Vector3(-0.45f, 1.8f, 0f), Vector3.UnitZ, new Vector2(0, 0))
		};
        /// <summary>
        /// The gun quad sits 0.1 in front of the body plane. Draw tilts and shifts it with its own
        /// world matrix.
        /// </summary>
        private static VertexPositionNormalTexture[] gunVerts = new VertexPositionNormalTexture[] {
            new VertexPositionNormalTexture(new Vector3(0.6f, 0.6f, 0.1f), Vector3.UnitZ, new Vector2(1f, 0.5f)),
            new VertexPositionNormalTexture(new Vector3(-0.6f, 0.6f, 0.1f), Vector3.UnitZ, new Vector2(0f, 0.5f)),
			new VertexPositionNormalTexture(new Vector3(0.6f, 1.2f, 0.1f), Vector3.UnitZ, new Vector2(1f, 0f)),
			new VertexPositionNormalTexture(new Vector3(-0.6f, 1.2f, 0.1f), Vector3.UnitZ, new Vector2(0f, 0f))
		};
        
        public Queue<Job> Jobs
        {
            get;
            private set;
        }

        public float Morale
        {
            get;
            private set;
        }

        public float Health
        {
            get;
            private set;
        }

        public static float DetectionRadius = 32;
        public static float BulletSpeed = 32;

        public EnemySoldier(WorldPlanar world, Vector3 position, Vector3 rotation)
            : base(world, "EnemySoldier", position, rotation, 0.0f, 10.0f, 0f, 0f)
        {
            collisionBox = new BoundingBox(new Vector3(-0.45f, 0f, -0.45f), new Vector3(0.45f, 1.8f, 0.45f));
            collisions = true;
            viewBox = new BoundingBox(new Vector3(-0.45f, 0f, -0.45f), new Vector3(0.45f, 1.8f, 0.45f));
            viewable = true;

            // The sphere is centered at head height. Its radius is read from DetectionRadius here,
            // so changing that static later only affects soldiers created afterwards.
            interactionSphere = new BoundingSphere(new Vector3(0, 1.8f, 0), DetectionRadius);
            interactions = true;

            Jobs = new Queue<Job>();

            Morale = 0;
            Health = 100;
        }

        public override Entity Clone()
        {
            return new EnemySoldier(world, this.position, this.rotation);
        }

        public void AddMorale(float amount, bool positive = true)
        {
            // Morale is kept within -1 to 1. Example: at 0.85, AddMorale(0.1) gives 0.95, which is
            // above 0.9, so this soldier is swapped for a Soldier. AddMorale(2, false) clamps to
            // -1 and kills it.
            Morale = MathHelper.Clamp(Morale + (positive ? amount : -amount), -1, 1);

            if (Morale < -0.9f)
            {
                // 9001 is far above the starting Health of 100, so from full health this drives
                // Health below zero.
                DoDamage(9001);
            }
            else if (Morale > 0.9f)
            {
                // The replacement Soldier takes this soldier's current position and rotation.
                world.entityManager.Rem(this);
                world.entityManager.Add(new Soldier(world, position, rotation));
            }
        }

        public void DoDamage(float amount)
        {
            Health -= amount;
            
            // The check is strictly below zero, so damage that leaves Health at exactly 0 does not
            // kill.
            if (Health < 0)
            {
                world.entityManager.Rem(this);

                if (Soldier.LudicrousGibsMode)
                {
                    // LudicrousGibsMode raises the gib count from 8 to 32. Each gib spawns one
                    // unit above the soldier's feet.
                    for (int i = 0; i < 32; i++)
                    {
                        world.entityManager.Add(new Gib(world, position + Vector3.Up));
                    }
                }
                else
                {
                    for (int i = 0; i < 8; i++)
                    {
                        world.entityManager.Add(new Gib(world, position + Vector3.Up));
                    }
                }

                ((MainGameScreen)world.screen).soundBank.PlayCue("Death");
            }
        }

        public void Shoot(Vector3 direction)
        {
            // Each call has a 2.5% chance to fire, so a caller running it every update fires about
            // once per 40 calls.
            if (rand.NextDouble() < 0.025f)
            {
                // The bullet starts at a height of 0.9 and 2 units along direction, beyond the
                // soldier's own 0.45 half-width collision box. Its velocity is direction times
                // BulletSpeed.
                world.entityManager.Add(new Bullet(world,
                    position + new Vector3(0, 0.9f, 0) + direction*2,
                    direction * BulletSpeed));
                ((MainGameScreen)world.screen).soundBank.PlayCue("Gunshot");
            }
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            // Changes Morale directly and skips AddMorale, so the clamp and the death and defect
            // checks are not applied here; they run at the next AddMorale, such as from Q.
            Morale += world.GetCellHigh(new Vector2(position.X, position.Z)).Destruction * -0.001f;

            // A new attack job is queued for each Soldier in range on every update, so the queue
            // keeps growing while a target stays in range.
            foreach(var obj in interactionRangeObjects)
            {
                if(obj is Soldier)
                {
                    AddJob(new Job(new TaskEnemyAttack(this, obj)));
                }
            }

            // Only the head job runs. A finished head job is dequeued on one update, and the next
            // job starts processing on the following update.
            if (Jobs.Count > 0 && Jobs.Peek().state != Job.jobState.finished)
            {
                Jobs.Peek().ProcessJob();
            }
            else if (Jobs.Count > 0 && Jobs.Peek().state == Job.jobState.finished)
            {
                Jobs.Dequeue();
            }

            // The height comes from the generator at the current X and Z, scaled by the ground's
            // heightMult, so the soldier stays on the terrain surface.
            position.Y = world.generator.GetValue(position.X, position.Z, 0) * ComponentGeneratorGround.heightMult;

            // Atan2(X, Z) of the offset to the camera gives the Y rotation that turns the quad's
            // +Z normal toward the lens.
            Vector3 faceDir = world.viewPort.GetLensPosition() - position;
            rotation.Y = (float)Math.Atan2(faceDir.X, faceDir.Z);
        }

        public override void Draw(GameTime gameTime)
        {
            BasicEffect effect = ((MainGameScreen)world.screen).effect;
            effect.VertexColorEnabled = false;
            effect.LightingEnabled = false;
            effect.TextureEnabled = true;
            effect.World = Matrix.CreateRotationY(rotation.Y) * Matrix.CreateTranslation(position);
            effect.Texture = BaseTexture;
            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Apply();
                world.screen.carthage.GraphicsDevice.DrawUserPrimitives<VertexPositionNormalTexture>(PrimitiveType.TriangleStrip, baseVerts, 0, 2);
            }
            effect.Texture = GunTexture;
            // The matrices apply right to left: the gun is tilted 30 degrees about Z, shifted 0.5
            // to the left, and then given the body's yaw and position so it moves with the body.
            effect.World = Matrix.CreateRotationZ(MathHelper.ToRadians(-30)) * Matrix.CreateTranslation(new Vector3(-0.5f, 0.0f, 0.0f)) * Matrix.CreateRotationY(rotation.Y) * Matrix.CreateTranslation(position);
            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Apply();
                world.screen.carthage.GraphicsDevice.DrawUserPrimitives<VertexPositionNormalTexture>(PrimitiveType.TriangleStrip, gunVerts, 0, 2);
            }
            // Restores vertex color and lighting on the shared effect for whatever draws next.
            effect.World = Matrix.Identity;
            effect.TextureEnabled = false;
            effect.LightingEnabled = true;
            effect.VertexColorEnabled = true;

            base.Draw(gameTime);
        }

        public void AddJob(Job item)
        {
            Jobs.Enqueue(item);
        }
    }
}
