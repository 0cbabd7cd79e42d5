// Stand-in for the Vintage Story game API (not the game's code): items, stacks, slots and inventories, written from what the pelvirio mod calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;

namespace Vintagestory.API.Common
{
    public class CollectibleObject
    {
        public AssetLocation Code;
        public string Class;
        public JsonObject Attributes;
        public int MaxStackSize = 64;

        /// <summary>
        /// The variant states of this collectible, by variant group code; null where the group is missing
        /// </summary>
        public VariantDictionary Variant = new VariantDictionary();

        public string FirstCodePart(int partIndex = 0)
        {
            string[] parts = Code.Path.Split('-');
            return partIndex < parts.Length ? parts[partIndex] : null;
        }

        public virtual string GetHeldItemName(ItemStack itemStack)
        {
            return Lang.Get(Code.Domain + ":item-" + Code.Path);
        }

        public virtual void OnHeldInteractStart(ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling)
        {
        }

        public virtual bool OnHeldInteractStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel)
        {
            return false;
        }

        public virtual void OnHeldInteractStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel)
        {
        }

        public virtual bool OnHeldInteractCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason)
        {
            return true;
        }

        /// <summary>
        /// The lines of the held item's tooltip below its name; a plain item has none
        /// </summary>
        public virtual void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
        }

        public virtual WorldInteraction[] GetHeldInteractionHelp(ItemSlot inSlot)
        {
            return new WorldInteraction[0];
        }
    }

    public class VariantDictionary : Dictionary<string, string>
    {
        public new string this[string key]
        {
            get { return TryGetValue(key, out string value) ? value : null; }
            set { base[key] = value; }
        }
    }

    public class Item : CollectibleObject
    {
    }

    public class ItemStack
    {
        public CollectibleObject Collectible;
        public int StackSize;
        public ITreeAttribute Attributes = new TreeAttribute();

        public Item Item => Collectible as Item;

        public ItemStack()
        {
        }

        public ItemStack(Item item, int stacksize = 1)
        {
            Collectible = item;
            StackSize = stacksize;
        }

        public string GetName()
        {
            return Collectible.GetHeldItemName(this);
        }

        public ItemStack Clone()
        {
            return new ItemStack() { Collectible = Collectible, StackSize = StackSize, Attributes = (ITreeAttribute)Attributes.Clone() };
        }

        /// <summary>
        /// Points the stack at the item of the given world that has its code, as a stack read on the other side must
        /// </summary>
        public bool ResolveBlockOrItem(IWorldAccessor world)
        {
            // Only items are looked up here, so a stack of a block fails to resolve in this stub,
            // unlike the game, which resolves both blocks and items.
            Item item = world.GetItem(Collectible.Code);
            if (item == null) return false;
            Collectible = item;
            return true;
        }

        public bool Equals(IWorldAccessor world, ItemStack other)
        {
            return other != null && Collectible.Code.Equals(other.Collectible.Code) && Attributes.ToString() == other.Attributes.ToString();
        }

        public override string ToString()
        {
            return StackSize + "x " + Collectible.Code;
        }
    }

    public class ItemStackMoveOperation
    {
        public IWorldAccessor World;
        public int RequestedQuantity;
        public int MovedQuantity;

        public ItemStackMoveOperation(IWorldAccessor world, int requestedQuantity)
        {
            World = world;
            RequestedQuantity = requestedQuantity;
        }
    }

    public class ItemSlot
    {
        public ItemStack itemstack;
        protected InventoryBase inventory;

        public ItemSlot(InventoryBase inventory)
        {
            this.inventory = inventory;
        }

        public InventoryBase Inventory => inventory;

        public ItemStack Itemstack
        {
            get { return itemstack; }
            set { itemstack = value; }
        }

        public bool Empty => itemstack == null;

        public int StackSize => itemstack == null ? 0 : itemstack.StackSize;

        public virtual bool CanHold(ItemSlot sourceSlot)
        {
            return true;
        }

        public ItemStack TakeOut(int quantity)
        {
            if (itemstack == null) return null;
            if (quantity >= itemstack.StackSize) return TakeOutWhole();

            ItemStack split = itemstack.Clone();
            split.StackSize = quantity;
            itemstack.StackSize -= quantity;
            return split;
        }

        public ItemStack TakeOutWhole()
        {
            ItemStack stack = itemstack;
            itemstack = null;
            return stack;
        }

        /// <summary>
        /// Moves up to op.RequestedQuantity of this slot's stack into the sink, where the sink can hold it and its stack is empty or alike
        /// </summary>
        public int TryPutInto(ItemSlot sinkSlot, ItemStackMoveOperation op)
        {
            if (Empty || !sinkSlot.CanHold(this)) return 0;
            if (!sinkSlot.Empty && !sinkSlot.itemstack.Equals(op.World, itemstack)) return 0;

            int room = itemstack.Collectible.MaxStackSize - sinkSlot.StackSize;
            int quantity = Math.Min(Math.Min(op.RequestedQuantity, itemstack.StackSize), room);
            if (quantity <= 0) return 0;

            ItemStack moved = TakeOut(quantity);
            if (sinkSlot.Empty) sinkSlot.itemstack = moved;
            else sinkSlot.itemstack.StackSize += quantity;

            op.MovedQuantity = quantity;
            MarkDirty();
            sinkSlot.MarkDirty();
            return quantity;
        }

        public int TryPutInto(IWorldAccessor world, ItemSlot sinkSlot, int quantity = 1)
        {
            return TryPutInto(sinkSlot, new ItemStackMoveOperation(world, quantity));
        }

        public void MarkDirty()
        {
            inventory?.DidModifyItemSlot(this);
        }

        public override string ToString()
        {
            return Empty ? "(empty)" : itemstack.ToString();
        }
    }

    public interface IInventory
    {
        string InventoryID { get; }
        ItemSlot this[int slotId] { get; }
        int Count { get; }
        object ActivateSlot(int slotId, ItemSlot sourceSlot, ItemStackMoveOperation op);
    }

    /// <summary>
    /// What a client sends the server about an inventory: slot moves and the opening and closing of it
    /// </summary>
    public class Packet_Client
    {
        public const int ActivateSlot = 1;
        public const int OpenInventory = 2;
        public const int CloseInventory = 3;

        public int Id;
        public string InventoryId;
        public byte[] Data;
    }

    public abstract class InventoryBase : IInventory
    {
        public ICoreAPI Api;
        public string InventoryID { get; set; }
        public event Action<int> SlotModified;
        public InventoryNetworkUtil InvNetworkUtil;

        public InventoryBase(string className, string instanceID, ICoreAPI api)
        {
            InventoryID = className + "-" + instanceID;
            Api = api;
            InvNetworkUtil = new InventoryNetworkUtil(this);
        }

        public abstract ItemSlot this[int slotId] { get; set; }

        public abstract int Count { get; }

        public int GetSlotId(ItemSlot slot)
        {
            for (int i = 0; i < Count; i++)
            {
                if (this[i] == slot) return i;
            }
            return -1;
        }

        public virtual void DidModifyItemSlot(ItemSlot slot)
        {
            SlotModified?.Invoke(GetSlotId(slot));
        }

        /// <summary>
        /// Moves the source's stack into the slot on this side and gives the packet that asks the server for the same
        /// </summary>
        public object ActivateSlot(int slotId, ItemSlot sourceSlot, ItemStackMoveOperation op)
        {
            // Moves the stack into the slot without regard to the click, unlike the game, whose
            // ActivateSlot acts on the mouse button and modifier keys of the move.
            if (sourceSlot.TryPutInto(this[slotId], op) <= 0) return null;

            using MemoryStream ms = new MemoryStream();
            using BinaryWriter writer = new BinaryWriter(ms);
            writer.Write(slotId);
            writer.Write(op.MovedQuantity);
            return new Packet_Client() { Id = Packet_Client.ActivateSlot, InventoryId = InventoryID, Data = ms.ToArray() };
        }

        /// <summary>
        /// Spawns the stacks of the given slots as item entities at the position, and empties the slots
        /// </summary>
        public void DropSlots(Vec3d pos, params int[] slotsIds)
        {
            foreach (int slotId in slotsIds)
            {
                if (slotId >= Count || this[slotId].Empty) continue;
                ItemStack stack = this[slotId].TakeOutWhole();
                if (Api.Side == EnumAppSide.Server) Api.World.SpawnItemEntity(stack, pos.Clone(), null);
                this[slotId].MarkDirty();
            }
        }

        public void ToTreeAttributes(ITreeAttribute tree)
        {
            tree.SetInt("qslots", Count);
            ITreeAttribute slots = tree.GetOrAddTreeAttribute("slots");
            for (int i = 0; i < Count; i++)
            {
                if (this[i].Empty) slots.RemoveAttribute(i.ToString());
                else slots.SetItemstack(i.ToString(), this[i].Itemstack.Clone());
            }
        }

        /// <summary>
        /// Takes the stacks of the tree, resolved against this side's world, and tells of the slots that changed
        /// </summary>
        public void FromTreeAttributes(ITreeAttribute tree)
        {
            ITreeAttribute slots = tree.GetTreeAttribute("slots");
            List<int> changed = new List<int>();
            for (int i = 0; i < Count; i++)
            {
                ItemStack stack = slots?.GetItemstack(i.ToString())?.Clone();
                if (stack != null && !stack.ResolveBlockOrItem(Api.World)) stack = null;
                ItemStack old = this[i].Itemstack;
                if (old == null ? stack != null : stack == null || old.StackSize != stack.StackSize || !old.Equals(Api.World, stack)) changed.Add(i);
                this[i].Itemstack = stack;
            }
            foreach (int slotId in changed)
            {
                SlotModified?.Invoke(slotId);
            }
        }
    }

    public delegate ItemSlot NewSlotDelegate(int slotId, InventoryGeneric self);

    public class InventoryGeneric : InventoryBase
    {
        ItemSlot[] slots;

        public InventoryGeneric(int quantitySlots, string className, string instanceId, ICoreAPI api, NewSlotDelegate onNewSlot = null) : base(className, instanceId, api)
        {
            slots = new ItemSlot[quantitySlots];
            for (int i = 0; i < quantitySlots; i++)
            {
                slots[i] = onNewSlot != null ? onNewSlot(i, this) : new ItemSlot(this);
            }
        }

        public override ItemSlot this[int slotId]
        {
            get { return slotId < 0 || slotId >= slots.Length ? null : slots[slotId]; }
            set { slots[slotId] = value; }
        }

        public override int Count => slots.Length;
    }

    /// <summary>
    /// Applies on the server what a client did to an inventory
    /// </summary>
    public class InventoryNetworkUtil
    {
        InventoryBase inventory;

        public InventoryNetworkUtil(InventoryBase inventory)
        {
            this.inventory = inventory;
        }

        public void HandleClientPacket(IPlayer byPlayer, int packetId, byte[] data)
        {
            // Only slot activations are applied here. The game's handler also applies other
            // inventory packets, such as stack moves and slot flips.
            if (packetId != Packet_Client.ActivateSlot) return;

            using BinaryReader reader = new BinaryReader(new MemoryStream(data));
            int slotId = reader.ReadInt32();
            int quantity = reader.ReadInt32();
            ItemSlot target = inventory[slotId];
            if (target == null) return;

            byPlayer.InventoryManager.MouseItemSlot.TryPutInto(target, new ItemStackMoveOperation(inventory.Api.World, quantity));
        }
    }

    /// <summary>
    /// A slot of no inventory, such as the mouse cursor's
    /// </summary>
    public class DummySlot : ItemSlot
    {
        public DummySlot(ItemStack stack = null) : base(null)
        {
            itemstack = stack;
        }
    }
}
