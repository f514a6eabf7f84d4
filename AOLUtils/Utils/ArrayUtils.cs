using System;
using System.Collections.Generic;
using System.Reflection;

namespace AOLUtils
{
    /// <summary>Helpers for arrays, lists and dictionaries: copies, and releasing (clear, then null).</summary>
    public static class ArrayUtils
    {
        #region Copies
        /// <summary>Replaces the content of lst by the strings of arrIn (lst is created when null; a null arrIn empties it).</summary>
        public static string CopyStringArrayToStringList(string[] arrIn, ref List<string> lst)
        {
            string sErr = "";
            try
            {
                if (lst == null) lst = new List<string>();
                lst.Clear();
                if (arrIn != null) lst.AddRange(arrIn);
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
                sErr += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            }
            return sErr;
        }

        /// <summary>
        /// Copies arrSource[iFirst..iLast] (both included) into a new array arrCopy. arrSource must
        /// hold iSourceLength elements and 0 &lt;= iFirst &lt;= iLast &lt; iSourceLength.
        /// </summary>
        public static string CreateCopyArray(short[] arrSource, int iSourceLength, int iFirst, int iLast, out short[] arrCopy)
        {
            string sErr = "";
            arrCopy = null;
            try
            {
                if (arrSource == null || arrSource.Length < iSourceLength)
                {
                    sErr = "The source array holds " + (arrSource == null ? 0 : arrSource.Length).ToString() + " elements; " + iSourceLength.ToString() + " expected.";
                }
                else if (iFirst < 0 || iLast < iFirst || iLast >= iSourceLength)
                {
                    sErr = "The range " + iFirst.ToString() + ".." + iLast.ToString() + " is outside the array of " + iSourceLength.ToString() + " elements.";
                }
                else
                {
                    arrCopy = new short[iLast - iFirst + 1];
                    Array.Copy(arrSource, iFirst, arrCopy, 0, arrCopy.Length);
                }
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
            if (sErr.Length > 0)
                sErr += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            return sErr;
        }
        #endregion

        #region Release
        /// <summary>Clears lst and sets it to null.</summary>
        public static void NullAStringList(ref List<string> lst)
        {
            if (lst != null) lst.Clear();
            lst = null;
        }

        /// <summary>Clears lst and sets it to null.</summary>
        public static void NullAIntList(ref List<int> lst)
        {
            if (lst != null) lst.Clear();
            lst = null;
        }

        /// <summary>Clears dic and sets it to null.</summary>
        public static void NullAStringStringDictionary(ref Dictionary<string, string> dic)
        {
            if (dic != null) dic.Clear();
            dic = null;
        }
        #endregion
    }
}
