using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;

namespace AOLUtils
{
    /// <summary>A cached row of Sections.</summary>
    public class Sections : ProjRecord
    {
        public int ID { get { return IntVal("ID"); } }
        public FieldValue Name { get { return Fld("Name"); } }
        public FieldValue SwitchTag { get { return Fld("SwitchTag"); } }
        public FieldValue SolutionSSD { get { return Fld("SolutionSSD"); } }
        public FieldValue RampSSD { get { return Fld("RampSSD"); } }
    }

    /// <summary>The cached Sections, by ID text.</summary>
    public class SectionsGroup : RecordGroup<Sections>
    {
        public SectionsGroup() : base("Sections", "Sections", "ID", "Name")
        {
        }

        public Dictionary<string, Sections> dicSections { get { return m_dic; } }

        /// <summary>Refills the sections from the whole Sections table.</summary>
        public string SetSections(DataTable dt)
        {
            return Replace(dt);
        }

        public bool NameExists(string sName)
        {
            return RecordByName(sName) != null;
        }

        /// <summary>The ID of section sName (case-blind), 0 when there is none.</summary>
        public int GetIDByName(string sName)
        {
            Sections x = RecordByName(sName);
            return x == null ? 0 : x.ID;
        }

        /// <summary>sName = the name of section iID, "" when it is not cached.</summary>
        public string GetNameByID(int iID, out string sName)
        {
            string sErr = "";
            sName = "";
            try
            {
                sName = NameOf(iID.ToString());
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
            return ProjRecord.Routine(sErr, MethodBase.GetCurrentMethod());
        }

        /// <summary>The section names, sorted.</summary>
        public string GetSectionNameList(out string[] arrName)
        {
            string sErr = "";
            arrName = null;
            try
            {
                List<Sections> lst = m_dic.Values.ToList();
                lst.Sort((a, b) => CompareBy(a, b, m_sNameFld));
                arrName = lst.Select(x => x.Name.GetStringValue()).ToArray();
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
            return ProjRecord.Routine(sErr, MethodBase.GetCurrentMethod());
        }

        /// <summary>Removes section iID from the cache; an error when it is not cached.</summary>
        public string RemoveSection(int iID)
        {
            string sErr = "";
            try
            {
                if (m_dic.Remove(iID.ToString())) Changed(true);
                else sErr = m_sTable + " record " + iID.ToString() + " is not in the cache.";
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
            return ProjRecord.Routine(sErr, MethodBase.GetCurrentMethod());
        }

        public string RenameASection(string sID, string sNewName)
        {
            string sErr = "";
            try
            {
                sErr = RenameRecord(sID, sNewName);
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
            return ProjRecord.Routine(sErr, MethodBase.GetCurrentMethod());
        }
    }

    /// <summary>A cached row of SigTIDs: a signal and the tag it writes.</summary>
    public class SigTIDs : ProjRecord
    {
        public string SigName { get { return StrVal("SigName"); } }
        public FieldValue TID { get { return Fld("TID"); } }
        public FieldValue Description { get { return Fld("Description"); } }
        public bool IsOutput { get { return Fld("IsOutput").GetBoolValue(); } }
    }

    /// <summary>The cached SigTIDs, by signal name; enumerated in signal name order.</summary>
    public class SigTIDsGroup : RecordGroup<SigTIDs>
    {
        public SigTIDsGroup() : base("SigTIDs", "SigTIDs", "SigName", "SigName")
        {
        }

        public Dictionary<string, SigTIDs> dicSigTIDs { get { return m_dic; } }

        /// <summary>Refills the signals from the whole SigTIDs table.</summary>
        public string SetSigTIDs(DataTable dt)
        {
            return Replace(dt, true);
        }

        /// <summary>TID text -> signal name, for the signals that have a tag.</summary>
        public string GetSignalTIDNameDictionary(out Dictionary<string, string> dicTIDSigName)
        {
            string sErr = "";
            dicTIDSigName = null;
            try
            {
                Dictionary<string, string> dic = new Dictionary<string, string>();
                foreach (SigTIDs x in m_dic.Values)
                {
                    int iTID = x.TID.GetIntValue();
                    if (iTID > 0 && !dic.ContainsKey(iTID.ToString())) dic.Add(iTID.ToString(), x.m_sKey);
                }
                dicTIDSigName = dic;
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
            return ProjRecord.Routine(sErr, MethodBase.GetCurrentMethod());
        }

        /// <summary>"[TID]" of every tag a signal writes.</summary>
        public string AllTagLinks(out string sLinks)
        {
            string sErr = "";
            sLinks = "";
            try
            {
                sLinks = TagLinks(new string[] { "TID" }, new string[0]);
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }
            return ProjRecord.Routine(sErr, MethodBase.GetCurrentMethod());
        }
    }

    /// <summary>A cached row of SigTIDMIDs: a signal of a model and the tag it writes.</summary>
    public class SigTIDMID : ProjRecord
    {
        public int AutoID { get { return IntVal("AutoID"); } }
        public int MIDB { get { return IntVal("MID"); } }
        public string SigName { get { return StrVal("SigName"); } }
        public FieldValue TID { get { return Fld("TID"); } }
        public FieldValue Description { get { return Fld("Description"); } }
    }

    /// <summary>The cached SigTIDMIDs, by AutoID text; enumerated in signal name order.</summary>
    public class SigTIDMIDsGroup : RecordGroup<SigTIDMID>
    {
        public SigTIDMIDsGroup() : base("SigTIDMIDs", "SigTIDMIDs", "AutoID", "SigName")
        {
        }

        public Dictionary<string, SigTIDMID> dicSigTIDMID { get { return m_dic; } }

        /// <summary>Refills the model signals from the whole SigTIDMIDs table.</summary>
        public string SetSigTIDMIDs(DataTable dt)
        {
            return Replace(dt, true);
        }
    }
}
