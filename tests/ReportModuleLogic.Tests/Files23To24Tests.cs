/*
 * Tests the valuation, price-type maintenance, mould, scrap and semi-finished stock reports of
 * ReportModuleLogic against their seed. The constructor reloads the seed and then moves the
 * PostgreSQL serial sequence of tp_mst_unitprice up to the largest seeded id, so a row that
 * SetRPT01040501Data inserts gets a fresh id. Most tests pass their filters through March, which
 * fixes the date window to a whole month, then read Data.Tables[0] and find rows by label with
 * Row. Some reports build their columns from the data, so the tests check the column names that
 * follow the fixed leading columns.
 */
using System;
using System.Data;
using System.Linq;
using Brisalin.LANLEVO.PRD.Basics.BaseResources.Constant;
using Brisalin.LANLEVO.PRD.Basics.DataAccess;
using Brisalin.LANLEVO.PRD.Service.DataModels;
using Brisalin.LANLEVO.PRD.WCF.DataModels;
using Npgsql;
using Xunit;
using static ReportModuleLogic.Tests.TestData;
using Logic = Brisalin.LANLEVO.PRD.Service.ReportModuleLogic.ReportModuleLogic;

namespace ReportModuleLogic.Tests
{
    /// <summary>
    /// The reports of src/ReportModuleLogic.23.cs and .24.cs, on the seed tests/data/files23-24.csv.
    /// </summary>
    public class Files23To24Tests
    {
        public Files23To24Tests()
        {
            TestData.Load("files23-24");
            // The seed gives the unit-price types their ids; new ones continue after them, as
            // Oracle's sequence would.
            using (NpgsqlConnection conn = new NpgsqlConnection(DataManager.ConnectionString))
            using (NpgsqlCommand cmd = new NpgsqlCommand("SELECT setval(pg_get_serial_sequence('tp_mst_unitprice', 'id'), (SELECT max(id) FROM tp_mst_unitprice))", conn))
            {
                // In PostgreSQL, explicit ids in seed rows do not move a serial sequence forward;
                // setval to max(id) makes the next nextval return max + 1, which J14 sees as id 5.
                conn.Open();
                cmd.ExecuteNonQuery();
            }
        }

        // A request for March 2026 with the given further properties.
        private static ClientRequestEntity March(params object[] properties)
        {
            // The properties passed in are applied first and then DateBegin and DateEnd are
            // overwritten, so any date given as a property is lost; the end is the month's last
            // second so records on its final day still count.
            ClientRequestEntity cre = Request(properties);
            cre.Properties["DateBegin"] = new DateTime(2026, 3, 1);
            cre.Properties["DateEnd"] = new DateTime(2026, 3, 31, 23, 59, 59);
            return cre;
        }

        [Fact]
        public void J13_ShippedGoodsValued_OneColumnPerActivePriceType()
        {
            // No price-type or logo filter is set, so the table has one row per goods and logo
            // and, after five fixed columns, one price column per active type followed by one
            // 总【...】 column per type.
            DataTable dt = Logic.GetRPT010405Data(March(), TestData.User).Data.Tables[0];

            Assert.Equal(new[] { "G100/商标A", "G100/商标B", "G200/商标A" }, dt.Rows.Cast<DataRow>().Select(r => r["goodscode"] + "/" + r["logoname"]));
            Assert.Equal(new[] { "出厂价", "零售价", "总【出厂价】", "总【零售价】" }, dt.Columns.Cast<DataColumn>().Skip(5).Select(c => c.ColumnName));
            // Each total is count times unit price: row 0 has 3 pieces at 100 and 150, giving 300
            // and 450; row 1 has 1 piece at 90 and no 零售价, giving 90 and 0.
            Assert.Equal(new object[] { "坐便器", 3m, 100m, 150m, 300m, 450m }, new[] { 0, 4, 5, 6, 7, 8 }.Select(i => dt.Rows[0][i]));
            Assert.Equal(new object[] { 1m, 90m, 0m, 90m, 0m }, new[] { 4, 5, 6, 7, 8 }.Select(i => dt.Rows[1][i]));
            // A goods and logo pair with nothing shipped still gets a row, with fpcount 0.
            Assert.Equal(0m, dt.Rows[2]["fpcount"]);
        }

