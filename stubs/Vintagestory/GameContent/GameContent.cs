// Stand-in for the Vintage Story game's own content (not the game's code): the entity shape renderer and the health and name tag behaviors, written from what the pelvirio mod calls.
using System.Collections.Generic;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;

namespace Vintagestory.GameContent
{
    /// <summary>
    /// Draws an entity's shape with its textures; tesselates again once the shape is marked modified
    /// </summary>
    public class EntityShapeRenderer : EntityRenderer, ITexPositionSource
    {
        protected EntityAgent eagent;
        protected Dictionary<string, CompositeTexture> extraTexturesByTextureName;
        protected bool shapeFresh;
        protected MeshRef meshRefOpaque;
        protected MeshRef meshRefOit;
        protected LoadedTexture debugTagTexture;
        protected long lastDebugInfoChangeMs;
        protected ITexPositionSource defaultTexSource;
        public CompositeShape OverrideCompositeShape;
        public Shape OverrideEntityShape;
        public int RenderCount;

        public EntityShapeRenderer(Entity entity, ICoreClientAPI api) : base(entity, api)
        {
            eagent = entity as EntityAgent;
        }

        public MeshRef MeshRefOpaque => meshRefOpaque;

        public virtual TextureAtlasPosition this[string textureCode]
        {
            get
            {
                if (extraTexturesByTextureName != null && extraTexturesByTextureName.TryGetValue(textureCode, out CompositeTexture ctex))
                {
                    return capi.EntityTextureAtlas.Positions[ctex.Baked.TextureSubId];
                }
                return defaultTexSource[textureCode];
            }
        }

        protected virtual ITexPositionSource GetTextureSource()
        {
            return capi.Tesselator.GetTextureSource(entity, extraTexturesByTextureName);
        }

        public void MarkShapeModified()
        {
            shapeFresh = false;
        }

        public override void OnEntityLoaded()
        {
            MarkShapeModified();
        }

        public virtual void TesselateShape()
        {
            shapeFresh = true;
            CompositeShape compositeShape = OverrideCompositeShape ?? entity.Properties.Client.Shape;
            Shape shape = OverrideEntityShape ?? entity.Properties.Client.LoadedShape;
            if (shape == null) return;

            entity.OnTesselation(ref shape, compositeShape.Base.ToString());
            defaultTexSource = GetTextureSource();
            capi.Tesselator.TesselateShapeWithJointIds("entity", shape, out MeshData mesh, this, new Vec3f(compositeShape.rotateX, compositeShape.rotateY, compositeShape.rotateZ), compositeShape.QuantityElements, compositeShape.SelectiveElements);
            mesh.Translate(compositeShape.offsetX, compositeShape.offsetY, compositeShape.offsetZ);

            if (meshRefOpaque != null) capi.Render.DeleteMesh(meshRefOpaque);
            meshRefOpaque = capi.Render.UploadMesh(mesh);
        }

        public override void BeforeRender(float dt)
        {
            if (!shapeFresh) TesselateShape();
        }

        /// <summary>
        /// This only counts the call in this stub; the game's renderer draws the entity's uploaded
        /// mesh here.
        /// </summary>
        public override void DoRender3DOpaque(float dt, bool isShadowPass)
        {
            RenderCount++;
        }

        /// <summary>
        /// This only counts the call as well; the game draws the entity into the GUI here.
        /// </summary>
        public override void RenderToGui(float dt, double posX, double posY, double posZ, float yawDelta, float size)
        {
            RenderCount++;
        }
    }

    /// <summary>
    /// This stub only seeds the health tree; the game's health behavior also lowers currenthealth
    /// when the entity takes damage and kills it at zero, which never happens here.
    /// </summary>
    public class EntityBehaviorHealth : EntityBehavior
    {
        public EntityBehaviorHealth(Entity entity) : base(entity)
        {
        }

        /// <summary>
        /// The server gives a new entity its health; the client takes it from the server
        /// </summary>
        public override void Initialize(EntityProperties properties, JsonObject attributes)
        {
            if (entity.World.Side != EnumAppSide.Server || entity.WatchedAttributes.HasAttribute("health")) return;

            float maxhealth = attributes["maxhealth"].AsFloat(20);
            ITreeAttribute health = entity.WatchedAttributes.GetOrAddTreeAttribute("health");
            health.SetFloat("maxhealth", maxhealth);
            health.SetFloat("currenthealth", attributes["currenthealth"].AsFloat(maxhealth));
            entity.WatchedAttributes.MarkPathDirty("health");
        }

        public override string PropertyName()
        {
            return "health";
        }
    }

    public class EntityBehaviorNameTag : EntityBehavior
    {
        public EntityBehaviorNameTag(Entity entity) : base(entity)
        {
        }

        public override void Initialize(EntityProperties properties, JsonObject attributes)
        {
            if (entity.World.Side != EnumAppSide.Server || entity.WatchedAttributes.HasAttribute("nametag")) return;

            entity.WatchedAttributes.GetOrAddTreeAttribute("nametag").SetString("name", "");
            entity.WatchedAttributes.MarkPathDirty("nametag");
        }

        public override string PropertyName()
        {
            return "nametag";
        }
    }
}
