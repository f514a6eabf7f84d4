/*
 * The WPF-free steps for validating tags, importing a tag table file and cloning a graphic. Each
 * takes the WinAppContent to work on and returns an error string tagged with the routine name,
 * empty on success. Validation queries tags from the configuration database and tries a raw read
 * of each. It then writes a result code per TID through ExecuteCmdsWithTS. Import parses the file
 * and adds or edits tags one by one through EditATag. Cloning adds an empty graphic and runs SQL
 * that copies the source graphic's rows into it. Validation and cloning both end with
 * SetConfigDBChangeTimeStamp and then their Complete...Update call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Reflection;
using System.Text;
using AlbeDex.WindowsClientAppContent;
using AOLUtils;

namespace BelneLia.AlbeDex.AOLControls.Helpers
{
    /// <summary>The WPF-free steps of AOLGUIUtils.ValidateTags, ImportTagTable and CloneAForm.</summary>
    public static partial class AOLGUILogic
    {
        #region Tag validation, tag import, graphic cloning
        /// <summary>
        /// Validates tags by reading each through its CIM-IO device: the tags waiting for validation, or
        /// with bAll every tag with a device. Tags.Validated becomes 1 (read) or 0 (failed); iCount =
        /// the number of tags validated, nOK those read.
        /// </summary>
        public static string ValidateTags(WinAppContent xContent, bool bAll, out int iCount, out int nOK)
        {
            string sErr = "";
            DataTable dt = null;
            iCount = 0;
            nOK = 0;
            try
            {
                if (xContent.TheConfigObj == null)
                {
                    sErr = AOLConstants.Message_MustConnectToAProjectFirst;
                    goto Done;
                }
                // The query from GetTagsToValidateSQL(bAll) picks the rows, with the CIM-IO
                // columns used below.
                if ((sErr = xContent.TheConfigObj.GetCliRS(xContent.Pw, GetTagsToValidateSQL(bAll), out dt)).Length > 0) goto Done;
                // No rows is success: both counts stay 0 and nothing is written.
                if (dt == null || dt.Rows.Count == 0) goto Done;
                // Keyed by TID, so a TID that appears twice keeps the code of its last read.
                Dictionary<int, short> dicTIDCode = new Dictionary<int, short>();
                foreach (DataRow dr in dt.Rows)
                {
                    float fValue = 0;
                    string sCValue = "", sMisc = "";
                    short iQual = 0, iRet = 0;
                    // DBNull columns become "" or 0 and UseDSForOnline becomes false, and a failed
                    // read stays in sReadErr as data instead of ending the loop.
                    string sReadErr = xContent.GetDCSValue(DbText(dr["TagName"]), Convert.ToInt16(DbNum(dr["ValueDataType"])), DbText(dr["CIMIODevice"]),
                        DbText(dr["CIMIOSource"]), DbText(dr["CIMIOUnit"]), DbText(dr["CIMIOFormat"]), DbText(dr["DataSource"]),
                        dr["UseDSForOnline"] != DBNull.Value && Convert.ToBoolean(dr["UseDSForOnline"]), ref fValue, ref sCValue, ref iQual, ref iRet, ref sMisc);
                    // A switched-off read aborts before any update is written, so no tag's
                    // Validated value changes.
                    if (sReadErr.Length == 0 && iRet == 2)
                    {
                        sErr = "Reading values through the CIM-IO devices is switched off in the options (display DCS values): the tags cannot be validated.";
                        goto Done;
                    }
                    // GetValidatedCode turns the read error, return code and quality into the
                    // stored code; only TagValidatedOK counts toward nOK.
                    short iCode = GetValidatedCode(sReadErr, iRet, iQual);
                    if (iCode == TagValidatedOK) nOK++;
                    dicTIDCode[Convert.ToInt32(dr["TID"])] = iCode;
                }
                // Builds parameterised update statements from the TID-to-code map; keys are the
                // SQL text and values their parameter arrays.
                List<KeyValuePair<string, object[]>> lstSQL = BuildValidatedUpdateSQL(dicTIDCode, 500);
                string[] arrSQL = lstSQL.ConvertAll(kv => kv.Key).ToArray();
                // One timestamp index, for Tags_Validated, goes with the commands.
                short[] arrIndex = new short[] { AOLSystemHelper.GetCfgTimeStampIndex("Tags_Validated") };
                if ((sErr = xContent.TheConfigObj.ExecuteCmdsWithTS(xContent.Pw, ref arrSQL, lstSQL.ConvertAll(kv => kv.Value).ToArray(), ref arrIndex)).Length > 0) goto Done;
                // The change timestamp is set only after the updates succeed, and
                // CompleteTagUpdate runs only after that.
                if ((sErr = xContent.TheConfigObj.SetConfigDBChangeTimeStamp()).Length > 0) goto Done;
                if ((sErr = xContent.CompleteTagUpdate()).Length > 0) goto Done;
                // iCount is set only after every write succeeded, so any failure leaves it 0.
                iCount = dicTIDCode.Count;
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
        // The query table is cleared on every path, early exits included.
        Done:
            SQLDBUtils.ClearDataTable(ref dt);
            if (sErr.Length > 0)
                sErr += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            return sErr;
        }

        private static string DbText(object x)
        {
            return x == null || x == DBNull.Value ? "" : x.ToString();
        }

        private static object DbNum(object x)
        {
            // Missing numbers become a boxed int 0, which Convert.ToInt16 then reads as 0.
            return x == null || x == DBNull.Value ? 0 : x;
        }

        /// <summary>
        /// Adds or updates the tags of a cSep-separated tag table file. bDataChanged = the project database
        /// was changed (also when an error stopped the import half way).
        /// </summary>
        public static string ImportTagTable(WinAppContent xContent, string sFileName, char cSep, out bool bDataChanged)
        {
            string sErr = "";
            bDataChanged = false;
            try
            {
                if (!File.Exists(sFileName))
                {
                    sErr = "The file " + sFileName + " does not exist.";
                    goto Done;
                }
                List<string> lstColumn;
                List<KeyValuePair<string, string[]>> lstTag;
                // The whole file is read with Encoding.Default and split by cSep into the column
                // names and, per tag, its name and values.
                if ((sErr = ParseTagImport(File.ReadAllText(sFileName, Encoding.Default), cSep, out lstColumn, out lstTag)).Length > 0) goto Done;
                // The field list is TagName followed by the file's columns; for example, columns
                // Description and Units give TagName, Description, Units, each marked as
                // user-entered.
                string[] arrField = new string[lstColumn.Count + 1];
                bool[] arrUserEntered = new bool[arrField.Length];
                arrField[0] = "TagName";
                lstColumn.CopyTo(arrField, 1);
                for (int i = 0; i < arrUserEntered.Length; i++) arrUserEntered[i] = true;
                foreach (KeyValuePair<string, string[]> kv in lstTag)
                {
                    string sTagName = kv.Key, sTID;
                    bool bExist;
                    // An existing tag is edited under its TID as named in the file, while a new
                    // one goes in with TID 0 under the name ValidateTagName returns.
                    if ((sErr = xContent.TagExist(kv.Key, out bExist)).Length > 0) goto Done;
                    int iTID = 0;
                    if (bExist)
                    {
                        if ((sErr = xContent.GetTIDByName(kv.Key, out sTID)).Length > 0) goto Done;
                        iTID = Convert.ToInt32(sTID);
                    }
                    else if ((sErr = xContent.ValidateTagName(kv.Key, out sTagName)).Length > 0) goto Done;
                    string[] arrValue = new string[arrField.Length];
                    arrValue[0] = sTagName;
                    kv.Value.CopyTo(arrValue, 1);
                    sErr = xContent.EditATag(arrField, arrValue, arrUserEntered, iTID);
                    // Set before the result is checked, so a failing EditATag still reports a
                    // change, and tags earlier in the file remain written.
                    bDataChanged = true;
                    if (sErr.Length > 0)
                    {
                        // The error is prefixed with the tag name from the file, and the import
                        // stops at that tag.
                        sErr = kv.Key + ": " + sErr;
                        goto Done;
                    }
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

        /// <summary>
        /// Copies graphic sFormName into a new graphic "Copy of ..." (its attributes, tags, labels,
        /// images, buttons, grids and conditional displays); sCloneName = the new graphic's name.
        /// </summary>
        public static string CloneAForm(WinAppContent xContent, string sFormName, out string sCloneName)
        {
            string sErr = "";
            sCloneName = "";
            try
            {
                List<string> lstForm;
                // The existing names let GetCopyName choose a name for the copy.
                if ((sErr = xContent.GetFormList(out lstForm)).Length > 0) goto Done;
                int iOldFID, iNewFID;
                if ((sErr = xContent.GetFIDByName(sFormName, out iOldFID)).Length > 0) goto Done;
                // A FID of 0 means no graphic has that name.
                if (iOldFID == 0)
                {
                    sErr = AOLLocalization.Properties.Resources.FailedToRetrieveFormIDForGivenFormName;
                    goto Done;
                }
                string sName = GetCopyName(sFormName, lstForm);
                // The new graphic is added first, so its FID exists for the copy SQL.
                if ((sErr = xContent.AddAForm(xContent.Pw, sName, out iNewFID)).Length > 0) goto Done;
                List<KeyValuePair<string, object[]>> lstSQL;
                if ((sErr = BuildCloneFormSQL(iOldFID, iNewFID, out lstSQL)).Length > 0) goto Done;
                // The copied rows are written by one ExecuteCommands call; if it fails, the
                // graphic added above is not removed here.
                if ((sErr = xContent.TheConfigObj.ExecuteCommands(xContent.Pw, lstSQL.ConvertAll(kv => kv.Key).ToArray(), lstSQL.ConvertAll(kv => kv.Value).ToArray())).Length > 0) goto Done;
                if ((sErr = xContent.TheConfigObj.SetConfigDBChangeTimeStamp()).Length > 0) goto Done;
                if ((sErr = xContent.CompleteFormUpdate()).Length > 0) goto Done;
                // sCloneName is set only when every step succeeded.
                sCloneName = sName;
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
        #endregion
    }
}