        [Fact]
        public void J13_Filters_PriceTypeAndLogo_AndNoMatchIsNoDataWithData()
        {
            // UPName 零售 matches the 零售价 type by part of its name, so only that type's two columns
            // remain, and LogoName 商标B leaves a single row.
            DataTable dt = Logic.GetRPT010405Data(March("UPName", "零售", "LogoName", "商标B"), TestData.User).Data.Tables[0];
            Assert.Equal("G100", Assert.Single(dt.Rows.Cast<DataRow>())["goodscode"]);
            Assert.Equal(new[] { "零售价", "总【零售价】" }, dt.Columns.Cast<DataColumn>().Skip(5).Select(c => c.ColumnName));

            // Goods that match nothing give NoData, but Data still holds a table with no rows.
            ServiceResultEntity result = Logic.GetRPT010405Data(March("GoodsCode", "G9"), TestData.User);
            Assert.Equal(ServiceResultStatus.NoData, result.Status);
            Assert.Empty(result.Data.Tables[0].Rows);
        }

        [Fact]
        public void J14_SavedGridRows_AreAddedChangedAndDeleted()
        {
            // The grid is the DataSet this call returns; its first table lists the price types,
            // and edits go back to the save in the same DataSet.
            DataSet grid = Logic.GetRPT01040501Data(new ClientRequestEntity(), TestData.User).Data;
            DataTable dt = grid.Tables[0];
            Assert.Equal(new[] { "出厂价", "零售价", "旧价" }, dt.Rows.Cast<DataRow>().Select(r => (string)r["name"]));

            dt.Rows[1]["name"] = "零售价2";
            // Delete on an unchanged row only marks it Deleted, so the row stays in the DataSet
            // for the save to act on, whereas Rows.Remove would take it out of the table
            // altogether.
            dt.Rows[2].Delete();
            // A row added with no display number stores 0.
            dt.Rows.Add(null, "批发价", null, "1");
            // The changed, deleted and added rows are all saved in this one call.
            Logic.SetRPT01040501Data(new ClientRequestEntity { Data = grid }, TestData.User);

            dt = Logic.GetRPT01040501Data(new ClientRequestEntity(), TestData.User).Data.Tables[0];
            Assert.Equal(new[] { "出厂价", "零售价2", "批发价" }, dt.Rows.Cast<DataRow>().Select(r => (string)r["name"]));
            // The new row takes id 5 from the sequence set in the constructor.
            Assert.Equal(new object[] { 5m, 0m }, new[] { dt.Rows[2]["id"], dt.Rows[2]["displayno"] });
            // The saved type then appears at once as the first price column, index 5, of the
            // valuation report.
            Assert.Equal("批发价", Logic.GetRPT010405Data(March(), TestData.User).Data.Tables[0].Columns[5].ColumnName);
        }

        [Fact]
        public void J16_MouldTracking_PlacementsThenCastings_AndUnknownMouldIsNoData()
        {
            // Tables[0] lists the mould's placements by grouting mould code and Tables[1] its
            // castings by barcode, each in the order asserted.
            ServiceResultEntity result = Logic.GetRPT020105Data(March("MouldBarcode", "M001"), TestData.User);

            Assert.Equal(new[] { "L01-01", "L02-01" }, result.Data.Tables[0].Rows.Cast<DataRow>().Select(r => (string)r["groutingmouldcode"]));
            Assert.Equal(new[] { "B005", "B003", "B004" }, result.Data.Tables[1].Rows.Cast<DataRow>().Select(r => (string)r["barcode"]));

            // An unknown mould gives NoData, yet Data is still not null.
            result = Logic.GetRPT020105Data(March("MouldBarcode", "M999"), TestData.User);
            Assert.Equal(ServiceResultStatus.NoData, result.Status);
            Assert.NotNull(result.Data);
        }

        [Fact]
        public void J30_MouldSummary_PerGoodsForTheMonth_OrPerMouldOfOneGoods()
        {
            // YYYYMM is the month as a six-digit string.
            ClientRequestEntity cre = Request("YYYYMM", "202603");
            DataTable dt = Logic.GetRPT030113Data(cre, TestData.User).Data.Tables[0];

            Assert.Equal(new[] { "G100", "G200", "合计" }, dt.Rows.Cast<DataRow>().Select(r => (string)r["goodscode"]));
            // Row 1 is G200: 2 moulds, 1 new, 1 ended and 3 groutings.
            Assert.Equal(new object[] { 2m, 1m, 1m, 3m }, new[] { "mouldcount", "newmouldcount", "endmouldcount", "groutingnum" }.Select(c => dt.Rows[1][c]));
            Assert.Equal(7m, dt.Rows[2]["groutingnum"]);
            // The 合计 row's average of 1.75 equals 7 divided by 4.
            Assert.Equal(1.75m, dt.Rows[2]["avggroutingnum"]);

            // Adding GoodsID and Type 2 to the same request switches the report to one row per
            // mould of goods 1.
            cre.Properties["GoodsID"] = 1;
            cre.Properties["Type"] = 2;
            dt = Logic.GetRPT030113Data(cre, TestData.User).Data.Tables[0];
            Assert.Equal(new[] { "M001/L02-01/2", "M002/L01-02/2" }, dt.Rows.Cast<DataRow>().Select(r => r["mouldcode"] + "/" + r["groutingmouldcode"] + "/" + r["groutingnum"]));

            // A goods code that matches nothing gives NoData.
            Assert.Equal(ServiceResultStatus.NoData, Logic.GetRPT030113Data(Request("YYYYMM", "202603", "GoodsCode", "G9"), TestData.User).Status);
        }

