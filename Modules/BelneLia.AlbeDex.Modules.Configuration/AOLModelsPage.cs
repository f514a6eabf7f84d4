/*
 * Shows the project's models in a grid built from a DataTable that Fill makes again each time the
 * page loads or RefreshPage is called. Fill asks theWinAppContent for a semicolon-separated list
 * of MIDs, from the schedule call on the Schedule screen and from the model selector otherwise. It
 * then looks each MID up in the cached model group and formats each field through FieldText. Any
 * error is shown in a message box, and the grid keeps what it showed before.
 */
using System;
using System.Data;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using AOLUtils;
using BelneLia.AlbeDex.AOLControls;
using BelneLia.AlbeDex.AOLControls.Helpers;
using BelneLia.AlbeDex.AOLControls.Interfaces;
using BelneLia.AlbeDex.Infrastructure;

namespace BelneLia.AlbeDex.Modules.Configuration
{
    /// <summary>
    /// The project's models, read through WinAppContent: Models (their definitions), Schedule (their
    /// schedule settings) or Models_Overview (the definition of one model, a field a row); their cells
    /// are edited through WinAppContent (AOLGUIUtils.EditThroughCommitChange).
    /// </summary>
    public class AOLModelsPage : UserControl, IAOLPage
    {
        /// <summary>The page id of the model screens (AOLRefreshPagesArgs.SourceId).</summary>
        public const int PageID = 1;
        /// <summary>
        /// Returned by GetHelpContextID.
        /// </summary>
        private const int HelpContextID = 1000;

        /// <summary>
        /// Fields of the Models and ModelsOverview screens. Their order is the column order on
        /// Models and the row order on ModelsOverview.
        /// </summary>
        private static readonly string[] m_arrModelFields = { "ModelName", "ModelPath", "Description", "OnLinePath", "HistoryRoot", "APRunType" };
        /// <summary>
        /// Fields of the Schedule screen, in column order.
        /// </summary>
        private static readonly string[] m_arrScheduleFields = { "ModelName", "RunOrder", "WatchDog", "PreRunCondition", "DateOfLastSuccessfulRun", "TimeOfLastSuccessfulRun", "TagToResetAfterSuccRun", "ModelRunStatus" };

        /// <summary>
        /// Columns are generated from the DataTable, so they follow the field arrays, with MID
        /// added last.
        /// </summary>
        private readonly DataGrid m_Grid = new DataGrid { IsReadOnly = true, AutoGenerateColumns = true, Margin = new Thickness(4) };
        private readonly string m_ScreenType;
        private readonly string m_ModelName;

        public AOLModelsPage(string sScreenType, string sModelName)
        {
            m_ScreenType = sScreenType;
            // A null name becomes "". ModelsOverview then compares against an empty name instead
            // of failing on null.
            m_ModelName = sModelName ?? "";
            Content = m_Grid;
            // Passes the table "Models" and the column "MID". Fill adds an MID column to every
            // layout, so each row carries the MID of its model.
            AOLGUIUtils.EditThroughCommitChange(m_Grid, "Models", "MID");
            // Filling waits for Loaded and is done again on every Loaded event. A page that is
            // unloaded and shown again reads the models anew.
            Loaded += (s, e) => Fill();
        }

        #region IAOLPage
        public int AOLPage { get { return PageID; } }

        public int GetHelpContextID() { return HelpContextID; }

        /// <summary>Reads the models again (RefreshPages after a model is added, deleted or imported).</summary>
        public void RefreshPage()
        {
            Fill();
        }
        #endregion

        private void Fill()
        {
            string sErr = "";
            string sMIDs;
            DataTable dt = null;
            try
            {
                // Only Schedule uses the schedule fields. Models and ModelsOverview both use the
                // model fields.
                bool bSchedule = m_ScreenType == AOLScreenTypes.Schedule;
                string[] arrField = bSchedule ? m_arrScheduleFields : m_arrModelFields;
                // Each call returns an error string and fills sMIDs. An error skips building the
                // table, so the grid keeps its old rows.
                sErr = bSchedule ? AOLGUIUtils.theWinAppContent.GetModelScheduleDef(0, out sMIDs)
                                 : AOLGUIUtils.theWinAppContent.GetModelSelector(0, out sMIDs);
                if (sErr.Length > 0) goto Cleanup;

                dt = new DataTable();
                // ModelsOverview turns the table sideways: one row for each field, with the
                // columns Field, Value and MID.
                if (m_ScreenType == AOLScreenTypes.ModelsOverview)
                {
                    dt.Columns.Add("Field");
                    dt.Columns.Add("Value");
                }
                else
                {
                    foreach (string sField in arrField) dt.Columns.Add(sField);
                }
                // Added after the field columns in both layouts.
                dt.Columns.Add("MID");
                // Empty entries are dropped, so "3;;5;" gives the MIDs 3 and 5.
                foreach (string sMID in sMIDs.Split(new string[] { AOLConstants.StringSemicolon }, StringSplitOptions.RemoveEmptyEntries))
                {
                    Model theModel;
                    // An MID that the cached model group does not hold is skipped without an
                    // error.
                    if (!AOLGUIUtils.theWinAppContent.TheProjInfo.theModelGroup.dicModel.TryGetValue(sMID, out theModel)) continue;
                    if (m_ScreenType == AOLScreenTypes.ModelsOverview)
                    {
                        // Only models whose name equals m_ModelName, ignoring case, add rows. For
                        // a match, six rows are added (one for each model field), all carrying its
                        // MID.
                        if (!string.Equals(theModel.ModelName.GetStringValue(), m_ModelName, StringComparison.InvariantCultureIgnoreCase)) continue;
                        foreach (string sField in arrField) dt.Rows.Add(sField, FieldText(theModel, sField), sMID);
                    }
                    else
                    {
                        DataRow dr = dt.NewRow();
                        foreach (string sField in arrField) dr[sField] = FieldText(theModel, sField);
                        dr["MID"] = sMID;
                        dt.Rows.Add(dr);
                    }
                }
                // The grid gets a new view only after the whole table is built. An exception in
                // the loop leaves the previous rows in place.
                m_Grid.ItemsSource = dt.DefaultView;
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
        // Reached both by goto and after the catch. Only a non-empty error gets the routine suffix
        // and is shown, in a message box owned by the page's window.
        Cleanup:
            if (sErr.Length > 0)
            {
                sErr += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
                AOLMessage.Show(Window.GetWindow(this), sErr, false);
            }
        }

        /// <summary>The field's value as the grid shows it (AOLGUILogic.CellText); "" when the model has no such field cached.</summary>
        private static string FieldText(Model theModel, string sField)
        {
            object xVal;
            // A field the model cannot give shows as an empty cell instead of stopping the fill.
            if (theModel.GetProp(sField, out xVal).Length > 0) return "";
            // The raw value is formatted for the "Models" table and this field, so the grid shows
            // the same text as other cells of that field.
            return AOLGUILogic.CellText(AOLGUIUtils.theWinAppContent, "Models", sField, xVal);
        }
    }
}
