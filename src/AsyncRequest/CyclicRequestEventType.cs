namespace Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.Utilities.AsyncRequest
{
    /// <summary>
    /// What changed the cache of a cyclic request.
    /// </summary>
    public enum CyclicRequestEventType
    {
        /// <summary>A cyclic request delivered and its result was merged into the cache.</summary>
        Read,
        /// <summary>A caller changed the cache through <see cref="AsyncRequestHandler.AccessCache"/>.</summary>
        Action
    }
}
