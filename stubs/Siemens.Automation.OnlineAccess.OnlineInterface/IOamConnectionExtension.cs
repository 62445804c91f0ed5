// Stand-in for the host's online-access connection extension contract and its connection state,
// from which the HTTPS connection extension derives.
namespace Siemens.Automation.OnlineAccess.OnlineInterface
{
    /// <summary>
    /// Extension of an online connection to a device.
    /// </summary>
    public interface IOamConnectionExtension
    {
    }

    /// <summary>
    /// State of an online connection.
    /// </summary>
    public enum OamConnectionState
    {
        Disconnected,
        Connecting,
        Connected
    }
}
