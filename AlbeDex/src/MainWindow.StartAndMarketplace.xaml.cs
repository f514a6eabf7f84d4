/*
 * Implements the main window's start, help, example, marketplace and support actions. It saves
 * four auto-load flags to the settings database, opens help pages, and copies a chosen example
 * project into the project work folder, registering it and then opening it here or in a new
 * session. It also opens the marketplace and support pages, picks a ribbon tab, and swaps a
 * start-using overlay in and out of the grid that hosts the ScreenManager. managerHost and
 * startUsingHost are set by ShowStartUsingScreen and later read by ExecuteShowExamples and the
 * three-argument OpenUri to remove the overlay. Most methods catch exceptions into an error
 * string, append the routine name, and show it in an AOLMessage box.
 */
using BelneLia.AlbeDex.AOLControls;
using BelneLia.AlbeDex.AOLControls.Models;
using BelneLia.AlbeDex.AOLControls.Screens;
using BelneLia.AlbeDex.Infrastructure;
using BelneLia.AlbeDex.RemotingHelper;
using BelneLia.Exchange.Launcher;
using BelneLia.Visualisation.CommonShell;
using BelneLia.Visualisation.CommonShell.Infrastructure;
using BelneLia.Visualisation.CommonShell.Mvvm;
using BelneLia.Visualisation.Controls.Support.Commands;
using AOLUtils;
using AOLUtilities=AOLUtils;
using Infragistics.Windows.Ribbon;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Presentation.Commands;
using Microsoft.Practices.Composite.Presentation.Events;
using Unity;
using MarketplaceModule;
using MarketplaceModule.Screens;
using MarketplaceModule.ViewService;
using MarketplaceModule.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;

using System.Windows.Threading;
using System.Reflection;

namespace AlbeDex
{
   /// <summary>
   /// Interaction logic for MainWindow.xaml
   /// </summary>
   public partial class MainWindow : CommonShellWindow, AOLUtilities.IAOLMainWindow 
   {
      /// <summary>
      /// Writes the four nullable auto-load flags into the AOLProjects row whose Name matches the
      /// current project, as 1 or 0. The update runs only when all four flags have a value;
      /// otherwise nothing is written and an empty string comes back. The return value is the error
      /// text, empty on success, and this method shows no message, so the caller must report it.
      /// </summary>
      private string SaveSSDEngLoadStartFlags()
      {
         string strError = "";
         try
         {
            if (m_AutoSSDLoad != null)
            {
               if (m_AutoSSD != null)
               {
                  if (m_AutoEngLoad != null)
                  {
                     if (m_AutoEng != null)
                     {
                        // Example: AutoSSDLoad true, the others false, project A'B gives "UPDATE
                        // AOLProjects SET AutoSSDLoad=1, AutoSSD=0, AutoEngLoad=0, AutoEng=0 WHERE
                        // Name='A''B'". Doubling each single quote keeps the name inside one SQL
                        // literal, and a null project name is treated as empty.
                        string strCmd = "UPDATE AOLProjects SET AutoSSDLoad=" + (m_AutoSSDLoad.Value ? "1" : "0") +
                           ", AutoSSD=" + (m_AutoSSD.Value ? "1" : "0") + ", AutoEngLoad=" + (m_AutoEngLoad.Value ? "1" : "0") +
                           ", AutoEng=" + (m_AutoEng.Value ? "1" : "0") + " WHERE Name='" +
                           (AppContentBase.ProjectName ?? "").Replace("'", "''") + "'";
                        // The call returns error text, and the Length check below reads an empty
                        // result as success.
                        strError = AppContentBase.theAOLDCom.ExecuteNonQueryForAOLSettingsDB(strCmd);
                     }
                  }
               }
            }
         }
         catch (System.Exception ex)
         {
            strError = ex.Message + "\r\n" + ex.StackTrace;
         }
         if (strError.Length > 0)
         {
            // MethodBase.ToString gives the return type and signature, so the text ends like
            // "Routine=MainWindow.System.String SaveSSDEngLoadStartFlags()".
            strError = strError + "\r\n" + "Routine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
                       System.Reflection.MethodBase.GetCurrentMethod().ToString();
         }
         return strError;
      }



      #region Show Help

      /// <summary>
      /// Creates the command on first read and keeps it in the field, so every binding gets the
      /// same instance.
      /// </summary>
      public ICommand ShowWhatsNewCommand
      {
         get { return _ShowWhatsNewCommand ?? (_ShowWhatsNewCommand = new DelegateCommand<object>(ExecuteShowWhatsNew)); }
      }

