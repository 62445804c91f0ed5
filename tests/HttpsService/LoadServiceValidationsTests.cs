/*
 * Tests LoadServiceValidations, which hooks a certificate check into a DeviceHttpsService stub.
 * For an unknown device certificate, it raises an accept-certificate question in a
 * LoadMessageHeadline. A certificate the service already holds is accepted without a question. For
 * an unknown one, the first connect is refused and the question is added under the
 * "ConnectOnlines" line. Choosing item 1 accepts the certificate and calls CheckBeforeDownload
 * with the client id; item 2 keeps refusing. A ClientCallBack replaces the built-in check, and
 * Dispose unsubscribes and disconnects.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using Ncm.Utilities.Tests.Certificates;
using Siemens.Automation.Basics;
using Siemens.Automation.DomainServices;
using Siemens.Automation.ObjectFrame;
using Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.OpenSslWrapper.Base.Crypt;
using Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.Utilities.HttpsService;
using Siemens.Welrator.HwConfiguration.Model;
using Stubs.HttpsDevice;
using Xunit;

namespace Ncm.Utilities.Tests.HttpsService
{
    /// <summary>
    /// Drives the validation as the load does: the device connects, the load dialog shows the question,
    /// the user answers in it, the load connects again.
    /// </summary>
    public class LoadServiceValidationsTests
    {
        /// <summary>
        /// Key of the headline line that holds the question; when no line is found, no question is
        /// pending.
        /// </summary>
        private const string s_Line = "ConnectOnlines";
        private const string s_MessageId = "MsgID_Accept_RemoteCertificate";
        private const int s_ClientId = 7;

        /// <summary>
        /// An EC CA certificate created once and shared by every test through the static Lazy; the
        /// service is given its DER bytes as the certificate the device presents.
        /// </summary>
        private static readonly Lazy<byte[]> s_DeviceCertificate = new Lazy<byte[]>(() =>
            CertificateTestHost.Parse(CertificateTestHost.NewCa(CertificateTestHost.LoadManager(), CryptoKeyType.EC)).GetEncoded());

        /// <summary>
        /// xUnit creates a new instance for each test, so the headline, recorder and service start
        /// fresh every time.
        /// </summary>
        private readonly LoadMessageHeadline m_Headline = new LoadMessageHeadline();
        private readonly CheckRecorder m_Checks = new CheckRecorder();
        private readonly DeviceHttpsService m_Service = new DeviceHttpsService(new X509Certificate(s_DeviceCertificate.Value));

        [Fact]
        public void J20_UnknownCertificateIsAskedForAndAcceptedOnceTheUserAgrees()
        {
            LoadServiceValidations validations = Validations("Firewall X1");
            validations.RegisterCertificateValidation();

            // Refused, because the service holds no client certificate yet.
            Assert.False(Connect());
            LoadMessage message = Message();
            Assert.Equal("Security-LoadMessages", message.Category);
            // The device type name set through IDeviceData is the only argument of the question.
            Assert.Equal(new[] { "Firewall X1" }, message.Args);
            Assert.Equal(LoadMessageStatus.LoadMessageWarning, message.ReadyForLoad);
            // The line is expanded so that the question is visible in the dialog.
            Assert.True(m_Headline.LookForCategoryLine(s_Line).Expanded);

            // Item 1 returns true and sets AcceptRemoteCertificate. The message is then disabled,
            // and CheckBeforeDownload is called once with client id 7.
            Assert.True(message.SelectComboBoxItem(1));
            Assert.True(validations.AcceptRemoteCertificate);
            Assert.False(message.Enabled);
            Assert.Equal(new[] { s_ClientId }, m_Checks.ClientIds);

            // The next connect succeeds and removes the line. The service keeps the device
            // certificate as its client certificate.
            Assert.True(Connect());
            Assert.True(m_Service.Connected);
            Assert.True(m_Service.AcceptRemoteCertificate);
            Assert.Null(m_Headline.LookForCategoryLine(s_Line));
            Assert.Equal(s_DeviceCertificate.Value, m_Service.ClientCertificate.GetRawCertData());
        }

        [Fact]
        public void CancelKeepsRefusingAndAsksInTheSameMessage()
        {
            // Without a device type there is no IDeviceData, so the question later shows "???" as
            // its argument.
            LoadServiceValidations validations = Validations(null);
            validations.RegisterCertificateValidation();
            Assert.False(Connect());

            // Item 2 returns false, leaves the certificate refused and sets the line's status to
            // Ask, while the download check still runs once.
            Assert.False(Message().SelectComboBoxItem(2));
            Assert.False(validations.AcceptRemoteCertificate);
            Assert.Equal(new[] { s_ClientId }, m_Checks.ClientIds);
            Assert.Equal(LoadMessageStatus.LoadMessageAsk, m_Headline.LookForCategoryLine(s_Line).ReadyForLoad);

            // A second refusal reuses the single existing message instead of adding another, and
            // enables it again.
            Assert.False(Connect());
            Assert.Single(((LoadMessageCategoryLine)m_Headline.LookForCategoryLine(s_Line)).Messages);
            Assert.Equal(new[] { "???" }, Message().Args);
            Assert.True(Message().Enabled);
        }

        [Fact]
        public void CertificateTheServiceHoldsIsAcceptedWithoutAsking()
        {
            Validations("Firewall X1").RegisterCertificateValidation();
            // The service already holds the same certificate, so Connect succeeds with no question
            // and no call to the download check.
            m_Service.ClientCertificate = new X509Certificate2(s_DeviceCertificate.Value);

            Assert.True(Connect());
            Assert.True(m_Service.AcceptRemoteCertificate);
            Assert.Null(m_Headline.LookForCategoryLine(s_Line));
            Assert.Empty(m_Checks.ClientIds);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ClientCallbackDecidesInsteadOfTheBuiltInCheck(bool accept)
        {
            LoadServiceValidations validations = Validations("Firewall X1");
            X509Certificate seen = null;
            // The callback receives the presented certificate, and its return value alone decides
            // the connection; in neither case is a question raised.
            validations.ClientCallBack = (sender, certificate) =>
            {
                seen = certificate;
                return accept;
            };
            validations.RegisterCertificateValidation();

            Assert.Equal(accept, Connect());
            Assert.Equal(s_DeviceCertificate.Value, seen.GetRawCertData());
            Assert.Null(m_Headline.LookForCategoryLine(s_Line));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void DisposeUnsubscribesAndDisconnects(bool clientCallBack)
        {
            LoadServiceValidations validations = Validations("Firewall X1");
            if (clientCallBack)
            {
                validations.ClientCallBack = (sender, certificate) => true;
            }

            validations.RegisterCertificateValidation();
            // Setting the known certificate lets the first connect succeed, so the disconnect
            // caused by Dispose can be observed.
            m_Service.ClientCertificate = new X509Certificate2(s_DeviceCertificate.Value);
            Assert.True(Connect());

            validations.Dispose();

            Assert.True(validations.IsDisposed);
            Assert.False(m_Service.Connected);
            // After Dispose, a connect is refused and raises no question, with or without a
            // callback.
            Assert.False(Connect());
            Assert.Null(m_Headline.LookForCategoryLine(s_Line));
        }

        /// <summary>
        /// A module of a device in a project of a working context, as the load's target.
        /// </summary>
        private LoadServiceValidations Validations(string deviceTypeName)
        {
            CoreContext project = CorePersistence.CreateProject(new WorkingContext(), "P");
            ICoreObject device = project.CreateObject("Device", "", "Station", project.EnvironmentRootObject, RelationId.Children).CoreObject;
            if (deviceTypeName != null)
            {
                project.AddAttributeSet(device, typeof(IDeviceData), new DeviceData(deviceTypeName));
            }

            ICoreObject module = project.CreateObject("Module", "CP", "CP 1", device, Siemens.Automation.DomainModel.DeviceItemData.Elements).CoreObject;
            // The recorder set here captures the ClientId passed to each download check.
            return new LoadServiceValidations(module, m_Service, m_Headline) { ClientId = s_ClientId, CheckBeforeDownload = m_Checks };
        }

        private bool Connect()
        {
            // ExistConnectionSync runs the registered validation while connecting; the address
            // only names localhost.
            return m_Service.ExistConnectionSync(new Uri("https://localhost"));
        }

        private LoadMessage Message()
        {
            ILoadMessageCategoryLine line = m_Headline.LookForCategoryLine(s_Line);
            // Assert.Single with the predicate fails unless exactly one message on the line has
            // the accept-certificate id.
            return Assert.Single(((LoadMessageCategoryLine)line).Messages, message => message.MessageId == s_MessageId);
        }

        private sealed class CheckRecorder : ICheckBeforeDownload
        {
            public List<int> ClientIds { get; } = new List<int>();

            public void CheckBeforeDownload(int clientId)
            {
                ClientIds.Add(clientId);
            }
        }
    }
}
