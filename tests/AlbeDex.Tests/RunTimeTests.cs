/*
 * Exercises WinAppContent's run-time calls against the project on the shared server fixture:
 * loading, starting and stopping the data server and the engine, following the project status, and
 * writing and reading tag values, run-time info, last-run info and local values. Tests that need a
 * working run time call Attach first. Attach loads both servers, connects to the data server and
 * registers one EngineClient with the engine. All tests in the "Server" collection share the same
 * WinAppContent and its static flags, so a running server, a registered client or an added tag is
 * still there for the next test. For this reason ProjectStatusFollowsTheServer clears
 * ClientObjForEngine itself after it unloads the engine.
 */
using System;
using System.Globalization;
using System.IO;
using AlbeDex.WindowsClientAppContent;
using AOLUtils;
using Xunit;

namespace AlbeDex.Tests
{
    /// <summary>Run time: data server and engine life cycle, project status, tag values, run-time info, last-run info, local values.</summary>
    [Collection("Server")]
    public class RunTimeTests
    {
        /// <summary>The client object the program hands the engine (the shell's AOLClientForEngine).</summary>
        private class EngineClient : MarshalByRefObject, IAOLClientForEngine
        {
            public string ClientID { get; set; }
            public string ClientName { get; set; }
            public bool Interactive { get; set; }
            public short SaveAfterRun { get; set; }
            /// <summary>
            /// The callbacks do no work and return empty strings, which these tests treat as
            /// success, and DataReady always reports itself confirmed.
            /// </summary>
            public int PID { get { return 0; } }
            public string MessageToConsole(string sMessage) { return ""; }
            public string UnloadRTGUI() { return ""; }
            public string LoadRTGUI() { return ""; }
            public string DataReady(out bool bConfirmed) { bConfirmed = true; return ""; }
            public string EngineError(string sErrorMessage, short iAction) { return ""; }
            public void StillAlife() { }
            /// <summary>
            /// A null lifetime service gives this remoted object an unlimited lease, so the
            /// engine's reference to it does not expire part way through the test run.
            /// </summary>
            public override object InitializeLifetimeService() { return null; }
        }

        /// <summary>
        /// This is the one fixture xUnit creates for the whole collection, and W reads its single
        /// WinAppContent on each use.
        /// </summary>
        private readonly ServerFixture m_x;
        private WinAppContent W { get { return m_x.Content; } }

        public RunTimeTests(ServerFixture x)
        {
            m_x = x;
        }

        /// <summary>Loads the data server and the engine and attaches the client to both, as the shell does.</summary>
        private void Attach()
        {
            // Each call returns an error text that is empty on success, so Assert.Equal("", ...)
            // fails with that text in its message.
            Assert.Equal("", W.LoadDataServer());
            Assert.Equal("", W.LoadEngine());
            // The flag is static and shared by every WinAppContent user, so it is reset here
            // before ConnectToSSD instead of keeping whatever earlier code left in it.
            WinAppContent.m_IsDisconnectingFromProject = false;
            Assert.Equal("", W.ConnectToSSD());
            W.AuthorizedToEditProject = true;
            // The engine reference and the client are filled in only when missing, so repeated
            // Attach calls across tests keep the first registered client instead of adding one per
            // test.
            if (W.m_TheEngine == null) W.m_TheEngine = AppContentBase.theAOLProject.Engine;
            if (W.ClientObjForEngine == null)
            {
                IAOLClientForEngine xClient = new EngineClient { ClientName = AppContentBase.CurrentMachineName };
                // AddClient takes the client by ref, and ClientObjForEngine stores whatever
                // reference comes back from that call.
                Assert.Equal("", W.m_TheEngine.AddClient(ref xClient));
                W.ClientObjForEngine = xClient;
            }
        }

