using System;
using System.Collections.Generic;
using System.Data;
using System.Text;

namespace AOLUtils
{
    #region Server objects
    /// <summary>
    /// The server-wide object of a project server (published over .NET Remoting): projects, files,
    /// registry and the server-wide settings database (CliGUIOptions ...). Methods return an error
    /// string, "" meaning success.
    /// </summary>
    public interface IAOLDCom
    {
        /// <summary>True once the server has opened its databases.</summary>
        bool Loaded { get; }
        string WaitforOpenToComplete();

        #region Projects
        string GetProjectNameList(out List<string> lstProjectName);
        string GetDefaultProjectName(string sProjectName, out string sDefaultProjectName);
        string GetProjectOwner(string sProjectName, out string sActiveUser);
        /// <summary>Opens project sProjectName for machine sMachineName (checked out for edit when bCheckOut).</summary>
        string OpenProject(string sProjectName, string sPw, bool bCheckOut, string sMachineName, out IAOLProject theProject, out IAOLConfig theConfig, out string sProjectTopDir);
        /// <summary>Gives back the check-out of project sProjectName when machine sMachineName holds it.</summary>
        string CheckInProject(string sProjectName, string sMachineName);
        string RegProject(AOLAppTypeEnum iAOLAppType, string sProjectDir, string sProjectName, string sPw);
        string UpdateProjectName(string sCfgDBPathName, string sProjectName, string sPw);
        string SetModelPathes(string sProjectName, string sCfgDBPathName, string sOffLinePath, string sOnLinePath, string sHistPath, string sPw);
        string CheckModelPathes(string sOldProjectPath, string sNewProjectPath, string sPw);
        string CleanSettingFiles(string sProjectDir, string sProjectName, string sMachineName);
        string AddSignalTags(string sProjectName, string sConfigDBPathName);
        string GetCliRS(string sPw, string sProjDBPathName, string sConfigDBNameU, string sSQL, out DataTable rs);
        string CountRs(string sPw, string sProjDBPathName, string sConfigDBNameU, string sSQL, out int nCount);
        #endregion

        #region Settings database
        string GetAOLSettingsRS(string sSQL, out DataTable rs);
        string ExecuteNonQueryForAOLSettingsDB(string sSQL);
        /// <summary>Runs sSQL with its values arrValue, named @p0, @p1 ... in the text.</summary>
        string ExecuteNonQueryForAOLSettingsDB(string sSQL, object[] arrValue);
        string ChangeAndConfirmForAOLSettingsDB(string sSQLChange, string sSQLConfirm, int nCountTarget);
        string CountRsForAOLSettingsDB(string sSQL, out int nCount);
        string GetConfigInfoForAOLSettingsDB(string sSQL, out object xObj);
        string CommitCliRSForAOLSettingsDB(string sSQL, ref DataTable rs);
        #endregion

        #region Files, registry, licences, languages
        string CopyFile(string sSourceFilePathName, string sDestinationFilePathName, bool bOverride);
        string DeleteFile(string sFilePathName, out bool bDone);
        string PutFileContent(string sFilePathName, Encoding xEncoding, string sFileContent);
        string SetRegValue(string sPath, string sValueName, string sValue);
        string SetDWORDRegValue(string sPath, string sValueName, int iValue);
        string GetLanroVexRTOLicenseOption(out int iLanroVexRTOLicenseOption);
        string GetLocaleForServerMessagesInRegistryAndAOLInstalledLanguages(out string sThreeLetterNameServerCultureInRegistry, out List<string> lstName, out List<string> lstDisplayName, out List<string> lstThreeLetterWindowsLanguageName);
        #endregion
    }

