/*
 * Forms the common base of the mod's rideable machines: one seat, a 33-slot inventory and machine
 * state kept in watched attributes. Initialize builds the inventory on both sides and fills it
 * from the "machineInventory" attribute. After that the server rewrites this attribute on each
 * slot change, and the client reloads from it whenever the attribute changes; this is how the
 * client sees fuel and storage. Power, breakage, tiers, models and the upgrade event are read from
 * watched attributes. On the client these values choose the sounds that play. Subclasses supply
 * energy, durability, burn time, the fuel need and the type names.
 */
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using pelvirio.src.client;
using pelvirio.src.common.entity.inventory;
using pelvirio.src.system;

namespace pelvirio.src.common
{
    /// <summary>
    /// DidMount and DidUnmount keep MountedBy up to date, and OnInteract and MachineMovementHandler
    /// both read it.
    /// </summary>
    public abstract class EntityMachineBaseVC : EntityAgent, IMountable
    {
        /// <summary>
        /// If the seat is occupied, the agent entity in the seat
        /// </summary>
        public EntityAgent MountedBy;

        /// <summary>
        /// Slot 0 takes the fuel, slots 1 to 32 are the storage
        /// </summary>
        public InventoryGeneric inventory;

        public ILoadedSound engineon1Sound;
        public ILoadedSound engineon2Sound;
        public ILoadedSound upgrade1Sound;
        public ILoadedSound upgrade2Sound;
        public ILoadedSound brokenSound;

        public SimpleParticleProperties particlesSmoke;
        public SimpleParticleProperties particlesSmokeRunning;

        public Vec3d motionDelta = new Vec3d();

        /// <summary>
        /// The client creates this dialog the first time the rider interacts with the machine, and
        /// reuses it after that.
        /// </summary>
        GuiDialogMachine dialog;

        public EntityMachineBaseVC()
        {
            // The machine is kept in the world instead of being despawned like other entities.
            AllowDespawn = false;
        }

        public override void Initialize(EntityProperties properties, ICoreAPI api, long InChunkIndex3d)
        {
            base.Initialize(properties, api, InChunkIndex3d);

            // Slot 0 is built as an ItemSlotFuelInput and slots 1 to 32 as storage. The EntityId
            // is the instance id, so each machine gets its own inventory id.
            inventory = new InventoryGeneric(33, "vc-machine-inventory", EntityId.ToString(), api, (id, self) => id == 0 ? (ItemSlot)new ItemSlotFuelInput(self) : new ItemSlotStorage(self));

            // Restores the contents from the attribute, which holds the saved inventory and, on
            // the client, the copy synced from the server.
            if (WatchedAttributes.HasAttribute("machineInventory"))
            {
                inventory.FromTreeAttributes(WatchedAttributes.GetTreeAttribute("machineInventory"));
            }

            if (api.Side == EnumAppSide.Server)
            {
                // the client copy follows the server's inventory
                inventory.SlotModified += (slotid) =>
                {
                    ITreeAttribute tree = new TreeAttribute();
                    inventory.ToTreeAttributes(tree);
                    WatchedAttributes["machineInventory"] = tree;
                };
            }
            else
            {
                // The client does not track slot changes itself; it reloads the whole inventory
                // each time the server's tree arrives.
                WatchedAttributes.RegisterModifiedListener("machineInventory", () => inventory.FromTreeAttributes(WatchedAttributes.GetTreeAttribute("machineInventory")));

                IClientWorldAccessor world = (IClientWorldAccessor)api.World;
                // DisposeOnFinish is false so that each sound stays loaded and can be started
                // again. The two engine sounds loop until they are stopped.
                engineon1Sound = world.LoadSound(new SoundParams() { Location = new AssetLocation("pelvirio:sounds/machine/engineon1.ogg"), ShouldLoop = true, DisposeOnFinish = false });
                engineon2Sound = world.LoadSound(new SoundParams() { Location = new AssetLocation("pelvirio:sounds/machine/engineon2.ogg"), ShouldLoop = true, DisposeOnFinish = false });
                upgrade1Sound = world.LoadSound(new SoundParams() { Location = new AssetLocation("pelvirio:sounds/machine/upgrade1.ogg"), DisposeOnFinish = false });
                upgrade2Sound = world.LoadSound(new SoundParams() { Location = new AssetLocation("pelvirio:sounds/machine/upgrade2.ogg"), DisposeOnFinish = false });
                brokenSound = world.LoadSound(new SoundParams() { Location = new AssetLocation("pelvirio:sounds/machine/broken.ogg"), DisposeOnFinish = false });
            }

            // ToRgba takes alpha first, so both kinds of smoke have alpha 50: dark grey for a
            // broken machine and light grey while it runs. Both rise at 0.3 to 0.8 with no gravity
            // and last 1.5 seconds, and MinPos is set each time they are spawned.
            particlesSmoke = new SimpleParticleProperties(1, 1, ColorUtil.ToRgba(50, 60, 60, 60), new Vec3d(), new Vec3d(), new Vec3f(-0.2f, 0.3f, -0.2f), new Vec3f(0.2f, 0.8f, 0.2f), 1.5f, 0f, 0.5f, 0.75f, EnumParticleModel.Quad);
            particlesSmokeRunning = new SimpleParticleProperties(1, 1, ColorUtil.ToRgba(50, 220, 220, 220), new Vec3d(), new Vec3d(), new Vec3f(-0.2f, 0.3f, -0.2f), new Vec3f(0.2f, 0.8f, 0.2f), 1.5f, 0f, 0.5f, 0.75f, EnumParticleModel.Quad);
        }

