/*
 * Clears references to records that no longer exist, working in two ways.
 * CleanDanglingTagReferenceInSections compares the sections in memory with the loaded tag group
 * and sends one parameterised UPDATE per bad field. ConfigDBConsistencyCheck runs the nine SQL
 * checks of GetConsistencyChecks by position: it counts bad rows, and with bDoFix it runs the
 * check's fix commands. Both pass local time stamps by ref to ExecuteCommand and, after a
 * successful fix, set the database change time stamp and the input-changed flag once. Progress and
 * errors of the check go to the callback agent's message queue through Report.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace AOLUtils
{
    public partial class ClientAppContent
    {
        #region Dangling references
        /// <summary>
        /// Clears the section tag fields (SwitchTag, SolutionSSD, RampSSD) that refer to a tag no
        /// longer in xTagGroup; bChanged tells whether the Sections table was changed.
        /// </summary>
        public string CleanDanglingTagReferenceInSections(IAOLConfig xConfig, TagGroup xTagGroup, SectionsGroup xSectionsGroup, out bool bChanged)
        {
            string sErr = "";
            bChanged = false;
            try
            {
                // One entry per dangling field: the SQL text and its parameter values.
                List<KeyValuePair<string, object[]>> lstCmd = new List<KeyValuePair<string, object[]>>();
                foreach (Sections xSection in xSectionsGroup.dicSections.Values)
                {
                    // For example, section 7 with SwitchTag 42, where dicTag has no key "42", adds
                    // "UPDATE Sections SET [SwitchTag]=0 WHERE ID=@p0" with 7. A field of 0 or
                    // less is skipped.
                    AddDanglingSectionFix(lstCmd, xTagGroup, xSection.ID, "SwitchTag", xSection.SwitchTag.GetIntValue());
                    AddDanglingSectionFix(lstCmd, xTagGroup, xSection.ID, "SolutionSSD", xSection.SolutionSSD.GetIntValue());
                    AddDanglingSectionFix(lstCmd, xTagGroup, xSection.ID, "RampSSD", xSection.RampSSD.GetIntValue());
                }
                // Nothing dangling: no server call is made, bChanged stays false and the result is
                // "".
                if (lstCmd.Count == 0) goto Cleanup;

                // the Sections time stamp is raised on the server and not locally, so the next read takes the new rows
                short[] arrIndex = new short[] { AOLSystemHelper.GetCfgTimeStampIndex("Sections") };
                double[] arrTimestamp = new double[] { AOLSystemHelper.GetCfgTimeStampByIndex(arrIndex[0]) };
                foreach (KeyValuePair<string, object[]> kvCmd in lstCmd)
                {
                    // Commands run one by one, and a failure stops the rest. Earlier updates stay
                    // applied, and bChanged is already true if any of them succeeded.
                    sErr = xConfig.ExecuteCommand(Pw, kvCmd.Key, kvCmd.Value, true, ref arrIndex, ref arrTimestamp);
                    if (sErr.Length > 0) goto Cleanup;
                    bChanged = true;
                }
                // The change time stamp and the input flag are set only after every command
                // succeeded.
                sErr = xConfig.SetConfigDBChangeTimeStamp();
                if (sErr.Length > 0) goto Cleanup;
                sErr = SetInputChangedFlag();
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
        Cleanup:
            return AddRoutine(sErr, MethodBase.GetCurrentMethod());
        }

        private static void AddDanglingSectionFix(List<KeyValuePair<string, object[]>> lstCmd, TagGroup xTagGroup, int iSectionID, string sField, int iTID)
        {
            // dicTag is keyed by the TID as a string, so the integer is converted before the
            // lookup.
            if (iTID > 0 && !xTagGroup.dicTag.ContainsKey(iTID.ToString()))
                lstCmd.Add(new KeyValuePair<string, object[]>("UPDATE Sections SET [" + sField + "]=0 WHERE ID=@p0", new object[] { iSectionID }));
        }
        #endregion

        #region Configuration database consistency check
        /// <summary>One check: what it looks for, the condition on its table, and the time-stamp keys of the fields a fix changes.</summary>
        private class ConsistencyCheck
        {
            /// <summary>
            /// Heads the progress line for this check.
            /// </summary>
            public string Title;
            public string Table;
            /// <summary>
            /// SQL WHERE text. It is used both to count the bad rows in Table and, in most checks,
            /// again inside FixCommands.
            /// </summary>
            public string Condition;
            /// <summary>
            /// Run in order; the first that fails ends the whole run.
            /// </summary>
            public string[] FixCommands;
            /// <summary>
            /// Keys turned into time-stamp indices for the fix. Null means the run-sequences index
            /// set is used instead.
            /// </summary>
            public string[] TimestampKeys;
        }

        /// <summary>
        /// For example, DanglingTag("InitTag") gives "([InitTag]&lt;&gt;0 AND [InitTag] NOT IN
        /// (SELECT TID FROM Tags))", with 0 meaning no reference.
        /// </summary>
        private static string DanglingTag(string sField)
        {
            return "([" + sField + "]<>0 AND [" + sField + "] NOT IN (SELECT TID FROM Tags))";
        }

        private static string FixDanglingTag(string sTable, string sField)
        {
            return "UPDATE " + sTable + " SET [" + sField + "]=0 WHERE " + DanglingTag(sField);
        }

        /// <summary>The checks, in the order of arrSelected.</summary>
        private static List<ConsistencyCheck> GetConsistencyChecks()
        {
            // The order of the Add calls is the index into arrSelected and
            // arrNumberOfInstancenFound, so inserting a check shifts every later one.
            List<ConsistencyCheck> lst = new List<ConsistencyCheck>();
            string[] arrTagLink = { "SSOutputTag", "AverageTag", "InitTag", "OverrideTag" };
            string[] arrSectionLink = { "SwitchTag", "SolutionSSD", "RampSSD" };
            List<string> lstVarLink = new List<string>();
            // Index 0 of garrVTLinkFldName is skipped, and so are empty names.
            for (int i = 1; i < AOLConstants.garrVTLinkFldName.Length; i++)
            {
                if (!string.IsNullOrEmpty(AOLConstants.garrVTLinkFldName[i])) lstVarLink.Add(AOLConstants.garrVTLinkFldName[i]);
            }

            lst.Add(new ConsistencyCheck
            {
                Title = "Tags assigned to a section that does not exist",
                Table = "Tags",
                Condition = "Section<>0 AND Section NOT IN (SELECT ID FROM Sections)",
                FixCommands = new[] { "UPDATE Tags SET Section=0 WHERE Section<>0 AND Section NOT IN (SELECT ID FROM Sections)" },
                TimestampKeys = new[] { "Tags_Section" }
            });
            // The count ORs the three fields, but each fix command clears only its own field,
            // leaving valid references in the same row.
            lst.Add(new ConsistencyCheck
            {
                Title = "Sections referring to a tag that does not exist",
                Table = "Sections",
                Condition = string.Join(" OR ", Array.ConvertAll(arrSectionLink, DanglingTag)),
                FixCommands = Array.ConvertAll(arrSectionLink, f => FixDanglingTag("Sections", f)),
                TimestampKeys = new[] { "Sections" }
            });
            lst.Add(new ConsistencyCheck
            {
                Title = "Tags referring to a tag that does not exist",
                Table = "Tags",
                Condition = string.Join(" OR ", Array.ConvertAll(arrTagLink, DanglingTag)),
                FixCommands = Array.ConvertAll(arrTagLink, f => FixDanglingTag("Tags", f)),
                TimestampKeys = Array.ConvertAll(arrTagLink, f => "Tags_" + f)
            });
            // Orphan variables are deleted, not reset.
            lst.Add(new ConsistencyCheck
            {
                Title = "Variables of a model that does not exist",
                Table = "Variables",
                Condition = "MID NOT IN (SELECT MID FROM Models)",
                FixCommands = new[] { "DELETE FROM Variables WHERE MID NOT IN (SELECT MID FROM Models)" },
                TimestampKeys = new[] { "Variable_Deleted" }
            });
            // "1=0" keeps the count query valid when there are no link fields: it counts 0 rows
            // and nothing is fixed.
            lst.Add(new ConsistencyCheck
            {
                Title = "Variables linked to a tag that does not exist",
                Table = "Variables",
                Condition = lstVarLink.Count == 0 ? "1=0" : string.Join(" OR ", lstVarLink.ConvertAll(DanglingTag)),
                FixCommands = lstVarLink.ConvertAll(f => FixDanglingTag("Variables", f)).ToArray(),
                TimestampKeys = lstVarLink.ConvertAll(f => "Variables_" + f).ToArray()
            });
            lst.Add(new ConsistencyCheck
            {
                Title = "Signals referring to a tag that does not exist",
                Table = "SigTIDs",
                Condition = DanglingTag("TID"),
                FixCommands = new[] { FixDanglingTag("SigTIDs", "TID") },
                TimestampKeys = new[] { "SigTIDs" }
            });
            lst.Add(new ConsistencyCheck
            {
                Title = "Model signals referring to a model or tag that does not exist",
                Table = "SigTIDMIDs",
                Condition = "MID NOT IN (SELECT MID FROM Models) OR " + DanglingTag("TID"),
                FixCommands = new[] { "DELETE FROM SigTIDMIDs WHERE MID NOT IN (SELECT MID FROM Models) OR " + DanglingTag("TID") },
                TimestampKeys = new[] { "SigTIDMIDs" }
            });
            // TimestampKeys null makes the fix use the shared run-sequences index set.
            lst.Add(new ConsistencyCheck
            {
                Title = "Run sequences of a model that does not exist",
                Table = "RunSequences",
                Condition = "MID NOT IN (SELECT MID FROM Models)",
                FixCommands = new[] { "DELETE FROM RunSequences WHERE MID NOT IN (SELECT MID FROM Models)" },
                TimestampKeys = null
            });
            lst.Add(new ConsistencyCheck
            {
                Title = "Result sets of a data-conditioning run that does not exist",
                Table = "ResultSets",
                Condition = "DCRunID<>0 AND DCRunID NOT IN (SELECT DCRunID FROM DCRuns)",
                FixCommands = new[] { "UPDATE ResultSets SET DCRunID=0 WHERE DCRunID<>0 AND DCRunID NOT IN (SELECT DCRunID FROM DCRuns)" },
                TimestampKeys = new[] { "ResultSets_DCRunID" }
            });
            return lst;
        }

        /// <summary>
        /// Messages are dropped when there is no agent or no queue.
        /// </summary>
        private static void Report(ICallBackAgent xCallBackAgent, string sLine)
        {
            if (xCallBackAgent != null && xCallBackAgent.MessageQueue != null)
                xCallBackAgent.MessageQueue.Enqueue(sLine);
        }

        /// <summary>
        /// Checks the configuration database of project sProjectName for references to records that
        /// do not exist. arrSelected chooses the checks (see GetConsistencyChecks); arrNumberOfInstancenFound
        /// gets the number of bad records each check found. With bDoFix the bad references are cleared
        /// (or the orphan records deleted). Progress goes to the callback agent's message queue.
        /// </summary>
        public string ConfigDBConsistencyCheck(string sProjectName, IAOLConfig xConfig, string sPw, string sClientFolder,
            IAOLMessageBox xAOLMessageBox, ICallBackAgent xCallBackAgent, bool[] arrSelected, bool bDoFix, out int[] arrNumberOfInstancenFound)
        {
            string sErr = "";
            List<ConsistencyCheck> lstCheck = GetConsistencyChecks();
            bool bFixed = false;
            // One slot per check; checks not selected keep 0.
            arrNumberOfInstancenFound = new int[lstCheck.Count];
            try
            {
                Report(xCallBackAgent, "Consistency check of the configuration database of project " + sProjectName);
                for (int i = 0; i < lstCheck.Count; i++)
                {
                    // A null or short arrSelected skips the checks it does not cover.
                    if (arrSelected == null || i >= arrSelected.Length || !arrSelected[i]) continue;
                    ConsistencyCheck xCheck = lstCheck[i];
                    int iCount;

                    // For example, the SigTIDs check counts with "SELECT COUNT(*) As MyCount FROM
                    // SigTIDs WHERE ([TID]<>0 AND [TID] NOT IN (SELECT TID FROM Tags))".
                    sErr = xConfig.CountRs(sPw, "SELECT COUNT(*) As MyCount FROM " + xCheck.Table + " WHERE " + xCheck.Condition, out iCount);
                    if (sErr.Length > 0) goto Cleanup;
                    arrNumberOfInstancenFound[i] = iCount;
                    Report(xCallBackAgent, (i + 1).ToString() + ". " + xCheck.Title + ": " + iCount.ToString());
                    // Without bDoFix, only counts are gathered and reported.
                    if (iCount == 0 || !bDoFix) continue;

                    short[] arrIndex;
                    if (xCheck.TimestampKeys == null)
                    {
                        // The clone keeps any change made through ref arrIndex away from the
                        // shared static array.
                        arrIndex = (short[])AOLSystemHelper.m_arrRunSequencesCfgTimeStampIndex.Clone();
                    }
                    else
                    {
                        arrIndex = new short[xCheck.TimestampKeys.Length];
                        for (int k = 0; k < arrIndex.Length; k++) arrIndex[k] = AOLSystemHelper.GetCfgTimeStampIndex(xCheck.TimestampKeys[k]);
                    }
                    double[] arrTimestamp = new double[arrIndex.Length];
                    // Current local stamps for those indices, which are passed by ref with each
                    // fix command.
                    sErr = AOLSystemHelper.GetCfgTimeStampsByIndices(arrIndex, ref arrTimestamp);
                    if (sErr.Length > 0) goto Cleanup;

                    // time stamps are raised on the server only, so the next reads fetch the fixed rows
                    foreach (string sCmd in xCheck.FixCommands)
                    {
                        sErr = xConfig.ExecuteCommand(sPw, sCmd, true, ref arrIndex, ref arrTimestamp);
                        if (sErr.Length > 0) goto Cleanup;
                    }
                    bFixed = true;
                    Report(xCallBackAgent, "   fixed.");
                }

                // The change time stamp and the input flag are set once, after all selected
                // checks, and only if something was fixed.
                if (bFixed)
                {
                    sErr = xConfig.SetConfigDBChangeTimeStamp();
                    if (sErr.Length > 0) goto Cleanup;
                    sErr = SetInputChangedFlag();
                }
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
        Cleanup:
            if (sErr.Length > 0) Report(xCallBackAgent, sErr);
            return AddRoutine(sErr, MethodBase.GetCurrentMethod());
        }
        #endregion
    }
}
