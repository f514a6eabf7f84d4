/*
 * Shows one graphic in design on a white canvas and edits its items in the project database.
 * LoadLayout turns the form name into the form id m_iFID, reads the five display tables for that
 * id and passes them to FormCanvas.Fill, together with m_dicTagText to be keyed by tag id. A
 * canvas click first moves the highlight to the clicked item and then asks which palette tool is
 * armed. ApplyPalette turns that tool into a list of delete or insert statements and runs them,
 * after which the palette is reset and the layout read again. Copy and Cut keep the item's row in
 * static fields, so Paste works on any instance of this page.
 */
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
using BelneLia.AlbeDex.AOLControls.Helpers;
using BelneLia.AlbeDex.AOLControls.Interfaces;
using BelneLia.AlbeDex.UI.Infrastructure;
using Microsoft.Practices.Composite.Events;

namespace BelneLia.AlbeDex.AOLControls.Pages
{
    /// <summary>
    /// A graphic in design, the drawing surface of the palette: the items of graphic sFormName from the project
    /// database. Over the canvas the cursor is the one the main window answers (QueryCursorEvent); a click selects
    /// an item and applies the armed palette tool (QueryPaletteEvent) at the click point, then disarms the palette
    /// (ResetCursorEvent) and redraws from the project.
    /// </summary>
    public class pagChild : UserControl, IAOLPage
    {
        #region Members
        /// <summary>The page id of the graphics in design (AOLRefreshPagesArgs.SourceId).</summary>
        public const int PageID = 6;
        /// <summary>
        /// Returned by GetHelpContextID so the main window can open the help topic of this page.
        /// </summary>
        private const int HelpContextID = 6000;

        private readonly string m_sFormName;
        /// <summary>
        /// The form id is 0 until LoadLayout has set it, and ApplyPalette does nothing while it is
        /// 0, so a tool used before the first load is ignored.
        /// </summary>
        private int m_iFID;
        private readonly Canvas m_Canvas = new Canvas { Background = Brushes.White };
        /// <summary>
        /// Maps each tag id shown to its text block, as filled by FormCanvas.Fill; ApplyPalette
        /// checks its keys to keep a tag from being placed twice on this graphic.
        /// </summary>
        private readonly Dictionary<int, TextBlock> m_dicTagText = new Dictionary<int, TextBlock>();
        /// <summary>
        /// The element highlighted by the last click; its Tag is always a FormItem because
        /// OnCanvasClick only selects such elements.
        /// </summary>
        private FrameworkElement m_Selected;
        /// <summary>
        /// The background the selected element had before it was highlighted; the next click puts
        /// it back.
        /// </summary>
        private Brush m_SelectedBack;

        /// <summary>The item last copied or cut (its table and row values), for Paste on any graphic.</summary>
        private static string s_sClipTable = "";
        /// <summary>
        /// Null until the first successful copy, and Paste does nothing while it is null; it is
        /// static, so it is shared by every open graphic.
        /// </summary>
        private static Dictionary<string, object> s_dicClip;
        #endregion

        public pagChild(string sFormName)
        {
            // A null name becomes "", so FormName and the form lookup in LoadLayout never get
            // null.
            m_sFormName = sFormName ?? "";
            Content = new ScrollViewer { Content = m_Canvas, HorizontalScrollBarVisibility = ScrollBarVisibility.Auto };
            m_Canvas.MouseLeftButtonDown += OnCanvasClick;
            m_Canvas.MouseMove += OnCanvasMove;
            // The layout is read when the page is loaded, and again each time Loaded is raised.
            Loaded += (s, e) => RefreshPage();
        }

        /// <summary>The graphic shown.</summary>
        public string FormName { get { return m_sFormName; } }

        #region IAOLPage
        public int AOLPage { get { return PageID; } }

        public int GetHelpContextID() { return HelpContextID; }

        /// <summary>Reads the graphic's items from the project again.</summary>
        public void RefreshPage()
        {
            string sErr = LoadLayout();
            if (sErr.Length > 0) AOLMessage.Show(Window.GetWindow(this), sErr);
        }
        #endregion

        /// <summary>Copies the selected item: its text to the clipboard, its row for Paste.</summary>
        public string Copy()
        {
            // Returns "" without touching the clipboard when nothing is selected.
            return m_Selected == null ? "" : CopyItem((FormItem)m_Selected.Tag);
        }

