// Part of the stand-in for the project server (stubs/AOLServer): the project object (IAOLProject) with the
// project's database, its configuration time stamps and the life cycle of its data server and engine.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using AOLUtils;

namespace AOLServer
{
    /// <summary>
    /// An open project: its folder, database and password, the server's configuration time stamps (one
    /// per key of AOLSystemHelper's key table) and the loaded/started state of its data server and engine.
    /// One object per project, shared by every client that opens the project.
    /// </summary>
    public class AOLProject : MarshalByRefObject, IAOLProject
    {
        #region Members
        private readonly object m_xLock = new object();
        private double[] m_arrStamp;
        private double m_dLastStamp;
        private DataServer m_SSD;
        private Engine m_Engine;
        private bool m_bSSDStarted;

        /// <summary>The project's registered name.</summary>
        internal string Name { get; set; }
        /// <summary>The project's folder.</summary>
        internal string Dir { get; private set; }
        /// <summary>The project's password (as registered).</summary>
        internal string Password { get; set; }
        /// <summary>The project's database (FileNames.ConfigDataFileName in Dir).</summary>
        internal Db TheDb { get; private set; }
        /// <summary>The configuration object handed to the clients.</summary>
        internal AOLConfig Config { get; private set; }
        /// <summary>The server-wide object (settings database).</summary>
        internal AOLDCom DCom { get; private set; }
        /// <summary>The machine that has the project checked out for edit ("" when none).</summary>
        internal string Owner { get; set; }
        /// <summary>The tag and signal values the clients wrote (shared by data server and engine).</summary>
        internal readonly RunTimeValues Values = new RunTimeValues();
        #endregion

        #region Construction
        private AOLProject() { }

