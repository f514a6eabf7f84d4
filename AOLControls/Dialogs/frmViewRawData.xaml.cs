/*
 * A dialog that reads the current raw value of every tag whose name matches a filter and lists
 * tag, value, quality and a message for each. Read requires a connected project. It gets the
 * matching TIDs and asks GetTagListEx and GetRSForTagFields for the tag columns a raw read needs.
 * For each TID, TagFields gathers those columns from the tag cache and passes them to GetDCSValue.
 * The new table replaces the shown one only after every tag was read. Any error, or DCS reading
 * being switched off, stops the loop and leaves the old grid in place.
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
    /// Reads the current raw (DCS) value of the project's tags through their CIM-IO connection
    /// (WinAppContent.GetDCSValue) and lists value and quality.
    /// </summary>
    public partial class frmViewRawData : Window
    {
        /// <summary>The Tags columns a raw read needs besides TagName.</summary>
        private static readonly string[] s_arrField = { "ValueDataType", "CIMIODevice", "CIMIOSource", "CIMIOUnit", "CIMIOFormat", "DataSource", "UseDSForOnline" };
        /// <summary>
        /// The table currently bound to the grid; it is disposed when a later read replaces it.
        /// </summary>
        private DataTable m_dtValues;

        public frmViewRawData()
        {
            InitializeComponent();
        }

        private void btnRead_Click(object sender, RoutedEventArgs e)
        {
            string sErr = "";
            try
            {
                // A missing configuration object means no project is connected, so nothing is
                // read.
                if (AOLGUIUtils.theWinAppContent.TheConfigObj == null)
                {
                    sErr = AOLConstants.Message_MustConnectToAProjectFirst;
                    goto CleanUp;
                }
                Cursor = System.Windows.Input.Cursors.Wait;
                // the tags whose name matches the filter (* and ?) in name order, their CIM-IO columns read anew
                string sTIDs;
                // The matching tag IDs come back as one ';'-separated string.
                sErr = AOLGUIUtils.theWinAppContent.GetTagListEx((short)TagTypeEnum.AnyType, txtFilter.Text.Trim(), out sTIDs);
                if (sErr.Length > 0) goto CleanUp;
                sErr = AOLGUIUtils.theWinAppContent.GetRSForTagFields(new List<string>(s_arrField));
                if (sErr.Length > 0) goto CleanUp;

                DataTable dt = new DataTable("RawData");
                dt.Columns.Add("Tag", typeof(string));
                dt.Columns.Add("Value", typeof(string));
                dt.Columns.Add("Quality", typeof(short));
                dt.Columns.Add("Message", typeof(string));
                // Counts the rows added, which is the number of tags shown in the status text.
                int nRead = 0;
                foreach (string sTID in sTIDs.Split(AOLConstants.CharArraySemicolon, StringSplitOptions.RemoveEmptyEntries))
                {
                    Dictionary<string, object> dr;
                    // A failed cache lookup for any tag stops the whole read before GetDCSValue is
                    // called.
                    if ((sErr = TagFields(sTID, out dr)).Length > 0) goto CleanUp;
                    // These ref values are reset for each tag, so nothing carries over from the
                    // previous read.
                    float fValue = 0;
                    string sCValue = "", sMisc = "";
                    short iQual = 0, iRet = 0;
                    // UseDSForOnline counts as true only when the cached value is a boxed bool
                    // true; DBNull or any other type gives false.
                    sErr = AOLGUIUtils.theWinAppContent.GetDCSValue(Text(dr["TagName"]), Convert.ToInt16(dr["ValueDataType"]),
                        Text(dr["CIMIODevice"]), Text(dr["CIMIOSource"]), Text(dr["CIMIOUnit"]), Text(dr["CIMIOFormat"]),
                        Text(dr["DataSource"]), dr["UseDSForOnline"] is bool && (bool)dr["UseDSForOnline"],
                        ref fValue, ref sCValue, ref iQual, ref iRet, ref sMisc);
                    if (sErr.Length > 0) goto CleanUp;
                    // 2 = reading DCS values is switched off in the options
                    if (iRet == 2)
                    {
                        sErr = "Reading DCS values is switched off (Options: display DCS values).";
                        goto CleanUp;
                    }
                    // A string value wins over the float, which is shown in the current culture; a
                    // nonzero iRet of 3 with sMisc "x" gives the message "Error 3: x".
                    dt.Rows.Add(Text(dr["TagName"]), sCValue.Length > 0 ? sCValue : fValue.ToString(System.Globalization.CultureInfo.CurrentCulture),
                        iQual, iRet == 0 ? sMisc : "Error " + iRet.ToString() + (sMisc.Length > 0 ? ": " + sMisc : ""));
                    nRead++;
                }
                // The old table is disposed only here, after every tag succeeded.
                if (m_dtValues != null) m_dtValues.Dispose();
                m_dtValues = dt;
                grdValues.ItemsSource = m_dtValues.DefaultView;
                // The time shown is the local time when the read finished.
                txtStatus.Text = nRead + " tags read at " + DateTime.Now.ToString() + ".";
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
        // The cursor is reset on every path; an error is tagged with this routine and shown.
        CleanUp:
            Cursor = null;
            if (sErr.Length > 0)
            {
                sErr += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
                AOLMessage.Show(this, sErr);
            }
        }

        /// <summary>dic = TagName and the s_arrField columns of tag sTID, from the tag cache.</summary>
        private static string TagFields(string sTID, out Dictionary<string, object> dic)
        {
            // TagName is filled first, then each s_arrField column; the first lookup error stops
            // the loop, and the partly filled dictionary comes back with that error.
            string sErr = "";
            dic = new Dictionary<string, object> { { "TagName", AOLGUIUtils.theWinAppContent.TheProjInfo.theTagGroup.GetTagNameFromTID(sTID) } };
            foreach (string sField in s_arrField)
            {
                object x;
                if ((sErr = AOLGUIUtils.theWinAppContent.TheProjInfo.theTagGroup.GetProp(sTID, sField, out x)).Length > 0) break;
                dic[sField] = x;
            }
            return sErr;
        }

        /// <summary>
        /// Maps null and DBNull to "", so absent cache values become empty arguments.
        /// </summary>
        private static string Text(object x)
        {
            return (x == null || x is DBNull) ? "" : x.ToString();
        }
    }
}
