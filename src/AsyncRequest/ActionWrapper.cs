using System;
using System.Collections.Concurrent;

namespace Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.Utilities.AsyncRequest
{
    /// <summary>
    /// Holds an action to execute on the gui thread
    /// </summary>
    internal class ActionWrapper
    {
        /// <summary>
        /// Gets the stored action
        /// </summary>
        public Action Action { get; private set; }
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="action">Action to be stored.</param>
        public ActionWrapper(Action action)
        {
            Action = action;
        }

        /// <summary>
        /// Clears the stored action because the thread is shutting down.
        /// </summary>
        public void Stop()
        {
            // A taken task whose action is null has already run or is no longer to be run.
            Action = null;
        }
    }
}
