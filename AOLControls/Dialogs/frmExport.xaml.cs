/*
 * Exports project data to a text table file from a tabbed dialog. The selected tab decides which
 * SQL query TextTableTransfer builds: connectivity, one model's variables, or foundation
 * engineering. ExportToTextFile runs that query against the project, writes the file and reports
 * the row count. The tab order must match AOLExportTabEnum, since tab indexes are cast to it both
 * for the query choice and for the default file name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

using AOLUtils;

namespace BelneLia.AlbeDex.AOLControls.Dialogs
{
    /// <summary>
    /// Exports the tags' connectivity, the variables of a model, or the variables of all models with
    /// their source tags to a text table (TextTableTransfer).
    /// </summary>
    public partial class frmExport : Window
    {
        /// <summary>The tab shown first.</summary>
        public AOLExportTabEnum InitialActiveTab { get; set; }

        public frmExport()
        {
            InitializeComponent();
        }

        #region Handlers
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            string sErr = "";
            try
            {
                // InitialActiveTab is cast to an index, so its enum values must line up with the
                // tab positions.
                tabExport.SelectedIndex = (int)InitialActiveTab;
                sErr = AOLGUIUtils.FillModelNames(cboModel);
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
            ShowError(sErr, MethodBase.GetCurrentMethod());
        }

        private void tabExport_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged bubbles up from child selectors such as the model combo box, so
            // only a change raised by the tab control itself clears the result text.
            if (e.OriginalSource == tabExport) txtResult.Text = "";
        }

        private void btnBrowse_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
            dlg.Filter = "Text tables (*.txt)|*.txt|All files (*.*)|*.*";
            // The suggested name joins the project name with the enum name of the current tab.
            dlg.FileName = AppContentBase.ProjectName + "_" + ((AOLExportTabEnum)tabExport.SelectedIndex).ToString() + ".txt";
            if (dlg.ShowDialog(this) == true) txtFile.Text = dlg.FileName;
        }

        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            string sErr = "";
            string sSQL;
            int nRows;
            try
            {
                string sFile = txtFile.Text.Trim();
                // A relative path is resolved against the current directory before its folder is
                // checked; the file itself need not exist yet.
                if (sFile.Length == 0 || !Directory.Exists(Path.GetDirectoryName(Path.GetFullPath(sFile))))
                {
                    sErr = "Please choose the file to export to.";
                    goto CleanUp;
                }
                switch ((AOLExportTabEnum)tabExport.SelectedIndex)
                {
                    case AOLExportTabEnum.AOLExportTabVariable:
                        int iMID;
                        if (cboModel.SelectedItem == null)
                        {
                            sErr = AOLLocalization.Properties.Resources.PleaseSelectAModel;
                            goto CleanUp;
                        }
                        sErr = AOLGUIUtils.theWinAppContent.GetMIDbyModelName(cboModel.SelectedItem.ToString(), out iMID);
                        if (sErr.Length > 0) goto CleanUp;
                        // Only the variable export needs a model; the ID found from the name
                        // chosen in the combo box goes into the query.
                        sSQL = TextTableTransfer.SQLVariables(iMID);
                        break;
                    case AOLExportTabEnum.FoundationEngineering:
                        sSQL = TextTableTransfer.SQLFoundationEngineering();
                        break;
                    // Any other tab index falls back to the connectivity query.
                    default:
                        sSQL = TextTableTransfer.SQLConnectivity();
                        break;
                }
                // The wait cursor is set only after all input checks pass, and CleanUp resets it
                // on every path.
                Cursor = System.Windows.Input.Cursors.Wait;
                sErr = TextTableTransfer.ExportToTextFile(AOLGUIUtils.theWinAppContent, sSQL, sFile, out nRows);
                if (sErr.Length > 0) goto CleanUp;
                txtResult.Text = nRows + " rows exported to " + sFile + ".";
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

        private void ShowError(string sErr, MethodBase xMethod)
        {
            if (sErr.Length == 0) return;
            AOLMessage.Show(this, sErr + "\r\nRoutine=" + xMethod.ReflectedType.Name + "." + xMethod.ToString());
        }
    }
}
