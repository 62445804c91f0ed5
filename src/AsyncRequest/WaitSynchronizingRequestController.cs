using System;

namespace Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.Utilities.AsyncRequest
{
    /// <summary>
    /// A request controller whose wait, on the invoker's own thread, runs the tasks queued for that
    /// thread, so a GUI thread waiting on its own request receives the callback.
    /// </summary>
    internal class WaitSynchronizingRequestController : IRequestController
    {
        private readonly WaitingSynchronizeInvoke m_Invoker;
        private readonly IRequestController m_Inner;

        public WaitSynchronizingRequestController(WaitingSynchronizeInvoke invoker, IRequestController inner)
        {
            m_Invoker = invoker;
            m_Inner = inner;
        }

        public RequestState State
        {
            get { return m_Inner.State; }
        }

        public Exception Exception
        {
            get { return m_Inner.Exception; }
        }

        public bool Abort()
        {
            return m_Inner.Abort();
        }

        public bool Wait()
        {
            return Wait(-1);
        }

        public bool Wait(int milliseconds)
        {
            if (m_Invoker.InvokeRequired)
                return m_Inner.Wait(milliseconds);

            return m_Invoker.RunTasksUntil(() => m_Inner.Wait(0), milliseconds);
        }
    }
}
