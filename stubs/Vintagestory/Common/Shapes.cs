// Stand-in for the Vintage Story game API (not the game's code): shapes and textures as the entity types name them, written from what the pelvirio mod calls.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Vintagestory.API.Common
{
    public class ShapeElementFace
    {
        [JsonProperty("texture")]
        public string Texture;

        [JsonProperty("uv")]
        public float[] Uv;
    }

    public class ShapeElement
    {
        [JsonProperty("name")]
        public string Name;

        [JsonProperty("from")]
        public double[] From;

        [JsonProperty("to")]
        public double[] To;

        [JsonProperty("faces")]
        public Dictionary<string, ShapeElementFace> Faces;

        [JsonProperty("children")]
        public ShapeElement[] Children;
    }

    public class Shape
    {
        [JsonProperty("textureWidth")]
        public int TextureWidth = 16;

        [JsonProperty("textureHeight")]
        public int TextureHeight = 16;

        [JsonProperty("elements")]
        public ShapeElement[] Elements;

        /// <summary>
        /// Checks that every face names a texture, and logs the faces that don't
        /// </summary>
        public void ResolveReferences(ILogger errorLogger, string shapeNameForLogging)
        {
            foreach (ShapeElement element in Elements ?? new ShapeElement[0])
            {
                foreach (var face in element.Faces ?? new Dictionary<string, ShapeElementFace>())
                {
                    if (face.Value.Texture == null || !face.Value.Texture.StartsWith("#"))
                    {
                        errorLogger.Error("Shape {0}: face {1} of element {2} names no texture", shapeNameForLogging, face.Key, element.Name);
                    }
                }
            }
        }
    }

    public class CompositeShape
    {
        public AssetLocation Base;
        public float rotateX;
        public float rotateY;
        public float rotateZ;
        public float offsetX;
        public float offsetY;
        public float offsetZ;
        public int? QuantityElements;
        public string[] SelectiveElements;
        public bool VoxelizeTexture;

        public override string ToString()
        {
            return Base?.ToString();
        }
    }

    public class BakedCompositeTexture
    {
        public int TextureSubId;
        public AssetLocation BakedName;
    }

    public class CompositeTexture
    {
        public AssetLocation Base;
        public BakedCompositeTexture Baked;
        public CompositeTexture[] Alternates = new CompositeTexture[0];
    }

    /// <summary>
    /// Runs its tasks off the main thread in the game; here at once
    /// </summary>
    public static class TyronThreadPool
    {
        public static void QueueTask(Action action)
        {
            action();
        }
    }
}
