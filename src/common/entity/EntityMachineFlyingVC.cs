/*
 * Runs a rideable flying machine on top of the fuel-machine base class. On each game tick it picks
 * animations, enables flight only while the machine is unbroken, powered and burning fuel, and,
 * for a mounted player, turns the input flags held in WatchedAttributes into yaw and motion on
 * ServerPos. Turn rate, forward speed and climb speed scale with the frame, engine and module tier
 * attributes. An optional config switch caps climbing at a stored maximum altitude. The converter
 * methods copy the machine's watched attributes and slot 0 into an item stack, drop slots 1 to 32
 * beside it, then despawn the entity; the status text is built on the client from those same
 * attributes.
 */
using System;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Util;

namespace pelvirio.src.common.entity
{
    /// <summary>
    /// Flying variant of the fuel-driven machine: it adds flight control, tiered movement, item
    /// conversion and its own gravity step, and leaves storage, fuel burning and status checks such
    /// as IsBroken, IsPoweredOn and IsBurningFuel to the base class.
    /// </summary>
    internal class EntityMachineFlyingVC : EntityMachineFuelVC
    {
        #region EntityRides

        /// <summary>
        /// Empty constructor; all setup goes through Initialize on the base class.
        /// </summary>
        public EntityMachineFlyingVC()
        { }

        #endregion

        #region EntityMethods

        /// <summary>
        /// This override and the lifecycle and serialization overrides after it only forward to the
        /// base class, so loading, spawning, tesselation and death behave as the base machine does.
        /// </summary>
        public override void Initialize(EntityProperties properties, ICoreAPI api, long InChunkIndex3d)
        {
            base.Initialize(properties, api, InChunkIndex3d);
        }

        public override void OnEntitySpawn()
        {
            base.OnEntitySpawn();
        }

        public override void OnEntityLoaded()
        {
            base.OnEntityLoaded();
        }

        /// <summary>
        /// Reads no fields of its own, so the byte layout must stay matched with ToBytes, which
        /// also writes nothing beyond the base data.
        /// </summary>
        public override void FromBytes(BinaryReader reader, bool forClient)
        {
            base.FromBytes(reader, forClient);
        }

        public override void ToBytes(BinaryWriter writer, bool forClient)
        {
            base.ToBytes(writer, forClient);
        }

        public override void OnTesselation(ref Shape entityShape, string shapePathForLogging)
        {
            base.OnTesselation(ref entityShape, shapePathForLogging);
        }

        public override void Die(EnumDespawnReason reason = EnumDespawnReason.Death, DamageSource damageSourceForDeath = null)
        {
            base.Die(reason, damageSourceForDeath);
        }

        /// <summary>
        /// The expression reduces to broken OR not powered OR not burning fuel. Gravity is
        /// therefore off only while the machine is unbroken, powered on and burning fuel at once,
        /// which is the same condition OnGameTick uses to set IsFlying. For example, a powered
        /// machine that runs out of fuel falls even though it is not broken.
        /// </summary>
        public override bool ApplyGravity
        {
            get { return !(!IsBroken() && IsPoweredOn()) || (IsPoweredOn() && !IsBurningFuel()); }
        }


        #endregion

        #region EntityInfoText

        /// <summary>
        /// Builds the text only on the client; on the server the builder stays empty and an empty
        /// string is returned. Owner, health, energy and durability all come from
        /// WatchedAttributes, so the client shows whatever the server last synced.
        /// </summary>
        public override string GetInfoText()
        {
            StringBuilder sb = new StringBuilder();

            if (World.Side == EnumAppSide.Client)
            {
                // An owner uid is stored only when the machine has an owner. If that uid matches
                // no player known to this world, the localized offline text is shown in place of a
                // name.
                if (WatchedAttributes.HasAttribute("vc-machine-status-owner"))
                {
                    string owner = Lang.Get("pelvirio:owner-offline");

                    if (World.PlayerByUid(WatchedAttributes.GetString(("vc-machine-status-owner"))) != null)
                    {
                        owner = World.PlayerByUid(WatchedAttributes.GetString(("vc-machine-status-owner"))).PlayerName;
                    }

                    // The ": {0}" format string goes through Lang.Get with the owner as its
                    // argument, so the placeholder is filled with the name.
                    sb.AppendLine(Lang.Get("pelvirio:owner-belongsto") + Lang.Get(": {0}", owner));
                }
                else
                {
                    sb.AppendLine(Lang.Get("pelvirio:owner-belongsto") + ": " + Lang.Get("pelvirio:owner-noowner") + "!");
                }

                sb.AppendLine(Lang.Get(" "));

                // The health tree is read without assuming it exists; when it is absent, the
                // health line is left out and the rest of the text still builds. Current health is
                // rounded to one decimal place, so 17.46 is shown as 17.5.
                var health = WatchedAttributes.GetTreeAttribute("health");
                // There are messages that said EntityMachineFlyingVC has healt null before
                if (health != null) sb.AppendLine(Lang.Get("pelvirio:gui-health") + Lang.Get(": {0}/{1}", Math.Round(health.GetFloat("currenthealth", 0), 1), health.GetFloat("maxhealth", 0)));

                // Shows the active energy over the total, with each attribute reading as 0 when it
                // is missing.
                sb.AppendLine(Lang.Get("pelvirio:gui-energy") + Lang.Get(": {0}/{1}", WatchedAttributes.GetInt("vc-machine-fuel-energyactive", 0), WatchedAttributes.GetInt("vc-machine-fuel-energytotal", 0)));

                // The cast to float comes before the division so that integer division cannot cut
                // the ratio to 0. For example, 45 of 60 gives 0.75 × 100 = 75%.
                sb.AppendLine(Lang.Get("pelvirio:gui-durability") + Lang.Get(": {0}%", ((float)WatchedAttributes.GetInt("vc-machine-fuel-durabilityactive", 0) / WatchedAttributes.GetInt("vc-machine-fuel-durabilitytotal", 0) * 100)));
            }

            return sb.ToString();
        }

