/*
 * Checks that validators, add, rename and connect calls refuse bad input by returning a non-empty
 * message. A refused call must leave the database rows and the current connection as they were.
 * Like the other server tests, it drives the fixture's shared WinAppContent and reads rows back
 * with Scalar.
 */
using System;
using AlbeDex.WindowsClientAppContent;
using AOLUtils;
using BelneLia.AlbeDex.RemotingHelper;
using Xunit;

namespace AlbeDex.Tests
{
    /// <summary>The error paths the jobs rest on: empty and duplicate names, an unknown project or server.</summary>
    [Collection("Server")]
    public class ErrorTests
    {
        private readonly ServerFixture m_x;
        private WinAppContent W { get { return m_x.Content; } }

        public ErrorTests(ServerFixture x)
        {
            m_x = x;
        }

        [Fact]
        public void EmptyNamesAreRefused()
        {
            string sOut;
            // A name of only spaces counts as blank; the message is matched by its start, so any
            // text after it does not matter.
            Assert.StartsWith("A tag name must not be blank.", W.ValidateTagName("  ", out sOut));
            // ValidateVarName checks against an existing model, so one is added first.
            m_x.AddModel("Empty.bkp", "");
            Assert.StartsWith("A variable name must not be blank.", W.ValidateVarName("Empty.bkp", "", out sOut));
            Assert.StartsWith("Blank units name is not allowed.", W.CheckUnitName("Name", 1, ""));
        }

        [Fact]
        public void DuplicateNamesAreRefused()
        {
            m_x.AddTag("DUP-A");
            int iB = m_x.AddTag("DUP-B");
            string sOut;
            // Lower-case "dup-a" still clashes with DUP-A, so tag names are compared without
            // regard to case.
            Assert.Contains("already exists", W.ValidateTagName("dup-a", out sOut));
            // A rename onto an existing name must fail with a message naming the clash and leave
            // the row unchanged.
            Assert.Contains("DUP-A", W.RenameATag(ServerFixture.Pw, iB, "DUP-B", "DUP-A"));
            Assert.Equal("DUP-B", m_x.Scalar("SELECT TagName FROM Tags WHERE TID=" + iB));

            int iMID = m_x.AddModel("Dup.bkp", "");
            bool bOK;
            // Adding a model whose name exists must fail and leave exactly one row with that name.
            Assert.NotEqual("", W.AddModel("Dup.bkp", "", "", "", out bOK));
            Assert.Equal("1", m_x.Scalar("SELECT COUNT(*) FROM Models WHERE ModelName='Dup.bkp'"));
            int nAdded, nRedundant;
            string sFile;
            // AddVariables reads the variable list through the given schema text; adding DV1 makes
            // the later ValidateVarName see a duplicate.
            Assert.Equal("", W.AddVariables(iMID, 1, 1, "ColNameHeader=False\r\nFormat=Delimited(;)\r\nCol1=Name Text", "DV1", out nAdded, out nRedundant, out sFile));
            Assert.NotEqual("", W.ValidateVarName("Dup.bkp", "DV1", out sOut));

            int iFID;
            Assert.Equal("", W.AddAForm(ServerFixture.Pw, "DupForm", out iFID));
            Assert.NotEqual("", W.AddAForm(ServerFixture.Pw, "DupForm", out iFID));
            int iID;
            Assert.Equal("", W.AddSection("DupSection1", out iID));
            Assert.Equal("", W.AddSection("DupSection2", out iID));
            // Renaming one section onto the other's name must fail.
            Assert.NotEqual("", W.RenameASection(ServerFixture.Pw, "DupSection2", "DupSection1"));
            int iType;
            string sBase = "u1";
            // AddUnitType takes the base unit by ref; CheckUnitName then refuses "u1" for that
            // type because it already exists there.
            Assert.Equal("", W.AddUnitType("DupType", out iType, ref sBase));
            Assert.NotEqual("", W.CheckUnitName("Name", (short)iType, "u1"));
            Assert.Equal("", W.AddResultsPlot("DupPlot", "", out iID));
            // A second plot with the same name must fail with a message that names it.
            Assert.Contains("DupPlot", W.AddResultsPlot("DupPlot", "", out iID));
        }

        [Fact]
        public void UnknownProjectIsRefused()
        {
            IAOLConfig xConfig;
            // An unknown project must give an error naming it and no config object, and
            // ProjectName must stay on the fixture's project.
            string sErr = AppContentBase.ConnectToProject(ServerFixture.Server, "NoSuchProject", ServerFixture.Pw, false, out xConfig);
            Assert.Contains("NoSuchProject", sErr);
            Assert.Null(xConfig);
            Assert.Equal(ServerFixture.Project, AppContentBase.ProjectName); // the connection stays
            // A wrong password for the real project must be refused with a message mentioning the
            // password.
            Assert.Contains("password", AppContentBase.ConnectToProject(ServerFixture.Server, ServerFixture.Project, "wrong", false, out xConfig));
            Assert.Null(xConfig);
        }

        [Fact]
        public void UnknownServerIsRefused()
        {
            IAOLDCom xDCom;
            // An unreachable host must give an error naming it and no object; an empty server name
            // gets its own message.
            Assert.Contains("no-such-host.invalid", RemotingUtils.GetDComObjectOnServer("no-such-host.invalid", out xDCom));
            Assert.Null(xDCom);
            Assert.StartsWith("No server name was given.", RemotingUtils.GetDComObjectOnServer("", out xDCom));
            IAOLConfig xConfig;
            // A failed connect to another server must leave m_CurrentServer on the fixture's
            // server.
            Assert.Contains("no-such-host.invalid", AppContentBase.ConnectToProject("no-such-host.invalid", ServerFixture.Project, ServerFixture.Pw, false, out xConfig));
            Assert.Equal(ServerFixture.Server, AppContentBase.m_CurrentServer);
        }
    }
}