    /// <summary>A project on the server: the life cycle of its data server (SSD) and engine.</summary>
    public interface IAOLProject
    {
        bool SSDLoaded { get; }
        bool EngLoaded { get; }
        /// <summary>True while the engine runs.</summary>
        bool Started { get; }
        /// <summary>The loaded data server, null when none.</summary>
        IAOLDataServer SSD { get; }
        /// <summary>The loaded engine, null when none.</summary>
        IAOLEngine Engine { get; }
        /// <summary>Why the last engine load was denied ("" when it was not).</summary>
        string DenialMessage { get; }
        /// <summary>Licence information of the project.</summary>
        string LInfo { get; }

        /// <summary>arrInfoValues[i] = the value ("True"/"False") of status arrInfoType[i] (GetProjectStatusCode).</summary>
        string GetParams(ref short[] arrInfoType, ref string[] arrInfoValues);
        string LoadSSD(bool bCalledFromClient, bool bStartAfterLoad, bool bDebugMode, bool bWaitUntilLoaded);
        string StartSSD();
        string StopDataServer();
        string UnLoadSSD();
        string LoadEng(bool bWaitUntilLoaded);
        string StartIt();
        string StopIt();
        /// <summary>Unloads the engine on behalf of sRequester.</summary>
        string UnloadEngEx(string sRequester);
    }

    /// <summary>
    /// A project's configuration database on the server. SQL is T-SQL; most reads hand back the rows
    /// only when the server's time stamps are newer than the ones passed in (ref arrays).
    /// </summary>
    public interface IAOLConfig
    {
        string ProjectName { get; }

        #region Plain SQL
        string GetCliRS(string sPw, string sSQL, out DataTable rs);
        /// <summary>The rows of sSQL with its values arrValue, named @p0, @p1 ... in the text.</summary>
        string GetCliRS(string sPw, string sSQL, object[] arrValue, out DataTable rs);
        string CountRs(string sPw, string sSQL, out int nCount);
        object GetConfigInfo(string sPw, string sSQL);
        string ExecuteNonQuery(string sPw, string sSQL);
        string ExecuteCommands(string sPw, string[] arrSQL);
        /// <summary>ExecuteCommands with the values arrValue[i] (@p0, @p1 ...) of each statement arrSQL[i].</summary>
        string ExecuteCommands(string sPw, string[] arrSQL, object[][] arrValue);
        /// <summary>Runs sSQL and stamps the time stamps arrIndex (their new values in arrTimeStamp).</summary>
        string ExecuteCommand(string sPw, string sSQL, bool bStamp, ref short[] arrIndex, ref double[] arrTimeStamp);
        /// <summary>ExecuteCommand with the values arrValue (@p0, @p1 ...) of sSQL.</summary>
        string ExecuteCommand(string sPw, string sSQL, object[] arrValue, bool bStamp, ref short[] arrIndex, ref double[] arrTimeStamp);
        string ExecuteCmdsWithTS(string sPw, ref string[] arrSQL, ref short[] arrIndex);
        /// <summary>ExecuteCmdsWithTS with the values arrValue[i] (@p0, @p1 ...) of each statement arrSQL[i].</summary>
        string ExecuteCmdsWithTS(string sPw, ref string[] arrSQL, object[][] arrValue, ref short[] arrIndex);
        string ChangeAndConfirm(string sPw, string sSQLChange, string sSQLConfirm, int nCountTarget);
        string CommitChange(string sPw, short nTimeStampIndex, string sSQL, ref double dTimeStamp);
        string SetConfigDBChangeTimeStamp();
        int GetNextID(string sTableName, string sFieldName);
        string Table2TxtFile(string sPw, string sTableName, string sSchemaIni, string sSQL, string sClientFolder, string sColHeader);
        #endregion

