/*
 * Handle for an HTTPS request running in the background: it exposes a reset event to wait on, the
 * status code and response, a progress event, and ways to disconnect or abort.
 */
using System.Net;
using System.Threading;
using System.Net.Sockets;
using Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.CommonInterfaces.ComplexData;
using Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.Utilities.ComplexData;

namespace Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.Utilities.HttpsService
{
    public delegate void HttpsProgressChangedEvent(object sender, IHttpsProgressChangedEventArgs args);

    public interface IHttpsAsyncResult
    {
        #region interface events

        event HttpsProgressChangedEvent HttpsProgressChanged;

        #endregion

        #region interface properties

        /// <summary>
        /// A ManualResetEvent stays signalled until it is reset, so every waiter is released, not
        /// just one.
        /// </summary>
        ManualResetEvent ResetEvent { get; }

        HttpStatusCode StatusCode { get; set; }

        object WebResponse { get; }

        #endregion

        #region interface methods

        void Disconnect();

        void AbortConnection();

        #endregion
    }
}
