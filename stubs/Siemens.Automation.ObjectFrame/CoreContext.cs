// Stand-in for the host's object store of a project: objects, their types and their links, in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Siemens.Automation.Basics;
using Siemens.Welrator.HwConfiguration.Basics.Basics;
using Siemens.Welrator.HwConfiguration.Basics.Meta;

namespace Siemens.Automation.ObjectFrame
{
    /// <summary>
    /// The objects of one project. Tests and the example make objects here; the code under test makes
    /// them through create actions.
    /// </summary>
    public sealed class CoreContext : ICoreContext
    {
        private const string s_ProjectTypeName = "Siemens.Automation.DomainModel.ProjectData";
        private static long s_LastId;

        private readonly List<StoredObject> m_Objects = new List<StoredObject>();
        private readonly List<Link> m_Links = new List<Link>();
        private readonly Dictionary<string, ConfigObjectTypeInfo> m_Types = new Dictionary<string, ConfigObjectTypeInfo>();

        internal CoreContext(IWorkingContext workingContext, string name)
        {
            WorkingContext = workingContext;
            EnvironmentRootObject = CreateObject(s_ProjectTypeName, string.Empty, name, null, RelationId.None).CoreObject;
        }

        /// <summary>Gets the working context the project is open in.</summary>
        public IWorkingContext WorkingContext { get; }

        /// <summary>Gets the project object.</summary>
        public ICoreObject EnvironmentRootObject { get; }

        /// <summary>
        /// Gets or sets whether an undo is being replayed; attribute writes in that time say so in their ObjectChanged event.
        /// </summary>
        public bool IsUndoing { get; set; }

        /// <summary>
        /// Registers a type that create actions make under the object type name.
        /// </summary>
        /// <param name="objectType">The name create actions ask for, e.g. "NCM\SecurityCertificate".</param>
        /// <param name="fullName">The full type name that IsTypeOf compares with.</param>
        /// <param name="typeId">The type id that IsTypeOf compares with.</param>
        /// <param name="baseType">The type it derives from, or null.</param>
        public ConfigObjectTypeInfo RegisterType(string objectType, string fullName, int typeId, ConfigObjectTypeInfo baseType = null)
        {
            var type = new ConfigObjectTypeInfo(objectType, fullName, typeId, baseType);
            lock (m_Types)
            {
                m_Types[objectType] = type;
            }

            return type;
        }

        /// <summary>
        /// Makes an object of a type that needs no registration: its full name is <paramref name="typeFullName"/>, its type id 0.
        /// </summary>
        public IConfigObject CreateObject(string typeFullName, string subtype, string name, ICoreObject parent, RelationId relation)
        {
            return CreateObject(new ConfigObjectTypeInfo(typeFullName, typeFullName, 0, null), subtype, name, parent, relation);
        }

        /// <summary>
        /// Makes an object with the core attributes Name, Subtype and ModifiedTime, linked from its parent by the relation.
        /// </summary>
        /// <param name="type">The object's type.</param>
        /// <param name="subtype">The subtype attribute.</param>
        /// <param name="name">The name attribute.</param>
        /// <param name="parent">The parent, or null for a root object.</param>
        /// <param name="relation">The relation from the parent to the object; None adds no link.</param>
        public IConfigObject CreateObject(ConfigObjectTypeInfo type, string subtype, string name, ICoreObject parent, RelationId relation)
        {
            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }

            StoredObject parentObject = parent == null ? null : Own(parent);
            var created = new StoredObject(this, new ObjectId(Interlocked.Increment(ref s_LastId)), type, parentObject, name ?? string.Empty, subtype ?? string.Empty);
            lock (m_Objects)
            {
                m_Objects.Add(created);
            }

            if (parentObject != null && relation != RelationId.None)
            {
                AddLink(parentObject, relation, created);
            }

            return created;
        }

        /// <summary>
        /// Gives the object an attribute set besides ICoreAttributes, e.g. the device data of a device.
        /// </summary>
        /// <param name="coreObject">An object of this project.</param>
        /// <param name="type">The interface type GetAttributeSet is asked with.</param>
        /// <param name="attributeSet">The set, implementing that interface.</param>
        public void AddAttributeSet(ICoreObject coreObject, Type type, object attributeSet)
        {
            if (type == null || !type.IsInstanceOfType(attributeSet))
            {
                throw new ArgumentException("The attribute set does not implement the type.", nameof(attributeSet));
            }

            Own(coreObject).AddAttributeSet(type, attributeSet);
        }

        internal static CoreContext Of(ICoreObject coreObject)
        {
            return (coreObject as StoredObject)?.Project ?? throw new ArgumentException("Not an object of a stand-in project.", nameof(coreObject));
        }

