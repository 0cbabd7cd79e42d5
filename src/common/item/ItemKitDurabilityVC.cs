/*
 * Adds fuel durability to a machine entity when the player sneaks and right-clicks it. Start and
 * Step keep the hold going only while the player is sneaking and targeting an EntityMachineBaseVC.
 * On release, if the machine's active fuel durability is below its total, the client sends an
 * AddDurability packet; otherwise the server sends the player a chat notice. The tooltip and help
 * text come from lang keys built from the item's code.
 */
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Server;
using Vintagestory.API.Util;
using Vintagestory.GameContent;
using pelvirio.src.system;

namespace pelvirio.src.common.item
{
    public class ItemKitDurabilityVC : Item
    {
        public override void OnHeldInteractStart(ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling)
        {
            if (!byEntity.Controls.Sneak)
            {
                return;
            }

            if (entitySel != null)
            {
                Entity targetEntity = entitySel.Entity;
                if (targetEntity is EntityMachineBaseVC)
                {
                    // PreventDefault starts the held interaction, so Step and Stop are called for
                    // it. Any other case leaves the item's default use in place.
                    handling = EnumHandHandling.PreventDefault;
                    return;
                }
            }

            handling = EnumHandHandling.NotHandled;
        }

        public override bool OnHeldInteractStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel)
        {
            if (!byEntity.Controls.Sneak)
            {
                return false;
            }

            if (entitySel != null)
            {
                Entity targetEntity = entitySel.Entity;
                if (targetEntity is EntityMachineBaseVC)
                {
                    // Returning true keeps the hold going; false ends it.
                    return true;
                }
            }

            return false;
        }

        public override void OnHeldInteractStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel)
        {
            // Selection and sneak are checked again here because the player may have looked away
            // or stopped sneaking during the hold.
            if (entitySel == null)
            {
                return;
            }

            if (!byEntity.Controls.Sneak)
            {
                return;
            }

            Entity targetEntity = entitySel.Entity;
            if (targetEntity is EntityMachineBaseVC entityMachineBaseVC)
            {
                ItemStack itemstack = slot.Itemstack;
                string itemModId = slot.Itemstack.Collectible.Code.Domain;
                string itemPrototype = slot.Itemstack.Collectible.FirstCodePart(0);
                // For example, active 3 and total 5 sends the packet. Active 5 and total 5, or
                // both attributes missing (0 < 0 is false), goes to the message branch instead.
                if (targetEntity.WatchedAttributes.GetInt("vc-machine-fuel-durabilityactive", 0) < targetEntity.WatchedAttributes.GetInt("vc-machine-fuel-durabilitytotal", 0))
                {
                    if (byEntity.World.Side == EnumAppSide.Client)
                    {
                        // The packet carries no fields and is sent only from the client side of
                        // this call.
                        NetworkHandlerVC.clientChannel.SendPacket(new NetworkMessage_AddDurability());
                    }
                }
                else
                {
                    if (byEntity.World.Side == EnumAppSide.Server && byEntity is EntityPlayer entityPlayer)
                    {
                        // Finds the server-side player by UID so the chat message can be sent to
                        // them.
                        IServerPlayer iServerPlayer = byEntity.World.PlayerByUid(((EntityPlayer)byEntity).PlayerUID) as IServerPlayer;

                        // With domain "pelvirio" and first code part "kit", the key becomes
                        // "pelvirio:help-kit-cantuse".
                        iServerPlayer.SendMessage(GlobalConstants.GeneralChatGroup, Lang.Get(itemModId + ":help-" + itemPrototype + "-cantuse"),
                                        EnumChatType.Notification);
                    }
                }
            }
        }

        public override bool OnHeldInteractCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason)
        {
            return base.OnHeldInteractCancel(secondsUsed, slot, byEntity, blockSel, entitySel, cancelReason);
        }

        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);

            string itemModId = inSlot.Itemstack.Collectible.Code.Domain;
            string itemPrototype = inSlot.Itemstack.Collectible.FirstCodePart(0);
            string itemMaterial = inSlot.Itemstack.Collectible.FirstCodePart(1);
            // Prototype and material are joined with no separator, so "kit" and "iron" give
            // "help-kitiron".
            dsc.AppendLine(Lang.Get(itemModId + ":help-" + itemPrototype + itemMaterial));
        }

        public override WorldInteraction[] GetHeldInteractionHelp(ItemSlot inSlot)
        {
            // A single sneak + right-click hint is placed ahead of the base class's hints.
            return new WorldInteraction[1]
            {
                new WorldInteraction
                {
                    ActionLangCode = "pelvirio:helpitem-machineupgradetier-1",
                    HotKeyCode = "sneak",
                    MouseButton = EnumMouseButton.Right,
                }
            }.Append(base.GetHeldInteractionHelp(inSlot));
        }
    }
}
