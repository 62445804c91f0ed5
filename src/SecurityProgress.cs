using System;
using System.Collections.Generic;
using Siemens.Automation.Basics;
using Siemens.Automation.CommonServices;
using Siemens.Welrator.HwConfiguration.Basics.Basics;
using Siemens.Welrator.HwConfiguration.Basics.Utilities;

namespace Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.Utilities
{
    /// <summary>
    /// This provides various methods to start/stop/continue security progress
    /// </summary>
    public class SecurityProgress : ISecurityProgress, IDisposable
    {
        private const string s_ProgressServiceId = "Siemens.Automation.FrameApplication.Progress";
        /// <summary>
        /// Loaded once in the constructor and used by every Start, Continue and End call.
        /// </summary>
        private IHwcnBasicsFacade HwcnFacade { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="SecurityProgress"/> class
        /// </summary>
        /// <param name="workingContext">working context</param>
        /// <exception cref="ArgumentNullException">Is thrown if workingcontext is null</exception>
        public SecurityProgress(IWorkingContext workingContext)
        {
            if (workingContext == null)
            {
                throw new ArgumentNullException("workingContext");
            }

            m_WorkingContext = workingContext;
            HwcnFacade = workingContext.LoadHwcnBasicsFacadeDlc();
        }

        /// <summary>
        /// Starts the security progress
        /// </summary>
        /// <param name="progressId">progress id</param>
        /// <param name="isFinite">true if is finite else false </param>
        /// <param name="interruptible">if true it can be interruptible</param>
        /// <param name="caption">caption</param>
        /// <param name="coreText">core text</param>
        /// <param name="progressText">progress text</param>
        /// <param name="minValue">minimum value</param>
        /// <param name="maxValue">maximum value</param>
        /// <returns>message cell instance</returns>
        public IMessageCell Start(int progressId, bool isFinite, bool interruptible, string caption, string coreText, string progressText, int minValue, int maxValue)
        {
            // No progress is shown while the scope is "Conversion"; Start returns null and no id
            // is recorded, so later Continue and End calls for that id do nothing.
            if (m_WorkingContext.Scope == "Conversion")
            {
                return null;
            }

            long progressNumber;

            // Check if this Id already used.
            IMessageCell msgCell = null;

            // A progress id that is already running is not started again; the call returns null
            // instead of the existing message cell.
            if (!m_ProgressIdList.TryGetValue(progressId, out progressNumber))
            {
                msgCell = HwcnFacade.FeedbackService.DefaultContext.Log(
                    s_ProgressServiceId,
                    "StartBackgroundProgress",
                    DisplayStrategy.StatusbarProgressBar,
                    new MessageCellParameters(
                        null,
                        progressId,
                        isFinite,
                        interruptible,
                        caption,
                        coreText,
                        progressText,
                        minValue,
                        maxValue));

                // The id given by the caller is mapped to the sequence number of the message cell;
                // Continue and End send that number, not the caller's id.
                m_ProgressIdList.Add(progressId, msgCell.SequentialNumber);
            }

            return msgCell;
        }

        /// <summary>
        /// Starts the security progress
        /// </summary>
        /// <param name="progressId">progress id</param>
        /// <param name="caption">caption</param>
        /// <param name="coreText">core text</param>
        /// <param name="progressText">progress text</param>
        /// <returns>message cell instance</returns>
        public IMessageCell Start(int progressId, string caption, string coreText, string progressText)
        {
            // Uses an indeterminate, non-interruptible progress with a range of 0 to 100.
            return Start(progressId, false, false, caption, coreText, progressText, 0, 100);
        }

        /// <summary>
        /// Continues the security progress
        /// </summary>
        /// <param name="progressId">progress id</param>
        /// <param name="coreText">core text</param>
        /// <param name="progressText">progress text</param>
        /// <param name="currentValue">current value</param>
        /// <returns>message cell instance</returns>
        public IMessageCell Continue(int progressId, string coreText, string progressText, int currentValue = 1)
        {
            long progressNumber;
            // An id that was never started, or has already ended, is ignored and gives null.
            if (m_ProgressIdList.TryGetValue(progressId, out progressNumber))
            {
                return HwcnFacade.FeedbackService.DefaultContext.Log(
                    s_ProgressServiceId,
                    "ContinueBackgroundProgress",
                    DisplayStrategy.StatusbarProgressBar,
                    new MessageCellParameters(null, progressNumber, coreText, progressText, currentValue));
            }

            return null;
        }

        /// <summary>
        /// Ends the security progress
        /// </summary>
        /// <param name="progressId">progress id</param>
        /// <returns>message cell instance</returns>
        public IMessageCell End(int progressId)
        {
            long progressNumber;
            if (m_ProgressIdList.TryGetValue(progressId, out progressNumber))
            {
                IMessageCell msgCell = HwcnFacade.FeedbackService.DefaultContext.Log(
                    s_ProgressServiceId,
                    "EndBackgroundProgress",
                    DisplayStrategy.StatusbarProgressBar,
                    new MessageCellParameters(
                        null,
                        progressNumber));
                // The id is removed after the end message is logged, so the same id can be started
                // again.
                m_ProgressIdList.Remove(progressId);

                return msgCell;
            }

            return null;
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private Dictionary<int, long> m_ProgressIdList = new Dictionary<int, long>();

        private IWorkingContext m_WorkingContext;

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Dispose sets the map to null, so calling Start, Continue or End after Dispose
                // throws NullReferenceException.
                if (m_ProgressIdList != null)
                {
                    m_ProgressIdList.Clear();
                    m_ProgressIdList = null;
                }

                m_WorkingContext = null;
            }
        }
    }
}
