/*
 * Runs the report queries of ReportModuleLogic against a seed and checks row counts, column values
 * and labelled total rows of the tables they return. Most reports return a ServiceResultEntity
 * whose tables are read through Rows, while GetProductionData returns a DataTable directly.
 * Filters come in as search entities or as name/value request properties, and the tests compare
 * filtered calls with unfiltered ones on the same seed. An empty result looks different from one
 * report to the next: an empty table, NoData with Data null, or Data holding an empty first table.
 */
using System;
using System.Data;
using System.Linq;
using Brisalin.LANLEVO.PRD.Basics.BaseResources.Constant;
using Brisalin.LANLEVO.PRD.WCF.DataModels;
using Brisalin.LANLEVO.PRD.WCF.DataModels.PMModule;
using Xunit;
using static ReportModuleLogic.Tests.TestData;
using Logic = Brisalin.LANLEVO.PRD.Service.ReportModuleLogic.ReportModuleLogic;

namespace ReportModuleLogic.Tests
{
    /// <summary>
    /// The reports of src/ReportModuleLogic.19.cs to .22.cs, on the seed tests/data/files19-22.csv.
    /// </summary>
    public class Files19To22Tests
    {
        /// <summary>
        /// xUnit creates a new instance for every test, so Load runs before each test and one
        /// test's changes do not carry over into the next.
        /// </summary>
        public Files19To22Tests()
        {
            TestData.Load("files19-22");
        }

        [Fact]
        public void J61_ProductionData_OfTheUsersProcedures()
        {
            // An empty search entity sets no filter, so only the user's procedures limit the rows,
            // and the test expects them in productiondataid order 1, 2, 3.
            DataTable dt = Logic.GetProductionData(new SearchProductionDataEntity(), TestData.User);

            Assert.Equal(new[] { 1m, 2m, 3m }, dt.Rows.Cast<DataRow>().Select(r => (decimal)r["productiondataid"]));
            Assert.Equal("坐便器", dt.Rows[0]["goodstypename"]);
        }

        [Fact]
        public void J61_Filters_NarrowTheRecords_AndNoMatchIsAnEmptyTable()
        {
            // Goods type code, the rework flag given as the string "1" and a begin date combine to
            // leave only B0002, and Assert.Single fails if any other row also matches.
            SearchProductionDataEntity se = new SearchProductionDataEntity { GoodsTypeCode = "001002", IsRework = "1", BeginDate = new DateTime(2026, 3, 1) };
            Assert.Equal("B0002", Assert.Single(Logic.GetProductionData(se, TestData.User).Rows.Cast<DataRow>())["barcode"]);

            // ProcedureIDS takes a comma-separated id list; together with kiln K1 and car position
            // 3, only record 3 remains.
            se = new SearchProductionDataEntity { KilnCode = "K1", KilnCarPosition = 3, ProcedureIDS = "2,3" };
            Assert.Equal(3m, Assert.Single(Logic.GetProductionData(se, TestData.User).Rows.Cast<DataRow>())["productiondataid"]);

            // When no record matches the end date, the result is an empty table rather than null,
            // so callers can read Rows without a check.
            Assert.Empty(Logic.GetProductionData(new SearchProductionDataEntity { EndDate = new DateTime(2026, 2, 28) }, TestData.User).Rows);
        }

        [Fact]
        public void J56_ThermometerReadings_OfTheUsersThermometers()
        {
            // RecordDateStr is the reading time formatted as month-day hour:minute, as 03-01 08:05
            // for the first reading.
            DataRow[] rows = Rows(Logic.GetRPT080106IData(TestData.User, new CelsiusRecordEntity()));

            Assert.Equal(new[] { 25.5m, 26m, 24m }, rows.Select(r => (decimal)r["celsius"]));
            Assert.Equal("03-01 08:05", rows[0]["RecordDateStr"]);
            Assert.Equal("窑头温度计", rows[0]["thermometername"]);

            // Thermometer ids, a date range and a remarks text together narrow the three readings
            // to the single reading of 26.
            CelsiusRecordEntity se = new CelsiusRecordEntity { ThermometerIDS = "1,2", RecordDate = new DateTime(2026, 3, 1), RecordDateEnd = new DateTime(2026, 3, 2), Remarks = "窑" };
            Assert.Equal(26m, Assert.Single(Rows(Logic.GetRPT080106IData(TestData.User, se)))["celsius"]);

            // When nothing matches, this report returns NoData with Data null, while
            // GetRPT010404Data below still returns a table when its result is empty.
            ServiceResultEntity none = Logic.GetRPT080106IData(TestData.User, new CelsiusRecordEntity { ThermometerIDS = "2" });
            Assert.Equal(ServiceResultStatus.NoData, none.Status);
            Assert.Null(none.Data);
        }

