/*
 * Kinds of element a grid item can hold; IETunset is value 0, so an unassigned field of this type
 * holds it.
 */
namespace Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.Utilities.Grid
{
    public enum ItemElementType
    {
        IETunset,
        IETstring,
        IETip,
        IETmac,
        IETmask,
        IETComboBox,
        IETCheckBox,
        IETButton,
        IETCidr,
        IETIcon,
        IETPassword,
        IETNumericUpDown,
        IETIpString
    }
}
