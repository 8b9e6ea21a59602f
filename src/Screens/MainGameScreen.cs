/*
 * Runs the main in-game screen: it builds or loads a planar world, shows a "Loading" animation
 * while clusters are generated, then spawns the player's soldiers, groups of enemy soldiers and a
 * commissar. Each update it turns mouse and keyboard input into selection, morale changes,
 * executions, attack orders and move orders for soldiers within the commissar's interaction range.
 * It also drives an orbit camera and swaps the music with the commissar's joy. While loadingText
 * is non-null, Update returns early and Draw polls the generator queue. Draw clears loadingText
 * and calls PopulateWorld once the queue is drained, which is what moves the screen into normal
 * play.
 */
namespace NapalmMorning.Screens
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using Carthage;
    using Carthage.Graphics;
    using Carthage.Input;
    using Carthage.Registries;
    using Carthage.Utils.Enums;
    using Carthage.World;
    using Carthage.Types;
    using Carthage.Screens;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input;
    using Microsoft.Xna.Framework.Audio;
    using NapalmMorning.AI;
    using NapalmMorning.AI.Tasks;
    using NapalmMorning.World.Entities;
    using NapalmMorning.World.CellComponents;

    /// <summary>
    /// Main gameplay.
    /// </summary>
    public class MainGameScreen : Carthage.Screens.MenuScreen
    {
        /// <summary>
        /// Runs once for the type, before first use, so the "togglepickingdebug" console command is
        /// registered only once however many screens are created.
        /// </summary>
        static MainGameScreen()
        {
            CommandRegistry.Add("togglepickingdebug", TogglePickingDebug);
        }
        
        /// <summary>
        /// Half-width, in world units, of the square around a spawn centre in which soldiers, the
        /// commissar and each enemy group's members are placed.
        /// </summary>
        public static readonly float SpawnRadius = 16;
        /// <summary>
        /// Half-width of the square around the camera's start point in which enemy group centres
        /// are chosen, so groups can land up to 512 units away on each axis.
        /// </summary>
        public static readonly float EnemySpawnRadius = 512;

        public string worldName;

        /// <summary>
        /// Loading ends once the world's generator queue length is at or below this value; at 0
        /// that means the queue must be empty.
        /// </summary>
        public static readonly int loadingFinishedThreshold = 0;

        public static readonly BlendState blendState = new BlendState
        {
            AlphaSourceBlend = Blend.SourceAlpha,
            AlphaDestinationBlend = Blend.InverseSourceAlpha,
            ColorSourceBlend = Blend.SourceAlpha,
            ColorDestinationBlend = Blend.InverseSourceAlpha
        };

        /// <summary>
        /// Depth testing and depth writes are both on, so world geometry hides whatever lies behind
        /// it whatever order it is drawn in.
        /// </summary>
        public static readonly DepthStencilState depthStencilState = new DepthStencilState
        {
            DepthBufferWriteEnable = true,
            DepthBufferEnable = true
        };

        /// <summary>
        /// Faces wound counter-clockwise on screen are culled, so only clockwise-wound faces are
        /// drawn.
        /// </summary>
        public static readonly RasterizerState rasterizerState = new RasterizerState
        {
            CullMode = Microsoft.Xna.Framework.Graphics.CullMode.CullCounterClockwiseFace
        };

        /// <summary>
        /// Kept in step with selectedObjectFloaties: every object added here gets a floatie entry,
        /// and the helpers below add and remove both together.
        /// </summary>
        public List<WorldObject> selectedObjects = new List<WorldObject>();
        /// <summary>
        /// Maps each selected object to the marker entity that was added to the world's entity
        /// manager for it, so that marker can be removed again when the object is deselected.
        /// </summary>
        public Dictionary<WorldObject, SelectedObjectFloatie> selectedObjectFloaties = new Dictionary<WorldObject, SelectedObjectFloatie>();
        /// <summary>
        /// Screen-space corners of the drag selection; both are reset to (-1,-1) after a release so
        /// Draw's positive-coordinate check stops drawing the rectangle.
        /// </summary>
        private Point mouseSelectionPoint1, mouseSelectionPoint2;

        public static bool showPickingDebug;
        private Point taskAssignmentPoint;

        /// <summary>
        /// Mouse state from the previous update, used to detect button press and release edges,
        /// mouse movement for camera rotation, and scroll deltas.
        /// </summary>
        private MouseState lms;

        private OrbitCamera camera;

        public BasicEffect effect;

        public WorldPlanar world;

        public Commissar commissar;
        
        /// <summary>
        /// Doubles as the loading flag: non-null means loading is in progress, and Update and Draw
        /// branch on it.
        /// </summary>
        private TextData loadingText;
        private TimeSpan loadingTimer;

        public SoundBank soundBank;
        public Cue music;

        public TextData ScoreText;

        public MainGameScreen(CarthageEngine carthage, SoundBank soundBank)
            : base(carthage, "MainGameScreen")
        {
            this.soundBank = soundBank;

            // One BasicEffect is shared by world drawing and the debug lines; it uses vertex
            // colours without textures and is lit per pixel.
            this.effect = new BasicEffect(carthage.Device);
            this.effect.VertexColorEnabled = true;
            this.effect.TextureEnabled = false;
            this.effect.LightingEnabled = true;
            this.effect.EnableDefaultLighting();
            this.effect.PreferPerPixelLighting = true;
            this.effect.DirectionalLight0.Enabled = true;
            // Light shines down and toward negative X, lighting surfaces that face up and toward
            // positive X.
            this.effect.DirectionalLight0.Direction = new Vector3(-1, -1f, 0f);
            this.effect.DirectionalLight0.DiffuseColor = Microsoft.Xna.Framework.Color.LightYellow.ToVector3();
            this.effect.DirectionalLight0.SpecularColor = new Vector3(1, 1, 1);

            // A near-black specular colour keeps highlights from the white specular light very
            // faint.
            this.effect.SpecularColor = new Vector3(0.01f, 0.01f, 0.01f);
            this.effect.SpecularPower = 16f;
        }

        /// <summary>
        /// Should be called immediately on creation.
        /// </summary>
        public override void CreateScreen()
        {
            // Escape handling is subscribed here, so Pause sees every key press on this screen.
            this.KeyDown += Pause;

            base.CreateScreen();
        }

        /// <summary>
        /// Should be called immediately after the content manager has been set.
        /// </summary>
        public override void ContentLoaded()
        {
            base.ContentLoaded();
        }

        /// <summary>
        /// Should be called when the screen is loaded.
        /// </summary>
        public override void LoadScreen()
        {
            if (WorldPlanar.generateClustersAsyncronously)
            {
                // The loading text is created only for asynchronous cluster generation; when it
                // stays null, Update and Draw skip the loading phase entirely.
                this.loadingText = new TextData(carthage.InternalContent.Load<SpriteFont>("CarthageLogoFont"), "", Microsoft.Xna.Framework.Color.White, Alignment.Centre);
                this.loadingTimer = TimeSpan.Zero;
            }
            
            //delete broken world save
            if (File.Exists(Path.Combine(WorldLoader.worldSaveDirectory, this.worldName + ".nbt")))
            {
                File.Delete(Path.Combine(WorldLoader.worldSaveDirectory, this.worldName + ".nbt"));
            }
            
            if (File.Exists(Path.Combine(WorldLoader.worldSaveDirectory, this.worldName + ".nbt")))
            {
                this.world = new WorldPlanar(this, this.worldName);
                this.camera = this.world.viewPort;
            }
            else
            {
                // Start point near the middle of a span of 255 clusters on both X and Z: half of
                // 255 clusters of clusterWidth cells each, times the cell width.
                float p = (ClusterPlanar.clusterWidth * 0.5f * 255) * CellLow.cellWidth;

                this.camera = new OrbitCamera(this.carthage, new PosData3D(new Vector3(p, 0, p), MathHelper.ToRadians(45), MathHelper.ToRadians(45), 0), 128);
                // These statics are set before the WorldPlanar is constructed, so the new world is
                // built with a view radius of 3 clusters and 8-unit cells.
                WorldPlanar.viewPortViewRadius = 3;
                CellLow.cellWidth = 8;
                this.world = new WorldPlanar(this, this.worldName, 512, this.camera);
                this.world.generator.Frequency = 0.005f;
                this.carthage.Device.SamplerStates[0] = SamplerState.PointWrap;
                // One update with an empty GameTime starts cluster generation around the camera
                // before the first frame.
                this.world.Update(new GameTime());
            }
            
            this.camera.moveSpeed = 0.01f;
            this.camera.NearPlane = 4;
            this.camera.minDistance = 16;
            // The far plane reaches to the edge of the loaded area: for example, 3 clusters times
            // clusterWidth 32 cells times 8 units gives 768.
            this.camera.FarPlane = WorldPlanar.viewPortViewRadius * ClusterPlanar.clusterWidth * CellLow.cellWidth;
            this.camera.maxDistance = 96;
            this.camera.minPitch = MathHelper.ToRadians(15);
            this.camera.SmoothMode = true;
            this.camera.RecalcPMatrix();
            
            // Fog colour matches the colour Draw clears to, so far terrain fades into the
            // background. With a far plane of 768, fog starts at 672 and is full at 768.
            this.effect.FogEnabled = true;
            this.effect.FogColor = new Color(72, 128, 156, 255).ToVector3();
            this.effect.FogStart = camera.FarPlane * 0.875f;
            this.effect.FogEnd = camera.FarPlane;
            
            // Seeds the previous-mouse state so the first update doesn't see a false click edge or
            // a large scroll delta.
            this.lms = Mouse.GetState();
            
            this.music = soundBank.GetCue("Dangerous");
            this.music.Play();

            this.ScoreText = new TextData(carthage.InternalContent.Load<SpriteFont>("CarthageLogoFont"), "");

            base.LoadScreen();
        }

        /// <summary>
        /// Spawns 16 soldiers and one commissar near the camera, and 12 enemy groups of 3 to 7
        /// soldiers each (36 to 84 enemies) farther out. Each position is a random point in a
        /// square around a centre. The point is re-rolled until its high cell has no "Water"
        /// component, and its height comes from the terrain generator. The loops have no retry
        /// limit.
        /// </summary>
        public void PopulateWorld()
        {
            Random r = new Random();
            Vector2 spawnPosition = new Vector2(camera.Location.Position.X, camera.Location.Position.Z);

            Vector2 selectedCenterWorldPos = Vector2.Zero;
            for (int i = 0; i < 16; i++)
            {
                do
                {
                    // NextDouble()*2-1 gives each axis a value in [-1,1), so points fall in a
                    // square of half-width SpawnRadius, not a circle.
                    selectedCenterWorldPos = spawnPosition + (new Vector2((float)(r.NextDouble() * 2.0) - 1, (float)(r.NextDouble() * 2.0) - 1) * SpawnRadius);

                } while (world.GetCellHigh(selectedCenterWorldPos).cellComponents.ContainsKey("Water"));

                // Ground height is the generator's noise value at (x, z) times heightMult, which
                // puts the soldier on the terrain surface. The yaw is random, between 0 and 2π.
                Soldier soldier = new Soldier(this.world, new Vector3(selectedCenterWorldPos.X, world.generator.GetValue(selectedCenterWorldPos.X, selectedCenterWorldPos.Y, 0) * ComponentGeneratorGround.heightMult, selectedCenterWorldPos.Y), new Vector3(0, (float)r.NextDouble() * MathHelper.TwoPi, 0));

                this.world.entityManager.Add(soldier);
            }


            for (int i = 0; i < 12; i++)
            {
                do
                {
                    selectedCenterWorldPos = spawnPosition + (new Vector2((float)(r.NextDouble() * 2.0) - 1, (float)(r.NextDouble() * 2.0) - 1) * EnemySpawnRadius);

                } while (world.GetCellHigh(selectedCenterWorldPos).cellComponents.ContainsKey("Water"));

                // Random.Next's upper bound is exclusive, so group sizes run from 3 to 7.
                int groupSize = r.Next(3, 8);

                for (int j = 0; j < groupSize; j++)
                {
                    Vector2 enemySpawnPosition = Vector2.Zero;
                    do
                    {
                        // Members are scattered within SpawnRadius of their group centre, so each
                        // group forms a tight cluster.
                        enemySpawnPosition = selectedCenterWorldPos + (new Vector2((float)(r.NextDouble() * 2.0) - 1, (float)(r.NextDouble() * 2.0) - 1) * SpawnRadius);

                    } while (world.GetCellHigh(enemySpawnPosition).cellComponents.ContainsKey("Water"));
                
                    EnemySoldier enemy = new EnemySoldier(this.world, new Vector3(enemySpawnPosition.X, world.generator.GetValue(enemySpawnPosition.X, enemySpawnPosition.Y, 0) * ComponentGeneratorGround.heightMult, enemySpawnPosition.Y), new Vector3(0, (float)r.NextDouble() * MathHelper.TwoPi, 0));
                    
                    this.world.entityManager.Add(enemy);
                }
            }

            do
            {
                selectedCenterWorldPos = spawnPosition + (new Vector2((float)(r.NextDouble() * 2.0) - 1, (float)(r.NextDouble() * 2.0) - 1) * SpawnRadius);

            } while (world.GetCellHigh(selectedCenterWorldPos).cellComponents.ContainsKey("Water"));
            
            // The commissar is created after all soldiers and is stored in a field, because Update
            // and Draw read its interaction range and Joy every frame.
            this.commissar = new Commissar(this.world, new Vector3(selectedCenterWorldPos.X, world.generator.GetValue(selectedCenterWorldPos.X, selectedCenterWorldPos.Y, 0) * ComponentGeneratorGround.heightMult, selectedCenterWorldPos.Y), new Vector3(0, (float)r.NextDouble() * MathHelper.TwoPi, 0));
            this.world.entityManager.Add(commissar);
        }

        /// <summary>
        /// Should be called when the screen is unloaded.
        /// </summary>
        public override void UnloadScreen()
        {
            // Selection markers are removed through the entity manager before the world is
            // unloaded and saved.
            ClearSelectedObjects();
            this.music.Stop(AudioStopOptions.AsAuthored);

            this.world.UnloadWorld(true);
            this.world.SaveWorld(true);

            base.UnloadScreen();
        }

        public override void Update(GameTime gameTime)
        {
            // While loading, only the timer advances; Draw uses it to animate the dots and needs
            // it to be positive before it finishes loading.
            if (loadingText != null)
            {
                loadingTimer += gameTime.ElapsedGameTime;

                return;
            }

            if (activeScreen)
            {
                // The world is updated before input is read, so picking in this frame works on the
                // current state of the world.
                world.Update(gameTime);
                MouseState ms = Mouse.GetState();

                // Handle mouse selection
                if (ms.LeftButton == ButtonState.Pressed)
                {
                    // A press edge (down now, up last frame) anchors the drag; while the button
                    // stays held, only the second corner moves.
                    if (lms.LeftButton == ButtonState.Released)
                    {
                        mouseSelectionPoint1 = new Point(ms.X, ms.Y);
                    }
                    else
                    {
                        mouseSelectionPoint2 = new Point(ms.X, ms.Y);
                    }
                }
                else if (lms.LeftButton == ButtonState.Pressed)
                {
                    // Equal corners mean the mouse did not drag, so this release is handled as a
                    // single click on the object under the cursor.
                    if (mouseSelectionPoint1 == mouseSelectionPoint2)
                    {
                        var selectedObject = world.GetWorldObject(mouseSelectionPoint1.X, mouseSelectionPoint1.Y);

                        // With LeftShift held, a click toggles the object in or out of the
                        // selection; without it, the selection is replaced.
                        if (Keyboard.GetState().IsKeyDown(Keys.LeftShift))
                        {
                            if (selectedObject is Soldier || selectedObject is EnemySoldier || selectedObject is CellComponentDestructible)
                            {
                                if (selectedObjects.Contains(selectedObject))
                                {
                                    RemoveSelectedObject(selectedObject);
                                }
                                else
                                {
                                    AddSelectedObject(selectedObject);
                                }
                            }
                        }
                        else
                        {
                            ClearSelectedObjects();

                            if (selectedObject is Soldier || selectedObject is EnemySoldier || selectedObject is CellComponentDestructible)
                            {
                                AddSelectedObject(selectedObject);
                            }
                        }
                    }
                    else
                    {
                        // The corners are normalised so that dragging in any direction gives a
                        // top-left to bottom-right rectangle.
                        int fromX = Math.Min(mouseSelectionPoint1.X, mouseSelectionPoint2.X);
                        int fromY = Math.Min(mouseSelectionPoint1.Y, mouseSelectionPoint2.Y);
                        int toX = Math.Max(mouseSelectionPoint1.X, mouseSelectionPoint2.X);
                        int toY = Math.Max(mouseSelectionPoint1.Y,  mouseSelectionPoint2.Y);

                        var selectedObjectsList = world.GetWorldObjects(fromX, fromY, toX, toY);

                        // Box selection accepts only enemy soldiers and trees. With LeftShift it
                        // toggles each one; without it, it replaces the selection.
                        if (Keyboard.GetState().IsKeyDown(Keys.LeftShift))
                        {
                            foreach (var o in selectedObjectsList)
                            {
                                if (o is EnemySoldier || o is CellComponentTree)
                                {
                                    if (selectedObjects.Contains(o))
                                    {
                                        RemoveSelectedObject(o);
                                    }
                                    else
                                    {
                                        AddSelectedObject(o);
                                    }
                                }
                            }
                        }
                        else
                        {
                            ClearSelectedObjects();

                            foreach (var o in selectedObjectsList)
                            {
                                if (o is EnemySoldier || o is CellComponentTree)
                                {
                                    AddSelectedObject(o);
                                }
                            }
                        }
                    }
                    mouseSelectionPoint1 = new Point(-1, -1);
                    mouseSelectionPoint2 = new Point(-1, -1);
                }
                    
                // Commissar stuffs
                if (Keyboard.GetState().IsKeyDown(Keys.Q))
                {
                    // Runs on every update while Q is held, so morale rises by 0.01 per frame for
                    // both friendly and enemy soldiers in range.
                    foreach (var o in commissar.interactionRangeObjects)
                    {
                        if (o is Soldier)
                        {
                            Soldier s = (Soldier)o;
                            s.AddMorale(0.01f);
                        }
                        if (o is EnemySoldier)
                        {
                            EnemySoldier s = (EnemySoldier)o;
                            s.AddMorale(0.01f);
                        }
                    }
                }
                else if (Keyboard.GetState().IsKeyDown(Keys.E))
                {
                    // Only the first selected soldier that is inside the commissar's interaction
                    // range is executed on each update.
                    Soldier toRemove = null;
                    foreach (var o in selectedObjects)
                    {
                        if (o is Soldier && commissar.interactionRangeObjects.Contains(o))
                        {
                            toRemove = (Soldier)o;
                            break;
                        }
                    }
                    
                    if (toRemove != null)
                    {
                        // The soldier is deselected first so that its marker entity is removed
                        // before the lethal damage is applied.
                        RemoveSelectedObject(toRemove);
                        toRemove.DoDamage(9001);
                        soundBank.PlayCue("Gunshot");
                        soundBank.PlayCue("Death");
                    
                        foreach (var o in commissar.interactionRangeObjects)
                        {
                            if (o is Soldier)
                            {
                                Soldier s = (Soldier)o;
                                // Every soldier still in range loses 0.25 morale. R and F are
                                // obeyed past 0.5 either way, so fear serves as keenness does.
                                s.AddMorale(0.25f, false);
                            }
                        }
                    }                    
                }
                else if (Keyboard.GetState().IsKeyDown(Keys.R))
                {
                    // The loop breaks after one match, so the attack list holds at most the first
                    // selected object that is not a soldier, commissar, flame or bullet.
                    List<WorldObject> toAttack = new List<WorldObject>();
                    foreach (var o in selectedObjects)
                    {
                        if (!(o is Soldier || o is Commissar || o is Flame || o is Bullet))
                        {
                            toAttack.Add(o);
                            break;
                        }
                    }
                    
                    foreach (var o in commissar.interactionRangeObjects)
                    {
                        if (o is Soldier)
                        {
                            Soldier s = (Soldier)o;

                            // Only soldiers whose morale is beyond 0.5 in either direction obey.
                            // Without LeftShift their old jobs are dropped; with it, the attack is
                            // queued after them.
                            if (Math.Abs(s.Morale) > 0.5f)
                            {
                                s.Flamethrower = false;

                                if (Keyboard.GetState().IsKeyUp(Keys.LeftShift))
                                {
                                    s.Jobs.Clear();
                                }
                                        
                                foreach (var obj in toAttack)
                                {
                                    s.AddJob(new Job(new TaskAttack(s, obj)));
                                }
                            }
                        }
                    }
                }
                else if (Keyboard.GetState().IsKeyDown(Keys.F))
                {
                    // Same as the R order, except that the obeying soldiers switch their
                    // flamethrower on.
                    List<WorldObject> toAttack = new List<WorldObject>();
                    foreach (var o in selectedObjects)
                    {
                        if (!(o is Soldier || o is Commissar || o is Flame || o is Bullet))
                        {
                            toAttack.Add(o);
                            break;
                        }
                    }
        
                    foreach (var o in commissar.interactionRangeObjects)
                    {
                        if (o is Soldier)
                        {
                            Soldier s = (Soldier)o;

                            if (Math.Abs(s.Morale) > 0.5f)
                            {
                                s.Flamethrower = true;

                                if (Keyboard.GetState().IsKeyUp(Keys.LeftShift))
                                {
                                    s.Jobs.Clear();
                                }
                                        
                                foreach (var obj in toAttack)
                                {
                                    s.AddJob(new Job(new TaskAttack(s, obj)));
                                }
                            }
                        }
                    }
                }
                else if (ms.RightButton == ButtonState.Released && lms.RightButton == ButtonState.Pressed)
                {
                    taskAssignmentPoint = new Point(ms.X, ms.Y);

                    Vector3 worldPos = Vector3.Zero;
                    WorldObject selectedObject = world.GetWorldObject(taskAssignmentPoint.X, taskAssignmentPoint.Y, ref worldPos);
                    
                    if (selectedObject is CellComponent)
                    {
                        // A fresh Random is created for each move order.
                        Random r = new Random();
                        
                        foreach (var o in commissar.interactionRangeObjects)
                        {
                            if (o is Soldier)
                            {
                                Soldier s = (Soldier)o;

                                // Each soldier's target is the click moved by its own offset.
                                // Next(-8, 8) gives values from -8 to 7.
                                Vector3 target = worldPos + new Vector3(r.Next(-8, 8), 0, r.Next(-8, 8));
                                // Pathfinding works in 2D on X and Z; soldiers whose target is
                                // unreachable are left without a new job.
                                Carthage.Pathfinding.Path p = this.world.pathfinder.FindPath(new Vector2(s.position.X, s.position.Z), new Vector2(target.X, target.Z));
                                if (p != null && p != Carthage.Pathfinding.Path.NoValidPath)
                                {
                                    Job j = new Job(new TaskMove(p.Nodes, s));
                                    s.AddJob(j);
                                }
                            }
                        }
                    }
                }

                // End commissar stuffs

                if ((ms.MiddleButton == ButtonState.Pressed || Keyboard.GetState().IsKeyDown(Keys.Space)))
                {
                    // Rotation follows mouse movement since the last frame at 0.001 rad per pixel,
                    // so a 100-pixel move turns the camera 0.1 rad.
                    this.camera.AddYaw((ms.X - this.lms.X) * 0.001f);
                    this.camera.AddPitch((ms.Y - this.lms.Y) * 0.001f);
                }
                else
                {
                    int edgeThreshold = 4;
                    Vector3 pan = Vector3.Zero;
                    
                    // Within 4 pixels of a screen edge the camera pans; the top and bottom edges
                    // move it along X and the left and right edges along Z.
                    if (ms.Y < edgeThreshold) pan.X -= 1;
                    if (ms.X < edgeThreshold) pan.Z += 1;
                    if (ms.Y > BasicDrawing.screenSize.Y - edgeThreshold) pan.X += 1;
                    if (ms.X > BasicDrawing.screenSize.X - edgeThreshold) pan.Z -= 1;
                    
                    if (pan.LengthSquared() > 0)
                    {
                        // Normalising keeps diagonal pans at corners from being faster than pans
                        // along a single edge.
                        pan.Normalize();
                    }
                    
                    // Rotating by the negative yaw makes the pan relative to where the camera
                    // faces, not to world axes.
                    pan = Vector3.Transform(pan, Matrix.CreateRotationY(-camera.Location.Yaw));
                    // Pan speed grows with zoom: at distance 48 out of a maximum 96, a step is 2.5
                    // × 0.5 = 1.25 units per update.
                    camera.AddPosition(pan * 2.5f * (camera.CurrentDistance / camera.maxDistance));
                }

                // A standard wheel notch of 120 gives -30, so scrolling up moves the camera in.
                float d = (ms.ScrollWheelValue - lms.ScrollWheelValue) * -0.25f;
                camera.AddDistance(d);
                // The camera's height follows the terrain under its current position, using the
                // same formula that places units.
                camera.SetY(world.generator.GetValue(camera.CurrentLocation.Position.X, camera.CurrentLocation.Position.Z, 0) * ComponentGeneratorGround.heightMult);
                
                if (commissar.Joy > 0.65f)
                {
                    // GetCue returns a new Cue each call, so tracks are compared by Name. A switch
                    // happens only when the other track is the one currently playing, so it fires
                    // once per threshold crossing.
                    if (music.Name == soundBank.GetCue("Dangerous").Name && music.IsPlaying)
                    {
	                    music.Stop(AudioStopOptions.AsAuthored);
	                    music = soundBank.GetCue("Sugar Plum");
	                    music.Play();
                    }
                }
                else
                {
                    if (music.Name == soundBank.GetCue("Sugar Plum").Name && music.IsPlaying)
                    {
	                    music.Stop(AudioStopOptions.AsAuthored);
	                    music = soundBank.GetCue("Dangerous");
	                    music.Play();
                    }
                }

                // Stored only after every edge and delta check above, so that next frame compares
                // against this frame's input.
                lms = ms;

                this.camera.Update(gameTime);
                
                base.Update(gameTime);
            }
        }

        /// <summary>
        /// Dictionary.Add throws on a duplicate key, so callers either check Contains first or
        /// clear the selection before adding.
        /// </summary>
        private void AddSelectedObject(WorldObject obj)
        {
            selectedObjects.Add(obj);
            
            var f = new SelectedObjectFloatie(world, obj);
            selectedObjectFloaties.Add(obj, f);
            
            world.entityManager.Add(f);
        }

        /// <summary>
        /// The indexer throws if the object has no marker, so this must only be called for objects
        /// that are currently selected.
        /// </summary>
        private void RemoveSelectedObject(WorldObject obj)
        {
            selectedObjects.Remove(obj);
            
            world.entityManager.Rem(selectedObjectFloaties[obj]);
            
            selectedObjectFloaties.Remove(obj);
        }

        private void ClearSelectedObjects()
        {
            selectedObjects.Clear();
            
            // Every marker is removed from the entity manager before the dictionary is emptied, so
            // none are left behind in the world.
            foreach(var f in selectedObjectFloaties.Values)
            {
                world.entityManager.Rem(f);
            }
            
            selectedObjectFloaties.Clear();
        }

        public override void Draw(GameTime gameTime)
        {
            if (loadingText != null)
            {
                carthage.Device.Clear(Microsoft.Xna.Framework.Color.Black);
            
                Vector2 screenMiddle = BasicDrawing.screenCentre;
                screenMiddle.Y *= 1.75f;
            
                // Cycles through 0 to 3 every 2 seconds, giving 1 to 4 dots; at 1300 ms, 1300 /
                // 500 = 2, which draws "Loading...".
                int dots = ((int)loadingTimer.TotalMilliseconds % 2000) / 500;
                loadingText.text = "Loading";
                for (int i = 0; i < dots + 1; i++)
                {
                    loadingText.text += ".";
                }

                this.carthage.SpriteBatch.Begin();
                this.carthage.SpriteBatch.DrawAlignedText(screenMiddle, loadingText);
                this.carthage.SpriteBatch.End();
                
                // Loading ends only after at least one timed update and once the generator queue
                // has drained; clearing loadingText first means PopulateWorld runs only once.
                if (loadingTimer.TotalMilliseconds > 0 && this.world.GetGeneratorQueueLength() <= loadingFinishedThreshold)
                {
                    loadingText = null;
                    
                    PopulateWorld();
                }
            }
            else
            {
                // Device states are set on every frame, because SpriteBatch calls in the previous
                // frame's overlay change blend, depth and rasterizer state.
                this.carthage.Device.BlendState = BlendState.AlphaBlend;
                this.carthage.Device.DepthStencilState = MainGameScreen.depthStencilState;
                this.carthage.Device.RasterizerState = MainGameScreen.rasterizerState;

                effect.Projection = camera.projection;
                effect.View = camera.view;
                effect.World = Matrix.Identity;

                // Clears to the same colour as the fog, so the horizon blends into the sky.
                this.carthage.Device.Clear(new Microsoft.Xna.Framework.Color(72, 128, 156, 255));

                foreach (var p in effect.CurrentTechnique.Passes)
                {
                    p.Apply();
                    world.Draw(gameTime, this.effect);
                }

                // Base drawing runs after the 3D world, so menu elements appear over the scene.
                base.Draw(gameTime);

                // The rectangle needs all coordinates above zero, so it is hidden after the
                // (-1,-1) reset and while no drag is in progress.
                if (mouseSelectionPoint1.X > 0 && mouseSelectionPoint1.Y > 0 && mouseSelectionPoint2.X > 0 && mouseSelectionPoint2.Y > 0)
                {
                    var minPoint = new Point(Math.Min(mouseSelectionPoint1.X, mouseSelectionPoint2.X), Math.Min(mouseSelectionPoint1.Y, mouseSelectionPoint2.Y));
                    var width = Math.Max(mouseSelectionPoint1.X, mouseSelectionPoint2.X) - minPoint.X;
                    var height = Math.Max(mouseSelectionPoint1.Y, mouseSelectionPoint2.Y) - minPoint.Y;

                    if (width > 0 && height > 0)
                    {
                        FloatRect pickRect = new FloatRect(minPoint.X, minPoint.Y, width, height);
                        this.carthage.SpriteBatch.Begin();
                        this.carthage.SpriteBatch.DrawColouredFRect(pickRect, Microsoft.Xna.Framework.Color.FromNonPremultiplied(32, 32, 32, 32));
                        this.carthage.SpriteBatch.End();
                    }
                }

				this.carthage.SpriteBatch.Begin();
					// Joy is mapped to bands: above 0.8 is Giddy, above 0.6 Cheery, above 0.4
					// Pleased, above 0.2 Unsatisfied, and otherwise Bored. For example, 0.5 gives
					// "Pleased".
					string joyDescriptor = "Bored";
					if (commissar.Joy > 0.8)
					{
						joyDescriptor = "Giddy";
					}
					else if (commissar.Joy > 0.6)
					{
						joyDescriptor = "Cheery";
					}
					else if (commissar.Joy > 0.4)
					{
						joyDescriptor = "Pleased";
					}
					else if (commissar.Joy > 0.2)
					{
						joyDescriptor = "Unsatisfied";
					}
					// The destruction counter is shown times 100 and rounded, so 0.347 is
					// displayed as 35.
					ScoreText.text = "Destruction Caused: " + Math.Round(CellHigh.DestructionCounter * 100) + "\nJoy Level: " + joyDescriptor;
	                this.carthage.SpriteBatch.DrawAlignedText(Vector2.Zero, ScoreText);
				this.carthage.SpriteBatch.End();
                if (MainGameScreen.showPickingDebug)
                {
                    // mouse debug
                    Viewport viewport = this.carthage.Device.Viewport;
                    // Unprojecting the last mouse position at depth 0 and depth 1 gives the near
                    // and far ends of the picking ray; the far end is raised 4 units before
                    // drawing.
                    Vector3 v1 = viewport.Unproject(new Vector3(lms.X, lms.Y, 0), this.world.viewPort.projection, this.world.viewPort.view, Matrix.Identity);
                    VertexPositionNormalColor vertex1 = new VertexPositionNormalColor(v1, Vector3.Up, Microsoft.Xna.Framework.Color.Yellow);
                    Vector3 v2 = this.carthage.Device.Viewport.Unproject(new Vector3(lms.X, lms.Y, 1), this.world.viewPort.projection, this.world.viewPort.view, Matrix.Identity);
                    VertexPositionNormalColor vertex2 = new VertexPositionNormalColor(v2 + new Vector3(0, 4, 0), Vector3.Up, Microsoft.Xna.Framework.Color.Yellow);
                    foreach(var p in effect.CurrentTechnique.Passes)
                    {
                        p.Apply();
                        carthage.Device.DrawUserPrimitives(PrimitiveType.LineStrip, new VertexPositionNormalColor[] { vertex1, vertex2 }, 0, 1, VertexPositionNormalColor.VertexDeclaration);
                    }

                    foreach (var f in selectedObjects)
                    {
                        BoundingBox box = f.absViewBox;

                        float width = box.Max.X - box.Min.X;
                        float height = box.Max.Y - box.Min.Y;
                        var depth = box.Max.Z - box.Min.Z;

                        // The eight corners of the view box: the first four lie on the bottom face
                        // and the next four are the same corners raised by the box height.
                        VertexPositionNormalColor[] vertices =
                        {
                            new VertexPositionNormalColor(box.Min, Vector3.Up, Microsoft.Xna.Framework.Color.Yellow),
                            new VertexPositionNormalColor(box.Min + new Vector3(width, 0, 0), Vector3.Up, Microsoft.Xna.Framework.Color.Yellow),
                            new VertexPositionNormalColor(box.Min + new Vector3(0, 0, depth), Vector3.Up, Microsoft.Xna.Framework.Color.Yellow),
                            new VertexPositionNormalColor(box.Min + new Vector3(width, 0, depth), Vector3.Up, Microsoft.Xna.Framework.Color.Yellow),

                            new VertexPositionNormalColor(box.Min + new Vector3(0, height, 0), Vector3.Up, Microsoft.Xna.Framework.Color.Yellow),
                            new VertexPositionNormalColor(box.Min + new Vector3(width, height, 0), Vector3.Up, Microsoft.Xna.Framework.Color.Yellow),
                            new VertexPositionNormalColor(box.Min + new Vector3(0, height, depth), Vector3.Up, Microsoft.Xna.Framework.Color.Yellow),
                            new VertexPositionNormalColor(box.Min + new Vector3(width, height, depth), Vector3.Up, Microsoft.Xna.Framework.Color.Yellow)
                        };

                        // Pairs of corner indices forming the 12 box edges: 4 on the bottom, 4
                        // vertical and 4 on the top. indices.Length / 2 gives that count of lines.
                        short[] indices =
                        {
                            0, 1,
                            0, 2,
                            1, 3,
                            2, 3,
                            0, 4,
                            1, 5,
                            2, 6,
                            3, 7,
                            4, 5,
                            4, 6,
                            5, 7,
                            6, 7
                        };
                        foreach (var p in effect.CurrentTechnique.Passes)
                        {
                            p.Apply();
                            carthage.Device.DrawUserIndexedPrimitives(PrimitiveType.LineList, vertices, 0, vertices.Length, indices, 0, indices.Length / 2, VertexPositionNormalColor.VertexDeclaration);
                        }
                    }
                }
            }
        }

		public void Pause(object sender, KeyEventArgs e)
		{
			// Escape is ignored while loading or when another screen is active.
			if (this.activeScreen && this.loadingText == null && e.KeyCode == Keys.Escape)
            {
				carthage.ScreenManager.LoadScreen("PauseMenu");
            }
		}

        public override void ReshapeScreen()
        {
            base.ReshapeScreen();
            
            // The projection matrix is rebuilt after a resize so the camera uses the new aspect
            // ratio.
            world.viewPort.RecalcPMatrix();
        }
        
        /// <summary>
        /// Command for toggling the world picking debugging.
        /// </summary>
        /// <param name="command">Ignored</param>
        private static void TogglePickingDebug(string[] command)
        {
            // Flips the flag that Draw checks before drawing the picking ray and the selected
            // objects' boxes, then reports the new state on the console.
            showPickingDebug = !showPickingDebug;
            if (showPickingDebug)
                ConsoleScreen.outputStream.WriteLine("Picking debug enabled.");
            else
                ConsoleScreen.outputStream.WriteLine("Picking debug disabled.");
        }
    }
}
