using System;
using Siemens.Automation.Basics;
using System.Windows.Forms;

namespace Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.Utilities.Grid
{
    /// <summary>
    /// Factory for creation of Controller
    /// </summary>
    public static class Factory
    {
        /// <summary>			
        /// Creation of a <see cref="IGridController"/> with <see cref="NcmGridController"/>
        /// </summary>
        /// <param name="container">An instance of a container.</param>
        /// <param name="workingCtxProvider">An instance of an object which creates working contexts on demand.</param>
        /// <returns>Contoller for Grid.</returns>
        public static IGridController CreateController(NcmGridContainer container, IServiceProvider workingCtxProvider)
        {
			// Both arguments are checked before the container's factory, so a null argument always
			// throws rather than yielding null.
			if (container == null)
			{
				throw new ArgumentNullException("container");
			}

			if (workingCtxProvider == null)
			{
				throw new ArgumentNullException("workingCtxProvider");
			}

			// A container without a factory gets no controller; callers must handle a null result.
			if (container.Factory == null)
			{
				return null;
			}

            return new NcmGridController(container, workingCtxProvider);
        }
    }
}
