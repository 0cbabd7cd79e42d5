// Stand-in for the Vintage Story game API (not the game's code): attribute trees, written from what the pelvirio mod calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Vintagestory.API.Common;

namespace Vintagestory.API.Datastructures
{
    public interface IAttribute
    {
        object GetValue();
        IAttribute Clone();
    }

    public class ScalarAttribute<T> : IAttribute
    {
        public T value;

        public ScalarAttribute(T value)
        {
            this.value = value;
        }

        public object GetValue()
        {
            return value;
        }

        public IAttribute Clone()
        {
            return new ScalarAttribute<T>(value);
        }

        public override string ToString()
        {
            return value?.ToString();
        }
    }

    public class ItemstackAttribute : IAttribute
    {
        public ItemStack value;

        public ItemstackAttribute(ItemStack value)
        {
            this.value = value;
        }

        public object GetValue()
        {
            return value;
        }

        public IAttribute Clone()
        {
            return new ItemstackAttribute(value?.Clone());
        }

        public override string ToString()
        {
            return value == null ? "" : value.StackSize + "x " + value.Collectible?.Code;
        }
    }

    public interface ITreeAttribute : IAttribute, IEnumerable<KeyValuePair<string, IAttribute>>
    {
        IAttribute this[string key] { get; set; }
        bool HasAttribute(string key);
        void RemoveAttribute(string key);
        int GetInt(string key, int defaultValue = 0);
        void SetInt(string key, int value);
        bool GetBool(string key, bool defaultValue = false);
        void SetBool(string key, bool value);
        float GetFloat(string key, float defaultValue = 0);
        void SetFloat(string key, float value);
        double GetDouble(string key, double defaultValue = 0);
        void SetDouble(string key, double value);
        string GetString(string key, string defaultValue = null);
        void SetString(string key, string value);
        ItemStack GetItemstack(string key, ItemStack defaultValue = null);
        void SetItemstack(string key, ItemStack itemstack);
        ITreeAttribute GetTreeAttribute(string key);
        ITreeAttribute GetOrAddTreeAttribute(string key);
    }

    public class TreeAttribute : ITreeAttribute
    {
        protected Dictionary<string, IAttribute> attributes = new Dictionary<string, IAttribute>();

        public virtual IAttribute this[string key]
        {
            get { return attributes.TryGetValue(key, out IAttribute attr) ? attr : null; }
            set { Set(key, value); }
        }

        protected virtual void Set(string key, IAttribute value)
        {
            attributes[key] = value;
        }

        public bool HasAttribute(string key)
        {
            return attributes.ContainsKey(key);
        }

        public virtual void RemoveAttribute(string key)
        {
            attributes.Remove(key);
        }

        T GetScalar<T>(string key, T defaultValue)
        {
            return this[key] is ScalarAttribute<T> attr ? attr.value : defaultValue;
        }

        public int GetInt(string key, int defaultValue = 0) { return GetScalar(key, defaultValue); }
        public void SetInt(string key, int value) { Set(key, new ScalarAttribute<int>(value)); }
        public bool GetBool(string key, bool defaultValue = false) { return GetScalar(key, defaultValue); }
        public void SetBool(string key, bool value) { Set(key, new ScalarAttribute<bool>(value)); }
        public float GetFloat(string key, float defaultValue = 0) { return GetScalar(key, defaultValue); }
        public void SetFloat(string key, float value) { Set(key, new ScalarAttribute<float>(value)); }
        public double GetDouble(string key, double defaultValue = 0) { return GetScalar(key, defaultValue); }
        public void SetDouble(string key, double value) { Set(key, new ScalarAttribute<double>(value)); }
        public string GetString(string key, string defaultValue = null) { return GetScalar(key, defaultValue); }
        public void SetString(string key, string value) { Set(key, new ScalarAttribute<string>(value)); }

        public ItemStack GetItemstack(string key, ItemStack defaultValue = null)
        {
            return this[key] is ItemstackAttribute attr ? attr.value : defaultValue;
        }

