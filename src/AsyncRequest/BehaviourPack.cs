namespace Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.Utilities.AsyncRequest
{
    /// <summary>
    /// The delegates and the invoker registered under one behaviour name.
    /// </summary>
    internal class BehaviourPack
    {
        public RequestBehaviourPrepare Preparation { get; set; }
        public RequestBehaviour Behaviour { get; set; }
        public RequestFinalize Finalize { get; set; }
        public WaitingSynchronizeInvoke Invoke { get; set; }
    }
}
