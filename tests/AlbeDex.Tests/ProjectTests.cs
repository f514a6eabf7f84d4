/*
 * Checks project-level operations through the shared fixture. These cover the connect state held
 * statically on AppContentBase, and the check-out that EndConfig gives back. They also cover the
 * two ways CommitChange applies an edit, chosen by the CFGDBUPDATE GUI option: straight to the
 * database and cache, or held in thePChangeGroup until CommitChangesToDB. Tests that switch the
 * connection, the application type or the commit mode put them back in finally blocks, because
 * later tests use the same static state and the same WinAppContent.
 */
using System;
using System.IO;
using System.Linq;
using AlbeDex.WindowsClientAppContent;
using AOLUtils;
using BelneLia.AlbeDex.AOLControls.Helpers;
using Xunit;

namespace AlbeDex.Tests
{
    /// <summary>Connecting to a project, its setup, and committing changes (at once, pending, logged).</summary>
    [Collection("Server")]
    public class ProjectTests
    {
        private readonly ServerFixture m_x;
        private WinAppContent W { get { return m_x.Content; } }

        public ProjectTests(ServerFixture x)
        {
            m_x = x;
        }

        [Fact]
        public void ConnectReadsTheProjectSetup()
        {
            // ProjectName and ProjectTopDir are static on AppContentBase, set when the fixture
            // connected; the top directory lies under the fixture's data directory.
            Assert.Equal(ServerFixture.Project, AppContentBase.ProjectName);
            Assert.StartsWith(m_x.DataDir, AppContentBase.ProjectTopDir);
            // The value is written straight to the database, and GetSetupProp must then return it.
            m_x.Exec("UPDATE Setup SET StartCycDataSource=3");
            Assert.Equal(3, Convert.ToInt32(W.GetSetupProp("StartCycDataSource")));
            Assert.Equal(m_x.Scalar("SELECT ID FROM Setup"), Convert.ToString(W.GetSetupProp("ID")));
        }

        [Fact]
        public void EndConfigGivesBackTheCheckOutOfThisMachineOnly()
        {
            // the shell's close (DisconnectFromProject -> AOLGUIUtils.EndConfig), then open for edit again
            string sOwner;
            IAOLConfig xConfig;
            // EndConfig must clear TheConfigObj and give back this machine's check-out, leaving
            // the project with no owner.
            Assert.Equal("", AOLGUILogic.EndConfig(W));
            Assert.Null(W.TheConfigObj);
            Assert.Equal("", m_x.DCom.GetProjectOwner(ServerFixture.Project, out sOwner));
            Assert.Equal("", sOwner); // what the shell checks before it opens a project for edit
            try
            {
                IAOLProject xProject;
                string sDir;
                // Opening for edit as OTHER-PC checks the project out to that machine, so a
                // connect for edit from here must fail with a message naming it.
                Assert.Equal("", m_x.DCom.OpenProject(ServerFixture.Project, ServerFixture.Pw, true, "OTHER-PC", out xProject, out xConfig, out sDir));
                Assert.Contains("OTHER-PC", AppContentBase.ConnectToProject(ServerFixture.Server, ServerFixture.Project, ServerFixture.Pw, true, out xConfig));
                // TheConfigObj is restored by hand so EndConfig has a config to end; afterwards
                // the owner must still be OTHER-PC.
                W.TheConfigObj = m_x.Config;
                Assert.Equal("", AOLGUILogic.EndConfig(W));
                Assert.Equal("", m_x.DCom.GetProjectOwner(ServerFixture.Project, out sOwner));
                Assert.Equal("OTHER-PC", sOwner); // another machine's check-out stays
            }
            finally
            {
                // Checking the project back in for OTHER-PC and reconnecting for edit gives later
                // tests a checked-out project and a live config again.
                m_x.DCom.CheckInProject(ServerFixture.Project, "OTHER-PC");
                Assert.Equal("", AppContentBase.ConnectToProject(ServerFixture.Server, ServerFixture.Project, ServerFixture.Pw, true, out xConfig));
                W.TheConfigObj = xConfig;
            }
            Assert.Equal("", m_x.DCom.GetProjectOwner(ServerFixture.Project, out sOwner));
            Assert.Equal(AppContentBase.CurrentMachineName, sOwner);
        }

