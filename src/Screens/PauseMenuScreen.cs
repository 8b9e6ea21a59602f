using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Carthage;
using Carthage.Types;
using Carthage.Screens;
using Carthage.Screens.ScreenComponents;
using Carthage.Screens.ScreenComponents.MenuControls;
using Carthage.Utils.Enums;

namespace NapalmMorning.Screens
{
    /// <summary>
    /// Loaded over the game when Escape is pressed. The game beneath stops while it shows: Resume
    /// returns to it, Main Menu leaves it for the main menu.
    /// </summary>
    public class PauseMenuScreen : MenuScreen
    {
        MenuButton resume;
        MenuButton mainMenu;

        public PauseMenuScreen(CarthageEngine carthage, string screenName)
            : base(carthage, screenName)
        { }

        public override void CreateScreen()
        {
            base.CreateScreen();

            Vector2 center = new Vector2(carthage.Graphics.PreferredBackBufferWidth / 2, carthage.Graphics.PreferredBackBufferHeight / 2);

            Texture2D tex = carthage.Content.Load<Texture2D>("Button");
            // The button sheet holds 256x64 frames stacked vertically: normal, hover, then drag.
            TextureData def = new TextureData(tex, new Vector2(0, 0), new Vector2(256, 64));
            TextureData mOver = new TextureData(tex, new Vector2(0, 64), new Vector2(256, 64));
            TextureData lDrag = new TextureData(tex, new Vector2(0, 128), new Vector2(256, 64));

            SpriteFont sf = carthage.InternalContent.Load<SpriteFont>("CarthageLogoFont");

            // The background is a panel behind the buttons only, so the paused game shows around it.
            ScreenImage background = new ScreenImage(this, new TextureData(carthage.Content.Load<Texture2D>("Background")),
                new FloatRect(center - new Vector2(160, 112), new Vector2(320, 224)), Color.White);

            // Two 256x64 buttons, centred, with a 64 px gap between them.
            resume = new MenuButton(this, new PosData2D(center - new Vector2(128, 96), 0f), new Vector2(256, 64),
                new TextData(sf, "Resume", Color.Black, Alignment.Centre));
            resume.defaultTexture = def;
            resume.mouseOverTexture = mOver;
            resume.leftDragTexture = lDrag;
            resume.rightDragTexture = resume.mouseOverTexture;

            mainMenu = new MenuButton(this, new PosData2D(center + new Vector2(-128, 32), 0f), new Vector2(256, 64),
                new TextData(sf, "Main Menu", Color.Black, Alignment.Centre));
            mainMenu.defaultTexture = def;
            mainMenu.mouseOverTexture = mOver;
            mainMenu.leftDragTexture = lDrag;
            mainMenu.rightDragTexture = mainMenu.mouseOverTexture;

            AddScreenComponent(background);
            AddScreenComponent(resume);
            AddScreenComponent(mainMenu);
        }

        public override void OnMouseLUp(MenuControl control, MouseState mState)
        {
            base.OnMouseLUp(control, mState);

            if (control == resume)
            {
                // The game beneath becomes the active screen again.
                carthage.ScreenManager.UnloadScreen();
            }
            else if (control == mainMenu)
            {
                // Unloading the game beneath saves its world.
                carthage.ScreenManager.UnloadScreen();
                carthage.ScreenManager.UnloadScreen();
                carthage.ScreenManager.LoadScreen("MainMenuScreen");
            }
        }
    }
}
