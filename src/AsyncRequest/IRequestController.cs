using System;

namespace Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.Utilities.AsyncRequest
{
    /// <summary>
    /// One caller's handle on a posted request.
    /// </summary>
    public interface IRequestController
    {
        /// <summary>
        /// Gets the state of the request.
        /// </summary>
        RequestState State { get; }

        /// <summary>
        /// Gets the exception the behaviour threw, if any.
        /// </summary>
        Exception Exception { get; }

        /// <summary>
        /// Aborts the request; true when it was still queued.
        /// </summary>
        bool Abort();

        /// <summary>
        /// Waits until the request is delivered or aborted.
        /// </summary>
        bool Wait();

        /// <summary>
        /// Waits up to <paramref name="milliseconds"/> (-1 without limit); true when the request was
        /// delivered or aborted.
        /// </summary>
        bool Wait(int milliseconds);
    }
}