        /// <summary>
        /// Called when entity has been spawned. Only called on server.
        /// Takes the fuel stack and the name that the item and the thrown machine carried.
        /// </summary>
        public override void OnEntitySpawn()
        {
            base.OnEntitySpawn();

            // The thrown machine leaves its fuel under "vc-invslot0". The stack is used only when
            // its item resolves in this world. It is cloned so that the slot and the attribute do
            // not share one object.
            ItemStack fuelstack = WatchedAttributes.GetItemstack("vc-invslot0");
            if (fuelstack != null && fuelstack.ResolveBlockOrItem(World))
            {
                inventory[0].Itemstack = fuelstack.Clone();
                // MarkDirty triggers the server's SlotModified handler, and that handler writes
                // the fuel into "machineInventory" for the clients.
                inventory[0].MarkDirty();
            }

            // Passes null when no name was stored, and SetMachineName writes that value into the
            // nametag.
            SetMachineName(WatchedAttributes.GetString("vc-machine-visual-stored-name", null));
        }

        public override void OnGameTick(float dt)
        {
            base.OnGameTick(dt);

            if (Api.Side == EnumAppSide.Client)
            {
                // engine sounds while it runs
                if (IsPoweredOn() && WatchedAttributes.GetInt("vc-machine-fuel-burntimeactive", 0) != 0 && !IsBroken() && !engineon1Sound.IsPlaying)
                {
                    engineon1Sound.Start();
                    engineon2Sound.Start();
                }

                // event 3, 21 and 31 - repairs, event 41 to 43, 48 and 49 - upgrades
                int triggerevent = WatchedAttributes.GetInt("vc-machine-status-triggerevent", 0);
                // Any nonzero value other than 3, 21 and 31 plays upgrade2Sound. For example, 21
                // plays upgrade1Sound, while 42 and 49 both play upgrade2Sound.
                if (triggerevent != 0)
                {
                    if (triggerevent == 3 || triggerevent == 21 || triggerevent == 31)
                    {
                        upgrade1Sound.Start();
                    }
                    else
                    {
                        upgrade2Sound.Start();
                    }
                    // Resetting the value on the client copy makes the sound play once for each
                    // event received, not on every tick.
                    WatchedAttributes.SetInt("vc-machine-status-triggerevent", 0);
                }
            }
        }

