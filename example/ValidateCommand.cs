// validate <device-certificate-file> <accept|cancel>: the host's part of a load to a device that presents
// the certificate: connect (refused; the load dialog gets a question), the answer is picked in that
// question as the load dialog would, then connect again.
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Siemens.Automation.Basics;
using Siemens.Automation.DomainServices;
using Siemens.Automation.ObjectFrame;
using Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.Utilities.HttpsService;
using Siemens.Welrator.HwConfiguration.Model;
using Stubs.HttpsDevice;

namespace Example
{
    internal static class ValidateCommand
    {
        private const string s_DeviceTypeName = "Firewall X1";
        private const int s_ClientId = 1;

        public static int Run(string[] args)
        {
            if (args.Length != 3 || (args[2] != "accept" && args[2] != "cancel"))
            {
                Console.Error.WriteLine("usage: validate <device-certificate-file> <accept|cancel>");
                return 2;
            }

            // The device carries DeviceData with the fixed type name and is the parent of the
            // module handed to the validations.
            CoreContext project = CorePersistence.CreateProject(new WorkingContext(), "Project");
            ICoreObject device = project.CreateObject("Device", "", "Station", project.EnvironmentRootObject, RelationId.Children).CoreObject;
            project.AddAttributeSet(device, typeof(IDeviceData), new DeviceData(s_DeviceTypeName));
            ICoreObject module = project.CreateObject("Module", "CP", "CP 1", device, Siemens.Automation.DomainModel.DeviceItemData.Elements).CoreObject;

            var headline = new LoadMessageHeadline();
            X509Certificate certificate;
            try
            {
                // Bytes that hold no certificate throw CryptographicException and end with exit
                // code 1; a missing file throws a different exception that is not caught here.
                certificate = new X509Certificate(File.ReadAllBytes(args[1]));
            }
            catch (CryptographicException)
            {
                Console.WriteLine(args[1] + ": no certificate found");
                return 1;
            }

            Console.WriteLine("device certificate: " + certificate.Subject);
            // Both objects are disposed when the block ends, the validations before the service.
            using (var service = new DeviceHttpsService(certificate))
            using (var validations = new LoadServiceValidations(module, service, headline) { ClientId = s_ClientId, CheckBeforeDownload = new Recheck() })
            {
                // Registered before the first connect, so that connect already goes through the
                // validation.
                validations.RegisterCertificateValidation();
                var uri = new Uri("https://localhost");
                Console.WriteLine("connect: " + (service.ExistConnectionSync(uri) ? "accepted" : "refused"));

                // A missing category line gives null, which the null-conditional below turns into
                // no question.
                var line = (LoadMessageCategoryLine)headline.LookForCategoryLine("ConnectOnlines");
                // The question is the first message that is both enabled and not read-only.
                LoadMessage question = line?.Messages.FirstOrDefault(message => !message.ReadOnly && message.Enabled);
                if (question == null)
                {
                    Console.WriteLine("no question in the load dialog");
                    return 1;
                }

                Console.WriteLine("load dialog [" + line.Name + "]: " + question.Category + "/" + question.MessageId
                    + " (" + string.Join(", ", question.Args) + "), " + question.ReadyForLoad);

                // "accept" picks item 1 and "cancel" item 2; for "cancel" the line shows "item 2
                // (cancel)".
                int item = args[2] == "accept" ? 1 : 2;
                Console.WriteLine("answer: item " + item + " (" + args[2] + ") -> " + (question.SelectComboBoxItem(item) ? "load may go on" : "load waits"));
                // Second connect after the answer, to show whether the answer changed the outcome.
                Console.WriteLine("connect: " + (service.ExistConnectionSync(uri) ? "accepted" : "refused"));
                line = (LoadMessageCategoryLine)headline.LookForCategoryLine("ConnectOnlines");
                // A null line means no category line for connecting remains after the answer.
                Console.WriteLine("load dialog: " + (line == null ? "no question left" : line.Messages.Count + " question(s), " + line.ReadyForLoad));
                return 0;
            }
        }

        /// <summary>
        /// Set as CheckBeforeDownload with ClientId 1, it only prints the client id it is called
        /// with.
        /// </summary>
        private sealed class Recheck : ICheckBeforeDownload
        {
            public void CheckBeforeDownload(int clientId)
            {
                Console.WriteLine("check before download, client " + clientId);
            }
        }
    }
}
