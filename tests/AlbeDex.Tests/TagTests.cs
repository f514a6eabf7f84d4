/*
 * Tests of tag handling against the shared server fixture. Each test makes its own tags through
 * the fixture and acts on them through the client content. It then checks the Tags table with raw
 * SQL and also the client's cached tag group. Every content call returns an error string that is
 * empty on success, so most asserts compare it to "". Each test gives its tags their own name
 * prefix, so patterns such as "FIND-*" return just that test's rows. The formula test switches the
 * client to pending changes and calls the fixture's EndPending in a finally block.
 */
using System;
using AlbeDex.WindowsClientAppContent;
using AOLUtils;
using Xunit;

namespace AlbeDex.Tests
{
    /// <summary>Tags: add, delete, rename, find, views, validate, references, protected formulas.</summary>
    [Collection("Server")]
    public class TagTests
    {
        private readonly ServerFixture m_x;
        /// <summary>
        /// Reads the fixture's content on each use rather than keeping a copy.
        /// </summary>
        private WinAppContent W { get { return m_x.Content; } }

        public TagTests(ServerFixture x)
        {
            m_x = x;
        }

        [Fact]
        public void AddATagThenDeleteIt()
        {
            // AddTag returns the new TID, which keys both the SQL checks and the cache lookup.
            int iTID = m_x.AddTag("ADD-1");
            Assert.Equal("ADD-1", m_x.Scalar("SELECT TagName FROM Tags WHERE TID=" + iTID));
            // The cached tag dictionary is keyed by the TID's decimal string, not by the int.
            Assert.Equal("ADD-1", W.TheProjInfo.theTagGroup.dicTag[iTID.ToString()].TagName.GetStringValue());
            // an edit with user-entered flags of fields that keep none
            Assert.Equal("", W.EditATag(new[] { "LowLimit" }, new[] { "5" }, new[] { true }, iTID));
            // Outside pending mode the edit is already in the table when it returns, so LowLimit
            // reads back as "5".
            Assert.Equal("5", m_x.Scalar("SELECT LowLimit FROM Tags WHERE TID=" + iTID));

            bool bDone;
            // Success is checked twice: the error string must be empty and bDone must be true.
            Assert.Equal("", W.DeleteATagByID(iTID, out bDone));
            Assert.True(bDone);
            Assert.Equal("0", m_x.Scalar("SELECT COUNT(*) FROM Tags WHERE TID=" + iTID));
            bool bExist;
            // The name lookup must also stop finding the deleted tag, not just the table row.
            Assert.Equal("", W.TagExist("ADD-1", out bExist));
            Assert.False(bExist);
        }

        [Fact]
        public void RenameATagRenamesRowAndCache()
        {
            int iTID = m_x.AddTag("RENAME-OLD");
            // RenameATag takes the fixture password and both the old and the new name.
            Assert.Equal("", W.RenameATag(ServerFixture.Pw, iTID, "RENAME-OLD", "RENAME-NEW"));
            Assert.Equal("RENAME-NEW", m_x.Scalar("SELECT TagName FROM Tags WHERE TID=" + iTID));
            // A rename sets the user-entered flag, and Scalar returns it as the text "True".
            Assert.Equal("True", m_x.Scalar("SELECT TagNameUserEntered FROM Tags WHERE TID=" + iTID));
            Assert.Equal("RENAME-NEW", W.TheProjInfo.theTagGroup.dicTag[iTID.ToString()].TagName.GetStringValue());
        }

