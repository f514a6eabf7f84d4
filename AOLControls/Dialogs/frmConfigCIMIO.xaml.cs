/*
 * Manages the project's CIM-IO devices. On load the window fills a list and a combo box with
 * device names. It can rename the selected device, or apply device, source, unit and format
 * settings to the tags matching a name filter. Both editing actions first require that the project
 * can be edited, and each refreshes the device lists after it succeeds so new or renamed names
 * appear. Errors travel as strings, and ShowError displays any non-empty one with the routine
 * name.
 */
using System;
using System.Reflection;
using System.Windows;

namespace BelneLia.AlbeDex.AOLControls.Dialogs
{
    /// <summary>
    /// Lists the project's CIM-IO devices (WinAppContent.GetCIMIODeviceNameList), renames one
    /// (RenameCIMIODevice) and writes device, source, unit and format to the tags a filter selects
    /// (SetCIMIOPropsForTags).
    /// </summary>
    public partial class frmConfigCIMIO : Window
    {
        /// <summary>Tag type filter of SetCIMIOPropsForTags: every tag type.</summary>
        private const short AllTagTypes = -9999;

        public frmConfigCIMIO()
        {
            InitializeComponent();
        }

        #region Handlers
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ShowError(ListDevices(), MethodBase.GetCurrentMethod());
        }

        private void btnRename_Click(object sender, RoutedEventArgs e)
        {
            string sErr = "";
            try
            {
                if (!AOLGUIUtils.theWinAppContent.ProjectCanBeEdited)
                {
                    AOLGUIUtils.CannotEdit();
                    goto CleanUp;
                }
                string sNew = txtNewName.Text.Trim();
                // Nothing is sent to the content object unless a device is selected and the
                // trimmed new name is non-empty, so a name of only spaces counts as empty.
                if (lstDevices.SelectedItem == null || sNew.Length == 0)
                {
                    sErr = "Please select a device and enter its new name.";
                    goto CleanUp;
                }
                sErr = AOLGUIUtils.theWinAppContent.RenameCIMIODevice(lstDevices.SelectedItem.ToString(), sNew);
                if (sErr.Length > 0) goto CleanUp;
                // The name box is cleared only after a successful rename, so a failed one leaves
                // the entry in place for correction.
                txtNewName.Clear();
                sErr = ListDevices();
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
        CleanUp:
            ShowError(sErr, MethodBase.GetCurrentMethod());
        }

        private void btnApply_Click(object sender, RoutedEventArgs e)
        {
            string sErr = "";
            try
            {
                if (!AOLGUIUtils.theWinAppContent.ProjectCanBeEdited)
                {
                    AOLGUIUtils.CannotEdit();
                    goto CleanUp;
                }
                string sFilter = txtTagFilter.Text.Trim();
                // An empty filter is replaced by the wildcard "*" rather than passed on empty.
                if (sFilter.Length == 0) sFilter = "*";
                Cursor = System.Windows.Input.Cursors.Wait;
                // The combo's Text is used, not its selection, so a device name typed in that is
                // not yet in the list is passed as it is. The check box counts as false when it is
                // unchecked or indeterminate.
                sErr = AOLGUIUtils.theWinAppContent.SetCIMIOPropsForTags(AOLGUIUtils.theWinAppContent.Pw, sFilter, AllTagTypes,
                    cboDevice.Text.Trim(), txtSource.Text.Trim(), txtUnit.Text.Trim(), txtFormat.Text.Trim(), chkDCSOutputToIMS.IsChecked == true);
                if (sErr.Length > 0) goto CleanUp;
                sErr = ListDevices();
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
        CleanUp:
            Cursor = null;
            ShowError(sErr, MethodBase.GetCurrentMethod());
        }
        #endregion

        /// <summary>Fills the device list and the device choices.</summary>
        private string ListDevices()
        {
            string sErr = "";
            string[] arrDevice;
            try
            {
                // Both lists are cleared first, so after any early return or error they stay empty
                // rather than showing stale names.
                lstDevices.Items.Clear();
                cboDevice.Items.Clear();
                if (AOLGUIUtils.theWinAppContent.TheConfigObj == null)
                {
                    sErr = AOLUtils.AOLConstants.Message_MustConnectToAProjectFirst;
                    goto CleanUp;
                }
                sErr = AOLGUIUtils.theWinAppContent.GetCIMIODeviceNameList(out arrDevice);
                if (sErr.Length > 0) goto CleanUp;
                // A null array with no error message is treated as no devices, not as a failure;
                // null or empty names are skipped.
                if (arrDevice == null) goto CleanUp;
                foreach (string s in arrDevice)
                {
                    if (string.IsNullOrEmpty(s)) continue;
                    lstDevices.Items.Add(s);
                    cboDevice.Items.Add(s);
                }
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
        CleanUp:
            if (sErr.Length > 0)
                sErr += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            return sErr;
        }

        private void ShowError(string sErr, MethodBase xMethod)
        {
            if (sErr.Length == 0) return;
            AOLMessage.Show(this, sErr + "\r\nRoutine=" + xMethod.ReflectedType.Name + "." + xMethod.ToString());
        }
    }
}
