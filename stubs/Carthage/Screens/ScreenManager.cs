// Stand-in for the Carthage engine, which is not to be had: the stack of loaded screens.
using System.Collections.Generic;
using System.Linq;
using Carthage.Registries;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Carthage.Screens
{
    public class ScreenManager
    {
        readonly CarthageEngine carthage;
        readonly List<MenuScreen> screens = new List<MenuScreen>();
        KeyboardState lastKeys;
        MouseState lastMouse;

        public ScreenManager(CarthageEngine carthage)
        {
            this.carthage = carthage;
        }

        public MenuScreen TopScreen
        {
            get { return screens.LastOrDefault(); }
        }

        /// <summary>Loads a registered screen on top of the stack; it becomes the active one.</summary>
        public void LoadScreen(string name)
        {
            if (TopScreen != null)
                TopScreen.activeScreen = false;
            MenuScreen screen = ScreenRegistry.Get(name);
            screens.Add(screen);
            screen.activeScreen = true;
            screen.LoadScreen();
        }

        /// <summary>Unloads the top screen; the one beneath becomes active again.</summary>
        public void UnloadScreen()
        {
            MenuScreen screen = TopScreen;
            screens.Remove(screen);
            screen.activeScreen = false;
            screen.UnloadScreen();
            if (TopScreen != null)
                TopScreen.activeScreen = true;
        }

        public void ReshapeScreens()
        {
            foreach (MenuScreen screen in screens.ToList())
                screen.ReshapeScreen();
        }

        public void Update(GameTime gameTime)
        {
            KeyboardState keys = Keyboard.GetState();
            MouseState mouse = Mouse.GetState();
            if (TopScreen != null)
                TopScreen.HandleInput(keys.GetPressedKeys().Where(k => lastKeys.IsKeyUp(k)), mouse, lastMouse);
            lastKeys = keys;
            lastMouse = mouse;

            foreach (MenuScreen screen in screens.ToList())
                screen.Update(gameTime);
        }

        public void Draw(GameTime gameTime)
        {
            foreach (MenuScreen screen in screens.ToList())
                screen.Draw(gameTime);
        }
    }
}
