using System;
using System.Data;
using System.Linq;
using Brisalin.LANLEVO.PRD.Basics.BaseResources.Constant;
using Brisalin.LANLEVO.PRD.WCF.DataModels;
using Xunit;
using static ReportModuleLogic.Tests.TestData;
using Logic = Brisalin.LANLEVO.PRD.Service.ReportModuleLogic.ReportModuleLogic;

namespace ReportModuleLogic.Tests
{
    /// <summary>
    /// The reports of src/ReportModuleLogic.11.cs to .14.cs, on the seed tests/data/files11-14.csv.
    /// </summary>
    public class Files11To14Tests
    {
        /// <summary>
        /// These bound all three time windows in J24. March31 alone serves as both start and end of
        /// the window in NoMatch.
        /// </summary>
        private static readonly DateTime March1 = new DateTime(2026, 3, 1);
        private static readonly DateTime March31 = new DateTime(2026, 3, 31);

        public Files11To14Tests()
        {
            // Every fact here reads the "files11-14" data set. That keeps the counts below tied to
            // one fixed set of rows.
            TestData.Load("files11-14");
        }

        // How many rows hold the label in the column.
        private static int Count(DataTable dt, string column, string label)
        {
            // The cast uses `as string`, so a DBNull or non-string cell counts as no match instead
            // of throwing. It is used where a label sits on several rows, such as the three
            // 小计【坐便器】 rows in J18.
            return dt.Rows.Cast<DataRow>().Count(r => r[column] as string == label);
        }

        [Fact]
        public void J18_ScrapByResponsibleProcedure_DrillsDownByTheRawIds()
        {
            // An empty search entity applies no filter, so this is the full scrap summary.
            DataTable s = Logic.GetRPT030102SData(TestData.User, new RPT030102_SE()).Data.Tables[0];

            // The 12 rows include detail, 小计, 合计 and 总计 rows. The 总计 of 4 is made up of 2 under 修坯
            // and 1 under the empty-bracket group, which holds B108 with no responsible procedure,
            // leaving 1 for the other groups.
            Assert.Equal(12, s.Rows.Count);
            Assert.Equal(4m, Row(s, "zrprocedurename", "总计")["barcount"]);
            Assert.Equal(2m, Row(s, "zrprocedurename", "合计【修坯】")["barcount"]);
            Assert.Equal(1m, Row(s, "zrprocedurename", "合计【】")["barcount"]);
            Assert.Equal(3, Count(s, "goodstypename2", "小计【坐便器】"));

            // This row is found by its raw codes rather than by position. goodsid comes back as a
            // boxed decimal, so it must be unboxed to decimal before narrowing to int; a direct
            // (int) unbox would throw InvalidCastException.
            DataRow detail = s.Rows.Cast<DataRow>().First(r => r["zrusercode"] as string == "U02" && r["goodscode"] as string == "G100");
            RPT030102_SE se = new RPT030102_SE
            {
                GoodsID = (int)(decimal)detail["goodsid"],
                ResponProcedureID = detail["zrprocedureid"].ToString(),
                ResponUserID = detail["zruserid"].ToString(),
            };
            // Assert.Single both checks that the drill-down yields exactly one scrap and returns
            // it. Its staff names come back joined by a comma.
            DataRow scrap = Assert.Single(Logic.GetRPT030102IData(TestData.User, se).Data.Tables[0].Rows.Cast<DataRow>());
            Assert.Equal("B101", scrap["barcode"]);
            Assert.Equal("员工甲,员工乙", scrap["zrStaffNames"]);

            DataTable all = Logic.GetRPT030102IData(TestData.User, new RPT030102_SE()).Data.Tables[0];
            // Without filters, the detail holds the same four scraps that the 总计 counts. This is
            // also the only place their order (B108 first) is pinned.
            Assert.Equal(new[] { "B108", "B103", "B101", "B102" }, all.Rows.Cast<DataRow>().Select(r => (string)r["barcode"]));

            // A delivery-time filter keeps the scrap without responsible procedure (B108), as the detail does.
            se = new RPT030102_SE { DTimeStart = new DateTime(2026, 2, 1) };
            // The summary total and the detail row count both drop from 4 to 2, showing that the
            // two queries apply the delivery-time filter the same way.
            Assert.Equal(2m, Row(Logic.GetRPT030102SData(TestData.User, se).Data.Tables[0], "zrprocedurename", "总计")["barcount"]);
            Assert.Equal(2, Logic.GetRPT030102IData(TestData.User, se).Data.Tables[0].Rows.Count);
        }

