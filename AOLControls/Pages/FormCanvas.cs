using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BelneLia.AlbeDex.AOLControls.Pages
{
    /// <summary>Lays the tags and labels of a graphic (rows of TagDisplay and LabelDisplay) out on a canvas.</summary>
    internal static class FormCanvas
    {
        /// <summary>Fills canvas with a label per LabelDisplay row and a text per TagDisplay row (by TID in dicTagText).</summary>
        public static void Fill(Canvas canvas, DataTable dtTags, DataTable dtLabels, Dictionary<int, TextBlock> dicTagText, Func<int, string> fnTagName)
        {
            canvas.Children.Clear();
            dicTagText.Clear();
            if (dtLabels != null)
            {
                foreach (DataRow dr in dtLabels.Rows)
                    Place(canvas, new TextBlock { Text = Convert.ToString(dr["Caption"]), Tag = Convert.ToString(dr["Caption"]) }, dr);
            }
            if (dtTags != null)
            {
                foreach (DataRow dr in dtTags.Rows)
                {
                    int iTID = Convert.ToInt32(dr["TID"]);
                    TextBlock text = new TextBlock { Text = fnTagName(iTID), Tag = fnTagName(iTID), Background = Brushes.WhiteSmoke, Padding = new Thickness(2) };
                    Place(canvas, text, dr);
                    dicTagText[iTID] = text;
                }
            }
        }

        private static void Place(Canvas canvas, FrameworkElement x, DataRow dr)
        {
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
