/*
 * When a player sneaks and right-clicks a machine entity while holding this kit, the client sends
 * an expansion message over the mod's network channel; the item also adds help lines to its
 * tooltip. None of this changes the held stack or the target on its own.
 */
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Server;
using Vintagestory.GameContent;
using pelvirio.src.system;
using System.Text;
using Vintagestory.API;
using Vintagestory.API.Config;
using Vintagestory.API.MathTools;
using Vintagestory.API.Util;

namespace pelvirio.src.common.item
{
    public class ItemKitAdminExpansionVC : Item
    {
        public ItemKitAdminExpansionVC()
        {
        }

        //On Interact While SneakING
        public override void OnHeldInteractStart(ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling)
        {
            // Both sneaking and an entity target are required; otherwise nothing happens and the
            // default handling goes ahead.
            if (byEntity.Controls.Sneak && entitySel != null)
            {
                var entity = entitySel.Entity;
                // Only entities derived from EntityMachineBaseVC react.
                if (entity is EntityMachineBaseVC)
                {
                    var itemstack = slot.Itemstack;
                    var entityPlayer = (EntityPlayer)byEntity;
                    if (!slot.Empty)
                    {
                        /* CLIENT TO SERVER PACKET */
                        if (byEntity.World.Side == EnumAppSide.Client)
                        {
                            //Expansion Package
                            NetworkHandlerVC.clientChannel
                            .SendPacket(new NetworkMessage_MachineKitAdminExpansion());
                        }
                    }
                }
            }
        }

        // Press I
        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
            // The help key is built from the item's code. For example, a code in domain "pelvirio"
            // whose first part is "kitadmin" gives "pelvirio:help-kitadmin-1".
            string domain = inSlot.Itemstack.Collectible.Code.Domain;
            string type = inSlot.Itemstack.Collectible.FirstCodePart(0);
            dsc.AppendLine(Lang.Get(domain + ":help-" + type + "-1"));

            dsc.AppendLine(Lang.Get(""));
            dsc.AppendLine(Lang.Get(""));
            dsc.AppendLine(Lang.Get("- ") + Lang.Get("pelvirio:help-adminkit-1"));
        }
    }
}
