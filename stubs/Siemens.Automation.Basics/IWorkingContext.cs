// Stand-in for the host's working context: the scope in which DLCs and services are loaded.
namespace Siemens.Automation.Basics
{
    /// <summary>
    /// The context a DLC is attached to; it owns the DLC manager that loads DLCs and services by class name.
    /// </summary>
    public interface IWorkingContext
    {
        /// <summary>
        /// Loads and unloads DLCs of this context by full class name.
        /// </summary>
        IDlcManager DlcManager { get; }

        /// <summary>
        /// Gets the name of the scope the context runs in, e.g. "Conversion".
        /// </summary>
        string Scope { get; }

        /// <summary>
        /// Gets a value indicating whether the context has been detached.
        /// </summary>
        bool IsDetached { get; }

        /// <summary>
        /// Gets a value indicating whether the context is being detached.
        /// </summary>
        bool IsDetaching { get; }
    }

    /// <summary>
    /// Loads DLCs by full class name, one instance per name and context, reference counted.
    /// </summary>
    public interface IDlcManager
    {
        /// <summary>
        /// Loads the DLC of the given full class name; null when no such class exists.
        /// </summary>
        object Load(string className);

        /// <summary>
        /// Loads the DLC of the given full class name; null when no such class exists.
        /// </summary>
        /// <param name="className">The full class name.</param>
        /// <param name="keepLoaded">Accepted as the host's callers pass it; loading is the same either way.</param>
        object Load(string className, bool keepLoaded);

        /// <summary>
        /// Releases one load of the DLC; the last release runs PreDetach and Detach.
        /// </summary>
        void Unload(IDlc dlc);
    }
}
