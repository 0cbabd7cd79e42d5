/*
 * Runs a fuel-burning machine entity on top of EntityMachineBaseVC and keeps all of its state in
 * WatchedAttributes. Three tick listeners drive it. Every 500 ms the fuel logic counts down burn
 * time, refuels from inventory slot 0 while mounted, and rolls for breakdown issues when
 * durability is low. Two 1000 ms listeners add energy and wear down durability once every 30 calls
 * while fuel is burning. OnGameTick then acts on the results: it stops engine sounds, plays the
 * issue picked by the fuel logic, kills the entity when durability reaches zero and emits exhaust
 * smoke on the client.
 */
using System;
using System.Linq;
using System.IO;
using Vintagestory.API;
using Vintagestory.API.Server;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Client;
using Vintagestory.API.Util;
using Vintagestory.API.Config;
using Vintagestory.GameContent;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using pelvirio;
using pelvirio.src.common.entity;
using System.Security.Cryptography;

namespace pelvirio.src.common.entity
{
    class EntityMachineFuelVC : EntityMachineBaseVC
    {
        // Machine Properties //
        private int applyenergy = 0; //for ticking fuel
        /// <summary>
        /// Counts durability calls while burning; when it reaches 30, one point of durability is
        /// taken and the count restarts. applyenergy does the same for energy.
        /// </summary>
        private int applydurability = 0; //for ticking fuel
        /// <summary>
        /// Each kind of issue has its own counter of fuel calls made at low durability. Rolls for
        /// that issue only start once its counter passes a lower threshold, the issue is forced
        /// once the counter passes a higher one, and the counter returns to zero when the issue
        /// fires.
        /// </summary>
        private int applyissues1 = 0; // for ticking MINOR issues
        private int applyissues2 = 0; // for ticking MAJOR issues
        private int applyissues3 = 0; // for ticking KICKBACK issues

        Random random = new Random(); // initialize random variable

        /// <summary>
        /// Handles returned by RegisterGameTickListener, kept so OnEntityDespawn can unregister
        /// exactly the listeners this instance added.
        /// </summary>
        private long fuelListenerId = 0;
        private long energyListenerId = 0;
        private long durabilityListenerId = 0;

        public EntityMachineFuelVC() : base()
        {

        }

        public override void Initialize(EntityProperties properties, ICoreAPI api, long InChunkIndex3d)
        {
            base.Initialize(properties, api, InChunkIndex3d);

            // Fuel ticks twice as often as energy and durability, so burn time counts in
            // half-second units while the other two count seconds. The listeners are registered on
            // whichever side Initialize runs, so each side keeps its own counters.
            fuelListenerId = api.World.RegisterGameTickListener(MainFuelLogic, 500);
            energyListenerId = api.World.RegisterGameTickListener(MainEnergyLogic, 1000);
            durabilityListenerId = api.World.RegisterGameTickListener(MainDurabilityLogic, 1000);
        }

        public override void OnEntityDespawn(EntityDespawnData despawn)
        {
            base.OnEntityDespawn(despawn);

            Api.World.UnregisterGameTickListener(fuelListenerId);
            Api.World.UnregisterGameTickListener(energyListenerId);
            Api.World.UnregisterGameTickListener(durabilityListenerId);
        }

