/*
 * Runs WorkItems on a fixed-size set of background STA threads. Enqueue adds an item to m_Work and
 * releases m_WorkSemaphore once; each woken thread takes one item, runs Execute, passes any
 * exception to HandleException and then calls Finish, and a thread that wakes to an empty queue
 * exits. The pool starts minThreads threads and adds one whenever the last idle thread takes work
 * while more is queued, up to maxThreads. Shutdown stops new work, wakes every thread so it can
 * exit, and waits for or aborts threads still busy, calling each one's WorkItem.Abort.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.Utilities.AsyncRequest
{
    internal abstract class WorkItem
    {
        public abstract void Execute();

        public abstract void HandleException(Exception exception);

        public virtual void Finish()
        {
        }

        public abstract void Abort(EventWaitHandle condition, bool letFinish);
    }

    internal class Threadpool : IDisposable
    {
        private Thread m_MainThread;
        /// <summary>
        /// Slots indexed by thread id, the slot index passed to ThreadAction; a slot is cleared
        /// when its thread exits.
        /// </summary>
        private Thread[] m_Threads;
        /// <summary>
        /// The item each slot is running, so Shutdown can ask it to abort.
        /// </summary>
        private WorkItem[] m_ActiveWorkItems;
        private int m_ExistingThreads;
        private int m_RunningThreads;

        private Queue<WorkItem> m_Work;
        /// <summary>
        /// Each Enqueue and each Shutdown wake-up adds one permit; a wake-up that finds no queued
        /// work ends the thread.
        /// </summary>
        private Semaphore m_WorkSemaphore;

        private int m_MinThreads;
        private int m_MaxThreads;
        private ThreadPriority m_Priority;
        private object m_SyncObj;
        private bool m_Running;

        public Threadpool(int minThreads, int maxThreads, ThreadPriority priority)
        {
            m_MinThreads = minThreads;
            m_MaxThreads = maxThreads;
            m_Priority = priority;

            // The thread whose cultures the workers copy before each item.
            m_MainThread = Thread.CurrentThread;

            m_Threads = new Thread[maxThreads];
            m_ActiveWorkItems = new WorkItem[maxThreads];

            m_ExistingThreads = 0;
            m_RunningThreads = 0;

            m_Work = new Queue<WorkItem>();
            m_WorkSemaphore = new Semaphore(0, int.MaxValue);

            m_SyncObj = new object();
            m_Running = true;

            StartThreads(m_MinThreads);
        }

        /// <summary>
        /// Returns false once Shutdown has started; the item is queued under the lock and the
        /// semaphore released after it.
        /// </summary>
        public bool Enqueue(WorkItem workItem)
        {
            if (workItem == null)
                throw new ArgumentNullException("workItem");

            lock (m_SyncObj)
            {
                if (!m_Running)
                    return false;

                m_Work.Enqueue(workItem);
            }

            m_WorkSemaphore.Release();
            return true;
        }

        public void Shutdown(bool finish = false)
        {
            Thread[] beingHandled = new Thread[m_MaxThreads];
            lock (m_SyncObj)
            {
                m_Running = false;
                m_Threads.CopyTo(beingHandled, 0);

                if (!finish)
                    m_Work.Clear();
            }

            // One release per slot, used or not, so every thread blocked on the semaphore wakes;
            // once the queue is empty, each woken thread exits.
            foreach (Thread thr in beingHandled)
            {
                m_WorkSemaphore.Release();
            }

            bool done = false;
            EventWaitHandle beginShutdown = new EventWaitHandle(false, EventResetMode.AutoReset);
            EventWaitHandle threadFinished = new EventWaitHandle(false, EventResetMode.AutoReset);

            Thread nextShutdownThread = null;
            // Handles one busy thread per signal: with finish it joins the thread without limit,
            // otherwise it allows ten seconds and then aborts and joins it, and then signals
            // threadFinished.
            var shutdownThread = new Thread(delegate ()
                {
                    beginShutdown.WaitOne();
                    while (!done)
                    {
                        if (finish)
                        {
                            nextShutdownThread.Join();
                        }
                        else
                        {
                            if (!nextShutdownThread.Join(10000))//wait 10 seconds of time for each thread and abort if not finished
                            {
                                nextShutdownThread.Abort();
                                nextShutdownThread.Join();
                            }
                        }

                        threadFinished.Set();
                        beginShutdown.WaitOne();
                    }
                });

            shutdownThread.IsBackground = true;
            shutdownThread.Name = "Ncm_Thread_ShutdownHelper";
            shutdownThread.Priority = m_Priority;
            shutdownThread.Start();

            try
            {
                foreach (var myKpvThread in beingHandled.Select((value, i) => new { Thread = value, Work = m_ActiveWorkItems[i] }))
                {
                    nextShutdownThread = myKpvThread.Thread;

                    if (nextShutdownThread == null)
                        continue;

                    // A thread that ends within 10 ms needs no help; otherwise the helper starts
                    // watching it while the item's Abort is called here, and this loop waits until
                    // the helper saw the thread end before the next slot.
                    if (nextShutdownThread.Join(10))//wait 10 ms, else communicate abort
                    {
                        continue;
                    }

                    beginShutdown.Set();

                    try
                    {
                        if (myKpvThread.Work != null)
                            myKpvThread.Work.Abort(threadFinished, finish);
                    }
                    finally
                    {
                        threadFinished.WaitOne();//need to wait until we know this thread is not busy anymore, else get ThreadAbortException
                    }
                }
            }
            finally
            {
                // done is set before the final signal so the helper leaves its loop and can be
                // joined before the events are closed.
                done = true;
                beginShutdown.Set();
                shutdownThread.Join();
                beginShutdown.Close();
                threadFinished.Close();
            }
        }

        #region IDisposable

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool explicitDisposing)
        {
            if (explicitDisposing)
            {
                if (m_WorkSemaphore != null)
                    m_WorkSemaphore.Dispose();
            }
        }

        #endregion

        private void StartThreads(int count)
        {
            lock (m_SyncObj)
            {
                if (!m_Running)
                    return;

                // Never more than m_MaxThreads threads: with 4 allowed, 3 existing and count 2,
                // toCreate is min(4, 5) minus 3, which is 1.
                int toCreate = Math.Min(m_MaxThreads, m_ExistingThreads + count) - m_ExistingThreads;
                for (int i = 0, j = 0; j < toCreate; j++)
                {
                    // Each new thread takes the first free slot, whose index becomes its id and
                    // name suffix.
                    while (m_Threads[i] != null)
                        i++;

                    Thread thr = new Thread(ThreadAction);
                    thr.IsBackground = true;
                    thr.Name = "Ncm_Thread_" + i;
                    thr.Priority = m_Priority;

                    m_Threads[i] = thr;

                    thr.SetApartmentState(ApartmentState.STA);
                    thr.Start(i);
                }
                m_ExistingThreads += toCreate;
            }
        }
        private void ThreadAction(object objThreadId)
        {
            int threadId = (int)objThreadId;
            WorkItem requestItem = null;

            Thread thisThread = Thread.CurrentThread;

            try
            {
                // Runs on after Shutdown until the queue is empty, so work kept by Shutdown with
                // finish set still runs.
                while (true)
                {
                    m_WorkSemaphore.WaitOne();
                    bool needAnotherThread = false;

                    lock (m_SyncObj)
                    {
                        if (m_Work.Count > 0)
                        {
                            requestItem = m_Work.Dequeue();
                            Interlocked.Increment(ref m_RunningThreads);
                            // Growth is decided under the lock but the thread is started after it
                            // is released.
                            if (m_RunningThreads == m_ExistingThreads && m_Work.Count > 0)
                            {
                                needAnotherThread = true;
                            }
                        }
                    }

                    if (needAnotherThread)
                        StartThreads(1);

                    // Woken with nothing to do, which after Shutdown's releases ends the thread.
                    if (requestItem == null)
                        break;

                    m_ActiveWorkItems[threadId] = requestItem;

                    thisThread.CurrentCulture = m_MainThread.CurrentCulture;
                    thisThread.CurrentUICulture = m_MainThread.CurrentUICulture;

                    try
                    {
                        try
                        {
                            requestItem.Execute();
                        }
                        catch (Exception exception)
                        {
                            requestItem.HandleException(exception);
                        }
                    }
                    finally
                    {
                        // Finish runs even after a failure, and only then are the slot's item and
                        // the busy count cleared.
                        requestItem.Finish();
                        m_ActiveWorkItems[threadId] = null;
                        Interlocked.Decrement(ref m_RunningThreads);
                    }

                    requestItem = null;
                }
            }
            catch (ThreadAbortException)
            {
                // An abort from Shutdown is cancelled so the thread leaves through the finally,
                // frees its slot and returns instead of the exception being rethrown.
                Thread.ResetAbort();
            }
            finally
            {
                RemoveThread(threadId);
            }
        }

        private void RemoveThread(int id)
        {
            lock (m_SyncObj)
            {
                m_Threads[id] = null;
            }
        }
    }
}
