using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

namespace AOLUtils
{
    /// <summary>
    /// Reversible protection of formulas (and of the FT password). A protected formula is
    /// "PROTECTED:" followed by the cipher text that Encryption makes; its display form (Formula2)
    /// is "PROTECTED:" followed by one '*' per character. The cipher text is Base64 of a marker
    /// byte and the UTF-8 bytes of the text, each XORed with a fixed key byte.
    /// </summary>
    public static class EncryptUtils
    {
        #region Members
        /// <summary>The prefix of a protected formula.</summary>
        public const string ProtectedPrefix = "PROTECTED:";
        private const byte m_KeyByte = 0x5A;
        private const byte m_MarkerByte = 0xA5;
        private static readonly UTF8Encoding m_Utf8Strict = new UTF8Encoding(false, true);
        #endregion

        #region Protect and unprotect
        /// <summary>The cipher text of sPlain (without the "PROTECTED:" prefix, which the caller adds).</summary>
        public static string Encryption(string sPlain)
        {
            byte[] arrText = Encoding.UTF8.GetBytes(sPlain ?? "");
            byte[] arr = new byte[arrText.Length + 1];
            arr[0] = m_MarkerByte;
            for (int i = 0; i < arrText.Length; i++) arr[i + 1] = (byte)(arrText[i] ^ m_KeyByte);
            return Convert.ToBase64String(arr);
        }

        /// <summary>
        /// The plain text of a cipher text made by Encryption ("PROTECTED:" in front is allowed).
        /// A text that is not such a cipher text (for example a password stored in plain) comes back unchanged.
        /// </summary>
        public static string Decryption(string sCipher)
        {
            string sPlain;
            if (sCipher == null) return "";
            string s = isProtectedFormula(sCipher) ? sCipher.Substring(ProtectedPrefix.Length) : sCipher;
            return TryDecode(s, out sPlain) ? sPlain : sCipher;
        }

        /// <summary>Whether sFormula is in the protected form (starts with "PROTECTED:", case-blind).</summary>
        public static bool isProtectedFormula(string sFormula)
        {
            return sFormula != null && sFormula.StartsWith(ProtectedPrefix, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>The plain formula of a protected one; a formula that is not protected, or only a display form, comes back unchanged.</summary>
        public static string CyperToPlainStr(string sProtectedFormula)
        {
            string sPlain;
            if (!isProtectedFormula(sProtectedFormula)) return sProtectedFormula ?? "";
            return TryDecode(sProtectedFormula.Substring(ProtectedPrefix.Length), out sPlain) ? sPlain : sProtectedFormula;
        }

        /// <summary>The display form of a protected formula whose shown text is iLength characters long: "PROTECTED:" and iLength '*'.</summary>
        public static string CyperToDisplayStr(int iLength)
        {
            return ProtectedPrefix + new string('*', Math.Max(0, iLength));
        }

        private static bool TryDecode(string sCipher, out string sPlain)
        {
            sPlain = "";
            try
            {
                byte[] arr = Convert.FromBase64String(sCipher.Trim());
                if (arr.Length == 0 || arr[0] != m_MarkerByte) return false;
                byte[] arrText = new byte[arr.Length - 1];
                for (int i = 1; i < arr.Length; i++) arrText[i - 1] = (byte)(arr[i] ^ m_KeyByte);
                sPlain = m_Utf8Strict.GetString(arrText);
                return true;
            }
            catch (FormatException)
            {
                return false;
            }
            catch (ArgumentException)
            {
                return false;
            }
        }
        #endregion

        #region Formula conversion
        /// <summary>
        /// Converts a formula between its TID form ("[12]") and its tag-name form ("[FIC101.PV]"):
        /// sDirection "I2S" (TID to name) or "S2I" (name to TID). The tag list is dtTags (columns
        /// TagName and TID, e.g. "SELECT TagName, TID FROM Tags"); when dtTags is null the conversion
        /// is left to xTagGroup (the cached tags). A reference to an unknown tag is an error.
        /// </summary>
        public static string ConvertFormu2(string sDirection, TagGroup xTagGroup, ref DataTable dtTags, string sFormula, out string sOut)
        {
            string sErr = "";
            sOut = "";
            try
            {
                if (dtTags == null)
                {
                    if (xTagGroup == null)
                        sErr = "No tag list is given to convert the formula.";
                    else
                        sErr = xTagGroup.ConvertFormu(sDirection, sFormula, out sOut);
                    goto Done;
                }

                Dictionary<string, string> dicMap = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                bool bI2S = string.Equals(sDirection, "I2S", StringComparison.OrdinalIgnoreCase);
                if (!bI2S && !string.Equals(sDirection, "S2I", StringComparison.OrdinalIgnoreCase))
                {
                    sErr = "Unknown formula conversion " + sDirection + " (S2I or I2S expected).";
                    goto Done;
                }
                foreach (DataRow dr in dtTags.Rows)
                {
                    if (dr["TID"] == DBNull.Value || dr["TagName"] == DBNull.Value) continue;
                    string sTID = Convert.ToString(dr["TID"]);
                    string sName = Convert.ToString(dr["TagName"]);
                    if (bI2S) dicMap[sTID] = sName; else dicMap[sName] = sTID;
                }

                List<string> lstMissing = new List<string>();
                string sPattern = bI2S ? @"\[(\d+)\]" : @"\[([^\[\]]+)\]";
                sOut = Regex.Replace(sFormula ?? "", sPattern, m =>
                {
                    string sTo;
                    if (dicMap.TryGetValue(m.Groups[1].Value, out sTo)) return "[" + sTo + "]";
                    lstMissing.Add(m.Groups[1].Value);
                    return m.Value;
                });
                if (lstMissing.Count > 0)
                    sErr = string.Format(bI2S ? AOLLocalization.Properties.Resources.TagRecordForNotFound : AOLLocalization.Properties.Resources.FailedToRetrieveTagIDForTag,
                        string.Join(", ", lstMissing));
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
        #endregion
    }
}
