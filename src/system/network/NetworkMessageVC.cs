/*
 * Server-side handlers for machine network messages, each with a client-side counterpart whose
 * body is empty. Every server handler finds a machine in one of two ways: the entity the sending
 * player is mounted on, for driving and customising, or the entity the player has selected, for
 * kits and upgrades. It then either writes that machine's WatchedAttributes or calls a method on
 * it. All shared state lives in those attributes under keys beginning "vc-machine-". That state
 * includes an integer trigger-event code that several handlers set, and an energy pool that paid
 * actions check with GetEnergyActive and then reduce. Kit and upgrade handlers also consume one
 * item from the player's right hand and report the result in chat through a Lang key.
 */
using System;
using System.Text;

using Vintagestory.API.Common;
using Vintagestory.API.Client;
using Vintagestory.API.Config;
using Vintagestory.API.Server;
using Vintagestory.API.Common.Entities;

using pelvirio.src.common;
using pelvirio.src.common.entity;
using pelvirio.src.common.item;

namespace pelvirio.src.system.network
{
    /// <summary>
    /// Stateless holder of static message handlers; the Server* methods take the sending player
    /// plus the decoded message, the Client* methods take only the message.
    /// </summary>
    public class NetworkMessageVC
    {
        /// <summary>
        /// Copies the six directional input flags from the message onto the mounted machine; each
        /// message overwrites all six, so a flag stays set until a later message clears it.
        /// </summary>
        public static void ServerVCMachineMovement(IPlayer fromPlayer, NetworkMessageMachineMovement networkMessage)
        {
            // The sender must be mounted on an EntityMachineBaseVC; a different mount type makes
            // the cast throw, and no mount gives a null reference on the next line.
            EntityMachineBaseVC entityMachine = (EntityMachineBaseVC)fromPlayer.Entity.MountedOn;

            // Storing inputs as watched attributes places them on the machine entity itself, where
            // they are available to any code reading that entity's attributes on either side.
            entityMachine.WatchedAttributes.SetBool("vc-machine-input-forward", networkMessage.inputforward);
            entityMachine.WatchedAttributes.SetBool("vc-machine-input-backward", networkMessage.inputbackward);
            entityMachine.WatchedAttributes.SetBool("vc-machine-input-turnleft", networkMessage.inputturnleft);
            entityMachine.WatchedAttributes.SetBool("vc-machine-input-turnright", networkMessage.inputturnright);
            entityMachine.WatchedAttributes.SetBool("vc-machine-input-moveup", networkMessage.inputmoveup);
            entityMachine.WatchedAttributes.SetBool("vc-machine-input-movedown", networkMessage.inputmovedown);
        }

        /// <summary>
        /// Client counterpart of the movement message; it performs no work, so all effects of this
        /// message come from the server handler.
        /// </summary>
        public static void ClientVCMachineMovement(NetworkMessageMachineMovement networkMessage)
        {
        }

        /// <summary>
        /// Sets the powered flag to whatever the client sent rather than flipping the stored value,
        /// so repeated identical messages leave the same result.
        /// </summary>
        public static void ServerVCMachinePower(IPlayer fromPlayer, NetworkMessageMachinePower networkMessage)
        {
            // Like the movement handler, this relies on the sender being mounted on the machine
            // being changed.
            EntityMachineBaseVC entityMachine = (EntityMachineBaseVC)fromPlayer.Entity.MountedOn;
            entityMachine.WatchedAttributes.SetBool("vc-machine-status-powered", networkMessage.togglepower);
        }

        public static void ClientVCMachinePower(NetworkMessageMachinePower networkMessage)
        {
        }

        /// <summary>
        /// Sets the autorun flag directly from the message value; like power, it is an absolute
        /// set, not a toggle of the current attribute.
        /// </summary>
        public static void ServerVCMachineAutorun(IPlayer fromPlayer, NetworkMessageMachineAutorun networkMessage)
        {
            EntityMachineBaseVC entityMachine = (EntityMachineBaseVC)fromPlayer.Entity.MountedOn;
            entityMachine.WatchedAttributes.SetBool("vc-machine-status-autorun", networkMessage.toggleautorun);
        }

        public static void ClientVCMachineAutorun(NetworkMessageMachineAutorun networkMessage)
        {
        }

        /// <summary>
        /// Hands the player entity to the machine's own ConvertMachineToItem, which decides what
        /// item is produced and where it goes; this handler adds no checks or cost of its own.
        /// </summary>
        public static void ServerVCMachineConvertToItem(IPlayer fromPlayer, NetworkMessageMachineConvertToItem networkMessage)
        {
            EntityMachineBaseVC entityMachine = (EntityMachineBaseVC)fromPlayer.Entity.MountedOn;
            entityMachine.ConvertMachineToItem(fromPlayer.Entity);
        }

        public static void ClientVCMachineConvertToItem(NetworkMessageMachineConvertToItem networkMessage)
        {
        }

        /// <summary>
        /// Same free conversion path as above but through ConvertMachineToItemV0; unlike V1 to V3
        /// it charges no energy and sends no chat message.
        /// </summary>
        public static void ServerVCMachineConvertToItemV0(IPlayer fromPlayer, NetworkMessageMachineConvertToItemV0 networkMessage)
        {
            EntityMachineBaseVC entityMachine = (EntityMachineBaseVC)fromPlayer.Entity.MountedOn;
            entityMachine.ConvertMachineToItemV0(fromPlayer.Entity);
        }

        public static void ClientVCMachineConvertToItemV0(NetworkMessageMachineConvertToItemV0 networkMessage)
        {
        }