        /// <summary>Opens the database of the project in sDir (creating it from the schema when missing).</summary>
        internal static string Open(AOLDCom xDCom, string sName, string sDir, string sPassword, out AOLProject xProject)
        {
            string sErr = "";
            xProject = null;
            try
            {
                Db xDb;
                sErr = Db.Open(Path.Combine(sDir, FileNames.ConfigDataFileName), "project", out xDb);
                if (sErr.Length > 0) goto Done;
                AOLProject x = new AOLProject();
                x.DCom = xDCom;
                x.Name = sName;
                x.Dir = sDir;
                x.Password = sPassword ?? "";
                x.Owner = "";
                x.TheDb = xDb;
                int nKey = 0;
                while (AOLSystemHelper.GetCfgTimeStampKey((short)nKey).Length > 0 && nKey < short.MaxValue) nKey++;
                x.m_arrStamp = new double[nKey];
                double dNow = x.NewStamp();
                for (int i = 0; i < nKey; i++) x.m_arrStamp[i] = dNow;
                x.Config = new AOLConfig(x);
                xProject = x;
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
        Done:
            if (sErr.Length > 0) sErr += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            return sErr;
        }

        /// <summary>The objects live as long as the server.</summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }
        #endregion

        #region Time stamps
        /// <summary>A time stamp (OLE automation date, UTC) later than every one handed out before.</summary>
        private double NewStamp()
        {
            double d = DateTime.UtcNow.ToOADate();
            if (d <= m_dLastStamp) d = m_dLastStamp + 1e-8;
            m_dLastStamp = d;
            return d;
        }

        /// <summary>The server's time stamps of key indices (an index outside the key table gets the newest stamp).</summary>
        internal double[] GetStamps(short[] arrIndex)
        {
            lock (m_xLock)
            {
                if (arrIndex == null) return new double[0];
                double[] arr = new double[arrIndex.Length];
                for (int i = 0; i < arrIndex.Length; i++)
                    arr[i] = (arrIndex[i] >= 0 && arrIndex[i] < m_arrStamp.Length) ? m_arrStamp[arrIndex[i]] : m_dLastStamp;
                return arr;
            }
        }

        /// <summary>Marks key indices changed now; the new stamp.</summary>
        internal double TouchIndex(IEnumerable<short> lstIndex)
        {
            lock (m_xLock)
            {
                double d = NewStamp();
                if (lstIndex != null)
                {
                    foreach (short n in lstIndex)
                        if (n >= 0 && n < m_arrStamp.Length) m_arrStamp[n] = d;
                }
                return d;
            }
        }

        /// <summary>Marks keys (a table, "TABLE_FIELD" or an event such as "TAG_ADDED") changed now.</summary>
        internal double Touch(IEnumerable<string> lstKey)
        {
            List<short> lst = new List<short>();
            foreach (string s in lstKey)
            {
                short n = AOLSystemHelper.GetCfgTimeStampIndex(s);
                if (n >= 0) lst.Add(n);
            }
            return TouchIndex(lst);
        }
        #endregion

        #region IAOLProject
        public bool SSDLoaded { get { lock (m_xLock) return m_SSD != null; } }
        public bool EngLoaded { get { lock (m_xLock) return m_Engine != null; } }
        public bool Started { get { lock (m_xLock) return m_Engine != null && m_Engine.Running; } }
        public IAOLDataServer SSD { get { lock (m_xLock) return m_SSD; } }
        public IAOLEngine Engine { get { lock (m_xLock) return m_Engine; } }
        /// <summary>The stand-in never denies loading the engine.</summary>
        public string DenialMessage { get { return ""; } }
        /// <summary>The stand-in holds no licence.</summary>
        public string LInfo { get { return "No licence: this is the stand-in project server."; } }

        /// <summary>True while the data server runs.</summary>
        internal bool SSDRunning { get { lock (m_xLock) return m_SSD != null && m_bSSDStarted; } }

        public string GetParams(ref short[] arrInfoType, ref string[] arrInfoValues)
        {
            string sErr = "";
            try
            {
                if (arrInfoType == null) arrInfoType = new short[0];
                if (arrInfoValues == null || arrInfoValues.Length != arrInfoType.Length) arrInfoValues = new string[arrInfoType.Length];
                for (int i = 0; i < arrInfoType.Length; i++)
                {
                    bool b;
                    switch ((GetProjectStatusCode)arrInfoType[i])
                    {
                        case GetProjectStatusCode.SSDLoaded: b = SSDLoaded; break;
                        case GetProjectStatusCode.SSDRunning: b = SSDRunning; break;
                        case GetProjectStatusCode.EngLoaded: b = EngLoaded; break;
                        case GetProjectStatusCode.EngRunning: b = Started; break;
                        default: sErr = "Unknown status code " + arrInfoType[i].ToString(CultureInfo.InvariantCulture) + "."; goto Done;
                    }
                    arrInfoValues[i] = b.ToString();
                }
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
        Done:
            if (sErr.Length > 0) sErr += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            return sErr;
        }

        public string LoadSSD(bool bCalledFromClient, bool bStartAfterLoad, bool bDebugMode, bool bWaitUntilLoaded)
        {
            lock (m_xLock)
            {
                if (m_SSD == null) m_SSD = new DataServer(this);
                if (bStartAfterLoad) m_bSSDStarted = true;
            }
            return "";
        }

        public string StartSSD()
        {
            lock (m_xLock)
            {
                if (m_SSD == null) return "The data server of project " + Name + " is not loaded.\r\nRoutine=AOLProject.StartSSD";
                m_bSSDStarted = true;
            }
            return "";
        }

        public string StopDataServer()
        {
            lock (m_xLock) m_bSSDStarted = false;
            return "";
        }

        public string UnLoadSSD()
        {
            lock (m_xLock)
            {
                m_bSSDStarted = false;
                m_SSD = null;
            }
            return "";
        }

        public string LoadEng(bool bWaitUntilLoaded)
        {
            lock (m_xLock)
            {
                if (m_Engine == null) m_Engine = new Engine(this);
            }
            return "";
        }

        public string StartIt()
        {
            Engine x;
            lock (m_xLock) x = m_Engine;
            if (x == null) return "The engine of project " + Name + " is not loaded.\r\nRoutine=AOLProject.StartIt";
            return x.Start();
        }

        public string StopIt()
        {
            Engine x;
            lock (m_xLock) x = m_Engine;
            if (x != null) x.Stop();
            return "";
        }

        public string UnloadEngEx(string sRequester)
        {
            Engine x;
            lock (m_xLock)
            {
                x = m_Engine;
                m_Engine = null;
            }
            if (x != null) x.Unload(sRequester);
            return "";
        }
        #endregion
    }
}
