/*
 * Starts the shell and builds its module catalog. The bootstrapper hands the composite framework
 * an AOLwnShellModuleCatalog, which registers modules in a fixed order: those found in this
 * assembly, then the configuration and shell component assemblies from the Modules folder, then
 * the HTML Help module. AOLwnApplication reads the last window position, size, state and quick
 * access toolbar layout from the application settings, falling back to defaults when a value is
 * missing or unreadable. It also offers lazily created commands that save the shell layout to the
 * settings and restore it, and the restore command is only enabled while a saved layout exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Reflection;
using System.IO;

using Unity;
using Microsoft.Practices.Composite.Modularity;

using BelneLia.Visualisation.CommonShell;
using Microsoft.Practices.Composite.Presentation.Commands;
using System.Windows.Input;
using System.Windows;
using BelneLia.AlbeDex.AOLControls.Screens;
using BelneLia.AlbeDex.Infrastructure;

using AOLLocalization;

namespace AlbeDex
{
    /// <summary>
    /// Shell bootstrapper
    /// </summary>
    public class AOLwnShellBootstrapper : CommonShellBootstrapper
    {
        /// <summary>
        /// constructor
        /// </summary>
        public AOLwnShellBootstrapper() : base()
        {

        }

        /// <summary>
        /// configure container
        /// </summary>
        protected override void ConfigureContainer()
        {
            // Adds no registrations of its own; the container setup comes entirely from the base
            // bootstrapper.
            base.ConfigureContainer();
        }

        /// <summary>
        /// get module catalog
        /// </summary>
        /// <returns></returns>
        protected override IModuleCatalog  GetModuleCatalog()
        {
            // Replaces the default catalog so module discovery follows the fixed order in
            // InnerLoad.
            return new AOLwnShellModuleCatalog();
        }

    }


    internal class AOLwnShellModuleCatalog : ModuleCatalog
    {
        /// <summary>
        /// Only a file name: InnerLoad joins it to the Modules folder next to this assembly.
        /// </summary>
        const string configModule = "BelneLia.AlbeDex.Modules.Configuration.dll";

        public AOLwnShellModuleCatalog()
            : base()
        {

        }


        /// <summary>
        /// Modules are added in the order written here, so configuration is added before the shell
        /// component and HTML Help.
        /// </summary>
        protected override void InnerLoad()
        {
            // load the common modules
            this.AddModulesFromAssembly(this.GetType().Assembly);
            
            Assembly executingAssembly = Assembly.GetExecutingAssembly();

            // get path to modules file
            string modulePath = Path.Combine(Path.GetDirectoryName(this.GetType().Assembly.Location), "Modules");
            


            //  Load configuration environment module
            List<string> configDependency = new List<string>();
            configDependency.Add(configModule);
            LoadModule(Path.Combine(modulePath, configModule),
                "BelneLia.AlbeDex.Modules.Configuration.AOLConfigurationModule",
                "BelneLia.AlbeDex.Modules.Configuration");

            // Load Shell module
            LoadModule(Path.Combine(modulePath, "BelneLia.AlbeDex.ShellComponent.dll"),
                  "BelneLia.AlbeDex.ShellComponent.Module",
                  "ShellComponent.Module");

            // Load HTML Help
            AddModule("BelneLia.HtmlHelp.HelpIntegration.HtmlHelpIntegrationModule", typeof(BelneLia.HtmlHelp.HelpIntegration.HtmlHelpIntegrationModule).AssemblyQualifiedName);
        }


        /// <summary>
        /// If the named type is not in the assembly, nothing is added and no error is raised.
        /// </summary>
        private void LoadModule(string assemblyFile, string moduleType, string moduleName)
        {
            // Loads by full path, so the file must exist in the Modules folder.
            Assembly asm = Assembly.LoadFile(assemblyFile);
            if (asm != null)
            {
                Type module = asm.GetType(moduleType);
                if (module != null)
                {
                    // The module name is taken from the type's short name, e.g.
                    // AOLConfigurationModule, and WhenAvailable means the module is initialized as
                    // soon as the framework can, not on demand.
                    AddModule(new ModuleInfo()
                    {
                        ModuleName = module.Name,
                        ModuleType = module.AssemblyQualifiedName,
                        Ref = new Uri(assemblyFile, UriKind.RelativeOrAbsolute).AbsoluteUri,
                        InitializationMode = InitializationMode.WhenAvailable
                    });
                }
            }
        }

        
    }

    /// <summary>
    /// AOL WN Shell application
    /// </summary>
    public class AOLwnApplication : CommonShellApplication
    {
        /// <summary>
        /// Both commands are created on first access of their properties; until then they stay
        /// null.
        /// </summary>
        DelegateCommand<object> _saveShellSettingsCommand = null;
        DelegateCommand<object> _restoreShellSettingsCommand = null;



        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="container"></param>
        public AOLwnApplication(IUnityContainer container)
            : base(container)
        {
            // Each value is parsed separately so one bad setting only resets that value; the
            // defaults are 20, 20, 1000 and 600.
            double top = 0;
            double left = 0;
            double width = 0;
            double height = 0;


            // get window position
            try
            {
                // Parsed with the invariant culture, so "120.5" gives 120.5 on any locale; an
                // empty or non-numeric value such as "abc" makes TryParse fail and the fallback
                // applies.
                if (!double.TryParse(AlbeDex.Properties.Settings.Default.LastWindowTop, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out top))
                    top = 20;
            }
            catch
            {
                // The catch covers failures while reading the setting itself, which TryParse
                // cannot report.
                top = 20;
            }
            try
            {
                if (!double.TryParse(AlbeDex.Properties.Settings.Default.LastWindowLeft, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out left))
                    left = 20;
            }
            catch
            {
                left = 20;
            }
            FirstWindowPos = new Point(left, top);

            // get window size
            try
            {
                if (!double.TryParse(AlbeDex.Properties.Settings.Default.LastWindowWidth, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out width))
                    width = 1000;
            }
            catch
            {
                width = 1000;
            }
            try
            {
                if (!double.TryParse(AlbeDex.Properties.Settings.Default.LastWindowHeight, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out height))
                    height = 600;
            }
            catch
            {
                height = 600;
            }
            FirstWindowSize = new Size(width, height);

            // get window state
            WindowState state = WindowState.Normal;
            try
            {
                // Matching ignores case, so "maximized" gives Maximized; on failure TryParse sets
                // state to default(WindowState), which is Normal.
                Enum.TryParse<WindowState>(AlbeDex.Properties.Settings.Default.LastWindowState, true, out state);
            }
            catch
            {
                state = WindowState.Normal;
            }
            FirstWindowState = state;

            // get ribbon quick access toolbar customization
            try
            {
                // A failure here leaves the base class's customization unchanged.
                RibbonQATCustomization = AlbeDex.Properties.Settings.Default.RibbonQATCusomization;
            }
            catch
            {
                // pass
            }


        }

        /// <summary>
        /// Tells the base application which window class serves as the shell window.
        /// </summary>
        protected override Type ShellMainWindowType
        {
            get
            {
                return typeof(MainWindow);
            }
        }

        public ICommand SaveShellSettingsCommand
        {
            get
            {
                if (this._saveShellSettingsCommand == null)
                {
                    this._saveShellSettingsCommand = new DelegateCommand<object>(this.ExecuteSaveShellSettingsCommand);
                }
                return this._saveShellSettingsCommand;
            }
        }
        private void ExecuteSaveShellSettingsCommand(object arg)
        {
            // Stores the layout string produced by the base class, then persists all settings to
            // disk.
            AlbeDex.Properties.Settings.Default.SavedShellSettings = this.SaveShellSettings();
            AlbeDex.Properties.Settings.Default.Save();

            // Lets controls bound to the restore command re-query it, so they become enabled once
            // a layout has been saved; skipped if that command was never created.
            if (this._restoreShellSettingsCommand != null)
                this._restoreShellSettingsCommand.RaiseCanExecuteChanged();

        }
        
        
        public ICommand RestoreShellSettingsCommand
        {
            get
            {
                if (this._restoreShellSettingsCommand == null)
                {
                    this._restoreShellSettingsCommand = new DelegateCommand<object>(ExecuteRestoreShellSettingsCommand, CanExecuteRestoreShellSettingsCommand);
                }
                return this._restoreShellSettingsCommand;
            }
        }
        
        private void ExecuteRestoreShellSettingsCommand(object arg)
        {
            string settings = AlbeDex.Properties.Settings.Default.SavedShellSettings;
            // Nothing is restored when no layout has been saved yet.
            if (!string.IsNullOrEmpty(settings))
            {
                this.RestoreShellSettings(settings);
            }
        }
        private bool CanExecuteRestoreShellSettingsCommand(object arg)
        {
            // Enables restore only when a non-empty saved layout exists.
            return !string.IsNullOrEmpty(AlbeDex.Properties.Settings.Default.SavedShellSettings);
        }
        
    }
}
