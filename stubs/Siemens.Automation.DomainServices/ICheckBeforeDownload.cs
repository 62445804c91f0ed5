// Stand-in for the host's pre-download check that the load dialog runs again when an answer changes.
namespace Siemens.Automation.DomainServices
{
    /// <summary>
    /// Runs the checks before a download again.
    /// </summary>
    public interface ICheckBeforeDownload
    {
        /// <summary>
        /// Runs the checks before the download of the given client.
        /// </summary>
        void CheckBeforeDownload(int clientId);
    }
}