        internal ConfigObjectTypeInfo FindType(string objectType)
        {
            lock (m_Types)
            {
                return objectType != null && m_Types.TryGetValue(objectType, out ConfigObjectTypeInfo type) ? type : null;
            }
        }

        /// <summary>
        /// Gives the proposal, or the proposal with "_1", "_2", ... when another living child of the parent has that value of the attribute.
        /// </summary>
        internal string UniqueValue(ICoreObject parent, string attributeName, string proposal, ICoreObject except)
        {
            var taken = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (StoredObject sibling in Children(parent).Where(child => !ReferenceEquals(child, except)))
            {
                if (sibling.TryRead(attributeName, out string value) && value != null)
                {
                    taken.Add(value);
                }
            }

            string candidate = proposal;
            for (int suffix = 1; taken.Contains(candidate); suffix++)
            {
                candidate = proposal + "_" + suffix;
            }

            return candidate;
        }

        internal IEnumerable<StoredObject> Children(ICoreObject parent)
        {
            lock (m_Objects)
            {
                return m_Objects.Where(item => !item.IsDeleted && ReferenceEquals(item.Parent, parent)).ToList();
            }
        }

        internal int AddLink(StoredObject owner, RelationId relation, ICoreObject other)
        {
            StoredObject target = Own(other);
            if (owner.IsDeleted || target.IsDeleted)
            {
                return -1;
            }

            Link link = Normalize(owner, relation, target);
            lock (m_Links)
            {
                Link existing = m_Links.FirstOrDefault(item => item.SameAs(link));
                if (existing != null)
                {
                    existing.Canceled = false;
                }
                else
                {
                    m_Links.Add(link);
                }
            }

            return 0;
        }

        internal bool RemoveLink(StoredObject owner, RelationId relation, ICoreObject other)
        {
            Link link = Normalize(owner, relation, Own(other));
            lock (m_Links)
            {
                Link existing = m_Links.FirstOrDefault(item => item.SameAs(link) && !item.Canceled);
                if (existing == null)
                {
                    return false;
                }

                existing.Canceled = true;
                return true;
            }
        }

        internal List<ICoreObject> Linked(StoredObject owner, RelationId relation, GetLinkedObjectsFlags flags)
        {
            int id = (int)relation;
            int stored = Math.Abs(id);
            bool bothWays = (flags & GetLinkedObjectsFlags.SearchIndependentOfDirection) != 0;
            bool canceledToo = (flags & GetLinkedObjectsFlags.IncludeCanceledLinks) != 0;
            var result = new List<ICoreObject>();
            lock (m_Links)
            {
                foreach (Link link in m_Links.Where(item => item.Relation == stored && (canceledToo || !item.Canceled)))
                {
                    bool ownerIsSource = ReferenceEquals(link.Source, owner);
                    bool ownerIsTarget = ReferenceEquals(link.Target, owner);
                    if ((ownerIsSource && (id > 0 || bothWays)) && !result.Contains(link.Target))
                    {
                        result.Add(link.Target);
                    }

                    if ((ownerIsTarget && (id < 0 || bothWays)) && !result.Contains(link.Source))
                    {
                        result.Add(link.Source);
                    }
                }
            }

            return result;
        }

        internal void DropLinks(StoredObject deleted)
        {
            lock (m_Links)
            {
                m_Links.RemoveAll(link => ReferenceEquals(link.Source, deleted) || ReferenceEquals(link.Target, deleted));
            }
        }

        private static Link Normalize(StoredObject owner, RelationId relation, StoredObject other)
        {
            int id = (int)relation;
            if (id == 0)
            {
                throw new ArgumentException("No relation.", nameof(relation));
            }

            return id > 0 ? new Link(owner, id, other) : new Link(other, -id, owner);
        }

        private StoredObject Own(ICoreObject coreObject)
        {
            if (coreObject is StoredObject stored && ReferenceEquals(stored.Project, this))
            {
                return stored;
            }

            throw new ArgumentException("The object is not in this project.", nameof(coreObject));
        }

        private sealed class Link
        {
            public Link(StoredObject source, int relation, StoredObject target)
            {
                Source = source;
                Relation = relation;
                Target = target;
            }

            public StoredObject Source { get; }

            public int Relation { get; }

            public StoredObject Target { get; }

            public bool Canceled { get; set; }

            public bool SameAs(Link other)
            {
                return ReferenceEquals(Source, other.Source) && Relation == other.Relation && ReferenceEquals(Target, other.Target);
            }
        }
    }
}