        [Fact]
        public void DataServerLoadStartStop()
        {
            Assert.Equal("", W.LoadDataServer());
            Assert.True(WinAppContent.m_SSDLoaded);
            Assert.Equal("", W.StartDataServer());
            Assert.True(WinAppContent.m_SSDRunning);
            Assert.Equal("", W.StopDataServer());
            Assert.False(WinAppContent.m_SSDRunning);
            // Stopping clears only the running flag; the project object still reports the data
            // server as loaded.
            Assert.True(AppContentBase.theAOLProject.SSDLoaded);
        }

        [Fact]
        public void EngineLoadStartStop()
        {
            Assert.Equal("", W.LoadEngine());
            Assert.True(WinAppContent.m_EngLoaded);
            Assert.Equal("", W.StartEngine());
            Assert.True(WinAppContent.m_EngRunning);
            Assert.True(AppContentBase.theAOLProject.Started);
            Assert.Equal("", W.StopEngine());
            Assert.False(WinAppContent.m_EngRunning);
            Assert.False(AppContentBase.theAOLProject.Started);
        }

        [Fact]
        public void ProjectStatusFollowsTheServer()
        {
            Attach();
            Assert.Equal("", AppContentBase.theAOLProject.StartSSD()); // started by another client
            Assert.Equal("", W.GetProjectStatus(true));
            Assert.True(WinAppContent.m_SSDRunning);
            // The engine is unloaded through the project object, not through W. W's own flags only
            // catch up when GetProjectStatus(true) reads the status again.
            Assert.Equal("", AppContentBase.theAOLProject.UnloadEngEx("test"));
            Assert.Equal("", W.GetProjectStatus(true));
            Assert.False(WinAppContent.m_EngLoaded);
            Assert.Null(W.m_TheEngine); // the client lets go of an engine that is gone
            // The client is cleared so that the next Attach registers a new EngineClient with a
            // newly loaded engine, instead of keeping the one tied to the unloaded engine.
            W.ClientObjForEngine = null;
        }

        [Fact]
        public void TagValueIsSetAndReadThroughTheDataServer()
        {
            Attach();
            int iTID = m_x.AddTag("RT-VALUE");
            // ValueDataType is written straight to the row before any value is set. GetTagInfo
            // later reports that same 2, and the refusal of text at the end relies on this type.
            m_x.Exec("UPDATE Tags SET ValueDataType=2 WHERE TID=" + iTID);
            Assert.Equal("", W.SetTagInfo(iTID, "RT-VALUE", "42.5", 1));
            TagInfo xInfo;
            bool bDown;
            Assert.Equal("", W.GetTagInfo(iTID, true, out xInfo, out bDown));
            Assert.False(bDown);
            // The value comes back as the text that was written, in CharVal, and the quality 1
            // passes through unchanged.
            Assert.Equal("42.5", xInfo.CharVal);
            Assert.Equal(1, xInfo.Qual);
            Assert.Equal(2, xInfo.ValueDataType);
            Assert.Contains("RT-VALUE", W.SetTagInfo(iTID, "RT-VALUE", "not a number", 1)); // a float tag refuses text
        }

        [Fact]
        public void RunTimeInfoComesFromDataServerAndEngine()
        {
            Attach();
            int iTID = m_x.AddTag("RT-INFO");
            // The value is written with quality 0 this time. GetAllRTInfo must still turn the text
            // "7.25" into the numeric Value 7.25 on the cached tag.
            Assert.Equal("", W.SetTagInfo(iTID, "RT-INFO", "7.25", 0));
            bool bLocked, bOff;
            int iFlag;
            // GetAllRTInfo refreshes the tags cached in TheProjInfo, which are keyed by the TID as
            // a string, so the tag is looked up that way only after the call.
            Assert.Equal("", W.GetAllRTInfo(out bLocked, out bOff, out iFlag));
            Assert.False(bOff);
            Tag xTag = W.TheProjInfo.theTagGroup.dicTag[iTID.ToString()];
            Assert.True(xTag.HasRTInfoForDBrowser);
            Assert.Equal(7.25, xTag.Value);

            // RTProjInfo is a tag group separate from TheProjInfo. It is initialised, given its
            // GUI configuration, filled with one tag by TID and then terminated, in that order.
            Assert.Equal("", W.InitializeRTProjInfo());
            Assert.Equal("", W.GetRTGuiConfigInfo());
            Assert.Equal("", W.GetRunTimeTagInfo(iTID.ToString()));
            Tag xRTTag = W.RTProjInfo.theTagGroup.dicTag[iTID.ToString()];
            Assert.Equal("7.25", xRTTag.CharVal);
            Assert.True(xRTTag.IsSet);
            // A ServerTime above zero shows that the run-time info read a time from the server.
            Assert.True(W.RTProjInfo.ServerTime > 0);
            Assert.Equal("", W.TerminateRTProjInfo());
        }

