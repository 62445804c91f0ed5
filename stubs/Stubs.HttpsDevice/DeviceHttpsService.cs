// Stand-in for the HTTPS communication service that the host hands to the load validation: it plays
// a device presenting its certificate. Connecting raises HttpsRemoteCertificateValidation with that
// certificate and connects only when a handler accepts. It implements a library interface, so the tests
// and the example compile it by link, not Stubs.csproj.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.ErrorAndWarnings;
using Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.Utilities.HttpsService;

namespace Stubs.HttpsDevice
{
    /// <summary>
    /// Connection to a device that presents the certificate it is given.
    /// </summary>
    public class DeviceHttpsService : IHttpsCommunicationService
    {
        /// <summary>
        /// Initializes the service for a device presenting <paramref name="deviceCertificate"/>.
        /// </summary>
        public DeviceHttpsService(X509Certificate deviceCertificate)
        {
            m_DeviceCertificate = deviceCertificate;
        }

        public event HttpsCommunicationAborted HttpsCommunicationAborted;

        public event HttpsRemoteCertificateValidation HttpsRemoteCertificateValidation;

        /// <summary>
        /// Gets whether the last connection was accepted and is not yet disconnected.
        /// </summary>
        public bool Connected { get; private set; }

        public X509Certificate2 ClientCertificate { get; set; }

        public bool AcceptRemoteCertificate { get; set; }

        public Uri RequestUrl { get; set; }

        public List<IErrorAndWarning> ErrorAndWarnings { get; } = new List<IErrorAndWarning>();

        public List<MimeType> MimeTypes { get; } = new List<MimeType>();

        public AuthenticationSchemes Authentication { get; set; }

        public NetworkCredential NetworkCred { get; set; }

        public bool AllowWriteStreamBuffering { get; set; }

        public bool KeepAlive { get; set; }

        public bool PreAuthenticate { get; set; }

        public string ProxyHost { get; set; }

        public string ProxyPort { get; set; }

        public Version ProtocolVersion { get; set; }

        public Method HttpMethod { get; set; }

        public CookieContainer CookieContainer { get; set; }

        public int CommunicationTimeOut { get; set; }

        public int ConnectionTimeOut { get; set; }

        public Context TransferProtocol { get; set; }

        public int ConnectionPort { get; set; }

        /// <summary>
        /// Connects to the device: its certificate is handed to every handler, and the connection
        /// stands when one of them accepts it.
        /// </summary>
        public bool ExistConnectionSync(Uri uri)
        {
            return Connect(uri, false);
        }

        public bool ExistConnectionAsync(Uri uri)
        {
            return Connect(uri, false);
        }

        public bool ExistConnectionAsync(Uri uri, bool signalAborted)
        {
            return Connect(uri, signalAborted);
        }

        public void Disconnect()
        {
            Connected = false;
        }

        public void Dispose()
        {
            Disconnect();
        }

        public string HttpResponse => throw Unsupported();

        public Stream HttpResponseStream => throw Unsupported();

        public HttpStatusCode StatusCode => throw Unsupported();

        public void ExecuteRequest(HttpWebRequest httpWebRequest) => throw Unsupported();

        public HttpWebRequest CreateHttpWRequest(NameValueCollection nameValue, Dictionary<string, Dictionary<string, byte[]>> uploadFiles) => throw Unsupported();

        public HttpWebRequest CreateHttpWRequestWCustomFormdata(Dictionary<string, object> formData) => throw Unsupported();

        public IHttpsAsyncResult CreateHttpWAsyncRequest(NameValueCollection nameValue, Dictionary<string, Dictionary<string, byte[]>> uploadFiles) => throw Unsupported();

        public Dictionary<string, Dictionary<string, byte[]>> PrepareFilesForTransfer(string fieldName, Dictionary<string, byte[]> filesForTransfer, Dictionary<string, Dictionary<string, byte[]>> nestedFilesForTransfer) => throw Unsupported();

        private bool Connect(Uri uri, bool signalAborted)
        {
            RequestUrl = uri;
            Connected = false;
            if (HttpsRemoteCertificateValidation != null)
            {
                foreach (HttpsRemoteCertificateValidation handler in HttpsRemoteCertificateValidation.GetInvocationList())
                {
                    Connected |= handler(this, m_DeviceCertificate);
                }
            }

            if (!Connected && signalAborted)
            {
                HttpsCommunicationAborted?.Invoke(this);
            }

            return Connected;
        }

        private static NotSupportedException Unsupported()
        {
            return new NotSupportedException("The device stand-in only connects; it serves no requests.");
        }

        private readonly X509Certificate m_DeviceCertificate;
    }
}
