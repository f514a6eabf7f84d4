using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;

namespace AOLUtils
{
    #region Messages
    /// <summary>
    /// A thread-safe queue of message texts: filled by server callbacks and the polling timer,
    /// emptied by GetAllElements.
    /// </summary>
    [Serializable]
    public class AOLMessageQueue : Queue
    {
        public override void Enqueue(object obj)
        {
            lock (SyncRoot)
            {
                base.Enqueue(obj);
            }
        }

        public override object Dequeue()
        {
            lock (SyncRoot)
            {
                return base.Dequeue();
            }
        }

        public override int Count
        {
            get
            {
                lock (SyncRoot)
                {
                    return base.Count;
                }
            }
        }

        /// <summary>Takes every queued message out, oldest first: arrMsg holds them, nMsg their number.</summary>
        public string GetAllElements(out string[] arrMsg, out int nMsg)
        {
            string sErr = "";
            arrMsg = new string[0];
            nMsg = 0;
            try
            {
                lock (SyncRoot)
                {
                    arrMsg = new string[base.Count];
                    for (int i = 0; i < arrMsg.Length; i++)
                    {
                        object x = base.Dequeue();
                        arrMsg[i] = x == null ? "" : x.ToString();
                    }
                    nMsg = arrMsg.Length;
                }
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
            if (sErr.Length > 0)
                sErr += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            return sErr;
        }
    }

    /// <summary>Handed to the server (by reference) so that a long operation can report its progress.</summary>
    public class CallBackAgent : MarshalByRefObject, ICallBackAgent
    {
        private AOLMessageQueue m_MessageQueue;

        public AOLMessageQueue MessageQueue
        {
            get { return m_MessageQueue; }
            set { m_MessageQueue = value; }
        }

        public string MessageToClient(string sMessage)
        {
            string sErr = "";
            try
            {
                AOLMessageQueue xQueue = m_MessageQueue;
                if (xQueue != null) xQueue.Enqueue(sMessage ?? "");
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
            if (sErr.Length > 0)
                sErr += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            return sErr;
        }
    }

    /// <summary>The client object handed to the configuration server (WinAppContent.ClientObjForConfig).</summary>
    public class AOLClientForConfig : MarshalByRefObject
    {
    }
    #endregion

    #region Run-time data
    /// <summary>A tag's run-time value, passed by value to and from the data server.</summary>
    [Serializable]
    public class TagInfo : ITagInfo
    {
        public string TID { get; set; } = "";
        public bool RequireCfgInfo { get; set; }
        public string CharVal { get; set; } = "";
        public short Qual { get; set; }
        /// <summary>The tag's Tags.ValueDataType (2 = float).</summary>
        public int ValueDataType { get; set; }
    }

    /// <summary>When a model last ran and for how long (kept per model, saved in the project folder).</summary>
    [Serializable]
    public class LastRunInfo
    {
        public string ModelName { get; set; } = "";
        public DateTime TimeStamp { get; set; }
        /// <summary>Length of the last run.</summary>
        public short LengthOfRun { get; set; }
    }

    /// <summary>A data server signal with its value (WinAppContent.dicSigVal).</summary>
    public class SigNameVal
    {
    }

    /// <summary>Inputs of a data conditioning run held by the client, by upper-case name.</summary>
    public class DCRunInputs
    {
        public string NameU { get; set; } = "";
        /// <summary>Set while checking which cached inputs a result set still references.</summary>
        public bool IsReferenced { get; set; }
    }

    /// <summary>Inputs of a model run held by the client, by upper-case name.</summary>
    public class ModelRunInputs
    {
        public string NameU { get; set; } = "";
        /// <summary>Set while checking which cached inputs a result set still references.</summary>
        public bool IsReferenced { get; set; }
    }
    #endregion

    #region Schema and field values
    /// <summary>A value to commit together with whether a person entered it (the field's UserEntered flag).</summary>
    public class AOLFieldValue
    {
        public object TheValue { get; set; }
        public bool IsUserEntered { get; set; }
    }

    /// <summary>A field of the project schema.</summary>
    public class AOLFieldInfo
    {
        /// <summary>The field name as spelled in the schema.</summary>
        public string AttributeName { get; set; } = "";
        /// <summary>The AOL data type code (AOLDataTypeEnum).</summary>
        public int DataTypeID { get; set; }
    }

    /// <summary>A table of the project schema.</summary>
    public class AOLTableInfo
    {
        /// <summary>The table name as spelled in the schema.</summary>
        public string Name { get; set; } = "";
        /// <summary>The fields, by upper-case name.</summary>
        public Dictionary<string, AOLFieldInfo> dicAOLFieldInfo { get; set; } = new Dictionary<string, AOLFieldInfo>();
    }
    #endregion

    #region Views
    /// <summary>The settings of a grid view of a table: its name filter.</summary>
    public class TableView
    {
        /// <summary>Name filter with wildcards ("*" or "" = all).</summary>
        public string Filter { get; set; } = "*";
    }

    /// <summary>A grid view of the tags.</summary>
    public class TagTableView : TableView
    {
        /// <summary>The tag types shown, as a TagTypeEnum bit mask.</summary>
        public short TagTypes { get; set; } = (short)TagTypeEnum.AnyType;
    }

    /// <summary>A grid view of the variables.</summary>
    public class VarTableView : TableView
    {
    }
    #endregion

    #region Shell helpers
    /// <summary>What changed, for refreshing the open pages (IAOLMainWindow pages).</summary>
    public class AOLRefreshPagesArgs
    {
        public object OldParemeter { get; set; }
        public object NewParameter { get; set; }
        public int iTabIndex { get; set; }
        public string sTableNameU { get; set; } = "";
        public string sFieldNameU { get; set; } = "";
        public UpdateTypeEnum UpdateType { get; set; }
        /// <summary>True when the page that made the change must be refreshed too.</summary>
        public bool RefreshSelf { get; set; }
        /// <summary>The id of the page that made the change.</summary>
        public int SourceId { get; set; }
        /// <summary>Only screens of this screen type are refreshed ("" = all).</summary>
        public string PageType { get; set; } = "";
    }

    /// <summary>A name with a number (e.g. a form name and its FID), shown by its name.</summary>
    public class StringIntegerPair
    {
        public StringIntegerPair(string sString, int iInteger)
        {
            StringValue = sString ?? "";
            IntegerValue = iInteger;
        }

        public string StringValue { get; private set; }
        public int IntegerValue { get; private set; }

        public override string ToString()
        {
            return StringValue;
        }
    }

    /// <summary>Builds the XML the shell document is initialized with.</summary>
    public class AFAMXmlDataHelper
    {
        private readonly XmlDocument m_xDocument = new XmlDocument();

        /// <summary>A new element sName of this helper's document.</summary>
        public XmlElement CreateElement(string sName)
        {
            return m_xDocument.CreateElement(sName);
        }
    }
    #endregion
}
