using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

namespace AOLUtils
{
    /// <summary>
    /// String helpers: name filters (wildcards * and ?) as Regex and SQL LIKE patterns, quoting,
    /// fixed-width formatting and the keys and folder names built from names.
    /// </summary>
    public static class StringUtils
    {
        #region Keys and names
        /// <summary>The key of a table field, "TABLE_FIELD" (upper case), as the time stamp keys are written.</summary>
        public static string GetKey(string sTableName, string sFieldName)
        {
            return (sTableName ?? "").ToUpper() + "_" + (sFieldName ?? "").ToUpper();
        }

        /// <summary>
        /// The folder of a model under OnLine: the model (file) name with the dot of the extension
        /// and any character a folder name cannot hold replaced by '_', e.g. "Column 1.bkp" gives "Column 1_bkp".
        /// </summary>
        public static string ModelNameToModelFolderName(string sModelName, out string sModelFolderName)
        {
            string sErr = "";
            sModelFolderName = "";
            try
            {
                string sName = (sModelName ?? "").Trim();
                if (sName.Length == 0)
                {
                    sErr = "The model name is empty.";
                    goto Done;
                }
                StringBuilder sb = new StringBuilder(sName.Length);
                char[] arrInvalid = Path.GetInvalidFileNameChars();
                foreach (char c in sName)
                {
                    sb.Append(c == '.' || c == '\\' || c == '/' || c == ':' || Array.IndexOf(arrInvalid, c) >= 0 ? '_' : c);
                }
                sModelFolderName = sb.ToString();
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

        /// <summary>A name as stored (double quotes held as AOLConstants.DoubleQuoteReplacement) turned back into its shown form.</summary>
        public static string FromADOReadyString(string sIn)
        {
            if (string.IsNullOrEmpty(sIn)) return sIn ?? "";
            return sIn.Replace(AOLConstants.DoubleQuoteReplacement, "\"");
        }
        #endregion

        #region Quotes and formatting
        /// <summary>sIn between double quotes.</summary>
        public static string AddDoubleQuoteToLeftAndRight(string sIn)
        {
            return "\"" + (sIn ?? "") + "\"";
        }

        /// <summary>Removes the double quotes that enclose s (both ends), if it is enclosed.</summary>
        public static void RemoveDoubleQuoteForAString(ref string s)
        {
            if (s != null && s.Length >= 2 && s[0] == '"' && s[s.Length - 1] == '"')
                s = s.Substring(1, s.Length - 2);
        }

        /// <summary>
        /// sIn padded with spaces to iWidth characters, left-justified (spaces on the right) when
        /// bLeftJustify, else right-justified. A longer text is kept whole.
        /// </summary>
        public static string AOLFormatStr(string sIn, int iWidth, bool bLeftJustify)
        {
            string s = sIn ?? "";
            if (iWidth <= 0) return s;
            return bLeftJustify ? s.PadRight(iWidth) : s.PadLeft(iWidth);
        }
        #endregion

        #region Name filters
        /// <summary>
        /// Turns a name filter (wildcards * = any run of characters, ? = one character, matched
        /// against the whole name) into a Regex pattern; an empty filter matches everything.
        /// </summary>
        public static string FilterToPattern(string sFilter, out string sPattern)
        {
            string sErr = "";
            sPattern = "";
            try
            {
                string sFormatted = GetFormattedFilter(sFilter);
                StringBuilder sb = new StringBuilder("^");
                foreach (char c in sFormatted)
                {
                    if (c == '*') sb.Append(".*");
                    else if (c == '?') sb.Append('.');
                    else sb.Append(Regex.Escape(c.ToString()));
                }
                sb.Append('$');
                sPattern = sb.ToString();
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
                sErr += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }
            return sErr;
        }

        /// <summary>The filter in its generic form: trimmed, "*" when empty, runs of '*' folded into one.</summary>
        public static string GetFormattedFilter(string sFilter)
        {
            string s = (sFilter ?? "").Trim();
            if (s.Length == 0) return "*";
            while (s.Contains("**")) s = s.Replace("**", "*");
            return s;
        }

        /// <summary>
        /// A generic filter (from GetFormattedFilter) as a SQL LIKE pattern: * becomes %, ? becomes _.
        /// The result is not quoted; the caller doubles single quotes for the literal.
        /// </summary>
        public static string FormatedGenericFilterToDBFilter(string sGenericFilter)
        {
            if (sGenericFilter == null) return null;
            return sGenericFilter.Replace('*', '%').Replace('?', '_');
        }
        #endregion
    }
}
