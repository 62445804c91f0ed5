// Imported by the grid classes; nothing in it is used.
namespace Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.Utilities.Basics
{
}
