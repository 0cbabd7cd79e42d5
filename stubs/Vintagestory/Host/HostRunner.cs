// Stand-in for the Vintage Story game (not the game's code): the host runner, which starts a mod's server and client sides in one process and plays the game's part for both.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.GameContent;

namespace Vintagestory.Host
{
    /// <summary>
    /// Start reads the mod's modinfo.json and dll, loads the host's and the mod's assets and
    /// language files, then builds the server world and starts the mod systems that load there,
    /// then does the same for the client world, and links each server network channel to the client
    /// network. Tests then add players, the first of whom becomes the local client's player, and go
    /// on to give items, aim, set controls, use items and call Tick. Tick advances both worlds,
    /// moves server entities with flat physics, and copies server entities, watched attributes and
    /// hand and mouse slots to the client directly in memory, where the game would send packets
    /// over a network.
    /// </summary>
    public class HostRunner
    {
        public ServerCoreAPI Server;
        public ClientCoreAPI Client;
        public List<ModSystem> ServerModSystems;
        public List<ModSystem> ClientModSystems;
        public string ModId;
        public string LocalPlayerUid;
        HashSet<long> syncedEntityIds = new HashSet<long>();

        public GameWorld ServerWorld => Server.GameWorld;
        public ClientGameWorld ClientWorld => Client.ClientWorld;

        /// <summary>
        /// Starts the mod in the given folder (its dll, modinfo.json and assets/) with its configs in configFolder: the server side, then the client side
        /// </summary>
        public static HostRunner Start(string modFolder, string configFolder)
        {
            string modinfoPath = Path.Combine(modFolder ?? "", "modinfo.json");
            if (!File.Exists(modinfoPath)) throw new FileNotFoundException("No mod found: " + modinfoPath + " is missing", modinfoPath);

            HostRunner host = new HostRunner();
            host.ModId = (string)JObject.Parse(File.ReadAllText(modinfoPath))["modid"];
            Assembly modAssembly = Assembly.LoadFrom(Path.Combine(Path.GetFullPath(modFolder), host.ModId + ".dll"));

            AssetManager assets = new AssetManager();
            assets.AssetFolders.Add(Path.Combine(Path.GetDirectoryName(typeof(HostRunner).Assembly.Location), "assets"));
            assets.AssetFolders.Add(Path.Combine(modFolder, "assets"));
            foreach (var (domain, json) in assets.GetJsonFiles("lang"))
            {
                Lang.Load(domain, (JObject)json);
            }
            // Only these two entity behavior codes are registered here, whereas the game registers
            // its full set of behaviors.
            Entity.BehaviorClasses["health"] = typeof(EntityBehaviorHealth);
            Entity.BehaviorClasses["nametag"] = typeof(EntityBehaviorNameTag);

            List<Type> modSystemTypes = modAssembly.GetTypes().Where(type => typeof(ModSystem).IsAssignableFrom(type) && !type.IsAbstract).ToList();

            host.Server = new ServerCoreAPI(new GameWorld(EnumAppSide.Server), assets, configFolder);
            host.ServerModSystems = StartModSystems(modSystemTypes, host.Server, system => system.StartServerSide(host.Server));
            host.LoadTypes(host.ServerWorld, assets);

            ClientNetworkAPI clientNetwork = new ClientNetworkAPI() { Server = host.Server };
            host.Client = new ClientCoreAPI(new ClientGameWorld(), assets, configFolder, clientNetwork);
            host.ClientModSystems = StartModSystems(modSystemTypes, host.Client, system => system.StartClientSide(host.Client));
            host.LoadTypes(host.ClientWorld, assets);
            foreach (ServerNetworkChannel channel in host.Server.ServerNetwork.Channels.Values)
            {
                channel.Client = clientNetwork;
            }
            return host;
        }

        /// <summary>
        /// One side's mod systems that load on it: Start, then the side's own start
        /// </summary>
        static List<ModSystem> StartModSystems(List<Type> modSystemTypes, ICoreAPI api, Action<ModSystem> startSide)
        {
            List<ModSystem> systems = new List<ModSystem>();
            foreach (Type type in modSystemTypes)
            {
                ModSystem system = (ModSystem)Activator.CreateInstance(type);
                if (!system.ShouldLoad(api.Side)) continue;
                systems.Add(system);
                system.Start(api);
                startSide(system);
            }
            return systems;
        }