        [Fact]
        public void J31_ScrapSummary_PerProcedureAndGoods_FilteredByScrapType()
        {
            DataTable dt = Logic.GetRPT030114Data(March(), TestData.User).Data.Tables[0];
            // The 总计 of 4 spans every scrap type, and 2 of those fall under 修坯.
            Assert.Equal(4m, Row(dt, "procedurename", "总计")["scrapcount"]);
            Assert.Equal(2m, Row(dt, "procedurename", "合计[修坯]")["scrapcount"]);

            // ScrapTypes 0 and GoodsIDs 1,3 leave only 修坯: its detail row, its subtotal and a 总计
            // of 1.
            dt = Logic.GetRPT030114Data(March("ScrapTypes", "0", "GoodsIDs", "1,3"), TestData.User).Data.Tables[0];
            Assert.Equal(new[] { "修坯", "合计[修坯]", "总计" }, dt.Rows.Cast<DataRow>().Select(r => (string)r["procedurename"]));
            Assert.Equal(1m, dt.Rows[2]["scrapcount"]);

            // No goods has id 9, so the result is NoData.
            Assert.Equal(ServiceResultStatus.NoData, Logic.GetRPT030114Data(March("GoodsIDs", "9"), TestData.User).Status);
        }

        [Fact]
        public void J32_TechDepartmentScrap_SummaryAndTheDetailOfOneGoods()
        {
            // PTID chooses the template, and Row finds a row by its label.
            DataTable dt = Logic.GetRPT030115Data(March("PTID", 1), TestData.User).Data.Tables[0];
            Assert.Equal(4m, Row(dt, "tecdepname", "总计")["d"]);
            DataRow row = Row(dt, "tecdepname", "成型部");
            // gcc is d over gc: 1.5 / 4 = 0.375.
            Assert.Equal(new object[] { "G100", 1.5m, 4m, 0.375m }, new[] { "goodscode", "d", "gc", "gcc" }.Select(c => row[c]));
            // Template 2 takes only the scrap reported at 修坯: S1 and S3.
            Assert.Equal(2m, Row(Logic.GetRPT030115Data(March("PTID", 2), TestData.User).Data.Tables[0], "tecdepname", "总计")["d"]);
            // Even with a valid template, a goods code that matches nothing gives NoData.
            Assert.Equal(ServiceResultStatus.NoData, Logic.GetRPT030115Data(March("PTID", 1, "GoodsCode", "G9"), TestData.User).Status);

            // The detail for goods 1 lists B102 twice, and its d values add up to 3, less than the
            // 总计 of 4 above, which spans every goods.
            dt = Logic.GetRPT030115DData(March("PTID", 1, "GoodsID", "1"), TestData.User).Data.Tables[0];
            Assert.Equal(new[] { "B101", "B102", "B102", "B104" }, dt.Rows.Cast<DataRow>().Select(r => (string)r["barcode"]));
            Assert.Equal(3m, dt.Rows.Cast<DataRow>().Sum(r => (decimal)r["d"]));
        }

