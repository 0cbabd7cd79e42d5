/*
 * Turns a held airship item into a thrown airship entity. Holding right-click raises the item into
 * an aim pose, and a release on the server after at least 0.35 seconds copies the machine settings
 * stored on the stack into the new entity's watched attributes, then spawns it. The three
 * held-interaction overrides share two entity attributes, "aiming" and "aimingCancel": Start
 * resets them, Cancel sets them, and Step and Stop read them to abort. Stop first loads each stack
 * attribute into an instance field, with a default when the key is missing, and then writes the
 * fields out under matching keys. The tooltip and interaction-help overrides read the same stack
 * attributes for display.
 */
using System.Linq;
using System.Text;
using Vintagestory.API.Common;
using Vintagestory.API.Client;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Server;
using Vintagestory.API.MathTools;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Util;

namespace pelvirio.src.common.item
{
    /// <summary>
    /// The instance fields below are scratch storage that OnHeldInteractStop fills and then writes
    /// out within one call, so the values from one throw stay on this object until the next throw
    /// overwrites them.
    /// </summary>
    public class ItemAirshipVC : Item
    {
        //Stored Machine OwnerName
        string owner;

        //Machine Variants
        int itemspawnvariant;
        /// <summary>
        /// After OnHeldInteractStop runs, this always equals itemspawnvariant.
        /// </summary>
        int machinevariant;

        //ItemAirshipStoredPropertiesVC
        bool isBroken;
        bool autorunOn;

        //ModuleTierVC
        int tierFrame;
        int tierEngine;
        int tierModule;

        //ModuleFuelVC
        int burntimeActive;
        /// <summary>
        /// Missing totals default by frame tier in OnHeldInteractStop. Missing active values
        /// default to 0, except durability, which starts at 100.
        /// </summary>
        int burntimeTotal;
        int energyActive;
        int energyTotal;
        int durabilityActive;
        int durabilityTotal;

        //ItemAirshipStoredNameVC
        string storedName;

        //ItemAirshipStoredVisualVC
        int modelFrame;
        /// <summary>
        /// Visual model and texture indices default to 0 when the stack lacks them.
        /// </summary>
        int modelEngine;
        int modelModule;
        int modelBase;
        int textureFrame;
        int textureEngine;
        int textureModule;
        int textureBase;

        //ModuleAltitudeMachineVC
        int maxAltitude;

        //ModuleFlyingMachineVC
        ItemStack slot0;
        /// <summary>
        /// The stored fuel stack and its display name both stay null when absent, and null is then
        /// written to the entity unchanged.
        /// </summary>
        string slot0name;

        /// <summary>
        /// Sneaking returns before anything is set and leaves handling untouched, so no aim starts.
        /// Otherwise the aim flags are reset here, which clears any cancel recorded by a previous
        /// attempt.
        /// </summary>
        public override void OnHeldInteractStart(ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling)
        {
            if (byEntity.Controls.Sneak) return;

            //Attributes to send to ItemStack and Animate
            byEntity.Attributes.SetInt("aiming", 1);
            byEntity.Attributes.SetInt("aimingCancel", 0);

            byEntity.StartAnimation("aim");

            // Stops the engine's default use of the item from running alongside this aim.
            handling = EnumHandHandling.PreventDefaultAction;
        }
        /// <summary>
        /// Returning false ends the interaction as soon as Cancel has recorded a cancel. Otherwise
        /// the method keeps it alive and, on the client only, builds the raise transform.
        /// </summary>
        public override bool OnHeldInteractStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel)
        {
            if (byEntity.Attributes.GetInt("aimingCancel") == 1) return false;

            if (byEntity.World is IClientWorldAccessor)
            {
                ModelTransform tf = new ModelTransform();
                tf.EnsureDefaultValues();

                // Worked example: at 0.25 s, dist = 0.75, so the item moves by (0.1875, 0.375, 0)
                // and rotates 60 degrees about Z. dist caps at 1.5 after 0.5 s, and the rotation
                // caps at 90 degrees after 0.375 s.
                float dist = GameMath.Clamp((secondsUsed) * 3, 0, 1.5f);

                tf.Translation.Set(dist / 4f, dist / 2f, 0);
                tf.Rotation.Set(0, 0, GameMath.Min(90, (secondsUsed) * 360 / 1.5f));

                // Applied to the held item before it is rendered, so the raise follows
                // secondsUsed.
                byEntity.Controls.UsingHeldItemTransformBefore = tf;
            }

            return true;
        }

