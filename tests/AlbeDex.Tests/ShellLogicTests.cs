/*
 * Drives the shell's command logic that needs no window: AOLGUILogic, TextTableTransfer,
 * ConfigCheckRunner, AOLRecentProjects and AOLScreenTypes. Each test runs against the project
 * database of the shared server fixture and checks the result by querying that database through
 * m_x. Each test creates its own tags, models and graphics under a distinct name prefix (XFER-,
 * AOD-, CLONE-, GRID- and so on), so its rows can be picked out from those other tests in the
 * collection leave behind. Files go into a temporary folder created per test instance and deleted
 * in Dispose. Tests that change shared state, such as a GUI option, the recent-projects file path
 * or the pending-change mode, restore it in a finally block, because the WinAppContent outlives
 * each test.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using AlbeDex.WindowsClientAppContent;
using AOLUtils;
using BelneLia.AlbeDex.AOLControls.Dialogs;
using BelneLia.AlbeDex.AOLControls.Helpers;
using BelneLia.AlbeDex.Infrastructure;
using BelneLia.AlbeDex.UI.Infrastructure;
using Xunit;

namespace AlbeDex.Tests
{
    /// <summary>
    /// The shell's own logic behind its commands that needs no window (AOLControls' classes without WPF
    /// types), called as the commands' handlers call it (MainWindow -> AOLGUIUtils or a dialog -> helper).
    /// AOLGUIUtils itself cannot load here (it holds WPF fields), so where it joins the helpers the test
    /// makes the same calls in the same order.
    /// </summary>
    [Collection("Server")]
    public class ShellLogicTests : IDisposable
    {
        private readonly ServerFixture m_x;
        /// <summary>
        /// xUnit builds a new instance of the class for each test, so every test gets its own
        /// folder here.
        /// </summary>
        private readonly string m_sDir;
        private WinAppContent W { get { return m_x.Content; } }

        public ShellLogicTests(ServerFixture x)
        {
            m_x = x;
            m_sDir = Path.Combine(Path.GetTempPath(), "AlbeDexShell." + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(m_sDir);
        }

        public void Dispose()
        {
            // Errors while deleting are swallowed, so a locked or already removed folder does not
            // fail a test that passed.
            try { Directory.Delete(m_sDir, true); } catch (Exception) { }
        }

        private int TID(string sName)
        {
            // The tag is read by name from the database, not from the cache. Scalar returns ""
            // when no row matches, and Convert.ToInt32 throws on "", so the tag must exist.
            return Convert.ToInt32(m_x.Scalar("SELECT TID FROM Tags WHERE TagName='" + sName + "'"));
        }

        [Fact]
        public void ExportConnectivityThenImportItBack()
        {
            // frmExport, tab Connectivity (limited to this test's tags) -> frmImport, tab Connectivity
            int iA = m_x.AddTag("XFER-A"), iB = m_x.AddTag("XFER-B");
            // The description holds a semicolon and double quotes, which are the separator and
            // quote characters of the export file (see the file rewritten below). The round trip
            // therefore checks that both are written and read back intact.
            m_x.Exec("UPDATE Tags SET Description='flow; \"main\" line', CIMIODevice='IODEV-X', CIMIOSource='FIC101.PV' WHERE TID=" + iA);
            m_x.Exec("UPDATE Tags SET Description='level', CIMIODevice='IODEV-X', UseDSForOnline=1 WHERE TID=" + iB);
            string sFile = Path.Combine(m_sDir, "connectivity.txt");
            // The shell's connectivity query is narrowed to the XFER- tags by putting a WHERE
            // clause in front of its ORDER BY, which is why exactly two rows are exported.
            string sSQL = TextTableTransfer.SQLConnectivity().Replace(" ORDER BY", " WHERE TagName LIKE 'XFER-%' ORDER BY");
            int nRows;
            Assert.Equal("", TextTableTransfer.ExportToTextFile(W, sSQL, sFile, out nRows));
            Assert.Equal(2, nRows);

            // the project changes after the export: A edited, B deleted
            m_x.Exec("UPDATE Tags SET Description='changed', CIMIOSource='' WHERE TID=" + iA);
            // After the export A has been edited and B deleted. The import must therefore update A
            // back to the file's values and add B again, giving one added row and one updated row.
            bool bDone;
            Assert.Equal("", W.DeleteATagByID(iB, out bDone));

            int nAdded, nUpdated;
            Assert.Equal("", TextTableTransfer.ImportTags(W, sFile, TextTableTransfer.ConnectivityFields, out nAdded, out nUpdated));
            Assert.Equal(1, nAdded);
            Assert.Equal(1, nUpdated);
            // Ordering by TagName puts XFER-A in row 0 and XFER-B in row 1.
            DataTable dt = m_x.Query("SELECT TagName, Description, CIMIODevice, CIMIOSource, UseDSForOnline, DescriptionUserEntered FROM Tags WHERE TagName LIKE 'XFER-%' ORDER BY TagName");
            Assert.Equal(2, dt.Rows.Count);
            Assert.Equal("flow; \"main\" line", dt.Rows[0]["Description"]);
            Assert.Equal("FIC101.PV", dt.Rows[0]["CIMIOSource"]);
            Assert.Equal("level", dt.Rows[1]["Description"]);
            Assert.Equal("IODEV-X", dt.Rows[1]["CIMIODevice"]);
            Assert.True(Convert.ToBoolean(dt.Rows[1]["UseDSForOnline"]));
            // Importing A's description also sets its DescriptionUserEntered flag on the row.
            Assert.True(Convert.ToBoolean(dt.Rows[0]["DescriptionUserEntered"]));
            object xDesc;
            // B came back with a new TID, so it is looked up again by name. The cached tag group
            // is checked as well, which shows the import updates the client's cache and not only
            // the database.
            Assert.Equal("", W.TheProjInfo.theTagGroup.GetProp(TID("XFER-B").ToString(), "Description", out xDesc));
            Assert.Equal("level", xDesc);

            // the Connectivity tab takes no other tag fields
            File.WriteAllText(sFile, "\"TagName\";\"Formula\"\r\n\"XFER-A\";\"1+1\"");
            // A column outside ConnectivityFields makes the whole import fail, with that column's
            // name in the error, and no row is added or updated.
            string sErr = TextTableTransfer.ImportTags(W, sFile, TextTableTransfer.ConnectivityFields, out nAdded, out nUpdated);
            Assert.Contains("Formula", sErr);
            Assert.Equal(0, nAdded + nUpdated);
        }

        [Fact]
        public void ExportVariablesOfAModelAndImportThemIntoAnother()
        {
            // frmExport, tab Variables -> frmImport, tab Variables
            int iFrom = m_x.AddModel("XferFrom.bkp", ""), iTo = m_x.AddModel("XferTo.bkp", "");
            // FEED.P already exists in the target model. Importing the two exported rows must add
            // FEED.T and leave the existing FEED.P with its own description.
            m_x.Exec("INSERT INTO Variables (Name, MID, Description, UnitsInModel) VALUES ('FEED.T', " + iFrom + ", 'feed temperature', 'C')");
            m_x.Exec("INSERT INTO Variables (Name, MID, Description, UnitsInModel) VALUES ('FEED.P', " + iFrom + ", 'feed pressure', 'kPa')");
            m_x.Exec("INSERT INTO Variables (Name, MID, Description) VALUES ('FEED.P', " + iTo + ", 'already there')");
            string sFile = Path.Combine(m_sDir, "variables.txt");
            int nRows;
            // SQLVariables(iFrom) selects only the source model's variables, hence the two rows.
            Assert.Equal("", TextTableTransfer.ExportToTextFile(W, TextTableTransfer.SQLVariables(iFrom), sFile, out nRows));
            Assert.Equal(2, nRows);

            int nAdded, nRedundant;
            Assert.Equal("", TextTableTransfer.ImportVariables(W, iTo, sFile, out nAdded, out nRedundant));
            DataTable dt = m_x.Query("SELECT Name, Description, UnitsInModel FROM Variables WHERE MID=" + iTo + " ORDER BY Name");
            // The target ends with a single FEED.P whose description is "already there", so the
            // FEED.P from the file was neither added twice nor written over the existing row.
            Assert.Equal(new[] { "FEED.P", "FEED.T" }, dt.Rows.Cast<DataRow>().Select(r => (string)r["Name"]).ToArray());
            Assert.Equal("already there", dt.Rows[0]["Description"]);
            Assert.Equal("feed temperature", dt.Rows[1]["Description"]);
            Assert.Equal("C", dt.Rows[1]["UnitsInModel"]);
        }

        /// <summary>AOLGUIUtils.ImportAODFile's import.</summary>
        private string ImportTagTable(string sFile)
        {
            bool bChanged;
            // The separator is a comma and the changed flag is ignored. The returned text is the
            // import's error, empty on success.
            return AOLGUILogic.ImportTagTable(W, sFile, ',', out bChanged);
        }

        [Fact]
        public void ImportAodTagFileAddsAndUpdatesTags()
        {
            // the AOD tag file import (ImportAODFile): a comma-separated table, quoted fields, columns case-blind
            int iOld = m_x.AddTag("AOD-OLD");
            string sFile = Path.Combine(m_sDir, "plant.aodtags.csv");
            // The header is lower case in two columns, one field is quoted because it holds a
            // comma, and one row has no tag name and is skipped. Only AOD-OLD is updated and
            // AOD-NEW added, so two AOD- rows result.
            File.WriteAllText(sFile, "tagname,cimiodevice,Description\r\nAOD-OLD,IODEV-A,\"reactor, top\"\r\n,IODEV-A,skipped\r\nAOD-NEW,IODEV-B,new one\r\n");
            Assert.Equal("", ImportTagTable(sFile));
            DataTable dt = m_x.Query("SELECT TID, TagName, CIMIODevice, Description FROM Tags WHERE TagName LIKE 'AOD-%' ORDER BY TagName");
            Assert.Equal(2, dt.Rows.Count);
            Assert.Equal("AOD-NEW", dt.Rows[0]["TagName"]);
            Assert.Equal("IODEV-B", dt.Rows[0]["CIMIODevice"]);
            // AOD-OLD keeps the TID it had, so the existing tag was updated in place and not
            // replaced.
            Assert.Equal(iOld, Convert.ToInt32(dt.Rows[1]["TID"]));
            Assert.Equal("reactor, top", dt.Rows[1]["Description"]);

            // a file naming a tag twice or a column the import does not take changes nothing
            File.WriteAllText(sFile, "TagName,Description\r\nAOD-X,a\r\naod-x,b\r\n");
            // The second row differs from the first only in case, and it is still reported as a
            // repeat of the same tag.
            Assert.Contains("given more than once", ImportTagTable(sFile));
            File.WriteAllText(sFile, "TagName,Formula\r\nAOD-Y,1\r\n");
            Assert.Contains("Formula", ImportTagTable(sFile));
            // Counting both names at once confirms that neither refused file left a tag behind.
            Assert.Equal("0", m_x.Scalar("SELECT COUNT(*) FROM Tags WHERE TagName IN ('AOD-X','AOD-Y')"));
        }

        [Fact]
        public void CloneAGraphicCopiesItsRowsUnderAFreeName()
        {
            int iFID;
            // AddAForm creates the graphic by name and gives its FID. The form row and its
            // TagDisplay and LabelDisplay rows are then filled in directly, with Left and Top
            // bracketed because they clash with SQL keywords.
            Assert.Equal("", W.AddAForm(W.Pw, "CLONE-SRC", out iFID));
            int iT1 = m_x.AddTag("CLONE-T1"), iT2 = m_x.AddTag("CLONE-T2");
            m_x.Exec("UPDATE Forms SET Description='source graphic', BackColor=255, Width=1000 WHERE FID=" + iFID);
            m_x.Exec("INSERT INTO TagDisplay (TID, FID, [Left], [Top]) VALUES (" + iT1 + ", " + iFID + ", 10, 20)");
            m_x.Exec("INSERT INTO TagDisplay (TID, FID, [Left], [Top]) VALUES (" + iT2 + ", " + iFID + ", 30, 40)");
            m_x.Exec("INSERT INTO LabelDisplay (FID, Caption, [Left]) VALUES (" + iFID + ", 'Reactor', 5)");

            string sClone;
            // The first clone is named "Copy of " followed by the source name and gets a new FID.
            // Its form fields and all of its tag and label rows are copied.
            Assert.Equal("", AOLGUILogic.CloneAForm(W, "CLONE-SRC", out sClone));
            Assert.Equal("Copy of CLONE-SRC", sClone);
            int iNew;
            Assert.Equal("", W.GetFIDByName(sClone, out iNew));
            Assert.NotEqual(iFID, iNew);
            // The || concatenation joins the three copied form fields into one text, so a single
            // scalar compares them all.
            Assert.Equal("source graphic|255|1000", m_x.Scalar("SELECT Description || '|' || BackColor || '|' || Width FROM Forms WHERE FID=" + iNew));
            Assert.Equal(iT1 + ":10:20;" + iT2 + ":30:40", string.Join(";", m_x.Query("SELECT TID, [Left], [Top] FROM TagDisplay WHERE FID=" + iNew + " ORDER BY TID")
                .Rows.Cast<DataRow>().Select(r => r[0] + ":" + r[1] + ":" + r[2])));
            Assert.Equal("Reactor", m_x.Scalar("SELECT Caption FROM LabelDisplay WHERE FID=" + iNew));
            Assert.Equal("2", m_x.Scalar("SELECT COUNT(*) FROM LabelDisplay WHERE Caption='Reactor'")); // a new label row, the source's kept
            // The source keeps both of its tag rows, so the clone copied them and did not move
            // them.
            Assert.Equal("2", m_x.Scalar("SELECT COUNT(*) FROM TagDisplay WHERE FID=" + iFID));

            // The source is found again even though its name is given in other case. Because "Copy
            // of clone-src" counts as taken, the clone is numbered "Copy (2) of" and keeps the
            // case it was given.
            Assert.Equal("", AOLGUILogic.CloneAForm(W, "clone-src", out sClone));
            Assert.Equal("Copy (2) of clone-src", sClone);
            List<string> lstForm;
            Assert.Equal("", W.GetFormList(out lstForm));
            Assert.Contains("Copy (2) of clone-src", lstForm);
            // An unknown graphic gives the localized message for a form ID that cannot be found,
            // checked only by how the text starts.
            Assert.StartsWith(AOLLocalization.Properties.Resources.FailedToRetrieveFormIDForGivenFormName, AOLGUILogic.CloneAForm(W, "NO-SUCH-GRAPHIC", out sClone));
        }

        /// <summary>pagChild's palette writes, call for call: a table's SQL and values run with its time stamp.</summary>
        private void RunDisplaySQL(Tuple<string, string, object[]> xSQL)
        {
            // The tuple is wrapped in a one-element array because ExecuteDisplaySQL runs a batch,
            // which the delete builders below pass directly.
            Assert.Equal("", AOLGUILogic.ExecuteDisplaySQL(W.TheConfigObj, W.Pw, new[] { xSQL }));
        }

        [Fact]
        public void PaletteAddsPastesAndDeletesGraphicItems()
        {
            int iFID, iTID = m_x.AddTag("PALETTE-T");
            Assert.Equal("", W.AddAForm(W.Pw, "PALETTE-G", out iFID));
            // NewDisplayItem builds a row's column values for a palette tool at a click point. The
            // Label tool's caption becomes "Label" at (12, 34), and the Tag tool stores the TID it
            // is given as text.
            Tuple<string, string, object[]> xSQL;
            // Label and Tag tools at the click points
            Assert.Equal("", AOLGUILogic.BuildInsertDisplayItemSQL("LabelDisplay", AOLGUILogic.NewDisplayItem("Label", iFID, 12, 34, ""), out xSQL));
            RunDisplaySQL(xSQL);
            Assert.Equal("", AOLGUILogic.BuildInsertDisplayItemSQL("TagDisplay", AOLGUILogic.NewDisplayItem("Tag", iFID, 5, 6, iTID.ToString()), out xSQL));
            RunDisplaySQL(xSQL);
            Assert.Equal(iTID + ":5:6", m_x.Scalar("SELECT TID || ':' || [Left] || ':' || [Top] FROM TagDisplay WHERE FID=" + iFID));
            DataTable dt = m_x.Query("SELECT * FROM LabelDisplay WHERE FID=" + iFID);
            Assert.Equal("Label|12|34", dt.Rows[0]["Caption"] + "|" + dt.Rows[0]["Left"] + "|" + dt.Rows[0]["Top"]);
            // The label's ID is read back from the database, since the insert path returns none,
            // and it addresses the label for the paste and the delete.
            int iLabel = Convert.ToInt32(dt.Rows[0]["LabelID"]);

            // Paste of the copied label (a quote in its caption) elsewhere, then Delete of the original and its conditional display
            m_x.Exec("UPDATE LabelDisplay SET Caption='Tank ''A''' WHERE LabelID=" + iLabel);
            m_x.Exec("INSERT INTO LabelCondDisp (LabelID, Caption) VALUES (" + iLabel + ", 'hot')");
            // GetRowValues copies the whole row as the clipboard, LabelID included, and only Left
            // is changed. The pasted row still gets a new LabelID, as the NotEqual check below
            // shows.
            Dictionary<string, object> dicClip = AOLGUILogic.GetRowValues(m_x.Query("SELECT * FROM LabelDisplay WHERE LabelID=" + iLabel).Rows[0]);
            dicClip["Left"] = 50;
            Assert.Equal("", AOLGUILogic.BuildInsertDisplayItemSQL("LabelDisplay", dicClip, out xSQL));
            RunDisplaySQL(xSQL);
            // Deleting the original label also removes its LabelCondDisp row, so the built delete
            // covers the conditional display as well.
            Assert.Equal("", AOLGUILogic.ExecuteDisplaySQL(W.TheConfigObj, W.Pw, AOLGUILogic.BuildDeleteDisplayItemSQL("LabelDisplay", iFID, iLabel)));
            dt = m_x.Query("SELECT * FROM LabelDisplay WHERE FID=" + iFID);
            Assert.Single(dt.Rows);
            Assert.NotEqual(iLabel, Convert.ToInt32(dt.Rows[0]["LabelID"]));
            Assert.Equal("Tank 'A'|50|34", dt.Rows[0]["Caption"] + "|" + dt.Rows[0]["Left"] + "|" + dt.Rows[0]["Top"]);
            Assert.Equal("0", m_x.Scalar("SELECT COUNT(*) FROM LabelCondDisp WHERE LabelID=" + iLabel));
            // A TagDisplay item is addressed by its TID within the form, and deleting it leaves
            // the form with no tag rows.
            Assert.Equal("", AOLGUILogic.ExecuteDisplaySQL(W.TheConfigObj, W.Pw, AOLGUILogic.BuildDeleteDisplayItemSQL("TagDisplay", iFID, iTID)));
            Assert.Equal("0", m_x.Scalar("SELECT COUNT(*) FROM TagDisplay WHERE FID=" + iFID));
        }

        [Fact]
        public void ValidateTagsAsNeededThenAll()
        {
            // The option is saved here and restored in finally because the options dictionary
            // lives on the shared WinAppContent.
            object xOption = W.dicClintGUIOption["DISPLAYDCSVALUE"];
            W.dicClintGUIOption["DISPLAYDCSVALUE"] = true; // reading through the devices switched on
            try
            {
                m_x.Exec("UPDATE Tags SET Validated=2 WHERE Validated=3"); // nothing else waiting
                int iWait = m_x.AddTag("VAL-WAIT"), iDone = m_x.AddTag("VAL-DONE"), iNoDev = m_x.AddTag("VAL-NODEV");
                // Only VAL-WAIT has Validated=3, the value the UPDATE above removed from every
                // other row, so the as-needed pass below counts exactly one tag.
                m_x.Exec("UPDATE Tags SET CIMIODevice='IODEV-V', Validated=3, ValidatedUserEntered=1 WHERE TID=" + iWait);
                m_x.Exec("UPDATE Tags SET CIMIODevice='IODEV-V', Validated=0 WHERE TID=" + iDone);
                m_x.Exec("UPDATE Tags SET CIMIODevice='', Validated=2 WHERE TID=" + iNoDev);

                // Validate Tags As Needed: only the waiting tag
                int iCount, nOK;
                // The as-needed pass (false) sets VAL-WAIT to 1, clears its user-entered flag and
                // updates the cached tag too, while VAL-DONE stays at 0.
                Assert.Equal("", AOLGUILogic.ValidateTags(W, false, out iCount, out nOK));
                Assert.Equal(1, iCount);
                Assert.Equal("1|0", m_x.Scalar("SELECT Validated || '|' || ValidatedUserEntered FROM Tags WHERE TID=" + iWait));
                Assert.Equal("0", m_x.Scalar("SELECT Validated FROM Tags WHERE TID=" + iDone));
                object xVal;
                Assert.Equal("", W.TheProjInfo.theTagGroup.GetProp(iWait.ToString(), "Validated", out xVal));
                Assert.Equal(1, Convert.ToInt32(xVal));

                // Validate All Tags: every tag with a device, none without
                Assert.Equal("", AOLGUILogic.ValidateTags(W, true, out iCount, out nOK));
                // The full pass (true) raises VAL-DONE, which has a device, from 0 to 1, while
                // VAL-NODEV, which has none, keeps its 2.
                Assert.Equal("1", m_x.Scalar("SELECT Validated FROM Tags WHERE TID=" + iDone));
                Assert.Equal("2", m_x.Scalar("SELECT Validated FROM Tags WHERE TID=" + iNoDev));
            }
            finally
            {
                W.dicClintGUIOption["DISPLAYDCSVALUE"] = xOption;
            }
        }

        [Fact]
        public void AIModelImportAddsTheBlockVariables()
        {
            // MainWindow's AI model import -> AOLGUIUtils.ProcessPathToAIBlockCfgXML
            int iMID = m_x.AddModel("AIModel.bkp", "");
            // The paths use backslashes, and these are turned into slashes before
            // Path.GetFileNameWithoutExtension. That way the block names Reactor and Column come
            // out the same where '/' is the only path separator.
            var lstPath = new List<string> { @"C:\AI\Reactor.xml", @"C:\AI\Column.xml" };
            var lstXML = new List<string>
            {
                "<Block><Inputs><Var Name=\"Feed\"/><Var Name=\" Temp \"/></Inputs><Outputs><Var Name=\"Yield\"/><Var Name=\"feed\"/><Var Name=\"\"/></Outputs></Block>",
                "<Block><Var Name=\"Reflux\"/></Block>"
            };
            var lstVariable = new List<string>();
            // Both files add to the same list. Each name is trimmed and prefixed with its block's
            // name, and a name that differs from an earlier one only in case is dropped, as is an
            // empty name, so Reactor gives three names and Column one. A Var element counts
            // whether or not it sits under Inputs or Outputs.
            for (int i = 0; i < lstPath.Count; i++)
                Assert.Equal("", AOLGUILogic.GetAIBlockVariables(Path.GetFileNameWithoutExtension(lstPath[i].Replace('\\', '/')), lstXML[i], lstVariable));
            Assert.Equal(new[] { "Reactor.Feed", "Reactor.Temp", "Reactor.Yield", "Column.Reflux" }, lstVariable);

            string sSchemaIni, sContent, sOut;
            int nAdded, nRedundant;
            // BuildVariableListFile produces the schema.ini text and the file content that
            // AddVariables takes, in the same form the report test below writes by hand.
            AOLGUILogic.BuildVariableListFile(lstVariable, "AIBlockVariables.txt", out sSchemaIni, out sContent);
            // All four names are new to the model. CompleteVariableUpdate then ends the update
            // before the rows are read back in name order.
            Assert.Equal("", W.AddVariables(iMID, 0, lstVariable.Count, sSchemaIni, sContent, out nAdded, out nRedundant, out sOut));
            Assert.Equal(4, nAdded);
            Assert.Equal("", W.CompleteVariableUpdate());
            Assert.Equal("Column.Reflux;Reactor.Feed;Reactor.Temp;Reactor.Yield",
                string.Join(";", m_x.Query("SELECT Name FROM Variables WHERE MID=" + iMID + " ORDER BY Name").Rows.Cast<DataRow>().Select(r => r[0])));
        }

        [Fact]
        public void TagsGridViewShowsItsColumnsWithLinkedTagNames()
        {
            // pagConfig_Tags, tab Tags Grid View: the view's columns, TagName first, links shown by name
            int iMain = m_x.AddTag("GRID-MAIN"), iInit = m_x.AddTag("GRID-INIT");
            m_x.Exec("UPDATE Tags SET TagType=1 WHERE TID IN (" + iMain + "," + iInit + ")"); // views list typed tags
            m_x.Exec("UPDATE Tags SET Description='main tag', InitTag=" + iInit + " WHERE TID=" + iMain);
            // The spec separates columns with ';' or ','. TagName is put first and the repeated
            // description, which differs only in case, is dropped, leaving three columns.
            string[] arrColumn = AOLGUILogic.ParseGridViewSpec("Description; InitTag,description");
            Assert.Equal(new[] { "TagName", "Description", "InitTag" }, arrColumn);
            // GetRSForTagFields loads the chosen fields into the cache. GetRSForATagsView then
            // gives the view's TIDs in TagName order as one text, which BuildRecordTable turns
            // into rows.
            Assert.Equal("", W.GetRSForTagFields(arrColumn.ToList()));
            string sTIDs;
            Assert.Equal("", W.GetRSForATagsView(new TagTableView(), AOLSystemHelper.GetOrderIndex("Tags", "TagName"), out sTIDs));
            TagGroup xTags = W.TheProjInfo.theTagGroup;
            // The lookup returns null for a TID missing from the cache. The listed link columns
            // hold TIDs and are shown through GetTagNameFromTID, so GRID-MAIN's InitTag shows
            // GRID-INIT, and unset fields come out as empty text.
            DataTable dt = AOLGUILogic.BuildRecordTable(sTIDs, arrColumn,
                sID => { Tag t; return xTags.dicTag.TryGetValue(sID, out t) ? t : null; },
                new[] { "InitTag", "OverrideTag", "AverageTag", "SSOutputTag" }, xTags.GetTagNameFromTID);
            DataRow[] arrRow = dt.Select("TagName LIKE 'GRID-%'", "TagName");
            Assert.Equal(2, arrRow.Length);
            Assert.Equal(new object[] { "GRID-INIT", "", "" }, arrRow[0].ItemArray);
            Assert.Equal(new object[] { "GRID-MAIN", "main tag", "GRID-INIT" }, arrRow[1].ItemArray);
        }

        [Fact]
        public void ConsistencyCheckRunsEveryCheckAndFixes()
        {
            // frmConsistencyCheck / frmCheck -> ConfigCheckRunner
            int nProblems;
            string sLog;
            Assert.Equal("", ConfigCheckRunner.Run(W, true, out nProblems, out sLog)); // a clean project to start from
            // A run without fixing, right after the fixing run above, must find nothing.
            Assert.Equal("", ConfigCheckRunner.Run(W, false, out nProblems, out sLog));
            Assert.Equal(0, nProblems);

            int iTID = m_x.AddTag("CHK-DANGLING");
            // Section 88888 and SourceTag 777777 are given to no other row in this test, so both
            // references point nowhere.
            m_x.Exec("UPDATE Tags SET Section=88888 WHERE TID=" + iTID);
            int iMID = m_x.AddModel("ChkModel.bkp", "");
            m_x.Exec("INSERT INTO Variables (Name, MID, SourceTag) VALUES ('CHK.V', " + iMID + ", 777777)");
            int[] arrFound;
            // With nothing selected, the first call returns one entry per check. The second call
            // selects them all and returns the number each check found, and their sum is what the
            // runner must report.
            Assert.Equal("", W.ConfigDBConsistencyCheck(null, null, null, false, out arrFound));
            bool[] arrSelected = arrFound.Select(n => true).ToArray();
            Assert.Equal("", W.ConfigDBConsistencyCheck(null, null, arrSelected, false, out arrFound));
            int nExpected = arrFound.Sum();
            Assert.True(nExpected >= 1);

            // Without fixing, the runner reports that same total and writes a log, and the Section
            // stays as it was.
            Assert.Equal("", ConfigCheckRunner.Run(W, false, out nProblems, out sLog));
            Assert.Equal(nExpected, nProblems);
            Assert.NotEqual("", sLog);
            Assert.Equal("88888", m_x.Scalar("SELECT Section FROM Tags WHERE TID=" + iTID));

            // With fixing, the count is the same but the dangling Section is reset to 0, and the
            // run after that finds nothing.
            Assert.Equal("", ConfigCheckRunner.Run(W, true, out nProblems, out sLog));
            Assert.Equal(nExpected, nProblems);
            Assert.Equal("0", m_x.Scalar("SELECT Section FROM Tags WHERE TID=" + iTID));
            Assert.Equal("", ConfigCheckRunner.Run(W, false, out nProblems, out sLog));
            Assert.Equal(0, nProblems);
        }

        [Fact]
        public void RecentProjectsKeepTheNewestFirstAndTheServer()
        {
            // MainWindow's project close -> AOLGUIUtils.UpdateRecentProjects; the recent screen loads the list
            string sSaved = AOLRecentProjects.FilePathName;
            // The file path is static, so it is pointed into a subfolder of the test's folder that
            // does not exist yet, and it is restored afterwards. Load on the missing file gives an
            // empty list.
            AOLRecentProjects.FilePathName = Path.Combine(m_sDir, "sub", "RecentProjects.txt");
            try
            {
                List<AOLRecentProject> lst;
                Assert.Equal("", AOLRecentProjects.Load(out lst));
                Assert.Empty(lst);
                // The ten entries checked below show that MaxCount is 10, so twelve projects are
                // added, alternating between srv1 and srv0, and then the fixture's project. Adding
                // proj11 again in other case moves it to the top with the new casing and the
                // check-out flag.
                for (int i = 1; i <= AOLRecentProjects.MaxCount + 2; i++)
                    Assert.Equal("", AOLRecentProjects.Add("srv" + (i % 2), "Proj" + i, false));
                Assert.Equal("", AOLRecentProjects.Add(ServerFixture.Server, ServerFixture.Project, true));
                Assert.Equal("", AOLRecentProjects.Add("SRV1", "proj11", true)); // the same project, other case: moved up
                Assert.Equal("", AOLRecentProjects.Load(out lst));
                Assert.Equal(AOLRecentProjects.MaxCount, lst.Count);
                // The older Proj11 entry is gone. The fixture's project follows, then Proj12 down
                // to Proj4, while Proj1 to Proj3 fell off the end.
                Assert.Equal("proj11 (SRV1)", lst[0].ToString());
                Assert.True(lst[0].CheckOutForEdit);
                Assert.Equal(ServerFixture.Project, lst[1].ProjectName);
                Assert.Equal(new[] { "Proj12", "Proj10", "Proj9", "Proj8", "Proj7", "Proj6", "Proj5", "Proj4" }, lst.Skip(2).Select(x => x.ProjectName).ToArray());

                // the server's side: the server becomes the latest of the recent servers, once
                foreach (string sServer in new[] { ServerFixture.Server, "OTHER-SRV", ServerFixture.Server })
                    foreach (KeyValuePair<string, object[]> kv in AOLGUILogic.BuildRecentServerSQL(sServer))
                        Assert.Equal("", m_x.DCom.ExecuteNonQueryForAOLSettingsDB(kv.Key, kv.Value));
                // Each server name has gone through the same SQL pairs in order. Adding the
                // fixture's server a second time leaves a single row for it, after OTHER-SRV, as
                // the latest.
                DataTable dt;
                Assert.Equal("", m_x.DCom.GetAOLSettingsRS("SELECT Name FROM RecentComputerNames ORDER BY ID", out dt));
                // Only the two names used here are kept from the table, because other tests add
                // their own rows.
                Assert.Equal(new[] { "OTHER-SRV", ServerFixture.Server }, dt.Rows.Cast<DataRow>().Select(r => (string)r[0]).Where(s => s == "OTHER-SRV" || s == ServerFixture.Server).ToArray());
            }
            finally
            {
                AOLRecentProjects.FilePathName = sSaved;
            }
        }

        [Fact]
        public void RecentServerNameWithAQuoteAndAPercentPassesAsAParameter()
        {
            // AOLGUIUtils.UpdateRecentProjects' server SQL: the name reaches the settings database as @p0, unescaped
            string[] arrName = { "it's 100%", "it's 100 percent", "its 1000" };
            foreach (string sServer in arrName.Concat(new[] { arrName[0] }))
                foreach (KeyValuePair<string, object[]> kv in AOLGUILogic.BuildRecentServerSQL(sServer))
                    Assert.Equal("", m_x.DCom.ExecuteNonQueryForAOLSettingsDB(kv.Key, kv.Value));
            DataTable dt;
            Assert.Equal("", m_x.DCom.GetAOLSettingsRS("SELECT Name FROM RecentComputerNames ORDER BY ID", out dt));
            // read back unchanged, once and as the latest: its DELETE (Name = @p0) took only itself, not the look-alikes
            Assert.Equal(new[] { "it's 100 percent", "its 1000", "it's 100%" }, dt.Rows.Cast<DataRow>().Select(r => (string)r[0]).Where(arrName.Contains).ToArray());
        }

        [Fact]
        public void EveryDatabaseReportOfTheGalleryIsBuilt()
        {
            // MainWindow's report gallery -> AOLGUIUtils.GenDBReport -> AOLGUILogic.BuildDBReport
            File.WriteAllText(Path.Combine(m_sDir, "Rpt.bkp"), "report model");
            // The model's offline folder m_sDir holds a file with the model's name, written just
            // above.
            int iMID = m_x.AddModel("Rpt.bkp", m_sDir);
            int nAdded, nRedundant;
            string sOut;
            // The schema.ini text declares a header row, ';' as the delimiter and a single text
            // column Name. The content lists the two variables under that header.
            Assert.Equal("", W.AddVariables(iMID, 1, 2, "[vars.txt]\r\nColNameHeader=True\r\nFormat=Delimited(;)\r\nCol1=Name Text",
                "Name\r\nRPT-LINKED\r\nRPT-FREE", out nAdded, out nRedundant, out sOut));
            Dictionary<string, Tuple<string, short>> dicType;
            Dictionary<string, List<string>> dicPath, dicXML;
            Assert.Equal("", W.OffToOnForAllModels(true, true, 1, out dicType, out dicPath, out dicXML)); // the model's variables online
            int iLinked = m_x.AddTag("RPT-TAG"), iSet = m_x.AddTag("RPT-SETPOINT");
            m_x.AddTag("RPT-UNUSED");
            m_x.Exec("UPDATE Tags SET Description='rpt description', ParameterName='RPT-PARAM' WHERE TID=" + iLinked);
            // RPT-LINKED gets RPT-TAG as its source and first upper bound tag, RPT-SETPOINT as its
            // set point and VariableType 5. RPT-FREE and RPT-UNUSED are left unlinked for the
            // unlinked reports.
            m_x.Exec("UPDATE Variables SET SourceTag=" + iLinked + ", BoundsUpper1Tag=" + iLinked + ", SetPoint=" + iSet + ", VariableType=5 WHERE Name='RPT-LINKED'");

            Dictionary<DBReportValues, string> dicContent = new Dictionary<DBReportValues, string>();
            // Every value of DBReportValues is built, and each report's content must parse as
            // tab-delimited text, so a report added to the enum is covered here as well.
            foreach (DBReportValues iReport in Enum.GetValues(typeof(DBReportValues)))
            {
                string sCaption, sStatus, sContent;
                Assert.Equal("", AOLGUILogic.BuildDBReport(W, (short)iReport, out sCaption, out sStatus, out sContent));
                DataTable dt;
                Assert.Equal("", AOLGUILogic.ParseDelimitedText(sContent, '\t', out dt));
                dicContent[iReport] = sContent;
            }
            // Row returns the first line of a report that holds the name followed by a tab, or ""
            // when no line does.
            Func<DBReportValues, string, string> Row = (r, sName) => dicContent[r].Split('\n').FirstOrDefault(l => l.Contains(sName + "\t")) ?? "";
            Assert.Contains("RPT-FREE", Row(DBReportValues.AllUnlinkedPlantVariables, "RPT-FREE"));
            Assert.Equal("", Row(DBReportValues.AllUnlinkedPlantVariables, "RPT-LINKED"));
            Assert.Contains("RPT-UNUSED", dicContent[DBReportValues.AllUnlinkedTags]);
            Assert.DoesNotContain("RPT-TAG\t", dicContent[DBReportValues.AllUnlinkedTags]);
            Assert.Contains("\tRPT-TAG", Row(DBReportValues.EOVTLinks, "RPT-LINKED"));
            Assert.Contains("\tRPT-TAG", Row(DBReportValues.VariableIOLinks, "RPT-LINKED"));
            Assert.Contains("RPT-PARAM", Row(DBReportValues.AllTagEOScriptLinks, "RPT-TAG"));
            Assert.Contains("\trpt description\t", Row(DBReportValues.SandStone, "RPT-TAG"));
            // The pairings row holds VariableType 5 followed by the model name.
            Assert.Contains("\t5\tRpt.bkp", Row(DBReportValues.EOVariablesPairings, "RPT-LINKED"));
            Assert.Contains("\tRPT-TAG\t", Row(DBReportValues.EOVariableBounds, "RPT-LINKED"));
            Assert.Contains("\tRPT-SETPOINT\t", Row(DBReportValues.SolutionImplementation, "RPT-LINKED"));
            // TrimEnd removes trailing whitespace, such as a '\r' left by splitting on '\n' alone,
            // so the row ends with the model name.
            Assert.EndsWith("\tRpt.bkp", Row(DBReportValues.SolutionImplementation, "RPT-LINKED").TrimEnd());
        }

        [Fact]
        public void AnEditedCellIsCommittedAtOnceOrBySave()
        {
            // a configuration grid's cell -> AOLGUIUtils.EditThroughCommitChange -> AOLGUILogic.CommitCellEdit
            int iMID = m_x.AddModel("Edit.bkp", "");
            int nAdded, nRedundant, nCount;
            string sOut, sShown;
            Assert.Equal("", W.AddVariables(iMID, 1, 2, "[vars.txt]\r\nColNameHeader=True\r\nFormat=Delimited(;)\r\nCol1=Name Text", "Name\r\nEDIT-VAR\r\nEDIT-VAR2", out nAdded, out nRedundant, out sOut));
            string sVID = W.GetVIDByName("EDIT-VAR", iMID);
            int iTID = m_x.AddTag("EDIT-TAG"), iSource = m_x.AddTag("EDIT-SOURCE");
            // With CFGDBUPDATE true each edit is written to the database at once, and sShown is
            // the text the grid shows afterwards.
            W.dicClintGUIOption["CFGDBUPDATE"] = true;
            Assert.Equal("", AOLGUILogic.CommitCellEdit(W, "Tags", "Description", iTID.ToString(), "at once", out sShown));
            Assert.Equal("at once", sShown);
            Assert.Equal("at once", m_x.Scalar("SELECT Description FROM Tags WHERE TID=" + iTID));
            // A SourceTag cell takes a tag name, stores that tag's TID and shows the name. An
            // unknown name is refused with the name in the error.
            Assert.Equal("", AOLGUILogic.CommitCellEdit(W, "Variables", "SourceTag", sVID, "EDIT-SOURCE", out sShown));
            Assert.Equal("EDIT-SOURCE", sShown);
            Assert.Equal(iSource.ToString(), m_x.Scalar("SELECT SourceTag FROM Variables WHERE VarID=" + sVID));
            Assert.Contains("NO-SUCH-TAG", AOLGUILogic.CommitCellEdit(W, "Variables", "SourceTag", sVID, "NO-SUCH-TAG", out sShown));
            Assert.Contains("format", AOLGUILogic.CommitCellEdit(W, "Tags", "LowLimit", iTID.ToString(), "abc", out sShown)); // not a number: refused
            // The refused edit left LowLimit at 0.
            Assert.Equal("0", m_x.Scalar("SELECT LowLimit FROM Tags WHERE TID=" + iTID));
            Assert.Equal("", AOLGUILogic.CommitCellEdit(W, "Tags", "TagName", iTID.ToString(), "EDIT-RENAMED", out sShown));
            Assert.Equal("EDIT-RENAMED", m_x.Scalar("SELECT TagName FROM Tags WHERE TID=" + iTID));
            // Blank or whitespace-only names are refused for tags and models. A variable name
            // already used in its model is refused regardless of case, while a name containing a
            // slash is accepted and stored as given.
            Assert.StartsWith("A tag name must not be blank.", AOLGUILogic.CommitCellEdit(W, "Tags", "TagName", iTID.ToString(), "  ", out sShown));
            Assert.Contains("already exists", AOLGUILogic.CommitCellEdit(W, "Variables", "Name", sVID, "edit-var2", out sShown)); // taken in its model
            Assert.Equal("", AOLGUILogic.CommitCellEdit(W, "Variables", "Name", sVID, "S/HC", out sShown));
            Assert.Equal("S/HC", sShown);
            Assert.Equal("S/HC", m_x.Scalar("SELECT Name FROM Variables WHERE VarID=" + sVID));
            Assert.StartsWith("A model name must not be blank.", AOLGUILogic.CommitCellEdit(W, "Models", "ModelName", iMID.ToString(), "", out sShown));
            Assert.Equal("Edit.bkp", m_x.Scalar("SELECT ModelName FROM Models WHERE MID=" + iMID));

            // With CFGDBUPDATE false, edits are held as pending changes: the cell shows the new
            // text at once, but the database keeps the old value until CommitChangesToDB. The
            // empty SourceTag is stored as 0 on save.
            W.dicClintGUIOption["CFGDBUPDATE"] = false;
            try
            {
                Assert.Equal("", AOLGUILogic.CommitCellEdit(W, "Tags", "Description", iTID.ToString(), "by save", out sShown));
                Assert.Equal("by save", sShown);
                Assert.Equal("", AOLGUILogic.CommitCellEdit(W, "Variables", "SourceTag", sVID, "", out sShown));
                Assert.Equal("", sShown);
                Assert.Equal("at once", m_x.Scalar("SELECT Description FROM Tags WHERE TID=" + iTID)); // pending
                Assert.Equal("", W.CommitChangesToDB(out nCount)); // Save
                Assert.Equal("by save", m_x.Scalar("SELECT Description FROM Tags WHERE TID=" + iTID));
                Assert.Equal("0", m_x.Scalar("SELECT SourceTag FROM Variables WHERE VarID=" + sVID));
            }
            finally
            {
                // EndPending goes back to committing at once and drops pending changes, so a
                // failed assertion does not leave edits behind for later tests.
                m_x.EndPending();
            }
        }

        [Fact]
        public void ANodeOpensItsScreen()
        {
            // MainWindow's navigation -> AOLGUIUtils.ShowSpecificScreen -> the configuration module's screen header
            ConfigurationScreenSubject x;
            // GetSubject maps a navigation node to a screen subject whose text reads
            // module|key|argument. A model's header is the model name without .bkp followed by the
            // localized word Overview.
            Assert.Equal("", AOLScreenTypes.GetSubject(new AOLShowSpecNode { NodeName = "Models", ModelName = "Reactor.bkp" }, out x));
            Assert.Equal("Models|Models_Overview|Reactor.bkp", x.ToString());
            Assert.Equal("Reactor " + AOLLocalization.Properties.Resources.Overview, AOLScreenTypes.GetHeader(x.ShowFormArgs));
            // A graphic's header is its name followed by [Design], Run_Time opens the Status
            // screen headed Run Time, and Project is headed by the project name.
            Assert.Equal("", AOLScreenTypes.GetSubject(new AOLShowSpecNode { NodeName = "Graphics", ModelName = "Overview1" }, out x));
            Assert.Equal("Overview1 [Design]", AOLScreenTypes.GetHeader(x.ShowFormArgs));
            Assert.Equal("", AOLScreenTypes.GetSubject(new AOLShowSpecNode { NodeName = "Run_Time" }, out x));
            Assert.Equal("Status", x.Key);
            Assert.Equal("Run Time", AOLScreenTypes.GetHeader(x.ShowFormArgs));
            Assert.Equal("", AOLScreenTypes.GetSubject(new AOLShowSpecNode { NodeName = "Project" }, out x));
            Assert.Equal(AppContentBase.ProjectName, AOLScreenTypes.GetHeader(x.ShowFormArgs));
            // An unknown node gives an error and leaves the subject null.
            Assert.Contains("Unknown node", AOLScreenTypes.GetSubject(new AOLShowSpecNode { NodeName = "Nowhere" }, out x));
            Assert.Null(x);
        }
    }
}
