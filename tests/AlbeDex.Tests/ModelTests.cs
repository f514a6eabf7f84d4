using System;
using System.Collections.Generic;
using System.IO;
using AlbeDex.WindowsClientAppContent;
using AOLUtils;
using Xunit;

namespace AlbeDex.Tests
{
    /// <summary>Models (add, find, info, paths, delete, offline to online) and their variables.</summary>
    [Collection("Server")]
    public class ModelTests
    {
        private readonly ServerFixture m_x;
        private WinAppContent W { get { return m_x.Content; } }

        /// <summary>
        /// xUnit passes in the single ServerFixture of the "Server" collection, so every test here
        /// talks to the same server, project and WinAppContent.
        /// </summary>
        public ModelTests(ServerFixture x)
        {
            m_x = x;
        }

        /// <summary>
        /// Describes vars.txt as delimited by semicolons, with a header row and two text columns,
        /// Name and Description. Each AddVariables call below therefore sends data that starts with
        /// the line "Name;Description".
        /// </summary>
        private const string m_sSchemaIni = "[vars.txt]\r\nColNameHeader=True\r\nFormat=Delimited(;)\r\nCol1=Name Text\r\nCol2=Description Text";

        [Fact]
        public void AddAModelAndFindIt()
        {
            int iMID = m_x.AddModel("Find.bkp", "/offline/find");
            Assert.Equal("/offline/find", m_x.Scalar("SELECT ModelPath FROM Models WHERE MID=" + iMID));
            bool bExist;
            // The name is asked in upper case while it was added as "Find.bkp", so the test
            // expects the lookup to ignore case.
            Assert.Equal("", W.ModelNameExist("FIND.BKP", out bExist));
            Assert.True(bExist);
            string sName;
            // Asked without its extension, the model is expected to come back with the extension,
            // as "find.bkp" in lower case.
            Assert.Equal("", W.ModelNameWOExtExist("find", out bExist, out sName));
            Assert.True(bExist);
            Assert.Equal("find.bkp", sName);
            List<string> lstName;
            Assert.Equal("", W.GetModelNameList(out lstName));
            Assert.Contains("Find.bkp", lstName);
            Assert.Equal("1", m_x.Scalar("SELECT COUNT(*) FROM Models WHERE ModelName='Find.bkp'"));
        }

        [Fact]
        public void ModelInfoComesFromNameAndRow()
        {
            int iMID = m_x.AddModel("Info.hsc", "");
            // These columns are set directly in the row because AddModel takes none of them.
            // APRunType 2 is expected back as HYSYSCopy, and RunModelInRTOMode 1 as true.
            m_x.Exec("UPDATE Models SET APRunType=2, ObjectList='B1;B2', RunModelInRTOMode=1 WHERE MID=" + iMID);
            ModelTypeEnum iType;
            APlusRunType iRunType;
            string sObjects;
            Assert.Equal("", W.GetModelInfoByMID(iMID, "Info.hsc", out iType, out iRunType, out sObjects));
            // The type is expected to follow the name's ".hsc" extension.
            Assert.Equal(ModelTypeEnum.HYSYS, iType);
            Assert.Equal(APlusRunType.HYSYSCopy, iRunType);
            Assert.Equal("B1;B2", sObjects);
            bool bRTO;
            Assert.Equal("", W.GetModelRTOModeByID(iMID, "Info.hsc", out bRTO));
            Assert.True(bRTO);
        }

        [Fact]
        public void ModelPathsAreReadByName()
        {
            int iMID = m_x.AddModel("Path.bkp", "/offline/path");
            // GetModelPath is expected to return APRunType as a short, here 1.
            m_x.Exec("UPDATE Models SET APRunType=1, ObjectList='B7' WHERE MID=" + iMID);
            string sPath, sObjects;
            short iRunType;
            int iMIDOut;
            Assert.Equal("", W.GetModelPath("Path.bkp", out sPath, out iRunType, out iMIDOut));
            Assert.Equal("/offline/path", sPath);
            Assert.Equal(1, iRunType);
            Assert.Equal(iMID, iMIDOut);
            Assert.Equal("", W.GetModelPathEx("Path.bkp", out sPath, out iRunType, out iMIDOut, out sObjects));
            Assert.Equal("B7", sObjects);
        }

