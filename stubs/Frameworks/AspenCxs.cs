// Stand-in for the simulator case object of the maker's case library (BelneLia.AspenCxs), which no
// registry serves. It keeps the case file it was opened on and whether its window is shown; the
// simulator itself is not here, so a stand-in case file is a text file listing one block name a line.
using System;
using System.Collections.Generic;
using System.IO;

namespace BelneLia.AspenCxs
{
    /// <summary>
    /// An open simulator case: the case file, its folder and whether the simulator shows it.
    /// </summary>
    public class CxsCase
    {
        /// <summary>Full path of the open case file; "" when none is open.</summary>
        public string CasePath { get; private set; } = "";

        /// <summary>Whether the simulator window of the case is shown.</summary>
        public bool Visible { get; set; }

        /// <summary>Opens the case file at sPath; returns "" or the error.</summary>
        public string Open(string sPath)
        {
            if (!File.Exists(sPath))
                return "File does not exist: " + sPath;
            CasePath = Path.GetFullPath(sPath);
            return "";
        }

        /// <summary>The names of the blocks of the open case (the non-empty lines of the case file).</summary>
        public List<string> GetBlockNames()
        {
            var lst = new List<string>();
            if (CasePath.Length > 0)
                foreach (string sLine in File.ReadAllLines(CasePath))
                    if (sLine.Trim().Length > 0) lst.Add(sLine.Trim());
            return lst;
        }

        /// <summary>Closes the case; returns "".</summary>
        public string Close()
        {
            CasePath = "";
            Visible = false;
            return "";
        }
    }
}

// Namespaces of the case library that the code names only in using directives.
namespace BelneLia.AspenCxs.Common { internal static class NamespaceMarker { } }
namespace BelneLia.AspenCxs.Common.Unit { internal static class NamespaceMarker { } }
namespace BelneLia.AspenCxs.Script.Engine { internal static class NamespaceMarker { } }
namespace BelneLia.AspenCxs.Shell { internal static class NamespaceMarker { } }
