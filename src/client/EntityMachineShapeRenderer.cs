/*
 * Builds the client-side mesh for a flying machine entity from four shape assets, base, frame,
 * engine and module, and picks their textures from numbers the machine entity reports. The frame,
 * engine and module files are chosen by the machine's model numbers. The texture numbers remap
 * generic texture codes in a copied texture dictionary. A 500 ms tick listener watches a synced
 * flag, and when the flag is set it re-tesselates, sends a refresh packet and clears the flag.
 * Tesselation merges the four shapes' elements and builds the mesh on a pool thread, then swaps
 * the opaque and transparent meshes in on the main thread. Dispose removes the tick listener and
 * the shape-reload hook that the constructor registered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;
using pelvirio.src.common;
using pelvirio.src.system;


namespace pelvirio.src.client
{
    public class EntityMachineShapeRenderer : EntityShapeRenderer
    {
        /// <summary>
        /// Fallback texture source for codes not found in the remapped dictionary; rebuilt by
        /// GetTextureSource during each tesselation and after each texture remap.
        /// </summary>
        ITexPositionSource newdefaultTexSource;
        /// <summary>
        /// Kept so Dispose can unregister exactly the listener this instance registered.
        /// </summary>
        long machineInfoListenerId;

        /// <summary>
        /// Machine Render extends EntityShapeRender to reuse its methods
        /// </summary >
        public override TextureAtlasPosition this[string textureCode]
        {
            get
            {
                // Lookup order: a code present in the remapped dictionary wins, so after remapping
                // "frame" to, say, the "frame3" entry, the baked atlas position of that entry is
                // returned.
                CompositeTexture ctex = null;

                if (extraTexturesByTextureName != null && extraTexturesByTextureName.TryGetValue(textureCode, out ctex))
                {
                    // Uses the texture's baked sub-id, so the composite texture must already have
                    // been baked into the entity atlas.
                    return capi.EntityTextureAtlas.Positions[ctex.Baked.TextureSubId];
                }

                // Any code not remapped falls through to the source built from the entity's
                // texture index.
                return newdefaultTexSource[textureCode];
            }
        }

        bool loaded = false;
        public EntityMachineShapeRenderer(Entity entity, ICoreClientAPI api) : base(entity, api)
        {



            // Stored in the base renderer's agent field so later base logic and the shadow flag
            // below can use it.
            eagent = entity as EntityAgent;
            //Checks through the Tick whether the entity asks for a visual refresh and refreshes the tesselation
            machineInfoListenerId = api.Event.RegisterGameTickListener(UpdateMachineInfo, 500);
            // A shape reload marks the shape modified so the base renderer calls TesselateShape
            // again; Dispose detaches this handler.
            api.Event.ReloadShapes += MarkShapeModified;
            // Turns off shadow rendering for this entity.
            eagent.IsShadowRendered = false;
        }


        /// <summary>
        /// Runs every 500 ms from the listener registered in the constructor.
        /// </summary>
        protected void UpdateMachineInfo(float dt)
        {
            // Both presence and value are checked, so an entity that never set the flag is left
            // alone.
            if (entity.WatchedAttributes.HasAttribute("vc-machine-visual-render-refresh")) {
                if (entity.WatchedAttributes.GetBool("vc-machine-visual-render-refresh") == true) {
                    // Rebuilds synchronously here, but the actual mesh swap happens later on the
                    // main thread queue.
                    TesselateShape();
                    // Tells the server the refresh was handled, sent only after the rebuild has
                    // been started.
                    NetworkHandlerVC.clientChannel.SendPacket(new NetworkMessage_MachineRenderRefresh());
                    // Cleared locally so the next tick does not rebuild again unless the flag is
                    // set true once more.
                    entity.WatchedAttributes.SetBool("vc-machine-visual-render-refresh", false);
                }
            }
        }

        protected override ITexPositionSource GetTextureSource()
        {
            // A missing "textureIndex" attribute falls back to 0, the first texture variant.
            int textureIndex = this.entity.WatchedAttributes.GetInt("textureIndex", 0);
            // Passes the current extra-texture dictionary, so a source built after
            // applyMachineTextures sees the remapped entries.
            return this.capi.Tesselator.GetTextureSource(this.entity, base.extraTexturesByTextureName, textureIndex, false);
        }

        public override void OnEntityLoaded()
        {
            // Records that the entity finished loading before the shape is marked for rebuilding.
            this.loaded = true;
            // Lets the base renderer trigger TesselateShape on its next update rather than
            // building here.
            this.MarkShapeModified();
        }

        public override void TesselateShape()
        {
            // Cast is used for every model and texture number read below.
            EntityMachineBaseVC machine = this.entity as EntityMachineBaseVC;

            // Marked fresh before any work, so an early return still counts as handled.
            this.shapeFresh = true;
            CompositeShape compositeShapeBase = this.entity.Properties.Client.Shape;
            Shape entityShapeBase = this.entity.Properties.Client.LoadedShape;
            // With no loaded shape yet, nothing is built and existing meshes stay as they are.
            if (entityShapeBase == null) {
                return;
            }
            // Gives the entity a chance to modify its base shape, identified by the base shape's
            // location string.
            this.entity.OnTesselation(ref entityShapeBase, compositeShapeBase.Base.ToString());

            //Define the default texture source
            newdefaultTexSource = this.GetTextureSource();

            //Get Base Shape

            CompositeShape cs0 = new CompositeShape { Base = new AssetLocation("pelvirio:shapes/entity/machine/flying/base0.json") };
            // Starts as an empty shape, which stays in place if loading fails below.
            Shape entityShape0 = new Shape();
            // Keeps the "pelvirio" domain and sets the path to the fixed base file.
            AssetLocation shapePathForLogging0 = cs0.Base.CopyWithPath(("shapes/entity/machine/flying/base0.json"));
            IAsset asset0 = this.capi.Assets.TryGet(shapePathForLogging0, true);
            // A missing asset only logs; the next call then throws on the null asset, the catch
            // logs again, and the empty shape remains, contributing no elements.
            if (asset0 == null) {
                this.capi.World.Logger.Error("Entity shape {0} for entity {1} not found, was supposed to be at {2}. Entity will be invisible!", new object[]
                {
                    cs0,
                    "Machine Base",
                    shapePathForLogging0
                });
            }
            try {
                entityShape0 = asset0.ToObject<Shape>(null);
            }
            catch (Exception ex0) {
                this.capi.World.Logger.Error("Exception thrown when trying to load entity shape {0} for entity {1}. Entity will be invisible! Exception: {2}", new object[]
                {
                    cs0,
                    "Machine Base",
                    ex0
                });
            }
            // Resolves internal references inside the loaded shape, using its location for log
            // messages.
            entityShape0.ResolveReferences(this.capi.World.Logger, cs0.Base.ToString());

            //Get Frame Shape



            CompositeShape cs = new CompositeShape { Base = new AssetLocation("pelvirio:shapes/entity/machine/flying/frame0.json") };
            // Empty default again, so a failed frame load leaves the frame out of the merged mesh.
            Shape entityShape = new Shape();
            // The file number comes from the machine, e.g. GetModelFrame() returning 2 gives
            // "shapes/entity/machine/flying/frame2.json"; cs still names frame0 and is only used
            // in log text and reference resolution.
            AssetLocation shapePathForLogging = cs.Base.CopyWithPath(("shapes/entity/machine/flying/frame"+ machine.GetModelFrame().ToString() +".json"));
            IAsset asset = this.capi.Assets.TryGet(shapePathForLogging, true);
            if (asset == null) {
                this.capi.World.Logger.Error("Entity shape {0} for entity {1} not found, was supposed to be at {2}. Entity will be invisible!", new object[]
                {
                    cs,
                    "Machine Frame",
                    shapePathForLogging
                });
            }
            try {
                // On a null asset this throws and is caught, leaving the empty shape.
                entityShape = asset.ToObject<Shape>(null);
            }
            catch (Exception ex) {
                this.capi.World.Logger.Error("Exception thrown when trying to load entity shape {0} for entity {1}. Entity will be invisible! Exception: {2}", new object[]
                {
                    cs,
                    "Machine Frame",
                    ex
                });
            }
            entityShape.ResolveReferences(this.capi.World.Logger, cs.Base.ToString());



            //Get Engine Shape
            CompositeShape csEngine = new CompositeShape { Base = new AssetLocation("pelvirio:shapes/entity/machine/flying/engine0.json") };
            Shape entityShapeEngine = new Shape();
            // Engine file chosen the same way, e.g. model engine 4 loads "engine4.json".
            AssetLocation shapePathForLoggingEngine = csEngine.Base.CopyWithPath(("shapes/entity/machine/flying/engine" + machine.GetModelEngine().ToString() + ".json"));
            IAsset assetEngine = this.capi.Assets.TryGet(shapePathForLoggingEngine, true);
            if (assetEngine == null) {
                this.capi.World.Logger.Error("Entity shape {0} for entity {1} not found, was supposed to be at {2}. Entity will be invisible!", new object[]
                {
                    csEngine,
                    "Machine Engine",
                    shapePathForLoggingEngine
                });
            }
            try {
                entityShapeEngine = assetEngine.ToObject<Shape>(null);
            }
            catch (Exception exEngine) {
                this.capi.World.Logger.Error("Exception thrown when trying to load entity shape {0} for entity {1}. Entity will be invisible! Exception: {2}", new object[]
                {
                    csEngine,
                    "Machine Engine",
                    exEngine
                });
            }
            // Resolved the same way as the other parts so its elements are complete before
            // merging.
            entityShapeEngine.ResolveReferences(this.capi.World.Logger, csEngine.Base.ToString());



            //Get Module Shape
            CompositeShape csModule = new CompositeShape { Base = new AssetLocation("pelvirio:shapes/entity/machine/flying/module0.json") };
            Shape entityShapeModule = new Shape();
            // Module file chosen the same way, e.g. model module 0 loads "module0.json".
            AssetLocation shapePathForLoggingModule = csModule.Base.CopyWithPath(("shapes/entity/machine/flying/module" + machine.GetModelModule().ToString() + ".json"));
            IAsset assetModule = this.capi.Assets.TryGet(shapePathForLoggingModule, true);
            if (assetModule == null) {
                this.capi.World.Logger.Error("Entity shape {0} for entity {1} not found, was supposed to be at {2}. Entity will be invisible!", new object[]
                {
                    csModule,
                    "Machine Module",
                    shapePathForLoggingModule
                });
            }
            try {
                entityShapeModule = assetModule.ToObject<Shape>(null);
            }
            catch (Exception exModule) {
                this.capi.World.Logger.Error("Exception thrown when trying to load entity shape {0} for entity {1}. Entity will be invisible! Exception: {2}", new object[]
                {
                    csModule,
                    "Machine Module",
                    exModule
                });
            }
            // Last part resolved before the four are merged.
            entityShapeModule.ResolveReferences(this.capi.World.Logger, csModule.Base.ToString());



            // Elements are concatenated in the order base, frame, engine, module; a part whose
            // Elements is null adds nothing, so parts with 5, 0, 3 and 2 elements give one array
            // of 10.
            ShapeElement[] elements = new Shape[] { entityShape0, entityShape, entityShapeEngine, entityShapeModule }.SelectMany(part => part.Elements ?? new ShapeElement[] { }).ToArray();
            // Only the elements are carried into the merged shape; other data from the four part
            // shapes is not copied.
            Shape entityShapeMultipart = new Shape { Elements = elements };
            // Must run before tesselating, because the tesselator reads textures through this
            // renderer's indexer, which uses the dictionary built here.
            this.applyMachineTextures(machine);

            // Tesselation runs on a pool thread; the captured shape and base settings are read
            // there.
            TyronThreadPool.QueueTask(delegate ()
            {
                MeshData md;
                try {
                    // Passes this renderer as the texture source and applies the base composite
                    // shape's rotation and element filters to the merged shape.
                    this.capi.Tesselator.TesselateShapeWithJointIds("entity-machine-flying-airship-base", entityShapeMultipart, out md, this, new Vec3f(compositeShapeBase.rotateX, compositeShapeBase.rotateY, compositeShapeBase.rotateZ), compositeShapeBase.QuantityElements, compositeShapeBase.SelectiveElements);
                    // Applies the base composite shape's offset after rotation.
                    md.Translate(compositeShapeBase.offsetX, compositeShapeBase.offsetY, compositeShapeBase.offsetZ);
                }
                catch (Exception e) {
                    this.capi.World.Logger.Fatal("Failed tesselating entity {0} with id {1}. Entity will probably be invisible!. The teselator threw {2}", new object[]
                    {
                    this.entity.Code,
                    this.entity.EntityId,
                    e
                    });
                    // On failure nothing is uploaded, so any previously uploaded meshes stay in
                    // use.
                    return;
                }
                // Clone then Clear keeps the mesh layout but empties the data, giving a container
                // to fill by render pass.
                MeshData opaqueMesh = md.Clone().Clear();
                MeshData oitMesh = md.Clone().Clear();
                // Copies only the opaque-pass parts of the mesh into this container.
                opaqueMesh.AddMeshData(md, EnumChunkRenderPass.Opaque);
                // Copies only the transparent-pass parts, which are drawn separately from the
                // opaque ones.
                oitMesh.AddMeshData(md, EnumChunkRenderPass.Transparent);
                // GPU mesh upload and deletion go through the main-thread queue rather than the
                // pool thread.
                this.capi.Event.EnqueueMainThreadTask(delegate ()
                {
                    // Old meshes are freed first so a rebuild replaces them instead of leaking
                    // them.
                    if (this.meshRefOpaque != null) {
                        this.capi.Render.DeleteMesh(this.meshRefOpaque);
                        this.meshRefOpaque = null;
                    }
                    if (this.meshRefOit != null) {
                        this.capi.Render.DeleteMesh(this.meshRefOit);
                        this.meshRefOit = null;
                    }
                    // During shutdown the old meshes are still freed, but nothing new is uploaded.
                    if (this.capi.IsShuttingDown) {
                        return;
                    }
                    // An empty pass is not uploaded, so its mesh reference stays null, e.g. a
                    // machine with no transparent faces has no transparent mesh.
                    if (opaqueMesh.VerticesCount > 0) {
                        this.meshRefOpaque = this.capi.Render.UploadMesh(opaqueMesh);
                    }
                    if (oitMesh.VerticesCount > 0) {
                        this.meshRefOit = this.capi.Render.UploadMesh(oitMesh);
                    }
                }, "uploadentitymesh");
            });
        }


        /// <summary>
        /// Rebuilds the texture dictionary from the machine's four texture numbers and refreshes
        /// the default texture source to match.
        /// </summary>
        protected void applyMachineTextures(EntityMachineBaseVC machineIn)
        {
            // A copy, so the remapping does not alter the entity type's shared texture dictionary.
            Dictionary<string, CompositeTexture> textureDict = new Dictionary<string, CompositeTexture>(this.entity.Properties.Client.Textures);
            // Assigned before editing; the edits below go into the same dictionary object, so the
            // renderer sees them.
            this.extraTexturesByTextureName = textureDict;
            //Edit the Texture Dictionary to use the correct Textures
            //Edit Frame Texture
            if (machineIn.GetTextureFrame() == 0) {
                textureDict["frame"] = textureDict["frame0"];
            }
            if (machineIn.GetTextureFrame() == 1) {
                textureDict["frame"] = textureDict["frame1"];
            }
            if (machineIn.GetTextureFrame() == 2) {
                textureDict["frame"] = textureDict["frame2"];
            }
            if (machineIn.GetTextureFrame() == 3) {
                textureDict["frame"] = textureDict["frame3"];
            }
            if (machineIn.GetTextureFrame() == 4) {
                textureDict["frame"] = textureDict["frame4"];
            }
            if (machineIn.GetTextureFrame() == 5) {
                textureDict["frame"] = textureDict["frame5"];
            }
            if (machineIn.GetTextureFrame() == 6) {
                textureDict["frame"] = textureDict["frame6"];
            }
            if (machineIn.GetTextureFrame() == 7) {
                textureDict["frame"] = textureDict["frame7"];
            }
            if (machineIn.GetTextureFrame() == 8) {
                textureDict["frame"] = textureDict["frame8"];
            }
            if (machineIn.GetTextureFrame() == 9) {
                textureDict["frame"] = textureDict["frame9"];
            }
            if (machineIn.GetTextureFrame() == 10) {
                textureDict["frame"] = textureDict["frame10"];
            }
            //Edit Engine Texture
            if (machineIn.GetTextureEngine() == 0) {
                textureDict["engine"] = textureDict["engine0"];
            }
            if (machineIn.GetTextureEngine() == 1) {
                textureDict["engine"] = textureDict["engine1"];
            }
            if (machineIn.GetTextureEngine() == 2) {
                textureDict["engine"] = textureDict["engine2"];
            }
            if (machineIn.GetTextureEngine() == 3) {
                textureDict["engine"] = textureDict["engine3"];
            }
            if (machineIn.GetTextureEngine() == 4) {
                textureDict["engine"] = textureDict["engine4"];
            }
            if (machineIn.GetTextureEngine() == 5) {
                textureDict["engine"] = textureDict["engine5"];
            }
            if (machineIn.GetTextureEngine() == 6) {
                textureDict["engine"] = textureDict["engine6"];
            }
            if (machineIn.GetTextureEngine() == 7) {
                textureDict["engine"] = textureDict["engine7"];
            }
            if (machineIn.GetTextureEngine() == 8) {
                textureDict["engine"] = textureDict["engine8"];
            }
            if (machineIn.GetTextureEngine() == 9) {
                textureDict["engine"] = textureDict["engine9"];
            }
            if (machineIn.GetTextureEngine() == 10) {
                textureDict["engine"] = textureDict["engine10"];
            }
            //Edit Module Texture
            if (machineIn.GetTextureModule() == 0) {
                textureDict["module"] = textureDict["module0"];
            }
            if (machineIn.GetTextureModule() == 1) {
                textureDict["module"] = textureDict["module1"];
            }
            if (machineIn.GetTextureModule() == 2) {
                textureDict["module"] = textureDict["module2"];
            }
            if (machineIn.GetTextureModule() == 3) {
                textureDict["module"] = textureDict["module3"];
            }
            if (machineIn.GetTextureModule() == 4) {
                textureDict["module"] = textureDict["module4"];
            }
            if (machineIn.GetTextureModule() == 5) {
                textureDict["module"] = textureDict["module5"];
            }
            if (machineIn.GetTextureModule() == 6) {
                textureDict["module"] = textureDict["module6"];
            }
            if (machineIn.GetTextureModule() == 7) {
                textureDict["module"] = textureDict["module7"];
            }
            if (machineIn.GetTextureModule() == 8) {
                textureDict["module"] = textureDict["module8"];
            }
            if (machineIn.GetTextureModule() == 9) {
                textureDict["module"] = textureDict["module9"];
            }
            if (machineIn.GetTextureModule() == 10) {
                textureDict["module"] = textureDict["module10"];
            }
            //Edit Base Texture
            if (machineIn.GetTextureBase() == 0) {
                textureDict["rope"] = textureDict["rope0"];
                textureDict["seat"] = textureDict["seat0"];
            }
            if (machineIn.GetTextureBase() == 1) {
                textureDict["rope"] = textureDict["rope1"];
                textureDict["seat"] = textureDict["seat1"];
            }
            if (machineIn.GetTextureBase() == 2) {
                textureDict["rope"] = textureDict["rope2"];
                textureDict["seat"] = textureDict["seat2"];
            }
            if (machineIn.GetTextureBase() == 3) {
                textureDict["rope"] = textureDict["rope3"];
                textureDict["seat"] = textureDict["seat3"];
            }
            if (machineIn.GetTextureBase() == 4) {
                textureDict["rope"] = textureDict["rope4"];
                textureDict["seat"] = textureDict["seat4"];
            }
            if (machineIn.GetTextureBase() == 5) {
                textureDict["rope"] = textureDict["rope5"];
                textureDict["seat"] = textureDict["seat5"];
            }
            if (machineIn.GetTextureBase() == 6) {
                textureDict["rope"] = textureDict["rope6"];
                textureDict["seat"] = textureDict["seat6"];
            }
            if (machineIn.GetTextureBase() == 7) {
                textureDict["rope"] = textureDict["rope7"];
                textureDict["seat"] = textureDict["seat7"];
            }
            if (machineIn.GetTextureBase() == 8) {
                textureDict["rope"] = textureDict["rope8"];
                textureDict["seat"] = textureDict["seat8"];
            }
            if (machineIn.GetTextureBase() == 9) {
                textureDict["rope"] = textureDict["rope9"];
                textureDict["seat"] = textureDict["seat9"];
            }
            if (machineIn.GetTextureBase() == 10) {
                textureDict["rope"] = textureDict["rope10"];
                textureDict["seat"] = textureDict["seat10"];
            }
            // Rebuilt after the remap, so fallback lookups use the remapped dictionary.
            this.newdefaultTexSource = this.GetTextureSource();
        }

        public override void Dispose()
        {
            // The base cleanup runs first, then this renderer's own hooks are removed.
            base.Dispose();
            // Stops the 500 ms refresh check so it does not keep running for a disposed renderer.
            capi.Event.UnregisterGameTickListener(machineInfoListenerId);
            // Detaches the reload handler added in the constructor.
            capi.Event.ReloadShapes -= MarkShapeModified;
        }

    }
}
