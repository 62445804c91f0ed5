/*
 * Event arguments that carry a list of selected grid property containers. The list is created
 * empty in the constructor. Receivers can add to it but cannot replace it, because the property
 * has no setter.
 */
using System;
using System.Collections.Generic;
using Siemens.Automation.ObjectFrame;
using Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.Utilities.Grid;
using Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.Utilities;


namespace Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.Utilities.FirewallEditor
{
    public class NcmPropertyContainerSelectionQueryArgs : EventArgs
    {
        public List<NcmGridPropertyContainer> SelectedItems { get; }

        public NcmPropertyContainerSelectionQueryArgs() : base()
        {
            SelectedItems = new List<NcmGridPropertyContainer>();
        }
    }
}
