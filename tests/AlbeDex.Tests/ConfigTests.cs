/*
 * Checks configuration calls of the shared WinAppContent against the project that ServerFixture
 * connects. In every test, a WinAppContent call must report success as an empty string. The
 * database is then read back through m_x.Scalar or changed through m_x.Exec to confirm the rows.
 * All classes in the xUnit "Server" collection share one fixture, and rows a test adds stay for
 * later tests, so each test picks names of its own. GUI options are read back by a second
 * WinAppContent to show they reached the settings database and were not just kept in memory.
 */
using System;
using System.Collections.Generic;
using AlbeDex.WindowsClientAppContent;
using AOLUtils;
using Xunit;

namespace AlbeDex.Tests
{
    /// <summary>
    /// Graphics forms, grid views, sections, CIM-IO devices, the consistency check and the database
    /// reports, the client GUI options in the settings database and the FT password.
    /// </summary>
    [Collection("Server")]
    public class ConfigTests
    {
        /// <summary>
        /// The shared fixture. Scalar returns one value as a string, so counts and flags are
        /// compared as text such as "0" or "True".
        /// </summary>
        private readonly ServerFixture m_x;
        /// <summary>
        /// Every call goes through the fixture's single WinAppContent, so state that one test sets,
        /// such as dicClintGUIOption, is seen by the tests after it.
        /// </summary>
        private WinAppContent W { get { return m_x.Content; } }

        /// <summary>
        /// xUnit passes the one ServerFixture of the "Server" collection to each instance of this
        /// class.
        /// </summary>
        public ConfigTests(ServerFixture x)
        {
            m_x = x;
        }

        [Fact]
        public void FormAddRenameDelete()
        {
            int iFID;
            // The new form's ID is kept so the Forms row can still be queried by FID after its
            // name changes.
            Assert.Equal("", W.AddAForm(ServerFixture.Pw, "Overview", out iFID));
            Assert.Equal("Overview", m_x.Scalar("SELECT FormName FROM Forms WHERE FID=" + iFID));
            Assert.Equal("", W.RenameAForm(ServerFixture.Pw, "Overview", "Unit 1"));
            Assert.Equal("Unit 1", m_x.Scalar("SELECT FormName FROM Forms WHERE FID=" + iFID));
            List<string> lstName;
            // The list must hold the new name and lack the old one, so the rename replaced the
            // name rather than adding a second form.
            Assert.Equal("", W.GetFormList(out lstName));
            Assert.Contains("Unit 1", lstName);
            Assert.DoesNotContain("Overview", lstName);

            // Deletion is checked twice: no Forms row may remain for the FID, and the form list
            // must no longer name it.
            Assert.Equal("", W.DeleteAForm(ServerFixture.Pw, "Unit 1"));
            Assert.Equal("0", m_x.Scalar("SELECT COUNT(*) FROM Forms WHERE FID=" + iFID));
            Assert.Equal("", W.GetFormList(out lstName));
            Assert.DoesNotContain("Unit 1", lstName);
        }

        [Fact]
        public void GridViewsAreSavedAndReadBack()
        {
            Assert.Equal("", W.SaveTableViewsToDB(new Dictionary<string, string> { { "TagsView", "cols=TagName;Description" }, { "Empty", "" } }));
            // Saving "TagsView" again must leave one GridViews row with the second value; that
            // value holds an apostrophe, so the save must cope with a quote inside SQL text.
            Assert.Equal("", W.SaveTableViewsToDB(new Dictionary<string, string> { { "TagsView", "cols=TagName's" } }));
            Assert.Equal("1", m_x.Scalar("SELECT COUNT(*) FROM GridViews WHERE Name='TagsView'"));
            Dictionary<string, string> dicView;
            Assert.Equal("", W.GetTableViews(out dicView));
            Assert.Equal("cols=TagName's", dicView["TagsView"]);
            // The view first saved with an empty value must not come back after the later save.
            Assert.False(dicView.ContainsKey("Empty"));
        }

        [Fact]
        public void SectionAddRenameDeleteFreesItsTags()
        {
            int iID;
            Assert.Equal("", W.AddSection("Reactor", out iID));
            int iTID = m_x.AddTag("SECTION-TAG");
            // The tag is tied to the section directly in the database, so the delete below can be
            // checked for what it does to that link.
            m_x.Exec("UPDATE Tags SET Section=" + iID + " WHERE TID=" + iTID);
            Assert.Equal("", W.RenameASection(ServerFixture.Pw, "Reactor", "Reactor 2"));
            Assert.Equal("Reactor 2", m_x.Scalar("SELECT Name FROM Sections WHERE ID=" + iID));
            string[] arrName;
            Assert.Equal("", W.GetSectionNameList(out arrName));
            Assert.Contains("Reactor 2", arrName);

            bool bDone;
            // After the delete the tag's Section column must read "0": deleting a section frees
            // its tags instead of removing them.
            Assert.Equal("", W.DeleteASectionByID(iID, out bDone));
            Assert.True(bDone);
            Assert.Equal("0", m_x.Scalar("SELECT COUNT(*) FROM Sections WHERE ID=" + iID));
            Assert.Equal("0", m_x.Scalar("SELECT Section FROM Tags WHERE TID=" + iTID));
        }

