using System.Collections.Generic;
using BelneLia.AspenCxs;

namespace AOLUtils
{
    /// <summary>Helpers for Aspen Plus models open in a simulator case: their AI block configuration files.</summary>
    public static class APlusModelUtils
    {
        /// <summary>The AI block configuration files (full paths) of the Aspen Plus case xCase (see ConfigUtils).</summary>
        public static string CollectPathToAIBlockCfgXML(CxsCase xCase, out List<string> lstPath)
        {
            return ConfigUtils.CollectAIBlockCfgFiles(xCase, out lstPath);
        }

        /// <summary>The XML of each AI block configuration file of lstPath (relative paths taken from xCase's AI block folder).</summary>
        public static string GetAIBlockCfgXML(CxsCase xCase, List<string> lstPath, out List<string> lstXML)
        {
            return ConfigUtils.ReadAIBlockCfgFiles(xCase, lstPath, out lstXML);
        }
    }
}
