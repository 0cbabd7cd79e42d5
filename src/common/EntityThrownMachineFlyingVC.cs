/*
 * Turns a thrown machine into a placed airship. The entity falls under gravity, counts game ticks
 * and calls Die once the counter passes 40. Die spawns two smoke bursts on whichever side runs it.
 * On the server it then copies the vc-machine watched attributes into a newly created airship
 * entity, whose type is picked by the item spawn variant, and spawns that entity. The private
 * fields only carry attribute values from the read phase to the write phase inside Die. The
 * particle templates are built in Initialize and changed in Die and the spawn helpers, so
 * Initialize must run before any of those.
 */
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;

namespace pelvirio.src.common
{
    /// <summary>
    /// Agent entity that stands in for a machine in flight; its only lasting effect is the airship
    /// entity it creates when it dies.
    /// </summary>
    public class EntityThrownMachineFlyingVC : EntityAgent
    {
        /// <summary>
        /// Grey smoke template, created in Initialize and reconfigured for each burst by
        /// SpawnParticles1.
        /// </summary>
        public SimpleParticleProperties particlesSmoke1;

        /// <summary>
        /// Second smoke template with the same base settings as particlesSmoke1; SpawnParticles2
        /// gives it a saturated colour.
        /// </summary>
        public SimpleParticleProperties particlesSmoke2;

        /// <summary>
        /// If the seat is occupied, the agent entity in the seat
        /// </summary>
        public EntityAgent MountedBy;

        /// <summary>
        /// If this machine is thrown, this will contain the firing entity
        /// </summary>
        public Entity FiredBy;

        /// <summary>
        /// Called when this machine is thrown, time in ticks before exploding or smth
        /// </summary>
        public int timetolive;

        /// <summary>
        /// Despawning stays off from construction until Die sets AllowDespawn back to true just
        /// before the base death.
        /// </summary>
        public EntityThrownMachineFlyingVC()
        {
            AllowDespawn = false;
        }

        /// <summary>
        /// Always true, so the thrown machine drops while its tick counter runs.
        /// </summary>
        public override bool ApplyGravity { get { return true; } }

        #region VC variables
        // Customizable variables

        private string storedName;
        /// <summary>
        /// These fields start at their defaults (false, 0 or null). Die overwrites each one only
        /// when the matching watched attribute exists, so a missing attribute passes the default on
        /// to the new airship.
        /// </summary>
        private bool isBroken;
        private bool autorunOn;
        private int tierFrame;
        private int tierEngine;
        private int tierModule;
        private int burntimeActive;
        private int burntimeTotal;
        private int energyActive;
        private int energyTotal;
        private int durabilityActive;
        private int durabilityTotal;
        private int modelFrame;
        private int modelEngine;
        private int modelModule;
        private int modelBase;
        private int textureFrame;
        private int textureEngine;
        private int textureModule;
        private int textureBase;
        private int maxAltitude;
        /// <summary>
        /// Item stack read from "vc-invslot0" and written unchanged onto the spawned airship under
        /// the same key.
        /// </summary>
        private ItemStack slot0;
        private string slot0name;
        private string owner;
        /// <summary>
        /// Selects which airship entity type Die creates: 0 to 4 map to v0 to v4, and any other
        /// value falls back to v1.
        /// </summary>
        private int itemspawnvariant;
        /// <summary>
        /// Copied to the airship, and when it is 0 it also forces the airship's active energy and
        /// durability to 200.
        /// </summary>
        private int machinevariant;

        #endregion

        #region Override Base machine methods

