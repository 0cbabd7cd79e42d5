// Stand-in for the Vintage Story game API (not the game's code): the core API, mod systems, assets and lang, written from what the pelvirio mod calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Vintagestory.API.Client;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Server;

namespace Vintagestory.API.Common
{
    public enum EnumAppSide
    {
        Server = 1,
        Client = 2,
        Universal = 3
    }

    public enum EnumChatType
    {
        Notification,
        OwnMessage,
        OthersMessage,
        CommandSuccess,
        CommandError
    }

    public enum EnumMouseButton
    {
        Left,
        Middle,
        Right
    }

    public enum EnumHandHandling
    {
        NotHandled,
        Handled,
        PreventDefaultAnimation,
        PreventDefaultAction,
        PreventDefault
    }

    public enum EnumItemUseCancelReason
    {
        ReleasedMouse,
        ChangeSlot,
        Death,
        Destroyed
    }

    public enum EnumInteractMode
    {
        Attack,
        Interact
    }

    public enum EnumDespawnReason
    {
        Death,
        Combusted,
        OutOfRange,
        PickedUp,
        Unload,
        Disconnect,
        Expire,
        Removed
    }

    public enum EnumParticleModel
    {
        Quad,
        Cube
    }

    public interface ICoreAPI
    {
        EnumAppSide Side { get; }
        IWorldAccessor World { get; }
        IAssetManager Assets { get; }
        ILogger Logger { get; }
        void RegisterItemClass(string className, Type itemType);
        void RegisterEntity(string className, Type entity);
        T LoadModConfig<T>(string filename);
        void StoreModConfig<T>(T jsonSerializeableData, string filename);
    }

    public abstract class ModSystem
    {
        public virtual bool ShouldLoad(EnumAppSide forSide)
        {
            return true;
        }

        public virtual void Start(ICoreAPI api)
        {
        }

        public virtual void StartServerSide(ICoreServerAPI api)
        {
        }

        public virtual void StartClientSide(ICoreClientAPI api)
        {
        }
    }

    public class AssetLocation : IEquatable<AssetLocation>
    {
        public string Domain;
        public string Path;

        public AssetLocation(string domainAndPath)
        {
            int colon = domainAndPath.IndexOf(':');
            Domain = colon < 0 ? "game" : domainAndPath.Substring(0, colon).ToLowerInvariant();
            Path = colon < 0 ? domainAndPath : domainAndPath.Substring(colon + 1);
        }

        public AssetLocation(string domain, string path)
        {
            Domain = domain;
            Path = path;
        }

        public AssetLocation CopyWithPath(string path)
        {
            return new AssetLocation(Domain, path);
        }

        public bool Equals(AssetLocation other)
        {
            return other != null && Domain == other.Domain && Path == other.Path;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as AssetLocation);
        }

        public override int GetHashCode()
        {
            return (Domain + ":" + Path).GetHashCode();
        }