        [Fact]
        public void CommitChangeAtOnceWritesTheDatabaseAndTheCache()
        {
            int iTID = m_x.AddTag("COMMIT-NOW");
            // True selects the path where CommitChange writes at once.
            W.dicClintGUIOption["CFGDBUPDATE"] = true;
            // The row, its DescriptionUserEntered flag and the cached tag group must all hold the
            // new value, and no pending change may be left.
            Assert.Equal("", W.CommitChange("Tags", "Description", iTID.ToString(), "", "at once"));
            Assert.Equal("at once", m_x.Scalar("SELECT Description FROM Tags WHERE TID=" + iTID));
            Assert.Equal("True", m_x.Scalar("SELECT DescriptionUserEntered FROM Tags WHERE TID=" + iTID));
            object xVal;
            Assert.Equal("", W.TheProjInfo.theTagGroup.GetProp(iTID.ToString(), "Description", out xVal));
            Assert.Equal("at once", Convert.ToString(xVal));
            Assert.Empty(W.TheProjInfo.thePChangeGroup.dicPChange);
        }

        [Fact]
        public void PendingChangeIsCommittedByCommitChangesToDB()
        {
            int iTID = m_x.AddTag("COMMIT-LATER");
            // With the option false, the change is held as pending: the row stays empty and one
            // entry appears in dicPChange.
            W.dicClintGUIOption["CFGDBUPDATE"] = false;
            try
            {
                Assert.Equal("", W.CommitChange("Tags", "Description", iTID.ToString(), "", "later"));
                Assert.Equal("", m_x.Scalar("SELECT Description FROM Tags WHERE TID=" + iTID));
                Assert.Single(W.TheProjInfo.thePChangeGroup.dicPChange);
                object xVal;
                // The pending value must already come back here, before anything is written to the
                // database.
                Assert.Equal("", W.GetValFromPendingAndCache("Tags", "Description", iTID.ToString(), "", out xVal));
                Assert.Equal("later", Convert.ToString(xVal));

                int nCount;
                // CommitChangesToDB writes the held change, reports the count (1 here) and empties
                // dicPChange.
                Assert.Equal("", W.CommitChangesToDB(out nCount));
                Assert.Equal(1, nCount);
                Assert.Empty(W.TheProjInfo.thePChangeGroup.dicPChange);
                Assert.Equal("later", m_x.Scalar("SELECT Description FROM Tags WHERE TID=" + iTID));
            }
            finally
            {
                // EndPending is called in finally, so it runs even when an assertion above fails.
                m_x.EndPending();
            }
        }

        [Fact]
        public void ChangeLogListsTheChangesOfAPMClientUntilCleared()
        {
            int iTID = m_x.AddTag("LOGGED");
            AOLAppTypeEnum iAppType = AppContentBase.AOLApplicationType;
            AppContentBase.AOLApplicationType = AOLAppTypeEnum.PM; // only the PM client logs its changes
            try
            {
                // The log is cleared first, so the read-back holds only a header line and this one
                // change.
                Assert.Equal("", W.ClearChangeLog());
                W.dicClintGUIOption["CFGDBUPDATE"] = true;
                Assert.Equal("", W.CommitChange("Tags", "Description", iTID.ToString(), "", "logged text"));
                string sLog;
                Assert.Equal("", W.GetChangeLog(out sLog));
                string[] arrLine = sLog.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                Assert.Equal(2, arrLine.Length); // header and the one change
                Assert.Contains("logged text", arrLine[1]);
                // The change line must record the machine that made the change.
                Assert.Contains(AppContentBase.CurrentMachineName, arrLine[1]);

                // After clearing, the earlier change must no longer appear in the log.
                Assert.Equal("", W.ClearChangeLog());
                Assert.Equal("", W.GetChangeLog(out sLog));
                Assert.DoesNotContain("logged text", sLog);
            }
            finally
            {
                AppContentBase.AOLApplicationType = iAppType;
            }
        }

