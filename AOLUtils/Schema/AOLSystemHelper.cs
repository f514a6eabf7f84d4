using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml;

namespace AOLUtils
{
    /// <summary>
    /// The project schema (tables, fields, data types, defaults, UserEntered flags), the client's configuration
    /// time stamps (one per cached key: a table, or a table field / view column "TABLE_FIELD", or an event such as
    /// "TAG_ADDED"), the sort order indexes of the views and the column widths of the GUI.
    /// A time stamp of -1 means "not loaded": the server never hands out -1, so the next compare reloads.
    /// </summary>
    public static class AOLSystemHelper
    {
        #region Schema
        /// <summary>The tables of the schema file, keyed by upper-case table name.</summary>
        public static Dictionary<string, AOLTableInfo> dicAOLTableInfo = new Dictionary<string, AOLTableInfo>();

        /// <summary>Logical name of the embedded schema file.</summary>
        private const string SchemaResourceName = "AOLUtils.Schema.AOLProjectSchema.xml";

        /// <summary>A field of the schema file: beyond AOLFieldInfo its ADO type, default (as written and as a value), key and identity marks.</summary>
        public class SchemaField
        {
            public string Name;
            public string AdoType;
            public short DataType;
            public string Default;
            public object DefaultValue;
            public bool Key;
            public bool Identity;
        }

        /// <summary>A table of the schema file: its name, its database ("project" or "settings") and its fields in file order.</summary>
        public class SchemaTable
        {
            public string Name;
            public string DbKind;
            public List<SchemaField> Fields = new List<SchemaField>();
        }

        /// <summary>The tables of the schema file, in file order.</summary>
        public static List<SchemaTable> SchemaTables { get; private set; } = new List<SchemaTable>();

        // "TABLE.FIELD" (upper case) -> field data
        private static Dictionary<string, SchemaField> m_dicSchemaField = new Dictionary<string, SchemaField>();
        // upper-case table names in file order
        private static List<string> m_lstTableU = new List<string>();

        /// <summary>
        /// Loads the embedded schema file into dicAOLTableInfo and builds the time stamp key table from it.
        /// </summary>
        public static string InitializeSchema()
        {
            string sErr = "";
            try
            {
                XmlDocument xDoc = new XmlDocument();
                using (Stream xStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(SchemaResourceName))
                {
                    if (xStream == null)
                    {
                        sErr = "Embedded resource " + SchemaResourceName + " not found.";
                        goto finished;
                    }
                    xDoc.Load(xStream);
                }

                Dictionary<string, AOLTableInfo> dicTable = new Dictionary<string, AOLTableInfo>();
                Dictionary<string, SchemaField> dicField = new Dictionary<string, SchemaField>();
                List<string> lstTableU = new List<string>();
                List<SchemaTable> lstSchemaTable = new List<SchemaTable>();
                foreach (XmlNode xTableNode in xDoc.DocumentElement.SelectNodes("Table"))
                {
                    string sTable = xTableNode.Attributes["name"].Value;
                    string sTableU = sTable.ToUpper();
                    SchemaTable xSchemaTable = new SchemaTable();
                    xSchemaTable.Name = sTable;
                    xSchemaTable.DbKind = xTableNode.Attributes["db"] == null ? "project" : xTableNode.Attributes["db"].Value;
                    AOLTableInfo xTable = new AOLTableInfo();
                    xTable.Name = sTable;
                    xTable.dicAOLFieldInfo = new Dictionary<string, AOLFieldInfo>();
                    foreach (XmlNode xFieldNode in xTableNode.SelectNodes("Field"))
                    {
                        string sField = xFieldNode.Attributes["name"].Value;
                        short nType;
                        sErr = AdoTypeToAOLDataType(xFieldNode.Attributes["type"].Value, out nType);
                        if (sErr.Length > 0)
                        {
                            sErr = sTable + "." + sField + ": " + sErr;
                            goto finished;
                        }
                        XmlAttribute xDefault = xFieldNode.Attributes["default"];
                        SchemaField xField = new SchemaField();
                        xField.Name = sField;
                        xField.AdoType = xFieldNode.Attributes["type"].Value;
                        xField.DataType = nType;
                        xField.Default = xDefault == null ? null : xDefault.Value;
                        xField.DefaultValue = xDefault == null ? null : DefaultToValue(nType, xDefault.Value);
                        xField.Key = xFieldNode.Attributes["key"] != null && xFieldNode.Attributes["key"].Value == "true";
                        xField.Identity = xFieldNode.Attributes["identity"] != null && xFieldNode.Attributes["identity"].Value == "true";
                        xSchemaTable.Fields.Add(xField);

                        AOLFieldInfo xFieldInfo = new AOLFieldInfo();
                        xFieldInfo.AttributeName = sField;
                        xFieldInfo.DataTypeID = nType;
                        xTable.dicAOLFieldInfo[sField.ToUpper()] = xFieldInfo;
                        dicField[sTableU + "." + sField.ToUpper()] = xField;
                    }
                    dicTable[sTableU] = xTable;
                    lstTableU.Add(sTableU);
                    lstSchemaTable.Add(xSchemaTable);
                }

                dicAOLTableInfo = dicTable;
                m_dicSchemaField = dicField;
                m_lstTableU = lstTableU;
                SchemaTables = lstSchemaTable;

                BuildCfgTimeStampKeys();
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }

        finished:
            if (sErr.Length > 0)
            {
                sErr += "\r\nRoutine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().ToString();
            }
            return sErr;
        }

