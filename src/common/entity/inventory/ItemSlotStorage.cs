/*
 * Declares a storage slot that only passes its inventory to ItemSlot, so it accepts whatever a
 * plain ItemSlot accepts.
 */
using Vintagestory.API;
using Vintagestory.API.Server;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Client;
using Vintagestory.API.Util;
using Vintagestory.API.Config;
using Vintagestory.GameContent;

namespace pelvirio.src.common.entity.inventory
{
    public class ItemSlotStorage : ItemSlot
    {
        public ItemSlotStorage(InventoryGeneric inventory) : base(inventory)
        {

        }
    }
}
