/*
 * Checks run and result records of a project. Each test seeds rows straight into the database,
 * often with Insert. It then lists, renames, edits and deletes them through WinAppContent. Each
 * time it checks the database row and, where one is used, the cached group under TheProjInfo. List
 * calls return IDs as one semicolon-separated string, so tests split on ';' to find or order them.
 */
using System;
using System.Collections.Generic;
using AlbeDex.WindowsClientAppContent;
using AOLUtils;
using Xunit;

namespace AlbeDex.Tests
{
    /// <summary>
    /// Run sequences, data-conditioning runs, result sets, snapshots, results plots, bad-data slices,
    /// pattern matches and clean-up specifications.
    /// </summary>
    [Collection("Server")]
    public class RunDataTests
    {
        private readonly ServerFixture m_x;
        private WinAppContent W { get { return m_x.Content; } }

        public RunDataTests(ServerFixture x)
        {
            m_x = x;
        }

        /// <summary>Inserts a row and gives the new ID (sIDField).</summary>
        private int Insert(string sTable, string sIDField, string sColumns, string sValues)
        {
            m_x.Exec("INSERT INTO " + sTable + " (" + sColumns + ") VALUES (" + sValues + ")");
            return int.Parse(m_x.Scalar("SELECT MAX(" + sIDField + ") FROM " + sTable));
        }

        [Fact]
        public void RunSequenceAddRenameDelete()
        {
            // A model is needed because a run sequence belongs to one.
            int iMID = m_x.AddModel("Seq.bkp", "");
            int iSeqID;
            // A sequence added through the client must be flagged NameUserEntered.
            Assert.Equal("", W.AddRunSequence("Morning", "Sequence 1", iMID, out iSeqID));
            Assert.Equal("True", m_x.Scalar("SELECT NameUserEntered FROM RunSequences WHERE SeqID=" + iSeqID));
            string sIDs;
            // GetOrderIndex chooses the sort column; the test needs only the new ID to be in the
            // list.
            Assert.Equal("", W.GetRunSequences(AOLSystemHelper.GetOrderIndex("RunSequences", "Name"), out sIDs));
            Assert.Contains(iSeqID.ToString(), sIDs.Split(';'));

            // Both the row and the cached sequence group must show the new name.
            Assert.Equal("", W.RenameASequence(ServerFixture.Pw, iSeqID.ToString(), iMID, "Morning", "Evening"));
            Assert.Equal("Evening", m_x.Scalar("SELECT Name FROM RunSequences WHERE SeqID=" + iSeqID));
            string sName;
            Assert.Equal("", W.TheProjInfo.theRunSequencesGroup.GetSeqRunNameBySID(iSeqID.ToString(), out sName));
            Assert.Equal("Evening", sName);

            // The sequence is deleted by its ID string, and its row must be gone.
            Assert.Equal("", W.DeleteSequences(new[] { iSeqID.ToString() }));
            Assert.Equal("0", m_x.Scalar("SELECT COUNT(*) FROM RunSequences WHERE SeqID=" + iSeqID));
        }

        [Fact]
        public void DCRunRenameCarriesItsDatasetsThenDelete()
        {
            int iDC = Insert("DCRuns", "DCRunID", "Name", "'DC1'");
            // The result set refers to the run by DCRunID and holds a dataset name built from the
            // run name.
            int iRS = Insert("ResultSets", "ResultSetID", "Name, DCRunID, ConditionedDatasetName", "'RS-DC', " + iDC + ", 'DC1_set'");
            string sIDs;
            Assert.Equal("", W.GetDCRuns(AOLSystemHelper.GetOrderIndex("DCRuns", "Name"), out sIDs));
            Assert.Contains(iDC.ToString(), sIDs.Split(';'));
            string[] arrRSID, arrRSName;
            // Only RS-DC refers to this run, so it is the one name returned.
            Assert.Equal("", W.GetDCRunsReferencedResultSets(new[] { iDC.ToString() }, out arrRSID, out arrRSName));
            Assert.Equal(new[] { "RS-DC" }, arrRSName);

            // Renaming DC1 to DC9 must also turn the dataset DC1_set into DC9_set. The compare is
            // upper-cased, so the case of the rewritten name does not matter.
            Assert.Equal("", W.RenameDCRUNS(ServerFixture.Pw, iDC, "DC1", "DC9"));
            Assert.Equal("DC9", m_x.Scalar("SELECT Name FROM DCRuns WHERE DCRunID=" + iDC));
            Assert.Equal("DC9_SET", m_x.Scalar("SELECT ConditionedDatasetName FROM ResultSets WHERE ResultSetID=" + iRS).ToUpper());

            bool bDone;
            // The run is deleted by its new name, and bDone must report it.
            Assert.Equal("", W.DeleteADCRun("DC9", out bDone));
            Assert.True(bDone);
            Assert.Equal("0", m_x.Scalar("SELECT COUNT(*) FROM DCRuns WHERE DCRunID=" + iDC));
        }