        #endregion

        #region Tick

        /// <summary>
        /// Animations are chosen before the base tick runs, and flight controls are set after it.
        /// The poweredon animation plays while the machine has power and fuel. The skidsup
        /// animation plays while it is in the air.
        /// </summary>
        public override void OnGameTick(float dt)
        {
            if (PoweredAndHasFuel() == true)
            {
                SetAnimation("poweredon", 3);
            }
            else
            {
                StopAnimation("poweredon");
            }

            if (IsMachineInAir() == true)
            {
                SetAnimation("skidsup", 1);
            }
            else
            {
                StopAnimation("skidsup");
            }

            base.OnGameTick(dt);

            // Three outcomes reach the controls: unbroken with power and fuel burning enables
            // flight, while unbroken without both, or broken, disables it. NoClip is changed only
            // on the client, and IsFlying is changed on both sides.
            if (!IsBroken())
            {
                if (IsBurningFuel() == true && IsPoweredOn() == true)
                {
                    if (World.Side == EnumAppSide.Client)
                    {
                        controls.NoClip = true;
                    }
                    controls.IsFlying = true;
                    // This 0.2 multiplier is read by every speed formula in
                    // MachineMomentumApplied. Changing it scales forward, climb and descent speed
                    // together.
                    controls.MovespeedMultiplier = 0.2f;

                    // Movement is applied only when a player is riding. A mount that is not an
                    // EntityPlayer leaves the machine with flight enabled but no input applied.
                    if (MountedBy != null)
                    {
                        if (MountedBy is EntityPlayer)
                        {
                            if (Api.Side == EnumAppSide.Client)
                            {
                                // The movement handler runs only on the client. The momentum step
                                // below runs on both sides and reads the input flags that are
                                // synced through WatchedAttributes.
                                MachineMovementHandler();
                            }
                            MachineMomentumApplied(this, MountedBy, dt);
                            if (World.Side == EnumAppSide.Server)
                            {
                                // On the server, the rider's position is pinned to the machine's
                                // authoritative ServerPos so that the rider moves with it.
                                MountedBy.Pos.SetFrom(ServerPos);
                            }
                        }
                    }
                }
                else
                {
                    if (World.Side == EnumAppSide.Client)
                    {
                        controls.NoClip = false;
                    }
                    controls.IsFlying = false;
                }
            }
            else
            {
                if (World.Side == EnumAppSide.Client)
                {
                    controls.NoClip = false;
                }
                controls.IsFlying = false;
            }

            // After the base tick, the server copies ServerPos into Pos so that both position
            // fields agree for the rest of the tick.
            if (World.Side == EnumAppSide.Server)
            {
                Pos.SetFrom(ServerPos);
            }
        }

        #endregion

        #region MountedEntity

        /// <summary>
        /// The rider position sits half a block above the side-appropriate position. The converters
        /// also use it as the spot where the item stack is spawned and the storage is dropped.
        /// </summary>
        public Vec3d MountPosition => SidedPos.XYZ.Add(0.0, 0.5, 0.0);

        public string SuggestedAnimation => "sitflooridle";