      /// <summary>
      /// Opens the local what's-new help page by its cshid code. It is also called with a null arg
      /// from ShowWhatsNewOnFIRSTUSE, and the arg is never read.
      /// </summary>
      public void ExecuteShowWhatsNew(object arg)
      {
         string strError = string.Empty;

         try
         {
            // The help page is chosen by the cshid fragment. With code 1000 the link ends in
            // albedex.htm#cshid=1000, under HtmlHelp in the program-data work directory.
            int helpCode = 1000;
            _htmlHelpHelper.HtmlHelpDisplayF1Link("file:///" + System.IO.Path.Combine(AppContentBase.AOLSysWorkDirUnderProgramData + @"HtmlHelp", @"albedex.htm#cshid=" + helpCode));

           
         }
         catch (System.Exception ex)
         {

            strError = ex.Message + "\r\n" + ex.StackTrace;
         }

         if (strError.Length > 0)
         {
            strError = strError + "\r\n" + "Routine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
                       System.Reflection.MethodBase.GetCurrentMethod().ToString();
            AOLMessage.Show(Window.GetWindow(this), strError, false);
         }
      }


      /// <summary>
      /// Reads the help root from Gethtml5HelpPath and passes it to _htmlHelpHelper. When the root
      /// is null or empty, nothing is opened and no message is shown.
      /// </summary>
      public void OnShowHtmlHelp(string sChmFile, int iHelpCode)
      {
         string strError = string.Empty;

         try
         {
            string WebHelpUrl = Gethtml5HelpPath();
            if (!string.IsNullOrEmpty(WebHelpUrl))
            {
               _htmlHelpHelper.HtmlHelpDisplayF1Link(WebHelpUrl);
            }
         }
         catch (System.Exception ex)
         {
            strError = ex.Message + "\r\n" + ex.StackTrace;
         }

         if (strError.Length > 0)
         {
            strError = strError + "\r\n" + "Routine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
                       System.Reflection.MethodBase.GetCurrentMethod().ToString();
            AOLMessage.Show(Window.GetWindow(this), strError, false);
         }
      }

      /// <summary>
      /// Copies AppContentBase.AOLHtmlHelpRoot into the static _sHtmlRoot and returns it, so each
      /// call refreshes the cached value.
      /// </summary>
      private static string Gethtml5HelpPath()
      {
         _sHtmlRoot = AppContentBase.AOLHtmlHelpRoot;
         return _sHtmlRoot;

      }

      /// <summary>
      /// Opens a help URL either in the default browser or in the built-in viewer, as chosen by
      /// GetUseBuiltInBrowser. Errors are formatted into strError like elsewhere, but this static
      /// method raises no message box.
      /// </summary>
      private static void ShowHtml5Help(MainWindow mainWindow, string sRootURL, string sChmFile, int iHelpCode)
      {
         string strError = string.Empty;
         string strURL = string.Empty;
         string[] items = sChmFile.Split('.');

         try
         {
            if (!string.IsNullOrEmpty(strURL))
            {
               Uri urlSourceURI = new Uri(strURL);
               // Only a registry value of 0 selects the external default browser; 1, any other
               // number, or a missing value goes to Html5HelpDisplay.
               if (GetUseBuiltInBrowser() == 0)
               {
                  Process.Start(urlSourceURI.ToString());
               }
               else
               {
                  Html5HelpDisplay(strURL);
               }

            }
         }
         catch (System.Exception ex)
         {
            strError = ex.Message + "\r\n" + ex.StackTrace;
         }

         if (strError.Length > 0)
         {
            strError = strError + "\r\n" + "Routine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
                       System.Reflection.MethodBase.GetCurrentMethod().ToString();
         }
      }


      /// <summary>
      /// Goes through the static htmlHelpHelper field, not the instance _htmlHelpHelper, so it can
      /// be called without a window instance.
      /// </summary>
      public static void Html5HelpDisplay(string sUrl)
      {
         htmlHelpHelper.HtmlHelpDisplayF1Link(sUrl);
      }

      /// <summary>
      /// Reads the UseBuiltInBrowser value for the current user and returns 1 when the key is
      /// missing, the value is missing, or the value is not an integer. Example: a DWORD 0 returns
      /// 0; a string value "0" gives null from the cast and so returns 1.
      /// </summary>
      private static int GetUseBuiltInBrowser()
      {
         int? retValue = 1; //  will run use internal brower
         string regKeyPath = @"SOFTWARE\BelneLia\Aspen Plus\mmgini";
         Microsoft.Win32.RegistryKey hKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(regKeyPath);
         if (hKey == null)
            return retValue.Value;

         try
         {
            // The as int? cast yields a boxed DWORD as an int and yields null for other registry
            // types. Any read exception is swallowed, so retValue keeps its default of 1.
            retValue = hKey.GetValue("UseBuiltInBrowser") as int?;

         }
         catch (Exception ex)
         {
         }

         // Because the catch swallows errors, this Close is reached on both the success and
         // failure paths.
         hKey.Close();

         if (retValue.HasValue == false)
            return 1;

         return retValue.Value;
      }
      #endregion

      /// <summary>
      /// Created once on first read and cached in _ShowExamplesCommand.
      /// </summary>
      public ICommand ShowExamplesCommand
      {
         get { return _ShowExamplesCommand ?? (_ShowExamplesCommand = new DelegateCommand<object>(ExecuteShowExamples)); }
      }

