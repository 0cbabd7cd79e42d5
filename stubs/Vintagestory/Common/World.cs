// Stand-in for the Vintage Story game API (not the game's code): the world and its players as the mod sees them, written from what the pelvirio mod calls.
using System;
using System.Collections.Generic;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;

namespace Vintagestory.API.Common
{
    public interface IWorldAccessor
    {
        EnumAppSide Side { get; }
        ICoreAPI Api { get; }
        Random Rand { get; }
        int SeaLevel { get; }
        long ElapsedMilliseconds { get; }
        ILogger Logger { get; }
        IBlockAccessor BlockAccessor { get; }
        ClassRegistry ClassRegistry { get; }
        IPlayer PlayerByUid(string playerUid);
        Item GetItem(AssetLocation itemCode);
        EntityProperties GetEntityType(AssetLocation entityCode);
        void SpawnEntity(Entity entity);
        Entity SpawnItemEntity(ItemStack itemstack, Vec3d position, Vec3d velocity = null);
        void DespawnEntity(Entity entity, EnumDespawnReason reason);
        void SpawnParticles(SimpleParticleProperties particleProperties, IPlayer dualCallByPlayer = null);
        void PlaySoundAt(AssetLocation location, Entity atEntity, IPlayer dualCallByPlayer = null, bool randomizePitch = true, float range = 32, float volume = 1);
        void PlaySoundAt(AssetLocation location, double posx, double posy, double posz, IPlayer dualCallByPlayer = null, bool randomizePitch = true, float range = 32, float volume = 1);
        long RegisterGameTickListener(Action<float> onGameTick, int millisecondInterval);
        void UnregisterGameTickListener(long listenerId);
    }

    public interface IPlayer
    {
        string PlayerUID { get; }
        string PlayerName { get; }
        EntityPlayer Entity { get; }
        IPlayerInventoryManager InventoryManager { get; }
    }

    public interface IPlayerInventoryManager
    {
        ItemSlot MouseItemSlot { get; }
        object OpenInventory(IInventory inventory);
        object CloseInventory(IInventory inventory);
    }

    /// <summary>
    /// The inventories a player has open, by id, and the slot under the mouse cursor
    /// </summary>
    public class PlayerInventoryManager : IPlayerInventoryManager
    {
        public ItemSlot MouseItemSlot { get; } = new DummySlot();
        public List<string> OpenedInventoryIds = new List<string>();

        public object OpenInventory(IInventory inventory)
        {
            if (!OpenedInventoryIds.Contains(inventory.InventoryID)) OpenedInventoryIds.Add(inventory.InventoryID);
            return new Packet_Client() { Id = Packet_Client.OpenInventory, InventoryId = inventory.InventoryID };
        }

        public object CloseInventory(IInventory inventory)
        {
            OpenedInventoryIds.Remove(inventory.InventoryID);
            return new Packet_Client() { Id = Packet_Client.CloseInventory, InventoryId = inventory.InventoryID };
        }
    }

    /// <summary>
    /// The item, entity, renderer and behavior classes registered by name, for one side
    /// </summary>
    public class ClassRegistry
    {
        public Dictionary<string, Type> ItemClasses = new Dictionary<string, Type>();
        public Dictionary<string, Type> EntityClasses = new Dictionary<string, Type>();
        public Dictionary<string, Type> EntityRendererClasses = new Dictionary<string, Type>();

        /// <summary>
        /// Only the plain Item class is registered at the start in this stub, while the game's
        /// registry comes filled with its own item, entity and renderer classes; any other class
        /// name must be added to these dictionaries before it is used.
        /// </summary>
        public ClassRegistry()
        {
            ItemClasses["Item"] = typeof(Item);
        }

        public Entity CreateEntity(EntityProperties entityType)
        {
            Entity entity = (Entity)Activator.CreateInstance(EntityClasses[entityType.Class]);
            entity.Properties = entityType;
            entity.Code = entityType.Code;
            return entity;
        }
    }
}
