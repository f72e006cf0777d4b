/*
 * Checks the kiln and output reports 040102 to 040106 on the files05-08 seed. The constructor
 * loads the seed before every test. Most tests build a search entity, call the report with
 * TestData.User and read the first table of the returned DataSet, using the Column helper here and
 * Row from TestData. Rates come either as decimals rounded to four places, such as 0.3333 for one
 * in three, or as formatted text such as "  60.00%". Counts are decimals except GCount, which is
 * compared as an int.
 */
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
    /// The kiln reports of src/ReportModuleLogic.5.cs to .8.cs (040102 to 040106), on the seed
    /// tests/data/files05-08.csv.
    /// </summary>
    public class Files05To08Tests
    {
        private static readonly DateTime March = new DateTime(2026, 3, 1);
        /// <summary>
        /// The last second of the month; April is the next day, and tests end their ranges at
        /// either one.
        /// </summary>
        private static readonly DateTime MarchEnd = new DateTime(2026, 3, 31, 23, 59, 59);
        private static readonly DateTime April = new DateTime(2026, 4, 1);

        public Files05To08Tests()
        {
            TestData.Load("files05-08");
        }

        // The column's values, as strings.
        private static string[] Column(DataTable dt, string column)
        {
            // Cells that are not strings, such as DBNull or decimals, come back as null because of
            // the as cast.
            return dt.Rows.Cast<DataRow>().Select(r => r[column] as string).ToArray();
        }

        [Fact]
        public void J39_OutputPerProcedure_OneColumnPerActiveProcedure()
        {
            RPT040102_SE se = new RPT040102_SE { ProductionLineID = 1, AccountDateStart = March, AccountDateEnd = MarchEnd };
            DataTable dt = Logic.GetRPT040102SData(TestData.User, se).Data.Tables[0];

            Assert.Equal(new[] { "成型", "修坯", "施釉", "出窑", "检验" }, dt.Columns.Cast<DataColumn>().Skip(5).Select(c => c.ColumnName));
            // Of the six rows, two are 小计 rows and one is the 合计 row.
            Assert.Equal(6, dt.Rows.Count);
            Assert.Equal(2, Column(dt, "产品二级类别").Count(v => v == "小计"));
            DataRow total = Row(dt, "产品二级类别", "合计");
            Assert.Equal(new[] { 5m, 3m, 2m, 5m, 5m }, new[] { "成型", "修坯", "施釉", "出窑", "检验" }.Select(c => (decimal)total[c]));
            Assert.Equal(2m, Row(dt, "产品编码", "G101")["检验"]);
        }

        [Fact]
        public void J39_ProcedureAndTypeFilters_AndALineWithoutPurviewIsNoData()
        {
            // ProcedureIDs 10,13 keep two procedure columns, and GoodsTypeIDS 001002 leaves one
            // goods, G200, whose subtotal and total rows show -- as the product code.
            RPT040102_SE se = new RPT040102_SE { ProductionLineID = 1, AccountDateStart = March, AccountDateEnd = MarchEnd, ProcedureIDs = "10,13", GoodsTypeIDS = "001002" };
            DataTable dt = Logic.GetRPT040102SData(TestData.User, se).Data.Tables[0];
            Assert.Equal(new[] { "成型", "出窑" }, dt.Columns.Cast<DataColumn>().Skip(5).Select(c => c.ColumnName));
            Assert.Equal(new[] { "G200", "--", "--" }, Column(dt, "产品编码").OrderByDescending(v => v));
            Assert.Equal(2m, Row(dt, "产品二级类别", "合计")["出窑"]);

            se = new RPT040102_SE { ProductionLineID = 2, AccountDateStart = March, AccountDateEnd = MarchEnd };
            ServiceResultEntity result = Logic.GetRPT040102SData(TestData.User, se);
            Assert.Equal(ServiceResultStatus.NoData, result.Status);
            Assert.Null(result.Data);
        }

        [Fact]
        public void J40_KilnGradesPerWorker_AtTheReportProcedures()
        {
            // Thirteen rows, with a 总计[procedure] row for each procedure credited.
            RPT040103_SE se = new RPT040103_SE { RptProcedureID = 1, RptSProcedureID = 13, CreateTimeStart = March, CreateTimeEnd = April };
            DataTable dt = Logic.GetRPT040103SData(TestData.User, se).Data.Tables[0];

            Assert.Equal(13, dt.Rows.Count);
            DataRow casting = Row(dt, "procedurename", "总计[成型]");
            // GoodPercent is GoodCount over OutKilnCount: 4 of 5 gives 0.8.
            Assert.Equal(new[] { 5m, 4m, 1m, 0.8m }, new[] { "OutKilnCount", "GoodCount", "SubstandardCount", "GoodPercent" }.Select(c => (decimal)casting[c]));
            // Q01's backed-out fettling scan of B1 credits no one.
            DataRow fettling = Row(dt, "procedurename", "总计[修坯]");
            // For fettling, 1 good out of 3 gives 0.3333, rounded to four places.
            Assert.Equal(new[] { 3m, 1m, 1m, 1m, 0.3333m }, new[] { "OutKilnCount", "GoodCount", "BadCount", "ReFireCount", "GoodPercent" }.Select(c => (decimal)fettling[c]));
            Assert.Equal(1m, Row(dt, "usercode", "U03")["ReFireCount"]);
        }

        [Fact]
        public void J40_UserFilter_KeepsThatWorkersRows()
        {
            // UserIDS 2 leaves U02's three fettling rows plus their 总计, and no casting rows
            // remain.
            RPT040103_SE se = new RPT040103_SE { RptProcedureID = 1, RptSProcedureID = 13, CreateTimeStart = March, CreateTimeEnd = April, UserIDS = "2" };
            DataTable dt = Logic.GetRPT040103SData(TestData.User, se).Data.Tables[0];

            Assert.Equal(new[] { "修坯", "修坯", "修坯", "总计[修坯]" }, Column(dt, "procedurename"));
            Assert.Equal(1m, Row(dt, "usercode", "U02")["BadCount"]);
        }

        [Fact]
        public void J41_PassRateByLineKilnAndType_ByTheLatestGrade()
        {
            RPT040104_SE se = new RPT040104_SE { RptSProcedureID = 13, CreateTimeStart = March, CreateTimeEnd = MarchEnd };
            DataTable dt = Logic.GetRPT040104SData(TestData.User, se).Data.Tables[0];

            Assert.Equal(12, dt.Rows.Count);
            // The two 总计 rows differ only in their numbers, so they are sorted on OutKilnCount to
            // index them.
            DataRow[] totals = dt.Rows.Cast<DataRow>().Where(r => r["productionlinename"] as string == "总计").OrderByDescending(r => r["OutKilnCount"]).ToArray();
            Assert.Equal(new[] { 5m, 1m }, totals.Select(r => (decimal)r["OutKilnCount"]));
            Assert.Equal(new[] { 3m, 4m }, new[] { "GoodCount", "Qualified" }.Select(c => (decimal)totals[0][c]));
            // Here GoodPercent is padded text: 3 good of 5 gives 60.00% with two leading spaces.
            Assert.Equal("  60.00%", totals[0]["GoodPercent"]);
            // G101 was graded again, and only its latest grade counts, so it has one good and no
            // refire.
            DataRow regraded = Row(dt, "goodscode", "G101");
            Assert.Equal(new[] { 1m, 0m }, new[] { "GoodCount", "ReFireCount" }.Select(c => (decimal)regraded[c]));
        }

        [Fact]
        public void J41_WithoutStartDate_GradesStillCount_AndNoMatchIsWarningMessage()
        {
            RPT040104_SE se = new RPT040104_SE { RptSProcedureID = 13, CreateTimeEnd = MarchEnd, ProductionLineID = 2 };
            DataTable dt = Logic.GetRPT040104SData(TestData.User, se).Data.Tables[0];
            Assert.Equal(4, dt.Rows.Count);
            Assert.Equal(1m, Row(dt, "productionlinename", "总计")["ReFireCount"]);

            se.KilnID = 2;
            ServiceResultEntity result = Logic.GetRPT040104SData(TestData.User, se);
            Assert.Equal(ServiceResultStatus.WarningMessage, result.Status);
            Assert.Null(result.Data);
        }

        [Fact]
        public void J42_KilnPassRateAgainstCasting_RatiosOnTypeAndLineTotals()
        {
            RPT040105_SE se = new RPT040105_SE { RptSProcedureID = 13, CreateTimeStart = March, CreateTimeEnd = April, ProductionLineID = 1 };
            DataTable dt = Logic.GetRPT040105SData(TestData.User, se).Data.Tables[0];

            Assert.Equal(7, dt.Rows.Count);
            DataRow total = Row(dt, "productionlinename", "总计");
            Assert.Equal(new[] { 5m, 2m, 3m, 0.4m }, new[] { "OutKilnCount", "GoodCount", "Qualified", "GoodPercent" }.Select(c => (decimal)total[c]));
            Assert.Equal(7, total["GCount"]);
            Assert.Equal(new[] { 0.7143m, 0.4286m }, new[] { "OutGCount", "GoodGCount" }.Select(c => (decimal)total[c]));
            DataRow closets = Row(dt, "goodstypename2", "合计[坐便器]");
            // For closets, 0.6 and 0.4 of 5 cast are 3 and 2 pieces.
            Assert.Equal(new object[] { 5, 0.6m, 0.4m }, new[] { "GCount", "OutGCount", "GoodGCount" }.Select(c => closets[c]));
            // Kiln total rows carry no GCount; the casting ratios exist only on type and line
            // totals.
            Assert.Equal(DBNull.Value, Row(dt, "kilncode", "合计[K01]")["GCount"]);
        }

        [Fact]
        public void J42_TypeFilter_AndAnEmptyPeriodIsNoData()
        {
            // GoodsTypeIDS 001002 leaves four rows, and the line total's OutGCount becomes 0.2857,
            // that is 2/7.
            RPT040105_SE se = new RPT040105_SE { RptSProcedureID = 13, CreateTimeStart = March, CreateTimeEnd = April, GoodsTypeIDS = "001002" };
            DataTable dt = Logic.GetRPT040105SData(TestData.User, se).Data.Tables[0];
            Assert.Equal(4, dt.Rows.Count);
            Assert.Equal(0.2857m, Row(dt, "productionlinename", "总计")["OutGCount"]);

            // A period with no seeded data gives NoData.
            se = new RPT040105_SE { RptSProcedureID = 13, CreateTimeStart = new DateTime(2026, 5, 1), CreateTimeEnd = new DateTime(2026, 6, 1) };
            Assert.Equal(ServiceResultStatus.NoData, Logic.GetRPT040105SData(TestData.User, se).Status);
        }

        [Fact]
        public void J43_DefectRate_AgainstKilnOutputPerGoodsType()
        {
            // OutKilnNumByGoodsType divides each row by its own goods type's kiln output, so the
            // basins' 2 defects out of 2 give 1.
            RPT040106_SE se = new RPT040106_SE { OutKilnNumByGoodsType = true, RptSProcedureID = 13, CreateTimeStart = March, CreateTimeEnd = MarchEnd };
            DataTable dt = Logic.GetRPT040106SData(TestData.User, se).Data.Tables[0];

            Assert.Equal(4, dt.Rows.Count);
            DataRow basins = Row(dt, "goodstypename2", "洗面器");
            Assert.Equal(new[] { 2m, 2m, 1m }, new[] { "DefectCount", "OutKilnCount", "DefectPercent" }.Select(c => (decimal)basins[c]));
            // Every other row comes to 0.25.
            Assert.All(dt.Rows.Cast<DataRow>().Where(r => r != basins), r => Assert.Equal(0.25m, r["DefectPercent"]));
        }

        [Fact]
        public void J43_DefectRate_AgainstTotalKilnOutput_FilteredByDefectCode()
        {
            // Without that flag every row divides by the whole kiln output of 6, so the basins' 2
            // defects give 0.3333.
            RPT040106_SE se = new RPT040106_SE { RptSProcedureID = 13, CreateTimeStart = March, CreateTimeEnd = MarchEnd };
            DataTable dt = Logic.GetRPT040106SData(TestData.User, se).Data.Tables[0];
            Assert.All(dt.Rows.Cast<DataRow>(), r => Assert.Equal(6m, r["OutKilnCount"]));
            Assert.Equal(0.3333m, Row(dt, "goodstypename2", "洗面器")["DefectPercent"]);

            // DefectCode D02 leaves two rows, each with 1 defect of 6, that is 0.1667.
            se.DefectCode = "D02";
            dt = Logic.GetRPT040106SData(TestData.User, se).Data.Tables[0];
            Assert.Equal(new[] { "施釉", "检验" }, Column(dt, "procedurename").OrderBy(v => v));
            Assert.All(dt.Rows.Cast<DataRow>(), r => Assert.Equal(0.1667m, r["DefectPercent"]));
        }
    }
}
