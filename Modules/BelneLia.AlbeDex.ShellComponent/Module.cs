using BelneLia.AlbeDex.UI.Infrastructure;
using Microsoft.Practices.Composite.Modularity;
using Unity;
using Unity.Lifetime;

namespace BelneLia.AlbeDex.ShellComponent
{
    /// <summary>The shell component module: registers the shell's document (IAOLDocument), one per container.</summary>
    public class Module : IModule
    {
        private readonly IUnityContainer m_Container;

        public Module(IUnityContainer container)
        {
            m_Container = container;
        }

        public void Initialize()
        {
            m_Container.RegisterType<IAOLDocument, AOLDocument>(new ContainerControlledLifetimeManager());
        }
    }
}
