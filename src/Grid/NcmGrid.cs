using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows.Forms;
using Siemens.Automation.Basics;
using Siemens.Automation.Basics.DataBinding;
using Siemens.Automation.UI.Controls;
using Siemens.Automation.UI.Controls.Editing;
using Siemens.Automation.UI.Controls.Editing.DataBinding;
using Siemens.Automation.UI.Controls.Grid;
using Siemens.Automation.UI.Controls.Grid.Pe;
using Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.Utilities.AnchorMapper;
using Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.Utilities.Basics;

namespace Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.Utilities.Grid
{
    /// <summary>
    /// Tells whether a selection started from a cell, a column header or a row header.
    /// </summary>
    public enum SelectionSource
    {
        Cell,
        ColumnHeader,
        RowHeader
    }

    /// <summary>
    /// Commits pending grid changes inside the given working context.
    /// </summary>
    public delegate void CommitChangesDelegate(object parameters, IWorkingContext workingContext);

    /// <summary>
    /// Resolves a service by its type, in the manner of IServiceProvider.GetService.
    /// </summary>
    public delegate object GetServiceDelegate(Type serviceType);

    /// <summary>
    /// Validator callback which returns true if input value is valid, or false otherwise. If returns false error message may be filled in ErrorInfo.
    /// </summary>
    public delegate bool PropertyValidatorDelegate(object inputValue, ITypeDescriptorContext typeContext, System.Globalization.CultureInfo cultureInfo, IErrorInfo errorInfo, NcmGridItem item);

    /// <summary>
    /// Called if the grid is getting the value of the item.
    /// </summary>
    /// <param name="item">Item whose property is to be get.</param>
    /// <returns></returns>
    public delegate object PropertyValueGetDelegate(NcmGridItem item);

    /// <summary>
    /// Called after a new value is made for the item.
    /// </summary>
    /// <param name="item">Item before the new value is set.</param>
    /// <param name="conditionalSettings">Optional conditional settings made after the value is changed.</param>
    /// <returns></returns>
    public delegate bool PropertyValueInitConditionalsDelegate(NcmGridItem item, ref List<NcmGridSetting> conditionalSettings);

    /// <summary>
    /// Called after a new value is made for the item.
    /// </summary>
    /// <param name="item">Item after the new value is set.</param>
    /// <param name="conditionalSettings">Optional conditional settings made after the value is changed.</param>
    /// <returns></returns>
    public delegate bool PropertyValueSetDelegate(NcmGridItem item, object value, ref List<NcmGridSetting> conditionalSettings);

    /// <summary>
    /// Fills args with a tooltip for the given column and item; the bool result reports whether a
    /// tooltip was supplied.
    /// </summary>
    public delegate bool ProvideTooltipDelegate(string column, NcmGridItem item, ToolTipInfoEventArgs args);
}
