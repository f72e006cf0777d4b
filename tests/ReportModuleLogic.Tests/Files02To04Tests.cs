/*
 * Checks the casting, missing-scan, print, logo-change, in-production, finished-item, part-status
 * and cast-stripped-delivered reports against the files02-04 seed. Each test fills a search
 * entity, calls the report logic with TestData.User, and turns the result into DataRow[] with
 * Rows, picking labelled rows with Row where needed. xUnit builds a new instance for every test,
 * so the constructor's Load runs before each one. Expected values are boxed and compared with
 * Equals, so their types count: 10m only equals a decimal cell, and "3" only a string cell.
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
    /// The reports of src/ReportModuleLogic.2.cs, .3.cs and .4.cs, on the seed
    /// tests/data/files02-04.csv.
    /// </summary>
    public class Files02To04Tests
    {
        /// <summary>
        /// Base day for the ranges below; AddDays gives a whole-day range and AddSeconds(-1) an end
        /// one second before a day boundary.
        /// </summary>
        private static readonly DateTime March1 = new DateTime(2026, 3, 1);

        public Files02To04Tests()
        {
            // Runs before every test, so each test sees the files02-04 seed as its counts and sums
            // expect.
            TestData.Load("files02-04");
        }

        [Fact]
        public void J4_CastingLog_OneRowPerMouldInTheDateRange()
        {
            // A one-day casting range; mould L01-01's row then carries 10, 2 and 8 as max, sum and
            // min grouting counts, and the four rows' sums add up to 6.
            RPT010105_SE se = new RPT010105_SE { GDateBegin = March1, GDateEnd = March1.AddDays(1) };
            DataRow[] rows = Rows(Logic.GetRPT010105SData(TestData.User, se));

            Assert.Equal(new[] { "L01-01", "L01-02", "L01-03", "L02-01" }, rows.Select(r => (string)r["groutingmouldcode"]));
            DataRow m1 = rows[0];
            Assert.Equal(new object[] { 10m, 2m, 8m }, new[] { m1["maxgroutingcount"], m1["sumgroutingcount"], m1["mingroutingcount"] });
            Assert.Equal(March1, m1["groutingdate"]);
            Assert.Equal("停用", rows[1]["gmouldstatusname"]);
            Assert.Equal(6m, rows.Sum(r => (decimal)r["sumgroutingcount"]));

            // The same entity is reused with its date range kept, so GoodsCode G200 narrows the
            // four moulds to L01-03 alone.
            se.GoodsCode = "G200";
            Assert.Equal("L01-03", Assert.Single(Rows(Logic.GetRPT010105SData(TestData.User, se)))["groutingmouldcode"]);
        }

        [Fact]
        public void J5_MouldRunningStatus_PerLineAndGoods()
        {
            // An empty search entity applies no filters, giving one row per line and goods pair.
            DataRow[] rows = Rows(Logic.GetRPT010106SData(TestData.User, new RPT010106_SE()));

            Assert.Equal(new[] { "L01/G100", "L01/G200", "L02/G100" }, rows.Select(r => r["groutinglinecode"] + "/" + r["goodscode"]));
            // For L01/G100, leftcount 179 is sumstandardcount 200 minus sumgroutingcount 21.
            Assert.Equal(new object[] { 2m, 200m, 21m, 179m, 59.67m }, new[] { "mouldquantity", "sumstandardcount", "sumgroutingcount", "leftcount", "leftmaxcount" }.Select(c => rows[0][c]));
            Assert.Equal("U01", rows[0]["groutingusercode"]);
            // When several workers cast the same line and goods, their codes come back
            // comma-joined in no fixed order, so they are sorted before comparing.
            Assert.Equal(new[] { "U02", "U03" }, ((string)rows[2]["groutingusercode"]).Split(',').OrderBy(s => s));

            // GoodsTypeCode and Remarks together leave only the G200 row.
            DataRow row = Assert.Single(Rows(Logic.GetRPT010106SData(TestData.User, new RPT010106_SE { GoodsTypeCode = "001002", Remarks = "东" })));
            Assert.Equal("G200", row["goodscode"]);
        }

        [Fact]
        public void J6_MissingScans_WithSubtotalsPerMissedProcedureAndGoodsType()
        {
            // Unfiltered, the 13 rows mix detail rows with 合计, 小计 and one 总计 row.
            DataRow[] rows = Rows(Logic.GetRPT010201SData(TestData.User, new RPT010201_SE()));

            Assert.Equal(13, rows.Length);
            // The grand total is 6, and both the two 合计 counts (1 + 5) and the four 小计 counts (1 +
            // 1 + 1 + 3) add up to it.
            Assert.Equal(6m, Row(rows, "BarCode", "总计")["barcodecount"]);
            Assert.Equal(new[] { 1m, 5m }, rows.Where(r => r["goodstype"] as string == "合计").Select(r => (decimal)r["barcodecount"]).OrderBy(n => n));
            Assert.Equal(new[] { 1m, 1m, 1m, 3m }, rows.Where(r => r["MissProcedureName"] as string == "小计").Select(r => (decimal)r["barcodecount"]).OrderBy(n => n));
            DataRow b1 = Row(rows, "BarCode", "B0001");
            // B0001's detail row names the missed, current and completed procedures, the
            // organisation and both repair worker codes.
            Assert.Equal(new object[] { "施釉", "入窑", "修坯", "施釉车间", "U03", "U02", "商标A[LA]" },
                new[] { "MissProcedureName", "ProcedureName", "CompleteProcedureName", "OrganizationName", "repaircode", "prepaircode", "LogoCodeName" }.Select(c => b1[c]));
        }

        [Fact]
        public void J6_DatesAndFilters_NarrowTheMissingScans_AndNoMatchIsNoData()
        {
            // Only beginCreateTime is set, so the range is open at the end, and the total drops
            // from 6 to 3.
            RPT010201_SE se = new RPT010201_SE { beginCreateTime = new DateTime(2026, 3, 4) };
            DataRow[] rows = Rows(Logic.GetRPT010201SData(TestData.User, se));
            Assert.Equal(3m, Row(rows, "BarCode", "总计")["barcodecount"]);

            // MissingProcedureIDS 12 keeps the 施釉 misses only; B0001, B0004 and B0005 make up the
            // 总计 of 3.
            rows = Rows(Logic.GetRPT010201SData(TestData.User, new RPT010201_SE { MissingProcedureIDS = "12", endCreateTime = new DateTime(2026, 3, 31) }));
            Assert.Equal(new[] { "B0001", "B0004", "B0005" }, rows.Where(r => (string)r["MissProcedureName"] == "施釉").Select(r => (string)r["BarCode"]).OrderBy(b => b));
            Assert.Equal(3m, Row(rows, "BarCode", "总计")["barcodecount"]);

            // A barcode that matches no missing scan gives the NoData status.
            Assert.Equal(ServiceResultStatus.NoData, Logic.GetRPT010201SData(TestData.User, new RPT010201_SE { Barcode = "B0006" }).Status);
        }

        [Fact]
        public void J7_PrintTransferLog_OfTheAccountInTheTimeRange()
        {
            // A two-day creation range keeps B0001 and B0002, in that order.
            RPT010301_SE se = new RPT010301_SE { createTimeBegin = March1, createTimeEnd = March1.AddDays(2) };
            DataRow[] rows = Rows(Logic.GetRPT010301SData(TestData.User, se));

            Assert.Equal(new[] { "B0001", "B0002" }, rows.Select(r => (string)r["barcode"]));
            Assert.Equal(new object[] { "商标A[LA]", "商标B" }, rows.Select(r => r["logocodename"]));
            Assert.Equal("单面模", rows[0]["gmouldtypename"]);

            // Barcode 0002 selects B0002 and its newbarcode N0002, so this filter matches part of
            // a barcode.
            Assert.Equal("N0002", Assert.Single(Rows(Logic.GetRPT010301SData(TestData.User, new RPT010301_SE { Barcode = "0002" })))["newbarcode"]);
        }

        [Fact]
        public void J8_LogoChanges_OldAndNewLogo()
        {
            // With no filter two barcodes appear; the first row gives both the old and the new
            // logo names and its procedure name.
            DataRow[] rows = Rows(Logic.GetRPT010302SData(TestData.User, new RPT010302_SE()));

            Assert.Equal(new[] { "B0001", "B0004" }, rows.Select(r => (string)r["barcode"]));
            Assert.Equal(new object[] { "商标A[LA]", "商标B" }, new[] { rows[0]["oldlogocodename"], rows[0]["newlogocodename"] });
            Assert.Equal("施釉", rows[0]["procedurename"]);

            // B0004 appears when unfiltered, so it is the later createTimeBegin that empties the
            // result, and the status is NoData.
            RPT010302_SE se = new RPT010302_SE { Barcode = "B0004", createTimeBegin = new DateTime(2026, 3, 5) };
            Assert.Equal(ServiceResultStatus.NoData, Logic.GetRPT010302SData(TestData.User, se).Status);
        }

        [Fact]
        public void J9_InProduction_ValidRowsOfTheAccount_ScrapPendingOnlyOnRequest()
        {
            // The default search returns B0001 and B0009 only, and isrefire comes back as the
            // string "1".
            DataRow[] rows = Rows(Logic.GetRPT010401SData(TestData.User, new RPT010401_SE()));

            Assert.Equal(new[] { "B0001", "B0009" }, rows.Select(r => (string)r["barcode"]));
            Assert.Equal(new object[] { "MC100W1TA0001", "MC200W10009" }, rows.Select(r => r["finishedbarcode"]));
            Assert.Equal(new object[] { "1", "出窑", "商标A[LA]" }, new[] { "isrefire", "completeprocedurename", "logocodename" }.Select(c => rows[0][c]));

            // With inscrapflag 2 and GoodsTypeCode 001001 the rows are B0001 and B0002, and
            // B0002's inscrapflag cell holds text, not a number.
            rows = Rows(Logic.GetRPT010401SData(TestData.User, new RPT010401_SE { inscrapflag = 2, GoodsTypeCode = "001001" }));
            Assert.Equal(new[] { "B0001", "B0002" }, rows.Select(r => (string)r["barcode"]));
            Assert.Equal(new object[] { "待审核的报废品", "OL0002" }, new[] { rows[1]["inscrapflag"], rows[1]["finishedbarcode"] });
        }

        [Fact]
        public void J10_FinishedItems_WithOrderAndSettlement()
        {
            // Unfiltered, B0004 is unsettled, while B0006 is settled and carries an order number,
            // kiln car position and finished barcode.
            DataRow[] rows = Rows(Logic.GetRPT010402SData(TestData.User, new RPT010402_SE()));

            Assert.Equal(new[] { "B0004", "B0006" }, rows.Select(r => (string)r["barcode"]));
            Assert.Equal(new object[] { "已结算", "ORD1", "上层", "OL0006", "否" }, new[] { "settlementflag", "orderno", "kilncarposition", "finishedbarcode", "canmanytimes" }.Select(c => rows[1][c]));
            Assert.Equal("未结算", rows[0]["settlementflag"]);

            // Barcode B000 is part of both codes, so it is the AccountDateStart that leaves only
            // B0004.
            RPT010402_SE se = new RPT010402_SE { Barcode = "B000", AccountDateStart = new DateTime(2026, 3, 7) };
            Assert.Equal("B0004", Assert.Single(Rows(Logic.GetRPT010402SData(TestData.User, se)))["barcode"]);
        }

        [Fact]
        public void J11_PartStatus_ProductionRecordsAndScrapReports()
        {
            // A month-long creation range yields 12 rows, mixing production records with scrap
            // reports.
            RPT010403_SE se = new RPT010403_SE { CreateTimeStart = March1, CreateTimeEnd = new DateTime(2026, 3, 31) };
            DataRow[] rows = Rows(Logic.GetRPT010403SData(TestData.User, se));

            Assert.Equal(12, rows.Length);
            DataRow scrap = Row(rows, "barcode", "B0002");
            // For a scrap report, procedurename holds a composed text naming the completed and
            // responsible procedures, the responsible worker and the reason, and goodslevelname
            // holds the audit result with its worker and time.
            Assert.Equal("损坯-完成工序【修坯】-责任工序【施釉】-责任工号【[U02]李四】-原因【裂纹】", scrap["procedurename"]);
            Assert.Equal("审核通过([U02]李四 2026-03-03 10:00:00)", scrap["goodslevelname"]);

            // Setting Barcode on the same entity keeps the range. B0005 has three rows, in this
            // order, and the as string cast turns the first row's DBNull grade into null.
            se.Barcode = "B0005";
            rows = Rows(Logic.GetRPT010403SData(TestData.User, se));
            Assert.Equal(new object[] { null, "撤销([U02]李四 2026-03-03 11:00:00)", "正品" }, rows.Select(r => r["goodslevelname"] as string));
        }

        [Fact]
        public void J38_CastStrippedDelivered_PerWorkerGoodsAndLine()
        {
            // The casting range ends one second before the third day, so it covers exactly two
            // days.
            RPT040101_SE se = new RPT040101_SE { GroutingDateStart = March1, GroutingDateEnd = March1.AddDays(2).AddSeconds(-1), DateDifference = 1 };
            DataRow[] rows = Rows(Logic.GetRPT040101SData(TestData.User, se));

            // Ten rows: details, a 合计[worker] row per worker, and one 总计 row.
            Assert.Equal(10, rows.Length);
            DataRow total = Row(rows, "usercode", "总计");
            Assert.Equal(new object[] { 6m, 5m, 2m }, new[] { total["groutingnum"], total["strippingnum"], total["delivernum"] });
            // 83.33% matches 5 stripped out of 6 cast, and Trim drops any padding around the text.
            Assert.Equal("83.33%", ((string)total["gspercent"]).Trim());
            Assert.Equal(4m, Row(rows, "usercode", "合计[U01]")["groutingnum"]);
            // U01 can have rows for several goods, so the G100 rows are picked out first.
            DataRow detail = Row(rows.Where(r => (string)r["goodscode"] == "G100").ToArray(), "usercode", "U01");
            // mouldquantity is a string cell while the counts are decimals.
            Assert.Equal(new object[] { "L01", "3", "坐便器", "白釉", 3m, 1m }, new[] { "groutinglinecode", "mouldquantity", "goodstypename", "glazetype", "strippingnum", "delivernum" }.Select(c => detail[c]));

            // A null search entity is accepted and covers the whole seed: 7, 6 and 3, against 6, 5
            // and 2 in the two-day range.
            total = Row(Rows(Logic.GetRPT040101SData(TestData.User, null)), "usercode", "总计");
            Assert.Equal(new object[] { 7m, 6m, 3m }, new[] { total["groutingnum"], total["strippingnum"], total["delivernum"] });
        }

        [Fact]
        public void J38_CreateTimeRangeAndWorkerFilter_AndNoMatchIsNoData()
        {
            // The GCTime range ends at midday of the second day, and UserIDS 3 leaves only U03's
            // two details, its 合计 and the 总计.
            RPT040101_SE se = new RPT040101_SE { GCTimeBegin = March1, GCTimeEnd = March1.AddDays(1).AddHours(12), DateDifference = 1, UserIDS = "3" };
            DataRow[] rows = Rows(Logic.GetRPT040101SData(TestData.User, se));
            // Ordinal sorting puts U03 ahead of both labels and 合计 ahead of 总计, whatever the
            // current culture.
            Assert.Equal(new[] { "U03", "U03", "合计[U03]", "总计" }, rows.Select(r => (string)r["usercode"]).OrderBy(s => s, StringComparer.Ordinal));
            Assert.Equal(1m, Row(rows, "usercode", "总计")["delivernum"]);

            // A casting range with no seeded casting gives NoData.
            se = new RPT040101_SE { GroutingDateStart = March1.AddDays(20), GroutingDateEnd = March1.AddDays(21) };
            Assert.Equal(ServiceResultStatus.NoData, Logic.GetRPT040101SData(TestData.User, se).Status);
        }
    }
}
