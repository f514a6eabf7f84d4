using System;
using System.Reflection;
using System.Xml;
using AOLUtils;

namespace BelneLia.AlbeDex.UI.Infrastructure
{
    /// <summary>Where a configuration screen should open: the node (Models, Schedule, Variable_Tag_Mapping, Tags, Graphics, Run_Time) and the model or graphic under it.</summary>
    public class AOLShowSpecNode
    {
        public string NodeName { get; set; } = "";
        public string ModelName { get; set; } = "";
    }

    /// <summary>The shell's document: the initial data the shell starts with (its run mode).</summary>
    public interface IAOLDocument
    {
        /// <summary>Takes the initial data, e.g. &lt;InitialData&gt;&lt;RunMode Value="AOL_RUN_MODE_DEVELOPMENT"/&gt;&lt;/InitialData&gt;; throws on bad data.</summary>
        void Initialize(string sInitialData);

        AOLRunMode RunMode { get; }
    }

    /// <summary>The shell's document, one per container (registered by the shell component module).</summary>
    public class AOLDocument : IAOLDocument
    {
        #region Members
        private AOLRunMode m_RunMode = AOLRunMode.AOL_RUN_MODE_DEVELOPMENT;
        private string m_InitialData = "";

        public AOLRunMode RunMode
        {
            get { return m_RunMode; }
        }

        /// <summary>The initial data as given to Initialize.</summary>
        public string InitialData
        {
            get { return m_InitialData; }
        }
        #endregion

        #region Methods
        public void Initialize(string sInitialData)
        {
            string sErr = "";
            try
            {
                var xDoc = new XmlDocument();
                xDoc.LoadXml(sInitialData);
                XmlElement xeRunMode = xDoc.DocumentElement.SelectSingleNode("RunMode") as XmlElement;
                AOLRunMode iRunMode = AOLRunMode.AOL_RUN_MODE_DEVELOPMENT;
                if (xeRunMode != null && !Enum.TryParse(xeRunMode.GetAttribute("Value"), out iRunMode))
                {
                    sErr = "Unknown run mode '" + xeRunMode.GetAttribute("Value") + "'.";
                    goto Cleanup;
                }
                m_RunMode = iRunMode;
                m_InitialData = sInitialData;
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
        Cleanup:
            if (sErr.Length > 0)
            {
                sErr += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
                throw new Exception(sErr);
            }
        }
        #endregion
    }
}
