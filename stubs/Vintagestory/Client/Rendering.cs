// Stand-in for the Vintage Story game API (not the game's code): meshes, the tesselator, textures and the render API, written from what the pelvirio mod calls.
using System;
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;

namespace Vintagestory.API.Client
{
    public enum EnumChunkRenderPass
    {
        Opaque,
        Transparent
    }

    public class TextureAtlasPosition
    {
        public int SubId;
        public AssetLocation Texture;
        public float x1;
        public float y1;
        public float x2;
        public float y2;
    }

    public interface ITexPositionSource
    {
        TextureAtlasPosition this[string textureCode] { get; }
    }

    /// <summary>
    /// The entity textures, each baked composite texture at its own sub id
    /// </summary>
    public class TextureAtlas
    {
        public List<TextureAtlasPosition> Positions = new List<TextureAtlasPosition>();
        public Size2i Size = new Size2i(1024, 1024);

        public int Add(AssetLocation texture)
        {
            int subId = Positions.Count;
            // Each position here covers the whole texture, from 0 to 1 on both axes, whereas the
            // game packs many textures into one atlas image and gives each one only a part of it.
            Positions.Add(new TextureAtlasPosition() { SubId = subId, Texture = texture, x1 = 0, y1 = 0, x2 = 1, y2 = 1 });
            return subId;
        }
    }

    /// <summary>
    /// Vertices in threes (xyz), a texture sub id and a texture code for each vertex
    /// </summary>
    public class MeshData
    {
        public float[] xyz = new float[0];
        public int[] TextureIds = new int[0];
        public string[] TextureCodes = new string[0];
        public EnumChunkRenderPass[] RenderPasses = new EnumChunkRenderPass[0];

        public int VerticesCount => TextureIds.Length;

        public void AddVertex(float x, float y, float z, int textureId, string textureCode, EnumChunkRenderPass renderPass = EnumChunkRenderPass.Opaque)
        {
            xyz = xyz.Append(x).Append(y).Append(z).ToArray();
            TextureIds = TextureIds.Append(textureId).ToArray();
            TextureCodes = TextureCodes.Append(textureCode).ToArray();
            RenderPasses = RenderPasses.Append(renderPass).ToArray();
        }

        public MeshData Clone()
        {
            return new MeshData() { xyz = (float[])xyz.Clone(), TextureIds = (int[])TextureIds.Clone(), TextureCodes = (string[])TextureCodes.Clone(), RenderPasses = (EnumChunkRenderPass[])RenderPasses.Clone() };
        }

        public MeshData Clear()
        {
            xyz = new float[0];
            TextureIds = new int[0];
            TextureCodes = new string[0];
            RenderPasses = new EnumChunkRenderPass[0];
            return this;
        }

        public void AddMeshData(MeshData data, EnumChunkRenderPass renderPass)
        {
            for (int i = 0; i < data.VerticesCount; i++)
            {
                AddVertex(data.xyz[i * 3], data.xyz[i * 3 + 1], data.xyz[i * 3 + 2], data.TextureIds[i], data.TextureCodes[i], renderPass);
            }
        }

        public MeshData Translate(float x, float y, float z)
        {
            for (int i = 0; i < xyz.Length; i += 3)
            {
                xyz[i] += x;
                xyz[i + 1] += y;
                xyz[i + 2] += z;
            }
            return this;
        }

        public MeshData Scale(Vec3f origin, float scaleX, float scaleY, float scaleZ)
        {
            for (int i = 0; i < xyz.Length; i += 3)
            {
                xyz[i] = origin.X + (xyz[i] - origin.X) * scaleX;
                xyz[i + 1] = origin.Y + (xyz[i + 1] - origin.Y) * scaleY;
                xyz[i + 2] = origin.Z + (xyz[i + 2] - origin.Z) * scaleZ;
            }
            return this;
        }
    }

    public class MeshRef
    {
        public MeshData Data;
        public bool Disposed;
    }

    public interface IRenderAPI
    {
        MeshRef UploadMesh(MeshData data);
        void DeleteMesh(MeshRef meshRef);
    }

    /// <summary>
    /// Keeps what is uploaded until it is deleted
    /// </summary>
    public class RenderAPI : IRenderAPI
    {
        public List<MeshRef> UploadedMeshes = new List<MeshRef>();

        public MeshRef UploadMesh(MeshData data)
        {
            // The ref keeps the very MeshData that was passed in, so later changes to that mesh
            // show through the ref, whereas the game copies the data to the graphics card at
            // upload.
            MeshRef meshRef = new MeshRef() { Data = data };
            UploadedMeshes.Add(meshRef);
            return meshRef;
        }

        public void DeleteMesh(MeshRef meshRef)
        {
            meshRef.Disposed = true;
            UploadedMeshes.Remove(meshRef);
        }
    }

    public interface ITesselatorAPI
    {
        ITexPositionSource GetTextureSource(Entity entity, Dictionary<string, CompositeTexture> extraTextures = null, int altTextureNumber = 0, bool returnNullWhenMissing = false);
        void TesselateShapeWithJointIds(string typeForLogging, Shape shapeBase, out MeshData modeldata, ITexPositionSource texSource, Vec3f rotation, int? quantityElements = null, string[] selectiveElements = null);
        MeshData VoxelizeTexture(CompositeTexture texture, Size2i atlasSize, TextureAtlasPosition pos);
    }

    /// <summary>
    /// Turns each face of a shape's elements into a quad, with the texture its code names in the texture source
    /// </summary>
    public class Tesselator : ITesselatorAPI
    {
        TextureAtlas atlas;

