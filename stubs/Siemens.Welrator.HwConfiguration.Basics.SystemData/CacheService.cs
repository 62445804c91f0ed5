// Stand-in for the host's cache service, loaded by this class name: keeps cache objects in memory by reference.
using System;
using System.Collections.Generic;
using System.IO;
using Siemens.Automation.Basics;
using Siemens.Automation.ObjectFrame;

namespace Siemens.Welrator.HwConfiguration.Basics.SystemData
{
    /// <summary>
    /// Who a cache entry is shared with.
    /// </summary>
    public enum CacheScope
    {
        /// <summary>The engineer's session.</summary>
        Engineer
    }

    /// <summary>
    /// The outcome of a cache access.
    /// </summary>
    public enum CacheAccessCode
    {
        /// <summary>Done.</summary>
        Success,

        /// <summary>There is no entry under the key.</summary>
        ObjectDoesNotExist,

        /// <summary>The serializer the object names cannot be loaded.</summary>
        NoLoaderAvailable,

        /// <summary>The entry is of another type.</summary>
        WrongType
    }

    /// <summary>
    /// An object that can be cached; it names the DLC that serializes it.
    /// </summary>
    public interface ISerializableCacheObject
    {
        /// <summary>Gets the full class name of the serializer DLC.</summary>
        string SerializerDlc { get; }
    }

    /// <summary>
    /// Writes and reads cache objects.
    /// </summary>
    public interface ICacheObjectSerializer
    {
    }

    /// <summary>
    /// Caches objects by object id, scope and key.
    /// </summary>
    public interface ICacheService
    {
        /// <summary>Gets the entry.</summary>
        CacheAccessCode LoadData<T>(ObjectId objectId, CacheScope scope, string key, out T value);

        /// <summary>Stores the entry, replacing one under the same key.</summary>
        CacheAccessCode SaveData<T>(ObjectId objectId, CacheScope scope, string key, T value) where T : ISerializableCacheObject;

        /// <summary>Tells whether there is an entry.</summary>
        bool Contains(ObjectId objectId, CacheScope scope, string key);
    }

    /// <summary>
    /// Keeps entries in memory by reference; an entry is only stored when its serializer DLC can be loaded
    /// in the service's working context.
    /// </summary>
    public sealed class CacheService : DlcBase, ICacheService
    {
        private readonly Dictionary<Tuple<ObjectId, CacheScope, string>, object> m_Entries = new Dictionary<Tuple<ObjectId, CacheScope, string>, object>();
        private readonly Dictionary<string, ICacheObjectSerializer> m_Serializers = new Dictionary<string, ICacheObjectSerializer>();

        /// <inheritdoc/>
        public CacheAccessCode LoadData<T>(ObjectId objectId, CacheScope scope, string key, out T value)
        {
            value = default(T);
            lock (m_Entries)
            {
                if (!m_Entries.TryGetValue(Tuple.Create(objectId, scope, key), out object entry))
                {
                    return CacheAccessCode.ObjectDoesNotExist;
                }

                if (!(entry is T typed))
                {
                    return CacheAccessCode.WrongType;
                }

                value = typed;
                return CacheAccessCode.Success;
            }
        }

        /// <summary>
        /// Stores the entry after loading the serializer DLC the object names; NoLoaderAvailable when it cannot be loaded.
        /// </summary>
        public CacheAccessCode SaveData<T>(ObjectId objectId, CacheScope scope, string key, T value)
            where T : ISerializableCacheObject
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            if (Serializer(value.SerializerDlc) == null)
            {
                return CacheAccessCode.NoLoaderAvailable;
            }

            lock (m_Entries)
            {
                m_Entries[Tuple.Create(objectId, scope, key)] = value;
            }

            return CacheAccessCode.Success;
        }

        /// <inheritdoc/>
        public bool Contains(ObjectId objectId, CacheScope scope, string key)
        {
            lock (m_Entries)
            {
                return m_Entries.ContainsKey(Tuple.Create(objectId, scope, key));
            }
        }

        /// <summary>
        /// Drops the entries and unloads the serializers it loaded.
        /// </summary>
        public override void Detach()
        {
            lock (m_Entries)
            {
                m_Entries.Clear();
            }

            // While the context detaches, it detaches the serializers itself.
            bool contextDetaching = WorkingContext.IsDetaching || WorkingContext.IsDetached;
            foreach (ICacheObjectSerializer serializer in m_Serializers.Values)
            {
                if (serializer is IDlc dlc && !contextDetaching)
                {
                    WorkingContext.DlcManager.Unload(dlc);
                }
            }

            m_Serializers.Clear();
            base.Detach();
        }

        private ICacheObjectSerializer Serializer(string className)
        {
            lock (m_Serializers)
            {
                // A detached service has no context to load serializers from.
                if (className == null || WorkingContext == null)
                {
                    return null;
                }

                if (!m_Serializers.TryGetValue(className, out ICacheObjectSerializer serializer))
                {
                    object loaded = WorkingContext.DlcManager.Load(className);
                    serializer = loaded as ICacheObjectSerializer;
                    if (serializer == null)
                    {
                        if (loaded is IDlc other)
                        {
                            WorkingContext.DlcManager.Unload(other);
                        }

                        return null;
                    }

                    m_Serializers.Add(className, serializer);
                }

                return serializer;
            }
        }
    }
}
