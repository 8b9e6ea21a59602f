/*
 * Sets up the game when content loads. It creates the audio engine and banks, builds and registers
 * the four screens, and opens the main menu. It registers the ground, water and tree cell
 * components with their generators. It unpacks two colour textures into static tables used by the
 * ground and water components, and assigns the shared textures that entity classes draw with, so
 * terrain and entity rendering depend on this method having run.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Carthage;
using Carthage.Registries;
using NapalmMorning.Screens;
using Carthage.NBTLib.Tags;
using NapalmMorning.World.Entities;
using NapalmMorning.World.CellComponents;

namespace NapalmMorning
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class NapalmMorningGame : CarthageEngine
    {
        public MainGameScreen MainGameScreen;
        public MainMenuScreen MainMenuScreen;
        public CreditsScreen CreditsScreen;
        public PauseMenuScreen PauseMenuScreen;

        public AudioEngine audioEngine;
        public SoundBank soundBank;
        public WaveBank waveBank;
        
        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        protected override void LoadContent()
        {
            // Called first so the engine's own loading is done before this method uses Content or
            // the registries.
            base.LoadContent();

            // Both the sound bank and the wave bank attach to this engine, so it must be created
            // before them.
            this.audioEngine = new AudioEngine(@"Content\Sounds.xgs");
            this.soundBank = new SoundBank(this.audioEngine, @"Content\Sound Bank.xsb");
            this.waveBank = new WaveBank(this.audioEngine, @"Content\Wave Bank.xwb");

            // The main game and menu screens receive the sound bank; the game screen is pointed at
            // the world named TestWorld.
            MainGameScreen = new MainGameScreen(this, soundBank);
            MainGameScreen.worldName = "TestWorld";
            ScreenRegistry.Add(MainGameScreen);

            MainMenuScreen = new MainMenuScreen(this, "MainMenuScreen", soundBank);
            ScreenRegistry.Add(MainMenuScreen);

            CreditsScreen = new CreditsScreen(this, "CreditsScreen");
            ScreenRegistry.Add(CreditsScreen);

            PauseMenuScreen = new PauseMenuScreen(this, "PauseMenu");
            ScreenRegistry.Add(PauseMenuScreen);

            // The main menu is the first screen shown.
            ScreenManager.LoadScreen("MainMenuScreen");

            // Cell component registrations.
            CellComponentRegistry.Add(new CellComponentGround());
            ComponentGeneratorRegistry.Add(new ComponentGeneratorGround());

            CellComponentRegistry.Add(new CellComponentWater());
            ComponentGeneratorRegistry.Add(new ComponentGeneratorWater());

            CellComponentRegistry.Add(new CellComponentTree(this));
            ComponentGeneratorRegistry.Add(new ComponentGeneratorTree());

            // Flattens the colour map into a [x, y] array. GetData fills row by row, so element i
            // lands at column i % Width, row i / Width. For example, with Width 4, i = 9 goes to
            // [1, 2].
            Texture2D colourmap = Content.Load<Texture2D>("Colourmap");
            Color[] colourData = new Color[colourmap.Width * colourmap.Height];
            colourmap.GetData<Color>(colourData);
            Color[,] cmSquare = new Color[colourmap.Width, colourmap.Height];
            for (int i = 0; i < colourData.Length; i++)
                cmSquare[i % colourmap.Width, i / colourmap.Width] = colourData[i];

            CellComponentGround.colourmap = cmSquare;
            // The stored sizes are the largest valid indices, Width - 1 and Height - 1, so a value
            // in 0..1 scaled by them stays in range.
            CellComponentGround.colourMapWidth = colourmap.Width - 1;
            CellComponentGround.colourMapHeight = colourmap.Height - 1;

            Texture2D watermap = Content.Load<Texture2D>("Watermap");
            Color[] waterData = new Color[watermap.Width * watermap.Height];
            watermap.GetData<Color>(waterData);
            // Only the first row of the water map is kept, as a one-dimensional colour ramp.
            Color[] wmcSquare = new Color[watermap.Width];
            for (int i = 0; i < wmcSquare.Length; i++)
                wmcSquare[i] = waterData[i];

            CellComponentWater.watermap = wmcSquare;
            CellComponentWater.waterMapWidth = watermap.Width - 1;

            // Misc loads.
            Commissar.BaseTexture = Content.Load<Texture2D>("CommissarBaseTexture");
            Soldier.BaseTexture = Content.Load<Texture2D>("SoldierBaseTexture");
            Soldier.GunTexture = Content.Load<Texture2D>("SoldierGunTexture");
            Soldier.FlameThrowerTexture = Content.Load<Texture2D>("SoldierFlameThrowerTexture");
            EnemySoldier.BaseTexture = Content.Load<Texture2D>("EnemySoldierBaseTexture");
            EnemySoldier.GunTexture = Content.Load<Texture2D>("SoldierGunTexture");
            Flame.FlameTexture = Content.Load<Texture2D>("FlameTexture");
            Bullet.BulletTexture = Content.Load<Texture2D>("BulletTexture");
            Gib.GibTexture = Content.Load<Texture2D>("BloodTexture");
        }
    }
}