        [Fact]
        public void DeleteAModelClearsTheSetupReference()
        {
            int iMID = m_x.AddModel("Gone.bkp", "");
            // Points the setup's EOModel at the model, so the delete must also reset that
            // reference to 0.
            m_x.Exec("UPDATE Setup SET EOModel=" + iMID);
            bool bDone;
            Assert.Equal("", W.DeleteModel("Gone.bkp", iMID, out bDone));
            Assert.True(bDone);
            Assert.Equal("0", m_x.Scalar("SELECT COUNT(*) FROM Models WHERE MID=" + iMID));
            Assert.Equal("0", m_x.Scalar("SELECT EOModel FROM Setup"));
            bool bExist;
            Assert.Equal("", W.ModelNameExist("Gone.bkp", out bExist));
            Assert.False(bExist);
        }

        [Fact]
        public void OffToOnCopiesTheModelAndWritesItsVariableDatabase()
        {
            string sOff = Path.Combine(m_x.DataDir, "OffLinePlant");
            Directory.CreateDirectory(sOff);
            File.WriteAllText(Path.Combine(sOff, "Plant.bkp"), "plant model");
            // A second file that "*.bkp" must not match, so only Plant.bkp is listed.
            File.WriteAllText(Path.Combine(sOff, "notes.txt"), "other");
            int iMID = m_x.AddModel("Plant.bkp", sOff);
            int nAdded, nRedundant;
            string sOut;
            // In every AddVariables call in this file, the argument after 1 equals the number of
            // data rows sent.
            Assert.Equal("", W.AddVariables(iMID, 1, 2, m_sSchemaIni, "Name;Description\r\nB1.T;temp\r\nB1.P;pres", out nAdded, out nRedundant, out sOut));

            string sNames = "", sTypes = "";
            Assert.Equal("", W.GetOfflineContentEx(iMID, "*.bkp", true, ref sNames, ref sTypes));
            Assert.Equal("Plant.bkp", sNames);

            Dictionary<string, Tuple<string, short>> dicType;
            Dictionary<string, List<string>> dicPath, dicXML;
            Assert.Equal("", W.OffToOnForAllModels(true, true, 1, out dicType, out dicPath, out dicXML));
            // dicType is keyed by the upper-case model name, and a ".bkp" model is expected to be
            // ASPENPLUS.
            Assert.Equal((short)ModelTypeEnum.ASPENPLUS, dicType["PLANT.BKP"].Item2);
            string sFolder;
            Assert.Equal("", StringUtils.ModelNameToModelFolderName("Plant.bkp", out sFolder));
            // The online copy is expected under ProjectTopDir/OnLine, in the folder that
            // ModelNameToModelFolderName derives from the name, with the same content as the
            // offline file.
            Assert.Equal("plant model", File.ReadAllText(Path.Combine(AppContentBase.ProjectTopDir, "OnLine", sFolder, "Plant.bkp")));

            int nBlocks, nVars;
            Assert.Equal("", W.GetVDBInfo(iMID, out nBlocks, out nVars));
            // Both names, B1.T and B1.P, start with B1 before the dot, so one block and two
            // variables are expected.
            Assert.Equal(1, nBlocks);
            Assert.Equal(2, nVars);
        }

        [Fact]
        public void AddVariablesCountsNewAndRedundantOnes()
        {
            int iMID = m_x.AddModel("Vars.bkp", "");
            int nAdded, nRedundant;
            string sOut;
            Assert.Equal("", W.AddVariables(iMID, 1, 2, m_sSchemaIni, "Name;Description\r\nV1;first\r\nV2;second", out nAdded, out nRedundant, out sOut));
            Assert.Equal(2, nAdded);
            // V2 already exists and V3 is new, which should give 1 added and 1 redundant.
            Assert.Equal("", W.AddVariables(iMID, 1, 2, m_sSchemaIni, "Name;Description\r\nV2;again\r\nV3;third", out nAdded, out nRedundant, out sOut));
            Assert.Equal(1, nAdded);
            Assert.Equal(1, nRedundant);
            Assert.Equal("3", m_x.Scalar("SELECT COUNT(*) FROM Variables WHERE MID=" + iMID));
            // sOut is expected to end with the name of the newly added variable.
            Assert.EndsWith(";V3", sOut);
            bool bExist;
            // Asked in lower case, the name is still expected to be found.
            Assert.Equal("", W.VariableExist(iMID, "v3", out bExist));
            Assert.True(bExist);
            // GetVIDByName returns the ID as text, so it is compared with the Scalar text.
            Assert.Equal(m_x.Scalar("SELECT VarID FROM Variables WHERE Name='V3'"), W.GetVIDByName("V3", iMID));
        }

