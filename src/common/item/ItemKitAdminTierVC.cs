/*
 * Lets a sneaking player holding this kit right-click a machine entity to send an admin-tier
 * request, and builds the item's tooltip from language keys derived from its code. The request is
 * sent only from the client, and only when the slot holds an item. The message carries no fields,
 * so it names neither the machine nor the kit.
 */
using System.Text;
using pelvirio.src.system;

using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;

namespace pelvirio.src.common.item
{
    public class ItemKitAdminTierVC : Item
    {
        /// <summary>
        /// Acts on press: the packet goes out from this call itself rather than after a hold, and
        /// handling is left as the caller passed it on every path.
        /// </summary>
        public override void OnHeldInteractStart(ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling)
        {
            if(!byEntity.Controls.Sneak)
                return;

            if (entitySel != null)
            {
                if (entitySel.Entity is EntityMachineBaseVC)
                {
                    ItemStack stack = slot.Itemstack;
                    EntityPlayer player = (EntityPlayer)byEntity;

                    if (!slot.Empty)
                    {
                        if (byEntity.World.Side == EnumAppSide.Client)
                        {
                            NetworkHandlerVC.clientChannel.SendPacket(new NetworkMessage_MachineKitAdminTier() { });
                        }
                    }
                }
            }

        }

        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);

            string domain = inSlot.Itemstack.Collectible.Code.Domain;
            string path = inSlot.Itemstack.Collectible.FirstCodePart(0);

            // The key is built from the code's domain and its first dash-separated part, plus -1;
            // for example, a code x:a-b gives x:help-a-1.
            dsc.AppendLine(Lang.Get(domain + ":help-" + path + "-1"));
            dsc.AppendLine(Lang.Get(""));
            dsc.AppendLine(Lang.Get(""));
            dsc.AppendLine(Lang.Get("- ") + Lang.Get("pelvirio:help-adminkit-1"));
        }
    }
}