        [Fact]
        public void J18_FlagsAddDryRepairAndRefired_EmptyIdsSelectTheUnassigned()
        {
            // The user filter "2" narrows the set and the two flags widen it with dry-repair and
            // refired scraps. With all three set, the total lands at 4.
            RPT030102_SE se = new RPT030102_SE { SpecialRepairFlag = true, ReFireFlag = true, ResponUserIDS = "2" };
            DataTable s = Logic.GetRPT030102SData(TestData.User, se).Data.Tables[0];
            Assert.Equal(4m, Row(s, "zrprocedurename", "总计")["barcount"]);

            se = new RPT030102_SE { ResponProcedureID = "", ResponUserID = "" };
            DataRow scrap = Assert.Single(Logic.GetRPT030102IData(TestData.User, se).Data.Tables[0].Rows.Cast<DataRow>());
            Assert.Equal("B108", scrap["barcode"]);
        }

        [Fact]
        public void J19_StorageEntryCounts_LastPassBeforeKilnExit_WithBarcodeDetail()
        {
            // DisPUserCode is set so that rows carry the Usercode read by the 修坯 check below.
            RPT030103_SE se = new RPT030103_SE { RptProcedureID = 1, RptSProcedureID = 21, DisPUserCode = true };
            DataTable s = Logic.GetRPT030103SData(TestData.User, se).Data.Tables[0];

            // The 合计 of 5 equals 小计【修坯】 3 plus 小计【施釉】 2.
            Assert.Equal(8, s.Rows.Count);
            Assert.Equal(5m, Row(s, "Procedurename", "合计")["OutKilnCount"]);
            Assert.Equal(3m, Row(s, "Procedurename", "小计【修坯】")["OutKilnCount"]);
            Assert.Equal(2m, Row(s, "Procedurename", "小计【施釉】")["OutKilnCount"]);
            // P002 passed 修坯 twice; only the later pass (U02) counts.
            Assert.All(s.Select("Procedurename = '修坯'"), r => Assert.Equal("U02", r["Usercode"]));

            // KilnID is added to the same entity, so the procedure filters stay in force. Only 1
            // of the 5 exits is from kiln 2.
            se.KilnID = 2;
            Assert.Equal(1m, Row(Logic.GetRPT030103SData(TestData.User, se).Data.Tables[0], "Procedurename", "合计")["OutKilnCount"]);

            // As in the summary, the 装窑 rows (outside the user's step purview) are not listed.
            DataTable i = Logic.GetRPT030103IData(TestData.User, new RPT030103_SE { RptProcedureID = 1, RptSProcedureID = 21 }).Data.Tables[0];
            // These five barcodes match the summary's 合计 of 5. LogoCodeName appends the logo code
            // in brackets to the name.
            Assert.Equal(new[] { "P001", "P002", "P003", "P001", "P002" }, i.Rows.Cast<DataRow>().Select(r => (string)r["Barcode"]));
            Assert.Equal("商标A[LA]", i.Rows[0]["LogoCodeName"]);
        }

