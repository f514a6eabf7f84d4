// Part of the stand-in for the project server (stubs/AOLServer): the project's data server (IAOLDataServer)
// and the run-time values of the project's tags and signals that the clients write.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Reflection;
using System.Text;
using AOLUtils;

namespace AOLServer
{
    /// <summary>The run-time value of one tag as the clients wrote it.</summary>
    internal class TagValue
    {
        public double Val;
        public string CharVal = "";
        public short Qual;
        public DateTime Time;
    }

    /// <summary>
    /// The run-time values of a project: tag values by TID and signal values by name, with the messages the
    /// data server has for the clients. Kept by the project, shared by its data server and engine.
    /// </summary>
    internal class RunTimeValues
    {
        private readonly object m_xLock = new object();
        private readonly Dictionary<int, TagValue> m_dicTag = new Dictionary<int, TagValue>();
        private readonly Dictionary<string, float> m_dicSignal = new Dictionary<string, float>(StringComparer.OrdinalIgnoreCase);
        private readonly List<string> m_lstMessage = new List<string>();
        public DateTime LastResolve = DateTime.UtcNow;

        /// <summary>A copy of the value of tag iTID, null when none was written.</summary>
        public TagValue Get(int iTID)
        {
            lock (m_xLock)
            {
                TagValue x;
                if (!m_dicTag.TryGetValue(iTID, out x)) return null;
                return new TagValue { Val = x.Val, CharVal = x.CharVal, Qual = x.Qual, Time = x.Time };
            }
        }

        /// <summary>Writes the value of tag iTID: the text value, its number when it is one, the quality.</summary>
        public void Set(int iTID, string sCharVal, short iQual)
        {
            double d;
            double.TryParse(sCharVal ?? "", NumberStyles.Any, CultureInfo.InvariantCulture, out d);
            lock (m_xLock) m_dicTag[iTID] = new TagValue { Val = d, CharVal = sCharVal ?? "", Qual = iQual, Time = DateTime.UtcNow };
        }

        public float GetSignal(string sName)
        {
            lock (m_xLock)
            {
                float f;
                return m_dicSignal.TryGetValue(sName, out f) ? f : 0f;
            }
        }

        public void SetSignal(string sName, float fValue)
        {
            lock (m_xLock)
            {
                m_dicSignal[sName] = fValue;
                m_lstMessage.Add(DateTime.Now.ToString("G", CultureInfo.InvariantCulture) + ": signal " + sName + " = " + fValue.ToString(CultureInfo.InvariantCulture));
                if (sName.Equals("SigResolveSS", StringComparison.OrdinalIgnoreCase) && fValue != 0) LastResolve = DateTime.UtcNow;
            }
        }

        /// <summary>The messages queued since the last call (they are handed out once).</summary>
        public string[] TakeMessages()
        {
            lock (m_xLock)
            {
                string[] arr = m_lstMessage.ToArray();
                m_lstMessage.Clear();
                return arr;
            }
        }
    }

    /// <summary>
    /// The data server of a project: hands back the tag values and signals the clients wrote (RunTimeValues of
    /// the project) for the tags of the project database.
    /// </summary>
    public class DataServer : MarshalByRefObject, IAOLDataServer
    {
        /// <summary>The signal names, by AOLConstants.Index_DS_Data_* index.</summary>
        internal static readonly string[] SignalNames = new string[]
        {
            "SigSSPrint", "SigResolveSS", "SigForceSS", "SigApoWakeUp", "SigReadSup", "SigWriteSup", "DoXMLForAW", "PDBackInUseForReading"
        };

        private readonly AOLProject m_Project;

        internal DataServer(AOLProject xProject)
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

        public bool PerformXMLDumpForAW
        {
            get { return m_Project.Values.GetSignal(SignalNames[AOLConstants.Index_DS_Data_DoXMLForAW]) != 0; }
            set { m_Project.Values.SetSignal(SignalNames[AOLConstants.Index_DS_Data_DoXMLForAW], value ? 1f : 0f); }
        }