        public override void OnInteract(EntityAgent byEntity, ItemSlot itemslot, Vec3d hitPosition, EnumInteractMode mode)
        {
            // Attacks, interactions by entities that are not players, and sneaking players all get
            // the default entity handling.
            if (mode != EnumInteractMode.Interact || !(byEntity is EntityPlayer) || byEntity.Controls.Sneak)
            {
                base.OnInteract(byEntity, itemslot, hitPosition, mode);
                return;
            }

            // board the machine
            if (MountedBy == null && byEntity.MountedOn == null)
            {
                // Boarding happens only when the seat is free and the player rides nothing else.
                // TryMount calls DidMount, which sets MountedBy, so the same player's next
                // interaction opens the dialog.
                byEntity.TryMount(this);
                return;
            }

            // aboard, open the machine dialog
            if (MountedBy == byEntity && Api.Side == EnumAppSide.Client)
            {
                // This branch runs only on the client; a rider's interaction does nothing on the
                // server.
                ICoreClientAPI capi = (ICoreClientAPI)Api;

                if (dialog == null)
                {
                    dialog = new GuiDialogMachine(inventory, this, capi);
                }
                if (!dialog.IsOpened())
                {
                    // The open-inventory packet goes to the server before the dialog opens. It is
                    // sent only while the dialog is closed, so interacting again with the dialog
                    // open sends nothing.
                    capi.Network.SendPacketClient(capi.World.Player.InventoryManager.OpenInventory(inventory));
                    dialog.TryOpen();
                }
            }
        }

        /// <summary>
        /// The dialog's slot grids send their moves here
        /// </summary>
        public override void OnReceivedClientPacket(IServerPlayer player, int packetid, byte[] data)
        {
            base.OnReceivedClientPacket(player, packetid, data);

            // The dialog's slot moves reach the server here and are applied to this machine's
            // inventory for the player who sent them.
            inventory.InvNetworkUtil.HandleClientPacket(player, packetid, data);
        }

        public void DidMount(EntityAgent entityAgent)
        {
            MountedBy = entityAgent;
        }

        public void DidUnmount(EntityAgent entityAgent)
        {
            // Clears the seat whoever dismounts, because the argument is not checked.
            MountedBy = null;
        }

        /// <summary>
        /// The client sends the rider's controls to the server
        /// </summary>
        public void MachineMovementHandler()
        {
            // Needs a rider, because MountedBy is dereferenced. It sends on the client channel, so
            // it runs on the client.
            EntityControls ridercontrols = MountedBy.Controls;

            // Autorun counts as a forward input, and the Sprint key is used to descend. A rider
            // holding Jump and Sprint together sends both up and down.
            NetworkHandlerVC.clientChannel.SendPacket(new NetworkMessageMachineMovement()
            {
                inputforward = ridercontrols.Forward || WatchedAttributes.GetBool("vc-machine-status-autorun", false),
                inputbackward = ridercontrols.Backward,
                inputturnleft = ridercontrols.Left,
                inputturnright = ridercontrols.Right,
                inputmoveup = ridercontrols.Jump,
                inputmovedown = ridercontrols.Sprint
            });
        }

        /// <summary>
        /// A machine doesn't die: it breaks and stays where it is until it is mended
        /// </summary>
        public override void Die(EnumDespawnReason reason = EnumDespawnReason.Death, DamageSource damageSourceForDeath = null)
        {
            // base.Die is not called, so the entity stays in the world. Clearing power also stops
            // OnGameTick from starting the engine sounds again.
            WatchedAttributes.SetBool("vc-machine-status-broken", true);
            WatchedAttributes.SetBool("vc-machine-status-powered", false);

            if (Api.Side == EnumAppSide.Client)
            {
                brokenSound.Start();
                SpawnBrokenSmokeParticles(World, Pos.XYZ.Add(-0.5, 0.5, -0.5));
            }
        }