        private void OnCanvasMove(object sender, MouseEventArgs e)
        {
            IEventAggregator xEA = AOLGUIUtils.EventAggregator;
            // Without an event aggregator the cursor is left as it is.
            if (xEA == null) return;
            RetrieveCursorEventArgs xArgs = new RetrieveCursorEventArgs();
            xEA.GetEvent<QueryCursorEvent>().Publish(xArgs);
            // Falls back to the arrow when no subscriber sets a cursor in the arguments.
            m_Canvas.Cursor = xArgs.Cursor ?? Cursors.Arrow;
        }

        private void OnCanvasClick(object sender, MouseButtonEventArgs e)
        {
            // Puts back the old background of the previous selection before it is dropped. Lines
            // and images have no background property, so they can be selected but are never
            // highlighted.
            if (m_Selected != null && BackgroundProperty(m_Selected) != null) m_Selected.SetValue(BackgroundProperty(m_Selected), m_SelectedBack);
            m_Selected = null;
            // Walks up from the element that was hit until the canvas; the first FrameworkElement
            // whose Tag is a FormItem wins. A click on an untagged text block inside a tagged
            // Border selects the Border; a click on empty canvas leaves nothing selected.
            for (DependencyObject x = e.OriginalSource as DependencyObject; x != null && x != m_Canvas; x = VisualTreeHelper.GetParent(x))
            {
                FrameworkElement xElement = x as FrameworkElement;
                if (xElement != null && xElement.Tag is FormItem) { m_Selected = xElement; break; }
            }
            if (m_Selected != null && BackgroundProperty(m_Selected) != null)
            {
                // The background is saved before the highlight brush replaces it, so the next
                // click can restore it.
                m_SelectedBack = (Brush)m_Selected.GetValue(BackgroundProperty(m_Selected));
                m_Selected.SetValue(BackgroundProperty(m_Selected), SystemColors.HighlightBrush);
            }
            IEventAggregator xEA = AOLGUIUtils.EventAggregator;
            if (xEA == null) return;
            QueryPaletteEventArgs xArgs = new QueryPaletteEventArgs();
            xEA.GetEvent<QueryPaletteEvent>().Publish(xArgs);
            // With no tool armed the click only selects; the palette is not reset and the page is
            // not reloaded.
            if (string.IsNullOrEmpty(xArgs.Flag)) return;
            Point pt = e.GetPosition(m_Canvas);
            // The click point is truncated to whole pixels, so (120.7, 45.2) places the item at
            // Left 120, Top 45.
            string sErr = ApplyPalette(xArgs.Flag, (int)pt.X, (int)pt.Y, m_Selected == null ? null : (FormItem)m_Selected.Tag);
            // The palette is disarmed and the page reloaded even when ApplyPalette failed or did
            // nothing. The reload also clears the selection.
            xEA.GetEvent<ResetCursorEvent>().Publish(new ResetCursorEventArgs());
            m_Canvas.Cursor = Cursors.Arrow;
            RefreshPage();
            // The error is shown after the reload, over the refreshed graphic.
            if (sErr.Length > 0) AOLMessage.Show(Window.GetWindow(this), sErr);
        }

        /// <summary>The background of a canvas element (a text's or a box's), null for lines and images.</summary>
        private static DependencyProperty BackgroundProperty(FrameworkElement x)
        {
            return x is TextBlock ? TextBlock.BackgroundProperty : x is Border ? Border.BackgroundProperty : null;
        }