        /// <summary>
        /// Paid model conversion: costs 100 energy, then calls ConvertMachineToItemV1 and reports
        /// success, or reports failure and changes nothing.
        /// </summary>
        public static void ServerVCMachineConvertToItemV1(IPlayer fromPlayer, NetworkMessageMachineConvertToItemV1 networkMessage)
        {
            EntityMachineBaseVC entityMachine = (EntityMachineBaseVC)fromPlayer.Entity.MountedOn;

            // The check goes through GetEnergyActive, but the deduction below reads the raw
            // attribute; for example, with 130 active energy the check passes and the attribute
            // becomes 30.
            if (entityMachine.GetEnergyActive() >= 100)
            {
                // Energy is deducted before the conversion call, so the cost is already paid when
                // ConvertMachineToItemV1 runs.
                entityMachine.WatchedAttributes.SetInt("vc-machine-fuel-energyactive", entityMachine.WatchedAttributes.GetInt("vc-machine-fuel-energyactive", 0) - 100);
                entityMachine.ConvertMachineToItemV1(fromPlayer.Entity);

                // The side check guards the cast to IServerPlayer; SendMessage exists only on the
                // server player interface.
                if (fromPlayer.Entity.World.Side == EnumAppSide.Server)
                {
                    // The player is looked up again by UID through the world to get the
                    // IServerPlayer form of the sender.
                    IServerPlayer serverPlayer = fromPlayer.Entity.World.PlayerByUid(fromPlayer.PlayerUID) as IServerPlayer;
                    serverPlayer.SendMessage(GlobalConstants.GeneralChatGroup, Lang.Get("pelvirio:help-machinemodelchange-success"), EnumChatType.Notification);
                }
            }
            else
            {
                // Failure branch: energy below 100 leaves every attribute untouched and only the
                // failure text is sent.
                if (fromPlayer.Entity.World.Side == EnumAppSide.Server)
                {
                    IServerPlayer serverPlayer = fromPlayer.Entity.World.PlayerByUid(fromPlayer.PlayerUID) as IServerPlayer;
                    serverPlayer.SendMessage(GlobalConstants.GeneralChatGroup, Lang.Get("pelvirio:help-machinemodelchange-failure"), EnumChatType.Notification);
                }
            }
        }

        public static void ClientVCMachineConvertToItemV1(NetworkMessageMachineConvertToItemV1 networkMessage)
        {
        }

        /// <summary>
        /// Same 100-energy conversion flow as V1, ending in ConvertMachineToItemV2 and sharing the
        /// same success and failure Lang keys.
        /// </summary>
        public static void ServerVCMachineConvertToItemV2(IPlayer fromPlayer, NetworkMessageMachineConvertToItemV2 networkMessage)
        {
            EntityMachineBaseVC entityMachine = (EntityMachineBaseVC)fromPlayer.Entity.MountedOn;

            // With exactly 100 energy the check passes and the balance drops to 0; with 99 it
            // fails.
            if (entityMachine.GetEnergyActive() >= 100)
            {
                entityMachine.WatchedAttributes.SetInt("vc-machine-fuel-energyactive", entityMachine.WatchedAttributes.GetInt("vc-machine-fuel-energyactive", 0) - 100);
                entityMachine.ConvertMachineToItemV2(fromPlayer.Entity);

                if (fromPlayer.Entity.World.Side == EnumAppSide.Server)
                {
                    IServerPlayer serverPlayer = fromPlayer.Entity.World.PlayerByUid(fromPlayer.PlayerUID) as IServerPlayer;
                    serverPlayer.SendMessage(GlobalConstants.GeneralChatGroup, Lang.Get("pelvirio:help-machinemodelchange-success"), EnumChatType.Notification);
                }
            }
            else
            {
                if (fromPlayer.Entity.World.Side == EnumAppSide.Server)
                {
                    IServerPlayer serverPlayer = fromPlayer.Entity.World.PlayerByUid(fromPlayer.PlayerUID) as IServerPlayer;
                    serverPlayer.SendMessage(GlobalConstants.GeneralChatGroup, Lang.Get("pelvirio:help-machinemodelchange-failure"), EnumChatType.Notification);
                }
            }
        }

        public static void ClientVCMachineConvertToItemV2(NetworkMessageMachineConvertToItemV2 networkMessage)
        {
        }

        /// <summary>
        /// Same 100-energy conversion flow again, this time calling ConvertMachineToItemV3.
        /// </summary>
        public static void ServerVCMachineConvertToItemV3(IPlayer fromPlayer, NetworkMessageMachineConvertToItemV3 networkMessage)
        {
            EntityMachineBaseVC entityMachine = (EntityMachineBaseVC)fromPlayer.Entity.MountedOn;

            // All three paid conversions use the same threshold and cost, so any change to the
            // price has to be made in each of them.
            if (entityMachine.GetEnergyActive() >= 100)
            {
                entityMachine.WatchedAttributes.SetInt("vc-machine-fuel-energyactive", entityMachine.WatchedAttributes.GetInt("vc-machine-fuel-energyactive", 0) - 100);
                entityMachine.ConvertMachineToItemV3(fromPlayer.Entity);

                if (fromPlayer.Entity.World.Side == EnumAppSide.Server)
                {
                    IServerPlayer serverPlayer = fromPlayer.Entity.World.PlayerByUid(fromPlayer.PlayerUID) as IServerPlayer;
                    serverPlayer.SendMessage(GlobalConstants.GeneralChatGroup, Lang.Get("pelvirio:help-machinemodelchange-success"), EnumChatType.Notification);
                }
            }
            else
            {
                if (fromPlayer.Entity.World.Side == EnumAppSide.Server)
                {
                    IServerPlayer serverPlayer = fromPlayer.Entity.World.PlayerByUid(fromPlayer.PlayerUID) as IServerPlayer;
                    serverPlayer.SendMessage(GlobalConstants.GeneralChatGroup, Lang.Get("pelvirio:help-machinemodelchange-failure"), EnumChatType.Notification);
                }
            }
        }

        public static void ClientVCMachineConvertToItemV3(NetworkMessageMachineConvertToItemV3 networkMessage)
        {
        }

