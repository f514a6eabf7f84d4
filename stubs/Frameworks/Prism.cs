// Stand-in for Prism 2 (Microsoft.Practices.Composite.*), which no registry serves: the event
// aggregator, DelegateCommand<T> and the module catalog, with the members the shell calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Input;

namespace Microsoft.Practices.Composite.Events
{
    /// <summary>Hands out one event object per event type.</summary>
    public interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
    }

    /// <summary>Base of every aggregated event.</summary>
    public abstract class EventBase
    {
    }

    /// <summary>The event aggregator: one instance of each event type, created on first request.</summary>
    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, EventBase> m_dicEvents = new Dictionary<Type, EventBase>();

        public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
        {
            lock (m_dicEvents)
            {
                EventBase ev;
                if (!m_dicEvents.TryGetValue(typeof(TEventType), out ev))
                {
                    ev = new TEventType();
                    m_dicEvents.Add(typeof(TEventType), ev);
                }
                return (TEventType)ev;
            }
        }
    }
}

namespace Microsoft.Practices.Composite.Presentation.Events
{
    using Microsoft.Practices.Composite.Events;

    /// <summary>
    /// An event with a payload of type TPayload. Publish calls every subscriber on the publisher's
    /// thread, in the order they subscribed.
    /// </summary>
    public class CompositePresentationEvent<TPayload> : EventBase
    {
        private readonly List<Action<TPayload>> m_lstSubscribers = new List<Action<TPayload>>();

        public void Subscribe(Action<TPayload> action)
        {
            if (action == null)
                throw new ArgumentNullException("action");
            lock (m_lstSubscribers)
                m_lstSubscribers.Add(action);
        }

        public void Unsubscribe(Action<TPayload> action)
        {
            lock (m_lstSubscribers)
                m_lstSubscribers.Remove(action);
        }

        public void Publish(TPayload payload)
        {
            Action<TPayload>[] arrSubscribers;
            lock (m_lstSubscribers)
                arrSubscribers = m_lstSubscribers.ToArray();
            foreach (Action<TPayload> action in arrSubscribers)
                action(payload);
        }
    }
}

namespace Microsoft.Practices.Composite.Presentation.Commands
{
    /// <summary>An ICommand that calls a delegate, with an optional can-execute test.</summary>
    public class DelegateCommand<T> : ICommand
    {
        private readonly Action<T> m_ExecuteMethod;
        private readonly Func<T, bool> m_CanExecuteMethod;

        public DelegateCommand(Action<T> executeMethod) : this(executeMethod, null)
        {
        }

        public DelegateCommand(Action<T> executeMethod, Func<T, bool> canExecuteMethod)
        {
            if (executeMethod == null)
                throw new ArgumentNullException("executeMethod");
            m_ExecuteMethod = executeMethod;
            m_CanExecuteMethod = canExecuteMethod;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(T parameter)
        {
            return m_CanExecuteMethod == null || m_CanExecuteMethod(parameter);
        }

        public void Execute(T parameter)
        {
            m_ExecuteMethod(parameter);
        }

        /// <summary>Tells the bound controls to ask CanExecute again.</summary>
        public void RaiseCanExecuteChanged()
        {
            EventHandler handler = CanExecuteChanged;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        bool ICommand.CanExecute(object parameter)
        {
            return CanExecute(parameter == null ? default(T) : (T)parameter);
        }

        void ICommand.Execute(object parameter)
        {
            Execute(parameter == null ? default(T) : (T)parameter);
        }
    }
}

namespace Microsoft.Practices.Composite.Modularity
{
    /// <summary>A module: the bootstrapper creates it through the container and calls Initialize.</summary>
    public interface IModule
    {
        void Initialize();
    }

    /// <summary>Names a module class.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class ModuleAttribute : Attribute
    {
        public string ModuleName { get; set; }
    }

    /// <summary>When the bootstrapper initializes a module.</summary>
    public enum InitializationMode
    {
        WhenAvailable,
        OnDemand
    }

    /// <summary>
    /// A module of the catalog: its name, its assembly-qualified type name and, for a module in a
    /// file of its own, the file's URI in Ref.
    /// </summary>
    public class ModuleInfo
    {
        public ModuleInfo()
        {
        }

        public ModuleInfo(string moduleName, string moduleType)
        {
            ModuleName = moduleName;
            ModuleType = moduleType;
        }

        public string ModuleName { get; set; }
        public string ModuleType { get; set; }
        public string Ref { get; set; }
        public InitializationMode InitializationMode { get; set; }
    }

    /// <summary>The list of modules the bootstrapper loads.</summary>
    public interface IModuleCatalog
    {
        IEnumerable<ModuleInfo> Modules { get; }
        void AddModule(ModuleInfo moduleInfo);
        /// <summary>Fills the catalog (once).</summary>
        void Initialize();
    }

    /// <summary>A module catalog filled in code: derived catalogs add their modules in InnerLoad.</summary>
    public class ModuleCatalog : IModuleCatalog
    {
        private readonly List<ModuleInfo> m_lstModules = new List<ModuleInfo>();
        private bool m_bLoaded;

        public IEnumerable<ModuleInfo> Modules
        {
            get { return m_lstModules; }
        }

        public void AddModule(ModuleInfo moduleInfo)
        {
            if (moduleInfo == null)
                throw new ArgumentNullException("moduleInfo");
            if (m_lstModules.Any(m => m.ModuleName == moduleInfo.ModuleName))
                throw new InvalidOperationException("Module " + moduleInfo.ModuleName + " is already in the catalog.");
            m_lstModules.Add(moduleInfo);
        }

        /// <summary>Adds the module moduleName of type moduleType (assembly-qualified), initialized when available.</summary>
        public void AddModule(string moduleName, string moduleType)
        {
            AddModule(new ModuleInfo(moduleName, moduleType) { InitializationMode = InitializationMode.WhenAvailable });
        }

        /// <summary>
        /// Adds every public, non-abstract IModule class of the assembly, named by its [Module] attribute
        /// or else by its type name.
        /// </summary>
        public void AddModulesFromAssembly(Assembly assembly)
        {
            foreach (Type type in assembly.GetExportedTypes().Where(t => t.IsClass && !t.IsAbstract && typeof(IModule).IsAssignableFrom(t)))
            {
                ModuleAttribute attribute = (ModuleAttribute)Attribute.GetCustomAttribute(type, typeof(ModuleAttribute));
                string sName = attribute != null && !string.IsNullOrEmpty(attribute.ModuleName) ? attribute.ModuleName : type.Name;
                AddModule(sName, type.AssemblyQualifiedName);
            }
        }

        public void Initialize()
        {
            if (m_bLoaded)
                return;
            m_bLoaded = true;
            InnerLoad();
        }

        /// <summary>Adds the catalog's modules; called once by Initialize.</summary>
        protected virtual void InnerLoad()
        {
        }
    }
}

// Prism namespaces that the code names only in using directives.
namespace Microsoft.Practices.Composite.Regions { internal static class NamespaceMarker { } }
namespace Microsoft.Practices.Composite.Presentation.Regions { internal static class NamespaceMarker { } }
namespace Microsoft.Practices.Composite.UnityExtensions { internal static class NamespaceMarker { } }
namespace Microsoft.Practices.Composite.EventRelay { internal static class NamespaceMarker { } }
namespace Microsoft.Practices.ObjectBuilder2 { internal static class NamespaceMarker { } }
