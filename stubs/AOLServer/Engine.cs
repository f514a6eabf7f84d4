// Part of the stand-in for the project server (stubs/AOLServer): the project's engine (IAOLEngine). It runs no
// models: it keeps its clients, calls them back while started, and reads and writes the project's data.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using AOLUtils;

namespace AOLServer
{
    /// <summary>
    /// The engine of a project. While started, a timer calls every client back (StillAlife, DataReady); a client
    /// that no longer answers is dropped. Values come from the project's RunTimeValues.
    /// </summary>
    public class Engine : MarshalByRefObject, IAOLEngine
    {
        #region Members
        /// <summary>End of the name of the file of a machine's local values in the project folder.</summary>
        internal const string LocalValueFileSuffix = "_LocalValues.txt";
        /// <summary>Milliseconds between two call-backs of the clients while started.</summary>
        private const int TickMilliseconds = 2000;

        private readonly object m_xLock = new object();
        private readonly AOLProject m_Project;
        private readonly Dictionary<string, IAOLClientForEngine> m_dicClient = new Dictionary<string, IAOLClientForEngine>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, bool> m_dicInteractive = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
        private Timer m_Timer;
        private int m_iTickBusy;

        internal Engine(AOLProject xProject)
        {
            m_Project = xProject;
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }

        private static string Fail(string sErr, MethodBase xMethod)
        {
            return sErr + "\r\nRoutine=" + xMethod.ReflectedType.Name + "." + xMethod.ToString();
        }

        /// <summary>True while started.</summary>
        internal bool Running { get { lock (m_xLock) return m_Timer != null; } }
        #endregion

        #region Life cycle (called by the project)
        internal string Start()
        {
            lock (m_xLock)
            {
                if (m_Timer == null) m_Timer = new Timer(Tick, null, TickMilliseconds, TickMilliseconds);
            }
            Broadcast("Engine of project " + m_Project.Name + " started.");
            return "";
        }

        internal void Stop()
        {
            Timer x;
            lock (m_xLock)
            {
                x = m_Timer;
                m_Timer = null;
            }
            if (x != null)
            {
                x.Dispose();
                Broadcast("Engine of project " + m_Project.Name + " stopped.");
            }
        }

        internal void Unload(string sRequester)
        {
            Stop();
            Broadcast("Engine of project " + m_Project.Name + " unloaded by " + (sRequester ?? "") + ".");
            lock (m_xLock) m_dicClient.Clear();
        }

        private List<KeyValuePair<string, IAOLClientForEngine>> Clients()
        {
            lock (m_xLock) return new List<KeyValuePair<string, IAOLClientForEngine>>(m_dicClient);
        }

        private void Drop(string sClientID)
        {
            lock (m_xLock)
            {
                m_dicClient.Remove(sClientID);
                m_dicInteractive.Remove(sClientID);
            }
        }

        /// <summary>Sends a message to every client's console (on a pool thread, so the caller is not held up).</summary>
        private void Broadcast(string sMessage)
        {
            foreach (KeyValuePair<string, IAOLClientForEngine> kv in Clients())
            {
                KeyValuePair<string, IAOLClientForEngine> kvClient = kv;
                ThreadPool.QueueUserWorkItem(o =>
                {
                    try { kvClient.Value.MessageToConsole(sMessage); }
                    catch (Exception) { Drop(kvClient.Key); }
                });
            }
        }

        /// <summary>One engine cycle: every client is told that data is ready.</summary>
        private void Tick(object xState)
        {
            if (Interlocked.Exchange(ref m_iTickBusy, 1) == 1) return;
            try
            {
                foreach (KeyValuePair<string, IAOLClientForEngine> kv in Clients())
                {
                    try
                    {
                        bool bConfirmed;
                        kv.Value.StillAlife();
                        kv.Value.DataReady(out bConfirmed);
                    }
                    catch (Exception) { Drop(kv.Key); }
                }
            }
            finally { Interlocked.Exchange(ref m_iTickBusy, 0); }
        }
        #endregion

        #region IAOLEngine
        /// <summary>Adds a client (a client without id gets one).</summary>
        public string AddClient(ref IAOLClientForEngine xClient)
        {
            string sErr = "";
            try
            {
                if (xClient == null) { sErr = "No client given."; goto Done; }
                string sID = xClient.ClientID;
                if (string.IsNullOrEmpty(sID))
                {
                    sID = Guid.NewGuid().ToString("N");
                    xClient.ClientID = sID;
                }
                bool bInteractive = xClient.Interactive;
                lock (m_xLock)
                {
                    m_dicClient[sID] = xClient;
                    m_dicInteractive[sID] = bInteractive;
                }
            }
            catch (Exception ex) { sErr = ex.Message + "\r\n" + ex.StackTrace; }
        Done:
            return sErr.Length > 0 ? Fail(sErr, MethodBase.GetCurrentMethod()) : "";
        }

        public string RemoveClient(string sClientID)
        {
            Drop(sClientID ?? "");
            return "";
        }