        /// <summary>
        /// Turns the synced input flags into yaw and motion changes on ServerPos. Each flag is
        /// checked for presence before it is read, so a machine whose inputs were never written
        /// does not move. Horizontal, upward and downward inputs are handled independently, so
        /// pressing up and down together adds both contributions to Motion.Y.
        /// </summary>
        protected void MachineMomentumApplied(EntityAgent machineIn, Entity mountedentity, float dt)
        {
            // The block just below the machine supplies the DragMultiplier used below, which
            // controls how quickly horizontal motion reaches its target speed.
            Block liquidBlock = World.BlockAccessor.GetBlock((int)Pos.X, (int)(Pos.Y - 0.05f), (int)Pos.Z);

            if (WatchedAttributes.HasAttribute("vc-machine-input-turnleft") == true)
            {
                if (WatchedAttributes.GetBool("vc-machine-input-turnleft") == true)
                {
                    // The turn step per tick grows with frame tier, from 0.0157 at tier 0 up to
                    // 0.0314 at tier 3, so tier 3 turns twice as fast as tier 0. A tier outside 0
                    // to 3 leaves yaw unchanged.
                    if (GetTierFrame() == 0)
                    {
                        ServerPos.Yaw = (ServerPos.Yaw + (0.015707964f));
                    }

                    if (GetTierFrame() == 1)
                    {
                        ServerPos.Yaw = (ServerPos.Yaw + (0.020891592f));
                    }

                    if (GetTierFrame() == 2)
                    {
                        ServerPos.Yaw = (ServerPos.Yaw + (0.026075222f));
                    }

                    if (GetTierFrame() == 3)
                    {
                        ServerPos.Yaw = (ServerPos.Yaw + (0.03141593f));
                    }

                    // The C# remainder keeps the sign of the dividend, so yaw stays within
                    // ±6.2831855. Turning right past zero yields a negative yaw instead of
                    // wrapping to a positive value.
                    ServerPos.Yaw = (ServerPos.Yaw % 6.2831855f);
                }
            }

            if (WatchedAttributes.HasAttribute("vc-machine-input-turnright") == true)
            {
                if (WatchedAttributes.GetBool("vc-machine-input-turnright") == true)
                {
                    if (GetTierFrame() == 0)
                    {
                        ServerPos.Yaw = (ServerPos.Yaw - (0.015707964f));
                    }

                    if (GetTierFrame() == 1)
                    {
                        ServerPos.Yaw = (ServerPos.Yaw - (0.020891592f));
                    }

                    if (GetTierFrame() == 2)
                    {
                        ServerPos.Yaw = (ServerPos.Yaw - (0.026075222f));
                    }

                    if (GetTierFrame() == 3)
                    {
                        ServerPos.Yaw = (ServerPos.Yaw - (0.03141593f));
                    }

                    ServerPos.Yaw = (ServerPos.Yaw % 6.2831855f);
                }
            }

            // Both forward and backward attributes must exist before either is read. A machine
            // with only one of them written gets no horizontal input at all.
            if (WatchedAttributes.HasAttribute("vc-machine-input-forward") == true && WatchedAttributes.HasAttribute("vc-machine-input-backward") == true)
            {
                if (WatchedAttributes.GetBool("vc-machine-input-forward") == true || WatchedAttributes.GetBool("vc-machine-input-backward") == true)
                {
                    // Base horizontal speed for this tick, using the 0.2 multiplier set in
                    // OnGameTick. The engine tier then scales it to ×2, ×3 or ×4 for tiers 1, 2
                    // and 3; tier 0 and any other value leave it at ×1.
                    double movespeed = ((double)dt * GlobalConstants.BaseMoveSpeed * controls.MovespeedMultiplier * GlobalConstants.OverallSpeedMultiplier);

                    if (GetTierEngine() == 1)
                    {
                        movespeed += (movespeed * 1.0);
                    }
                    else if (GetTierEngine() == 2)
                    {
                        movespeed += (movespeed * 2.0);
                    }
                    else if (GetTierEngine() == 3)
                    {
                        movespeed += (movespeed * 3.0);
                    }

                    // Forward contributes the negated speed, and backward contributes half the
                    // speed with the opposite sign. With both pressed, the result is −movespeed +
                    // 0.5 × movespeed = −0.5 × movespeed, so forward still wins at half speed.
                    double forwardSpeed = (WatchedAttributes.GetBool("vc-machine-input-forward") == true ? -movespeed : 0.0f) + (WatchedAttributes.GetBool("vc-machine-input-backward") == true ? movespeed * 0.5 : 0.0f);
                    double strafeSpeed = 0.0f;
                    // These values equal sin(yaw) and cos(yaw). With strafe fixed at 0, the walk
                    // vector becomes (−forward × cos(yaw), 0, forward × sin(yaw)). At yaw 0 with
                    // forward pressed, forwardSpeed is −m, which gives a walk vector of (m, 0, 0).
                    double offsetX = Math.Cos(Math.PI / 2 - ServerPos.Yaw);
                    double offsetZ = Math.Sin(Math.PI / 2 - ServerPos.Yaw);
                    controls.WalkVector.Set(strafeSpeed * offsetX - forwardSpeed * offsetZ, 0.0f, strafeSpeed * offsetZ + forwardSpeed * offsetX);
                    double walkSpeedMultiplier = GetWalkSpeedMultiplier(0.3f);
                    // Each axis moves a fraction DragMultiplier of the way from its current
                    // motionDelta toward the target walk speed, so motion builds and decays
                    // smoothly. For example, with a drag of 0.5, a target of 1 and a current value
                    // of 0, the new value is 0.5. Y is forced to 0 here because vertical motion is
                    // handled separately.
                    motionDelta.Set(motionDelta.X + (controls.WalkVector.X * walkSpeedMultiplier - motionDelta.X) * liquidBlock.DragMultiplier, 0.0f, motionDelta.Z + (controls.WalkVector.Z * walkSpeedMultiplier - motionDelta.Z) * liquidBlock.DragMultiplier);
                    ServerPos.Motion.Add(motionDelta.X, 0.0f, motionDelta.Z);
                    controls.CalcMovementVectors(ServerPos, dt);
                }
            }

            // With the altitude restriction off, climbing is never capped. With it on, the climb
            // input works only below the stored maximum altitude.
            if (PelviRio.config.MaxAltitude_Restriction == false)
            {
                if (WatchedAttributes.HasAttribute("vc-machine-input-moveup") == true)
                {
                    if (WatchedAttributes.GetBool("vc-machine-input-moveup") == true)
                    {
                        double movespeed = ((double)dt * GlobalConstants.BaseMoveSpeed * controls.MovespeedMultiplier * GlobalConstants.OverallSpeedMultiplier);

                        // The module tier scales climb speed by ×1.33, ×1.66 or ×2.0 for tiers 1,
                        // 2 and 3. The vertical step is half the scaled speed, so a tier 3 module
                        // climbs at the unscaled base speed.
                        if (GetTierModule() == 1)
                        {
                            movespeed += (movespeed * 0.33);
                        }
                        else if (GetTierModule() == 2)
                        {
                            movespeed += (movespeed * 0.66);
                        }
                        else if (GetTierModule() == 3)
                        {
                            movespeed += (movespeed * 1.0);
                        }

                        double verticalSpeed = (movespeed / 2.0f);
                        ServerPos.Motion.Add(new Vec3d(0.0f, verticalSpeed, 0.0f));
                    }
                }
            }
            else
            {
                // A missing max-altitude attribute reads as 0, which would allow climbing only
                // below y = 0.
                if (ServerPos.XYZInt.Y < WatchedAttributes.GetInt("vc-machine-module-maxaltitude"))
                {
                    if (WatchedAttributes.HasAttribute("vc-machine-input-moveup") == true)
                    {
                        if (WatchedAttributes.GetBool("vc-machine-input-moveup") == true)
                        {
                            double movespeed = ((double)dt * GlobalConstants.BaseMoveSpeed * controls.MovespeedMultiplier * GlobalConstants.OverallSpeedMultiplier);

                            if (GetTierModule() == 1)
                            {
                                movespeed += (movespeed * 0.33);
                            }
                            else if (GetTierModule() == 2)
                            {
                                movespeed += (movespeed * 0.66);
                            }
                            else if (GetTierModule() == 3)
                            {
                                movespeed += (movespeed * 1.0);
                            }

                            double verticalSpeed = (movespeed / 2.0f);
                            ServerPos.Motion.Add(new Vec3d(0.0f, verticalSpeed, 0.0f));
                        }
                    }
                }
                else
                {
                    // At or above the altitude cap, the machine is pulled down each tick whether
                    // or not the climb input is held. Descent input below still applies.
                    ApplyMachineGravity(dt);
                }
            }

            if (WatchedAttributes.HasAttribute("vc-machine-input-movedown") == true)
            {
                if (WatchedAttributes.GetBool("vc-machine-input-movedown") == true)
                {
                    double movespeed = ((double)dt * GlobalConstants.BaseMoveSpeed * controls.MovespeedMultiplier * GlobalConstants.OverallSpeedMultiplier);

                    if (GetTierModule() == 1)
                    {
                        movespeed += (movespeed * 0.33);
                    }
                    else if (GetTierModule() == 2)
                    {
                        movespeed += (movespeed * 0.66);
                    }
                    else if (GetTierModule() == 3)
                    {
                        movespeed += (movespeed * 1.0);
                    }

                    // Descent uses the same module-tier scaling and halving as climbing, with the
                    // sign flipped.
                    double verticalSpeed = -(movespeed / 2.0f);
                    ServerPos.Motion.Add(new Vec3d(0.0f, verticalSpeed, 0.0f));
                }
            }
        }

