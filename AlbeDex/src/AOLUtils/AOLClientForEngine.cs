/*
 * Receives calls from the engine on the client side. Because the class derives from
 * MarshalByRefObject, a remote caller holds a proxy, and its calls run here against the shared
 * AOLGUIUtils.theWinAppContent state. The methods hand work to that state: the message queue, the
 * main window, and the runtime-info load and save helpers. Each string-returning method catches
 * exceptions inside its try block and reports through its return value. That value is empty on
 * success; otherwise it holds the message, the stack trace and the routine name.
 */
using System;
using System.Collections;
using System.Windows;
using System.Runtime.CompilerServices;
using System.Runtime.Remoting.Lifetime;
using System.Reflection;

using BelneLia.AlbeDex.AOLControls;
using AOLUtils;

namespace AOLUtils
{
    /// <summary>
    /// AOLClientForEngine is a class designed for  sending message to Client (Console) from engine.
    /// </summary>
	public class AOLClientForEngine : MarshalByRefObject, IAOLClientForEngine
	{
    	private string m_ClientID;
        /// <summary>
        /// Client ID from client configuration file
        /// </summary>
        public string ClientID
        {
            get
            {
                return m_ClientID;
            }
            set
            {
                m_ClientID = value;
            }
        }
       
        private string m_ClientName;
        /// <summary>
        /// Client name from client configuration file
        /// </summary>
        public string ClientName
        {
            get
            {
                return m_ClientName;
            }
            set
            {
                m_ClientName = value;
            }
        }

        private bool m_Interactive; 
        /// <summary>
        /// Whether there's user to interact with this client(Console)
        /// </summary>
        public bool Interactive
        {
            get
            {
                return m_Interactive;
            }
            set
            {
                m_Interactive = value;
            }
        }
       
        private short m_SaveAfterRun ;
        /// <summary>
        /// Save after run for the client
        /// </summary>
        public short SaveAfterRun
        {
            get
            {
				return m_SaveAfterRun;
            }
            set
            {
                m_SaveAfterRun = value;
            }
        }
        
        /// <summary>
        /// Read from the shared content on each access rather than stored, so it reflects m_PID at
        /// the moment of the call.
        /// </summary>
        public int PID 
        {
            get { return AOLGUIUtils.theWinAppContent.m_PID; }            
        }

        public string MessageToConsole(string sMessage)
        {
            string sResult = "";

            try
            {
                // Only enqueues. The message is displayed later by whatever drains m_MessageQueue,
                // so an empty result means queued, not shown.
                AOLGUIUtils.theWinAppContent.m_MessageQueue.Enqueue(sMessage);
            }
            catch (Exception excep1)
            {
               sResult= excep1.Message + "\r\n" + excep1.StackTrace;
            }
            
			if (sResult.Length > 0)
			{
				// Appends the failing routine, e.g. "\r\nRoutine=AOLClientForEngine.System.String
				// MessageToConsole(System.String)", since MethodBase.ToString gives the full
				// signature.
				sResult += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name 
					 + "." +MethodBase.GetCurrentMethod().ToString();
			}
                    
            return sResult;
        }

        public string UnloadRTGUI() 
        {
            string sResult = "";

            try
            {
                // CloseRTForms runs first and its returned text doubles as the error. Saving
                // happens only when that text is empty, so a failed close leaves the runtime info
                // unsaved and its text is returned.
                sResult = AOLGUIUtils.theWinAppContent.m_AOLMainWindow.CloseRTForms(true);

                if (sResult.Length == 0)
                {
                    sResult = AOLGUIUtils.Save_RunTimeInfo(true);
                }
            }
            catch (Exception excep1)
            {
                sResult = excep1.Message + "\r\n" + excep1.StackTrace;
            }

			if (sResult.Length > 0)
			{
				sResult += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name 
                     + "." + MethodBase.GetCurrentMethod().ToString();
			}
            
            return sResult;
        }

        public string LoadRTGUI() 
        {
            string sResult = "";

            try
            {
                // Load_RunTimeInfo's text is passed through as the result; an empty string means
                // success.
                sResult = AOLGUIUtils.Load_RunTimeInfo(true);
            }
            catch (Exception excep1)
            {
                sResult = excep1.Message + "\r\n" + excep1.StackTrace;
            }

            if (sResult.Length > 0)
			{
				sResult += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name 
                    + "." + MethodBase.GetCurrentMethod().ToString();
			}
            
            return sResult;
        }

        public string DataReady(out bool bConfirmed)
        {
            string sResult = "";

            // to guerentee call back if user click ok before timeout, should be previous to COM call
            bConfirmed = true;

            try
            {
                // Without an engine reference, nothing is started and an empty string is returned,
                // with bConfirmed still true.
                if (AOLGUIUtils.theWinAppContent.m_TheEngine != null)
                {
                    AOLGUIUtils.theWinAppContent.m_AOLMainWindow.StartTimerForUpdatingRTUFormData();
                }
            }
            catch (Exception excep1)
            {
                sResult = excep1.Message + "\r\n" + excep1.StackTrace;
            }

            if (sResult.Length > 0)
			{
				sResult += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name
					 + "." + MethodBase.GetCurrentMethod().ToString();
			}

            return sResult;
        }


        public string EngineError(string sErrorMessage, short iAction)
        {
            string sResult = "";

            try
            {
                AOLGUIUtils.NonModalMsgBox(sErrorMessage);

                // Both static flags are cleared before DisconnectFromEngineEx runs, so they
                // already read false while the disconnect proceeds.
                AlbeDex.WindowsClientAppContent.WinAppContent.m_ReconnectToEngine = false;
                AlbeDex.WindowsClientAppContent.WinAppContent.m_ShouldConnectToEngine = false;

                AOLGUIUtils.theWinAppContent.m_AOLMainWindow.DisconnectFromEngineEx(true) ;
            }
            catch (Exception excep1)
            {
                sResult = excep1.Message + "\r\n" + excep1.StackTrace;
            }

			if (sResult.Length > 0)
			{
				sResult += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name
					 + "." + MethodBase.GetCurrentMethod().ToString();
			}
            
            return sResult;
        }

        public void StillAlife()
        {
            try
            {
                
            }
            catch (Exception )
            {
                
            }
        }
    }
}
