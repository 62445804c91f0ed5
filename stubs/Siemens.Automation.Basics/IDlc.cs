// Stand-in for the host's DLC contract and its base class.
using System;
using System.Reflection;

namespace Siemens.Automation.Basics
{
    /// <summary>
    /// Answer of a DLC to the question whether it may be unloaded.
    /// </summary>
    public enum PreDetachResults
    {
        /// <summary>The DLC may be unloaded.</summary>
        Okay,

        /// <summary>The DLC is not attached to a context.</summary>
        NotAttached
    }

    /// <summary>
    /// A dynamically loaded component, attached to one working context.
    /// </summary>
    public interface IDlc
    {
        /// <summary>Attaches the DLC to the context.</summary>
        bool Attach(IWorkingContext workingContext);

        /// <summary>Called after a successful attach.</summary>
        void PostAttach();

        /// <summary>Prepares the DLC to be detached.</summary>
        void PreDetach();

        /// <summary>Gets whether the DLC may be unloaded.</summary>
        PreDetachResults CanUnload { get; }

        /// <summary>Detaches the DLC from its context.</summary>
        void Detach();

        /// <summary>Creates a new instance attached to the given context.</summary>
        IDlc Clone(IWorkingContext workingContext);

        /// <summary>Gets the full class name the DLC is loaded by.</summary>
        string ClassName { get; }

        /// <summary>Gets the context the DLC is attached to.</summary>
        IWorkingContext WorkingContext { get; }
    }

    /// <summary>
    /// Base of DLCs: keeps the working context between Attach and Detach.
    /// </summary>
    public abstract class DlcBase : IDlc
    {
        /// <summary>
        /// Gets the context the DLC is attached to; null before Attach and after Detach.
        /// </summary>
        public IWorkingContext WorkingContext { get; private set; }

        /// <summary>
        /// Gets the full class name the DLC is loaded by.
        /// </summary>
        public virtual string ClassName
        {
            get
            {
                DlcClassNameAttribute attribute = GetType().GetCustomAttribute<DlcClassNameAttribute>();
                return attribute != null ? attribute.ClassName : GetType().FullName;
            }
        }

        /// <summary>
        /// Gets Okay while the DLC is attached.
        /// </summary>
        public virtual PreDetachResults CanUnload
        {
            get { return WorkingContext != null ? PreDetachResults.Okay : PreDetachResults.NotAttached; }
        }

        /// <summary>
        /// Attaches the DLC to the context.
        /// </summary>
        public virtual bool Attach(IWorkingContext workingContext)
        {
            WorkingContext = workingContext ?? throw new ArgumentNullException(nameof(workingContext));
            return true;
        }

        /// <summary>
        /// Completes the attach; the DLC must be attached.
        /// </summary>
        public virtual void PostAttach()
        {
            if (WorkingContext == null)
            {
                throw new InvalidOperationException("PostAttach before Attach.");
            }
        }

        /// <summary>
        /// Prepares the DLC to be detached; the DLC must still be attached.
        /// </summary>
        public virtual void PreDetach()
        {
            if (WorkingContext == null)
            {
                throw new InvalidOperationException("PreDetach of a detached DLC.");
            }
        }

        /// <summary>
        /// Detaches the DLC from its context.
        /// </summary>
        public virtual void Detach()
        {
            WorkingContext = null;
        }

        /// <summary>
        /// Creates a new instance of the same class through its parameterless constructor and attaches it.
        /// </summary>
        public virtual IDlc Clone(IWorkingContext workingContext)
        {
            var clone = (IDlc)Activator.CreateInstance(GetType(), nonPublic: true);
            if (clone.Attach(workingContext))
            {
                clone.PostAttach();
            }

            return clone;
        }
    }

    /// <summary>
    /// Names the class name a stand-in service is loaded by, where a namespace of the host takes its full name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DlcClassNameAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DlcClassNameAttribute"/> class.
        /// </summary>
        public DlcClassNameAttribute(string className)
        {
            ClassName = className;
        }

        /// <summary>
        /// Gets the class name the DLC manager loads the class by.
        /// </summary>
        public string ClassName { get; }
    }
}
