// Stand-in for the Carthage engine, which is not to be had: a flat world of cells, generated
// in clusters around the camera on background threads, with its entities, picking and saves.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using Path = System.IO.Path;
using System.Linq;
using System.Threading;
using Carthage.Graphics;
using Carthage.NBTLib.Tags;
using Carthage.Pathfinding;
using Carthage.Registries;
using Carthage.Screens;
using Carthage.Types;
using Carthage.World.Entities;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Carthage.World
{
    public class WorldPlanar
    {
        public static bool generateClustersAsyncronously = true;
        /// <summary>Clusters around the camera's cluster that are generated and drawn.</summary>
        public static int viewPortViewRadius = 3;
        const int generatorThreads = 8;

        public MenuScreen screen;
        public string name;
        public OrbitCamera viewPort;
        public TerrainGenerator generator;
        public EntityManager entityManager;
        public Pathfinder pathfinder;
        readonly int seed;

        readonly ConcurrentDictionary<Point, ClusterPlanar> clusters = new ConcurrentDictionary<Point, ClusterPlanar>();
        readonly ConcurrentQueue<Point> queue = new ConcurrentQueue<Point>();
        readonly HashSet<Point> queued = new HashSet<Point>();
        readonly SemaphoreSlim queueSignal = new SemaphoreSlim(0);
        int pending;
        volatile bool unloaded;

        /// <summary>Makes a new world from the seed, seen through the camera.</summary>
        public WorldPlanar(MenuScreen screen, string name, int seed, OrbitCamera viewPort)
        {
            this.screen = screen;
            this.name = name;
            this.seed = seed;
            this.viewPort = viewPort;
            generator = new TerrainGenerator(seed);
            Start();
        }

        /// <summary>Reads the world saved under the name, with its cells and camera.</summary>
        public WorldPlanar(MenuScreen screen, string name)
        {
            this.screen = screen;
            this.name = name;
            TagCompound root = WorldLoader.Read(WorldLoader.GetPath(name));
            seed = (int)root.Get<TagFloat>("Seed").Value;
            generator = new TerrainGenerator(seed);
            generator.Frequency = root.Get<TagFloat>("Frequency").Value;
            TagCompound camera = root.Get<TagCompound>("Camera");
            viewPort = new OrbitCamera(screen.carthage, new PosData3D(ComponentGenerator.ReadVector(camera),
                camera.Get<TagFloat>("Yaw").Value, camera.Get<TagFloat>("Pitch").Value, 0), camera.Get<TagFloat>("Distance").Value);
            foreach (TagCompound clusterTag in root.Get<TagCompound>("Clusters").Tags)
            {
                string[] xz = clusterTag.Name.Split('|');
                Point coordinates = new Point(int.Parse(xz[0]), int.Parse(xz[1]));
                ClusterPlanar cluster = new ClusterPlanar(coordinates);
                FloatRect area = cluster.bounds;
                foreach (TagCompound cellTag in clusterTag.Tags)
                {
                    string[] ij = cellTag.Name.Split('|');
                    int i = int.Parse(ij[0]), j = int.Parse(ij[1]);
                    cluster.cells[i, j] = new CellHigh(cluster, CellBounds(area, i, j), cellTag);
                }
                clusters[coordinates] = cluster;
            }
            Start();
        }

        void Start()
        {
            entityManager = new EntityManager(this);
            pathfinder = new Pathfinder(this);
            CellHigh.DestructionCounter = 0;
            for (int i = 0; i < generatorThreads; i++)
                new Thread(GenerateQueued) { IsBackground = true, Name = "Cluster generator" }.Start();
        }

        static FloatRect CellBounds(FloatRect cluster, int i, int j)
        {
            return new FloatRect(cluster.left + i * CellLow.cellWidth, cluster.top + j * CellLow.cellWidth, CellLow.cellWidth, CellLow.cellWidth);
        }

        /// <summary>Asks each registered generator, in order, about each cell of the cluster.</summary>
        ClusterPlanar GenerateCluster(Point coordinates)
        {
            ClusterPlanar cluster = new ClusterPlanar(coordinates);
            FloatRect area = cluster.bounds;
            for (int i = 0; i < ClusterPlanar.clusterWidth; i++)
                for (int j = 0; j < ClusterPlanar.clusterWidth; j++)
                {
                    FloatRect bounds = CellBounds(area, i, j);
                    TagCompound cellTag = new TagCompound(i + "|" + j);
                    foreach (ComponentGenerator componentGenerator in ComponentGeneratorRegistry.All)
                    {
                        TagCompound componentTag = new TagCompound(componentGenerator.identifier);
                        if (componentGenerator.GenerateCell(this, bounds, generator, componentTag))
                            cellTag.Set(componentTag);
                    }
                    // The first component's "D" is where the cell's destruction starts.
                    cellTag.Set(new TagFloat("D", cellTag.Tags.OfType<TagCompound>().First().Get<TagFloat>("D").Value));
                    cluster.cells[i, j] = new CellHigh(cluster, bounds, cellTag);
                }
            return cluster;
        }

        void GenerateQueued()
        {
            while (true)
            {
                queueSignal.Wait();
                Point coordinates;
                if (unloaded || !queue.TryDequeue(out coordinates))
                    return;
                if (!clusters.ContainsKey(coordinates))
                    clusters.TryAdd(coordinates, GenerateCluster(coordinates));
                Interlocked.Decrement(ref pending);
            }
        }

        /// <summary>Clusters queued or being generated.</summary>
        public int GetGeneratorQueueLength()
        {
            return Volatile.Read(ref pending);
        }

        Point ClusterAt(float x, float z)
        {
            float size = ClusterPlanar.clusterWidth * CellLow.cellWidth;
            return new Point((int)Math.Floor(x / size), (int)Math.Floor(z / size));
        }

        IEnumerable<Point> ClustersAround(Point centre, int radius)
        {
            for (int x = -radius; x <= radius; x++)
                for (int z = -radius; z <= radius; z++)
                    yield return new Point(centre.X + x, centre.Y + z);
        }

        Point CameraCluster
        {
            get { return ClusterAt(viewPort.CurrentLocation.Position.X, viewPort.CurrentLocation.Position.Z); }
        }

        /// <summary>Queues the missing clusters around the camera, then updates the entities.</summary>
        public void Update(GameTime gameTime)
        {
            Point centre = CameraCluster;
            foreach (Point coordinates in ClustersAround(centre, viewPortViewRadius).OrderBy(p => (p - centre).ToVector2().LengthSquared()))
            {
                if (clusters.ContainsKey(coordinates) || !queued.Add(coordinates))
                    continue;
                Interlocked.Increment(ref pending);
                queue.Enqueue(coordinates);
                queueSignal.Release();
            }
            entityManager.Update(gameTime);
        }

        IEnumerable<ClusterPlanar> VisibleClusters
        {
            get
            {
                foreach (Point coordinates in ClustersAround(CameraCluster, viewPortViewRadius))
                {
                    ClusterPlanar cluster;
                    if (clusters.TryGetValue(coordinates, out cluster))
                        yield return cluster;
                }
            }
        }

        /// <summary>Draws the clusters in the camera's view, then the entities, then what is see-through.</summary>
        public void Draw(GameTime gameTime, BasicEffect effect)
        {
            GraphicsDevice device = screen.carthage.Device;
            BoundingFrustum frustum = new BoundingFrustum(viewPort.view * viewPort.projection);
            List<ClusterPlanar> visible = VisibleClusters.Where(c => frustum.Intersects(c.box)).ToList();
            foreach (ClusterPlanar cluster in visible)
                cluster.Draw(device, effect, false);
            entityManager.Draw(gameTime);
            foreach (ClusterPlanar cluster in visible)
                cluster.Draw(device, effect, true);
        }

        /// <summary>The cell at a world X/Z position; a missing cluster is generated at once.</summary>
        public CellHigh GetCellHigh(Vector2 xz)
        {
            Point coordinates = ClusterAt(xz.X, xz.Y);
            ClusterPlanar cluster;
            if (!clusters.TryGetValue(coordinates, out cluster))
                cluster = clusters.GetOrAdd(coordinates, GenerateCluster(coordinates));
            return CellIn(cluster, xz.X, xz.Y);
        }

        static CellHigh CellIn(ClusterPlanar cluster, float x, float z)
        {
            FloatRect area = cluster.bounds;
            int i = Math.Clamp((int)((x - area.left) / CellLow.cellWidth), 0, ClusterPlanar.clusterWidth - 1);
            int j = Math.Clamp((int)((z - area.top) / CellLow.cellWidth), 0, ClusterPlanar.clusterWidth - 1);
            return cluster.cells[i, j];
        }

        /// <summary>
        /// The components of the generated cells within a margin of an X/Z area: boxes reach past
        /// their cells, a tree's by up to about 36 units.
        /// </summary>
        IEnumerable<CellComponent> ComponentsNear(float left, float top, float right, float bottom)
        {
            float margin = 40;
            for (float x = left - margin; x <= right + margin; x += CellLow.cellWidth)
                for (float z = top - margin; z <= bottom + margin; z += CellLow.cellWidth)
                {
                    ClusterPlanar cluster;
                    if (!clusters.TryGetValue(ClusterAt(x, z), out cluster))
                        continue;
                    foreach (CellComponent component in CellIn(cluster, x, z).cellComponents.Values)
                        yield return component;
                }
        }

        /// <summary>The entities and cell components whose boxes meet the object's interaction sphere.</summary>
        internal List<WorldObject> GetObjectsInSphere(WorldObject self)
        {
            BoundingSphere sphere = new BoundingSphere(self.position + self.interactionSphere.Center, self.interactionSphere.Radius);
            Vector3 c = sphere.Center;
            float r = sphere.Radius;
            return entityManager.entities.Cast<WorldObject>().Concat(ComponentsNear(c.X - r, c.Z - r, c.X + r, c.Z + r))
                .Where(o => o != self && o.absViewBox.Intersects(sphere)).ToList();
        }

        /// <summary>The entities and the components of the cells in view.</summary>
        IEnumerable<WorldObject> ObjectsInView()
        {
            return entityManager.entities.Cast<WorldObject>()
                .Concat(VisibleClusters.SelectMany(c => c.Cells).SelectMany(cell => cell.cellComponents.Values));
        }

        public WorldObject GetWorldObject(int x, int y)
        {
            Vector3 hit = Vector3.Zero;
            return GetWorldObject(x, y, ref hit);
        }

        /// <summary>
        /// The nearest entity whose view box the ray through the screen pixel meets, else the
        /// nearest cell component, and where. Entities come first: one on a slope stands inside
        /// its cell's ground box.
        /// </summary>
        public WorldObject GetWorldObject(int x, int y, ref Vector3 hit)
        {
            Viewport viewport = screen.carthage.Device.Viewport;
            Vector3 near = viewport.Unproject(new Vector3(x, y, 0), viewPort.projection, viewPort.view, Matrix.Identity);
            Vector3 far = viewport.Unproject(new Vector3(x, y, 1), viewPort.projection, viewPort.view, Matrix.Identity);
            Ray ray = new Ray(near, Vector3.Normalize(far - near));
            var hits = ObjectsInView().Where(o => o.viewable).Select(o => (o, distance: ray.Intersects(o.absViewBox)))
                .Where(h => h.distance != null).OrderBy(h => !(h.o is Entity)).ThenBy(h => h.distance).ToList();
            if (hits.Count == 0)
                return null;
            hit = ray.Position + ray.Direction * hits[0].distance.Value;
            return hits[0].o;
        }

        /// <summary>The objects in front of the camera whose box centre shows inside the screen rectangle.</summary>
        public List<WorldObject> GetWorldObjects(int x1, int y1, int x2, int y2)
        {
            Viewport viewport = screen.carthage.Device.Viewport;
            return ObjectsInView().Where(o =>
            {
                BoundingBox box = o.absViewBox;
                Vector3 p = viewport.Project((box.Min + box.Max) / 2, viewPort.projection, viewPort.view, Matrix.Identity);
                return p.Z > 0 && p.Z < 1 && p.X >= x1 && p.X <= x2 && p.Y >= y1 && p.Y <= y2;
            }).ToList();
        }

        /// <summary>Stops the generator and lets go of the entities and, if asked, the GPU buffers.</summary>
        public void UnloadWorld(bool releaseGraphics)
        {
            unloaded = true;
            queueSignal.Release(generatorThreads);
            entityManager.Clear();
            if (releaseGraphics)
                foreach (ClusterPlanar cluster in clusters.Values)
                    cluster.ReleaseGraphics();
        }

        /// <summary>Writes the generated cells and the camera to the world's save file.</summary>
        public void SaveWorld(bool createDirectory)
        {
            if (createDirectory)
                Directory.CreateDirectory(WorldLoader.worldSaveDirectory);
            TagCompound root = new TagCompound(name);
            root.Set(new TagFloat("Seed", seed));
            root.Set(new TagFloat("Frequency", generator.Frequency));
            TagCompound camera = new TagCompound("Camera");
            Vector3 target = viewPort.Location.Position;
            camera.Set(new TagFloat("X", target.X));
            camera.Set(new TagFloat("Y", target.Y));
            camera.Set(new TagFloat("Z", target.Z));
            camera.Set(new TagFloat("Yaw", viewPort.Location.Yaw));
            camera.Set(new TagFloat("Pitch", viewPort.Location.Pitch));
            camera.Set(new TagFloat("Distance", viewPort.Distance));
            root.Set(camera);
            TagCompound clusterTags = new TagCompound("Clusters");
            foreach (ClusterPlanar cluster in clusters.Values)
                clusterTags.Set(cluster.Save());
            root.Set(clusterTags);
            WorldLoader.Write(root, WorldLoader.GetPath(name));
        }
    }

    public static class WorldLoader
    {
        public static string worldSaveDirectory = Path.Combine(AppContext.BaseDirectory, "Saves");

        internal static string GetPath(string name)
        {
            return Path.Combine(worldSaveDirectory, name + ".nbt");
        }

        internal static void Write(TagCompound root, string path)
        {
            using (BinaryWriter writer = new BinaryWriter(new System.IO.Compression.GZipStream(File.Create(path), System.IO.Compression.CompressionLevel.Fastest)))
                root.Write(writer);
        }

        internal static TagCompound Read(string path)
        {
            using (BinaryReader reader = new BinaryReader(new System.IO.Compression.GZipStream(File.OpenRead(path), System.IO.Compression.CompressionMode.Decompress)))
                return (TagCompound)Tag.Read(reader);
        }
    }
}
