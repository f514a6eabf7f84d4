using System;
using System.Collections.Generic;
using System.Reflection;
using BelneLia.AspenCxs;

namespace AOLUtils
{
    /// <summary>Helpers for HYSYS models: AI block configuration files of an open case, and HYSYS EO (HEO) variables.</summary>
    public static class HYSYSModelUtils
    {
        /// <summary>The AI block configuration files (full paths) of the HYSYS case xCase (see ConfigUtils).</summary>
        public static string CollectPathToAIBlockCfgXML(CxsCase xCase, out List<string> lstPath)
        {
            return ConfigUtils.CollectAIBlockCfgFiles(xCase, out lstPath);
        }

        /// <summary>The XML of each AI block configuration file of lstPath (relative paths taken from xCase's AI block folder).</summary>
        public static string GetAIBlockCfgXML(CxsCase xCase, List<string> lstPath, out List<string> lstXML)
        {
            return ConfigUtils.ReadAIBlockCfgFiles(xCase, lstPath, out lstXML);
        }

        /// <summary>
        /// Whether sVarName is a variable of one of the HYSYS EO subflowsheets listed in sObjectList
        /// (names separated by ';' or ','): one of the parts of the variable's path (split at '.',
        /// '/', '\' and ':') is such a subflowsheet name (case-blind).
        /// </summary>
        public static string IsHEOVariable(string sVarName, string sObjectList, out bool bIsHEOVariable)
        {
            string sErr = "";
            bIsHEOVariable = false;
            try
            {
                HashSet<string> hsObject = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                foreach (string s in (sObjectList ?? "").Split(new char[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    if (s.Trim().Length > 0) hsObject.Add(s.Trim());
                }
                if (hsObject.Count == 0) goto Done;
                foreach (string sPart in (sVarName ?? "").Split(new char[] { '.', '/', '\\', ':' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    if (hsObject.Contains(sPart.Trim()))
                    {
                        bIsHEOVariable = true;
                        break;
                    }
                }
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