        /// <summary>
        /// Repairs a broken machine that the player has selected rather than ridden: sets trigger
        /// event 3, tops up empty durability, clears the broken flag, reports success and restores
        /// the display name.
        /// </summary>
        public static void ServerVCMachineRepairFromBroken(IPlayer fromPlayer, NetworkMessageMachineRepairFromBroken networkMessage)
        {
            // The machine comes from the player's current entity selection, so the player must be
            // looking at an EntityMachineBaseVC when the message is handled.
            EntityMachineBaseVC entityMachine = (EntityMachineBaseVC)fromPlayer.Entity.EntitySelection.Entity;

            //event 3 - repair machine broken - use with durability repair kit
            entityMachine.WatchedAttributes.SetInt("vc-machine-status-triggerevent", 3);

            // Only an empty durability pool is refilled, and only to 5; any nonzero value, even 1,
            // is left as it is.
            if (entityMachine.WatchedAttributes.GetInt("vc-machine-fuel-durabilityactive", 0) == 0)
            {
                entityMachine.WatchedAttributes.SetInt("vc-machine-fuel-durabilityactive", 5);
            }

            // The broken flag is cleared only when it is set; when it is already false, nothing is
            // written.
            if (entityMachine.WatchedAttributes.GetBool("vc-machine-status-broken", false) == true)
            {
                entityMachine.WatchedAttributes.SetBool("vc-machine-status-broken", false);
            }

            // The success message is sent regardless of whether durability or the broken flag
            // actually changed.
            if (fromPlayer.Entity.World.Side == EnumAppSide.Server)
            {
                IServerPlayer serverPlayer = fromPlayer.Entity.World.PlayerByUid(fromPlayer.PlayerUID) as IServerPlayer;
                serverPlayer.SendMessage(GlobalConstants.GeneralChatGroup, Lang.Get("pelvirio:help-wrench-message-3"), EnumChatType.Notification);
            }

            //fix up for flex descriptive name
            entityMachine.SetMachineName(entityMachine.WatchedAttributes.GetString("vc-machine-visual-stored-name", null));
        }

        /// <summary>
        /// Client counterpart of the repair message; it takes no action.
        /// </summary>
        public static void ClientVCMachineRepairFromBroken(NetworkMessageMachineRepairFromBroken networkMessage)
        {
        }

        /// <summary>
        /// Admin kit on the selected machine: sets trigger event 48 and forces all three tiers to
        /// 3, without touching the broken flag, energy, durability or name.
        /// </summary>
        public static void ServerVC_MachineKitAdminTier(IPlayer fromPlayer, NetworkMessage_MachineKitAdminTier networkMessage)
        {
            EntityMachineBaseVC entityMachine = (EntityMachineBaseVC)fromPlayer.Entity.EntitySelection.Entity;

            //event 48 - repair machine tier admin
            entityMachine.WatchedAttributes.SetInt("vc-machine-status-triggerevent", 48);

            // Tier values are plain integers; the upgrade handlers below write 1 to 3 into these
            // same keys.
            entityMachine.WatchedAttributes.SetInt("vc-machine-tier-frame", 3);
            entityMachine.WatchedAttributes.SetInt("vc-machine-tier-engine", 3);
            entityMachine.WatchedAttributes.SetInt("vc-machine-tier-module", 3);
        }

        public static void ClientVC_MachineKitAdminTier(NetworkMessage_MachineKitAdminTier networkMessage)
        {
        }

        /// <summary>
        /// Stronger admin kit: clears the broken flag, sets trigger event 49, forces all tiers to 3
        /// and reapplies the stored name.
        /// </summary>
        public static void ServerVC_MachineKitAdminMax(IPlayer fromPlayer, NetworkMessage_MachineKitAdminMax networkMessage)
        {
            EntityMachineBaseVC entityMachine = (EntityMachineBaseVC)fromPlayer.Entity.EntitySelection.Entity;

            // Same guarded clear as in the repair handler; an unbroken machine is left unchanged
            // here.
            if (entityMachine.WatchedAttributes.GetBool("vc-machine-status-broken", false) == true)
            {
                entityMachine.WatchedAttributes.SetBool("vc-machine-status-broken", false);
            }

            entityMachine.WatchedAttributes.SetInt("vc-machine-status-triggerevent", 49);

            entityMachine.WatchedAttributes.SetInt("vc-machine-tier-frame", 3);
            entityMachine.WatchedAttributes.SetInt("vc-machine-tier-engine", 3);
            entityMachine.WatchedAttributes.SetInt("vc-machine-tier-module", 3);

            // Reapplies the name saved by ServerVC_UpdateMachineName; if no name was ever stored,
            // null is passed to SetMachineName.
            entityMachine.SetMachineName(entityMachine.WatchedAttributes.GetString("vc-machine-visual-stored-name", null));
        }

        public static void ClientVC_MachineKitAdminMax(NetworkMessage_MachineKitAdminMax networkMessage)
        {
        }

        /// <summary>
        /// Resolves the selected machine but then changes nothing on it.
        /// </summary>
        public static void ServerVC_MachineKitAdminExpansion(IPlayer fromPlayer, NetworkMessage_MachineKitAdminExpansion networkMessage)
        {
            EntityMachineBaseVC entityMachine = (EntityMachineBaseVC)fromPlayer.Entity.EntitySelection.Entity;
        }

        public static void ClientVC_MachineKitAdminExpansion(NetworkMessage_MachineKitAdminExpansion networkMessage)
        {
        }

