using System;
using System.ComponentModel;
using System.Collections.Concurrent;

namespace Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.Utilities.AsyncRequest
{
    /// <summary>
    /// Bridges the two async interfaces of ncm-framework and syncronize invoke
    /// </summary>
    internal class WaitingSynchronizeAsyncResult : IAsyncResult
    {
#pragma warning disable 1591
        public bool IsCompleted { get; private set; }
        public System.Threading.WaitHandle AsyncWaitHandle { get { return m_EventWaitHandle; } }
        public object AsyncState { get { return m_Result; } }
        public bool CompletedSynchronously { get; private set; }
#pragma warning restore 1591

        private object m_Result;
        private System.Threading.EventWaitHandle m_EventWaitHandle;
        private int m_HandleSet;
        Exception m_Exception;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="method">The method which should be run MT-safe</param>
        /// <param name="args">The parameter array for the method</param>
        /// <param name="tasks">The ConcurrentQueue which contains the tasks to be executed by the GUI thread</param>
        /// <param name="synchronizeInvoke">the GUI thread which is to be opened by this class</param>
        public WaitingSynchronizeAsyncResult(Delegate method, object[] args, BlockingCollection<ActionWrapper> tasks, ISynchronizeInvoke synchronizeInvoke)
        {
            IsCompleted = false;
            CompletedSynchronously = false;
            m_Result = null;
            m_EventWaitHandle = new Func<System.Threading.EventWaitHandle>(() => { return new System.Threading.EventWaitHandle(false, System.Threading.EventResetMode.ManualReset); })();
            m_Exception = null;
            int handled = 0;
            ActionWrapper holder = null;
            Action action = () =>
            {
                // Only the first call runs the method, whether it comes from BeginInvoke or from
                // another thread taking the task from the queue.
                if (System.Threading.Interlocked.Exchange(ref handled, 1) == 0)
                {
                    holder.Stop();
                    holder = null;

                    try
                    {
                        m_Result = method.DynamicInvoke(args);
                    }
                    catch(Exception ex)
                    {
                        m_Exception = ex;
                    }
                    finally
                    {
                        IsCompleted = true;
                        // Set in finally so EndInvoke returns even when the method throws; the
                        // exception is rethrown there.
                        SetHandle();
                    }
                }
            };

            holder = new ActionWrapper(action);

            tasks.Add(holder);
            synchronizeInvoke.BeginInvoke(action, new object[]{});
        }
        ///<summary>Waits till the method is executed by the GUI thread. As soon as the method is finished, the method returns the method's result.</summary>
        public object EndInvoke()
        {
            System.Threading.EventWaitHandle evt = m_EventWaitHandle;

            if (evt != null)
            {
                // Locks the handle so only one caller waits on and closes it.
                lock (evt)
                {
                    if (!evt.SafeWaitHandle.IsClosed)
                    {
                        evt.WaitOne();
                        evt.Close();
                    }
                }
            }

            // Exchanged so the exception is rethrown only to the first EndInvoke caller.
            Exception ex = System.Threading.Interlocked.Exchange(ref m_Exception, null);
            if (ex != null)
                throw ex;

            return m_Result;
        }

        public void SetHandle()
        {
            // Flagged so the handle is set at most once, never after EndInvoke closed it; the field
            // is kept for AsyncWaitHandle and EndInvoke.
            if (System.Threading.Interlocked.Exchange(ref m_HandleSet, 1) == 0)
                m_EventWaitHandle.Set();
        }
    }
}