        #endregion

        #region MachineTier

        public override string MachineType()
        {
            return Lang.Get("pelvirio:entityflying-machinetype");
        }

        public override string MachineVariant()
        {
            return Lang.Get("pelvirio:airship");
        }

        #endregion

        #region Converter

        /// <summary>
        /// Returns true unconditionally, declaring that this machine needs fuel to run.
        /// </summary>
        protected override bool IsFuelNeeded()
        {
            return true;
        }

        /// <summary>
        /// Picks the item by the stored variant: 1, 2 and 3 map to their own item, and any other
        /// value falls back to the v0 item. The rider is unmounted and the sounds are released
        /// before the entity is removed. The item then receives the name, status, tier, fuel,
        /// model, texture and variant attributes so that placing it again can restore them.
        /// </summary>
        public override void ConvertMachineToItem(EntityPlayer playerIn)
        {
            playerIn.TryUnmount();

            if (engineon1Sound != null)
            {
                engineon1Sound.Dispose();
            }

            if (engineon2Sound != null)
            {
                engineon2Sound.Dispose();
            }

            if (upgrade1Sound != null)
            {
                upgrade1Sound.Dispose();
            }

            if (upgrade2Sound != null)
            {
                upgrade2Sound.Dispose();
            }

            if (brokenSound != null)
            {
                brokenSound.Dispose();
            }

            ItemStack itemstack;

            if (WatchedAttributes.GetInt("vc-machine-machine-variant") == 1)
            {
                itemstack = new ItemStack(World.GetItem(new AssetLocation("pelvirio:machineflyingairshipv1")), 1);
            }
            else if (WatchedAttributes.GetInt("vc-machine-machine-variant") == 2)
            {
                itemstack = new ItemStack(World.GetItem(new AssetLocation("pelvirio:machineflyingairshipv2")), 1);
            }
            else if (WatchedAttributes.GetInt("vc-machine-machine-variant") == 3)
            {
                itemstack = new ItemStack(World.GetItem(new AssetLocation("pelvirio:machineflyingairshipv3")), 1);
            }
            else
            {
                itemstack = new ItemStack(World.GetItem(new AssetLocation("pelvirio:machineflyingairshipv0")), 1);
            }

            itemstack.Attributes.SetString("vc-machine-visual-stored-name", this.WatchedAttributes.GetString("vc-machine-visual-stored-name"));

            itemstack.Attributes.SetBool("vc-machine-status-broken", this.WatchedAttributes.GetBool("vc-machine-status-broken"));
            itemstack.Attributes.SetBool("vc-machine-status-autorun", this.WatchedAttributes.GetBool("vc-machine-status-autorun"));

            itemstack.Attributes.SetInt("vc-machine-tier-frame", this.WatchedAttributes.GetInt("vc-machine-tier-frame"));
            itemstack.Attributes.SetInt("vc-machine-tier-engine", this.WatchedAttributes.GetInt("vc-machine-tier-engine"));
            itemstack.Attributes.SetInt("vc-machine-tier-module", this.WatchedAttributes.GetInt("vc-machine-tier-module"));

            itemstack.Attributes.SetInt("vc-machine-fuel-burntimeactive", WatchedAttributes.GetInt("vc-machine-fuel-burntimeactive"));
            itemstack.Attributes.SetInt("vc-machine-fuel-burntimetotal", WatchedAttributes.GetInt("vc-machine-fuel-burntimetotal"));
            itemstack.Attributes.SetInt("vc-machine-fuel-energyactive", this.WatchedAttributes.GetInt("vc-machine-fuel-energyactive"));
            itemstack.Attributes.SetInt("vc-machine-fuel-durabilityactive", this.WatchedAttributes.GetInt("vc-machine-fuel-durabilityactive"));

            itemstack.Attributes.SetInt("vc-machine-visual-model-frame", this.WatchedAttributes.GetInt("vc-machine-visual-model-frame"));
            itemstack.Attributes.SetInt("vc-machine-visual-model-engine", this.WatchedAttributes.GetInt("vc-machine-visual-model-engine"));
            itemstack.Attributes.SetInt("vc-machine-visual-model-module", this.WatchedAttributes.GetInt("vc-machine-visual-model-module"));
            itemstack.Attributes.SetInt("vc-machine-visual-model-base", this.WatchedAttributes.GetInt("vc-machine-visual-model-base"));

            itemstack.Attributes.SetInt("vc-machine-visual-texture-frame", this.WatchedAttributes.GetInt("vc-machine-visual-texture-frame"));
            itemstack.Attributes.SetInt("vc-machine-visual-texture-engine", this.WatchedAttributes.GetInt("vc-machine-visual-texture-engine"));
            itemstack.Attributes.SetInt("vc-machine-visual-texture-module", this.WatchedAttributes.GetInt("vc-machine-visual-texture-module"));
            itemstack.Attributes.SetInt("vc-machine-visual-texture-base", this.WatchedAttributes.GetInt("vc-machine-visual-texture-base"));

            itemstack.Attributes.SetInt("vc-machine-machine-variant", this.WatchedAttributes.GetInt("vc-machine-machine-variant"));

            // Slot 0 is stored inside the item's attributes rather than dropped, together with its
            // display name, stack size and code, so it goes with the machine.
            if (this.inventory[0].Empty == false)
            {
                itemstack.Attributes.SetString("vc-gooditemname", this.inventory[0].Itemstack.GetName());
                itemstack.Attributes.SetInt("vc-gooditemsize", this.inventory[0].Itemstack.StackSize);
                itemstack.Attributes.SetString("vc-nameslot0", this.inventory[0].Itemstack.Collectible.Code.Domain + ":" + this.inventory[0].Itemstack.Collectible.Code.Path);
                itemstack.Attributes.SetItemstack("vc-invslot0", this.inventory[0].Itemstack);
            }

            // The machine item is spawned first at MountPosition, and then storage slots 1 to 32
            // are dropped at the same place. Slot 0 is left out of that list because it was
            // already copied into the item.
            this.World.SpawnItemEntity(itemstack, this.MountPosition, null);
            int[] storageSlots = new int[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16, 17, 18, 19, 20, 21, 22, 23, 24, 25, 26, 27, 28, 29, 30, 31, 32 };
            this.inventory.DropSlots(MountPosition, storageSlots);

            //Not show message for other players
            AllowDespawn = true;
            Alive = false;
            this.DieNoExplosion(EnumDespawnReason.PickedUp);
        }

