/*
 * Lets a player hold right click to aim and then throw a preconfigured airship, spawning it as an
 * entity; it also supplies the held-item tooltip and the right-click hint. The four interact
 * overrides share the aim state through the entity's "aiming" and "aimingCancel" attributes: Start
 * sets them, Step animates the held item on the client, Cancel flags an aborted aim, and Stop runs
 * the throw on the server. The throw reads every "vc-machine-*" and slot attribute from the held
 * stack into the instance fields, falling back to defaults, takes one item out of the slot and
 * writes those values onto the spawned entity's WatchedAttributes. The JSON attribute
 * "itemspawnvariant" decides whether the entity gets tier 3 in all three tier keys or the stack's
 * own tiers.
 */
using pelvirio.src.system;
using System.Linq;
using System.Text;
using Vintagestory.API;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Server;
using Vintagestory.GameContent;
using Vintagestory.API.MathTools;
using Vintagestory.API.Util;
namespace pelvirio.src.common.item
{
    /// <summary>
    /// Throwable item that turns into a flying machine entity; the instance fields below are only
    /// filled and read inside OnHeldInteractStop.
    /// </summary>
    public class ItemAirshipAdminVC : Item
    {
        // Properties
        private bool isBroken;
        /// <summary>
        /// The fields from here to machinevariant are staging values: each throw refills them from
        /// the held stack's attributes, or from a default, and then copies them to the new entity.
        /// No other method shown here reads them.
        /// </summary>
        private bool autorunOn;
        /// <summary>
        /// Tier fields default to 0 when the stack has no key. The frame tier also picks the
        /// default energy and durability totals, and the module tier picks the maximum altitude.
        /// </summary>
        private int tierFrame;
        private int tierEngine;
        private int tierModule;
        /// <summary>
        /// Fuel fields: "active" is the current amount and "total" the capacity. When no keys are
        /// present, the defaults give 0 of 100 burn time, 0 energy, and 100 durability.
        /// </summary>
        private int burntimeActive;
        private int burntimeTotal;
        private int energyActive;
        private int energyTotal;
        private int durabilityActive;
        private int durabilityTotal;
        private string storedName;
        private int modelFrame;
        private int modelEngine;
        private int modelModule;
        private int modelBase;
        private int textureFrame;
        private int textureEngine;
        private int textureModule;
        private int textureBase;
        /// <summary>
        /// Only set inside the server-side branch of OnHeldInteractStop, from the play style and
        /// the module tier, before it is written to "vc-machine-module-maxaltitude".
        /// </summary>
        private int maxAltitude;
        /// <summary>
        /// The item stored in slot 0 of the machine and its name, both carried over to the entity
        /// unchanged. Either one stays null when the stack lacks the key.
        /// </summary>
        private ItemStack slot0;
        private string slot0name;
        private string owner;
        /// <summary>
        /// Read from the item type's JSON attributes rather than from the stack. A value of 0 makes
        /// the spawned entity report tier 3 for frame, engine and module.
        /// </summary>
        private int itemspawnvariant;
        private int machinevariant;

        // On Interact Start (Right Click)
        public override void OnHeldInteractStart(ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling)
        {
            // Sneaking skips the aim entirely and leaves handling untouched, so no throw can start
            // while crouched.
            if (byEntity.Controls.Sneak) return;
            // Starting a new aim clears any earlier cancel flag, so one aborted throw does not
            // block the next one.
            byEntity.Attributes.SetInt("aiming", 1);
            byEntity.Attributes.SetInt("aimingCancel", 0);
            byEntity.StartAnimation("aim");
            // PreventDefault keeps the held interaction running, which makes the engine call Step
            // and later Stop or Cancel.
            handling = EnumHandHandling.PreventDefault;
        }

