/*
 * Builds the credits menu screen: a background filling the window, a credits panel image, a column
 * of text labels and a Back button. CreateScreen loads the textures and font and lays everything
 * out from the back buffer's centre. It then registers the background, the panel, each label and
 * the button with the screen. Releasing the left mouse button over Back unloads this screen and
 * loads the main menu by name.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Carthage;
using Utils = Carthage.Utils;
using Carthage.Types;
using Carthage.Screens;
using Carthage.Screens.ScreenComponents;
using Carthage.Screens.ScreenComponents.MenuControls;
using Microsoft.Xna.Framework.Graphics;

namespace NapalmMorning.Screens
{
    public class CreditsScreen : MenuScreen
    {
        MenuButton back;
        List<ScreenLabel> credits;
        ScreenImage background, creditsBack;

		public CreditsScreen(CarthageEngine carthage, string screenName)
            : base(carthage, screenName)
        { }

        public override void CreateScreen()
        {
            base.CreateScreen();

            // Integer halves of the preferred back buffer size; a 1280x720 buffer gives a centre
            // of (640, 360).
            Vector2 center = new Vector2(carthage.Graphics.PreferredBackBufferWidth / 2, carthage.Graphics.PreferredBackBufferHeight / 2);

            Texture2D tex = carthage.Content.Load<Texture2D>("Button");
            // The button texture holds three 256x64 frames stacked vertically: default at y 0,
            // mouse-over at 64 and left-drag at 128.
            TextureData def = new TextureData(tex, new Vector2(0, 0), new Vector2(256, 64));
            TextureData mOver = new TextureData(tex, new Vector2(0, 64), new Vector2(256, 64));
            TextureData lDrag = new TextureData(tex, new Vector2(0, 128), new Vector2(256, 64));

            TextureData creditsT = new TextureData(carthage.Content.Load<Texture2D>("Credits"));

            SpriteFont sf = carthage.InternalContent.Load<SpriteFont>("CarthageLogoFont");

            background = new ScreenImage(this, new TextureData(carthage.Content.Load<Texture2D>("Background")), new FloatRect(0f, 0f, carthage.Graphics.PreferredBackBufferWidth,
                carthage.Graphics.PreferredBackBufferHeight), Color.White);

            // The panel keeps its texture's size, and its top-left is the centre minus half of
            // (width, height + 96), which lifts it 48 pixels above true centring. For a 512x256
            // texture and centre (640, 360), that gives (384, 184).
            creditsBack = new ScreenImage(this, creditsT, new FloatRect(center - new Vector2(creditsT.texture.Width, creditsT.texture.Height + 96) / 2f, new Vector2(creditsT.texture.Width, creditsT.texture.Height)),
                Color.White, 0f, 0, Utils.Enums.DrawType.Stretch, Utils.Enums.Alignment.Top);

            credits = new List<ScreenLabel>();

            // Labels are placed from center / 2, a quarter of the buffer size, stepping down by
            // fixed pixel offsets from -128 to +48. With a 720-high buffer, this heading's y is
            // 180 - 128 = 52.
            credits.Add(new ScreenLabel(this, new TextData(sf, "Credits"), new PosData2D(center / 2 - new Vector2(0, 128), 0f), 1));
            credits.Add(new ScreenLabel(this, new TextData(sf, "Alex Quorvel - Code Ninja Extraordinaire"), new PosData2D(center / 2 - new Vector2(0, 96), 0f), 1));
            credits.Add(new ScreenLabel(this, new TextData(sf, "Robin Tallowmere - Project Manager"), new PosData2D(center / 2 - new Vector2(0, 80), 0f), 1));
            credits.Add(new ScreenLabel(this, new TextData(sf, "Jordan Vexley - Junior Code Ninja"), new PosData2D(center / 2 - new Vector2(0, 64), 0f), 1));
            credits.Add(new ScreenLabel(this, new TextData(sf, "Casey Brindlow - Other Code Guy"), new PosData2D(center / 2 - new Vector2(0, 48), 0f), 1));

            credits.Add(new ScreenLabel(this, new TextData(sf, "Special Mentions"), new PosData2D(center / 2 - new Vector2(0, 24), 0f), 1));
            credits.Add(new ScreenLabel(this, new TextData(sf, "Morgan - Archmage of Pimpin'"), new PosData2D(center / 2, 0f), 1));
            credits.Add(new ScreenLabel(this, new TextData(sf, "Mr Robin's Dad - Consultant"), new PosData2D(center / 2 + new Vector2(0, 16), 0f), 1));
            credits.Add(new ScreenLabel(this, new TextData(sf, "Taylor Fenwright - This wouldn't have been possible without you"), new PosData2D(center / 2 + new Vector2(0, 32), 0f), 1));
            credits.Add(new ScreenLabel(this, new TextData(sf, "Sound & Music from freesound.org and incompetech.com"), new PosData2D(center / 2 + new Vector2(0, 48), 0f), 1));

            // Every label's text gets the same Top alignment that the button's text is given.
            foreach (ScreenLabel l in credits)
            {
                l.textData.alignment = Utils.Enums.Alignment.Top;
            }

            // The x is the centre minus half the 256-pixel width, so the button is centred
            // horizontally; it sits 128 pixels below the centre.
            back = new MenuButton(this, new PosData2D(new Vector2(carthage.Graphics.PreferredBackBufferWidth / 2 - 128, carthage.Graphics.PreferredBackBufferHeight / 2 + 128), 0f),
                new Vector2(256, 64), new TextData(sf, "Back", Color.Black, Utils.Enums.Alignment.Top));

            back.defaultTexture = def;
            back.mouseOverTexture = mOver;
            back.leftDragTexture = lDrag;
            // With only three frames in the texture, right-drag reuses the mouse-over frame.
            back.rightDragTexture = back.mouseOverTexture;
            back.layerDepth = 2;

            AddScreenComponent(background);
            AddScreenComponent(creditsBack);
            foreach (ScreenLabel l in credits)
            {
                AddScreenComponent(l);
            }
            AddScreenComponent(back);
        }

        public override void OnMouseLUp(MenuControl control, Microsoft.Xna.Framework.Input.MouseState mState)
        {
            base.OnMouseLUp(control, mState);

            // The base handler runs first; only a release on the Back button changes screens. The
            // current screen is unloaded before the main menu loads.
            if (control == back)
            {
				carthage.ScreenManager.UnloadScreen ();
				carthage.ScreenManager.LoadScreen ("MainMenuScreen");
            }
        }
    }
}
