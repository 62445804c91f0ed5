using System;

namespace Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.Utilities.AsyncRequest
{
    /// <summary>
    /// Options of a posted request.
    /// </summary>
    [Flags]
    public enum RequestOptions
    {
        /// <summary>No option.</summary>
        None = 0,
        /// <summary>Runs the behaviour again even when a valid cached result exists.</summary>
        IgnoreCached = 1,
        /// <summary>Never marshals the callback to an invoker.</summary>
        CallbackWithoutThreadSync = 2,
        /// <summary>Delivers a cached result and also queues a refresh.</summary>
        TriggerUpdate = 4,
        /// <summary>On a cached result, calls the caller again with the refreshed result.</summary>
        CallAgainDeffered = 8,
        /// <summary>Runs the behaviour even when every client has aborted.</summary>
        EnableRequestWithoutClients = 16,
        /// <summary>Uses the behaviour's invoker when the caller passes none.</summary>
        UseBehaviourThreadSync = 32
    }
}