        #region Tags
        string GetAllTagsSM(string sPw, bool bKeepAll, ref double[] arrTimeStamp, short iOrderIndex, out DataTable dt);
        string GetAverage(string sPw, bool bKeepAll, ref double[] arrTimeStamp, short iOrderIndex, out DataTable dt);
        string GetInit(string sPw, bool bKeepAll, ref double[] arrTimeStamp, short iOrderIndex, out DataTable dt);
        string GetSSD(string sPw, bool bKeepAll, ref double[] arrTimeStamp, short iOrderIndex, out DataTable dt);
        string GetTTLinks(string sPw, bool bKeepAll, ref double[] arrTimeStamp, short iOrderIndex, out DataTable dt);
        string GetValid(string sPw, bool bKeepAll, ref double[] arrTimeStamp, short iOrderIndex, out DataTable dt, ref double dUnitsTimeStamp, out DataTable dtUnits);
        string GetManual(string sPw, bool bKeepAll, ref double[] arrTimeStamp, short iOrderIndex, out DataTable dt, ref double dUnitsTimeStamp, out DataTable dtUnits);
        string GetAllCIMIODevice(ref double dTimeStamp, ref string[,] arrDeviceInfo);
        string GetDCSValue(string sTagName, short iDataType, string sCIMIODevice, string sCIMIOSource, string sCIMIOUnit, string sCIMIOFormat, string sDataSource, bool bUseDSForOnline, float fPDBackupInUseForReading, ref float fValue, ref string sCValue, ref short iQual, ref short iRet, ref string sMisc);
        string ClearInitTag(string sPw, string sTID);
        string RenameCIMIODevice(string sPw, string sOldDeviceName, string sNewDeviceName);
        string GetUniqueDcsImsUnits(string sPw, out List<string> lstUnits);
        #endregion

        #region Variables
        string GetVarList(string sPw, out DataTable dt, ref double[] arrTimeStamp);
        string GetVarGSpec(string sPw, bool bKeepAll, short iOrderIndex, ref double[] arrVarTimeStamp, out DataTable dtVars, ref double dUnitsTimeStamp, out DataTable dtUnits, ref double[] arrTagTimeStamp, out DataTable dtTags, ref double[] arrModelTimeStamp, out DataTable dtModels);
        string GetVarGBounds(string sPw, bool bKeepAll, short iOrderIndex, ref double[] arrVarTimeStamp, out DataTable dtVars, ref double dUnitsTimeStamp, out DataTable dtUnits, ref double[] arrTagTimeStamp, out DataTable dtTags, ref double[] arrModelTimeStamp, out DataTable dtModels);
        string GetVarGOptIn(string sPw, bool bKeepAll, short iOrderIndex, ref double[] arrVarTimeStamp, out DataTable dtVars, ref double dUnitsTimeStamp, out DataTable dtUnits, ref double[] arrTagTimeStamp, out DataTable dtTags, ref double[] arrModelTimeStamp, out DataTable dtModels);
        string GetVarGOptOut(string sPw, bool bKeepAll, short iOrderIndex, ref double[] arrVarTimeStamp, out DataTable dtVars, ref double dUnitsTimeStamp, out DataTable dtUnits, ref double[] arrTagTimeStamp, out DataTable dtTags, ref double[] arrModelTimeStamp, out DataTable dtModels);
        string GetVarGDMCPSPEC(string sPw, bool bKeepAll, short iOrderIndex, ref double[] arrVarTimeStamp, out DataTable dtVars, ref double dUnitsTimeStamp, out DataTable dtUnits, ref double[] arrTagTimeStamp, out DataTable dtTags, ref double[] arrModelTimeStamp, out DataTable dtModels);
        string GetVarGMisc(string sPw, bool bKeepAll, short iOrderIndex, ref double[] arrVarTimeStamp, out DataTable dtVars, ref double dUnitsTimeStamp, out DataTable dtUnits, ref double[] arrTagTimeStamp, out DataTable dtTags, ref double[] arrModelTimeStamp, out DataTable dtModels);
        string GetInSimulatorVarDef(string sPw, bool bKeepAll, short iOrderIndex, ref double[] arrVarTimeStamp, out DataTable dtVars, ref double dUnitsTimeStamp, out DataTable dtUnits, ref double[] arrTagTimeStamp, out DataTable dtTags, ref double[] arrModelTimeStamp, out DataTable dtModels);
        string GetVarGBackUp(string sPw, bool bKeepAll, short iOrderIndex, ref double[] arrVarTimeStamp, out DataTable dtVars, ref double dUnitsTimeStamp, out DataTable dtUnits, ref double[] arrModelTimeStamp, out DataTable dtModels);
        string GetVTLinks(string sPw, bool bKeepAll, short iOrderIndex, ref double[] arrVarTimeStamp, out DataTable dtVars, ref double[] arrTagTimeStamp, out DataTable dtTags, ref double[] arrModelTimeStamp, out DataTable dtModels);
        string GetTVMapSum(string sPw, bool bKeepAll, short iOrderIndex, ref double[] arrVarTimeStamp, out DataTable dtMissVars, ref double[] arrTagTimeStamp, out DataTable dtTags, ref double[] arrModelTimeStamp, out DataTable dtMissTags);
        string GetCtrlPair(int iVID, ref int iManipulatedPair, ref int iControlledPair);
        string GetParamPair(int iVID, ref int iParameterPair, ref int iPairedTo, ref int iSecMeas, ref int iAlternateTo);
        string AddVariables(string sPw, int iMID, short iVarType, int nTotalToAdd, string sSchemaIni, string sFileContentIn, string sClientFolder, out int nAdded, out int nRedundant, out string sFileContentOut);
        string GetModelVariableList(string sPw, int iMID, string sBlockName, string sVarNameFilter, AOLSpecEnum iSpec, int iVariableType, string sClientFolder, out string sBuffer);
        #endregion

