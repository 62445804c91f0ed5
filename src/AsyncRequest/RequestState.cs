namespace Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.Utilities.AsyncRequest
{
    /// <summary>
    /// State of a request. Every state below <see cref="Cached"/> means the request is still pending
    /// or was aborted, so a new client joins it rather than reading a result.
    /// </summary>
    public enum RequestState
    {
        /// <summary>Waiting to run, or to deliver to its client.</summary>
        Queued = 0,
        /// <summary>The behaviour is running.</summary>
        Executing = 1,
        /// <summary>The results are being delivered.</summary>
        Finishing = 2,
        /// <summary>Ended without a result.</summary>
        Aborted = 3,
        /// <summary>Delivered; the result is cached.</summary>
        Cached = 4,
        /// <summary>Delivered to all clients; the cached result may be freed once it expires.</summary>
        CachedAndRemovable = 5,
        /// <summary>Done; not entered by the controllers of this library.</summary>
        Finished = 6
    }
}
