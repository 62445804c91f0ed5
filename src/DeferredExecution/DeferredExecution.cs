/*
 * Runs actions inside nested protected sections tracked by a counter, and lets code defer work
 * until a section ends. Deferr runs its action at once with false when no section is open, or else
 * queues it. Protect opens a section, runs the call, then drains the queue, invoking each queued
 * action with true. Begin and end events bracket every section, and the wrappers below turn an
 * action into one that opens its own section, depending on the flag it receives.
 */
using System;
using System.Collections.Generic;

namespace Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.Utilities.DeferredExecution
{
    internal class DeferredExecution
    {
        #region fields

        /// <summary>
        /// Depth of open Protect calls; at 0, Deferr runs actions immediately. It is raised before
        /// each call and lowered in a finally block, so it returns to its prior value even when the
        /// call throws.
        /// </summary>
        int m_ProtectionLevel;
        /// <summary>
        /// Actions waiting for the end of a section, run first in, first out.
        /// </summary>
        Queue<Action<bool>> m_DeferredCalls;

        #endregion

        #region events

        public EventHandler<ProtectedExecutionEventArgs> OnProtectionBegin;
        public EventHandler<ProtectedExecutionEventArgs> OnProtectionEnd;

        #endregion

        #region construction
        /// <summary>
        /// Constructor
        /// </summary>
        public DeferredExecution()
        {
            m_ProtectionLevel = 0;
            m_DeferredCalls = new Queue<Action<bool>>();
        }
        #endregion

        #region interface implementation

        /// <summary>
        /// Every Protect end drains the queue, nested ones included, so an inner section also runs
        /// actions its outer section queued earlier. Begin fires before the increment and end after
        /// the decrement, so both events see the depth outside this section.
        /// </summary>
        public void Protect(Action call)
        {
            FireProtectionBeginEvent();
            m_ProtectionLevel++;
            try
            {
                // If call throws, the queued calls are left to the next section to end, and the
                // level still drops back below.
                call();
                ExecuteDeferredCalls();
            }
            finally
            {
                m_ProtectionLevel--;
                FireProtectionEndEvent();
            }
        }

        public void Deferr(Action<bool> deferredCall)
        {
            if (m_ProtectionLevel == 0)
            {
                deferredCall(false);
            }
            else
            {
                m_DeferredCalls.Enqueue(deferredCall);
            }
        }

        #region helper methods

        public Action<bool> ProtectedAction(Action<bool> call)
        {
            return b =>
                   Protect(() => call(b));
        }

        /// <summary>
        /// Opens a section only when the action is run from the queue (flag true); an immediate run
        /// outside any section goes unprotected.
        /// </summary>
        public Action<bool> ProtectedIfDefferedAction(Action<bool> call)
        {
            return b =>
                {
                    if (b)
                    {
                        Protect(() => call(b));
                    }
                    else
                    {
                        call(b);
                    }
                };
        }

        /// <summary>
        /// The reverse: a direct run with false is wrapped in a section, while a drained run with
        /// true is already inside one and calls straight through.
        /// </summary>
        public Action<bool> ProtectedIfNotDefferedAction(Action<bool> call)
        {
            return b =>
                {
                    if (!b)
                    {
                        Protect(() => call(b));
                    }
                    else
                    {
                        call(b);
                    }
                };
        }

        #endregion

        #endregion

        #region helper methods
        /// <summary>
        /// executes the deferred calls
        /// </summary>
        void ExecuteDeferredCalls()
        {
            // The level is still above zero while draining, so an action that calls Deferr queues
            // more work, and this same loop runs it before returning.
            while (m_DeferredCalls.Count > 0)
            {
                m_DeferredCalls.Dequeue()(true);
            }
        }
        #endregion

        #region private methods

        void FireProtectionBeginEvent()
        {
            // The handler is copied to a local so the null check and the call use the same
            // delegate.
            var protectionBegin = OnProtectionBegin;            
            if (protectionBegin != null)
            {
                // IsDeferred is true when this section is nested; for example, it is true when the
                // level is already 1 before an inner Protect raises it.
                protectionBegin(this, new ProtectedExecutionEventArgs((m_ProtectionLevel > 0),true));
            }
        }
        void FireProtectionEndEvent()
        {
            var protectionEnd = OnProtectionEnd;         
            if (protectionEnd != null)
            {
                protectionEnd(this, new ProtectedExecutionEventArgs((m_ProtectionLevel > 0),false));
            }
        }

        #endregion
    }

    internal class ProtectedExecutionEventArgs : EventArgs
    {
        public bool IsDeferred { get; set; }
        public bool BeginOfProtection { get; set; }
        public ProtectedExecutionEventArgs(bool isDeferred,bool beginningProtection)
        {
            IsDeferred = isDeferred;
            BeginOfProtection = beginningProtection;
        }
    }
}