        /// <summary>
        /// Frame upgrade: reads the tier from the held item's code, sets the matching trigger event
        /// and the frame tier, reports success and uses up one item.
        /// </summary>
        public static void ServerVC_UpgradeTierFrame(IPlayer fromPlayer, NetworkMessage_UpgradeTierFrame networkMessage)
        {
            // Upgrades target the selected machine, while the item comes from the player's right
            // hand, so both must be present.
            EntityMachineBaseVC entityMachine = (EntityMachineBaseVC)fromPlayer.Entity.EntitySelection.Entity;

            // The slot is kept so that it can be emptied and marked dirty after the stack is
            // reduced.
            ItemSlot slotPlayer = fromPlayer.Entity.RightHandItemSlot;
            ItemStack stackPlayer = fromPlayer.Entity.RightHandItemSlot.Itemstack;
            // The tier is the second hyphen-separated part of the held item's code; the player
            // must be holding an item here, since an empty slot gives a null stack.
            string stackUpgradeTier = stackPlayer.Collectible.FirstCodePart(1);

            // The three checks set trigger events 41, 42 and 43 for tiers 1, 2 and 3; any other
            // tier string sets no event but still reaches the tier assignment below.
            if (stackUpgradeTier == "1")
            {
                //event 41 - trigger upgrade tier 1
                entityMachine.WatchedAttributes.SetInt("vc-machine-status-triggerevent", 41);
            }

            if (stackUpgradeTier == "2")
            {
                //event 42 - trigger upgrade tier 2
                entityMachine.WatchedAttributes.SetInt("vc-machine-status-triggerevent", 42);
            }

            if (stackUpgradeTier == "3")
            {
                //event 43 - trigger upgrade tier 3
                entityMachine.WatchedAttributes.SetInt("vc-machine-status-triggerevent", 43);
            }

            // For a code part of "2" the frame tier becomes 2; Convert.ToInt32 throws for a part
            // that is not numeric, before the item is used up.
            entityMachine.WatchedAttributes.SetInt("vc-machine-tier-frame", Convert.ToInt32(stackUpgradeTier));

            // The Lang key is built from the tier, for example
            // "pelvirio:help-machineupgradetierframe2-success" for tier 2.
            if (fromPlayer.Entity.World.Side == EnumAppSide.Server)
            {
                IServerPlayer serverPlayer = fromPlayer.Entity.World.PlayerByUid(fromPlayer.PlayerUID) as IServerPlayer;
                serverPlayer.SendMessage(GlobalConstants.GeneralChatGroup, Lang.Get("pelvirio:help-machineupgradetierframe" + stackUpgradeTier + "-success"), EnumChatType.Notification);
            }

            // Takes one item from the held stack; with a stack of 1 it reaches 0 and the slot is
            // emptied.
            stackPlayer.StackSize -= 1;
            if (stackPlayer.StackSize <= 0)
            {
                // Clearing the local variable has no effect on the slot; TakeOutWhole is what
                // removes the stack.
                stackPlayer = null;
                slotPlayer.TakeOutWhole();
            }
            // Marks the slot dirty so the changed stack size or empty slot is synced, including
            // when the stack was only reduced.
            slotPlayer.MarkDirty();
        }

        /// <summary>
        /// Client counterpart of the frame upgrade; it takes no action.
        /// </summary>
        public static void ClientVC_UpgradeTierFrame(NetworkMessage_UpgradeTierFrame networkMessage)
        {
        }

        /// <summary>
        /// Engine upgrade: identical flow to the frame upgrade, including the same event codes 41
        /// to 43, but it writes vc-machine-tier-engine.
        /// </summary>
        public static void ServerVC_UpgradeTierEngine(IPlayer fromPlayer, NetworkMessage_UpgradeTierEngine networkMessage)
        {
            EntityMachineBaseVC entityMachine = (EntityMachineBaseVC)fromPlayer.Entity.EntitySelection.Entity;

            ItemSlot slotPlayer = fromPlayer.Entity.RightHandItemSlot;
            ItemStack stackPlayer = fromPlayer.Entity.RightHandItemSlot.Itemstack;
            // Tier parsing here matches the frame handler, so items for frame, engine and module
            // upgrades are told apart only by which message was sent, not by this code.
            string stackUpgradeTier = stackPlayer.Collectible.FirstCodePart(1);

            if (stackUpgradeTier == "1")
            {
                //event 41 - trigger upgrade tier 1
                entityMachine.WatchedAttributes.SetInt("vc-machine-status-triggerevent", 41);
            }

            if (stackUpgradeTier == "2")
            {
                //event 42 - trigger upgrade tier 2
                entityMachine.WatchedAttributes.SetInt("vc-machine-status-triggerevent", 42);
            }

            if (stackUpgradeTier == "3")
            {
                //event 43 - trigger upgrade tier 3
                entityMachine.WatchedAttributes.SetInt("vc-machine-status-triggerevent", 43);
            }

            // No comparison with the current engine tier is made, so a tier-1 item applied to a
            // tier-3 engine sets it to 1.
            entityMachine.WatchedAttributes.SetInt("vc-machine-tier-engine", Convert.ToInt32(stackUpgradeTier));

            if (fromPlayer.Entity.World.Side == EnumAppSide.Server)
            {
                IServerPlayer serverPlayer = fromPlayer.Entity.World.PlayerByUid(fromPlayer.PlayerUID) as IServerPlayer;
                // Builds the engine-specific success key from the tier, for example
                // "pelvirio:help-machineupgradetierengine3-success".
                serverPlayer.SendMessage(GlobalConstants.GeneralChatGroup, Lang.Get("pelvirio:help-machineupgradetierengine" + stackUpgradeTier + "-success"), EnumChatType.Notification);
            }

            // Uses up one upgrade item in the same way as the frame handler.
            stackPlayer.StackSize -= 1;
            if (stackPlayer.StackSize <= 0)
            {
                stackPlayer = null;
                slotPlayer.TakeOutWhole();
            }
            slotPlayer.MarkDirty();
        }

        public static void ClientVC_UpgradeTierEngine(NetworkMessage_UpgradeTierEngine networkMessage)
        {
        }

