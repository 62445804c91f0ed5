using System;
using Siemens.Automation.CommonServices;

namespace Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.Utilities
{
    /// <summary>
    /// Shows a background progress in the status bar, identified by the caller's progress id.
    /// </summary>
    public interface ISecurityProgress : IDisposable
    {
        /// <summary>
        /// Starts the progress; null when it is already running or nothing is shown in this scope.
        /// </summary>
        /// <param name="progressId">progress id</param>
        /// <param name="isFinite">true if the progress has an end value</param>
        /// <param name="interruptible">true if the user may interrupt it</param>
        /// <param name="caption">caption</param>
        /// <param name="coreText">core text</param>
        /// <param name="progressText">progress text</param>
        /// <param name="minValue">minimum value</param>
        /// <param name="maxValue">maximum value</param>
        /// <returns>message cell instance</returns>
        IMessageCell Start(int progressId, bool isFinite, bool interruptible, string caption, string coreText, string progressText, int minValue, int maxValue);

        /// <summary>
        /// Starts an indeterminate progress from 0 to 100.
        /// </summary>
        /// <param name="progressId">progress id</param>
        /// <param name="caption">caption</param>
        /// <param name="coreText">core text</param>
        /// <param name="progressText">progress text</param>
        /// <returns>message cell instance</returns>
        IMessageCell Start(int progressId, string caption, string coreText, string progressText);

        /// <summary>
        /// Continues a running progress; null when the id is not running.
        /// </summary>
        /// <param name="progressId">progress id</param>
        /// <param name="coreText">core text</param>
        /// <param name="progressText">progress text</param>
        /// <param name="currentValue">current value</param>
        /// <returns>message cell instance</returns>
        IMessageCell Continue(int progressId, string coreText, string progressText, int currentValue = 1);

        /// <summary>
        /// Ends a running progress; null when the id is not running.
        /// </summary>
        /// <param name="progressId">progress id</param>
        /// <returns>message cell instance</returns>
        IMessageCell End(int progressId);
    }
}
