using Microsoft.Practices.Composite.Modularity;
using Unity;
using Unity.Lifetime;

using BelneLia.Visualisation.CommonShell;
using BelneLia.AlbeDex.AOLControls.Screens;
using BelneLia.AlbeDex.Infrastructure;

namespace AlbeDex
{
    /// <summary>
    /// Shell Component Module
    /// </summary>
    [Module(ModuleName = "AlbeDex")]
    public class Module : IModule
    {
        /// <summary>
        /// Both fields are set once in the constructor and only read in Initialize.
        /// </summary>
        private IUnityContainer _container;
        private IScreenFactoryCatalog _screenFactoryCatalog;

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="container"></param>
        /// <param name="screenFactoryCatalog"></param>
        public Module(IUnityContainer container, IScreenFactoryCatalog screenFactoryCatalog)
        {
            _container = container;
            _screenFactoryCatalog = screenFactoryCatalog;
        }
        /// <summary>
        /// initialize shell component module
        /// </summary>
        public void Initialize()
        {
            //  register shell application
            _container.RegisterType<IShellApplication, AOLwnApplication>(new ContainerControlledLifetimeManager());
            // register the navigation center's view, which the shell window shows in its navigator
            _container.RegisterType<TreeNavigatorView, PSVTreeNavigatorView>("PSVPlus");
         
            // Start and recent screens register by type under their own FactoryKey, while the
            // browser screen registers a delegate factory that calls BrowserScreen.CreateScreen.
            _screenFactoryCatalog.RegisterScreenFactory(AOLStartUsingScreen.FactoryKey, typeof(AOLStartUsingScreen));
            _screenFactoryCatalog.RegisterScreenFactory(AOLRecentScreen.FactoryKey, typeof(AOLRecentScreen));
            _screenFactoryCatalog.RegisterScreenFactory(new DelegateScreenFactory(AOLwnScreenFactoryKeys.BrowserScreenFactory, BrowserScreen.CreateScreen));            
        }     
    }
}
