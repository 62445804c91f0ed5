// Stand-in for the host's core object and its config object: one in-memory object with attributes and links.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Siemens.Automation.ObjectFrame.NameService;
using Siemens.Welrator.HwConfiguration.Basics.Basics;
using Siemens.Welrator.HwConfiguration.Basics.Meta;
using Siemens.Welrator.HwConfiguration.Basics.Utilities;

namespace Siemens.Automation.ObjectFrame
{
    /// <summary>
    /// An object of a <see cref="CoreContext"/>. Attributes must exist before they are written; Name,
    /// Subtype and ModifiedTime always exist, others are added with AddAnyAttribute.
    /// </summary>
    internal sealed class StoredObject : ICoreObject, ICoreAttributes, IConfigObject, IAttributeAccess, ILinkAccess, IConfigObjectEvents
    {
        internal const string s_Name = "Name";
        internal const string s_Subtype = "Subtype";
        internal const string s_ModifiedTime = "ModifiedTime";

        private readonly Dictionary<string, Attribute> m_Attributes = new Dictionary<string, Attribute>();
        private readonly Dictionary<Type, object> m_AttributeSets = new Dictionary<Type, object>();
        private IHwcnBasicsFacade m_Facade;

        internal StoredObject(CoreContext project, ObjectId id, ConfigObjectTypeInfo type, StoredObject parent, string name, string subtype)
        {
            Project = project;
            Id = id;
            Type = type;
            Parent = parent;
            m_Attributes[s_Name] = new Attribute(typeof(string), name, false);
            m_Attributes[s_Subtype] = new Attribute(typeof(string), subtype, false);
            m_Attributes[s_ModifiedTime] = new Attribute(typeof(DateTime), DateTime.UtcNow, false);
        }

        public event EventHandler<ConfigObjectEventArgs> ObjectChanged;

        internal CoreContext Project { get; }

        internal ConfigObjectTypeInfo Type { get; }

        internal StoredObject Parent { get; }

        public ObjectId Id { get; }

        public bool IsDeleted { get; private set; }

        public bool IsDeleting { get; private set; }

        public string Name
        {
            get { return (string)m_Attributes[s_Name].Value; }
        }

        public string Subtype
        {
            get { return (string)m_Attributes[s_Subtype].Value; }
        }

        public DateTime ModifiedTime
        {
            get { return (DateTime)m_Attributes[s_ModifiedTime].Value; }
            set { Write(s_ModifiedTime, value); }
        }

        public IConfigObject ConfigObject
        {
            get { return this; }
        }

        public ICoreObject CoreObject
        {
            get { return this; }
        }

        public IAttributeAccess AttributeAccess
        {
            get { return this; }
        }

        public ILinkAccess LinkAccess
        {
            get { return this; }
        }

        public IConfigObjectEvents Events
        {
            get { return this; }
        }

        public IHwcnBasicsFacade HwcnBasicsFacade
        {
            get { return m_Facade ?? (m_Facade = Project.WorkingContext.LoadHwcnBasicsFacadeDlc()); }
        }

        public void Delete()
        {
            if (IsDeleted)
            {
                return;
            }

            IsDeleting = true;
            Project.DropLinks(this);
            IsDeleted = true;
            IsDeleting = false;
        }

        public object GetAttributeSet(Type type, bool inherited)
        {
            if (type == typeof(ICoreAttributes))
            {
                return this;
            }

            lock (m_AttributeSets)
            {
                return m_AttributeSets.TryGetValue(type, out object attributeSet) ? attributeSet : null;
            }
        }

        internal void AddAttributeSet(Type type, object attributeSet)
        {
            lock (m_AttributeSets)
            {
                m_AttributeSets[type] = attributeSet;
            }
        }

        public bool IsTypeOf(string fullName)
        {
            for (ConfigObjectTypeInfo type = Type; type != null; type = type.BaseType)
            {
                if (type.FullName == fullName)
                {
                    return true;
                }
            }

            return false;
        }

        public bool IsTypeOf(int typeId, bool derived)
        {
            for (ConfigObjectTypeInfo type = Type; type != null; type = derived ? type.BaseType : null)
            {
                if (type.TypeId == typeId)
                {
                    return true;
                }
            }

            return false;
        }

        public ICoreObjectCollection GetLinkedObjects(RelationId relation)
        {
            return GetLinkedObjects(relation, GetLinkedObjectsFlags.None);
        }

        public ICoreObjectCollection GetLinkedObjects(RelationId relation, GetLinkedObjectsFlags flags)
        {
            if (IsDeleted)
            {
                throw new InvalidOperationException("The object was deleted.");
            }

            return new CoreObjectCollection(Project.Linked(this, relation, flags));
        }

        public ICoreObjectCollection TryGetLinkedObjects(RelationId relation, GetLinkedObjectsFlags flags)
        {
            return new CoreObjectCollection(IsDeleted ? new List<ICoreObject>() : Project.Linked(this, relation, flags));
        }

        public int AddLink(RelationId relation, ICoreObject target)
        {
            return Project.AddLink(this, relation, target);
        }

