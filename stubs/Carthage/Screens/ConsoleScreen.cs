// Stand-in for the Carthage engine, which is not to be had: a plain console over the current
// screen. The key left of 1 opens and closes it; Enter runs the typed line as a command.
using System;
using System.IO;
using System.Linq;
using Carthage.Graphics;
using Carthage.Registries;
using Carthage.Types;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Carthage.Screens
{
    public class ConsoleScreen
    {
        public static readonly StringWriter outputStream = new StringWriter();

        readonly CarthageEngine carthage;
        public bool open;
        public string input = "";
        bool toggleKeyDown;

        public ConsoleScreen(CarthageEngine carthage)
        {
            this.carthage = carthage;
            carthage.Window.TextInput += OnTextInput;
        }

        void OnTextInput(object sender, TextInputEventArgs e)
        {
            if (!open || e.Key == Keys.OemTilde)
                return;
            if (e.Key == Keys.Enter)
            {
                outputStream.WriteLine("> " + input);
                CommandRegistry.Run(input);
                input = "";
            }
            else if (e.Key == Keys.Back)
                input = input.Length > 0 ? input.Substring(0, input.Length - 1) : input;
            else if (!char.IsControl(e.Character))
                input += e.Character;
        }

        /// <summary>Opens or closes on the toggle key; answers whether the console is open.</summary>
        public bool Update()
        {
            bool down = Keyboard.GetState().IsKeyDown(Keys.OemTilde);
            if (down && !toggleKeyDown)
                open = !open;
            toggleKeyDown = down;
            return open;
        }

        public void Draw()
        {
            if (!open)
                return;
            SpriteFont font = carthage.InternalContent.Load<SpriteFont>("CarthageLogoFont");
            string[] lines = outputStream.ToString().Split(Environment.NewLine).SkipLast(1).TakeLast(12).Append("> " + input + "_").ToArray();
            SpriteBatch spriteBatch = carthage.SpriteBatch;
            spriteBatch.Begin();
            spriteBatch.DrawColouredFRect(new FloatRect(0, 0, BasicDrawing.screenSize.X, (lines.Length + 1) * font.LineSpacing), new Color(0, 0, 0, 192));
            for (int i = 0; i < lines.Length; i++)
                spriteBatch.DrawString(font, lines[i], new Vector2(8, (i + 0.5f) * font.LineSpacing), Color.LightGreen);
            spriteBatch.End();
        }
    }
}
