// Stand-in for the Carthage engine, which is not to be had: the images, labels and buttons that
// menu screens are made of.
using Carthage.Graphics;
using Carthage.Types;
using Carthage.Utils.Enums;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Carthage.Screens.ScreenComponents
{
    public abstract class ScreenComponent
    {
        public MenuScreen screen;
        public float layer;

        protected ScreenComponent(MenuScreen screen, float layer)
        {
            this.screen = screen;
            this.layer = layer;
        }

        public abstract void Draw(SpriteBatch spriteBatch);
    }

    public class ScreenImage : ScreenComponent
    {
        public TextureData textureData;
        public FloatRect rect;
        public Color colour;
        public float rotation;
        public DrawType drawType;
        public Alignment alignment;

        public ScreenImage(MenuScreen screen, TextureData textureData, FloatRect rect, Color colour,
            float rotation = 0, float layer = 0, DrawType drawType = DrawType.Stretch, Alignment alignment = Alignment.TopLeft)
            : base(screen, layer)
        {
            this.textureData = textureData;
            this.rect = rect;
            this.colour = colour;
            this.rotation = rotation;
            this.drawType = drawType;
            this.alignment = alignment;
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            spriteBatch.DrawTexture(textureData, rect, colour, rotation, drawType, alignment);
        }
    }

    public class ScreenLabel : ScreenComponent
    {
        public TextData textData;
        public PosData2D position;

        public ScreenLabel(MenuScreen screen, TextData textData, PosData2D position, float layer)
            : base(screen, layer)
        {
            this.textData = textData;
            this.position = position;
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            spriteBatch.DrawAlignedText(position.Position, textData);
        }
    }
}

namespace Carthage.Screens.ScreenComponents.MenuControls
{
    /// <summary>A screen component that follows the mouse: its screen hears when it is released over it.</summary>
    public abstract class MenuControl : ScreenComponent
    {
        public FloatRect bounds;
        public bool mouseOver, leftDrag, rightDrag;

        protected MenuControl(MenuScreen screen, FloatRect bounds, float layer)
            : base(screen, layer)
        {
            this.bounds = bounds;
        }

        internal void Hover(MouseState mState)
        {
            mouseOver = bounds.Contains(new Vector2(mState.X, mState.Y));
            leftDrag = mouseOver && mState.LeftButton == ButtonState.Pressed;
            rightDrag = mouseOver && mState.RightButton == ButtonState.Pressed;
        }
    }

    public class MenuButton : MenuControl
    {
        public TextureData defaultTexture, mouseOverTexture, leftDragTexture, rightDragTexture;
        public TextData textData;

        public float layerDepth
        {
            get { return layer; }
            set { layer = value; }
        }

        public MenuButton(MenuScreen screen, PosData2D topLeft, Vector2 size, TextData textData)
            : base(screen, new FloatRect(topLeft.Position, size), 0)
        {
            this.textData = textData;
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            TextureData frame = leftDrag ? leftDragTexture : rightDrag ? rightDragTexture : mouseOver ? mouseOverTexture : defaultTexture;
            if (frame != null)
                spriteBatch.DrawTexture(frame, bounds, Color.White, 0, DrawType.Stretch, Alignment.TopLeft);
            spriteBatch.DrawAlignedText(bounds, textData);
        }
    }
}