        /// <summary>
        /// Unlike the general converter, this always produces the v0 item with broken and autorun
        /// cleared and all three tiers set to 3. It also writes the energy and durability totals
        /// into the active fields, so the item carries full energy and durability.
        /// </summary>
        public override void ConvertMachineToItemV0(EntityPlayer playerIn)
        {
            playerIn.TryUnmount();

            if (engineon1Sound != null)
            {
                engineon1Sound.Dispose();
            }

            if (engineon2Sound != null)
            {
                engineon2Sound.Dispose();
            }

            if (upgrade1Sound != null)
            {
                upgrade1Sound.Dispose();
            }

            if (upgrade2Sound != null)
            {
                upgrade2Sound.Dispose();
            }

            if (brokenSound != null)
            {
                brokenSound.Dispose();
            }

            ItemStack itemstack = new ItemStack(World.GetItem(new AssetLocation("pelvirio:machineflyingairshipv0")), 1);

            itemstack.Attributes.SetString("vc-machine-visual-stored-name", this.WatchedAttributes.GetString("vc-machine-visual-stored-name"));

            itemstack.Attributes.SetBool("vc-machine-status-broken", false);
            itemstack.Attributes.SetBool("vc-machine-status-autorun", false);

            itemstack.Attributes.SetInt("vc-machine-tier-frame", 3);
            itemstack.Attributes.SetInt("vc-machine-tier-engine", 3);
            itemstack.Attributes.SetInt("vc-machine-tier-module", 3);

            itemstack.Attributes.SetInt("vc-machine-fuel-burntimeactive", WatchedAttributes.GetInt("vc-machine-fuel-burntimeactive"));
            itemstack.Attributes.SetInt("vc-machine-fuel-burntimetotal", WatchedAttributes.GetInt("vc-machine-fuel-burntimetotal"));
            itemstack.Attributes.SetInt("vc-machine-fuel-energyactive", this.WatchedAttributes.GetInt("vc-machine-fuel-energytotal"));
            itemstack.Attributes.SetInt("vc-machine-fuel-durabilityactive", this.WatchedAttributes.GetInt("vc-machine-fuel-durabilitytotal"));

            itemstack.Attributes.SetInt("vc-machine-visual-model-frame", this.WatchedAttributes.GetInt("vc-machine-visual-model-frame"));
            itemstack.Attributes.SetInt("vc-machine-visual-model-engine", this.WatchedAttributes.GetInt("vc-machine-visual-model-engine"));
            itemstack.Attributes.SetInt("vc-machine-visual-model-module", this.WatchedAttributes.GetInt("vc-machine-visual-model-module"));
            itemstack.Attributes.SetInt("vc-machine-visual-model-base", this.WatchedAttributes.GetInt("vc-machine-visual-model-base"));

            itemstack.Attributes.SetInt("vc-machine-visual-texture-frame", this.WatchedAttributes.GetInt("vc-machine-visual-texture-frame"));
            itemstack.Attributes.SetInt("vc-machine-visual-texture-engine", this.WatchedAttributes.GetInt("vc-machine-visual-texture-engine"));
            itemstack.Attributes.SetInt("vc-machine-visual-texture-module", this.WatchedAttributes.GetInt("vc-machine-visual-texture-module"));
            itemstack.Attributes.SetInt("vc-machine-visual-texture-base", this.WatchedAttributes.GetInt("vc-machine-visual-texture-base"));

            if (this.inventory[0].Empty == false)
            {
                itemstack.Attributes.SetString("vc-gooditemname", this.inventory[0].Itemstack.GetName());
                itemstack.Attributes.SetInt("vc-gooditemsize", this.inventory[0].Itemstack.StackSize);
                itemstack.Attributes.SetString("vc-nameslot0", this.inventory[0].Itemstack.Collectible.Code.Domain + ":" + this.inventory[0].Itemstack.Collectible.Code.Path);
                itemstack.Attributes.SetItemstack("vc-invslot0", this.inventory[0].Itemstack);
            }

            this.World.SpawnItemEntity(itemstack, this.MountPosition, null);
            int[] storageSlots = new int[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16, 17, 18, 19, 20, 21, 22, 23, 24, 25, 26, 27, 28, 29, 30, 31, 32 };
            this.inventory.DropSlots(MountPosition, storageSlots);

            //Not show message for other players
            AllowDespawn = true;
            Alive = false;
            this.DieNoExplosion(EnumDespawnReason.PickedUp);
        }