        /// <summary>  
        /// Called when entity has been spawned. Only called on server.
        /// </summary>      
        public override void OnEntitySpawn()
        {
            base.OnEntitySpawn();

            // Defaults are only written for attributes that are absent, so values already stored
            // on the entity survive. A fresh machine starts with no burn time and no energy, 100
            // of 100 durability, a burn-time total of 60 and an energy capacity of 50.
            if (World.Api.Side == EnumAppSide.Server)
            {
                // SETUP VALUES
                //
                if (!WatchedAttributes.HasAttribute("vc-machine-fuel-burntimeactive")) // checks for burning fuel
                {
                    WatchedAttributes.SetInt("vc-machine-fuel-burntimeactive", 0);
                }
                if (!WatchedAttributes.HasAttribute("vc-machine-fuel-burntimetotal")) // checks for total burn time
                {
                    WatchedAttributes.SetInt("vc-machine-fuel-burntimetotal", 60);
                }
                if (!WatchedAttributes.HasAttribute("vc-machine-fuel-energyactive")) // checks for active energy
                {
                    WatchedAttributes.SetInt("vc-machine-fuel-energyactive", 0);
                }
                if (!WatchedAttributes.HasAttribute("vc-machine-fuel-durabilityactive")) // checks for active durability
                {
                    WatchedAttributes.SetInt("vc-machine-fuel-durabilityactive", 100);
                }
                if (!WatchedAttributes.HasAttribute("vc-machine-fuel-energytotal")) // checks for total energy storage
                {
                    WatchedAttributes.SetInt("vc-machine-fuel-energytotal", 50);
                }
                if (!WatchedAttributes.HasAttribute("vc-machine-fuel-durabilitytotal")) // checks for total durability storage
                {
                    WatchedAttributes.SetInt("vc-machine-fuel-durabilitytotal", 100);
                }
                // Unlike the keys above, these two are reset to 0 on every spawn.
                WatchedAttributes.SetInt("vc-machine-fuel-energyincrease",0);
                WatchedAttributes.SetInt("vc-machine-fuel-durabilitydecrease",0);
            }
        }

        /// <summary>  
        /// Called after the entity has been initialized either from a new spawn or after being loaded from the savegame
        /// </summary>
        public override void OnEntityLoaded()
        {
            base.OnEntityLoaded();
        }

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

        public override void OnGameTick(float dt)
        {
            base.OnGameTick(dt);

            // Engine sounds stop whenever the machine is off, has no burn time left or is broken.
            // The burn-time test is the same check IsBurningFuel makes, written inline.
            if(!IsPoweredOn() || !(WatchedAttributes.GetInt("vc-machine-fuel-burntimeactive", 0) != 0) || IsBroken())
            {
                if(engineon1Sound != null)
                {
                    engineon1Sound.Stop();
                }
                if(engineon2Sound != null)
                {
                    engineon2Sound.Stop();
                }
            }

            // Issue codes written by the fuel logic are only acted on while the machine is
            // running. A code set just before the fuel runs out waits until the machine burns
            // again.
            if(IsPoweredOn() && IsBurningFuel())
            {
                TriggeredIssues(dt);
            }

            // A machine whose durability has worn to 0 is killed here, but only while it is not
            // already broken.
            if (GetDurabilityActive() == 0 && !IsBroken())
            {
                Die();
            }

            // SMOKE PARTICLES//
            if(IsPoweredOn() && IsBurningFuel() && Api.Side == EnumAppSide.Client)
            {
                particlesSmokeRunning.MinSize = 0.25f;
                particlesSmokeRunning.MaxSize = 0.5f;
                particlesSmokeRunning.MinQuantity = 1f;

                // offsetX and offsetZ work out to sin(yaw) and cos(yaw). With horiOffset 0 the
                // point sits 0.8 away along the negated yaw direction and 1.1 up, so at yaw 0 the
                // smoke spawns at (X - 0.8, Y + 1.1, Z).
                double offsetX = Math.Cos(Math.PI / 2 - Pos.Yaw);
                double offsetZ = Math.Sin(Math.PI / 2 - Pos.Yaw);

                double horiOffset = 0.0;
                double backOffset = 0.8;

                Vec3d vec = Pos.XYZ.Add(horiOffset * offsetX - backOffset * offsetZ, 1.1f, horiOffset * offsetZ + backOffset * offsetX);

                SpawnRunningSmokeParticles(World, vec);
            }
        }

        // FUEL SYSTEM //
        /// <summary>
        /// Main fuel system of entity 
        /// </summary>
        /// <param name="dt"></param>
        private void MainFuelLogic(float dt)
        {
            // Every step is gated on IsFuelNeeded, which this class fixes to true. A broken
            // machine has its burn time cleared and its powered status switched off, so whatever
            // fuel was burning is discarded.
            if (IsFuelNeeded())
            {
                if (!IsBroken())
                {
                    if (IsPoweredOn())
                    {
                        InitiateFuelSystem();
                    }
                }
                else
                {
                    if (WatchedAttributes.GetInt("vc-machine-fuel-burntimeactive", 0) > 0)
                    {
                        WatchedAttributes.SetInt("vc-machine-fuel-burntimeactive", 0);
                    }
                    if (IsPoweredOn())
                    {
                        WatchedAttributes.SetBool("vc-machine-status-powered", false);
                    }
                }
            }
        }

