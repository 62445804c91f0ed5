// Stand-in for the host's custom online-access namespace; imported, nothing from it is used.
namespace Siemens.Automation.OnlineAccess.OnlineInterface.Custom
{
}