      /// <summary>
      /// Copies a user-chosen example project into the project work directory under a
      /// server-proposed name and registers it with the server on LocalHost. It then fixes the
      /// project name and model paths in the copied config file. Finally it either opens the
      /// project in this window, if none is loaded, or launches a separate session for it.
      /// </summary>
      private void ExecuteShowExamples(object arg)
      {
         string strError = "";
         string strExampleDir = "";
         string strSourceProjDir = "";
         string strConfigFile = "";
         string strTargDir = "";
         string strServer = "LocalHost";
         string strProjName;
         System.Collections.Generic.List<string> prevProjNames = null;
         System.Collections.Generic.Dictionary<string, string> diProjNames = null;
         string strDefProjName;
         AOLUtilities.IAOLDCom theDCom;
         string strPath;
         string sPassword = "1234";
         string strConfigDatFilePath;
         bool bLoadedProject = false;
         bool bJustCreatedProject = false;
         Window window;

         bool bCopyRunInfoDat = false;
         bool bDidPv11ConversionAlready = false;
         string strExampleDupDir = "";
         string strMigratedPassword = "";
         AOLUtilities.ConnectToProjectErrorEnum connectError = new AOLUtilities.ConnectToProjectErrorEnum();

         try
         {
            // The do/while(false) block lets each failing step break straight to the shared error
            // report. A break with strError still empty, such as a cancelled dialog or a No
            // answer, ends silently.
            do
            {
               window = Window.GetWindow(this);
               strExampleDir = Path.Combine(AppContentBase.AOLXeqDir, "Examples");
               if (!Directory.Exists(strExampleDir))
               {
                  strError = string.Format(AOLLocalization.Properties.Resources.FolderDoesNotExist,strExampleDir);
                  break;
               }
               // Uses a WinForms folder dialog that starts at the Examples folder and hides the
               // new-folder button; Cancel ends the command with no message.
               var frmSelectSourceProject = new System.Windows.Forms.FolderBrowserDialog();
               frmSelectSourceProject.ShowNewFolderButton = false;
               {
                  frmSelectSourceProject.SelectedPath = strExampleDir;
                  frmSelectSourceProject.Description =
                     AOLLocalization.Properties.Resources.SelectAnAlbeDexExampleProjectToCopyAndOpen;
                  if (frmSelectSourceProject.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                  {
                     strSourceProjDir = frmSelectSourceProject.SelectedPath;
                  }
                  else
                  {
                     break;
                  }
               }

               // A folder is accepted if it holds the current config file or the previous-version
               // one. When only the previous-version file exists, bDidPv11ConversionAlready is
               // set, and that flag triggers the migration step further down.
               strConfigFile = Path.Combine(strSourceProjDir, AOLUtilities.FileNames.ConfigDataFileName);
               if (!File.Exists(strConfigFile))
               {
                  if (!File.Exists(Path.Combine(strSourceProjDir, AOLUtilities.FileNames.ConfigDataFileNamePreviousVersion)))
                  {
                     strError = string.Format(
                        AOLLocalization.Properties.Resources.FileDoesNotExistPleaseSelectAnAlbeDexProjectFolderToCopyAndOpen,
                        strConfigFile);
                     break;
                  }

                  bDidPv11ConversionAlready = true;
               }

               int iLast;
               // The project name is the last path segment: "C:\X\Examples\Col1" gives "Col1".
               // With no separator, LastIndexOf returns -1 and the whole string is used.
               iLast = strSourceProjDir.LastIndexOf(Path.DirectorySeparatorChar);
               strProjName = strSourceProjDir.Substring(iLast + 1);

               if (MessageBox.Show(
                  string.Format(AOLLocalization.Properties.Resources.DoYouWantToMakeACopyOfProjectAndOpenIt, strProjName),
                  AOLUtilities.AOLConstants.MSG_TITLE, MessageBoxButton.YesNo) == MessageBoxResult.No)
               {
                  break;
               }

               strError = RemotingUtils.GetDComObjectOnServer(strServer, out theDCom);
               if (strError.Length > 0)
               {
                  break;
               }

               // Reading Loaded probes the remote object, so a dead connection fails here with a
               // message naming the server instead of failing at a later call.
               try
               {
                  bool bLoaded = theDCom.Loaded;
               }
               catch (Exception ex)
               {
                  strError = string.Format(AOLLocalization.Properties.Resources.ErrorEncounteredWhileConnectingToServer, strServer) + "\r\n" + ex.Message + "\r\n" + ex.StackTrace;
                  break;
               }

               strError = theDCom.GetProjectNameList(out prevProjNames);
               if (strError.Length > 0)
               {
                  break;
               }

               // Merges the server's project names with the folder names under the work directory,
               // keyed by upper case, with server names taking precedence. Example: server "Col1"
               // and folder "COL1" leave one entry, "Col1". Two server names differing only in
               // case make Add throw, and the outer catch reports it.
               diProjNames = new Dictionary<string, string>();
               foreach (string sProjName in prevProjNames)
               {
                  diProjNames.Add(sProjName.ToUpper(), sProjName);
               }

               var ddi = new DirectoryInfo(AppContentBase.AOLProjWorkDir);
               foreach (var di in ddi.GetDirectories())
               {
                  if (!diProjNames.ContainsKey(di.Name.ToUpper()))
                  {
                     diProjNames.Add(di.Name.ToUpper(), di.Name);
                  }
               }

               prevProjNames.Clear();
               foreach (string sProjName in diProjNames.Values)
               {
                  prevProjNames.Add(sProjName);
               }

               // The server proposes a project name derived from the example's name, and that name
               // becomes the copy's folder name and its registered name.
               strError = theDCom.GetDefaultProjectName(strProjName, out strDefProjName);
               if (strError.Length > 0)
               {
                  break;
               }

               // strExampleDupDir and strTargDir below are the same path, the work directory
               // joined with the proposed name.
               strExampleDupDir = Path.Combine(AppContentBase.AOLProjWorkDir, strDefProjName);
               strError = FileFolderUtils.CopyFolder(strSourceProjDir, strExampleDupDir);
               if (strError.Length > 0)
               {
                  break;
               }

               strTargDir = Path.Combine(AppContentBase.AOLProjWorkDir, strDefProjName);
               // For previous-version projects, the copy is migrated in place with a time-based
               // suffix, which also returns any migrated password and whether run info was copied.
               // If run info was not copied, the loop ends with no error and no project is opened.
               if (bDidPv11ConversionAlready)
               {
                  string time = AOLUtilities.AOLTime.TimeAsFileFolderNameSuffix();
                  strError = AOLGUIUtils.MigratePostV11ProjectFiles(false, 0, strExampleDupDir, strTargDir,
                     strDefProjName, Window.GetWindow(this),
                     AOLUtilities.FileNames.ConfigDataFileNamePreviousVersion,
                     AOLUtilities.FileNames.RunInfoDataFileNamePreviousVersion, theDCom,
                     AOLUtilities.VersionHelper.InternalVersionPrevious, strServer, false,
                     time, out strMigratedPassword, out bCopyRunInfoDat);
                  if (strError != "")
                  {
                     break;
                  }

                  if (!bCopyRunInfoDat)
                  {
                     break;
                  }
               }

               // Uses the migrated password when it is not blank; otherwise it uses the default
               // literal set at declaration.
               if (string.IsNullOrWhiteSpace(strMigratedPassword))
               {
                  sPassword = "1234";
               }
               else
               {
                  sPassword = strMigratedPassword;
               }

               // The server calls run in a fixed order: clean settings files, register the
               // project, write its new name into the config file, then set its model paths. Each
               // call uses the same name and password, and any failure stops the remaining steps.
               strError = theDCom.CleanSettingFiles(strTargDir, strDefProjName, AppContentBase.CurrentMachineName);
               if (strError.Length > 0)
               {
                  break;
               }

               strError = theDCom.RegProject(AOLUtilities.AOLAppTypeEnum.UseAsStarterForNew, strTargDir, strDefProjName,
                  sPassword);
               if (strError.Length > 0)
               {
                  break;
               }

               // The config file path points into the copied folder, so the name and path updates
               // change the copy and leave the example source untouched.
               strConfigDatFilePath = Path.Combine(strExampleDupDir, AOLUtilities.FileNames.ConfigDataFileName);
               strError = theDCom.UpdateProjectName(strConfigDatFilePath, strDefProjName, sPassword);
               if (strError.Length > 0)
               {
                  break;
               }

               // With a trailing separator added, project "Col1" gets model paths
               // "<work>\Col1\OffLine", "<work>\Col1\OnLine" and "<work>\Col1\Hist".
               string sTemp;
               sTemp = Path.Combine(AppContentBase.AOLProjWorkDir, strDefProjName);
               string sProjDir = sTemp + Path.DirectorySeparatorChar;
               strError = theDCom.SetModelPathes(strDefProjName, strConfigDatFilePath, sProjDir + @"OffLine",
                  sProjDir + @"OnLine", sProjDir + @"Hist", sPassword);
               if (strError.Length > 0)
               {
                  break;
               }

               // Creates the OffLine, OnLine and Hist folders when the example copy lacks them, so
               // the paths registered above exist on disk.
               strPath = Path.Combine(strExampleDupDir, @"OffLine");
               if (!Directory.Exists(strPath))
               {
                  Directory.CreateDirectory(strPath);
               }

               strPath = Path.Combine(strExampleDupDir, @"OnLine");
               if (!Directory.Exists(strPath))
               {
                  Directory.CreateDirectory(strPath);
               }

               strPath = Path.Combine(strExampleDupDir, @"Hist");
               if (!Directory.Exists(strPath))
               {
                  Directory.CreateDirectory(strPath);
               }

               // With no project configuration loaded in this window, the new project is connected
               // here; otherwise it opens in a new session and the current project stays open.
               if (AOLGUIUtils.theWinAppContent.TheConfigObj == null)
               {
                  strError = AOLGUIUtils.ConnectToProject(window, strServer,
                     strDefProjName, true, out connectError, out bLoadedProject);
                  if (strError.Length > 0)
                  {
                     break;
                  }

                  // When ConnectToProject reports the project as loaded, the loop ends with no
                  // error, and the post-loop branch then does nothing because bLoadedProject is
                  // true.
                  if (bLoadedProject)
                  {
                     break;
                  }

                  bJustCreatedProject = true;
                  AOLGUIUtils.CreateNodeModel();

                  // If the start-using overlay is still in the grid, it is removed at once, the
                  // ScreenManager is shown, and initialization runs. Clearing bJustCreatedProject
                  // keeps the post-loop branch from repeating this work.
                  if (managerHost != null && startUsingHost != null &&
                      managerHost.Children.Contains(startUsingHost))
                  {
                     ScreenManager.Visibility = Visibility.Visible;
                     managerHost.Children.Remove(startUsingHost);
                     OnAfterProjectInitialization(true);
                     bJustCreatedProject = false;
                  }
               }
               else
               {
                  strError = AOLGUIUtils.LaunchANewAlbeDexSesion(strServer,
                     strDefProjName, true);
               }
            } while (false);
         }
         catch (System.Exception ex)
         {
            strError = ex.Message + "\r\n" + ex.StackTrace;
         }

         if (strError.Length > 0)
         {
            strError = strError + "\r\n" + "Routine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name +
                       "." + System.Reflection.MethodBase.GetCurrentMethod().ToString();
            AOLMessage.Show(Window.GetWindow(this), strError, false);
         }
         else
         {
            // This runs only after success, when a new project was created in this window and the
            // start screen swap above did not already create the node model and run
            // initialization.
            if (bLoadedProject == false)
            {
               if (bJustCreatedProject)
               {
                  if (startUsingHost != null)
                  {
                     managerHost.Children.Remove(startUsingHost);
                  }

                  AOLGUIUtils.CreateNodeModel();
                  OnAfterProjectInitialization(true);
               }
            }
         }
      }

      #region ShowLoginInExchange Command

      /// <summary>
      /// Binds the exchange command to ExecuteMarketPlaceCommand and caches the instance.
      /// </summary>
      public ICommand ShowExchangeCommand
      {
         get { return _showExchangeCommand ?? (_showExchangeCommand = new DelegateCommand<object>(ExecuteMarketPlaceCommand)); }
      }

      /// <summary>
      /// Drops any saved marketplace state and sets _shouldCloseMarketplace to true before showing
      /// the marketplace. With the flag true, OnScreenClosing does not save the marketplace state
      /// when that screen next closes.
      /// </summary>
      private void ExecuteMarketPlaceCommand(object arg)
      {
         string strError = string.Empty;

         try
         {
            _savedMarketPlaceScreen = null;

            _shouldCloseMarketplace = true;
            _savedMarketPlaceScreen = null;
            ShowMarketPlaceScreen();
         }
         catch (System.Exception ex)
         {
            strError = ex.Message + "\r\n" + ex.StackTrace;
         }

         if (strError.Length > 0)
         {
            strError = strError + "\r\n" + "Routine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
                       System.Reflection.MethodBase.GetCurrentMethod().ToString();
            AOLMessage.Show(Window.GetWindow(this), strError, false);
         }
      }

      /// <summary>
      /// Uses the product communication's current search context when it exists, and otherwise a
      /// new default StartContext; strHost is passed through unchanged.
      /// </summary>
      private void ShowMarketPlaceScreen(string strHost = null)
      {
         string strError = string.Empty;

         //Use the StartContext in the ProductCommunication as search start context.
         //For other cases, there is a default search start context

         try
         {
            StartContext context = null;

            if (_productCommunication != null)
            {
               context = _productCommunication.SearchStartingContext;
            }
            else
            {
               context = new StartContext();
            }

            ShowMarketPlaceScreen_FN(context, null, strHost);
         }
         catch (System.Exception ex)
         {
            strError = ex.Message + "\r\n" + ex.StackTrace;
         }

         if (strError.Length > 0)
         {
            strError = strError + "\r\n" + "Routine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
                       System.Reflection.MethodBase.GetCurrentMethod().ToString();
            AOLMessage.Show(Window.GetWindow(this), strError, false);
         }
      }

      private void ShowMarketPlaceScreen_FN(StartContext context, string sEquipmentPath, string strHost = null)
      {
      }

      /// <summary>
      /// Resolves ProductCommunication from Unity only the first time and fills in the product
      /// name, versions, help path and UI culture name, such as "en-US". Because the context
      /// handler is attached inside the null check, it is subscribed only once.
      /// </summary>
      private void SetProductCommunication()
      {
         string strError = string.Empty;

         try
         {
            if (_productCommunication == null)
            {
               _productCommunication = UnityContainer.Resolve<MarketplaceModule.ProductCommunication>();

               //Get production information
               _productCommunication.ProductName = "Aspen OnLine";
               _productCommunication.ProductDisplayVersion = "V9";
               _productCommunication.ProductInternalVersion = "00";      //one version
               _productCommunication.HelpFilePath = AOLGUIUtils.Html5HelpFilePath;
               //get UI culture
               var curThread = System.Threading.Thread.CurrentThread;
               var uiCulture = curThread.CurrentUICulture;
               if (uiCulture != null)
               {
                  _productCommunication.UICulture = uiCulture.Name;
               }

               _productCommunication.OnContextChanged += _ProductInforCom_OnContextChanged;
            }
         }
         catch (System.Exception ex)
         {
            strError = ex.Message + "\r\n" + ex.StackTrace;
         }

         if (strError.Length > 0)
         {
            strError = strError + "\r\n" + "Routine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
                       System.Reflection.MethodBase.GetCurrentMethod().ToString();
            AOLMessage.Show(Window.GetWindow(this), strError, false);
         }
      }

      /// <summary>
      /// Ignores a change whose old context is null or has no purpose display name. Otherwise it
      /// makes the new context the search start, marks loading incomplete, raises the change
      /// notice, flags the action as a refresh, and reloads. Raising IsLoadingDataCompleted before
      /// OnReload lets bound views show the loading state first.
      /// </summary>
      private void _ProductInforCom_OnContextChanged(object sender, MarketplaceModule.ContextChangedExtArgs e)
      {
         if (e.OldContext == null)
            return;

         if (String.IsNullOrEmpty(e.OldContext.PurposeDisplayName))
            return;

         (sender as MarketplaceModule.ProductCommunication).SearchStartingContext = e.NewContext;
         (sender as MarketplaceModule.ProductCommunication).IsLoadingDataCompleted = false;
         (sender as MarketplaceModule.ProductCommunication).RaisePropertyChanged("IsLoadingDataCompleted");
         (sender as MarketplaceModule.ProductCommunication).IsJustRefreshSearch = true;
         (sender as MarketplaceModule.ProductCommunication).OnReload();
      }


      /// <summary>
      /// Returns true when any open screen's factory key matches the marketplace key, compared
      /// without regard to case.
      /// </summary>
      private bool HasMarketPlaceDisplayed()
      {
         var screenNeedToCheck = FindScreen(x => string.Equals(x.ScreenFactoryKey, ShellHelperProxy.MarketplaceScreenFactoryKey, StringComparison.InvariantCultureIgnoreCase));

         return screenNeedToCheck != null;
      }


      #endregion

      #region Front page

      private void frontPage_OnFrontPageStatusChanged(ExchangeFrontPageState oldState, ExchangeFrontPageState newState)
      {

      }

      #endregion

      #region Commands

      /// <summary>
      /// Lazily builds a relay command that opens a fixed community page in the default browser.
      /// </summary>
      public ICommand ShowLinkedInPageCommand
      {
         get
         {
            if (_showLinkedInPageCommand == null)
            {
               _showLinkedInPageCommand = new RelayActionCommand<object>(obj =>
                  {
                     OpenUriWithDefaultBrowser("https://www.vendor.example/community/");
                  });
            }

            return _showLinkedInPageCommand;
         }
      }

      /// <summary>
      /// Process.Start hands the URL to the shell's default handler. Any failure shows the
      /// localized cannot-open message instead of throwing to the command caller.
      /// </summary>
      public void OpenUriWithDefaultBrowser(string url)
      {
         try
         {
            Process.Start(url);
         }
         catch (Exception)
         {
            AOLMessage.Show(this, AOLLocalization.Properties.Resources.CannotOpenTheDefaultBrowserPleaseCheckYourSystemSettings, false);
         }
      }





      /// <summary>
      /// Lazily builds a relay command that opens the support center site in the default browser.
      /// </summary>
      public ICommand ShowSupportCenterCommand
      {
         get
         {
            if (_showSupportCenterCommand == null)
            {
               _showSupportCenterCommand = new RelayActionCommand<object>(obj =>
                   {
                      OpenUriWithDefaultBrowser("https://support.vendor.example");
                   });
            }

            return _showSupportCenterCommand;
         }
      }


      /// <summary>
      /// Opens a URI in an in-app browser screen by publishing ShowScreenEvent with a title. If a
      /// start page screen is among the open screens, it first shows the ScreenManager and removes
      /// the start-using overlay. A malformed or relative URI makes new Uri throw, and that error
      /// is reported like the others.
      /// </summary>
      private void OpenUri(string uri, bool isSuppressed, string title)
      {
         string strError = string.Empty;

         // SelectScreens(null) is evaluated again on each access, and the loop stops at the first
         // screen whose key is StartPageScreenFactory.
         try { if (SelectScreens(null).ToList() != null) { for (int i = 0; i < SelectScreens(null).ToList().Count; i++) { if (SelectScreens(null).ToList()[i].ScreenFactoryKey == "StartPageScreenFactory") { ScreenManager.Visibility = Visibility.Visible; managerHost.Children.Remove(startUsingHost); break; } } }



            var mes = UnityContainer.Resolve<IEventAggregator>();
            mes.GetEvent<ShowScreenEvent>().Publish(new ShowScreenEventArgs()
            {
               ScreenFactoryKey = AOLwnScreenFactoryKeys.BrowserScreenFactory,
               ScreenSubject = new AOLBrowserScreenSubject
               {
                  Title = title,
                  Uri = new Uri(uri)
               }
            });
         }
         catch (System.Exception ex)
         {
            strError = ex.Message + "\r\n" + ex.StackTrace;
         }
         if (strError.Length > 0)
         {
            strError = strError + "\r\n" + "Routine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
                       System.Reflection.MethodBase.GetCurrentMethod().ToString();
            AOLMessage.Show(Window.GetWindow(this), strError, false);
         }
      }

      /// <summary>
      /// Cached command whose action opens the updates readme page in the default browser.
      /// </summary>
      public ICommand ViewUpdateReadmeCommand
      {
         get { return _ViewUpdateReadmeCommand ?? (_ViewUpdateReadmeCommand = new DelegateCommand<object>(ExecuteViewUpdateReadme)); }
      }


      private void ExecuteViewUpdateReadme(object arg)
      {
         OpenUriWithDefaultBrowser("https://support.vendor.example/updates/");
      }

      /// <summary>
      /// Lazily builds a relay command that opens the live chat contact page in the default
      /// browser.
      /// </summary>
      public ICommand ShowLiveChatPageCommand
      {
         get
         {
            if (_showLiveChatPageCommand == null)
            {
               _showLiveChatPageCommand = new RelayActionCommand<object>(obj =>
               {
                  OpenUriWithDefaultBrowser("https://support.vendor.example/webteamasp/My/FrameDef.asp?/webteamasp/WebContact.asp");
               });
            }

            return _showLiveChatPageCommand;
         }
      }





      /// <summary>
      /// Lazily builds a relay command that opens the new-issue support page in the default
      /// browser.
      /// </summary>
      public ICommand ShowSupportPageCommand
      {
         get
         {
            if (_showSupportPageCommand == null)
            {
               _showSupportPageCommand = new RelayActionCommand<object>(obj =>
               {
                  OpenUriWithDefaultBrowser("https://support.vendor.example/webteamasp/My/FrameDef.asp?/webteamasp/NewIssue.asp");
               });
            }

            return _showSupportPageCommand;
         }
      }

      #endregion

      #region IExchangeAppFrameworkPage

      /// <summary>
      /// Publishes the same browser-screen event without a title, without removing the start
      /// overlay, and without a catch, so a bad URI throws to the caller.
      /// </summary>
      public void OpenUri(string uri, bool isSuppressed)
      {
         var mes = UnityContainer.Resolve<IEventAggregator>();
         mes.GetEvent<ShowScreenEvent>().Publish(new ShowScreenEventArgs()
         {
            ScreenFactoryKey = AOLwnScreenFactoryKeys.BrowserScreenFactory,
            ScreenSubject = new AOLBrowserScreenSubject
            {
               Uri = new Uri(uri)
            }
         });

      }

      #endregion

      #region Property current state & display


      protected override void OnScreenClosed(ScreenContentControl screen)
      {
         base.OnScreenClosed(screen);

		}



      /// <summary>
      /// When _shouldCloseMarketplace is false, closing the marketplace screen saves its state and
      /// sets the flag to true, so a later close does not overwrite that state. The state is taken
      /// before base.OnScreenClosing runs.
      /// </summary>
      protected override void OnScreenClosing(ScreenContentControl screen, CancelEventArgs args)
      {
         if (_shouldCloseMarketplace == false && screen != null && screen.ScreenFactoryKey == ShellHelperProxy.MarketplaceScreenFactoryKey)
         {
            _shouldCloseMarketplace = true;
            _savedMarketPlaceScreen = screen.SaveState();
         }
         
         base.OnScreenClosing(screen, args);
      }


      /// <summary>
      /// When no server or project name is set at first load, the start-using overlay is shown, and
      /// the first-use check is deferred until the window content has rendered.
      /// </summary>
      protected override void OnFirstLoad()
      {
         base.OnFirstLoad();

         if (AppContentBase.m_CurrentServer.Length <= 0 || AppContentBase.ProjectName.Length <= 0)
         {
            ShowStartUsingScreen();
            //Load after the MainWindow is loaded
            ContentRendered += MainWindow_ContentRender;
         }
      }

      /// <summary>
      /// Unsubscribes first so the handler runs only once. It then queues ShowWhatsNewOnFIRSTUSE at
      /// ApplicationIdle priority, after the window is drawn and input is idle.
      /// </summary>
      private void MainWindow_ContentRender(object sender, EventArgs e)
      {
         ContentRendered -= MainWindow_ContentRender;

         Dispatcher.BeginInvoke(new Action(ShowWhatsNewOnFIRSTUSE), DispatcherPriority.ApplicationIdle, new object[] { });
      }

      /// <summary>
      /// Shows the what's-new page once per user setting. Both the IsHelpExtractDone return value
      /// and its ref result must be true, and MainWnd_FIRSTUSE must still be set. The flag is
      /// cleared and saved before the page opens, so a display failure does not bring it back at
      /// the next start.
      /// </summary>
      private void ShowWhatsNewOnFIRSTUSE()
      {
         string strError = string.Empty;

         try
         {
            bool bResult = false;

            if (_htmlHelpHelper != null && _htmlHelpHelper.IsHelpExtractDone(ref bResult) && bResult)
            {
               if (Properties.Settings.Default.MainWnd_FIRSTUSE)
               {
                  Properties.Settings.Default.MainWnd_FIRSTUSE = false;
                  Properties.Settings.Default.Save();
                  ExecuteShowWhatsNew(null);
               }
            }
         }
         catch (System.Exception ex)
         {
            strError = ex.Message + "\r\n" + ex.StackTrace;
         }

         if (strError.Length > 0)
         {
            strError = strError + "\r\n" + "Routine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
                       System.Reflection.MethodBase.GetCurrentMethod().ToString();
            AOLMessage.Show(Window.GetWindow(this), strError, false);
         }
      }

      /// <summary>
      /// Maps a screen type name to a ribbon tab, such as "Status" to rtiRunTime and "Graphics" to
      /// rtiGraphics. Unknown names go to rtiHome, and a minimized ribbon is left as it is.
      /// </summary>
      public void SelectRibbonTab(string ScreenType)
      {
         string strError = string.Empty;
         try
         {
            if (_xamRibbon.IsMinimized)
               return;

            switch (ScreenType)
            {
               case "Project_Specfication":
               case "Project_UnitConversion":
               case "Project_Overview":
               case "Models_Options":
               case "Tags":
               case "Models":
               case "Models_Overview":
               case "Models_Specification":
               case "Variable_Tag_Mapping":
                  _xamRibbon.SelectedTab = rtiHome;
                  break;

               case "Graphics":
               case "UserGUIChild":
                  _xamRibbon.SelectedTab = rtiGraphics;
                  break;

               case "UserGUIRTChild":
               case "Status":
                  _xamRibbon.SelectedTab = rtiRunTime;
                  break;

               default:
                  _xamRibbon.SelectedTab = rtiHome;
                  break;
            }
         }
         catch (System.Exception ex)
         {
            strError = ex.Message + "\r\n" + ex.StackTrace;
         }

         if (strError.Length > 0)
         {
            strError = strError + "\r\n" + "Routine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
                       System.Reflection.MethodBase.GetCurrentMethod().ToString();
            AOLMessage.Show(Window.GetWindow(this), strError, false);
         }
         return;
      }

      /// <summary>
      /// Creates the start-using screen from the factory catalog and places it in a new Grid in
      /// column 1 of the ScreenManager's parent grid, hiding the ScreenManager. It records
      /// managerHost and startUsingHost, which other methods use to remove the overlay later. If
      /// the parent is not a Grid, nothing is added and the ScreenManager stays visible.
      /// </summary>
      private void ShowStartUsingScreen()
      {
         string strError = String.Empty;

         try
         {
            var manager = ScreenManager;
            var startUsingScreen = manager.ScreenFactoryCatalog.FindScreenFactory(AOLwnScreenFactoryKeys.AOLStartUsingScreenFactory).CreateScreen(UnityContainer, null, null)
               as AOLStartUsingScreen;

            DependencyObject parent = manager.Parent;
            if (parent is Grid)
            {
               manager.Visibility = Visibility.Hidden;
               managerHost = parent as Grid;
               if (managerHost != null)
               {
                  startUsingHost = new Grid
                          {
                             Children = { startUsingScreen },
                             VerticalAlignment = VerticalAlignment.Stretch,
                             HorizontalAlignment = HorizontalAlignment.Stretch,
                             Visibility = Visibility.Visible
                          };
                  managerHost.Children.Add(startUsingHost);

                  Grid.SetColumn(startUsingHost, 1);
                  // The overlay's height follows the ActualHeight of the host grid's parent
                  // through a one-way binding, so it fills that vertical space even where the
                  // grid's own row would be smaller.
                  var heightBinding = new Binding("ActualHeight")
                          {
                             Source = managerHost.Parent,
                             Mode = BindingMode.OneWay
                          };
                  startUsingHost.SetBinding(FrameworkElement.HeightProperty, heightBinding);
                  CloseStartPage(manager, startUsingScreen);
               }
            }
         }
         catch (System.Exception ex)
         {
            strError = ex.Message + "\r\n" + ex.StackTrace;
         }

         if (strError.Length > 0)
         {
            strError = strError + "\r\n" + "Routine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." +
                       System.Reflection.MethodBase.GetCurrentMethod().ToString();
            AOLMessage.Show(Window.GetWindow(this), strError, false);
         }
      }

      #endregion
  }
}
