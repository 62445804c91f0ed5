// Stand-in for the host's config object: the business view of a core object, with attribute and link access.
using System;
using System.Collections;
using Siemens.Automation.ObjectFrame;
using Siemens.Automation.ObjectFrame.NameService;

namespace Siemens.Welrator.HwConfiguration.Basics.Basics
{
    /// <summary>
    /// Anything a link collection can hold.
    /// </summary>
    public interface IConfigBase
    {
    }

    /// <summary>
    /// The config object of a core object.
    /// </summary>
    public interface IConfigObject : IConfigBase
    {
        /// <summary>Gets the underlying config object (the object itself here).</summary>
        IConfigObject ConfigObject { get; }

        /// <summary>Gets the core object.</summary>
        ICoreObject CoreObject { get; }

        /// <summary>Gets the access to the attributes.</summary>
        IAttributeAccess AttributeAccess { get; }

        /// <summary>Gets the access to the links.</summary>
        ILinkAccess LinkAccess { get; }

        /// <summary>Gets the facade of the object's working context.</summary>
        IHwcnBasicsFacade HwcnBasicsFacade { get; }

        /// <summary>Gets the object's events.</summary>
        IConfigObjectEvents Events { get; }

        /// <summary>Tells whether the object is of the type id, or derived from it when <paramref name="derived"/>.</summary>
        bool IsTypeOf(int typeId, bool derived);
    }

    /// <summary>
    /// Reads and writes attributes of a config object by name.
    /// </summary>
    public interface IAttributeAccess
    {
        /// <summary>Reads an attribute; the code tells whether it was read.</summary>
        T GetAnyAttribute<T>(string name, AttributeAccessCode code, T defaultValue);

        /// <summary>Writes an existing attribute.</summary>
        AttributeAccessCode SetAnyAttribute<T>(string name, T value);

        /// <summary>Adds an attribute; 0 when added, negative when the name is taken or the value does not fit the type.</summary>
        /// <param name="name">The attribute's name.</param>
        /// <param name="attributeType">The attribute's type; null takes the type of <typeparamref name="T"/>.</param>
        /// <param name="value">The first value.</param>
        /// <param name="readOnly">Whether writes are refused.</param>
        /// <param name="persistent">Accepted as the host's callers pass it; everything is kept in memory.</param>
        int AddAnyAttribute<T>(string name, Type attributeType, T value, bool readOnly, bool persistent);

        /// <summary>Gets the properties of an attribute, or null when there is no such attribute.</summary>
        AttributeProperties GetAttributeProperties(string name);

        /// <summary>Proposes a value of the attribute that no sibling of the object has.</summary>
        NameServiceResult GetUniqueValue(string attributeName, string proposal, bool provideName);
    }

    /// <summary>
    /// The outcome of an attribute access.
    /// </summary>
    public class AttributeAccessCode
    {
        /// <summary>Gets a value indicating whether the access succeeded.</summary>
        public bool IsOkay { get; internal set; }
    }

    /// <summary>
    /// What an attribute is.
    /// </summary>
    public class AttributeProperties
    {
        internal AttributeProperties(Type type)
        {
            Type = type;
        }

        /// <summary>Gets the attribute's type.</summary>
        public Type Type { get; }
    }

    /// <summary>
    /// Gives the links of a config object by relation.
    /// </summary>
    public interface ILinkAccess
    {
        /// <summary>Gets the objects linked by the relation, as a live collection.</summary>
        IConfigLinkCollection GetLinkCollection(int relation);
    }

    /// <summary>
    /// The objects linked by one relation of a config object.
    /// </summary>
    public interface IConfigLinkCollection : IEnumerable
    {
        /// <summary>Gets the number of linked objects.</summary>
        int Count { get; }

        /// <summary>Tells whether the object is linked.</summary>
        bool Contains(IConfigBase item);

        /// <summary>Removes the link to the object.</summary>
        void Remove(IConfigBase item);
    }

    /// <summary>
    /// A list of config objects.
    /// </summary>
    public interface IConfigObjectCollection : IEnumerable
    {
        /// <summary>Adds an object.</summary>
        void Add(IConfigObject item);
    }

    /// <summary>
    /// The events of a config object.
    /// </summary>
    public interface IConfigObjectEvents
    {
        /// <summary>Raised after an attribute was written.</summary>
        event EventHandler<ConfigObjectEventArgs> ObjectChanged;
    }

    /// <summary>
    /// Data of an event of a config object.
    /// </summary>
    public class ConfigObjectEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Tells which attribute of a config object was written.
    /// </summary>
    public class ObjectChangedEventArgs : ConfigObjectEventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ObjectChangedEventArgs"/> class.
        /// </summary>
        public ObjectChangedEventArgs(string attribute, bool createdDuringUndo)
        {
            Attribute = attribute;
            CreatedDuringUndo = createdDuringUndo;
        }

        /// <summary>Gets the name of the written attribute.</summary>
        public string Attribute { get; }

        /// <summary>Gets whether the write came from an undo.</summary>
        public bool CreatedDuringUndo { get; }
    }

    /// <summary>
    /// States of the engineering system.
    /// </summary>
    [Flags]
    public enum EngineeringSystemStates
    {
        /// <summary>Running normally.</summary>
        None = 0,

        /// <summary>A project is being loaded.</summary>
        IsLoading = 1,

        /// <summary>The system is shutting down.</summary>
        IsDisposing = 2
    }
}
