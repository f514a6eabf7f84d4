using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using AOLUtils;
using BelneLia.AlbeDex.AOLControls.Helpers;
using BelneLia.AlbeDex.UI.Infrastructure;
using BelneLia.AspenCxs;
using BelneLia.Visualisation.CommonShell;
using Microsoft.Practices.Composite.Events;
using Microsoft.Win32;

namespace BelneLia.AlbeDex.AOLControls
{
    /// <summary>Models: adding, deleting, opening a model in its simulator for variable copy and paste, the AI model import.</summary>
    public static partial class AOLGUIUtils
    {
        #region Members
        // m_OpenModelPathName, m_CxsCase, m_Cxs_PID and m_DoNotCloseHYSYSModelOnCboModelNameSelectionChange are declared in AOLGUIUtils.Start.cs.
        /// <summary>The file filter of the model files a project can hold.</summary>
        private const string ModelFileFilter = "Model files (*.bkp;*.apw;*.apwz;*.hsc;*.acmf;*.auf;*.dynf)|*.bkp;*.apw;*.apwz;*.hsc;*.acmf;*.auf;*.dynf|All files (*.*)|*.*";
        #endregion

        #region Model lists
        /// <summary>Lists the project's models in xCombo (of a dialog) and selects the first.</summary>
        public static string FillModelNames(System.Windows.Controls.ComboBox xCombo)
        {
            List<string> lstModelName;
            string sErr = theWinAppContent.GetModelNameList(out lstModelName);
            if (sErr.Length > 0) return sErr;
            if (lstModelName != null) xCombo.ItemsSource = lstModelName;
            if (xCombo.Items.Count > 0) xCombo.SelectedIndex = 0;
            return "";
        }
        #endregion

