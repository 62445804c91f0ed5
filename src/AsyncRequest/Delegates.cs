using System.Collections.Generic;

namespace Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.Utilities.AsyncRequest
{
    /// <summary>
    /// Prepares a request on the caller's thread; the array returned is handed to the behaviour.
    /// Null or an exception aborts the request.
    /// </summary>
    /// <param name="target">The target the request is posted for.</param>
    /// <param name="ressource">The requested resource.</param>
    public delegate object[] RequestBehaviourPrepare(object target, object ressource);

    /// <summary>
    /// Does the work of a request on a pool thread and returns its result.
    /// </summary>
    /// <param name="target">The target the request is posted for.</param>
    /// <param name="ressource">The requested resource.</param>
    /// <param name="preparedData">What the preparation returned, or null without a preparation.</param>
    public delegate object RequestBehaviour(object target, object ressource, object[] preparedData);

    /// <summary>
    /// Frees a result once it leaves the cache.
    /// </summary>
    /// <param name="result">The result the behaviour returned.</param>
    public delegate void RequestFinalize(object result);

    /// <summary>
    /// Receives the results of a request; the behaviour's result is kept under
    /// <see cref="AsyncRequestHandler.s_ExecutionResult"/>.
    /// </summary>
    /// <param name="results">The results of the request.</param>
    public delegate void RequestReturn(Dictionary<string, object> results);

    /// <summary>
    /// Reads or changes the shared cache of a cyclic request.
    /// </summary>
    /// <param name="cache">The cache of the cyclic request.</param>
    public delegate void AccessCache(Dictionary<string, object> cache);
}