        /// <summary>Reads the session options (Interactive) of the client again.</summary>
        public string CliSessionOptChanged(string sClientID)
        {
            string sErr = "";
            try
            {
                IAOLClientForEngine x;
                lock (m_xLock) m_dicClient.TryGetValue(sClientID ?? "", out x);
                if (x == null) { sErr = "Client " + sClientID + " is not connected to the engine."; goto Done; }
                bool b = x.Interactive;
                lock (m_xLock) m_dicInteractive[sClientID] = b;
            }
            catch (Exception ex) { sErr = ex.Message + "\r\n" + ex.StackTrace; }
        Done:
            return sErr.Length > 0 ? Fail(sErr, MethodBase.GetCurrentMethod()) : "";
        }

        private List<string> ModelNames()
        {
            List<string> lst = new List<string>();
            foreach (DataRow dr in m_Project.TheDb.Query("SELECT ModelName FROM Models ORDER BY RunOrder, MID").Rows)
                lst.Add(dr["ModelName"] == DBNull.Value ? "" : (string)dr["ModelName"]);
            return lst;
        }

        public string GetModelNames(out string sModelNames)
        {
            string sErr = "";
            sModelNames = "";
            try { sModelNames = string.Join(";", ModelNames()); }
            catch (Exception ex) { sErr = ex.Message + "\r\n" + ex.StackTrace; }
            return sErr.Length > 0 ? Fail(sErr, MethodBase.GetCurrentMethod()) : "";
        }

        /// <summary>Text of a table as ProjInfo reads it: a header "key TAB field", then one line per row.</summary>
        private string TableText(string sTableName, string[] arrField, string sOrder)
        {
            AOLSystemHelper.SchemaTable t = AOLServerSchema.GetTable(sTableName);
            if (t == null) throw new Exception("Table " + sTableName + " is not in the schema.");
            StringBuilder sb = new StringBuilder(string.Join("\t", arrField));
            foreach (DataRow dr in m_Project.TheDb.Query("SELECT [" + string.Join("], [", arrField) + "] FROM [" + t.Name + "] ORDER BY " + sOrder).Rows)
            {
                sb.Append("\r\n");
                for (int i = 0; i < arrField.Length; i++)
                {
                    if (i > 0) sb.Append('\t');
                    object x = dr[i];
                    string s = x == DBNull.Value ? "" : (x is IFormattable ? ((IFormattable)x).ToString(null, CultureInfo.InvariantCulture) : x.ToString());
                    sb.Append(s.Replace("\t", " ").Replace("\r", " ").Replace("\n", " "));
                }
            }
            return sb.ToString();
        }

        public string GetTableContent(int iTableID, string sTableName, string sFieldName, out string sContent)
        {
            string sErr = "";
            sContent = "";
            try
            {
                AOLSystemHelper.SchemaTable t = AOLServerSchema.GetTable(sTableName);
                if (t == null) { sErr = "Table " + sTableName + " is not in the schema."; goto Done; }
                AOLSystemHelper.SchemaField fKey = t.Fields.Find(f => f.Key) ?? t.Fields[0];
                sContent = TableText(t.Name, new string[] { fKey.Name, sFieldName }, "[" + fKey.Name + "]");
            }
            catch (Exception ex) { sErr = ex.Message + "\r\n" + ex.StackTrace; }
        Done:
            return sErr.Length > 0 ? Fail(sErr, MethodBase.GetCurrentMethod()) : "";
        }

        /// <summary>The rows of each query (GUI tables), and the text of the tags and of the models separated by "\r\nTable-\r\n".</summary>
        public string GetRTGUIRS(string[] arrSQL, short[] arrTableID, ref DataTable[] arrDataTable, out string sTextAll)
        {
            return GetRTGUIRS(arrSQL, null, arrTableID, ref arrDataTable, out sTextAll);
        }

        public string GetRTGUIRS(string[] arrSQL, object[][] arrValue, short[] arrTableID, ref DataTable[] arrDataTable, out string sTextAll)
        {
            string sErr = "";
            sTextAll = "";
            try
            {
                int n = arrSQL == null ? 0 : arrSQL.Length;
                if (arrDataTable == null || arrDataTable.Length != n) arrDataTable = new DataTable[n];
                for (int i = 0; i < n; i++) arrDataTable[i] = m_Project.TheDb.Query(Db.Rewrite(arrSQL[i]), arrValue != null && i < arrValue.Length ? arrValue[i] : null);
                sTextAll = TableText("Tags", new string[] { "TID", "TagName", "TagType", "ValueDataType", "Description" }, "TID")
                    + "\r\nTable-\r\n" + TableText("Models", new string[] { "MID", "ModelName", "Description", "RunOrder" }, "RunOrder, MID");
            }
            catch (Exception ex) { sErr = ex.Message + "\r\n" + ex.StackTrace; }
            return sErr.Length > 0 ? Fail(sErr, MethodBase.GetCurrentMethod()) : "";
        }

