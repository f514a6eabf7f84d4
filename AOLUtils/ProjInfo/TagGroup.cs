/*
 * Caches rows of the Tags table as Tag records keyed by TID text, and lets callers list, look up,
 * convert and edit them. Every view setter goes through SetView, which merges a DataTable into the
 * cache, rebuilds the requested sort order, and then filters that order by a tag-type bitmask and
 * a name filter to give a ';'-separated TID list. TagType2 turns each record's type into one bit,
 * so a single mask can select several types at once. ConvertFormu rewrites bracketed tokens in a
 * formula between names and TIDs using the same cache. The public methods return errors as a
 * string instead of throwing, and turn a caught exception into its message plus stack trace.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using System.Text.RegularExpressions;

namespace AOLUtils
{
    /// <summary>A cached row of Tags, with the run-time values the data server or engine reported.</summary>
    public class Tag : ProjRecord
    {
        public int TID { get { return IntVal("TID"); } }
        public FieldValue TagName { get { return Fld("TagName"); } }
        public FieldValue TagType { get { return Fld("TagType"); } }
        /// <summary>The tag type as a bit of a type mask: type n is bit n-1 (types 1..7 give 1..64, all = 127).</summary>
        public short TagType2
        {
            // Worked example: TagType 3 gives 1 << 2 = 4, and TagType 1 gives 1. Any type from 1
            // to 15 fits in a short, because the largest is 1 << 14 = 16384.
            get
            {
                int i = IntVal("TagType");
                // A type of 0, a negative type or a type above 15 maps to 0, so (mask & 0) > 0 is
                // false and that tag passes no type filter.
                return (i >= 1 && i <= 15) ? (short)(1 << (i - 1)) : (short)0;
            }
        }
        public FieldValue Formula { get { return Fld("Formula"); } }
        public FieldValue InitTag { get { return Fld("InitTag"); } }
        public FieldValue SSOutputTag { get { return Fld("SSOutputTag"); } }
        public FieldValue AverageTag { get { return Fld("AverageTag"); } }
        public FieldValue OverrideTag { get { return Fld("OverrideTag"); } }
        public FieldValue CIMIODevice { get { return Fld("CIMIODevice"); } }
        public FieldValue ParameterName { get { return Fld("ParameterName"); } }
        public FieldValue SSTimeSpan { get { return Fld("SSTimeSpan"); } }
        public FieldValue AveragePeriod { get { return Fld("AveragePeriod"); } }
        public FieldValue InputBeforeCase1 { get { return Fld("InputBeforeCase1"); } }
        public FieldValue InputBeforeCase2 { get { return Fld("InputBeforeCase2"); } }
        public FieldValue OutputAfterCase1 { get { return Fld("OutputAfterCase1"); } }
        public FieldValue OutputAfterCase2 { get { return Fld("OutputAfterCase2"); } }
        public FieldValue OutputAfterFullCase { get { return Fld("OutputAfterFullCase"); } }

        #region Run-time values
        /// <summary>
        /// These run-time values are plain properties on the record object and are not read from
        /// the row through Fld.
        /// </summary>
        public double Value { get; set; }
        public short Quality { get; set; }
        public string AvgVal { get; set; }
        public string AvgQual { get; set; }
        public string SSDev { get; set; }
        public string SSIndicator { get; set; }
        public string SSQual { get; set; }
        public string CharVal { get; set; }
        public bool IsSet { get; set; }
        public bool HasRTInfoForDBrowser { get; set; }
        #endregion
    }

    /// <summary>The cached Tags, by TID text; the tag views merge their columns into the same records.</summary>
    public class TagGroup : RecordGroup<Tag>
    {
        /// <summary>
        /// These fields hold another tag's TID. AllTagLinks passes them to TagLinks as the first
        /// list and passes Formula separately in the second list.
        /// </summary>
        private static readonly string[] s_arrLinkFld = { "InitTag", "SSOutputTag", "AverageTag", "OverrideTag" };

        public TagGroup() : base("Tags", "Tags", "TID", "TagName")
        {
        }

        public Dictionary<string, Tag> dicTag { get { return m_dic; } }

        #region Views
        /// <summary>The TIDs of the order iOrder whose type bit is in iTagTypes and whose name matches sFilter.</summary>
        public string GetOrderEx(short iOrder, int iTagTypes, string sFilter, out string sTIDs)
        {
            string sErr = "";
            sTIDs = "";
            try
            {
                // Example: a mask of 5 (types 1 and 3) keeps a type-3 tag because 5 & 4 = 4, and
                // drops a type-2 tag because 5 & 2 = 0. Nothing is merged or rebuilt here, so
                // order iOrder must already have been built by an earlier view setter.
                sErr = OrderFiltered(iOrder, x => (iTagTypes & x.TagType2) > 0, sFilter, out sTIDs);
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
            return ProjRecord.Routine(sErr, MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// All eleven public view setters delegate here. Each passes its own MethodBase, so an
        /// error names the public routine and not SetView.
        /// </summary>
        private string SetView(short iOrder, int iTagTypes, string sFilter, bool[] arrChanged, DataTable dt, out string sTIDs, MethodBase xMethod)
        {
            string sErr = "";
            sTIDs = "";
            try
            {
                // The merge has to run before BuildOrder, so that the rebuilt order includes rows
                // dt has just added. BuildOrder in turn has to run before OrderFiltered reads that
                // order.
                Merge(dt, IsFullList(arrChanged));
                BuildOrder(iOrder);
                sErr = OrderFiltered(iOrder, x => (iTagTypes & x.TagType2) > 0, sFilter, out sTIDs);
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
            return ProjRecord.Routine(sErr, xMethod);
        }

        /// <summary>
        /// The first six setters take the mask as a short and the last five as an int. Both widen
        /// to SetView's int parameter with the same value.
        /// </summary>
        public string SetAllTagsSM(short iOrder, short iTagTypes, string sFilter, bool[] arrChanged, DataTable dt, out string sTIDs)
        { return SetView(iOrder, iTagTypes, sFilter, arrChanged, dt, out sTIDs, MethodBase.GetCurrentMethod()); }

        public string SetValid(short iOrder, short iTagTypes, string sFilter, bool[] arrChanged, DataTable dt, out string sTIDs)
        { return SetView(iOrder, iTagTypes, sFilter, arrChanged, dt, out sTIDs, MethodBase.GetCurrentMethod()); }

        public string SetSSD(short iOrder, short iTagTypes, string sFilter, bool[] arrChanged, DataTable dt, out string sTIDs)
        { return SetView(iOrder, iTagTypes, sFilter, arrChanged, dt, out sTIDs, MethodBase.GetCurrentMethod()); }

        public string SetInit(short iOrder, short iTagTypes, string sFilter, bool[] arrChanged, DataTable dt, out string sTIDs)
        { return SetView(iOrder, iTagTypes, sFilter, arrChanged, dt, out sTIDs, MethodBase.GetCurrentMethod()); }

        public string SetAverage(short iOrder, short iTagTypes, string sFilter, bool[] arrChanged, DataTable dt, out string sTIDs)
        { return SetView(iOrder, iTagTypes, sFilter, arrChanged, dt, out sTIDs, MethodBase.GetCurrentMethod()); }

        public string SetManual(short iOrder, short iTagTypes, string sFilter, bool[] arrChanged, DataTable dt, out string sTIDs)
        { return SetView(iOrder, iTagTypes, sFilter, arrChanged, dt, out sTIDs, MethodBase.GetCurrentMethod()); }

        public string SetTTLinks(short iOrder, int iTagTypes, string sFilter, bool[] arrChanged, DataTable dt, out string sTIDs)
        { return SetView(iOrder, iTagTypes, sFilter, arrChanged, dt, out sTIDs, MethodBase.GetCurrentMethod()); }

        public string SetTagAvgSSD(short iOrder, int iTagTypes, string sFilter, bool[] arrChanged, DataTable dt, out string sTIDs)
        { return SetView(iOrder, iTagTypes, sFilter, arrChanged, dt, out sTIDs, MethodBase.GetCurrentMethod()); }

        public string SetAvgSSDLimit(short iOrder, int iTagTypes, string sFilter, bool[] arrChanged, DataTable dt, out string sTIDs)
        { return SetView(iOrder, iTagTypes, sFilter, arrChanged, dt, out sTIDs, MethodBase.GetCurrentMethod()); }

        public string SetCimIODevice(short iOrder, int iTagTypes, string sFilter, bool[] arrChanged, DataTable dt, out string sTIDs)
        { return SetView(iOrder, iTagTypes, sFilter, arrChanged, dt, out sTIDs, MethodBase.GetCurrentMethod()); }

        public string SetTagParamLink(short iOrder, int iTagTypes, string sFilter, bool[] arrChanged, DataTable dt, out string sTIDs)
        { return SetView(iOrder, iTagTypes, sFilter, arrChanged, dt, out sTIDs, MethodBase.GetCurrentMethod()); }

        /// <summary>Takes the tag rows of dt; when the flags announce added/deleted tags, dt is the whole list.</summary>
        public string UpdateTagList(bool[] arrChanged, DataTable dt)
        {
            // MergeChanged receives this method's MethodBase itself, so it builds and returns the
            // error text on its own.
            return MergeChanged(dt, arrChanged, MethodBase.GetCurrentMethod());
        }

        /// <summary>Refills the tags from a text table (TID and TagName columns at least).</summary>
        public string SetTextTags(string sText)
        {
            // As with MergeChanged, ReplaceFromText is handed the current method so that its
            // errors name SetTextTags.
            return ReplaceFromText(sText, MethodBase.GetCurrentMethod());
        }

        public string SortTagListByName(out string sTIDs)
        {
            string sErr = "";
            sTIDs = "";
            try
            {
                // BuildNameOrder supplies the TID list in name order directly; no type or name
                // filter is applied here.
                sTIDs = BuildNameOrder();
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
            return ProjRecord.Routine(sErr, MethodBase.GetCurrentMethod());
        }

        /// <summary>The first TID in name order of a tag of the types iTagTypes whose name matches sFilter ("" if none).</summary>
        public string Get1stTID(string sFilter, short iTagTypes, out string sTID)
        {
            string sErr = "";
            sTID = "";
            try
            {
                string sTIDs;
                // This filters the name order by the same type-mask test as the views. If
                // OrderFiltered reports an error or matches nothing, sTID stays "".
                sErr = OrderFiltered(NameOrderIndex(), x => (iTagTypes & x.TagType2) > 0, sFilter, out sTIDs);
                // The first ';'-separated entry is the first match in name order. For example,
                // "17;4;9" gives "17".
                if (sErr.Length == 0 && sTIDs.Length > 0) sTID = sTIDs.Split(';')[0];
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
            return ProjRecord.Routine(sErr, MethodBase.GetCurrentMethod());
        }

        private short NameOrderIndex()
        {
            // The order index is looked up from the view name and the name field, so Get1stTID
            // always works on the name-sorted order.
            return AOLSystemHelper.GetOrderIndex(m_sView, m_sNameFld);
        }

        /// <summary>Drops the run-time values left on the tags.</summary>
        public void InvalidateRTInfoOrder()
        {
            // Only the two flags are cleared. Value, Quality and the string run-time values stay
            // on each record until something sets them again.
            foreach (Tag x in m_dic.Values)
            {
                x.HasRTInfoForDBrowser = false;
                x.IsSet = false;
            }
        }
        #endregion

        #region Lookups
        public bool NameExists(string sName)
        {
            return RecordByName(sName) != null;
        }

        /// <summary>
        /// TagExists performs the same lookup as NameExists and gives the same answer for every
        /// name.
        /// </summary>
        public bool TagExists(string sName)
        {
            return RecordByName(sName) != null;
        }

        /// <summary>sTID = the TID of the tag named sName, "" when there is none.</summary>
        public string GetTIDByName(string sName, out string sTID)
        {
            string sErr = "";
            sTID = "";
            try
            {
                // KeyByName gives "" for an unknown name; ConvertFormu relies on that same "" to
                // spot missing tags.
                sTID = KeyByName(sName);
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
            return ProjRecord.Routine(sErr, MethodBase.GetCurrentMethod());
        }

        /// <summary>sName = the name of tag sTID, "" when it is not cached.</summary>
        public string GetTagNameByTID(string sTID, out string sName)
        {
            string sErr = "";
            sName = "";
            try
            {
                sName = NameOf(sTID);
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
            return ProjRecord.Routine(sErr, MethodBase.GetCurrentMethod());
        }

        public string GetTagNameFromTID(string sTID)
        {
            // Unlike GetTagNameByTID, this has no try/catch, so any exception from NameOf reaches
            // the caller.
            return NameOf(sTID);
        }

        public string GetProp(string sTID, string sFieldName, out object xVal)
        {
            string sErr = "";
            xVal = null;
            try
            {
                Tag x;
                // The null check is needed because Dictionary.TryGetValue throws
                // ArgumentNullException on a null key; a null sTID becomes "" and is reported as
                // not found.
                if (!m_dic.TryGetValue(sTID ?? "", out x))
                    sErr = string.Format(AOLLocalization.Properties.Resources.TagRecordForNotFound, sTID);
                else
                    sErr = x.GetProp(sFieldName, out xVal);
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
            return ProjRecord.Routine(sErr, MethodBase.GetCurrentMethod());
        }

        /// <summary>sTagNameOut = the trimmed name; an error when it is blank or a tag has it already.</summary>
        public string ValidateTagName(string sTagName, out string sTagNameOut)
        {
            string sErr = "";
            sTagNameOut = "";
            try
            {
                // Null becomes "", and the name is trimmed before both checks. For example, "
                // Pump1 " is checked and returned as "Pump1", and all-blank input fails the length
                // test.
                string sName = (sTagName ?? "").Trim();
                if (sName.Length == 0)
                    sErr = "A tag name must not be blank.";
                else if (NameExists(sName))
                    sErr = string.Format(AOLLocalization.Properties.Resources.AlreadyExistsPleaseSpecifyADifferentName, sName);
                else
                    sTagNameOut = sName;
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
            return ProjRecord.Routine(sErr, MethodBase.GetCurrentMethod());
        }

        /// <summary>"[TID]" of every tag another tag refers to (init, SS output, average, override tag, formula).</summary>
        public string AllTagLinks(out string sLinks)
        {
            string sErr = "";
            sLinks = "";
            try
            {
                sLinks = TagLinks(s_arrLinkFld, new string[] { "Formula" });
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
            return ProjRecord.Routine(sErr, MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Converts a formula between tag names and TIDs: a tag is written "[name]" (S2I gives "[TID]")
        /// or "[TID]" (I2S gives "[name]").
        /// </summary>
        public string ConvertFormu(string sDirection, string sFormula, out string sOut)
        {
            string sErr = "";
            sOut = "";
            try
            {
                List<string> lstMissing = new List<string>();
                // The direction is compared ignoring case, so "s2i" and "S2I" both select
                // name-to-TID.
                if (string.Equals(sDirection, "S2I", StringComparison.OrdinalIgnoreCase))
                {
                    // A token is a bracket pair with no brackets inside it. Example: "[Flow A]*2"
                    // becomes "[17]*2" when Flow A has TID 17. An unknown name keeps its original
                    // token and is collected, so sOut is still filled even when an error is
                    // returned.
                    sOut = Regex.Replace(sFormula ?? "", @"\[([^\[\]]+)\]", m =>
                    {
                        string sTID = KeyByName(m.Groups[1].Value);
                        if (sTID.Length == 0) { lstMissing.Add(m.Groups[1].Value); return m.Value; }
                        return "[" + sTID + "]";
                    });
                    // Every missing name is reported at once, joined with ", ", and not only the
                    // first one.
                    if (lstMissing.Count > 0) sErr = string.Format(AOLLocalization.Properties.Resources.FailedToRetrieveTagIDForTag, string.Join(", ", lstMissing));
                }
                else if (string.Equals(sDirection, "I2S", StringComparison.OrdinalIgnoreCase))
                {
                    // Only tokens made entirely of digits are converted. "[17]" becomes "[Flow
                    // A]", while "[abc]" is left as is and is not counted as missing.
                    sOut = Regex.Replace(sFormula ?? "", @"\[(\d+)\]", m =>
                    {
                        Tag x;
                        if (!m_dic.TryGetValue(m.Groups[1].Value, out x)) { lstMissing.Add(m.Groups[1].Value); return m.Value; }
                        return "[" + x.TagName.GetStringValue() + "]";
                    });
                    if (lstMissing.Count > 0) sErr = string.Format(AOLLocalization.Properties.Resources.TagRecordForNotFound, string.Join(", ", lstMissing));
                }
                else
                {
                    // For an unknown direction, sOut stays "" and the formula is not copied
                    // through.
                    sErr = "Unknown formula conversion " + sDirection + " (S2I or I2S expected).";
                }
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
            return ProjRecord.Routine(sErr, MethodBase.GetCurrentMethod());
        }
        #endregion

        #region Edits
        /// <summary>Sets fields of tag sTID from the values written to the database (adds the tag when it is not cached).</summary>
        public string EditTag(string sTID, string[] arrFieldName, string[] arrValue)
        {
            string sErr = "";
            try
            {
                // arrFieldName and arrValue are parallel arrays, so the field at each index
                // receives the value at that index.
                EditFields(sTID, arrFieldName, arrValue);
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
            return ProjRecord.Routine(sErr, MethodBase.GetCurrentMethod());
        }

        public string RenameATag(string sTID, string sOldName, string sNewName)
        {
            string sErr = "";
            try
            {
                // The record is found by the sTID key, and RenameRecord's error text, if any, is
                // returned unchanged.
                sErr = RenameRecord(sTID, sNewName);
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
            return ProjRecord.Routine(sErr, MethodBase.GetCurrentMethod());
        }
        #endregion
    }
}
