/*
 * Checks reports 040107 to 040110 and the 030101 summary and detail on the files09-10 seed. The
 * constructor loads the seed before every test. Each test builds a search entity, calls the report
 * logic with TestData.User, and checks the returned DataSet, its status, or both. Several reports
 * build columns from data, such as one per visible procedure or one per kiln and defect name, so
 * the tests check column names and order as well as values. Values are compared with Equals, so
 * text cells such as "1" or "50.00%" must stay strings and counts decimals.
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
    /// The reports of src/ReportModuleLogic.9.cs and .10.cs, on the seed tests/data/files09-10.csv.
    /// </summary>
    public class Files09To10Tests
    {
        public Files09To10Tests()
        {
            TestData.Load("files09-10");
        }

        [Fact]
        public void J44_CastingSummary_OneColumnPerVisibleProcedure()
        {
            // An empty search entity gives fixed leading columns and then one column per visible
            // procedure. The rows run details, then 小计【type】 for each type, with one 合计 at the
            // end.
            DataTable dt = Logic.GetRPT040107SData(TestData.User, new RPT040107_SE()).Data.Tables[0];

            Assert.Equal(new[] { "产量类别", "产品编码", "注浆数量", "绑条码数量", "开模损坯", "成型", "修坯", "检验(不合格)", "出窑" },
                dt.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            Assert.Equal(new[] { "坐便器", "坐便器", "小计【坐便器】", "洗面器", "小计【洗面器】", "合计" },
                dt.Rows.Cast<DataRow>().Select(r => (string)r["产量类别"]));
            DataRow g100 = Row(dt, "产品编码", "G100");
            // Skip(2) steps past the type and code columns, leaving the counts in column order.
            Assert.Equal(new object[] { 4m, 4m, 0m, 2m, 3m, 1m, 4m }, g100.ItemArray.Skip(2).ToArray());
            DataRow total = Row(dt, "产量类别", "合计");
            Assert.Equal(new object[] { 6m, 5m, 1m, 2m, 3m, 2m, 5m }, total.ItemArray.Skip(2).ToArray());
        }

        [Fact]
        public void J44_Filters_NarrowRowsAndColumns_AndNoVisibleProcedureIsNoData()
        {
            // GoodsCode G1 matches G100 as part of its code, ProcedureIDS 12,15 leaves two
            // procedure columns, and the rows become G100 plus two -- rows for the subtotal and
            // the total.
            DataTable dt = Logic.GetRPT040107SData(TestData.User, new RPT040107_SE { GoodsCode = "G1", ProcedureIDS = "12,15", Specialrepairflag = true }).Data.Tables[0];
            Assert.Equal(new[] { "G100", "--", "--" }, dt.Rows.Cast<DataRow>().Select(r => (string)r["产品编码"]));
            Assert.Equal(new object[] { 4m, 4m, 0m, 2m, 4m }, Row(dt, "产量类别", "合计").ItemArray.Skip(2).ToArray());

            ServiceResultEntity result = Logic.GetRPT040107SData(TestData.User, new RPT040107_SE { ProductionLineID = 2 });
            Assert.Equal(ServiceResultStatus.NoData, result.Status);
        }

        [Fact]
        public void J45_TeamOutput_PerDayOfMonth()
        {
            RPT040108_SE se = new RPT040108_SE { GDateBegin = new DateTime(2026, 3, 1), GDateEnd = new DateTime(2026, 3, 31, 23, 59, 59) };
            DataTable dt = Logic.GetRPT040108SData(TestData.User, se).Data.Tables[0];

            // Per goods, the worker rows come first, then 小计[goods], with one 合计 at the end.
            Assert.Equal(new[] { "G100", "G100", "小计[G100]", "G200", "G200", "小计[G200]", "G300", "小计[G300]", "合计" },
                dt.Rows.Cast<DataRow>().Select(r => (string)r["goodscode"]));
            DataRow first = dt.Rows[0];
            Assert.Equal(new object[] { "L01", "U01", 2m, 0m, 1m, 1m, 1m }, new[] { first["groutinglinecode"], first["usercode"], first["c01"], first["c02"], first["d01"], first["d02"], first["d03"] });
            DataRow total = Row(dt, "goodscode", "合计");
            Assert.Equal(new object[] { 2m, 2m, 1m, 2m, 1m }, new[] { total["c01"], total["c02"], total["d01"], total["d02"], total["d03"] });

            // GroutingLineCode L02 on the same entity keeps the range and leaves three rows.
            se.GroutingLineCode = "L02";
            Assert.Equal(3, Logic.GetRPT040108SData(TestData.User, se).Data.Tables[0].Rows.Count);
        }

        [Fact]
        public void J46_OverallQuality_YieldAndDefectRateRows()
        {
            RPT040109_SE se = new RPT040109_SE { CreateTimeStart = new DateTime(2026, 3, 1), CreateTimeEnd = new DateTime(2026, 4, 1), RptSProcedureID = 15 };
            DataSet ds = Logic.GetRPT040109SData(TestData.User, se).Data;

            // Procedure 15 over the month returns nine tables, named and ordered as listed.
            Assert.Equal(new[] { "TQ", "DL", "DR1", "DT", "WG", "DF", "D", "FR", "DR" }, ds.Tables.Cast<DataTable>().Select(t => t.TableName));
            Assert.Equal(new object[] { 4m, 1m }, new[] { ds.Tables["TQ"].Rows[0]["outcount"], ds.Tables["TQ"].Rows[0]["goodcount"] });
            DataTable fr = ds.Tables["FR"];
            // FR holds defect-count rows and then yield rows per goods type, with one column per
            // kiln and defect name.
            Assert.Equal(new[] { "坐便器缺陷数", "洗面器缺陷数", "坐便器成品率(%)", "洗面器成品率(%)" }, fr.Rows.Cast<DataRow>().Select(r => (string)r["goodstypename2"]));
            // FR's counts are text, "1" and "0", so the whole table is compared as strings.
            Assert.Equal(new object[] { "1", "0", "1" }, new[] { fr.Rows[0]["K1_破损"], fr.Rows[0]["K1_次品"], fr.Rows[0]["K2_重烧"] });
            Assert.Equal(new object[] { "50.00%", "50.00%", "0.00%" }, new[] { fr.Rows[2]["K1_破损"], fr.Rows[2]["K1_次品"], fr.Rows[2]["K2_重烧"] });
            DataTable dr = ds.Tables["DR"];
            Assert.Equal(new object[] { "坐便器缺陷率(%)", "33.33%", "66.67%" }, dr.Rows[2].ItemArray.Skip(1).ToArray());
            // A type with no value for a kiln gets DBNull, not 0.00%.
            Assert.Equal(new object[] { "洗面器缺陷率(%)", "100.00%", DBNull.Value }, dr.Rows[3].ItemArray.Skip(1).ToArray());

            // Kiln 2 has one piece out; moving the start to a later day then leaves nothing, which
            // gives NoData.
            se.KilnID = 2;
            Assert.Equal(1m, Logic.GetRPT040109SData(TestData.User, se).Data.Tables["TQ"].Rows[0]["outcount"]);
            se.CreateTimeStart = new DateTime(2026, 3, 7);
            Assert.Equal(ServiceResultStatus.NoData, Logic.GetRPT040109SData(TestData.User, se).Status);
        }

        [Fact]
        public void J46_FiringDetail_PerKiln_OrPerKilnAndGoodsType()
        {
            RPT040110_SE se = new RPT040110_SE { CreateTimeStart = new DateTime(2026, 3, 1), CreateTimeEnd = new DateTime(2026, 4, 1), RptSProcedureID = 15 };
            DataTable dt = Logic.GetRPT040110SData(TestData.User, se).Data.Tables[0];
            // By default there is one row per kiln, Y1 then Y2.
            Assert.Equal(new[] { "Y1", "Y2" }, dt.Rows.Cast<DataRow>().Select(r => (string)r["kilncode"]));
            Assert.Equal(new object[] { 3m, 1m, 1m, 1m }, new[] { dt.Rows[0]["outcount"], dt.Rows[0]["goodcount"], dt.Rows[0]["brokencount"], dt.Rows[0]["substandardcount"] });

            // IsShowG splits the kiln rows by goods type, giving three rows here.
            se.IsShowG = true;
            dt = Logic.GetRPT040110SData(TestData.User, se).Data.Tables[0];
            Assert.Equal(new[] { "坐便器", "洗面器", "坐便器" }, dt.Rows.Cast<DataRow>().Select(r => (string)r["goodstypename2"]));

            // Procedure 12 has no firing data in this seed, so the status is NoData.
            se.RptSProcedureID = 12;
            Assert.Equal(ServiceResultStatus.NoData, Logic.GetRPT040110SData(TestData.User, se).Status);
        }

        [Fact]
        public void J17_OutputByOrganisationProcedureTypeAndGoods()
        {
            RPT030101_SE se = new RPT030101_SE { AccountDateStart = new DateTime(2026, 3, 1), AccountDateEnd = new DateTime(2026, 3, 2, 23, 59, 59) };
            DataTable dt = Logic.GetRPT030101SData(TestData.User, se).Data.Tables[0];

            // Two full days by account date give 12 rows across the 总计, 合计[organisation] and
            // 小计[procedure] levels.
            Assert.Equal(12, dt.Rows.Count);
            Assert.Equal(6m, Row(dt, "ProductionLineName", "总计")["产量"]);
            Assert.Equal(5m, Row(dt, "OrganizationName", "合计[成型车间]")["产量"]);
            Assert.Equal(3m, Row(dt, "ProcedureName", "小计[修坯]")["产量"]);

            // ProductionFlag 1 narrows the total from 6 to 4.
            se.ProductionFlag = "1";
            Assert.Equal(4m, Row(Logic.GetRPT030101SData(TestData.User, se).Data.Tables[0], "ProductionLineName", "总计")["产量"]);
        }

        [Fact]
        public void J17_Detail_OneRowPerRecord()
        {
            RPT030101_SE se = new RPT030101_SE { AccountDateStart = new DateTime(2026, 3, 1), AccountDateEnd = new DateTime(2026, 3, 2, 23, 59, 59) };
            DataTable dt = Logic.GetRPT030101IData(TestData.User, se).Data.Tables[0];

            // B101 has two records, so the detail report lists it twice.
            Assert.Equal(new[] { "B101", "B101", "B102", "B105" }, dt.Rows.Cast<DataRow>().Select(r => (string)r["BarCode"]).OrderBy(b => b));
            DataRow moulded = dt.Rows.Cast<DataRow>().Single(r => (string)r["BarCode"] == "B101" && (string)r["ProcedureName"] == "成型");
            Assert.Equal("商标A[LA]", moulded["LogoCodeName"]);
            Assert.Equal("GR1", moulded["glazingroom"]);

            // ProcedureIDS 12 leaves the single 修坯 record; adding OrganizationIDS 2 on the same
            // entity then leaves none.
            se.ProcedureIDS = "12";
            Assert.Equal("修坯", Logic.GetRPT030101IData(TestData.User, se).Data.Tables[0].Rows.Cast<DataRow>().Single()["ProcedureName"]);
            se.OrganizationIDS = "2";
            Assert.Equal(ServiceResultStatus.NoData, Logic.GetRPT030101IData(TestData.User, se).Status);
            // A fresh entity with only GoodsTypeIDS 002 and no dates also gives NoData.
            Assert.Equal(ServiceResultStatus.NoData, Logic.GetRPT030101IData(TestData.User, new RPT030101_SE { GoodsTypeIDS = "002" }).Status);
        }
    }
}