        public Tesselator(TextureAtlas atlas)
        {
            this.atlas = atlas;
        }

        class EntityTextureSource : ITexPositionSource
        {
            public TextureAtlas Atlas;
            public Dictionary<string, CompositeTexture> Textures;
            public Dictionary<string, CompositeTexture> ExtraTextures;

            public TextureAtlasPosition this[string textureCode]
            {
                get
                {
                    CompositeTexture texture = null;
                    if (ExtraTextures == null || !ExtraTextures.TryGetValue(textureCode, out texture)) Textures.TryGetValue(textureCode, out texture);
                    return texture?.Baked == null ? null : Atlas.Positions[texture.Baked.TextureSubId];
                }
            }
        }

        public ITexPositionSource GetTextureSource(Entity entity, Dictionary<string, CompositeTexture> extraTextures = null, int altTextureNumber = 0, bool returnNullWhenMissing = false)
        {
            // altTextureNumber and returnNullWhenMissing are ignored, so a texture that is missing
            // or not baked always gives null here, whereas the game gives null only when asked to
            // and a fallback texture otherwise.
            return new EntityTextureSource() { Atlas = atlas, Textures = entity.Properties.Client.Textures, ExtraTextures = extraTextures };
        }

        public void TesselateShapeWithJointIds(string typeForLogging, Shape shapeBase, out MeshData modeldata, ITexPositionSource texSource, Vec3f rotation, int? quantityElements = null, string[] selectiveElements = null)
        {
            // The rotation argument is never applied, and no joint ids or texture coordinates are
            // kept, unlike the game's tesselator.
            modeldata = new MeshData();
            IEnumerable<ShapeElement> elements = shapeBase.Elements ?? new ShapeElement[0];
            if (selectiveElements != null) elements = elements.Where(element => selectiveElements.Contains(element.Name));
            if (quantityElements != null) elements = elements.Take(quantityElements.Value);

            foreach (ShapeElement element in elements)
            {
                AddElement(modeldata, element, texSource);
            }
        }

        void AddElement(MeshData mesh, ShapeElement element, ITexPositionSource texSource)
        {
            foreach (var face in element.Faces ?? new Dictionary<string, ShapeElementFace>())
            {
                string code = face.Value.Texture.TrimStart('#');
                int textureId = texSource[code]?.SubId ?? -1;
                foreach (double[] corner in FaceCorners(face.Key, element.From, element.To))
                {
                    mesh.AddVertex((float)corner[0] / 16f, (float)corner[1] / 16f, (float)corner[2] / 16f, textureId, code);
                }
            }
            foreach (ShapeElement child in element.Children ?? new ShapeElement[0])
            {
                AddElement(mesh, child, texSource);
            }
        }

        static IEnumerable<double[]> FaceCorners(string facing, double[] from, double[] to)
        {
            switch (facing)
            {
                case "north": return new[] { new[] { from[0], from[1], from[2] }, new[] { to[0], from[1], from[2] }, new[] { to[0], to[1], from[2] }, new[] { from[0], to[1], from[2] } };
                case "south": return new[] { new[] { from[0], from[1], to[2] }, new[] { to[0], from[1], to[2] }, new[] { to[0], to[1], to[2] }, new[] { from[0], to[1], to[2] } };
                case "east": return new[] { new[] { to[0], from[1], from[2] }, new[] { to[0], from[1], to[2] }, new[] { to[0], to[1], to[2] }, new[] { to[0], to[1], from[2] } };
                case "west": return new[] { new[] { from[0], from[1], from[2] }, new[] { from[0], from[1], to[2] }, new[] { from[0], to[1], to[2] }, new[] { from[0], to[1], from[2] } };
                case "up": return new[] { new[] { from[0], to[1], from[2] }, new[] { to[0], to[1], from[2] }, new[] { to[0], to[1], to[2] }, new[] { from[0], to[1], to[2] } };
                default: return new[] { new[] { from[0], from[1], from[2] }, new[] { to[0], from[1], from[2] }, new[] { to[0], from[1], to[2] }, new[] { from[0], from[1], to[2] } };
            }
        }

        /// <summary>
        /// A flat square of the texture, one block wide
        /// </summary>
        public MeshData VoxelizeTexture(CompositeTexture texture, Size2i atlasSize, TextureAtlasPosition pos)
        {
            // The game builds a mesh of small cubes from the texture's pixels, whereas this stub
            // gives one flat quad whatever the texture holds.
            MeshData mesh = new MeshData();
            foreach (double[] corner in FaceCorners("north", new double[] { 0, 0, 8 }, new double[] { 16, 16, 8 }))
            {
                mesh.AddVertex((float)corner[0] / 16f, (float)corner[1] / 16f, (float)corner[2] / 16f, pos?.SubId ?? -1, "all");
            }
            return mesh;
        }
    }

    public class EntityRenderer
    {
        protected Entity entity;
        protected ICoreClientAPI capi;

        public EntityRenderer(Entity entity, ICoreClientAPI api)
        {
            this.entity = entity;
            capi = api;
        }

        public virtual void OnEntityLoaded()
        {
        }

        public virtual void BeforeRender(float dt)
        {
        }

        public virtual void DoRender3DOpaque(float dt, bool isShadowPass)
        {
        }

        public virtual void RenderToGui(float dt, double posX, double posY, double posZ, float yawDelta, float size)
        {
        }

        public virtual void Dispose()
        {
        }
    }
}
