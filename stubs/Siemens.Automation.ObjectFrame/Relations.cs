// Stand-in for the host's relation identifiers and link search flags.
using System;

namespace Siemens.Automation.ObjectFrame
{
    /// <summary>
    /// Names one end of a relation between core objects. A link is stored under a positive id, from its
    /// source to its target; the negative of that id names the same relation seen from the target.
    /// Data classes define further ids by casting numbers; the stand-in's own are 1 to 199.
    /// </summary>
    public enum RelationId
    {
        /// <summary>No relation.</summary>
        None = 0,

        /// <summary>From a parent to the children made in it by a create action.</summary>
        Children = 1
    }

    /// <summary>
    /// How linked objects are looked for.
    /// </summary>
    [Flags]
    public enum GetLinkedObjectsFlags
    {
        /// <summary>Only from this end of the relation, only links in force.</summary>
        None = 0,

        /// <summary>Stop at the first object that cannot be read; in memory every object can be read.</summary>
        InterruptOnError = 1,

        /// <summary>Also follow the relation from its other end.</summary>
        SearchIndependentOfDirection = 2,

        /// <summary>Also give the objects of links that were removed.</summary>
        IncludeCanceledLinks = 4
    }
}