        public bool RemoveLink(RelationId relation, ICoreObject target)
        {
            return Project.RemoveLink(this, relation, target);
        }

        public T GetAnyAttribute<T>(string name, AttributeAccessCode code, T defaultValue)
        {
            bool read = TryRead(name, out T value);
            if (code != null)
            {
                code.IsOkay = read;
            }

            return read ? value : defaultValue;
        }

        public AttributeAccessCode SetAnyAttribute<T>(string name, T value)
        {
            return new AttributeAccessCode { IsOkay = Write(name, value) };
        }

        public int AddAnyAttribute<T>(string name, Type attributeType, T value, bool readOnly, bool persistent)
        {
            var attribute = new Attribute(attributeType ?? typeof(T), value, readOnly);
            if (!attribute.Fits(value))
            {
                return -2;
            }

            lock (m_Attributes)
            {
                if (m_Attributes.ContainsKey(name))
                {
                    return -1;
                }

                m_Attributes.Add(name, attribute);
            }

            return 0;
        }

        public AttributeProperties GetAttributeProperties(string name)
        {
            lock (m_Attributes)
            {
                return m_Attributes.TryGetValue(name, out Attribute attribute) ? new AttributeProperties(attribute.Type) : null;
            }
        }

        /// <summary>
        /// Proposes the value, or the value with a number appended, so that no living sibling has it.
        /// </summary>
        public NameServiceResult GetUniqueValue(string attributeName, string proposal, bool provideName)
        {
            if (string.IsNullOrEmpty(proposal) && provideName)
            {
                TryRead(attributeName, out proposal);
            }

            if (string.IsNullOrEmpty(proposal))
            {
                return new NameServiceResult(ReturnCode.ProposalInvalid, null);
            }

            return new NameServiceResult(ReturnCode.CheckMakesSenseButUniquenessIsNotGuaranteed, Project.UniqueValue(Parent, attributeName, proposal, this));
        }

        public IConfigLinkCollection GetLinkCollection(int relation)
        {
            return new ConfigLinkCollection(this, (RelationId)relation);
        }

        public override string ToString()
        {
            return Name;
        }

        internal bool HasAttribute(string name)
        {
            lock (m_Attributes)
            {
                return m_Attributes.ContainsKey(name);
            }
        }

        internal bool TryRead<T>(string name, out T value)
        {
            lock (m_Attributes)
            {
                if (name != null && m_Attributes.TryGetValue(name, out Attribute attribute) && (attribute.Value is T || (attribute.Value == null && default(T) == null)))
                {
                    value = (T)attribute.Value;
                    return true;
                }
            }

            value = default(T);
            return false;
        }

        /// <summary>
        /// Writes an existing, writable attribute with a value of its type and raises ObjectChanged.
        /// </summary>
        internal bool Write(string name, object value)
        {
            if (IsDeleted || name == null)
            {
                return false;
            }

            lock (m_Attributes)
            {
                if (!m_Attributes.TryGetValue(name, out Attribute attribute) || attribute.ReadOnly || !attribute.Fits(value))
                {
                    return false;
                }

                attribute.Value = value;
            }

            ObjectChanged?.Invoke(this, new ObjectChangedEventArgs(name, Project.IsUndoing));
            return true;
        }

        private sealed class Attribute
        {
            public Attribute(Type type, object value, bool readOnly)
            {
                Type = type;
                Value = value;
                ReadOnly = readOnly;
            }

            public Type Type { get; }

            public object Value { get; set; }

            public bool ReadOnly { get; }

            public bool Fits(object value)
            {
                return value == null ? !Type.IsValueType || Nullable.GetUnderlyingType(Type) != null : Type.IsInstanceOfType(value);
            }
        }

        private sealed class CoreObjectCollection : ICoreObjectCollection
        {
            private readonly List<ICoreObject> m_Items;

            public CoreObjectCollection(List<ICoreObject> items)
            {
                m_Items = items;
            }

            public int Count
            {
                get { return m_Items.Count; }
            }

            public ICoreObject this[int index]
            {
                get { return m_Items[index]; }
            }

            public IEnumerator<ICoreObject> GetEnumerator()
            {
                return m_Items.GetEnumerator();
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }
        }

        private sealed class ConfigLinkCollection : IConfigLinkCollection
        {
            private readonly StoredObject m_Owner;
            private readonly RelationId m_Relation;

            public ConfigLinkCollection(StoredObject owner, RelationId relation)
            {
                m_Owner = owner;
                m_Relation = relation;
            }

            public int Count
            {
                get { return Items.Count; }
            }

            private List<ICoreObject> Items
            {
                get { return m_Owner.Project.Linked(m_Owner, m_Relation, GetLinkedObjectsFlags.None); }
            }

            public bool Contains(IConfigBase item)
            {
                return item is IConfigObject configObject && Items.Contains(configObject.CoreObject);
            }

            public void Remove(IConfigBase item)
            {
                if (item is IConfigObject configObject)
                {
                    m_Owner.RemoveLink(m_Relation, configObject.CoreObject);
                }
            }

            public IEnumerator GetEnumerator()
            {
                return Items.Cast<IConfigObject>().GetEnumerator();
            }
        }
    }
}
