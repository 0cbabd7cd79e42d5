// Stand-in for the Vintage Story game (not the game's code): the server's and the client's API objects and the network between them, written from what the pelvirio mod calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using Newtonsoft.Json;
using ProtoBuf;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Server;

namespace Vintagestory.Host
{
    public abstract class CoreAPIBase : ICoreAPI
    {
        public GameWorld GameWorld;
        public string ConfigFolder;

        public CoreAPIBase(GameWorld world, AssetManager assets, string configFolder)
        {
            GameWorld = world;
            world.Api = this;
            Assets = assets;
            ConfigFolder = configFolder;
        }

        public EnumAppSide Side => GameWorld.Side;
        public IWorldAccessor World => GameWorld;
        public IAssetManager Assets { get; }
        public ILogger Logger => GameWorld.Logger;
        public ClassRegistry ClassRegistry => GameWorld.ClassRegistry;

        public void RegisterItemClass(string className, Type itemType)
        {
            ClassRegistry.ItemClasses[className] = itemType;
        }

        public void RegisterEntity(string className, Type entity)
        {
            ClassRegistry.EntityClasses[className] = entity;
        }

        /// <summary>
        /// The config file's object, or the default (null) where the file is missing
        /// </summary>
        public T LoadModConfig<T>(string filename)
        {
            string path = Path.Combine(ConfigFolder, filename);
            return File.Exists(path) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(path)) : default(T);
        }

