using System;
using System.Reflection;
using Microsoft.Win32;

namespace AOLUtils
{
    /// <summary>Registry helpers (on Mono the registry is Mono's file-backed store).</summary>
    public static class RegUtils
    {
        /// <summary>The product's registry key of this internal version, relative to HKEY_LOCAL_MACHINE or HKEY_CURRENT_USER.</summary>
        public static string GetKeyPathAlbeDexInternalVersion()
        {
            return @"SOFTWARE\BelneLia\" + AppUtils.ProductName + @"\" + VersionHelper.InternalVersion;
        }

        /// <summary>
        /// The value sValueName of the key sKeyPath, read from HKEY_LOCAL_MACHINE, else from
        /// HKEY_CURRENT_USER. A missing key or value is an error.
        /// </summary>
        public static string GetRegValue(string sKeyPath, string sValueName, out string sValue)
        {
            string sErr = "";
            sValue = "";
            try
            {
                object oVal = null;
                foreach (RegistryKey xRoot in new RegistryKey[] { Registry.LocalMachine, Registry.CurrentUser })
                {
                    using (RegistryKey xKey = xRoot.OpenSubKey(sKeyPath ?? ""))
                    {
                        if (xKey != null) oVal = xKey.GetValue(sValueName);
                    }
                    if (oVal != null) break;
                }
                if (oVal == null)
                    sErr = "The registry value " + sValueName + " under " + sKeyPath + " was not found.";
                else
                    sValue = oVal.ToString();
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
}