        #region Models
        string GetModelSelector(string sPw, bool bKeepAll, ref double[] arrTimeStamp, short iOrderIndex, out DataTable dt);
        string GetVDBInfo(int iMID, ref DateTime dtVDBTimeStamp, out bool bRefreshVDB, ref int nBlocks, ref int nVars);
        string DeleteModelVarDB(int iMID);
        string GetOfflineContent(int iMID, out string sNames, out string sTypes);
        string CopyFilesAndFolders(string sNames, string sTypes, string sFromPath, string sToPath);
        string AddCRJXRecordsForAModel(string sPw, string sModelName);
        string AddSigTIDMIDsRecordsForAModel(string sPw, string sModelName);
        string UpdateModelNameForModelRunInputsAndSnapshots(int iMID, string sNameOld, string sNameNew);
        string UpdatePathToAIBlockCfgXMLInModelsTable(string sModelName, ModelTypeEnum iModelType, List<string> lstPathToAIBlockCfgXML);
        string OffToOn(string sClientFolder, bool bDoCopy, bool bCheckDanglingVar, string sNames, string sTypes, bool bGenBoth, int iMID, bool bGenVarList, int iMaxNumberOfNodesPerBatch, int iWaitTime, bool bHasHEOSubflowsheet, ref ICallBackAgent xCallBackAgent, out List<string> lstPathToAIBlock, out List<string> lstAIBlockCfgXML);
        string OffToOnForAllModels(string sClientFolder, bool bDoCopy, bool bCheckDanglingVar, short iVarListFlag, ref ICallBackAgent xCallBackAgent, out Dictionary<string, Tuple<string, short>> dicModelNameUModelNameModelTypeMap, out Dictionary<string, List<string>> dicModelNameUPathToAIBlockMap, out Dictionary<string, List<string>> dicModelNameUAIBlockCfgXMLMap);
        #endregion