        /// <summary>
        /// Runs base initialization first, then strips the display-name behavior and builds the two
        /// smoke templates that Die and the spawn helpers reuse.
        /// </summary>
        public override void Initialize(EntityProperties properties, ICoreAPI api, long InChunkIndex3d)
        {
            base.Initialize(properties, api, InChunkIndex3d);
            // The check keeps RemoveBehavior from being called when the entity type does not
            // define this behavior.
            if (this.HasBehavior("displayname"))
            {
                this.RemoveBehavior(this.GetBehavior("displayname"));
            }

            #region Particle properties
            // Template arguments: quantity 1 to 1, a pale colour with alpha 50, zero position
            // range, velocity between -1.1 and 1.1 on each axis, life 1.5, no gravity, size 0.5 to
            // 0.75, cube model. SizeEvolve shrinks particles quadratically over their life.
            particlesSmoke1 = new SimpleParticleProperties(
                1, 1,
                ColorUtil.ToRgba(50, 220, 220, 220),
                new Vec3d(), new Vec3d(),
                new Vec3f(-1.1f, -1.1f, -1.1f),
                new Vec3f(1.1f, 1.1f, 1.1f),
                1.5f,
                0f,
                .5f,
                .75f,
                EnumParticleModel.Cube
            )
            {
                SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -.6f)
            };
            // Spreads the spawn point by up to 0.1 on each axis, and addLifeLength raises the life
            // to somewhere between 1.5 and 2.0.
            particlesSmoke1.AddPos.Set(.1f, .1f, .1f);
            particlesSmoke1.addLifeLength = .5f;
            particlesSmoke1.RandomVelocityChange = true;
            // Same construction as particlesSmoke1; only the colour set later in SpawnParticles2
            // tells the two apart.
            particlesSmoke2 = new SimpleParticleProperties(
                1, 1,
                ColorUtil.ToRgba(50, 220, 220, 220),
                new Vec3d(), new Vec3d(),
                new Vec3f(-1.1f, -1.1f, -1.1f),
                new Vec3f(1.1f, 1.1f, 1.1f),
                1.5f,
                0f,
                .5f,
                .75f,
                EnumParticleModel.Cube
            )
            {
                SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -.6f)
            };
            particlesSmoke2.AddPos.Set(.1f, .1f, .1f);
            particlesSmoke2.addLifeLength = .5f;
            particlesSmoke2.RandomVelocityChange = true;
            #endregion
        }

        /// <summary>
        /// This override and the ones down to Revive only pass through to the base class and add no
        /// behavior.
        /// </summary>
        public override void OnEntitySpawn()
        {
            base.OnEntitySpawn();
        }

        /// <summary>
        /// Called when the game loads the entity from within a savegame
        /// </summary>
        public override void OnEntityLoaded()
        {
            base.OnEntityLoaded();
        }

        /// <summary>
        /// Called when the entity is to be rebuild, like seat position might have changed
        /// </summary>
        /// <param name="entityShape"></param>
        /// <param name="shapePathForLogging"></param>
        public override void OnTesselation(ref Shape entityShape, string shapePathForLogging)
        {
            base.OnTesselation(ref entityShape, shapePathForLogging);
        }

        public override void OnInteract(EntityAgent byEntity, ItemSlot slot, Vec3d hitPosition, EnumInteractMode mode)
        {
            base.OnInteract(byEntity, slot, hitPosition, mode);
        }

        /// <summary>
        /// Writes and reads nothing beyond the base stream. Die takes machine state from
        /// WatchedAttributes, not from the private fields, so those fields need no serialization
        /// here.
        /// </summary>
        public override void FromBytes(System.IO.BinaryReader reader, bool forClient)
        {
            base.FromBytes(reader, forClient);
        }

        public override void ToBytes(System.IO.BinaryWriter writer, bool forClient)
        {
            base.ToBytes(writer, forClient);
        }

        public override void Revive()
        {
            base.Revive();
        }

        /// <summary>
        /// Each tick adds one to timetolive after the base tick. From 0, the counter reaches 41 on
        /// the 41st tick, and that tick triggers Die.
        /// </summary>
        public override void OnGameTick(float dt)
        {
            base.OnGameTick(dt);
            //If game tick is higher than 40
            timetolive++;
            if (timetolive > 40)
            {
                // Die is called with the default reason, Death, and no damage source.
                Die();
            }
        }

        /// <summary>
        /// Dies, plays a sound and spawn a new item (machine) in the world, trasnferring all the necessary attributes
        /// from this dying entity
        /// </summary>
        /// <param name="reason"></param>
        /// <param name="damageSourceForDeath"></param>
        public override void Die(EnumDespawnReason reason = EnumDespawnReason.Death, DamageSource damageSourceForDeath = null)
        {
            // Enlarges and multiplies the final burst. Because the constructor gave an added
            // quantity of 0, MinQuantity 35 yields 35 particles. SpawnParticles1 and
            // SpawnParticles2 later reset MinSize to 0.2, so only MaxSize and the count set here
            // survive.
            particlesSmoke1.MinSize = .5f;
            particlesSmoke1.MaxSize = 1.5f;
            particlesSmoke1.MinQuantity = 35;

            particlesSmoke2.MinSize = .5f;
            particlesSmoke2.MaxSize = 1.5f;
            particlesSmoke2.MinQuantity = 35;

            // Burst centre is 0.35 forward on Z. The helpers then shift it by -0.25 on X and Z, so
            // the particles start at the entity position plus (-0.25, 0, 0.10).
            var pPos = this.Pos.XYZ.Add(0, 0, .35);

            // Passing final as true skips the helpers' random 20% gate, so both bursts always
            // spawn on death.
            SpawnParticles1(World, pPos, true);
            SpawnParticles2(World, pPos, true);

            // Only the server reads attributes, plays the sound and creates the airship. The
            // particles above and the base death below run on both sides.
            if (World.Api.Side == EnumAppSide.Server)
            {
                //ATTRIBUTE checking
                if (WatchedAttributes.HasAttribute("vc-machine-status-owner"))
                {
                    owner = WatchedAttributes.GetString("vc-machine-status-owner");
                }

                if (WatchedAttributes.HasAttribute("vc-machine-visual-stored-name"))
                {
                    storedName = WatchedAttributes.GetString("vc-machine-visual-stored-name");
                }

                if (WatchedAttributes.HasAttribute("vc-machine-status-broken"))
                {
                    isBroken = WatchedAttributes.GetBool("vc-machine-status-broken", false);
                }

                if (WatchedAttributes.HasAttribute("vc-machine-status-autorun"))
                {
                    autorunOn = WatchedAttributes.GetBool("vc-machine-status-autorun", false);
                }

                //TIER SAVING
                if (WatchedAttributes.HasAttribute("vc-machine-tier-frame"))
                {
                    tierFrame = WatchedAttributes.GetInt("vc-machine-tier-frame", 0);
                }

                if (WatchedAttributes.HasAttribute("vc-machine-tier-engine"))
                {
                    tierEngine = WatchedAttributes.GetInt("vc-machine-tier-engine", 0);
                }

                if (WatchedAttributes.HasAttribute("vc-machine-tier-module"))
                {
                    tierModule = WatchedAttributes.GetInt("vc-machine-tier-module", 0);
                }

                //FUEL
                if (WatchedAttributes.HasAttribute("vc-machine-fuel-burntimeactive"))
                {
                    burntimeActive = WatchedAttributes.GetInt("vc-machine-fuel-burntimeactive", 0);
                }

                if (WatchedAttributes.HasAttribute("vc-machine-fuel-burntimetotal"))
                {
                    burntimeTotal = WatchedAttributes.GetInt("vc-machine-fuel-burntimetotal", 0);
                }

                if (WatchedAttributes.HasAttribute("vc-machine-fuel-energyactive"))
                {
                    energyActive = WatchedAttributes.GetInt("vc-machine-fuel-energyactive", 0);
                }

                if (WatchedAttributes.HasAttribute("vc-machine-fuel-energytotal"))
                {
                    energyTotal = WatchedAttributes.GetInt("vc-machine-fuel-energytotal", 0);
                }

                if (WatchedAttributes.HasAttribute("vc-machine-fuel-durabilityactive"))
                {
                    durabilityActive = WatchedAttributes.GetInt("vc-machine-fuel-durabilityactive", 0);
                }

                if (WatchedAttributes.HasAttribute("vc-machine-fuel-durabilitytotal"))
                {
                    durabilityTotal = WatchedAttributes.GetInt("vc-machine-fuel-durabilitytotal", 0);
                }

                //MODULE
                if (WatchedAttributes.HasAttribute("vc-machine-module-maxaltitude"))
                {
                    maxAltitude = WatchedAttributes.GetInt("vc-machine-module-maxaltitude", 0);
                }

                //SLOT0
                if (WatchedAttributes.HasAttribute("vc-invslot0"))
                {
                    slot0 = WatchedAttributes.GetItemstack("vc-invslot0");
                }

                if (WatchedAttributes.HasAttribute("vc-nameslot0"))
                {
                    slot0name = WatchedAttributes.GetString("vc-nameslot0");
                }

                //MODEL AND TEXTURE SAVING

                if (WatchedAttributes.HasAttribute("vc-machine-visual-model-frame"))
                {
                    modelFrame = WatchedAttributes.GetInt("vc-machine-visual-model-frame", 0);
                }

                if (WatchedAttributes.HasAttribute("vc-machine-visual-model-engine"))
                {
                    modelEngine = WatchedAttributes.GetInt("vc-machine-visual-model-engine", 0);
                }

                if (WatchedAttributes.HasAttribute("vc-machine-visual-model-module"))
                {
                    modelModule = WatchedAttributes.GetInt("vc-machine-visual-model-module", 0);
                }

                if (WatchedAttributes.HasAttribute("vc-machine-visual-model-base"))
                {
                    modelBase = WatchedAttributes.GetInt("vc-machine-visual-model-base", 0);
                }

                if (WatchedAttributes.HasAttribute("vc-machine-visual-texture-frame"))
                {
                    textureFrame = WatchedAttributes.GetInt("vc-machine-visual-texture-frame", 0);
                }

                if (WatchedAttributes.HasAttribute("vc-machine-visual-texture-engine"))
                {
                    textureEngine = WatchedAttributes.GetInt("vc-machine-visual-texture-engine", 0);
                }

                if (WatchedAttributes.HasAttribute("vc-machine-visual-texture-module"))
                {
                    textureModule = WatchedAttributes.GetInt("vc-machine-visual-texture-module", 0);
                }

                if (WatchedAttributes.HasAttribute("vc-machine-visual-texture-base"))
                {
                    textureBase = WatchedAttributes.GetInt("vc-machine-visual-texture-base", 0);
                }

                if (WatchedAttributes.HasAttribute("vc-machine-itemspawn-variant"))
                {
                    itemspawnvariant = WatchedAttributes.GetInt("vc-machine-itemspawn-variant", 0);
                }

                if (WatchedAttributes.HasAttribute("vc-machine-machine-variant"))
                {
                    machinevariant = WatchedAttributes.GetInt("vc-machine-machine-variant", 0);
                }

                // Throw sound played at this entity with no dual-call player, no random pitch and
                // a range of 8.
                World.PlaySoundAt(new AssetLocation("sounds/player/throw"), this, null, false, 8);
                EntityProperties machineType;

                // Example: an itemspawnvariant of 3 loads "pelvirio:entitymachineflyingairshipv3",
                // while 7 or -1 falls through to the v1 type.
                if (itemspawnvariant == 0)
                {
                    machineType = this.World.GetEntityType(new AssetLocation("pelvirio:entitymachineflyingairshipv0"));
                }
                else if (itemspawnvariant == 1)
                {
                    machineType = this.World.GetEntityType(new AssetLocation("pelvirio:entitymachineflyingairshipv1"));
                }
                else if (itemspawnvariant == 2)
                {
                    machineType = this.World.GetEntityType(new AssetLocation("pelvirio:entitymachineflyingairshipv2"));
                }
                else if (itemspawnvariant == 3)
                {
                    machineType = this.World.GetEntityType(new AssetLocation("pelvirio:entitymachineflyingairshipv3"));
                }
                else if (itemspawnvariant == 4)
                {
                    machineType = this.World.GetEntityType(new AssetLocation("pelvirio:entitymachineflyingairshipv4"));
                }
                else
                {
                    machineType = this.World.GetEntityType(new AssetLocation("pelvirio:entitymachineflyingairshipv1"));
                }

                // Builds the airship from the chosen type; it is not yet in the world until
                // SpawnEntity below.
                Entity entityMachine = this.World.ClassRegistry.CreateEntity(machineType);
                // Places the airship at an offset of (-0.25, +0.25, -0.25) from this entity's
                // server position, facing the same yaw.
                entityMachine.ServerPos.SetPos(ServerPos.XYZ.Add(-0.25f, 0.25f, -0.25f));
                entityMachine.ServerPos.Yaw = ServerPos.Yaw;
                // Copies the server position into Pos so both positions agree when the entity is
                // spawned.
                entityMachine.Pos.SetFrom(entityMachine.ServerPos);
                entityMachine.World = World;

                // Owner and stored name are written even when null, so the airship always receives
                // these keys.
                entityMachine.WatchedAttributes.SetString("vc-machine-status-owner", owner);
                entityMachine.WatchedAttributes.SetString("vc-machine-visual-stored-name", storedName);

                entityMachine.WatchedAttributes.SetBool("vc-machine-status-broken", isBroken);
                entityMachine.WatchedAttributes.SetBool("vc-machine-status-autorun", autorunOn);

                entityMachine.WatchedAttributes.SetInt("vc-machine-tier-frame", tierFrame);
                entityMachine.WatchedAttributes.SetInt("vc-machine-tier-engine", tierEngine);
                entityMachine.WatchedAttributes.SetInt("vc-machine-tier-module", tierModule);

                // Active values are copied as read. Energy total and durability total are left out
                // here and are set from the frame tier below.
                entityMachine.WatchedAttributes.SetInt("vc-machine-fuel-burntimeactive", burntimeActive);
                entityMachine.WatchedAttributes.SetInt("vc-machine-fuel-burntimetotal", burntimeTotal);
                entityMachine.WatchedAttributes.SetInt("vc-machine-fuel-energyactive", energyActive);
                entityMachine.WatchedAttributes.SetInt("vc-machine-fuel-durabilityactive", durabilityActive);

                // Totals by frame tier: 0 gives 50 energy and 100 durability, 1 gives 100/133, 2
                // gives 150/166, and 3 gives 200/200. Any other tier value writes neither key.
                if (tierFrame == 0)
                {
                    entityMachine.WatchedAttributes.SetInt("vc-machine-fuel-energytotal", 50);
                    entityMachine.WatchedAttributes.SetInt("vc-machine-fuel-durabilitytotal", 100);
                }
                if (tierFrame == 1)
                {
                    entityMachine.WatchedAttributes.SetInt("vc-machine-fuel-energytotal", 100);
                    entityMachine.WatchedAttributes.SetInt("vc-machine-fuel-durabilitytotal", 133);
                }
                if (tierFrame == 2)
                {
                    entityMachine.WatchedAttributes.SetInt("vc-machine-fuel-energytotal", 150);
                    entityMachine.WatchedAttributes.SetInt("vc-machine-fuel-durabilitytotal", 166);
                }
                if (tierFrame == 3)
                {
                    entityMachine.WatchedAttributes.SetInt("vc-machine-fuel-energytotal", 200);
                    entityMachine.WatchedAttributes.SetInt("vc-machine-fuel-durabilitytotal", 200);
                }

                // Must run after the active values are copied above, because it overwrites both of
                // them with 200 for variant 0.
                if (machinevariant == 0)
                {
                    entityMachine.WatchedAttributes.SetInt("vc-machine-fuel-energyactive", 200);
                    entityMachine.WatchedAttributes.SetInt("vc-machine-fuel-durabilityactive", 200);
                }

                // Remaining module, slot and visual values are copied under the same keys they
                // were read from, so a repeat throw reads them back unchanged.
                entityMachine.WatchedAttributes.SetInt("vc-machine-module-maxaltitude", maxAltitude);

                entityMachine.WatchedAttributes.SetItemstack("vc-invslot0", slot0);
                entityMachine.WatchedAttributes.SetString("vc-nameslot0", slot0name);

                entityMachine.WatchedAttributes.SetInt("vc-machine-visual-model-frame", modelFrame);
                entityMachine.WatchedAttributes.SetInt("vc-machine-visual-model-engine", modelEngine);
                entityMachine.WatchedAttributes.SetInt("vc-machine-visual-model-module", modelModule);
                entityMachine.WatchedAttributes.SetInt("vc-machine-visual-model-base", modelBase);

                entityMachine.WatchedAttributes.SetInt("vc-machine-visual-texture-frame", textureFrame);
                entityMachine.WatchedAttributes.SetInt("vc-machine-visual-texture-engine", textureEngine);
                entityMachine.WatchedAttributes.SetInt("vc-machine-visual-texture-module", textureModule);
                entityMachine.WatchedAttributes.SetInt("vc-machine-visual-texture-base", textureBase);

                entityMachine.WatchedAttributes.SetInt("vc-machine-machine-variant", machinevariant);

                // The airship enters the world only after all attributes are set, so it starts
                // with the copied state.
                World.SpawnEntity(entityMachine);
            }
            // Turns despawning back on, undoing the constructor's setting, before handing off to
            // the base death.
            AllowDespawn = true;
            base.Die(reason, damageSourceForDeath);
        }
        #endregion Override Base machine methods

        /// <summary>
        /// Returns a value in [minimum, maximum) by scaling NextDouble. For example, with 2 and 5,
        /// a draw of 0.5 gives 0.5 * 3 + 2 = 3.5. A fresh Random is created on every call.
        /// </summary>
        public double GetRandomNumber(double minimum, double maximum)
        {
            var rnd = new Random();
            return rnd.NextDouble() * (maximum - minimum) + minimum;
        }

        /// <summary>
        /// Empty override, so landing runs no code of its own and does not reach the base method.
        /// </summary>
        public override void OnFallToGround(double motionY)
        {
        }

        /// <summary>
        /// Smoke particles spawned when the thrown machine turns into the airship
        /// </summary>
        /// <param name="world"></param>
        /// <param name="pos"></param>
        /// <param name="final"></param>
        private void SpawnParticles1(IWorldAccessor world, Vec3d pos, bool final)
        {
            // When final is false, a burst spawns only when the roll exceeds 0.8, about one call
            // in five.
            if (final || world.Rand.NextDouble() > 0.8)
            {
                // Lightness ranges from 100 to 109, giving slight shade variation between bursts.
                int lightness = 100 + world.Rand.Next(10);
                // Cloning keeps the caller's vector unchanged while shifting the start corner by
                // -0.25 on X and Z.
                this.particlesSmoke1.MinPos = pos.Clone().Add(-0.25, 0, -0.25);
                // Hue 0 and saturation 0 give a grey. The byte reversal converts the RGBA result
                // into the byte order used for the particle colour.
                this.particlesSmoke1.Color = ColorUtil.ReverseColorBytes(ColorUtil.HsvToRgba(0, 0, lightness));
                this.particlesSmoke1.MinSize = 0.2f;
                this.particlesSmoke1.ParticleModel = EnumParticleModel.Quad;
                // Opacity falls linearly by 150 over the particle's life, fading the smoke out.
                this.particlesSmoke1.OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -150f);
                // Replaces the colour set above with the same grey at alpha 150, so only this
                // assignment takes effect.
                this.particlesSmoke1.Color = ColorUtil.ReverseColorBytes(ColorUtil.HsvToRgba(0, 0, lightness, 150));
                this.World.SpawnParticles(this.particlesSmoke1);
            }
        }

        /// <summary>
        /// Smoke particles spawned when the thrown machine turns into the airship
        /// </summary>
        /// <param name="world"></param>
        /// <param name="pos"></param>
        /// <param name="final"></param>
        private void SpawnParticles2(IWorldAccessor world, Vec3d pos, bool final)
        {
            // Same random gate as SpawnParticles1; Die bypasses it by passing final as true.
            if (final || world.Rand.NextDouble() > 0.8)
            {
                int lightness = 100 + world.Rand.Next(10);
                this.particlesSmoke2.MinPos = pos.Clone().Add(-0.25, 0, -0.25);
                // Hue 25 with high saturation gives a coloured smoke, unlike the grey of the first
                // template.
                this.particlesSmoke2.Color = ColorUtil.ReverseColorBytes(ColorUtil.HsvToRgba(25, 225, lightness));
                this.particlesSmoke2.MinSize = 0.2f;
                this.particlesSmoke2.ParticleModel = EnumParticleModel.Quad;
                this.particlesSmoke2.OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -150f);
                // Overrides the colour above with saturation 255 and alpha 150; this is the colour
                // the particles actually get.
                this.particlesSmoke2.Color = ColorUtil.ReverseColorBytes(ColorUtil.HsvToRgba(25, 255, lightness, 150));
                this.World.SpawnParticles(this.particlesSmoke2);
            }
        }
    }
}