        /// <summary>The schema's field sFieldName of sTableName (case-blind); null when the schema has none.</summary>
        public static SchemaField GetSchemaField(string sTableName, string sFieldName)
        {
            SchemaField xField;
            return FindField(sTableName, sFieldName, out xField).Length == 0 ? xField : null;
        }

        /// <summary>xField = the schema's field sFieldName of sTableName (case-blind); an error when the schema has none.</summary>
        private static string FindField(string sTableName, string sFieldName, out SchemaField xField)
        {
            if (m_dicSchemaField.TryGetValue((sTableName ?? "").ToUpper() + "." + (sFieldName ?? "").ToUpper(), out xField))
                return "";
            return "Field " + sFieldName + " is not in table " + sTableName + " of the project schema.";
        }

        /// <summary>The AOL data type code of a field (AOLDataTypeEnum); an error when the table or field is not in the schema.</summary>
        public static string GetAOLDataType(string sTableName, string sFieldName, out short nAOLDataType)
        {
            string sErr = "";
            nAOLDataType = 0;
            try
            {
                SchemaField xField;
                if ((sErr = FindField(sTableName, sFieldName, out xField)).Length > 0) goto finished;
                nAOLDataType = xField.DataType;
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }

        finished:
            if (sErr.Length > 0)
            {
                sErr += "\r\nRoutine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().ToString();
            }
            return sErr;
        }

        /// <summary>
        /// The default value the schema gives a field, boxed as the field's type (Boolean, Int16, Int32, Single,
        /// Double, String); null when the field has no default.
        /// </summary>
        public static string GetFldDefault(string sTableName, string sFieldName, out object objDefault)
        {
            string sErr = "";
            objDefault = null;
            try
            {
                SchemaField xField;
                if ((sErr = FindField(sTableName, sFieldName, out xField)).Length > 0) goto finished;
                objDefault = xField.DefaultValue;
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }

        finished:
            if (sErr.Length > 0)
            {
                sErr += "\r\nRoutine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().ToString();
            }
            return sErr;
        }

        /// <summary>True when the table has the flag column &lt;field&gt;UserEntered for the field.</summary>
        public static bool HasUserEnteredFlag(string sTableName, string sFieldName)
        {
            return m_dicSchemaField.ContainsKey((sTableName ?? "").ToUpper() + "." + (sFieldName ?? "").ToUpper() + "USERENTERED");
        }

