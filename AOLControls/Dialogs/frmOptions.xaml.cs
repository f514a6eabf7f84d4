using System;
using System.Reflection;
using System.Windows;

using AOLUtils;
using AlbeDex.WindowsClientAppContent;

namespace BelneLia.AlbeDex.AOLControls.Dialogs
{
    /// <summary>
    /// This PC's client GUI options in the settings database (CliGUIOptions: DisplayDCSValue,
    /// CfgDBUpdate, IncludeBadPointsInPlot), read with WinAppContent.GetGUIOptions and written back
    /// through ExecuteNonQueryForAOLSettingsDB.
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
                string sSQL = "UPDATE CliGUIOptions SET DisplayDCSValue = " + Bit(chkDisplayDCSValue.IsChecked) +
                    ", CfgDBUpdate = " + Bit(chkCfgDBUpdate.IsChecked) +
                    ", IncludeBadPointsInPlot = " + Bit(chkIncludeBadPointsInPlot.IsChecked) +
                    " WHERE PCName = '" + AppContentBase.CurrentMachineName.Replace("'", "''") + "'";
                sErr = WinAppContent.ExecuteNonQueryForAOLSettingsDB(sSQL);
                if (sErr.Length > 0) goto CleanUp;

                // the in-memory options follow the database
                sErr = AOLGUIUtils.theWinAppContent.GetGUIOptions();
                if (sErr.Length > 0) goto CleanUp;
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
            if (!AOLGUIUtils.theWinAppContent.dicClintGUIOption.TryGetValue(sKeyU, out x) || x == null || x is DBNull) return false;
            return Convert.ToBoolean(x);
        }

        private static string Bit(bool? bValue)
        {
            return bValue == true ? "1" : "0";
        }

        private void ShowError(string sErr, MethodBase xMethod)
        {
            if (sErr.Length == 0) return;
            AOLMessage.Show(this, sErr + "\r\nRoutine=" + xMethod.ReflectedType.Name + "." + xMethod.ToString());
        }
    }
}
