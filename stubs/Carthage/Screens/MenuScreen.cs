// Stand-in for the Carthage engine, which is not to be had: the screen that the game's screens
// derive from, with its components and input events.
using System;
using System.Collections.Generic;
using System.Linq;
using Carthage.Input;
using Carthage.Screens.ScreenComponents;
using Carthage.Screens.ScreenComponents.MenuControls;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Carthage.Screens
{
    public class MenuScreen
    {
        public CarthageEngine carthage;
        public string name;
        /// <summary>Only the top screen of the stack is active.</summary>
        public bool activeScreen;
        public event EventHandler<KeyEventArgs> KeyDown;

        readonly List<ScreenComponent> components = new List<ScreenComponent>();

        public MenuScreen(CarthageEngine carthage, string name)
        {
            this.carthage = carthage;
            this.name = name;
        }

        public virtual void CreateScreen() { }

        public virtual void ContentLoaded() { }

        public virtual void LoadScreen() { }

        public virtual void UnloadScreen() { }

        public virtual void ReshapeScreen() { }

        public virtual void OnMouseLUp(MenuControl control, MouseState mState) { }

        public void AddScreenComponent(ScreenComponent component)
        {
            components.Add(component);
        }

        /// <summary>Sends the frame's new key presses and the mouse to this screen.</summary>
        internal void HandleInput(IEnumerable<Keys> pressed, MouseState mState, MouseState lastState)
        {
            foreach (Keys key in pressed)
                KeyDown?.Invoke(this, new KeyEventArgs(key));

            foreach (MenuControl control in components.OfType<MenuControl>().ToList())
            {
                control.Hover(mState);
                if (mState.LeftButton == ButtonState.Released && lastState.LeftButton == ButtonState.Pressed
                    && control.bounds.Contains(new Vector2(mState.X, mState.Y)))
                    OnMouseLUp(control, mState);
            }
        }

        public virtual void Update(GameTime gameTime) { }

        public virtual void Draw(GameTime gameTime)
        {
            carthage.SpriteBatch.Begin();
            foreach (ScreenComponent component in components.OrderBy(c => c.layer))
                component.Draw(carthage.SpriteBatch);
            carthage.SpriteBatch.End();
        }
    }
}