        /// <summary>Maps the ADO type name of the schema file to the AOL data type code.</summary>
        private static string AdoTypeToAOLDataType(string sAdoType, out short nType)
        {
            nType = 0;
            switch (sAdoType)
            {
                case "adBoolean": nType = (short)AOLDataTypeEnum.ttBoolean; break;
                case "adSmallInt": nType = (short)AOLDataTypeEnum.ttInt16; break;
                case "adInteger": nType = (short)AOLDataTypeEnum.ttInt32; break;
                case "adSingle": nType = (short)AOLDataTypeEnum.ttSingle; break;
                case "adDouble": nType = (short)AOLDataTypeEnum.ttDouble; break;
                case "adVarChar": nType = (short)AOLDataTypeEnum.ttAnsiString; break;
                case "adVarWChar": nType = (short)AOLDataTypeEnum.ttAnsiShortString; break;
                default: return "Unknown data type " + sAdoType + ".";
            }
            return "";
        }

        /// <summary>The default text of the schema file as a value of the field's type.</summary>
        private static object DefaultToValue(short nType, string sDefault)
        {
            if (nType == (short)AOLDataTypeEnum.ttBoolean) return sDefault != "0";
            if (nType == (short)AOLDataTypeEnum.ttInt16) return Int16.Parse(sDefault, CultureInfo.InvariantCulture);
            if (nType == (short)AOLDataTypeEnum.ttInt32) return Int32.Parse(sDefault, CultureInfo.InvariantCulture);
            if (nType == (short)AOLDataTypeEnum.ttSingle) return Single.Parse(sDefault, CultureInfo.InvariantCulture);
            if (nType == (short)AOLDataTypeEnum.ttDouble) return Double.Parse(sDefault, CultureInfo.InvariantCulture);
            return sDefault;
        }
        #endregion

        #region Configuration time stamp keys
        /// <summary>
        /// The tables that carry one time stamp for the whole table, in the order the server returns them
        /// from IAOLConfig.GetWholeTables.
        /// </summary>
        public static string[] TablesWithSingleTimestamp = new string[]
        {
            "BUTTONCONDDISP", "LABELCONDDISP", "LABELDISPLAY", "BUTTONDISPLAY", "BUTTONMODEL", "GRIDCOLUMN",
            "GRIDCONDDISP", "GRIDDISPLAY", "GRIDROW", "IMAGECONDDISP", "IMAGEDISPLAY", "TAGDISPLAY",
            "TAGLABELCONDDISP", "TAGUNITSCONDDISP", "TAGVALUECONDDISP", "CASESCRIPTS", "JOURNALS",
            "READSUPSCRIPTS", "SIGTIDS", "SIGTIDMIDS", "XFILES"
        };

