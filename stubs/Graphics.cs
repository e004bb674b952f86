// Stand-in for the game host (not the game): written from the mod's callers only.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Engine;
using Engine.Graphics;
using Engine.Media;

namespace Engine.Graphics
{
    public class Texture2D { public string Name; }

    public class ModelBone
    {
        public string Name;
        public int Index;
        public ModelBone ParentBone;
        public Matrix Transform = Matrix.Identity;
    }

    public struct ModelVertex
    {
        public Vector3 Position;
        public Vector2 TextureCoordinate;
    }

    public class ModelMeshPart { public List<ModelVertex> Vertices = new List<ModelVertex>(); }

    public class ModelMesh
    {
        public string Name;
        public ModelBone ParentBone;
        public List<ModelMeshPart> MeshParts = new List<ModelMeshPart>();
    }

    public class Model
    {
        public List<ModelBone> Bones = new List<ModelBone>();
        public List<ModelMesh> Meshes = new List<ModelMesh>();

        public ModelBone FindBone(string name, bool throwIfNotFound = true)
        {
            ModelBone bone = Bones.Find(b => b.Name == name);
            if (bone == null && throwIfNotFound) throw new InvalidOperationException($"Bone \"{name}\" not found.");
            return bone;
        }
    }

    // One recorded draw call (Kind: "Mesh", "Cube", "Flat", "Text", "Line"; Item: mesh, block value or text; Texture if given).
    public class DrawRecord
    {
        public string Kind;
        public object Item;
        public Color Color;
        public float Size;
        public Matrix Matrix;
        public Vector3 Position, End;
        public Texture2D Texture;
    }

    public class PrimitivesRenderer3D
    {
        public List<DrawRecord> Draws = new List<DrawRecord>();
        /// <summary>
        /// Font, layer and every render state are ignored, and each call returns a new batch that
        /// writes into Draws. The real renderer reuses one batch per matching font, layer and state
        /// set.
        /// </summary>
        public FontBatch3D FontBatch(BitmapFont font, int layer, DepthStencilState depthStencilState, RasterizerState rasterizerState,
            BlendState blendState, SamplerState samplerState) => new FontBatch3D(this);
        public FlatBatch3D FlatBatch() => new FlatBatch3D(this);
    }

    public class FontBatch3D
    {
        readonly PrimitivesRenderer3D m_renderer;
        public FontBatch3D(PrimitivesRenderer3D renderer) { m_renderer = renderer; }
        /// <summary>
        /// Only text, position and color are recorded. Right, up and anchor, which the real batch
        /// uses to orient and align the glyphs, are dropped.
        /// </summary>
        public void QueueText(string text, Vector3 position, Vector3 right, Vector3 up, Color color, TextAnchor anchor) =>
            m_renderer.Draws.Add(new DrawRecord { Kind = "Text", Item = text, Color = color, Position = position });
    }

    public class FlatBatch3D
    {
        readonly PrimitivesRenderer3D m_renderer;
        public FlatBatch3D(PrimitivesRenderer3D renderer) { m_renderer = renderer; }
        public void QueueLine(Vector3 p1, Vector3 p2, Color color) =>
            m_renderer.Draws.Add(new DrawRecord { Kind = "Line", Color = color, Position = p1, End = p2 });
    }

    public class DepthStencilState { public static readonly DepthStencilState DepthRead = new DepthStencilState(); }
    public class RasterizerState { public static readonly RasterizerState CullNoneScissor = new RasterizerState(); }
    public class BlendState { public static readonly BlendState AlphaBlend = new BlendState(); }
    public class SamplerState { public static readonly SamplerState LinearClamp = new SamplerState(); }

    [Flags]
    public enum TextAnchor { HorizontalCenter = 1, Bottom = 2 }
}

namespace Engine.Media
{
    public class BitmapFont { public string Name; }
}

namespace Game
{
    public static class ContentManager
    {
        static readonly Dictionary<string, object> m_cache = new Dictionary<string, object>();

        // Texture2D and BitmapFont are blank named objects; a Model is read from "<mod folder>/<name>.xml".
        public static T Get<T>(string name)
        {
            string key = typeof(T).Name + ":" + name;
            if (!m_cache.TryGetValue(key, out object item))
            {
                if (typeof(T) == typeof(Texture2D)) item = new Texture2D { Name = name };
                else if (typeof(T) == typeof(BitmapFont)) item = new BitmapFont { Name = name };
                else if (typeof(T) == typeof(Model)) item = LoadModel(name);
                else throw new NotSupportedException($"ContentManager cannot load {typeof(T).Name} \"{name}\".");
                m_cache[key] = item;
            }
            return (T)item;
        }

        static Model LoadModel(string name)
        {
            string path = ModsManager.ModDirectories.Select(d => Path.Combine(d, name + ".xml")).FirstOrDefault(File.Exists);
            if (path == null)
                throw new FileNotFoundException($"Model \"{name}\" not found: no {name}.xml in the mod folders [{string.Join(", ", ModsManager.ModDirectories)}].");
            XElement root = XElement.Load(path);
            var model = new Model();
            var parents = new List<string>();
            foreach (XElement e in root.Elements("Bone"))
            {
                string transform = (string)e.Attribute("Transform");
                model.Bones.Add(new ModelBone { Name = (string)e.Attribute("Name"), Index = model.Bones.Count, Transform = string.IsNullOrEmpty(transform) ? Matrix.Identity : ParseMatrix(transform) });
                parents.Add((string)e.Attribute("Parent"));
            }
            for (int i = 0; i < parents.Count; i++)
                if (!string.IsNullOrEmpty(parents[i])) model.Bones[i].ParentBone = model.FindBone(parents[i]);
            foreach (XElement e in root.Elements("Mesh"))
            {
                var part = new ModelMeshPart();
                foreach (XElement v in e.Elements("Vertex"))
                {
                    float[] p = Floats((string)v.Attribute("Position"), 3), uv = Floats((string)v.Attribute("Uv") ?? "0,0", 2);
                    part.Vertices.Add(new ModelVertex { Position = new Vector3(p[0], p[1], p[2]), TextureCoordinate = new Vector2(uv[0], uv[1]) });
                }
                var mesh = new ModelMesh { Name = (string)e.Attribute("Name"), ParentBone = model.FindBone((string)e.Attribute("Bone")) };
                mesh.MeshParts.Add(part);
                model.Meshes.Add(mesh);
            }
            return model;
        }

        static Matrix ParseMatrix(string s)
        {
            float[] m = Floats(s, 16);
            return new Matrix(m[0], m[1], m[2], m[3], m[4], m[5], m[6], m[7], m[8], m[9], m[10], m[11], m[12], m[13], m[14], m[15]);
        }

        static float[] Floats(string s, int count)
        {
            float[] values = (s ?? "").Split(',').Select(x => float.Parse(x.Trim(), CultureInfo.InvariantCulture)).ToArray();
            if (values.Length != count) throw new FormatException($"Expected {count} numbers in \"{s}\".");
            return values;
        }
    }
}
