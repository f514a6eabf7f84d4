/*
 * Holds runtime state for the Windows client as static flags, counters and lookup tables that
 * every WinAppContent instance shares, plus two instance helpers. ConnectToSSD takes the project's
 * SSD object into m_TheDataServer. GetRTButtonAttr reads one property of a runtime button. Both
 * helpers report failure by returning an error string that ends with the routine name, and an
 * empty string means success. The explicit IWinAppContent members pass through to the base class.
 */
using System;
using System.Reflection;
using System.IO.Pipes;
using System.Security.Principal;

using System.Collections.Generic;
using System.Threading;

using AOLUtils;

namespace AlbeDex.WindowsClientAppContent
{
	public partial class WinAppContent : ClientAppContent, IWinAppContent
	{
        public static bool m_OpenUGuiFolder = false;
        public static bool m_ShouldConnectToEngine = false;

        /// <summary>
        /// Starts true, so ConnectToSSD assigns nothing until a caller sets this to false.
        /// </summary>
        public static bool m_IsDisconnectingFromProject = true;
        public static bool m_SSDLoaded = false;
        public static bool m_SSDRunning = false;
        public static bool m_EngLoaded = false;
        public static bool m_EngRunning = false;
        public static bool m_ReconnectToEngine = false;
        public static bool m_UnitTypeChangeInProgress = false;
        public static int m_APOWNstartup = 0;
        public static bool m_RefrshPages = true;

		public static Dictionary<string, LastRunInfo> m_dicLastRunInfo = new Dictionary<string, LastRunInfo>(); 

		public static bool m_FormulaEditingInProgress = false;
		public static bool m_ChangeSSTimtSpanInProgress = false;
		public static bool m_ChangeMeasDelayInProgress = false;
        public static bool m_CheckOutForEdit = false;
        public static bool m_SaveWhenDisconnectFromEngine = true;

		/// <summary>
		/// we need CxtContent object to be created in dll class to get eventhandler working, 
		/// but we can not create a WinAppContent object there because we need to set 
		/// thisAppContent.m_aolWinView and thisAppContent.m_aolExec which can only be created in exe WinAppContent class, 
		/// we need a object from client of dll.
		/// </summary>
		public static object WinAppContentObjForOldUI = null;

		/// <summary>
		/// Keys can come from NextControlPanelID.
		/// </summary>
		public static Dictionary<int, IAOLControlPanel> m_dicControlPanel = new Dictionary<int, IAOLControlPanel>();
        private static int m_NextControlPanelID = 0;

		public static string ScreenSubjectKey = "";
		public static string AOLConfigurationScreenFactory = "AOLConfigurationScreenFactory";
		public static string AOLRunTimeScreenFactory = "AOLRunTimeScreenFactory";

        //For SSD Timer
		public static bool m_TimerForPullingInfoFromAOLProjectInUse = false;
		public static bool m_TimerForUpdatingRTUFormDataInUse = false;
		public static bool[] m_arrDataServerFlag = new bool[1];
		/// <summary>
		/// Sized by AOLConstants.Index_DS_Data_Count.
		/// </summary>
		public static float[] m_arrSignalValue = new float[AOLConstants.Index_DS_Data_Count];
		public static string m_SecondsSinceLastResolve = "";

        private static bool m_UGUILoaded = false;

		public string ConnectToSSD()
		{
			string sError = "";
			try
			{
                // Assigns only when no data server is held yet, so later calls keep the first
                // object. During a disconnect the field stays as it is.
                if (m_IsDisconnectingFromProject == false && m_TheDataServer == null) // prevent creating TheDataServerObject when user pressing disconnect button
					m_TheDataServer = theAOLProject.SSD;
			}
			catch (Exception ex)
			{
				sError = ex.Message + "\r\n" + ex.StackTrace;
			}
			// For example, a thrown exception returns its message and stack trace followed by
			// "Routine=WinAppContent.System.String ConnectToSSD()".
			if (sError.Length > 0)
				sError = sError + "\r\nRoutine=" + MethodInfo.GetCurrentMethod().ReflectedType.Name + "." + MethodInfo.GetCurrentMethod().ToString();
			return sError;
		}

        public static int NextControlPanelID
        {
            get 
            {
                // Each read of the getter increments the counter before returning it, so the first
                // read gives 1 and the next gives 2.
                m_NextControlPanelID = m_NextControlPanelID + 1;
                return m_NextControlPanelID;
            }
        }

        public static bool UGUILoaded
        {
            get { return m_UGUILoaded; }
            set { m_UGUILoaded = value; }
        }

		#region "Page Save and Restore Information"

		/// <summary>
		/// Reachable only through an IWinAppContent reference.
		/// </summary>
		string AOLUtils.IWinAppContent.AOLServerName
		{
			get { return base.AOLServerName; }
			set { base.AOLServerName = value; }
		}

		string AOLUtils.IWinAppContent.Pw
		{
			get { return base.Pw; }
			set { base.Pw = value; }
		}

		bool AOLUtils.IWinAppContent.IsLocalServer
		{
			get { return base.IsLocalServer; }
		}
		#endregion

		public string GetRTButtonAttr(string sAttrName, int iButtonID, out string sAttrVal)
		{
			string sError = "";
			// Set first so the out value is defined even when the lookup throws.
			sAttrVal = "";
			try
			{
				object oValue;
				// The button is found by the ID's decimal string. An unknown ID throws, and the
				// catch turns that into the returned error text.
				sError = m_RTProjInfo.theButtonDisplayGroup.dicButtonDisplay[iButtonID.ToString()].GetProp(sAttrName, out oValue);
				if (sError.Length == 0)
				{ 
					// A null property value becomes an empty string, so a successful call never
					// returns a null sAttrVal.
					if (oValue == null) 
						sAttrVal = "";
					else 
						sAttrVal = oValue.ToString();
				}
			}
			catch (Exception ex)
			{
				sError = ex.Message + "\r\n" + ex.StackTrace;
			}
			if (sError.Length > 0)
				sError = sError + "\r\nRoutine=" + MethodInfo.GetCurrentMethod().ReflectedType.Name + "." + MethodInfo.GetCurrentMethod().ToString();
			return sError;
		}
	}                                          
}
