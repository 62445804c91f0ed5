// Imported by the grid's property adapter; nothing in it is used.
namespace Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.Utilities.PropertyContainer
{
}
