// Imported by the HTTPS service contracts; nothing from it is used.
namespace Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.CommonInterfaces.ComplexData
{
}