        [Fact]
        public void ResultSetsOfASequenceRenameDelete()
        {
            int iSeq = Insert("RunSequences", "SeqID", "Name", "'RS-Seq'");
            int iB = Insert("ResultSets", "ResultSetID", "Name, SeqID", "'Res B', " + iSeq);
            int iA = Insert("ResultSets", "ResultSetID", "Name, SeqID", "'Res A', " + iSeq);
            // Res C also matches "Res*", but it belongs to sequence 0, so only the sequence filter
            // can leave it out.
            Insert("ResultSets", "ResultSetID", "Name, SeqID", "'Res C', 0");
            string sIDs;
            Assert.Equal("", W.GetResultSets(null, -1, W.TheProjInfo.thePChangeGroup, iSeq, "Res*", out sIDs)); // by ID
            // Res B was inserted first and has the lower ID, so it comes first although its name
            // sorts after Res A.
            Assert.Equal(iB + ";" + iA, sIDs);

            // The rename must reach both the row and the cached result-set name.
            Assert.Equal("", W.RenameAResultset(ServerFixture.Pw, iA.ToString(), "Res A", "Res Z"));
            Assert.Equal("Res Z", m_x.Scalar("SELECT Name FROM ResultSets WHERE ResultSetID=" + iA));
            Assert.Equal("Res Z", W.TheProjInfo.theResultSetsGroup.GetResultSetNameByResultSetID(iA));

            // Deleting B removes its row.
            Assert.Equal("", W.DeleteResultSets(new[] { iB.ToString() }));
            Assert.Equal("0", m_x.Scalar("SELECT COUNT(*) FROM ResultSets WHERE ResultSetID=" + iB));
        }

        [Fact]
        public void SnapshotRenameDelete()
        {
            int iSnap = Insert("Snapshots", "SnapshotID", "Name, SnapshotType", "'Snap1', " + SnapshotType.OnlineSnapshot);
            // Snap1 was inserted before Snap0 and has the lower ID, so the order checked below can
            // only come from the names.
            int iLast = Insert("Snapshots", "SnapshotID", "Name", "'Snap0'");
            string sIDs;
            Assert.Equal("", W.GetSnapshots(null, AOLSystemHelper.GetOrderIndex("Snapshots", "Name"), W.TheProjInfo.thePChangeGroup, W.TheProjInfo.theResultSetsGroup, out sIDs));
            Assert.Equal(new[] { iLast.ToString(), iSnap.ToString() }, sIDs.Split(';')); // by name, not by ID

            // The rename must change the row and make the new name known to the cached snapshot
            // group.
            Assert.Equal("", W.RenameSnapshots(ServerFixture.Pw, iSnap, "Snap1", "Snap2"));
            Assert.Equal("Snap2", m_x.Scalar("SELECT Name FROM Snapshots WHERE SnapshotID=" + iSnap));
            Assert.True(W.TheProjInfo.theSnapshotsGroup.NameExists("Snap2"));

            List<string> lstPostRun;
            // The delete returns lstPostRun, which the test expects empty for this snapshot.
            Assert.Equal("", W.DeleteSnapshots(new[] { iSnap.ToString() }, out lstPostRun));
            Assert.Empty(lstPostRun);
            Assert.Equal("0", m_x.Scalar("SELECT COUNT(*) FROM Snapshots WHERE SnapshotID=" + iSnap));
        }

