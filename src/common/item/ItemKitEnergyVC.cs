/*
 * Turns a sneak-hold on a machine entity into a request to add energy to it, or into a chat notice
 * when the machine's active energy already meets its total. Start claims the interaction, Step
 * keeps it alive while the player sneaks at a machine, and Stop decides what happens on release.
 * Client and server both run Stop: the client sends the empty NetworkMessage_AddEnergy packet and
 * the server sends the refusal. Both sides read the same watched attributes to make that choice.
 */
using System.Text;
using pelvirio.src.system;

using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Server;
using Vintagestory.API.Config;
using Vintagestory.API.Util;

namespace pelvirio.src.common.item
{
    public class ItemKitEnergyVC : Item
    {
        /// <summary>
        /// Setting PreventDefault claims the held interaction so that Step and Stop follow. Without
        /// sneaking, the method returns with handling unchanged. Any other target is marked
        /// NotHandled, so default use goes ahead.
        /// </summary>
        public override void OnHeldInteractStart(ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling)
        {
            if(!byEntity.Controls.Sneak)
                return;

            if (entitySel != null)
            {
                if (entitySel.Entity is EntityMachineBaseVC)
                {
                    handling = EnumHandHandling.PreventDefault;
                    return;
                }
            }

            handling = EnumHandHandling.NotHandled;
        }

        /// <summary>
        /// Returning true keeps the hold going; it ends as soon as sneak is released or the cursor
        /// leaves a machine.
        /// </summary>
        public override bool OnHeldInteractStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel)
        {
            if(!byEntity.Controls.Sneak)
                return false;

            if (entitySel != null)
            {
                if (entitySel.Entity is EntityMachineBaseVC)
                {
                    return true;
                }
            }
            return false;
        }

        public override void OnHeldInteractStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel)
        {
            if(entitySel == null)
                return;

            // Releasing sneak before the mouse button drops the action with no packet and no
            // message.
            if(!byEntity.Controls.Sneak)
                return;

            if (entitySel != null)
            {
                if (entitySel.Entity is EntityMachineBaseVC)
                {
                    Entity entity = entitySel.Entity;
                    ItemStack stack = slot.Itemstack;
                    string domain = slot.Itemstack.Collectible.Code.Domain;
                    string path = slot.Itemstack.Collectible.FirstCodePart(0);

                    // Missing attributes read as 0, so a machine with neither key set gives 0 < 0,
                    // which is false, and the player is refused. With active 3 and total 5 the
                    // request is sent; with 5 and 5 it is refused.
                    if (entity.WatchedAttributes.GetInt("vc-machine-fuel-energyactive", 0) < entity.WatchedAttributes.GetInt("vc-machine-fuel-energytotal", 0))
                    {
                        if (byEntity.World.Side == EnumAppSide.Client)
                        {
                            NetworkHandlerVC.clientChannel.SendPacket(new NetworkMessage_AddEnergy() { });
                        }

                    } else {
                        
                        // Chat messages are sent from the server, so the refusal is produced there
                        // and only when the user is a player entity.
                        if (byEntity.World.Side == EnumAppSide.Server && byEntity is EntityPlayer)
                        {
                            IServerPlayer splayer = byEntity.World.PlayerByUid((byEntity as EntityPlayer).PlayerUID) as IServerPlayer;
                            splayer.SendMessage(GlobalConstants.GeneralChatGroup, Lang.Get(domain + ":help-" + path + "-cantuse"), EnumChatType.Notification);
                        }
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

            string domain = inSlot.Itemstack.Collectible.Code.Domain;
            string path = inSlot.Itemstack.Collectible.FirstCodePart(0);
            string path2 = inSlot.Itemstack.Collectible.FirstCodePart(1);

            // The first two code parts are joined with no separator, so a code x:a-b-c looks up
            // x:help-ab.
            dsc.AppendLine(Lang.Get(domain + ":help-" + path+path2));
        }

        public override WorldInteraction[] GetHeldInteractionHelp(ItemSlot inSlot)
        {
            // Puts the sneak plus right-click hint ahead of whatever help the base item returns.
            return new WorldInteraction[] { new WorldInteraction() {
                ActionLangCode = "pelvirio:helpitem-machineupgradetier-1",
                    HotKeyCode = "sneak",
                    MouseButton = EnumMouseButton.Right
            }}.Append(base.GetHeldInteractionHelp(inSlot));
        }
    }
}
