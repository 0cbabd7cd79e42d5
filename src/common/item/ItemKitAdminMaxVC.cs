/*
 * Admin kit item that acts only when used while sneaking and aimed at a machine entity. On the
 * client, it then sends a NetworkMessage_MachineKitAdminMax packet through the mod's network
 * handler. Its tooltip uses the same code-derived help key as ItemGenericVC, plus a fixed
 * admin-kit line.
 */
using System.Text;
using Vintagestory.API.Common;
using Vintagestory.API.Client;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Server;
using Vintagestory.API.MathTools;
using Vintagestory.API.Datastructures;

namespace pelvirio.src.common.item
{
    public class ItemKitAdminMaxVC : Item
    {
        public override void OnHeldInteractStart(ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling)
        {
            // Unlike the airship throw, this acts only while sneaking. handling is never changed,
            // so the default interaction still runs.
            if (!byEntity.Controls.Sneak) return;

            //Settings
            if (entitySel != null)
            {
                //Entity
                Entity entity = entitySel.Entity;

                //Checks for Machine & Mounted Machine
                if (entity is EntityMachineBaseVC)
                {
                    ItemStack stack = slot.Itemstack;
                    EntityPlayer byPlayer = byEntity as EntityPlayer;

                    // Only the client side sends, so one use produces one packet. The message is
                    // created without arguments.
                    if (!slot.Empty)
                    {
                        //On Client
                        if (byEntity.World.Side == EnumAppSide.Client)
                        {
                            //Message Handling
                            pelvirio.src.system.NetworkHandlerVC.clientChannel.SendPacket(new pelvirio.src.system.NetworkMessage_MachineKitAdminMax());
                        }
                    }
                }
            }
        }
        /// <summary>
        /// The help key follows the pattern domain:help-firstcodepart-1, and the admin-kit line is
        /// appended after a blank line.
        /// </summary>
        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);

            //Provide Dynamic Help Text for all ItemGenericVC - Control
            //AssetDomain
            string assetDomain = inSlot.Itemstack.Collectible.Code.Domain;
            //AssetCode
            string assetCode = inSlot.Itemstack.Collectible.FirstCodePart(0);

            //Provide the Template
            dsc.AppendLine(Lang.Get(assetDomain + ":help-" + assetCode + "-1"));
            dsc.AppendLine(Lang.Get(""));

            //Control
            dsc.AppendLine(Lang.Get(""));
            dsc.AppendLine(Lang.Get("- ") + Lang.Get("pelvirio:help-adminkit-1"));
        }
    }
}
