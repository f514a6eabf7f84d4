/*
 * Lets the user pick a text-table file and, depending on the selected tab, either imports
 * variables into a chosen model or imports tags into the project through TextTableTransfer. The
 * added and existing counts are reported in txtResult. Window_Loaded selects the starting tab from
 * InitialActiveTab and fills the model combo box. btnImport_Click reads the file path, the tab and
 * the model as they are at the moment of the click. Each handler collects an error string, jumps
 * to its CleanUp label at the first failure and passes the text to ShowError, which shows nothing
 * for an empty string.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

using Microsoft.Practices.Composite.Events;
using Unity;
using AOLUtils;

namespace BelneLia.AlbeDex.AOLControls.Dialogs
{
    /// <summary>
    /// Imports tags (any fields, or their CIM-IO connection) or the variables of a model from a text
    /// table (TextTableTransfer). m_ImportedProject tells the caller that tags were added or changed.
    /// </summary>
    public partial class frmImport : Window
    {
        #region Fields
        /// <summary>The tab shown first.</summary>
        public AOLImportTabEnum InitialActiveTab { get; set; }
        /// <summary>True once a tag import changed the project's tags.</summary>
        public bool m_ImportedProject = false;

        private readonly IEventAggregator m_EventAggregator;
        private readonly IUnityContainer m_Container;
        #endregion

        public frmImport(IEventAggregator eventAggregator, IUnityContainer container)
        {
            m_EventAggregator = eventAggregator;
            m_Container = container;
            InitializeComponent();
        }

        #region Handlers
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            string sErr = "";
            try
            {
                // The cast relies on each AOLImportTabEnum value being the index of its tab, the
                // same mapping btnImport_Click uses when it compares SelectedIndex.
                tabImport.SelectedIndex = (int)InitialActiveTab;
                // FillModelNames reports failure as returned text rather than an exception; an
                // empty result means the combo box was filled.
                sErr = AOLGUIUtils.FillModelNames(cboModel);
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
            ShowError(sErr, MethodBase.GetCurrentMethod());
        }

        private void tabImport_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged is a routed event that also bubbles up from child selectors such as
            // cboModel, so the result is cleared only when the tab control itself changes tab.
            if (e.OriginalSource == tabImport) txtResult.Text = "";
        }

        private void btnBrowse_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Filter = "Text tables (*.txt;*.csv)|*.txt;*.csv|All files (*.*)|*.*";
            if (dlg.ShowDialog(this) == true) txtFile.Text = dlg.FileName;
        }

        private void btnImport_Click(object sender, RoutedEventArgs e)
        {
            string sErr = "";
            int nAdded, nOther;
            try
            {
                string sFile = txtFile.Text.Trim();
                // The file is checked before the wait cursor is set, so this early exit leaves the
                // normal cursor.
                if (!System.IO.File.Exists(sFile))
                {
                    sErr = "File " + sFile + " does not exist.";
                    goto CleanUp;
                }
                // Every path, including the catch, reaches CleanUp, where the cursor is reset to
                // null.
                Cursor = System.Windows.Input.Cursors.Wait;
                if (tabImport.SelectedIndex == (int)AOLImportTabEnum.AOLImportTabVariable)
                {
                    int iMID;
                    if (cboModel.SelectedItem == null)
                    {
                        sErr = AOLLocalization.Properties.Resources.PleaseSelectAModel;
                        goto CleanUp;
                    }
                    // The model ID is looked up by the name shown in the combo box.
                    sErr = AOLGUIUtils.theWinAppContent.GetMIDbyModelName(cboModel.SelectedItem.ToString(), out iMID);
                    if (sErr.Length > 0) goto CleanUp;
                    sErr = TextTableTransfer.ImportVariables(AOLGUIUtils.theWinAppContent, iMID, sFile, out nAdded, out nOther);
                    if (sErr.Length > 0) goto CleanUp;
                    txtResult.Text = "Variables added to model " + cboModel.SelectedItem + ": " + nAdded + "; already in the model: " + nOther + ".";
                }
                else
                {
                    // On the connectivity tab, only the ConnectivityFields columns may be
                    // imported; the other tag tab passes null, so no list of allowed fields is
                    // given.
                    string[] arrAllowed = tabImport.SelectedIndex == (int)AOLImportTabEnum.AOLImportTabConnectivity ? TextTableTransfer.ConnectivityFields : null;
                    sErr = TextTableTransfer.ImportTags(AOLGUIUtils.theWinAppContent, sFile, arrAllowed, out nAdded, out nOther);
                    // This is set before the error check, so an import that changed some tags and
                    // then failed is still reported to the caller; for example, nAdded=3 with an
                    // error still sets it.
                    if (nAdded + nOther > 0) m_ImportedProject = true;
                    if (sErr.Length > 0) goto CleanUp;
                    txtResult.Text = "Tags added: " + nAdded + "; tags updated: " + nOther + ".";
                }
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
            // Appends the calling routine's type and signature, so the message shows where the
            // error was caught.
            if (sErr.Length == 0) return;
            AOLMessage.Show(this, sErr + "\r\nRoutine=" + xMethod.ReflectedType.Name + "." + xMethod.ToString());
        }
    }
}
