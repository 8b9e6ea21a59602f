// Stand-in for the Carthage engine, which is not to be had: its vertex type and the named
// effect settings that cell components draw with.
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Carthage.Graphics
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct VertexPositionNormalColor : IVertexType
    {
        public Vector3 Position;
        public Vector3 Normal;
        public Color Color;

        public static readonly VertexDeclaration VertexDeclaration = new VertexDeclaration(
            new VertexElement(0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0),
            new VertexElement(12, VertexElementFormat.Vector3, VertexElementUsage.Normal, 0),
            new VertexElement(24, VertexElementFormat.Color, VertexElementUsage.Color, 0));

        public VertexPositionNormalColor(Vector3 position, Vector3 normal, Color color)
        {
            Position = position;
            Normal = normal;
            Color = color;
        }

        VertexDeclaration IVertexType.VertexDeclaration
        {
            get { return VertexDeclaration; }
        }
    }

    /// <summary>
    /// Material values that apply to the geometry of the cell components with the same name.
    /// </summary>
    public class BasicEffectSettings
    {
        static readonly Dictionary<string, BasicEffectSettings> named = new Dictionary<string, BasicEffectSettings>();

        public float Alpha = 1, SpecularPower = 16;
        public Vector3 DiffuseColor = Vector3.One, SpecularColor = Vector3.Zero;

        public BasicEffectSettings(string name)
        {
            named[name] = this;
        }

        public static BasicEffectSettings Get(string name)
        {
            BasicEffectSettings settings;
            named.TryGetValue(name, out settings);
            return settings;
        }

        /// <summary>Sets these values on the effect and answers the ones they replaced.</summary>
        public BasicEffectSettings Apply(BasicEffect effect)
        {
            BasicEffectSettings old = (BasicEffectSettings)MemberwiseClone();
            old.Alpha = effect.Alpha;
            old.SpecularPower = effect.SpecularPower;
            old.DiffuseColor = effect.DiffuseColor;
            old.SpecularColor = effect.SpecularColor;
            effect.Alpha = Alpha;
            effect.SpecularPower = SpecularPower;
            effect.DiffuseColor = DiffuseColor;
            effect.SpecularColor = SpecularColor;
            return old;
        }
    }
}