        /// <summary>
        /// Every tag of the project (TID order) with the value written for it (0, quality 0 and "" when none):
        /// value, quality, average value and quality (the value itself), steady-state deviation and indicator (0)
        /// and quality, text value; each output ';'-separated.
        /// </summary>
        public string GetAllRTInfo(out string sTIDs, out string sVals, out string sQuals, out string sAvgVals, out string sAvgQuals, out string sSSDevs, out string sSSInds, out string sSSQuals, out string sCharVals, out bool bLocked)
        {
            string sErr = "";
            sTIDs = sVals = sQuals = sAvgVals = sAvgQuals = sSSDevs = sSSInds = sSSQuals = sCharVals = "";
            bLocked = false;
            try
            {
                List<string> lstTID = new List<string>(), lstVal = new List<string>(), lstQual = new List<string>(), lstZero = new List<string>(), lstChar = new List<string>();
                foreach (DataRow dr in m_Project.TheDb.Query("SELECT TID FROM Tags ORDER BY TID").Rows)
                {
                    int iTID = (int)dr["TID"];
                    TagValue x = m_Project.Values.Get(iTID) ?? new TagValue();
                    lstTID.Add(iTID.ToString(CultureInfo.InvariantCulture));
                    lstVal.Add(x.Val.ToString("R", AOLConstants.Culture_enUS));
                    lstQual.Add(x.Qual.ToString(CultureInfo.InvariantCulture));
                    lstZero.Add("0");
                    lstChar.Add((x.CharVal ?? "").Replace(";", AOLConstants.SemicolonReplacement));
                }
                sTIDs = string.Join(";", lstTID);
                sVals = string.Join(";", lstVal);
                sQuals = string.Join(";", lstQual);
                sAvgVals = sVals;
                sAvgQuals = sQuals;
                sSSDevs = string.Join(";", lstZero);
                sSSInds = sSSDevs;
                sSSQuals = sQuals;
                sCharVals = string.Join(";", lstChar);
            }
            catch (Exception ex) { sErr = ex.Message + "\r\n" + ex.StackTrace; }
            return sErr.Length > 0 ? Fail(sErr, MethodBase.GetCurrentMethod()) : "";
        }

        /// <summary>The written value of xTagInfo.TID (text value and quality), and its ValueDataType when RequireCfgInfo.</summary>
        public string GetTagInfo(ref ITagInfo xTagInfo)
        {
            string sErr = "";
            try
            {
                int iTID;
                if (xTagInfo == null || !int.TryParse(xTagInfo.TID, NumberStyles.Integer, CultureInfo.InvariantCulture, out iTID)) { sErr = "No tag id given."; goto Done; }
                object xType = m_Project.TheDb.Scalar("SELECT ValueDataType FROM Tags WHERE TID=@p0", iTID);
                if (xType == null) { sErr = "Tag " + iTID.ToString(CultureInfo.InvariantCulture) + " does not exist."; goto Done; }
                TagValue x = m_Project.Values.Get(iTID) ?? new TagValue();
                xTagInfo.CharVal = x.CharVal;
                xTagInfo.Qual = x.Qual;
                if (xTagInfo.RequireCfgInfo) xTagInfo.ValueDataType = xType == DBNull.Value ? 0 : Convert.ToInt32(xType, CultureInfo.InvariantCulture);
            }
            catch (Exception ex) { sErr = ex.Message + "\r\n" + ex.StackTrace; }
        Done:
            return sErr.Length > 0 ? Fail(sErr, MethodBase.GetCurrentMethod()) : "";
        }

        /// <summary>Writes the value (CharVal) and quality of tag xTagInfo.TID; hands back the tag's ValueDataType.</summary>
        public string SetTagInfo(ref TagInfo xTagInfo)
        {
            string sErr = "";
            try
            {
                int iTID;
                if (xTagInfo == null || !int.TryParse(xTagInfo.TID, NumberStyles.Integer, CultureInfo.InvariantCulture, out iTID)) { sErr = "No tag id given."; goto Done; }
                object xType = m_Project.TheDb.Scalar("SELECT ValueDataType FROM Tags WHERE TID=@p0", iTID);
                if (xType == null) { sErr = "Tag " + iTID.ToString(CultureInfo.InvariantCulture) + " does not exist."; goto Done; }
                m_Project.Values.Set(iTID, xTagInfo.CharVal, xTagInfo.Qual);
                xTagInfo.ValueDataType = xType == DBNull.Value ? 0 : Convert.ToInt32(xType, CultureInfo.InvariantCulture);
            }
            catch (Exception ex) { sErr = ex.Message + "\r\n" + ex.StackTrace; }
        Done:
            return sErr.Length > 0 ? Fail(sErr, MethodBase.GetCurrentMethod()) : "";
        }

