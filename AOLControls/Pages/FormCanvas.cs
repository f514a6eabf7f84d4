using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using BelneLia.AlbeDex.AOLControls.Helpers;

namespace BelneLia.AlbeDex.AOLControls.Pages
{
    /// <summary>An item drawn on a graphic's canvas (the Tag of its element): its row of Table keyed by Key (AOLGUILogic.GetDisplayKeyColumn), and its text.</summary>
    internal class FormItem
    {
        public string Table;
        public int Key;
        public string Text;
    }

    /// <summary>Lays the items of a graphic (rows of TagDisplay, LabelDisplay, ImageDisplay, ButtonDisplay, GridDisplay) out on a canvas.</summary>
    internal static class FormCanvas
    {
        /// <summary>
        /// Fills canvas with a label (or line) per LabelDisplay row, a box per image, button and grid row, and a
        /// text per TagDisplay row (by TID in dicTagText); each element's Tag is its FormItem.
        /// </summary>
        public static void Fill(Canvas canvas, DataTable dtTags, DataTable dtLabels, Dictionary<int, TextBlock> dicTagText, Func<int, string> fnTagName,
            DataTable dtImages = null, DataTable dtButtons = null, DataTable dtGrids = null)
        {
            canvas.Children.Clear();
            dicTagText.Clear();
            foreach (DataRow dr in Rows(dtLabels))
            {
                string sCaption = Convert.ToString(dr["Caption"]);
                FrameworkElement x = AOLGUILogic.IsLine(sCaption, Number(dr, "Height")) ? (FrameworkElement)new Rectangle { Fill = Brushes.Black }
                    : new TextBlock { Text = sCaption };
                Place(canvas, x, dr, "LabelDisplay", sCaption);
            }
            foreach (DataRow dr in Rows(dtImages))
            {
                string sFile = Convert.ToString(dr["ImageFile"]);
                FrameworkElement x = File.Exists(sFile) ? (FrameworkElement)new Image { Source = new BitmapImage(new Uri(System.IO.Path.GetFullPath(sFile))), Stretch = Stretch.Fill }
                    : Box(System.IO.Path.GetFileName(sFile), Brushes.WhiteSmoke);
                Place(canvas, x, dr, "ImageDisplay", sFile);
            }
            foreach (DataRow dr in Rows(dtButtons)) Place(canvas, Box(Convert.ToString(dr["Caption"]), Brushes.LightGray), dr, "ButtonDisplay", Convert.ToString(dr["Caption"]));
            foreach (DataRow dr in Rows(dtGrids)) Place(canvas, Box(Convert.ToString(dr["Caption"]), Brushes.White), dr, "GridDisplay", Convert.ToString(dr["Caption"]));
            foreach (DataRow dr in Rows(dtTags))
            {
                int iTID = Convert.ToInt32(dr["TID"]);
                TextBlock text = new TextBlock { Text = fnTagName(iTID), Background = Brushes.WhiteSmoke, Padding = new Thickness(2) };
                Place(canvas, text, dr, "TagDisplay", text.Text);
                dicTagText[iTID] = text;
            }
        }

        private static IEnumerable<DataRow> Rows(DataTable dt)
        {
            return dt == null ? new DataRow[0] : dt.Rows.Cast<DataRow>();
        }

        /// <summary>A framed box with a caption (a button, a grid, an image whose file is missing).</summary>
        private static Border Box(string sCaption, Brush xBack)
        {
            return new Border { BorderBrush = Brushes.Gray, BorderThickness = new Thickness(1), Background = xBack, MinWidth = 40, MinHeight = 20,
                Child = new TextBlock { Text = sCaption, Margin = new Thickness(2) } };
        }

        private static void Place(Canvas canvas, FrameworkElement x, DataRow dr, string sTable, string sText)
        {
            x.Tag = new FormItem { Table = sTable, Key = (int)Number(dr, AOLGUILogic.GetDisplayKeyColumn(sTable)), Text = sText };
            Canvas.SetLeft(x, Number(dr, "Left"));
            Canvas.SetTop(x, Number(dr, "Top"));
            double dWidth = Number(dr, "Width"), dHeight = Number(dr, "Height");
            if (dWidth > 0) x.Width = dWidth;
            if (dHeight > 0) x.Height = dHeight;
            canvas.Children.Add(x);
        }

        private static double Number(DataRow dr, string sCol)
        {
            return dr.Table.Columns.Contains(sCol) && dr[sCol] != DBNull.Value ? Convert.ToDouble(dr[sCol]) : 0;
        }
    }
}
