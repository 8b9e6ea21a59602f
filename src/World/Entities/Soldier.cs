/*
 * Runs an AI-driven billboard soldier. It works through a queue of Jobs one at a time, has a
 * random chance per Shoot call to fire a bullet or flame, and tracks Morale and Health. When
 * Health falls below zero it removes itself, spawns gibs and plays a death sound. Each soldier
 * creates and registers a SoldierFloatie companion in its constructor and removes it on death.
 * Update processes jobs, then snaps to the terrain and faces the camera. Draw renders a body quad
 * and a tilted weapon quad through the shared effect. The static constructor registers a console
 * command that toggles extra gibs.
 */
using System;
using System.Collections.Generic;
using Carthage.Screens;
using Carthage.Types;
using Carthage.World;
using Carthage.World.Entities;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using NapalmMorning.AI;
using NapalmMorning.Screens;
using NapalmMorning.World.CellComponents;
using Carthage.Utils.Enums;
using Carthage.Registries;

namespace NapalmMorning.World.Entities
{
    public class Soldier : DestructingEntity
    {
        /// <summary>
        /// Static, so one toggle changes the gib count for every soldier.
        /// </summary>
        public static bool LudicrousGibsMode = false;
        public Queue<Job> Jobs { get; private set; }
        public static Random rand = new Random();
        public static Texture2D BaseTexture;
        public static Texture2D GunTexture;
        public static Texture2D FlameThrowerTexture;
        public bool Flamethrower { get; set; }
        private static VertexPositionNormalTexture[] baseVerts = new VertexPositionNormalTexture[4] {
            new VertexPositionNormalTexture(new Vector3(0.45f, 0.0f, 0.0f), Vector3.UnitZ, new Vector2(0.5f, 1.0f)),
            new VertexPositionNormalTexture(new Vector3(-0.45f, 0.0f, 0.0f), Vector3.UnitZ, new Vector2(0.0f, 1.0f)),
            new VertexPositionNormalTexture(new Vector3(0.45f, 1.8f, 0.0f), Vector3.UnitZ, new Vector2(0.5f, 0.0f)),
            new VertexPositionNormalTexture(new Vector3(-0.45f, 1.8f, 0.0f), Vector3.UnitZ, new Vector2(0.0f, 0.0f)),
        };
        /// <summary>
        /// The weapon quad is 1.2 wide and spans heights 0.6 to 1.2, set 0.1 forward in Z so it
        /// draws in front of the body, with V covering the top half of the texture.
        /// </summary>
        private static VertexPositionNormalTexture[] gunVerts = new VertexPositionNormalTexture[4] {
            new VertexPositionNormalTexture(new Vector3(0.6f, 0.6f, 0.1f), Vector3.UnitZ, new Vector2(1.0f, 0.5f)),
            new VertexPositionNormalTexture(new Vector3(-0.6f, 0.6f, 0.1f), Vector3.UnitZ, new Vector2(0.0f, 0.5f)),
            new VertexPositionNormalTexture(new Vector3(0.6f, 1.2f, 0.1f), Vector3.UnitZ, new Vector2(1.0f, 0.0f)),
            new VertexPositionNormalTexture(new Vector3(-0.6f, 1.2f, 0.1f), Vector3.UnitZ, new Vector2(0.0f, 0.0f)),
        };
        public static float BulletSpeed = 32.0f;
        public static float FlameSpeed = 16.0f;
        public static float FlameLift = 4.0f;
        public float Morale { get; private set; }

        public float Health { get; private set; }

        public SoldierFloatie Floatie { get; private set; }

        public Soldier(WorldPlanar world, Vector3 position, Vector3 rotation)
            : base(world, "Soldier", position, rotation,0.00001f, 8.0f, 0.0f, 2.0f)
        {
            this.collisionBox = new BoundingBox(new Vector3(-0.45f, 0.0f, -0.45f), new Vector3(0.45f, 1.8f, 0.45f));
            this.collisions = true;
            this.viewBox = new BoundingBox(new Vector3(-0.45f, 0.0f, -0.45f), new Vector3(0.45f, 1.8f, 0.45f));
            this.viewable = true;
            this.Jobs = new Queue<Job>();
            this.Morale = 0.0f;
            this.Health = 100.0f;
            // Clone goes through this constructor, so a cloned soldier gets its own new floatie.
            this.Floatie = new SoldierFloatie(world, this);
            this.world.entityManager.Add(this.Floatie);
        }

        public override Entity Clone()
        {
            return new Soldier(this.world, this.position, this.rotation);
        }

        public void AddMorale(float amount, bool positive = true)
        {
            // A false flag subtracts the amount; the result is clamped to [-1, 1], so 0.8 plus 0.5
            // gives 1.0.
            this.Morale = MathHelper.Clamp(this.Morale + (positive ? amount : -amount), -1.0f, 1.0f);
        }

        public void DoDamage(float amount)
        {
            this.Health -= amount;
            // Death needs strictly negative health: from 100, a hit of 100 leaves 0 alive, and any
            // further damage kills.
            if (Health < 0.0f)
            {
                // The floatie is removed together with the soldier, since the constructor added it
                // separately.
                this.world.entityManager.Rem(this);
                this.world.entityManager.Rem(this.Floatie);
                if (Soldier.LudicrousGibsMode)
                {
                    // All gibs spawn one unit above the feet: 32 in ludicrous mode, 8 otherwise.
                    for (int i = 0; i < 32; i++)
                    {
                        this.world.entityManager.Add(new Gib(this.world, this.position + Vector3.Up));
                    }
                }
                else
                {
                    for (int i = 0; i < 8; i++)
                    {
                        this.world.entityManager.Add(new Gib(this.world, this.position + Vector3.Up));
                    }
                }
                (this.world.screen as MainGameScreen).soundBank.PlayCue("Death");
            }
        }