        /// <summary>
        /// Same steps as the general converter, but the item is fixed to the v1 item whatever the
        /// stored variant is. The variant attribute itself is not copied.
        /// </summary>
        public override void ConvertMachineToItemV1(EntityPlayer playerIn)
        {
            playerIn.TryUnmount();

            if (engineon1Sound != null)
            {
                engineon1Sound.Dispose();
            }

            if (engineon2Sound != null)
            {
                engineon2Sound.Dispose();
            }

            if (upgrade1Sound != null)
            {
                upgrade1Sound.Dispose();
            }

            if (upgrade2Sound != null)
            {
                upgrade2Sound.Dispose();
            }

            if (brokenSound != null)
            {
                brokenSound.Dispose();
            }

            ItemStack itemstack = new ItemStack(World.GetItem(new AssetLocation("pelvirio:machineflyingairshipv1")), 1);

            itemstack.Attributes.SetString("vc-machine-visual-stored-name", this.WatchedAttributes.GetString("vc-machine-visual-stored-name"));

            itemstack.Attributes.SetBool("vc-machine-status-broken", this.WatchedAttributes.GetBool("vc-machine-status-broken"));
            itemstack.Attributes.SetBool("vc-machine-status-autorun", this.WatchedAttributes.GetBool("vc-machine-status-autorun"));

            itemstack.Attributes.SetInt("vc-machine-tier-frame", this.WatchedAttributes.GetInt("vc-machine-tier-frame"));
            itemstack.Attributes.SetInt("vc-machine-tier-engine", this.WatchedAttributes.GetInt("vc-machine-tier-engine"));
            itemstack.Attributes.SetInt("vc-machine-tier-module", this.WatchedAttributes.GetInt("vc-machine-tier-module"));

            itemstack.Attributes.SetInt("vc-machine-fuel-burntimeactive", WatchedAttributes.GetInt("vc-machine-fuel-burntimeactive"));
            itemstack.Attributes.SetInt("vc-machine-fuel-burntimetotal", WatchedAttributes.GetInt("vc-machine-fuel-burntimetotal"));
            itemstack.Attributes.SetInt("vc-machine-fuel-energyactive", this.WatchedAttributes.GetInt("vc-machine-fuel-energyactive"));
            itemstack.Attributes.SetInt("vc-machine-fuel-durabilityactive", this.WatchedAttributes.GetInt("vc-machine-fuel-durabilityactive"));

            itemstack.Attributes.SetInt("vc-machine-visual-model-frame", this.WatchedAttributes.GetInt("vc-machine-visual-model-frame"));
            itemstack.Attributes.SetInt("vc-machine-visual-model-engine", this.WatchedAttributes.GetInt("vc-machine-visual-model-engine"));
            itemstack.Attributes.SetInt("vc-machine-visual-model-module", this.WatchedAttributes.GetInt("vc-machine-visual-model-module"));
            itemstack.Attributes.SetInt("vc-machine-visual-model-base", this.WatchedAttributes.GetInt("vc-machine-visual-model-base"));

            itemstack.Attributes.SetInt("vc-machine-visual-texture-frame", this.WatchedAttributes.GetInt("vc-machine-visual-texture-frame"));
            itemstack.Attributes.SetInt("vc-machine-visual-texture-engine", this.WatchedAttributes.GetInt("vc-machine-visual-texture-engine"));
            itemstack.Attributes.SetInt("vc-machine-visual-texture-module", this.WatchedAttributes.GetInt("vc-machine-visual-texture-module"));
            itemstack.Attributes.SetInt("vc-machine-visual-texture-base", this.WatchedAttributes.GetInt("vc-machine-visual-texture-base"));

            if (this.inventory[0].Empty == false)
            {
                itemstack.Attributes.SetString("vc-gooditemname", this.inventory[0].Itemstack.GetName());
                itemstack.Attributes.SetInt("vc-gooditemsize", this.inventory[0].Itemstack.StackSize);
                itemstack.Attributes.SetString("vc-nameslot0", this.inventory[0].Itemstack.Collectible.Code.Domain + ":" + this.inventory[0].Itemstack.Collectible.Code.Path);
                itemstack.Attributes.SetItemstack("vc-invslot0", this.inventory[0].Itemstack);
            }

            this.World.SpawnItemEntity(itemstack, this.MountPosition, null);
            int[] storageSlots = new int[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16, 17, 18, 19, 20, 21, 22, 23, 24, 25, 26, 27, 28, 29, 30, 31, 32 };
            this.inventory.DropSlots(MountPosition, storageSlots);

            //Not show message for other players
            AllowDespawn = true;
            Alive = false;
            this.DieNoExplosion(EnumDespawnReason.PickedUp);
        }

