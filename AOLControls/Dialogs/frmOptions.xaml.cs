/*
 * Shows three check boxes for this PC's client GUI options and writes them back. Window_Loaded
 * refreshes the options held by theWinAppContent and reads each flag by its upper-case key from
 * dicClintGUIOption. btnOK_Click updates this machine's row through the IAOLDCom object of the
 * local server, then reloads the options so the in-memory copy matches the database.
 */
using System;
using System.Reflection;
using System.Windows;

using AOLUtils;
using BelneLia.AlbeDex.RemotingHelper;

namespace BelneLia.AlbeDex.AOLControls.Dialogs
{
    /// <summary>
    /// This PC's client GUI options in the settings database (CliGUIOptions: DisplayDCSValue,
    /// CfgDBUpdate, IncludeBadPointsInPlot), read with WinAppContent.GetGUIOptions and written back
    /// through ExecuteNonQueryForAOLSettingsDB of the server on this PC, the values as parameters.
    /// </summary>
    public partial class frmOptions : Window
    {
        public frmOptions()
        {
            InitializeComponent();
        }

        #region Handlers
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            string sErr = "";
            try
            {
                sErr = AOLGUIUtils.theWinAppContent.GetGUIOptions();
                if (sErr.Length > 0) goto CleanUp;
                // The keys are given in upper case, the form Option looks up.
                chkDisplayDCSValue.IsChecked = Option("DISPLAYDCSVALUE");
                chkCfgDBUpdate.IsChecked = Option("CFGDBUPDATE");
                chkIncludeBadPointsInPlot.IsChecked = Option("INCLUDEBADPOINTSINPLOT");
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
        CleanUp:
            ShowError(sErr, MethodBase.GetCurrentMethod());
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            string sErr = "";
            try
            {
                string sServerName;
                IAOLDCom xDCom;
                // The server on this PC is reached through the local host name.
                if ((sErr = NetUtils.GetLocalHostName(out sServerName, true)).Length > 0) goto CleanUp;
                if ((sErr = RemotingUtils.GetDComObjectOnServer(sServerName, out xDCom)).Length > 0) goto CleanUp;
                // The values fill @p0 to @p3 in array order and are passed as booleans; the PCName
                // condition limits the update to this machine's row.
                sErr = xDCom.ExecuteNonQueryForAOLSettingsDB("UPDATE CliGUIOptions SET DisplayDCSValue = @p0, CfgDBUpdate = @p1, IncludeBadPointsInPlot = @p2 WHERE PCName = @p3",
                    new object[] { chkDisplayDCSValue.IsChecked == true, chkCfgDBUpdate.IsChecked == true, chkIncludeBadPointsInPlot.IsChecked == true, AppContentBase.CurrentMachineName });
                if (sErr.Length > 0) goto CleanUp;

                // the in-memory options follow the database
                sErr = AOLGUIUtils.theWinAppContent.GetGUIOptions();
                if (sErr.Length > 0) goto CleanUp;
                // The window closes only after both the update and the reload succeeded; on
                // failure it stays open.
                DialogResult = true;
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
        CleanUp:
            ShowError(sErr, MethodBase.GetCurrentMethod());
        }
        #endregion

        private static bool Option(string sKeyU)
        {
            object x;
            // A missing key, null or DBNull counts as false; any other value goes through
            // Convert.ToBoolean, so a numeric 0 gives false.
            if (!AOLGUIUtils.theWinAppContent.dicClintGUIOption.TryGetValue(sKeyU, out x) || x == null || x is DBNull) return false;
            return Convert.ToBoolean(x);
        }

        private void ShowError(string sErr, MethodBase xMethod)
        {
            if (sErr.Length == 0) return;
            AOLMessage.Show(this, sErr + "\r\nRoutine=" + xMethod.ReflectedType.Name + "." + xMethod.ToString());
        }
    }
}