        /// <summary>
        /// The keys that are not "TABLE_FIELD" of a schema table: single-stamp tables, record added / deleted events,
        /// view columns and server lists. The key table is this list followed by "TABLE_FIELD" for every field of
        /// every other table of the schema, in file order; a key's index is its position.
        /// </summary>
        public static readonly string[] CfgTimeStampKeys = new string[]
        {
            // tables with a single time stamp (TablesWithSingleTimestamp, then the others)
            "BUTTONCONDDISP", "LABELCONDDISP", "LABELDISPLAY", "BUTTONDISPLAY", "BUTTONMODEL", "GRIDCOLUMN",
            "GRIDCONDDISP", "GRIDDISPLAY", "GRIDROW", "IMAGECONDDISP", "IMAGEDISPLAY", "TAGDISPLAY",
            "TAGLABELCONDDISP", "TAGUNITSCONDDISP", "TAGVALUECONDDISP", "CASESCRIPTS", "JOURNALS",
            "READSUPSCRIPTS", "SIGTIDS", "SIGTIDMIDS", "XFILES", "SECTIONS", "UNITS",
            // records added / deleted
            "TAG_ADDED", "TAG_DELETED", "VARIABLE_ADDED", "VARIABLE_DELETED", "MODEL_ADDED", "MODEL_DELETED",
            "FORM_ADDED", "FORM_DELETED", "RUNSEQUENCE_ADDED", "RUNSEQUENCE_DELETED", "RESULTSET_ADDED", "RESULTSET_DELETED",
            "RESULTSPLOT_ADDED", "RESULTSPLOT_DELETED", "DCRUN_ADDED", "DCRUN_DELETED", "SNAPSHOT_ADDED", "SNAPSHOT_DELETED",
            "MODELRUNINPUT_ADDED", "MODELRUNINPUT_DELETED", "CLEANUPSPEC_ADDED", "CLEANUPSPEC_DELETED",
            "GRIDVIEW_ADDED", "GRIDVIEW_DELETED", "BADDATASLICE_ADDED", "BADDATASLICE_DELETED",
            "BADDATASLICETAG_ADDED", "BADDATASLICETAG_DELETED", "PATTERN_ADDED", "PATTERN_DELETED",
            "PATTERNTAG_ADDED", "PATTERNTAG_DELETED", "PATTERNMATCH_ADDED", "PATTERNMATCH_DELETED",
            "TRAININGOBJECT_ADDED", "TRAININGOBJECT_DELETED", "TRAININGOBJTAG_ADDED", "TRAININGOBJTAG_DELETED",
            "TRAINEDVAR_ADDED", "TRAINEDVAR_DELETED", "NNLAYER_ADDED", "NNLAYER_DELETED",
            "TRAININGRESULT_ADDED", "TRAININGRESULT_DELETED",
            // view columns that are not table fields
            "TAGS_PHYSICALTYPEDISPLAYNAME", "VARIABLES_PHYSICALTYPEDISPLAYNAME",
            // lists kept by the server
            "DEVICE_LIST"
        };

        /// <summary>Keys that share the time stamp of another key (a physical type change is a units change).</summary>
        private static readonly Dictionary<string, string> m_dicCfgTimeStampKeyAlias = new Dictionary<string, string>
        {
            { "UNITSTYPES", "UNITS" }
        };

        // the key table: key -> index, and index -> key
        private static Dictionary<string, short> m_dicCfgTimeStampIndex = new Dictionary<string, short>();
        private static List<string> m_lstCfgTimeStampKey = new List<string>();

        /// <summary>The client's time stamps, by index.</summary>
        private static double[] m_arrCfgTimeStamp = new double[0];

        /// <summary>Keys (and indices) of the form list: added, deleted, then the Forms fields.</summary>
        private static readonly string[] m_arrFormsKeys = new string[]
        {
            "FORM_ADDED", "FORM_DELETED", "FORMS_FORMNAME", "FORMS_DESCRIPTION", "FORMS_BACKCOLOR",
            "FORMS_LEFT", "FORMS_TOP", "FORMS_WIDTH", "FORMS_HEIGHT", "FORMS_WINDOWSTATE"
        };
        public static short[] m_arrFormsCfgTimeStampIndex = new short[0];

        /// <summary>Indices of TablesWithSingleTimestamp, in that order.</summary>
        public static short[] m_arrModelsCfgTimeStampIndex = new short[0];

        /// <summary>Keys (and indices) of the run sequences, in the order of RunSequencesTimeStampFieldIdx.</summary>
        private static readonly string[] m_arrRunSequencesKeys = new string[]
        {
            "RUNSEQUENCE_ADDED", "RUNSEQUENCE_DELETED", "RUNSEQUENCES_NAME", "RUNSEQUENCES_MID", "RUNSEQUENCES_ORDER"
        };
        public static short[] m_arrRunSequencesCfgTimeStampIndex = new short[0];

        /// <summary>Keys of the model list.</summary>
        private static readonly string[] m_arrModelListKeys = new string[]
        {
            "MODEL_ADDED", "MODEL_DELETED", "MODELS_MODELNAME", "MODELS_MODELPATH", "MODELS_ONLINEPATH",
            "MODELS_HISTORYROOT", "MODELS_DESCRIPTION", "MODELS_RUNORDER", "MODELS_APRUNTYPE"
        };

