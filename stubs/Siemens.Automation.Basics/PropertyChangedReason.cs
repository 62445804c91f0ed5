// Stand-in for the host's reasons why a bound property changed.
using System;

namespace Siemens.Automation.Basics
{
    /// <summary>
    /// Why a property adapter reports a change.
    /// </summary>
    [Flags]
    public enum PropertyChangedReason
    {
        /// <summary>No reason.</summary>
        None = 0,

        /// <summary>The adapter itself changed.</summary>
        AdapterChanged = 1,

        /// <summary>The adapter's value changed.</summary>
        AdapterValueChanged = 2,

        /// <summary>The owner changed the value.</summary>
        ChangedByOwner = 4,

        /// <summary>A command changed the value.</summary>
        ChangedByCommand = 8,

        /// <summary>Browsable or read-only changed.</summary>
        BrowseableOrReadonlyChanged = 16
    }
}
