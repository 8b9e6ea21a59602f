// Stand-in for the Carthage engine, which is not to be had: its key event.
using System;
using Microsoft.Xna.Framework.Input;

namespace Carthage.Input
{
    public class KeyEventArgs : EventArgs
    {
        public Keys KeyCode { get; private set; }

        public KeyEventArgs(Keys keyCode)
        {
            KeyCode = keyCode;
        }
    }
}