        [Fact]
        public void ShippedExampleIsCopiedRegisteredAndOpened()
        {
            // the server calls of the shell's Examples command (MainWindow ExecuteShowExamples) on the example built beside the tests
            string sSource = Path.Combine(Path.GetDirectoryName(new Uri(typeof(ProjectTests).Assembly.CodeBase).LocalPath), "Examples", "DemoPlant");
            string sName, sDir = "";
            IAOLConfig xConfig;
            try
            {
                // sDir stays empty until a name is known, so finally deletes a folder only if one
                // was set.
                Assert.Equal("", m_x.DCom.GetDefaultProjectName("DemoPlant", out sName));
                sDir = Path.Combine(AppContentBase.AOLProjWorkDir, sName);
                Assert.Equal("", FileFolderUtils.CopyFolder(sSource, sDir));
                Assert.Equal("", m_x.DCom.CleanSettingFiles(sDir, sName, AppContentBase.CurrentMachineName));
                // The copied folder is prepared in order. Its settings files are cleaned for this
                // machine, the project is registered, the config file takes the new name, and the
                // model folders are pointed inside the copy.
                Assert.Equal("", m_x.DCom.RegProject(AOLAppTypeEnum.UseAsStarterForNew, sDir, sName, "1234"));
                string sCfg = Path.Combine(sDir, FileNames.ConfigDataFileName), sProjDir = sDir + Path.DirectorySeparatorChar;
                Assert.Equal("", m_x.DCom.UpdateProjectName(sCfg, sName, "1234"));
                Assert.Equal("", m_x.DCom.SetModelPathes(sName, sCfg, sProjDir + "OffLine", sProjDir + "OnLine", sProjDir + "Hist", "1234"));

                // A separate WinAppContent serves the example, so W keeps the fixture project's
                // state. The new client needs its config, password and GUI options before
                // InitCache fills its cache.
                Assert.Equal("", AppContentBase.ConnectToProject(ServerFixture.Server, sName, "1234", true, out xConfig));
                WinAppContent xW = new WinAppContent(AOLAppTypeEnum.AlbeDex);
                xW.TheConfigObj = xConfig;
                xW.Pw = "1234";
                Assert.Equal("", xW.GetGUIOptions());
                Assert.Equal("", xW.InitCache(true, false));
                // The example's four tags must load into the cache; the names are sorted because
                // dictionary order is not fixed.
                Assert.Equal(new[] { "AI-104", "FI-101", "PI-103", "TI-102" }, xW.TheProjInfo.theTagGroup.dicTag.Values.Select(t => t.TagName.GetStringValue()).OrderBy(s => s));
                string sPath;
                short iRunType;
                int iMID;
                // The model path must be the OffLine folder set above, and the model file must
                // exist there.
                Assert.Equal("", xW.GetModelPath("Reactor.bkp", out sPath, out iRunType, out iMID));
                Assert.Equal(sProjDir + "OffLine", sPath);
                Assert.True(File.Exists(Path.Combine(sPath, "Reactor.bkp")));
            }
            finally
            {
                // The fixture project is reconnected for edit and W gets the new config before the
                // copy is deleted, so the other tests keep working.
                Assert.Equal("", AppContentBase.ConnectToProject(ServerFixture.Server, ServerFixture.Project, ServerFixture.Pw, true, out xConfig));
                W.TheConfigObj = xConfig;
                if (sDir.Length > 0) Directory.Delete(sDir, true);
            }
        }
    }
}
