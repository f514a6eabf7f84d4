namespace AOLUtils
{
    #region Application and model kinds
    /// <summary>The kind of client application running (AppContentBase.AOLApplicationType).</summary>
    public enum AOLAppTypeEnum
    {
        AlbeDex = 0,
        LanroVex = 1,
        HYSYS = 2,
        EO = 3,
        PM = 4,
        AOLStudio = 5,
        AOLConfigExtractImportExport = 6,
        Launcher = 7,
        /// <summary>A project registered to serve as the starting point of new projects (examples).</summary>
        UseAsStarterForNew = 8
    }

    /// <summary>
    /// The model (simulator) type of a model, as TypeUtils.GetModelType gives it. The three Aspen Plus
    /// spellings name one type. 1, 2 and 9 are the types whose models have an APRunType (APlusRunType).
    /// </summary>
    public enum ModelTypeEnum
    {
        /// <summary>Every model type.</summary>
        All = 0,
        AspenPlus = 1,
        Aspen_Plus = 1,
        ASPENPLUS = 1,
        ACM = 2,
        HYSYS = 3,
        HYSYS_DYNAMIC = 4,
        ASPENPLUS_DYNAMIC = 5,
        /// <summary>HYSYS case with enhanced AI blocks (HYSYS utilities).</summary>
        ACCEnhanced = 6,
        /// <summary>HYSYS case run through its inputs and outputs (HYSYS utilities).</summary>
        HYSYS_IO = 7,
        /// <summary>Custom model run through the Aspen Plus interface.</summary>
        CUSTOM_AO = 9,
        APC_ASPENONE_HYSIM_CASE = 10,
        APC_HYSYS_CASE = 11,
        APC_REALTIME_SS_HYSTEM_TRAINER = 12,
        APC_ONLINE_HYSTEM_APP = 13,
        APC_REALTIME_HYSTEM_APP = 14
    }

    /// <summary>How a model with an APRunType is run (Models.APRunType).</summary>
    public enum APlusRunType
    {
        APlus = 0,
        Variable = 1,
        HYSYSCopy = 2
    }

    /// <summary>What units are validated or looked up for (no purpose is told apart yet).</summary>
    public enum UOMPurposeEnum
    {
    }
    #endregion

    #region Tag types
    /// <summary>Tag type codes (Tags.TagType) used by name.</summary>
    public enum TagType
    {
        DCS = 1
    }

    /// <summary>Tag type bit masks (Tag.TagType2 = 1 &lt;&lt; (TagType - 1)).</summary>
    public enum TagTypeEnum
    {
        /// <summary>The bits of all tag types 1..7.</summary>
        AnyType = 127
    }

    /// <summary>Tag type codes (Tags.TagType) that own a configuration column.</summary>
    public enum CfgTagTypeEnum
    {
        /// <summary>Formula (calculated) tag: owns Formula.</summary>
        Formula = 3,
        /// <summary>Initialization tag: owns InitTag.</summary>
        Init = 4
    }
    #endregion

    #region Data types
    /// <summary>
    /// AOL data type codes (AOLFieldInfo.DataTypeID, AOLSystemHelper.GetAOLDataType). The text types
    /// are the codes 4 to 6.
    /// </summary>
    public enum AOLDataTypeEnum
    {
        ttBoolean = 1,
        ttInt16 = 2,
        ttInt32 = 3,
        ttAnsiString = 4,
        ttAnsiShortString = 6,
        ttSingle = 7,
        ttDouble = 8
    }
    #endregion

    #region Tables
    /// <summary>Tables named through ToString(): each name is spelled as the callers need it.</summary>
    public enum AOLTableIDs
    {
        RunSequences = 0,
        DCRuns = 1,
        /// <summary>The table name as written in SQL.</summary>
        ResultsPlots = 2,
        /// <summary>The table key of AOLSystemHelper.dicAOLTableInfo (upper case).</summary>
        RESULTSPLOTS = 3
    }

    /// <summary>Table ids of the engine (IAOLEngine.GetTableContent, GetRTGUIRS).</summary>
    public enum TABLENAMES
    {
        FORMS = 29,
        BUTTONCONDDISP = 30,
        BUTTONDISPLAY = 31,
        BUTTONMODEL = 32,
        GRIDCOLUMN = 33,
        GRIDCONDDISP = 34,
        GRIDDISPLAY = 35,
        GRIDROW = 36,
        IMAGECONDDISP = 37,
        IMAGEDISPLAY = 38,
        LABELCONDDISP = 39,
        LABELDISPLAY = 40,
        TAGDISPLAY = 41,
        TAGLABELCONDDISP = 42,
        TAGUNITSCONDDISP = 43,
        TAGVALUECONDDISP = 44
    }

    /// <summary>
    /// Slots of the run sequence time stamp index array (AOLSystemHelper.m_arrRunSequencesCfgTimeStampIndex):
    /// added, deleted, then the fields Name, MID, Order.
    /// </summary>
    public enum RunSequencesTimeStampFieldIdx
    {
        RunSequencesAdded = 0,
        RunSequencesDeleted = 1,
        Name = 2,
        MID = 3,
        Order = 4,
        NumberOfFields = 5
    }
    #endregion

    #region Server requests
    /// <summary>What IAOLProject.GetParams reports ("True"/"False").</summary>
    public enum GetProjectStatusCode
    {
        SSDLoaded = 0,
        SSDRunning = 1,
        EngLoaded = 2,
        EngRunning = 3
    }

    /// <summary>Spec filter of IAOLConfig.GetModelVariableList.</summary>
    public enum AOLSpecEnum
    {
        /// <summary>Variables of any spec type.</summary>
        AOLSunitVarAny = -1
    }

    /// <summary>Variable kind filter of IAOLConfig.GetModelVariableList.</summary>
    public enum AOLVeriableTypeEnum
    {
        /// <summary>Both variables and X variables: no filter on the variable type.</summary>
        AOLVTandXVar = 0
    }

    /// <summary>Lists of names of coded values (AOLLists.S2I).</summary>
    public enum AOLConstListEnum
    {
        /// <summary>Tag type names, indexed by tag type code.</summary>
        List_TagType = 0
    }

    /// <summary>Database reports (AOLGUIUtils.GenDBReport, WinAppContent.UpdateCacheForDBReport).</summary>
    public enum DBReportValues
    {
        SSPVAvgPVs = 0,
        EOVariablesPairings = 1,
        VariableIOLinks = 2,
        EOVariableBounds = 3,
        SandStone = 6,
        SolutionImplementation = 7,
        AllOutTags = 8,
        AllUnlinkedTags = 9,
        AllUnlinkedPlantVariables = 10,
        EOVTLinks = 11,
        AllTagEOScriptLinks = 12
    }
    #endregion

    #region Shell
    /// <summary>What the project manager dialog is opened for.</summary>
    public enum AOLPMFunctionEnum
    {
        DlgFunctionLoadProject = 0,
        DlgFunctionCreateProject = 1
    }

    /// <summary>Why connecting to a project failed.</summary>
    public enum ConnectToProjectErrorEnum
    {
        NoError = 0
    }

    /// <summary>What runs the AlbeDex service (ServiceUtils.GetAOLServiceStatus).</summary>
    public enum AOLServiceRunnerEnum
    {
        COM = 0
    }

    /// <summary>The kind of page refresh (AOLRefreshPagesArgs.UpdateType); 0 = a normal refresh.</summary>
    public enum UpdateTypeEnum
    {
        Refresh_FULLREFRESH_ONLY = 1
    }

    /// <summary>The run mode the shell document starts in.</summary>
    public enum AOLRunMode
    {
        AOL_RUN_MODE_DEVELOPMENT = 0
    }
    #endregion

    /// <summary>Enumerations grouped by subject.</summary>
    public static class AOLEnums
    {
        /// <summary>Tag type codes (Tags.TagType).</summary>
        public enum TagType
        {
            Calculated = 3
        }

        /// <summary>The text data type codes by ADO name (the AOL codes of AOLDataTypeEnum).</summary>
        public enum DataTypeID
        {
            adVarChar = 4,
            adVarWChar = 6
        }

        /// <summary>Slots of the time stamp arrays of a DC run deletion.</summary>
        public enum DCRunsTimeStampFieldIndices
        {
            RecordDeleted = 0,
            ResultsetsDeleted = 1,
            SnapshotsDeleted = 2
        }

        /// <summary>Slots of the time stamp arrays of a results plot change.</summary>
        public enum ResultsPlotsTimeStampFieldIndices
        {
            RecordCreated = 0
        }
    }
}
