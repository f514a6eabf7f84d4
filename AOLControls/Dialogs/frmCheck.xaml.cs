/*
 * Runs the configuration consistency check from a single button. It reads whether to fix, refuses
 * a fixing run when the project cannot be edited, and runs ConfigCheckRunner under a wait cursor.
 * It then shows the log and a problem count, and reports any error with the routine's name
 * appended.
 */
using System;
using System.Reflection;
using System.Windows;

namespace BelneLia.AlbeDex.AOLControls.Dialogs
{
    /// <summary>
    /// Checks the project's configuration database for references to missing records and, when
    /// asked, fixes them (WinAppContent.ConfigDBConsistencyCheck through ConfigCheckRunner).
    /// </summary>
    public partial class frmCheck : Window
    {
        public frmCheck()
        {
            InitializeComponent();
        }

        private void btnCheck_Click(object sender, RoutedEventArgs e)
        {
            string sErr = "";
            int nProblems;
            string sLog;
            try
            {
                bool bFix = chkFix.IsChecked == true;
                // Only a fixing run needs edit rights; a check-only run goes ahead on a read-only
                // project.
                if (bFix && !AOLGUIUtils.theWinAppContent.ProjectCanBeEdited)
                {
                    AOLGUIUtils.CannotEdit();
                    goto CleanUp;
                }
                Cursor = System.Windows.Input.Cursors.Wait;
                sErr = ConfigCheckRunner.Run(AOLGUIUtils.theWinAppContent, bFix, out nProblems, out sLog);
                txtLog.Text = sLog;
                // The log is shown even when the run returns an error, but the status text is then
                // left unchanged.
                if (sErr.Length > 0) goto CleanUp;
                txtStatus.Text = nProblems == 0 ? "No problem found."
                    : nProblems + (bFix ? " problems found and fixed." : " problems found.");
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
        CleanUp:
            Cursor = null;
            if (sErr.Length > 0)
            {
                sErr += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
                AOLMessage.Show(this, sErr);
            }
        }
    }
}
