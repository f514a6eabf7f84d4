namespace AlbeDex.WindowsClientAppContent
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using System.Linq;
    using System.Windows;
    using System.Reflection;
    using System.Threading;
    using AOLUtils;
    using BelneLia.Visualisation.CommonShell;

    /// <summary>
    /// Encapsulates all AOL content for a windows client application.  This
    /// content is shared by all windows client applications (PM, Utilities, 
    /// etc.).  
    /// </summary>
    public partial class WinAppContent : ClientAppContent, IWinAppContent

    {
        #region Windows App Data Members

        /// <summary>
        /// Main window interface; Initialize resets it to null, so it has to be assigned again
        /// after every Initialize call.
        /// </summary>
        public IAOLMainWindow m_AOLMainWindow;

        // GUI options...
        public Dictionary<string, object> dicClintGUIOption;
        /// <summary>
        /// Name filter lists for the GUI; Initialize replaces them with new empty lists and the
        /// finalizer clears them.
        /// </summary>
        public List<String> TagNameFilterList;
        public List<String> VNameFilterList;
        public List<String> BNameFilterList;
        public List<String> DatasetNameFilterList;
        public List<String> SnapshotNameFilterList;
        public List<String> ResultSetNameFilterList;
        public List<String> UOMMappingList;
        public List<String> DataSourceNameList;

        // Message Queues...
        public AOLMessageQueue m_MessageQueue;
        /// <summary>
        /// Message queue references are only declared and held here; nothing in this class creates,
        /// reads or clears them.
        /// </summary>
        public AOLMessageQueue m_Off2OnMessageQueue;
        public AOLMessageQueue m_TagValidationMessageQueue;
        public AOLMessageQueue m_DCRunMessageQueue;
        public AOLMessageQueue m_ModelRunMessageQueue;
        public AOLMessageQueue m_ExcelImportMessageQueue;
        public AOLMessageQueue m_ConsistencyCheckMessageQueue;

        // The Data Server...
        public IAOLDataServer m_TheDataServer;

        // The Project engine object...
        public IAOLEngine m_TheEngine;

        // PID of the AOLSvc which is running the engine...
        public Int32 m_PID;

        //Client IO Status String
        public string[,] arrDeviceInfo;

        // Signal values...
        public Dictionary<string, SigNameVal> dicSigVal;

        // Configuration...
        private IAOLConfig m_TheConfigObj;
        /// <summary>
        /// Client ID and client folder from the configuration; Initialize resets both to empty
        /// text, not null.
        /// </summary>
        public string m_CfgClientID;
        public string m_ClientFolder;
        #endregion

        #region Windows App Data Accessors

        /// <summary>
        /// Provides access to the m_ContinueAfterStartupWindow data member.        
        /// </summary>
        private bool m_ContinueAfterStartupWindow; 
        /// <summary>
        /// Plain flag with no logic behind it; Initialize resets it to false on every call.
        /// </summary>
        public bool ContinueAfterStartupWindow
        {
            get
            {
                return m_ContinueAfterStartupWindow;
            }

            set
            {
                m_ContinueAfterStartupWindow = value;
            }
        }
        #endregion

        #region Windows App Methods
        //*******************************************************************
        // Constructor
        //*******************************************************************
        public WinAppContent
            (
            AOLAppTypeEnum   iAOLApplicationType
            )
        {
            // The application type is set before Initialize runs, so Initialize and everything
            // that follows it work with the chosen type.
            m_AppInitializationComplete = false;

            //----------------------------------------------------------------------
            // set the application type..
            //----------------------------------------------------------------------
            AppContentBase.AOLApplicationType = iAOLApplicationType;

            //----------------------------------------------------------------------
            // Call Initialize() to get everything set for first run within
            // the shared client osoft...
            //----------------------------------------------------------------------
            Initialize();
        }
        //*******************************************************************
        // Destructor
        //*******************************************************************
        ~WinAppContent()
        {
            // Finalizer: it runs on the garbage collector's thread, so any exception is caught and
            // kept only in a local string, and nothing is shown or thrown.
            string sErrorInfo = "";

            try
            {
                // The lists are cleared only inside this branch, so if the GUI option dictionary
                // is already null the lists are left untouched.
                if (this.dicClintGUIOption != null)
                {
                    this.dicClintGUIOption.Clear();
                    this.dicClintGUIOption = null;

                    if (TagNameFilterList != null) TagNameFilterList.Clear();
                    if (VNameFilterList != null) VNameFilterList.Clear();
                    if (BNameFilterList != null) BNameFilterList.Clear();
                    if (DatasetNameFilterList != null) DatasetNameFilterList.Clear();
                    if (SnapshotNameFilterList != null) SnapshotNameFilterList.Clear();
                    if (ResultSetNameFilterList != null) ResultSetNameFilterList.Clear();
                    if (UOMMappingList != null) UOMMappingList.Clear();
                    if (DataSourceNameList != null) DataSourceNameList.Clear();
                }
            }
            catch (Exception ex)
            {
                sErrorInfo = ex.Message + "\r\n" + ex.StackTrace;
            }

            // finish up
            if (sErrorInfo.Length > 0)
            {
                // The Routine line is built in the same way as in the other methods, but here the
                // text is discarded once the finalizer returns.
                sErrorInfo += "\r\nRoutine=" + MethodInfo.GetCurrentMethod().ReflectedType.Name + "." + MethodInfo.GetCurrentMethod().ToString();

                // show nothing, destructor can't return anything reasonable
            }
        }

        // *********************************************************************
        // Initialize()
        // *********************************************************************
        public void Initialize()
        {
            // Resets this object to a fresh state and can be called again later; unlike most
            // methods here it throws an Exception carrying the error text and the Routine line
            // instead of returning it.
            string sErrorInfo = "";

            try
            {
                // Base initialization runs first so that the Windows-specific values set below
                // replace anything the base sets for the same members.
                base.Initialize();

                // some "windows specific" initialization...
                m_AOLMainWindow = null;
                // Clears the failure flag and the startup-window flag so that a repeat call starts
                // from a clean state.
                m_InitializationFailed = false;
                m_ContinueAfterStartupWindow = false;
                // Schema information is loaded here; later calls to
                // AOLSystemHelper.GetAOLDataType, GetIDFldName and the timestamp index lookups
                // depend on the schema data.
                AOLSystemHelper.InitializeSchema();

                // null this...
                m_TheConfigObj = null;
                // The config object is dropped above, so TheConfigObj has to be set again before
                // CommitChangeToDB, LogChange or the other database methods are called.
                m_CfgClientID = "";
                m_ClientFolder = "";

                m_AOLSysWorkDirTop = "";

                // Instantiate this...
                dicClintGUIOption = new Dictionary<string, object>();
                // New empty collections replace any existing ones rather than clearing them, so
                // references taken earlier by other code keep their old contents.
                TagNameFilterList = new List<string>();
                VNameFilterList = new List<string>();
                BNameFilterList = new List<string>();
                DatasetNameFilterList = new List<string>();
                SnapshotNameFilterList = new List<string>();
                ResultSetNameFilterList = new List<string>();
                DataSourceNameList = new List<string>();

                //Set Multiproject info
                m_ProjectCanBeEdited = false;
                // The edit permission flags start as false and must be granted by other code after
                // initialization.
                m_AuthorizedToEditProject = false;

                // clear password...
                Pw = "";

                // instantiate data members...
                dicSigVal = new Dictionary<string, SigNameVal>();
                // Client objects for config and engine start as null; they are set later through
                // the ClientObjForConfig and ClientObjForEngine properties.
                m_ClientObjForConfig = null;
                m_ClientObjForEngine = null;

                // Setting the culture to null and the name to empty text makes the ServerCulture
                // and ServerCultureName getters call GetServerCulture on first use.
                m_ServerCulture = null;
                m_ServerCultureName = "";

            }
            catch (Exception ex)
            {
                sErrorInfo = ex.Message + "\r\n" + ex.StackTrace;
            }

            // finish up
            if (sErrorInfo.Length > 0)
            {
                sErrorInfo += "\r\nRoutine=" + MethodInfo.GetCurrentMethod().ReflectedType.Name + "." + MethodInfo.GetCurrentMethod().ToString();
                // The exception message holds the original message, the stack trace and the
                // Routine line, so the original exception type is not kept.
                throw new Exception(sErrorInfo);
            }
        }

        #region Configuration

        /// <summary>
        /// Provides access to the m_TheConfigObj data member.
        /// </summary>
        public IAOLConfig TheConfigObj
        {
            // Plain access to the config object; every database method in this class calls through
            // this reference.
            get
            {
                return m_TheConfigObj;
            }

            set
            {
                m_TheConfigObj = value;
            }
        }
        #endregion

        /// <summary>
        /// Provides access to the m_RTProjInfo data member.
        /// </summary>
        private ProjInfo m_RTProjInfo;
        /// <summary>
        /// Plain holder for a ProjInfo instance; the change methods in this class use
        /// base.TheProjInfo, not this property.
        /// </summary>
        public ProjInfo RTProjInfo
        {
            get
            {
                return m_RTProjInfo;
            }

            set
            {
                m_RTProjInfo = value;
            }
        }
        #region Methods for Managing Project Change

        //*******************************************************************
        // CommitChange() - Will commit one change to DB or log it for a later commit
        //*******************************************************************
        public string CommitChange
            (
            string  sTableName,
            string  sFieldName,
            string  sID,
            string  sID2,
            object  xObj
            )
        {
            // Applies one field edit. It returns empty text on success, and also when a protected
            // formula edit is refused, and returns error text with a Routine line on failure.
            string  sErrorInfo  = "";
            string  sTableNameUpper, sIDFldName, sIDFldName2;
            bool    bCommitToDB;
            bool    bClearInitTag = false;
            object  xOldVal;
            short   nAOLDataType;
            
            try
            {
                // The uppercase table name is passed on to the ProjInfo and schema lookups; the
                // original casing goes to AddChange and CommitChangeToDB, which uppercases it
                // again.
                sTableNameUpper = sTableName.ToUpper();
                if (sTableNameUpper.Equals("TAGS", StringComparison.InvariantCultureIgnoreCase) == true)
                {
                    // FORMULA edits on TAGS are checked for protection; TAGTYPE edits are checked
                    // for whether the tag's initialization must be cleared.
                    if (sFieldName.Equals("FORMULA", StringComparison.InvariantCultureIgnoreCase) == true)
                    {
                        string sVal = xObj.ToString();
                        // A value that EncryptUtils reports as protected and that also starts with
                        // PROTECTED:* is refused; the early return gives empty text, so the caller
                        // sees success even though nothing was written or logged.
                        if (EncryptUtils.isProtectedFormula(sVal) && sVal.StartsWith("PROTECTED:*",StringComparison.InvariantCultureIgnoreCase))
                        {
                            // This case is not permitted, the GUI should restrict users from doing this.
                            Debug.WriteLine(sFieldName + " Change Blocked for PROTECTED Tag {0}", sID);
                            // This return skips the Routine handling below because there is no
                            // error text to annotate.
                            return "";
                        }

                    }
                    else if (sFieldName.Equals("TAGTYPE", StringComparison.InvariantCultureIgnoreCase) == true &&
                        short.Parse(xObj.ToString()) != 4)
                    {
                        // the tag's initialization must be cleared once the change is in...
                        bClearInitTag = true;
                    }
                }

                //---------------------------------------------------------------------------------------------
                // The config part of PM must commit the change to the config DB right away...
                //---------------------------------------------------------------------------------------------
                if (AppContentBase.AOLApplicationType == AOLAppTypeEnum.AOLStudio || AppContentBase.AOLApplicationType == AOLAppTypeEnum.AOLConfigExtractImportExport)
                {
                    // AOLStudio and AOLConfigExtractImportExport always write at once. Other types
                    // read the CFGDBUPDATE option as text through Convert.ToBoolean, so a missing
                    // key or a value other than true/false throws, and that exception becomes the
                    // returned error text.
                    bCommitToDB = true;
                }
                else if (Convert.ToBoolean(dicClintGUIOption["CFGDBUPDATE"].ToString()) == true)
                {
                    bCommitToDB = true;
                }
                else
                {
                    // With the option false the edit is only recorded, and it reaches the database
                    // when CommitChangesToDB is called.
                    bCommitToDB = false;
                }

                // branch
                
                if (bCommitToDB == false)  
                {
                    // We do NOT commit this change to the config DB, rather
                    // we log the change so it can be committed later.  Thus,
                    // determine the old value...
                    xOldVal = null;
                    // The current value is read from the project info before the change is
                    // recorded, so the change group keeps both the old and the new value.
                    sErrorInfo = base.TheProjInfo.GetProp(sTableNameUpper, sFieldName, sID, sID2, out xOldVal);
                    if (sErrorInfo.Length > 0)
                    {
                        goto finished;
                    }

                    // log the change so it can be committed later...
                    sErrorInfo = base.TheProjInfo.thePChangeGroup.AddChange(sTableName, sFieldName, sID, sID2, xOldVal, xObj);
                    // A recorded change is not sent to the database here; the initialization
                    // clearing below still runs for a TAGTYPE edit even though the database has
                    // not changed yet.
                    if (sErrorInfo.Length > 0)
                    {
                        goto finished;
                    }
                }
                else
                {
                    // We SHOULD commit this change to the config DB immediately...

                    // determine ID field names...
                    sErrorInfo = SchemaUtils.GetIDFldName(sTableNameUpper, sID, sID2, out sIDFldName, out sIDFldName2);
                    // The immediate path has to work out the ID column names itself, because only
                    // recorded changes carry them in the PChange object.
                    if (sErrorInfo.Length > 0)
                    {
                        goto finished;
                    }

                    //----------------------------------------------------------------------------            
                    // Commit change to DB...
                    //----------------------------------------------------------------------------            
                    sErrorInfo = CommitChangeToDB(sTableName, sFieldName, sID, sID2, sIDFldName, sIDFldName2, xObj);
                    if (sErrorInfo.Length > 0)
                    {
                        goto finished;
                    }
                }

                //--------------------------------------------------------------------------------
                // A tag whose type was changed gets its initialization cleared...
                //--------------------------------------------------------------------------------
                if (bClearInitTag == true)
                {
                    // Runs only after the change has been written or recorded. Example: setting
                    // TAGTYPE to 2 clears the tag's initialization, while setting it to 4 does
                    // not; a non-numeric TAGTYPE makes short.Parse throw, which becomes the
                    // returned error text.
                    sErrorInfo = TheConfigObj.ClearInitTag(base.Pw, sID);
                    if (sErrorInfo != "")
                    {
                        goto finished;
                    }
                }

                // The data type found here is not used afterwards; the call only makes the method
                // return an error when the table and field are not in the schema.
                sErrorInfo = AOLSystemHelper.GetAOLDataType(sTableNameUpper, sFieldName, out nAOLDataType);
            }
            catch (Exception ex)
            {
                // Any exception, including a null xObj at ToString, is turned into message plus
                // stack trace, so callers only need to check the returned text.
                sErrorInfo = ex.Message + "\r\n" + ex.StackTrace;
            }

        finished:
            // finish up
            if (sErrorInfo.Length > 0)
            {
                // Each method adds its own Routine line, so an error that passes up through
                // several methods collects one Routine line per level.
                sErrorInfo += "\r\nRoutine=" + MethodInfo.GetCurrentMethod().ReflectedType.Name + "." + MethodInfo.GetCurrentMethod().ToString();
            }

            return sErrorInfo;
        }

        //*******************************************************************
        // CommitChangesToDB()
        //*******************************************************************
        public string CommitChangesToDB
            (
            out int     nCount
            )
        {
            // Replays every recorded change through CommitChangeToDB; nCount returns how many were
            // written, even when the run stops early on an error.
            string          sErrorInfo      = "";
            List<PChange>   arrPChange      = null;

            // The out count is set before the try block so that it is always assigned, even when
            // an exception is thrown at once.
            nCount = 0;
            try
            {
                //------------------------------------------------------------
                // Commit changes...
                //------------------------------------------------------------
                if (base.TheProjInfo.thePChangeGroup.dicPChange.Count > 0)
                {
                    //---------------------------------------------------------------------------------
                    // transfer PChange objects to a List so we can sort the PChanges.  This
                    // allows us to commit them in the right order (Vars before SigTags, say; not
                    // TagName before VarID)...
                    //---------------------------------------------------------------------------------
                    arrPChange = new List<PChange>();
                    // The values are copied into a list, which lets the changes be sorted and also
                    // lets entries be removed from the dictionary while the list is walked.
                    foreach (PChange thePChange in base.TheProjInfo.thePChangeGroup.dicPChange.Values)
                    {
                        arrPChange.Add(thePChange);
                    }

                    // sort...
                    arrPChange.Sort();

                    // commit...
                    foreach (PChange thePChange in arrPChange)
                    {
                        // Each change is written with its stored ID column names and new value;
                        // the old value it also holds is not used here.
                        sErrorInfo = CommitChangeToDB(thePChange.TableName, thePChange.FieldName, thePChange.ID, thePChange.ID2, thePChange.IDFldName, thePChange.IDFldName2, thePChange.NewVal);

                        //-------------------------------------------------------------------------
                        // back at high level continue processing...
                        //-------------------------------------------------------------------------
                        if (sErrorInfo.Length > 0)
                        {
                            // On the first failure the loop stops: changes already written have
                            // been removed, and the failed change and all later ones stay in the
                            // dictionary for a retry.
                            goto finished;
                        }

                        // increment our counter...
                        ++nCount;

                        // remove the item from the dictionary...
                        String sKey = thePChange.GetKey();
                        // An entry is removed only after its own commit succeeds. For example,
                        // with five changes and a failure on the third, nCount is 2 and three
                        // entries remain.
                        base.TheProjInfo.thePChangeGroup.dicPChange.Remove(sKey);
                    }
                }

            }
            catch (Exception ex)
            {
                sErrorInfo = ex.Message + "\r\n" + ex.StackTrace;
            }

        finished:
            // finish up
            if (arrPChange != null)
            {
                // Only the temporary sorted list is cleared; the PChange objects still in the
                // dictionary are not affected.
                arrPChange.Clear();
                arrPChange = null;
            }

            if (sErrorInfo.Length > 0)
            {
                sErrorInfo += "\r\nRoutine=" + MethodInfo.GetCurrentMethod().ReflectedType.Name + "." + MethodInfo.GetCurrentMethod().ToString();
            }

            return sErrorInfo;
        }
        #endregion

        #region Direct Config Database Access Methods

        //*******************************************************************
        // CommitChangeToDB() - Will commit one change to the config DB
        //*******************************************************************
        // This routine will commit single change to db 
        public string CommitChangeToDB
            (
            string      sTableName,
            string      sFieldName,
            string      sID,
            string      sID2,
            string      sIDFldName,
            string      sIDFldName2,
            object      xObj
            )
        {
            // Builds and runs one UPDATE on the config database, then updates the project info,
            // the change timestamp and the change log in that order. Returns empty text on
            // success.
            string      sErrorInfo = "";
            double      dTimeStamp = 0.0;
            string      sTableNameUpper, sFieldNameUpper, sSql, sTemp, sObjVal, sDescr;
            string      sName = "";
            short       nTimeStampIndex = 0;
            short       nAOLDataType;
            bool        bTreatSusp = false;
            short       nTreatSusp = 0;
            // Keeps the value as passed, before any AOLFieldValue unwrapping, because the
            // user-entered flag logic and ProjInfo.SetProp need the wrapper and not just the inner
            // value.
            object      xOrigObj = xObj;



            try
            {
                //-----------------------------------------------------------------
                // compose db command...
                //-----------------------------------------------------------------
                // uppercase copies...
                sTableNameUpper     = sTableName.ToUpper();
                sFieldNameUpper     = sFieldName.ToUpper();
                // A SETUP.TREATSUSPECTEDASGOOD edit also needs a separate config object call after
                // the UPDATE, so it is flagged here.
                if (sTableNameUpper == "SETUP" && sFieldNameUpper == "TREATSUSPECTEDASGOOD")
                {
                    bTreatSusp = true;
                }

                // ensure the field is there, otherwise error out...
                sErrorInfo = AOLSystemHelper.GetAOLDataType(sTableNameUpper, sFieldNameUpper, out nAOLDataType);
                // The data type chooses how the value is formatted; a table or field that is not
                // in the schema stops the method before any SQL is built.
                if (sErrorInfo.Length > 0)
                {
                    goto finished;
                }

                //Getting descriptive table name for logging
                sDescr = AOLSystemHelper.dicAOLTableInfo[sTableNameUpper].Name;

                // if necessary, get val out of a PValue object...
                if (xObj.GetType() == typeof(AOLFieldValue))
                {
                    // Only an object whose runtime type is exactly AOLFieldValue is unwrapped,
                    // because the check compares types with ==; from here on xObj holds the plain
                    // value.
                    xObj = ((AOLFieldValue)xObj).TheValue;
                }

                // the value and the assignment statement...
                if (nAOLDataType >= 4 && nAOLDataType <= 6)
                {
                    // convert single quotes for text columns...
                    sObjVal = xObj.ToString();
                    // Data types 4 to 6 are handled as text: single quotes are doubled and the
                    // literal gets the N prefix. Example: O'Neil becomes N'O''Neil', and an empty
                    // value becomes N''.
                    if (sObjVal.Length == 0)
                    {
                        sObjVal = "''";
                    }
                    else
                    {
                        sObjVal = "'" + sObjVal.Replace("'", "''") + "'";
                    }

                    sObjVal = "N" + sObjVal;
                }
                else if (nAOLDataType == (short)AOLDataTypeEnum.ttBoolean)
                {
                    // Booleans are written as 0 or 1 through Convert.ToInt16. For
                    // TREATSUSPECTEDASGOOD any value other than 0 sets the flag that is sent later
                    // to 1.
                    Int16 nVal = Convert.ToInt16(xObj);
                    sObjVal = nVal.ToString();
                    if (bTreatSusp == true)
                    {
                        if (sObjVal == "0") nTreatSusp = 0;
                        else nTreatSusp = 1;
                    }
                }
                else
                {
                    // Other values are written unquoted with commas turned into dots, so a
                    // decimal-comma value such as 3,5 is written as 3.5.
                    sObjVal = xObj.ToString().Replace(",", ".");
                }

                // sSql...
                sSql = "UPDATE " + sTableName + " SET [" + sFieldName + "] = " + sObjVal;

                // The next  statement updates the UserEntered flag if necessary b/c its corresponding field changed...
                // So if we are modifying field FlowUnits, say, the UserEnteredFlag it looks for is FlowUnitsUserEntered
                // The flags were added in CCR20090518_00003, to give us the ability to determine
                // whether a particular field was changed by a human or whether it was committed 
                // in a programmatic fashion.
                if (AOLSystemHelper.HasUserEnteredFlag(sTableName, sFieldName))
                {
                    // A wrapped value decides the flag directly: IsUserEntered true writes 1 and
                    // anything else writes 0.
                    if (xOrigObj != null && xOrigObj.GetType() == typeof(AOLFieldValue))
                    {
                        // if they provided us with a FieldValue object and its IsUserEntered method returns a false, it means the commit is being done by a 
                        // programmatic process,with little or no user involvement (like AOL Initialization or Auto Imports).
                        if (((AOLFieldValue)xOrigObj).IsUserEntered != true)
                        {
                            sSql += ", [" + sFieldName + "USERENTERED] = 0";
                        }
                        else
                        {
                            sSql += ", [" + sFieldName + "USERENTERED] = 1";
                        }
                    }
                    else
                    {
                        // determine underlying value set when config db was created.
                        object objDefaultVal;
                        // A plain value is compared with the field's default from the schema. The
                        // error text returned by GetFldDefault is ignored, so a failed lookup is
                        // handled like a missing default.
                        AOLSystemHelper.GetFldDefault(sTableName, sFieldName, out objDefaultVal);
                        // When the value matches the default by Equals or by case-insensitive
                        // text, numeric types write 1 only if the unboxed values differ, text
                        // types write 0 only for an empty value, and other types write 1. A value
                        // that does not match writes 1. Example: default 0 and new value 5 writes
                        // 1.
                        if (objDefaultVal != null && xOrigObj != null)
                        {
                            // if the underlying value is a value other than the current Value, set userentered flag.
                            if (objDefaultVal.Equals(xOrigObj) || objDefaultVal.ToString().Equals(xOrigObj.ToString(), StringComparison.InvariantCultureIgnoreCase) == true)
                            {
                                //Compare numbers as number types
                                if (nAOLDataType == (short)AOLDataTypeEnum.ttInt16)
                                {
                                    // these are the same types, convert error cannot happen.
                                    if ((Int16)objDefaultVal != (Int16)xObj)
                                    {
                                        sSql += ", [" + sFieldName + "USERENTERED] = 1";
                                    }
                                }
                                else if (nAOLDataType == (short)AOLDataTypeEnum.ttInt32)
                                {
                                    // these are the same types, convert error cannot happen.
                                    if ((Int32)objDefaultVal != (Int32)xObj)
                                    {
                                        sSql += ", [" + sFieldName + "USERENTERED] = 1";
                                    }
                                }
                                else if (nAOLDataType == (short)AOLDataTypeEnum.ttSingle)
                                {
                                    // these are the same types, convert error cannot happen.
                                    if ((Single)objDefaultVal != (Single)xObj)
                                    {
                                        sSql += ", [" + sFieldName + "USERENTERED] = 1";
                                    }
                                }
                                else if (nAOLDataType == (short)AOLDataTypeEnum.ttDouble)
                                {
                                    // these are the same types, convert error cannot happen.
                                    if ((Double)objDefaultVal != (Double)xObj)
                                    {
                                        sSql += ", [" + sFieldName + "USERENTERED] = 1";
                                    }
                                }
                                else if (nAOLDataType >= (short)AOLDataTypeEnum.ttAnsiString && nAOLDataType <= (short)AOLDataTypeEnum.ttAnsiShortString)
                                {
                                    // an empty text value matching the default is not user entered
                                    if (String.IsNullOrEmpty(xOrigObj.ToString()))
                                    {
                                        // A matching non-empty text value adds no flag column at
                                        // all, so the stored flag keeps its previous value.
                                        sSql += ", [" + sFieldName + "USERENTERED] = 0";
                                    }
                                }
                                else  // no match
                                {
                                    sSql += ", [" + sFieldName + "USERENTERED] = 1";  // assume
                                }
                            }
                            else // values are not equal, probably user entered
                            {
                                sSql += ", [" + sFieldName + "USERENTERED] = 1";
                            }

                        }
                        else  //apparently there is no default value, choose to overstate value of UserEntered, as it is a cost effective estimate (manual commit suspected)
                        {
                            // With no default, or a null value, the flag is set to 1.
                            sSql += ", [" + sFieldName + "USERENTERED] = 1";
                        }

                    }
                }

                // where clause...
                if (sIDFldName.Length > 0)
                {
                    // The WHERE clause is added only when an ID column name was given; with an
                    // empty name the UPDATE has no WHERE clause and applies to every row of the
                    // table.
                    sSql += " WHERE " + sIDFldName + " = ";

                    // detemine AOL db type compose where clause based on AOL datatyp
                    sErrorInfo = AOLSystemHelper.GetAOLDataType(sTableNameUpper, sIDFldName, out nAOLDataType);
                    if (sErrorInfo.Length > 0)
                    {
                        goto finished;
                    }
                    if (nAOLDataType >= 4 && nAOLDataType <= 6)
                    {
                        // A text ID is quoted with doubled single quotes, and a null ID becomes
                        // ''; a numeric ID is inserted as given, so it must already be valid SQL
                        // number text.
                        sTemp = "'" + (sID ?? "").Replace("'", "''") + "'";
                    }
                    else
                    {
                        sTemp = sID;
                    }

                    // Finds a readable object name for the change log from the first ID column.
                    // The TID and VARID lookups ignore their returned error text, while the MID,
                    // FID and SEQID lookups stop the method on error.
                    switch (sIDFldName.ToUpper())
                    {
                        case "TID":
                            base.TheProjInfo.theTagGroup.GetTagNameByTID(sID, out sName);
                            break;
                        case "VARID":
                            base.TheProjInfo.theVarGroup.GetVNameByVID(sID, out sName);
                            break;
                        case "MID":
                            sErrorInfo = base.TheProjInfo.theModelGroup.GetModelNameByMID(sID, out sName);
                            if (sErrorInfo.Length > 0)
                            {
                                goto finished;
                            }
                            break;
                        case "FID":
                            sErrorInfo = base.TheProjInfo.theFormGroup.GetFormNameByFID(sID, out sName);
                            if (sErrorInfo.Length > 0)
                            {
                                goto finished;
                            }
                            break;
                        case "SEQID":
                            sErrorInfo = base.TheProjInfo.theRunSequencesGroup.GetSeqRunNameBySID(sID, out sName);
                            if (sErrorInfo.Length > 0)
                                goto finished;
                            break;
                        case "RESULTSETID":
                            // Convert.ToInt32 throws for a non-numeric result set ID, and the
                            // catch turns that into error text before anything has been committed.
                            sName = base.TheProjInfo.theResultSetsGroup.GetResultSetNameByResultSetID(Convert.ToInt32(sID));
                            break;
                        default:
                            // For any other ID column the log shows the new value itself as the
                            // name.
                            sName = xObj.ToString();
                            break;
                    }

                    sSql += sTemp;
                }

                // second id field...
                if (sIDFldName2.Length > 0)
                {
                    // The second ID column narrows the WHERE clause with AND and uses the same
                    // quoting rules as the first. It assumes the first ID column was also given,
                    // otherwise the statement would have AND without WHERE.
                    sSql += " AND " + sIDFldName2 + " = ";

                    // detemine AOL db type compose where clause based on AOL datatyp
                    sErrorInfo = AOLSystemHelper.GetAOLDataType(sTableNameUpper, sIDFldName2, out nAOLDataType);
                    if (sErrorInfo.Length > 0)
                    {
                        goto finished;
                    }
                    if (nAOLDataType >= 4 && nAOLDataType <= 6)
                    {
                        sTemp = "'" + (sID2 ?? "").Replace("'", "''") + "'";
                    }
                    else
                    {
                        sTemp = sID2;
                    }

                    sSql += sTemp;
                }

                //----------------------------------------------------------------------------
                // Commit change to DB
                //----------------------------------------------------------------------------            
                switch (sTableName.ToUpper())
                {
                    // These tables use one timestamp index for the whole table; every other table
                    // uses an index looked up by the key that StringUtils.GetKey builds from the
                    // table and field names.
                    case "SIGTIDS":
                    case "SIGTIDMIDS":
                    case "SECTIONS":
                    case "JOURNALS":
                    case "UNITS":
                    case "UNITSTYPES":
                    case "READSUPSCRIPTS":
                    case "CASESCRIPTS":
                    case "XFILES":
                        nTimeStampIndex = AOLSystemHelper.GetCfgTimeStampIndex(sTableName);
                        break;
                    default:
                        nTimeStampIndex = AOLSystemHelper.GetCfgTimeStampIndex(StringUtils.GetKey(sTableName, sFieldName));
                        break;
                }
                // The statement is committed through the config object using the stored password
                // and the timestamp index; dTimeStamp is passed by ref so the config object can
                // return a timestamp.
                sErrorInfo = m_TheConfigObj.CommitChange(this.Pw, nTimeStampIndex, sSql, ref dTimeStamp);
                if (sErrorInfo.Length > 0)
                {
                    goto finished;
                }

                if (bTreatSusp == true)
                {
                    // Runs only after the UPDATE succeeded. If any later step fails, the database
                    // already holds the change but the remaining steps (flag, project info,
                    // timestamp, log) are skipped.
                    sErrorInfo = m_TheConfigObj.UpdateTreatSuspectedAsGood(this.Pw, nTreatSusp);
                    if (sErrorInfo.Length > 0)
                    {
                        goto finished;
                    }
                }

                //--------------------------------------------------------------------------------
                // mark project's input file so that external processes (ie, MUF) will know
                // that it has changed...
                //--------------------------------------------------------------------------------
                sErrorInfo = AppContentBase.SetInputChangedFlag();
                if (sErrorInfo != "")
                {
                    goto finished;
                }

                //--------------------------------------------------------------------------------
                // Update our project document status
                //--------------------------------------------------------------------------------
                // We save this to ourselves, which we don't have to do, just to flag the
                // change so that the UI will refresh the object next time it's accessed.
                // This way anyone can get changed info through our ProjInfo...
                //--------------------------------------------------------------------------------
                sErrorInfo = base.TheProjInfo.SetProp(sTableNameUpper, sFieldName, sID, sID2, xOrigObj);
                // The project info gets the original value, still wrapped if it was an
                // AOLFieldValue, keyed by the uppercase table name.
                if (sErrorInfo.Length > 0) goto finished;

                //-------------------------------------------------------------------------
                // the config db timestamp NOW has gone up b/c of the change, tell
                // anyone who cares...
                //-------------------------------------------------------------------------
                sErrorInfo = m_TheConfigObj.SetConfigDBChangeTimeStamp();
                // The change timestamp is raised only after the project info has been updated, so
                // anything that reacts to the timestamp reads the new value.
                if (sErrorInfo.Length > 0) goto finished;

                //----------------------------------------------------------------------------
                // Log the change to the change log table...
                //----------------------------------------------------------------------------
                sErrorInfo = LogChange(String.Format(AOLLocalization.Properties.Resources.Edit, sDescr, sName, sSql));
                // The log entry is the localized Edit text filled with the table's descriptive
                // name, the object name and the full SQL statement.
                if (sErrorInfo.Length > 0) goto finished;



            // Label inside the try block; the gotos above jump here and the shared error handling
            // after the catch adds the Routine line.
            finished:
                ;
            }
            catch (Exception ex)
            {
                sErrorInfo = ex.Message + "\r\n" + ex.StackTrace;
            }

            if (sErrorInfo.Length > 0)
            {
                sErrorInfo += "\r\nRoutine=" + MethodInfo.GetCurrentMethod().ReflectedType.Name + "." + MethodInfo.GetCurrentMethod().ToString();
            }

            return sErrorInfo;
        }

        //****************************************************************************
        // LogChange()
        //****************************************************************************
        public string LogChange
            (
            string  sMessage
            )
        {
            // Writes one change log entry through the config object; it does this only when the
            // application type is PM.
            string  sErrorInfo      = "";

            try
            {
                // For every other application type the method returns empty text without logging,
                // so callers see success either way.
                if (AppContentBase.AOLApplicationType == AOLAppTypeEnum.PM)
                {
                    // The entry records the user name, the machine name and the name of the
                    // executing assembly together with the message.
                    sErrorInfo = m_TheConfigObj.LogChange(ClientAppContent.UserName, AppContentBase.CurrentMachineName, Assembly.GetExecutingAssembly().GetName().Name, sMessage);

                    if (sErrorInfo.Length > 0)
                    {
                        goto finished;
                    }
                }
            }
            catch (Exception ex)
            {
                sErrorInfo = ex.Message + "\r\n" + ex.StackTrace;
            }

        finished:
            // finish up
            if (sErrorInfo.Length > 0)
            {
                sErrorInfo += "\r\nRoutine=" + MethodInfo.GetCurrentMethod().ReflectedType.Name + "." + MethodInfo.GetCurrentMethod().ToString();
            }

            return sErrorInfo;
        }

        /// <summary>
        /// Runs a caller-built SQL statement, optionally with timestamp indices and a confirming
        /// count query, then raises the change timestamp and logs the statement. bSuccessful is
        /// true only when bConfirm is set and the confirm query counts at least one row.
        /// </summary>
        public string ExecuteCommandEx(string sPw, string sSQLCommit, bool bSetTimestamp, string[] arrKey, string sSQLConfirm,
           bool bConfirm, out bool bSuccessful)
        {
            string sErrorInfo = "";
            Int16[] arrInt = null;
            Double[] arrDouble = null;
            Int32 nCount;
            int nRm;
            bSuccessful = false;

            try
            {
                // arrKey.Length is read even when no timestamp is set, so a null key array throws
                // and the caught exception becomes the error text.
                nCount = arrKey.Length;

                // The index and timestamp arrays are sized to match arrKey and are created only
                // when a timestamp is set; otherwise null arrays are passed to ExecuteCommand.
                if (bSetTimestamp == true)
                {
                    arrInt = new Int16[nCount];
                    arrDouble = new double[nCount];
                    sErrorInfo = AOLSystemHelper.GetCfgTimeStampIndicesByKeyArray(arrKey, ref arrInt);
                    if (sErrorInfo.Length > 0) goto finished;
                }

                // A failure here gets the localized failed-to-commit text put in front and stops
                // the method before confirming, setting the timestamp or logging.
                sErrorInfo = m_TheConfigObj.ExecuteCommand(sPw, sSQLCommit, bSetTimestamp, ref arrInt, ref arrDouble);

                if (sErrorInfo.Length > 0)
                {
                    sErrorInfo = String.Format(AOLLocalization.Properties.Resources.FailedToCommitChangeToDBErr) + sErrorInfo;
                    goto finished;
                }

                // Without bConfirm the method never sets bSuccessful to true, even when the
                // command worked, so callers must pass bConfirm when they read the flag.
                if (bConfirm == true)
                {
                    sErrorInfo = m_TheConfigObj.CountRs(sPw, sSQLConfirm, out nRm);

                    if (sErrorInfo.Length > 0)
                    {
                        sErrorInfo = AOLLocalization.Properties.Resources.ErrorEncounteredWhileConfirmingChangeToDBErr + sErrorInfo;
                        goto finished;
                    }

                    // A count of zero leaves bSuccessful false, but the method still continues to
                    // raise the timestamp and write the log.
                    if (nRm>0)
                    {                        
                        bSuccessful = true;
                    }
                }

                //-------------------------------------------------------------------------
                // the config db timestamp NOW has gone up b/c of the change, tell
                // anyone who cares...
                //-------------------------------------------------------------------------
                sErrorInfo = m_TheConfigObj.SetConfigDBChangeTimeStamp();
                // The change timestamp is raised after every command that did not fail, whatever
                // the confirm count was.
                if (sErrorInfo.Length > 0) goto finished;

                //----------------------------------------------------------------------------            
                // Log the change to the change log table...
                //----------------------------------------------------------------------------
                sErrorInfo = LogChange(sSQLCommit);
                // The log message is the raw SQL statement, and it is written only when
                // LogChange's application type check passes.
                if (sErrorInfo.Length > 0) goto finished;

            }
            catch (Exception ex)
            {
                sErrorInfo = ex.Message + "\r\n" + ex.StackTrace;
            }

            // finish up
        finished:
            if (sErrorInfo.Length > 0)
            {
                sErrorInfo += "\r\nRoutine=" + MethodInfo.GetCurrentMethod().ReflectedType.Name + "." + MethodInfo.GetCurrentMethod().ToString();
            }

            return sErrorInfo;

        }

        /// <summary>
        /// Builds an UPDATE for one field and a matching count query that checks the new value is
        /// in place, then runs both through ExecuteCommandEx. Example: Tags, Descr = a'b, TID = 5
        /// gives UPDATE Tags SET Descr = 'a''b' WHERE TID = 5.
        /// </summary>
        public string SetConfigInfo
            (
            string      sPw,
            string      sTableName,
            string      sFieldName,
            string      sID,
            string      sID2,
            string      sIDFieldName,
            string      sIDFieldName2,
            bool        bSetTS,
            bool        bConfirm,
            string      sVal,
            out bool    bSuccessful
            )
        {
            string      sErrorInfo  = "";
            bSuccessful = false;
            string      sSQLCommit  = "";
            string      sSQLConfirm = "";
            string[]    sa          = null;
            string      sTemp       = "";
            short       nAOLDataType;
            short       nIDDataType;
            string      sWhere = "";

            try
            {
                // This routine does not update stored variables in the AOL Project and so
                // should be considered a depreciated method, but it may still be used by some transitioning utilities...
                sa = new string[1];
                // The single timestamp key is the table and field joined by an underscore, for
                // example Tags_Descr; it is used only when bSetTS is true.
                sa[0] = sTableName + "_" + sFieldName;

                sErrorInfo = AOLSystemHelper.GetAOLDataType(sTableName, sFieldName, out nAOLDataType);
                if (sErrorInfo.Length > 0) goto finished;

                sSQLCommit = "UPDATE " + sTableName + " SET ";
                sSQLCommit += sFieldName + " = ";

                // Here empty text is stored as NULL, unlike in CommitChangeToDB, and text literals
                // get no N prefix; non-text values are inserted unquoted, exactly as given.
                if (nAOLDataType >= 4 && nAOLDataType <= 6)
                {
                    if (sVal.Length == 0)
                    {
                        sTemp = "NULL";
                    }
                    else
                    {
                        sTemp = "'" + sVal.Replace("'", "''") + "'";
                    }
                }
                else
                {
                    sTemp = sVal;
                }

                sSQLCommit += sTemp;

                if (sIDFieldName.Length > 0)
                {
                    sWhere = " WHERE " + sIDFieldName + " = ";

                    // detemine AOL db type compose where clause based on AOL datatyp
                    sErrorInfo = AOLSystemHelper.GetAOLDataType(sTableName, sIDFieldName, out nIDDataType);
                    if (sErrorInfo.Length > 0)
                    {
                        goto finished;
                    }
                    if (nIDDataType >= 4 && nIDDataType <= 6)
                    {
                        sTemp = "'" + (sID ?? "").Replace("'", "''") + "'";
                    }
                    else
                    {
                        sTemp = sID;
                    }

                    sWhere += sTemp;
                }

                // As in CommitChangeToDB, the second ID column assumes the first one is present,
                // since it adds AND directly.
                if (sIDFieldName2.Length > 0)
                {
                    sWhere += " AND " + sIDFieldName2 + " = ";

                    // detemine AOL db type compose where clause based on AOL datatyp
                    sErrorInfo = AOLSystemHelper.GetAOLDataType(sTableName, sIDFieldName2, out nIDDataType);
                    if (sErrorInfo.Length > 0)
                    {
                        goto finished;
                    }
                    if (nIDDataType >= 4 && nIDDataType <= 6)
                    {
                        sTemp = "'" + (sID2 ?? "").Replace("'", "''") + "'";
                    }
                    else
                    {
                        sTemp = sID2;
                    }

                    sWhere += sTemp;
                }

                // The WHERE text is kept separately because the confirm query reuses it with the
                // value check added.
                if (sWhere.Length > 0)
                {
                    sSQLCommit += sWhere;
                }

                //-----------------------------------------------------------
                // Compose confirm...
                //-----------------------------------------------------------
                sSQLConfirm = "SELECT COUNT(*) As MyCount FROM " + sTableName;

                // The confirm condition repeats the value test. For the example above it produces
                // SELECT COUNT(*) As MyCount FROM Tags WHERE TID = 5 AND Descr='a''b', and an
                // empty text value is tested with IS NULL.
                if (nAOLDataType >= 4 && nAOLDataType <= 6)
                {
                    if (sVal.Length == 0)
                    {
                        sTemp = sFieldName + " IS NULL";
                    }
                    else
                    {
                        sTemp = sFieldName + "='" + sVal.Replace("'", "''") + "'";
                    }
                }
                else
                {
                    sTemp = sFieldName + "=" + sVal;
                }

                // With no ID columns the value test becomes the whole WHERE clause, so the confirm
                // query counts every row of the table that holds the value.
                if (sWhere.Length == 0)
                {
                    sWhere = " WHERE " + sTemp;
                }
                else
                {
                    sWhere = sWhere + " AND " + sTemp;
                }

                sSQLConfirm += sWhere;

                // bSuccessful is passed straight through, so it stays false unless bConfirm is
                // true and the confirm query finds a row.
                sErrorInfo = ExecuteCommandEx(sPw, sSQLCommit, bSetTS, sa, sSQLConfirm, bConfirm, out bSuccessful);
                if (sErrorInfo.Length > 0) goto finished;

            }
            catch (Exception ex)
            {
                sErrorInfo = ex.Message + "\r\n" + ex.StackTrace;
            }

            // finish up
        finished:
            if (sErrorInfo.Length > 0)
            {
                sErrorInfo += "\r\nRoutine=" + MethodInfo.GetCurrentMethod().ReflectedType.Name + "." + MethodInfo.GetCurrentMethod().ToString();
            }

            return sErrorInfo;
        }

        /// <summary>
        /// Executes a specified SQL command.
        /// </summary>
        /// <param name="sSQL">The SQL command to execute.</param>
        /// <returns></returns>
        public string ExecuteCommand(string sSQL)
        {
            string sErrorInfo = "";
            // One-element arrays are passed because the config call takes them by ref, even though
            // no timestamp is set.
            Int16[] arrInt = new Int16[1];
            double[] arrDouble = new double[1];

            try
            {
                // Runs the SQL as given with the stored password and no timestamp; unlike
                // ExecuteCommandEx it neither raises the change timestamp nor writes the log.
                sErrorInfo = m_TheConfigObj.ExecuteCommand(base.Pw, sSQL, false, ref arrInt, ref arrDouble);
                if (sErrorInfo.Length > 0) goto finished;
            }
            catch (Exception ex)
            {
                sErrorInfo = ex.Message + "\r\n" + ex.StackTrace;
            }

            // finish up
        finished:
            if (sErrorInfo.Length > 0)
            {
                sErrorInfo += "\r\nRoutine=" + MethodInfo.GetCurrentMethod().ReflectedType.Name + "." + MethodInfo.GetCurrentMethod().ToString();

            }

            return sErrorInfo;

        }
     
        //This is used to determine if the commit (Ie edit) was successful
        public string CheckCommitCompletion
            (
            string  sTableName,
            string  sFieldName,
            string  sCriterion,
            out bool bSuccessful
            )
        {
            // Reports whether at least one row matches sCriterion within the retry window; the
            // error text is empty when the count simply stayed at zero, so callers must check
            // bSuccessful.
            string errorInfo = "";
            bSuccessful = false;

            try
            {
                errorInfo = CheckCommitCompletionInner(sTableName, sFieldName, sCriterion, false, out bSuccessful);
                if (errorInfo.Length > 0) goto finished;
            }
            catch (Exception ex)
            {
                errorInfo = ex.Message + "\r\n" + ex.StackTrace;
            }

        finished:
            // finish up
            if (errorInfo.Length > 0)
            {
                errorInfo += "\r\nRoutine=" + MethodInfo.GetCurrentMethod().ReflectedType.Name + "." + MethodInfo.GetCurrentMethod().ToString();
            }

            return errorInfo;
        }

        //This is used to determine if the delete ( Ie edit with trunc ) was successful
        public string CheckDeleteCompletion
            (
            string  sTableName,
            string  sFieldName,
            string  sCriterion,
            out bool bSuccessful
            )
        {
            // Reports whether no rows match sCriterion within the retry window; as with the commit
            // check, running out of attempts returns no error text, only bSuccessful false.
            string errorInfo = "";
            bSuccessful = false;

            try
            {
                errorInfo = CheckCommitCompletionInner(sTableName, sFieldName, sCriterion, true, out bSuccessful);
                if (errorInfo.Length > 0) goto finished;
            }
            catch (Exception ex)
            {
                errorInfo = ex.Message + "\r\n" + ex.StackTrace;
            }

        finished:
            // finish up
            if (errorInfo.Length > 0)
            {
                errorInfo += "\r\nRoutine=" + MethodInfo.GetCurrentMethod().ReflectedType.Name + "." + MethodInfo.GetCurrentMethod().ToString();
            }

            return errorInfo;
        }

        /// <summary>
        /// Inner method of CheckDeleteCompletion and CheckCommitCompletion.
        /// </summary>
        /// <param name="sTableName"></param>
        /// <param name="sFieldName"></param>
        /// <param name="sCriterion"></param>
        /// <param name="bTargetCountIsZero">
        /// True if expecting 0 records 
        /// False if expecting > 0 records
        /// </param>
        /// <param name="bSuccessful"></param>
        /// <returns></returns>
        private string CheckCommitCompletionInner(string sTableName, string sFieldName, string sCriterion, bool bTargetCountIsZero, out bool bSuccessful)
        {
            string errorInfo = "";
            // nTimes is the number of retries after the first query, so the loop below runs up to
            // four queries.
            short nTimes = 3;
            short nTime;
            int nCount = 0;
            bSuccessful = false;

            try
            {
                // sCriterion is inserted unchanged after WHERE, so the caller must supply
                // complete, correctly quoted SQL conditions.
                string sSQL = "SELECT COUNT(*) As MyCount FROM " + sTableName + " WHERE " + sCriterion;

                // Attempts 0 to 3: the first query runs at once and each later one waits 200 ms
                // first, so the longest wait before giving up is 600 ms.
                for (nTime = 0; nTime <= nTimes; nTime++)
                {
                    if (nTime > 0)
                    {
                        Thread.Sleep(200);
                    }

                    errorInfo = m_TheConfigObj.CountRs(base.Pw, sSQL, out nCount);
                    if (errorInfo.Length > 0) goto finished;

                    // For a delete check the loop stops as soon as the count is zero; for a commit
                    // check it stops as soon as the count is not zero.
                    if (bTargetCountIsZero == true)
                    {
                        if (nCount == 0)
                        {
                            break;
                        }
                    }
                    else  // target count is > 0
                    {
                        if (nCount != 0)
                        {
                            break;
                        }
                    }
                }

                // all attempts used up without reaching the target count...
                if (nTime > nTimes)
                {
                    // After four misses nTime ends at 4, which is greater than 3, so the method
                    // jumps past the success line with empty error text and bSuccessful still
                    // false.
                    goto finished;
                }

                // Reached only after a break, meaning the target count was seen on one of the
                // attempts.
                bSuccessful = true;
            }
            catch (Exception ex)
            {
                errorInfo = ex.Message + "\r\n" + ex.StackTrace;
            }

        finished:
            // finish up
            if (errorInfo.Length > 0)
            {
                errorInfo += "\r\nRoutine=" + MethodInfo.GetCurrentMethod().ReflectedType.Name + "." + MethodInfo.GetCurrentMethod().ToString();
            }

            return errorInfo;
        }
        #endregion

        //*******************************************************************
        // ShowSplashScreen()
        //*******************************************************************
        public string ShowSplashScreen()
        {
            string  sErrorInfo = "";

            try
            {
                // PM and Launcher show a splash screen; they differ only in the first argument,
                // the product name versus the project manager name.
                if (AppContentBase.AOLApplicationType == AOLAppTypeEnum.PM)
                {
                    // Pm Splash
                    BelneLia.Visualisation.CommonShell.AspenSplashScreen.ShowSplashScreen(AppUtils.ProductName, AppUtils.ProductName, VersionHelper.ExternalVersionPrettyEdition, AppUtils.CopyRightFrom, AppUtils.CopyRightTo, string.Empty);
                }
                else if (AppContentBase.AOLApplicationType == AOLAppTypeEnum.Launcher)
                {
                    // Launcher Splash
                    BelneLia.Visualisation.CommonShell.AspenSplashScreen.ShowSplashScreen(AppUtils.ProjectManagerName, AppUtils.ProductName, VersionHelper.ExternalVersionPrettyEdition, AppUtils.CopyRightFrom, AppUtils.CopyRightTo, string.Empty);
                }
                else
                    goto finished;

            }
            catch (Exception ex)
            {
                sErrorInfo = ex.Message + "\r\n" + ex.StackTrace;
            }

        finished:
            if (sErrorInfo.Length > 0)
            {
                sErrorInfo += "\r\nRoutine=" + MethodInfo.GetCurrentMethod().ReflectedType.Name + "." + MethodInfo.GetCurrentMethod().ToString();
            }

            return sErrorInfo;
        }
        #endregion

        #region Client App Content Data Accessors

        /// <summary>
        /// Failure flag reset to false by Initialize; nothing in this class sets it to true.
        /// </summary>
        public bool InitializationFailed
        {
            get
            {
                return m_InitializationFailed;
            }

            set
            {
                m_InitializationFailed = value;
            }
        }

        public bool ProjectCanBeEdited { get { return m_ProjectCanBeEdited; } set { m_ProjectCanBeEdited = value; } }
        #endregion

        #region Client App Content Methods

        /// <summary>
        /// Backing fields for the accessors below; Initialize sets each one except
        /// m_AppInitializationComplete, which only the constructor resets.
        /// </summary>
        private bool m_InitializationFailed;
        private bool m_ProjectCanBeEdited;
        /// <summary>
        /// Initialize resets this to empty text; the value has to come from other code through the
        /// property.
        /// </summary>
        private string m_AOLSysWorkDirTop;
        private bool m_AuthorizedToEditProject;
        private bool m_AppInitializationComplete;
        private AOLClientForConfig m_ClientObjForConfig;
        private IAOLClientForEngine m_ClientObjForEngine;
        private CultureInfo m_ServerCulture;
        private string m_ServerCultureName;

        public string AOLSysWorkDirTop
        {
            get
            {
                return m_AOLSysWorkDirTop;
            }

            set
            {
                m_AOLSysWorkDirTop = value;
            }
        }

        public bool AuthorizedToEditProject { get { return m_AuthorizedToEditProject; } set { m_AuthorizedToEditProject = value; } }
        public bool AppInitializationComplete { get { return m_AppInitializationComplete; } set { m_AppInitializationComplete = value; } }

        public AOLClientForConfig ClientObjForConfig
        {
            get
            {
                return m_ClientObjForConfig;
            }

            set
            {
                m_ClientObjForConfig = value;
            }
        }

        public IAOLClientForEngine ClientObjForEngine
        {
            get
            {
                return m_ClientObjForEngine;
            }

            set
            {
                m_ClientObjForEngine = value;
            }
        }

        public CultureInfo ServerCulture
        {
            get
            {
                string sErrorInfo = "";

                try
                {
                    // Lazy lookup: while the field is null, GetServerCulture is called, and the
                    // getter then returns whatever the field holds after that call.
                    if (m_ServerCulture == null)
                    {
                        sErrorInfo = GetServerCulture();
                        if (sErrorInfo.Length > 0)
                        {
                            goto finished;
                        }
                    }
                }
                catch (Exception ex)
                {
                    sErrorInfo = ex.Message + "\r\n" + ex.StackTrace;
                }

            finished:
                // finish up
                if (sErrorInfo.Length > 0)
                {
                    sErrorInfo += "\r\nRoutine=" + MethodInfo.GetCurrentMethod().ReflectedType.Name + "." + MethodInfo.GetCurrentMethod().ToString();
                    // A failed lookup throws from the getter, with a Routine line naming
                    // get_ServerCulture, instead of returning error text.
                    throw new Exception(sErrorInfo);
                }

                return m_ServerCulture;
            }
            set { m_ServerCulture = value; }
        }

        public string ServerCultureName
        {
            get
            {
                string sErrorInfo = "";

                try
                {
                    // The lookup is repeated whenever the name is empty; if the field was set to
                    // null, Length throws and the getter rethrows that as an Exception with the
                    // Routine line.
                    if (m_ServerCultureName.Length == 0)
                    {
                        sErrorInfo = GetServerCulture();
                        if (sErrorInfo.Length > 0)
                        {
                            goto finished;
                        }
                    }
                }
                catch (Exception ex)
                {
                    sErrorInfo = ex.Message + "\r\n" + ex.StackTrace;
                }

            finished:
                // finish up
                if (sErrorInfo.Length > 0)
                {
                    sErrorInfo += "\r\nRoutine=" + MethodInfo.GetCurrentMethod().ReflectedType.Name + "." + MethodInfo.GetCurrentMethod().ToString();
                    throw new Exception(sErrorInfo);
                }

                // Returns the name as it stands after any lookup, so an empty result means
                // GetServerCulture ran without error but left the name empty.
                return m_ServerCultureName;
            }
            set { m_ServerCultureName = value; }
        }
        #endregion
    }
}
