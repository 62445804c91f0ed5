using System.Collections.ObjectModel;

namespace Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.OpenSslWrapper.Base
{
    /// <summary>
    /// A list of wrapper objects. Adding an object hands it to the stack, so disposing the object
    /// afterwards leaves it usable.
    /// </summary>
    /// <typeparam name="T">The kind of wrapper object.</typeparam>
    public class OpenSslWrapperStack<T> : Collection<T>, System.IDisposable where T : OpenSslWrapperBase
    {
        /// <inheritdoc/>
        protected override void InsertItem(int index, T item)
        {
            item?.GiveUpOwnership();
            base.InsertItem(index, item);
        }

        /// <inheritdoc/>
        protected override void SetItem(int index, T item)
        {
            item?.GiveUpOwnership();
            base.SetItem(index, item);
        }

        /// <summary>
        /// Empties the stack.
        /// </summary>
        public void Dispose()
        {
            Clear();
        }
    }
}
