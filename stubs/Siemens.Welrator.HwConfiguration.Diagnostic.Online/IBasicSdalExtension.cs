// Stand-in for the host's contract of diagnostic online-access extensions.
using System;
using Siemens.Automation.ObjectFrame;
using Siemens.Automation.OnlineAccess.OnlineInterface;

namespace Siemens.Welrator.HwConfiguration.Diagnostic.Online
{
    /// <summary>
    /// Reads diagnostic attributes of an online object.
    /// </summary>
    public interface IBasicSdalExtension
    {
        /// <summary>Reads the attribute and calls the handler with the result.</summary>
        void AsyncGetAttribute(ICoreObject onlineCore, string attributeName, EventHandler<AcfOnlineAccessEventArgsBase> attributeEventHandler);

        /// <summary>Reads the attribute.</summary>
        OnlineAccessResult GetAttribute(ICoreObject onlineCore, string attributeName, out object value);

        /// <summary>Tells whether the attribute can be read.</summary>
        bool SupportsAttribute(ICoreObject onlineCore, string attributeName);

        /// <summary>Starts a sequence of accesses.</summary>
        void BeginSequence(ICoreObject onlineCore, string attributeName);

        /// <summary>Ends a sequence of accesses.</summary>
        void EndSequence(ICoreObject onlineCore, string attributeName);
    }
}
