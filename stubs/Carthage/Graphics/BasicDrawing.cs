// Stand-in for the Carthage engine, which is not to be had: its 2D drawing helpers.
using Carthage.Types;
using Carthage.Utils.Enums;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Carthage.Graphics
{
    public static class BasicDrawing
    {
        public static Vector2 screenSize, screenCentre;
        internal static Texture2D pixel;

        internal static void SetScreenSize(Viewport viewport)
        {
            screenSize = new Vector2(viewport.Width, viewport.Height);
            screenCentre = screenSize / 2;
        }

        public static void DrawAlignedText(this SpriteBatch spriteBatch, Vector2 anchor, TextData textData)
        {
            spriteBatch.DrawAlignedText(new FloatRect(anchor, Vector2.Zero), textData);
        }

        /// <summary>Draws the text where its alignment puts it in the rectangle.</summary>
        public static void DrawAlignedText(this SpriteBatch spriteBatch, FloatRect rect, TextData textData)
        {
            Vector2 size = textData.font.MeasureString(textData.text);
            spriteBatch.DrawString(textData.font, textData.text, rect.Align(size, textData.alignment), textData.colour);
        }

        public static void DrawColouredFRect(this SpriteBatch spriteBatch, FloatRect rect, Color colour)
        {
            spriteBatch.Draw(pixel, new Rectangle((int)rect.x, (int)rect.y, (int)rect.w, (int)rect.h), colour);
        }

        public static void DrawTexture(this SpriteBatch spriteBatch, TextureData textureData, FloatRect rect, Color colour,
            float rotation, DrawType drawType, Alignment alignment)
        {
            Rectangle source = textureData.source ?? textureData.texture.Bounds;
            Vector2 size = drawType == DrawType.Stretch ? new Vector2(rect.w, rect.h) : new Vector2(source.Width, source.Height);
            Vector2 position = rect.Align(size, alignment);
            spriteBatch.Draw(textureData.texture, new Rectangle((int)position.X, (int)position.Y, (int)size.X, (int)size.Y), source,
                colour, rotation, Vector2.Zero, textureData.effects, 0);
        }
    }
}