        public void StoreModConfig<T>(T jsonSerializeableData, string filename)
        {
            Directory.CreateDirectory(ConfigFolder);
            File.WriteAllText(Path.Combine(ConfigFolder, filename), JsonConvert.SerializeObject(jsonSerializeableData, Formatting.Indented));
        }
    }

    public class WorldManager : IWorldManagerAPI, ISaveGame
    {
        GameWorld world;

        public WorldManager(GameWorld world)
        {
            this.world = world;
        }

        public int MapSizeY => world.MapSizeY;
        public ISaveGame SaveGame => this;
        /// <summary>
        /// The play style is fixed here unless a runner sets it, where the game reads it from the
        /// save.
        /// </summary>
        public string PlayStyle { get; set; } = "surviveandbuild";
    }

    public class ServerCoreAPI : CoreAPIBase, ICoreServerAPI
    {
        public ServerCoreAPI(GameWorld world, AssetManager assets, string configFolder) : base(world, assets, configFolder)
        {
            WorldManager = new WorldManager(world);
        }

        public IWorldManagerAPI WorldManager { get; }
        public ServerNetworkAPI ServerNetwork { get; } = new ServerNetworkAPI();
        public IServerNetworkAPI Network => ServerNetwork;
    }

    public class ClientEventAPI : IClientEventAPI
    {
        GameWorld world;

        public ClientEventAPI(GameWorld world)
        {
            this.world = world;
        }

        public event Action ReloadShapes;

        /// <summary>
        /// The player reloads the shapes, as the game's debug command does
        /// </summary>
        public void TriggerReloadShapes()
        {
            ReloadShapes?.Invoke();
        }

        public long RegisterGameTickListener(Action<float> onGameTick, int millisecondInterval)
        {
            return world.RegisterGameTickListener(onGameTick, millisecondInterval);
        }

        public void UnregisterGameTickListener(long listenerId)
        {
            world.UnregisterGameTickListener(listenerId);
        }

        /// <summary>
        /// The main thread's tasks run at once here
        /// </summary>
        public void EnqueueMainThreadTask(Action action, string code)
        {
            action();
        }
    }

    public class ClientCoreAPI : CoreAPIBase, ICoreClientAPI
    {
        public ClientCoreAPI(ClientGameWorld world, AssetManager assets, string configFolder, ClientNetworkAPI network) : base(world, assets, configFolder)
        {
            ClientWorld = world;
            ClientEvent = new ClientEventAPI(world);
            ClientNetwork = network;
            Gui = new GuiAPI(this);
            Tesselator = new Tesselator(EntityTextureAtlas);
        }

        public ClientGameWorld ClientWorld;
        public ClientEventAPI ClientEvent;
        public ClientNetworkAPI ClientNetwork;
        public RenderAPI ClientRender { get; } = new RenderAPI();
        public Dictionary<long, EntityRenderer> EntityRenderers = new Dictionary<long, EntityRenderer>();

        IClientWorldAccessor ICoreClientAPI.World => ClientWorld;
        public IClientEventAPI Event => ClientEvent;
        public IClientNetworkAPI Network => ClientNetwork;
        public IGuiAPI Gui { get; }
        public IRenderAPI Render => ClientRender;
        public ITesselatorAPI Tesselator { get; }
        public TextureAtlas EntityTextureAtlas { get; } = new TextureAtlas();
        public bool IsShuttingDown { get; set; }

        public void RegisterEntityRendererClass(string className, Type rendererType)
        {
            ClassRegistry.EntityRendererClasses[className] = rendererType;
        }
    }

    /// <summary>
    /// A channel's message types and the handler of each
    /// </summary>
    public class NetworkChannel
    {
        public string Name;
        public List<Type> MessageTypes = new List<Type>();
        public Dictionary<Type, Delegate> Handlers = new Dictionary<Type, Delegate>();

        public static byte[] Serialize(object message)
        {
            using MemoryStream ms = new MemoryStream();
            Serializer.NonGeneric.Serialize(ms, message);
            return ms.ToArray();
        }

        /// <summary>
        /// Reads a message of a registered type, as the receiving side does
        /// </summary>
        public object Deserialize(Type type, byte[] data)
        {
            if (!MessageTypes.Contains(type)) throw new InvalidOperationException("Channel " + Name + " has no message type " + type.Name);
            using MemoryStream ms = new MemoryStream(data);
            return Serializer.NonGeneric.Deserialize(type, ms);
        }

        /// <summary>
        /// Calls the handler, letting its own exception through
        /// </summary>
        public static void Invoke(Delegate handler, params object[] args)
        {
            try
            {
                handler.DynamicInvoke(args);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }
    }

    public class ServerNetworkChannel : NetworkChannel, IServerNetworkChannel
    {
        public ClientNetworkAPI Client;

        public IServerNetworkChannel RegisterMessageType(Type type)
        {
            MessageTypes.Add(type);
            return this;
        }

        public IServerNetworkChannel SetMessageHandler<T>(NetworkClientMessageHandler<T> handler)
        {
            Handlers[typeof(T)] = handler;
            return this;
        }

        /// <summary>
        /// The players argument is ignored: every packet goes to the one connected client, while
        /// the game sends only to the listed players. The client's handler runs before this
        /// returns.
        /// </summary>
        public void SendPacket<T>(T message, params IServerPlayer[] players)
        {
            Client?.Receive(Name, typeof(T), Serialize(message));
        }

        public void Receive(IServerPlayer fromPlayer, Type type, byte[] data)
        {
            object message = Deserialize(type, data);
            if (Handlers.TryGetValue(type, out Delegate handler)) Invoke(handler, fromPlayer, message);
        }
    }

    public class ServerNetworkAPI : IServerNetworkAPI
    {
        public Dictionary<string, ServerNetworkChannel> Channels = new Dictionary<string, ServerNetworkChannel>();

        public IServerNetworkChannel RegisterChannel(string channelName)
        {
            return Channels[channelName] = new ServerNetworkChannel() { Name = channelName };
        }
    }

    public class ClientNetworkChannel : NetworkChannel, IClientNetworkChannel
    {
        public ClientNetworkAPI Network;

        public IClientNetworkChannel RegisterMessageType(Type type)
        {
            MessageTypes.Add(type);
            return this;
        }

        public IClientNetworkChannel SetMessageHandler<T>(NetworkServerMessageHandler<T> handler)
        {
            Handlers[typeof(T)] = handler;
            return this;
        }

        public void SendPacket<T>(T message)
        {
            Network.SendToServer(Name, typeof(T), Serialize(message));
        }
    }

    /// <summary>
    /// The local client's connection: what it sends reaches the server as coming from the local player
    /// </summary>
    public class ClientNetworkAPI : IClientNetworkAPI
    {
        public Dictionary<string, ClientNetworkChannel> Channels = new Dictionary<string, ClientNetworkChannel>();
        public ServerCoreAPI Server;
        public ServerPlayer LocalServerPlayer;

        public IClientNetworkChannel RegisterChannel(string channelName)
        {
            return Channels[channelName] = new ClientNetworkChannel() { Name = channelName, Network = this };
        }

        /// <summary>
        /// This is a direct call, so the server's handler runs before the client's SendPacket
        /// returns, whereas in the game the packet crosses the network and is handled later. The
        /// message is still serialized and read back, so only what protobuf carries reaches the
        /// handler.
        /// </summary>
        public void SendToServer(string channelName, Type type, byte[] data)
        {
            Server.ServerNetwork.Channels[channelName].Receive(LocalServerPlayer, type, data);
        }

        public void Receive(string channelName, Type type, byte[] data)
        {
            ClientNetworkChannel channel = Channels[channelName];
            object message = channel.Deserialize(type, data);
            if (channel.Handlers.TryGetValue(type, out Delegate handler)) NetworkChannel.Invoke(handler, message);
        }

        /// <summary>
        /// Instead of sending the packet to the server, this calls the server entity's
        /// OnReceivedClientPacket at once with a copy of the data. An entity id that the server has
        /// not loaded drops the packet.
        /// </summary>
        public void SendEntityPacket(long entityid, object packet)
        {
            Packet_Client p = (Packet_Client)packet;
            if (Server.GameWorld.LoadedEntities.TryGetValue(entityid, out var entity))
            {
                entity.OnReceivedClientPacket(LocalServerPlayer, p.Id, (byte[])p.Data?.Clone());
            }
        }

        /// <summary>
        /// Only the open and close inventory packets have an effect here: they update the local
        /// player's list of opened inventories on the server. Every other client packet is dropped,
        /// where the game sends it to the server.
        /// </summary>
        public void SendPacketClient(object packetClient)
        {
            Packet_Client p = (Packet_Client)packetClient;
            PlayerInventoryManager inventoryManager = (PlayerInventoryManager)LocalServerPlayer.InventoryManager;
            if (p.Id == Packet_Client.OpenInventory && !inventoryManager.OpenedInventoryIds.Contains(p.InventoryId)) inventoryManager.OpenedInventoryIds.Add(p.InventoryId);
            if (p.Id == Packet_Client.CloseInventory) inventoryManager.OpenedInventoryIds.Remove(p.InventoryId);
        }
    }
}
