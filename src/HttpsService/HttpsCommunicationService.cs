using System.IO;
using System.Net.Sockets;
using System;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Collections.Generic;
using Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.CommonInterfaces.ComplexData;
using System.Collections.Specialized;
using Siemens.Automation.Basics;
using Siemens.Automation.ObjectFrame;
using Siemens.Automation.ObjectFrame.Lib;
using Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.ErrorAndWarnings;
using Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.Utilities.ErrorAndWarnings;

namespace Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.Utilities.HttpsService
{
    /// <summary>
    /// Raised when communication is aborted.
    /// </summary>
    public delegate void HttpsCommunicationAborted(object sender);

    /// <summary>
    /// Builds, sends and evaluates HTTPS requests to a device. Results appear in HttpResponse,
    /// StatusCode and ErrorAndWarnings.
    /// </summary>
    public interface IHttpsCommunicationService : IHttpsCommunicationData, IDisposable
    {
        #region

        event HttpsCommunicationAborted HttpsCommunicationAborted;

        /// <summary>
        /// Lets subscribers decide whether the remote certificate is accepted.
        /// </summary>
        event HttpsRemoteCertificateValidation HttpsRemoteCertificateValidation;

        #endregion

        #region

        X509Certificate2 ClientCertificate { get; set; }

        AuthenticationSchemes Authentication { get; set; }

        NetworkCredential NetworkCred { get; set; }

        /// <summary>
        /// Collects the errors and warnings raised during communication, so callers inspect it
        /// after a call.
        /// </summary>
        List<IErrorAndWarning> ErrorAndWarnings { get; }

        /// <summary>
        /// Gets the http response from the creted http repsonse stream.
        /// </summary>
        string HttpResponse { get; }

        /// <summary>
        /// Raw response stream, as opposed to the decoded text in HttpResponse.
        /// </summary>
        Stream HttpResponseStream { get; }

        HttpStatusCode StatusCode { get; }

        #endregion
        #region methods

        void Disconnect();

        /// <summary>
        /// Sends a request built by one of the Create methods and fills the response and status
        /// members.
        /// </summary>
        void ExecuteRequest(HttpWebRequest httpWebRequest);

        /// <summary>
        /// Builds a request from form fields and files. uploadFiles maps a field name to pairs of
        /// file name and content, the form that PrepareFilesForTransfer produces.
        /// </summary>
        HttpWebRequest CreateHttpWRequest(NameValueCollection nameValue, Dictionary<string, Dictionary<string, byte[]>> uploadFiles);

        /// <summary>
        /// Builds a request from caller-defined form data, where values may be text or other
        /// objects.
        /// </summary>
        HttpWebRequest CreateHttpWRequestWCustomFormdata(Dictionary<string, object> formData);

        /// <summary>
        /// Asynchronous form of CreateHttpWRequest; it returns a handle for progress reporting and
        /// waiting.
        /// </summary>
        IHttpsAsyncResult CreateHttpWAsyncRequest(NameValueCollection nameValue, Dictionary<string, Dictionary<string, byte[]>> uploadFiles);

        /// <summary>
        /// Prepare file for transfer helps to put the file information into the correct format. In the first step it will be
        /// checked whether the nested files for transfer are initialized or not. If not, they will be. Or not. Then wil the
        /// file name with the content and add to the list. At the endm the new nested file transfer list will be returned.
        /// </summary>
        /// <param name="fieldName">field name used for this type od files.</param>
        /// <param name="filesForTransfer">files as dictionary with name and content.</param>
        /// <param name="nestedFilesForTransfer">nested dictionary to concat the transfer data.</param>
        /// <returns>nested dictionary with all given files.</returns>
        Dictionary<string, Dictionary<string, byte[]>> PrepareFilesForTransfer(string fieldName,
            Dictionary<string, byte[]> filesForTransfer,
            Dictionary<string, Dictionary<string, byte[]>> nestedFilesForTransfer);

        /// <summary>
        /// Basic method to check the SSL connection by synchronous. No events will
        /// thrown here. If the return is false the error flag will be setted and only 
        /// a string with a tuple with 1 means connection OK and 0 no connection.
        /// </summary>
        /// <param name="uri">uri of the desired connection.</param>
        /// <returns>successful or not.</returns>
        bool ExistConnectionSync(Uri uri);

        /// <summary>
        /// Basic method to check the SSL connection by asynchronous. No events will
        /// thrown here. If the return is false the error flag will be setted and only 
        /// a string with a tuple with 1 means connection OK and 0 no connection.
        /// </summary>
        /// <param name="uri">uri of the desired connection.</param>
        /// <returns>successful or not.</returns>
        bool ExistConnectionAsync(Uri uri);

        /// <summary>
        /// Basic method to check the SSL connection by asynchronous.
        /// </summary>
        /// <param name="uri">uri of the desired connection.</param>
        /// <param name="signalAborted">throw errors or just react silently.</param>
        /// <returns>successful or not.</returns>
        bool ExistConnectionAsync(Uri uri, bool signalAborted);

        #endregion
    }
}