        [Fact]
        public void VariableViewsFilterByModelAndName()
        {
            int iMID = m_x.AddModel("View.bkp", "");
            int iOther = m_x.AddModel("Other.bkp", "");
            int nAdded, nRedundant;
            string sOut;
            // Rows go in as W2, W1, X1, so the sorted result checks the ordering. X1 checks that
            // "W*" leaves it out.
            Assert.Equal("", W.AddVariables(iMID, 1, 3, m_sSchemaIni, "Name;Description\r\nW2;b\r\nW1;a\r\nX1;c", out nAdded, out nRedundant, out sOut));
            Assert.Equal("", W.AddVariables(iOther, 1, 1, m_sSchemaIni, "Name;Description\r\nW0;z", out nAdded, out nRedundant, out sOut));
            string sW1 = W.GetVIDByName("W1", iMID), sW2 = W.GetVIDByName("W2", iMID);

            string sVIDs;
            // The order index sorts by Name, so W1 comes before W2 even though W2 was inserted
            // first.
            Assert.Equal("", W.GetVarGSpec(AOLSystemHelper.GetOrderIndex("Variables", "Name"), iMID, "W*", out sVIDs));
            Assert.Equal(sW1 + ";" + sW2, sVIDs);
            object xVal;
            // After GetVarGSpec, the variable group is expected to hold the Description of the
            // selected variables.
            Assert.Equal("", W.TheProjInfo.theVarGroup.GetProp(sW2, "Description", out xVal));
            Assert.Equal("b", xVal);
            Assert.Equal("", W.GetVarListEx(iMID, "W*", out sVIDs));
            Assert.Equal(sW1 + ";" + sW2, sVIDs);
            // The W0 of the other model sorts first by name.
            Assert.Equal("", W.GetVarListEx(0, "W*", out sVIDs)); // all models
            Assert.Equal(W.GetVIDByName("W0", iOther) + ";" + sW1 + ";" + sW2, sVIDs);
        }

        [Fact]
        public void ValidateVarNameTrimsANewName()
        {
            m_x.AddModel("Valid.bkp", "");
            string sOut;
            Assert.Equal("", W.ValidateVarName("Valid.bkp", "  NEWVAR ", out sOut));
            Assert.Equal("NEWVAR", sOut);
        }

        [Fact]
        public void VariableTagLinksAreMappedAndReported()
        {
            int iMID = m_x.AddModel("Link.bkp", "");
            int nAdded, nRedundant;
            string sOut;
            Assert.Equal("", W.AddVariables(iMID, 1, 1, m_sSchemaIni, "Name;Description\r\nL1;linked", out nAdded, out nRedundant, out sOut));
            int iTID = m_x.AddTag("LINK-TAG");
            string sVID = W.GetVIDByName("L1", iMID);
            // Writes the tag's TID into the variable's SourceTag column.
            Assert.Equal("", W.CommitChange("Variables", "SourceTag", sVID, "", iTID));
            Assert.Equal(iTID.ToString(), m_x.Scalar("SELECT SourceTag FROM Variables WHERE VarID=" + sVID));

            string sMap;
            Assert.Equal("", W.GetMapStr(iMID, "L1", out sMap));
            // The map string is expected in the form "!field:tag name" for the one linked field.
            Assert.Equal("!SourceTag:LINK-TAG", sMap);
            bool bUsed;
            string sBy;
            Assert.Equal("", W.TagRefByVar(iTID, out bUsed, out sBy));
            Assert.True(bUsed);
            Assert.Contains("L1", sBy);
            int iWeight = m_x.AddTag("WEIGHT-TAG"); // the last link field
            Assert.Equal("", W.CommitChange("Variables", "WeightTag", sVID, "", iWeight));
            Assert.Equal("", W.TagRefByVar(iWeight, out bUsed, out sBy));
            Assert.True(bUsed);
            int nT, nV;
            string[] arrTName, arrVName;
            int[] arrTID, arrVID;
            // Only L1 links to LINK-TAG, so one variable is expected, and its ID is the one found
            // by name above.
            Assert.Equal("", W.GetLinks(iTID, out nT, out arrTName, out arrTID, out nV, out arrVName, out arrVID));
            Assert.Equal(1, nV);
            Assert.Equal(sVID, arrVID[0].ToString());
        }
    }
}
