using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using AOLUtils;
using AlbeDex.WindowsClientAppContent;
using BelneLia.AlbeDex.AOLControls.Interfaces;

namespace BelneLia.AlbeDex.AOLControls.Pages
{
    /// <summary>
    /// A graphic in design: the tags and labels of graphic sFormName from the project database; a click
    /// selects an item, Copy puts the selected item's name on the clipboard.
    /// </summary>
    public class pagChild : UserControl, IAOLPage
    {
        #region Members
        /// <summary>The page id of the graphics in design (AOLRefreshPagesArgs.SourceId).</summary>
        public const int PageID = 6;
        private const int HelpContextID = 6000;

        private readonly string m_sFormName;
        private readonly Canvas m_Canvas = new Canvas { Background = Brushes.White };
        private readonly Dictionary<int, TextBlock> m_dicTagText = new Dictionary<int, TextBlock>();
        private TextBlock m_Selected;
        #endregion

        public pagChild(string sFormName)
        {
            m_sFormName = sFormName ?? "";
            Content = new ScrollViewer { Content = m_Canvas, HorizontalScrollBarVisibility = ScrollBarVisibility.Auto };
            m_Canvas.MouseLeftButtonDown += OnCanvasClick;
            Loaded += (s, e) => RefreshPage();
        }

        /// <summary>The graphic shown.</summary>
        public string FormName { get { return m_sFormName; } }

        #region IAOLPage
        public int AOLPage { get { return PageID; } }

        public int GetHelpContextID() { return HelpContextID; }

        /// <summary>Reads the graphic's tags and labels from the project again.</summary>
        public void RefreshPage()
        {
            string sErr = LoadLayout();
            if (sErr.Length > 0) AOLMessage.Show(Window.GetWindow(this), sErr);
        }
        #endregion

        /// <summary>Puts the name of the selected tag (or the caption of the selected label) on the clipboard.</summary>
        public string Copy()
        {
            string sErr = "";
            try
            {
                if (m_Selected != null) Clipboard.SetText(m_Selected.Tag as string ?? m_Selected.Text);
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
                sErr += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }
            return sErr;
        }

        private void OnCanvasClick(object sender, MouseButtonEventArgs e)
        {
            if (m_Selected != null) m_Selected.Background = m_dicTagText.ContainsValue(m_Selected) ? Brushes.WhiteSmoke : null;
            m_Selected = e.OriginalSource as TextBlock;
            if (m_Selected != null) m_Selected.Background = SystemColors.HighlightBrush;
        }

        private string LoadLayout()
        {
            string sErr = "";
            DataTable dtTags = null, dtLabels = null;
            try
            {
                WinAppContent x = AOLGUIUtils.theWinAppContent;
                if (x.TheConfigObj == null) goto Done;
                int iFID;
                if ((sErr = x.GetFIDByName(m_sFormName, out iFID)).Length > 0) goto Done;
                if ((sErr = x.TheConfigObj.GetCliRS(x.Pw, "SELECT * FROM TagDisplay WHERE FID=" + iFID.ToString(), out dtTags)).Length > 0) goto Done;
                if ((sErr = x.TheConfigObj.GetCliRS(x.Pw, "SELECT * FROM LabelDisplay WHERE FID=" + iFID.ToString(), out dtLabels)).Length > 0) goto Done;
                m_Selected = null;
                FormCanvas.Fill(m_Canvas, dtTags, dtLabels, m_dicTagText, iTID => x.TheProjInfo.theTagGroup.GetTagNameFromTID(iTID.ToString()));
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
        Done:
            SQLDBUtils.ClearDataTable(ref dtTags);
            SQLDBUtils.ClearDataTable(ref dtLabels);
            if (sErr.Length > 0)
                sErr += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            return sErr;
        }
    }
}
