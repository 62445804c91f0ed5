// Imported by the HTTPS service files; the error types themselves live in ...Ncm.ErrorAndWarnings.
namespace Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.Utilities.ErrorAndWarnings
{
}