        /// <summary>
        /// Module upgrade: same flow as frame and engine, writing vc-machine-tier-module.
        /// </summary>
        public static void ServerVC_UpgradeTierModule(IPlayer fromPlayer, NetworkMessage_UpgradeTierModule networkMessage)
        {
            EntityMachineBaseVC entityMachine = (EntityMachineBaseVC)fromPlayer.Entity.EntitySelection.Entity;

            ItemSlot slotPlayer = fromPlayer.Entity.RightHandItemSlot;
            ItemStack stackPlayer = fromPlayer.Entity.RightHandItemSlot.Itemstack;
            // The held item's second code part again decides both the event code and the stored
            // tier.
            string stackUpgradeTier = stackPlayer.Collectible.FirstCodePart(1);

            if (stackUpgradeTier == "1")
            {
                //event 41 - trigger upgrade tier 1
                entityMachine.WatchedAttributes.SetInt("vc-machine-status-triggerevent", 41);
            }

            if (stackUpgradeTier == "2")
            {
                //event 42 - trigger upgrade tier 2
                entityMachine.WatchedAttributes.SetInt("vc-machine-status-triggerevent", 42);
            }

            if (stackUpgradeTier == "3")
            {
                //event 43 - trigger upgrade tier 3
                entityMachine.WatchedAttributes.SetInt("vc-machine-status-triggerevent", 43);
            }

            // As with the other tiers, the value is set outright, so upgrades can also lower the
            // tier.
            entityMachine.WatchedAttributes.SetInt("vc-machine-tier-module", Convert.ToInt32(stackUpgradeTier));

            if (fromPlayer.Entity.World.Side == EnumAppSide.Server)
            {
                IServerPlayer serverPlayer = fromPlayer.Entity.World.PlayerByUid(fromPlayer.PlayerUID) as IServerPlayer;
                // The module-specific success key follows the same pattern, with the tier inserted
                // before "-success".
                serverPlayer.SendMessage(GlobalConstants.GeneralChatGroup, Lang.Get("pelvirio:help-machineupgradetiermodule" + stackUpgradeTier + "-success"), EnumChatType.Notification);
            }

            // One item is used up only after the tier and message have been applied.
            stackPlayer.StackSize -= 1;
            if (stackPlayer.StackSize <= 0)
            {
                stackPlayer = null;
                slotPlayer.TakeOutWhole();
            }
            slotPlayer.MarkDirty();
        }

        public static void ClientVC_UpgradeTierModule(NetworkMessage_UpgradeTierModule networkMessage)
        {
        }

        /// <summary>
        /// Energy kit: adds 25 energy to the selected machine, capped at the energy total, then
        /// reports success, sets trigger event 21 and uses up one held item.
        /// </summary>
        public static void ServerVC_AddEnergy(IPlayer fromPlayer, NetworkMessage_AddEnergy networkMessage)
        {
            EntityMachineBaseVC entityMachine = (EntityMachineBaseVC)fromPlayer.Entity.EntitySelection.Entity;

            ItemSlot slotPlayer = fromPlayer.Entity.RightHandItemSlot;
            ItemStack stackPlayer = fromPlayer.Entity.RightHandItemSlot.Itemstack;
            // Fixed amount added per kit use; the same constant name and value appear in the
            // durability handler.
            int repairPlus = 25;

            // The strict comparison caps the result: active 50 with total 100 gives 75, while
            // active 80 gives 105, which is not below 100, so it is set to 100.
            if (entityMachine.WatchedAttributes.GetInt("vc-machine-fuel-energyactive", 0) + repairPlus < entityMachine.WatchedAttributes.GetInt("vc-machine-fuel-energytotal", 0))
            {
                entityMachine.WatchedAttributes.SetInt("vc-machine-fuel-energyactive", entityMachine.WatchedAttributes.GetInt("vc-machine-fuel-energyactive", 0) + repairPlus);
            }
            else
            {
                // Cap branch: active energy becomes the total; when no total has been set, GetInt
                // returns 0, so active energy is set to 0.
                entityMachine.WatchedAttributes.SetInt("vc-machine-fuel-energyactive", entityMachine.WatchedAttributes.GetInt("vc-machine-fuel-energytotal", 0));
            }

            // Success is reported even when the machine was already full and the kit added
            // nothing.
            if (fromPlayer.Entity.World.Side == EnumAppSide.Server)
            {
                IServerPlayer serverPlayer = fromPlayer.Entity.World.PlayerByUid(fromPlayer.PlayerUID) as IServerPlayer;
                serverPlayer.SendMessage(GlobalConstants.GeneralChatGroup, Lang.Get("pelvirio:help-kitrepairenergy-success"), EnumChatType.Notification);
            }

            //event 21 - trigger add energy
            entityMachine.WatchedAttributes.SetInt("vc-machine-status-triggerevent", 21);

            // The kit item is used up whether or not energy actually increased.
            stackPlayer.StackSize -= 1;
            if (stackPlayer.StackSize <= 0)
            {
                stackPlayer = null;
                slotPlayer.TakeOutWhole();
            }
            // Marks the slot dirty so the reduced or emptied hand slot is synced.
            slotPlayer.MarkDirty();
        }

        public static void ClientVC_AddEnergy(NetworkMessage_AddEnergy networkMessage)
        {
        }

        /// <summary>
        /// Durability kit: same capped +25 logic as the energy kit, applied to the durability pair,
        /// followed by trigger event 31 and use of one held item.
        /// </summary>
        public static void ServerVC_AddDurability(IPlayer fromPlayer, NetworkMessage_AddDurability networkMessage)
        {
            EntityMachineBaseVC entityMachine = (EntityMachineBaseVC)fromPlayer.Entity.EntitySelection.Entity;

            ItemSlot slotPlayer = fromPlayer.Entity.RightHandItemSlot;
            ItemStack stackPlayer = fromPlayer.Entity.RightHandItemSlot.Itemstack;
            int repairPlus = 25;

            // Example: durability 90 with total 100 gives 115, which is not below 100, so the
            // value is capped at 100; durability 10 becomes 35.
            if (entityMachine.WatchedAttributes.GetInt("vc-machine-fuel-durabilityactive", 0) + repairPlus < entityMachine.WatchedAttributes.GetInt("vc-machine-fuel-durabilitytotal", 0))
            {
                entityMachine.WatchedAttributes.SetInt("vc-machine-fuel-durabilityactive", entityMachine.WatchedAttributes.GetInt("vc-machine-fuel-durabilityactive", 0) + repairPlus);
            }
            else
            {
                // With no durability total stored, this branch sets active durability to 0.
                entityMachine.WatchedAttributes.SetInt("vc-machine-fuel-durabilityactive", entityMachine.WatchedAttributes.GetInt("vc-machine-fuel-durabilitytotal", 0));
            }

            if (fromPlayer.Entity.World.Side == EnumAppSide.Server)
            {
                IServerPlayer serverPlayer = fromPlayer.Entity.World.PlayerByUid(fromPlayer.PlayerUID) as IServerPlayer;
                serverPlayer.SendMessage(GlobalConstants.GeneralChatGroup, Lang.Get("pelvirio:help-kitrepairdurability-success"), EnumChatType.Notification);
            }

            //event 31 - trigger add durability
            entityMachine.WatchedAttributes.SetInt("vc-machine-status-triggerevent", 31);

            // Uses up one kit item after the event code is set.
            stackPlayer.StackSize -= 1;
            if (stackPlayer.StackSize <= 0)
            {
                stackPlayer = null;
                slotPlayer.TakeOutWhole();
            }
            slotPlayer.MarkDirty();
        }

