/*
 * Gives a client-side gateway to settings and services on this machine's AlbeDex server component,
 * reached through an IAOLDCom object obtained by RemotingHelper. Most static methods repeat one
 * pattern: get the local host name, fetch the IAOLDCom object on that host, forward a single call,
 * and return its error string. GetRecentServerNameList and the instance methods build on those
 * wrappers to read and write the CliGUIOptions and RecentComputerNames tables. GetGUIOptions loads
 * this PC's CliGUIOptions row into dicClintGUIOption and the name-filter and UOM-mapping lists;
 * GetBadPointsVisibleFlag and GetNameFilters read that state afterwards. SetNameFilters changes
 * the lists in memory only, and SaveFilters writes them back. Errors come back as non-empty
 * strings, except in GetBadPointsVisibleFlag and GetNameFilters, which throw.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.Remoting;
using System.Collections.Generic;
using System.Data;
using AOLUtils;
using System.Reflection.Emit;
using System.Linq;
using AOLLocalization;
using RemotingHelper = BelneLia.AlbeDex.RemotingHelper;

namespace AlbeDex.WindowsClientAppContent
{
    public partial class WinAppContent : ClientAppContent, AOLUtils.IWinAppContent
    {
        #region Public Properties & BSO


        #endregion

        #region Static Routines That Call AlbeDex.Server.DComDLL.MiscUtilities Directly

        /// <summary>
        /// Copies a file through the IAOLDCom object on the local host, passing the source path,
        /// destination path and override flag through unchanged. Returns an empty string on
        /// success; otherwise it returns the message from whichever step failed first, with the
        /// routine name appended.
        /// </summary>
        public static string CopyFile(string sSourceFilePathName, string sDestinationFilePathName, bool bOverride)
        {
            // Every step in this routine reports failure by returning a non-empty string, so each
            // result is tested against "" and the first failure jumps straight to Cleanup,
            // skipping the remaining steps.
            string sResult = "";

            string sServerName;
            AOLUtils.IAOLDCom iDcomDll = null;

            try
            {
                // The server name is the local host name, so this wrapper always works against the
                // IAOLDCom object on the machine the client runs on, never a remote server chosen
                // by the caller.
                sResult = AOLUtils.NetUtils.GetLocalHostName(out sServerName, true);
                if (sResult != "") goto Cleanup;
                // iDcomDll is only assigned when this call succeeds; on a non-empty result the
                // goto leaves before iDcomDll is used.
                sResult = RemotingHelper.RemotingUtils.GetDComObjectOnServer(sServerName, out iDcomDll);
                if (sResult != "") goto Cleanup;

                // Whatever string the remote call returns is passed back to the caller, with the
                // routine suffix added at Cleanup when it is non-empty.
                sResult = iDcomDll.CopyFile(sSourceFilePathName, sDestinationFilePathName, bOverride);
                if (sResult != "") goto Cleanup;
            }
            catch (Exception xError)
            {
                // Exceptions, including remoting failures, are turned into the same return-string
                // convention instead of propagating, so callers only ever need to test the
                // returned string.
                sResult = xError.Message + "\r\n" + xError.StackTrace;
            }

        // Cleanup is reached by the gotos and also by falling through after the try or catch
        // block, so the suffix logic below runs on every exit path.
        Cleanup:
            iDcomDll = null;

            if (sResult.Length > 0)
            {
                // Appends the class and method signature to any error, e.g.
                // "\r\nRoutine=WinAppContent.System.String CopyFile(System.String, System.String,
                // Boolean)", so a message bubbled up through several layers shows which wrapper
                // produced it.
                sResult += "\r\nRoutine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().ToString();
            }

            return sResult;
        }

        /// <summary>
        /// Writes sFileContent to sFilePathName on the local host's IAOLDCom object, using the
        /// caller-supplied encoding. Returns "" on success, or the first failing step's message
        /// with the routine appended.
        /// </summary>
        public static string PutFileContent(string sFilePathName, System.Text.Encoding xEncoding, string sFileContent)
        {
            string sResult = "";

            string sServerName;
            AOLUtils.IAOLDCom iDcomDll = null;

            try
            {
                sResult = AOLUtils.NetUtils.GetLocalHostName(out sServerName, true);
                if (sResult != "") goto Cleanup;
                sResult = RemotingHelper.RemotingUtils.GetDComObjectOnServer(sServerName, out iDcomDll);
                if (sResult != "") goto Cleanup;

                // The encoding object is handed to the remote call as given; this wrapper does not
                // choose or check an encoding itself.
                sResult = iDcomDll.PutFileContent(sFilePathName, xEncoding, sFileContent);
                if (sResult != "") goto Cleanup;
            }
            catch (Exception xError)
            {
                sResult = xError.Message + "\r\n" + xError.StackTrace;
            }

            Cleanup:
            iDcomDll = null;

            if (sResult.Length > 0)
            {
                sResult += "\r\nRoutine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().ToString();
            }

            return sResult;
        }

        /// <summary>
        /// Sets a registry value named regValueName under sPath to a string value through the local
        /// IAOLDCom object. Follows the same host lookup, object fetch and forward sequence as the
        /// other wrappers.
        /// </summary>
        public static string SetRegValue(string sPath, string regValueName, string regValueValue)
        {
            string sResult = "";

            string sServerName;
            AOLUtils.IAOLDCom iDcomDll = null;

            try
            {
                sResult = AOLUtils.NetUtils.GetLocalHostName(out sServerName, true);
                if (sResult != "") goto Cleanup;
                sResult = RemotingHelper.RemotingUtils.GetDComObjectOnServer(sServerName, out iDcomDll);
                if (sResult != "") goto Cleanup;

                // The remote object writes the value; this side only forwards the three strings
                // and relays the returned message.
                sResult = iDcomDll.SetRegValue(sPath, regValueName, regValueValue);
                if (sResult != "") goto Cleanup;
            }
            catch (Exception xError)
            {
                sResult = xError.Message + "\r\n" + xError.StackTrace;
            }

            Cleanup:
            iDcomDll = null;

            if (sResult.Length > 0)
            {
                sResult += "\r\nRoutine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().ToString();
            }

            return sResult;
        }

        /// <summary>
        /// Integer counterpart of SetRegValue: forwards an int registry value to the local IAOLDCom
        /// object and returns "" on success or an error message with the routine suffix.
        /// </summary>
        public static string SetDWordRegValue(string sPath, string regValueName, int regValueValue)
        {
            string sResult = "";

            string sServerName;
            AOLUtils.IAOLDCom iDcomDll = null;

            try
            {
                sResult = AOLUtils.NetUtils.GetLocalHostName(out sServerName, true);
                if (sResult != "") goto Cleanup;
                sResult = RemotingHelper.RemotingUtils.GetDComObjectOnServer(sServerName, out iDcomDll);
                if (sResult != "") goto Cleanup;

                // The remote member is spelled SetDWORDRegValue, while this wrapper is named
                // SetDWordRegValue; callers use the wrapper's spelling.
                sResult = iDcomDll.SetDWORDRegValue(sPath, regValueName, regValueValue);
                if (sResult != "") goto Cleanup;
            }
            catch (Exception xError)
            {
                sResult = xError.Message + "\r\n" + xError.StackTrace;
            }

            Cleanup:
            if (sResult.Length > 0)
            {
                sResult += "\r\nRoutine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().ToString();
            }

            return sResult;
        }

        /// <summary>
        /// Runs sSQL against the settings database through the local IAOLDCom object and returns
        /// the rows in rs. When bEnsureCNIsOpen is true it first calls WaitforOpenToComplete, and
        /// if that fails it sets bServiceNotReady so callers can tell "service still starting"
        /// apart from other errors.
        /// </summary>
        public static string GetAOLSettingsRS(string sSQL, bool bEnsureCNIsOpen, out DataTable rs, out bool bServiceNotReady)
        {
            string sResult = "";

            string sServerName;
            AOLUtils.IAOLDCom iDcomDll = null;
            // Both out values get defaults up front, so an early failure returns rs as null and
            // bServiceNotReady as false unless the readiness check was the step that failed.
            rs = null;
            bServiceNotReady = false;

            try
            {
                sResult = AOLUtils.NetUtils.GetLocalHostName(out sServerName, true);
                if (sResult != "") goto Cleanup;
                sResult = RemotingHelper.RemotingUtils.GetDComObjectOnServer(sServerName, out iDcomDll);
                if (sResult != "") goto Cleanup;

                // Only callers passing true pay for the readiness wait; GetGUIOptions passes true
                // on its first query and false on the re-query after its insert, and
                // GetRecentServerNameList passes false.
                if (bEnsureCNIsOpen)
                {
                    sResult = iDcomDll.WaitforOpenToComplete();

                    if (sResult != "")
                    {
                        // Set only on this path, so a true flag means the readiness wait itself
                        // returned an error rather than the query.
                        bServiceNotReady = true;
                        // The product message is appended directly to the remote error with no
                        // separator, e.g. "<remote text>" followed by ProductFullName and "
                        // service is not ready yet.  Please try again later.", and Cleanup then
                        // adds the routine suffix.
                        sResult += AppUtils.ProductFullName + " service is not ready yet.  Please try again later.";
                        goto Cleanup;
                    }
                }

                // rs is filled by the remote call; with a non-empty result the caller should not
                // rely on rs.
                sResult = iDcomDll.GetAOLSettingsRS(sSQL, out rs);
                if (sResult != "") goto Cleanup;
            }
            catch (Exception xError)
            {
                sResult = xError.Message + "\r\n" + xError.StackTrace;
            }

        Cleanup:
            iDcomDll = null;

            if (sResult.Length > 0)
            {
                sResult += "\r\nRoutine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().ToString();
            }

            return sResult;
        }

        /// <summary>
        /// Reads the LanroVex RTO license option from the local IAOLDCom object into
        /// iLanroVexRTOLicenseOption, returning "" on success or an error message.
        /// </summary>
        public static string GetLanroVexRTOLicenseOption(out int iLanroVexRTOLicenseOption)
        {
            string sResult = "";

            // Preset to 9999 before any step runs, so if the host lookup or object fetch fails the
            // caller receives 9999 rather than an unassigned value.
            iLanroVexRTOLicenseOption = 9999;

            AOLUtils.IAOLDCom iDcomDll = null;

            string sServerName = string.Empty;

            string sServerType = string.Empty;

            string sAOLHomeDir = string.Empty;

            try
            {
                AOLUtils.RegUtils.GetKeyPathAlbeDexInternalVersion();

                sResult = AOLUtils.NetUtils.GetLocalHostName(out sServerName, true);
                if (sResult != "") goto Cleanup;
                sResult = RemotingHelper.RemotingUtils.GetDComObjectOnServer(sServerName, out iDcomDll);
                if (sResult != "") goto Cleanup;

                // Only here does the out value get replaced by whatever the remote object reports.
                sResult = iDcomDll.GetLanroVexRTOLicenseOption(out iLanroVexRTOLicenseOption);
                if (sResult != "") goto Cleanup;
            }
            catch (Exception xError)
            {
                sResult = xError.Message + "\r\n" + xError.StackTrace;
            }

        Cleanup:
            if (sResult.Length > 0)
            {
                sResult += "\r\nRoutine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().ToString();
            }

            return sResult;
        }

        /// <summary>
        /// Asks the local IAOLDCom object for the server-message culture stored in the registry, as
        /// a three-letter name, plus three parallel lists describing the installed languages.
        /// Returns "" on success or an error message.
        /// </summary>
        public static string GetLocaleForServerMessagesInRegistryAndAOLInstalledLanguages(out string sThreeLetterNameServerCultureInRegistry, out List<string> lstName, out List<string> lstDisplayName, out List<string> lstThreeLetterWindowsLanguageName)
        {
            string sResult = "";

            AOLUtils.IAOLDCom iDcomDll = null;

            string sServerName = string.Empty;
            // The string out value starts as "" and the three lists as null, so a failure before
            // the remote call leaves lists that callers must null-check.
            sThreeLetterNameServerCultureInRegistry = "";
            lstName = null;
            lstDisplayName = null;
            lstThreeLetterWindowsLanguageName = null;

            try
            {
                sResult = AOLUtils.NetUtils.GetLocalHostName(out sServerName, true);
                if(sResult!="") goto Cleanup;
                sResult = RemotingHelper.RemotingUtils.GetDComObjectOnServer(sServerName, out iDcomDll);
                if(sResult!="") goto Cleanup;

                // The three lists are filled by the remote call; index i in each list describes
                // the same language only as far as the remote side keeps them in step.
                sResult = iDcomDll.GetLocaleForServerMessagesInRegistryAndAOLInstalledLanguages(out sThreeLetterNameServerCultureInRegistry, out lstName, out lstDisplayName, out lstThreeLetterWindowsLanguageName);
                if(sResult!="") goto Cleanup;
             }
            catch (Exception xError)
            {
                sResult = xError.Message + "\r\n" + xError.StackTrace;
            }

        Cleanup:
            if (sResult.Length > 0)
            {
                sResult += "\r\nRoutine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().ToString();
            }

            return sResult;
        }

        /// <summary>
        /// Executes a non-query SQL statement against the settings database through the local
        /// IAOLDCom object. GetGUIOptions uses it for its insert and SaveFilters for its insert or
        /// update.
        /// </summary>
        public static string ExecuteNonQueryForAOLSettingsDB(string sSQL)
        {
            string sResult = "";

            string sServerName;
            AOLUtils.IAOLDCom iDcomDll = null;

            try
            {
                sResult = AOLUtils.NetUtils.GetLocalHostName(out sServerName, true);
                if (sResult != "") goto Cleanup;
                sResult = RemotingHelper.RemotingUtils.GetDComObjectOnServer(sServerName, out iDcomDll);
                if (sResult != "") goto Cleanup;

                sResult = iDcomDll.ExecuteNonQueryForAOLSettingsDB(sSQL);
                if (sResult != "") goto Cleanup;
            }
            catch (Exception xError)
            {
                sResult = xError.Message + "\r\n" + xError.StackTrace;
            }

        Cleanup:
            iDcomDll = null;

            if (sResult.Length > 0)
            {
                sResult += "\r\nRoutine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().ToString();
            }

            return sResult;
        }

        /// <summary>
        /// Forwards a change statement, a confirming statement and a target count to the local
        /// IAOLDCom object in a single call, and relays the string it returns; this side does no
        /// checking of the count itself.
        /// </summary>
        public static string ChangeAndConfirmForAOLSettingsDB(string sSQLChange, string sSQLConfirm, int nCountTarget)
        {
            string sResult = "";

            string sServerName;
            AOLUtils.IAOLDCom iDcomDll = null;

            try
            {
                sResult = AOLUtils.NetUtils.GetLocalHostName(out sServerName, true);
                if (sResult != "") goto Cleanup;
                sResult = RemotingHelper.RemotingUtils.GetDComObjectOnServer(sServerName, out iDcomDll);
                if (sResult != "") goto Cleanup;

                sResult = iDcomDll.ChangeAndConfirmForAOLSettingsDB(sSQLChange, sSQLConfirm, nCountTarget);
                if (sResult != "") goto Cleanup;
            }
            catch (Exception xError)
            {
                sResult = xError.Message + "\r\n" + xError.StackTrace;
            }

        Cleanup:
            iDcomDll = null;

            if (sResult.Length > 0)
            {
                sResult += "\r\nRoutine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().ToString();
            }

            return sResult;
        }

        /// <summary>
        /// Runs a counting query against the settings database remotely and returns the count in
        /// nCount. SaveFilters uses it to decide between insert and update.
        /// </summary>
        public static string CountRsForAOLSettingsDB(string sSQL, out int nCount)
        {
            string sResult = "";
            // -1 is the value left in nCount whenever an error occurs before the remote call
            // assigns it.
            nCount = -1;

            string sServerName;
            AOLUtils.IAOLDCom iDcomDll = null;

            try
            {
                sResult = AOLUtils.NetUtils.GetLocalHostName(out sServerName, true);
                if (sResult != "") goto Cleanup;
                sResult = RemotingHelper.RemotingUtils.GetDComObjectOnServer(sServerName, out iDcomDll);
                if (sResult != "") goto Cleanup;

                sResult = iDcomDll.CountRsForAOLSettingsDB(sSQL, out nCount);
                if (sResult != "") goto Cleanup;
            }
            catch (Exception xError)
            {
                sResult = xError.Message + "\r\n" + xError.StackTrace;
            }

        Cleanup:
            iDcomDll = null;

            if (sResult.Length > 0)
            {
                sResult += "\r\nRoutine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().ToString();
            }

            return sResult;
        }

        /// <summary>
        /// Runs sSQL against the settings database through the local IAOLDCom object and returns a
        /// single value in xObj.
        /// </summary>
        public static string GetConfigInfoForAOLSettingsDB(string sSQL, out object xObj)
        {
            string sResult = "";
            // xObj starts as DBNull.Value, so a failure before the remote call yields DBNull.Value
            // rather than null.
            xObj = DBNull.Value;

            string sServerName;
            AOLUtils.IAOLDCom iDcomDll = null;

            try
            {
                sResult = AOLUtils.NetUtils.GetLocalHostName(out sServerName, true);
                if (sResult != "") goto Cleanup;
                sResult = RemotingHelper.RemotingUtils.GetDComObjectOnServer(sServerName, out iDcomDll);
                if (sResult != "") goto Cleanup;

                sResult = iDcomDll.GetConfigInfoForAOLSettingsDB(sSQL, out xObj);
                if (sResult != "") goto Cleanup;
            }
            catch (Exception xError)
            {
                sResult = xError.Message + "\r\n" + xError.StackTrace;
            }

        Cleanup:
            iDcomDll = null;

            if (sResult.Length > 0)
            {
                sResult += "\r\nRoutine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().ToString();
            }

            return sResult;
        }
        #endregion

        #region Static Utitilty Routines

        /// <summary>
        /// Forwards a project name and a configuration database path to the local IAOLDCom object's
        /// AddSignalTags and relays its result string.
        /// </summary>
        public static string AddSignalTags(string sProjectName, string sConfigDBPathName)
        {
            string sResult = "";

            string sServerName;
            AOLUtils.IAOLDCom iDcomDll = null;

            try
            {
                sResult = AOLUtils.NetUtils.GetLocalHostName(out sServerName, true);
                if (sResult != "") goto Cleanup;
                sResult = RemotingHelper.RemotingUtils.GetDComObjectOnServer(sServerName, out iDcomDll);
                if (sResult != "") goto Cleanup;

                sResult = iDcomDll.AddSignalTags(sProjectName, sConfigDBPathName);
                if (sResult != "") goto Cleanup;
            }
            catch (Exception xError)
            {
                sResult = xError.Message + "\r\n" + xError.StackTrace;
            }

        Cleanup:
            iDcomDll = null;

            if (sResult.Length > 0)
            {
                sResult += "\r\nRoutine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().ToString();
            }

            return sResult;
        }

        /// <summary>
        /// Forwards the configuration database path, new project name and sPw to the local IAOLDCom
        /// object unchanged; sPw is passed as given and not used on this side.
        /// </summary>
        public static string UpdateProjectName(string sCfgDBPathName, string sProjectName, string sPw)
        {
            string sResult = "";

            string sServerName;
            AOLUtils.IAOLDCom iDcomDll = null;

            try
            {
                sResult = AOLUtils.NetUtils.GetLocalHostName(out sServerName, true);
                if (sResult != "") goto Cleanup;
                sResult = RemotingHelper.RemotingUtils.GetDComObjectOnServer(sServerName, out iDcomDll);
                if (sResult != "") goto Cleanup;

                sResult = iDcomDll.UpdateProjectName(sCfgDBPathName, sProjectName, sPw);
                if (sResult != "") goto Cleanup;
            }
            catch (Exception xError)
            {
                sResult = xError.Message + "\r\n" + xError.StackTrace;
            }

        Cleanup:
            iDcomDll = null;

            if (sResult.Length > 0)
            {
                sResult += "\r\nRoutine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().ToString();
            }

            return sResult;
        }

        /// <summary>
        /// Passes old and new project paths together with sPw to the local IAOLDCom object's
        /// CheckModelPathes and relays its result string.
        /// </summary>
        public static string CheckModelPathes(string sOldProjectPath, string sNewProjectPath, string sPw)
        {
            string sResult = "";

            string sServerName;
            AOLUtils.IAOLDCom iDcomDll = null;

            try
            {
                sResult = AOLUtils.NetUtils.GetLocalHostName(out sServerName, true);
                if (sResult != "") goto Cleanup;
                sResult = RemotingHelper.RemotingUtils.GetDComObjectOnServer(sServerName, out iDcomDll);
                if (sResult != "") goto Cleanup;

                sResult = iDcomDll.CheckModelPathes(sOldProjectPath, sNewProjectPath, sPw);
                if (sResult != "") goto Cleanup;
            }
            catch (Exception xError)
            {
                sResult = xError.Message + "\r\n" + xError.StackTrace;
            }

        Cleanup:
            iDcomDll = null;

            if (sResult.Length > 0)
            {
                sResult += "\r\nRoutine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().ToString();
            }

            return sResult;
        }

        /// <summary>
        /// Sends the caller's table and sSQL to the local IAOLDCom object so the remote side can
        /// commit it to the settings database.
        /// </summary>
        public static string CommitCliRSForAOLSettingsDB(string sSQL, ref DataTable rs)
        {
            string sResult = "";

            string sServerName;
            AOLUtils.IAOLDCom iDcomDll = null;

            try
            {
                sResult = AOLUtils.NetUtils.GetLocalHostName(out sServerName, true);
                if (sResult != "") goto Cleanup;
                sResult = RemotingHelper.RemotingUtils.GetDComObjectOnServer(sServerName, out iDcomDll);
                if (sResult != "") goto Cleanup;

                // rs is passed by ref, so after this call the caller's variable holds whatever
                // table reference the remote side leaves in it.
                sResult = iDcomDll.CommitCliRSForAOLSettingsDB(sSQL, ref rs);
                if (sResult != "") goto Cleanup;
            }
            catch (Exception xError)
            {
                sResult = xError.Message + "\r\n" + xError.StackTrace;
            }

        Cleanup:
            iDcomDll = null;

            if (sResult.Length > 0)
            {
                sResult += "\r\nRoutine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().ToString();
            }

            return sResult;
        }

        /// <summary>
        /// Gets the names from the RecentComputerNames table, most recent first
        /// </summary>
        public static string GetRecentServerNameList(out List<string> lstRecentServerName)
        {
            string sResult = "";
            DataTable rs = null;
            bool bFlag = false;

            lstRecentServerName = null;

            try
            {
                //get the list of recent server names from the table RecentComputerName
                //for example, Machine1, Machine2, Machine3
                sResult = GetAOLSettingsRS("SELECT * FROM RecentComputerNames ORDER BY ID DESC", false, out rs, out bFlag);
                // No readiness wait is requested (false), so this query runs even if the service
                // is still opening and would surface that as an ordinary error string.
                if (sResult != "") goto Cleanup;

                // The list is only created after a successful read, so on any failure
                // lstRecentServerName stays null rather than empty.
                lstRecentServerName = new List<string>();

                // Rows are taken in the order of ORDER BY ID DESC, so the highest ID comes first
                // in the list.
                foreach (DataRow dr in rs.Rows)
                {
                    if (dr["Name"] != null)
                    {
                        lstRecentServerName.Add(dr["Name"].ToString());
                    }
                }
            }
            catch (Exception xError)
            {
                sResult = xError.Message + "\r\n" + xError.StackTrace;
            }

        // ClearDataTable runs on every exit path, including after the catch, to release the table
        // fetched above.
        Cleanup:
            AOLUtils.SQLDBUtils.ClearDataTable(ref rs);

            if (sResult.Length > 0)
            {
                sResult += "\r\nRoutine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().ToString();
            }

            return sResult;
        }

        #endregion

        #region WinAppContent Related Routines

        /// <summary>
        /// Gets all the GUI options from the CliGUIOptions table for the PC that this GUI is running on.
        /// If no row exists for this PC, a row is inserted first and then read back.
        /// The name filter lists and the UOM mapping list for the current application type are
        /// filled from the retrieved options.
        /// </summary>
        public string GetGUIOptions()
        {
            // Results are written into dicClintGUIOption and the filter lists only after both
            // queries succeed; on an early error these fields keep whatever they held before.
            string sResult = "";

            DataTable rs = null;
            DataRow dr;
            string sSQL;
            object xCurr;
            string sCurrColName;
            bool bServiceNotReady;

            try
            {
                string sDataFilePathName = System.IO.Path.Combine(AOLUtils.AppContentBase.AOLSysWorkDir, FileNames.AOLSettingsDataFileName);
                // The row is selected by the current machine name, so each PC has its own
                // CliGUIOptions row.
                sSQL = "SELECT * FROM CliGUIOptions WHERE PCName='" + AOLUtils.AppContentBase.CurrentMachineName + "'";
                // The first query waits for the service to finish opening (true), so a GUI started
                // alongside the service gets a "not ready" error instead of a failed query.
                sResult = GetAOLSettingsRS(sSQL, true, out rs, out bServiceNotReady);
                if (sResult != "") goto Cleanup;

                //no GUI options for this computer is found
                //insert a row into CliGUIOptions table
                if (rs.Rows.Count == 0)
                {
                    // The empty table is released before the re-query because the out parameter of
                    // the next GetAOLSettingsRS call replaces the reference in rs.
                    rs.Clear();
                    rs.Dispose();
                    rs = null;
                    // Only PCName is supplied in the insert; any other column values in the new
                    // row come from the database, not from this code.
                    sResult = ExecuteNonQueryForAOLSettingsDB("INSERT INTO CliGUIOptions (PCName) VALUES ('" + AOLUtils.AppContentBase.CurrentMachineName + "')");
                    if (sResult != "") goto Cleanup;

                    // false is passed here because the service readiness was already checked by
                    // the first query.
                    sResult = GetAOLSettingsRS(sSQL, false, out rs, out bServiceNotReady);
                    if (sResult != "") goto Cleanup;

                    // An insert that reports success but still produces no readable row is turned
                    // into a localized error rather than letting rs.Rows[0] below throw.
                    if (rs.Rows.Count <= 0)
                    {
                        sResult = String.Format(AOLLocalization.Properties.Resources.FailedToGetARecordFromCliGUIOptionsAfterTheRecordHasBeenInserted);
                        goto Cleanup;
                    }
                }

                //currently, we only need one row from the rs
                dicClintGUIOption.Clear();
                // Only the first row is used, even if more than one row matches this PCName.
                dr = rs.Rows[0];

                for (int i = 0; i < rs.Columns.Count; i++)
                {
                    xCurr = dr[i];
                    // Column names are upper-cased so the dictionary keys and the string
                    // comparisons below do not depend on the column's declared case.
                    sCurrColName = rs.Columns[i].ColumnName.ToUpper();

                    // Of the column-width columns, only the one for the running application type
                    // is kept and renamed to COLUMNWIDTH. For example, with AOLApplicationType
                    // LanroVex, ColumnWidthInLanroVex becomes COLUMNWIDTHINLANROVEX and is stored
                    // under COLUMNWIDTH, while the AlbeDex and HYSYS width columns are dropped.
                    // For an application type not listed here, no COLUMNWIDTH key is added.
                    if (sCurrColName.StartsWith("ColumnWidthIn", StringComparison.InvariantCultureIgnoreCase))
                    {
                        if (AOLUtils.AppContentBase.AOLApplicationType == AOLUtils.AOLAppTypeEnum.AlbeDex &&
                            sCurrColName == "COLUMNWIDTHINALBEDEX")
                        {
                            dicClintGUIOption.Add("COLUMNWIDTH", xCurr);
                        }
                        else if (AOLUtils.AppContentBase.AOLApplicationType == AOLUtils.AOLAppTypeEnum.HYSYS &&
                            sCurrColName == "COLUMNWIDTHINHYSYS")
                        {
                            dicClintGUIOption.Add("COLUMNWIDTH", xCurr);
                        }
                        else if (AOLUtils.AppContentBase.AOLApplicationType == AOLUtils.AOLAppTypeEnum.LanroVex &&
                            sCurrColName == "COLUMNWIDTHINLANROVEX")
                        {
                            dicClintGUIOption.Add("COLUMNWIDTH", xCurr);
                        }
                    }
                    else
                    {
                        // Every other column is stored under its upper-cased name, e.g.
                        // IncludeBadPointsInPlot becomes INCLUDEBADPOINTSINPLOT, which
                        // GetBadPointsVisibleFlag later reads.
                        dicClintGUIOption.Add(sCurrColName, xCurr);
                    }
                }
                // Filters are stored as one string joined by SemicolonReplacement, the same
                // separator SaveFilters joins with. StringSplitOptions.None keeps empty entries,
                // so an empty column value produces a one-element list holding "" rather than an
                // empty list. Each lookup here assumes the column exists; if one does not, the
                // exception is caught and returned as the error string.
                TagNameFilterList = dicClintGUIOption["TAGNAMEFILTERS"].ToString()
                                                                       .Split(new string[] { AOLUtils.AOLConstants.SemicolonReplacement },StringSplitOptions.None)
                                                                       .ToList<string>();

                VNameFilterList = dicClintGUIOption["VNAMEFILTERS"].ToString()
                                                                   .Split(new string[] { AOLUtils.AOLConstants.SemicolonReplacement }, StringSplitOptions.None)
                                                                   .ToList<string>();

                BNameFilterList = dicClintGUIOption["BNAMEFILTERS"].ToString()
                                                                   .Split(new string[] { AOLUtils.AOLConstants.SemicolonReplacement }, StringSplitOptions.None)
                                                                   .ToList<string>();

                DatasetNameFilterList = dicClintGUIOption["DATASETNAMEFILTER"].ToString()
                                                                              .Split(new string[] { AOLUtils.AOLConstants.SemicolonReplacement }, StringSplitOptions.None)
                                                                              .ToList<string>();

                SnapshotNameFilterList = dicClintGUIOption["SNAPSHOTNAMEFILTER"].ToString()
                                                                                .Split(new string[] { AOLUtils.AOLConstants.SemicolonReplacement }, StringSplitOptions.None)
                                                                                .ToList<string>();

                ResultSetNameFilterList = dicClintGUIOption["RESULTSETNAMEFILTER"].ToString()
                                                                                  .Split(new string[] { AOLUtils.AOLConstants.SemicolonReplacement }, StringSplitOptions.None)
                                                                                  .ToList<string>();

                // UOM mapping is kept per application type in separate columns, and only the list
                // for the running type is loaded. Unlike the name filters, it is split on a plain
                // semicolon, mirroring the join in SaveFilters.
                if (AOLUtils.AppContentBase.AOLApplicationType == AOLUtils.AOLAppTypeEnum.AlbeDex)
                {
                    UOMMappingList = dicClintGUIOption["UOMMAPPINGINALBEDEX"].ToString()
                                                                                  .Split(AOLUtils.AOLConstants.CharArraySemicolon)
                                                                                  .ToList<string>();
                }
                else if (AOLUtils.AppContentBase.AOLApplicationType == AOLUtils.AOLAppTypeEnum.LanroVex)
                {
                    UOMMappingList = dicClintGUIOption["UOMMAPPINGINLANROVEX"].ToString()
                                                                               .Split(AOLUtils.AOLConstants.CharArraySemicolon)
                                                                               .ToList<string>();
                }
                else
                {
                    // Any application type other than AlbeDex or LanroVex reads the HYSYS column,
                    // matching the same fallback in SaveFilters.
                    UOMMappingList = dicClintGUIOption["UOMMAPPINGINHYSYS"].ToString()
                                                                           .Split(AOLUtils.AOLConstants.CharArraySemicolon)
                                                                           .ToList<string>();
                }
            }
            catch (Exception xError)
            {
                sResult = xError.Message + "\r\n" + xError.StackTrace;
            }

        Cleanup:
            if (rs != null)
            {
                // Disposal happens here for every path that reaches Cleanup, including the error
                // path after the catch.
                rs.Clear();
                rs.Dispose();
                rs = null;
            }

            if (sResult.Length > 0)
            {
                sResult += "\r\nRoutine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().ToString();
            }

            return sResult;
        }
        
        /// <summary>
        /// Returns the INCLUDEBADPOINTSINPLOT option loaded by GetGUIOptions, which must have run
        /// first for the key to exist. Unlike most routines here it throws on failure instead of
        /// returning an error string.
        /// </summary>
        public bool GetBadPointsVisibleFlag()
        {
            string sResult = "";
            bool bResult = false;

            try
            {
                // The stored value is converted to text and parsed, so a boolean column value
                // works ("True" parses to true), while a null-valued column or non-boolean text
                // makes bool.Parse throw.
                bResult = bool.Parse(this.dicClintGUIOption["INCLUDEBADPOINTSINPLOT"].ToString());
            }
            catch (Exception xError)
            {
                sResult = xError.Message + "\r\n" + xError.StackTrace;
            }

            if (sResult.Length > 0)
            {
                sResult += "\r\nRoutine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().ToString();
                // Any failure is rethrown as a new Exception whose message already carries the
                // original message, stack trace and routine suffix.
                throw new Exception(sResult);
            }
            return bResult;
        }

        /// <summary>
        /// Saves the name filters and the UOM mapping of the current application type
        /// for this PC to the CliGUIOptions table.
        /// </summary>
        public string SaveFilters()
        {
            // Persists the in-memory lists produced by GetGUIOptions or SetNameFilters. It chooses
            // insert or update by counting this PC's rows first. Returns "" on success or the
            // first error message with the routine appended.
            string sResult = "";

            try
            {
                string sSQL, sInsTagNameFilters, sInsVNameFilters, sInsBNameFilters, sInsDatasetNameFilter,
                    sInsSnapshotNameFilter, sInsResultSetNameFilter, sInsUOMMapping;
                // Each list is joined with SemicolonReplacement, the separator GetGUIOptions
                // splits on. Single quotes are then doubled so the text can sit inside a SQL
                // string literal, e.g. a list ["a'b", "c"] becomes "a''b" + SemicolonReplacement +
                // "c".
                sInsTagNameFilters = String.Join(AOLUtils.AOLConstants.SemicolonReplacement, TagNameFilterList).Replace("'", "''");
                sInsVNameFilters = String.Join(AOLUtils.AOLConstants.SemicolonReplacement, VNameFilterList).Replace("'", "''");
                sInsBNameFilters = String.Join(AOLUtils.AOLConstants.SemicolonReplacement, BNameFilterList).Replace("'", "''");
                sInsDatasetNameFilter = String.Join(AOLUtils.AOLConstants.SemicolonReplacement, DatasetNameFilterList).Replace("'", "''");
                sInsSnapshotNameFilter = String.Join(AOLUtils.AOLConstants.SemicolonReplacement, SnapshotNameFilterList).Replace("'", "''");
                sInsResultSetNameFilter = String.Join(AOLUtils.AOLConstants.SemicolonReplacement, ResultSetNameFilterList).Replace("'", "''");
                // The UOM mapping is joined with a plain semicolon, matching the
                // CharArraySemicolon split used when loading.
                sInsUOMMapping = String.Join(AOLUtils.AOLConstants.StringSemicolon, UOMMappingList).Replace("'", "''");

                string sDataFilePathName = System.IO.Path.Combine(AOLUtils.AppContentBase.AOLSysWorkDir, FileNames.AOLSettingsDataFileName);

                int nCount;
                // The count decides below between inserting a new row and updating the existing
                // one; a count of 0 leads to an insert.
                sResult = CountRsForAOLSettingsDB("SELECT COUNT(*) As MyCount FROM CliGUIOptions WHERE PCName = '" + AOLUtils.AppContentBase.CurrentMachineName + "'", out nCount);
                if (sResult != "") goto Cleanup;

                string sFlagToUpdate;
                // The column name chosen here is spliced directly into the SQL, so it must match
                // one of the three UOM mapping columns. Any application type other than AlbeDex or
                // LanroVex maps to the HYSYS column, as in GetGUIOptions.
                if (AOLUtils.AppContentBase.AOLApplicationType == AOLUtils.AOLAppTypeEnum.AlbeDex)
                {
                    sFlagToUpdate = "UOMMappingInAlbeDex";
                }
                else if (AOLUtils.AppContentBase.AOLApplicationType == AOLUtils.AOLAppTypeEnum.LanroVex)
                {
                    sFlagToUpdate = "UOMMappingInLanroVex";
                }
                else
                {
                    sFlagToUpdate = "UOMMappingInHYSYS";
                }
                // Only the name filters and the current application type's UOM mapping column are
                // written; column widths and the other application types' mappings are left
                // untouched.
                if (nCount <= 0)
                {
                    //insert into
                    sSQL = "INSERT INTO CliGUIOptions (PCName, " +
                                                       "TagNameFilters, " +
                                                       "VNameFilters, " +
                                                       "BNameFilters, " +
                                                       "DataSetNameFilter, " +
                                                       "SnapshotNameFilter, " +
                                                       "ResultSetNameFilter," +
                                                        sFlagToUpdate + ") " +
                                            "VALUES ('" + AOLUtils.AppContentBase.CurrentMachineName + "', " +
                                                    "'" + sInsTagNameFilters + "'," +
                                                    "'" + sInsVNameFilters + "', " +
                                                    "'" + sInsBNameFilters + "', " +
                                                    "'" + sInsDatasetNameFilter + "', " +
                                                    "'" + sInsSnapshotNameFilter + "', " +
                                                    "'" + sInsResultSetNameFilter + "'," +
                                                     "'" + sInsUOMMapping + "')";
                }
                else
                {
                    //update
                    sSQL = "UPDATE CliGUIOptions " +
                             "SET   PCName = '" + AOLUtils.AppContentBase.CurrentMachineName + "'," +
                                 "TagNameFilters = '" + sInsTagNameFilters + "', " +
                                 "VNameFilters = '" + sInsVNameFilters + "', " +
                                 "BNameFilters = '" + sInsBNameFilters + "', " +
                                 "DataSetNameFilter = '" + sInsDatasetNameFilter + "', " +
                                 "SnapshotNameFilter = '" + sInsSnapshotNameFilter + "', " +
                                 "ResultSetNameFilter = '" + sInsResultSetNameFilter + "', " +
                                 sFlagToUpdate + "='" + sInsUOMMapping + "'" +
                            " WHERE   PCName = '" + AOLUtils.AppContentBase.CurrentMachineName + "'";
                }
                // A single statement is executed, so either the insert or the update is sent,
                // never both.
                sResult = ExecuteNonQueryForAOLSettingsDB(sSQL);
                if (sResult != "") goto Cleanup;
            }
            catch (Exception xError)
            {
                sResult = xError.Message + "\r\n" + xError.StackTrace;
            }

        Cleanup:
            if (sResult.Length > 0)
            {
                sResult += "\r\nRoutine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().ToString();
            }
            return sResult;
        }
                
        /// <summary>
        /// Returns the in-memory list for a filter type name matched case-insensitively: Tag, Var,
        /// Block, Dataset, Snapshot, ResultSet or UOMMapping. Returns null for a null type and
        /// throws for any other name.
        /// </summary>
        public List<string> GetNameFilters(string sFilterType)
        {
            string sResult = "";

            try
            {
                // A null type yields null rather than an exception, unlike an unrecognized name.
                if (sFilterType == null)
                {
                    return null;
                }
                if (sFilterType.Equals("Tag", StringComparison.InvariantCultureIgnoreCase))
                {
                    // The field itself is returned, not a copy, so changes a caller makes to the
                    // returned list alter this object's filters and are saved by a later
                    // SaveFilters.
                    return TagNameFilterList;
                }
                else if (sFilterType.Equals("Var", StringComparison.InvariantCultureIgnoreCase))
                {
                    return VNameFilterList;
                }
                else if (sFilterType.Equals("Block", StringComparison.InvariantCultureIgnoreCase))
                {
                    return BNameFilterList;
                }
                else if (sFilterType.Equals("Dataset", StringComparison.InvariantCultureIgnoreCase))
                {
                    return DatasetNameFilterList;
                }
                else if (sFilterType.Equals("Snapshot", StringComparison.InvariantCultureIgnoreCase))
                {
                    return SnapshotNameFilterList;
                }
                else if (sFilterType.Equals("ResultSet", StringComparison.InvariantCultureIgnoreCase))
                {
                    return ResultSetNameFilterList;
                }
                else if (sFilterType.Equals("UOMMapping", StringComparison.InvariantCultureIgnoreCase))
                {
                    return UOMMappingList;
                }
                else
                {
                    // An unrecognized type sets a localized error that is thrown below, not
                    // returned as a string.
                    sResult = String.Format(AOLLocalization.Properties.Resources.UnexpectedFilterTypeEncountered, sFilterType);
                }
            }
            catch (Exception xError)
            {
                sResult = xError.Message + "\r\n" + xError.StackTrace;
            }

            if (sResult.Length > 0)
            {
                sResult += "\r\nRoutine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().ToString();
                // Throws instead of returning a message because the return type is the list
                // itself.
                throw new Exception(sResult);
            }

            // Each recognized branch returns earlier, and an unrecognized name or an exception
            // throws above, so this line is not reached.
            return null;
        }
        
        /// <summary>
        /// Sets the name filters or the UOM mapping of the given type.  This
        /// call only sets the list of names in memory.  SaveFilters needs to be called
        /// to save these values.
        /// </summary>
        public string SetNameFilters(string sFilterType, string[] arrIn)
        {
            // Accepts the same type names as GetNameFilters, matched case-insensitively, but
            // reports errors through the returned string instead of throwing.
            string sResult = "";

            try
            {
                // Unlike GetNameFilters there is no null check here; a null sFilterType throws
                // NullReferenceException on Equals, which the catch turns into the returned
                // message.
                if (sFilterType.Equals("Tag", StringComparison.InvariantCultureIgnoreCase))
                {
                    // The list field is passed by ref, so CopyStringArrayToStringList can replace
                    // the field's list object as well as fill it; callers holding a list from
                    // GetNameFilters should fetch it again afterwards.
                    sResult = AOLUtils.ArrayUtils.CopyStringArrayToStringList(arrIn, ref TagNameFilterList);
                    if (sResult != "") goto Cleanup;
                }
                else if (sFilterType.Equals("Var", StringComparison.InvariantCultureIgnoreCase))
                {
                    sResult = AOLUtils.ArrayUtils.CopyStringArrayToStringList(arrIn, ref VNameFilterList);
                    if (sResult != "") goto Cleanup;
                }
                else if (sFilterType.Equals("Block", StringComparison.InvariantCultureIgnoreCase))
                {
                    sResult = AOLUtils.ArrayUtils.CopyStringArrayToStringList(arrIn, ref BNameFilterList);
                    if (sResult != "") goto Cleanup;
                }
                else if (sFilterType.Equals("Dataset", StringComparison.InvariantCultureIgnoreCase))
                {
                    sResult = AOLUtils.ArrayUtils.CopyStringArrayToStringList(arrIn, ref DatasetNameFilterList);
                    if (sResult != "") goto Cleanup;
                }
                else if (sFilterType.Equals("Snapshot", StringComparison.InvariantCultureIgnoreCase))
                {
                    sResult = AOLUtils.ArrayUtils.CopyStringArrayToStringList(arrIn, ref SnapshotNameFilterList);
                    if (sResult != "") goto Cleanup;
                }
                else if (sFilterType.Equals("ResultSet", StringComparison.InvariantCultureIgnoreCase))
                {
                    sResult = AOLUtils.ArrayUtils.CopyStringArrayToStringList(arrIn, ref ResultSetNameFilterList);
                    if (sResult != "") goto Cleanup;
                }
                else if (sFilterType.Equals("UOMMapping", StringComparison.InvariantCultureIgnoreCase))
                {
                    sResult = AOLUtils.ArrayUtils.CopyStringArrayToStringList(arrIn, ref UOMMappingList);
                    if (sResult != "") goto Cleanup;
                }
                else
                {
                    // An unknown type leaves every list unchanged and returns the localized error
                    // with the routine suffix.
                    sResult = String.Format(AOLLocalization.Properties.Resources.UnexpectedFilterTypeEncountered, sFilterType);
                }
            }
            catch (Exception xError)
            {
                sResult = xError.Message + "\r\n" + xError.StackTrace;
            }

        Cleanup:
            if (sResult.Length > 0)
            {
                sResult += "\r\nRoutine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().ToString();
            }

            return sResult;
        }
        #endregion
    }
}
