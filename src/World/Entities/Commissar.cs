/*
 * Runs a keyboard-driven billboard figure. Each Update blends Joy toward the destruction of the
 * cell underneath and turns WASD into camera-relative velocity. After base movement it snaps the
 * height to the terrain generator and turns the quad to face the camera. Draw renders one textured
 * quad through the main game screen's shared BasicEffect and resets that effect's flags
 * afterwards. An interaction sphere of CommandRadius around the chest is set up at construction.
 */
using System;
using Carthage.World;
using Carthage.World.Entities;
using Carthage.Types;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using NapalmMorning.World.CellComponents;
using NapalmMorning.Screens;

namespace NapalmMorning.World.Entities
{
    public class Commissar : DestructingEntity
    {
        public float Joy { get; set; }
        public float Health { get; set; }
        private KeyboardState lkbs;
        /// <summary>
        /// A 0.9-wide, 1.8-tall quad standing on its origin, ordered as a two-triangle strip; U
        /// runs only 0 to 0.5, so the left half of the texture is shown.
        /// </summary>
        private static VertexPositionNormalTexture[] baseVerts = new VertexPositionNormalTexture[4] {
            new VertexPositionNormalTexture(new Vector3(0.45f, 0.0f, 0.0f), Vector3.UnitZ, new Vector2(0.5f, 1.0f)),
            new VertexPositionNormalTexture(new Vector3(-0.45f, 0.0f, 0.0f), Vector3.UnitZ, new Vector2(0.0f, 1.0f)),
            new VertexPositionNormalTexture(new Vector3(0.45f, 1.8f, 0.0f), Vector3.UnitZ, new Vector2(0.5f, 0.0f)),
            new VertexPositionNormalTexture(new Vector3(-0.45f, 1.8f, 0.0f), Vector3.UnitZ, new Vector2(0.0f, 0.0f)),
        };
        public static float CommandRadius = 16.0f;
        public static Texture2D BaseTexture;
        public Commissar(WorldPlanar world, Vector3 position, Vector3 rotation)
            : base(world, "Commissar", position, rotation, 0.00001f, 8.0f, 0.0f, 0.0f)
        {
            this.collisionBox = new BoundingBox(new Vector3(-0.45f, 0.0f, -0.45f), new Vector3(0.45f, 1.8f, 0.45f));
            this.collisions = true;
            this.viewBox = new BoundingBox(new Vector3(-0.45f, 0.0f, -0.45f), new Vector3(0.45f, 1.8f, 0.45f));
            this.viewable = true;
            // Centred at chest height 0.9; CommandRadius is read only here, so changing it later
            // affects only commissars created afterwards.
            this.interactionSphere = new BoundingSphere(new Vector3(0.0f, 0.9f, 0.0f), CommandRadius);
            this.interactions = true;
            this.Joy = 0.0f;
            this.Health = 100.0f;
        }
        public override Entity Clone()
        {
            return new Commissar(this.world, this.position, this.rotation);
        }
        public override void Update(GameTime gameTime)
        {
            // A lerp factor of 0.1 moves Joy a tenth of the remaining gap each update: toward a
            // destruction of 1 from 0 it goes 0.1, 0.19, 0.271.
            this.Joy = MathHelper.Lerp(Joy, this.world.GetCellHigh(new Vector2(position.X, position.Z)).Destruction, 0.1f);
            KeyboardState kbs = Keyboard.GetState();
            // W and S drive Z, A and D drive X, so opposite keys cancel to zero and leave the
            // entity stopped.
            Vector3 keyboardMovement = new Vector3();
            if (kbs.IsKeyDown(Keys.W))
            {
                keyboardMovement.Z -= 1.0f;
            }
            if (kbs.IsKeyDown(Keys.A))
            {
                keyboardMovement.X -= 1.0f;
            }
            if (kbs.IsKeyDown(Keys.S))
            {
                keyboardMovement.Z += 1.0f;
            }
            if (kbs.IsKeyDown(Keys.D))
            {
                keyboardMovement.X += 1.0f;
            }
            if (keyboardMovement.LengthSquared() > 0.0f)
            {
                // Normalising keeps diagonals at the same speed; W+D becomes about (0.707, 0,
                // -0.707) before scaling by 5.
                keyboardMovement.Normalize();
                // Rotating about the up axis by a quarter turn minus the camera yaw turns
                // screen-relative input into world direction.
                this.velocity = Vector3.Transform(keyboardMovement * 5.0f, Quaternion.CreateFromAxisAngle(Vector3.Up, MathHelper.PiOver2 - world.viewPort.Location.Yaw));
            }
            else
            {
                this.velocity = Vector3.Zero;
            }

            base.Update(gameTime);
            // Applied after base.Update has moved the entity, so the terrain sample at the new X
            // and Z sets the final height.
            this.position.Y = this.world.generator.GetValue(this.position.X, this.position.Z, 0) * ComponentGeneratorGround.heightMult;
            Vector3 cameraDisplacement = this.world.viewPort.GetLensPosition() - this.position;
            // Atan2 of the X and Z offsets yaws the quad so its +Z face points at the camera lens.
            this.rotation.Y = (float)Math.Atan2(cameraDisplacement.X, cameraDisplacement.Z);
            this.lkbs = kbs;
        }

        public override void Draw(GameTime gameTime)
        {
            // The shared effect lives on MainGameScreen, so the world's screen must be one.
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

            // Restores the lit, vertex-coloured state that the effect's other users share.
            effect.World = Matrix.Identity;
            effect.TextureEnabled = false;
            effect.LightingEnabled = true;
            effect.VertexColorEnabled = true;
            base.Draw(gameTime);
        }
    }
}