        [Fact]
        public void J26_SemiCheckSummary_TotalsPerReworkProcedure()
        {
            // The 9 rows mix detail rows with 合计【...】 subtotal rows per rework procedure and one
            // 总计 row, so the test finds rows by label rather than by position.
            DataRow[] rows = Rows(Logic.GetRPT030110Data(TestData.User, new SemiCheckEntity()));

            Assert.Equal(9, rows.Length);
            DataRow total = rows.Single(r => (string)r["reworkprocedurename"] == "总计");
            // The 总计 row adds up all five count columns: 3 reworks and 1 in each of the other four
            // counts.
            Assert.Equal(new[] { 3m, 1m, 1m, 1m, 1m }, new[] { "reworkcount", "badcount", "renocount", "regoodcount", "rebadcount" }.Select(c => (decimal)total[c]));
            DataRow repair = rows.Single(r => (string)r["reworkprocedurename"] == "合计【修坯】");
            Assert.Equal(3m, repair["reworkcount"]);
            DataRow detail = rows.Single(r => (string)r["goodscode"] == "G100" && (string)r["reworkusercode"] == "U02");
            Assert.Equal(1m, detail["renocountsum"]);
            // Only one G100 row has badcount 1, and that row belongs to user U03.
            Assert.Equal("U03", rows.Single(r => (decimal)r["badcount"] == 1 && (string)r["goodscode"] == "G100")["reworkusercode"]);

            // SemiCheckType and CProcedureIDS are strings; with type 2 and completed procedure 3,
            // the 总计 row still has badcount 1.
            SemiCheckEntity se = new SemiCheckEntity { SemiCheckType = "2", CProcedureIDS = "3" };
            Assert.Equal(1m, Rows(Logic.GetRPT030110Data(TestData.User, se)).Single(r => (string)r["reworkprocedurename"] == "总计")["badcount"]);
        }

        [Fact]
        public void J57_SemiCheckDetail_OneRowPerValidDefect()
        {
            DataRow[] rows = Rows(Logic.GetRPT080107IData(TestData.User, new SemiCheckEntity()));

            // Each valid defect gives one row, 6 in all, and the backed-out B0005 shows its flag
            // as the text 撤销 rather than as a code.
            Assert.Equal(6, rows.Length);
            Assert.Equal("撤销", rows.Single(r => (string)r["BarCode"] == "B0005")["BackOutFlag"]);
            Assert.Equal("施釉", rows.Single(r => (string)r["BarCode"] == "B0001")["CurrProcedureName"]);

            // BackOutFlag "0" keeps only records that were not backed out; with type 2 and
            // position 1 a single defect remains, and its code and name are joined with -> in both
            // name columns.
            rows = Rows(Logic.GetRPT080107IData(TestData.User, new SemiCheckEntity { SemiCheckType = "2", DefectPositionIDS = "1", BackOutFlag = "0" }));
            DataRow defect = Assert.Single(rows);
            Assert.Equal("D01->开裂", defect["DefectName"]);
            Assert.Equal("W1->正面", defect["DefectPositionName"]);
            Assert.Equal("王五", defect["DefectUser"]);
        }