        public void InitiateFuelSystem()
        {
            // Burn time drops by one per 500 ms call, and a value of 1 or less is snapped to 0
            // first so the refuel branch below runs in the same call. Example: a burn time of 4
            // goes 4→3→2→1, then the next call sets 0 and takes the next item, giving 3
            // decrementing calls.
            if (WatchedAttributes.GetInt("vc-machine-fuel-burntimeactive", 0) <= getBaseFuelTick())
				{
                    WatchedAttributes.SetInt("vc-machine-fuel-burntimeactive", 0);
            }
            if (IsPoweredOn())
            {
                if (IsBurningFuel())
                {
                    WatchedAttributes.SetInt("vc-machine-fuel-burntimeactive", WatchedAttributes.GetInt("vc-machine-fuel-burntimeactive", 0) - getBaseFuelTick());

                    // Trigger issues when using fuel
                    //
                    if (World.Side == EnumAppSide.Server)
                    {
                        // Issue rolls run only on the server and only as durability falls: at 20
                        // or below the minor and kickback counters advance, and at 10 or below the
                        // major one does too. Kickback is rolled last, so if several fire in one
                        // call its code 3 overwrites the others.
                        if (!(GetDurabilityActive() > 20))
                        {
                            MinorMachineIssues();
                        }
                        if (!(GetDurabilityActive() > 10))
                        {
                            MajorMachineIssues();
                        }
                        if (!(GetDurabilityActive() > 20))
                        {
                            KickbackMachineIssues();
                        }
                    }
                    // Broken smoke spawns on both sides whenever durability is 10 or less, at a
                    // fixed offset from the entity rather than along its yaw.
                    if (!(GetDurabilityActive() > 10))
                    {
                        particlesSmoke.MinSize = 0.25f;
                        particlesSmoke.MaxSize = 0.5f;
                        particlesSmoke.MinQuantity = 5f;

                        Vec3d vec = Pos.XYZ.Add(-0.5, 0.5, -0.5);

                        SpawnBrokenSmokeParticles(World, vec);
                    }
                    // END
                }

                if (!IsBurningFuel())
                {
                    // Refuelling needs a rider, a non-empty slot 0 and the server side; without a
                    // rider the burn time stays at 0 and the machine idles.
                    if (MountedBy != null && !inventory[0].Empty && World.Side == EnumAppSide.Server)
                    {
                        ItemStack consumeitemstack = inventory[0].Itemstack;
                        WatchedAttributes.SetInt("vc-machine-fuel-burntimeactive", GetItemBurnTime(consumeitemstack)); //sets burn time based off fuel type
                        WatchedAttributes.SetInt("vc-machine-fuel-burntimetotal", GetItemBurnTime(consumeitemstack)); //sets the max burn time in case a config value is changed to insure recalculation of gauges

                        ItemStack itemstack = inventory[0].Itemstack;
                        // One item is used per refill. When the stack hits 0 the slot is emptied,
                        // and MarkDirty flags the change to the slot.
                        itemstack.StackSize -= 1;

                        if (!(itemstack.StackSize > 0))
                        {
                            itemstack = null;
                            inventory[0].TakeOutWhole();
                        }
                        inventory[0].MarkDirty();
                    }
                }
            }
        }

        public bool IsBurningFuel()
        {
            // True only when the machine is powered and burn time is above 0; when it is off the
            // result is false whatever burn time is stored.
            if (IsPoweredOn())
            {
                if (WatchedAttributes.GetInt("vc-machine-fuel-burntimeactive", 0) > 0)
                {
                    return true;
                }
            }
            else return false;
            return false;
        }

        public bool IsItemFuel(ItemStack stack)
        {
            // Any stack with a positive burn time counts as fuel, so this follows the item list in
            // GetItemBurnTime.
            return GetItemBurnTime(stack) > 0;
        }

