// Stand-in for the Vintage Story game API (not the game's code): entities, their positions, controls, behaviors and animations, written from what the pelvirio mod calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;

namespace Vintagestory.API.Common.Entities
{
    public class EntityPos
    {
        public double X;
        public double Y;
        public double Z;
        public float Yaw;
        public float Pitch;
        public Vec3d Motion = new Vec3d();

        public Vec3d XYZ => new Vec3d(X, Y, Z);

        public Vec3i XYZInt => new Vec3i((int)Math.Floor(X), (int)Math.Floor(Y), (int)Math.Floor(Z));

        public void SetPos(Vec3d pos)
        {
            X = pos.X;
            Y = pos.Y;
            Z = pos.Z;
        }

        public void SetFrom(EntityPos pos)
        {
            X = pos.X;
            Y = pos.Y;
            Z = pos.Z;
            Yaw = pos.Yaw;
            Pitch = pos.Pitch;
            Motion.Set(pos.Motion);
        }

        public EntityPos Copy()
        {
            EntityPos copy = new EntityPos();
            copy.SetFrom(this);
            return copy;
        }

        /// <summary>
        /// This position moved back by the offset, against its yaw
        /// </summary>
        public EntityPos BehindCopy(double offset)
        {
            EntityPos copy = Copy();
            copy.X -= Math.Sin(Yaw) * offset;
            copy.Z -= Math.Cos(Yaw) * offset;
            return copy;
        }

        public double SquareDistanceTo(EntityPos pos)
        {
            return (X - pos.X) * (X - pos.X) + (Y - pos.Y) * (Y - pos.Y) + (Z - pos.Z) * (Z - pos.Z);
        }
    }

    public class EntityClientProperties
    {
        public string RendererName;
        public CompositeShape Shape;
        public Shape LoadedShape;
        public Dictionary<string, CompositeTexture> Textures = new Dictionary<string, CompositeTexture>();
        public List<JsonObject> BehaviorsAsJsonObj = new List<JsonObject>();

        public CompositeTexture FirstTexture => Textures.Values.FirstOrDefault();
    }

    public class EntityServerProperties
    {
        public List<JsonObject> BehaviorsAsJsonObj = new List<JsonObject>();
    }

    public class EntityProperties
    {
        public AssetLocation Code;
        public string Class;
        public JsonObject Attributes;
        public EntityClientProperties Client;
        public EntityServerProperties Server;
    }

    public abstract class EntityBehavior
    {
        public Entity entity;

        public EntityBehavior(Entity entity)
        {
            this.entity = entity;
        }

        public virtual void Initialize(EntityProperties properties, JsonObject attributes)
        {
        }

        public virtual void OnGameTick(float deltaTime)
        {
        }

        public abstract string PropertyName();
    }

    public class Entity
    {
        /// <summary>
        /// Behavior classes by their code, as the entity types name them
        /// </summary>
        public static Dictionary<string, Type> BehaviorClasses = new Dictionary<string, Type>();

        public IWorldAccessor World;
        public ICoreAPI Api;
        public long EntityId;
        public AssetLocation Code;
        public EntityProperties Properties;
        public SyncedTreeAttribute WatchedAttributes = new SyncedTreeAttribute();
        public SyncedTreeAttribute Attributes = new SyncedTreeAttribute();
        public SyncedTreeAttribute DebugAttributes = new SyncedTreeAttribute();
        public EntityPos Pos = new EntityPos();
        public EntityPos ServerPos = new EntityPos();
        public bool Alive = true;
        public bool AllowDespawn = true;
        public bool OnGround;
        public bool FeetInLiquid;
        public bool IsShadowRendered = true;
        public List<EntityBehavior> SidedBehaviors = new List<EntityBehavior>();
        public AnimationManager AnimManager = new AnimationManager();

        public EntityPos SidedPos => World.Side == EnumAppSide.Server ? ServerPos : Pos;

        public virtual bool ApplyGravity => true;

        public virtual void Initialize(EntityProperties properties, ICoreAPI api, long InChunkIndex3d)
        {
            Api = api;
            World = api.World;
            Properties = properties;
            Code = properties.Code;

            List<JsonObject> behaviors = api.Side == EnumAppSide.Server ? properties.Server?.BehaviorsAsJsonObj : properties.Client?.BehaviorsAsJsonObj;
            foreach (JsonObject behaviorJson in behaviors ?? new List<JsonObject>())
            {
                if (!BehaviorClasses.TryGetValue(behaviorJson["code"].AsString(), out Type type)) continue;
                EntityBehavior behavior = (EntityBehavior)Activator.CreateInstance(type, this);
                behavior.Initialize(properties, behaviorJson);
                SidedBehaviors.Add(behavior);
            }
        }

