using System;
using System.Collections;
using System.Configuration;
using System.Globalization;
using System.Reflection;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Serialization.Formatters;
using AOLUtils;

namespace BelneLia.AlbeDex.RemotingHelper
{
    /// <summary>
    /// Reaching the objects a project server publishes over .NET Remoting TCP. The server publishes its
    /// IAOLDCom as AOLDComObjectUri on the port GetAOLServerPort gives.
    /// </summary>
    public static class RemotingUtils
    {
        #region Names shared with the server
        /// <summary>The object URI of the server-wide IAOLDCom object.</summary>
        public const string AOLDComObjectUri = "AOLDCom";
        /// <summary>The app setting (appSettings) that holds the server's port.</summary>
        public const string AOLServerPortSetting = "AOLServerPort";
        /// <summary>The environment variable that holds the server's port when the app setting is missing.</summary>
        public const string AOLServerPortEnvironmentVariable = "AOLSERVER_PORT";
        public const int DefaultAOLServerPort = 8087;
        #endregion

        private static readonly object m_xLock = new object();
        private static bool m_bChannelRegistered;

        /// <summary>
        /// The server's port: the app setting AOLServerPort, else the environment variable
        /// AOLSERVER_PORT, else DefaultAOLServerPort.
        /// </summary>
        public static int GetAOLServerPort()
        {
            int iPort;
            string sPort = ConfigurationManager.AppSettings[AOLServerPortSetting];
            if (string.IsNullOrEmpty(sPort)) sPort = Environment.GetEnvironmentVariable(AOLServerPortEnvironmentVariable);
            if (!string.IsNullOrEmpty(sPort) && int.TryParse(sPort.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out iPort) && iPort > 0 && iPort < 65536)
                return iPort;
            return DefaultAOLServerPort;
        }

        /// <summary>
        /// theDCom = the IAOLDCom object of server sServerName; an error when the server does not answer.
        /// </summary>
        public static string GetDComObjectOnServer(string sServerName, out IAOLDCom theDCom)
        {
            string sErr = "";
            theDCom = null;
            try
            {
                if (string.IsNullOrEmpty(sServerName) || sServerName.Trim().Length == 0)
                {
                    sErr = "No server name was given.";
                    goto Done;
                }

                RegisterChannel();

                // This machine's own names reach its server through the loopback name.
                bool bLocal;
                if (NetUtils.IsLocalHost(sServerName.Trim(), out bLocal).Length == 0 && bLocal)
                    sServerName = "localhost";

                string sUrl = "tcp://" + sServerName.Trim() + ":" + GetAOLServerPort().ToString(CultureInfo.InvariantCulture) + "/" + AOLDComObjectUri;
                IAOLDCom xDCom = (IAOLDCom)Activator.GetObject(typeof(IAOLDCom), sUrl);
                try
                {
                    // the first round trip tells whether the server answers
                    bool bLoaded = xDCom.Loaded;
                }
                catch (Exception exConnect)
                {
                    sErr = string.Format(AOLLocalization.Properties.Resources.ErrorEncounteredWhileConnectingToServer, sServerName)
                        + "\r\n" + sUrl + ": " + exConnect.Message;
                    goto Done;
                }
                theDCom = xDCom;
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
        Done:
            if (sErr.Length > 0)
                sErr += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            return sErr;
        }

        /// <summary>
        /// Registers, once per process, the TCP channel the client talks through. It also listens (on a
        /// port the system picks) so that the server can call back the objects the client hands it
        /// (CallBackAgent, AOLClientForEngine).
        /// </summary>
        private static void RegisterChannel()
        {
            lock (m_xLock)
            {
                if (m_bChannelRegistered) return;

                IDictionary dicProps = new Hashtable();
                dicProps["name"] = "AOLClientTcp";
                dicProps["port"] = 0;
                BinaryServerFormatterSinkProvider xServerProvider = new BinaryServerFormatterSinkProvider();
                xServerProvider.TypeFilterLevel = TypeFilterLevel.Full;
                BinaryClientFormatterSinkProvider xClientProvider = new BinaryClientFormatterSinkProvider();
                ChannelServices.RegisterChannel(new TcpChannel(dicProps, xClientProvider, xServerProvider), false);
                m_bChannelRegistered = true;
            }
        }
    }
}
