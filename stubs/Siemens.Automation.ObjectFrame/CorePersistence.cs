// Stand-in for the host's core persistence service, loaded by this class name, and its project context.
using System;
using System.Runtime.CompilerServices;
using Siemens.Automation.Basics;

namespace Siemens.Automation.ObjectFrame
{
    /// <summary>
    /// A context of core objects.
    /// </summary>
    public interface ICoreContext
    {
        /// <summary>Gets the root object (the project).</summary>
        ICoreObject EnvironmentRootObject { get; }
    }

    /// <summary>
    /// Gives the project of the working context.
    /// </summary>
    public interface ICorePersistence
    {
        /// <summary>Gets the project's context, or null when no project is open.</summary>
        ICoreContext ProjectContext { get; }
    }

    /// <summary>
    /// Gives the project opened for its working context with <see cref="CreateProject"/>.
    /// </summary>
    public sealed class CorePersistence : DlcBase, ICorePersistence
    {
        private static readonly ConditionalWeakTable<IWorkingContext, CoreContext> s_Projects = new ConditionalWeakTable<IWorkingContext, CoreContext>();

        /// <inheritdoc/>
        public ICoreContext ProjectContext
        {
            get { return GetProject(WorkingContext); }
        }

        /// <summary>
        /// Opens a new, empty project in the working context; it replaces a project opened before.
        /// </summary>
        /// <param name="workingContext">The working context.</param>
        /// <param name="name">The project's name.</param>
        /// <returns>The project's context; its root object is the project.</returns>
        public static CoreContext CreateProject(IWorkingContext workingContext, string name)
        {
            if (workingContext == null)
            {
                throw new ArgumentNullException(nameof(workingContext));
            }

            var project = new CoreContext(workingContext, name);
            lock (s_Projects)
            {
                s_Projects.Remove(workingContext);
                s_Projects.Add(workingContext, project);
            }

            return project;
        }

        internal static CoreContext GetProject(IWorkingContext workingContext)
        {
            if (workingContext == null)
            {
                return null;
            }

            lock (s_Projects)
            {
                return s_Projects.TryGetValue(workingContext, out CoreContext project) ? project : null;
            }
        }
    }
}
