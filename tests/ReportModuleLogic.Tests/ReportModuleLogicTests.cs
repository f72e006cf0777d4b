/*
 * Checks the report queries of ReportModuleLogic against one fixed seed set. Each test builds a
 * search entity, calls one report method with the shared test user, and checks the rows, their
 * order and the result status. The constructor reloads the seed before every test, so no test sees
 * rows left by another. Some reports return NoData with null Data when nothing matches, while
 * RPT010102 returns Success with an empty table, and the tests pin down which report does which.
 */
using System;
using System.Data;
using System.Linq;
using Brisalin.LANLEVO.PRD.Basics.BaseResources.Constant;
using Brisalin.LANLEVO.PRD.WCF.DataModels;
using Brisalin.LANLEVO.PRD.WCF.DataModels.ReportModule;
using Xunit;
using Logic = Brisalin.LANLEVO.PRD.Service.ReportModuleLogic.ReportModuleLogic;

namespace ReportModuleLogic.Tests
{
    /// <summary>
    /// The reports of src/ReportModuleLogic.cs, on the seed tests/data/files01.csv.
    /// </summary>
    public class ReportModuleLogicTests
    {
        public ReportModuleLogicTests()
        {
            // xUnit creates a new instance of the class for each test method, so this
            // truncate-and-reload runs before every single test.
            TestData.Load("files01");
        }

        [Fact]
        public void J1_DailyCastingRecords_OfTheUsersLinesOnly()
        {
            ServiceResultEntity result = Logic.GetRPT010101SData(TestData.User, new RPT010101_SE());

            DataTable dt = result.Data.Tables[0];
            // The assertion fixes the row order as well as the set of codes, so a change to the
            // report's sort order breaks this test.
            Assert.Equal(new[] { "L01-02", "L01-01" }, dt.Rows.Cast<DataRow>().Select(r => (string)r["GroutingMouldCode"]));
            Assert.Equal("商标B", dt.Rows[0]["LogoCodeName"]);
            Assert.Equal("停模", dt.Rows[0]["NoGroutingRreason"]);
            // The first row's logo name has no bracketed suffix and the second has one, so both
            // forms of LogoCodeName the report produces are covered.
            Assert.Equal("商标A[LA]", dt.Rows[1]["LogoCodeName"]);

            // A null search entity must give the same rows as an empty one, so the method has to
            // treat null as "no filters" rather than throw.
            dt = Logic.GetRPT010101SData(TestData.User, null).Data.Tables[0];
            Assert.Equal(new[] { "L01-02", "L01-01" }, dt.Rows.Cast<DataRow>().Select(r => (string)r["GroutingMouldCode"]));
        }

        [Fact]
        public void J1_Filters_NarrowTheRecords_AndNoMatchIsNoData()
        {
            // All four filters apply together, and only B0001 satisfies every one; Assert.Single
            // fails if no rows or several rows remain.
            RPT010101_SE se = new RPT010101_SE { GoodsTypeIDS = "001001", BarCodeFlag = "1", GroutingBatchNo = 1, DeliverFlag = "1" };
            DataTable dt = Logic.GetRPT010101SData(TestData.User, se).Data.Tables[0];
            Assert.Equal("B0001", Assert.Single(dt.Rows.Cast<DataRow>())["Barcode"]);

            se = new RPT010101_SE { GroutingDateStart = new DateTime(2026, 3, 3) };
            // This start date matches no seeded casting record, and this report then gives NoData
            // and a null Data rather than an empty table.
            ServiceResultEntity result = Logic.GetRPT010101SData(TestData.User, se);
            Assert.Equal(ServiceResultStatus.NoData, result.Status);
            Assert.Null(result.Data);
        }

        [Fact]
        public void J15_BarcodeTracking_CastingThenItsProductionRecords()
        {
            ServiceResultEntity result = Logic.GetRPT020101SData(TestData.User, new RPT020101_SE { Barcode = "B0001" });

            // The first table holds the barcode's casting row and the second its production
            // records, in the order asserted below; column names here are lower case, unlike the
            // J1 report.
            Assert.Equal("L01-01", Assert.Single(result.Data.Tables[0].Rows.Cast<DataRow>())["groutingmouldcode"]);
            Assert.Equal(new[] { "修坯", "施釉", "成检" }, result.Data.Tables[1].Rows.Cast<DataRow>().Select(r => (string)r["procedurename"]));

            Assert.Equal(ServiceResultStatus.NoData, Logic.GetRPT020101SData(TestData.User, new RPT020101_SE { Barcode = "B9999" }).Status);
        }

