/*
 * Builds the render geometry and the bounds of a tree placed in a world cell. It switches between
 * three shared models as the cell's destruction grows. Load reads the scale from the saved tag,
 * derives the view and collision boxes, and bakes the intact model's vertices into world space.
 * GetDrawData later swaps to the damaged model once destruction passes 0.5, or to the destroyed
 * model past 0.75, and flags the cluster for a redraw. Load must run before GetDrawData, because
 * the vertex and index arrays start out null.
 */
using System;
using System.Linq;
using Carthage;
using Carthage.Graphics;
using Carthage.NBTLib.Tags;
using Carthage.Screens.ScreenComponents;
using Carthage.World;
using Carthage.World.Entities;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NapalmMorning.Screens;

namespace NapalmMorning.World.CellComponents
{
    public class CellComponentTree : CellComponentDestructible
    {
        /// <summary>
        /// These models are shared by every tree. Each constructor call loads them again through
        /// the content manager, which returns its cached copy of any asset already loaded under the
        /// same name.
        /// </summary>
        private static Model treeNice, treeNasty, treeDestroyed;
        /// <summary>
        /// 0 is intact, 1 damaged and 2 destroyed. GetDrawData only ever raises it, so a tree never
        /// goes back to an earlier model unless Load resets it to 0.
        /// </summary>
        private int destructionLevel;

        private float sizeScalar;

        /// <summary>
        /// Vertices already rotated, scaled and moved to the tree's position, together with the
        /// model's own indices; both are handed to the cluster on every GetDrawData call.
        /// </summary>
        private VertexPositionNormalColor[] verts;
        private short[] inds;

        public CellComponentTree(CarthageEngine carthage) : base("Tree")
        {
            sizeScalar = 1;

            treeNice = carthage.Content.Load<Model>("TreeNice");
            treeNasty = carthage.Content.Load<Model>("TreeNasty");
            treeDestroyed = carthage.Content.Load<Model>("TreeDestroyed");
            destructionLevel = 0;
        }

        public override void GetDrawData(ClusterDrawData drawData)
        {
            // The thresholds are checked from the highest down, so a cell that jumps straight to
            // 0.8 skips the damaged model and goes directly to the destroyed one.
            if (cell.Destruction > 0.75)
            {
                if (destructionLevel < 2)
                {
                    destructionLevel = 2;
                    cell.cluster.requiresRedraw = true;

                    verts = new VertexPositionNormalColor[treeDestroyed.Meshes[0].MeshParts[0].NumVertices];
                    treeDestroyed.Meshes[0].MeshParts[0].VertexBuffer.GetData(verts);
                    // Each vertex is rotated about Y, then scaled uniformly, then offset by
                    // position, so the model's origin lands on the tree's position.
                    Matrix transform = Matrix.CreateRotationY(rotation.Y)*Matrix.CreateScale(sizeScalar);
                    for (int i = 0; i < verts.Length; i++)
                    {
                        verts[i].Position = position + Vector3.Transform(verts[i].Position, transform);
                    }
                    inds = new short[treeDestroyed.Meshes[0].MeshParts[0].IndexBuffer.IndexCount];
                    treeDestroyed.Meshes[0].MeshParts[0].IndexBuffer.GetData(inds);
                }
            }
            else if (cell.Destruction > 0.5 && destructionLevel < 1)
            {
                destructionLevel = 1;
                cell.cluster.requiresRedraw = true;

                verts = new VertexPositionNormalColor[treeNasty.Meshes[0].MeshParts[0].NumVertices];
                treeNasty.Meshes[0].MeshParts[0].VertexBuffer.GetData(verts);
                Matrix transform = Matrix.CreateRotationY(rotation.Y) * Matrix.CreateScale(sizeScalar);
                for (int i = 0; i < verts.Length; i++)
                {
                    verts[i].Position = position + Vector3.Transform(verts[i].Position, transform);
                }
                inds = new short[treeNasty.Meshes[0].MeshParts[0].IndexBuffer.IndexCount];
                treeNasty.Meshes[0].MeshParts[0].IndexBuffer.GetData(inds);
            }

            // When no threshold is newly crossed, the arrays built earlier are added again
            // unchanged.
            drawData.AddVertices(verts);
            drawData.AddIndices(inds);
		}

        public override CellComponent Clone()
        {
            // MemberwiseClone makes a shallow copy, so the clone shares the verts and inds arrays
            // with this tree. The two only diverge when one of them rebuilds, because a rebuild
            // assigns new arrays rather than writing into the shared ones.
            return (CellComponent)this.MemberwiseClone();
        }

        public override void Load(CellHigh cell, TagCompound tag)
        {
            base.Load(cell, tag);

            sizeScalar = tag.Get<TagFloat>("scale").Value;

            // Worked example of the footprint: a scale of 1.5 gives a radius of 30 and a height of
            // 15. The four axis points are rotated and their minimum and maximum taken. At
            // rotation 0 the box spans -30 to 30 in X and Z; at 45 degrees it spans about -21.2 to
            // 21.2.
            float radius = 20.0f*sizeScalar;
            float height = 10.0f * sizeScalar;
            Vector3 p1 = Vector3.Transform(new Vector3(0, 0, -radius), Matrix.CreateRotationY(rotation.Y));
            Vector3 p2 = Vector3.Transform(new Vector3(radius, 0, 0), Matrix.CreateRotationY(rotation.Y));
            Vector3 p3 = Vector3.Transform(new Vector3(0, 0, radius), Matrix.CreateRotationY(rotation.Y));
            Vector3 p4 = Vector3.Transform(new Vector3(-radius, 0, 0), Matrix.CreateRotationY(rotation.Y));
            float minX = Math.Min(Math.Min(p1.X, p2.X), Math.Min(p3.X, p4.X));
            float minZ = Math.Min(Math.Min(p1.Z, p2.Z), Math.Min(p3.Z, p4.Z));
            float maxX = Math.Max(Math.Max(p1.X, p2.X), Math.Max(p3.X, p4.X));
            float maxZ = Math.Max(Math.Max(p1.Z, p2.Z), Math.Max(p3.Z, p4.Z));

            viewable = true;
            viewBox = new BoundingBox(new Vector3(minX, 0, minZ), new Vector3(maxX, height, maxZ));

            collisions = true;
            collisionBox = new BoundingBox(new Vector3(minX, 0, minZ), new Vector3(maxX, height, maxZ));
            
            destructionLevel = 0;
            verts = new VertexPositionNormalColor[treeNice.Meshes[0].MeshParts[0].NumVertices];
            treeNice.Meshes[0].MeshParts[0].VertexBuffer.GetData(verts);
            Matrix transform = Matrix.CreateRotationY(rotation.Y) * Matrix.CreateScale(sizeScalar);
            for (int i = 0; i < verts.Length; i++)
            {
                verts[i].Position = position + Vector3.Transform(verts[i].Position, transform);
            }
            inds = new short[treeNice.Meshes[0].MeshParts[0].IndexBuffer.IndexCount];
            treeNice.Meshes[0].MeshParts[0].IndexBuffer.GetData(inds);
        }
    }
}
