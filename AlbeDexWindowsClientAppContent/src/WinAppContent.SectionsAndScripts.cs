/*
 * Applies bulk and single edits to the configuration database and reports each outcome as an error
 * string that is empty on success. The three list-driven tag updates all follow the same path:
 * they empty the staging table textTags, write a format file and a semicolon-separated data file
 * into the configured work folder, and BULK INSERT the data into textTags. They then confirm the
 * row count and apply the values to Tags with a join UPDATE. The section methods change the
 * Sections table first and touch the in-memory sections group only after the database step. Most
 * of the remaining methods delegate to m_TheConfigObj and then set the config change time stamp
 * and write a change-log entry. Every method that fails appends a "Routine=" suffix naming the
 * class and the method signature.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Diagnostics;
using AOLUtils;

namespace AlbeDex.WindowsClientAppContent
{
    public partial class WinAppContent : ClientAppContent, IWinAppContent, IAppContentBase
    {
        /// <summary>
        /// Loads (AveragePeriod, TID) pairs into textTags and copies each period onto the Tags row
        /// with the same TID, marking it user-entered. For example, [("60","101"),("30","102")]
        /// produces the file text "AveragePeriod;TID\r\n60;101\r\n30;102" and a count check that
        /// expects 2 rows. The method stops at the first step whose error string is not empty.
        /// </summary>
        public string SetAllAveragePeriod(List<Tuple<string, string>> tidAndValues)
        {
            string sErr = "";
            string sSql;
            // These single-element arrays only fill ExecuteCommand's ref parameters. Every call in
            // this method passes false, and no time stamp index is ever stored in them here.
            short[] iTags = new short[1];
            double[] deTimeStamps = new double[1];

            try
            {
                string sSqlCount;
                string sPath;

                StringBuilder sb = new StringBuilder();
                // The staging table is emptied first so that rows from an earlier bulk call cannot
                // join into Tags along with the new ones.
                sSql = "DELETE FROM textTags";
                sErr = m_TheConfigObj.ExecuteCommand(Pw, sSql, false, ref iTags, ref deTimeStamps);
                if (0 < sErr.Length) { goto Done; }
                sSqlCount = "SELECT COUNT(*) As MyCount FROM textTags";
                // ChangeAndConfirm is given no command, only the count query and 0, so it checks
                // that the DELETE really left textTags empty before loading starts.
                sErr = m_TheConfigObj.ChangeAndConfirm(Pw, "", sSqlCount, 0);
                if ("" != sErr) { goto Done; }
                // Both files are written here, and BULK INSERT then reads them by these same
                // paths. The folder therefore has to be reachable from the database server under
                // the same path.
                sPath = ConfigUtils.AOLSysWorkDirModifiedProjectNameConfig;
                string sFormat;
                // The format file text is generated for a semicolon separator, which matches the
                // fieldterminator used in the BULK INSERT below.
                sErr = SQLDBUtils.GetSQLSchemaForAveragePeriodBulkInsert(AOLConstants.StringSemicolon, out sFormat);
                if ("" != sErr) { goto Done; }
                string sSchemaFile = Path.Combine(sPath, @"Schema.fmt");
                // Every bulk method in this class writes to the same Schema.fmt path, so any
                // earlier file is removed before this method's format is written.
                if (File.Exists(sSchemaFile)) { File.Delete(sSchemaFile); }
                sErr = FileFolderUtils.PutFileContentWithEncoding(sSchemaFile, Encoding.Default, sFormat);
                if (0 < sErr.Length) { goto Done; }
  
                // This header row is skipped by firstrow = 2. Each data row is prefixed with
                // "\r\n" rather than followed by one, so the file ends without an empty row.
                sb.Append(@"AveragePeriod;TID");
                for (int i = 0; i < tidAndValues.Count; i++)
                {
                    // Values are written as given. A value containing ';' or a line break would
                    // split into extra fields or rows, because those characters are the
                    // terminators.
                    sb.Append("\r\n" + tidAndValues[i].Item1 + AOLConstants.StringSemicolon + tidAndValues[i].Item2);
                }
                string sFile = Path.Combine(sPath, @"allAveragePeriods.txt");
                if (File.Exists(sFile)) { File.Delete(sFile); }
                sErr = FileFolderUtils.PutFileContent(sFile, sb.ToString());
                if (0 < sErr.Length) { goto Done; }
                // The doubled backslashes put the literal text \r\n into the SQL, and SQL Server
                // reads that as the CRLF row terminator. Both paths are embedded inside single
                // quotes.
                sSql = string.Format("bulk insert textTags from '{0}' with (fieldterminator = ';', rowterminator = '\\r\\n',"
                        + "  firstrow = 2, FORMATFILE  = '{1}')"
                   , sFile
                   , sSchemaFile  
                   );
                sErr = m_TheConfigObj.ExecuteNonQuery(Pw, sSql);
                if (0 < sErr.Length) { goto Done; }
                sSqlCount = "SELECT COUNT(*) As MyCount FROM textTags";
                // The staging table must now hold exactly one row per input pair. For example,
                // three pairs expect COUNT(*) = 3, and a partial load stops the method before Tags
                // is touched.
                sErr = m_TheConfigObj.ChangeAndConfirm(Pw, "", sSqlCount, tidAndValues.Count);
                if ("" != sErr) { goto Done; }
                // Only Tags rows whose TID appears in textTags are changed. A TID with no Tags row
                // is ignored. If a TID repeats in the input, SQL Server applies one of its values
                // without a defined choice.
                sSql = "UPDATE Tags SET AveragePeriod=textTags.AveragePeriod, AveragePeriodUserEntered=-1"
                                     + " FROM Tags INNER JOIN textTags ON Tags.TID=textTags.TID";
                sErr = m_TheConfigObj.ExecuteCommand(Pw, sSql, false, ref iTags, ref deTimeStamps);
                if ("" != sErr) { goto Done; }
            }
            catch (Exception ex)
            {
                // Exceptions become the returned error text, with the stack trace included,
                // instead of being propagated to the caller.
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }

        // Every goto from a failed step lands here. The suffix is built from reflection, so it
        // names this class and this method's full signature.
        Done:
            if (0 < sErr.Length)
            {
                sErr += "\r\n" + "Routine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }
            return sErr;
        }

        /// <summary>
        /// Same staging pipeline as SetAllAveragePeriod, but each tuple carries DataSource,
        /// ADSAValidated and TID in that order. userEntered decides whether DataSourceUserEntered
        /// is set to -1 or 0.
        /// </summary>
        public string RenameDataSource(List<Tuple<string, string, string>> tidAndValues, bool userEntered)
        {
            string sErr = "";
            string sSql;
            short[] iTags = new short[1];
            double[] deTimeStamps = new double[1];

            try
            {
                string sSqlCount;
                string sPath;

                StringBuilder sb = new StringBuilder();
                sSql = "DELETE FROM textTags";
                sErr = m_TheConfigObj.ExecuteCommand(Pw, sSql, false, ref iTags, ref deTimeStamps);
                if (0 < sErr.Length) { goto Done; }
                sSqlCount = "SELECT COUNT(*) As MyCount FROM textTags";
                sErr = m_TheConfigObj.ChangeAndConfirm(Pw, "", sSqlCount, 0);
                if ("" != sErr) { goto Done; }
                sPath = ConfigUtils.AOLSysWorkDirModifiedProjectNameConfig;
                string sFormat;
                // This call produces the three-column format that matches the
                // "DataSource;ADSAValidated;TID" header written below.
                sErr = SQLDBUtils.GetSQLSchemaForRenameDataSourceBulkInsert(AOLConstants.StringSemicolon, out sFormat);
                if ("" != sErr) { goto Done; }
                string sSchemaFile = Path.Combine(sPath, @"Schema.fmt");
                if (File.Exists(sSchemaFile)) { File.Delete(sSchemaFile); }
                sErr = FileFolderUtils.PutFileContentWithEncoding(sSchemaFile, Encoding.Default, sFormat);
                if (0 < sErr.Length) { goto Done; }
  
                // The column order in this header must match the order of tuple items written in
                // the loop: Item1, then Item2, then Item3 (the TID).
                sb.Append(@"DataSource;ADSAValidated;TID");
                for (int i = 0; i < tidAndValues.Count; i++)
                {
                    sb.Append("\r\n" + tidAndValues[i].Item1 + AOLConstants.StringSemicolon + tidAndValues[i].Item2 + AOLConstants.StringSemicolon + tidAndValues[i].Item3);
                }
                // The data file gets its own name, but the format file still shares the Schema.fmt
                // path with the other bulk methods.
                string sFile = Path.Combine(sPath, @"alladsa.txt");
                if (File.Exists(sFile)) { File.Delete(sFile); }
                sErr = FileFolderUtils.PutFileContent(sFile, sb.ToString());
                if (0 < sErr.Length) { goto Done; }
                sSql = string.Format("bulk insert textTags from '{0}' with (fieldterminator = ';', rowterminator = '\\r\\n',"
                        + "  firstrow = 2, FORMATFILE  = '{1}')"
                   , sFile
                   , sSchemaFile
                   );
                sErr = m_TheConfigObj.ExecuteNonQuery(Pw, sSql);
                if (0 < sErr.Length) { goto Done; }
                sSqlCount = "SELECT COUNT(*) As MyCount FROM textTags";
                // The expected count is the number of tuples, so the UPDATE runs only after every
                // row has been loaded into textTags.
                sErr = m_TheConfigObj.ChangeAndConfirm(Pw, "", sSqlCount, tidAndValues.Count);
                if ("" != sErr) { goto Done; }
                // Both branches copy DataSource and ADSAValidated. They differ only in the flag
                // stored in DataSourceUserEntered: -1 when userEntered is true and 0 when it is
                // false.
                if (userEntered)
                {
                    sSql = "UPDATE Tags SET DataSource=textTags.DataSource, DataSourceUserEntered=-1, ADSAValidated=textTags.ADSAValidated"
                                         + " FROM Tags INNER JOIN textTags ON Tags.TID=textTags.TID";
                }
                else
                {
                    sSql = "UPDATE Tags SET DataSource=textTags.DataSource, DataSourceUserEntered=0, ADSAValidated=textTags.ADSAValidated"
                                         + " FROM Tags INNER JOIN textTags ON Tags.TID=textTags.TID";
                }
                sErr = m_TheConfigObj.ExecuteCommand(Pw, sSql, false, ref iTags, ref deTimeStamps);
                if ("" != sErr) { goto Done; }
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }

        Done:
            if (0 < sErr.Length)
            {
                sErr += "\r\n" + "Routine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }
            return sErr;
        }

        /// <summary>
        /// List overload that stages CIMIODevice, Validated and TID tuples and joins them into
        /// Tags. userEntered sets CIMIODeviceUserEntered to -1 or 0. The device-name overload
        /// further down delegates the rename to m_TheConfigObj instead.
        /// </summary>
        public string RenameCIMIODevice(List<Tuple<string, string, string>> tidAndValues, bool userEntered)
        {
            string sErr = "";
            string sSql;
            short[] iTags = new short[1];
            double[] deTimeStamps = new double[1];

            try
            {
                string sSqlCount;
                string sPath;

                StringBuilder sb = new StringBuilder();
                sSql = "DELETE FROM textTags";
                sErr = m_TheConfigObj.ExecuteCommand(Pw, sSql, false, ref iTags, ref deTimeStamps);
                if (0 < sErr.Length) { goto Done; }
                sSqlCount = "SELECT COUNT(*) As MyCount FROM textTags";
                sErr = m_TheConfigObj.ChangeAndConfirm(Pw, "", sSqlCount, 0);
                if ("" != sErr) { goto Done; }
                sPath = ConfigUtils.AOLSysWorkDirModifiedProjectNameConfig;
                string sFormat;
                // This call produces the format for the three columns named in the
                // "CIMIODevice;Validated;TID" header below.
                sErr = SQLDBUtils.GetSQLSchemaForRenameCIMIODeviceBulkInsert(AOLConstants.StringSemicolon, out sFormat);
                if ("" != sErr) { goto Done; }
                string sSchemaFile = Path.Combine(sPath, @"Schema.fmt");
                if (File.Exists(sSchemaFile)) { File.Delete(sSchemaFile); }
                sErr = FileFolderUtils.PutFileContentWithEncoding(sSchemaFile, Encoding.Default, sFormat);
                if (0 < sErr.Length) { goto Done; }

                sb.Append(@"CIMIODevice;Validated;TID");
                for (int i = 0; i < tidAndValues.Count; i++)
                {
                    sb.Append("\r\n" + tidAndValues[i].Item1 + AOLConstants.StringSemicolon + tidAndValues[i].Item2 + AOLConstants.StringSemicolon + tidAndValues[i].Item3);
                }
                string sFile = Path.Combine(sPath, @"allcimio.txt");
                if (File.Exists(sFile)) { File.Delete(sFile); }
                sErr = FileFolderUtils.PutFileContent(sFile, sb.ToString());
                if (0 < sErr.Length) { goto Done; }
                sSql = string.Format("bulk insert textTags from '{0}' with (fieldterminator = ';', rowterminator = '\\r\\n',"
                        + "  firstrow = 2, FORMATFILE  = '{1}')"
                   , sFile
                   , sSchemaFile
                   );

                sErr = m_TheConfigObj.ExecuteNonQuery(Pw, sSql);
                if (0 < sErr.Length) { goto Done; }
                sSqlCount = "SELECT COUNT(*) As MyCount FROM textTags";
                // Requires one staged row per tuple before Tags is updated.
                sErr = m_TheConfigObj.ChangeAndConfirm(Pw, "", sSqlCount, tidAndValues.Count);
                if ("" != sErr) { goto Done; }
                // Only the CIMIODeviceUserEntered value depends on the flag. Validated is always
                // copied from the staged rows.
                if (userEntered)
                {
                    sSql = "UPDATE Tags SET CIMIODevice=textTags.CIMIODevice, CIMIODeviceUserEntered=-1, Validated=textTags.Validated"
                                         + " FROM Tags INNER JOIN textTags ON Tags.TID=textTags.TID";
                }
                else
                {
                    sSql = "UPDATE Tags SET CIMIODevice=textTags.CIMIODevice, CIMIODeviceUserEntered=0, Validated=textTags.Validated"
                                         + " FROM Tags INNER JOIN textTags ON Tags.TID=textTags.TID";
                }
                sErr = m_TheConfigObj.ExecuteCommand(Pw, sSql, false, ref iTags, ref deTimeStamps);
                if ("" != sErr) { goto Done; }
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }

        Done:
            if (0 < sErr.Length)
            {
                sErr += "\r\n" + "Routine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }
            return sErr;
        }

        /// <summary>
        /// Moves every tag in the section to section 0, deletes the Sections row, removes the
        /// section from the in-memory group, verifies the deletion and logs it. bDone reports the
        /// result of the final completion check.
        /// </summary>
        public string DeleteASectionByID(int iID, out bool bDone)
        {
            string sErr = "";
            string sSql;
            short[] iTags = new short[1];
            double[] deTimeStamps = new double[1];
            // bDone stays false on every path that fails before the completion check.
            bDone = false;

            try
            {
                string sName, sID = iID.ToString();

                //First update Tags to have no sections
                sSql = "DELETE FROM textTags";
                sErr = m_TheConfigObj.ExecuteCommand(Pw, sSql, false, ref iTags, ref deTimeStamps);
                if (sErr.Length > 0) { goto Done; }
                // Copies just the tags of this section into textTags. For iID = 5, the filter is
                // "WHERE [Section] = 5", so the join UPDATE that follows resets only those tags.
                sSql = "INSERT INTO textTags ([TID], [TagName], [Section]) SELECT [TID], [TagName], [Section] FROM Tags WHERE [Section] = " + sID;
                sErr = m_TheConfigObj.ExecuteCommand(Pw, sSql, false, ref iTags, ref deTimeStamps);
                if (sErr.Length > 0) { goto Done; }
                sSql = "UPDATE Tags SET Tags.Section=0 FROM Tags INNER JOIN textTags ON Tags.TID=textTags.TID";
                // Setting the index for "Tags_Section" and passing true below ties this UPDATE to
                // that time stamp slot, unlike the earlier staging calls, which pass false.
                iTags[0] = AOLSystemHelper.GetCfgTimeStampIndex("Tags_Section");
                deTimeStamps[0] = AOLSystemHelper.GetCfgTimeStampByIndex(iTags[0]);   //To be updated with db timestamp
                sErr = m_TheConfigObj.ExecuteCommand(Pw, sSql, true, ref iTags, ref deTimeStamps);
                if (sErr.Length > 0) { goto Done; }

                // The name is read from the in-memory group before RemoveSection drops the entry,
                // because the log message at the end needs it.
                sErr = TheProjInfo.theSectionsGroup.GetNameByID(iID, out sName);
                if (sErr.Length > 0) { goto Done; }
                sSql = "DELETE FROM Sections WHERE ID = " + sID;
                // iTags[0] is switched to the "Sections" slot. After the DELETE, deTimeStamps[0]
                // holds whatever ExecuteCommand wrote back through the ref parameter for that
                // slot.
                iTags[0] = AOLSystemHelper.GetCfgTimeStampIndex("Sections");
                deTimeStamps[0] = AOLSystemHelper.GetCfgTimeStampByIndex(iTags[0]);   //To be updated with db timestamp
                sErr = m_TheConfigObj.ExecuteCommand(Pw, sSql, true, ref iTags, ref deTimeStamps);
                if (sErr.Length > 0) { goto Done; }

                //Need to delete successfully in db then to delete from cache
                sErr = TheProjInfo.theSectionsGroup.RemoveSection(iID);
                if (0 == sErr.Length)
                {
                    // The stored time stamp is advanced only when the cache removal succeeded,
                    // keeping cache and stamp in step.
                    AOLSystemHelper.SetCfgTimeStampByIndex(iTags[0], deTimeStamps[0]);
                }
                else { sErr = ""; }  // We are deleting from database successfully. If this fails, that's okay.

                //final check
                bool completeDelete;
                // bDone is assigned before the error check, so a caller sees the completion flag
                // even when the check itself reports an error.
                sErr = CheckDeleteCompletion("Sections", "ID", "ID = " + sID, out completeDelete);
                bDone = completeDelete;
                if (sErr.Length > 0) { goto Done; }

                //Init time stamp
                sErr = m_TheConfigObj.SetConfigDBChangeTimeStamp();
                if (sErr.Length > 0) { goto Done; }

                //Log 
                sErr = LogChange(string.Format(AOLLocalization.Properties.Resources.DeleteSection, sName));
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }

        Done:
            if (0 < sErr.Length)
            {
                sErr += "\r\n" + "Routine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }
            return sErr;
        }

        /// <summary>
        /// Inserts a section row, checks it was committed, sets the change time stamp, logs the
        /// change, and then reads back the ID the database assigned. iID stays 0 on any failure.
        /// </summary>
        public string AddSection(string sName, out int iID)
        {
            string sErr = "";
            string sSql;
            short[] iTags = new short[1];
            double[] deTimeStamps = new double[1];
            iID = 0;

            try
            {
                string sCondition;
                bool completeCommit;
                // Single quotes are doubled for the SQL literal, so "O'Neil" becomes 'O''Neil'. A
                // null name is stored as an empty string.
                string sNameSql = (sName ?? "").Replace("'", "''");

                // Only the "Sections" slot is set. deTimeStamps[0] is left for ExecuteCommand to
                // fill, since true is passed.
                iTags[0] = AOLSystemHelper.GetCfgTimeStampIndex("Sections");
                sSql = "INSERT INTO Sections ([Name])  VALUES ('" + sNameSql + "')";
                sErr = m_TheConfigObj.ExecuteCommand(Pw, sSql, true, ref iTags, ref deTimeStamps); // will update m_cfgTimeStamp
                if (0 < sErr.Length) { sErr = string.Format(AOLLocalization.Properties.Resources.FailedToAddNewSectionToDBErr) + sErr; goto Done; }
                // The same name condition is used both for the commit check and for the ID lookup
                // below.
                sCondition = "Name='" + sNameSql + "'";
                sErr = CheckCommitCompletion("Sections", "Name", sCondition, out completeCommit);
                if (0 < sErr.Length) { sErr = AOLLocalization.Properties.Resources.ErrorEncounteredWhileCheckingWhetherTheNewSectionHasBeenAddedSuccessfullyErr + sErr; goto Done; }
                sErr = m_TheConfigObj.SetConfigDBChangeTimeStamp();
                if (0 < sErr.Length) { goto Done; }
                // Logging happens before the ID is read, so a failed ID lookup is reported after
                // the change is already logged and stamped.
                sErr = LogChange(string.Format(AOLLocalization.Properties.Resources.AddSection, sName));
                if (0 < sErr.Length) { goto Done; }

                //Retrieve database assigned id
                sSql = "SELECT ID FROM Sections WHERE " + sCondition;
                object obj = m_TheConfigObj.GetConfigInfo(Pw, sSql);
                if (obj == null) { sErr = string.Format(AOLLocalization.Properties.Resources.FailedToRetrieveIDForTheNewlyAddedSection); goto Done; }
                // The unboxing cast succeeds only if the returned value is an int. Any other type
                // throws, and the catch below turns that into the error text.
                iID = (int)obj;
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }

        Done:
            if (0 < sErr.Length)
            {
                sErr += "\r\n" + "Routine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }
            return sErr;
        }

        /// <summary>
        /// Renames a section by ID. It first reloads Sections into the cache, then rejects a new
        /// name that already exists, updates the database row, and renames the cache entry only if
        /// the commit check finds the new name. The update uses the sPw argument, while other calls
        /// in this class use Pw.
        /// </summary>
        public string RenameASection(string sPw, string sNameOld, string sNameNew)
        {
            string sErr = "";
            string sSql;
            short[] iTags = new short[1];
            double[] deTimeStamps = new double[1];

            try
            {
                bool completeCommit;

                // The cache is refreshed first so that the NameExists and GetIDByName checks below
                // see the current table contents.
                sErr = GetWholeTable("Sections");
                if (sErr.Length > 0) { sErr = AOLLocalization.Properties.Resources.ErrorEncounteredWhileRetrievingSectionsInformationErr + sErr; goto Done; }
                if (TheProjInfo.theSectionsGroup.NameExists(sNameNew))
                {
                    sErr = string.Format(AOLLocalization.Properties.Resources.SectionNameAlreadyExistsRenameFailed, sNameNew);
                    goto Done;
                }
                int iID = TheProjInfo.theSectionsGroup.GetIDByName(sNameOld);
                // 0 is the not-found result from GetIDByName, and the method stops before issuing
                // any SQL.
                if (0 == iID) { sErr = string.Format(AOLLocalization.Properties.Resources.FailedToRetrieveSectionIDForGivenSectionName, sNameOld); goto Done; }
                string sID = iID.ToString();
                string sNameNewSql = (sNameNew ?? "").Replace("'", "''");

                //First try to commit renaming in database
                iTags[0] = AOLSystemHelper.GetCfgTimeStampIndex("Sections");
                sSql = "UPDATE Sections SET Name = '" + sNameNewSql + "' WHERE "
                                + "ID = " + sID;
                sErr = m_TheConfigObj.ExecuteCommand(sPw, sSql, true, ref iTags, ref deTimeStamps); // will update m_cfgTimeStamp
                if (0 < sErr.Length)
                {
                    sErr = AOLLocalization.Properties.Resources.ErrorEncounteredWhileRenamingASectionErr + sErr;
                    goto Done;
                }

                //Then check whether succeeded
                CheckCommitCompletion("Sections", "Name",
                                    @"Name ='" + sNameNewSql + @"'", out completeCommit);

                if (completeCommit)
                {
                    //If successful, update cache
                    sErr = TheProjInfo.theSectionsGroup.RenameASection(sID, sNameNew);
                    if (sErr.Length > 0)
                    {
                        sErr = AOLLocalization.Properties.Resources.ErrorEncounteredWhileRenamingASectionInCacheErr + sErr;
                        goto Done;
                    }
                }

                sErr = m_TheConfigObj.SetConfigDBChangeTimeStamp();
                if (0 < sErr.Length) { goto Done; }
                sErr = LogChange(string.Format(AOLLocalization.Properties.Resources.RenameSectionTo, sNameOld, sNameNew));
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }

        Done:
            if (0 < sErr.Length)
            {
                sErr += "\r\n" + "Routine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }
            return sErr;
        }

        /// <summary>
        /// Sets CIMIO device, source, unit and format, plus Validated, on tags chosen by name and
        /// type filters. It first runs five per-field statements that raise
        /// &lt;Field&gt;UserEntered on DCS or OutPutToIMD tags. It then runs one combined UPDATE
        /// carrying five time stamp slots, and finally sets the change time stamp and logs the SQL.
        /// </summary>
        public string SetCIMIOPropsForTags(string sPw, string sTagNameFilter, short iTagTypeFilter,
                                           string sCIMIODevice, string sCIMIOSource, string sCIMIOUnit, string sCIMIOFormat,
                                           bool bForDCSOutputToIMS)
        {
            string sErr = "";
            string sSql;
            // Each of these arrays has five slots, one per field, in the order CIMIODevice,
            // CIMIOSource, CIMIOUnit, CIMIOFormat, Validated.
            short[] iTags = new short[5];
            double[] deTimeStamps = new double[5];
            string[] agsFields = new string[5];
            string[] agsCommands = new string[5];
            string[] agsInput = new string[5];
            string sCondition;
            short iFilters;
            string[] agsCommandsWithOutDCS = new string[5];

            try
            {
                iFilters = 0;
                // The generic name filter is converted to a database LIKE pattern and its quotes
                // are doubled.
                string sDBFilter = (StringUtils.FormatedGenericFilterToDBFilter(StringUtils.GetFormattedFilter(sTagNameFilter)) ?? "").Replace("'", "''");
                // When bForDCSOutputToIMS is true, both filters are ignored and only DCS tags or
                // tags flagged OutPutToIMD=1 are updated.
                if (bForDCSOutputToIMS)
                {
                    sCondition = " WHERE TagType = " + ((short)TagType.DCS).ToString() + " OR OutPutToIMD=1";
                }
                else if (sTagNameFilter.Equals("*", StringComparison.InvariantCultureIgnoreCase)
                        && iTagTypeFilter == -9999)
                {
                    sCondition = "";
                }
                else
                {
                    // With a name filter and type 3, the condition reads " WHERE TagName LIKE
                    // '<pattern>' AND TagType = 3". With name "*" and type 3, it reads " WHERE
                    // TagType = 3". The AND is added only when the name part was added.
                    sCondition = " WHERE ";
                    if (!sTagNameFilter.Equals("*", StringComparison.InvariantCultureIgnoreCase))
                    {
                        iFilters++;
                        sCondition += "TagName LIKE '" + sDBFilter + "' ";
                    }
                    if (iTagTypeFilter != -9999)
                    {
                        if (iFilters > 0)
                        {
                            sCondition += @"AND ";
                        }
                        sCondition += "TagType = " + iTagTypeFilter.ToString();
                    }
                }

                agsFields[0] = "CIMIODevice";
                agsInput[0] = (sCIMIODevice ?? "").Replace("'", "''");
                agsFields[1] = "CIMIOSource";
                agsInput[1] = (sCIMIOSource ?? "").Replace("'", "''");
                agsFields[2] = "CIMIOUnit";
                agsInput[2] = (sCIMIOUnit ?? "").Replace("'", "''");
                agsFields[3] = "CIMIOFormat";
                agsInput[3] = (sCIMIOFormat ?? "").Replace("'", "''");
                agsFields[4] = "Validated";
                // Validated is set to 2 for an empty device and 3 otherwise. A null device reaches
                // .Length and throws, and the catch returns that as the error text.
                if (0 == sCIMIODevice.Length) { agsInput[4] = @"2"; }     //All are 2 (not validated) if device is not specified.
                else agsInput[4] = @"3";

                sSql = "UPDATE Tags SET ";

                // These five statements do not use sCondition, so they touch every DCS or
                // OutPutToIMD tag. For i = 0 with device "D1", the statement is "UPDATE Tags SET
                // CIMIODeviceUserEntered = 1 WHERE NOT CIMIODevice = 'D1' AND (TagType =<DCS> OR
                // OutPutToIMD=1)". Rows where the field is NULL fail the NOT comparison, so they
                // are not flagged.
                for (int i = 0; i < agsCommandsWithOutDCS.Length; i++)
                {
                    // The first four fields are strings and get quoted. Validated is numeric and
                    // is compared without quotes.
                    if (i < 4)
                    {
                        agsCommandsWithOutDCS[i] = sSql + agsFields[i] + @"UserEntered = 1 WHERE NOT " + agsFields[i] + @" = '" + agsInput[i] + @"' AND (TagType =" + ((short)TagType.DCS).ToString() + @" OR OutPutToIMD=1)";
                    }
                    else
                    {
                        agsCommandsWithOutDCS[i] = sSql + agsFields[i] + @"UserEntered = 1 WHERE NOT " + agsFields[i] + @" = " + agsInput[i] + @" AND (TagType =" + ((short)TagType.DCS).ToString() + @" OR OutPutToIMD=1)";
                    }
                    // These statements run with false, before any iTags slot has been set, so no
                    // time stamp slot is tied to them.
                    sErr = m_TheConfigObj.ExecuteCommand(Pw, agsCommandsWithOutDCS[i], false, ref iTags, ref deTimeStamps);
				    if (sErr.Length > 0) { goto Done; }
                }

                //Construct command
                for (int i = 0; i < agsCommands.Length; i++)
                {
                    if (i < 4) { agsCommands[i] = agsFields[i] + @" = '" + agsInput[i] + @"'"; }
                    else agsCommands[i] = agsFields[i] + " = " + agsInput[i];
                    iTags[i] = AOLSystemHelper.GetCfgTimeStampIndex("Tags_" + agsFields[i]);
                }
                // sSql still holds "UPDATE Tags SET ", giving for example "UPDATE Tags SET
                // CIMIODevice = 'D1', CIMIOSource = 'S', CIMIOUnit = 'U', CIMIOFormat = 'F',
                // Validated = 3 WHERE TagType = 3".
                sSql += (string.Join(", ", agsCommands)) + sCondition;
                sErr = m_TheConfigObj.ExecuteCommand(Pw, sSql, true, ref iTags, ref deTimeStamps);
                if (sErr.Length > 0) { goto Done; }

                //Init time stamp
                sErr = m_TheConfigObj.SetConfigDBChangeTimeStamp();
                if (sErr.Length > 0) { goto Done; }

                // The change-log entry is the full UPDATE text, and its result is what the method
                // returns.
                sErr = LogChange(sSql);
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }

        Done:
            if (0 < sErr.Length)
            {
                sErr += "\r\n" + "Routine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }
            return sErr;
        }

        /// <summary>
        /// Fetches the offline names and types for a model from m_TheConfigObj and then filters
        /// both lists by sFilter and bFileOnly.
        /// </summary>
        public string GetOfflineContentEx(int iMID, string sFilter, bool bFileOnly, ref string sNames, ref string sTypes)
        {
            string sErr = "";
            // Both ref outputs are cleared up front, so they are empty if the fetch fails or
            // throws.
            sNames = "";
            sTypes = "";

            try
            {
                sErr = m_TheConfigObj.GetOfflineContent(iMID, out sNames, out sTypes);
                if (sErr.Length > 0) { goto Done; }
                // An empty name list skips filtering and returns with no error.
                if (sNames.Length == 0) { goto Done; }

                sErr = FileFolderUtils.FilterFileFolderList(sFilter, bFileOnly, ref sNames, ref sTypes);
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }

        Done:
            if (0 < sErr.Length)
            {
                sErr += "\r\n" + "Routine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }
            return sErr;
        }

        /// <summary>
        /// Deletes the model variable database, sets the change time stamp, and then looks up the
        /// model name for the log message. The log result is what the method returns.
        /// </summary>
        public string DeleteModelVarDB(int iMID)
        {
            string sErr = "";
            string sModelName = "";

            try
            {
                sErr = m_TheConfigObj.DeleteModelVarDB(iMID);
                if (sErr.Length > 0) { goto Done; }

                sErr = m_TheConfigObj.SetConfigDBChangeTimeStamp();
                if (sErr.Length > 0) { goto Done; }

                // The name comes from the in-memory model group by the MID as a string, so the
                // lookup does not depend on the database rows just deleted.
                sErr = TheProjInfo.theModelGroup.GetModelNameByMID(iMID.ToString(), out sModelName);
                if (sErr.Length > 0) { goto Done; }
                sErr = LogChange(string.Format(AOLLocalization.Properties.Resources.ModelVariableDatabaseDeletedFor, sModelName));
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }

        Done:
            if (0 < sErr.Length)
            {
                sErr += "\r\n" + "Routine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }
            return sErr;
        }

        /// <summary>
        /// Clears the change log through m_TheConfigObj and does nothing else: no time stamp and no
        /// log entry of its own.
        /// </summary>
        public string ClearChangeLog()
        {
            string sErr = "";

            try
            {
                sErr = m_TheConfigObj.ClearChangeLog();
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }

            if (0 < sErr.Length)
            {
                sErr += "\r\n" + "Routine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }
            return sErr;
        }

        /// <summary>
        /// Device-name overload that leaves the tag rename to m_TheConfigObj. A logging failure
        /// does not stop the change time stamp from being set.
        /// </summary>
        public string RenameCIMIODevice(string sCurrentDeviceName, string sNewDeviceName)
        {
            string sErr = "";
            string sChangeLog = "";

            try
            {
                sErr = m_TheConfigObj.RenameCIMIODevice(Pw, sCurrentDeviceName, sNewDeviceName);
                if (sErr.Length > 0) { goto Done; }

                string sTmp = "Rename CIMIO device from (" + sCurrentDeviceName + ") to (" + sNewDeviceName + ").";
                // The log result is kept apart from sErr, so the time stamp call below still runs
                // when logging fails.
                sChangeLog = LogChange(sTmp);

                sErr = m_TheConfigObj.SetConfigDBChangeTimeStamp();
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }

        Done:
            if (0 < sErr.Length)
            {
                sErr += "\r\n" + "Routine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }
            else if (sChangeLog.Length > 0)
            {
                sErr = sChangeLog + "\r\n" + "Routine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }
            return sErr;
        }

        /// <summary>
        /// Forwards new model variables to m_TheConfigObj together with the client folder, logs a
        /// message that depends on the count, sets the change time stamp, and finally marks the
        /// input as changed.
        /// </summary>
        public string AddVariables(int iMID, short iVarType, int nTotalToAdd, string sSchemaIni, string sFileContentIn,
                                   out int nAdded, out int nRedundant, out string sFileContentOut)
        {
            string sErr = "";
            string sChangeLog = "";
            nAdded = 0;
            nRedundant = 0;
            sFileContentOut = "";

            try
            {
                sErr = m_TheConfigObj.AddVariables(Pw, iMID, iVarType, nTotalToAdd, sSchemaIni, sFileContentIn, m_ClientFolder, out nAdded, out nRedundant, out sFileContentOut);
                if (sErr.Length > 0) { goto Done; }

                String sTemp;
                // The message is chosen by count: 0 gives the none-added text, 1 the single text,
                // and any other value, such as 3, the formatted plural text with "3".
                if (0 == nAdded)
                {
                    sTemp = AOLLocalization.Properties.Resources.NoModelVariableWasAdded;
                }
                else if (1 == nAdded)
                {
                    sTemp = AOLLocalization.Properties.Resources.AModelVariableHasBeenAdded;
                }
                else
                {
                    sTemp = string.Format(AOLLocalization.Properties.Resources.ModelVariablesHaveBeenAdded, nAdded.ToString());
                }
                sChangeLog = LogChange(sTemp);

                sErr = m_TheConfigObj.SetConfigDBChangeTimeStamp();
                if (sErr.Length > 0) { goto Done; }

                // The input-changed flag is set last, and its result becomes the return value when
                // every earlier step succeeded.
                sErr = SetInputChangedFlag();
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }

        Done:
            if (0 < sErr.Length)
            {
                sErr += "\r\n" + "Routine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }
            else if (sChangeLog.Length > 0)
            {
                sErr = sChangeLog + "\r\n" + "Routine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }
            return sErr;
        }
        /// <summary>
        /// Resets the Journals table for the given model through m_TheConfigObj, then logs and
        /// stamps the change. A logging failure is returned only when nothing else failed.
        /// </summary>
        public string DefaultJournals(string sMID)
        {
            string sErr = "";
            string sChangeLog = "";

            try
            {
                sErr = m_TheConfigObj.DefaultJournals(Pw, sMID);
                if (sErr.Length > 0) { goto Done; }

                string sTmp = "Set defaults for Journals table and related fields.";
                sChangeLog = LogChange(sTmp);

                sErr = m_TheConfigObj.SetConfigDBChangeTimeStamp();
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }

        Done:
            if (0 < sErr.Length)
            {
                sErr += "\r\n" + "Routine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }
            else if (sChangeLog.Length > 0)
            {
                sErr = sChangeLog + "\r\n" + "Routine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }
            return sErr;
        }

        /// <summary>
        /// Clears the Journals input for the model, following the same order as DefaultJournals:
        /// clear, log, then time stamp.
        /// </summary>
        public string ClearJournals(int iMID)
        {
            string sErr = "";
            string sChangeLog = "";

            try
            {
                sErr = m_TheConfigObj.ClearJournals(Pw, iMID);
                if (sErr.Length > 0) { goto Done; }

                string sTmp = "Clear input for Journals table and related fields.";
                sChangeLog = LogChange(sTmp);

                sErr = m_TheConfigObj.SetConfigDBChangeTimeStamp();
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }

        Done:
            if (0 < sErr.Length)
            {
                sErr += "\r\n" + "Routine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }
            else if (sChangeLog.Length > 0)
            {
                sErr = sChangeLog + "\r\n" + "Routine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }
            return sErr;
        }

        /// <summary>
        /// Applies the ReadSupScripts defaults for the model and reports errors the same way as the
        /// Journals methods.
        /// </summary>
        public string DefaultReadSupScripts(int iMID)
        {
            string sErr = "";
            string sChangeLog = "";

            try
            {
                sErr = m_TheConfigObj.DefaultReadSupScripts(Pw, iMID);
                if (sErr.Length > 0) { goto Done; }

                string sTmp = "Set defaults for ReadSupScripts table and related fields.";
                sChangeLog = LogChange(sTmp);

                sErr = m_TheConfigObj.SetConfigDBChangeTimeStamp();
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }

        Done:
            if (0 < sErr.Length)
            {
                sErr += "\r\n" + "Routine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }
            else if (sChangeLog.Length > 0)
            {
                sErr = sChangeLog + "\r\n" + "Routine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }
            return sErr;
        }

        /// <summary>
        /// Clears the ReadSupScripts input for the model. A failure to clear it stops the method
        /// before any log entry or time stamp is written.
        /// </summary>
        public string ClearReadSupScripts(int iMID)
        {
            string sErr = "";
            string sChangeLog = "";

            try
            {
                sErr = m_TheConfigObj.ClearReadSupScripts(Pw, iMID);
                if (sErr.Length > 0) { goto Done; }

                string sTmp = "Clear input for ReadSupScripts table and related fields.";
                sChangeLog = LogChange(sTmp);

                sErr = m_TheConfigObj.SetConfigDBChangeTimeStamp();
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }

        Done:
            if (0 < sErr.Length)
            {
                sErr += "\r\n" + "Routine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }
            else if (sChangeLog.Length > 0)
            {
                sErr = sChangeLog + "\r\n" + "Routine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }
            return sErr;
        }
    }
}