        /// <summary>
        /// Same steps as the v1 converter, with the item fixed to the v2 item.
        /// </summary>
        public override void ConvertMachineToItemV2(EntityPlayer playerIn)
        {
            playerIn.TryUnmount();

            if (engineon1Sound != null)
            {
                engineon1Sound.Dispose();
            }

            if (engineon2Sound != null)
            {
                engineon2Sound.Dispose();
            }

            if (upgrade1Sound != null)
            {
                upgrade1Sound.Dispose();
            }

            if (upgrade2Sound != null)
            {
                upgrade2Sound.Dispose();
            }

            if (brokenSound != null)
            {
                brokenSound.Dispose();
            }

            ItemStack itemstack = new ItemStack(World.GetItem(new AssetLocation("pelvirio:machineflyingairshipv2")), 1);

            itemstack.Attributes.SetString("vc-machine-visual-stored-name", this.WatchedAttributes.GetString("vc-machine-visual-stored-name"));

            itemstack.Attributes.SetBool("vc-machine-status-broken", this.WatchedAttributes.GetBool("vc-machine-status-broken"));
            itemstack.Attributes.SetBool("vc-machine-status-autorun", this.WatchedAttributes.GetBool("vc-machine-status-autorun"));

            itemstack.Attributes.SetInt("vc-machine-tier-frame", this.WatchedAttributes.GetInt("vc-machine-tier-frame"));
            itemstack.Attributes.SetInt("vc-machine-tier-engine", this.WatchedAttributes.GetInt("vc-machine-tier-engine"));
            itemstack.Attributes.SetInt("vc-machine-tier-module", this.WatchedAttributes.GetInt("vc-machine-tier-module"));

            itemstack.Attributes.SetInt("vc-machine-fuel-burntimeactive", WatchedAttributes.GetInt("vc-machine-fuel-burntimeactive"));
            itemstack.Attributes.SetInt("vc-machine-fuel-burntimetotal", WatchedAttributes.GetInt("vc-machine-fuel-burntimetotal"));
            itemstack.Attributes.SetInt("vc-machine-fuel-energyactive", this.WatchedAttributes.GetInt("vc-machine-fuel-energyactive"));
            itemstack.Attributes.SetInt("vc-machine-fuel-durabilityactive", this.WatchedAttributes.GetInt("vc-machine-fuel-durabilityactive"));

            itemstack.Attributes.SetInt("vc-machine-visual-model-frame", this.WatchedAttributes.GetInt("vc-machine-visual-model-frame"));
            itemstack.Attributes.SetInt("vc-machine-visual-model-engine", this.WatchedAttributes.GetInt("vc-machine-visual-model-engine"));
            itemstack.Attributes.SetInt("vc-machine-visual-model-module", this.WatchedAttributes.GetInt("vc-machine-visual-model-module"));
            itemstack.Attributes.SetInt("vc-machine-visual-model-base", this.WatchedAttributes.GetInt("vc-machine-visual-model-base"));

            itemstack.Attributes.SetInt("vc-machine-visual-texture-frame", this.WatchedAttributes.GetInt("vc-machine-visual-texture-frame"));
            itemstack.Attributes.SetInt("vc-machine-visual-texture-engine", this.WatchedAttributes.GetInt("vc-machine-visual-texture-engine"));
            itemstack.Attributes.SetInt("vc-machine-visual-texture-module", this.WatchedAttributes.GetInt("vc-machine-visual-texture-module"));
            itemstack.Attributes.SetInt("vc-machine-visual-texture-base", this.WatchedAttributes.GetInt("vc-machine-visual-texture-base"));

            if (this.inventory[0].Empty == false)
            {
                itemstack.Attributes.SetString("vc-gooditemname", this.inventory[0].Itemstack.GetName());
                itemstack.Attributes.SetInt("vc-gooditemsize", this.inventory[0].Itemstack.StackSize);
                itemstack.Attributes.SetString("vc-nameslot0", this.inventory[0].Itemstack.Collectible.Code.Domain + ":" + this.inventory[0].Itemstack.Collectible.Code.Path);
                itemstack.Attributes.SetItemstack("vc-invslot0", this.inventory[0].Itemstack);
            }

            this.World.SpawnItemEntity(itemstack, this.MountPosition, null);
            int[] storageSlots = new int[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16, 17, 18, 19, 20, 21, 22, 23, 24, 25, 26, 27, 28, 29, 30, 31, 32 };
            this.inventory.DropSlots(MountPosition, storageSlots);

            //Not show message for other players
            AllowDespawn = true;
            Alive = false;
            this.DieNoExplosion(EnumDespawnReason.PickedUp);
        }

