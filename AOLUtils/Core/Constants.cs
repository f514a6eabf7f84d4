using System;
using System.Globalization;

namespace AOLUtils
{
    /// <summary>Separators, replacement strings, field name tables, array indexes and message texts.</summary>
    public static class AOLConstants
    {
        #region Separators
        public static readonly char[] CharArraySemicolon = new char[] { ';' };
        public static readonly char[] CharArrayColon = new char[] { ':' };
        public static readonly char[] CharArrayComma = new char[] { ',' };
        public static readonly char[] CharArrayVerticalBar = new char[] { '|' };
        public static readonly char[] CharTabArray = new char[] { '\t' };
        public static readonly char[] CharArrayNewLine = new char[] { '\r', '\n' };
        public static readonly string[] StringArrayNewLine = new string[] { "\r\n", "\n" };
        public const string StringSemicolon = ";";
        #endregion

        #region Replacements
        /// <summary>Stands for a double quote in stored names (no ';', no '"').</summary>
        public const string DoubleQuoteReplacement = "~DQ~";
        /// <summary>Stands for a semicolon inside a value of a ';'-separated list (filter lists of CliGUIOptions).</summary>
        public const string SemicolonReplacement = "~SC~";
        #endregion

        /// <summary>The culture of the numbers the servers send as text.</summary>
        public static readonly CultureInfo Culture_enUS = CultureInfo.GetCultureInfo("en-US");

        #region Variable-tag links
        /// <summary>
        /// The 31 link columns of Variables (each holds the TID of a tag), at indexes 1..31; index 0 is
        /// empty. Step is the column behind the property Var.Step_Renamed.
        /// </summary>
        public static readonly string[] garrVTLinkFldName = new string[]
        {
            "",
            "SourceTag", "TargetTag", "RTOResultsValue", "FullCaseOutTag",
            "BoundsLower1Tag", "BoundsLower2Tag", "BoundsUpper1Tag", "BoundsUpper2Tag",
            "Step", "LookAheadResult", "ShadowPrice", "ActiveConstraint", "RTOResultsMove",
            "SetPoint", "DMCHigh", "DMCLow", "OptDV", "CtrlDV1", "CtrlDV2", "CtrlDV3",
            "ImplementFlag", "ImplementMove", "ImplementTarget", "StartPosition",
            "CtrlLastRunTime1", "CtrlLastRunTime2", "CtrlLastUpdateTime1", "CtrlLastUpdateTime2",
            "DMCPUpdateFlag", "AltSourceTag", "WeightTag"
        };
        #endregion

        #region Data server signal array
        /// <summary>Indexes of the signal value array filled by IAOLDataServer.PullInfoFromDataServer.</summary>
        public const int Index_DS_Data_SigSSPrint = 0;
        public const int Index_DS_Data_SigResolveSS = 1;
        public const int Index_DS_Data_SigForceSS = 2;
        public const int Index_DS_Data_SigApoWakeUp = 3;
        public const int Index_DS_Data_SigReadSup = 4;
        public const int Index_DS_Data_SigWriteSup = 5;
        public const int Index_DS_Data_DoXMLForAW = 6;
        public const int Index_DS_Data_PDBackInUseForReading = 7;
        /// <summary>Number of entries of the signal value array.</summary>
        public const int Index_DS_Data_Count = 8;
        #endregion

        /// <summary>Most nodes the offline-to-online conversion handles in one batch.</summary>
        public static int MaxNumberOfNodesPerBatch = 500;

        /// <summary>Screen type of a run-time user GUI form.</summary>
        public const string UserGUIRTChild = "UserGUIRTChild";

        #region Messages
        public static string MSG_TITLE { get { return AppUtils.ProductName; } }
        public const string Message_MustConnectToAProjectFirst = "You must connect to a project first.";
        public const string Message_MustConnectToAProjectOrCreateANewOne = "You must connect to a project or create a new one first.";
        public const string Message_ShouldCreateANewProject = "You should create a new project or connect to one first.";
        public const string PWProtected_ExportNotAllowed = "This project is password protected: exporting it is allowed only to users authorized to edit it.";
        #endregion

        /// <summary>Tag type codes (Tags.TagType).</summary>
        public enum AOLTagTypeEnum
        {
            TTYPE_LOCAL = 2,
            /// <summary>Formula tag (its formula can reference other tags).</summary>
            TTYPE_ADVANCED = 3,
            TTYPE_AVERAGE = 5,
            TTYPE_SS = 6,
            TTYPE_SIGNAL = 7
        }
    }

    /// <summary>Names of the product's files.</summary>
    public static class FileNames
    {
        /// <summary>The server-wide settings database, in AppContentBase.AOLSysWorkDir.</summary>
        public const string AOLSettingsDataFileName = "AOLSettings.dat";
        /// <summary>A project's configuration database, in the project folder.</summary>
        public const string ConfigDataFileName = "AOLConfig.dat";
        public const string ConfigDataFileNamePreviousVersion = "AOLConfig.mdb";
        public const string RunInfoDataFileNamePreviousVersion = "AOLRunInfo.mdb";
        /// <summary>The server's log, in AppContentBase.AOLSysWorkDir.</summary>
        public const string ServiceLogFileName = "AOLService.log";
        /// <summary>The program that runs the server interactively in place of the service.</summary>
        public const string AOLServiceInteractiveCMDNNN_Exe = "AOLServiceInteractiveCMD.exe";
    }

    /// <summary>Snapshot kinds (Snapshots.SnapshotType).</summary>
    public static class SnapshotType
    {
        public const int OnlineSnapshot = 0;
        public const int PreDefinedSnapshotForResults = 1;
        public const int PostRunSnapshot = 2;
    }

    /// <summary>Names of coded values.</summary>
    public static class AOLLists
    {
        /// <summary>Tag type names, by tag type code.</summary>
        private static readonly string[] m_arrTagTypeName = new string[]
        {
            "", "DCS", "Local GUI", "Formula", "Init", "Average output", "Steady state output", "Signal"
        };

        /// <summary>The code named sName in list iList (case-blind); -1 when the list has no such name.</summary>
        public static short S2I(AOLConstListEnum iList, string sName)
        {
            string[] arrName = m_arrTagTypeName;   // List_TagType, the only list
            string s = (sName ?? "").Trim();
            for (short i = 1; i < arrName.Length; i++)
            {
                if (string.Equals(arrName[i], s, StringComparison.OrdinalIgnoreCase)) return i;
            }
            return -1;
        }
    }

    /// <summary>Time helpers.</summary>
    public static class AOLTime
    {
        /// <summary>The current local time as a file or folder name suffix, e.g. "20240131_142501".</summary>
        public static string TimeAsFileFolderNameSuffix()
        {
            return DateTime.Now.ToString("yyyyMMdd_HHmmss", CultureInfo.InvariantCulture);
        }
    }
}