        #region Adding and deleting
        /// <summary>
        /// Asks for a model file and adds it to the project (its folder as the offline path, the
        /// project's OnLine\&lt;model folder&gt; and Hist folders); bCancelled when the user cancels,
        /// bOK when the model row was confirmed in the database.
        /// </summary>
        public static string AddModel(out string sNewModelName, out bool bOK, out bool bCancelled)
        {
            string sErr = "";
            sNewModelName = "";
            bOK = false;
            bCancelled = false;
            try
            {
                OpenFileDialog dlg = new OpenFileDialog { Filter = ModelFileFilter, CheckFileExists = true, Title = AOLConstants.MSG_TITLE };
                if (dlg.ShowDialog(GetMainShellWindow()) != true)
                {
                    bCancelled = true;
                    goto Done;
                }
                string sModelName, sModelPath, sModelFolder;
                if ((sErr = FileFolderUtils.DividePath(dlg.FileName, out sModelName, out sModelPath)).Length > 0) goto Done;
                bool bExist;
                if ((sErr = theWinAppContent.ModelNameExist(sModelName, out bExist)).Length > 0) goto Done;
                if (bExist)
                {
                    sErr = string.Format(AOLLocalization.Properties.Resources.ModelNameExistsInDatabaseAlready, sModelName);
                    goto Done;
                }
                if ((sErr = StringUtils.ModelNameToModelFolderName(sModelName, out sModelFolder)).Length > 0) goto Done;
                string sOnLinePath = Path.Combine(AppContentBase.ProjectTopDir, "OnLine", sModelFolder);
                string sHistoryRoot = Path.Combine(AppContentBase.ProjectTopDir, "Hist", sModelFolder);
                if ((sErr = theWinAppContent.AddModel(sModelName, sModelPath, sOnLinePath, sHistoryRoot, out bOK)).Length > 0) goto Done;
                if ((sErr = theWinAppContent.GetModelList()).Length > 0) goto Done;
                sNewModelName = sModelName;
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
        Done:
            if (sErr.Length > 0)
                sErr += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            return sErr;
        }

        /// <summary>
        /// Closes model sModelName in its simulator before it is deleted, when it is the open one:
        /// the user confirms (else bCancelled) and the main window is told.
        /// </summary>
        public static string CloseModelBeforeDeleting(Window xOwner, string sModelName, out bool bCancelled)
        {
            string sErr = "";
            bCancelled = false;
            try
            {
                if (!AOLGUILogic.IsOpenModel(m_OpenModelPathName, sModelName)) goto Done;
                MessageBoxResult eAnswer = MessageBox.Show(xOwner,
                    string.Format(AOLLocalization.Properties.Resources.ModelIsCurrentlyOpenedByAlbeDexForVariableCopyPasteAndWillBeClosedContinue, m_OpenModelPathName),
                    AOLConstants.MSG_TITLE, MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (eAnswer != MessageBoxResult.Yes)
                {
                    bCancelled = true;
                    goto Done;
                }
                if ((sErr = CloseHYSYSModel(xOwner)).Length > 0) goto Done;
                if (theWinAppContent.m_AOLMainWindow != null) sErr = theWinAppContent.m_AOLMainWindow.OnHYSYSModelClosed();
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
        Done:
            if (sErr.Length > 0)
                sErr += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            return sErr;
        }

        /// <summary>
        /// Deletes model iMID (sModelName) after the user confirms (else bCancelled); bDeleted when the
        /// deletion was confirmed in the database. The model cache is read again and the screens of the
        /// model are told (ObjectDeleteEvent "DeleteModel").
        /// </summary>
        public static string OnDeleteModel(CommonShellWindow xWindow, int iMID, string sModelName, out bool bCancelled, out bool bDeleted)
        {
            string sErr = "";
            bCancelled = false;
            bDeleted = false;
            try
            {
                MessageBoxResult eAnswer = MessageBox.Show(xWindow,
                    string.Format(AOLLocalization.Properties.Resources.DeleteModelArgs, sModelName) + "?",
                    AOLConstants.MSG_TITLE, MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (eAnswer != MessageBoxResult.Yes)
                {
                    bCancelled = true;
                    goto Done;
                }
                if ((sErr = theWinAppContent.DeleteModel(sModelName, iMID, out bDeleted)).Length > 0) goto Done;
                if (!bDeleted) goto Done;
                if ((sErr = theWinAppContent.GetModelList()).Length > 0) goto Done;
                xWindow.EventAggregator.GetEvent<ObjectDeleteEvent>().Publish(new ObjectDeleteEventArgs { ObjectType = "DeleteModel", Name = sModelName });
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
        Done:
            if (sErr.Length > 0)
                sErr += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            return sErr;
        }

        /// <summary>Reads the model list again and tells the views that the models changed.</summary>
        public static string RefreshModels(CommonShellWindow xWindow)
        {
            string sErr = "";
            try
            {
                if (theWinAppContent.TheConfigObj == null) goto Done;
                if ((sErr = theWinAppContent.GetModelList()).Length > 0) goto Done;
                ModelsChange(xWindow.EventAggregator);
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
        Done:
            if (sErr.Length > 0)
            {
                sErr += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
                AOLMessage.Show(xWindow, sErr);
            }
            return sErr;
        }

        /// <summary>Tells the views that the models changed (ObjectChangeEvent "ChangeModels").</summary>
        public static void ModelsChange(IEventAggregator xEventAggregator)
        {
            xEventAggregator.GetEvent<ObjectChangeEvent>().Publish(new ObjectChangeEventArgs { ObjectType = "ChangeModels" });
        }
        #endregion

        #region Open model
        /// <summary>
        /// Opens model sModelName (its file in the model's offline folder) in its simulator, shown, for
        /// variable copy and paste; an open model is closed first.
        /// </summary>
        public static string OpenAPlusHYSYSModelInGUI(Window xOwner, string sModelName)
        {
            string sErr = "";
            try
            {
                string sModelPath;
                short iSolType;
                int iMID;
                if ((sErr = theWinAppContent.GetModelPath(sModelName, out sModelPath, out iSolType, out iMID)).Length > 0) goto Done;
                string sFile = AOLGUILogic.GetModelFilePath(sModelPath, sModelName, AppContentBase.ProjectTopDir);
                if (!File.Exists(sFile))
                {
                    sErr = "The model file " + sFile + " does not exist.";
                    goto Done;
                }
                if (m_CxsCase != null && (sErr = CloseHYSYSModel(xOwner)).Length > 0) goto Done;
                CxsCase xCase = new CxsCase();
                if ((sErr = xCase.Open(sFile)).Length > 0) goto Done;
                xCase.Visible = true;
                m_CxsCase = xCase;
                m_OpenModelPathName = xCase.CasePath;
                // the case library runs the case inside this process
                m_Cxs_PID = Process.GetCurrentProcess().Id;
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
        Done:
            if (sErr.Length > 0)
                sErr += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            return sErr;
        }

        /// <summary>Closes the model open in its simulator, if any, without saving it.</summary>
        public static string CloseHYSYSModel(Window xOwner)
        {
            string sErr = "";
            try
            {
                CxsCase xCase = m_CxsCase;
                m_CxsCase = null;
                m_OpenModelPathName = "";
                m_Cxs_PID = 0;
                if (xCase != null) sErr = xCase.Close();
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
            if (sErr.Length > 0)
                sErr += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            return sErr;
        }
        #endregion

        #region AI model import
        /// <summary>
        /// The AI model import: the variables of the AI block configuration files lstPath (contents
        /// lstXML, same order) are added to model sModelName, then the pages are refreshed.
        /// </summary>
        public static string ProcessPathToAIBlockCfgXML(CommonShellWindow xWindow, string sModelName, ModelTypeEnum eModelType, List<string> lstPath, List<string> lstXML)
        {
            string sErr = "";
            try
            {
                if (lstPath == null || lstXML == null || lstPath.Count != lstXML.Count)
                {
                    sErr = "The AI block configuration files and their contents do not match.";
                    goto Done;
                }
                int iMID;
                if ((sErr = theWinAppContent.GetMIDbyModelName(sModelName, out iMID)).Length > 0) goto Done;
                List<string> lstVariable = new List<string>();
                for (int i = 0; i < lstPath.Count; i++)
                {
                    if ((sErr = AOLGUILogic.GetAIBlockVariables(Path.GetFileNameWithoutExtension(lstPath[i]), lstXML[i], lstVariable)).Length > 0)
                    {
                        sErr = lstPath[i] + ":\r\n" + sErr;
                        goto Done;
                    }
                }
                if (lstVariable.Count == 0)
                {
                    AOLMessage.Show(xWindow, AOLLocalization.Properties.Resources.NoModelVariableWasAdded);
                    goto Done;
                }
                string sSchemaIni, sContent, sContentOut;
                int nAdded, nRedundant;
                AOLGUILogic.BuildVariableListFile(lstVariable, "AIBlockVariables.txt", out sSchemaIni, out sContent);
                if ((sErr = theWinAppContent.AddVariables(iMID, 0, lstVariable.Count, sSchemaIni, sContent, out nAdded, out nRedundant, out sContentOut)).Length > 0) goto Done;
                if ((sErr = theWinAppContent.CompleteVariableUpdate()).Length > 0) goto Done;
                if ((sErr = RefreshPages(new AOLRefreshPagesArgs())).Length > 0) goto Done;
                string sMsg = nAdded == 0 ? AOLLocalization.Properties.Resources.NoModelVariableWasAdded
                    : nAdded == 1 ? AOLLocalization.Properties.Resources.AModelVariableHasBeenAdded
                    : string.Format(AOLLocalization.Properties.Resources.ModelVariablesHaveBeenAdded, nAdded);
                AOLMessage.Show(xWindow, sMsg);
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
        Done:
            if (sErr.Length > 0)
                sErr += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            return sErr;
        }
        #endregion
    }
}