        /// <summary>Sets a signal; the tag linked to it in SigTIDs gets the value too.</summary>
        public string SetSigVal(string sSigName, float fValue)
        {
            string sErr = "";
            try
            {
                m_Project.Values.SetSignal(sSigName ?? "", fValue);
                object xTID = m_Project.TheDb.Scalar("SELECT TID FROM SigTIDs WHERE SigName=@p0", sSigName ?? "");
                if (xTID != null && xTID != DBNull.Value && Convert.ToInt32(xTID, CultureInfo.InvariantCulture) > 0)
                    m_Project.Values.Set(Convert.ToInt32(xTID, CultureInfo.InvariantCulture), fValue.ToString("R", CultureInfo.InvariantCulture), 0);
            }
            catch (Exception ex) { sErr = ex.Message + "\r\n" + ex.StackTrace; }
            return sErr.Length > 0 ? Fail(sErr, MethodBase.GetCurrentMethod()) : "";
        }

        /// <summary>
        /// The signal values (by Index_DS_Data_*), seconds since the last resolve signal, the queued messages, and the
        /// model type and solution modes of the EO model named in Setup.EOModel. arrDataServerFlag[0] is false: the
        /// values are current.
        /// </summary>
        public string PullInfoFromDataServer(ref bool[] arrDataServerFlag, ref float[] arrSignalValue, out string sSecondsSinceLastResolve, out string[] arrMessage, out short iEOModelType, out short iCase1SolutionMode, out short iCase2SolutionMode, out string sHEOCase1SolutionMode, out string sHEOCase2SolutionMode)
        {
            string sErr = "";
            sSecondsSinceLastResolve = "0";
            arrMessage = new string[0];
            iEOModelType = 0;
            iCase1SolutionMode = 0;
            iCase2SolutionMode = 0;
            sHEOCase1SolutionMode = "";
            sHEOCase2SolutionMode = "";
            try
            {
                if (arrDataServerFlag == null || arrDataServerFlag.Length == 0) arrDataServerFlag = new bool[1];
                arrDataServerFlag[0] = false;
                if (arrSignalValue == null || arrSignalValue.Length < AOLConstants.Index_DS_Data_Count) arrSignalValue = new float[AOLConstants.Index_DS_Data_Count];
                for (int i = 0; i < AOLConstants.Index_DS_Data_Count && i < SignalNames.Length; i++) arrSignalValue[i] = m_Project.Values.GetSignal(SignalNames[i]);
                sSecondsSinceLastResolve = ((long)(DateTime.UtcNow - m_Project.Values.LastResolve).TotalSeconds).ToString(CultureInfo.InvariantCulture);
                arrMessage = m_Project.Values.TakeMessages();
                object xMID = m_Project.TheDb.Scalar("SELECT EOModel FROM Setup");
                if (xMID != null && xMID != DBNull.Value)
                {
                    DataTable dt = m_Project.TheDb.Query("SELECT ModelName, ModelPath, Case1SolMode, Case2SolMode, HEOCase1SolMode, HEOCase2SolMode FROM Models WHERE MID=@p0", xMID);
                    if (dt.Rows.Count > 0)
                    {
                        DataRow dr = dt.Rows[0];
                        iEOModelType = TypeUtils.GetModelType(dr["ModelPath"] == DBNull.Value ? "" : (string)dr["ModelPath"]);
                        iCase1SolutionMode = dr["Case1SolMode"] == DBNull.Value ? (short)0 : (short)dr["Case1SolMode"];
                        iCase2SolutionMode = dr["Case2SolMode"] == DBNull.Value ? (short)0 : (short)dr["Case2SolMode"];
                        sHEOCase1SolutionMode = dr["HEOCase1SolMode"] == DBNull.Value ? "" : dr["HEOCase1SolMode"].ToString();
                        sHEOCase2SolutionMode = dr["HEOCase2SolMode"] == DBNull.Value ? "" : dr["HEOCase2SolMode"].ToString();
                    }
                }
            }
            catch (Exception ex) { sErr = ex.Message + "\r\n" + ex.StackTrace; }
            return sErr.Length > 0 ? Fail(sErr, MethodBase.GetCurrentMethod()) : "";
        }
    }
}
