/*
 * Restricts a machine's fuel input slot to six items: charcoal, lignite, bituminous coal,
 * anthracite, coke and the machine pellets. The inventory passed in is kept so that its Api can
 * look those items up in the world registry whenever a stack is offered to the slot.
 */
using System;
using Vintagestory.API;
using Vintagestory.API.Server;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Client;
using Vintagestory.API.Util;
using Vintagestory.API.Config;
using Vintagestory.GameContent;
using pelvirio.src.common.entity;

namespace pelvirio.src.common.entity.inventory
{
    public class ItemSlotFuelInput : ItemSlot
    {
        /// <summary>
        /// Kept because item lookup goes through this inventory's Api, which is only read inside
        /// CanHold.
        /// </summary>
        InventoryGeneric machineinventory;

        public ItemSlotFuelInput(InventoryGeneric inventory) : base(inventory)
        {
            machineinventory = inventory;
        }

        public override bool CanHold(ItemSlot slot)
        {
            // The six reference stacks are rebuilt on every call, and only their collectible codes
            // are used, for comparison with the offered stack's code.
            ItemStack charcoal = new ItemStack(machineinventory.Api.World.GetItem(new AssetLocation("game:charcoal")), 1);
            ItemStack browncoal = new ItemStack(machineinventory.Api.World.GetItem(new AssetLocation("game:ore-lignite")), 1);
            ItemStack blackcoal = new ItemStack(machineinventory.Api.World.GetItem(new AssetLocation("game:ore-bituminouscoal")), 1);
            ItemStack anthracite = new ItemStack(machineinventory.Api.World.GetItem(new AssetLocation("game:ore-anthracite")), 1);
            ItemStack coke = new ItemStack(machineinventory.Api.World.GetItem(new AssetLocation("game:coke")), 1);
            ItemStack machinePellets = new ItemStack(machineinventory.Api.World.GetItem(new AssetLocation("pelvirio:machinepellets")), 1);

            // Matching is by collectible code, so a stack of any of these items is accepted
            // whatever its size or attributes. These are the same six items that GetItemBurnTime
            // in EntityMachineFuelVC gives burn times for.
            if (slot.Itemstack.Collectible.Code.Equals(charcoal.Collectible.Code))
            {
                return true;
            }
            else if (slot.Itemstack.Collectible.Code.Equals(browncoal.Collectible.Code))
            {
                return true;
            }
            else if (slot.Itemstack.Collectible.Code.Equals(blackcoal.Collectible.Code))
            {
                return true;
            }
            else if (slot.Itemstack.Collectible.Code.Equals(anthracite.Collectible.Code))
            {
                return true;
            }
            else if (slot.Itemstack.Collectible.Code.Equals(coke.Collectible.Code))
            {
                return true;
            }
            else if (slot.Itemstack.Collectible.Code.Equals(machinePellets.Collectible.Code))
            {
                return true;
            }
            return false;
        }
    }
}
