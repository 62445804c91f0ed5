using System.Collections.Generic;

namespace Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.Utilities.AsyncRequest
{
    /// <summary>
    /// What a cyclic request asks for on each tick and how its results go into the shared cache.
    /// </summary>
    public interface ICyclicRequest
    {
        /// <summary>
        /// Gets the delay in milliseconds from the end of one tick to the next; read on every tick.
        /// </summary>
        double Interval { get; }

        /// <summary>
        /// Called when this implementation starts cycling.
        /// </summary>
        void Attach();

        /// <summary>
        /// Called when another implementation starts cycling for the same key.
        /// </summary>
        void Detach();

        /// <summary>
        /// Creates the first cache of the key; null means an empty one.
        /// </summary>
        Dictionary<string, object> CreateNewCache();

        /// <summary>
        /// Returns the resource to request on this tick.
        /// </summary>
        object NextRessource(Dictionary<string, object> cache);

        /// <summary>
        /// Merges the results of a tick into the cache.
        /// </summary>
        void CallbackToCache(Dictionary<string, object> results, Dictionary<string, object> cache);

        /// <summary>
        /// Called once when the cycling is stopped.
        /// </summary>
        void RequestCyclingStopped(Dictionary<string, object> cache);
    }
}