        /// <summary>
        /// The item types (one item per variant) and entity types of every domain; the client also loads the shapes and bakes the textures
        /// </summary>
        void LoadTypes(GameWorld world, AssetManager assets)
        {
            // Only item types and entity types are read here; the game also loads block types,
            // recipes and other asset kinds. Variants are every combination of the groups' states,
            // with no skip or allow filters.
            foreach (var (domain, json) in assets.GetJsonFiles("itemtypes"))
            {
                List<Dictionary<string, string>> variants = new List<Dictionary<string, string>>() { new Dictionary<string, string>() };
                foreach (JToken group in json["variantgroups"] ?? new JArray())
                {
                    variants = variants.SelectMany(variant => group["states"].Select(state => new Dictionary<string, string>(variant) { [(string)group["code"]] = (string)state })).ToList();
                }

                foreach (Dictionary<string, string> variant in variants)
                {
                    string className = (string)json["class"] ?? "Item";
                    if (!world.ClassRegistry.ItemClasses.TryGetValue(className, out Type itemClass))
                    {
                        world.Logger.Error("Item class {0} is not registered", className);
                        itemClass = typeof(Item);
                    }
                    Item item = (Item)Activator.CreateInstance(itemClass);
                    item.Code = new AssetLocation(domain, string.Join("-", new[] { (string)json["code"] }.Concat(variant.Values)));
                    item.Class = className;
                    item.Attributes = new JsonObject(json["attributes"]);
                    item.MaxStackSize = (int?)json["maxstacksize"] ?? 64;
                    foreach (var pair in variant) item.Variant[pair.Key] = pair.Value;
                    world.Items[item.Code] = item;
                }
            }

            foreach (var (domain, json) in assets.GetJsonFiles("entities"))
            {
                EntityProperties type = new EntityProperties()
                {
                    Code = new AssetLocation(domain, (string)json["code"]),
                    Class = (string)json["class"],
                    Attributes = new JsonObject(json["attributes"]),
                    Server = new EntityServerProperties() { BehaviorsAsJsonObj = (json["server"]?["behaviors"] ?? new JArray()).Select(b => new JsonObject(b)).ToList() },
                    Client = new EntityClientProperties() { BehaviorsAsJsonObj = (json["client"]?["behaviors"] ?? new JArray()).Select(b => new JsonObject(b)).ToList() }
                };
                if (!world.ClassRegistry.EntityClasses.ContainsKey(type.Class)) world.Logger.Error("Entity class {0} is not registered", type.Class);

                JToken client = json["client"];
                type.Client.RendererName = (string)client?["renderer"];
                if (client?["shape"]?["base"] != null)
                {
                    type.Client.Shape = new CompositeShape() { Base = new AssetLocation((string)client["shape"]["base"]) };
                }
                foreach (JProperty texture in (client?["textures"] as JObject)?.Properties() ?? Enumerable.Empty<JProperty>())
                {
                    type.Client.Textures[texture.Name] = new CompositeTexture() { Base = new AssetLocation((string)texture.Value["base"]) };
                }

                if (world is ClientGameWorld)
                {
                    LoadShapeAndTextures(type, assets, world.Logger);
                }
                world.EntityTypes[type.Code] = type;
            }
        }

        void LoadShapeAndTextures(EntityProperties type, AssetManager assets, ILogger logger)
        {
            if (type.Client.Shape != null)
            {
                AssetLocation shapePath = type.Client.Shape.Base.CopyWithPath("shapes/" + type.Client.Shape.Base.Path + ".json");
                IAsset asset = assets.TryGet(shapePath);
                if (asset == null) logger.Error("Entity shape {0} of {1} not found", shapePath, type.Code);
                else type.Client.LoadedShape = asset.ToObject<Shape>();
            }
            foreach (CompositeTexture texture in type.Client.Textures.Values)
            {
                AssetLocation texturePath = texture.Base.CopyWithPath("textures/" + texture.Base.Path + ".png");
                if (assets.TryGet(texturePath) == null) logger.Error("Entity texture {0} of {1} not found", texturePath, type.Code);
                texture.Baked = new BakedCompositeTexture() { BakedName = texturePath, TextureSubId = Client.EntityTextureAtlas.Add(texturePath) };
            }
        }

        // PLAYERS //