        /// <summary>
        /// The written values of the tags arrTID; sMisc = the server time (OLE date), the model names (';') and the
        /// time each last ran ("0": the stand-in runs no models), one per line.
        /// </summary>
        public string GetRunTimeInfo(string sClientID, int iCount, string[] arrTID, out double[] arrVal, out string[] arrCharVal, out short[] arrQual, out bool[] arrIsSet, out string sMisc)
        {
            string sErr = "";
            arrVal = new double[Math.Max(iCount, 0)];
            arrCharVal = new string[arrVal.Length];
            arrQual = new short[arrVal.Length];
            arrIsSet = new bool[arrVal.Length];
            sMisc = "";
            try
            {
                for (int i = 0; i < arrVal.Length; i++)
                {
                    int iTID;
                    TagValue x = null;
                    if (arrTID != null && i < arrTID.Length && int.TryParse(arrTID[i], NumberStyles.Integer, CultureInfo.InvariantCulture, out iTID)) x = m_Project.Values.Get(iTID);
                    arrVal[i] = x == null ? 0 : x.Val;
                    arrCharVal[i] = x == null ? "" : x.CharVal;
                    arrQual[i] = x == null ? (short)0 : x.Qual;
                    arrIsSet[i] = x != null;
                }
                List<string> lstModel = ModelNames();
                List<string> lstTime = new List<string>();
                foreach (string s in lstModel) lstTime.Add("0");
                sMisc = DateTime.Now.ToOADate().ToString("R", AOLConstants.Culture_enUS) + "\r\n" + string.Join(";", lstModel) + "\r\n" + string.Join(";", lstTime);
            }
            catch (Exception ex) { sErr = ex.Message + "\r\n" + ex.StackTrace; }
            return sErr.Length > 0 ? Fail(sErr, MethodBase.GetCurrentMethod()) : "";
        }

        private string LocalValueFile(string sMachineName)
        {
            return Path.Combine(m_Project.Dir, (sMachineName ?? "") + LocalValueFileSuffix);
        }

        /// <summary>Saves the values of the local GUI tags (type 2) to the machine's file in the project folder: TID;quality;value per line.</summary>
        public string SaveLocalValue(string sClientID, string sMachineName)
        {
            string sErr = "";
            try
            {
                StringBuilder sb = new StringBuilder();
                foreach (DataRow dr in m_Project.TheDb.Query("SELECT TID FROM Tags WHERE TagType=2 ORDER BY TID").Rows)
                {
                    int iTID = (int)dr["TID"];
                    TagValue x = m_Project.Values.Get(iTID);
                    if (x == null) continue;
                    sb.Append(iTID.ToString(CultureInfo.InvariantCulture)).Append(';').Append(x.Qual.ToString(CultureInfo.InvariantCulture)).Append(';').Append(x.CharVal.Replace("\r", " ").Replace("\n", " ")).Append("\r\n");
                }
                File.WriteAllText(LocalValueFile(sMachineName), sb.ToString(), Encoding.UTF8);
            }
            catch (Exception ex) { sErr = ex.Message + "\r\n" + ex.StackTrace; }
            return sErr.Length > 0 ? Fail(sErr, MethodBase.GetCurrentMethod()) : "";
        }

        /// <summary>Loads the machine's saved local values (nothing when it saved none).</summary>
        public string LoadLocalValue(string sClientID, string sMachineName)
        {
            string sErr = "";
            try
            {
                string sFile = LocalValueFile(sMachineName);
                if (!File.Exists(sFile)) goto Done;
                foreach (string sLine in File.ReadAllLines(sFile))
                {
                    string[] arr = sLine.Split(new char[] { ';' }, 3);
                    int iTID;
                    short iQual;
                    if (arr.Length < 3 || !int.TryParse(arr[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out iTID)) continue;
                    short.TryParse(arr[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out iQual);
                    m_Project.Values.Set(iTID, arr[2], iQual);
                }
            }
            catch (Exception ex) { sErr = ex.Message + "\r\n" + ex.StackTrace; }
        Done:
            return sErr.Length > 0 ? Fail(sErr, MethodBase.GetCurrentMethod()) : "";
        }

        private string InProject(string sPath)
        {
            if (string.IsNullOrEmpty(sPath)) return m_Project.Dir;
            return Path.IsPathRooted(sPath) ? sPath : Path.Combine(m_Project.Dir, sPath);
        }

        public string PutContentToProjFolder(string sFilePathName, string sContent)
        {
            string sErr = "";
            try
            {
                string sPath = InProject(sFilePathName);
                Directory.CreateDirectory(Path.GetDirectoryName(sPath));
                File.WriteAllText(sPath, sContent ?? "");
            }
            catch (Exception ex) { sErr = ex.Message + "\r\n" + ex.StackTrace; }
            return sErr.Length > 0 ? Fail(sErr, MethodBase.GetCurrentMethod()) : "";
        }

        /// <summary>The content of a file (ASCII unless it starts with a byte order mark); false when it does not exist.</summary>
        public bool GetFileContentWithASCIIEncodingDefault(string sFolder, string sFileName, out string sContent)
        {
            sContent = "";
            string sPath = Path.Combine(InProject(sFolder), sFileName ?? "");
            if (!File.Exists(sPath)) return false;
            sContent = File.ReadAllText(sPath, Encoding.ASCII);
            return true;
        }
        #endregion
    }
}