        [Fact]
        public void J33_SemiFinishedScrap_PivotsTheSemiFinishedDepartments()
        {
            // The department columns come after eight fixed columns, one for each semi-finished
            // department of the user's account.
            ServiceResultEntity result = Logic.GetRPT030115SData(March("PTID", 1), TestData.User);
            DataTable dt = result.Data.Tables[0];

            Assert.Equal(new[] { "成型部", "施釉部" }, dt.Columns.Cast<DataColumn>().Skip(8).Select(c => c.ColumnName));
            DataRow total = Row(dt, "gt2name", "合计");
            // In the 合计 row the department columns add up to d, 2 + 1 = 3, and gcc is d over gc
            // rounded to four places, 3 / 7 = 0.4286.
            Assert.Equal(new object[] { 7m, 0.4286m, 3m, 0.5m, 2.5m, 2m, 1m }, new[] { "gc", "gcc", "d", "c", "g", "成型部", "施釉部" }.Select(c => total[c]));
            Assert.Equal(0.5m, Row(dt, "gt2name", "小计[坐便器]")["gcc"]);
            Assert.Equal(0.5m, dt.Rows.Cast<DataRow>().Single(r => Equals(r["gt2name"], "坐便器") && Equals(r["td2name"], "施釉部"))["c"]);

            // Another account has no procedures in a department: no columns, and the status says so.
            result = Logic.GetRPT030115SData(March("PTID", 1), new SUserInfo { AccountID = 2, UserID = 9, UserCode = "U09" });
            Assert.Equal(ServiceResultStatus.ServerLogicError, result.Status);
            // Data still comes back with this status, and its table keeps only the eight fixed
            // columns.
            Assert.Equal(8, result.Data.Tables[0].Columns.Count);

            // A department name with double quotes still heads its column.
            result = Logic.GetRPT030115SData(March("PTID", 1), new SUserInfo { AccountID = 3, UserID = 9, UserCode = "U09" });
            // Column 8 is the first department column, and its name keeps the quotes exactly as
            // stored.
            Assert.Equal("\"检验\"部", result.Data.Tables[0].Columns[8].ColumnName);
        }

        [Fact]
        public void J34_SemiFinishedStock_PerGoodsPerLineAndUser_AndItsBarcodes()
        {
            ClientRequestEntity cre = new ClientRequestEntity();
            // An empty request sets no line, date or goods filter.
            DataTable dt = Logic.GetRPT030116GoodsData(cre, TestData.User).Data.Tables[0];
            Assert.Equal(new object[] { 3m, 2m, 1.5m, 1m }, new[] { "rdcount", "gldcount", "rddays", "ProfitNum" }.Select(c => Row(dt, "goodscode", "G100")[c]));
            // The 合计[洗面器] row is a per-type subtotal, while 总计 covers every type.
            Assert.Equal(2m, Row(dt, "goodstypename2", "合计[洗面器]")["rdcount"]);
            Assert.Equal(new object[] { 5m, 1m }, new[] { "rdcount", "ProfitNum" }.Select(c => Row(dt, "goodstypename2", "总计")[c]));

            // Only rows with gid 0 are compared, sorted ordinally; a DBNull ProfitNum concatenates
            // as an empty string, which gives G200/L01/U01/.
            dt = Logic.GetRPT030116UserData(cre, TestData.User).Data.Tables[0];
            Assert.Equal(new[] { "G100/L01/U01/1", "G100/L02/U02/0", "G200/L01/U01/", "G200/L02/U02/-1" },
                dt.Rows.Cast<DataRow>().Where(r => (decimal)r["gid"] == 0).Select(r => r["goodscode"] + "/" + r["groutinglinecode"] + "/" + r["usercode"] + "/" + r["ProfitNum"]).OrderBy(s => s, StringComparer.Ordinal));

            cre.Properties["GoodsID"] = 1;
            // Setting GoodsID on the same request lists the barcodes of goods 1.
            dt = Logic.GetRPT030116DData(cre, TestData.User).Data.Tables[0];
            Assert.Equal(new[] { "B001", "B002", "B003" }, dt.Rows.Cast<DataRow>().Select(r => (string)r["barcode"]));
        }

        [Fact]
        public void J34_Filters_LineAndDates_AndNoStockIsServerLogicError()
        {
            // LineCode L02 lowers G100 to 1 piece and rddays to 0.5.
            DataTable dt = Logic.GetRPT030116GoodsData(March("LineCode", "L02"), TestData.User).Data.Tables[0];
            Assert.Equal(new object[] { 1m, 0.5m }, new[] { "rdcount", "rddays" }.Select(c => Row(dt, "goodscode", "G100")[c]));

            ClientRequestEntity cre = March("GoodsID", 1, "LineID", 2);
            Assert.Equal("B003", Assert.Single(Logic.GetRPT030116DData(cre, TestData.User).Data.Tables[0].Rows.Cast<DataRow>())["barcode"]);

            cre.Properties["DateBegin"] = new DateTime(2026, 4, 1);
            cre.Properties["DateEnd"] = new DateTime(2026, 4, 30);
            // A month with no stock makes this report return ServerLogicError, not NoData, with an
            // empty table in Data.
            ServiceResultEntity result = Logic.GetRPT030116DData(cre, TestData.User);
            Assert.Equal(ServiceResultStatus.ServerLogicError, result.Status);
            Assert.Empty(result.Data.Tables[0].Rows);
        }
    }
}