        #region Units, forms, tables, reports
        string GetUnitsByType(string sPw, bool bNeedIDs, string sIDs, out DataTable dtIDs, out DataTable dtUnits, ref double dUnitsTimeStamp);
        string GetCustomUnits(string sPw, out DataTable dt, ref double dTimeStamp);
        string UpdateUnitsByUnitsInModel(string sPw, string sSQLs);
        string GetFormList(string sPw, bool bKeepAll, ref double[] arrTimeStamp, short iOrderIndex, out DataTable dt);
        string GetTable(string sPw, int iTableID, ref bool[] arrChanged, ref double[] arrTimeStamp, ref DataTable dt);
        string GetWholeTables(string sPw, ref DataTable[] arrTable, ref double[] arrTimeStamp, ref string[] arrKey);
        string GetDBRptRSs(short iRptType, string sPw, bool bHasTagOrder, short iTagOrder, ref double[] arrTagTimeStamp, out DataTable dtTag, out DataTable dtMID, ref double[] arrMIDTimeStamp, bool bHasVarOrder, short iVarOrder, ref double[] arrVarTimeStamp, out DataTable dtVar, ref double dSigSetTimeStamp, out DataTable dtSigSet, ref double dSectionTimeStamp, out DataTable dtSection);
        string UpdateTreatSuspectedAsGood(string sPw, short nTreatSusp);
        string ClearJournals(string sPw, int iMID);
        string DefaultJournals(string sPw, string sMID);
        string ClearReadSupScripts(string sPw, int iMID);
        string DefaultReadSupScripts(string sPw, int iMID);
        #endregion

        #region Runs, snapshots, files, log, settings
        string DeleteDCRunFile(string sDCRunName);
        string RenameADCRun(List<string> lstOldNames, ref Dictionary<string, string> dicConditionedDataset, string sOldName, string sNewName);
        string RenameConditionedDataset(string sDCRunName, string sOldFileName, string sNewFileName);
        string DeleteDatasetByNameOrTimestamp(string sDCRunName, string[] arrDatasetName);
        string DeleteModelRunInputFile(string sModelRunInputID);
        string DeleteSnapshotFile(string sSnapshotName);
        string RenameSnapshotFile(string sNameOld, string sNameNew);
        string GetFileContentFromProjectTopDir(string sFilePathName, out string sContent);
        string MoveFile(string sPw, string sClientFolder, string sServerFolder, string sFromFilePathName, string sToFilePathName);
        string LogChange(string sUser, string sPCName, string sProgram, string sChange);
        string ClearChangeLog();
        string GetServerCulture(out string sCultureName);
        string GetAppSettings(string sFilePathName, out string sSettings, out bool bFileFound);
        string SaveAppSettings(string sFilePathName, string sSettings);
        #endregion
    }

    /// <summary>The engine of a project: run-time GUI data, local values and its clients.</summary>
    public interface IAOLEngine
    {
        string AddClient(ref IAOLClientForEngine xClient);
        string RemoveClient(string sClientID);
        /// <summary>Tells the engine that the session options (Interactive ...) of client sClientID changed.</summary>
        string CliSessionOptChanged(string sClientID);
        /// <summary>sModelNames = the models of the engine, ';'-separated.</summary>
        string GetModelNames(out string sModelNames);
        string GetTableContent(int iTableID, string sTableName, string sFieldName, out string sContent);
        string GetRTGUIRS(string[] arrSQL, short[] arrTableID, ref DataTable[] arrDataTable, out string sTextAll);
        /// <summary>GetRTGUIRS with the values arrValue[i] (@p0, @p1 ...) of each query arrSQL[i].</summary>
        string GetRTGUIRS(string[] arrSQL, object[][] arrValue, short[] arrTableID, ref DataTable[] arrDataTable, out string sTextAll);
        string GetRunTimeInfo(string sClientID, int iCount, string[] arrTID, out double[] arrVal, out string[] arrCharVal, out short[] arrQual, out bool[] arrIsSet, out string sMisc);
        string SaveLocalValue(string sClientID, string sMachineName);
        string LoadLocalValue(string sClientID, string sMachineName);
        string PutContentToProjFolder(string sFilePathName, string sContent);
        /// <summary>False when the file does not exist; sFolder "" = the project folder.</summary>
        bool GetFileContentWithASCIIEncodingDefault(string sFolder, string sFileName, out string sContent);
    }

