// Stand-in for the host's online access results and event data.
using System;

namespace Siemens.Automation.OnlineAccess.OnlineInterface
{
    /// <summary>
    /// The outcome of an online access.
    /// </summary>
    public enum OnlineAccessResult
    {
        /// <summary>The access succeeded.</summary>
        Ok
    }

    /// <summary>
    /// Data of an asynchronous online access.
    /// </summary>
    public class AcfOnlineAccessEventArgsBase : EventArgs
    {
    }
}