        /// <summary>
        /// A player joins: a player and its entity on each side, at the world's spawn. The first player is the local client's.
        /// </summary>
        public void AddPlayer(string playerUid, string playerName)
        {
            foreach (GameWorld world in new[] { ServerWorld, (GameWorld)ClientWorld })
            {
                PlayerBase player = world == ServerWorld ? new ServerPlayer() : new ClientPlayer();
                player.PlayerUID = playerUid;
                player.PlayerName = playerName;
                player.Entity = new EntityPlayer() { PlayerUID = playerUid, Player = player, World = world };
                player.Entity.Initialize(new EntityProperties() { Code = new AssetLocation("game:player"), Class = "EntityPlayer" }, world.Api, 0);
                player.Entity.EntityId = world == ServerWorld ? ServerWorld.NextEntityId() : ServerWorld.PlayerByUid(playerUid).Entity.EntityId;
                player.Entity.ServerPos.SetPos(new API.MathTools.Vec3d(0, world.SeaLevel, 0));
                player.Entity.Pos.SetFrom(player.Entity.ServerPos);
                world.LoadedEntities[player.Entity.EntityId] = player.Entity;
                world.Players.Add(player);
            }

            if (LocalPlayerUid == null)
            {
                LocalPlayerUid = playerUid;
                ClientWorld.LocalPlayer = (ClientPlayer)ClientWorld.PlayerByUid(playerUid);
                Client.ClientNetwork.LocalServerPlayer = (ServerPlayer)ServerWorld.PlayerByUid(playerUid);
            }
        }

        /// <summary>
        /// A player leaves the game, on both sides
        /// </summary>
        public void RemovePlayer(string playerUid)
        {
            foreach (GameWorld world in new[] { ServerWorld, (GameWorld)ClientWorld })
            {
                IPlayer player = world.PlayerByUid(playerUid);
                world.Players.Remove(player);
                world.LoadedEntities.Remove(player.Entity.EntityId);
            }
        }

        public ServerPlayer ServerPlayer(string playerUid)
        {
            return (ServerPlayer)ServerWorld.PlayerByUid(playerUid);
        }

        public ClientPlayer ClientPlayer(string playerUid)
        {
            return (ClientPlayer)ClientWorld.PlayerByUid(playerUid);
        }

        /// <summary>
        /// The sides where a player acts: the server, and the client where it is the local player
        /// </summary>
        IEnumerable<EntityPlayer> SidedEntities(string playerUid)
        {
            yield return ServerPlayer(playerUid).Entity;
            if (playerUid == LocalPlayerUid) yield return ClientPlayer(playerUid).Entity;
        }

        /// <summary>
        /// Puts a new stack of the item into the slot that the getter gives on each side
        /// </summary>
        void GiveStack(string playerUid, string itemCode, int quantity, Func<EntityPlayer, ItemSlot> slotOf)
        {
            foreach (EntityPlayer entity in SidedEntities(playerUid))
            {
                Item item = ((GameWorld)entity.World).GetItem(new AssetLocation(itemCode));
                if (item == null) throw new ArgumentException("No item " + itemCode);
                slotOf(entity).Itemstack = new ItemStack(item, quantity);
            }
        }

        public void GiveRightHand(string playerUid, string itemCode, int quantity = 1)
        {
            GiveStack(playerUid, itemCode, quantity, entity => entity.RightHandItemSlot);
        }

        public void GiveMouseSlot(string playerUid, string itemCode, int quantity = 1)
        {
            GiveStack(playerUid, itemCode, quantity, entity => entity.Player.InventoryManager.MouseItemSlot);
        }

        /// <summary>
        /// The player looks at the server entity (and, on the client, at its copy), or at nothing
        /// </summary>
        public void LookAt(string playerUid, Entity serverEntity)
        {
            foreach (EntityPlayer entity in SidedEntities(playerUid))
            {
                Entity target = serverEntity == null ? null : ((GameWorld)entity.World).LoadedEntities.GetValueOrDefault(serverEntity.EntityId);
                entity.EntitySelection = target == null ? null : new EntitySelection() { Entity = target, HitPosition = new API.MathTools.Vec3d(0.5, 0.5, 0.5) };
            }
        }

        /// <summary>
        /// Holds or releases keys: the action sets the controls of the player's entity on each side
        /// </summary>
        public void SetControls(string playerUid, Action<EntityControls> action)
        {
            foreach (EntityPlayer entity in SidedEntities(playerUid))
            {
                action(entity.Controls);
            }
        }

