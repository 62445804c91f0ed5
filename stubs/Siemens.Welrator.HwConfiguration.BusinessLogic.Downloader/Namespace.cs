// Stand-in for the host's downloader namespace; imported, nothing from it is used.
namespace Siemens.Welrator.HwConfiguration.BusinessLogic.Downloader
{
}
