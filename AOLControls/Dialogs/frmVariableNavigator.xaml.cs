/*
 * A dialog that shows the variables of one model and adds the chosen ones to the project. The
 * caller sets the model properties before showing it, and Window_Loaded turns them into the title,
 * the label and the object box. List asks the configuration object for the model's variables as a
 * text table, parses it, and binds the resulting DataTable to the grid. Add copies the selected
 * rows into an empty clone of that table and passes it on. Add reports a prompt until List has
 * filled the grid, so the two must run in that order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using System.Windows;

using AOLUtils;

namespace BelneLia.AlbeDex.AOLControls.Dialogs
{
    /// <summary>
    /// Lists the variables a model offers (IAOLConfig.GetModelVariableList) and adds the selected ones
    /// to the project (WinAppContent.AddVariables). DialogResult is true once variables were added.
    /// </summary>
    public partial class frmVariableNavigator : Window
    {
        #region Fields
        /// <summary>
        /// ModelType and APRunType only feed the label text built in Window_Loaded.
        /// </summary>
        public ModelTypeEnum ModelType { get; set; }
        public APlusRunType APRunType { get; set; }
        /// <summary>The model's MID.</summary>
        public int MIDB { get; set; }
        public string ModelName { get; set; } = "";
        /// <summary>The model's objects (blocks), ';'-separated.</summary>
        public string ObjectList { get; set; } = "";

        /// <summary>
        /// This entry is always item 0 of the object box, and it stands for no particular object.
        /// </summary>
        private const string AllObjects = "(all)";
        /// <summary>
        /// Holds the last listed table, which Add clones its schema from; it is disposed and
        /// replaced on each successful List.
        /// </summary>
        private DataTable m_dtVariables;
        #endregion

        public frmVariableNavigator()
        {
            InitializeComponent();
        }

        #region Handlers
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Title = "Define Variables - " + ModelName;
            lblModel.Text = "Model: " + ModelName + "  (" + ModelType.ToString() + ", " + APRunType.ToString() + ")";
            cboObject.Items.Add(AllObjects);
            // A null ObjectList counts as empty, and each entry is trimmed; for example "A;;B"
            // gives the items "(all)", "A" and "B".
            foreach (string s in (ObjectList ?? "").Split(AOLConstants.CharArraySemicolon, StringSplitOptions.RemoveEmptyEntries))
                cboObject.Items.Add(s.Trim());
            // Starts on item 0, so a first List without a choice sends an empty object name.
            cboObject.SelectedIndex = 0;
        }

        private void btnList_Click(object sender, RoutedEventArgs e)
        {
            string sErr = "";
            string sBuffer;
            string[] arrHeader;
            List<string[]> lstRow;
            try
            {
                Cursor = System.Windows.Input.Cursors.Wait;
                // SelectedIndex <= 0 covers both the "(all)" entry (0) and no selection (-1), and
                // both send "".
                string sObject = cboObject.SelectedIndex <= 0 ? "" : cboObject.SelectedItem.ToString();
                // The filter is sent trimmed, with fixed spec and variable-type arguments, and the
                // variable list comes back as text in sBuffer.
                sErr = AOLGUIUtils.theWinAppContent.TheConfigObj.GetModelVariableList(AOLGUIUtils.theWinAppContent.Pw, MIDB, sObject,
                    txtFilter.Text.Trim(), AOLSpecEnum.AOLSunitVarAny, (int)AOLVeriableTypeEnum.AOLVTandXVar,
                    AOLGUIUtils.theWinAppContent.m_ClientFolder, out sBuffer);
                // A failed request or parse jumps past the binding, so the grid keeps the previous
                // list.
                if (sErr.Length > 0) goto CleanUp;

                sErr = TextTableTransfer.ParseTextTable(sBuffer, out arrHeader, out lstRow);
                if (sErr.Length > 0) goto CleanUp;
                // The old table is disposed only once the new buffer has parsed, just before the
                // grid is rebound to the new table's view.
                if (m_dtVariables != null) m_dtVariables.Dispose();
                m_dtVariables = TextTableTransfer.ToDataTable(arrHeader, lstRow);
                grdVariables.ItemsSource = m_dtVariables.DefaultView;
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
        // The cursor is reset on every path, and ShowError stays silent when sErr is empty.
        CleanUp:
            Cursor = null;
            ShowError(sErr, MethodBase.GetCurrentMethod());
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            string sErr = "";
            int nAdded, nRedundant;
            DataTable dtSelected = null;
            try
            {
                // Nothing listed yet, or no row selected, is reported through the normal error
                // message box.
                if (m_dtVariables == null || grdVariables.SelectedItems.Count == 0)
                {
                    sErr = "Please select the variables to add.";
                    goto CleanUp;
                }
                // Clone copies the columns but no rows, so dtSelected holds only what ImportRow
                // adds from the selection.
                dtSelected = m_dtVariables.Clone();
                foreach (object x in grdVariables.SelectedItems)
                {
                    DataRowView xRow = x as DataRowView;
                    // Selected items that are not DataRowView are skipped.
                    if (xRow != null) dtSelected.ImportRow(xRow.Row);
                }

                Cursor = System.Windows.Input.Cursors.Wait;
                sErr = TextTableTransfer.AddVariablesFromTable(AOLGUIUtils.theWinAppContent, MIDB, dtSelected, out nAdded, out nRedundant);
                if (sErr.Length > 0) goto CleanUp;
                Cursor = null;

                // The two counts come back from AddVariablesFromTable; nRedundant is shown as
                // variables already in the project.
                MessageBox.Show(this, "Variables added: " + nAdded + "; already in the project: " + nRedundant + ".", AOLConstants.MSG_TITLE);
                // Setting DialogResult closes the window and hands true back to ShowDialog.
                DialogResult = true;
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
        CleanUp:
            Cursor = null;
            // The temporary table is disposed on every path, including errors.
            if (dtSelected != null) dtSelected.Dispose();
            ShowError(sErr, MethodBase.GetCurrentMethod());
        }
        #endregion

        /// <summary>
        /// Shows sErr followed by "Routine=" with the class name and the method signature; an empty
        /// sErr shows nothing.
        /// </summary>
        private void ShowError(string sErr, MethodBase xMethod)
        {
            if (sErr.Length == 0) return;
            AOLMessage.Show(this, sErr + "\r\nRoutine=" + xMethod.ReflectedType.Name + "." + xMethod.ToString());
        }
    }
}
