// Stand-in for the Carthage engine, which is not to be had: the cells of a planar world, the
// square clusters they are generated, drawn and saved in, and the geometry a cluster gathers.
using System;
using System.Collections.Generic;
using System.Linq;
using Carthage.Graphics;
using Carthage.NBTLib.Tags;
using Carthage.Registries;
using Carthage.Types;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Carthage.World
{
    public class CellLow
    {
        /// <summary>World units a side.</summary>
        public static int cellWidth = 8;
    }

    public class CellHigh : CellLow
    {
        /// <summary>All the destruction added to cells since the world was made.</summary>
        public static float DestructionCounter;

        public FloatRect bounds;
        public ClusterPlanar cluster;
        public Dictionary<string, CellComponent> cellComponents = new Dictionary<string, CellComponent>();
        public float Destruction { get; private set; }
        readonly TagCompound tag;

        /// <summary>
        /// Loads a cell from its tag: "D", its destruction, and a compound for each component,
        /// named by the identifier of the registered component that loads it.
        /// </summary>
        public CellHigh(ClusterPlanar cluster, FloatRect bounds, TagCompound tag)
        {
            this.cluster = cluster;
            this.bounds = bounds;
            this.tag = tag;
            Destruction = tag.Get<TagFloat>("D").Value;
            foreach (TagCompound componentTag in tag.Tags.OfType<TagCompound>())
            {
                CellComponent component = CellComponentRegistry.Create(componentTag.Name);
                component.Load(this, componentTag);
                cellComponents[componentTag.Name] = component;
            }
        }

        public void AddDestruction(float amount)
        {
            float before = Destruction;
            Destruction = MathHelper.Clamp(Destruction + amount, 0, 1);
            DestructionCounter += Destruction - before;
            cluster.requiresRedraw = true;
        }

        public bool Passable
        {
            get { return cellComponents.Values.All(c => c.GetPassable()); }
        }

        internal TagCompound Save()
        {
            tag.Set(new TagFloat("D", Destruction));
            return tag;
        }
    }

    public class ClusterPlanar
    {
        /// <summary>Cells a side.</summary>
        public static int clusterWidth = 16;

        public bool requiresRedraw = true;
        public readonly Point coordinates;
        public readonly CellHigh[,] cells;
        readonly Dictionary<string, Batch> batches = new Dictionary<string, Batch>();

        class Batch
        {
            public VertexBuffer vertices;
            public IndexBuffer indices;
            public BasicEffectSettings settings;
        }

        public ClusterPlanar(Point coordinates)
        {
            this.coordinates = coordinates;
            cells = new CellHigh[clusterWidth, clusterWidth];
        }

        /// <summary>The cluster's area in world units.</summary>
        public FloatRect bounds
        {
            get
            {
                float size = clusterWidth * CellLow.cellWidth;
                return new FloatRect(coordinates.X * size, coordinates.Y * size, size, size);
            }
        }

        public IEnumerable<CellHigh> Cells
        {
            get { return cells.Cast<CellHigh>(); }
        }

        BoundingBox? bounding;

        /// <summary>The box around the view boxes of all the cluster's components.</summary>
        public BoundingBox box
        {
            get
            {
                if (bounding == null)
                    bounding = BoundingBox.CreateMerged(new BoundingBox(new Vector3(bounds.left, 0, bounds.top), new Vector3(bounds.right, 0, bounds.bottom)),
                        Cells.SelectMany(c => c.cellComponents.Values).Select(c => c.absViewBox).Aggregate(BoundingBox.CreateMerged));
                return bounding.Value;
            }
        }

        internal TagCompound Save()
        {
            TagCompound tag = new TagCompound(coordinates.X + "|" + coordinates.Y);
            for (int x = 0; x < clusterWidth; x++)
                for (int z = 0; z < clusterWidth; z++)
                    tag.Set(cells[x, z].Save());
            return tag;
        }

        /// <summary>Gathers each kind of component's geometry in one buffer of its own.</summary>
        void Rebuild(GraphicsDevice device)
        {
            requiresRedraw = false;
            ReleaseGraphics();
            Dictionary<string, ClusterDrawData> data = new Dictionary<string, ClusterDrawData>();
            foreach (CellHigh cell in Cells)
                foreach (CellComponent component in cell.cellComponents.Values)
                {
                    ClusterDrawData drawData;
                    if (!data.TryGetValue(component.identifier, out drawData))
                        data[component.identifier] = drawData = new ClusterDrawData();
                    drawData.Begin(new Vector3(cell.bounds.left, 0, cell.bounds.top));
                    component.GetDrawData(drawData);
                }
            foreach (var pair in data.Where(d => d.Value.indices.Count > 0))
            {
                Batch batch = new Batch { settings = BasicEffectSettings.Get(pair.Key) };
                batch.vertices = new VertexBuffer(device, VertexPositionNormalColor.VertexDeclaration, pair.Value.vertices.Count, BufferUsage.WriteOnly);
                batch.vertices.SetData(pair.Value.vertices.ToArray());
                batch.indices = new IndexBuffer(device, IndexElementSize.ThirtyTwoBits, pair.Value.indices.Count, BufferUsage.WriteOnly);
                batch.indices.SetData(pair.Value.indices.ToArray());
                batches[pair.Key] = batch;
            }
        }

        internal void ReleaseGraphics()
        {
            foreach (Batch batch in batches.Values)
            {
                batch.vertices.Dispose();
                batch.indices.Dispose();
            }
            batches.Clear();
        }

        /// <summary>Draws the see-through batches or the solid ones, each with its named settings.</summary>
        internal void Draw(GraphicsDevice device, BasicEffect effect, bool seeThrough)
        {
            if (requiresRedraw)
                Rebuild(device);
            foreach (Batch batch in batches.Values.Where(b => (b.settings != null && b.settings.Alpha < 1) == seeThrough))
            {
                BasicEffectSettings old = batch.settings?.Apply(effect);
                effect.CurrentTechnique.Passes[0].Apply();
                device.SetVertexBuffer(batch.vertices);
                device.Indices = batch.indices;
                device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, batch.indices.IndexCount / 3);
                old?.Apply(effect);
            }
        }
    }

    /// <summary>
    /// What a cluster draws. Components add vertices relative to their cell's corner, and indices
    /// relative to the first vertex that they added.
    /// </summary>
    public class ClusterDrawData
    {
        internal readonly List<VertexPositionNormalColor> vertices = new List<VertexPositionNormalColor>();
        internal readonly List<int> indices = new List<int>();
        Vector3 corner;
        int firstVertex;

        internal void Begin(Vector3 corner)
        {
            this.corner = corner;
            firstVertex = vertices.Count;
        }

        public void AddVertex(VertexPositionNormalColor vertex)
        {
            vertex.Position += corner;
            vertices.Add(vertex);
        }

        public void AddVertices(VertexPositionNormalColor[] vertices)
        {
            foreach (VertexPositionNormalColor vertex in vertices)
                AddVertex(vertex);
        }

        public void AddIndices(short[] indices)
        {
            foreach (short index in indices)
                this.indices.Add(firstVertex + index);
        }
    }

    /// <summary>Smooth noise in 0..1 over the world's X and Z, one independent layer per number.</summary>
    public class TerrainGenerator
    {
        public float Frequency = 0.01f;
        readonly int[] permutation = new int[512];

        public TerrainGenerator(int seed)
        {
            Random random = new Random(seed);
            int[] values = Enumerable.Range(0, 256).OrderBy(i => random.Next()).ToArray();
            for (int i = 0; i < 512; i++)
                permutation[i] = values[i & 255];
        }

        /// <summary>Four octaves of gradient noise, each of twice the frequency and half the weight.</summary>
        public float GetValue(float x, float z, int layer)
        {
            double fx = x * Frequency + layer * 37.3, fz = z * Frequency - layer * 19.7;
            double sum = 0, weight = 1, total = 0;
            for (int octave = 0; octave < 4; octave++)
            {
                sum += weight * Noise(fx, fz);
                total += weight;
                weight /= 2;
                fx *= 2;
                fz *= 2;
            }
            return MathHelper.Clamp((float)(0.5 + sum / total), 0, 1);
        }

        double Noise(double x, double z)
        {
            int xi = (int)Math.Floor(x), zi = (int)Math.Floor(z);
            double xf = x - xi, zf = z - zi;
            int X = xi & 255, Z = zi & 255;
            double u = Fade(xf), v = Fade(zf);
            double a = Lerp(Gradient(permutation[permutation[X] + Z], xf, zf), Gradient(permutation[permutation[X + 1] + Z], xf - 1, zf), u);
            double b = Lerp(Gradient(permutation[permutation[X] + Z + 1], xf, zf - 1), Gradient(permutation[permutation[X + 1] + Z + 1], xf - 1, zf - 1), u);
            return Lerp(a, b, v);
        }

        static double Lerp(double a, double b, double t)
        {
            return a + (b - a) * t;
        }

        static double Fade(double t)
        {
            return t * t * t * (t * (t * 6 - 15) + 10);
        }

        static double Gradient(int hash, double x, double z)
        {
            switch (hash & 3)
            {
                case 0: return x + z;
                case 1: return -x + z;
                case 2: return x - z;
                default: return -x - z;
            }
        }
    }
}