        /// <summary>
        /// Palette tool sFlag at (iLeft, iTop), xItem the clicked item (or null): Tag, Label, Line, Image, Button, Grid
        /// add an item there; Delete deletes xItem; Copy and Cut copy it (Cut then deletes it); Paste adds the item last
        /// copied or cut there. Form and Save do nothing on the canvas.
        /// </summary>
        private string ApplyPalette(string sFlag, int iLeft, int iTop, FormItem xItem)
        {
            string sErr = "";
            try
            {
                WinAppContent x = AOLGUIUtils.theWinAppContent;
                // Without an open project or a form id the tool is dropped with no error.
                if (x.TheConfigObj == null || m_iFID == 0) goto Done;
                if (sFlag == "Copy")
                {
                    // Copy writes nothing to the database, so it needs neither edit rights nor a
                    // statement list.
                    if (xItem != null) sErr = CopyItem(xItem);
                    goto Done;
                }
                bool bRemove = sFlag == "Cut" || sFlag == "Delete";
                // Paste goes into the table of the copied item; every other tool gets its table
                // from GetDisplayTable.
                string sTable = sFlag == "Paste" ? s_sClipTable : AOLGUILogic.GetDisplayTable(sFlag);
                // Cut and Delete need a clicked item; the other tools need a known table, and
                // Paste also needs a stored clip. Delete on empty canvas, for instance, leaves
                // with no error.
                if (bRemove ? xItem == null : (sTable.Length == 0 || (sFlag == "Paste" && s_dicClip == null))) goto Done;
                if (!x.ProjectCanBeEdited)
                {
                    // CannotEdit reports the read-only project itself, so sErr stays "" and no
                    // second message follows.
                    AOLGUIUtils.CannotEdit();
                    goto Done;
                }
                List<Tuple<string, string, object[]>> lstSQL = new List<Tuple<string, string, object[]>>();
                // Cut copies before it deletes; when the copy fails, the row is not deleted.
                if (sFlag == "Cut" && (sErr = CopyItem(xItem)).Length > 0) goto Done;
                if (bRemove)
                    lstSQL.AddRange(AOLGUILogic.BuildDeleteDisplayItemSQL(xItem.Table, m_iFID, xItem.Key));
                else
                {
                    Dictionary<string, object> dicValue;
                    if (sFlag == "Paste")
                    {
                        // Copies the clip with case-insensitive keys and then sets FID, Left and
                        // Top, so the new row lands on this graphic at the click point. The static
                        // clip stays unchanged and can be pasted again.
                        dicValue = new Dictionary<string, object>(s_dicClip, StringComparer.OrdinalIgnoreCase);
                        dicValue["FID"] = m_iFID;
                        dicValue["Left"] = iLeft;
                        dicValue["Top"] = iTop;
                    }
                    else
                    {
                        string sText = "";
                        // When the user cancels the tag dialog, sErr and sText stay "" and the
                        // check below leaves without a message.
                        if (sFlag == "Tag" && (sErr = AskTag(x, out sText)).Length > 0) goto Done;
                        if (sFlag == "Image") sText = AskImageFile();
                        if ((sFlag == "Tag" || sFlag == "Image") && sText.Length == 0) goto Done;
                        dicValue = AOLGUILogic.NewDisplayItem(sFlag, m_iFID, iLeft, iTop, sText);
                    }
                    // Compares the new row's TID with the tags now on the canvas. This also holds
                    // for Paste, so pasting a tag back onto the graphic it was copied from is
                    // refused.
                    if (sTable == "TagDisplay" && m_dicTagText.ContainsKey(Convert.ToInt32(dicValue["TID"])))
                    {
                        sErr = "The tag is already on this graphic.";
                        goto Done;
                    }
                    Tuple<string, string, object[]> xSQL;
                    if ((sErr = AOLGUILogic.BuildInsertDisplayItemSQL(sTable, dicValue, out xSQL)).Length > 0) goto Done;
                    lstSQL.Add(xSQL);
                }
                // All statements of the list run through one ExecuteDisplaySQL call.
                sErr = AOLGUILogic.ExecuteDisplaySQL(x.TheConfigObj, x.Pw, lstSQL);
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
        // Every early exit jumps here. On error the method's type and signature are appended, so
        // the message shows where it arose.
        Done:
            if (sErr.Length > 0)
                sErr += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            return sErr;
        }

        /// <summary>Keeps the row of xItem for Paste and puts its text on the clipboard.</summary>
        private string CopyItem(FormItem xItem)
        {
            string sErr = "";
            DataTable dt = null;
            try
            {
                WinAppContent x = AOLGUIUtils.theWinAppContent;
                if (x.TheConfigObj == null) goto Done;
                // Reads the item's whole row by form id and by the key column of its table; the
                // column name is bracketed.
                string sSQL = "SELECT * FROM " + xItem.Table + " WHERE FID=@p0 AND [" + AOLGUILogic.GetDisplayKeyColumn(xItem.Table) + "]=@p1";
                if ((sErr = x.TheConfigObj.GetCliRS(x.Pw, sSQL, new object[] { m_iFID, xItem.Key }, out dt)).Length > 0) goto Done;
                // When the row is not found, the clip keeps its previous contents and no error is
                // returned.
                if (dt.Rows.Count == 0) goto Done;
                // The values and the table are set together, so a later Paste always inserts into
                // the table its row came from.
                s_dicClip = AOLGUILogic.GetRowValues(dt.Rows[0]);
                s_sClipTable = xItem.Table;
                // Items without text leave the clipboard unchanged.
                if (!string.IsNullOrEmpty(xItem.Text)) Clipboard.SetText(xItem.Text);
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
        Done:
            SQLDBUtils.ClearDataTable(ref dt);
            if (sErr.Length > 0)
                sErr += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            return sErr;
        }

        /// <summary>Asks for a tag name; sTID = its TID, "" when the user cancels.</summary>
        private string AskTag(WinAppContent x, out string sTID)
        {
            // Set before the dialog, so cancelling returns "" with no error.
            sTID = "";
            TextBox txt = new TextBox { Margin = new Thickness(8), MinWidth = 240 };
            Button btnOK = new Button { Content = "OK", IsDefault = true, Width = 75, Margin = new Thickness(8) };
            StackPanel panel = new StackPanel();
            panel.Children.Add(new TextBlock { Text = AOLLocalization.Properties.Resources.TagName, Margin = new Thickness(8, 8, 8, 0) });
            panel.Children.Add(txt);
            panel.Children.Add(btnOK);
            Window dlg = new Window { Title = AOLConstants.MSG_TITLE, Content = panel, SizeToContent = SizeToContent.WidthAndHeight, ResizeMode = ResizeMode.NoResize,
                WindowStartupLocation = WindowStartupLocation.CenterOwner, Owner = Window.GetWindow(this) };
            // OK sets DialogResult, which closes the dialog with true. IsDefault lets Enter do the
            // same, and closing the window any other way does not give true.
            btnOK.Click += (s, e) => dlg.DialogResult = true;
            txt.Loaded += (s, e) => txt.Focus();
            // A blank or whitespace-only name counts as cancelling.
            if (dlg.ShowDialog() != true || txt.Text.Trim().Length == 0) return "";
            string sErr = x.GetTIDByName(txt.Text.Trim(), out sTID);
            // A lookup that succeeds but yields an empty TID or "0" is still reported as an
            // unknown tag name.
            if (sErr.Length == 0 && (string.IsNullOrEmpty(sTID) || sTID == "0"))
                sErr = string.Format(AOLLocalization.Properties.Resources.FailedToGetTagIDForGivenTagName, txt.Text.Trim());
            return sErr;
        }

        /// <summary>Asks for the file of an image; "" when the user cancels.</summary>
        private string AskImageFile()
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog { Filter = "Images|*.bmp;*.gif;*.jpg;*.jpeg;*.png|All files|*.*" };
            // The dialog is owned by this page's window; cancelling returns "", which stops
            // ApplyPalette.
            return dlg.ShowDialog(Window.GetWindow(this)) == true ? dlg.FileName : "";
        }

        private string LoadLayout()
        {
            string sErr = "";
            // The order matters: Fill takes the tables by position, so slot 0 holds tag displays
            // and slot 4 holds grid displays.
            string[] arrTable = new string[] { "TagDisplay", "LabelDisplay", "ImageDisplay", "ButtonDisplay", "GridDisplay" };
            DataTable[] arrDT = new DataTable[arrTable.Length];
            try
            {
                WinAppContent x = AOLGUIUtils.theWinAppContent;
                if (x.TheConfigObj == null) goto Done;
                // The form id is looked up again on every load, before any table is read.
                if ((sErr = x.GetFIDByName(m_sFormName, out m_iFID)).Length > 0) goto Done;
                for (int i = 0; i < arrTable.Length; i++)
                    if ((sErr = x.TheConfigObj.GetCliRS(x.Pw, "SELECT * FROM " + arrTable[i] + " WHERE FID=@p0", new object[] { m_iFID }, out arrDT[i])).Length > 0) goto Done;
                // The selection is dropped before refilling, so no element of the old layout stays
                // selected.
                m_Selected = null;
                // The tag-name lookup gets the int TID turned into the string key of the tag
                // group.
                FormCanvas.Fill(m_Canvas, arrDT[0], arrDT[1], m_dicTagText, iTID => x.TheProjInfo.theTagGroup.GetTagNameFromTID(iTID.ToString()), arrDT[2], arrDT[3], arrDT[4]);
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
        Done:
            for (int i = 0; i < arrDT.Length; i++) SQLDBUtils.ClearDataTable(ref arrDT[i]);
            if (sErr.Length > 0)
                sErr += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            return sErr;
        }
    }
}
