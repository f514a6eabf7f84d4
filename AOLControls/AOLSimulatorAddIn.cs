using System;
using System.Reflection;
using AOLUtils;
using BelneLia.Visualisation.CommonShell;
using Microsoft.Win32;

namespace BelneLia.AlbeDex.AOLControls
{
    /// <summary>Imports into the project from outside programs: the tags of a historian.</summary>
    public static class AOLSimulatorAddIn
    {
        /// <summary>
        /// Imports the tags of a historian tag export (a comma-separated table with the columns of
        /// AOLGUIUtils.ImportAODFile) chosen by the user: new tags are added, existing ones updated,
        /// and the tag pages refreshed. Unless bSilent the user is told when it is done.
        /// </summary>
        public static string ShowImportFromHistorian(bool bSilent)
        {
            string sErr = "";
            try
            {
                if (AOLGUIUtils.theWinAppContent.TheConfigObj == null)
                {
                    sErr = AOLConstants.Message_MustConnectToAProjectFirst;
                    goto Done;
                }
                if (!AOLGUIUtils.theWinAppContent.ProjectCanBeEdited)
                {
                    AOLGUIUtils.CannotEdit();
                    goto Done;
                }
                CommonShellWindow xWindow = AOLGUIUtils.GetMainShellWindow();
                OpenFileDialog dlg = new OpenFileDialog { Filter = "Historian tag files (*.csv)|*.csv|All files (*.*)|*.*", CheckFileExists = true, Title = AOLConstants.MSG_TITLE };
                if (dlg.ShowDialog(xWindow) != true) goto Done;
                bool bChanged;
                sErr = AOLGUIUtils.ImportTagTable(dlg.FileName, ',', out bChanged, xWindow != null ? xWindow.EventAggregator : null);
                if (bChanged)
                {
                    string sCache = AOLGUIUtils.theWinAppContent.CompleteTagUpdate();
                    if (sCache.Length == 0) sCache = AOLGUIUtils.RefreshPages(new AOLRefreshPagesArgs());
                    if (sErr.Length == 0) sErr = sCache;
                }
                if (sErr.Length > 0) goto Done;
                if (!bSilent) AOLMessage.Show(xWindow, "The tags of " + dlg.FileName + " have been imported.");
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
    }
}
