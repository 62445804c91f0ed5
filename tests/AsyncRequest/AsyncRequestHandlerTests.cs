/*
 * Drives the asynchronous request handler through its public calls: bundling and caching equal
 * requests, aborting on failure or shutdown, finalizing results, delivering callbacks through a
 * synchronizing invoker, and running cyclic requests. Most tests register a behaviour named "b"
 * from optional preparation, execution and finalization delegates, post requests for target "T",
 * then wait on the returned controller and check its final state and the collected results. xUnit
 * builds a new class instance for each test, so each test gets its own handler field, and Dispose
 * shuts it down after the test.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.Utilities.AsyncRequest;
using Xunit;

namespace Ncm.Utilities.Tests.AsyncRequest
{
    public class AsyncRequestHandlerTests : IDisposable
    {
        /// <summary>
        /// Upper bound in milliseconds for every wait, so a hang fails the test instead of blocking
        /// the run.
        /// </summary>
        private const int s_Timeout = 10000;
        private readonly AsyncRequestHandler m_Handler = new AsyncRequestHandler(1, 2, ThreadPriority.Normal);

        /// <summary>
        /// Shutdown runs before Dispose, the same order the shutdown test uses with its own
        /// handler.
        /// </summary>
        public void Dispose()
        {
            m_Handler.Shutdown();
            m_Handler.Dispose();
        }

        [Fact]
        public void J1_BundlesPendingPostsAndAnswersLaterOnesFromTheCache()
        {
            var gate = new ManualResetEventSlim();
            int runs = 0;
            // The execution counts its runs and blocks on the gate, so the second post arrives
            // while the first is still pending; it returns "v:" plus the resource, "v:R" here.
            m_Handler.AddBehaviour("b", null, (t, r, p) => { Interlocked.Increment(ref runs); gate.Wait(s_Timeout); return "v:" + r; }, null);
            var results = new ConcurrentBag<object>();
            // Each callback takes the execution result from the delivered dictionary under
            // s_ExecutionResult and adds it to a thread-safe bag.
            RequestReturn collect = d => results.Add(d[AsyncRequestHandler.s_ExecutionResult]);

            // A lifespan above 214 s once overflowed into an already expired cache entry.
            IRequestController first = m_Handler.PostRequest("b", "T", "R", collect, RequestOptions.None, null, 300000);
            // Same behaviour, target and resource as the pending first post, and the gate opens
            // only after it, so the handler can serve both from one run.
            IRequestController second = m_Handler.PostRequest("b", "T", "R", collect, RequestOptions.None, null, 300000);
            gate.Set();

            // Both controllers end, the first in state Cached, and each callback received "v:R".
            Assert.True(first.Wait(s_Timeout) && second.Wait(s_Timeout));
            Assert.Equal(RequestState.Cached, first.State);
            Assert.Equal(new object[] { "v:R", "v:R" }, results.ToArray());

            // A third equal post gets no controller: the cached value is delivered at once, as the
            // third result shows, and the behaviour has still run only once.
            Assert.Null(m_Handler.PostRequest("b", "T", "R", collect, RequestOptions.None, null, 300000));
            Assert.Equal(3, results.Count);
            Assert.Equal(1, runs);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void FailedPreparationOrBehaviourEndsTheRequestAborted(bool failInPreparation)
        {
            bool called = false;
            // With failInPreparation the preparation returns null; otherwise it returns an empty
            // array and the execution throws, and either path must end Aborted with no callback.
            m_Handler.AddBehaviour("b",
                (t, r) => failInPreparation ? null : new object[0],
                (t, r, p) => { throw new InvalidOperationException(); },
                null);

            IRequestController request = m_Handler.PostRequest("b", "T", "R", d => called = true, RequestOptions.None, null, 1000);

            Assert.True(request.Wait(s_Timeout));
            Assert.Equal(RequestState.Aborted, request.State);
            Assert.False(called);
        }

        [Fact]
        public void LifespanZeroFinalizesTheResultAfterDelivery()
        {
            var finalized = new BlockingCollection<object>();
            // The last delegate takes the result to finalize; the collection's Add is passed
            // directly so the test can wait for it on its own thread.
            m_Handler.AddBehaviour("b", null, (t, r, p) => "v:" + r, finalized.Add);

            // A lifespan of 0 keeps nothing cached, so after delivery the result "v:R" goes to the
            // finalizer.
            m_Handler.PostRequest("b", "T", "R", d => { }, RequestOptions.None, null, 0).Wait(s_Timeout);

            object result;
            Assert.True(finalized.TryTake(out result, s_Timeout));
            Assert.Equal("v:R", result);
        }

        [Fact]
        public void J1_ARequestWithoutCallbackEndsCached()
        {
            m_Handler.AddBehaviour("b", null, (t, r, p) => r, null);

            // With no callback nothing is delivered, yet the request still completes and ends
            // Cached with its lifespan of 1000.
            IRequestController request = m_Handler.PostRequest("b", "T", "R", null, RequestOptions.None, null, 1000);

            Assert.True(request.Wait(s_Timeout));
            Assert.Equal(RequestState.Cached, request.State);
        }

        [Fact]
        public void J1_ShutdownWithFinishRunsTheQueuedWork()
        {
            // Uses the pool directly with one thread, so while the first item blocks, the other
            // two stay queued.
            var pool = new Threadpool(1, 1, ThreadPriority.Normal);
            var started = new ManualResetEventSlim();
            var gate = new ManualResetEventSlim();
            int runs = 0;
            // The first item holds the only thread until Shutdown asks it to abort.
            pool.Enqueue(new Item(() => { started.Set(); gate.Wait(s_Timeout); Interlocked.Increment(ref runs); }, gate));
            pool.Enqueue(new Item(() => Interlocked.Increment(ref runs), gate));
            pool.Enqueue(new Item(() => Interlocked.Increment(ref runs), gate));
            Assert.True(started.Wait(s_Timeout));

            // With true, Shutdown lets queued work finish: each item's Abort sets the gate, the
            // first item ends its wait, and all three items run, giving 3.
            pool.Shutdown(true);
            pool.Dispose();

            Assert.Equal(3, runs);
        }

        [Fact]
        public async Task J1_ShutdownAbortsTheRequestsStillQueued()
        {
            // One worker thread only, so R1 holds it inside the behaviour and R2 waits in the
            // queue.
            var handler = new AsyncRequestHandler(1, 1, ThreadPriority.Normal);
            var started = new ManualResetEventSlim();
            var gate = new ManualResetEventSlim();
            handler.AddBehaviour("b", null, (t, r, p) => { started.Set(); return gate.Wait(s_Timeout); }, null);
            handler.PostRequest("b", "T", "R1", d => { }, RequestOptions.None, null, 1000);
            Assert.True(started.Wait(s_Timeout));
            IRequestController queued = handler.PostRequest("b", "T", "R2", d => { }, RequestOptions.None, null, 1000);
            // The gate opens only after the queued request has ended, so R1 cannot free the thread
            // first; R2 ending can only come from Shutdown aborting it.
            var waited = Task.Run(() => { bool ended = queued.Wait(s_Timeout); gate.Set(); return ended; });

            handler.Shutdown();
            handler.Dispose();

            Assert.True(await waited);
            Assert.Equal(RequestState.Aborted, queued.State);
        }

        [Fact]
        public void J2_WaitOnTheGuiThreadRunsTheCallbackThere()
        {
            using (var gui = new GuiThread())
            {
                m_Handler.AddBehaviour("b", null, (t, r, p) => r, null, WaitingSynchronizeInvoke.WrapInvoker(gui));
                Thread callbackThread = null;

                // PostRequest and Wait run on the GUI thread, which runs one queued action at a
                // time, so the callback can reach that thread only if Wait runs it while waiting.
                bool delivered = (bool)gui.Invoke((Func<bool>)(() =>
                    m_Handler.PostRequest("b", "T", "R", d => callbackThread = Thread.CurrentThread,
                        RequestOptions.UseBehaviourThreadSync, null, 1000).Wait(s_Timeout)), null);

                Assert.True(delivered);
                Assert.Same(gui.Thread, callbackThread);
            }
        }

        [Fact]
        public void J2_TheWaitHandleOfACompletedInvocationIsSignalled()
        {
            using (var gui = new GuiThread())
            {
                WaitingSynchronizeInvoke invoker = WaitingSynchronizeInvoke.WrapInvoker(gui);
                // The invocation completes on the GUI thread; once IsCompleted is true, its wait
                // handle must already be set, checked with a zero timeout, and EndInvoke gives 42.
                IAsyncResult result = invoker.BeginInvoke((Func<int>)(() => 42), null);
                Assert.True(SpinWait.SpinUntil(() => result.IsCompleted, s_Timeout));

                Assert.True(result.AsyncWaitHandle.WaitOne(0));
                Assert.Equal(42, invoker.EndInvoke(result));
            }
        }

        [Fact]
        public void J3_CyclicRequestFillsItsCacheAndGoesOnAfterAnAbortedTick()
        {
            int preparations = 0;
            // The first tick's preparation fails, so its request is aborted.
            m_Handler.AddBehaviour("b", (t, r) => Interlocked.Increment(ref preparations) == 1 ? null : new object[0], (t, r, p) => r, null);
            // Events of the cyclic request for target "T" and id "id" are collected so the test
            // can wait for them.
            var events = new BlockingCollection<CyclingRequestChangeEventArgs>();
            m_Handler.RegisterOnCyclicRequest("T", "id", (s, e) => events.Add(e));
            // A listener alone gives no cache to access.
            Assert.False(m_Handler.AccessCache("T", "id", c => Assert.NotNull(c), false));
            var cyclic = new Counter();

            // Starts cycling; the first tick's request aborts, yet later ticks go on and the first
            // Read event arrives.
            m_Handler.DoCyclicRequest("b", "T", "id", cyclic, null);

            CyclingRequestChangeEventArgs read;
            Assert.True(events.TryTake(out read, s_Timeout));
            Assert.Equal(CyclicRequestEventType.Read, read.Type);
            // By then at least two preparations ran, the failed one and a later one that
            // succeeded.
            Assert.True(preparations >= 2);

            int merged = 0;
            // The cache of a running cyclic request starts with n at 0 and is raised by one each
            // tick, so after a Read it is at least 1. Calling with true is followed by an Action
            // event, which the loop below waits for, skipping Read events of further ticks.
            Assert.True(m_Handler.AccessCache("T", "id", c => merged = (int)c["n"], true));
            Assert.True(merged >= 1);
            CyclingRequestChangeEventArgs action;
            do
            {
                Assert.True(events.TryTake(out action, s_Timeout));
            }
            while (action.Type == CyclicRequestEventType.Read);
            Assert.Equal(CyclicRequestEventType.Action, action.Type);

            // Stopping a running request returns true; afterwards it no longer runs and
            // RequestCyclingStopped has received the cache.
            Assert.True(m_Handler.StopCyclicRequest("T", "id", false));
            Assert.False(m_Handler.IsCyclicRequestRunning("T", "id"));
            Assert.NotNull(cyclic.StoppedWith);
        }

        /// <summary>
        /// Cyclic request whose cache holds one counter "n": each tick asks for n + 1, the
        /// behaviour echoes it, and CallbackToCache stores it back, so n goes 0, 1, 2 and on.
        /// </summary>
        private class Counter : ICyclicRequest
        {
            public Dictionary<string, object> StoppedWith { get; private set; }
            public double Interval { get { return 100; } }
            public void Attach() { }
            public void Detach() { }
            public Dictionary<string, object> CreateNewCache() { return new Dictionary<string, object> { { "n", 0 } }; }
            public object NextRessource(Dictionary<string, object> cache) { return (int)cache["n"] + 1; }
            public void CallbackToCache(Dictionary<string, object> results, Dictionary<string, object> cache)
            {
                cache["n"] = results[AsyncRequestHandler.s_ExecutionResult];
            }
            public void RequestCyclingStopped(Dictionary<string, object> cache) { StoppedWith = cache; }
        }

        /// <summary>
        /// Work item whose Abort sets the given event, whatever letFinish is, so a blocked Execute
        /// waiting on that event can end.
        /// </summary>
        private class Item : WorkItem
        {
            private readonly Action m_Action;
            private readonly ManualResetEventSlim m_OnAbort;
            public Item(Action action, ManualResetEventSlim onAbort) { m_Action = action; m_OnAbort = onAbort; }
            public override void Execute() { m_Action(); }
            public override void HandleException(Exception exception) { }
            public override void Abort(EventWaitHandle condition, bool letFinish) { m_OnAbort.Set(); }
        }
    }
}