        /// <summary>
        /// The player uses the held item on what it looks at for some seconds, on the server then the client, as the game does:
        /// OnHeldInteractStart, then OnHeldInteractStep while it returns true, then OnHeldInteractStop, or OnHeldInteractCancel where released early;
        /// where the item leaves the handling NotHandled, the looked-at entity's OnInteract
        /// </summary>
        public void UseHeldItem(string playerUid, float seconds, bool releasedEarly = false)
        {
            // Use advances in fixed steps of 1/30 second, whereas the game steps once per frame.
            // Because the loop adds a step before it checks again, secondsUsed can end up past
            // seconds by less than one step.
            const float stepSeconds = 1 / 30f;
            foreach (EntityPlayer entity in SidedEntities(playerUid))
            {
                ItemSlot slot = entity.RightHandItemSlot;
                EntitySelection selection = entity.EntitySelection;
                CollectibleObject collectible = slot.Itemstack?.Collectible;
                EnumHandHandling handling = EnumHandHandling.NotHandled;

                collectible?.OnHeldInteractStart(slot, entity, null, selection, true, ref handling);
                if (handling == EnumHandHandling.NotHandled)
                {
                    selection?.Entity?.OnInteract(entity, slot, selection.HitPosition, EnumInteractMode.Interact);
                    continue;
                }

                float secondsUsed = 0;
                bool going = true;
                while (going && secondsUsed < seconds)
                {
                    secondsUsed += stepSeconds;
                    going = collectible.OnHeldInteractStep(secondsUsed, slot, entity, null, selection);
                }

                if (releasedEarly && going) collectible.OnHeldInteractCancel(secondsUsed, slot, entity, null, selection, EnumItemUseCancelReason.ReleasedMouse);
                else collectible.OnHeldInteractStop(secondsUsed, slot, entity, null, selection);
            }
        }

        public List<string> ChatMessages(string playerUid)
        {
            return ServerPlayer(playerUid).Messages;
        }

        /// <summary>
        /// The tooltip of the local player's held item: its name, then its info lines
        /// </summary>
        public string HeldItemInfo(string playerUid)
        {
            ItemSlot slot = ClientPlayer(playerUid).Entity.RightHandItemSlot;
            System.Text.StringBuilder dsc = new System.Text.StringBuilder();
            dsc.AppendLine(slot.Itemstack.GetName());
            slot.Itemstack.Collectible.GetHeldItemInfo(slot, dsc, ClientWorld, false);
            return dsc.ToString();
        }

        public IEnumerable<GuiDialog> OpenedDialogs => Client.Gui.OpenedGuis;

        // ENTITIES //

        public Entity ClientCopy(Entity serverEntity)
        {
            return ClientWorld.LoadedEntities.GetValueOrDefault(serverEntity.EntityId);
        }

        public IEnumerable<Entity> ServerEntities(string code)
        {
            return ServerWorld.LoadedEntities.Values.Where(entity => entity.Code?.ToString() == code).ToList();
        }

        // TICKING //

        /// <summary>
        /// One game tick of dt seconds on both sides: tick listeners by their interval, entity ticks, plain movement on the server (where dead entities that may despawn leave), then the sync to the client
        /// </summary>
        public void Tick(float dt = 1 / 30f)
        {
            foreach (GameWorld world in new[] { ServerWorld, (GameWorld)ClientWorld })
            {
                world.ElapsedMilliseconds += (long)(dt * 1000);
                foreach (TickListener listener in world.TickListeners.ToList())
                {
                    listener.ElapsedMs += dt * 1000;
                    if (listener.ElapsedMs + 0.001f < listener.Interval) continue;
                    float elapsed = listener.ElapsedMs / 1000f;
                    listener.ElapsedMs = 0;
                    listener.OnGameTick(elapsed);
                }
                foreach (Entity entity in world.LoadedEntities.Values.ToList())
                {
                    // Player entities get no OnGameTick here, unlike in the game, where they tick
                    // too.
                    if (entity.Alive && !(entity is EntityPlayer)) entity.OnGameTick(dt);
                }
            }

            foreach (Entity entity in ServerWorld.LoadedEntities.Values.ToList())
            {
                if (entity is EntityPlayer) continue;
                // as the game's server does, an entity that died and may despawn leaves the world
                if (!entity.Alive && entity.AllowDespawn) ServerWorld.DespawnEntity(entity, EnumDespawnReason.Death);
                else Move(entity, dt);
            }

            Sync();

            foreach (EntityRenderer renderer in Client.EntityRenderers.Values.ToList())
            {
                renderer.BeforeRender(dt);
            }
        }

        public void Ticks(int count, float dt = 1 / 30f)
        {
            for (int i = 0; i < count; i++) Tick(dt);
        }