        /// <summary>Keys of the models' tag links.</summary>
        private static readonly string[] m_arrModelTagLinkKeys = new string[]
        {
            "MODEL_ADDED", "MODEL_DELETED", "MODELS_MODELNAME", "MODELS_WATCHDOG", "MODELS_PRERUNCONDITION",
            "MODELS_DATEOFLASTSUCCESSFULRUN", "MODELS_TIMEOFLASTSUCCESSFULRUN", "MODELS_TAGTORESETAFTERSUCCRUN", "MODELS_MODELRUNSTATUS"
        };

        /// <summary>Keys of the tag list.</summary>
        private static readonly string[] m_arrTagListKeys = new string[]
        {
            "TAG_ADDED", "TAG_DELETED", "TAGS_TAGNAME", "TAGS_DESCRIPTION", "TAGS_TAGTYPE", "TAGS_SSOUTPUTTAG", "TAGS_AVERAGETAG"
        };

        /// <summary>Keys of the variables' source tag links.</summary>
        private static readonly string[] m_arrVarSourceTagLinkKeys = new string[]
        {
            "VARIABLE_ADDED", "VARIABLE_DELETED", "VARIABLES_NAME", "VARIABLES_SOURCETAG", "VARIABLES_ALTSOURCETAG",
            "VARIABLES_SOURCETAGTYPE", "VARIABLES_VARIABLETYPE", "VARIABLES_MID"
        };

        /// <summary>Builds the key table from CfgTimeStampKeys and the schema, and the index arrays of the lists.</summary>
        private static void BuildCfgTimeStampKeys()
        {
            Dictionary<string, short> dicIndex = new Dictionary<string, short>();
            List<string> lstKey = new List<string>();
            foreach (string sKey in CfgTimeStampKeys)
            {
                dicIndex[sKey] = (short)lstKey.Count;
                lstKey.Add(sKey);
            }
            foreach (string sTableU in m_lstTableU)
            {
                if (dicIndex.ContainsKey(sTableU) || m_dicCfgTimeStampKeyAlias.ContainsKey(sTableU)) continue;
                foreach (string sFieldU in dicAOLTableInfo[sTableU].dicAOLFieldInfo.Keys)
                {
                    string sKey = sTableU + "_" + sFieldU;
                    if (dicIndex.ContainsKey(sKey)) continue;
                    dicIndex[sKey] = (short)lstKey.Count;
                    lstKey.Add(sKey);
                }
            }
            m_dicCfgTimeStampIndex = dicIndex;
            m_lstCfgTimeStampKey = lstKey;

            if (m_arrCfgTimeStamp.Length != lstKey.Count)
            {
                double[] arrOld = m_arrCfgTimeStamp;
                m_arrCfgTimeStamp = new double[lstKey.Count];
                for (int i = 0; i < m_arrCfgTimeStamp.Length; i++)
                    m_arrCfgTimeStamp[i] = i < arrOld.Length ? arrOld[i] : -1;
            }

            m_arrFormsCfgTimeStampIndex = KeysToIndices(m_arrFormsKeys);
            m_arrModelsCfgTimeStampIndex = KeysToIndices(TablesWithSingleTimestamp);
            m_arrRunSequencesCfgTimeStampIndex = KeysToIndices(m_arrRunSequencesKeys);
        }

        private static short[] KeysToIndices(string[] arrKey)
        {
            short[] arrIndex = new short[arrKey.Length];
            for (int i = 0; i < arrKey.Length; i++) arrIndex[i] = GetCfgTimeStampIndex(arrKey[i]);
            return arrIndex;
        }

        /// <summary>
        /// The time stamp index of a key (case-blind). A "TABLE_FIELD" key of a single-stamp table gives the
        /// table's index; an unknown key gives -1.
        /// </summary>
        public static short GetCfgTimeStampIndex(string sKey)
        {
            string sKeyU = (sKey ?? "").ToUpper();
            string sAlias;
            short nIndex;
            if (m_dicCfgTimeStampKeyAlias.TryGetValue(sKeyU, out sAlias)) sKeyU = sAlias;
            if (m_dicCfgTimeStampIndex.TryGetValue(sKeyU, out nIndex)) return nIndex;

            int iPos = sKeyU.IndexOf('_');
            if (iPos > 0)
            {
                string sTableU = sKeyU.Substring(0, iPos);
                if (m_dicCfgTimeStampKeyAlias.TryGetValue(sTableU, out sAlias)) sTableU = sAlias;
                if (m_dicCfgTimeStampIndex.TryGetValue(sTableU, out nIndex)) return nIndex;
            }
            return -1;
        }

