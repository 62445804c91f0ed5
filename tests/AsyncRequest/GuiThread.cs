/*
 * Implements ISynchronizeInvoke on one background thread that runs queued actions in order from a
 * blocking collection, so tests can check which thread code ran on. BeginInvoke queues a wrapper
 * that completes a TaskCompletionSource with the result or the exception, and that task serves as
 * the IAsyncResult.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;

namespace Ncm.Utilities.Tests.AsyncRequest
{
    /// <summary>
    /// A stand-in GUI thread: one thread of the test runs what is invoked on it, in order.
    /// </summary>
    internal sealed class GuiThread : ISynchronizeInvoke, IDisposable
    {
        private readonly BlockingCollection<Action> m_Queue = new BlockingCollection<Action>();
        private readonly Thread m_Thread;

        public GuiThread()
        {
            m_Thread = new Thread(() =>
            {
                // Loops until Dispose calls CompleteAdding and the queue is empty; IsBackground
                // keeps the thread from holding the process open.
                foreach (Action action in m_Queue.GetConsumingEnumerable())
                    action();
            }) { IsBackground = true, Name = "gui" };
            m_Thread.Start();
        }

        public Thread Thread { get { return m_Thread; } }

        public bool InvokeRequired { get { return Thread.CurrentThread != m_Thread; } }

        public IAsyncResult BeginInvoke(Delegate method, object[] args)
        {
            var completion = new TaskCompletionSource<object>();
            m_Queue.Add(() =>
            {
                try { completion.SetResult(method.DynamicInvoke(args)); }
                catch (Exception ex) { completion.SetException(ex); }
            });
            return completion.Task;
        }

        public object EndInvoke(IAsyncResult result)
        {
            // Blocks until the action has run; an exception it threw comes out wrapped in an
            // AggregateException by Task.Result.
            return ((Task<object>)result).Result;
        }

        public object Invoke(Delegate method, object[] args)
        {
            // On its own thread it calls directly, since queuing and waiting there would block the
            // only thread that empties the queue.
            return InvokeRequired ? EndInvoke(BeginInvoke(method, args)) : method.DynamicInvoke(args);
        }

        public void Dispose()
        {
            m_Queue.CompleteAdding();
        }
    }
}
