using Siemens.Automation.ObjectFrame;

namespace Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.Utilities.HttpsService
{
    /// <summary>
    /// Gives access to the HTTPS communication service of a device.
    /// </summary>
    public interface IHttpsServiceExtension
    {
        /// <summary>
        /// Gets the existing https communication service to a certain baseDevice. If there's no connection it returns null.
        /// </summary>
        /// <returns></returns>
        IHttpsCommunicationService GetHttpsCommunicationService();

        /// <summary>
        /// Creates a communication service to certain baseDevice. If there's a connection available
        /// all necessary connection data will be set.
        /// </summary>
        /// <param name="coreObject">container of the communication service.</param>
        /// <returns></returns>
        IHttpsCommunicationService CreateHttpsCommunicationService(ICoreObject coreObject);

        /// <summary>
        /// Creates a communication service without providing object attachments.
        /// </summary>
        /// <returns></returns>
        IHttpsCommunicationService CreateHttpsCommunicationService();
    }
}