        /// <summary>
        /// Removes the machine for good, without the breaking
        /// </summary>
        public void DieNoExplosion(EnumDespawnReason reason)
        {
            // Calls the entity's own Die with no damage source and skips the breaking in the
            // override above.
            base.Die(reason, null);
        }

        public void SetMachineName(string name)
        {
            // The name is written into the "nametag" tree, and marking that path dirty sends it to
            // the clients.
            WatchedAttributes.GetOrAddTreeAttribute("nametag").SetString("name", name);
            WatchedAttributes.MarkPathDirty("nametag");
        }

        public void SetAnimation(string code, int speed)
        {
            // Starts the animation only when it is not already running, so calling this on every
            // tick does not restart it. The speed is stored as a float.
            if (!AnimManager.IsAnimationActive(code))
            {
                AnimManager.StartAnimation(new AnimationMetaData() { Code = code, Animation = code, AnimationSpeed = speed });
            }
        }

        public void SpawnRunningSmokeParticles(IWorldAccessor world, Vec3d pos)
        {
            // Each kind of smoke uses one shared properties object, so the position set here stays
            // in place until the next spawn.
            particlesSmokeRunning.MinPos = pos;
            world.SpawnParticles(particlesSmokeRunning);
        }

        public void SpawnBrokenSmokeParticles(IWorldAccessor world, Vec3d pos)
        {
            particlesSmoke.MinPos = pos;
            world.SpawnParticles(particlesSmoke);
        }

        public bool IsPoweredOn()
        {
            return WatchedAttributes.GetBool("vc-machine-status-powered", false);
        }

        public bool IsBroken()
        {
            return WatchedAttributes.GetBool("vc-machine-status-broken", false);
        }

        public bool IsMachineInAir()
        {
            return !OnGround;
        }

        /// <summary>
        /// Each tier, model and texture value is 0 until the machine's attributes set it.
        /// </summary>
        public int GetTierFrame() { return WatchedAttributes.GetInt("vc-machine-tier-frame", 0); }
        public int GetTierEngine() { return WatchedAttributes.GetInt("vc-machine-tier-engine", 0); }
        public int GetTierModule() { return WatchedAttributes.GetInt("vc-machine-tier-module", 0); }

        public int GetModelFrame() { return WatchedAttributes.GetInt("vc-machine-visual-model-frame", 0); }
        public int GetModelEngine() { return WatchedAttributes.GetInt("vc-machine-visual-model-engine", 0); }
        public int GetModelModule() { return WatchedAttributes.GetInt("vc-machine-visual-model-module", 0); }
        public int GetModelBase() { return WatchedAttributes.GetInt("vc-machine-visual-model-base", 0); }

        public int GetTextureFrame() { return WatchedAttributes.GetInt("vc-machine-visual-texture-frame", 0); }
        public int GetTextureEngine() { return WatchedAttributes.GetInt("vc-machine-visual-texture-engine", 0); }
        public int GetTextureModule() { return WatchedAttributes.GetInt("vc-machine-visual-texture-module", 0); }
        public int GetTextureBase() { return WatchedAttributes.GetInt("vc-machine-visual-texture-base", 0); }

        public abstract int GetEnergyActive();

        public abstract int GetDurabilityActive();

        public abstract int GetItemBurnTime(ItemStack stack);

        public abstract string MachineType();

        public abstract string MachineVariant();

        protected abstract bool IsFuelNeeded();

        /// <summary>
        /// These do nothing unless a subclass overrides them.
        /// </summary>
        public virtual void ConvertMachineToItem(EntityPlayer playerIn) { }
        public virtual void ConvertMachineToItemV0(EntityPlayer playerIn) { }
        public virtual void ConvertMachineToItemV1(EntityPlayer playerIn) { }
        public virtual void ConvertMachineToItemV2(EntityPlayer playerIn) { }
        public virtual void ConvertMachineToItemV3(EntityPlayer playerIn) { }
    }
}
