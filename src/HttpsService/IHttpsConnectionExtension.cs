/*
 * Online connection extension that exposes the HTTPS address, the communication service and the
 * connection state, and runs a TCP connect poll that is started and stopped through its two
 * polling methods.
 */
using System;
using System.Threading;
using Siemens.Automation.OnlineAccess.OnlineInterface;
using Siemens.Automation.OnlineAccess.OnlineInterface.Custom;
using Siemens.Welrator.HwConfiguration.BusinessLogic.Downloader;
using Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.CommonInterfaces.ComplexData;
using Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.ErrorAndWarnings;
using Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.Utilities.BaseDevice;
using Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.Utilities.ErrorAndWarnings;

namespace Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.Utilities.HttpsService
{
    public interface IHttpsConnectionExtension : IOamConnectionExtension, IServiceProvider
    {
        IHttpsCommunicationService CommunicationService { get; }

        OamConnectionState HttpsServiceConnectionState { get; set; }

        IHttpsAddress HttpsAddress { get; }

        ManualResetEvent ResetEvent { get; }

        /// <summary>
        /// Its single object parameter matches the TimerCallback and WaitCallback delegates, so it
        /// can be handed to a timer or to the thread pool.
        /// </summary>
        void TcpConnectPollingRun(object state);

        void TcpConnectPollingStop();
    }
}