        [Fact]
        public void J20_KilnCarBatches_GoodsAndBarcodesPerCar()
        {
            RPT030104_SE se = new RPT030104_SE { ProcedureModelTypeID = 6 };
            DataTable s = Logic.GetRPT030104SData(TestData.User, se).Data.Tables[0];
            // 总计 4 cars equals the two kilns' 合计 rows, 3 and 1. The counts are sorted before
            // comparing, so the order of those rows is not part of the check.
            Assert.Equal(10, s.Rows.Count);
            Assert.Equal(4m, Row(s, "Proceduremodeltypename", "总计")["KilnCarCount"]);
            Assert.Equal(new[] { 3m, 1m }, s.Select("Kilncode = '合计'").Select(r => (decimal)r["KilnCarCount"]).OrderByDescending(c => c));
            Assert.Equal(3, Count(s, "Usercode", "小计"));

            // At goods level, the 总计 of 3 splits into one car's 小计 of 2 and another's of 1.
            DataTable i = Logic.GetRPT030104IData(TestData.User, se).Data.Tables[0];
            Assert.Equal(8, i.Rows.Count);
            Assert.Equal(3m, Row(i, "proceduremodeltypename", "总计")["GoodsCount"]);
            Assert.Equal(new[] { 2m, 1m }, i.Select("kilncarcode = '小计'").Select(r => (decimal)r["GoodsCount"]).OrderByDescending(c => c));

            DataTable u = Logic.GetRPT030104UData(TestData.User, se).Data.Tables[0];
            Assert.Equal(3m, Row(u, "proceduremodeltypename", "总计")["BarcodeCount"]);
            // "--" fills Barcode on the total rows, so filtering it out leaves the three distinct
            // barcodes counted by BarcodeCount 3.
            Assert.Equal(new[] { "P001", "P002", "P003" }, u.Select("Barcode <> '--'").Select(r => (string)r["Barcode"]).OrderBy(b => b));
            Assert.Equal("商标B", Row(u, "Barcode", "P002")["LogoCodeName"]);
        }

        [Fact]
        public void J20_CarNumberRange_WrapsWhenBeginExceedsEnd()
        {
            // Because begin is greater than end, the range runs from car 90 upward and from the
            // lowest number up to 1. KC95 and KC01 fall inside it, and the other two cars counted
            // in J20 fall between.
            RPT030104_SE se = new RPT030104_SE { ProcedureModelTypeID = 6, KilnCarNumBegin = 90, KilnCarNumEnd = 1 };
            DataTable s = Logic.GetRPT030104SData(TestData.User, se).Data.Tables[0];
            Assert.Equal(new[] { "KC01", "KC95" }, s.Select("Kilncarcode <> '--'").Select(r => (string)r["Kilncarcode"]).OrderBy(c => c));
            Assert.Equal(2m, Row(s, "Proceduremodeltypename", "总计")["KilnCarCount"]);

            // The goods detail applies the same wrapped range and counts the 2 goods on those
            // cars.
            Assert.Equal(2m, Row(Logic.GetRPT030104IData(TestData.User, se).Data.Tables[0], "proceduremodeltypename", "总计")["GoodsCount"]);
        }

        [Fact]
        public void J23_OutputPerProcedure_OfBarcodesPastKilnExit_WithinPurview()
        {
            RPT030107_SE se = new RPT030107_SE { OverProcedureIDS = "21" };
            DataTable s = Logic.GetRPT030107SData(TestData.User, se).Data.Tables[0];

            // 19 rows in all, with a 总计 of 9. No 合计【装窑】 row appears, because 装窑 is outside the
            // user's step purview.
            Assert.Equal(19, s.Rows.Count);
            Assert.Equal(9m, Row(s, "procedurename", "总计")["overcount"]);
            Assert.Equal(3m, Row(s, "procedurename", "合计【修坯】")["overcount"]);
            Assert.Equal(0, Count(s, "procedurename", "合计【装窑】"));

            se.ProcedureIDS = "12";
            // Adding ProcedureIDS "12" to the same entity leaves a total of 3, the same figure as
            // the 修坯 group above.
            Assert.Equal(3m, Row(Logic.GetRPT030107SData(TestData.User, se).Data.Tables[0], "procedurename", "总计")["overcount"]);

            se = new RPT030107_SE { OverProcedureIDS = "21", GoodsID = "1" };
            DataTable i = Logic.GetRPT030107IData(TestData.User, se).Data.Tables[0];
            // GoodsID is a string on this entity. The detail lists one row per procedure pass, in
            // order, so 修坯 and 出窑 each appear twice.
            Assert.Equal(new[] { "成型", "修坯", "修坯", "施釉", "出窑", "出窑" }, i.Rows.Cast<DataRow>().Select(r => (string)r["procedurename"]));
        }