        /// <summary>
        /// Client counterpart of the durability kit; it takes no action.
        /// </summary>
        public static void ClientVC_AddDurability(NetworkMessage_AddDurability networkMessage)
        {
        }

        /// <summary>
        /// Clears the render-refresh flag on the mounted machine; the model update handlers below
        /// set the same flag to true.
        /// </summary>
        public static void ServerVC_MachineRenderRefresh(IPlayer fromPlayer, NetworkMessage_MachineRenderRefresh networkMessage)
        {
            EntityMachineBaseVC entityMachine = (EntityMachineBaseVC)fromPlayer.Entity.MountedOn;

            // Setting false here, and true in each model update, gives the refresh flag a
            // set-then-clear cycle driven by these two kinds of message.
            entityMachine.WatchedAttributes.SetBool("vc-machine-visual-render-refresh", false);
        }

        public static void ClientVC_MachineRenderRefresh(NetworkMessage_MachineRenderRefresh networkMessage)
        {
        }

        /// <summary>
        /// Stores the chosen frame model index on the mounted machine and raises the render-refresh
        /// flag; no energy is charged, unlike the texture handlers.
        /// </summary>
        public static void ServerVC_UpdateMachineModelFrame(IPlayer fromPlayer, NetworkMessage_UpdateMachineModelFrame networkMessage)
        {
            EntityMachineBaseVC entityMachine = (EntityMachineBaseVC)fromPlayer.Entity.MountedOn;

            // The index is stored as sent, with no range check against the available models.
            entityMachine.WatchedAttributes.SetInt("vc-machine-visual-model-frame", networkMessage.value);
            entityMachine.WatchedAttributes.SetBool("vc-machine-visual-render-refresh", true);
        }

        public static void ClientVC_UpdateMachineModelFrame(NetworkMessage_UpdateMachineModelFrame networkMessage)
        {
        }

        /// <summary>
        /// Engine counterpart of the frame model update: writes the index and sets the refresh
        /// flag.
        /// </summary>
        public static void ServerVC_UpdateMachineModelEngine(IPlayer fromPlayer, NetworkMessage_UpdateMachineModelEngine networkMessage)
        {
            EntityMachineBaseVC entityMachine = (EntityMachineBaseVC)fromPlayer.Entity.MountedOn;

            entityMachine.WatchedAttributes.SetInt("vc-machine-visual-model-engine", networkMessage.value);
            entityMachine.WatchedAttributes.SetBool("vc-machine-visual-render-refresh", true);
        }

        public static void ClientVC_UpdateMachineModelEngine(NetworkMessage_UpdateMachineModelEngine networkMessage)
        {
        }

        /// <summary>
        /// Module counterpart of the model update, with the same free store-and-refresh behaviour.
        /// </summary>
        public static void ServerVC_UpdateMachineModelModule(IPlayer fromPlayer, NetworkMessage_UpdateMachineModelModule networkMessage)
        {
            EntityMachineBaseVC entityMachine = (EntityMachineBaseVC)fromPlayer.Entity.MountedOn;

            entityMachine.WatchedAttributes.SetInt("vc-machine-visual-model-module", networkMessage.value);
            entityMachine.WatchedAttributes.SetBool("vc-machine-visual-render-refresh", true);
        }

        public static void ClientVC_UpdateMachineModelModule(NetworkMessage_UpdateMachineModelModule networkMessage)
        {
        }

        /// <summary>
        /// Base counterpart of the model update, with the same free store-and-refresh behaviour.
        /// </summary>
        public static void ServerVC_UpdateMachineModelBase(IPlayer fromPlayer, NetworkMessage_UpdateMachineModelBase networkMessage)
        {
            EntityMachineBaseVC entityMachine = (EntityMachineBaseVC)fromPlayer.Entity.MountedOn;

            entityMachine.WatchedAttributes.SetInt("vc-machine-visual-model-base", networkMessage.value);
            entityMachine.WatchedAttributes.SetBool("vc-machine-visual-render-refresh", true);
        }

        public static void ClientVC_UpdateMachineModelBase(NetworkMessage_UpdateMachineModelBase networkMessage)
        {
        }

