/*
 * Answers whether project items (sections, models, variables, grid forms, units and unit types)
 * use a given tag or unit, and checks names before they are saved. The tag-reference scans follow
 * one pattern. A Get call runs first, and its error string stops the method. The code then walks
 * an in-memory group on TheProjInfo. For each tag-link field it reads the pending edit from
 * thePChangeGroup by a key built from a prefix, a field name and an ID, and falls back to the
 * saved property value. The units and form checks query the configuration database through
 * m_TheConfigObj with the Pw credential instead. Almost every method returns an error string that
 * is empty on success, and HasTag throws instead.
 */
using AOLLocalization.Properties;
using AOLUtils;
using System;
using System.Data;
using System.Reflection;

namespace AlbeDex.WindowsClientAppContent
{
    public partial class WinAppContent : ClientAppContent, IWinAppContent, IAppContentBase
    {
        /// <summary>
        /// Reports whether tag ID iTID is wired to any section's switch tag, solution SSD or ramp
        /// SSD field, and gives the first matching section's name. The return value is error text,
        /// not the answer: bUsed and sSectionName mean something only when it is empty. When no
        /// section matches, bUsed stays false and sSectionName stays empty.
        /// </summary>
        public string TagRefBySection(int iTID, out bool bUsed, out string sSectionName)
        {
            string result = "";
            string switchTagPrefix = "";
            string solutionSsdPrefix = "";
            string rampSsdPrefix = "";
            string key = "";
            string sectionId = "";
            bUsed = false;
            sSectionName = "";
            try
            {
                // GetWholeTable is asked for the Sections table before the groups are read. A
                // non-empty reply is its error text, so the scan is skipped and that text is
                // returned with the routine name appended.
                result = GetWholeTable("Sections");
                if (result.Length == 0)
                {
                    // Keys are prefix plus section ID: section 7 gives "Sections_SwitchTag_7",
                    // "Sections_SolutionSSD_7" and "Sections_RampSSD_7".
                    switchTagPrefix = "Sections_SwitchTag_";
                    solutionSsdPrefix = "Sections_SolutionSSD_";
                    rampSsdPrefix = "Sections_RampSSD_";
                    int tagId;
                    // Fields are tested in a fixed order: switch tag, then solution SSD, then ramp
                    // SSD. The first hit leaves the whole loop through break, so a tag used by
                    // several sections reports only the first section in the dictionary's
                    // enumeration order.
                    foreach (Sections section in TheProjInfo.theSectionsGroup.dicSections.Values)
                    {
                        sectionId = section.ID.ToString();
                        key = switchTagPrefix + sectionId;
                        // A pending edit wins over the saved value. Both null (no entry) and
                        // DBNull mean no edit, and then the saved tag ID is used. A pending value
                        // goes through Convert.ToInt32, so "42" becomes 42, while text that is not
                        // a number throws and comes back as the error string.
                        object valByKey = TheProjInfo.thePChangeGroup.GetValByKey(key);
                        if (valByKey == null || valByKey == DBNull.Value)
                            tagId = section.SwitchTag.GetIntValue();
                        else
                            tagId = Convert.ToInt32(valByKey);
                        // Example: with iTID 42 and a pending "Sections_SwitchTag_7" of 42,
                        // section 7 is reported even if its saved SwitchTag is 15. A saved 42 that
                        // is pending-changed to 15 is not reported.
                        if (tagId == iTID)
                        {
                            bUsed = true;
                            sSectionName = section.Name.GetStringValue();
                            break;
                        }
                        key = solutionSsdPrefix + sectionId;
                        object valByKey2 = TheProjInfo.thePChangeGroup.GetValByKey(key);
                        if (valByKey2 == null || valByKey2 == DBNull.Value)
                            tagId = section.SolutionSSD.GetIntValue();
                        else
                            tagId = Convert.ToInt32(valByKey2);
                        if (tagId == iTID)
                        {
                            bUsed = true;
                            sSectionName = section.Name.GetStringValue();
                            break;
                        }
                        key = rampSsdPrefix + sectionId;
                        object valByKey3 = TheProjInfo.thePChangeGroup.GetValByKey(key);
                        if (valByKey3 == null || valByKey3 == DBNull.Value)
                            tagId = section.RampSSD.GetIntValue();
                        else
                            tagId = Convert.ToInt32(valByKey3);
                        if (tagId == iTID)
                        {
                            bUsed = true;
                            sSectionName = section.Name.GetStringValue();
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, including a failed conversion of a pending value, is turned into
                // message plus stack trace, so callers get a string instead of a throw. bUsed is
                // still false here, because a match always breaks out before any further
                // conversion.
                result = ex.Message + "\r\n" + ex.StackTrace;
            }
            if (result.Length > 0)
            {
                // Only failures are tagged. The reflected class name and the method's signature
                // text from MethodBase are added after a line break so the text shows which
                // routine failed. The same epilogue closes every string-returning method below.
                result = result + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }
            return result;
        }

        /// <summary>
        /// Same search as the section scan, but over every model and six of its tag fields. It
        /// returns the first matching model's ModelName in sModelName, and bUsed false with an
        /// empty name when none matches.
        /// </summary>
        public string TagRefByModel(int iTID, out bool bUsed, out string sModelName)
        {
            string result = "";
            string keyPrefix = "Models_";
            string key = "";
            int tagId = 0;
            string modelScheduleDef = string.Empty;
            string modelId = "";
            bUsed = false;
            sModelName = "";
            try
            {
                // GetModelScheduleDef runs first, with the order index for Models sorted by
                // ModelName. Its output string is not used afterwards. An error from it is placed
                // into the localized retrieval-failure text, and the model scan does not run.
                result = GetModelScheduleDef(AOLSystemHelper.GetOrderIndex("Models", "ModelName"), out modelScheduleDef);
                if (result.Length > 0)
                {
                    result = string.Format(Resources.FailedToRetrieveInformationAboutModels, result);
                }
                else
                {
                    foreach (Model model in TheProjInfo.theModelGroup.dicModel.Values)
                    {
                        // Model keys join prefix, field name and MIDB with no separator before the
                        // ID: MIDB 3 gives "Models_WatchDog3". The ID comes from MIDB, so a
                        // pending edit is seen only if it was stored under a key built the same
                        // way.
                        modelId = model.MIDB.ToString();
                        key = keyPrefix + "WatchDog" + modelId;
                        object valByKey = TheProjInfo.thePChangeGroup.GetValByKey(key);
                        if (valByKey == null || valByKey == DBNull.Value)
                            tagId = model.WatchDog.GetIntValue();
                        else
                            tagId = Convert.ToInt32(valByKey);
                        // Order of checks: watchdog, pre-run condition, last-run date, last-run
                        // time, reset tag, run status. The first field equal to iTID breaks out of
                        // the model loop, and later fields and models are not examined.
                        if (tagId == iTID)
                        {
                            bUsed = true;
                            sModelName = model.ModelName.GetStringValue();
                            break;
                        }
                        key = keyPrefix + "PreRunCondition" + modelId;
                        object valByKey2 = TheProjInfo.thePChangeGroup.GetValByKey(key);
                        if (valByKey2 == null || valByKey2 == DBNull.Value)
                            tagId = model.PreRunCondition.GetIntValue();
                        else
                            tagId = Convert.ToInt32(valByKey2);
                        if (tagId == iTID)
                        {
                            bUsed = true;
                            sModelName = model.ModelName.GetStringValue();
                            break;
                        }
                        // The date and the time of the last successful run are separate tag
                        // fields, each with its own pending key, so a tag bound to either one is
                        // detected.
                        key = keyPrefix + "DateOfLastSuccessfulRun" + modelId;
                        object valByKey3 = TheProjInfo.thePChangeGroup.GetValByKey(key);
                        if (valByKey3 == null || valByKey3 == DBNull.Value)
                            tagId = model.DateOfLastSuccessfulRun.GetIntValue();
                        else
                            tagId = Convert.ToInt32(valByKey3);
                        if (tagId == iTID)
                        {
                            bUsed = true;
                            sModelName = model.ModelName.GetStringValue();
                            break;
                        }
                        key = keyPrefix + "TimeOfLastSuccessfulRun" + modelId;
                        object valByKey4 = TheProjInfo.thePChangeGroup.GetValByKey(key);
                        if (valByKey4 == null || valByKey4 == DBNull.Value)
                            tagId = model.TimeOfLastSuccessfulRun.GetIntValue();
                        else
                            tagId = Convert.ToInt32(valByKey4);
                        if (tagId == iTID)
                        {
                            bUsed = true;
                            sModelName = model.ModelName.GetStringValue();
                            break;
                        }
                        key = keyPrefix + "TagToResetAfterSuccRun" + modelId;
                        object valByKey5 = TheProjInfo.thePChangeGroup.GetValByKey(key);
                        if (valByKey5 == null || valByKey5 == DBNull.Value)
                            tagId = model.TagToResetAfterSuccRun.GetIntValue();
                        else
                            tagId = Convert.ToInt32(valByKey5);
                        if (tagId == iTID)
                        {
                            bUsed = true;
                            sModelName = model.ModelName.GetStringValue();
                            break;
                        }
                        // Run status is the last field checked. If it misses too, the loop moves
                        // on to the next model with bUsed still false.
                        key = keyPrefix + "ModelRunStatus" + modelId;
                        object valByKey6 = TheProjInfo.thePChangeGroup.GetValByKey(key);
                        if (valByKey6 == null || valByKey6 == DBNull.Value)
                            tagId = model.ModelRunStatus.GetIntValue();
                        else
                            tagId = Convert.ToInt32(valByKey6);
                        if (tagId == iTID)
                        {
                            bUsed = true;
                            sModelName = model.ModelName.GetStringValue();
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A failed conversion of any pending model value ends the scan here. The partial
                // result is discarded and the exception text is returned.
                result = ex.Message + "\r\n" + ex.StackTrace;
            }
            if (result.Length > 0)
            {
                result = result + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }
            return result;
        }

        /// <summary>
        /// Scans the 31 tag-link fields of every variable for iTID and reports the first variable's
        /// Name. An empty return means the scan finished, and only then is bUsed meaningful.
        /// </summary>
        public string TagRefByVar(int iTID, out bool bUsed, out string sVariableName)
        {
            string result = "";
            string key = "";
            string varId = "";
            bUsed = false;
            sVariableName = "";
            try
            {
                int tagId = 0;
                // Slot 0 is never filled. Indexes 1 to 31 line up with the VT-link field-name
                // table, so index n holds the key prefix of the nth link field.
                string[] keyPrefixes = new string[32];
                string vtLinks;
                // GetVTLinks runs first for Variables ordered by Name. On error, the localized
                // message (string.Format with no arguments just returns the resource text) is
                // placed in front of the returned text, and no variable is scanned.
                result = GetVTLinks(AOLSystemHelper.GetOrderIndex("Variables", "Name"), 0, "*", out vtLinks);
                if (result.Length > 0)
                {
                    result = string.Format(Resources.FailedToRetrieveInformationAboutVariableTagLinks) + result;
                }
                else
                {
                    // Each prefix is "Variables_" plus the field name plus "_", so for variable ID
                    // 12 the key of slot n is that prefix followed by "12". The property checks
                    // below pair slot 1 with SourceTag, through slot 31 with WeightTag. The name
                    // table's entries 1 to 31 must stay in that order, or pending edits would be
                    // read for the wrong field.
                    for (int fieldIndex = 1; fieldIndex <= 31; fieldIndex++)
                    {
                        keyPrefixes[fieldIndex] = "Variables_" + AOLConstants.garrVTLinkFldName[fieldIndex] + "_";
                    }
                    foreach (Var variable in TheProjInfo.theVarGroup.dicVar.Values)
                    {
                        varId = variable.VarID.ToString();
                        // Same rule as elsewhere: a null or DBNull pending value falls back to the
                        // saved SourceTag, and any other value goes through Convert.ToInt32.
                        key = keyPrefixes[1] + varId;
                        object valByKey = TheProjInfo.thePChangeGroup.GetValByKey(key);
                        if (valByKey == null || valByKey == DBNull.Value)
                            tagId = variable.SourceTag.GetIntValue();
                        else
                            tagId = Convert.ToInt32(valByKey);
                        if (tagId == iTID)
                        {
                            bUsed = true;
                            sVariableName = variable.Name.GetStringValue();
                            break;
                        }
                        // Slot 2 compares the target tag. From here on the steps repeat with the
                        // next prefix and property, and each one can end the scan.
                        key = keyPrefixes[2] + varId;
                        object valByKey2 = TheProjInfo.thePChangeGroup.GetValByKey(key);
                        if (valByKey2 == null || valByKey2 == DBNull.Value)
                            tagId = variable.TargetTag.GetIntValue();
                        else
                            tagId = Convert.ToInt32(valByKey2);
                        if (tagId == iTID)
                        {
                            bUsed = true;
                            sVariableName = variable.Name.GetStringValue();
                            break;
                        }
                        key = keyPrefixes[3] + varId;
                        object valByKey3 = TheProjInfo.thePChangeGroup.GetValByKey(key);
                        if (valByKey3 == null || valByKey3 == DBNull.Value)
                            tagId = variable.RTOResultsValue.GetIntValue();
                        else
                            tagId = Convert.ToInt32(valByKey3);
                        if (tagId == iTID)
                        {
                            bUsed = true;
                            sVariableName = variable.Name.GetStringValue();
                            break;
                        }
                        key = keyPrefixes[4] + varId;
                        object valByKey4 = TheProjInfo.thePChangeGroup.GetValByKey(key);
                        if (valByKey4 == null || valByKey4 == DBNull.Value)
                            tagId = variable.FullCaseOutTag.GetIntValue();
                        else
                            tagId = Convert.ToInt32(valByKey4);
                        if (tagId == iTID)
                        {
                            bUsed = true;
                            sVariableName = variable.Name.GetStringValue();
                            break;
                        }
                        key = keyPrefixes[5] + varId;
                        object valByKey5 = TheProjInfo.thePChangeGroup.GetValByKey(key);
                        if (valByKey5 == null || valByKey5 == DBNull.Value)
                            tagId = variable.BoundsLower1Tag.GetIntValue();
                        else
                            tagId = Convert.ToInt32(valByKey5);
                        if (tagId == iTID)
                        {
                            bUsed = true;
                            sVariableName = variable.Name.GetStringValue();
                            break;
                        }
                        key = keyPrefixes[6] + varId;
                        object valByKey6 = TheProjInfo.thePChangeGroup.GetValByKey(key);
                        if (valByKey6 == null || valByKey6 == DBNull.Value)
                            tagId = variable.BoundsLower2Tag.GetIntValue();
                        else
                            tagId = Convert.ToInt32(valByKey6);
                        if (tagId == iTID)
                        {
                            bUsed = true;
                            sVariableName = variable.Name.GetStringValue();
                            break;
                        }
                        key = keyPrefixes[7] + varId;
                        object valByKey7 = TheProjInfo.thePChangeGroup.GetValByKey(key);
                        if (valByKey7 == null || valByKey7 == DBNull.Value)
                            tagId = variable.BoundsUpper1Tag.GetIntValue();
                        else
                            tagId = Convert.ToInt32(valByKey7);
                        if (tagId == iTID)
                        {
                            bUsed = true;
                            sVariableName = variable.Name.GetStringValue();
                            break;
                        }
                        key = keyPrefixes[8] + varId;
                        object valByKey8 = TheProjInfo.thePChangeGroup.GetValByKey(key);
                        if (valByKey8 == null || valByKey8 == DBNull.Value)
                            tagId = variable.BoundsUpper2Tag.GetIntValue();
                        else
                            tagId = Convert.ToInt32(valByKey8);
                        if (tagId == iTID)
                        {
                            bUsed = true;
                            sVariableName = variable.Name.GetStringValue();
                            break;
                        }
                        key = keyPrefixes[9] + varId;
                        object valByKey9 = TheProjInfo.thePChangeGroup.GetValByKey(key);
                        // The property for this link is Step_Renamed, while the key uses the name
                        // from the field table at index 9.
                        if (valByKey9 == null || valByKey9 == DBNull.Value)
                            tagId = variable.Step_Renamed.GetIntValue();
                        else
                            tagId = Convert.ToInt32(valByKey9);
                        if (tagId == iTID)
                        {
                            bUsed = true;
                            sVariableName = variable.Name.GetStringValue();
                            break;
                        }
                        key = keyPrefixes[10] + varId;
                        object valByKey10 = TheProjInfo.thePChangeGroup.GetValByKey(key);
                        if (valByKey10 == null || valByKey10 == DBNull.Value)
                            tagId = variable.LookAheadResult.GetIntValue();
                        else
                            tagId = Convert.ToInt32(valByKey10);
                        if (tagId == iTID)
                        {
                            bUsed = true;
                            sVariableName = variable.Name.GetStringValue();
                            break;
                        }
                        key = keyPrefixes[11] + varId;
                        object valByKey11 = TheProjInfo.thePChangeGroup.GetValByKey(key);
                        if (valByKey11 == null || valByKey11 == DBNull.Value)
                            tagId = variable.ShadowPrice.GetIntValue();
                        else
                            tagId = Convert.ToInt32(valByKey11);
                        if (tagId == iTID)
                        {
                            bUsed = true;
                            sVariableName = variable.Name.GetStringValue();
                            break;
                        }
                        key = keyPrefixes[12] + varId;
                        object valByKey12 = TheProjInfo.thePChangeGroup.GetValByKey(key);
                        if (valByKey12 == null || valByKey12 == DBNull.Value)
                            tagId = variable.ActiveConstraint.GetIntValue();
                        else
                            tagId = Convert.ToInt32(valByKey12);
                        if (tagId == iTID)
                        {
                            bUsed = true;
                            sVariableName = variable.Name.GetStringValue();
                            break;
                        }
                        key = keyPrefixes[13] + varId;
                        object valByKey13 = TheProjInfo.thePChangeGroup.GetValByKey(key);
                        if (valByKey13 == null || valByKey13 == DBNull.Value)
                            tagId = variable.RTOResultsMove.GetIntValue();
                        else
                            tagId = Convert.ToInt32(valByKey13);
                        if (tagId == iTID)
                        {
                            bUsed = true;
                            sVariableName = variable.Name.GetStringValue();
                            break;
                        }
                        key = keyPrefixes[14] + varId;
                        object valByKey14 = TheProjInfo.thePChangeGroup.GetValByKey(key);
                        if (valByKey14 == null || valByKey14 == DBNull.Value)
                            tagId = variable.SetPoint.GetIntValue();
                        else
                            tagId = Convert.ToInt32(valByKey14);
                        if (tagId == iTID)
                        {
                            bUsed = true;
                            sVariableName = variable.Name.GetStringValue();
                            break;
                        }
                        key = keyPrefixes[15] + varId;
                        object valByKey15 = TheProjInfo.thePChangeGroup.GetValByKey(key);
                        if (valByKey15 == null || valByKey15 == DBNull.Value)
                            tagId = variable.DMCHigh.GetIntValue();
                        else
                            tagId = Convert.ToInt32(valByKey15);
                        if (tagId == iTID)
                        {
                            bUsed = true;
                            sVariableName = variable.Name.GetStringValue();
                            break;
                        }
                        key = keyPrefixes[16] + varId;
                        object valByKey16 = TheProjInfo.thePChangeGroup.GetValByKey(key);
                        if (valByKey16 == null || valByKey16 == DBNull.Value)
                            tagId = variable.DMCLow.GetIntValue();
                        else
                            tagId = Convert.ToInt32(valByKey16);
                        if (tagId == iTID)
                        {
                            bUsed = true;
                            sVariableName = variable.Name.GetStringValue();
                            break;
                        }
                        key = keyPrefixes[17] + varId;
                        object valByKey17 = TheProjInfo.thePChangeGroup.GetValByKey(key);
                        if (valByKey17 == null || valByKey17 == DBNull.Value)
                            tagId = variable.OptDV.GetIntValue();
                        else
                            tagId = Convert.ToInt32(valByKey17);
                        if (tagId == iTID)
                        {
                            bUsed = true;
                            sVariableName = variable.Name.GetStringValue();
                            break;
                        }
                        key = keyPrefixes[18] + varId;
                        object valByKey18 = TheProjInfo.thePChangeGroup.GetValByKey(key);
                        if (valByKey18 == null || valByKey18 == DBNull.Value)
                            tagId = variable.CtrlDV1.GetIntValue();
                        else
                            tagId = Convert.ToInt32(valByKey18);
                        if (tagId == iTID)
                        {
                            bUsed = true;
                            sVariableName = variable.Name.GetStringValue();
                            break;
                        }
                        key = keyPrefixes[19] + varId;
                        object valByKey19 = TheProjInfo.thePChangeGroup.GetValByKey(key);
                        if (valByKey19 == null || valByKey19 == DBNull.Value)
                            tagId = variable.CtrlDV2.GetIntValue();
                        else
                            tagId = Convert.ToInt32(valByKey19);
                        if (tagId == iTID)
                        {
                            bUsed = true;
                            sVariableName = variable.Name.GetStringValue();
                            break;
                        }
                        key = keyPrefixes[20] + varId;
                        object valByKey20 = TheProjInfo.thePChangeGroup.GetValByKey(key);
                        if (valByKey20 == null || valByKey20 == DBNull.Value)
                            tagId = variable.CtrlDV3.GetIntValue();
                        else
                            tagId = Convert.ToInt32(valByKey20);
                        if (tagId == iTID)
                        {
                            bUsed = true;
                            sVariableName = variable.Name.GetStringValue();
                            break;
                        }
                        key = keyPrefixes[21] + varId;
                        object valByKey21 = TheProjInfo.thePChangeGroup.GetValByKey(key);
                        if (valByKey21 == null || valByKey21 == DBNull.Value)
                            tagId = variable.ImplementFlag.GetIntValue();
                        else
                            tagId = Convert.ToInt32(valByKey21);
                        if (tagId == iTID)
                        {
                            bUsed = true;
                            sVariableName = variable.Name.GetStringValue();
                            break;
                        }
                        key = keyPrefixes[22] + varId;
                        object valByKey22 = TheProjInfo.thePChangeGroup.GetValByKey(key);
                        if (valByKey22 == null || valByKey22 == DBNull.Value)
                            tagId = variable.ImplementMove.GetIntValue();
                        else
                            tagId = Convert.ToInt32(valByKey22);
                        if (tagId == iTID)
                        {
                            bUsed = true;
                            sVariableName = variable.Name.GetStringValue();
                            break;
                        }
                        key = keyPrefixes[23] + varId;
                        object valByKey23 = TheProjInfo.thePChangeGroup.GetValByKey(key);
                        if (valByKey23 == null || valByKey23 == DBNull.Value)
                            tagId = variable.ImplementTarget.GetIntValue();
                        else
                            tagId = Convert.ToInt32(valByKey23);
                        if (tagId == iTID)
                        {
                            bUsed = true;
                            sVariableName = variable.Name.GetStringValue();
                            break;
                        }
                        key = keyPrefixes[24] + varId;
                        object valByKey24 = TheProjInfo.thePChangeGroup.GetValByKey(key);
                        if (valByKey24 == null || valByKey24 == DBNull.Value)
                            tagId = variable.StartPosition.GetIntValue();
                        else
                            tagId = Convert.ToInt32(valByKey24);
                        if (tagId == iTID)
                        {
                            bUsed = true;
                            sVariableName = variable.Name.GetStringValue();
                            break;
                        }
                        key = keyPrefixes[25] + varId;
                        object valByKey25 = TheProjInfo.thePChangeGroup.GetValByKey(key);
                        if (valByKey25 == null || valByKey25 == DBNull.Value)
                            tagId = variable.CtrlLastRunTime1.GetIntValue();
                        else
                            tagId = Convert.ToInt32(valByKey25);
                        if (tagId == iTID)
                        {
                            bUsed = true;
                            sVariableName = variable.Name.GetStringValue();
                            break;
                        }
                        key = keyPrefixes[26] + varId;
                        object valByKey26 = TheProjInfo.thePChangeGroup.GetValByKey(key);
                        if (valByKey26 == null || valByKey26 == DBNull.Value)
                            tagId = variable.CtrlLastRunTime2.GetIntValue();
                        else
                            tagId = Convert.ToInt32(valByKey26);
                        if (tagId == iTID)
                        {
                            bUsed = true;
                            sVariableName = variable.Name.GetStringValue();
                            break;
                        }
                        key = keyPrefixes[27] + varId;
                        object valByKey27 = TheProjInfo.thePChangeGroup.GetValByKey(key);
                        if (valByKey27 == null || valByKey27 == DBNull.Value)
                            tagId = variable.CtrlLastUpdateTime1.GetIntValue();
                        else
                            tagId = Convert.ToInt32(valByKey27);
                        if (tagId == iTID)
                        {
                            bUsed = true;
                            sVariableName = variable.Name.GetStringValue();
                            break;
                        }
                        key = keyPrefixes[28] + varId;
                        object valByKey28 = TheProjInfo.thePChangeGroup.GetValByKey(key);
                        if (valByKey28 == null || valByKey28 == DBNull.Value)
                            tagId = variable.CtrlLastUpdateTime2.GetIntValue();
                        else
                            tagId = Convert.ToInt32(valByKey28);
                        if (tagId == iTID)
                        {
                            bUsed = true;
                            sVariableName = variable.Name.GetStringValue();
                            break;
                        }
                        key = keyPrefixes[29] + varId;
                        object valByKey29 = TheProjInfo.thePChangeGroup.GetValByKey(key);
                        if (valByKey29 == null || valByKey29 == DBNull.Value)
                            tagId = variable.DMCPUpdateFlag.GetIntValue();
                        else
                            tagId = Convert.ToInt32(valByKey29);
                        if (tagId == iTID)
                        {
                            bUsed = true;
                            sVariableName = variable.Name.GetStringValue();
                            break;
                        }
                        key = keyPrefixes[30] + varId;
                        object valByKey30 = TheProjInfo.thePChangeGroup.GetValByKey(key);
                        if (valByKey30 == null || valByKey30 == DBNull.Value)
                            tagId = variable.AltSourceTag.GetIntValue();
                        else
                            tagId = Convert.ToInt32(valByKey30);
                        if (tagId == iTID)
                        {
                            bUsed = true;
                            sVariableName = variable.Name.GetStringValue();
                            break;
                        }
                        key = keyPrefixes[31] + varId;
                        object valByKey31 = TheProjInfo.thePChangeGroup.GetValByKey(key);
                        if (valByKey31 == null || valByKey31 == DBNull.Value)
                            tagId = variable.WeightTag.GetIntValue();
                        else
                            tagId = Convert.ToInt32(valByKey31);
                        // Last slot. If no slot of any variable matches, bUsed stays false and
                        // sVariableName stays empty.
                        if (tagId == iTID)
                        {
                            bUsed = true;
                            sVariableName = variable.Name.GetStringValue();
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A conversion failure on any pending value stops the scan. bUsed is false at this
                // point, because a match always exits the loop before another conversion.
                result = ex.Message + "\r\n" + ex.StackTrace;
            }
            if (result.Length > 0)
            {
                result = result + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }
            return result;
        }

        /// <summary>
        /// Checks whether iTID appears in any grid row on a form. Only grids are examined, so
        /// sUsedBy is either empty or the literal "Grid", and the FormName the query selects is not
        /// returned.
        /// </summary>
        public string TagRefByForm(int iTID, out bool bUsed, out string sUsedBy)
        {
            string result = "";
            DataTable rs = null;
            bUsed = false;
            sUsedBy = "";
            try
            {
                string value = iTID.ToString();
                // GridRow joins GridDisplay on GridID, and GridDisplay joins Forms on FID. The tag
                // ID is an int turned into text, so the filter holds only digits and possibly a
                // minus sign.
                string cliSQL = "SELECT FormName FROM GridRow INNER JOIN (GridDisplay INNER JOIN FORMS ON GridDisplay.FID = Forms.FID) ON GridRow.GridID = GridDisplay.GridID WHERE GridRow.TID = " + value;
                result = m_TheConfigObj.GetCliRS(Pw, cliSQL, out rs);
                // Any returned row counts as used. A query error leaves bUsed false and is
                // returned after the routine name is appended.
                if (result.Length <= 0 && rs.Rows.Count > 0)
                {
                    bUsed = true;
                    sUsedBy = "Grid";
                }
            }
            catch (Exception ex)
            {
                result = ex.Message + "\r\n" + ex.StackTrace;
            }
            // Cleanup sits outside the try, so the table is cleared and disposed whether the query
            // succeeded, reported an error or threw.
            if (rs != null)
            {
                rs.Clear();
                rs.Dispose();
                rs = null;
            }
            if (result.Length > 0)
            {
                result = result + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }
            return result;
        }

        /// <summary>
        /// Finds whether unit type row iUnitRow is referenced, first by tags and then by model
        /// variables. sMessage names the first referencing tag, or the variable and its model. It
        /// stays empty when nothing refers to the type or a query fails.
        /// </summary>
        public string UnitsTypeInUse(string sUTName, int iUnitRow, out string sMessage)
        {
            string result = "";
            DataTable rs = null;
            sMessage = "";
            try
            {
                string value = iUnitRow.ToString();
                // TOP 1 is enough, because only one example is needed for the message.
                string cliSQL = "SELECT TOP 1 TagName FROM Tags WHERE UnitType =" + value;
                result = m_TheConfigObj.GetCliRS(Pw, cliSQL, out rs);
                if (result.Length == 0)
                {
                    if (rs.Rows.Count > 0)
                    {
                        // A tag hit ends the check, and the variable query is not run.
                        sMessage = string.Format(Resources.IsAtLeastReferencedBy, sUTName, rs.Rows[0]["TagName"].ToString());
                    }
                    else
                    {
                        // The tag result is released before rs is reused. Otherwise the first
                        // table would be dropped without being disposed when the second query
                        // assigns rs.
                        if (rs != null)
                        {
                            rs.Clear();
                            rs.Dispose();
                            rs = null;
                        }
                        // Variables are joined to Models on MID so the message can name the model.
                        // This runs only when no tag uses the type.
                        cliSQL = "SELECT TOP 1 ModelName, Name FROM Variables INNER JOIN Models ON Variables.MID = Models.MID WHERE VarUnitsType =" + value;
                        result = m_TheConfigObj.GetCliRS(Pw, cliSQL, out rs);
                        // An error from the second query is kept in result and returned. sMessage
                        // stays empty in that case.
                        if (result.Length <= 0 && rs.Rows.Count > 0)
                        {
                            // Example: a type that no tag uses, but that variable P1 in model M2
                            // uses, gives the IsAtLeastReferencedByIn text filled with the type
                            // name, P1 and M2.
                            sMessage = string.Format(Resources.IsAtLeastReferencedByIn, sUTName, rs.Rows[0]["Name"].ToString(), rs.Rows[0]["ModelName"]);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                result = ex.Message + "\r\n" + ex.StackTrace;
            }
            // Final cleanup covers whichever table rs holds at this point, from the first or the
            // second query.
            if (rs != null)
            {
                rs.Clear();
                rs.Dispose();
                rs = null;
            }
            if (result.Length > 0)
            {
                result = result + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }
            return result;
        }

        /// <summary>
        /// Same two-stage check as for unit types, but for one unit column. A tag counts when the
        /// unit is its source or its display unit, and a variable counts when it is its
        /// VariableUnits.
        /// </summary>
        public string UnitsInUse(string sUName, int iUnitCol, out string sMessage)
        {
            string result = "";
            DataTable rs = null;
            sMessage = "";
            try
            {
                string value = iUnitCol.ToString();
                // The same number appears in both conditions, so a tag that uses the unit in
                // either role is found.
                string cliSQL = "SELECT TOP 1 TagName FROM Tags WHERE SourceUnits =" + value + " OR DisplayUnits = " + value;
                result = m_TheConfigObj.GetCliRS(Pw, cliSQL, out rs);
                if (result.Length == 0)
                {
                    if (rs.Rows.Count > 0)
                    {
                        // The first matching tag ends the check, with a message naming sUName and
                        // that tag.
                        sMessage = string.Format(Resources.IsAtLeastReferencedBy, sUName, rs.Rows[0]["TagName"].ToString());
                    }
                    else
                    {
                        if (rs != null)
                        {
                            rs.Clear();
                            rs.Dispose();
                            rs = null;
                        }
                        // Runs only when no tag uses the unit, after the tag table has been
                        // released.
                        cliSQL = "SELECT TOP 1 ModelName, Name FROM Variables INNER JOIN Models ON Variables.MID = Models.MID WHERE VariableUnits =" + value;
                        result = m_TheConfigObj.GetCliRS(Pw, cliSQL, out rs);
                        if (result.Length <= 0 && rs.Rows.Count > 0)
                        {
                            // Both column values are converted to text before they go into the
                            // IsAtLeastReferencedByIn message.
                            sMessage = string.Format(Resources.IsAtLeastReferencedByIn, sUName, rs.Rows[0]["Name"].ToString(), rs.Rows[0]["ModelName"].ToString());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                result = ex.Message + "\r\n" + ex.StackTrace;
            }
            if (rs != null)
            {
                rs.Clear();
                rs.Dispose();
                rs = null;
            }
            if (result.Length > 0)
            {
                result = result + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }
            return result;
        }

        /// <summary>
        /// Sets bRet when any tag's formula, taking a pending edit first, is judged protected by
        /// EncryptUtils.isProtectedFormula. The first protected formula stops the loop, and bRet
        /// stays false when none is found or loading fails.
        /// </summary>
        public string HasProtectedFormula(out bool bRet)
        {
            string result = "";
            string keyPrefix = "";
            string formulaCaption = "";
            string key = "";
            string formula = "";
            string tagId = "";
            object value = null;
            bRet = false;
            try
            {
                // GetFormula runs first for Tags ordered by TagName, with 127 and "*" passed
                // through. Its caption output is not used here, and an error from it skips the
                // scan.
                result = GetFormula(AOLSystemHelper.GetOrderIndex("Tags", "TagName"), 127, "*", out formulaCaption);
                if (result.Length == 0)
                {
                    keyPrefix = "Tags_Formula_";
                    foreach (Tag tag in TheProjInfo.theTagGroup.dicTag.Values)
                    {
                        // The pending formula key is "Tags_Formula_" plus TID, for example
                        // "Tags_Formula_5" for tag 5.
                        tagId = tag.TID.ToString();
                        key = keyPrefix + tagId;
                        value = TheProjInfo.thePChangeGroup.GetValByKey(key);
                        // DBNull selects the saved formula. Any other value from the change group
                        // is turned into text and tested as the formula.
                        if (value == DBNull.Value)
                            formula = tag.Formula.GetStringValue();
                        else
                            formula = value.ToString();
                        // The test is done by EncryptUtils alone. This method only stops at the
                        // first formula it flags.
                        if (EncryptUtils.isProtectedFormula(formula))
                        {
                            bRet = true;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                result = ex.Message + "\r\n" + ex.StackTrace;
            }
            if (result.Length > 0)
            {
                result = result + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }
            return result;
        }

        /// <summary>
        /// Builds a list in sRet of every tag link of one variable, found by model ID iMID and
        /// variable name. Entries appear as "!Field:TagName" pairs in field-table order, and fields
        /// with a tag ID of 0 or below are left out.
        /// </summary>
        public string GetMapStr(int iMID, string sVarName, out string sRet)
        {
            string result = "";
            string key = "";
            string varId = "";
            string keySuffix = "";
            int tagId = 0;
            string vtLinks = "";
            object value = null;
            TagGroup theTagGroup = null;
            PChangeGroup thePChangeGroup = null;
            Var variable = null;
            string propName = "";
            string tagName = "";
            sRet = "";
            try
            {
                // GetVTLinks runs first. On error, the localized message is placed in front of the
                // returned text, and sRet stays empty.
                result = GetVTLinks(AOLSystemHelper.GetOrderIndex("Variables", "Name"), 0, "*", out vtLinks);
                if (result.Length > 0)
                {
                    result = string.Format(Resources.FailedToRetrieveInformationAboutVariableTagMaps) + result;
                }
                else
                {
                    theTagGroup = TheProjInfo.theTagGroup;
                    thePChangeGroup = TheProjInfo.thePChangeGroup;
                    // An empty ID means no variable with that name exists in model iMID. The
                    // localized message is returned and nothing is collected.
                    varId = TheProjInfo.theVarGroup.GetVIDByName(sVarName, iMID);
                    if (varId.Length == 0)
                    {
                        result = Resources.FailedToRetrieveVariableIDForGivenModelIDAndVariableName;
                    }
                    else
                    {
                        // The ID came from the same variable group, so the direct dictionary read
                        // is expected to find the entry.
                        variable = TheProjInfo.theVarGroup.dicVar[varId];
                        keySuffix = "_" + varId;
                        for (int fieldIndex = 1; fieldIndex <= 31; fieldIndex++)
                        {
                            // The pending-change key is "Variables_" + field name + "_" + ID.
                            key = "Variables_" + AOLConstants.garrVTLinkFldName[fieldIndex] + keySuffix;
                            value = thePChangeGroup.GetValByKey(key);
                            // When no edit is pending, the saved value is read by property name
                            // through GetProp, which returns an error string. A failure there
                            // stops the loop, and sRet keeps the pairs already built.
                            if (value == null || value == DBNull.Value)
                            {
                                propName = AOLConstants.garrVTLinkFldName[fieldIndex];
                                // The table's STEP entry (matched in any case) maps to the
                                // Step_Renamed property. Every other name is used as the property
                                // name unchanged.
                                if (propName.Equals("STEP", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    propName = "Step_Renamed";
                                }
                                result = variable.GetProp(propName, out value);
                                if (result.Length > 0)
                                    break;
                            }
                            // The value, pending or saved, is unboxed with a direct int cast, so
                            // it must be a boxed int. A boxed long or a string throws
                            // InvalidCastException, which is returned as the error text.
                            tagId = (int)value;
                            // The tag name is looked up even for unlinked fields. An error from
                            // the lookup stops the loop like a GetProp error.
                            result = theTagGroup.GetTagNameByTID(tagId.ToString(), out tagName);
                            if (result.Length > 0)
                                break;
                            if (tagId > 0)
                            {
                                // Example: if only fields A and B link to tags T1 and T2, sRet
                                // ends as "!A:T1!B:T2", with a leading "!" and no trailing one.
                                sRet = sRet + "!" + AOLConstants.garrVTLinkFldName[fieldIndex] + ":" + tagName;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                result = ex.Message + "\r\n" + ex.StackTrace;
            }
            if (result.Length > 0)
            {
                result = result + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }
            return result;
        }

        /// <summary>
        /// Validates a new unit name only when sFieldName is "Name", in any case. For any other
        /// field it returns an empty string, which callers read as accepted.
        /// </summary>
        public string CheckUnitName(string sFieldName, short iUnitRow, string sNewUName)
        {
            string result = "";
            int iCount = 0;
            try
            {
                if (sFieldName.Equals("Name", StringComparison.InvariantCultureIgnoreCase))
                {
                    string cliSQL;
                    // A name of 49 or more characters is rejected, so 48 is the longest accepted.
                    // The message is filled with 49.
                    if (sNewUName.Length >= 49)
                    {
                        string format = Resources.UnitsNameExceedsTheMaximumLengthOf;
                        short maxLength = 49;
                        result = string.Format(format, maxLength.ToString());
                    }
                    else if (sNewUName.Length == 0)
                    {
                        // Only Length is tested, so an empty name is refused here, while a name
                        // made only of spaces passes on to the duplicate check.
                        result = Resources.BlankUnitsNameIsNotAllowed;
                    }
                    else
                    {
                        // Single quotes are doubled, so a name such as it's goes into the SQL as
                        // 'it''s'. Uniqueness is checked only within unit type iUnitRow, so the
                        // same name under another type is allowed.
                        cliSQL = "SELECT COUNT(*) As MyCount FROM Units WHERE TypeID=" + iUnitRow + " AND Name = '" + sNewUName.Replace("'", "''") + "'";
                        result = m_TheConfigObj.CountRs(Pw, cliSQL, out iCount);
                        // An error from CountRs is returned as it is. A count above zero becomes
                        // the "already exists" message.
                        if (result.Length == 0 && iCount > 0)
                        {
                            result = string.Format(Resources.UnitsNameAlreadyExists, sNewUName);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                result = ex.Message + "\r\n" + ex.StackTrace;
            }
            if (result.Length > 0)
            {
                result = result + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }
            return result;
        }

        /// <summary>
        /// Unlike its neighbours, this method returns the answer itself and throws on failure. The
        /// exception message holds the error text with the routine name appended.
        /// </summary>
        public bool HasTag()
        {
            string result = "";
            bool hasTag = false;
            try
            {
                // GetTagList(false) must succeed before the tag dictionary is read. Its error
                // string makes the method throw instead of returning false.
                result = GetTagList(false);
                if (result.Length == 0)
                {
                    // True only when dicTag holds at least one tag after the list call.
                    hasTag = TheProjInfo.theTagGroup.dicTag.Count > 0;
                }
            }
            catch (Exception ex)
            {
                result = ex.Message + "\r\n" + ex.StackTrace;
            }
            if (result.Length > 0)
            {
                result = result + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
                // A new Exception wraps the text, so callers get the message but not the original
                // exception type.
                throw new Exception(result);
            }
            return hasTag;
        }

        /// <summary>
        /// Runs GetVarList first and passes sMName and sVName to TheProjInfo.ValidateVarName only
        /// when the list call returns no error. sVNameOut is what that call gives back, or empty
        /// when the list call fails.
        /// </summary>
        public string ValidateVarName(string sMName, string sVName, out string sVNameOut)
        {
            string result = "";
            sVNameOut = "";
            try
            {
                result = GetVarList();
                if (result.Length == 0)
                {
                    // The validator's own result, empty or a message, becomes this method's
                    // result, and a non-empty one gets the routine name appended.
                    result = TheProjInfo.ValidateVarName(sMName, sVName, out sVNameOut);
                }
            }
            catch (Exception ex)
            {
                result = ex.Message + "\r\n" + ex.StackTrace;
            }
            if (result.Length > 0)
            {
                result = result + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }
            return result;
        }

        /// <summary>
        /// Same pattern for tags: GetTagList(false) must return empty before theTagGroup validates
        /// sTagName and fills sTagNameOut.
        /// </summary>
        public string ValidateTagName(string sTagName, out string sTagNameOut)
        {
            string result = "";
            sTagNameOut = "";
            try
            {
                result = GetTagList(false);
                if (result.Length == 0)
                {
                    result = TheProjInfo.theTagGroup.ValidateTagName(sTagName, out sTagNameOut);
                }
            }
            catch (Exception ex)
            {
                result = ex.Message + "\r\n" + ex.StackTrace;
            }
            if (result.Length > 0)
            {
                result = result + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }
            return result;
        }

        /// <summary>
        /// Same pattern for units: GetCustomUnits must succeed before theUnitsGroup checks sUName.
        /// iUOMPurpose and iUnitRow are passed through unchanged.
        /// </summary>
        public string ValidateUnitsNameByAppType(UOMPurposeEnum iUOMPurpose, int iUnitRow, string sUName, out string sUNameOut)
        {
            string result = "";
            sUNameOut = "";
            try
            {
                result = GetCustomUnits();
                if (result.Length == 0)
                {
                    result = TheProjInfo.theUnitsGroup.ValidateUnitsNameByAppType(iUOMPurpose, iUnitRow, sUName, out sUNameOut);
                }
            }
            catch (Exception ex)
            {
                result = ex.Message + "\r\n" + ex.StackTrace;
            }
            if (result.Length > 0)
            {
                result = result + "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }
            return result;
        }
    }
}