        public bool HasBehavior(string behaviorName)
        {
            return GetBehavior(behaviorName) != null;
        }

        public EntityBehavior GetBehavior(string name)
        {
            return SidedBehaviors.FirstOrDefault(behavior => behavior.PropertyName() == name);
        }

        public void RemoveBehavior(EntityBehavior behavior)
        {
            SidedBehaviors.Remove(behavior);
        }

        public virtual void OnEntitySpawn()
        {
        }

        public virtual void OnEntityLoaded()
        {
        }

        public virtual void OnEntityDespawn(EntityDespawnData despawn)
        {
        }

        public virtual void OnGameTick(float dt)
        {
            foreach (EntityBehavior behavior in SidedBehaviors.ToList())
            {
                behavior.OnGameTick(dt);
            }
        }

        public virtual void OnTesselation(ref Shape entityShape, string shapePathForLogging)
        {
        }

        public virtual void OnInteract(EntityAgent byEntity, ItemSlot slot, Vec3d hitPosition, EnumInteractMode mode)
        {
        }

        public virtual void OnReceivedClientPacket(IServerPlayer player, int packetid, byte[] data)
        {
        }

        public virtual void OnFallToGround(double motionY)
        {
        }

        public virtual void FromBytes(BinaryReader reader, bool isSync)
        {
            EntityId = reader.ReadInt64();
            Code = new AssetLocation(reader.ReadString());
            ServerPos.SetPos(new Vec3d(reader.ReadDouble(), reader.ReadDouble(), reader.ReadDouble()));
            Pos.SetFrom(ServerPos);
        }

        public virtual void ToBytes(BinaryWriter writer, bool forClient)
        {
            // Only the id, the code and the server position are written, and FromBytes reads back
            // the same three, whereas the game's entity also writes its watched attributes, among
            // more.
            writer.Write(EntityId);
            writer.Write(Code.ToString());
            writer.Write(ServerPos.X);
            writer.Write(ServerPos.Y);
            writer.Write(ServerPos.Z);
        }

        public virtual void Revive()
        {
            Alive = true;
        }

        /// <summary>
        /// The entity dies and leaves its world
        /// </summary>
        public virtual void Die(EnumDespawnReason reason = EnumDespawnReason.Death, DamageSource damageSourceForDeath = null)
        {
            if (!Alive) return;
            Alive = false;
            // Every reason, death included, despawns the entity at once here, whereas in the game
            // a creature that dies stays in the world as a corpse.
            World.DespawnEntity(this, reason);
        }

        public virtual string GetName()
        {
            string name = WatchedAttributes.GetTreeAttribute("nametag")?.GetString("name");
            return string.IsNullOrEmpty(name) ? Lang.Get(Code.Domain + ":item-creature-" + Code.Path) : name;
        }

        /// <summary>
        /// What a player looking at the entity reads: its name
        /// </summary>
        public virtual string GetInfoText()
        {
            return GetName() + "\n";
        }

        public void StartAnimation(string code)
        {
            // A code that the entity type does not define still starts here, with default speed
            // and the code as its animation name, whereas the game looks the code up among the
            // entity type's animations and does not start one that is missing.
            AnimManager.StartAnimation(new AnimationMetaData() { Code = code, Animation = code });
        }

        public void StopAnimation(string code)
        {
            AnimManager.StopAnimation(code);
        }
    }
}

namespace Vintagestory.API.Common
{
    public interface IMountable
    {
        void DidMount(EntityAgent entityAgent);
        void DidUnmount(EntityAgent entityAgent);
    }

    public class EntityControls
    {
        public bool Forward;
        public bool Backward;
        public bool Left;
        public bool Right;
        public bool Jump;
        public bool Sneak;
        public bool Sprint;
        public bool NoClip;
        public bool IsFlying;
        public float MovespeedMultiplier = 1f;
        public Vec3d WalkVector = new Vec3d();
        public ModelTransform UsingHeldItemTransformBefore;

        /// <summary>
        /// Sets the walk vector from the held movement keys, along the position's yaw
        /// </summary>
        public void CalcMovementVectors(EntityPos pos, float dt)
        {
            double forward = (Forward ? 1 : 0) - (Backward ? 1 : 0);
            double strafe = (Left ? 1 : 0) - (Right ? 1 : 0);
            // With no movement key held, the walk vector keeps its last value here, whereas the
            // game sets it to zero.
            if (forward == 0 && strafe == 0) return;

            double speed = dt * GlobalConstants.BaseMoveSpeed * MovespeedMultiplier * GlobalConstants.OverallSpeedMultiplier;
            WalkVector.Set((forward * Math.Sin(pos.Yaw) + strafe * Math.Cos(pos.Yaw)) * speed, 0, (forward * Math.Cos(pos.Yaw) - strafe * Math.Sin(pos.Yaw)) * speed);
        }
    }