        // ALTER THIS FOR WHAT ITEM AND BURN TIME YOU WANT 
        // THIS ONJECT MUST BE AN INHERITANCE OF THIS OBJECT TO USE THIS FUEL SYSTEM
        public override int GetItemBurnTime(ItemStack stack)
        {
            // A null stack gives a burn time of 0.
            if (stack == null)
            {
                return 0;
            }

            // Each listed item returns twice its configured value. Since the fuel logic subtracts
            // 1 every 500 ms, a config value of 40 gives 80, which burns for about 40 seconds (79
            // decrementing calls before the refill).
            Item item = stack.Item;

            //charcoal
            if (item == Api.World.GetItem(new AssetLocation("game:charcoal"))) return PelviRio.config.Charcoal_MaxBurnTime * 2;
            //lignite
            if (item == Api.World.GetItem(new AssetLocation("game:ore-lignite"))) return PelviRio.config.Browncoal_MaxBurnTime * 2;
            //bituminouscoal
            if (item == Api.World.GetItem(new AssetLocation("game:ore-bituminouscoal"))) return PelviRio.config.Blackcoal_MaxBurnTime * 2;
            //anthracite
            if (item == Api.World.GetItem(new AssetLocation("game:ore-anthracite"))) return PelviRio.config.Anthracite_MaxBurnTime * 2;
            //coke
            if (item == Api.World.GetItem(new AssetLocation("game:coke"))) return PelviRio.config.Coke_MaxBurnTime * 2;
            //machinepellets
            if (item == Api.World.GetItem(new AssetLocation("pelvirio:machinepellets"))) return PelviRio.config.MachinePellets_MaxBurnTime * 2;

            return 0;
        }

        // ENERGY GENERATOR SYSTEM //
        /// <summary>
        /// Main energy system of entity.
        /// Manages the energy aspect of the blockentity
        /// </summary>
        /// <param name="dt"></param>
        private void MainEnergyLogic(float dt)
        {
            // Energy is only added while the machine is powered, unbroken and below capacity, and
            // because each step adds 1 it stops exactly at the total. Breaking resets the 30-call
            // counter, so the next energy step needs a full count again.
            if (IsFuelNeeded())
            {
                if (!IsBroken())
                {
                    if (IsPoweredOn())
                    {
                        if (WatchedAttributes.GetInt("vc-machine-fuel-energyactive", 0) < WatchedAttributes.GetInt("vc-machine-fuel-energytotal", 0))
                        {
                            InitiateEnergySystem();
                        }
                    }
                }
                else
                {
                    applyenergy = 0;
                }
            }
        }

        /// <summary>
        /// Initiate the energy system after a full machine has been constructed
        /// </summary>
        public void InitiateEnergySystem()
        {
            if (IsBurningFuel())
            {
                // The counter is checked before it is incremented. Starting from 0, the first
                // point is added on call 31 and then every 30 calls, about every 30 s at 1000 ms.
                // A default capacity of 50 therefore fills after roughly 25 minutes of burning (31
                // + 49 × 30 seconds).
                if (applyenergy == 30)
                {
                    applyenergy %= 30;
                    WatchedAttributes.SetInt("vc-machine-fuel-energyactive", WatchedAttributes.GetInt("vc-machine-fuel-energyactive", 0) + getBaseEnergyTick());
                }
                applyenergy += 1;
            }
        }