        [Fact]
        public void J58_SemiReworkList_FilteredByCompletedProcedureIds()
        {
            DataRow[] rows = Rows(Logic.GetRPT080108IData(TestData.User, new SemiCheckEntity()));
            Assert.Equal(5, rows.Length);

            // The end time is the last second of its day, so reworks late on that day still match;
            // the defect codes are sorted before comparison because the query's row order is not
            // asserted.
            rows = Rows(Logic.GetRPT080108IData(TestData.User, new SemiCheckEntity { CProcedureIDS = "3", SemiCheckUserCode = "U01", SemiCheckDateTimeEnd = new DateTime(2026, 3, 2, 23, 59, 59) }));
            Assert.Equal(new[] { "D01", "D02" }, rows.Select(r => (string)r["DEFECTCODE"]).OrderBy(c => c));
            Assert.Equal("修坯", rows[0]["REWORKPNAME"]);
            Assert.Equal("施釉", rows[0]["CurrPROCEDURENAME"]);

            // A barcode that matches no record gives NoData.
            Assert.Equal(ServiceResultStatus.NoData, Logic.GetRPT080108IData(TestData.User, new SemiCheckEntity { BarCode = "B9" }).Status);
        }

        [Fact]
        public void J59_SemiReworkDayCount_CountsEachReworkOnce()
        {
            // The day is passed as a yyyy-MM-dd string and GOODSCOUNT comes back as text, so the
            // assertions compare strings; 合计 adds the per-goods counts, 2 + 1 = 3.
            DataRow[] rows = Rows(Logic.GetSemiReworkDayCount(TestData.User, "2026-03-02"));

            Assert.Equal("2", rows.Single(r => (string)r["GOODSCODE"] == "G100")["GOODSCOUNT"]);
            Assert.Equal("1", rows.Single(r => (string)r["GOODSCODE"] == "G200")["GOODSCOUNT"]);
            Assert.Equal("3", rows.Single(r => (string)r["GOODSCODE"] == "合计")["GOODSCOUNT"]);

            // A day without reworks gives an empty table: over no rows Oracle has no grand total.
            Assert.Empty(Rows(Logic.GetSemiReworkDayCount(TestData.User, "2026-03-05")));
        }

        [Fact]
        public void J28_ShippedByPeriod_TotalsPerOrderAndBrand()
        {
            // This report labels its totals with 【】 brackets, while GetRPT0030112SumData and
            // GetRPT0030112NData below use [], so label lookups must use the form of the report
            // being read.
            DataRow[] rows = Rows(Logic.GetRPT0030112SData(TestData.User, new SearchFinishedProductEntity()));

            // Brand and order totals; the brand subtotal of the shipment without an order and the
            // rows rolled up above the brand are dropped, as Oracle drops them.
            Assert.Equal(new[] { "合计【商标A】:1", "合计【商标A】:2", "合计【商标B】:1" },
                rows.Where(r => ((string)r["logoname"]).StartsWith("合计")).Select(r => r["logoname"] + ":" + r["COUNT"]).OrderBy(s => s));
            // The order totals agree with the brand subtotals: ORD01 3 plus ORD02 1 gives 4, the
            // same as the brand rows 1 + 2 + 1; orderno is read with as string because some rows
            // hold DBNull there.
            Assert.Equal(new[] { "总计【ORD01】:3", "总计【ORD02】:1" },
                rows.Where(r => (r["orderno"] as string ?? "").StartsWith("总计")).Select(r => r["orderno"] + ":" + r["COUNT"]).OrderBy(s => s));
            // Four rows have gid 0, and one of them, for G100, has logoid compared as the string
            // "1".
            Assert.Equal(4, rows.Count(r => (decimal)r["gid"] == 0));
            Assert.Equal("1", rows.First(r => (decimal)r["gid"] == 0 && (string)r["goodscode"] == "G100")["logoid"]);

            // No seeded shipment falls after this start date, so the result is NoData.
            SearchFinishedProductEntity se = new SearchFinishedProductEntity { FHTimeStart = new DateTime(2026, 3, 13) };
            Assert.Equal(ServiceResultStatus.NoData, Logic.GetRPT0030112SData(TestData.User, se).Status);
        }

