// Stand-in for the Carthage engine, which is not to be had: its plain data types.
using Carthage.Utils.Enums;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Carthage.Utils.Enums
{
    /// <summary>Which point of a drawn box sits on its anchor.</summary>
    public enum Alignment { TopLeft, Top, Centre }

    /// <summary>Static draws a texture at its own size; Stretch fills the rectangle.</summary>
    public enum DrawType { Static, Stretch }
}

namespace Carthage.Types
{
    public struct FloatRect
    {
        public float x, y, w, h;

        public FloatRect(float x, float y, float w, float h)
        {
            this.x = x; this.y = y; this.w = w; this.h = h;
        }

        public FloatRect(Vector2 position, Vector2 size)
            : this(position.X, position.Y, size.X, size.Y)
        { }

        public float left { get { return x; } }
        public float top { get { return y; } }
        public float right { get { return x + w; } }
        public float bottom { get { return y + h; } }
        public float width { get { return w; } }
        public float height { get { return h; } }

        public bool Contains(Vector2 point)
        {
            return point.X >= left && point.X < right && point.Y >= top && point.Y < bottom;
        }

        /// <summary>Where a box of the given size sits in this rectangle for an alignment.</summary>
        public Vector2 Align(Vector2 size, Alignment alignment)
        {
            switch (alignment)
            {
                case Alignment.Centre: return new Vector2(x + (w - size.X) / 2, y + (h - size.Y) / 2);
                case Alignment.Top: return new Vector2(x + (w - size.X) / 2, y);
                default: return new Vector2(x, y);
            }
        }
    }

    public class TextData
    {
        public SpriteFont font;
        public string text;
        public Color colour;
        public Alignment alignment;

        public TextData(SpriteFont font, string text)
            : this(font, text, Color.White, Alignment.TopLeft)
        { }

        public TextData(SpriteFont font, string text, Color colour, Alignment alignment)
        {
            this.font = font;
            this.text = text;
            this.colour = colour;
            this.alignment = alignment;
        }
    }

    public class TextureData
    {
        public Texture2D texture;
        public Rectangle? source;
        public SpriteEffects effects;

        public TextureData(Texture2D texture, SpriteEffects effects = SpriteEffects.None)
        {
            this.texture = texture;
            this.effects = effects;
        }

        public TextureData(Texture2D texture, Vector2 sourcePosition, Vector2 sourceSize, SpriteEffects effects = SpriteEffects.None)
            : this(texture, effects)
        {
            source = new Rectangle((int)sourcePosition.X, (int)sourcePosition.Y, (int)sourceSize.X, (int)sourceSize.Y);
        }
    }

    public class PosData2D
    {
        public Vector2 Position;
        public float Rotation;

        public PosData2D(Vector2 position, float rotation)
        {
            Position = position;
            Rotation = rotation;
        }
    }

    public class PosData3D
    {
        public Vector3 Position;
        public float Yaw, Pitch, Roll;

        public PosData3D(Vector3 position, float yaw, float pitch, float roll)
        {
            Position = position;
            Yaw = yaw;
            Pitch = pitch;
            Roll = roll;
        }
    }
}
