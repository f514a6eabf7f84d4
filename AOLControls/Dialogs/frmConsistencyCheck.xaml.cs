using System;
using System.Reflection;
using System.Windows;

namespace BelneLia.AlbeDex.AOLControls.Dialogs
{
    /// <summary>
    /// The consistency check run before the data server is loaded: all checks of
    /// WinAppContent.ConfigDBConsistencyCheck; m_PassedCC is true when the user continues with no
    /// problem left (problems can be fixed here when the project can be edited).
    /// </summary>
    public partial class frmConsistencyCheck : Window
    {
        /// <summary>True when the check passed and the user chose to continue.</summary>
        public bool m_PassedCC = false;

        private bool m_bPassed = false;

        public frmConsistencyCheck()
        {
            InitializeComponent();
        }

        #region Handlers
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            ShowError(RunCheck(false), MethodBase.GetCurrentMethod());
        }

        private void btnFix_Click(object sender, RoutedEventArgs e)
        {
            string sErr = RunCheck(true);
            if (sErr.Length == 0) sErr = RunCheck(false);
            ShowError(sErr, MethodBase.GetCurrentMethod());
        }

        private void btnContinue_Click(object sender, RoutedEventArgs e)
        {
            m_PassedCC = m_bPassed;
            DialogResult = m_PassedCC;
        }
        #endregion

        /// <summary>Runs all checks (fixing when bDoFix) and shows the result.</summary>
        private string RunCheck(bool bDoFix)
        {
            string sErr = "";
            int nProblems;
            string sLog;
            try
            {
                Cursor = System.Windows.Input.Cursors.Wait;
                m_bPassed = false;
                sErr = ConfigCheckRunner.Run(AOLGUIUtils.theWinAppContent, bDoFix, out nProblems, out sLog);
                txtLog.Text = sLog;
                if (sErr.Length > 0) goto CleanUp;

                m_bPassed = nProblems == 0;
                txtStatus.Text = m_bPassed ? "The consistency check passed."
                    : nProblems + " problems found in the project configuration." +
                      (AOLGUIUtils.theWinAppContent.ProjectCanBeEdited ? " Fix them to continue." : " Check the project out for edit to fix them.");
                btnContinue.IsEnabled = m_bPassed;
                btnFix.IsEnabled = !m_bPassed && AOLGUIUtils.theWinAppContent.ProjectCanBeEdited;
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
        CleanUp:
            Cursor = null;
            if (sErr.Length > 0)
            {
                txtStatus.Text = "The consistency check failed.";
                sErr += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }
            return sErr;
        }

        private void ShowError(string sErr, MethodBase xMethod)
        {
            if (sErr.Length == 0) return;
            AOLMessage.Show(this, sErr + "\r\nRoutine=" + xMethod.ReflectedType.Name + "." + xMethod.ToString());
        }
    }
}
