using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.Utilities.AsyncRequest
{
    /// <summary>
    /// Wraps the invoker of a GUI thread so that the thread itself can run what was invoked on it
    /// while it waits, instead of only through its message loop.
    /// </summary>
    public class WaitingSynchronizeInvoke : ISynchronizeInvoke
    {
        private const int s_PollMilliseconds = 20;

        private static readonly ConditionalWeakTable<ISynchronizeInvoke, WaitingSynchronizeInvoke> s_Wrappers =
            new ConditionalWeakTable<ISynchronizeInvoke, WaitingSynchronizeInvoke>();

        private readonly ISynchronizeInvoke m_Inner;
        private readonly BlockingCollection<ActionWrapper> m_Tasks;

        private WaitingSynchronizeInvoke(ISynchronizeInvoke inner)
        {
            m_Inner = inner;
            m_Tasks = new BlockingCollection<ActionWrapper>(new ConcurrentQueue<ActionWrapper>());
        }

        /// <summary>
        /// Returns the one wrapper of <paramref name="invoker"/>; a wrapper is returned as it is,
        /// null gives null.
        /// </summary>
        public static WaitingSynchronizeInvoke WrapInvoker(ISynchronizeInvoke invoker)
        {
            if (invoker == null)
                return null;

            return invoker as WaitingSynchronizeInvoke ?? s_Wrappers.GetValue(invoker, inner => new WaitingSynchronizeInvoke(inner));
        }

        /// <summary>
        /// Gets whether the caller is on another thread than the invoker's.
        /// </summary>
        public bool InvokeRequired
        {
            get { return m_Inner.InvokeRequired; }
        }

        /// <summary>
        /// Queues <paramref name="method"/> for the invoker's thread; it runs once, either from the
        /// message loop or from the thread while it waits.
        /// </summary>
        public IAsyncResult BeginInvoke(Delegate method, object[] args)
        {
            return new WaitingSynchronizeAsyncResult(method, args, m_Tasks, m_Inner);
        }

        /// <summary>
        /// Waits for a method queued by <see cref="BeginInvoke"/> and returns its result; on the
        /// invoker's own thread the queued tasks are run meanwhile.
        /// </summary>
        public object EndInvoke(IAsyncResult result)
        {
            WaitingSynchronizeAsyncResult waitingResult = (WaitingSynchronizeAsyncResult)result;
            if (!InvokeRequired)
                RunTasksUntil(() => waitingResult.IsCompleted, -1);

            return waitingResult.EndInvoke();
        }

        /// <summary>
        /// Runs <paramref name="method"/> on the invoker's thread and returns its result.
        /// </summary>
        public object Invoke(Delegate method, object[] args)
        {
            if (!InvokeRequired)
                return method.DynamicInvoke(args);

            return EndInvoke(BeginInvoke(method, args));
        }

        /// <summary>
        /// Drops the tasks that already ran; on the invoker's own thread it also runs the tasks its
        /// message loop has not delivered yet, which frees the workers waiting for them.
        /// </summary>
        public void TriggerCleanUp()
        {
            bool ownThread = !InvokeRequired;
            List<ActionWrapper> pending = new List<ActionWrapper>();
            ActionWrapper task;
            for (int count = m_Tasks.Count; count > 0 && m_Tasks.TryTake(out task); count--)
            {
                Action action = task.Action;
                if (action == null)
                    continue;

                if (ownThread)
                    action();
                else
                    pending.Add(task);
            }

            foreach (ActionWrapper pendingTask in pending)
                m_Tasks.Add(pendingTask);
        }

        /// <summary>
        /// Runs the queued tasks on the calling thread until <paramref name="isDone"/> is true;
        /// false when <paramref name="milliseconds"/> (-1 without limit) passed first.
        /// </summary>
        internal bool RunTasksUntil(Func<bool> isDone, int milliseconds)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!isDone())
            {
                int slice = s_PollMilliseconds;
                if (milliseconds >= 0)
                {
                    int remaining = milliseconds - (int)watch.ElapsedMilliseconds;
                    if (remaining <= 0)
                        return false;
                    slice = Math.Min(slice, remaining);
                }

                ActionWrapper task;
                if (m_Tasks.TryTake(out task, slice))
                {
                    Action action = task.Action;
                    if (action != null)
                        action();
                }
            }

            return true;
        }
    }
}
