using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using AlbeDex.WindowsClientAppContent;
using AOLUtils;

namespace BelneLia.AlbeDex.AOLControls.Helpers
{
    /// <summary>The WPF-free part of editing the configuration grids (AOLGUIUtils.EditThroughCommitChange).</summary>
    public static partial class AOLGUILogic
    {
        #region Editing the configuration grids
        /// <summary>The columns that hold a TID, by table: shown, and typed, as the tag's name.</summary>
        public static readonly Dictionary<string, string[]> TagLinkColumns = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase)
        {
            { "Tags", new[] { "InitTag", "OverrideTag", "AverageTag", "SSOutputTag" } },
            { "Variables", AOLConstants.garrVTLinkFldName },
            { "Models", new[] { "WatchDog", "PreRunCondition", "TagToResetAfterSuccRun", "ModelRunStatus" } }
        };

        /// <summary>
        /// Writes the text sText typed into column sField of the row sID (its TID, VID or MID) of table
        /// sTable through WinAppContent.CommitChange (at once or as a pending change, as CFGDBUPDATE says),
        /// or through WinAppContent's own method for the column: a tag's, variable's or model's name is checked
        /// and renamed, a formula is validated (tag names to TIDs), a tag link takes the TID of the tag named.
        /// sShown gets the value read back (the pending change or the cache) as the grid shows it.
        /// </summary>
        public static string CommitCellEdit(WinAppContent xContent, string sTable, string sField, string sID, string sText, out string sShown)
        {
            string sErr = "";
            sShown = "";
            try
            {
                int iID = int.Parse(sID, CultureInfo.InvariantCulture);
                if (string.Equals(sTable, "Tags", StringComparison.OrdinalIgnoreCase) && string.Equals(sField, "TagName", StringComparison.OrdinalIgnoreCase))
                {
                    string sNewName;
                    if ((sErr = xContent.ValidateTagName(sText, out sNewName)).Length == 0)
                        sErr = xContent.RenameATag(xContent.Pw, iID, xContent.TheProjInfo.theTagGroup.GetTagNameFromTID(sID), sNewName);
                }
                else if (string.Equals(sTable, "Variables", StringComparison.OrdinalIgnoreCase) && string.Equals(sField, "Name", StringComparison.OrdinalIgnoreCase))
                {
                    // a variable's name is checked and renamed within its model
                    string sModelName, sOldName, sNewName;
                    int iMID = xContent.TheProjInfo.theVarGroup.dicVar[sID].MIDB;
                    xContent.TheProjInfo.theVarGroup.GetVNameByVID(sID, out sOldName);
                    if ((sErr = xContent.TheProjInfo.theModelGroup.GetModelNameByMID(iMID.ToString(), out sModelName)).Length == 0
                        && (sErr = xContent.ValidateVarName(sModelName, sText, out sNewName)).Length == 0)
                        sErr = xContent.RenameAVariable(xContent.Pw, sID, sModelName, iMID, sOldName, sNewName);
                }
                else if (string.Equals(sTable, "Models", StringComparison.OrdinalIgnoreCase) && string.Equals(sField, "ModelName", StringComparison.OrdinalIgnoreCase))
                {
                    string sOldName;
                    if (sText.Trim().Length == 0)
                        sErr = "A model name must not be blank.";
                    else if ((sErr = xContent.TheProjInfo.theModelGroup.GetModelNameByMID(sID, out sOldName)).Length == 0)
                        sErr = xContent.RenameAModel(xContent.Pw, iID, sOldName, sText.Trim());
                }
                else if (string.Equals(sTable, "Tags", StringComparison.OrdinalIgnoreCase) && string.Equals(sField, "Formula", StringComparison.OrdinalIgnoreCase))
                {
                    // stored with TIDs (Formula) and as typed (Formula2)
                    string sFormulaInTIDs;
                    if ((sErr = xContent.ValidateFormula(sText, out sFormulaInTIDs)).Length == 0
                        && (sErr = xContent.CommitChange(sTable, "Formula", sID, "", sFormulaInTIDs.Length > 0 ? sFormulaInTIDs : sText)).Length == 0)
                        sErr = xContent.CommitChange(sTable, "Formula2", sID, "", sText);
                }
                else if (IsTagLink(sTable, sField))
                {
                    string sTID = "0";
                    if (sText.Trim().Length > 0 && (sErr = xContent.GetTIDByName(sText.Trim(), out sTID)).Length == 0 && sTID.Length == 0)
                        sErr = string.Format(AOLLocalization.Properties.Resources.FailedToRetrieveTagIDViaTagName, sText.Trim());
                    if (sErr.Length == 0) sErr = xContent.CommitChange(sTable, sField, sID, "", int.Parse(sTID, CultureInfo.InvariantCulture));
                }
                else
                {
                    short nType;
                    object xValue = sText;
                    if ((sErr = AOLSystemHelper.GetAOLDataType(sTable.ToUpper(), sField, out nType)).Length > 0) goto Done;
                    switch ((AOLDataTypeEnum)nType)
                    {
                        case AOLDataTypeEnum.ttBoolean: xValue = sText.Trim() == "1" || (sText.Trim() != "0" && bool.Parse(sText.Trim())); break;
                        case AOLDataTypeEnum.ttInt16:
                        case AOLDataTypeEnum.ttInt32: xValue = int.Parse(sText.Trim(), CultureInfo.InvariantCulture); break;
                        case AOLDataTypeEnum.ttSingle:
                        case AOLDataTypeEnum.ttDouble: xValue = double.Parse(sText.Trim(), CultureInfo.InvariantCulture); break;
                    }
                    sErr = xContent.CommitChange(sTable, sField, sID, "", xValue);
                }
                if (sErr.Length > 0) goto Done;

                object xVal = xContent.TheProjInfo.thePChangeGroup.GetVal(sTable, sField, sID, "");
                if (xVal == DBNull.Value && (sErr = xContent.TheProjInfo.GetProp(sTable, sField, sID, "", out xVal)).Length > 0) goto Done;
                sShown = CellText(xContent, sTable, sField, xVal);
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

        /// <summary>True when column sField of table sTable holds a TID (TagLinkColumns).</summary>
        private static bool IsTagLink(string sTable, string sField)
        {
            string[] arrLink;
            return TagLinkColumns.TryGetValue(sTable, out arrLink) && Array.Exists(arrLink, s => string.Equals(s, sField, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The text a configuration grid shows for value xVal of column sField of table sTable: a tag link as the tag's name, a formula with tag names.</summary>
        public static string CellText(WinAppContent xContent, string sTable, string sField, object xVal)
        {
            string sVal = xVal == null || xVal == DBNull.Value ? "" : Convert.ToString(xVal, CultureInfo.InvariantCulture);
            if (IsTagLink(sTable, sField))
                return sVal.Length == 0 || sVal == "0" ? "" : xContent.TheProjInfo.theTagGroup.GetTagNameFromTID(sVal);
            string sNames;
            if (string.Equals(sTable, "Tags", StringComparison.OrdinalIgnoreCase) && string.Equals(sField, "Formula", StringComparison.OrdinalIgnoreCase)
                && xContent.TheProjInfo.theTagGroup.ConvertFormu("I2S", sVal, out sNames).Length == 0)
                return sNames;
            return sVal;
        }
        #endregion
    }
}