        [Fact]
        public void J15_DetailModule_ReturnsTheAccountsRecordsUnchanged()
        {
            // This method returns a DataSet directly rather than a ServiceResultEntity. The
            // expected rows repeat a procedure and come in a different order from J15 above, so
            // this method does not apply that report's ordering.
            DataSet ds = Logic.GetSearchGoodsFollowingDetailModule(new SearchGoodsFollowingEntity(), TestData.User);

            Assert.Equal(new[] { "成检", "成检", "施釉", "修坯" }, ds.Tables[0].Rows.Cast<DataRow>().Select(r => (string)r["procedurename"]));
        }

        [Fact]
        public void J2_SemiTestDetail_OneRowPerCheck_FilteredByTypeAndDate()
        {
            DataTable dt = Logic.GetRPT010102SData(TestData.User, new RPT010102_SE()).Data.Tables[0];
            Assert.Equal(new[] { "B0001", "B0003", "B0006" }, dt.Rows.Cast<DataRow>().Select(r => (string)r["barcode"]));
            Assert.Equal("返修", dt.Rows[1]["semichecktypename"]);

            // This entity takes its dates as strings, whereas RPT010101_SE takes a DateTime.
            RPT010102_SE se = new RPT010102_SE { semiTestTypeID = "1", GoodsTypeIDS = "001001", SemiTestDateStart = "2026-03-03", SemiTestDateEnd = "2026-03-04" };
            dt = Logic.GetRPT010102SData(TestData.User, se).Data.Tables[0];
            Assert.Equal("B0001", Assert.Single(dt.Rows.Cast<DataRow>())["barcode"]);

            // An empty table is returned as data, not as NoData.
            ServiceResultEntity result = Logic.GetRPT010102SData(TestData.User, new RPT010102_SE { TestUserIDS = "9" });
            Assert.Equal(ServiceResultStatus.Success, result.Status);
            Assert.Empty(result.Data.Tables[0].Rows);
        }

        [Fact]
        public void J3_ModelType5Records_WithCastingInfo()
        {
            DataTable dt = Logic.GetRPT010103SData(TestData.User, new RPT010103_SE()).Data.Tables[0];
            Assert.Equal(new[] { "B0001", "B0003" }, dt.Rows.Cast<DataRow>().Select(r => (string)r["barcode"]));
            // The count comes back as a decimal, so the expected value must be 10m; an int 10
            // would fail Assert.Equal because the boxed types differ.
            Assert.Equal(10m, dt.Rows[0]["GROUTINGCOUNT"]);
            Assert.Equal("U02", dt.Rows[1]["check1"]);
            Assert.Equal("商标A[LA]", dt.Rows[1]["LogoCodeName"]);
        }

        [Fact]
        public void J3_OtherUserFlagAndUserList_KeepOnlyMatchingRecords()
        {
            // With the flag set to 1, only B0003 is left of the two records above.
            DataTable dt = Logic.GetRPT010103SData(TestData.User, new RPT010103_SE { ProdUserIsGroutingUserFlag = 1 }).Data.Tables[0];
            Assert.Equal("B0003", Assert.Single(dt.Rows.Cast<DataRow>())["barcode"]);

            // The user list is comma separated; with U0 and U01 in it, only B0001 remains.
            dt = Logic.GetRPT010103SData(TestData.User, new RPT010103_SE { GroutingUserCode = "U0,U01" }).Data.Tables[0];
            Assert.Equal("B0001", Assert.Single(dt.Rows.Cast<DataRow>())["barcode"]);

            // A barcode that matches no record gives NoData rather than an empty table.
            Assert.Equal(ServiceResultStatus.NoData, Logic.GetRPT010103SData(TestData.User, new RPT010103_SE { BarCode = "X" }).Status);
        }
    }
}
