/*
 * Shows one graphic of the running engine: the tag displays and labels read through the engine,
 * laid out by FormCanvas.Fill, with each tag's text block kept in m_dicTagText by tag id.
 * UpdateTagValueDisplay rewrites those text blocks from RTProjInfo and can be called again and
 * again without reading the layout. On Loaded the page renames the ScreenContentControl that holds
 * it, then reads the layout and the values.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using AOLUtils;
using AlbeDex.WindowsClientAppContent;
using BelneLia.AlbeDex.AOLControls.Interfaces;
using BelneLia.Visualisation.CommonShell;

namespace BelneLia.AlbeDex.AOLControls.Pages
{
    /// <summary>
    /// A run-time graphic: the tags and labels of the engine's graphic sFormName, each tag showing its
    /// run-time value (UpdateTagValueDisplay, driven by the main window's run-time timer).
    /// </summary>
    public class pagRTChild : UserControl, IAOLPage
    {
        #region Members
        /// <summary>The page id of the run-time graphics (AOLRefreshPagesArgs.SourceId).</summary>
        public const int PageID = 5;
        private const int HelpContextID = 5000;

        private readonly string m_sFormName;
        private readonly Canvas m_Canvas = new Canvas { Background = Brushes.White };
        /// <summary>
        /// Filled by FormCanvas.Fill; its keys are the tag ids looked up in the run-time tag group.
        /// </summary>
        private readonly Dictionary<int, TextBlock> m_dicTagText = new Dictionary<int, TextBlock>();
        #endregion

        public pagRTChild(string sFormName)
        {
            m_sFormName = sFormName ?? "";
            Content = new ScrollViewer { Content = m_Canvas, HorizontalScrollBarVisibility = ScrollBarVisibility.Auto };
            Loaded += (s, e) =>
            {
                // the main window finds the run-time graphics by their screen's name
                ScreenContentControl xScreen = FindScreen();
                // When no enclosing screen is found, the page still loads but keeps no screen
                // name.
                if (xScreen != null) xScreen.Name = AOLConstants.UserGUIRTChild;
                RefreshPage();
            };
        }

        /// <summary>The graphic shown.</summary>
        public string FormName { get { return m_sFormName; } }

        #region IAOLPage
        public int AOLPage { get { return PageID; } }

        public int GetHelpContextID() { return HelpContextID; }

        /// <summary>Reads the graphic's layout from the engine again and shows the values.</summary>
        public void RefreshPage()
        {
            string sErr = LoadLayout();
            // Values are written only after the layout loaded without error.
            if (sErr.Length == 0) sErr = UpdateTagValueDisplay();
            if (sErr.Length > 0) AOLMessage.Show(Window.GetWindow(this), sErr);
        }
        #endregion

        /// <summary>Shows the run-time value and quality of each tag of the graphic (as last read from the engine).</summary>
        public string UpdateTagValueDisplay()
        {
            string sErr = "";
            try
            {
                ProjInfo xRT = AOLGUIUtils.theWinAppContent.RTProjInfo;
                // Without a run-time project, nothing is written and no error is returned.
                if (xRT == null) goto Done;
                foreach (KeyValuePair<int, TextBlock> kv in m_dicTagText)
                {
                    Tag t;
                    // A tag missing from the run-time group keeps the text it had.
                    if (!xRT.theTagGroup.dicTag.TryGetValue(kv.Key.ToString(), out t)) continue;
                    // Text values come first; otherwise a set number is shown with six significant
                    // digits in the current culture, so 3.14159265 shows as 3.14159, and an unset
                    // value shows as "---".
                    string sValue = !string.IsNullOrEmpty(t.CharVal) ? t.CharVal : t.IsSet ? t.Value.ToString("G6", CultureInfo.CurrentCulture) : "---";
                    kv.Value.Text = t.TagName.GetStringValue() + " = " + sValue;
                    // Quality 0 is drawn black; any other quality is drawn red.
                    kv.Value.Foreground = t.Quality == 0 ? Brushes.Black : Brushes.Red;
                }
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
        Done:
            if (sErr.Length > 0)
                sErr += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            return sErr;
        }

        /// <summary>Reads the tags and labels of the graphic through the engine and lays them out.</summary>
        private string LoadLayout()
        {
            string sErr = "";
            try
            {
                WinAppContent x = AOLGUIUtils.theWinAppContent;
                ProjInfo xRT = x.RTProjInfo;
                if (x.m_TheEngine == null || xRT == null) goto Done;
                // Finds the form among the run-time forms by name, ignoring case; a missing form
                // gives an error naming it.
                FormB xForm = xRT.theFormGroup.dicForm.Values.FirstOrDefault(f => string.Equals(f.FormName.GetStringValue(), m_sFormName, StringComparison.OrdinalIgnoreCase));
                if (xForm == null)
                {
                    sErr = AOLLocalization.Properties.Resources.FailedToRetrieveFormIDForGivenFormName + " (" + m_sFormName + ")";
                    goto Done;
                }
                // The SQL, parameter, table-id and result arrays line up by position: slot 0 is
                // TagDisplay and slot 1 is LabelDisplay, both filtered by the same form id.
                string[] arrSQL = new string[] { "SELECT * FROM TagDisplay WHERE FID=@p0", "SELECT * FROM LabelDisplay WHERE FID=@p0" };
                object[] arrFID = new object[] { xForm.FID };
                short[] arrTableID = new short[] { (short)TABLENAMES.TAGDISPLAY, (short)TABLENAMES.LABELDISPLAY };
                DataTable[] arrTable = new DataTable[2];
                string sText;
                if ((sErr = x.m_TheEngine.GetRTGUIRS(arrSQL, new object[][] { arrFID, arrFID }, arrTableID, ref arrTable, out sText)).Length > 0) goto Done;
                // Only tag displays and labels are passed, so no image, button or grid items
                // appear on a run-time graphic.
                FormCanvas.Fill(m_Canvas, arrTable[0], arrTable[1], m_dicTagText, iTID => xRT.theTagGroup.GetTagNameFromTID(iTID.ToString()));
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
        Done:
            if (sErr.Length > 0)
                sErr += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            return sErr;
        }

        private ScreenContentControl FindScreen()
        {
            DependencyObject x = this;
            while (x != null && !(x is ScreenContentControl)) x = VisualTreeHelper.GetParent(x) ?? LogicalTreeHelper.GetParent(x);
            return x as ScreenContentControl;
        }
    }
}