        public override string ToString()
        {
            return Domain + ":" + Path;
        }
    }

    public interface IAsset
    {
        AssetLocation Location { get; }
        T ToObject<T>(JsonSerializerSettings settings = null);
    }

    public interface IAssetManager
    {
        IAsset TryGet(AssetLocation location, bool loadAsset = true);
    }

    /// <summary>
    /// Assets are files under the folders assets/&lt;domain&gt;/ of the game and of each mod
    /// </summary>
    public class AssetManager : IAssetManager
    {
        public List<string> AssetFolders = new List<string>();

        class FileAsset : IAsset
        {
            public AssetLocation Location { get; set; }
            public string FilePath;

            public T ToObject<T>(JsonSerializerSettings settings = null)
            {
                return JsonConvert.DeserializeObject<T>(File.ReadAllText(FilePath), settings);
            }
        }

        public IAsset TryGet(AssetLocation location, bool loadAsset = true)
        {
            foreach (string folder in AssetFolders)
            {
                string path = System.IO.Path.Combine(folder, location.Domain, location.Path);
                if (File.Exists(path)) return new FileAsset() { Location = location, FilePath = path };
            }
            return null;
        }

        /// <summary>
        /// Each json file of one category (itemtypes, entities, lang) in every domain, with its domain
        /// </summary>
        public IEnumerable<(string domain, JToken json)> GetJsonFiles(string category)
        {
            foreach (string folder in AssetFolders)
            {
                if (!Directory.Exists(folder)) continue;
                foreach (string domainDir in Directory.GetDirectories(folder))
                {
                    string dir = System.IO.Path.Combine(domainDir, category);
                    if (!Directory.Exists(dir)) continue;
                    foreach (string file in Directory.GetFiles(dir, "*.json", SearchOption.AllDirectories))
                    {
                        yield return (System.IO.Path.GetFileName(domainDir), JToken.Parse(File.ReadAllText(file)));
                    }
                }
            }
        }
    }

    public interface ILogger
    {
        void Error(string format, params object[] args);
        void Fatal(string format, params object[] args);
        void Notification(string format, params object[] args);
    }

    /// <summary>
    /// Keeps every line logged, so the host can read them
    /// </summary>
    public class Logger : ILogger
    {
        public string Prefix;
        public List<string> Lines = new List<string>();

        public Logger(string prefix)
        {
            Prefix = prefix;
        }

        void Log(string level, string format, object[] args)
        {
            // Lines are only kept in memory here, whereas the game's logger also writes them to
            // its log files.
            Lines.Add("[" + Prefix + " " + level + "] " + (args.Length == 0 ? format : string.Format(format, args)));
        }

        public void Error(string format, params object[] args) { Log("Error", format, args); }
        public void Fatal(string format, params object[] args) { Log("Fatal", format, args); }
        public void Notification(string format, params object[] args) { Log("Notification", format, args); }
    }

    public class DamageSource
    {
    }

    public class EntityDespawnData
    {
        public EnumDespawnReason Reason;
    }

    public class EntitySelection
    {
        public Entity Entity;
        public MathTools.Vec3d HitPosition;
    }

    public class BlockSelection
    {
    }

    public class WorldInteraction
    {
        public string ActionLangCode;
        public string HotKeyCode;
        public EnumMouseButton MouseButton;
    }

    public class ModelTransform
    {
        public MathTools.Vec3f Translation;
        public MathTools.Vec3f Rotation;

        public void EnsureDefaultValues()
        {
            if (Translation == null) Translation = new MathTools.Vec3f();
            if (Rotation == null) Rotation = new MathTools.Vec3f();
        }
    }
}

namespace Vintagestory.API.Config
{
    /// <summary>
    /// Translations: each domain's lang/en.json; a key without a domain is the game's
    /// </summary>
    public static class Lang
    {
        static Dictionary<string, string> entries = new Dictionary<string, string>();

        public static void Load(string domain, JObject json)
        {
            foreach (var pair in json)
            {
                entries[domain + ":" + pair.Key] = (string)pair.Value;
            }
        }

        public static string Get(string key, params object[] args)
        {
            if (!entries.TryGetValue(key.Contains(':') ? key : "game:" + key, out string text))
            {
                text = key;
            }
            return args.Length == 0 ? text : string.Format(text, args);
        }
    }

    public static class GlobalConstants
    {
        public const int GeneralChatGroup = 0;
        public const float BaseMoveSpeed = 1.5f;
        public const float OverallSpeedMultiplier = 1f;
        public const float GravityPerSecond = 0.37f;
    }
}

namespace Vintagestory.API.Util
{
    public static class ArrayExtensions
    {
        public static T[] Append<T>(this T[] array, params T[] values)
        {
            T[] result = new T[array.Length + values.Length];
            array.CopyTo(result, 0);
            values.CopyTo(result, array.Length);
            return result;
        }
    }
}