        /// <summary>The key of an index ("" for an index outside the table).</summary>
        public static string GetCfgTimeStampKey(short nIndex)
        {
            return (nIndex >= 0 && nIndex < m_lstCfgTimeStampKey.Count) ? m_lstCfgTimeStampKey[nIndex] : "";
        }

        /// <summary>The indices of keys; arrIndex is made as long as arrKey.</summary>
        public static string GetCfgTimeStampIndicesByKeyArray(string[] arrKey, ref short[] arrIndex)
        {
            string sErr = "";
            try
            {
                if (arrIndex == null || arrIndex.Length != arrKey.Length) arrIndex = new short[arrKey.Length];
                for (int i = 0; i < arrKey.Length; i++) arrIndex[i] = GetCfgTimeStampIndex(arrKey[i]);
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
                sErr += "\r\nRoutine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().ToString();
            }
            return sErr;
        }
        #endregion

        #region Configuration time stamps
        /// <summary>Sets every time stamp to -1 (not loaded).</summary>
        public static void InitializeCfgTimeStamp()
        {
            m_arrCfgTimeStamp = new double[m_lstCfgTimeStampKey.Count];
            ResetCfgTimeStamp(-1);
        }

        /// <summary>Sets every time stamp to iValue.</summary>
        public static void ResetCfgTimeStamp(int iValue)
        {
            for (int i = 0; i < m_arrCfgTimeStamp.Length; i++) m_arrCfgTimeStamp[i] = iValue;
        }

        /// <summary>The client's time stamp of an index; -1 for an index outside the table.</summary>
        public static double GetCfgTimeStampByIndex(short nIndex)
        {
            return (nIndex >= 0 && nIndex < m_arrCfgTimeStamp.Length) ? m_arrCfgTimeStamp[nIndex] : -1;
        }

        /// <summary>Sets the client's time stamp of an index; an index outside the table is ignored.</summary>
        public static void SetCfgTimeStampByIndex(short nIndex, double dTimeStamp)
        {
            if (nIndex >= 0 && nIndex < m_arrCfgTimeStamp.Length) m_arrCfgTimeStamp[nIndex] = dTimeStamp;
        }

        /// <summary>Sets the client's time stamp of a key.</summary>
        public static void SetCfgTimeStampByKeyU(string sKeyU, int iTimeStamp)
        {
            SetCfgTimeStampByIndex(GetCfgTimeStampIndex(sKeyU), iTimeStamp);
        }

        /// <summary>The client's time stamps of indices; arrTimeStamp is made as long as arrIndex.</summary>
        public static string GetCfgTimeStampsByIndices(short[] arrIndex, ref double[] arrTimeStamp)
        {
            string sErr = "";
            try
            {
                if (arrTimeStamp == null || arrTimeStamp.Length != arrIndex.Length) arrTimeStamp = new double[arrIndex.Length];
                for (int i = 0; i < arrIndex.Length; i++) arrTimeStamp[i] = GetCfgTimeStampByIndex(arrIndex[i]);
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
                sErr += "\r\nRoutine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().ToString();
            }
            return sErr;
        }

        /// <summary>
        /// For keys: their indices, the client's time stamps (to hand to the server, which returns its own in
        /// the same array) and the changed flags, all false until SetChangedArray compares.
        /// </summary>
        public static string GetIndexTimestampChangedArraysByKeyArray(string[] arrKey, out short[] arrIndex, out double[] arrTimeStamp, out bool[] arrChanged)
        {
            string sErr = "";
            arrIndex = null;
            arrTimeStamp = null;
            arrChanged = null;
            try
            {
                sErr = GetCfgTimeStampIndicesByKeyArray(arrKey, ref arrIndex);
                if (sErr.Length > 0) goto finished;
                sErr = GetCfgTimeStampsByIndices(arrIndex, ref arrTimeStamp);
                if (sErr.Length > 0) goto finished;
                arrChanged = new bool[arrKey.Length];
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }

        finished:
            if (sErr.Length > 0)
            {
                sErr += "\r\nRoutine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().ToString();
            }
            return sErr;
        }

