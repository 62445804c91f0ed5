// Stand-in for the host's working context implementation; tests and the example make one with its constructor.
using System;

namespace Siemens.Automation.Basics
{
    /// <summary>
    /// An in-memory working context with its own DLC manager.
    /// </summary>
    public sealed class WorkingContext : IWorkingContext, IServiceProvider
    {
        private readonly DlcManager m_DlcManager;

        /// <summary>
        /// Initializes a new instance of the <see cref="WorkingContext"/> class with an empty scope.
        /// </summary>
        public WorkingContext()
            : this(string.Empty)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="WorkingContext"/> class.
        /// </summary>
        /// <param name="scope">The scope name, e.g. "Conversion".</param>
        public WorkingContext(string scope)
        {
            Scope = scope ?? throw new ArgumentNullException(nameof(scope));
            m_DlcManager = new DlcManager(this);
        }

        /// <inheritdoc/>
        public IDlcManager DlcManager
        {
            get { return m_DlcManager; }
        }

        /// <inheritdoc/>
        public string Scope { get; }

        /// <inheritdoc/>
        public bool IsDetached { get; private set; }

        /// <inheritdoc/>
        public bool IsDetaching { get; private set; }

        /// <summary>
        /// Detaches the context: every DLC still loaded is detached, then the context counts as detached.
        /// </summary>
        public void Detach()
        {
            IsDetaching = true;
            m_DlcManager.UnloadAll();
            IsDetaching = false;
            IsDetached = true;
        }

        /// <summary>
        /// Gives the context itself for <see cref="IWorkingContext"/>, otherwise null.
        /// </summary>
        public object GetService(Type serviceType)
        {
            return serviceType == typeof(IWorkingContext) ? this : null;
        }
    }
}