    /// <summary>The steady-state detection / data server of a project.</summary>
    public interface IAOLDataServer
    {
        bool PerformXMLDumpForAW { get; set; }
        /// <summary>Values of all tags, each output ';'-separated in the order of sTIDs.</summary>
        string GetAllRTInfo(out string sTIDs, out string sVals, out string sQuals, out string sAvgVals, out string sAvgQuals, out string sSSDevs, out string sSSInds, out string sSSQuals, out string sCharVals, out bool bLocked);
        string GetTagInfo(ref ITagInfo xTagInfo);
        string SetTagInfo(ref TagInfo xTagInfo);
        string SetSigVal(string sSigName, float fValue);
        /// <summary>arrSignalValue is indexed by AOLConstants.Index_DS_Data_*.</summary>
        string PullInfoFromDataServer(ref bool[] arrDataServerFlag, ref float[] arrSignalValue, out string sSecondsSinceLastResolve, out string[] arrMessage, out short iEOModelType, out short iCase1SolutionMode, out short iCase2SolutionMode, out string sHEOCase1SolutionMode, out string sHEOCase2SolutionMode);
    }
    #endregion

    #region Objects handed to the server
    /// <summary>Receives messages from a long server operation (offline-to-online conversion).</summary>
    public interface ICallBackAgent
    {
        /// <summary>The queue the messages go to (null: they are dropped).</summary>
        AOLMessageQueue MessageQueue { get; set; }
        /// <summary>Called back by the server: queues sMessage in MessageQueue.</summary>
        string MessageToClient(string sMessage);
    }

    /// <summary>The client object the engine calls back (AOLClientForEngine).</summary>
    public interface IAOLClientForEngine
    {
        string ClientID { get; set; }
        string ClientName { get; set; }
        /// <summary>True in what-if (interactive) mode.</summary>
        bool Interactive { get; set; }
        short SaveAfterRun { get; set; }
        int PID { get; }
        string MessageToConsole(string sMessage);
        string UnloadRTGUI();
        string LoadRTGUI();
        string DataReady(out bool bConfirmed);
        string EngineError(string sErrorMessage, short iAction);
        void StillAlife();
    }

    /// <summary>A tag's run-time value as the data server reads and writes it.</summary>
    public interface ITagInfo
    {
        string TID { get; set; }
        /// <summary>True when the configuration part (ValueDataType) is wanted too.</summary>
        bool RequireCfgInfo { get; set; }
        string CharVal { get; set; }
        short Qual { get; set; }
        int ValueDataType { get; set; }
    }
    #endregion

    #region Client side
    /// <summary>The main window as the client library drives it.</summary>
    public interface IAOLMainWindow
    {
        string CloseRTForms(bool bClearList);
        void StartTimerForUpdatingRTUFormData();
        void DisconnectFromEngineEx(bool bCalledFromEng);
        string OnHYSYSModelClosed();
        string Load_RunTimeInfo(bool bCalledFromEng);
    }

    /// <summary>A run-time control panel.</summary>
    public interface IAOLControlPanel
    {
        string InitializeControlPanel();
        string UpdateDisplay();
        string AddLines(string sLines, bool bPersist);
        string BuildTabUGUI();
    }

    /// <summary>Asks the user questions during a long operation (passed through to ConfigDBConsistencyCheck).</summary>
    public interface IAOLMessageBox
    {
    }

    /// <summary>The content object of a Windows client (WinAppContent).</summary>
    public interface IWinAppContent
    {
        string AOLServerName { get; set; }
        string Pw { get; set; }
        bool IsLocalServer { get; }
    }

    /// <summary>Marks a client content object built on AppContentBase.</summary>
    public interface IAppContentBase
    {
    }
    #endregion
}