        /// <summary>The arrays of the model list.</summary>
        public static string GetArraysForModelList(out short[] arrIndex, out double[] arrTimeStamp, out bool[] arrChanged)
        {
            return GetIndexTimestampChangedArraysByKeyArray(m_arrModelListKeys, out arrIndex, out arrTimeStamp, out arrChanged);
        }

        /// <summary>The arrays of the models' tag links.</summary>
        public static string GetArrayForModelTagLinkList(out short[] arrIndex, out double[] arrTimeStamp, out bool[] arrChanged)
        {
            return GetIndexTimestampChangedArraysByKeyArray(m_arrModelTagLinkKeys, out arrIndex, out arrTimeStamp, out arrChanged);
        }

        /// <summary>The arrays of the tag list.</summary>
        public static string GetArraysForTagList(out short[] arrIndex, out double[] arrTimeStamp, out bool[] arrChanged)
        {
            return GetIndexTimestampChangedArraysByKeyArray(m_arrTagListKeys, out arrIndex, out arrTimeStamp, out arrChanged);
        }

        /// <summary>The keys of the variables' source tag links.</summary>
        public static string GetKeyArrayForVarSourceTagLink(out string[] arrKey)
        {
            arrKey = (string[])m_arrVarSourceTagLinkKeys.Clone();
            return "";
        }

        /// <summary>The keys of the variable-tag links: added, deleted, name, the link fields of garrVTLinkFldName[1..], type, model.</summary>
        public static string GetKeyArrayForVTLink(out string[] arrKey)
        {
            string sErr = "";
            arrKey = null;
            try
            {
                List<string> lstKey = new List<string> { "VARIABLE_ADDED", "VARIABLE_DELETED", "VARIABLES_NAME" };
                for (int i = 1; i < AOLConstants.garrVTLinkFldName.Length; i++)
                {
                    if (!string.IsNullOrEmpty(AOLConstants.garrVTLinkFldName[i])) lstKey.Add("VARIABLES_" + AOLConstants.garrVTLinkFldName[i].ToUpper());
                }
                lstKey.Add("VARIABLES_VARIABLETYPE");
                lstKey.Add("VARIABLES_MID");
                arrKey = lstKey.ToArray();
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
                sErr += "\r\nRoutine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().ToString();
            }
            return sErr;
        }

        /// <summary>
        /// Compares the time stamps the server returned (arrTimeStamp) with the client's: arrChanged[i] is true
        /// where they differ, or where the index is unknown.
        /// </summary>
        public static string SetChangedArray(short[] arrIndex, double[] arrTimeStamp, ref bool[] arrChanged)
        {
            string sErr = "";
            try
            {
                if (arrIndex == null || arrTimeStamp == null) goto finished;
                if (arrChanged == null || arrChanged.Length != arrIndex.Length) arrChanged = new bool[arrIndex.Length];
                for (int i = 0; i < arrIndex.Length; i++)
                {
                    arrChanged[i] = arrIndex[i] < 0 || i >= arrTimeStamp.Length || arrTimeStamp[i] != GetCfgTimeStampByIndex(arrIndex[i]);
                }
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }

        finished:
            if (sErr.Length > 0)
            {
                sErr += "\r\nRoutine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().ToString();
            }
            return sErr;
        }

