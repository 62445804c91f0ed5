using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Siemens.Automation.DomainServices;
using Siemens.Automation.ObjectFrame;
using Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.OpenSsl;
using Siemens.Welrator.HwConfiguration.Basics.Basics;
using Siemens.Welrator.HwConfiguration.Basics.Utilities;
using Siemens.Welrator.HwConfiguration.Model;

namespace Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.Utilities.HttpsService
{
    /// <summary>
    /// Provides various methods for certificate validation
    /// </summary>
    public class LoadServiceValidations : IDisposable
    {
        /// <summary>
        /// Gets or sets the client id.
        /// </summary>
        /// <value>
        /// The client id.
        /// </value>
        public int ClientId
        {
            get
            {
                return m_ClientId;
            }

            set
            {
                m_ClientId = value;
            }
        }

        /// <summary>
        /// Gets or sets the target.
        /// </summary>
        public ICoreObject? Target
        {
            get
            {
                return m_Target;
            }

            set => m_Target = value;
        }

        /// <summary>
        /// Gets the device.
        /// </summary>
        private ICoreObject? Device
        {
            get
            {
                return m_Device;
            }

            set => m_Device = value;
        }

        /// <summary>
        /// Gets or sets the client callback which validates device certificate.
        /// </summary>
        /// <value>
        /// The call back.
        /// </value>
        public HttpsRemoteCertificateValidation? ClientCallBack
        {
            get { return m_ClientCallBack; }
            set { m_ClientCallBack = value; }
        }

        /// <summary>
        /// Gets IsDisposed value if LoadServiceValidations class is disposed.
        /// </summary>
        /// <value>
        /// true if LoadServiceValidations class is disposed, false otherwise.
        /// </value>
        public bool IsDisposed
        {
            get { return m_Disposed; }
        }

        private IOpenSslManager? OpenSslManager
        {
            get
            {
                // The manager is loaded on first use and cached; while the load fails it returns
                // null and is tried again on the next call.
                if (m_OpenSslManager == null)
                {
                    // Target should not be null at this stage. Never reach here if target is null.
                    if (Target == null)
                    {
                        return null;
                    }

                    IHwcnBasicsFacade hwcnFacade = Target.LoadHwcnBasicsFacadeDlc();
                    if (hwcnFacade == null)
                    {
                        return null;
                    }

                    // Loading OpenSslManager Dlc to access certificates details
                    m_OpenSslManager = hwcnFacade.WorkingContext.DlcManager.Load("Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.Utilities.Certificates.OpenSslManager") as IOpenSslManager;
                }

                return m_OpenSslManager;
            }
        }

        /// <summary>
        /// Gets or sets the c heck before download.
        /// </summary>
        /// <value>
        /// The c heck before download.
        /// </value>
        public ICheckBeforeDownload? CheckBeforeDownload
        {
            get { return m_CheckBeforeDownload; }
            set { m_CheckBeforeDownload = value; }
        }