        /// <summary>
        /// Plain physics: gravity where the entity applies it, motion, air drag, and the ground at sea level
        /// </summary>
        void Move(Entity entity, float dt)
        {
            EntityPos pos = entity.ServerPos;
            if (entity.ApplyGravity) pos.Motion.Y -= GlobalConstants.GravityPerSecond * dt;

            pos.X += pos.Motion.X;
            pos.Y += pos.Motion.Y;
            pos.Z += pos.Motion.Z;

            if (pos.Y <= ServerWorld.SeaLevel)
            {
                double motionY = pos.Motion.Y;
                pos.Y = ServerWorld.SeaLevel;
                pos.Motion.Y = 0;
                if (!entity.OnGround) entity.OnFallToGround(motionY);
                entity.OnGround = true;
            }
            else
            {
                entity.OnGround = false;
            }

            double drag = entity.OnGround ? 0.6 : 0.9;
            pos.Motion.X *= drag;
            pos.Motion.Z *= drag;
            if (!entity.ApplyGravity) pos.Motion.Y *= drag;
            entity.Pos.SetFrom(pos);
        }

        /// <summary>
        /// The client's slot takes the server's stack
        /// </summary>
        void SyncSlot(ItemSlot serverSlot, ItemSlot clientSlot)
        {
            ItemStack stack = serverSlot.Itemstack?.Clone();
            if (stack != null && !stack.ResolveBlockOrItem(ClientWorld)) stack = null;
            clientSlot.Itemstack = stack;
        }

        /// <summary>
        /// As the game syncs: a new server entity gets a client copy with its renderer, each copy takes the server entity's changed watched attributes and its position, and copies of removed entities go, and the players' slots follow the server's
        /// </summary>
        void Sync()
        {
            foreach (Entity entity in ServerWorld.LoadedEntities.Values.ToList())
            {
                if (entity is EntityPlayer || ClientWorld.GetEntityType(entity.Code) == null) continue;

                Entity copy = ClientWorld.LoadedEntities.GetValueOrDefault(entity.EntityId);
                if (!syncedEntityIds.Contains(entity.EntityId))
                {
                    syncedEntityIds.Add(entity.EntityId);
                    EntityProperties type = ClientWorld.GetEntityType(entity.Code);
                    copy = ClientWorld.ClassRegistry.CreateEntity(type);
                    copy.EntityId = entity.EntityId;
                    copy.World = ClientWorld;
                    copy.WatchedAttributes.TakeFrom(entity.WatchedAttributes, null);
                    copy.ServerPos.SetFrom(entity.ServerPos);
                    copy.Pos.SetFrom(entity.Pos);
                    copy.Initialize(type, Client, 0);
                    ClientWorld.LoadedEntities[copy.EntityId] = copy;

                    if (type.Client.RendererName != null && ClientWorld.ClassRegistry.EntityRendererClasses.TryGetValue(type.Client.RendererName, out Type rendererClass))
                    {
                        Client.EntityRenderers[copy.EntityId] = (EntityRenderer)Activator.CreateInstance(rendererClass, copy, Client);
                    }
                    copy.OnEntityLoaded();
                    Client.EntityRenderers.GetValueOrDefault(copy.EntityId)?.OnEntityLoaded();
                }
                else if (copy != null)
                {
                    copy.WatchedAttributes.TakeFrom(entity.WatchedAttributes, entity.WatchedAttributes.DirtyPaths);
                    copy.ServerPos.SetFrom(entity.ServerPos);
                    copy.Pos.SetFrom(entity.Pos);
                    copy.OnGround = entity.OnGround;
                }
                entity.WatchedAttributes.MarkClean();
            }

            foreach (Entity copy in ClientWorld.LoadedEntities.Values.ToList())
            {
                if (copy is EntityPlayer || ServerWorld.LoadedEntities.ContainsKey(copy.EntityId)) continue;
                ClientWorld.DespawnEntity(copy, EnumDespawnReason.Removed);
            }
            foreach (IPlayer player in ServerWorld.Players)
            {
                IPlayer clientPlayer = ClientWorld.PlayerByUid(player.PlayerUID);
                SyncSlot(player.Entity.RightHandItemSlot, clientPlayer.Entity.RightHandItemSlot);
                SyncSlot(player.InventoryManager.MouseItemSlot, clientPlayer.InventoryManager.MouseItemSlot);
            }
            foreach (long entityId in Client.EntityRenderers.Keys.ToList())
            {
                if (ClientWorld.LoadedEntities.ContainsKey(entityId)) continue;
                Client.EntityRenderers[entityId].Dispose();
                Client.EntityRenderers.Remove(entityId);
            }
        }
    }
}
