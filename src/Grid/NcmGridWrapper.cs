using System;
using Siemens.Automation.ObjectFrame;
using Siemens.Automation.UI.Controls.Grid;

namespace Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.Utilities.Grid
{
    /// <summary>
    /// Grid that removes itself as a subscriber from its INcmGridViewData when disposed.
    /// </summary>
    internal class NcmGridWrapper : Siemens.Automation.UI.Controls.Grid.Grid
    {
        public NcmGridWrapper(IServiceProvider serviceProvider) : base(serviceProvider)
        {
        }

        protected override void Dispose(bool disposing)
        {
            INcmGridViewData data = null;

            // Claim data from body destructor to later unlink us; if do it after base.Dispose() body might be already disposed
            if (this.Body != null)
            {
                data = this.Body.GridData as INcmGridViewData;
            }
            
            base.Dispose(disposing);
            
            // Unlinking only on explicit disposal; during finalization the data object may already
            // be gone.
            if (disposing && data != null)
            {
                // Remove us as a subscriber from the data
                data.Unlink(this);
            }
        }
    }
}
