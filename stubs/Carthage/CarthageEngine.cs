// Stand-in for the Carthage engine, which is not to be had: the Game that hosts the screens,
// written from the game's calls.
using Carthage.Graphics;
using Carthage.Screens;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Carthage
{
    public class CarthageEngine : Game
    {
        public GraphicsDeviceManager Graphics;
        public ContentManager InternalContent;
        public SpriteBatch SpriteBatch;
        public ScreenManager ScreenManager;
        public ConsoleScreen Console;

        public GraphicsDevice Device
        {
            get { return GraphicsDevice; }
        }

        public CarthageEngine()
        {
            Graphics = new GraphicsDeviceManager(this);
            Graphics.PreferredBackBufferWidth = 1280;
            Graphics.PreferredBackBufferHeight = 720;
            Content.RootDirectory = "Content";
            IsMouseVisible = true;
            Window.AllowUserResizing = true;
            Window.ClientSizeChanged += (sender, e) => Reshape();
        }

        protected override void LoadContent()
        {
            InternalContent = new ContentManager(Services, "CarthageContent");
            SpriteBatch = new SpriteBatch(GraphicsDevice);
            BasicDrawing.pixel = new Texture2D(GraphicsDevice, 1, 1);
            BasicDrawing.pixel.SetData(new[] { Color.White });
            BasicDrawing.SetScreenSize(GraphicsDevice.Viewport);
            ScreenManager = new ScreenManager(this);
            Console = new ConsoleScreen(this);
        }

        void Reshape()
        {
            Rectangle size = Window.ClientBounds;
            if (size.Width <= 0 || size.Height <= 0)
                return;
            Graphics.PreferredBackBufferWidth = size.Width;
            Graphics.PreferredBackBufferHeight = size.Height;
            Graphics.ApplyChanges();
            BasicDrawing.SetScreenSize(GraphicsDevice.Viewport);
            ScreenManager.ReshapeScreens();
        }

        protected override void Update(GameTime gameTime)
        {
            // While the console is open the screens wait, so typing drives no game keys.
            if (!Console.Update())
                ScreenManager.Update(gameTime);
            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.Black);
            ScreenManager.Draw(gameTime);
            Console.Draw();
            base.Draw(gameTime);
        }
    }
}