        [Fact]
        public void CIMIODevicesAreSetListedAndRenamed()
        {
            int iA = m_x.AddTag("CIM-A"), iB = m_x.AddTag("CIM-B");
            // The "CIM-*" pattern must select both tags; below, only the device name and the
            // Validated column are checked.
            Assert.Equal("", W.SetCIMIOPropsForTags(ServerFixture.Pw, "CIM-*", -9999, "IODEV1", "SRC", "UNIT", "FMT", false));
            Assert.Equal("IODEV1", m_x.Scalar("SELECT CIMIODevice FROM Tags WHERE TID=" + iB));
            Assert.Equal("3", m_x.Scalar("SELECT Validated FROM Tags WHERE TID=" + iA));

            string[,] arrInfo;
            Assert.Equal("", W.GetAllCIMIODevice(out arrInfo));
            int iCol = -1;
            // arrInfo holds one device per column, with its name in row 0 and its tag count in row
            // 1. The loop finds the IODEV1 column, whose count must be 2, for CIM-A and CIM-B.
            for (int i = 0; i < arrInfo.GetLength(1); i++) if (arrInfo[0, i] == "IODEV1") iCol = i;
            Assert.True(iCol >= 0);
            Assert.Equal("2", arrInfo[1, iCol]); // tags on the device

            // Renaming the device must change it on each tag and in the device name list.
            Assert.Equal("", W.RenameCIMIODevice("IODEV1", "IODEV2"));
            Assert.Equal("IODEV2", m_x.Scalar("SELECT CIMIODevice FROM Tags WHERE TID=" + iA));
            string[] arrName;
            Assert.Equal("", W.GetCIMIODeviceNameList(out arrName));
            Assert.Contains("IODEV2", arrName);
            Assert.DoesNotContain("IODEV1", arrName);
        }

        [Fact]
        public void AverageAndSteadyStateReportListsTheOutputTags()
        {
            int iSrc = m_x.AddTag("RPT-SRC"), iAvg = m_x.AddTag("RPT-AVG"), iSS = m_x.AddTag("RPT-SS");
            m_x.Exec("UPDATE Tags SET TagType=1 WHERE TID IN (" + iSrc + "," + iAvg + "," + iSS + ")"); // reports list typed tags
            // RPT-SRC points by TID at RPT-AVG as its average tag and at RPT-SS as its
            // steady-state output tag.
            m_x.Exec("UPDATE Tags SET AverageTag=" + iAvg + ", SSOutputTag=" + iSS + " WHERE TID=" + iSrc);
            string sTIDs, sVIDs;
            // The semicolon-separated IDs returned here are passed straight into ReportAvgSSDTags,
            // and the source tag must be among them.
            Assert.Equal("", W.UpdateCacheForDBReport(0, out sTIDs, out sVIDs));
            Assert.Contains(iSrc.ToString(), sTIDs.Split(';'));
            string sFormCaption, sFrameCaption, sContent, sStatus, sColWidth;
            short nFixed;
            Assert.Equal("", W.ReportAvgSSDTags(sTIDs, sVIDs, out sFormCaption, out sFrameCaption, out sContent, out sStatus, out sColWidth, out nFixed));
            // sContent is tab-separated, so the source row must show its own name followed by both
            // output names in adjacent cells.
            Assert.Contains("\tRPT-SRC\tRPT-AVG\tRPT-SS\t", sContent);
            Assert.DoesNotContain("\tRPT-AVG\t\t", sContent); // output tags themselves have no outputs
        }

        [Fact]
        public void GUIOptionsAreSavedInTheSettingsDatabase()
        {
            Assert.Equal("", W.SetNameFilters("Tag", new[] { "FIC*", "TIC*" }));
            Assert.Equal("", W.SaveFilters());
            AOLSystemHelper.SetColumnWidthByKey("Tags_TagName", 120);
            Assert.Equal("", W.SaveColumnWidth());

            WinAppContent xOther = new WinAppContent(AOLAppTypeEnum.AlbeDex); // as a second client on this PC
            // GetGUIOptions on a fresh client loads the options from storage, so matching filters
            // show SaveFilters wrote them.
            Assert.Equal("", xOther.GetGUIOptions());
            Assert.Equal(new List<string> { "FIC*", "TIC*" }, xOther.GetNameFilters("Tag"));
            // The static width table is reset first, so the "Tags_TagName:120" read-back can only
            // come from what SetupColumnWidth loaded.
            AOLSystemHelper.InitializeColumnWidth();
            Assert.Equal("", xOther.SetupColumnWidth());
            string sWidths;
            Assert.Equal("", AOLSystemHelper.ColumnWidthToLongString(out sWidths));
            Assert.Equal("Tags_TagName:120", sWidths);
        }

        [Fact]
        public void FTPasswordDefaultsThenVerifiesTheStoredOne()
        {
            string sPw;
            // Before any password is stored, GetFTPassword must give the default the test expects.
            Assert.Equal("", W.GetFTPassword(out sPw));
            Assert.Equal("1234", sPw);
            // SetFTPassword takes already-encrypted text, and the Setup column must decrypt back
            // to the plain password.
            Assert.True(W.SetFTPassword(EncryptUtils.Encryption("ft-secret")));
            Assert.Equal("ft-secret", EncryptUtils.Decryption(m_x.Scalar("SELECT FTPassword FROM Setup")));
            bool bOK;
            Assert.Equal("", W.VerifyFTPassword("ft-secret", out bOK));
            Assert.True(bOK);
            // Once a password is stored, the default no longer verifies.
            Assert.Equal("", W.VerifyFTPassword("1234", out bOK));
            Assert.False(bOK);
        }
    }
}