        /// <summary>
        /// Frame texture change: value 0 restores the default for free, while any other value costs
        /// 20 energy and fails with a message when energy is short.
        /// </summary>
        public static void ServerVC_UpdateMachineTextureFrame(IPlayer fromPlayer, NetworkMessage_UpdateMachineTextureFrame networkMessage)
        {
            // These texture handlers cast the mount to EntityMachineFuelVC rather than
            // EntityMachineBaseVC, so the sender must be riding that more specific type.
            EntityMachineFuelVC entityMachine = (EntityMachineFuelVC)fromPlayer.Entity.MountedOn;

            // Zero is treated as the default texture and skips the energy check entirely.
            if (networkMessage.value == 0)
            {
                entityMachine.WatchedAttributes.SetInt("vc-machine-visual-texture-frame", 0);

                if (fromPlayer.Entity.World.Side == EnumAppSide.Server)
                {
                    IServerPlayer serverPlayer = fromPlayer.Entity.World.PlayerByUid(fromPlayer.PlayerUID) as IServerPlayer;
                    serverPlayer.SendMessage(GlobalConstants.GeneralChatGroup, Lang.Get("pelvirio:help-energyusedframedefault-success"), EnumChatType.Notification);
                }
            }
            else
            {
                // Example: with 25 energy the check passes, the texture is stored and energy drops
                // to 5; with 19 only the failure text is sent.
                if (entityMachine.GetEnergyActive() >= 20)
                {
                    // The texture is written before the energy is deducted; both happen only
                    // inside the passing branch.
                    entityMachine.WatchedAttributes.SetInt("vc-machine-visual-texture-frame", networkMessage.value);
                    entityMachine.WatchedAttributes.SetInt("vc-machine-fuel-energyactive", entityMachine.WatchedAttributes.GetInt("vc-machine-fuel-energyactive", 0) - 20);

                    if (fromPlayer.Entity.World.Side == EnumAppSide.Server)
                    {
                        IServerPlayer serverPlayer = fromPlayer.Entity.World.PlayerByUid(fromPlayer.PlayerUID) as IServerPlayer;
                        serverPlayer.SendMessage(GlobalConstants.GeneralChatGroup, Lang.Get("pelvirio:help-energyusedframe-success"), EnumChatType.Notification);
                    }
                }
                else
                {
                    // Insufficient energy: the stored texture is left unchanged and the shared
                    // insufficient-energy message is sent.
                    if (fromPlayer.Entity.World.Side == EnumAppSide.Server)
                    {
                        IServerPlayer serverPlayer = fromPlayer.Entity.World.PlayerByUid(fromPlayer.PlayerUID) as IServerPlayer;
                        serverPlayer.SendMessage(GlobalConstants.GeneralChatGroup, Lang.Get("pelvirio:help-insufficientenergy-failure"), EnumChatType.Notification);
                    }
                }
            }
        }

        /// <summary>
        /// Client counterpart of the frame texture change; it takes no action.
        /// </summary>
        public static void ClientVC_UpdateMachineTextureFrame(NetworkMessage_UpdateMachineTextureFrame networkMessage)
        {
        }

        /// <summary>
        /// Engine texture change, following the same free-default and 20-energy rules as the frame
        /// handler.
        /// </summary>
        public static void ServerVC_UpdateMachineTextureEngine(IPlayer fromPlayer, NetworkMessage_UpdateMachineTextureEngine networkMessage)
        {
            EntityMachineFuelVC entityMachine = (EntityMachineFuelVC)fromPlayer.Entity.MountedOn;

            // Value 0 resets the engine texture without checking energy.
            if (networkMessage.value == 0)
            {
                entityMachine.WatchedAttributes.SetInt("vc-machine-visual-texture-engine", 0);

                if (fromPlayer.Entity.World.Side == EnumAppSide.Server)
                {
                    IServerPlayer serverPlayer = fromPlayer.Entity.World.PlayerByUid(fromPlayer.PlayerUID) as IServerPlayer;
                    serverPlayer.SendMessage(GlobalConstants.GeneralChatGroup, Lang.Get("pelvirio:help-energyusedenginedefault-success"), EnumChatType.Notification);
                }
            }
            else
            {
                // A nonzero texture needs at least 20 energy, and exactly 20 leaves 0.
                if (entityMachine.GetEnergyActive() >= 20)
                {
                    entityMachine.WatchedAttributes.SetInt("vc-machine-visual-texture-engine", networkMessage.value);
                    entityMachine.WatchedAttributes.SetInt("vc-machine-fuel-energyactive", entityMachine.WatchedAttributes.GetInt("vc-machine-fuel-energyactive", 0) - 20);

                    if (fromPlayer.Entity.World.Side == EnumAppSide.Server)
                    {
                        IServerPlayer serverPlayer = fromPlayer.Entity.World.PlayerByUid(fromPlayer.PlayerUID) as IServerPlayer;
                        serverPlayer.SendMessage(GlobalConstants.GeneralChatGroup, Lang.Get("pelvirio:help-energyusedengine-success"), EnumChatType.Notification);
                    }
                }
                else
                {
                    if (fromPlayer.Entity.World.Side == EnumAppSide.Server)
                    {
                        IServerPlayer serverPlayer = fromPlayer.Entity.World.PlayerByUid(fromPlayer.PlayerUID) as IServerPlayer;
                        serverPlayer.SendMessage(GlobalConstants.GeneralChatGroup, Lang.Get("pelvirio:help-insufficientenergy-failure"), EnumChatType.Notification);
                    }
                }
            }
        }

        public static void ClientVC_UpdateMachineTextureEngine(NetworkMessage_UpdateMachineTextureEngine networkMessage)
        {
        }

        /// <summary>
        /// Module texture change, following the same free-default and 20-energy rules.
        /// </summary>
        public static void ServerVC_UpdateMachineTextureModule(IPlayer fromPlayer, NetworkMessage_UpdateMachineTextureModule networkMessage)
        {
            EntityMachineFuelVC entityMachine = (EntityMachineFuelVC)fromPlayer.Entity.MountedOn;

            if (networkMessage.value == 0)
            {
                entityMachine.WatchedAttributes.SetInt("vc-machine-visual-texture-module", 0);

                if (fromPlayer.Entity.World.Side == EnumAppSide.Server)
                {
                    IServerPlayer serverPlayer = fromPlayer.Entity.World.PlayerByUid(fromPlayer.PlayerUID) as IServerPlayer;
                    serverPlayer.SendMessage(GlobalConstants.GeneralChatGroup, Lang.Get("pelvirio:help-energyusedmoduledefault-success"), EnumChatType.Notification);
                }
            }
            else
            {
                // Same 20-energy threshold and deduction as the other texture handlers.
                if (entityMachine.GetEnergyActive() >= 20)
                {
                    entityMachine.WatchedAttributes.SetInt("vc-machine-visual-texture-module", networkMessage.value);
                    entityMachine.WatchedAttributes.SetInt("vc-machine-fuel-energyactive", entityMachine.WatchedAttributes.GetInt("vc-machine-fuel-energyactive", 0) - 20);

                    if (fromPlayer.Entity.World.Side == EnumAppSide.Server)
                    {
                        IServerPlayer serverPlayer = fromPlayer.Entity.World.PlayerByUid(fromPlayer.PlayerUID) as IServerPlayer;
                        serverPlayer.SendMessage(GlobalConstants.GeneralChatGroup, Lang.Get("pelvirio:help-energyusedmodule-success"), EnumChatType.Notification);
                    }
                }
                else
                {
                    if (fromPlayer.Entity.World.Side == EnumAppSide.Server)
                    {
                        IServerPlayer serverPlayer = fromPlayer.Entity.World.PlayerByUid(fromPlayer.PlayerUID) as IServerPlayer;
                        serverPlayer.SendMessage(GlobalConstants.GeneralChatGroup, Lang.Get("pelvirio:help-insufficientenergy-failure"), EnumChatType.Notification);
                    }
                }
            }
        }