        public void Shoot(Vector3 direction)
        {
            // Each call fires with a 2.5% chance, so a caller invoking it once per update averages
            // one shot every 40 updates.
            if (rand.NextDouble() < 0.025f)
            {
                if (this.Flamethrower)
                {
                    Vector3 flameVelocity = direction * FlameSpeed;
        			// Adds jitter in [-1, 1) on each axis before the lift; direction (1, 0, 0)
        			// yields roughly (16 ± 1, 4 ± 1, ± 1).
        			flameVelocity += new Vector3((float)Soldier.rand.NextDouble() * 2.0f - 1.0f, (float)Soldier.rand.NextDouble() * 2.0f - 1.0f, (float)Soldier.rand.NextDouble() * 2.0f - 1.0f);
                    flameVelocity.Y += FlameLift;
        			// Spawns at chest height, two units along the direction, which for a unit
        			// direction lies outside the 0.45 half-width collision box.
        			this.world.entityManager.Add(new Flame(this.world, position + new Vector3(0.0f, 0.9f, 0.0f) + direction*2.0f, flameVelocity));
                    // Morale shrinks multiplicatively, 2% per flame and 1% per bullet, so positive
                    // and negative values both drift toward 0.
                    this.Morale *= 0.98f;
                }
                else
                {
                    (this.world.screen as MainGameScreen).soundBank.PlayCue("Gunshot");
                    Vector3 bulletVelocity = direction * BulletSpeed;
        			this.world.entityManager.Add(new Bullet(this.world, position + new Vector3(0f, 0.9f, 0f) + direction*2.0f, bulletVelocity));
                    this.Morale *= 0.99f;
                }
                
            }
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            // Only one job is handled per update: an unfinished front job is processed, a finished
            // one is dropped, and the next job starts on the following update.
            if (this.Jobs.Count > 0 && this.Jobs.Peek().state != Job.jobState.finished)
            {
                this.Jobs.Peek().ProcessJob();
            }
            else if (this.Jobs.Count > 0 && this.Jobs.Peek().state == Job.jobState.finished)
            {
                this.Jobs.Dequeue();
            }

            // Set after base.Update has moved the soldier, so the terrain sample at the new
            // position decides the height.
            this.position.Y = this.world.generator.GetValue(this.position.X, this.position.Z, 0) * ComponentGeneratorGround.heightMult;

            Vector3 cameraDisplacement = this.world.viewPort.GetLensPosition() - this.position;
            this.rotation.Y = (float)Math.Atan2(cameraDisplacement.X, cameraDisplacement.Z);
        }

        public override void Draw(GameTime gameTime)
        {
            BasicEffect effect = (this.world.screen as MainGameScreen).effect;
            effect.VertexColorEnabled = false;
            effect.LightingEnabled = false;
            effect.TextureEnabled = true;

            effect.World = Matrix.CreateRotationY(this.rotation.Y) * Matrix.CreateTranslation(this.position);
            effect.Texture = BaseTexture;

            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Apply();
                this.world.screen.carthage.GraphicsDevice.DrawUserPrimitives<VertexPositionNormalTexture>(PrimitiveType.TriangleStrip, baseVerts, 0, 2);
            }

            effect.Texture = this.Flamethrower ? FlameThrowerTexture : GunTexture;
            // Matrices apply left to right: tilt the weapon quad 30 degrees about Z, shift it 0.5
            // to the side, then apply the body's yaw and position so it turns with the billboard.
            effect.World = Matrix.CreateRotationZ(MathHelper.ToRadians(-30.0f)) * Matrix.CreateTranslation(new Vector3(-0.5f, 0.0f, 0.0f)) *  Matrix.CreateRotationY(this.rotation.Y) * Matrix.CreateTranslation(this.position);
            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Apply();
                this.world.screen.carthage.GraphicsDevice.DrawUserPrimitives<VertexPositionNormalTexture>(PrimitiveType.TriangleStrip, gunVerts, 0, 2);
            }

            // Restores the lit, vertex-coloured state that other users of the shared effect
            // expect.
            effect.World = Matrix.Identity;
            effect.TextureEnabled = false;
            effect.LightingEnabled = true;
            effect.VertexColorEnabled = true;
            base.Draw(gameTime);
        }

        /// <summary>
        /// Jobs run in first-in, first-out order, one at a time, through Update.
        /// </summary>
        public void AddJob(Job item)
        {
            this.Jobs.Enqueue(item);
        }

        /// <summary>
        /// Ignores its arguments, flips the static flag and reports the new state to the console.
        /// </summary>
        static void ToggleLudicrousGibs(String[] command)
        {
            Soldier.LudicrousGibsMode = !Soldier.LudicrousGibsMode;
            if (Soldier.LudicrousGibsMode)
            {
                ConsoleScreen.outputStream.WriteLine("Ludicrous Gibs enabled.");
            }
            else
            {
                ConsoleScreen.outputStream.WriteLine("Ludicrous Gibs disabled.");
            }
        }

        /// <summary>
        /// Runs before the first use of the Soldier type, so the command only exists once the class
        /// has been touched.
        /// </summary>
        static Soldier()
        {
            CommandRegistry.Add("toggleludicrousgibs", ToggleLudicrousGibs);
        }
    }
}