        [Fact]
        public void J24_CastingStockFlow_PerTypeGoodsAndUser()
        {
            // The grouting, storage and delivery windows all span March1 to March31, so every
            // count column draws on the same month.
            RPT030108_SE se = new RPT030108_SE { GTimeStart = March1, GTimeEnd = March31, STimeStart = March1, STimeEnd = March31, DTimeStart = March1, DTimeEnd = March31 };
            DataTable dt = Logic.GetRPT030108SData(TestData.User, se).Data.Tables[0];

            Assert.Equal(8, dt.Rows.Count);
            DataRow total = Row(dt, "goodstypename2", "总计");
            // The totals are 6 grouted, 5 barcodes, 1 scrap, 1 bar scrap, 3 delivered and 1 in.
            // The grouted 6 splits into 小计【G100】 5 and 合计【洗面器】 1.
            Assert.Equal(new object[] { 6m, 5m, 1m, 1m, 3m, 1m }, new[] { "groutingcount", "barcodecount", "scrapcount", "barscrapcount", "delivercount", "incount" }.Select(c => total[c]));
            Assert.Equal(5m, Row(dt, "goodscode", "小计【G100】")["groutingcount"]);
            Assert.Equal(1m, Row(dt, "goodstypename2", "合计【洗面器】")["groutingcount"]);

            se.UserCode = "U02";
            // Filtering by UserCode U02 on the same windows leaves 2 of the 6 groutings.
            Assert.Equal(2m, Row(Logic.GetRPT030108SData(TestData.User, se).Data.Tables[0], "goodstypename2", "总计")["groutingcount"]);
        }

        [Fact]
        public void NoMatch_GivesEachReportsEmptyStatus()
        {
            // Each filter here matches nothing in the loaded data. The expected status differs
            // from report to report, so each query is checked on its own line.
            Assert.Equal(ServiceResultStatus.NoData, Logic.GetRPT030102SData(TestData.User, new RPT030102_SE { ResponUserIDS = "9" }).Status);
            Assert.Equal(ServiceResultStatus.Lanlevo_DB_ERROR, Logic.GetRPT030102IData(TestData.User, new RPT030102_SE { GoodsID = 9 }).Status);
            RPT030103_SE s103 = new RPT030103_SE { RptProcedureID = 1, RptSProcedureID = 13 };
            Assert.Equal(ServiceResultStatus.Lanlevo_DB_ERROR, Logic.GetRPT030103SData(TestData.User, s103).Status);
            Assert.Equal(ServiceResultStatus.NoData, Logic.GetRPT030103IData(TestData.User, s103).Status);
            RPT030104_SE s104 = new RPT030104_SE { ProcedureModelTypeID = 6, KilnCarCode = "X" };
            Assert.Equal(ServiceResultStatus.NoData, Logic.GetRPT030104SData(TestData.User, s104).Status);
            Assert.Equal(ServiceResultStatus.Fail, Logic.GetRPT030104IData(TestData.User, s104).Status);
            Assert.Equal(ServiceResultStatus.Fail, Logic.GetRPT030104UData(TestData.User, s104).Status);
            RPT030107_SE s107 = new RPT030107_SE { OverProcedureIDS = "21", ProductionLineID = 2 };
            Assert.Equal(ServiceResultStatus.Fail, Logic.GetRPT030107SData(TestData.User, s107).Status);
            Assert.Equal(ServiceResultStatus.NoData, Logic.GetRPT030107IData(TestData.User, s107).Status);
            Assert.Equal(ServiceResultStatus.NoData, Logic.GetRPT030108SData(TestData.User, new RPT030108_SE { GTimeStart = March31, GTimeEnd = March31 }).Status);
        }
    }
}