        public static void ClientVC_UpdateMachineTextureModule(NetworkMessage_UpdateMachineTextureModule networkMessage)
        {
        }

        /// <summary>
        /// Base texture change, following the same free-default and 20-energy rules.
        /// </summary>
        public static void ServerVC_UpdateMachineTextureBase(IPlayer fromPlayer, NetworkMessage_UpdateMachineTextureBase networkMessage)
        {
            EntityMachineFuelVC entityMachine = (EntityMachineFuelVC)fromPlayer.Entity.MountedOn;

            if (networkMessage.value == 0)
            {
                entityMachine.WatchedAttributes.SetInt("vc-machine-visual-texture-base", 0);

                if (fromPlayer.Entity.World.Side == EnumAppSide.Server)
                {
                    IServerPlayer serverPlayer = fromPlayer.Entity.World.PlayerByUid(fromPlayer.PlayerUID) as IServerPlayer;
                    serverPlayer.SendMessage(GlobalConstants.GeneralChatGroup, Lang.Get("pelvirio:help-energyusedbasedefault-success"), EnumChatType.Notification);
                }
            }
            else
            {
                // Same 20-energy threshold and deduction, writing the base texture key.
                if (entityMachine.GetEnergyActive() >= 20)
                {
                    entityMachine.WatchedAttributes.SetInt("vc-machine-visual-texture-base", networkMessage.value);
                    entityMachine.WatchedAttributes.SetInt("vc-machine-fuel-energyactive", entityMachine.WatchedAttributes.GetInt("vc-machine-fuel-energyactive", 0) - 20);

                    if (fromPlayer.Entity.World.Side == EnumAppSide.Server)
                    {
                        IServerPlayer serverPlayer = fromPlayer.Entity.World.PlayerByUid(fromPlayer.PlayerUID) as IServerPlayer;
                        serverPlayer.SendMessage(GlobalConstants.GeneralChatGroup, Lang.Get("pelvirio:help-energyusedbase-success"), EnumChatType.Notification);
                    }
                }
                else
                {
                    if (fromPlayer.Entity.World.Side == EnumAppSide.Server)
                    {
                        IServerPlayer serverPlayer = fromPlayer.Entity.World.PlayerByUid(fromPlayer.PlayerUID) as IServerPlayer;
                        serverPlayer.SendMessage(GlobalConstants.GeneralChatGroup, Lang.Get("pelvirio:help-insufficientenergy-failure"), EnumChatType.Notification);
                    }
                }
            }
        }

        public static void ClientVC_UpdateMachineTextureBase(NetworkMessage_UpdateMachineTextureBase networkMessage)
        {
        }

        /// <summary>
        /// Renames the mounted machine for 10 energy, storing the name so that repair and admin-max
        /// can reapply it later.
        /// </summary>
        public static void ServerVC_UpdateMachineName(IPlayer fromPlayer, NetworkMessage_UpdateMachineName networkMessage)
        {
            EntityMachineFuelVC entityMachine = (EntityMachineFuelVC)fromPlayer.Entity.MountedOn;

            // Example: 15 energy passes and leaves 5; 9 energy fails and leaves both the name and
            // the energy unchanged.
            if (entityMachine.GetEnergyActive() >= 10)
            {
                // Applies the name first, then stores it under vc-machine-visual-stored-name, the
                // key read back by the repair and admin-max handlers.
                entityMachine.SetMachineName(networkMessage.name);
                entityMachine.WatchedAttributes.SetString("vc-machine-visual-stored-name", networkMessage.name);
                entityMachine.WatchedAttributes.SetInt("vc-machine-fuel-energyactive", entityMachine.WatchedAttributes.GetInt("vc-machine-fuel-energyactive", 0) - 10);

                if (fromPlayer.Entity.World.Side == EnumAppSide.Server)
                {
                    IServerPlayer serverPlayer = fromPlayer.Entity.World.PlayerByUid(fromPlayer.PlayerUID) as IServerPlayer;
                    serverPlayer.SendMessage(GlobalConstants.GeneralChatGroup, Lang.Get("pelvirio:help-energyusedname-success"), EnumChatType.Notification);
                }
            }
            else
            {
                // Failure uses a name-specific Lang key rather than the general
                // insufficient-energy key used by the texture handlers.
                if (fromPlayer.Entity.World.Side == EnumAppSide.Server)
                {
                    IServerPlayer serverPlayer = fromPlayer.Entity.World.PlayerByUid(fromPlayer.PlayerUID) as IServerPlayer;
                    serverPlayer.SendMessage(GlobalConstants.GeneralChatGroup, Lang.Get("pelvirio:help-insufficientenergyname-failure"), EnumChatType.Notification);
                }
            }

        }

        /// <summary>
        /// Client counterpart of the rename message; it takes no action.
        /// </summary>
        public static void ClientVC_UpdateMachineName(NetworkMessage_UpdateMachineName networkMessage)
        {
        }
    }
}
