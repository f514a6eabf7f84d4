using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using AlbeDex.WindowsClientAppContent;
using AOLUtils;
using BelneLia.AlbeDex.RemotingHelper;
using Xunit;

// the server tests share static client state (AppContentBase, the project object lock) with the other tests
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AlbeDex.Tests
{
    /// <summary>
    /// Starts the stand-in server (stubs/AOLServer) once for all server tests, as a child mono process on a
    /// free loopback port with a temporary data folder, registers a project with a password other than the default "1234" and connects
    /// one WinAppContent to it, as the program does.
    /// </summary>
    public class ServerFixture : IDisposable
    {
        public const string Server = "127.0.0.1";
        public const string Project = "TestProj";
        public const string Pw = "pw-5678";

        private readonly Process m_xServer;
        private readonly string m_sDataDir;

        public IAOLDCom DCom { get; private set; }
        public IAOLConfig Config { get; private set; }
        public WinAppContent Content { get; private set; }
        public string DataDir { get { return m_sDataDir; } }

        public ServerFixture()
        {
            TcpListener xListener = new TcpListener(IPAddress.Loopback, 0);
            xListener.Start();
            int iPort = ((IPEndPoint)xListener.LocalEndpoint).Port;
            xListener.Stop();

            m_sDataDir = Path.Combine(Path.GetTempPath(), "AlbeDexTests." + Guid.NewGuid().ToString("N"));
            // beside the test assembly's original location (the runner may run a shadow copy)
            string sExe = Path.Combine(Path.GetDirectoryName(new Uri(typeof(ServerFixture).Assembly.CodeBase).LocalPath), "AOLServer.exe");
            string sArgs = "--port " + iPort + " --data \"" + m_sDataDir + "\"";
            ProcessStartInfo xInfo = Type.GetType("Mono.Runtime") != null
                ? new ProcessStartInfo("mono", "\"" + sExe + "\" " + sArgs) : new ProcessStartInfo(sExe, sArgs);
            xInfo.UseShellExecute = false;
            xInfo.RedirectStandardOutput = true;
            xInfo.RedirectStandardError = true;
            m_xServer = Process.Start(xInfo);
            string sLine = m_xServer.StandardOutput.ReadLine() ?? "";
            if (!sLine.Contains("listening"))
                throw new InvalidOperationException("The stand-in server did not start: " + sLine + m_xServer.StandardError.ReadToEnd());
            m_xServer.BeginErrorReadLine(); // drained, so that the server never blocks on a full pipe

            // the client side reaches the server through the port setting
            Environment.SetEnvironmentVariable(RemotingUtils.AOLServerPortEnvironmentVariable, iPort.ToString());
            IAOLDCom xDCom;
            Check(RemotingUtils.GetDComObjectOnServer(Server, out xDCom));
            DCom = xDCom;
            Check(DCom.RegProject(AOLAppTypeEnum.AlbeDex, "", Project, Pw));

            IAOLConfig xConfig;
            Check(AppContentBase.ConnectToProject(Server, Project, Pw, true, out xConfig));
            Config = xConfig;
            Content = new WinAppContent(AOLAppTypeEnum.AlbeDex);
            Content.TheConfigObj = Config;
            Content.Pw = Pw;
            Check(Content.GetGUIOptions());
            Check(Content.InitCache(true, false));
        }

        private static void Check(string sErr)
        {
            if (sErr.Length > 0) throw new InvalidOperationException(sErr);
        }

        /// <summary>The rows sSQL reads from the project database on the server.</summary>
        public DataTable Query(string sSQL)
        {
            DataTable dt;
            Assert.Equal("", Config.GetCliRS(Pw, sSQL, out dt));
            return dt;
        }

        /// <summary>Runs sSQL on the project database on the server.</summary>
        public void Exec(string sSQL)
        {
            Assert.Equal("", Config.ExecuteNonQuery(Pw, sSQL));
        }

        /// <summary>The first value sSQL reads from the project database on the server, as text ("" for none).</summary>
        public string Scalar(string sSQL)
        {
            DataTable dt = Query(sSQL);
            return dt.Rows.Count == 0 || dt.Rows[0][0] == DBNull.Value ? "" : Convert.ToString(dt.Rows[0][0], System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>Back to committing at once (the settings' CfgDBUpdate), dropping changes left pending.</summary>
        public void EndPending()
        {
            Content.dicClintGUIOption["CFGDBUPDATE"] = true;
            Content.TheProjInfo.thePChangeGroup.dicPChange.Clear();
        }

        /// <summary>Adds the tag sName through WinAppContent and gives its TID.</summary>
        public int AddTag(string sName)
        {
            int iTID;
            Assert.Equal("", Content.AddATag(sName, out iTID));
            Assert.True(iTID > 0);
            return iTID;
        }

        /// <summary>Adds the model sName (offline folder sPath) through WinAppContent and gives its MID.</summary>
        public int AddModel(string sName, string sPath)
        {
            bool bOK;
            int iMID;
            Assert.Equal("", Content.AddModel(sName, sPath, "", "", out bOK));
            Assert.True(bOK);
            Assert.Equal("", Content.GetMIDbyModelName(sName, out iMID));
            Assert.True(iMID > 0);
            return iMID;
        }

        public void Dispose()
        {
            try
            {
                if (!m_xServer.HasExited) m_xServer.Kill();
                m_xServer.WaitForExit(5000);
                m_xServer.Dispose();
            }
            catch (Exception) { }
            try { Directory.Delete(m_sDataDir, true); } catch (Exception) { }
        }
    }

    [CollectionDefinition("Server")]
    public class ServerCollection : ICollectionFixture<ServerFixture>
    {
    }
}