        public void SetItemstack(string key, ItemStack itemstack)
        {
            Set(key, new ItemstackAttribute(itemstack));
        }

        public ITreeAttribute GetTreeAttribute(string key)
        {
            return this[key] as ITreeAttribute;
        }

        public ITreeAttribute GetOrAddTreeAttribute(string key)
        {
            ITreeAttribute tree = GetTreeAttribute(key);
            if (tree == null)
            {
                tree = new TreeAttribute();
                Set(key, tree);
            }
            return tree;
        }

        public object GetValue()
        {
            return this;
        }

        public virtual IAttribute Clone()
        {
            TreeAttribute copy = new TreeAttribute();
            foreach (var pair in attributes)
            {
                copy.attributes[pair.Key] = pair.Value?.Clone();
            }
            return copy;
        }

        public IEnumerator<KeyValuePair<string, IAttribute>> GetEnumerator()
        {
            return attributes.ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public override string ToString()
        {
            return "{" + string.Join(", ", attributes.Select(pair => pair.Key + ": " + pair.Value)) + "}";
        }
    }

    /// <summary>
    /// An entity's watched attributes: remembers which keys changed since the last sync, as the server sends only those.
    /// </summary>
    public class SyncedTreeAttribute : TreeAttribute
    {
        public HashSet<string> DirtyPaths = new HashSet<string>();
        public bool AllDirty = true;
        public bool PartialDirty => DirtyPaths.Count > 0;
        Dictionary<string, List<Action>> modifiedListeners = new Dictionary<string, List<Action>>();

        protected override void Set(string key, IAttribute value)
        {
            base.Set(key, value);
            MarkPathDirty(key);
        }

        public override void RemoveAttribute(string key)
        {
            base.RemoveAttribute(key);
            MarkPathDirty(key);
        }

        /// <summary>
        /// In this stub this only records the key, and listeners run only when TakeFrom copies a
        /// key; the game's MarkPathDirty also calls the modified listeners registered for that
        /// path.
        /// </summary>
        public void MarkPathDirty(string path)
        {
            DirtyPaths.Add(path);
        }

        public void MarkClean()
        {
            DirtyPaths.Clear();
            AllDirty = false;
        }

        public void RegisterModifiedListener(string path, Action listener)
        {
            if (!modifiedListeners.TryGetValue(path, out List<Action> listeners))
            {
                modifiedListeners[path] = listeners = new List<Action>();
            }
            listeners.Add(listener);
        }

        /// <summary>
        /// Takes the given keys of another tree (a full copy where keys is null), as a client copy takes the server's, and tells the listeners
        /// </summary>
        public void TakeFrom(SyncedTreeAttribute from, IEnumerable<string> keys)
        {
            foreach (string key in (keys ?? from.attributes.Keys).ToList())
            {
                IAttribute value = from[key];
                if (value == null) attributes.Remove(key);
                else attributes[key] = value.Clone();

                if (modifiedListeners.TryGetValue(key, out List<Action> listeners))
                {
                    foreach (Action listener in listeners) listener();
                }
            }
        }
    }

    /// <summary>
    /// Read-only view of a json value, as the item and entity types carry their attributes
    /// </summary>
    public class JsonObject
    {
        JToken token;

        public JsonObject(JToken token)
        {
            this.token = token;
        }

        public JsonObject this[string key]
        {
            get { return new JsonObject((token as JObject)?[key]); }
        }

        public bool Exists => token != null && token.Type != JTokenType.Null;

        public int AsInt(int defaultValue = 0)
        {
            return Exists ? token.Value<int>() : defaultValue;
        }

        public float AsFloat(float defaultValue = 0)
        {
            return Exists ? token.Value<float>() : defaultValue;
        }

        public string AsString(string defaultValue = null)
        {
            return Exists ? token.Value<string>() : defaultValue;
        }
    }
}