        /// <summary>
        /// Gets a value indicating whether [accept remote certificate].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [accept remote certificate]; otherwise, <c>false</c>.
        /// </value>
        public bool AcceptRemoteCertificate
        {
            get { return m_AcceptRemoteCertificate; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LoadServiceValidations" /> class.
        /// </summary>
        /// <param name="offlineTarget">The offline target for which certificate validation needs to be done.</param>
        /// <param name="communicationService">The communication service object which is used for communication with Device.</param>
        /// <param name="loadMessageHeadline">The load message headline.</param>
        /// <exception cref="ArgumentNullException">Throws if <c>offlineTarget</c> is null.</exception>
        /// <exception cref="ArgumentNullException">Throws if <c>loadMessageHeadline</c> is null.</exception>
        /// <exception cref="ArgumentNullException">Throws if <c>communicationService</c> is null.</exception>
        /// <exception cref="Exception">Throws if <c>offlineTarget</c> does not have device.</exception>
        public LoadServiceValidations(ICoreObject? offlineTarget, IHttpsCommunicationService communicationService, ILoadMessageHeadline loadMessageHeadline)
        {
            if (communicationService == null)
            {
                throw new ArgumentNullException("communicationService");
            }

            if (loadMessageHeadline == null)
            {
                throw new ArgumentNullException("loadMessageHeadline");
            }

            if (offlineTarget == null)
            {
                throw new ArgumentNullException("offlineTarget");
            }

            Target = offlineTarget;
            Device = Target.GetDevice();
            if (Device == null)
            {
                // A target without a device is rejected here, so Device is never null in the
                // validation callback.
                throw new ArgumentException("Device is empty!");
            }

            m_LoadMessageHeadline = loadMessageHeadline;
            m_CommunicationService = communicationService;
        }

        /// <summary>
        /// Registers the certificate validation.
        /// </summary>
        public void RegisterCertificateValidation()
        {
            // A client callback, when set, takes the place of the built-in validation; the two are
            // never registered together.
            HttpsRemoteCertificateValidation httpsRemoteCertificateValidation = new HttpsRemoteCertificateValidation(this.HttpsRemoteCertificateValidation);

            if (m_ClientCallBack != null)
            {
                httpsRemoteCertificateValidation = m_ClientCallBack;
            }

            RegisterCertificateValidation(httpsRemoteCertificateValidation);
        }

        /// <summary>
        /// Unregisters the certificate validation.
        /// </summary>
        /// <param name="callBack">The call back.</param>
        private void UnregisterCertificateValidation(HttpsRemoteCertificateValidation? callBack)
        {
            if (callBack == null)
            {
                return;
            }

            m_CommunicationService.HttpsRemoteCertificateValidation -= callBack;
        }

        /// <summary>
        /// Unregisters the certificate validation.
        /// </summary>
        private void UnregisterCertificateValidation()
        {
            // The delegate to remove is rebuilt with the same choice as at registration, so
            // ClientCallBack must not change between Register and Dispose or the registered
            // handler stays attached.
            HttpsRemoteCertificateValidation httpsRemoteCertificateValidation = new HttpsRemoteCertificateValidation(this.HttpsRemoteCertificateValidation);

            if (m_ClientCallBack != null)
            {
                httpsRemoteCertificateValidation = m_ClientCallBack;
            }

            UnregisterCertificateValidation(httpsRemoteCertificateValidation);
        }

        /// <summary>
        /// Registers the certificate validation.
        /// </summary>
        /// <param name="callBack">The call back.</param>
        private void RegisterCertificateValidation(HttpsRemoteCertificateValidation? callBack)
        {
            if (callBack == null)
            {
                return;
            }

            m_CommunicationService.HttpsRemoteCertificateValidation += callBack;
        }

        /// <summary>
        /// Validates device certificate.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="remoteCertificate">The remote certificate.</param>
        /// <returns>Returns true if <c>remoteCertificate</c> retrieved from device is trusted, false otherwise.</returns>
        private bool HttpsRemoteCertificateValidation(object? sender, X509Certificate remoteCertificate)
        {
            bool returnValue = false;
            IHttpsCommunicationService? communicationService = sender as IHttpsCommunicationService;
            if (communicationService == null || m_LoadMessageHeadline == null)
            {
                return false;
            }

            ILoadMessageCategoryLine? serverValidationLine = m_LoadMessageHeadline.LookForCategoryLine("ConnectOnlines");
            if (serverValidationLine == null)
            {
                serverValidationLine = m_LoadMessageHeadline["ConnectOnlines"];
            }

            // Set to false before deciding, so a rejected certificate never keeps an earlier
            // acceptance.
            communicationService.AcceptRemoteCertificate = false;

            // Accepted when the user has already agreed, or when the certificate is the same
            // object as, or has the same raw bytes as, the one accepted before.
            if (AcceptRemoteCertificate ||
                Helper.AreEqual(remoteCertificate, communicationService.ClientCertificate) ||
                (communicationService.ClientCertificate != null && Helper.AreEqual(remoteCertificate.GetRawCertData(), communicationService.ClientCertificate.GetRawCertData())))
            {
                // The accepted certificate is stored on the service so the next connection matches
                // it by raw bytes without asking again.
                communicationService.ClientCertificate = new X509Certificate2(remoteCertificate);
                communicationService.AcceptRemoteCertificate = true;
                if (serverValidationLine != null)
                {
                    // The pending question is removed from the load dialog once the certificate is
                    // accepted.
                    m_LoadMessageHeadline.RemoveCategoryLine(serverValidationLine);
                }

                returnValue = true;
            }
            else
            {
                // generate a messagecell
                if (serverValidationLine != null)
                {
                    string[] args = new string[1];
                    IDeviceData? deviceData = Device.GetAttributeSet(typeof(IDeviceData), inherited: false) as IDeviceData;
                    if (deviceData == null)
                    {
                        // Used as the device type name in the message when the device has no
                        // device data.
                        args[0] = "???";
                    }
                    else
                    {
                        args[0] = deviceData.InvariantTypeName;
                    }

                    // Relies on the OpenSSL manager being loaded; if it cannot be loaded this line
                    // throws NullReferenceException.
                    ICertificate? certificateToDisplay = OpenSslManager.CreateCertificates(remoteCertificate.GetRawCertData(), null).FirstOrDefault();
                    CheckAgain comboBoxProvider = ValidateComboBox(certificateToDisplay);
                    // An existing message is reused so repeated connection attempts do not add
                    // duplicate questions.
                    ILoadMessage? validateServerCertificateMessage = serverValidationLine.LookForMessage(Target, "Security-LoadMessages", Helper.GetDescriptionStringOfEnum(LoadServiceErrorCodes.AcceptRemoteCertificate));
                    if (validateServerCertificateMessage == null)
                    {
                        validateServerCertificateMessage = serverValidationLine.AddMessage(Target, "Security-LoadMessages", Helper.GetDescriptionStringOfEnum(LoadServiceErrorCodes.AcceptRemoteCertificate), args, comboBoxProvider);
                    }

                    // The message is marked as a warning and made editable so the user can pick an
                    // option before the download goes on.
                    validateServerCertificateMessage.ReadyForLoad = LoadMessageStatus.LoadMessageWarning;
                    validateServerCertificateMessage.ReadOnly = false;
                    serverValidationLine.Expanded = true;
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Validates if any of the load messages from load message collection are ticked by user.
        /// Also, in case were user wants to download the trusted certificates after ticking it does reload of configuration.
        /// </summary>
        /// <param name="certificate">Link to the certificate whose details needs to be displayed.</param>
        /// <returns>Returns the CheckAgain delegate.</returns>
        private CheckAgain ValidateComboBox(ICertificate? certificate)
        {
            // The returned delegate runs when the user changes the combo box; it returns true only
            // when the user chose to download.
            return (downloadMessage) =>
            {
                bool source = false;
                if (downloadMessage != null && downloadMessage.MessageId.Equals(Helper.GetDescriptionStringOfEnum(LoadServiceErrorCodes.AcceptRemoteCertificate)))
                {
                    downloadMessage.ReadyForLoad = LoadMessageStatus.LoadMessageWarning;

                    m_AcceptRemoteCertificate = false;
                    // The parent line is set to ask again, whichever item the user picks.
                    downloadMessage.Parent!.ReadyForLoad = LoadMessageStatus.LoadMessageAsk;

                    // Item 0 shows the certificate and returns early without calling the
                    // pre-download check, so the user can still choose.
                    if (downloadMessage.SelectedComboBoxItem == 0)
                    {
                        if (OpenSslManager != null)
                        {
                            // Display Certificate
                            certificate.DisplayCertificate("NcmSecCertificates", new List<ICertificate>());
                            // Showing the certificate counts as no decision; acceptance stays off.
                            downloadMessage.ReadyForLoad = LoadMessageStatus.LoadMessageAsk;

                            m_AcceptRemoteCertificate = false;
                            downloadMessage.Enabled = true;
                            downloadMessage.Expanded = false;
                            downloadMessage.UpdateParent();

                            return false;
                        }
                    }

                    if (downloadMessage.SelectedComboBoxItem == 1)
                    {
                        // Download
                        downloadMessage.ReadyForLoad = LoadMessageStatus.Nothing;
                        source = true;

                        // Acceptance is recorded here; the certificate is only accepted on the
                        // next validation callback, which reads this flag.
                        m_AcceptRemoteCertificate = true;
                        downloadMessage.Enabled = false;
                        downloadMessage.Expanded = false;
                        downloadMessage.UpdateParent();
                    }
                    else
                    {
                        // Cancel
                        downloadMessage.ReadyForLoad = LoadMessageStatus.LoadMessageAsk;

                        m_AcceptRemoteCertificate = false;
                        downloadMessage.Enabled = true;
                        downloadMessage.Expanded = false;
                        downloadMessage.UpdateParent();
                    }

                    // After download or cancel the owner runs its pre-download check again with
                    // ClientId.
                    if (m_CheckBeforeDownload != null)
                    {
                        m_CheckBeforeDownload.CheckBeforeDownload(m_ClientId);
                    }
                }

                return source;
            };
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        protected virtual void Dispose(bool disposing)
        {
            // Unregistering comes first, while the communication service is still set, because the
            // service is disconnected and cleared further down.
            UnregisterCertificateValidation();
            m_ClientCallBack = null;
            m_Device = null;
            m_Target = null;
            if (m_CommunicationService != null)
            {
                m_CommunicationService.Disconnect();
                m_CommunicationService = null;
            }

            m_LoadMessageHeadline = null;
            m_ClientId = 0;
            m_CheckBeforeDownload = null;
            m_OpenSslManager = null;
            m_Disposed = true;
        }

        private ICoreObject? m_Target;

        private ILoadMessageHeadline? m_LoadMessageHeadline;

        private ICoreObject? m_Device;

        private bool m_AcceptRemoteCertificate;

        private int m_ClientId;

        private ICheckBeforeDownload? m_CheckBeforeDownload;

        private IOpenSslManager? m_OpenSslManager;

        private HttpsRemoteCertificateValidation? m_ClientCallBack;

        private bool m_Disposed;

        private IHttpsCommunicationService m_CommunicationService;
    }
}
