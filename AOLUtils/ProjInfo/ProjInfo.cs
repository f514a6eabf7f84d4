/*
 * Holds one cache group per configuration table plus a change log, and routes generic reads and
 * writes to a group by table name. The constructor registers every GroupWithOrder in a case-blind
 * table map. GetProp, SetProp and ClearCache go through that map, and SetProp marks the group
 * changed so its order lists and name index are rebuilt. SetRunTimeTIDs scans the GUI condition
 * tables and the tag cache, so it should run after both are loaded. Public methods return error
 * text with the routine name, "" on success.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace AOLUtils
{
    /// <summary>
    /// The client's cache of a project's configuration: one group per table, and the changes not yet
    /// committed (thePChangeGroup).
    /// </summary>
    public class ProjInfo
    {
        /// <summary>
        /// Case-blind, so "models" and "Models" reach the same group. thePChangeGroup is not in it,
        /// which is why ClearCache keeps logged changes.
        /// </summary>
        private readonly Dictionary<string, GroupWithOrder> m_dicGroupByTable = new Dictionary<string, GroupWithOrder>(StringComparer.OrdinalIgnoreCase);
        private string m_sRunTimeTIDs = "";

        public ProjInfo()
        {
            thePChangeGroup = new PChangeGroup();
            // Auto-property initializers run before this body, so every group in the array already
            // exists. The units cache contributes two entries, its units and its types.
            foreach (GroupWithOrder x in new GroupWithOrder[] {
                theTagGroup, theVarGroup, theModelGroup, theFormGroup, theSectionsGroup, theSigTIDsGroup, theSigTIDMIDsGroup,
                theSnapshotsGroup, theResultSetsGroup, theRunSequencesGroup, theDCRunsGroup, theResultsPlotsGroup,
                theModelRunInputsGroup, theBadDataSlicesGroup, theSetupGroup, theUnitsGroup.m_xUnits, theUnitsGroup.m_xTypes,
                theButtonCondDispGroup, theButtonDisplayGroup, theButtonModelGroup, theGridColumnGroup, theGridCondDispGroup,
                theGridDisplayGroup, theGridRowGroup, theImageCondDispGroup, theImageDisplayGroup, theLabelCondDispGroup,
                theLabelDisplayGroup, theTagDisplayGroup, theTagLabelCondDispGroup, theTagUnitsCondDispGroup,
                theTagValueCondDispGroup, theCaseScriptsGroup, theJournalsGroup, theReadSupScriptsGroup, theXfilesGroup })
            {
                // A later group with the same m_sTable replaces the earlier entry.
                m_dicGroupByTable[x.m_sTable] = x;
            }
        }

        #region Groups
        /// <summary>
        /// Get-only, so each instance lives as long as the ProjInfo and the table map never goes
        /// stale.
        /// </summary>
        public TagGroup theTagGroup { get; } = new TagGroup();
        public VarGroup theVarGroup { get; } = new VarGroup();
        public ModelGroup theModelGroup { get; } = new ModelGroup();
        public FormGroup theFormGroup { get; } = new FormGroup();
        public UnitsGroup theUnitsGroup { get; } = new UnitsGroup();
        public SectionsGroup theSectionsGroup { get; } = new SectionsGroup();
        public SigTIDsGroup theSigTIDsGroup { get; } = new SigTIDsGroup();
        public SigTIDMIDsGroup theSigTIDMIDsGroup { get; } = new SigTIDMIDsGroup();
        public SnapshotsGroup theSnapshotsGroup { get; } = new SnapshotsGroup();
        public ResultSetsGroup theResultSetsGroup { get; } = new ResultSetsGroup();
        public RunSequencesGroup theRunSequencesGroup { get; } = new RunSequencesGroup();
        public DCRunsGroup theDCRunsGroup { get; } = new DCRunsGroup();
        public ResultsPlotsGroup theResultsPlotsGroup { get; } = new ResultsPlotsGroup();
        public ModelRunInputsGroup theModelRunInputsGroup { get; } = new ModelRunInputsGroup();
        public BadDataSlicesGroup theBadDataSlicesGroup { get; } = new BadDataSlicesGroup();
        public SetupGroup theSetupGroup { get; } = new SetupGroup();
        public ButtonCondDispGroup theButtonCondDispGroup { get; } = new ButtonCondDispGroup();
        public ButtonDisplayGroup theButtonDisplayGroup { get; } = new ButtonDisplayGroup();
        public ButtonModelGroup theButtonModelGroup { get; } = new ButtonModelGroup();
        public GridColumnGroup theGridColumnGroup { get; } = new GridColumnGroup();
        public GridCondDispGroup theGridCondDispGroup { get; } = new GridCondDispGroup();
        public GridDisplayGroup theGridDisplayGroup { get; } = new GridDisplayGroup();
        public GridRowGroup theGridRowGroup { get; } = new GridRowGroup();
        public ImageCondDispGroup theImageCondDispGroup { get; } = new ImageCondDispGroup();
        public ImageDisplayGroup theImageDisplayGroup { get; } = new ImageDisplayGroup();
        public LabelCondDispGroup theLabelCondDispGroup { get; } = new LabelCondDispGroup();
        public LabelDisplayGroup theLabelDisplayGroup { get; } = new LabelDisplayGroup();
        public TagDisplayGroup theTagDisplayGroup { get; } = new TagDisplayGroup();
        public TagLabelCondDispGroup theTagLabelCondDispGroup { get; } = new TagLabelCondDispGroup();
        public TagUnitsCondDispGroup theTagUnitsCondDispGroup { get; } = new TagUnitsCondDispGroup();
        public TagValueCondDispGroup theTagValueCondDispGroup { get; } = new TagValueCondDispGroup();
        public CaseScriptsGroup theCaseScriptsGroup { get; } = new CaseScriptsGroup();
        public JournalsGroup theJournalsGroup { get; } = new JournalsGroup();
        public ReadSupScriptsGroup theReadSupScriptsGroup { get; } = new ReadSupScriptsGroup();
        public XfilesGroup theXfilesGroup { get; } = new XfilesGroup();

        /// <summary>The changes logged to be committed later.</summary>
        public PChangeGroup thePChangeGroup { get; }
        #endregion

        #region Run-time state
        /// <summary>True for the project info of the run-time (end-user GUI) side.</summary>
        public bool IsRTInfo { get; set; }

        /// <summary>True once the run-time GUI tables have been read.</summary>
        public bool RTInfoInitialized { get; set; }

        /// <summary>The engine's time of the last run-time values (OLE automation date).</summary>
        public double ServerTime { get; set; }

        /// <summary>The ";"-joined TIDs the run-time forms show (set by SetRunTimeTIDs).</summary>
        public string RunTimeTIDs { get { return m_sRunTimeTIDs; } }

        /// <summary>Collects the cached tags the end-user GUI tables refer to (TID columns and "[TID]" in conditions) into RunTimeTIDs.</summary>
        public string SetRunTimeTIDs()
        {
            // On an exception RunTimeTIDs keeps its previous value.
            string sErr = "";
            try
            {
                // Captures the digits of bracketed references; for example, "[15] > [7]" yields 15
                // and 7.
                Regex xRef = new Regex(@"\[(\d+)\]");
                // The sorted set drops duplicates and yields ascending order for the joined text.
                SortedSet<int> setTID = new SortedSet<int>();
                foreach (GroupWithOrder xGroup in new GroupWithOrder[] { theTagDisplayGroup, theGridRowGroup, theButtonCondDispGroup,
                    theGridCondDispGroup, theImageCondDispGroup, theLabelCondDispGroup, theTagLabelCondDispGroup,
                    theTagUnitsCondDispGroup, theTagValueCondDispGroup })
                {
                    foreach (ProjRecord x in xGroup.AllRecords())
                    {
                        // A record without a TID column gives 0 through IntVal, and the filter
                        // below drops it.
                        setTID.Add(x.IntVal("TID"));
                        // A digit run too long for int makes int.Parse throw, ending the scan with
                        // an error.
                        foreach (Match m in xRef.Matches(x.StrVal("Condition")))
                            setTID.Add(int.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture));
                    }
                }
                // Keeps positive ids that are cached tags; for example, {0, 7, 15, 99} with 99
                // uncached gives "7;15".
                m_sRunTimeTIDs = string.Join(";", setTID.Where(i => i > 0 && theTagGroup.dicTag.ContainsKey(i.ToString())));
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
            return ProjRecord.Routine(sErr, MethodBase.GetCurrentMethod());
        }
        #endregion

        #region Cache
        /// <summary>Empties every group (the logged changes stay) and the run-time state.</summary>
        public string ClearCache()
        {
            string sErr = "";
            try
            {
                // ClearRecords calls Changed, so order lists and name indexes are dropped. Groups
                // that held records report a list change, raising ModelChanged or FormListChanged.
                foreach (GroupWithOrder x in m_dicGroupByTable.Values) x.ClearRecords();
                // Lets the units cache reset its own state after its two groups are emptied.
                theUnitsGroup.ClearCache();
                m_sRunTimeTIDs = "";
                // Marks the run-time GUI tables as needing to be read again.
                RTInfoInitialized = false;
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
            return ProjRecord.Routine(sErr, MethodBase.GetCurrentMethod());
        }

        /// <summary>Fills the units cache with the built-in units and units types.</summary>
        public string LoadBuildInUnits()
        {
            string sErr = "";
            try
            {
                theUnitsGroup.LoadBuiltIn();
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
            return ProjRecord.Routine(sErr, MethodBase.GetCurrentMethod());
        }

        /// <summary>xVal = the cached value of sFieldName of the record (sID, sID2) of table sTableName; null when it is not cached.</summary>
        public string GetProp(string sTableName, string sFieldName, string sID, string sID2, out object xVal)
        {
            string sErr = "";
            xVal = null;
            try
            {
                GroupWithOrder xGroup;
                // An unknown or null table is no error: xVal stays null and "" is returned.
                if (!m_dicGroupByTable.TryGetValue(sTableName ?? "", out xGroup)) goto Done;
                // Tries the key sID, then "sID_sID2", then a scan on the id columns SchemaUtils
                // names for the table.
                ProjRecord x = xGroup.FindRecord(sID, sID2);
                // FieldOfProp maps "Step_Renamed" to "Step" and "MIDB" to "MID". A column not
                // cached reads as null.
                if (x != null) xVal = x.Val(ProjRecord.FieldOfProp(sFieldName));
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
        Done:
            return ProjRecord.Routine(sErr, MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Stores a committed value in the cached record (sID, sID2) of table sTableName, if cached; an
        /// AOLFieldValue also sets the field's UserEntered flag.
        /// </summary>
        public string SetProp(string sTableName, string sFieldName, string sID, string sID2, object xVal)
        {
            string sErr = "";
            try
            {
                GroupWithOrder xGroup;
                if (!m_dicGroupByTable.TryGetValue(sTableName ?? "", out xGroup)) goto Done;
                ProjRecord x = xGroup.FindRecord(sID, sID2);
                // As with GetProp, an unknown table or an uncached record is skipped silently and
                // "" is returned.
                if (x == null) goto Done;
                string sField = ProjRecord.FieldOfProp(sFieldName);
                // An AOLFieldValue carries the value together with its user-entered state; any
                // other object is stored as given.
                AOLFieldValue xFieldValue = xVal as AOLFieldValue;
                if (xFieldValue != null)
                {
                    x.SetVal(sField, xFieldValue.TheValue);
                    // The flag lives in a sibling column, such as "WatchDogUserEntered" for
                    // "WatchDog", which FieldValue reads back through Fld.
                    x.SetVal(sField + "UserEntered", Convert.ToBoolean(xFieldValue.IsUserEntered));
                }
                else
                {
                    x.SetVal(sField, xVal);
                }
                // Drops the group's orders and name index. Only a change to the name field counts
                // as a list change, so setting ModelName raises ModelChanged.
                xGroup.FieldChanged(sField);
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
        Done:
            return ProjRecord.Routine(sErr, MethodBase.GetCurrentMethod());
        }
        #endregion

        #region Validation
        /// <summary>
        /// sVNameOut = the name as stored (trimmed, double quotes replaced); an error when it is blank,
        /// the model is unknown, or the model has a variable of that name.
        /// </summary>
        public string ValidateVarName(string sMName, string sVName, out string sVNameOut)
        {
            string sErr = "";
            sVNameOut = "";
            try
            {
                // Quotes are replaced before the duplicate check, so the check compares the form
                // that will be stored.
                string sName = (sVName ?? "").Trim().Replace("\"", AOLConstants.DoubleQuoteReplacement);
                // Case-blind lookup; 0 means no cached model has that name.
                int iMID = theModelGroup.GetMIDByModelName(sMName);
                // Checks run in order: blank name, unknown model, then an existing variable. The
                // duplicate message quotes the name as passed, not as stored.
                if (sName.Length == 0)
                    sErr = "A variable name must not be blank.";
                else if (iMID == 0)
                    sErr = string.Format(AOLLocalization.Properties.Resources.FailedToRetrieveInformationAboutModels, sMName);
                else if (theVarGroup.VariableExists(iMID, sName))
                    sErr = string.Format(AOLLocalization.Properties.Resources.VariableNameForModelAlreadyExists, sVName, sMName);
                else
                    sVNameOut = sName;
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
            return ProjRecord.Routine(sErr, MethodBase.GetCurrentMethod());
        }
        #endregion
    }
}
