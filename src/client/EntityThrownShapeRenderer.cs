/*
 * Builds the model for thrown machine entities and the text tag that shows their attributes.
 * TesselateShape first lets the base class build its mesh. For EntityThrownMachineFlyingVC it then
 * rebuilds the mesh on a worker thread, either by voxelizing a texture or by tesselating the
 * shape. The result is split into opaque and transparent parts, and the GPU upload is queued back
 * to the main thread. UpdateMachineInfo rebuilds the tag from WatchedAttributes and Attributes and
 * then clears the dirty flags. The render overrides only forward to the base class.
 */
using System;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Util;
using Vintagestory.GameContent;
using pelvirio.src.common;

namespace pelvirio.src.client
{
    public class EntityThrownShapeRenderer : EntityShapeRenderer
    {
        /// <summary>
        /// Taken on the calling thread before the worker task is queued, so the task reads the
        /// "all" atlas position from it rather than fetching a texture source itself.
        /// </summary>
        ITexPositionSource defaultTexSource;

        public EntityThrownShapeRenderer(Entity entity, ICoreClientAPI api) : base(entity, api)
        {
            // Null when the entity is not an EntityAgent.
            eagent = entity as EntityAgent;
        }

        /// <summary>
        /// The call order matters: OnMachineInfoChanged reads AllDirty and PartialDirty to decide
        /// whether to rebuild, so clearing them first would make it return early whenever a tag
        /// texture exists.
        /// </summary>
        protected void UpdateMachineInfo(float dt)
        {
            OnMachineInfoChanged();
            entity.DebugAttributes.MarkClean();
        }

        public override void TesselateShape()
        {
            // For every entity type other than EntityThrownMachineFlyingVC, the base mesh is the
            // only one built.
            base.TesselateShape();

            if (entity is EntityThrownMachineFlyingVC)
            {
                // The override shape and composite shape take precedence over the ones in the
                // entity's client properties.
                CompositeShape compositeShape = OverrideCompositeShape != null ? OverrideCompositeShape : entity.Properties.Client.Shape;
                Shape entityShape = (OverrideEntityShape != null) ? OverrideEntityShape : entity.Properties.Client.LoadedShape;

                defaultTexSource = GetTextureSource();
                
                // Tesselation runs off the main thread, but meshes may only be uploaded on the
                // main thread, so the upload is queued back below.
                TyronThreadPool.QueueTask(() =>
                {
                    MeshData bakedModel;
                    capi.Tesselator.TesselateShapeWithJointIds(
                        "entity-thrown-machine-flying",
                        entityShape,
                        out bakedModel,
                        this,
                        new Vec3f(compositeShape.rotateX, compositeShape.rotateY, compositeShape.rotateZ),
                        compositeShape.QuantityElements,
                        compositeShape.SelectiveElements
                    );

                    bakedModel.Scale(new Vec3f(0.05f,0.05f,0.05f), 1, 1, 1);
                    bakedModel.Translate(compositeShape.offsetX, compositeShape.offsetY, compositeShape.offsetZ);

                    if (entity.Properties.Client.Shape.VoxelizeTexture)
                    {
                        // Index 0 uses FirstTexture, and any other index wraps around the
                        // alternates. For example, index 5 with 3 alternates selects
                        // alternates[2].
                        int textureIndex = entity.WatchedAttributes.GetInt("textureIndex", 0);

                        TextureAtlasPosition texPos = defaultTexSource["all"];
                        CompositeTexture[] alternates = this.entity.Properties.Client.FirstTexture.Alternates;

                        CompositeTexture tex = textureIndex == 0 ? entity.Properties.Client.FirstTexture : alternates[textureIndex % alternates.Length];

                        bakedModel = capi.Tesselator.VoxelizeTexture(tex, capi.EntityTextureAtlas.Size, texPos);
                        // xyz holds packed x,y,z floats, so the loop steps by 3. Each vertex moves
                        // -0.125 in x, -0.5 in y and +0.0625 in z.
                        for (int i = 0; i < bakedModel.xyz.Length; i += 3)
                        {
                            bakedModel.xyz[i] -= 0.125f;
                            bakedModel.xyz[i + 1] -= 0.5f;
                            bakedModel.xyz[i + 2] += 0.0625f;
                        }
                    }
                    else
                    {
                        try
                        {
                            capi.Tesselator.TesselateShapeWithJointIds(
                                "entity-thrown-machine-flying",
                                entityShape,
                                out bakedModel,
                                this,
                                new Vec3f(compositeShape.rotateX, compositeShape.rotateY, compositeShape.rotateZ),
                                compositeShape.QuantityElements,
                                compositeShape.SelectiveElements
                            );

                            bakedModel.Translate(compositeShape.offsetX, compositeShape.offsetY, compositeShape.offsetZ);

                            // Scales every vertex by 0.7 on each axis, relative to the point
                            // (0.05, 0.05, 0.05).
                            bakedModel.Scale(new Vec3f(0.05f, 0.05f, 0.05f), 0.7f, 0.7f,0.7f);
                        }
                        catch (Exception e)
                        {
                            // Returning here ends the task before the upload step, so the meshes
                            // from the previous upload stay in place.
                            capi.World.Logger.Fatal("Failed tesselating entity {0} with id {1}. Entity will probably be invisible!. The teselator threw {2}", entity.Code, entity.EntityId, e);
                            return;
                        }
                    }

                    // Clone().Clear() gives an empty mesh with the same layout. AddMeshData with a
                    // render pass then copies in only the faces tagged with that pass.
                    MeshData opaqueMesh = bakedModel.Clone().Clear();
                    MeshData oitMesh = bakedModel.Clone().Clear();

                    opaqueMesh.AddMeshData(bakedModel, EnumChunkRenderPass.Opaque);
                    oitMesh.AddMeshData(bakedModel, EnumChunkRenderPass.Transparent);

                    // Old GPU meshes are deleted before the shutdown check, so nothing is left
                    // allocated when the client is closing. An empty part is not uploaded and its
                    // ref stays null.
                    capi.Event.EnqueueMainThreadTask(() =>
                    {
                        if (meshRefOpaque != null)
                        {
                            capi.Render.DeleteMesh(meshRefOpaque);
                            meshRefOpaque = null;
                        }
                        if (meshRefOit != null)
                        {
                            capi.Render.DeleteMesh(meshRefOit);
                            meshRefOit = null;
                        }
                        if (capi.IsShuttingDown) return;

                        if (opaqueMesh.VerticesCount > 0)
                        {
                            meshRefOpaque = capi.Render.UploadMesh(opaqueMesh);
                        }

                        if (oitMesh.VerticesCount > 0)
                        {
                            meshRefOit = capi.Render.UploadMesh(oitMesh);
                        }
                    }, "uploadentitymesh");
                });
            }
            
        }

