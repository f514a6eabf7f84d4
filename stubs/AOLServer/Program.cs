// Part of the stand-in for the project server (stubs/AOLServer): the console program. It publishes the
// server-wide object IAOLDCom over .NET Remoting TCP on 127.0.0.1 only.
//   mono AOLServer.exe [--port N] [--data DIR]
// Port: --port, else the AOLSERVER_PORT environment variable, else RemotingUtils.DefaultAOLServerPort.
// Data folder: --data, else AOLServerData beside the program. Its messages go to the console and to the service
// log, AOLService.log in the system work folder (AppContentBase.AOLSysWorkDir), which the client's Service Log shows.
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Serialization.Formatters;
using System.Threading;
using AOLUtils;
using BelneLia.AlbeDex.RemotingHelper;

namespace AOLServer
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            int iPort = RemotingUtils.GetAOLServerPort();
            string sDataDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AOLServerData");
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--port" && i + 1 < args.Length)
                {
                    if (!int.TryParse(args[++i], NumberStyles.Integer, CultureInfo.InvariantCulture, out iPort) || iPort <= 0 || iPort > 65535)
                    {
                        Log("Invalid port: " + args[i], true);
                        return 2;
                    }
                }
                else if (args[i] == "--data" && i + 1 < args.Length) sDataDir = Path.GetFullPath(args[++i]);
                else
                {
                    Log("Usage: AOLServer.exe [--port N] [--data DIR]", true);
                    return 2;
                }
            }

            string sErr = AOLSystemHelper.InitializeSchema();
            if (sErr.Length == 0) sErr = AOLServerSchema.Load();
            if (sErr.Length > 0)
            {
                Log(sErr, true);
                return 1;
            }

            AOLDCom xDCom = new AOLDCom(sDataDir);
            sErr = xDCom.Open();
            if (sErr.Length > 0)
            {
                Log(sErr, true);
                return 1;
            }

            IDictionary dicProps = new Hashtable();
            dicProps["name"] = "AOLServerTcp";
            dicProps["port"] = iPort;
            dicProps["bindTo"] = "127.0.0.1";
            dicProps["machineName"] = "127.0.0.1";
            BinaryServerFormatterSinkProvider xServerProvider = new BinaryServerFormatterSinkProvider();
            xServerProvider.TypeFilterLevel = TypeFilterLevel.Full;
            ChannelServices.RegisterChannel(new TcpChannel(dicProps, new BinaryClientFormatterSinkProvider(), xServerProvider), false);
            RemotingServices.Marshal(xDCom, RemotingUtils.AOLDComObjectUri, typeof(IAOLDCom));

            Log("AOLServer (stand-in) listening on tcp://127.0.0.1:" + iPort.ToString(CultureInfo.InvariantCulture) + "/" + RemotingUtils.AOLDComObjectUri + ", data in " + sDataDir);
            Console.Out.Flush();
            new ManualResetEvent(false).WaitOne();
            return 0;
        }

        /// <summary>Writes a message of the server to its console (an error to its error stream) and to the service log (FileNames.ServiceLogFileName) in the system work folder.</summary>
        private static void Log(string sMessage, bool bError = false)
        {
            (bError ? Console.Error : Console.Out).WriteLine(sMessage);
            try
            {
                Directory.CreateDirectory(AppContentBase.AOLSysWorkDir);
                File.AppendAllText(Path.Combine(AppContentBase.AOLSysWorkDir, FileNames.ServiceLogFileName), DateTime.Now.ToString("s", CultureInfo.InvariantCulture) + " " + sMessage + Environment.NewLine);
            }
            catch (Exception) { } // the console has it
        }
    }
}