        [Fact]
        public void FindTagsByNameTypeAndFilter()
        {
            int iA = m_x.AddTag("FIND-A"), iB = m_x.AddTag("FIND-B"), iC = m_x.AddTag("FIND-C");
            m_x.Exec("UPDATE Tags SET TagType=1 WHERE TID IN (" + iA + "," + iB + ")");
            m_x.Exec("UPDATE Tags SET TagType=2 WHERE TID=" + iC);

            string sTID;
            // The lookup ignores case, so "find-b" finds FIND-B.
            Assert.Equal("", W.GetTIDByName("find-b", out sTID));
            Assert.Equal(iB.ToString(), sTID);
            bool bExist;
            Assert.Equal("", W.TagExist("FIND-C", out bExist));
            Assert.True(bExist);

            string sTIDs;
            Assert.Equal("", W.GetTagListEx(1, "FIND-*", out sTIDs)); // type 1 only, by name
            // TIDs come back as one ';'-joined string. FIND-C is left out because its type is 2,
            // and A precedes B.
            Assert.Equal(iA + ";" + iB, sTIDs);
            string[] arrName;
            int[] arrTID;
            // With AnyType and '?', tags of type 1 and type 2 both match. Names and TIDs come back
            // as parallel arrays.
            Assert.Equal("", W.GetTagNameTIDList((short)TagTypeEnum.AnyType, "FIND-?", out arrName, out arrTID));
            Assert.Equal(new[] { "FIND-A", "FIND-B", "FIND-C" }, arrName);
            Assert.Equal(new[] { iA, iB, iC }, arrTID);
            // Only FIND-C has type 2, so its TID is the first and only match.
            Assert.Equal("", W.Get1stTID(2, "FIND-*", out sTID));
            Assert.Equal(iC.ToString(), sTID);

            int iNew = m_x.AddTag("FIND-NEW"); // a new tag has a type that AnyType covers
            Assert.Equal("", W.GetTagListEx((short)TagTypeEnum.AnyType, "FIND-N*", out sTIDs));
            Assert.Equal(iNew.ToString(), sTIDs);
        }

        [Fact]
        public void TagViewsReadTheirColumnsInOrder()
        {
            // VIEW-B is added first and gets the lower TID. The TagName sort must still put VIEW-A
            // first, so the result shows ordering by name and not by TID.
            int iB = m_x.AddTag("VIEW-B"), iA = m_x.AddTag("VIEW-A");
            m_x.Exec("UPDATE Tags SET TagType=1, Description='second', CIMIODevice='DEV9' WHERE TID=" + iB);
            m_x.Exec("UPDATE Tags SET TagType=1, Description='first' WHERE TID=" + iA);

            string sTIDs;
            // GetOrderIndex turns the Tags.TagName column into the sort key. The expected result
            // is "iA;iB".
            Assert.Equal("", W.GetTagDef(AOLSystemHelper.GetOrderIndex("Tags", "TagName"), 1, "VIEW-*", out sTIDs));
            Assert.Equal(iA + ";" + iB, sTIDs);
            object xVal;
            // GetProp reads a single column from the cached tag by TID string and returns it as an
            // object.
            Assert.Equal("", W.TheProjInfo.theTagGroup.GetProp(iB.ToString(), "Description", out xVal));
            Assert.Equal("second", xVal);

            // An exact name gives only VIEW-B, and the call leaves its CIMIODevice in the cache as
            // "DEV9".
            Assert.Equal("", W.GetCimIO(AOLSystemHelper.GetOrderIndex("Tags", "TagName"), 1, "VIEW-B", out sTIDs));
            Assert.Equal(iB.ToString(), sTIDs);
            Assert.Equal("DEV9", W.TheProjInfo.theTagGroup.dicTag[sTIDs].CIMIODevice.GetStringValue());
        }

        [Fact]
        public void ValidateTagNameTrimsANewName()
        {
            string sOut;
            // Leading and trailing spaces are stripped from the name that is returned, and no
            // error is reported.
            Assert.Equal("", W.ValidateTagName("  VALID-1 ", out sOut));
            Assert.Equal("VALID-1", sOut);
        }