        [Fact]
        public void LastRunInfoIsSavedAndLoadedBack()
        {
            Attach();
            DateTime dtRun = new DateTime(2024, 5, 6, 7, 8, 9);
            // The dictionary key is the model name in upper case, while ModelName keeps its own
            // case, and ModelName is the text that goes into the file.
            WinAppContent.m_dicLastRunInfo["LASTRUN.BKP"] = new LastRunInfo { ModelName = "LastRun.bkp", TimeStamp = dtRun, LengthOfRun = 12 };
            CultureInfo xCulture = CultureInfo.CurrentCulture;
            try
            {
                CultureInfo.CurrentCulture = new CultureInfo("en-GB"); // a machine that writes dates day first
                Assert.Equal("", W.SaveLastRunInfo(false));
                string sFile = Path.Combine(AppContentBase.ProjectTopDir, AppContentBase.CurrentMachineName + "_Runinfo.txt");
                // The file is named after the current machine and lies in the project's top
                // folder. The expected line puts the month before the day even though the culture
                // writes the day first, so a culture-dependent date format would fail this check.
                Assert.Contains("LastRun.bkp\t05/06/2024 07:08:09\t12", File.ReadAllText(sFile));

                // The entry is wiped before loading, so any matching values after LoadLastRunInfo
                // can only have come from the file.
                WinAppContent.m_dicLastRunInfo["LASTRUN.BKP"].LengthOfRun = 0;
                WinAppContent.m_dicLastRunInfo["LASTRUN.BKP"].TimeStamp = DateTime.MinValue;
                Assert.Equal("", W.LoadLastRunInfo(false));
                Assert.Equal(12, WinAppContent.m_dicLastRunInfo["LASTRUN.BKP"].LengthOfRun);
                Assert.Equal(dtRun, WinAppContent.m_dicLastRunInfo["LASTRUN.BKP"].TimeStamp);
            }
            finally
            {
                // The culture and the static dictionary are restored even when an assertion fails,
                // because both are shared with every later test.
                CultureInfo.CurrentCulture = xCulture;
                WinAppContent.m_dicLastRunInfo.Clear();
            }
        }

        [Fact]
        public void LocalValuesAreSavedAndLoadedBack()
        {
            Attach();
            int iTID = m_x.AddTag("RT-LOCAL");
            // TagType is set directly on the row. The test then shows that a tag with this type
            // has its text saved by SaveLocalValue and put back by LoadLocalValue, replacing the
            // value "changed".
            m_x.Exec("UPDATE Tags SET TagType=2 WHERE TID=" + iTID);
            Assert.Equal("", W.SetTagInfo(iTID, "RT-LOCAL", "saved", 0));
            Assert.Equal("", W.SaveLocalValue());
            Assert.Equal("", W.SetTagInfo(iTID, "RT-LOCAL", "changed", 0));
            Assert.Equal("", W.LoadLocalValue());
            TagInfo xInfo;
            bool bDown;
            // GetTagInfo is called with false here, unlike in the tag value test, and it still
            // returns the restored text.
            Assert.Equal("", W.GetTagInfo(iTID, false, out xInfo, out bDown));
            Assert.Equal("saved", xInfo.CharVal);
        }
    }
}
