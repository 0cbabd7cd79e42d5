// Stand-in for the Vintage Story game (not the game's code): each side's world, its flat terrain and its players, written from what the pelvirio mod calls.
using System;
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;

namespace Vintagestory.Host
{
    /// <summary>
    /// Each side has a GameWorld that holds dictionaries of item and entity types, loaded entities,
    /// players and tick listeners, which HostRunner fills and drives. The client's subclass will
    /// not spawn entities, because its copies arrive through HostRunner's sync. Terrain is flat,
    /// sounds and particles are only recorded in lists, and chat messages are kept on the server
    /// player, so tests read these lists instead of seeing or hearing any output.
    /// </summary>
    public class TickListener
    {
        public long Id;
        public Action<float> OnGameTick;
        public int Interval;
        public float ElapsedMs;
    }

    /// <summary>
    /// Flat terrain: rock below sea level, air above
    /// </summary>
    public class FlatBlockAccessor : IBlockAccessor
    {
        GameWorld world;
        Block rock = new Block() { Code = new AssetLocation("game:rock-granite"), IsSolid = true };
        Block air = new Block() { Code = new AssetLocation("game:air") };

        public FlatBlockAccessor(GameWorld world)
        {
            this.world = world;
        }

        public Block GetBlock(int x, int y, int z)
        {
            return y < world.SeaLevel ? rock : air;
        }
    }

    /// <summary>
    /// One side's world: its item and entity types, entities, players, tick listeners, and the sounds and particles asked for
    /// </summary>
    public class GameWorld : IWorldAccessor
    {
        public EnumAppSide Side { get; }
        public ICoreAPI Api { get; set; }
        public Random Rand { get; } = new Random();
        public int SeaLevel { get; set; } = 110;
        public int MapSizeY = 256;
        public long ElapsedMilliseconds { get; set; }
        public ILogger Logger { get; }
        public IBlockAccessor BlockAccessor { get; }
        public ClassRegistry ClassRegistry { get; } = new ClassRegistry();

        public Dictionary<AssetLocation, Item> Items = new Dictionary<AssetLocation, Item>();
        public Dictionary<AssetLocation, EntityProperties> EntityTypes = new Dictionary<AssetLocation, EntityProperties>();
        public Dictionary<long, Entity> LoadedEntities = new Dictionary<long, Entity>();
        public List<IPlayer> Players = new List<IPlayer>();
        public List<TickListener> TickListeners = new List<TickListener>();
        public List<string> SoundsPlayed = new List<string>();
        public List<SimpleParticleProperties> ParticlesSpawned = new List<SimpleParticleProperties>();
        long nextEntityId;
        long nextListenerId;

        public GameWorld(EnumAppSide side)
        {
            Side = side;
            Logger = new Logger(side.ToString());
            BlockAccessor = new FlatBlockAccessor(this);
        }

        public IPlayer PlayerByUid(string playerUid)
        {
            return Players.FirstOrDefault(player => player.PlayerUID == playerUid);
        }

        public Item GetItem(AssetLocation itemCode)
        {
            return Items.GetValueOrDefault(itemCode);
        }

        public EntityProperties GetEntityType(AssetLocation entityCode)
        {
            return EntityTypes.GetValueOrDefault(entityCode);
        }

        public long NextEntityId()
        {
            return ++nextEntityId;
        }

        public virtual void SpawnEntity(Entity entity)
        {
            entity.EntityId = NextEntityId();
            entity.World = this;
            entity.Initialize(entity.Properties, Api, 0);
            LoadedEntities[entity.EntityId] = entity;
            entity.OnEntitySpawn();
        }

        public virtual Entity SpawnItemEntity(ItemStack itemstack, Vec3d position, Vec3d velocity = null)
        {
            EntityItem entity = new EntityItem() { Itemstack = itemstack };
            entity.Properties = new EntityProperties() { Code = new AssetLocation("game:item"), Class = "EntityItem" };
            entity.ServerPos.SetPos(position);
            if (velocity != null) entity.ServerPos.Motion.Set(velocity);
            entity.Pos.SetFrom(entity.ServerPos);
            SpawnEntity(entity);
            return entity;
        }

        public void DespawnEntity(Entity entity, EnumDespawnReason reason)
        {
            entity.Alive = false;
            LoadedEntities.Remove(entity.EntityId);
            entity.OnEntityDespawn(new EntityDespawnData() { Reason = reason });
        }

        public void SpawnParticles(SimpleParticleProperties particleProperties, IPlayer dualCallByPlayer = null)
        {
            ParticlesSpawned.Add(particleProperties);
        }

        public void PlaySoundAt(AssetLocation location, Entity atEntity, IPlayer dualCallByPlayer = null, bool randomizePitch = true, float range = 32, float volume = 1)
        {
            // Only the sound's location is recorded; the entity, pitch, range and volume are
            // ignored, whereas the game plays the sound.
            SoundsPlayed.Add(location.ToString());
        }

        public void PlaySoundAt(AssetLocation location, double posx, double posy, double posz, IPlayer dualCallByPlayer = null, bool randomizePitch = true, float range = 32, float volume = 1)
        {
            SoundsPlayed.Add(location.ToString());
        }

        public long RegisterGameTickListener(Action<float> onGameTick, int millisecondInterval)
        {
            TickListener listener = new TickListener() { Id = ++nextListenerId, OnGameTick = onGameTick, Interval = millisecondInterval };
            TickListeners.Add(listener);
            return listener.Id;
        }

        public void UnregisterGameTickListener(long listenerId)
        {
            TickListeners.RemoveAll(listener => listener.Id == listenerId);
        }
    }

    /// <summary>
    /// The client's world: it holds the copies of the server's entities and loads sounds; it can't spawn entities itself
    /// </summary>
    public class ClientGameWorld : GameWorld, IClientWorldAccessor
    {
        public ClientPlayer LocalPlayer;
        public List<LoadedSound> LoadedSounds = new List<LoadedSound>();

        public ClientGameWorld() : base(EnumAppSide.Client)
        {
        }

        public IClientPlayer Player => LocalPlayer;

        public ILoadedSound LoadSound(SoundParams param)
        {
            LoadedSound sound = new LoadedSound() { Params = param };
            LoadedSounds.Add(sound);
            return sound;
        }

        public override void SpawnEntity(Entity entity)
        {
            Logger.Notification("The client can't spawn {0}: entities come from the server", entity.Code);
        }

        public override Entity SpawnItemEntity(ItemStack itemstack, Vec3d position, Vec3d velocity = null)
        {
            Logger.Notification("The client can't spawn {0}: entities come from the server", itemstack);
            return null;
        }
    }

    public class PlayerBase : IPlayer
    {
        public string PlayerUID { get; set; }
        public string PlayerName { get; set; }
        public EntityPlayer Entity { get; set; }
        public IPlayerInventoryManager InventoryManager { get; } = new PlayerInventoryManager();
    }

    /// <summary>
    /// A player on the server, who keeps the chat messages sent to them
    /// </summary>
    public class ServerPlayer : PlayerBase, IServerPlayer
    {
        public List<string> Messages = new List<string>();

        public void SendMessage(int groupId, string message, EnumChatType chatType, string data = null)
        {
            // Only the text is kept; the group, chat type and data are ignored, whereas the game
            // sends the message to the player's client.
            Messages.Add(message);
        }
    }

    public class ClientPlayer : PlayerBase, IClientPlayer
    {
        public EntitySelection CurrentEntitySelection => Entity.EntitySelection;
    }
}