        public override void BeforeRender(float dt)
        {
            base.BeforeRender(dt);
        }

        protected void OnMachineInfoChanged()
        {
            bool showDebugInfo = true;
            // When nothing is dirty and a tag texture already exists, the current texture is kept.
            if (showDebugInfo && !(entity.DebugAttributes.AllDirty) && !entity.DebugAttributes.PartialDirty && debugTagTexture != null) return;

            if (debugTagTexture != null)
            {
                // When the player is more than 15 blocks away (squared distance above 225) and the
                // texture is wider than 10 px, the stale texture is kept instead of being rebuilt.
                if (showDebugInfo && capi.World.Player.Entity.Pos.SquareDistanceTo(entity.Pos) > 15 * 15 && debugTagTexture.Width > 10) return;

                debugTagTexture.Dispose();
                debugTagTexture = null;
            }

            StringBuilder b = new StringBuilder();
            foreach (var val in entity.WatchedAttributes)
            {
                b.AppendLine(val.Key + ": " + val.Value);
            }

            foreach (var val in entity.Attributes)
            {
                b.AppendLine(val.Key + ": " + val.Value);
            }

            // The old texture has already been disposed by this point, so an entity that is not
            // selected ends up with no tag at all.
            EntitySelection sel = capi.World.Player.CurrentEntitySelection;
            if (sel?.Entity != entity) return;

            debugTagTexture = capi.Gui.TextTexture.GenUnscaledTextTexture(
                b.ToString(),
                new CairoFont(32, GuiStyle.StandardFontName, ColorUtil.WhiteArgbDouble, null),
                new TextBackground() { FillColor = GuiStyle.DialogDefaultBgColor, Padding = 3, Radius = GuiStyle.ElementBGRadius }
            );

            // Records when the tag was last regenerated, in world milliseconds.
            lastDebugInfoChangeMs = entity.World.ElapsedMilliseconds;
        }

        public override void DoRender3DOpaque(float dt, bool isShadowPass)
        {
            base.DoRender3DOpaque(dt, isShadowPass);
        }

        public override void RenderToGui(float dt, double posX, double posY, double posZ, float yawDelta, float size)
        {
            base.RenderToGui(dt, posX, posY, posZ, yawDelta, size);
        }
        
    }
}
