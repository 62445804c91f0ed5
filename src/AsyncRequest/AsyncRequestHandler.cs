/*
 * Runs named request behaviours against target objects on one shared thread pool, with one
 * TargetHandler per target that is created on first use and then reused. PostRequest sends a
 * single request. DoCyclicRequest repeats requests from a timer that re-arms itself, and keeps a
 * CyclicRequestData entry per (target, id) pair. That entry's cache, running flag and event are
 * shared with AccessCache, StopCyclicRequest and the register methods. A behaviour must be added
 * with AddBehaviour before any request names it. m_SyncObject guards the three maps, while each
 * entry is locked on its own for its cache and state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Timers;

namespace Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.Utilities.AsyncRequest
{
	public class AsyncRequestHandler : IDisposable
	{
        public const string s_ExecutionResult = "_result_";

        private Threadpool m_ThreadPool;
		private Dictionary<object, TargetHandler> m_TargetHandlers;
		
		/// <summary>
		/// Maps a behaviour name to its delegate bundle.
		/// </summary>
		private Dictionary<string, BehaviourPack> m_Behaviours;

        /// <summary>
        /// Keyed by target and id together, so the same id under two targets gives two independent
        /// cycles with separate caches and listeners.
        /// </summary>
        private Dictionary<KeyValuePair<object, string>, CyclicRequestData> m_CyclicRequests;
        
		public AsyncRequestHandler(int minThreads, int maxThreads, ThreadPriority priority)
		{
			m_ThreadPool = new Threadpool(minThreads, maxThreads, priority);
			m_TargetHandlers = new Dictionary<object, TargetHandler>();
			m_Behaviours = new Dictionary<string, BehaviourPack>();
			m_CyclicRequests = new Dictionary<KeyValuePair<object, string>, CyclicRequestData>();
        }

		/// <summary>
		/// A name that is already registered is ignored, so the first pack added under a name stays
		/// in use.
		/// </summary>
		public void AddBehaviour(string name, RequestBehaviourPrepare preparartion, RequestBehaviour behaviour, RequestFinalize finalize, WaitingSynchronizeInvoke waitInvoker = null)
		{
			lock (m_SyncObject)
			{
				if (!m_Behaviours.Keys.Contains(name))
				{
					m_Behaviours.Add(name, new BehaviourPack()
					{ 
						Preparation = preparartion, 
						Behaviour = behaviour, 
						Finalize = finalize,
						Invoke = waitInvoker
					});
				}
			}
		}

		/// <summary>
		/// Looks up the behaviour and the target's handler under the map lock, then posts outside
		/// it. A null behaviour or target makes the dictionary lookup throw ArgumentNullException.
		/// When the behaviour has a wait invoker, the returned controller is wrapped in a
		/// WaitSynchronizingRequestController. A null result from the handler is returned
		/// unwrapped.
		/// </summary>
		public IRequestController PostRequest(string behaviour, object target, object ressource, RequestReturn requestReturn, RequestOptions options, System.ComponentModel.ISynchronizeInvoke synchronizeInvoke, int lifespan)
		{
			BehaviourPack behaviourDelegate;
			TargetHandler handler;

			lock (m_SyncObject)
			{
				if (!m_Behaviours.TryGetValue(behaviour, out behaviourDelegate))
				{
					throw new ArgumentOutOfRangeException("behaviour", string.Format("Behaviour {0} was not defined.", behaviour));
				}
				if (!m_TargetHandlers.TryGetValue(target, out handler))
				{
					handler = new TargetHandler(m_ThreadPool, target);
					m_TargetHandlers.Add(target, handler);
				}
			}

			if (behaviourDelegate.Invoke != null)
			{
				// note: trigger cleanup from time to time to recover blocked targets which dont return requests anymore
				behaviourDelegate.Invoke.TriggerCleanUp();
				// The behaviour's invoker replaces the caller's only when the caller passed none
				// and set UseBehaviourThreadSync. An explicit synchronizeInvoke always wins.
				if (synchronizeInvoke == null && (options & RequestOptions.UseBehaviourThreadSync) != RequestOptions.None)
				{
					synchronizeInvoke = behaviourDelegate.Invoke;
				}
			}

			IRequestController result = handler.Request(ressource, behaviourDelegate, requestReturn, options, synchronizeInvoke, lifespan);

			if (behaviourDelegate.Invoke != null && result != null)
			{
				result = new WaitSynchronizingRequestController(behaviourDelegate.Invoke, result);
			}

            return result;
		}

        /// <summary>
        /// Returns false when no entry exists for the pair or no cycle has created its cache yet.
        /// Otherwise it runs the action on the cache under the entry lock and returns true.
        /// </summary>
        public bool AccessCache(object target, string id, AccessCache action, bool notify)
        {
            if (action == null) { throw new ArgumentNullException("action"); }
            if(target == null) { throw new ArgumentNullException("target"); } 
            if(id == null) { throw new ArgumentNullException("id"); }

            CyclicRequestData data;
            lock (m_SyncObject)
            {
                if (!m_CyclicRequests.TryGetValue(new KeyValuePair<object, string>(target, id), out data))
                {
                    return false;
                }
            }

            // The map lock is released before locking the entry so a slow action does not block
            // other keys; the entry may already be forgotten by a stop. A listener alone makes an
            // entry without a cache, which comes with the first start.
            lock (data)
            {
                if (data.Cache == null)
                {
                    return false;
                }
                action(data.Cache);
                if (notify)
                {
                    // The sender is the action's target instance, which is null when the action is
                    // a static method.
                    data.Invoke(action.Target, new CyclingRequestChangeEventArgs(target, id, CyclicRequestEventType.Action));
                }
            }

            return true;
        }


        private delegate void OnCyclingStopCallback();
        /// <summary>
        /// State for one (target, id) pair. Running marks an active cycle, OnStop holds the stop
        /// callback of the DoCyclicRequest call that owns the cycle, and Cache lives on across
        /// restarts until the entry is removed. HasClients decides whether
        /// UnregisterOnCyclicRequest may drop the entry. RequestImplementation is never cleared
        /// here, so an entry that was ever started stays until a stop with forget.
        /// </summary>
        private class CyclicRequestData
        {
            public Dictionary<string, object> Cache { get; set; }
            public bool Running { get; set; }
            public ICyclicRequest RequestImplementation { get; set; }
            public OnCyclingStopCallback OnStop { get; set; }

            public event EventHandler<CyclingRequestChangeEventArgs> Event;

            public bool HasClients { get { return Event != null || RequestImplementation != null; } }

            public CyclicRequestData()
            {
                Cache = null;
                Running = false;
                RequestImplementation = null;
                OnStop = null;
            }

            /// <summary>
            /// Handlers run on the calling thread. Both callers hold the entry lock, so handlers
            /// run under it too.
            /// </summary>
            public void Invoke(object sender, CyclingRequestChangeEventArgs args)
            {
                if (Event != null)
                {
                    Event(sender, args);
                }
            }
        }

        /// <summary>
        /// Starts a cycle for the pair unless one is already running, in which case the call
        /// changes nothing. Each timer tick posts one request with IgnoreCached and lifespan 0 and
        /// re-arms the timer. The completion callback writes the results into the shared cache and
        /// raises Read. StopCyclicRequest ends the cycle through onStop, and the timer stops itself
        /// on its next tick.
        /// </summary>
        public void DoCyclicRequest(string behaviour, object target, string id, ICyclicRequest requestImplementation, System.ComponentModel.ISynchronizeInvoke synchronizeInvoke) 
        {
            #region Validate
            if (requestImplementation == null) { throw new ArgumentNullException("requestImplementation"); }
            if (target == null) { throw new ArgumentNullException("target"); }
            if (id == null) { throw new ArgumentNullException("id"); }
            #endregion

            IRequestController requestController = null;
            KeyValuePair<object, string> key = new KeyValuePair<object, string>(target, id);
            Dictionary<string, object> cachedData = null;
            // System.Timers.Timer rejects an interval that is not positive, so Interval must be
            // above zero.
            System.Timers.Timer timer = new System.Timers.Timer(requestImplementation.Interval);

            // Captured by the closures below, so this flag belongs to this call only. A later
            // restart of the same key gets its own flag and timer.
            bool thisInstanceRunning = true;
            ElapsedEventHandler onElapsed = null;

            // Stored as data.OnStop and run by StopCyclicRequest under the entry lock. It hands
            // the cache to the implementation.
            OnCyclingStopCallback onStop = () =>
            {
                thisInstanceRunning = false;
                requestImplementation.RequestCyclingStopped(cachedData);
            };

            ICyclicRequest oldRequestImplemenation = null;
            bool alreadyRunning;
            BehaviourPack behaviourDelegate;
            TargetHandler handler;
            CyclicRequestData data;
            lock (m_SyncObject)
            {
                #region ThreadHandler
                if (!m_Behaviours.TryGetValue(behaviour, out behaviourDelegate))
                {
                    throw new ArgumentOutOfRangeException("behaviour", string.Format("Behaviour {0} was not defined.", behaviour));
                }
                if (!m_TargetHandlers.TryGetValue(target, out handler))
                {
                    handler = new TargetHandler(m_ThreadPool, target);
                    m_TargetHandlers.Add(target, handler);
                }
                #endregion


                // The entry may already exist from RegisterOnCyclicRequest or from an earlier
                // cycle, and its cache and listeners are kept.
                if (!m_CyclicRequests.ContainsKey(key))
                {
                    m_CyclicRequests.Add(key, new CyclicRequestData());
                }

                data = m_CyclicRequests[key];

                // The entry lock is taken inside the map lock, so the running check and the claim
                // of the entry happen in one step.
                lock (data)
                {
                    alreadyRunning = data.Running;
                    if (!alreadyRunning)
                    {
                        data.Running = true;
                        oldRequestImplemenation = data.RequestImplementation;
                        data.RequestImplementation = requestImplementation;
                        data.OnStop = onStop;
                    }
                }
            }
           
            // A second start while running returns here, before the new implementation is
            // attached.
            if (alreadyRunning)
                return;

            // The previous implementation is detached before the new one is attached, so one
            // implementation per key stays attached.
            if (oldRequestImplemenation != null)
            {
                oldRequestImplemenation.Detach();
            }
            requestImplementation.Attach();

            CyclicRequestData dataCache = data;
            lock (dataCache)
            {
                if (dataCache.Cache == null)
                {
                    // Falls back to an empty dictionary when the implementation supplies no cache.
                    dataCache.Cache = requestImplementation.CreateNewCache() ?? new Dictionary<string, object>();
                }

                cachedData = dataCache.Cache;
            }

            // Clearing requestController after the cache update lets the next tick post a new
            // request.
            RequestReturn callback = (Dictionary<string, object> translations) =>
            {
                lock (dataCache)
                {
                    requestImplementation.CallbackToCache(translations, cachedData);
                    dataCache.Invoke(this, new CyclingRequestChangeEventArgs(target, id, CyclicRequestEventType.Read));
                }

                requestController = null;
            };

            ElapsedEventHandler onElapsedRequest = (Object sender, ElapsedEventArgs e) =>
            {
                if (!thisInstanceRunning)
                {
                    timer.Stop();
                    timer.Elapsed -= onElapsed;

                    timer = null;
                    return;
                }
                
                // No new request is posted while the previous one is still Queued, so a slow
                // target gets at most one waiting request per cycle. For example, with a 100 ms
                // interval and a queue that takes 300 ms, about two ticks only re-arm the timer.
                if (requestController == null || requestController.State != RequestState.Queued)
                {
                    object ressource = requestImplementation.NextRessource(cachedData);
                    requestController = handler.Request(ressource, behaviourDelegate, callback, RequestOptions.IgnoreCached, synchronizeInvoke, 0);
                }
                
                // AutoReset is false, so the timer has to be restarted by hand. Interval is read
                // again on each tick, which lets the implementation change the period.
                if (thisInstanceRunning)
                {
                    timer.Interval = requestImplementation.Interval;
                    timer.Start();
                }
            };

            // With a synchronizer, each tick runs through ISynchronizeInvoke.Invoke, which blocks
            // the timer thread until the tick has finished on that context.
            if (synchronizeInvoke != null)
            {
                onElapsed = (Object sender, ElapsedEventArgs e) => 
                {
                    synchronizeInvoke.Invoke(onElapsedRequest, new object[] { sender, e });
                };
            }
            else
            {
                onElapsed = onElapsedRequest;
            }

            timer.AutoReset = false;
            timer.Elapsed += onElapsed;
            timer.Enabled = true;

            // note: two times triggered to avoid inital inaccuracies 
            timer.Start();
            // Calling the handler directly posts the first request at once, on the caller's thread
            // or through the synchronizer, instead of waiting one full interval.
            onElapsed(null, null);

        }

        /// <summary>
        /// Returns false when no entry exists, including after a stop with forget. Running is read
        /// without the entry lock.
        /// </summary>
        public bool IsCyclicRequestRunning(object target, string id)
        {
            #region Validate
            if (target == null) { throw new ArgumentNullException("target"); }
            if (id == null) { throw new ArgumentNullException("id"); }
            #endregion

            KeyValuePair<object, string> key = new KeyValuePair<object, string>(target, id);

            CyclicRequestData data;
            lock (m_SyncObject)
            {
                if (!m_CyclicRequests.TryGetValue(key, out data))
                {
                    return false;
                }
            }

            return data.Running;
        }

        /// <summary>
        /// Returns whether the cycle was running. With forget set, the entry and its cache and
        /// listeners are removed from the map before the stop. OnStop is cleared after it runs, so
        /// a repeated stop does not call RequestCyclingStopped again. Requests that were already
        /// posted can still complete and write to the cache.
        /// </summary>
        public bool StopCyclicRequest(object target, string id, bool forget)
        {
            #region Validate
            if (target == null) { throw new ArgumentNullException("target"); }
            if (id == null) { throw new ArgumentNullException("id"); }
            #endregion

            KeyValuePair<object, string> key = new KeyValuePair<object, string>(target, id);

            CyclicRequestData data;
            bool result;
            lock (m_SyncObject)
            {
                if (!m_CyclicRequests.TryGetValue(key, out data))
                {
                    return false;
                }

                if (forget)
                {
                    m_CyclicRequests.Remove(key);
                }
            }

            lock (data)
            {
                result = data.Running;
                data.Running = false;
                if (data.OnStop != null)
                {
                    data.OnStop();
                    data.OnStop = null;
                }
            }

            return result;
        }

        /// <summary>
        /// Creates the entry if it is missing, so a listener can subscribe before the cycle starts.
        /// Adding the same handler twice makes it run twice.
        /// </summary>
        public void RegisterOnCyclicRequest(object target, string id, EventHandler<CyclingRequestChangeEventArgs> handler)
        {
            #region Validate
            if (target == null) { throw new ArgumentNullException("target"); }
            if (id == null) { throw new ArgumentNullException("id"); }
            #endregion

            KeyValuePair<object, string> key = new KeyValuePair<object, string>(target, id);

            lock (m_SyncObject)
            {
                if (!m_CyclicRequests.ContainsKey(key))
                {
                    m_CyclicRequests.Add(key, new CyclicRequestData());
                }

                m_CyclicRequests[key].Event += handler;
            }
        }

        /// <summary>
        /// The entry is removed once it has neither listeners nor an implementation.
        /// </summary>
        public void UnregisterOnCyclicRequest(object target, string id, EventHandler<CyclingRequestChangeEventArgs> handler)
        {
            #region Validate
            if (target == null) { throw new ArgumentNullException("target"); }
            if (id == null) { throw new ArgumentNullException("id"); }
            #endregion

            KeyValuePair<object, string> key = new KeyValuePair<object, string>(target, id);

            lock (m_SyncObject)
            {
                CyclicRequestData data;
                if (!m_CyclicRequests.TryGetValue(key, out data))
                {
                    return;
                }

                data.Event -= handler;
                if (!data.HasClients)
                {
                    m_CyclicRequests.Remove(key);
                }
            }
        }

        public void Shutdown()
        {
            KeyValuePair<object, string>[] cyclicKeys;
            lock (m_SyncObject)
            {
                cyclicKeys = m_CyclicRequests.Keys.ToArray();
            }
            // Cyclic requests are stopped first, outside the map lock as their stop callbacks
            // run, so their timers post nothing more to the handlers.
            foreach (KeyValuePair<object, string> key in cyclicKeys)
            {
                StopCyclicRequest(key.Key, key.Value, false);
            }

            // Handlers are shut down under the map lock. The pool is shut down after the lock is
            // released.
            lock (m_SyncObject)
			{
				foreach(TargetHandler handler in m_TargetHandlers.Values)
				{
					handler.Shutdown();
				}
			}
			m_ThreadPool.Shutdown(false);
        }

		#region IDisposable implementation
		public void Dispose()
		{
			Dispose(true);
			System.GC.SuppressFinalize(this);
		}
		/// <summary>
		/// Most derived class should override this method to dispose all allocated resources.
		/// Call the base class version of this method from within the derived class after
		/// it's own Suspend and Cleanup are done.  Also, cascade this method to all member
		/// objects owned by derived class (if necessary) and to the base class, by calling
		/// their Dispose methods.
		/// </summary>
		/// <param name="explicitDisposing">
		/// True means called from Dispose method.</param>
		protected virtual void Dispose(bool explicitDisposing)
		{
			// Only the thread pool is disposed here. Timers and handlers are stopped only by
			// Shutdown, which Dispose does not call.
			if (explicitDisposing)
			{
				if (m_ThreadPool != null)
				{
					m_ThreadPool.Dispose();
				}
			}
		}
		#endregion

        /// <summary>
        /// The lock for m_Behaviours, m_TargetHandlers and m_CyclicRequests.
        /// </summary>
        private object m_SyncObject = new object();
    }
}
