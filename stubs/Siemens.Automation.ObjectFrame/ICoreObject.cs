// Stand-in for the host's core object: the persistent object with attributes and links.
using System;
using System.Collections.Generic;

namespace Siemens.Automation.ObjectFrame
{
    /// <summary>
    /// An object of the project.
    /// </summary>
    public interface ICoreObject
    {
        /// <summary>Gets the object's id.</summary>
        ObjectId Id { get; }

        /// <summary>Gets a value indicating whether the object was deleted.</summary>
        bool IsDeleted { get; }

        /// <summary>Gets a value indicating whether the object is being deleted.</summary>
        bool IsDeleting { get; }

        /// <summary>Deletes the object and its links.</summary>
        void Delete();

        /// <summary>Gets the attribute set of the given interface type, or null.</summary>
        object GetAttributeSet(Type type, bool inherited);

        /// <summary>Tells whether the object is of the type of the given full name or derived from it.</summary>
        bool IsTypeOf(string fullName);

        /// <summary>Gets the objects linked by the relation; throws for a deleted object.</summary>
        ICoreObjectCollection GetLinkedObjects(RelationId relation);

        /// <summary>Gets the objects linked by the relation; throws for a deleted object.</summary>
        ICoreObjectCollection GetLinkedObjects(RelationId relation, GetLinkedObjectsFlags flags);

        /// <summary>Gets the objects linked by the relation; empty for a deleted object.</summary>
        ICoreObjectCollection TryGetLinkedObjects(RelationId relation, GetLinkedObjectsFlags flags);

        /// <summary>Links the object to another; 0 when linked, negative when not.</summary>
        int AddLink(RelationId relation, ICoreObject target);

        /// <summary>Removes a link; true when there was one.</summary>
        bool RemoveLink(RelationId relation, ICoreObject target);
    }

    /// <summary>
    /// Linked objects.
    /// </summary>
    public interface ICoreObjectCollection : IEnumerable<ICoreObject>
    {
        /// <summary>Gets the number of objects.</summary>
        int Count { get; }

        /// <summary>Gets the object at the index.</summary>
        ICoreObject this[int index] { get; }
    }

    /// <summary>
    /// The attributes every core object has.
    /// </summary>
    public interface ICoreAttributes
    {
        /// <summary>Gets the object's name.</summary>
        string Name { get; }

        /// <summary>Gets the object's subtype.</summary>
        string Subtype { get; }

        /// <summary>Gets or sets the time of the last change.</summary>
        DateTime ModifiedTime { get; set; }
    }

    /// <summary>
    /// Failure of the object model.
    /// </summary>
    public class ConfigException : Exception
    {
    }
}
