using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows;
using AOLUtils;
using BelneLia.AlbeDex.AOLControls.Helpers;
using BelneLia.AlbeDex.UI.Infrastructure;
using Microsoft.Practices.Composite.Events;

namespace BelneLia.AlbeDex.AOLControls
{
    /// <summary>Tags: validation through the CIM-IO devices, tag table imports, database reports.</summary>
    public static partial class AOLGUIUtils
    {
        #region Tag validation
        /// <summary>
        /// Validates tags by reading each through its CIM-IO device: the tags waiting for validation, or
        /// with bAll every tag with a device. Tags.Validated becomes 1 (read) or 0 (failed); iCount =
        /// the number of tags validated (-1 when the project cannot be edited). A summary is shown.
        /// </summary>
        public static string ValidateTags(Window xOwner, bool bAll, out int iCount)
        {
            string sErr = "";
            DataTable dt = null;
            iCount = 0;
            try
            {
                if (theWinAppContent.TheConfigObj == null)
                {
                    sErr = AOLConstants.Message_MustConnectToAProjectFirst;
                    goto Done;
                }
                if (!theWinAppContent.ProjectCanBeEdited)
                {
                    iCount = -1;
                    CannotEdit();
                    goto Done;
                }
                if ((sErr = theWinAppContent.TheConfigObj.GetCliRS(theWinAppContent.Pw, AOLGUILogic.GetTagsToValidateSQL(bAll), out dt)).Length > 0) goto Done;
                if (dt == null || dt.Rows.Count == 0) goto Done;
                Dictionary<int, short> dicTIDCode = new Dictionary<int, short>();
                int nOK = 0;
                foreach (DataRow dr in dt.Rows)
                {
                    float fValue = 0;
                    string sCValue = "", sMisc = "";
                    short iQual = 0, iRet = 0;
                    string sReadErr = theWinAppContent.GetDCSValue(DbText(dr["TagName"]), Convert.ToInt16(DbNum(dr["ValueDataType"])), DbText(dr["CIMIODevice"]),
                        DbText(dr["CIMIOSource"]), DbText(dr["CIMIOUnit"]), DbText(dr["CIMIOFormat"]), DbText(dr["DataSource"]),
                        dr["UseDSForOnline"] != DBNull.Value && Convert.ToBoolean(dr["UseDSForOnline"]), ref fValue, ref sCValue, ref iQual, ref iRet, ref sMisc);
                    if (sReadErr.Length == 0 && iRet == 2)
                    {
                        sErr = "Reading values through the CIM-IO devices is switched off in the options (display DCS values): the tags cannot be validated.";
                        goto Done;
                    }
                    short iCode = AOLGUILogic.GetValidatedCode(sReadErr, iRet, iQual);
                    if (iCode == AOLGUILogic.TagValidatedOK) nOK++;
                    dicTIDCode[Convert.ToInt32(dr["TID"])] = iCode;
                }
                List<KeyValuePair<string, object[]>> lstSQL = AOLGUILogic.BuildValidatedUpdateSQL(dicTIDCode, 500);
                string[] arrSQL = lstSQL.ConvertAll(kv => kv.Key).ToArray();
                short[] arrIndex = new short[] { AOLSystemHelper.GetCfgTimeStampIndex("Tags_Validated") };
                if ((sErr = theWinAppContent.TheConfigObj.ExecuteCmdsWithTS(theWinAppContent.Pw, ref arrSQL, lstSQL.ConvertAll(kv => kv.Value).ToArray(), ref arrIndex)).Length > 0) goto Done;
                if ((sErr = theWinAppContent.TheConfigObj.SetConfigDBChangeTimeStamp()).Length > 0) goto Done;
                if ((sErr = theWinAppContent.CompleteTagUpdate()).Length > 0) goto Done;
                iCount = dicTIDCode.Count;
                AOLMessage.Show(xOwner, iCount.ToString() + " tag(s) validated: " + nOK.ToString() + " read through their CIM-IO device, "
                    + (iCount - nOK).ToString() + " failed.");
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

        private static string DbText(object x)
        {
            return x == null || x == DBNull.Value ? "" : x.ToString();
        }

        private static object DbNum(object x)
        {
            return x == null || x == DBNull.Value ? (object)0 : x;
        }
        #endregion

        #region Imports
        /// <summary>
        /// Imports the tags of an ASW tag file (*.atmvo: a ';'-separated table, first line the header,
        /// a TagName column and any of Description, CIMIODevice, CIMIOSource, CIMIOUnit, CIMIOFormat,
        /// DataSource): new tags are added, existing ones updated. bDataChanged = the project database
        /// was changed (also when an error stopped the import half way).
        /// </summary>
        public static string ImportASWFile(Window xOwner, string sFileName, out bool bDataChanged, IEventAggregator xEventAggregator)
        {
            string sErr = ImportTagTable(sFileName, ';', out bDataChanged, xEventAggregator);
            if (sErr.Length > 0)
                sErr += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            return sErr;
        }

        /// <summary>
        /// Imports the tags of an AOD tag file (*.aodtags.csv: a comma-separated table with the columns
        /// of ImportASWFile). bDataChanged as for ImportASWFile.
        /// </summary>
        public static string ImportAODFile(Window xOwner, string sFileName, out bool bDataChanged, IEventAggregator xEventAggregator)
        {
            string sErr = ImportTagTable(sFileName, ',', out bDataChanged, xEventAggregator);
            if (sErr.Length > 0)
                sErr += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            return sErr;
        }

        /// <summary>Adds or updates the tags of a cSep-separated tag table file; the views are told (ObjectChangeEvent "Changes").</summary>
        internal static string ImportTagTable(string sFileName, char cSep, out bool bDataChanged, IEventAggregator xEventAggregator)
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
                if ((sErr = AOLGUILogic.ParseTagImport(File.ReadAllText(sFileName, Encoding.Default), cSep, out lstColumn, out lstTag)).Length > 0) goto Done;
                string[] arrField = new string[lstColumn.Count + 1];
                bool[] arrUserEntered = new bool[arrField.Length];
                arrField[0] = "TagName";
                lstColumn.CopyTo(arrField, 1);
                for (int i = 0; i < arrUserEntered.Length; i++) arrUserEntered[i] = true;
                foreach (KeyValuePair<string, string[]> kv in lstTag)
                {
                    string sTagName = kv.Key, sTID;
                    bool bExist;
                    if ((sErr = theWinAppContent.TagExist(kv.Key, out bExist)).Length > 0) goto Done;
                    int iTID = 0;
                    if (bExist)
                    {
                        if ((sErr = theWinAppContent.GetTIDByName(kv.Key, out sTID)).Length > 0) goto Done;
                        iTID = Convert.ToInt32(sTID);
                    }
                    else if ((sErr = theWinAppContent.ValidateTagName(kv.Key, out sTagName)).Length > 0) goto Done;
                    string[] arrValue = new string[arrField.Length];
                    arrValue[0] = sTagName;
                    kv.Value.CopyTo(arrValue, 1);
                    sErr = theWinAppContent.EditATag(arrField, arrValue, arrUserEntered, iTID);
                    bDataChanged = true;
                    if (sErr.Length > 0)
                    {
                        sErr = kv.Key + ": " + sErr;
                        goto Done;
                    }
                }
                if (bDataChanged && xEventAggregator != null)
                    xEventAggregator.GetEvent<ObjectChangeEvent>().Publish(new ObjectChangeEventArgs { ObjectType = "Changes" });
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

        #region Database reports
        /// <summary>
        /// Brings the cache up to date for database report iRptType (a DBReportValues value) and shows
        /// the report in a window.
        /// </summary>
        public static string GenDBReport(short iRptType)
        {
            string sErr = "";
            DataTable dt = null;
            try
            {
                string sFormCaption, sStatus, sContent;
                if ((sErr = AOLGUILogic.BuildDBReport(theWinAppContent, iRptType, out sFormCaption, out sStatus, out sContent)).Length > 0) goto Done;
                if ((sErr = AOLGUILogic.ParseDelimitedText(sContent, '\t', out dt)).Length > 0) goto Done;
                KeepModelessWindow(ShowTableWindow(GetMainShellWindow(), sFormCaption, sStatus, dt, false));
                dt = null;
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
