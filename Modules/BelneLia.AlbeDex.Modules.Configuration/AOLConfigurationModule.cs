/*
 * Registers, when the module initializes, two screen factories in the catalog. They use different
 * keys, one for configuration screens and one for run-time screens, but both call the same
 * CreateScreen. So a screen of either kind is built the same way: CreateScreen checks the subject,
 * then wraps the page that CreatePage picks by ShowFormArgs.ScreenType in a ScreenContentControl.
 * A screen type that CreatePage does not know throws instead of giving an empty screen.
 */
using System;
using System.Reflection;
using System.Windows.Controls;
using BelneLia.AlbeDex.AOLControls.Pages;
using BelneLia.AlbeDex.Infrastructure;
using BelneLia.Visualisation.CommonShell;
using Microsoft.Practices.Composite.Modularity;
using Unity;

namespace BelneLia.AlbeDex.Modules.Configuration
{
    /// <summary>
    /// The configuration module: registers the configuration and run-time screen factories, which make
    /// the screen of a ConfigurationScreenSubject (its page chosen by ShowFormArgs.ScreenType).
    /// </summary>
    public class AOLConfigurationModule : IModule
    {
        /// <summary>
        /// Set once by the constructor and used only by Initialize.
        /// </summary>
        private readonly IScreenFactoryCatalog m_ScreenFactoryCatalog;

        public AOLConfigurationModule(IScreenFactoryCatalog screenFactoryCatalog)
        {
            m_ScreenFactoryCatalog = screenFactoryCatalog;
        }

        public void Initialize()
        {
            // Both registrations pass CreateScreen. A configuration screen and a run-time screen
            // of the same ScreenType therefore get the same kind of page.
            m_ScreenFactoryCatalog.RegisterScreenFactory(new DelegateScreenFactory(AOLwnScreenFactoryKeys.AOLConfigurationScreenFactory, CreateScreen));
            m_ScreenFactoryCatalog.RegisterScreenFactory(new DelegateScreenFactory(AOLwnScreenFactoryKeys.AOLRunTimeScreenFactory, CreateScreen));
        }

        /// <summary>The screen of a ConfigurationScreenSubject: a document screen with header, Name = ScreenType, and the page as content.</summary>
        public static object CreateScreen(IUnityContainer container, object screenSubject, ScreenState savedState)
        {
            var theSubject = screenSubject as ConfigurationScreenSubject;
            // A subject of another type, or one without ShowFormArgs, throws ArgumentException
            // before any control is made.
            if (theSubject == null || theSubject.ShowFormArgs == null)
                throw new ArgumentException("A configuration screen needs a ConfigurationScreenSubject with ShowFormArgs.", "screenSubject");
            ShowFormArgs theArgs = theSubject.ShowFormArgs;
            return new ScreenContentControl
            {
                Name = theArgs.ScreenType,
                Header = AOLScreenTypes.GetHeader(theArgs),
                ScreenSubject = theSubject,
                IsDocumentScreen = true,
                Content = CreatePage(theArgs)
            };
        }

        private static Control CreatePage(ShowFormArgs theArgs)
        {
            switch (theArgs.ScreenType)
            {
                case AOLScreenTypes.ProjectOverview: return new AOLProjectPage();
                case AOLScreenTypes.Models:
                case AOLScreenTypes.ModelsOverview:
                // Models, ModelsOverview and Schedule share one page class. It gets the screen
                // type, which chooses its fields and layout, and ShowFormArgs.Name, which
                // ModelsOverview uses as the model to show.
                case AOLScreenTypes.Schedule: return new AOLModelsPage(theArgs.ScreenType, theArgs.Name);
                case AOLScreenTypes.Tags: return new pagConfig_Tags();
                case AOLScreenTypes.VariableTagMapping: return new pagVariables_MapMain();
                case AOLScreenTypes.UserGUIChild: return new pagChild(theArgs.Name);
                case AOLScreenTypes.UserGUIRTChild: return new pagRTChild(theArgs.Name);
                case AOLScreenTypes.Status: return new pagAOL_ControlPanel();
                default:
                    // The message carries the same "Routine=" suffix as the error strings
                    // elsewhere in the program, so the failing method can be traced.
                    throw new ArgumentException("Unknown screen type '" + theArgs.ScreenType + "'.\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString());
            }
        }
    }
}
