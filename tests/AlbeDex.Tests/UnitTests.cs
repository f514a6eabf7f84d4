/*
 * Tests of units and unit types against the shared server fixture. They create a type together
 * with its base units, add units with conversion factors and look units up by name and order. They
 * also check which units tags use and validate names. Content calls return an empty string on
 * success and pass results through out and ref parameters. Those results are checked by SQL
 * against the UnitsTypes and Units tables. Each test creates its own unit type, so lookups stay
 * within that type's units.
 */
using System;
using AlbeDex.WindowsClientAppContent;
using AOLUtils;
using Xunit;

namespace AlbeDex.Tests
{
    /// <summary>Units and unit types: add, in use, validate.</summary>
    [Collection("Server")]
    public class UnitTests
    {
        private readonly ServerFixture m_x;
        private WinAppContent W { get { return m_x.Content; } }

        public UnitTests(ServerFixture x)
        {
            m_x = x;
        }

        [Fact]
        public void AddAUnitTypeWithItsBaseUnitsThenMoreUnits()
        {
            int iType;
            // A blank base-units name is replaced, and the ref parameter returns "New units".
            string sBase = "  ";
            Assert.Equal("", W.AddUnitType("Density", out iType, ref sBase));
            Assert.Equal("New units", sBase);
            Assert.Equal("Density", m_x.Scalar("SELECT Name FROM UnitsTypes WHERE ID=" + iType));
            // The base units row is the one flagged IsBaseUnits.
            Assert.Equal("True", m_x.Scalar("SELECT IsBaseUnits FROM Units WHERE TypeID=" + iType + " AND Name='New units'"));

            string sName = "kg/m3";
            int iUID;
            Assert.Equal("", W.AddUnits(iType, ref sName, out iUID, 1.0, 0.0, false));
            string sSame = "kg/m3";
            int iUID2;
            // The repeated name comes back through ref as "kg/m32", with the digit appended
            // directly. The factor reads back as "16.0185".
            Assert.Equal("", W.AddUnits(iType, ref sSame, out iUID2, 16.0185, 0.0, false));
            Assert.Equal("kg/m32", sSame); // a taken name gets a number
            Assert.Equal("16.0185", m_x.Scalar("SELECT Factor FROM Units WHERE UID=" + iUID2));

            string sUID;
            // A name lookup within the type finds the first "kg/m3", not the renamed one.
            Assert.Equal("", W.GetUIDByNameByAppType(default(UOMPurposeEnum), AOLAppTypeEnum.AlbeDex, iType, "kg/m3", out sUID));
            Assert.Equal(iUID.ToString(), sUID);

            // a type's units in an order the client has not kept yet come from the server
            string sUIDs, sBaseUID = m_x.Scalar("SELECT UID FROM Units WHERE TypeID=" + iType + " AND Name='New units'");
            // The first call asks for Name order and the second for UID order. Only the
            // UID-ordered list is checked.
            Assert.Equal("", W.GetUnitsByType(iType.ToString(), AOLSystemHelper.GetOrderIndex("Units", "Name"), out sUIDs));
            Assert.Equal("", W.GetUnitsByType(iType.ToString(), AOLSystemHelper.GetOrderIndex("Units", "UID"), out sUIDs));
            // In UID order the list runs base units, kg/m3, kg/m32, which is creation order,
            // joined by ';'.
            Assert.Equal(new[] { sBaseUID, iUID.ToString(), iUID2.ToString() }, sUIDs.Split(';'));
        }

        [Fact]
        public void UnitsInUseAreKeptUnusedOnesDeleted()
        {
            int iType;
            string sBase = "m/s";
            Assert.Equal("", W.AddUnitType("Speed", out iType, ref sBase));
            string sUsed = "km/h", sFree = "mph";
            int iUsed, iFree;
            Assert.Equal("", W.AddUnits(iType, ref sUsed, out iUsed, 0.2778, 0, false));
            Assert.Equal("", W.AddUnits(iType, ref sFree, out iFree, 0.447, 0, false));
            int iTID = m_x.AddTag("SPEED-TAG");
            // The tag now uses km/h as its display units, which makes that unit and its type in
            // use.
            m_x.Exec("UPDATE Tags SET UnitType=" + iType + ", DisplayUnits=" + iUsed + " WHERE TID=" + iTID);

            string sMessage;
            // The call still returns "" for a unit in use. The usage is reported in sMessage,
            // which names the tag.
            Assert.Equal("", W.UnitsInUse("km/h", iUsed, out sMessage));
            Assert.Contains("SPEED-TAG", sMessage);
            Assert.Equal("", W.UnitsTypeInUse("Speed", iType, out sMessage));
            Assert.Contains("SPEED-TAG", sMessage);
            bool bDone;
            // Deleting a used unit returns an error naming the tag and sets bDone false. The
            // unused mph is removed.
            Assert.Contains("SPEED-TAG", W.DeleteAUnitsByUID("km/h", iUsed, out sMessage, out bDone));
            Assert.False(bDone);

            Assert.Equal("", W.DeleteAUnitsByUID("mph", iFree, out sMessage, out bDone));
            Assert.True(bDone);
            Assert.Equal("0", m_x.Scalar("SELECT COUNT(*) FROM Units WHERE UID=" + iFree));
            Assert.Equal("1", m_x.Scalar("SELECT COUNT(*) FROM Units WHERE UID=" + iUsed));
        }

        [Fact]
        public void ValidateUnitNamesOfAType()
        {
            int iType;
            string sBase = "kJ";
            Assert.Equal("", W.AddUnitType("Energy", out iType, ref sBase));
            // A short name passes, while a 49-character name fails with a message that mentions
            // 49.
            Assert.Equal("", W.CheckUnitName("Name", (short)iType, "MJ"));
            Assert.Contains("49", W.CheckUnitName("Name", (short)iType, new string('x', 49)));
            string sOut, sIDs;
            Assert.Equal("", W.GetAllUnits(0, true, out sIDs)); // the units page loads units and their types
            // The type's base unit must appear among the ';'-joined UIDs.
            Assert.Contains(m_x.Scalar("SELECT UID FROM Units WHERE TypeID=" + iType), sIDs.Split(';'));
            // Validating an existing unit name within its own type returns it unchanged with no
            // error, and the same holds for the type name "Energy".
            Assert.Equal("", W.ValidateUnitsNameByAppType(default(UOMPurposeEnum), iType, "kJ", out sOut));
            Assert.Equal("kJ", sOut);
            Assert.Equal("", W.ValidateUnitTypeNameByAppType("Energy", out sOut));
            Assert.Equal("Energy", sOut);
        }
    }
}
