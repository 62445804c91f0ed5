// Stand-in for the host's DLC manager: finds a class by its full name in the loaded assemblies.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Siemens.Automation.Basics
{
    /// <summary>
    /// Creates DLCs by full class name, keeps one per name for its context and counts the loads.
    /// </summary>
    internal sealed class DlcManager : IDlcManager
    {
        private readonly IWorkingContext m_WorkingContext;
        private readonly Dictionary<string, Entry> m_Loaded = new Dictionary<string, Entry>();
        private readonly object m_Lock = new object();

        internal DlcManager(IWorkingContext workingContext)
        {
            m_WorkingContext = workingContext;
        }

        public object Load(string className)
        {
            if (string.IsNullOrEmpty(className))
            {
                throw new ArgumentNullException(nameof(className));
            }

            lock (m_Lock)
            {
                if (m_Loaded.TryGetValue(className, out Entry entry))
                {
                    entry.Count++;
                    return entry.Instance;
                }

                Type type = FindType(className);
                if (type == null)
                {
                    return null;
                }

                object instance = Create(type);
                m_Loaded.Add(className, new Entry { Instance = instance, Count = 1 });
                return instance;
            }
        }

        public object Load(string className, bool keepLoaded)
        {
            return Load(className);
        }

        public void Unload(IDlc dlc)
        {
            if (dlc == null)
            {
                throw new ArgumentNullException(nameof(dlc));
            }

            lock (m_Lock)
            {
                KeyValuePair<string, Entry> found = m_Loaded.FirstOrDefault(pair => ReferenceEquals(pair.Value.Instance, dlc));
                if (found.Value == null)
                {
                    throw new ArgumentException("The DLC was not loaded by this working context.", nameof(dlc));
                }

                if (--found.Value.Count > 0)
                {
                    return;
                }

                m_Loaded.Remove(found.Key);
            }

            dlc.PreDetach();
            dlc.Detach();
        }

        internal void UnloadAll()
        {
            List<object> instances;
            lock (m_Lock)
            {
                instances = m_Loaded.Values.Select(entry => entry.Instance).ToList();
                m_Loaded.Clear();
            }

            foreach (IDlc dlc in instances.OfType<IDlc>())
            {
                dlc.PreDetach();
                dlc.Detach();
            }
        }

        private object Create(Type type)
        {
            ConstructorInfo constructor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (constructor == null)
            {
                throw new MissingMethodException(type.FullName, ".ctor");
            }

            object instance = constructor.Invoke(null);
            if (!(instance is IDlc dlc))
            {
                return instance;
            }

            // A private constructor is only for the prototype; the instance in use is its clone.
            if (constructor.IsPrivate)
            {
                return dlc.Clone(m_WorkingContext);
            }

            if (dlc.Attach(m_WorkingContext))
            {
                dlc.PostAttach();
            }

            return dlc;
        }

        private static Type FindType(string className)
        {
            Assembly[] loaded = AppDomain.CurrentDomain.GetAssemblies();
            Type type = FindIn(loaded, className);
            if (type != null)
            {
                return type;
            }

            var loadedNames = new HashSet<string>(loaded.Select(assembly => assembly.GetName().Name));
            var referenced = new List<Assembly>();
            foreach (AssemblyName name in loaded.SelectMany(assembly => assembly.GetReferencedAssemblies()))
            {
                if (loadedNames.Add(name.Name))
                {
                    try
                    {
                        referenced.Add(Assembly.Load(name));
                    }
                    catch (System.IO.IOException)
                    {
                        // An assembly that cannot be found holds no class to load.
                    }
                    catch (BadImageFormatException)
                    {
                        // Neither does one that is no managed assembly.
                    }
                }
            }

            return FindIn(referenced, className);
        }

        private static Type FindIn(IEnumerable<Assembly> assemblies, string className)
        {
            foreach (Assembly assembly in assemblies)
            {
                Type type = assembly.GetType(className, false);
                if (type != null)
                {
                    return type;
                }
            }

            return typeof(DlcManager).Assembly.GetTypes().FirstOrDefault(
                type => type.GetCustomAttribute<DlcClassNameAttribute>()?.ClassName == className);
        }

        private sealed class Entry
        {
            public object Instance;
            public int Count;
        }
    }
}
