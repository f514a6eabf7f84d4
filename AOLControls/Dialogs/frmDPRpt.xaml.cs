/*
 * Generates one of six configuration database reports in a dialog. On load it fills the report
 * choice with pairs of report value and caption, then fills the model list. On Generate it
 * refreshes the report cache, runs the chosen report routine, parses the returned tab-separated
 * text into a DataTable for the grid, and keeps the raw text for saving. The report text and table
 * are the state that Generate and Save share, so Save writes exactly what was last generated.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows;

using AOLUtils;
using BelneLia.AlbeDex.AOLControls.Helpers;

namespace BelneLia.AlbeDex.AOLControls.Dialogs
{
    /// <summary>
    /// Generates the project database reports WinAppContent holds (UpdateCacheForDBReport, then
    /// ReportAvgSSDTags, ReportOutputTags, ReportUnlinkedTags, ReportUnlinkedVars, ReportXTLinks or
    /// ReportTagParamLinks), shows the rows and saves them as a tab-separated file.
    /// </summary>
    public partial class frmDPRpt : Window
    {
        /// <summary>
        /// Raw tab-separated text of the last report, set once a report routine succeeds; Save
        /// writes it unchanged.
        /// </summary>
        private string m_sFileContent = "";
        /// <summary>
        /// Table parsed from m_sFileContent and bound to the grid; the old table is disposed before
        /// the next generation replaces it.
        /// </summary>
        private DataTable m_dtReport;

        public frmDPRpt()
        {
            InitializeComponent();
        }

        #region Handlers
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            string sErr = "";
            try
            {
                List<KeyValuePair<DBReportValues, string>> lstReport = new List<KeyValuePair<DBReportValues, string>>();
                lstReport.Add(new KeyValuePair<DBReportValues, string>(DBReportValues.SSPVAvgPVs, "Steady-state and average output tags"));
                lstReport.Add(new KeyValuePair<DBReportValues, string>(DBReportValues.AllOutTags, "All output tags"));
                lstReport.Add(new KeyValuePair<DBReportValues, string>(DBReportValues.AllUnlinkedTags, "All unlinked tags"));
                lstReport.Add(new KeyValuePair<DBReportValues, string>(DBReportValues.AllUnlinkedPlantVariables, "Unlinked variables of a model"));
                lstReport.Add(new KeyValuePair<DBReportValues, string>(DBReportValues.EOVTLinks, "Variable-tag links"));
                lstReport.Add(new KeyValuePair<DBReportValues, string>(DBReportValues.AllTagEOScriptLinks, "Tag parameter links"));
                // Generate casts SelectedValue to DBReportValues, so the combo must expose each
                // pair's Key as its value.
                cboReport.ItemsSource = lstReport;
                cboReport.SelectedIndex = 0;

                // The report list is filled before this check, so it is usable even when no
                // project is connected, while the model list is not.
                if (AOLGUIUtils.theWinAppContent.TheConfigObj == null)
                {
                    sErr = AOLConstants.Message_MustConnectToAProjectFirst;
                    goto CleanUp;
                }
                sErr = AOLGUIUtils.FillModelNames(cboModel);
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
        CleanUp:
            ShowError(sErr, MethodBase.GetCurrentMethod());
        }

        private void btnGenerate_Click(object sender, RoutedEventArgs e)
        {
            string sErr = "";
            string sTIDs, sVIDs;
            string sFormCaption = "", sFrameCaption = "", sFileContent = "", sStatusText = "", sColWidth = "";
            short nFixedCol = 0;
            try
            {
                if (cboReport.SelectedValue == null) goto CleanUp;
                DBReportValues iReport = (DBReportValues)cboReport.SelectedValue;
                // A blank device filter becomes "*"; only the output-tag and tag-parameter reports
                // take it.
                string sDeviceFilter = txtDeviceFilter.Text.Trim().Length > 0 ? txtDeviceFilter.Text.Trim() : "*";
                Cursor = System.Windows.Input.Cursors.Wait;

                // The cache update runs for every report, with the report value passed as a short.
                // It yields the tag and variable ID strings that every report but the
                // unlinked-variables one takes as input.
                sErr = AOLGUIUtils.theWinAppContent.UpdateCacheForDBReport((short)iReport, out sTIDs, out sVIDs);
                if (sErr.Length > 0) goto CleanUp;
                switch (iReport)
                {
                    case DBReportValues.SSPVAvgPVs:
                        sErr = AOLGUIUtils.theWinAppContent.ReportAvgSSDTags(sTIDs, sVIDs, out sFormCaption, out sFrameCaption, out sFileContent, out sStatusText, out sColWidth, out nFixedCol);
                        break;
                    case DBReportValues.AllOutTags:
                        sErr = AOLGUIUtils.theWinAppContent.ReportOutputTags(sDeviceFilter, sTIDs, sVIDs, out sFormCaption, out sFrameCaption, out sFileContent, out sStatusText, out sColWidth, out nFixedCol);
                        break;
                    case DBReportValues.AllUnlinkedTags:
                        sErr = AOLGUIUtils.theWinAppContent.ReportUnlinkedTags(sTIDs, sVIDs, out sFormCaption, out sFrameCaption, out sFileContent, out sStatusText, out sColWidth, out nFixedCol);
                        break;
                    case DBReportValues.AllUnlinkedPlantVariables:
                        // The unlinked-variables report works on one model: the chosen model name
                        // is mapped to its ID, and a blank variable filter defaults to "*" like
                        // the device filter.
                        int iMID;
                        if (cboModel.SelectedItem == null)
                        {
                            sErr = AOLLocalization.Properties.Resources.PleaseSelectAModel;
                            goto CleanUp;
                        }
                        sErr = AOLGUIUtils.theWinAppContent.GetMIDbyModelName(cboModel.SelectedItem.ToString(), out iMID);
                        if (sErr.Length > 0) goto CleanUp;
                        sErr = AOLGUIUtils.theWinAppContent.ReportUnlinkedVars(iMID, txtVarFilter.Text.Trim().Length > 0 ? txtVarFilter.Text.Trim() : "*",
                            out sFormCaption, out sFrameCaption, out sFileContent, out sStatusText, out sColWidth, out nFixedCol);
                        break;
                    case DBReportValues.EOVTLinks:
                        sErr = AOLGUIUtils.theWinAppContent.ReportXTLinks(sTIDs, sVIDs, out sFormCaption, out sFrameCaption, out sFileContent, out sStatusText, out sColWidth, out nFixedCol);
                        break;
                    case DBReportValues.AllTagEOScriptLinks:
                        sErr = AOLGUIUtils.theWinAppContent.ReportTagParamLinks(sDeviceFilter, sTIDs, sVIDs, out sFormCaption, out sFrameCaption, out sFileContent, out sStatusText, out sColWidth, out nFixedCol);
                        break;
                }
                if (sErr.Length > 0) goto CleanUp;

                // A null report text is treated as empty, which leaves the Save button disabled.
                m_sFileContent = sFileContent ?? "";
                if (m_dtReport != null) m_dtReport.Dispose();
                // Parsing splits on the same tab the saved file carries, so grid and file hold the
                // same rows. A parse error stops before the grid, caption or status change.
                if ((sErr = AOLGUILogic.ParseDelimitedText(m_sFileContent, '\t', out m_dtReport)).Length > 0) goto CleanUp;
                grdReport.ItemsSource = m_dtReport.DefaultView;
                txtCaption.Text = sFormCaption;
                txtStatus.Text = sStatusText;
                btnSave.IsEnabled = m_sFileContent.Length > 0;
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
        CleanUp:
            Cursor = null;
            ShowError(sErr, MethodBase.GetCurrentMethod());
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            string sErr = "";
            try
            {
                Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
                dlg.Filter = "Text files (*.txt)|*.txt|All files (*.*)|*.*";
                // The caption becomes the default file name, with each character not allowed in
                // file names replaced by an underscore; "Report" is used when no caption is shown.
                dlg.FileName = (txtCaption.Text.Length > 0 ? txtCaption.Text : "Report") + ".txt";
                foreach (char c in Path.GetInvalidFileNameChars()) dlg.FileName = dlg.FileName.Replace(c, '_');
                if (dlg.ShowDialog(this) != true) goto CleanUp;
                // Encoding.Unicode writes the text as UTF-16 with a byte order mark.
                File.WriteAllText(dlg.FileName, m_sFileContent, Encoding.Unicode);
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
        CleanUp:
            ShowError(sErr, MethodBase.GetCurrentMethod());
        }
        #endregion

        /// <summary>
        /// A non-empty message is shown with the class and method that produced it; an empty one
        /// shows nothing.
        /// </summary>
        private void ShowError(string sErr, MethodBase xMethod)
        {
            if (sErr.Length == 0) return;
            AOLMessage.Show(this, sErr + "\r\nRoutine=" + xMethod.ReflectedType.Name + "." + xMethod.ToString());
        }
    }
}
