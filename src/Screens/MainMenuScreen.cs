/*
 * Builds the title menu from a stretched background, a raised logo and three stacked buttons, then
 * turns left-button releases on those buttons into screen changes or exit. Menu music starts in
 * the constructor, before CreateScreen runs. Of the three button handlers, only the new-game one
 * stops the music. OnMouseLUp matches the clicked control by reference against the button fields,
 * so it depends on CreateScreen having assigned them first.
 */
using Carthage;
using Carthage.Screens;
using Carthage.Screens.ScreenComponents;
using Carthage.Screens.ScreenComponents.MenuControls;
using Carthage.Types;
using Carthage.Utils.Enums;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;

namespace NapalmMorning.Screens
{
    public class MainMenuScreen : MenuScreen
    {
        MenuButton newGame;
        MenuButton credits;
        MenuButton exitGame;
        ScreenImage background;
        SoundBank soundBank;
        /// <summary>
        /// Kept after construction so OnMouseLUp can stop the track when a game starts.
        /// </summary>
        Cue music;

        public MainMenuScreen(CarthageEngine carthage, string screenName, SoundBank soundBank)
            : base(carthage, screenName)
        {
            this.soundBank = soundBank;
            this.music = this.soundBank.GetCue("Oppressive Gloom");
            this.music.Play();
        }

        public override void CreateScreen()
        {
            Texture2D buttonBackground = this.carthage.Content.Load<Texture2D>("Button");
            // The Button texture is sliced into 256x64 frames at Y offsets 0, 64 and 128, used
            // below as the default, mouse-over and left-drag looks.
            TextureData buttonBG1 = new TextureData(buttonBackground, new Vector2(0.0f, 0.0f), new Vector2(256.0f, 64.0f), SpriteEffects.None);
            TextureData buttonBG2 = new TextureData(buttonBackground, new Vector2(0.0f, 64.0f), new Vector2(256.0f, 64.0f), SpriteEffects.None);
            TextureData buttonBG3 = new TextureData(buttonBackground, new Vector2(0.0f, 128.0f), new Vector2(256.0f, 64.0f), SpriteEffects.None);

            TextureData logoTexture = new TextureData(this.carthage.Content.Load<Texture2D>("Logo"), SpriteEffects.None);

            SpriteFont buttonFont = this.carthage.InternalContent.Load<SpriteFont>("CarthageLogoFont");

            // Sized to the preferred back-buffer width and height and anchored top-left so it
            // fills the window.
            background = new ScreenImage(this, new TextureData(this.carthage.Content.Load<Texture2D>("Background"), SpriteEffects.None), new FloatRect(0.0f, 0.0f, this.carthage.Graphics.PreferredBackBufferWidth, this.carthage.Graphics.PreferredBackBufferHeight), Color.White, 0.0f, -1, DrawType.Static, Alignment.TopLeft);

            // Integer halves of the back-buffer size, e.g. 1280x720 gives (640, 360).
            Vector2 screenMid = new Vector2(this.carthage.Graphics.PreferredBackBufferWidth/2, this.carthage.Graphics.PreferredBackBufferHeight/2);

            // The origin is the centre minus half of (width, height + 480), which sets the logo
            // 240 above a truly centred spot; a 512x128 logo at (640, 360) starts at (384, 56).
            ScreenImage logo = new ScreenImage(this, logoTexture, new FloatRect(screenMid - (new Vector2(logoTexture.texture.Width, logoTexture.texture.Height + 480) / 2), new Vector2(logoTexture.texture.Width, logoTexture.texture.Height)), Color.White, 0.0f, 0, DrawType.Static, Alignment.Centre);

            // Vector2(128) subtracts 128 on both axes, so the 256x64 button's corner sits at
            // centre plus (-128, -128); at (640, 360) that is (512, 232).
            newGame = new MenuButton(this, new PosData2D(screenMid - new Vector2(128.0f), 0.0f), new Vector2(256.0f, 64.0f),
                                        new TextData(buttonFont, "New Game", Color.Black, Alignment.Centre));
	        newGame.defaultTexture = buttonBG1;
	        newGame.mouseOverTexture = buttonBG2;
	        newGame.leftDragTexture = buttonBG3;
	        // Right-drag reuses the hover frame, so only a left drag shows the pressed frame.
	        newGame.rightDragTexture = newGame.mouseOverTexture;
	        
	        // Corner at centre Y - 32, leaving a 32-pixel gap below New Game's bottom edge at
	        // centre Y - 64.
	        credits = new MenuButton(this, new PosData2D(screenMid - new Vector2(128.0f, 32.0f), 0.0f), new Vector2(256.0f, 64.0f),
                                        new TextData(buttonFont, "Credits", Color.Black, Alignment.Centre));
	        credits.defaultTexture = buttonBG1;
	        credits.mouseOverTexture = buttonBG2;
	        credits.leftDragTexture = buttonBG3;
	        credits.rightDragTexture = credits.mouseOverTexture;
	        
	        // The -64 Y term adds 64, putting this button's top at centre Y + 64, again 32 below
	        // Credits.
	        exitGame = new MenuButton(this, new PosData2D(screenMid - new Vector2(128.0f, -64.0f), 0.0f), new Vector2(256.0f, 64.0f),
                                        new TextData(buttonFont, "Exit Game", Color.Black, Alignment.Centre));
	        exitGame.defaultTexture = buttonBG1;
	        exitGame.mouseOverTexture = buttonBG2;
	        exitGame.leftDragTexture = buttonBG3;
	        exitGame.rightDragTexture = exitGame.mouseOverTexture;

            this.AddScreenComponent(background);
            this.AddScreenComponent(logo);
	        this.AddScreenComponent(newGame);
	        this.AddScreenComponent(credits);
	        this.AddScreenComponent(exitGame);
	        base.CreateScreen();
        }

        public override void OnMouseLUp(MenuControl control, MouseState mState)
        {
            base.OnMouseLUp(control, mState);
            if (control == newGame)
            {
                // The current screen is unloaded before the next one is loaded by name.
                this.carthage.ScreenManager.UnloadScreen();
                this.carthage.ScreenManager.LoadScreen("MainGameScreen");
                // The IsPlaying check skips a cue that has already ended; AsAuthored lets the
                // cue's authored release play instead of cutting it off.
                if (this.music.IsPlaying)
                    this.music.Stop(AudioStopOptions.AsAuthored);
            }
            else if (control == credits)
            {
                this.carthage.ScreenManager.UnloadScreen();
                // Music is not stopped here, so the menu track carries over into the credits.
                this.carthage.ScreenManager.LoadScreen("CreditsScreen");
            }
            else if (control == exitGame)
            {
                this.carthage.Exit();
            }
        }

        public override void ContentLoaded()
        {
            base.ContentLoaded();
        }
    }
}