        // DURABILITY SYSTEM //
        /// <summary>
        /// Durability system of entity to manage with "main logic tick function"
        /// </summary>
        /// <param name="dt"></param>
        private void MainDurabilityLogic(float dt)
        {
            // Wear is applied only on the server, and only while the machine is powered, not
            // broken and has durability above 0.
            if (IsFuelNeeded())
            {
                if (!IsBroken())
                {
                    if (IsPoweredOn() && World.Side == EnumAppSide.Server)
                    {
                        if (WatchedAttributes.GetInt("vc-machine-fuel-durabilityactive", 0) > 0)
                        {
                            InitiateDurabilitySystem();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Durability of the machine lowers with constant fuel usage.
        /// Sort of like wear.
        /// </summary>
        public void InitiateDurabilitySystem()
        {
            // A durability of 1 or less is snapped to 0 before the burning check, so the last
            // point is removed even while the machine is not burning; OnGameTick then kills the
            // entity.
            if (WatchedAttributes.GetInt("vc-machine-fuel-durabilityactive", 0) <= getBaseDurabilityTick())
				{
                WatchedAttributes.SetInt("vc-machine-fuel-durabilityactive", 0);
            }

            if (IsBurningFuel())
            {
                // This uses the same 30-call cadence as energy. Starting from 100, durability
                // drops one point about every 30 s of burning and reaches 20, where issue rolls
                // begin, after roughly 40 minutes.
                if (applydurability == 30)
                {
                    applydurability %= 30;
                    WatchedAttributes.SetInt("vc-machine-fuel-durabilityactive", WatchedAttributes.GetInt("vc-machine-fuel-durabilityactive", 0) - getBaseDurabilityTick());
                }
                applydurability += 1;
            }
        }

        public override int GetEnergyActive()
        {
            return WatchedAttributes.GetInt("vc-machine-fuel-energyactive", 0);
        }

        public override int GetDurabilityActive()
        {
            return WatchedAttributes.GetInt("vc-machine-fuel-durabilityactive", 0);
        }

        // GET METHODS FOR HOW FAST THE MAIN LOGICS SHOULD TICK BY
        // THIS IS TO HELP BALANCE OUT YOUR MULTIBLOCK
        /// <summary>
        /// Returns the value of the energy/fuel tick
        /// </summary>
        /// <returns></returns>
        protected int getBaseFuelTick()
		{
            // Each base tick is the amount taken or added per step. Raising one speeds up that
            // system without changing how often its listener fires.
            int baseFuelTick = 1;
            return baseFuelTick;
		}

        /// <summary>
        /// Returns the value of the energy tick
        /// </summary>
        /// <returns></returns>
        protected int getBaseEnergyTick()
        {
            int baseEnergyTick = 1;
            return baseEnergyTick;
        }

        /// <summary>
        /// Returns the value of the durability tick
        /// </summary>
        /// <returns></returns>
        protected int getBaseDurabilityTick()
        {
            int baseDurabilityTick = 1;
            return baseDurabilityTick;
        }

        public override string MachineType()
        {
            return Lang.Get("pelvirio:entityfuel-machinetype");
        }

        public override string MachineVariant()
        {
            return "";
        }

        /// <summary>
        /// Determines whether this machine should use fuel or not
        /// If set to true the machine will use fuel
        /// If set to false the machine will not use fuel and be operational 
        /// </summary>
        /// <returns></returns>
        protected override bool IsFuelNeeded()
        {
            // Returning true enables all three main logics, since each checks this first.
            return true;
        }

        protected bool PoweredAndHasFuel()
        {
            // Gives the same result as IsBurningFuel, which already requires power.
            if(IsBurningFuel() && IsPoweredOn())
            {
                return true;
            }
            else return false;
        }

        protected void TriggeredIssues(float dt)
        {
            // Codes 1, 2 and 3 map to the minor, major and kickback handlers, and each code is
            // cleared to 0 after its handler runs. The checks run in sequence, but once a code is
            // cleared the later checks read 0, so at most one handler runs per call.
            if(GetTriggeredIssue() == 1)
            {
                TIMinorIssues(dt);
                WatchedAttributes.SetInt("vc-machine-status-triggerissue", 0);
            }
            if (GetTriggeredIssue() == 2)
            {
                TIMajorIssues();
                WatchedAttributes.SetInt("vc-machine-status-triggerissue", 0);
            }
            if (GetTriggeredIssue() == 3)
            {
                TIKickbackIssues(dt);
                WatchedAttributes.SetInt("vc-machine-status-triggerissue", 0);
            }
        }

        protected int GetTriggeredIssue()
        {
            return WatchedAttributes.GetInt("vc-machine-status-triggerissue", 0);
        }

        protected void MinorMachineIssues()
        {
            if (applyissues1 > 20)
            {
                // Rolls begin on the 22nd call, when the counter is above 20. Each roll succeeds
                // on 0 to 10 out of 0 to 99, an 11% chance, and the issue is forced once the
                // counter passes 35. At 500 ms per call, a minor issue fires roughly every 11 to
                // 19 seconds at low durability.
                if (random.Next(0, 100) <= 10 || applyissues1 > 35)
                {
                    applyissues1 = 0;
                    WatchedAttributes.SetInt("vc-machine-status-triggerissue", 1);
                }
            }
            applyissues1++;
        }

        protected void MajorMachineIssues()
        {
            if (applyissues2 > 20)
            {
                // The schedule matches the minor issue, except the roll draws from 0 to 100,
                // giving 11 chances in 101.
                if (random.Next(0, 101) <= 10 || applyissues2 > 35)
                {
                    applyissues2 = 0;
                    WatchedAttributes.SetInt("vc-machine-status-triggerissue", 2);
                }
            }
            applyissues2++;
        }

        protected void KickbackMachineIssues()
        {
            if (applyissues3 > 5)
            {
                // Kickback rolls sooner and more often: from the 7th call it has a 71% chance (0
                // to 70 of 0 to 99), and it is forced once the counter passes 20.
                if (random.Next(0, 100) <= 70 || applyissues3 > 20)
                {
                    applyissues3 = 0;
                    WatchedAttributes.SetInt("vc-machine-status-triggerissue", 3);
                }
            }
            applyissues3++;
        }
        protected void TIMinorIssues(float dt)
        {
            // Minor and major issues differ only in which code selected them; both just play the
            // broken sound on the client.
            if (Api.Side == EnumAppSide.Client)
            {
                brokenSound.Start();
            }
        }
        protected void TIMajorIssues()
        {
            if (Api.Side == EnumAppSide.Client)
            {
                brokenSound.Start();
            }
        }
        protected void TIKickbackIssues(float dt)
        {
            if (Api.Side == EnumAppSide.Client)
            {
                brokenSound.Start();
            }
            // Kickback pushes the entity only while forward input is held. The push reuses the
            // normal movement formula: engine tiers 1, 2 and 3 scale the speed by 1.5, 2 and 2.5,
            // and the result is then multiplied by 8.
            if (WatchedAttributes.GetBool("vc-machine-input-forward", false))
            {
                // The block just below the entity's position supplies DragMultiplier, which sets
                // how far motionDelta moves toward the new walk vector in one call.
                Block liquidBlock = World.BlockAccessor.GetBlock((int)Pos.X, (int)(Pos.Y - 0.05f), (int)Pos.Z);

                //MOVEMENT SPEED
                double movespeed = (double)dt * GlobalConstants.BaseMoveSpeed * controls.MovespeedMultiplier * GlobalConstants.OverallSpeedMultiplier;
                if (GetTierEngine() == 1)
                {
                    movespeed = movespeed + (movespeed * 0.5);
                }
                else if (GetTierEngine() == 2)
                {
                    movespeed = movespeed + (movespeed * 1);
                }
                else if (GetTierEngine() == 3)
                {
                    movespeed = movespeed + (movespeed * 1.5);
                }

                double forwardSpeed = movespeed * 8.0;
                double strafeSpeed = 0.0;

                double offsetX = Math.Cos(Math.PI / 2 - ServerPos.Yaw);
                double offsetZ = Math.Sin(Math.PI / 2 - ServerPos.Yaw);

                // This uses the same yaw formula as the smoke offset with strafe 0, so at yaw 0
                // the walk vector is (-forwardSpeed, 0, 0).
                controls.WalkVector.Set(strafeSpeed * offsetX - forwardSpeed * offsetZ, 0.0, strafeSpeed * offsetZ + forwardSpeed * offsetX);

                float basespeed = 0.3f;
                double slipperyness = GetWalkSpeedMultiplier(basespeed);
                // Each horizontal axis blends toward the walk vector: with drag 1, motionDelta
                // becomes WalkVector times slipperyness, and with drag 0.5 it moves halfway there.
                // Y is set to 0, so kickback adds no vertical motion.
                motionDelta.Set(motionDelta.X + (controls.WalkVector.X * slipperyness - motionDelta.X) * liquidBlock.DragMultiplier, 0.0, motionDelta.Z + (controls.WalkVector.Z * slipperyness - motionDelta.Z) * liquidBlock.DragMultiplier);
                ServerPos.Motion.Add(motionDelta.X, 0.0, motionDelta.Z);

                controls.CalcMovementVectors(ServerPos, dt);
            }
            // The anvil sound plays on either side for every kickback, heard within 16 blocks at
            // volume 0.2, whether or not forward input moved the entity.
            World.PlaySoundAt(new AssetLocation("sounds/block/anvil1"), SidedPos.XYZ.X, SidedPos.XYZ.Y, SidedPos.XYZ.Z, null, false, 16f, 0.2f);
        }
    }
}