        /// <summary>Keeps the server's time stamps where arrChanged is set.</summary>
        public static string UpdateTimestamsByChangedArray(short[] arrIndex, double[] arrTimeStamp, bool[] arrChanged)
        {
            string sErr = "";
            try
            {
                if (arrIndex == null || arrTimeStamp == null || arrChanged == null) goto finished;
                for (int i = 0; i < arrIndex.Length && i < arrTimeStamp.Length && i < arrChanged.Length; i++)
                {
                    if (arrChanged[i]) SetCfgTimeStampByIndex(arrIndex[i], arrTimeStamp[i]);
                }
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
            }

        finished:
            if (sErr.Length > 0)
            {
                sErr += "\r\nRoutine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().ToString();
            }
            return sErr;
        }
        #endregion

        /// <summary>True when the schema marks field sField of table sTable identity (auto-numbered by the database).</summary>
        public static bool IsIdentity(string sTable, string sField)
        {
            SchemaField xField = GetSchemaField(sTable, sField);
            return xField != null && xField.Identity;
        }

        #region Sort orders
        /// <summary>The sort orders of the views, "VIEW_FIELD" in upper case; an order index is the position.</summary>
        public static readonly string[] OrderKeys = new string[]
        {
            "TAGS_TAGNAME", "VARIABLES_NAME", "MODELS_MODELNAME", "FORMS_FORMNAME",
            "SIGTIDS_SIGNAME", "SIGTIDS_DESCRIPTION", "SIGTIDS_TID",
            "SIGTIDMIDS_SIGNAME", "SIGTIDMIDS_DESCRIPTION", "SIGTIDMIDS_TID",
            "UNITS_UID", "UNITS_NAME", "UNITS_FACTOR", "UNITS_OFFSET", "UNITS_ISBASEUNITS", "UNITS_REMOVABLE",
            "ALLUNITS_TYPEID",
            "RUNSEQUENCES_NAME", "DCRUNS_NAME", "RESULTSETS_NAME", "SNAPSHOTS_NAME", "MODELRUNINPUTS_NAME"
        };

        /// <summary>The index of the sort order of view sView by field sField (case-blind); -1 when there is none.</summary>
        public static short GetOrderIndex(string sView, string sField)
        {
            string sKeyU = ((sView ?? "") + "_" + (sField ?? "")).ToUpper();
            return (short)Array.IndexOf(OrderKeys, sKeyU);
        }
        #endregion

        #region Column widths
        // key -> width, in the order the keys were set
        private static Dictionary<string, int> m_dicColumnWidth = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
        private static List<string> m_lstColumnWidthKey = new List<string>();

        /// <summary>Drops the saved widths, so every column has the grid's own width.</summary>
        public static void InitializeColumnWidth()
        {
            m_dicColumnWidth.Clear();
            m_lstColumnWidthKey.Clear();
        }

        /// <summary>Sets the width of a column key.</summary>
        public static void SetColumnWidthByKey(string sKey, int iWidth)
        {
            string sKeyT = (sKey ?? "").Trim();
            if (sKeyT.Length == 0) return;
            if (!m_dicColumnWidth.ContainsKey(sKeyT)) m_lstColumnWidthKey.Add(sKeyT);
            m_dicColumnWidth[sKeyT] = iWidth;
        }

        /// <summary>The widths as "key:width;key:width" (the form SetupColumnWidth reads back).</summary>
        public static string ColumnWidthToLongString(out string sColumnWidth)
        {
            string sErr = "";
            sColumnWidth = "";
            try
            {
                StringBuilder sb = new StringBuilder();
                foreach (string sKey in m_lstColumnWidthKey)
                {
                    if (sb.Length > 0) sb.Append(";");
                    sb.Append(sKey + ":" + m_dicColumnWidth[sKey].ToString(CultureInfo.InvariantCulture));
                }
                sColumnWidth = sb.ToString();
            }
            catch (Exception ex)
            {
                sErr = ex.Message + "\r\n" + ex.StackTrace;
                sErr += "\r\nRoutine=" + System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().ToString();
            }
            return sErr;
        }
        #endregion

        /// <summary>Loads the schema and sets every time stamp to -1, so the class is usable from the first call.</summary>
        static AOLSystemHelper()
        {
            InitializeSchema();
            InitializeCfgTimeStamp();
        }
    }
}