        /// <summary>
        /// Always clears the aim pose and accepts the cancel by returning true. Only a reason other
        /// than ReleasedMouse marks aimingCancel, so a normal release still reaches Stop with the
        /// flag at 0 and can throw.
        /// </summary>
        public override bool OnHeldInteractCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason)
        {
            byEntity.Attributes.SetInt("aiming", 0);
            byEntity.StopAnimation("aim");

            if (cancelReason != EnumItemUseCancelReason.ReleasedMouse)
            {
                byEntity.Attributes.SetInt("aimingCancel", 1);
            }

            return true;
        }
        /// <summary>
        /// All the work happens on the server, and the client falls straight through. Removing the
        /// item from the slot and spawning the entity are therefore server-side only.
        /// </summary>
        public override void OnHeldInteractStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel)
        {
            if (byEntity.World.Api.Side == EnumAppSide.Server)
            {
                // A recorded cancel aborts here without touching the aim state, which Cancel has
                // already cleared.
                if (byEntity.Attributes.GetInt("aimingCancel") == 1) return;

                byEntity.Attributes.SetInt("aiming", 0);
                byEntity.StopAnimation("aim");

                //Failsafe
                if (secondsUsed < 0.35f) return;

                // A release shorter than 0.35 s returned just above, leaving the item in the slot.
                // From here on, each stored property is read with an explicit fallback, because a
                // stack that was never configured carries none of these keys.
                if (slot.Itemstack.Attributes.HasAttribute("vc-machine-visual-stored-name"))
                {
                    storedName = slot.Itemstack.Attributes.GetString("vc-machine-visual-stored-name");
                }
                else
                {
                    storedName = "Airship";
                }

                if (slot.Itemstack.Attributes.HasAttribute("vc-machine-status-broken"))
                {
                    isBroken = slot.Itemstack.Attributes.GetBool("vc-machine-status-broken");
                }
                else
                {
                    isBroken = false;
                }

                if (slot.Itemstack.Attributes.HasAttribute("vc-machine-status-autorun"))
                {
                    autorunOn = slot.Itemstack.Attributes.GetBool("vc-machine-status-autorun");
                }
                else
                {
                    autorunOn = false;
                }

                if (slot.Itemstack.Attributes.HasAttribute("vc-machine-tier-frame"))
                {
                    tierFrame = slot.Itemstack.Attributes.GetInt("vc-machine-tier-frame");
                }
                else
                {
                    tierFrame = 0;
                }

                if (slot.Itemstack.Attributes.HasAttribute("vc-machine-tier-engine"))
                {
                    tierEngine = slot.Itemstack.Attributes.GetInt("vc-machine-tier-engine");
                }
                else
                {
                    tierEngine = 0;
                }

                if (slot.Itemstack.Attributes.HasAttribute("vc-machine-tier-module"))
                {
                    tierModule = slot.Itemstack.Attributes.GetInt("vc-machine-tier-module");
                }
                else
                {
                    tierModule = 0;
                }

                if (slot.Itemstack.Attributes.HasAttribute("vc-machine-fuel-burntimeactive"))
                {
                    burntimeActive = slot.Itemstack.Attributes.GetInt("vc-machine-fuel-burntimeactive");
                }
                else
                {
                    burntimeActive = 0;
                }

                if (slot.Itemstack.Attributes.HasAttribute("vc-machine-fuel-burntimetotal"))
                {
                    burntimeTotal = slot.Itemstack.Attributes.GetInt("vc-machine-fuel-burntimetotal");
                }
                else
                {
                    // The total burn time defaults to 100 when not stored.
                    burntimeTotal = 100;
                }

                if (slot.Itemstack.Attributes.HasAttribute("vc-machine-fuel-energyactive"))
                {
                    energyActive = slot.Itemstack.Attributes.GetInt("vc-machine-fuel-energyactive");
                }
                else
                {
                    energyActive = 0;
                }

                if (slot.Itemstack.Attributes.HasAttribute("vc-machine-fuel-energytotal"))
                {
                    energyTotal = slot.Itemstack.Attributes.GetInt("vc-machine-fuel-energytotal");
                }
                else
                {
                    // Without a stored energy total, capacity follows the frame tier: 1 gives 100,
                    // 2 gives 150, 3 gives 200, and any other tier or no tier gives 50. The tier
                    // is read from the stack again, which gives the same value as tierFrame above.
                    if (slot.Itemstack.Attributes.HasAttribute("vc-machine-tier-frame"))
                    {
                        if (slot.Itemstack.Attributes.GetInt("vc-machine-tier-frame") == 1)
                        {
                            energyTotal = 100;
                        }
                        else if (slot.Itemstack.Attributes.GetInt("vc-machine-tier-frame") == 2)
                        {
                            energyTotal = 150;
                        }
                        else if (slot.Itemstack.Attributes.GetInt("vc-machine-tier-frame") == 3)
                        {
                            energyTotal = 200;
                        }
                        else
                        {
                            energyTotal = 50;
                        }
                    }
                    else
                    {
                        energyTotal = 50;
                    }
                }

                if (slot.Itemstack.Attributes.HasAttribute("vc-machine-fuel-durabilityactive"))
                {
                    durabilityActive = slot.Itemstack.Attributes.GetInt("vc-machine-fuel-durabilityactive");
                }
                else
                {
                    durabilityActive = 100;
                }

                if (slot.Itemstack.Attributes.HasAttribute("vc-machine-fuel-durabilitytotal"))
                {
                    durabilityTotal = slot.Itemstack.Attributes.GetInt("vc-machine-fuel-durabilitytotal");
                }
                else
                {
                    // Without a stored durability total, the frame tier picks it: 1 gives 133, 2
                    // gives 266, 3 gives 200, and any other tier or no tier gives 100.
                    if (slot.Itemstack.Attributes.HasAttribute("vc-machine-tier-frame"))
                    {
                        if (slot.Itemstack.Attributes.GetInt("vc-machine-tier-frame") == 1)
                        {
                            durabilityTotal = 133;
                        }
                        else if (slot.Itemstack.Attributes.GetInt("vc-machine-tier-frame") == 2)
                        {
                            durabilityTotal = 266;
                        }
                        else if (slot.Itemstack.Attributes.GetInt("vc-machine-tier-frame") == 3)
                        {
                            durabilityTotal = 200;
                        }
                        else
                        {
                            durabilityTotal = 100;
                        }
                    }
                    else
                    {
                        durabilityTotal = 100;
                    }
                }

                //General Settings
                if (byEntity.World.Side == EnumAppSide.Server)
                {
                    // This inner check repeats the outer server check, so here the API is the
                    // server one and the cast yields an ICoreServerAPI.
                    ICoreServerAPI sapi = byEntity.World.Api as ICoreServerAPI;

                    // MapSizeY is the world height. Ceilings that use MapSizeY - 1 therefore allow
                    // the topmost block row.
                    int maxAltitude_defaultOW = sapi.WorldManager.MapSizeY;

                    //Handle Max Altitude
                    if (sapi.WorldManager.SaveGame.PlayStyle == "creativebuilding")
                    {
                        // Creative-building saves ignore the module tier and always get the top
                        // row as their ceiling.
                        maxAltitude = maxAltitude_defaultOW - 1;
                    }
                    else
                    {
                        // The survival ceiling depends on the module tier and is measured from sea
                        // level. With SeaLevel 110, tier 1 gives 110 + 33 = 143, tier 2 gives 110
                        // + 44 = 154, and tier 3 gives MapSizeY - 1. Any other tier, or no tier,
                        // gives 130. The int cast truncates the fraction before it is added.
                        if (slot.Itemstack.Attributes.HasAttribute("vc-machine-tier-module"))
                        {
                            if (slot.Itemstack.Attributes.GetInt("vc-machine-tier-module") == 1)
                            {
                                maxAltitude = byEntity.World.SeaLevel + (int)(byEntity.World.SeaLevel * 0.30);
                            }
                            else if (slot.Itemstack.Attributes.GetInt("vc-machine-tier-module") == 2)
                            {
                                maxAltitude = byEntity.World.SeaLevel + (int)(byEntity.World.SeaLevel * 0.40);
                            }
                            else if (slot.Itemstack.Attributes.GetInt("vc-machine-tier-module") == 3)
                            {
                                maxAltitude = maxAltitude_defaultOW - 1;
                            }
                            else
                            {
                                maxAltitude = byEntity.World.SeaLevel + 20;
                            }
                        }
                        else
                        {
                            maxAltitude = byEntity.World.SeaLevel + 20;
                        }
                    }
                }

                //Handle Slot0
                if (slot.Itemstack.Attributes.HasAttribute("vc-invslot0"))
                {
                    slot0 = slot.Itemstack.Attributes.GetItemstack("vc-invslot0");
                }
                else
                {
                    slot0 = null;
                }

                if (slot.Itemstack.Attributes.HasAttribute("vc-nameslot0"))
                {
                    slot0name = slot.Itemstack.Attributes.GetString("vc-nameslot0");
                }
                else
                {
                    slot0name = null;
                }

                if (slot.Itemstack.Attributes.HasAttribute("vc-machine-visual-model-frame"))
                {
                    modelFrame = slot.Itemstack.Attributes.GetInt("vc-machine-visual-model-frame");
                }
                else
                {
                   modelFrame = 0;
                }

                if (slot.Itemstack.Attributes.HasAttribute("vc-machine-visual-model-engine"))
                {
                    modelEngine = slot.Itemstack.Attributes.GetInt("vc-machine-visual-model-engine");
                }
                else
                {
                   modelEngine = 0;
                }

                if (slot.Itemstack.Attributes.HasAttribute("vc-machine-visual-model-module"))
                {
                    modelModule = slot.Itemstack.Attributes.GetInt("vc-machine-visual-model-module");
                }
                else
                {
                    modelModule = 0;
                }

                if (slot.Itemstack.Attributes.HasAttribute("vc-machine-visual-model-base"))
                {
                    modelBase = slot.Itemstack.Attributes.GetInt("vc-machine-visual-model-base");
                }
                else
                {
                   modelBase = 0;
                }

                if (slot.Itemstack.Attributes.HasAttribute("vc-machine-visual-texture-frame"))
                {
                    textureFrame = slot.Itemstack.Attributes.GetInt("vc-machine-visual-texture-frame");
                }
                else
                {
                   textureFrame = 0;
                }

                if (slot.Itemstack.Attributes.HasAttribute("vc-machine-visual-texture-engine"))
                {
                    textureEngine = slot.Itemstack.Attributes.GetInt("vc-machine-visual-texture-engine");
                }
                else
                {
                   textureEngine = 0;
                }

                if (slot.Itemstack.Attributes.HasAttribute("vc-machine-visual-texture-module"))
                {
                    textureModule = slot.Itemstack.Attributes.GetInt("vc-machine-visual-texture-module");
                }
                else
                {
                   textureModule = 0;
                }

                if (slot.Itemstack.Attributes.HasAttribute("vc-machine-visual-texture-base"))
                {
                    textureBase = slot.Itemstack.Attributes.GetInt("vc-machine-visual-texture-base");
                }
                else
                {
                   textureBase = 0;
                }

                //Machine Variants
                JsonObject variant = slot.Itemstack.Collectible.Attributes;

                // The variant comes from the item type's JSON attributes, not from the stack, so
                // every stack of one item type spawns the same variant. It is 1 when the
                // attributes or the key are missing, and AsInt(0) falls back to 0 for a value that
                // is not a number.
                if (variant != null)
                {
                    if (variant["itemspawnvariant"].Exists)
                    {
                        itemspawnvariant = variant["itemspawnvariant"].AsInt(0);
                    }
                    else
                    {
                       //Default
                       itemspawnvariant = 1;
                    }

                    machinevariant = itemspawnvariant;
                }
                else
                {
                   itemspawnvariant = 1;
                   machinevariant = 1;
                }

                //Get OwnerName
                EntityPlayer byEntityPlayer = byEntity as EntityPlayer;

                // Only a player thrower sets owner. For any other thrower, the field keeps
                // whatever value it already holds on this object.
                if (byEntity is EntityPlayer)
                {
                    owner = byEntityPlayer.PlayerUID;
                }

                //Settings
                var stack = slot.TakeOut(1);
                // One item leaves the slot before the entity is created, and MarkDirty flags the
                // reduced slot for syncing.
                slot.MarkDirty();

                IPlayer byPlayer = null;
                // byPlayer stays null for non-player throwers and is passed to PlaySoundAt as is.
                if (byEntity is EntityPlayer) byPlayer = byEntity.World.PlayerByUid(((EntityPlayer)byEntity).PlayerUID);

                // The throw sound plays at the thrower without a random pitch, with a range of 8.
                byEntity.World.PlaySoundAt(new AssetLocation("sounds/player/throw"), byEntity, byPlayer, false, 8);

                //Spawn Entity
                EntityProperties type = byEntity.World.GetEntityType(new AssetLocation("pelvirio:entitythrownflyingairship"));

                // The entity type must create an EntityThrownMachineFlyingVC, because the next
                // line casts to it to record the thrower.
                Entity entity = byEntity.World.ClassRegistry.CreateEntity(type);

                ((EntityThrownMachineFlyingVC)entity).FiredBy = byEntity;

                // Aim spread: acc is 1 minus the thrower's aimingAccuracy and scales the random
                // pitch and yaw offsets, together with a factor of 0.75. With an accuracy of 0.6
                // and a random pitch of 0.2, dev = 0.2 × 0.4 × 0.75 = 0.06, which is added to the
                // pitch.
                float acc = 1 - byEntity.Attributes.GetFloat("aimingAccuracy", 0);
                double dev = byEntity.WatchedAttributes.GetDouble("aimingRandPitch", 1) * acc * 0.75;
                double dev2 = byEntity.WatchedAttributes.GetDouble("aimingRandYaw", 1) * acc * 0.75;

                Vec3d pos = byEntity.ServerPos.XYZ.Add(0, byEntity.LocalEyePos.Y, 0);
                Vec3d aheadPos = pos.AheadCopy(1, byEntity.ServerPos.Pitch + dev, byEntity.ServerPos.Yaw + dev2);
                // aheadPos lies one block along the deviated look direction from eye height, so
                // the launch motion is a vector of length 0.5 in that direction.
                Vec3d velocity = (aheadPos - pos) * 0.5;

                entity.ServerPos.Yaw = byEntity.ServerPos.Yaw;
                // The entity starts 0.21 blocks behind the thrower at eye height. Only the yaw is
                // copied from the thrower, not the pitch.
                entity.ServerPos.SetPos(byEntity.ServerPos.BehindCopy(0.21).XYZ.Add(0, byEntity.LocalEyePos.Y, 0));
                entity.ServerPos.Motion.Set(velocity);

                // Pos is copied from ServerPos so both positions agree when the entity spawns.
                entity.Pos.SetFrom(entity.ServerPos);
                entity.World = byEntity.World;

                //Store Data
                entity.WatchedAttributes.SetString("vc-machine-status-owner", owner);
                entity.WatchedAttributes.SetString("vc-machine-visual-stored-name", storedName);
                entity.WatchedAttributes.SetBool("vc-machine-status-broken", isBroken);
                entity.WatchedAttributes.SetBool("vc-machine-status-autorun", autorunOn);
                entity.WatchedAttributes.SetInt("vc-machine-tier-frame", tierFrame);
                entity.WatchedAttributes.SetInt("vc-machine-tier-engine", tierEngine);
                entity.WatchedAttributes.SetInt("vc-machine-tier-module", tierModule);
                entity.WatchedAttributes.SetInt("vc-machine-fuel-burntimeactive", burntimeActive);
                entity.WatchedAttributes.SetInt("vc-machine-fuel-burntimetotal", burntimeTotal);
                entity.WatchedAttributes.SetInt("vc-machine-fuel-energyactive", energyActive);
                entity.WatchedAttributes.SetInt("vc-machine-fuel-energytotal", energyTotal);
                entity.WatchedAttributes.SetInt("vc-machine-fuel-durabilityactive", durabilityActive);
                entity.WatchedAttributes.SetInt("vc-machine-fuel-durabilitytotal", durabilityTotal);
                entity.WatchedAttributes.SetInt("vc-machine-visual-model-frame", modelFrame);
                entity.WatchedAttributes.SetInt("vc-machine-visual-model-engine", modelEngine);
                entity.WatchedAttributes.SetInt("vc-machine-visual-model-module", modelModule);
                entity.WatchedAttributes.SetInt("vc-machine-visual-model-base", modelBase);
                entity.WatchedAttributes.SetInt("vc-machine-visual-texture-frame", textureFrame);
                entity.WatchedAttributes.SetInt("vc-machine-visual-texture-engine", textureEngine);
                entity.WatchedAttributes.SetInt("vc-machine-visual-texture-module", textureModule);
                entity.WatchedAttributes.SetInt("vc-machine-visual-texture-base", textureBase);
                entity.WatchedAttributes.SetInt("vc-machine-module-maxaltitude", maxAltitude);
                entity.WatchedAttributes.SetItemstack("vc-invslot0", slot0);
                entity.WatchedAttributes.SetString("vc-nameslot0", slot0name);
                entity.WatchedAttributes.SetInt("vc-machine-itemspawn-variant", itemspawnvariant);
                entity.WatchedAttributes.SetInt("vc-machine-machine-variant", machinevariant);

                //throw the entity!
                byEntity.World.SpawnEntity(entity);

                // The throw animation starts only after the entity has been spawned.
                byEntity.StartAnimation("throw");
            }
        }

        /// <summary>
        /// Adds a fixed help line, the machine name, the three tiers and, when present, a fuel line
        /// beneath the base item info.
        /// </summary>
        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);

            dsc.AppendLine(Lang.Get("pelvirio:help-itemairship-1"));
            dsc.AppendLine(Lang.Get(" "));

            // A missing tier reads as 0 from GetInt, so an unset tier shows as Basic, the same as
            // tier 0. Any other tier shows its number, for example "Frame Tier: 2".
            string frame = "";
            string engine = "";
            string module = "";

            //Frame
            if (inSlot.Itemstack.Attributes.GetInt("vc-machine-tier-frame") == 0)
            {
                frame = Lang.Get("Frame Tier: Basic");
            }
            else
            {
                frame = Lang.Get("Frame Tier: ") + inSlot.Itemstack.Attributes.GetInt("vc-machine-tier-frame");
            }

            //Engine
            if (inSlot.Itemstack.Attributes.GetInt("vc-machine-tier-engine") == 0)
            {
                engine = Lang.Get("Engine Tier: Basic");
            }
            else
            {
                engine = Lang.Get("Engine Tier: ") + inSlot.Itemstack.Attributes.GetInt("vc-machine-tier-engine");
            }

            //Module
            if (inSlot.Itemstack.Attributes.GetInt("vc-machine-tier-module") == 0)
            {
                module = Lang.Get("Module Tier: Basic");
            }
            else
            {
                module = Lang.Get("Module Tier: ") + inSlot.Itemstack.Attributes.GetInt("vc-machine-tier-module");
            }

            //Machine Name
            if (inSlot.Itemstack.Attributes.HasAttribute("vc-machine-visual-stored-name"))
            {
                // A missing name shows as Airship, the same default OnHeldInteractStop gives the
                // entity.
                dsc.AppendLine(Lang.Get("Machine Name: " + inSlot.Itemstack.Attributes.GetString("vc-machine-visual-stored-name")));
            }
            else
            {
                dsc.AppendLine(Lang.Get("Machine Name: Airship"));
            }

            dsc.AppendLine(Lang.Get(" "));

            dsc.AppendLine(Lang.Get(frame));
            dsc.AppendLine(Lang.Get(engine));
            dsc.AppendLine(Lang.Get(module));

            //Slot0
            if (inSlot.Itemstack.Attributes.GetItemstack("vc-invslot0") != null && inSlot.Itemstack.Attributes.GetString("vc-nameslot0") != null)
            {
                // The fuel line appears only when both the stored fuel stack and its name are
                // present. Its text then comes from the vc-gooditemname and vc-gooditemsize
                // attributes.
                dsc.AppendLine(Lang.Get(" "));
                dsc.AppendLine(Lang.Get("* ") + Lang.Get("Fuel Slot : ") + inSlot.Itemstack.Attributes.GetString("vc-gooditemname") + " x " + inSlot.Itemstack.Attributes.GetInt("vc-gooditemsize"));
            }
        }

        /// <summary>
        /// Static, so every instance shares it: one light grey, mostly transparent cube particle
        /// with zero position and velocity ranges.
        /// </summary>
        public static SimpleParticleProperties myParticles = new SimpleParticleProperties(
            1, 1,
            ColorUtil.ColorFromRgba(220, 220, 220, 50),
            new Vec3d(),
            new Vec3d(),
            new Vec3f(),
            new Vec3f(),
            1f,
            1f,
            1f,
            1f,
            EnumParticleModel.Cube
        );

        /// <summary>
        /// Puts the right-click hint ahead of whatever hints the base item supplies.
        /// </summary>
        public override WorldInteraction[] GetHeldInteractionHelp(ItemSlot inSlot)
        {
            return new WorldInteraction[]
            {
                new WorldInteraction()
                {
                    ActionLangCode = "pelvirio:helditem-itemairship-1",
                    MouseButton = EnumMouseButton.Right,
                }

            }.Append(base.GetHeldInteractionHelp(inSlot));
        }
    }
}