    public class EntityAgent : Entity
    {
        protected EntityControls controls = new EntityControls();
        public IMountable MountedOn;
        public ItemSlot RightHandItemSlot = new DummySlot();
        public Vec3d LocalEyePos = new Vec3d();

        public EntityControls Controls => controls;

        public bool TryMount(IMountable onmount)
        {
            if (MountedOn != null) return false;
            MountedOn = onmount;
            onmount.DidMount(this);
            return true;
        }

        public bool TryUnmount()
        {
            if (MountedOn == null) return false;
            IMountable mount = MountedOn;
            MountedOn = null;
            mount.DidUnmount(this);
            return true;
        }

        /// <summary>
        /// How fast the block under the entity lets it walk
        /// </summary>
        public double GetWalkSpeedMultiplier(double groundDragFactor = 0.3)
        {
            Block below = World.BlockAccessor.GetBlock((int)Math.Floor(SidedPos.X), (int)Math.Floor(SidedPos.Y - 0.05), (int)Math.Floor(SidedPos.Z));
            return below.WalkSpeedMultiplier;
        }
    }

    public class EntityPlayer : EntityAgent
    {
        public string PlayerUID;
        public IPlayer Player;
        public EntitySelection EntitySelection;

        public EntityPlayer()
        {
            LocalEyePos.Set(0, 1.7, 0);
        }
    }

    /// <summary>
    /// A stack lying in the world
    /// </summary>
    public class EntityItem : Entity
    {
        public ItemStack Itemstack;
    }

    public class AnimationMetaData
    {
        public string Code;
        public string Animation;
        public float AnimationSpeed = 1f;
    }

    /// <summary>
    /// Keeps the running animations and how often each was started, for the host to read
    /// </summary>
    public class AnimationManager
    {
        public Dictionary<string, AnimationMetaData> ActiveAnimationsByAnimCode = new Dictionary<string, AnimationMetaData>();
        public Dictionary<string, int> StartCounts = new Dictionary<string, int>();

        public bool StartAnimation(AnimationMetaData animdata)
        {
            if (ActiveAnimationsByAnimCode.ContainsKey(animdata.Code)) return false;
            ActiveAnimationsByAnimCode[animdata.Code] = animdata;
            StartCounts[animdata.Code] = StartCounts.GetValueOrDefault(animdata.Code) + 1;
            return true;
        }

        public void StopAnimation(string code)
        {
            ActiveAnimationsByAnimCode.Remove(code);
        }

        public bool IsAnimationActive(params string[] anims)
        {
            return anims.Any(ActiveAnimationsByAnimCode.ContainsKey);
        }
    }

    public class Block
    {
        public AssetLocation Code;
        public bool IsSolid;
        public float DragMultiplier = 1f;
        public float WalkSpeedMultiplier = 1f;
    }

    public interface IBlockAccessor
    {
        Block GetBlock(int x, int y, int z);
    }

    public class SimpleParticleProperties
    {
        public float MinQuantity;
        public float AddQuantity;
        public int Color;
        public Vec3d MinPos;
        public Vec3d AddPos = new Vec3d();
        public Vec3f MinVelocity;
        public Vec3f AddVelocity;
        public float LifeLength;
        public float addLifeLength;
        public float GravityEffect;
        public float MinSize;
        public float MaxSize;
        public EnumParticleModel ParticleModel;
        public EvolvingNatFloat SizeEvolve;
        public EvolvingNatFloat OpacityEvolve;
        public bool RandomVelocityChange;

        public SimpleParticleProperties(float minQuantity, float maxQuantity, int color, Vec3d minPos, Vec3d maxPos, Vec3f minVelocity, Vec3f maxVelocity, float lifeLength = 1, float gravityEffect = 1, float minSize = 1, float maxSize = 1, EnumParticleModel model = EnumParticleModel.Cube)
        {
            MinQuantity = minQuantity;
            AddQuantity = maxQuantity - minQuantity;
            Color = color;
            MinPos = minPos;
            AddPos = maxPos - minPos;
            MinVelocity = minVelocity;
            AddVelocity = new Vec3f(maxVelocity.X - minVelocity.X, maxVelocity.Y - minVelocity.Y, maxVelocity.Z - minVelocity.Z);
            LifeLength = lifeLength;
            GravityEffect = gravityEffect;
            MinSize = minSize;
            MaxSize = maxSize;
            ParticleModel = model;
        }
    }
}
