/*
 * Settings for one HTTP or HTTPS exchange: target URL, verb, protocol, port, proxy, timeouts,
 * cookies, accepted media types and certificate acceptance; the address and communication service
 * interfaces both inherit it.
 */
using System;
using System.Net;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

namespace Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.Utilities.HttpsService
{
    /// <summary>
    /// Returns true to accept the remote server's certificate.
    /// </summary>
    public delegate bool HttpsRemoteCertificateValidation(object sender, X509Certificate remoteCertificate);

    public interface IHttpsCommunicationData : IDisposable
    {
        #region interface Properties

        bool AllowWriteStreamBuffering { get; set; }

        bool KeepAlive { get; set; }

        bool PreAuthenticate { get; set; }

        string ProxyHost { get; set; }

        /// <summary>
        /// The proxy port is a string, unlike the integer ConnectionPort.
        /// </summary>
        string ProxyPort { get; set; }

        List<MimeType> MimeTypes { get; }

        Version ProtocolVersion { get; set; }

        bool AcceptRemoteCertificate { get; set; }

        Uri RequestUrl { get; set; }

        Method HttpMethod { get; set; }

        CookieContainer CookieContainer { get; set; }

        int CommunicationTimeOut { get; set; }

        int ConnectionTimeOut { get; set; }

        Context TransferProtocol { get; set; }

        int ConnectionPort { get; set; }

        #endregion
    }
}