        [Fact]
        public void ReferencedTagIsReportedAndKept()
        {
            int iA = m_x.AddTag("REF-A"), iB = m_x.AddTag("REF-B");
            // Pointing B's InitTag column at A's TID creates the reference that the rest of the
            // test relies on.
            Assert.Equal("", W.CommitChange("Tags", "InitTag", iB.ToString(), "", iA));
            Assert.Equal(iA.ToString(), m_x.Scalar("SELECT InitTag FROM Tags WHERE TID=" + iB));

            bool bUsed;
            string sBy;
            // A is reported as used, and sBy names the referring tag.
            Assert.Equal("", W.TagRefByTag(iA, out bUsed, out sBy));
            Assert.True(bUsed);
            Assert.Equal("REF-B", sBy);

            int nT, nV;
            string[] arrTName, arrVName;
            int[] arrTID, arrVID;
            // Links come back as counts plus parallel name and ID arrays in two groups. Only the
            // first group holds B here.
            Assert.Equal("", W.GetLinks(iA, out nT, out arrTName, out arrTID, out nV, out arrVName, out arrVID));
            Assert.Equal(1, nT);
            Assert.Equal(iB, arrTID[0]);
            // Each link name starts with the referring tag and ends with the column that holds the
            // reference.
            Assert.StartsWith("REF-B", arrTName[0]);
            Assert.EndsWith("InitTag", arrTName[0]);

            bool bDone;
            // Deleting a referenced tag fails with a message naming the referrer, leaves bDone
            // false and keeps the row.
            Assert.Contains("REF-B", W.DeleteATagByID(iA, out bDone));
            Assert.False(bDone);
            Assert.Equal("1", m_x.Scalar("SELECT COUNT(*) FROM Tags WHERE TID=" + iA));
        }

        [Fact]
        public void ProtectAFormulaAndBack()
        {
            int iA = m_x.AddTag("PROT-A"), iF = m_x.AddTag("PROT-F");
            // The formula refers to PROT-A by its TID in brackets. Type 3 is set on the formula
            // tag.
            m_x.Exec("UPDATE Tags SET TagType=3, Formula='[" + iA + "]*2' WHERE TID=" + iF);

            string sOut, sOut2;
            Assert.Equal("", W.EncryptAFTag("PROT-F", true, out sOut, out sOut2));
            string sStored = m_x.Scalar("SELECT Formula FROM Tags WHERE TID=" + iF);
            // The stored formula carries the protected prefix and decrypts back to the TID form.
            Assert.StartsWith(EncryptUtils.ProtectedPrefix, sStored);
            Assert.Equal("[" + iA + "]*2", EncryptUtils.CyperToPlainStr(sStored));
            // Formula2 is built from the length of the name form "[PROT-A]*2", which is 10
            // characters, not from the text itself.
            Assert.Equal(EncryptUtils.CyperToDisplayStr("[PROT-A]*2".Length), m_x.Scalar("SELECT Formula2 FROM Tags WHERE TID=" + iF));
            bool bProtected;
            Assert.Equal("", W.HasProtectedFormula(out bProtected));
            Assert.True(bProtected);

            // back, as a pending change first: the pending plain formula counts before the stored one
            W.dicClintGUIOption["CFGDBUPDATE"] = false;
            // With CFGDBUPDATE false, edits are queued. The try/finally makes EndPending run even
            // when an assert throws.
            try
            {
                Assert.Equal("", W.EncryptAFTag("PROT-F", false, out sOut, out sOut2));
                Assert.Equal("", W.HasProtectedFormula(out bProtected));
                // The queued plain formula is already counted even though the table still holds
                // the protected one.
                Assert.False(bProtected);
                int nCount;
                Assert.Equal("", W.CommitChangesToDB(out nCount));
                // Two changes are committed, and both Formula and Formula2 read back changed
                // below.
                Assert.Equal(2, nCount);
            }
            finally
            {
                m_x.EndPending();
            }
            Assert.Equal("[" + iA + "]*2", m_x.Scalar("SELECT Formula FROM Tags WHERE TID=" + iF));
            // After unprotecting, Formula2 holds the name form again.
            Assert.Equal("[PROT-A]*2", m_x.Scalar("SELECT Formula2 FROM Tags WHERE TID=" + iF));
        }
    }
}
