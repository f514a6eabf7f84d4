using System;
using System.Reflection;

namespace AOLUtils
{
    /// <summary>Helpers for the names of variables.</summary>
    public static class NameUtils
    {
        /// <summary>
        /// Removes the prefix of a variable name in place. The prefix is the leading part up to and
        /// including the first ':' when that ':' comes before any path separator ('.', '/', '\'),
        /// e.g. "EO:BLOCKS.B1.TEMP" gives "BLOCKS.B1.TEMP" and the prefix "EO:". A name without a
        /// prefix is left as it is and sPrefix is "".
        /// </summary>
        public static string RemoveVarPrefix(ref string sVarName, ref string sPrefix)
        {
            string sErr = "";
            sPrefix = "";
            try
            {
                if (string.IsNullOrEmpty(sVarName)) goto Done;
                int iColon = sVarName.IndexOf(':');
                if (iColon <= 0) goto Done;
                int iSep = sVarName.IndexOfAny(new char[] { '.', '/', '\\' });
                if (iSep >= 0 && iSep < iColon) goto Done;
                sPrefix = sVarName.Substring(0, iColon + 1);
                sVarName = sVarName.Substring(iColon + 1);
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
                sErr += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }
        Done:
            return sErr;
        }
    }
}
