using System;
using System.Runtime.CompilerServices;

namespace Siemens.Welrator.HwConfiguration.BusinessLogic.Ncm.OpenSslWrapper.Base
{
    /// <summary>
    /// Common part of the wrapper objects: a handle that is non-zero while the object holds its data,
    /// and an idempotent <see cref="Dispose"/> that releases the data only when the object owns it.
    /// </summary>
    public abstract class OpenSslWrapperBase : IDisposable
    {
        private bool m_Owner;

        /// <summary>
        /// Creates the wrapper.
        /// </summary>
        /// <param name="owner">Whether <see cref="Dispose"/> releases the data.</param>
        protected OpenSslWrapperBase(bool owner)
        {
            m_Owner = owner;
        }

        /// <summary>
        /// Non-zero while the object holds its data; zero when it was never created or has been released.
        /// </summary>
        public IntPtr Handle
        {
            get
            {
                object native = Native;
                return native == null ? IntPtr.Zero : new IntPtr(RuntimeHelpers.GetHashCode(native) | 1);
            }
        }

        /// <summary>
        /// The crypto library's object this wrapper stands for, or null.
        /// </summary>
        protected abstract object Native { get; }

        /// <summary>
        /// Drops the data; called once, by the owner's <see cref="Dispose"/>.
        /// </summary>
        protected abstract void Release();

        internal void GiveUpOwnership()
        {
            m_Owner = false;
        }

        /// <summary>
        /// Releases the data if this object owns it; further calls do nothing.
        /// </summary>
        public void Dispose()
        {
            if (m_Owner)
            {
                m_Owner = false;
                Release();
            }
        }
    }
}