        /// <summary>
        /// Same steps as the v1 converter, with the item fixed to the v3 item.
        /// </summary>
        public override void ConvertMachineToItemV3(EntityPlayer playerIn)
        {
            playerIn.TryUnmount();

            if (engineon1Sound != null)
            {
                engineon1Sound.Dispose();
            }

            if (engineon2Sound != null)
            {
                engineon2Sound.Dispose();
            }

            if (upgrade1Sound != null)
            {
                upgrade1Sound.Dispose();
            }

            if (upgrade2Sound != null)
            {
                upgrade2Sound.Dispose();
            }

            if (brokenSound != null)
            {
                brokenSound.Dispose();
            }

            ItemStack itemstack = new ItemStack(World.GetItem(new AssetLocation("pelvirio:machineflyingairshipv3")), 1);

            itemstack.Attributes.SetString("vc-machine-visual-stored-name", this.WatchedAttributes.GetString("vc-machine-visual-stored-name"));

            itemstack.Attributes.SetBool("vc-machine-status-broken", this.WatchedAttributes.GetBool("vc-machine-status-broken"));
            itemstack.Attributes.SetBool("vc-machine-status-autorun", this.WatchedAttributes.GetBool("vc-machine-status-autorun"));

            itemstack.Attributes.SetInt("vc-machine-tier-frame", this.WatchedAttributes.GetInt("vc-machine-tier-frame"));
            itemstack.Attributes.SetInt("vc-machine-tier-engine", this.WatchedAttributes.GetInt("vc-machine-tier-engine"));
            itemstack.Attributes.SetInt("vc-machine-tier-module", this.WatchedAttributes.GetInt("vc-machine-tier-module"));

            itemstack.Attributes.SetInt("vc-machine-fuel-burntimeactive", WatchedAttributes.GetInt("vc-machine-fuel-burntimeactive"));
            itemstack.Attributes.SetInt("vc-machine-fuel-burntimetotal", WatchedAttributes.GetInt("vc-machine-fuel-burntimetotal"));
            itemstack.Attributes.SetInt("vc-machine-fuel-energyactive", this.WatchedAttributes.GetInt("vc-machine-fuel-energyactive"));
            itemstack.Attributes.SetInt("vc-machine-fuel-durabilityactive", this.WatchedAttributes.GetInt("vc-machine-fuel-durabilityactive"));

            itemstack.Attributes.SetInt("vc-machine-visual-model-frame", this.WatchedAttributes.GetInt("vc-machine-visual-model-frame"));
            itemstack.Attributes.SetInt("vc-machine-visual-model-engine", this.WatchedAttributes.GetInt("vc-machine-visual-model-engine"));
            itemstack.Attributes.SetInt("vc-machine-visual-model-module", this.WatchedAttributes.GetInt("vc-machine-visual-model-module"));
            itemstack.Attributes.SetInt("vc-machine-visual-model-base", this.WatchedAttributes.GetInt("vc-machine-visual-model-base"));

            itemstack.Attributes.SetInt("vc-machine-visual-texture-frame", this.WatchedAttributes.GetInt("vc-machine-visual-texture-frame"));
            itemstack.Attributes.SetInt("vc-machine-visual-texture-engine", this.WatchedAttributes.GetInt("vc-machine-visual-texture-engine"));
            itemstack.Attributes.SetInt("vc-machine-visual-texture-module", this.WatchedAttributes.GetInt("vc-machine-visual-texture-module"));
            itemstack.Attributes.SetInt("vc-machine-visual-texture-base", this.WatchedAttributes.GetInt("vc-machine-visual-texture-base"));

            if (this.inventory[0].Empty == false)
            {
                itemstack.Attributes.SetString("vc-gooditemname", this.inventory[0].Itemstack.GetName());
                itemstack.Attributes.SetInt("vc-gooditemsize", this.inventory[0].Itemstack.StackSize);
                itemstack.Attributes.SetString("vc-nameslot0", this.inventory[0].Itemstack.Collectible.Code.Domain + ":" + this.inventory[0].Itemstack.Collectible.Code.Path);
                itemstack.Attributes.SetItemstack("vc-invslot0", this.inventory[0].Itemstack);
            }

            this.World.SpawnItemEntity(itemstack, this.MountPosition, null);
            int[] storageSlots = new int[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16, 17, 18, 19, 20, 21, 22, 23, 24, 25, 26, 27, 28, 29, 30, 31, 32 };
            this.inventory.DropSlots(MountPosition, storageSlots);

            //Not show message for other players
            AllowDespawn = true;
            Alive = false;
            this.DieNoExplosion(EnumDespawnReason.PickedUp);
        }

        /// <summary>
        /// Creates the machineInventory tree from the current inventory only on the first call.
        /// Later calls return the stored tree as it is, without serializing the inventory again, so
        /// changes made after that first call are not reflected in it.
        /// </summary>
        ITreeAttribute GetOrCreateMachineInventory()
        {
            if (!WatchedAttributes.HasAttribute("machineInventory"))
            {
                ITreeAttribute tree = new TreeAttribute();
                this.inventory.ToTreeAttributes(tree);
                WatchedAttributes["machineInventory"] = tree;
            }

            return WatchedAttributes["machineInventory"] as ITreeAttribute;
        }

        #endregion

        #region Map/Map/Normal-Movement

        /// <summary>
        /// Lowers ServerPos.Motion.Y by gravity plus an extra term that is positive only while
        /// falling: 0.015 × the downward speed, for example 0.015 at Motion.Y = −1. A broken
        /// machine falls with a ×4 factor and a working one with ×2. Feet in liquid cut the pull to
        /// a third.
        /// </summary>
        protected void ApplyMachineGravity(float dt)
        {
            if (IsBroken())
            {
                ServerPos.Motion.Y -= (GlobalConstants.GravityPerSecond + Math.Max(0.0f, -0.015f * ServerPos.Motion.Y)) * (FeetInLiquid ? 0.33f : 1f) * dt * 4.0;
            }
            else
            {
                ServerPos.Motion.Y -= (GlobalConstants.GravityPerSecond + Math.Max(0.0f, -0.015f * ServerPos.Motion.Y)) * (FeetInLiquid ? 0.33f : 1f) * dt * 2.0;
            }
        }

        #endregion
    }
}
