// Stand-in for the host's online-access address contract, from which the HTTPS address derives.
namespace Siemens.Automation.OnlineAccess.OnlineInterface
{
    /// <summary>
    /// Address of a device reached online.
    /// </summary>
    public interface IOamAddress
    {
    }
}
