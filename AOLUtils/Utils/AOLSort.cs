/*
 * Sorts a string array in place by Shell sort and moves a parallel int array in step, so the ints
 * show where each string came from. Problems come back as the returned message, which is empty on
 * success; exceptions are caught into that message too.
 */
using System;
using System.Reflection;

namespace AOLUtils
{
    /// <summary>Sorting helpers.</summary>
    public static class AOLSort
    {
        /// <summary>
        /// Shell sort of arrStrings (ascending, compared with eComparison); every move of a string
        /// moves the element of arrIndex at the same position, so arrIndex[k] ends up beside the
        /// k-th smallest string. Both arrays must have the same length.
        /// </summary>
        public static string ShellSortStrings(ref string[] arrStrings, ref int[] arrIndex, StringComparison eComparison)
        {
            string sErr = "";
            try
            {
                if (arrStrings == null || arrIndex == null)
                {
                    sErr = "The arrays to sort must not be null.";
                }
                else if (arrStrings.Length != arrIndex.Length)
                {
                    sErr = "The string array (" + arrStrings.Length.ToString() + ") and the index array (" + arrIndex.Length.ToString() + ") differ in length.";
                }
                else
                {
                    int n = arrStrings.Length;
                    // The gaps run 1, 4, 13, 40…; for n = 20 the loop stops at 13, giving passes
                    // at gaps 13, 4 and 1. The last pass, at gap 1, is a plain insertion sort,
                    // which leaves the array fully ordered.
                    int iGap = 1;
                    while (iGap < n / 3) iGap = 3 * iGap + 1;
                    for (; iGap >= 1; iGap /= 3)
                    {
                        for (int i = iGap; i < n; i++)
                        {
                            // Holds the element and its index, because the shifts below overwrite
                            // position i.
                            string s = arrStrings[i];
                            int iIdx = arrIndex[i];
                            int j = i;
                            // With n = 0 or 1 nothing runs and the arrays stay as they are.
                            while (j >= iGap && string.Compare(arrStrings[j - iGap], s, eComparison) > 0)
                            {
                                arrStrings[j] = arrStrings[j - iGap];
                                arrIndex[j] = arrIndex[j - iGap];
                                j -= iGap;
                            }
                            arrStrings[j] = s;
                            arrIndex[j] = iIdx;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
            // The routine name is added only on error, so an empty return still means success.
            if (sErr.Length > 0)
                sErr += "\r\nRoutine=" + MethodBase.GetCurrentMethod().ReflectedType.Name + "." + MethodBase.GetCurrentMethod().ToString();
            return sErr;
        }
    }
}
