/*
 * Coalesces asynchronous requests against one target object. Requests whose resource has the same
 * ToString() share a BundledRequest, which runs the behaviour once on a Threadpool thread and
 * caches its result dictionary for a lifespan. Request joins, reuses or replaces the cached bundle
 * under m_SyncObj, may run the preparation step on the caller's thread, and puts new bundles in
 * m_RequestsToDo; the single MyWorkItem then runs ExecuteRequest for one bundle at a time and
 * AfterExecute requeues itself while bundles remain. Each client gets an IRequestController,
 * either a SingleRequest fed by the fresh run or a DeferredSingleRequest that marshals an already
 * cached result. A five-second timer evicts expired entries and finalizes replaced bundles, and
 * Shutdown aborts queued work and finalizes what is left.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Collections.Concurrent;

namespace Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.Utilities.AsyncRequest
{
    internal class TargetHandler
    {
        #region Private classes

        /// <summary>
        /// One shared execution of the behaviour for one resource key. It collects the
        /// SingleRequests of its clients, holds the prepared data and the result dictionary, and
        /// counts clients and pending marshaled cache callbacks, so TargetHandler can decide
        /// whether to run, evict or finalize it.
        /// </summary>
        private class BundledRequest : IDisposable
        {
            private object m_Ressource;
            private RequestBehaviour m_Behaviour;
            private RequestFinalize m_Finalize;
            private List<SingleRequest> m_Methods;
            private List<SingleRequest> m_DefferedRequests;
            /// <summary>
            /// Set through NeedsNoClients, which can only turn it on, and cleared again by
            /// RunMethods once the clients have been served.
            /// </summary>
            private bool m_NoClientsNeeded;
            /// <summary>
            /// SingleRequests added minus those aborted while still queued, changed with
            /// Interlocked; zero makes ExecuteRequest skip the bundle unless m_NoClientsNeeded is
            /// set.
            /// </summary>
            private int m_Clients;
            /// <summary>
            /// Manual-reset gate opened by GetReady or Abort, or already open at construction when
            /// there is no preparation step; WaitReady blocks on it.
            /// </summary>
            private EventWaitHandle m_IsPrepared;
            private object[] m_PreparedData;
            /// <summary>
            /// Cache callbacks marshaled through DeferredSingleRequest that have not run yet; it is
            /// raised in Request and lowered in the marshaled delegate, both while the handler's
            /// m_SyncObj is held.
            /// </summary>
            private int m_PendingDeferredCallbackCount;

            public RequestState State { get; set; }
            /// <summary>
            /// The cache key; it has to match the ToString() key used by Request, because
            /// ExecuteRequest, AfterExecute and AbortExecutingRequest remove cache entries by it.
            /// </summary>
            public string RessourceId { get { return this.m_Ressource.ToString(); } }
            public Dictionary<string, object> Results { get; set; }
            /// <summary>
            /// Assigning false leaves an earlier true in place.
            /// </summary>
            public bool NeedsNoClients { set { m_NoClientsNeeded |= value; } }
            public bool HasNoClients { get { return m_Clients == 0 && !m_NoClientsNeeded; } }
            /// <summary>
            /// Lifespan in DateTime ticks of 100 ns; zero makes ExecuteRequest drop the bundle from
            /// the cache right after it runs.
            /// </summary>
            public long TicksLifespan { get; set; }
            public long TicksOnFinish { get; set; }
            public Exception Exception { get; set; }
            /// <summary>
            /// The main thread should not take all deferred SingleRequest instances, because the GUI thread,
            /// that is waiting for a clean cache maybe at that moment, but not receiving the deferred callbacks, which is bad!
            /// </summary>
            public bool FinishedDefferedCallbacks { get { return m_PendingDeferredCallbackCount == 0; } }

            public BundledRequest(RequestBehaviour behaviour, RequestFinalize finalize, object ressource, bool isReady)
            {
                this.m_Behaviour = behaviour;
                this.m_Finalize = finalize;
                this.m_Ressource = ressource;
                this.m_Methods = new List<SingleRequest>();
                this.m_Clients = 0;
                this.m_NoClientsNeeded = false;
                this.m_IsPrepared = new EventWaitHandle(isReady, EventResetMode.ManualReset);
                this.m_PreparedData = null;
                this.Exception = null;
                m_PendingDeferredCallbackCount = 0;
            }

            /// <summary>
            /// Marks the bundle aborted and opens the prepared gate, so threads blocked in
            /// WaitReady continue and see the aborted state; the clients themselves are aborted
            /// separately by HandleAbort.
            /// </summary>
            public void Abort()
            {
                this.State = RequestState.Aborted;

                m_IsPrepared.Set();
            }

            public void GetReady(object[] preparedData)
            {
                this.m_PreparedData = preparedData;

                m_IsPrepared.Set();
            }

            public void WaitReady()
            {
                m_IsPrepared.WaitOne();
            }

            /// <summary>
            /// Counts the callback before DeferredSingleRequest marshals it, so the timer keeps the
            /// bundle unfinalized while the callback is pending; the caller holds m_SyncObj.
            /// </summary>
            public DeferredSingleRequest AddDefferedCallback(ISynchronizeInvoke synchronize, RequestReturn requestReturn, object syncObject)
            {
                m_PendingDeferredCallbackCount++;
                return new DeferredSingleRequest(this, synchronize, requestReturn, syncObject);
            }

            public void DeferredRequestFinished()
            {
                m_PendingDeferredCallbackCount--;
            }

            public object Execute(object target)
            {
                return m_Behaviour(target, m_Ressource, m_PreparedData);
            }

            /// <summary>
            /// Delivers the result to each client: requests whose callback can run on this thread
            /// run now, the others are kept for RunDefferedMethods. The finally finishes the
            /// request whose callback threw, which Execute had already marked Cached, and every
            /// request that ran, so their waiters are released even when an exception propagates.
            /// </summary>
            public void RunMethods()
            {
                m_DefferedRequests = new List<SingleRequest>();
                List<SingleRequest> runningRequests = new List<SingleRequest>();
                SingleRequest currentRequest = null;

                try
                {
                    foreach (SingleRequest meth in m_Methods)
                    {
                        currentRequest = meth;
                        if (meth.Execute())
                            runningRequests.Add(meth);
                        else
                            m_DefferedRequests.Add(meth);
                    }
                    currentRequest = null;
                }
                finally
                {
                    if (currentRequest != null)
                        currentRequest.Finish();

                    foreach (SingleRequest meth in runningRequests)
                        meth.Finish();
                }
                m_NoClientsNeeded = false;
            }

            /// <summary>
            /// Starts every marshaled callback first and only then calls Finish on each, which
            /// waits for it through EndInvoke. The callbacks lock syncObject, so the caller must
            /// not hold that lock here or the wait could never end.
            /// </summary>
            public void RunDefferedMethods(object syncObject)
            {
                try
                {
                    foreach (SingleRequest meth in m_DefferedRequests)
                    {
                        meth.ExecuteDeffered(syncObject);
                    }
                }
                finally
                {
                    foreach (SingleRequest meth in m_DefferedRequests)
                        meth.Finish();
                }

                m_DefferedRequests = null;
            }

            /// <summary>
            /// Hands the stored "_result_" value, or null when the key is missing, to the finalize
            /// delegate and then clears the delegate, so finalization runs at most once however
            /// many cleanup paths reach the bundle.
            /// </summary>
            public void FreeRessources()
            {
                if (m_Finalize != null)
                {
                    object result = null;
                    if (Results.ContainsKey("_result_"))
                        result = Results["_result_"];

                    m_Finalize(result);
                    m_Finalize = null;
                }
            }

            public void AddMethod(SingleRequest request)
            {
                m_Methods.Add(request);
                Interlocked.Increment(ref m_Clients);
            }

            public void OnClientAbort()
            {
                Interlocked.Decrement(ref m_Clients);
            }

            /// <summary>
            /// Aborts each client; only those still Queued change state, lower m_Clients and
            /// release their waiters.
            /// </summary>
            public void HandleAbort()
            {
                foreach (SingleRequest meth in m_Methods)
                    meth.Abort();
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
                    if (m_IsPrepared != null)
                        m_IsPrepared.Dispose();
                }
            }

            #endregion
        }

        /// <summary>
        /// Controller of one client of a bundle. It delivers the bundle's result to the client's
        /// callback once, inline or marshaled, and signals m_WaitEvent when delivered or aborted;
        /// m_State moves from Queued to Cached or Aborted by compare-exchange, so delivery and
        /// Abort cannot both win.
        /// </summary>
        private class SingleRequest : IRequestController, IDisposable
        {
            private BundledRequest m_Bundle;
            private RequestReturn m_Callback;
            private WaitingSynchronizeInvoke m_SyncInvoke;
            private IAsyncResult m_AsyncResult;
            private int m_State;
            private RequestOptions m_Options;
            private EventWaitHandle m_WaitEvent;
            public SingleRequest(BundledRequest bundle, RequestReturn returnDelegate, ISynchronizeInvoke synchronizeInvoke, RequestOptions options)
            {
                m_Bundle = bundle;
                m_Callback = returnDelegate;
                m_SyncInvoke = WaitingSynchronizeInvoke.WrapInvoker(synchronizeInvoke);
                m_Options = options;
                m_State = (int)RequestState.Queued;
                m_WaitEvent = new EventWaitHandle(false, EventResetMode.ManualReset);

                // With CallbackWithoutThreadSync the callback runs on the pool thread; otherwise,
                // when no invoker was passed, the callback's target object is tried as the
                // ISynchronizeInvoke, as for an instance method of a Control.
                if ((m_Options & RequestOptions.CallbackWithoutThreadSync) != 0)
                    m_SyncInvoke = null;
                else
                {
                    if (m_SyncInvoke == null && m_Callback != null)
                        m_SyncInvoke = WaitingSynchronizeInvoke.WrapInvoker(m_Callback.Target as ISynchronizeInvoke);
                }
            }

            /// <summary>
            /// Returns false when the callback has to be marshaled to another thread, which makes
            /// RunMethods defer it; true means the request was handled here and needs Finish.
            /// </summary>
            public bool Execute()
            {
                // Without a callback there is nothing to marshal; the request is delivered at once.
                if (m_Callback == null)
                {
                    Interlocked.CompareExchange(ref m_State, (int)RequestState.Cached, (int)RequestState.Queued);
                    return true;
                }

                if (m_SyncInvoke != null && m_SyncInvoke.InvokeRequired)
                    return false;

                // Claims the request; if Abort already won, the callback is skipped but true is
                // still returned, and Finish then does nothing because the state is not Cached.
                if (Interlocked.CompareExchange(ref m_State, (int)RequestState.Cached, (int)RequestState.Queued) != (int)RequestState.Queued)
                    return true;

                if (m_Callback == null)
                {
                    m_SyncInvoke = null;
                    return true;
                }

                // Runs on the pool thread while TargetHandler holds m_SyncObj.
                m_Callback(m_Bundle.Results);
                return true;
            }

            public void ExecuteDeffered(object syncObject)
            {
                if (m_Callback == null)
                    return;

                if (Interlocked.CompareExchange(ref m_State, (int)RequestState.Cached, (int)RequestState.Queued) != (int)RequestState.Queued)
                    return;

                // The marshaled delegate copies the fields first because Finish or Abort may clear
                // them through Forget before it runs, and it locks syncObject, the handler's
                // m_SyncObj, so callbacks are serialized with Request and the cache updates.
                m_AsyncResult = m_SyncInvoke.BeginInvoke((MethodInvoker)delegate()
                {
                    BundledRequest bundle = m_Bundle;
                    RequestReturn callback = m_Callback;
                    if (bundle != null && callback != null)
                    {
                        lock (syncObject)
                        {
                            callback(bundle.Results);
                        }
                    }
                }, null);
            }

            /// <summary>
            /// Acts only on a delivered request: it waits for a marshaled callback to end, releases
            /// waiters, and drops the references to bundle, callback and invoker.
            /// </summary>
            public void Finish()
            {
                if (this.m_State != (int)RequestState.Cached)
                    return;

                if (m_SyncInvoke != null && m_AsyncResult != null)
                    m_SyncInvoke.EndInvoke(m_AsyncResult);

                m_WaitEvent.Set();
                Forget();
            }

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            protected virtual void Dispose(bool explicitDisposing)
            {
                if (explicitDisposing)
                {
                    if (m_WaitEvent != null)
                        m_WaitEvent.Dispose();
                }
            }

            #region IRequestController Member
            public RequestState State
            {
                get { return (RequestState)m_State; }
            }

            public Exception Exception
            {
                get
                {
                    BundledRequest bundle = m_Bundle;
                    return bundle == null ? null : bundle.Exception;
                }
            }

            /// <summary>
            /// Succeeds only while the request is still Queued. The handle of a
            /// WaitingSynchronizeAsyncResult is signaled whatever the outcome, so anything waiting
            /// on it, such as its EndInvoke, is released even if the marshaled callback never runs.
            /// </summary>
            public bool Abort()
            {
                int originalState = Interlocked.CompareExchange(ref m_State, (int)RequestState.Aborted, (int)RequestState.Queued);
                (m_AsyncResult as WaitingSynchronizeAsyncResult)?.SetHandle();

                if (originalState != (int)RequestState.Queued)
                    return false;

                // Lowers the bundle's client count, so if every client aborts before the run,
                // ExecuteRequest skips the behaviour.
                m_Bundle.OnClientAbort();
                m_WaitEvent.Set();
                Forget();

                return true;
            }

            public bool Wait()
            {
                return Wait(-1);
            }

            /// <summary>
            /// On the thread that callbacks are marshaled to it only polls, because blocking there
            /// would keep the marshaled callback, and so the event, from ever running; elsewhere it
            /// waits up to time milliseconds, with -1 meaning no limit.
            /// </summary>
            public bool Wait(int time)
            {
                WaitHandle wait = m_WaitEvent;

                if (m_SyncInvoke != null && !m_SyncInvoke.InvokeRequired)
                {
                    return wait.WaitOne(0);
                }

                bool success = true;
                if (wait != null)
                    success = wait.WaitOne(time);

                return success;
            }
            #endregion

            private void Forget()
            {
                m_Bundle = null;
                m_Callback = null;
                m_SyncInvoke = null;
            }
        }

        /// <summary>
        /// Controller for a client served from an already cached result whose callback must run on
        /// another thread; the constructor marshals the callback at once and the controller only
        /// tracks its completion.
        /// </summary>
        private class DeferredSingleRequest : IRequestController, IDisposable
        {
            private int m_State;
            private EventWaitHandle m_WaitEvent;
            private BundledRequest m_Request;

            public DeferredSingleRequest(BundledRequest request, ISynchronizeInvoke synchronize, RequestReturn requestReturn, object syncObject)
            {
                this.m_State = (int)RequestState.Queued;
                this.m_WaitEvent = new EventWaitHandle(false, EventResetMode.ManualReset);
                m_Request = request;

                // The finally lowers the bundle's pending count and releases waiters even if the
                // callback throws, but in that case the state stays Queued.
                synchronize.BeginInvoke((Delegate)(MethodInvoker)delegate()
                {
                    lock (syncObject)
                    {
                        try
                        {
                            requestReturn(m_Request.Results);
                        }
                        finally
                        {
                            m_Request.DeferredRequestFinished();
                            m_WaitEvent.Set();
                        }

                        Interlocked.CompareExchange(ref m_State, (int)RequestState.Cached, (int)RequestState.Queued);
                    }
                }, null);
            }

            #region IDisposable Support
            private bool disposedValue = false; // Ermittelt, ob redundante Aufrufe vorliegen.

            protected virtual void Dispose(bool disposing)
            {
                if (!disposedValue)
                {
                    if (disposing)
                    {
                        this.m_WaitEvent.Dispose();
                    }

                    disposedValue = true;
                }
            }

            #endregion
            #region IRequestController Member
            public Exception Exception { get { return m_Request.Exception; } }
            public RequestState State { get { return (RequestState)m_State; } }

            /// <summary>
            /// The marshaled delegate does not look at the state, so Abort only marks it and
            /// releases waiters; the callback still runs.
            /// </summary>
            public bool Abort()
            {
                if (Interlocked.CompareExchange(ref m_State, (int)RequestState.Aborted, (int)RequestState.Queued) != (int)RequestState.Queued)
                    return false;

                m_WaitEvent.Set();

                return true;
            }

            public bool Wait()
            {
                return Wait(-1);
            }

            public bool Wait(int time)
            {
                return m_WaitEvent.WaitOne(time);
            }
            #endregion

            public void Dispose()
            {
                Dispose(true);
            }
        }
        #endregion

        /// <summary>
        /// True while m_WorkItem is queued in the pool or running. It keeps at most one work item
        /// per handler, so bundles of one target run one at a time in queue order.
        /// </summary>
        private bool m_InQueue;
        private object m_SyncObj;
        private Threadpool m_Threadpool;
        private MyWorkItem m_WorkItem;
        private object m_Target;
        private Queue<BundledRequest> m_RequestsToDo;
        /// <summary>
        /// Maps each resource key to its current bundle, whether queued, running or cached; a key
        /// has at most one entry.
        /// </summary>
        private Dictionary<string, BundledRequest> m_Cache;
        /// <summary>
        /// Bundles taken out of the cache that still await finalization, because they were replaced
        /// or still had marshaled callbacks pending.
        /// </summary>
        private List<BundledRequest> m_ObsoleteRequests;
        private System.Timers.Timer m_Timer;
        /// <summary>
        /// The bundle whose behaviour is running, set from just before execution until normal
        /// completion, so HandleExecuteException, AfterExecute and AbortExecutingRequest can reach
        /// it.
        /// </summary>
        private BundledRequest m_CurrentRequest;

        /// <summary>
        /// Called through MyWorkItem.Abort while the pool shuts down, on the shutting-down thread;
        /// it drops the running bundle from the cache and aborts it and its clients, so no caller
        /// keeps waiting for its result.
        /// </summary>
        private void AbortExecutingRequest()
        {
            BundledRequest request = m_CurrentRequest;
            if (request != null)
            {
                lock (m_SyncObj)
                {
                    m_Cache.Remove(request.RessourceId);
                    request.Abort();
                    request.HandleAbort();
                }
            }
        }

        public TargetHandler(Threadpool pool, object target)
        {
            m_SyncObj = new object();
            m_Threadpool = pool;
            m_InQueue = false;
            m_WorkItem = new MyWorkItem(this);
            m_Target = target;
            m_Cache = new Dictionary<string, BundledRequest>();
            m_RequestsToDo = new Queue<BundledRequest>();
            m_ObsoleteRequests = new List<BundledRequest>();
            m_Timer = new System.Timers.Timer { Interval = 5000 };
            m_Timer.Elapsed += OnTickCheckCache;
            m_Timer.AutoReset = true;
            m_Timer.Start();
        }

        /// <summary>
        /// Returns a SingleRequest when the caller joins a pending or new bundle, a
        /// DeferredSingleRequest when a cached result is marshaled to it, or null when a cached
        /// result was delivered inline and no client was added.
        /// </summary>
        public IRequestController Request(object ressource, BehaviourPack behaviour, RequestReturn requestReturn, RequestOptions options, ISynchronizeInvoke synchronizeInvoke, int lifespan)
        {
            BundledRequest bundledRequest;

            SingleRequest singleRequest = null;
            DeferredSingleRequest defferedSingleRequest = null;
            bool needsQueueing = false;
            bool addSingle = false;
            bool callAgainDeferred = false;

            // Lifespan comes in milliseconds and one millisecond is 10,000 ticks, so 2000 becomes
            // 20,000,000 ticks.
            long ticksLifespan = lifespan * 10000L;

            lock (m_SyncObj)
            {
                string resId = ressource.ToString();
                if (m_Cache.ContainsKey(resId))
                {
                    bundledRequest = m_Cache[resId];
                    // A bundle that has not reached Cached is still pending, so this caller joins
                    // it as another client and shares its single run.
                    if (bundledRequest.State < RequestState.Cached)
                        addSingle = true;
                    else
                    {
                        //Filtering options
                        long currentTicks = DateTime.UtcNow.Ticks;
                        // A cached result is reused only while younger than the shorter of the
                        // bundle's and this caller's lifespan: cached with 5000 ms, a request
                        // asking for 1000 ms refreshes a result older than one second.
                        if ((options & RequestOptions.IgnoreCached) != 0
                            || bundledRequest.TicksOnFinish + Math.Min(bundledRequest.TicksLifespan, ticksLifespan) < currentTicks)
                        {
                            needsQueueing = true;
                            addSingle = true;
                        }
                        else
                        {
                            if (requestReturn != null)
                            {
                                ISynchronizeInvoke synchronizeProvider = null;
                                if ((options & RequestOptions.CallbackWithoutThreadSync) == 0)
                                    synchronizeProvider = synchronizeInvoke ?? requestReturn.Target as ISynchronizeInvoke;

                                // When no marshaling is needed, the cached result goes to the
                                // callback at once, on this thread and under m_SyncObj; otherwise
                                // it is marshaled and counted on the bundle.
                                if (synchronizeProvider == null || !synchronizeProvider.InvokeRequired)
                                    requestReturn(bundledRequest.Results);
                                else
                                    defferedSingleRequest = bundledRequest.AddDefferedCallback(synchronizeProvider, requestReturn, m_SyncObj);
                            }

                            // TriggerUpdate schedules a fresh run after serving the cache;
                            // CallAgainDeffered adds this caller as a client of bundledRequest as
                            // it stands after the replacement below.
                            needsQueueing = (options & RequestOptions.TriggerUpdate) != 0;
                            addSingle = (options & RequestOptions.CallAgainDeffered) != 0;

                            // A refresh started by TriggerUpdate is marked to run even when no
                            // client is attached.
                            callAgainDeferred = needsQueueing;
                        }

                        if (needsQueueing)
                        {
                            // The old bundle leaves the cache at once but goes to
                            // m_ObsoleteRequests, because marshaled callbacks may still read its
                            // results; the timer finalizes it later.
                            m_Cache.Remove(resId);

                            m_ObsoleteRequests.Add(bundledRequest);

                            bool isReady = behaviour.Preparation == null;
                            bundledRequest = new BundledRequest(behaviour.Behaviour, behaviour.Finalize, ressource, isReady);
                            m_Cache.Add(resId, bundledRequest);
                        }
                    }
                }
                else
                {
                    bool isReady = behaviour.Preparation == null;
                    bundledRequest = new BundledRequest(behaviour.Behaviour, behaviour.Finalize, ressource, isReady);
                    m_Cache.Add(resId, bundledRequest);

                    needsQueueing = true;
                    addSingle = true;
                }

                if (bundledRequest != null && (options & RequestOptions.EnableRequestWithoutClients) != 0)
                {
                    bundledRequest.NeedsNoClients = true;
                }

                if (needsQueueing)
                {
                    m_RequestsToDo.Enqueue(bundledRequest);

                    // From here the bundle counts as Queued and takes this caller's lifespan,
                    // which later joining clients can only shorten.
                    bundledRequest.State = RequestState.Queued;
                    bundledRequest.TicksLifespan = ticksLifespan;
                    bundledRequest.Results = null;
                    bundledRequest.NeedsNoClients = callAgainDeferred;

                    // If the work item is already queued or running, AfterExecute picks up the new
                    // bundle.
                    if (!m_InQueue)
                    {
                        m_Threadpool.Enqueue(m_WorkItem);
                        m_InQueue = true;
                    }
                }

                if (addSingle)
                {
                    singleRequest = new SingleRequest(bundledRequest, requestReturn, synchronizeInvoke, options);
                    bundledRequest.AddMethod(singleRequest);
                    // A joining client can shorten how long the result stays cached but never
                    // lengthen it: 5000 ms joined by 1000 ms leaves 1000 ms.
                    bundledRequest.TicksLifespan = Math.Min(ticksLifespan, bundledRequest.TicksLifespan);
                }
            }

            // Only the caller that queued the bundle runs the preparation, on its own thread and
            // outside the lock; a null result or an exception aborts the bundle, and the exception
            // still reaches the caller. Every other caller blocks until the bundle is prepared or
            // aborted, which for a bundle without preparation is true from construction.
            if (needsQueueing && behaviour.Preparation != null)
            {
                bool success = false;
                object[] result = null;
                try
                {
                    result = behaviour.Preparation(m_Target, ressource);
                    success = result != null;
                }
                finally
                {
                    if (success)
                        bundledRequest.GetReady(result);
                    else
                        bundledRequest.Abort();
                }
            }
            else
                bundledRequest.WaitReady();

            if (defferedSingleRequest != null)
                return defferedSingleRequest;

            return singleRequest;
        }
		
		#region Shutdown
        /// <summary>
        /// Stops cache expiry, aborts queued bundles with their clients, finalizes finished cached
        /// bundles and every obsolete bundle; it runs under m_SyncObj, so it waits for any Request
        /// or cache pass holding the lock.
        /// </summary>
        public void Shutdown()
        {
            lock (m_SyncObj)
            {
                m_Timer.Stop();
                m_Timer.Elapsed -= OnTickCheckCache;
                m_Timer = null;

                // Their clients are aborted too, so no one waits for them for good.
                foreach (BundledRequest req in m_RequestsToDo)
                {
                    req.Abort();
                    req.HandleAbort();
                }

                m_RequestsToDo.Clear();

                foreach (string resId in m_Cache.Keys)
                {
                    BundledRequest req = m_Cache[resId];
                    // Bundles still running or delivering leave the cache here without their
                    // finalize step.
                    if (req.State == RequestState.CachedAndRemovable)
                        req.FreeRessources();
                }
                m_Cache.Clear();

                foreach (BundledRequest req in m_ObsoleteRequests)
                {
                    req.FreeRessources();
                }
            }
        }
        #endregion

        /// <summary>
        /// Runs one queued bundle per work-item run. The behaviour runs outside the lock so Request
        /// calls are not blocked meanwhile; results are published and inline callbacks run under
        /// the lock, marshaled callbacks only after it is released, because they lock m_SyncObj
        /// themselves and Finish waits for them.
        /// </summary>
        private void ExecuteRequest()
        {
            BundledRequest request;
            bool aborted;
            bool removeFromCache = false;
            object result;
            Dictionary<string, object> dict;

            lock (m_SyncObj)
            {
                m_CurrentRequest = null;
                request = m_RequestsToDo.Dequeue();
            }

            // Waits on the pool thread until the caller that queued the bundle has finished the
            // preparation step.
            request.WaitReady();
            lock (m_SyncObj)
            {
                // A bundle whose clients all aborted, unless the no-clients override is set, or
                // that was itself aborted is skipped and its remaining clients aborted.
                aborted = request.HasNoClients || request.State == RequestState.Aborted;
                if (aborted)
                {
                    m_Cache.Remove(request.RessourceId);
                }
                else
                    request.State = RequestState.Executing;
            }
            if (aborted)
            {
                request.HandleAbort();
                return;
            }

            // Set only after the abort check; if the behaviour throws, it stays set so
            // HandleExecuteException and AfterExecute treat the bundle as failed.
            m_CurrentRequest = request;

            result = request.Execute(m_Target);
            dict = new Dictionary<string, object>();
            // Stored under the key that FreeRessources reads for the finalize delegate.
            dict["_result_"] = result;

            lock (m_SyncObj)
            {
                request.State = RequestState.Finishing;
                request.Results = dict;
                request.RunMethods();

                // A zero lifespan serves only the current clients: the entry leaves the cache now
                // and the bundle is finalized once its marshaled callbacks are done.
                if (request.TicksLifespan == 0)
                {
                    m_Cache.Remove(request.RessourceId);
                    removeFromCache = true;
                }
                else
                    request.TicksOnFinish = DateTime.UtcNow.Ticks;

                request.State = RequestState.Cached;
            }

            try
            {
                request.RunDefferedMethods(m_SyncObj);
            }
            finally
            {
                // From CachedAndRemovable on, the timer and Shutdown may finalize the bundle; the
                // finally sets it even when a marshaled callback failed.
                request.State = RequestState.CachedAndRemovable;
                if (removeFromCache)
                    request.FreeRessources();
            }

            m_CurrentRequest = null;
        }

        /// <summary>
        /// Runs as the work item's Finish after every ExecuteRequest, even a failed one. A bundle
        /// still recorded as current means ExecuteRequest did not reach its end; unless its state
        /// is Cached it is removed from the cache and its clients aborted. In each case the work
        /// item is requeued while bundles remain.
        /// </summary>
        private void AfterExecute()
        {
            if (m_CurrentRequest != null)
            {
                BundledRequest currentRequest = m_CurrentRequest;
                m_CurrentRequest = null;
                if (currentRequest.State != RequestState.Cached)
                {
                    lock (m_SyncObj)
                    {
                        CheckRequeue();

                        if(m_Cache.ContainsKey(currentRequest.RessourceId))
                            m_Cache.Remove(currentRequest.RessourceId);
                    }

                    currentRequest.HandleAbort();
                }
            }
            else
            {
                lock (m_SyncObj)
                {
                    CheckRequeue();
                }
            }
        }

        /// <summary>
        /// Stores the exception on the bundle, where controllers read it through Exception; when no
        /// bundle is current, as for a failure before execution began, it is dropped.
        /// </summary>
        private void HandleExecuteException(Exception exception)
        {
            if (m_CurrentRequest != null)
                m_CurrentRequest.Exception = exception;
        }

        /// <summary>
        /// Called with m_SyncObj held; clearing m_InQueue when nothing is left lets the next
        /// Request enqueue the work item again.
        /// </summary>
        private void CheckRequeue()
        {
            if (m_RequestsToDo.Count > 0)
            {
                m_Threadpool.Enqueue(m_WorkItem);
            }
            else
                m_InQueue = false;
        }

        /// <summary>
        /// Runs on a timer thread. Expired keys are gathered first and removed in a second loop,
        /// because the dictionary cannot change while its keys are enumerated.
        /// </summary>
        private void OnTickCheckCache(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Stopped while working so slow passes do not overlap; restarted at the end. A tick
            // that runs after Shutdown finds no timer.
            m_Timer?.Stop();
            // Check queue for items where LastRequest + ReturnLifetime is smaller than current Ticks

            if (m_Cache.Count > 0)
            {
                long ticks = e.SignalTime.ToUniversalTime().Ticks;
                BundledRequest req;
                List<string> removed = new List<string>();

                lock (m_SyncObj)
                {
                    List<BundledRequest> newObsoleteRequests = new List<BundledRequest>();

                    foreach (string resId in m_Cache.Keys)
                    {
                        req = m_Cache[resId];
                        // Only finished bundles expire: with a lifespan of 20,000,000 ticks and
                        // TicksOnFinish T, the first tick later than T plus two seconds removes
                        // it.
                        if (req.State == RequestState.CachedAndRemovable && req.TicksLifespan + req.TicksOnFinish < ticks)
                            removed.Add(resId);
                    }

                    foreach (string resId in removed)
                    {
                        req = m_Cache[resId];
                        m_Cache.Remove(resId);

                        // Bundles with marshaled cache callbacks still pending go to the obsolete
                        // list, so their results stay available until those callbacks have run.
                        if (req.FinishedDefferedCallbacks)
                            req.FreeRessources();
                        else
                            newObsoleteRequests.Add(req);
                    }

                    foreach (BundledRequest obsolete in m_ObsoleteRequests)
                    {
                        // An obsolete bundle is finalized once no marshaled callback is pending
                        // and it has finished or was aborted; the rest are carried into the new
                        // list.
                        if (obsolete.FinishedDefferedCallbacks
                            && (obsolete.State == RequestState.CachedAndRemovable || obsolete.State == RequestState.Aborted))
                        {
                            obsolete.FreeRessources();
                            continue;
                        }

                        newObsoleteRequests.Add(obsolete);
                    }

                    m_ObsoleteRequests = newObsoleteRequests;
                }
            }

            m_Timer?.Start();
        }

        /// <summary>
        /// The single instance is enqueued again and again; its Execute, HandleException, Finish
        /// and Abort map onto the handler's steps.
        /// </summary>
        private class MyWorkItem : WorkItem
        {
            private TargetHandler m_User;
            public MyWorkItem(TargetHandler user)
                : base()
            {
                m_User = user;
            }
            public override void Execute()
            {
                m_User.ExecuteRequest();
            }

            public override void HandleException(Exception exception)
            {
                m_User.HandleExecuteException(exception);
            }

            public override void Finish()
            {
                m_User.AfterExecute();
            }

            public override void Abort(EventWaitHandle condition, bool letFinish)
            {
                m_User.AbortExecutingRequest();
            }
        }
    }
}
