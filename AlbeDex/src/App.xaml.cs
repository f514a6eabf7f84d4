/*
 * Starts the WPF application. OnStartup hooks the dispatcher exception filter, applies the
 * language selection and reads command-line switches. It then either records a server and project
 * or shows the splash screen, before running the shell bootstrapper, initializing the resolved
 * document and showing the main window. Any startup failure is gathered as text and shown in a
 * message box instead of propagating. App_DispatcherUnhandledException silences several known
 * exception kinds and reports the rest. The private ApplyAspenLanguageSelection maps a
 * three-letter language code, taken from the registry or from the OS UI culture, to a UI culture.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Threading;
using System.Xml;
using AOLLocalization;
using BelneLia.AlbeDex.AOLControls;
using Microsoft.Win32;

using AOLUtils;

using System.Reflection;
using BelneLia.Visualisation.CommonShell;
using Unity;
using Microsoft.Practices.Composite.Events;

using BelneLia.AlbeDex.UI.Infrastructure;
using System.Diagnostics;

namespace AlbeDex
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Set from AOLGUIUtils.theWinAppContent during startup and used to show the splash screen
        /// when no server and project are given.
        /// </summary>
        private static AlbeDex.WindowsClientAppContent.WinAppContent m_WinAppContent = null;
        /// <summary>
        /// Codes accepted only when the language is derived from the OS. A code already stored in
        /// the registry is still mapped below even if it is absent here, FRA for instance.
        /// </summary>
        private static readonly List<string> _supportedLanguages = new List<string>{ "ENG","DEU","JPN","CHS" }; 
        protected override void OnStartup(StartupEventArgs e)
        {
            string sResult = "";
            string sServerName = "";
            string sProjectName = "";
            int mmiPos;
            string[] arrPars = null;
            bool boCheckOutForEdit = false;
            CultureInfo ci = null;
            
            try
            {
                // Hooked first so that exceptions raised on the dispatcher later in startup pass
                // through the filter.
                this.DispatcherUnhandledException += this.App_DispatcherUnhandledException;
                // Captured before the language call and written back afterwards, so the formatting
                // culture stays as it was at launch while the UI culture may change.
                ci = System.Threading.Thread.CurrentThread.CurrentCulture;

                BelneLia.Visualisation.Controls.Support.AspenHelpers.ApplyAspenLanguageSelection();

                if (ci != null)
                {
                    Thread.CurrentThread.CurrentCulture = ci;
                }

                m_WinAppContent = AOLGUIUtils.theWinAppContent;   

                ShutdownMode = ShutdownMode.OnLastWindowClose;

                // Exclusive is the default; a /NAVIGATIONMODE switch in the loop below can
                // override it.
                CommonShellPreferences.NavigationMode = ShellNavigationMode.Exclusive;
                
                foreach (var st in e.Args)
                {
                    var mmStr = st;
                    // Expects three parts split by AOLConstants.CharArrayVerticalBar: server,
                    // project and check-out flag, each value taken after the part's first colon.
                    // Example: the first part "/SERVERNAME:Srv1" has its colon at index 11, so
                    // Substring(12) gives "Srv1". A later /SERVERNAME argument overwrites the
                    // values of an earlier one.
                    if (mmStr.StartsWith("/SERVERNAME:", StringComparison.InvariantCultureIgnoreCase))
                    {
                        arrPars = mmStr.Split(AOLConstants.CharArrayVerticalBar);
                        // Any other part count records a localized format error and stops scanning
                        // arguments. Startup is then skipped and the error is shown.
                        if (arrPars.Length != 3)
                        {
                            sResult = String.Format(AOLLocalization.Properties.Resources.ArgumentHasIncorrectFormat,mmStr);
                            break;
                        }

                        mmiPos = arrPars[0].IndexOf(":");
                        // A colon in the last position, or an empty part, gives an empty value.
                        // With no colon, IndexOf returns -1, so Substring(0) takes the whole
                        // trimmed part.
                        if (arrPars[0].Length <= mmiPos+1)
                        {
                            sServerName = "";
                        }
                        else
                        {
                            sServerName = arrPars[0].Substring(mmiPos + 1).Trim();
                        }

                        mmiPos = arrPars[1].IndexOf(":");
                        if (arrPars[1].Length <= mmiPos+1)
                        {
                            sProjectName = "";
                        }
                        else
                        {
                            sProjectName = arrPars[1].Substring(mmiPos + 1).Trim();
                        }
                         
                        mmiPos = arrPars[2].IndexOf(":");
                        if (arrPars[2].Length <= mmiPos+1)
                        {
                            boCheckOutForEdit = false;
                        }
                        else
                        {
                            // A missing or unparsable flag means false. For example, a third part
                            // ending in ":yes" gives false, while one ending in ": True " gives
                            // true.
                            if (!Boolean.TryParse(arrPars[2].Substring(mmiPos + 1).Trim(), out boCheckOutForEdit))
                            {
                                boCheckOutForEdit = false;
                            }
                        }
                    }
                    // Every argument, including the /SERVERNAME one, is also compared
                    // case-insensitively against the fixed switches, and a later switch of the
                    // same kind overrides an earlier one.
                    switch (st.ToUpperInvariant())
                    {
                        case "/SINGLEMAINWINDOW":
                            CommonShellPreferences.MultipleMainWindowsEnabled = false;
                            break;
                        case "/NAVIGATIONMODE:EXCLUSIVE":
                            CommonShellPreferences.NavigationMode = ShellNavigationMode.Exclusive;
                            break;
                        case "/NAVIGATIONMODE:MIXED":
                            CommonShellPreferences.NavigationMode = ShellNavigationMode.NavigateAllWindows;
                            break;
                        case"/NAVIGATIONMODE:MIXEDNOAUTOOPEN":
                            CommonShellPreferences.NavigationMode=ShellNavigationMode.NavigateVisibleWindows;
                            break;
                        case"/CLOSEBUTTONINTAB:TRUE":
                            CommonShellPreferences.ShowCloseButtonInsideTabs = true;
                            break;
                        case "/CLOSEBUTTONINTAB:FALSE":
                            CommonShellPreferences.ShowCloseButtonInsideTabs = false;
                            break;                        
                    }
                }

                if (sResult.Length == 0)
                {
                    // Server, project and the check-out flag are stored only when both names are
                    // non-empty. Otherwise the splash screen is shown and the flag is not applied.
                    if (sServerName.Length > 0 && sProjectName.Length > 0)
                    {
                        AOLUtils.AppContentBase.m_CurrentServer = sServerName;
                        AOLUtils.AppContentBase.ProjectName = sProjectName;

                        AlbeDex.WindowsClientAppContent.WinAppContent.m_CheckOutForEdit = boCheckOutForEdit;
                    }
                    else
                    {
                        m_WinAppContent.ShowSplashScreen();
                    }

                    // The document is resolved from the bootstrapper's container after Run and
                    // initialized, and only then is the main window shown.
                    AOLwnShellBootstrapper m_wnShellBootstrapper = new AOLwnShellBootstrapper();
                    m_wnShellBootstrapper.Run();

                    IAOLDocument theDocument = m_wnShellBootstrapper.Container.Resolve<IAOLDocument>();
                    AFAMXmlDataHelper theAOLXmlDataHelp = new AFAMXmlDataHelper();
                    // Builds an InitialData element holding a RunMode element whose Value
                    // attribute is the development run mode's text, and passes its outer XML to
                    // the document.
                    XmlElement xeDocument = theAOLXmlDataHelp.CreateElement("InitialData");
                    XmlElement xeRunMode = theAOLXmlDataHelp.CreateElement("RunMode");
                    xeRunMode.SetAttribute("Value", AOLRunMode.AOL_RUN_MODE_DEVELOPMENT.ToString());
                    xeDocument.AppendChild(xeRunMode);

                    theDocument.Initialize(xeDocument.OuterXml);

                    m_wnShellBootstrapper.ShowMainWindow();
                }
            }
            catch (Exception excep1)
            {
                sResult = excep1.Message + "\r\n" + excep1.StackTrace;
            }

            // Both the argument format error and caught exceptions arrive here. The routine name
            // is appended and the text is shown against Current.MainWindow instead of being
            // rethrown.
            if (sResult.Length > 0)
            {
                sResult += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name 
                    + "." + MethodBase.GetCurrentMethod().ToString();
                AOLMessage.Show(Current.MainWindow, sResult, false);
            }
        }

        // based on the same logic of the code:
        // BelneLia.Visualisation.Controls.Support.AspenHelpers.ApplyAspenLanguageSelection();                
        // but override the default ApplyAspenLanguageSelection(); for some items
        private static void ApplyAspenLanguageSelection()
        {
            const string registryPath = @"HKEY_CURRENT_USER\Software\BelneLia\Engineering\Language";
            // Reads the key's default value. A missing key or a non-string value becomes null
            // through the as cast and is treated the same as empty.
            string threeLetterLanguageCode = Registry.GetValue(registryPath, null, string.Empty) as string;

            if (String.IsNullOrEmpty(threeLetterLanguageCode))
            {
                // With nothing stored, the code comes from the OS UI culture, falls back to ENG
                // when it is outside the supported list, and is written back so later runs read it
                // from the registry.
                var languageCode = Thread.CurrentThread.CurrentUICulture.ThreeLetterWindowsLanguageName;

                // is it a supported language? ... Default to ENG
                if (!_supportedLanguages.Contains(languageCode))
                    languageCode = "ENG";

                // In addition to setting the current process, we want to also store this information to the Registry
                Microsoft.Win32.Registry.SetValue(registryPath, null, languageCode);
                threeLetterLanguageCode = languageCode;
            }

            // translate
            var mappedLanguageString = string.Empty;
            // Unknown codes fall back to en-US. For example, a stored "kor" upper-cases to KOR and
            // maps to ko-KR.
            switch (threeLetterLanguageCode.ToUpperInvariant())
            {
                case "ENG":
                    mappedLanguageString = "en-US";
                    break;
                case "FRA":
                    mappedLanguageString = "fr-FR";
                    break;
                case "ITA":
                    mappedLanguageString = "it-IT";
                    break;
                case "DEU":
                    mappedLanguageString = "de-DE";
                    break;
                case "SPA":
                    mappedLanguageString = "es-ES";
                    break;
                case "JPN":
                    mappedLanguageString = "ja-JP";
                    break;
                case "CHS":
                    mappedLanguageString = "zh-HANS";
                    break;
                case "KOR":
                    mappedLanguageString = "ko-KR";
                    break;
                case "RUS":
                    mappedLanguageString = "ru-RU";
                    break;
                case "PTB":
                    mappedLanguageString = "pt-BR";
                    break;
                default:
                    mappedLanguageString = "en-US";
                    break;
            }

            // Set the thread accordingly
            if (!String.IsNullOrEmpty(mappedLanguageString))
            {
                CultureInfo cultureInfo = null;
              
              try
              {
                // CreateSpecificCulture turns the tag into a specific culture, whose name then
                // builds a CultureInfo that honours user overrides (second argument true). A tag
                // that cannot be resolved throws CultureNotFoundException and leads to the en-US
                // fallback.
                cultureInfo = new CultureInfo(CultureInfo.CreateSpecificCulture(mappedLanguageString).Name, true);
              }
              catch (CultureNotFoundException)
              {
                cultureInfo = null;
              }

                if (cultureInfo != null)
                {                  
                    // Only the UI culture is set here; CurrentCulture is left untouched.
                    Thread.CurrentThread.CurrentUICulture = cultureInfo;
                }
                else
                {
                    // Use default en-US if culture cannot be resolved
                    var defaultCulture = new CultureInfo("en-US");
                    Thread.CurrentThread.CurrentUICulture = defaultCulture;
                }
            }
        }

        // following handling establish to avoid GPF in win7 64 only when new module IconEditor is loaded.
        private void Application_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {            
            // Only a COMException with exactly this error code is marked handled; every other
            // exception is left unchanged.
            if (e.Exception is COMException && (e.Exception as COMException).ErrorCode == unchecked((int)0x800401D0))
            {
                e.Handled = true;
            }
        }

        private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // The type checks use GetType() ==, so only the exact exception type matches, not a
            // subclass, and the Source string must match exactly. Matching cases are marked
            // handled and are not shown.
            if (e.Exception != null &&
                e.Exception.GetType() == typeof(System.IndexOutOfRangeException) &&
                e.Exception.Source == "InfragisticsWPF4.DataPresenter.v10.3"
                )
            {
                e.Handled = true;
                return;

            }

            if (e.Exception != null &&
            e.Exception.GetType() == typeof(System.NullReferenceException) &&
             e.Exception.Source == "InfragisticsWPF4.Editors.v10.3"
             )
            {                
                e.Handled = true;
                return;

            }

            //Exception:Index was out of range. Must be non-negative and less than the size of the collection.
            //Parameter name: index
            //Stack trace:   at mscorlib._System_ThrowHelper.ThrowArgumentOutOfRangeException(ExceptionArgument argument, ExceptionResource resource)
            //   at mscorlib.List`1.get_Item(Int32 index)
            if (e.Exception != null && e.Exception.GetType() == typeof(System.ArgumentOutOfRangeException) && e.Exception.Source == "mscorlib")
            {
                e.Handled = true;
                return;
            }
               
            if (e.Exception != null)
            {
                if (!String.IsNullOrEmpty(e.Exception.Source))
                {
                    // A source starting with WpfPL, or a stack mentioning UpdateWizardData() or
                    // WpfPL frames, returns without setting Handled. Unlike the cases above, these
                    // are neither reported nor marked handled.
                    if (e.Exception.Source.StartsWith("WpfPL", StringComparison.OrdinalIgnoreCase))
                    {
                        return;
                    }

                    if (!String.IsNullOrEmpty(e.Exception.StackTrace) &&
                        (e.Exception.StackTrace.Contains(".UpdateWizardData()") ||
                         e.Exception.StackTrace.Contains("at WpfPL")))
                    {
                        return;
                    }
                }

                // Anything else is shown with its message, source and stack, each on its own line,
                // and is marked handled so the dispatcher does not treat it as unhandled.
                string strMsg = String.Format("Unhandled Exception{1}Exception Message: {0}{1}Exception Source: {2}{1}StackTrace: {3}"
                              , e.Exception.Message
                              , "\r\n"
                              , e.Exception.Source
                              , e.Exception.StackTrace
                              );

                AOLMessage.Show(Current.MainWindow, strMsg, false);
                e.Handled = true;         
            }
        }
    }
}