        [Fact]
        public void J28_Totals_Days_Goods_AndDetail()
        {
            // FHTimeEnd is the last second of its day so that late shipments still count; here
            // ORD01's 合计 equals the 总计 of 3, so ORD01 holds every piece in the window.
            ClientRequestEntity cre = Request("FHTimeStart", new DateTime(2026, 3, 10), "FHTimeEnd", new DateTime(2026, 3, 11, 23, 59, 59));
            DataRow[] sum = Rows(Logic.GetRPT0030112SumData(cre, TestData.User));
            Assert.Equal(6, sum.Length);
            Assert.Equal(3m, sum.Single(r => (string)r["orderno"] == "合计[ORD01]")["count"]);
            Assert.Equal(2m, sum.Single(r => (string)r["logoname"] == "小计[商标A]")["count"]);
            Assert.Equal(3m, sum.Single(r => (string)r["orderno"] == "总计")["count"]);

            // With no range set, the day report gives 10 rows, and its 总计 of 5 includes the 2
            // pieces in one day's 合计 row.
            DataRow[] days = Rows(Logic.GetRPT0030112NData(Request(), TestData.User));
            Assert.Equal(10, days.Length);
            Assert.Equal(2m, days.Single(r => (string)r["fhtime"] == "合计[2026-03-12]")["goodscount"]);
            Assert.Equal(5m, days.Single(r => (string)r["fhtime"] == "总计")["goodscount"]);

            // LogoIDS limits the goods to logo 1; the 合计 row has -- as its mcode and repeats the
            // count of the only goods, 4.
            DataRow[] goods = Rows(Logic.GetRPT0030112GNData(Request("LogoIDS", "1"), TestData.User));
            Assert.Equal(new[] { "G100:MC100:4", "合计:--:4" }, goods.Select(r => r["goodscode"] + ":" + r["mcode"] + ":" + r["goodscount"]).OrderBy(s => s));

            // The detail needs order, goods and logo ids; B0002 has no finished barcode, and
            // because DBNull concatenates as an empty string the entry reads B0002:.
            DataRow[] detail = Rows(Logic.GetRPT0030112DetailSData(TestData.User, new SearchFinishedProductEntity { OrderID = 1, GoodsID = 1, LogoID = 1 }));
            Assert.Equal(new[] { "B0001:OL0001", "B0002:" }, detail.Select(r => r["BARCODE"] + ":" + r["FINISHEDBARCODE"]).OrderBy(s => s));

            Assert.Equal(ServiceResultStatus.NoData, Logic.GetRPT0030112NData(Request("OrderNo", "ORD9"), TestData.User).Status);
        }

        [Fact]
        public void J29_OneDaysShipments_PerOrderAndGoods()
        {
            // A null goods code leaves goods unfiltered; after the ORD02 row comes a row with an
            // empty orderno that carries the same count of 1.
            DataRow[] rows = Rows(Logic.GetRPT0030112NPDAData(new DateTime(2026, 3, 12), null, TestData.User));

            Assert.Equal(new[] { "ORD02:1", ":1" }, rows.Select(r => r["orderno"] + ":" + r["goodscount"]));
            // Goods code G2 matches nothing on that day, so the result is NoData.
            Assert.Equal(ServiceResultStatus.NoData, Logic.GetRPT0030112NPDAData(new DateTime(2026, 3, 12), "G2", TestData.User).Status);
        }

        [Fact]
        public void J12_MonthlySnapshot_OfOneMonth()
        {
            // The month is passed as a yyyy-MM string, and the snapshot rows come back with B0002
            // first.
            DataRow[] rows = Rows(Logic.GetRPT010404Data(Request("BackupMonth", "2026-02"), TestData.User));

            Assert.Equal(new[] { "B0002", "B0001" }, rows.Select(r => (string)r["BarCode"]));
            Assert.Equal(new object[] { "商标B", "MC100W1TB0002", "正常" }, new[] { "LogoCodeName", "FinishedBarCode", "inscrapflag" }.Select(c => rows[0][c]));
            // The second row shows the scrap flag as display text and IsReFire as the string "1".
            Assert.Equal(new object[] { "商标A[LA]", "OL0001", "待审核的报废品", "1" }, new[] { "LogoCodeName", "FinishedBarCode", "inscrapflag", "IsReFire" }.Select(c => rows[1][c]));

            // A month with no snapshot still returns Data with an empty first table; the status is
            // not checked here.
            ServiceResultEntity none = Logic.GetRPT010404Data(Request("BackupMonth", "2025-12"), TestData.User);
            Assert.Empty(none.Data.Tables[0].Rows);
        }
    }
}
