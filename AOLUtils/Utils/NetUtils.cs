/*
 * Decides whether a server name refers to the machine the code runs on, using a helper that
 * reports this machine's host name in short or full form. IsLocalHost tries the cheap tests first
 * (empty, ".", "localhost", a loopback literal), then compares the name with the short and full
 * names from GetLocalHostName and the machine name, and last, for an IP literal, with this
 * machine's resolved addresses. Both methods return an error text that is empty on success and
 * give their answer through an out parameter.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;

namespace AOLUtils
{
    /// <summary>Network helpers: the name of this machine, and whether a server name means this machine.</summary>
    public static class NetUtils
    {
        /// <summary>
        /// The host name of this machine: the short name (no domain part) when bShortName, else the
        /// full DNS name when it can be resolved.
        /// </summary>
        public static string GetLocalHostName(out string sHostName, bool bShortName)
        {
            string sErr = "";
            sHostName = "";
            try
            {
                string sName = Dns.GetHostName();
                // When DNS returns no name, the machine name from the environment is used instead.
                if (string.IsNullOrEmpty(sName)) sName = Environment.MachineName;
                if (bShortName)
                {
                    int iPos = sName.IndexOf('.');
                    // The cut happens only when a dot is past the first character:
                    // "db01.corp.local" gives "db01", while a name with no dot, or one that starts
                    // with '.', is kept whole.
                    sHostName = iPos > 0 ? sName.Substring(0, iPos) : sName;
                }
                else
                {
                    try
                    {
                        // An unresolvable name does not fail the call; the SocketException falls
                        // back to the unresolved name, so the full form can equal the short one.
                        sHostName = Dns.GetHostEntry(sName).HostName;
                    }
                    catch (SocketException)
                    {
                        sHostName = sName;
                    }
                }
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
                sErr += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }
            return sErr;
        }

        /// <summary>
        /// Whether sServerName names this machine: empty, ".", "localhost", a loopback address, this
        /// machine's name (short or full, case-blind) or one of its addresses.
        /// </summary>
        public static string IsLocalHost(string sServerName, out bool bIsLocalHost)
        {
            string sErr = "";
            bIsLocalHost = false;
            try
            {
                string sName = (sServerName ?? "").Trim();
                if (sName.Length == 0 || sName == "." || sName.Equals("localhost", StringComparison.OrdinalIgnoreCase))
                {
                    bIsLocalHost = true;
                    goto Done;
                }

                IPAddress xAddress;
                // xAddress keeps its parsed value even when it is not loopback, and it is compared
                // with this machine's addresses further down; it is null when sName is not an IP
                // literal.
                if (IPAddress.TryParse(sName, out xAddress) && IPAddress.IsLoopback(xAddress))
                {
                    bIsLocalHost = true;
                    goto Done;
                }

                string sShort, sFull;
                // If either name lookup fails, the method ends with that error and bIsLocalHost
                // stays false.
                if ((sErr = GetLocalHostName(out sShort, true)).Length > 0) goto Done;
                if ((sErr = GetLocalHostName(out sFull, false)).Length > 0) goto Done;
                if (sName.Equals(sShort, StringComparison.OrdinalIgnoreCase) || sName.Equals(sFull, StringComparison.OrdinalIgnoreCase)
                    || sName.Equals(Environment.MachineName, StringComparison.OrdinalIgnoreCase))
                {
                    bIsLocalHost = true;
                    goto Done;
                }

                if (xAddress != null)
                {
                    try
                    {
                        // A failed DNS lookup of this machine's addresses is swallowed, leaving
                        // bIsLocalHost false with no error text.
                        foreach (IPAddress xLocal in Dns.GetHostAddresses(Dns.GetHostName()))
                        {
                            if (xLocal.Equals(xAddress))
                            {
                                bIsLocalHost = true;
                                break;
                            }
                        }
                    }
                    catch (SocketException)
                    {
                    }
                }
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
        // Every exit passes here, including the early matches, so the routine line is added once;
        // an error from GetLocalHostName already carries its own routine line and gets this one
        // added after it.
        Done:
            if (sErr.Length > 0)
                sErr += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            return sErr;
        }
    }
}