        // On Interact Step
        public override bool OnHeldInteractStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel)
        {
            // Once Cancel has set the flag, returning false ends the held interaction on the next
            // step.
            if (byEntity.Attributes.GetInt("aimingCancel", 0) == 1) return false;
            {
                // The held-item transform only matters for rendering, so the server skips it and
                // just keeps the interaction alive.
                if (byEntity.World is IClientWorldAccessor)
                {
                    ModelTransform tf = new ModelTransform();
                    tf.EnsureDefaultValues();
                    // Worked example for secondsUsed 0.2: t = 0.6, the translation is (0.15, 0.3,
                    // 0) and the roll is min(90, 48) = 48 degrees. The translation stops growing
                    // at 0.5 s (t = 1.5), and the roll reaches its 90-degree cap at 0.375 s.
                    float t = GameMath.Clamp(secondsUsed * 3, 0f, 1.5f);
                    tf.Translation.Set(t / 4, t / 2, 0f);
                    tf.Rotation.Set(0, 0, GameMath.Min(90f, secondsUsed * 360 / 1.5f));
                    byEntity.Controls.UsingHeldItemTransformBefore = tf;
                }
                return true;
            }
        }

        // On Interact Cancel (Let Go Of Right Click Before Threshold)
        public override bool OnHeldInteractCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason)
        {
            // Runs on every cancel to drop the aiming state and the animation.
            byEntity.Attributes.SetInt("aiming", 0);
            byEntity.StopAnimation("aim");
            // Only a plain mouse release counts as a normal end. Any other reason sets
            // aimingCancel, so Step returns false and Stop returns early.
            if (cancelReason != EnumItemUseCancelReason.ReleasedMouse)
        {
            byEntity.Attributes.SetInt("aimingCancel", 1);
        }
        // Returning true allows the cancel to go through.
        return true;
        }

        // On Interact Stop (Let Go Of Right Click After Threshold)
        public override void OnHeldInteractStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel)
        {
            // The whole throw runs only on the server; on the client, releasing the mouse does
            // nothing here.
            if (byEntity.World.Api.Side == EnumAppSide.Server)
            {
                // A cancelled aim returns here before the aiming attribute or the animation is
                // reset.
                if (byEntity.Attributes.GetInt("aimingCancel", 0) == 1) return;
                byEntity.Attributes.SetInt("aiming", 0);
                byEntity.StopAnimation("aim");
                // If the button is held for less than 0.35 s, the aim is reset but nothing is
                // thrown and the item stays in the slot.
                if (secondsUsed < 0.35f) return;
                //Stored name and state
                if (slot.Itemstack.Attributes.HasAttribute("vc-machine-visual-stored-name"))
                {
                    this.storedName = slot.Itemstack.Attributes.GetString("vc-machine-visual-stored-name");
                }
                else
                {
                    this.storedName = "Airship";
                }
                if (slot.Itemstack.Attributes.HasAttribute("vc-machine-status-broken"))
                {
                    this.isBroken = slot.Itemstack.Attributes.GetBool("vc-machine-status-broken", false);
                }
                else
                {
                    this.isBroken = false;
                }
                if (slot.Itemstack.Attributes.HasAttribute("vc-machine-status-autorun"))
                {
                    this.autorunOn = slot.Itemstack.Attributes.GetBool("vc-machine-status-autorun", false);
                }
                else
                {
                    this.autorunOn = false;
                }
                // Tiers
                if (slot.Itemstack.Attributes.HasAttribute("vc-machine-tier-frame"))
                {
                    this.tierFrame = slot.Itemstack.Attributes.GetInt("vc-machine-tier-frame", 0);
                }
                else
                {
                    this.tierFrame = 0;
                }
                if (slot.Itemstack.Attributes.HasAttribute("vc-machine-tier-engine"))
                {
                    this.tierEngine = slot.Itemstack.Attributes.GetInt("vc-machine-tier-engine", 0);
                }
                else
                {
                    this.tierEngine = 0;
                }
                if (slot.Itemstack.Attributes.HasAttribute("vc-machine-tier-module"))
                {
                    this.tierModule = slot.Itemstack.Attributes.GetInt("vc-machine-tier-module", 0);
                }
                else
                {
                    this.tierModule = 0;
                }
                //Fuel
                if (slot.Itemstack.Attributes.HasAttribute("vc-machine-fuel-burntimeactive"))
                {
                    this.burntimeActive = slot.Itemstack.Attributes.GetInt("vc-machine-fuel-burntimeactive", 0);
                }
                else
                {
                    this.burntimeActive = 0;
                }
                if (slot.Itemstack.Attributes.HasAttribute("vc-machine-fuel-burntimetotal"))
                {
                    this.burntimeTotal = slot.Itemstack.Attributes.GetInt("vc-machine-fuel-burntimetotal", 0);
                }
                else
                {
                    this.burntimeTotal = 100;
                }
                if (slot.Itemstack.Attributes.HasAttribute("vc-machine-fuel-energyactive"))
                {
                    this.energyActive = slot.Itemstack.Attributes.GetInt("vc-machine-fuel-energyactive", 0);
                }
                else
                {
                    this.energyActive = 0;
                }
                // When the stack has no energy capacity, it comes from the frame tier: 1 gives
                // 100, 2 gives 150, 3 gives 200, and any other value or a missing tier gives 50.
                // For example, a stack with frame tier 2 and no "vc-machine-fuel-energytotal" gets
                // 150.
                if (slot.Itemstack.Attributes.HasAttribute("vc-machine-fuel-energytotal"))
                {
                    this.energyTotal = slot.Itemstack.Attributes.GetInt("vc-machine-fuel-energytotal", 0);
                }
                else
                {
                    if (slot.Itemstack.Attributes.HasAttribute("vc-machine-tier-frame"))
                    {
                        if (slot.Itemstack.Attributes.GetInt("vc-machine-tier-frame", 0) == 1) // Light Frame
                        {
                            this.energyTotal = 100;
                        }
                        else if (slot.Itemstack.Attributes.GetInt("vc-machine-tier-frame", 0) == 2) // Medium Frame
                        {
                            this.energyTotal = 150;
                        }
                        else if (slot.Itemstack.Attributes.GetInt("vc-machine-tier-frame", 0) == 3) // Heavy Frame
                        {
                            this.energyTotal = 200;
                        }
                        else // Wood For Some Reason
                        {
                            this.energyTotal = 50;
                        }
                    }
                    else // Wood Frame
                    {
                        this.energyTotal = 50;
                    }
                }
                // Durability starts at 100 when the stack has no value for it.
                if (slot.Itemstack.Attributes.HasAttribute("vc-machine-fuel-durabilityactive"))
                {
                    this.durabilityActive = slot.Itemstack.Attributes.GetInt("vc-machine-fuel-durabilityactive", 0);
                }
                else
                {
                    this.durabilityActive = 100;
                }
                // When the stack has no durability capacity, it comes from the frame tier: 1 gives
                // 133, 2 gives 266, 3 gives 200, and any other value or a missing tier gives 100.
                if (slot.Itemstack.Attributes.HasAttribute("vc-machine-fuel-durabilitytotal"))
                {
                    this.durabilityTotal = slot.Itemstack.Attributes.GetInt("vc-machine-fuel-durabilitytotal", 0);
                }
                else
                {
                    if (slot.Itemstack.Attributes.HasAttribute("vc-machine-tier-frame"))
                    {
                        if (slot.Itemstack.Attributes.GetInt("vc-machine-tier-frame", 0) == 1) // Light Frame
                        {
                            this.durabilityTotal = 133;
                        }
                        else if (slot.Itemstack.Attributes.GetInt("vc-machine-tier-frame", 0) == 2) // Medium Frame
                        {
                            this.durabilityTotal = 266;
                        }
                        else if (slot.Itemstack.Attributes.GetInt("vc-machine-tier-frame", 0) == 3) // Heavy Frame
                        {
                            this.durabilityTotal = 200;
                        }
                        else // Wood For Some Reason
                        {
                            this.durabilityTotal = 100;
                        }
                    }
                    else // Wood Frame
                    {
                        this.durabilityTotal = 100;
                    }
                }
                // Nested server check; it makes the cast to ICoreServerAPI below non-null on this
                // path.
                if (byEntity.World.Side == EnumAppSide.Server)
                {
                    ICoreServerAPI api = byEntity.World.Api as ICoreServerAPI;
                    int worldHeight = api.WorldManager.MapSizeY;
                    // In the "creativebuilding" play style, the altitude cap is the top block of
                    // the world whatever the module is. For example, MapSizeY 256 gives 255.
                    if ((api.WorldManager.SaveGame.PlayStyle == "creativebuilding"))
                    {
                        this.maxAltitude = worldHeight-1;
                    }
                    else
                    {
                        //Altitude
                        if (slot.Itemstack.Attributes.HasAttribute("vc-machine-tier-module"))
                        {
                            if (slot.Itemstack.Attributes.GetInt("vc-machine-tier-module", 0) == 1) // Light Module
                            {
                                //Max Altitude 30% Increase Above Sealevel
                                this.maxAltitude = byEntity.World.SeaLevel + (int)(byEntity.World.SeaLevel * 0.3);
                            }
                            else if (slot.Itemstack.Attributes.GetInt("vc-machine-tier-module", 0) == 2) // Medium Module
                            {
                                //Max Altitude 40% Increase Above Sealevel
                                this.maxAltitude = byEntity.World.SeaLevel + (int)(byEntity.World.SeaLevel * 0.4);
                            }
                            else if (slot.Itemstack.Attributes.GetInt("vc-machine-tier-module", 0) == 3) // Heavy Module
                            {
                                //Max Altitude Up To World Height
                                this.maxAltitude = worldHeight - 1;
                            }
                            else // Wood For Some Reason
                            {
                                this.maxAltitude = byEntity.World.SeaLevel + 20;
                            }
                        }
                        else // Wood Module
                        {
                            this.maxAltitude = byEntity.World.SeaLevel + 20;
                        }
                    }
                }
                //Slots
                if (slot.Itemstack.Attributes.HasAttribute("vc-invslot0"))
                {
                    this.slot0 = slot.Itemstack.Attributes.GetItemstack("vc-invslot0");
                }
                else
                {
                    this.slot0 = null;
                }
                if (slot.Itemstack.Attributes.HasAttribute("vc-nameslot0"))
                {
                    this.slot0name = slot.Itemstack.Attributes.GetString("vc-nameslot0");
                }
                else
                {
                    this.slot0name = null;
                }
                //Skins & Base
                //Model
                if (slot.Itemstack.Attributes.HasAttribute("vc-machine-visual-model-frame"))
                {
                    this.modelFrame = slot.Itemstack.Attributes.GetInt("vc-machine-visual-model-frame", 0);
                }
                else
                {
                    this.modelFrame = 0;
                }
                if (slot.Itemstack.Attributes.HasAttribute("vc-machine-visual-model-engine"))
                {
                    this.modelEngine = slot.Itemstack.Attributes.GetInt("vc-machine-visual-model-engine", 0);
                }
                else
                {
                    this.modelEngine = 0;
                }
                if (slot.Itemstack.Attributes.HasAttribute("vc-machine-visual-model-module"))
                {
                    this.modelModule = slot.Itemstack.Attributes.GetInt("vc-machine-visual-model-module", 0);
                }
                else
                {
                    this.modelModule = 0;
                }
                if (slot.Itemstack.Attributes.HasAttribute("vc-machine-visual-model-base"))
                {
                    this.modelBase = slot.Itemstack.Attributes.GetInt("vc-machine-visual-model-base", 0);
                }
                else
                {
                    this.modelBase = 0;
                }
                //Texture
                if (slot.Itemstack.Attributes.HasAttribute("vc-machine-visual-texture-frame"))
                {
                    this.textureFrame = slot.Itemstack.Attributes.GetInt("vc-machine-visual-texture-frame", 0);
                }
                else
                {
                    this.textureFrame = 0;
                }
                if (slot.Itemstack.Attributes.HasAttribute("vc-machine-visual-texture-engine"))
                {
                    this.textureEngine = slot.Itemstack.Attributes.GetInt("vc-machine-visual-texture-engine", 0);
                }
                else
                {
                    this.textureEngine = 0;
                }
                if (slot.Itemstack.Attributes.HasAttribute("vc-machine-visual-texture-module"))
                {
                    this.textureModule = slot.Itemstack.Attributes.GetInt("vc-machine-visual-texture-module", 0);
                }
                else
                {
                    this.textureModule = 0;
                }
                if (slot.Itemstack.Attributes.HasAttribute("vc-machine-visual-texture-base"))
                {
                    this.textureBase = slot.Itemstack.Attributes.GetInt("vc-machine-visual-texture-base", 0);
                }
                else
                {
                    this.textureBase = 0;
                }
                //Spawn Variant
                JsonObject attr = slot.Itemstack.Collectible.Attributes;
                if (attr != null && attr["itemspawnvariant"].Exists)
                {
                    this.itemspawnvariant = attr["itemspawnvariant"].AsInt();
                } else this.itemspawnvariant = 1;
                //Commence...
                this.machinevariant = itemspawnvariant;

                // The owner UID is only taken when the thrower is a player.
                EntityPlayer entityPlayer = (EntityPlayer)byEntity;
                if (byEntity is EntityPlayer)
                {
                    this.owner = entityPlayer.PlayerUID;
                }
                // Takes one item out of the held slot before the entity is spawned, and MarkDirty
                // syncs the smaller stack to the client.
                ItemStack itemstack = slot.TakeOut(1);
                slot.MarkDirty();
                IPlayer playerBy = null;
                // A player is only resolved so that the sound call knows who threw the item; for
                // non-player throwers, null is passed.
                if (byEntity is EntityPlayer)
                    playerBy = byEntity.World.PlayerByUid(((EntityPlayer)byEntity).PlayerUID);
                byEntity.World.PlaySoundAt(new AssetLocation("sounds/player/throw"), byEntity, playerBy, false, 8f, 1f);
                // Creates the entity from the registered type code. The cast on the next line
                // requires that type to use the EntityThrownMachineFlyingVC class.
                EntityProperties entityType = byEntity.World.GetEntityType(new AssetLocation("pelvirio:entitythrownflyingairship"));
                Entity entity = byEntity.World.ClassRegistry.CreateEntity(entityType);
                ((EntityThrownMachineFlyingVC)entity).FiredBy = byEntity;
                // Aim inaccuracy scales the random pitch and yaw offsets. With aimingAccuracy 1,
                // acc is 0 and the throw follows the look direction exactly. With no accuracy
                // attribute, acc is 1 and each offset is its stored random value times 0.75.
                float acc = 1f - byEntity.Attributes.GetFloat("aimingAccuracy", 0f);
                double dev = byEntity.WatchedAttributes.GetDouble("aimingRandPitch", 1.0) * acc * 0.75;
                double dev2 = byEntity.WatchedAttributes.GetDouble("aimingRandYaw", 1.0) * acc * 0.75;
                // The direction comes from eye height. AheadCopy gives a point 1 block away along
                // the view, so the velocity has a length of 0.5 pointing that way.
                Vec3d pos = byEntity.ServerPos.XYZ.Add(0.0, byEntity.LocalEyePos.Y, 0.0);
                Vec3d aheadPos = pos.AheadCopy(1.0, byEntity.ServerPos.Pitch + dev, byEntity.ServerPos.Yaw + dev2);
                Vec3d velocity = (aheadPos - pos) * 0.5;
                entity.ServerPos.Yaw = byEntity.ServerPos.Yaw;
                // The entity starts 0.21 blocks behind the thrower at eye height and takes the yaw
                // of the thrower.
                entity.ServerPos.SetPos(byEntity.ServerPos.BehindCopy(0.21).XYZ.Add(0.0, byEntity.LocalEyePos.Y, 0.0));
                entity.ServerPos.Motion.Set(velocity);
                // Copies the server position to Pos so the two match when the entity spawns.
                entity.Pos.SetFrom(entity.ServerPos);
                entity.World = byEntity.World;
                // The owner is written the same way in both branches below.
                entity.WatchedAttributes.SetString("vc-machine-status-owner", this.owner);
                // Both branches write the same keys. The only difference is that variant 0 fixes
                // all three tier keys to 3, while any other variant copies the stack's tiers.
                // Energy, durability and altitude values worked out from the stack's tiers above
                // are written unchanged in either case.
                if (itemspawnvariant == 0) //Specific Machine Frame And Module (Dynamix Status Info / Upgrade Panels)
                {
                    entity.WatchedAttributes.SetString("vc-machine-visual-stored-name", this.storedName);
                    entity.WatchedAttributes.SetBool("vc-machine-status-broken", this.isBroken);
                    entity.WatchedAttributes.SetBool("vc-machine-status-autorun", this.autorunOn);
                    entity.WatchedAttributes.SetInt("vc-machine-tier-frame", 3);
                    entity.WatchedAttributes.SetInt("vc-machine-tier-engine", 3);
                    entity.WatchedAttributes.SetInt("vc-machine-tier-module", 3);
                    entity.WatchedAttributes.SetInt("vc-machine-fuel-burntimeactive", this.burntimeActive);
                    entity.WatchedAttributes.SetInt("vc-machine-fuel-burntimetotal", this.burntimeTotal);
                    entity.WatchedAttributes.SetInt("vc-machine-fuel-energyactive", this.energyActive);
                    entity.WatchedAttributes.SetInt("vc-machine-fuel-energytotal", this.energyTotal);
                    entity.WatchedAttributes.SetInt("vc-machine-fuel-durabilityactive", this.durabilityActive);
                    entity.WatchedAttributes.SetInt("vc-machine-fuel-durabilitytotal", this.durabilityTotal);
                    entity.WatchedAttributes.SetInt("vc-machine-visual-model-frame", this.modelFrame);
                    entity.WatchedAttributes.SetInt("vc-machine-visual-model-engine", this.modelEngine);
                    entity.WatchedAttributes.SetInt("vc-machine-visual-model-module", this.modelModule);
                    entity.WatchedAttributes.SetInt("vc-machine-visual-model-base", this.modelBase);
                    entity.WatchedAttributes.SetInt("vc-machine-visual-texture-frame", this.textureFrame);
                    entity.WatchedAttributes.SetInt("vc-machine-visual-texture-engine", this.textureEngine);
                    entity.WatchedAttributes.SetInt("vc-machine-visual-texture-module", this.textureModule);
                    entity.WatchedAttributes.SetInt("vc-machine-visual-texture-base", this.textureBase);
                    entity.WatchedAttributes.SetInt("vc-machine-module-maxaltitude", this.maxAltitude);
                    entity.WatchedAttributes.SetItemstack("vc-invslot0", this.slot0);
                    entity.WatchedAttributes.SetString("vc-nameslot0", this.slot0name);
                    entity.WatchedAttributes.SetInt("vc-machine-itemspawn-variant", this.itemspawnvariant);
                    entity.WatchedAttributes.SetInt("vc-machine-machine-variant", this.machinevariant);
                }
                else // Generic Machine Frame, No Module (Symbol Status Info / No Upgrade Panels / Can Install Modules)
                {
                    entity.WatchedAttributes.SetString("vc-machine-visual-stored-name", this.storedName);
                    entity.WatchedAttributes.SetBool("vc-machine-status-broken", this.isBroken);
                    entity.WatchedAttributes.SetBool("vc-machine-status-autorun", this.autorunOn);
                    entity.WatchedAttributes.SetInt("vc-machine-tier-frame", this.tierFrame);
                    entity.WatchedAttributes.SetInt("vc-machine-tier-engine", this.tierEngine);
                    entity.WatchedAttributes.SetInt("vc-machine-tier-module", this.tierModule);
                    entity.WatchedAttributes.SetInt("vc-machine-fuel-burntimeactive", this.burntimeActive);
                    entity.WatchedAttributes.SetInt("vc-machine-fuel-burntimetotal", this.burntimeTotal);
                    entity.WatchedAttributes.SetInt("vc-machine-fuel-energyactive", this.energyActive);
                    entity.WatchedAttributes.SetInt("vc-machine-fuel-energytotal", this.energyTotal);
                    entity.WatchedAttributes.SetInt("vc-machine-fuel-durabilityactive", this.durabilityActive);
                    entity.WatchedAttributes.SetInt("vc-machine-fuel-durabilitytotal", this.durabilityTotal);
                    entity.WatchedAttributes.SetInt("vc-machine-visual-model-frame", this.modelFrame);
                    entity.WatchedAttributes.SetInt("vc-machine-visual-model-engine", this.modelEngine);
                    entity.WatchedAttributes.SetInt("vc-machine-visual-model-module", this.modelModule);
                    entity.WatchedAttributes.SetInt("vc-machine-visual-model-base", this.modelBase);
                    entity.WatchedAttributes.SetInt("vc-machine-visual-texture-frame", this.textureFrame);
                    entity.WatchedAttributes.SetInt("vc-machine-visual-texture-engine", this.textureEngine);
                    entity.WatchedAttributes.SetInt("vc-machine-visual-texture-module", this.textureModule);
                    entity.WatchedAttributes.SetInt("vc-machine-visual-texture-base", this.textureBase);
                    entity.WatchedAttributes.SetInt("vc-machine-module-maxaltitude", this.maxAltitude);
                    entity.WatchedAttributes.SetItemstack("vc-invslot0", this.slot0);
                    entity.WatchedAttributes.SetString("vc-nameslot0", this.slot0name);
                    entity.WatchedAttributes.SetInt("vc-machine-itemspawn-variant", this.itemspawnvariant);
                    entity.WatchedAttributes.SetInt("vc-machine-machine-variant", this.machinevariant);
                }
                // The entity is spawned only after all attributes are set, so it starts with the
                // full configuration, and then the throw animation plays.
                byEntity.World.SpawnEntity(entity);
                byEntity.StartAnimation("throw");
            }
        }

        // Press I
        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
            // Adds lines after the base item info: two help texts, the machine name (defaulting to
            // "Airship") and three tier lines.
            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);

            dsc.AppendLine(Lang.Get("pelvirio:help-itemairship-1"));
            dsc.AppendLine(Lang.Get("pelvirio:help-itemairshipadmin-1"));
            dsc.AppendLine(Lang.Get(" "));
            string stats1 = ""; //Tier Stats
            string stats2 = ""; //Tier Stats
            string stats3 = ""; //Tier Stats
            // The tier lines always say 3 and do not depend on the stack's tier attributes.
            stats1 = Lang.Get("Frame Tier: 3");
            stats2 = Lang.Get("Engine Tier: 3");
            stats3 = Lang.Get("Module Tier: 3");
            if (inSlot.Itemstack.Attributes.HasAttribute("vc-machine-visual-stored-name"))
            {
                dsc.AppendLine(Lang.Get("Machine Name: " + inSlot.Itemstack.Attributes.GetString("vc-machine-visual-stored-name")));
            }
            else
            {
                dsc.AppendLine(Lang.Get("Machine Name: Airship"));
            }
            dsc.AppendLine(Lang.Get(" "));
            dsc.AppendLine(Lang.Get(stats1));
            dsc.AppendLine(Lang.Get(stats2));
            dsc.AppendLine(Lang.Get(stats3));
            // The fuel line is shown only when the stack has both a stored item in slot 0 and a
            // slot name. Its text comes from the separate "vc-gooditemname" and "vc-gooditemsize"
            // attributes.
            if ((inSlot.Itemstack.Attributes.GetItemstack("vc-invslot0", null) != null) // Something In Fuel Slot (0)
                && (inSlot.Itemstack.Attributes.GetString("vc-nameslot0", null) != null)) // Not Of That Damned Null!
            {
                dsc.AppendLine(Lang.Get(" "));
                dsc.AppendLine(Lang.Get("* ") + Lang.Get("Fuel Slot : ") + inSlot.Itemstack.Attributes.GetString("vc-gooditemname") + " x " + inSlot.Itemstack.Attributes.GetInt("vc-gooditemsize"));
            }
        }

        /// <summary>
        /// Puts the right-click throw hint first and adds the base item's hints after it.
        /// </summary>
        public override WorldInteraction[] GetHeldInteractionHelp(ItemSlot inSlot)
        {
            return new WorldInteraction[]
                {
                new WorldInteraction
                {
                    ActionLangCode = "pelvirio:helditem-itemairship-1",
                    MouseButton = EnumMouseButton.Right,
                }
                }.Append(base.GetHeldInteractionHelp(inSlot));
        }

        //Simple Particle Reference
        public static SimpleParticleProperties myParticles = new SimpleParticleProperties(
            1f, 1f, ColorUtil.ColorFromRgba(220, 220, 220, 50),
            new Vec3d(), new Vec3d(), new Vec3f(), new Vec3f()
           );
    }
}