        [Fact]
        public void ResultsPlotAddEditRenameDelete()
        {
            int iID;
            // The included result sets are stored as the given semicolon-separated text.
            Assert.Equal("", W.AddResultsPlot("Plot1", "1;2", out iID));
            Assert.Equal("1;2", m_x.Scalar("SELECT IncludedResultsSets FROM ResultsPlots WHERE ID=" + iID));
            Assert.Equal("", W.CompleteResultsPlotUpdate());

            // Columns and values are passed as parallel arrays, one column here; iID goes by ref
            // and must still address the same row afterwards.
            Assert.Equal("", W.EditAResultsPlot("Plot1", "", new[] { "IncludedResultsSets" }, new[] { "3;4" }, null, false, ref iID));
            Assert.Equal("3;4", m_x.Scalar("SELECT IncludedResultsSets FROM ResultsPlots WHERE ID=" + iID));
            // The rename must change the row and the cached plot names.
            Assert.Equal("", W.RenameAResultsPlots(ServerFixture.Pw, iID.ToString(), "Plot1", "Plot2"));
            Assert.Equal("Plot2", m_x.Scalar("SELECT Name FROM ResultsPlots WHERE ID=" + iID));
            Assert.True(W.TheProjInfo.theResultsPlotsGroup.ResultsPlotNameExist("Plot2"));

            // The plot is deleted by ID, and its row must be gone.
            Assert.Equal("", W.DeleteAResultsPlots(iID));
            Assert.Equal("0", m_x.Scalar("SELECT COUNT(*) FROM ResultsPlots WHERE ID=" + iID));
        }

        [Fact]
        public void EditABadDataSliceWritesRowAndCache()
        {
            int iID = Insert("BadDataSlices", "AutoID", "Name, StartTime, EndTime", "'Slice', 45000, 45001");
            Assert.Equal("", W.CompleteBadDataSliceUpdate());
            // Columns, values and flags are parallel arrays, one entry per column; the edit is
            // made after CompleteBadDataSliceUpdate.
            Assert.Equal("", W.EditABadDataSlice(new[] { "Name", "EndTime" }, new[] { "Trip", "45002.5" }, new[] { true, true }, iID));
            Assert.Equal("Trip", m_x.Scalar("SELECT Name FROM BadDataSlices WHERE AutoID=" + iID));
            // The EndTime given as "45002.5" must read back as the same text.
            Assert.Equal("45002.5", m_x.Scalar("SELECT EndTime FROM BadDataSlices WHERE AutoID=" + iID));
            // A true flag for Name sets NameUserEntered.
            Assert.Equal("True", m_x.Scalar("SELECT NameUserEntered FROM BadDataSlices WHERE AutoID=" + iID));
            object xVal;
            // The cache is looked up by the table name in upper case, with the ID as a string, and
            // must show the new name.
            Assert.Equal("", W.TheProjInfo.GetProp("BADDATASLICES", "Name", iID.ToString(), "", out xVal));
            Assert.Equal("Trip", xVal);
        }

        [Fact]
        public void EditAPatternMatchWritesTheRow()
        {
            int iTID = m_x.AddTag("PATTERN-TAG");
            // The pattern match row refers to a real tag by its TID.
            int iID = Insert("PatternMatchs", "AutoID", "PatternID, TID, Name, StartTime, EndTime", "1, " + iTID + ", 'Match', 45000, 45001");
            Assert.Equal("", W.CompletePatternMatchUpdate());
            // Name gets a true flag and StartTime a false one; both values must still be written.
            Assert.Equal("", W.EditPatternMatchs(new[] { "Name", "StartTime" }, new[] { "Match 2", "44999" }, new[] { true, false }, iID));
            Assert.Equal("Match 2", m_x.Scalar("SELECT Name FROM PatternMatchs WHERE AutoID=" + iID));
            Assert.Equal("44999", m_x.Scalar("SELECT StartTime FROM PatternMatchs WHERE AutoID=" + iID));
        }

        [Fact]
        public void CleanupSpecAddDelete()
        {
            // Counting before and after avoids fixed numbers, since other rows may already exist.
            int nBefore = int.Parse(m_x.Scalar("SELECT COUNT(*) FROM CleanupSpecs"));
            Assert.Equal("", W.AddACleanupSpec());
            Assert.Equal((nBefore + 1).ToString(), m_x.Scalar("SELECT COUNT(*) FROM CleanupSpecs"));
            // The new spec is taken as the highest ID, and its Folder must default to "OnLine".
            int iID = int.Parse(m_x.Scalar("SELECT MAX(ID) FROM CleanupSpecs"));
            Assert.Equal("OnLine", m_x.Scalar("SELECT Folder FROM CleanupSpecs WHERE ID=" + iID));

            bool bDone;
            // bDone must report the delete, and the count must fall back to its earlier value.
            Assert.Equal("", W.DeleteACleanupSpec(iID, out bDone));
            Assert.True(bDone);
            Assert.Equal(nBefore.ToString(), m_x.Scalar("SELECT COUNT(*) FROM CleanupSpecs"));
        }
    }
}
