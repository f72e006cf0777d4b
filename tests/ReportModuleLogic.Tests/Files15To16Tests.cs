/*
 * Drives the back-out, transfer, report-procedure, pick-list, grouting-line output, in-production
 * and handed-over-defect queries of ReportModuleLogic over the data loaded by the constructor. It
 * checks totals, single filters and the status returned when nothing matches. Summary results are
 * one flat table in which 小计, 合计 and 总计 rows sit among the detail rows, so the row counts asserted
 * include them. Most facts pass the ServiceResultEntity to the imported Rows and Row helpers. The
 * source/target procedure fact reads its two DataSet tables directly.
 */
using System;
using System.Data;
using System.Linq;
using Brisalin.LANLEVO.PRD.Basics.BaseResources.Constant;
using Brisalin.LANLEVO.PRD.Basics.BaseResources.Entities;
using Brisalin.LANLEVO.PRD.WCF.DataModels;
using Xunit;
using static ReportModuleLogic.Tests.TestData;
using Logic = Brisalin.LANLEVO.PRD.Service.ReportModuleLogic.ReportModuleLogic;

namespace ReportModuleLogic.Tests
{
    /// <summary>
    /// The reports of src/ReportModuleLogic.15.cs and .16.cs, on the seed tests/data/files15-16.csv.
    /// </summary>
    public class Files15To16Tests
    {
        public Files15To16Tests()
        {
            // The "files15-16" data set is loaded before every fact, so each count below starts
            // from the same rows.
            TestData.Load("files15-16");
        }

        [Fact]
        public void J25_BackedOutRecords_WithTotals_AndTheDetailOfOneRow()
        {
            ServiceResultEntity s = Logic.GetRPT030109SData(TestData.User, new RPT030109_SE());
            // 10 rows, with a 总计 of 4: 3 under 合计【修坯】 and 1 in the other groups. First takes the
            // first 小计【坐便器】 row, which counts 2.
            Assert.Equal(10, Rows(s).Length);
            Assert.Equal(4m, Row(Rows(s), "procedurename", "总计")["codecount"]);
            Assert.Equal(3m, Row(Rows(s), "procedurename", "合计【修坯】")["codecount"]);
            Assert.Equal(2m, Rows(s).First(r => (string)r["goodstypename2"] == "小计【坐便器】")["codecount"]);

            // Drilling into procedure 2 and goods 1 lists the backed-out barcodes B0001 and B0002,
            // in that order.
            ServiceResultEntity i = Logic.GetRPT030109IData(TestData.User, new RPT030109_SE { ProcedureID = 2, GoodsID = 1 });
            Assert.Equal(new[] { "B0001", "B0002" }, Rows(i).Select(r => (string)r["barcode"]));
        }

        [Fact]
        public void J25_Filters_NarrowTheCounts_AndNoMatchIsNoData()
        {
            // Each filter is applied alone against the unfiltered total of 4: goods code G2 leaves
            // 1, procedure "3" leaves 1 and back user U03 leaves 2.
            Assert.Equal(1m, Row(Rows(Logic.GetRPT030109SData(TestData.User, new RPT030109_SE { GoodsCode = "G2" })), "procedurename", "总计")["codecount"]);
            Assert.Equal(1m, Row(Rows(Logic.GetRPT030109SData(TestData.User, new RPT030109_SE { ProcedureIDS = "3" })), "procedurename", "总计")["codecount"]);
            Assert.Equal(2m, Row(Rows(Logic.GetRPT030109SData(TestData.User, new RPT030109_SE { BackUserCode = "U03" })), "procedurename", "总计")["codecount"]);

            // The start lies after every back-out in the data, so both the summary and the detail
            // return NoData rather than an empty table.
            RPT030109_SE late = new RPT030109_SE { BackTimeStart = new DateTime(2026, 3, 3) };
            Assert.Equal(ServiceResultStatus.NoData, Logic.GetRPT030109SData(TestData.User, late).Status);
            Assert.Equal(ServiceResultStatus.NoData, Logic.GetRPT030109IData(TestData.User, late).Status);
        }

        [Fact]
        public void J27_TransferTemplates_ThenTheTransfersOfOne_ADisabledOneIsNoData()
        {
            // The parameterless detail lists the enabled templates with ptid descending. Template
            // 3 is absent.
            Assert.Equal(new[] { 2m, 1m }, Rows(Logic.GetRPT030111IData(TestData.User)).Select(r => (decimal)r["ptid"]));

            RPT030111_SE se = new RPT030111_SE { PTID = 1, GTimeStart = new DateTime(2026, 3, 1), GTimeEnd = new DateTime(2026, 3, 31) };
            DataRow[] rows = Rows(Logic.GetRPT030111SData(TestData.User, se));
            // Each string is goods/procedure/out count/transfer count. For example, G100 left 检验 2
            // times and all 2 were transferred, while G200 has none transferred.
            Assert.Equal(new[] { "G100/检验/2/2", "G100/包装/2/1", "G200/检验/1/0", "G200/包装/1/0" },
                rows.Select(r => r["goodscode"] + "/" + r["procedurename"] + "/" + r["outcount"] + "/" + r["transfercount"]));

            // Template 3 is disabled.
            Assert.Equal(ServiceResultStatus.NoData, Logic.GetRPT030111SData(TestData.User, new RPT030111_SE { PTID = 3 }).Status);
        }

        [Fact]
        public void J63_ReportProcedures_ThenTheSourceAndTargetProceduresOfOne()
        {
            DataRow[] list = Rows(Logic.GetRptProcedureModule(TestData.User));
            // Each string is code/type name/source procedure/target procedures. The target list is
            // split and sorted, so the order inside tprocedureid's comma list is not checked. R01
            // has two targets, 6 and 7.
            Assert.Equal(new[] { "R02/质量统计/6/7", "R01/出窑统计/5/6,7" }, list.Select(r => r["rptprocedurecode"] + "/" + r["rptproceduretypename"]
                + "/" + r["sprocedureid"] + "/" + string.Join(",", r["tprocedureid"].ToString().Split(',').OrderBy(x => x))));

            // Template 1 yields two tables: table 0 holds its source procedure and table 1 its
            // targets, in order.
            DataSet template = Logic.GetRptSourceProcedureModule(TestData.User, 1).Data;
            Assert.Equal(new[] { "出窑" }, template.Tables[0].Rows.Cast<DataRow>().Select(r => (string)r["procedurename"]));
            Assert.Equal(new[] { "检验", "包装" }, template.Tables[1].Rows.Cast<DataRow>().Select(r => (string)r["procedurename"]));
        }

        [Fact]
        public void J64_PickLists_AllOrOnlyTheEnabledOnes()
        {
            Assert.Equal(new[] { "K01", "K02" }, Rows(Logic.GetKilnData(TestData.User, 1)).Select(r => (string)r["kilncode"]).OrderBy(x => x));
            Assert.Equal("K01", Assert.Single(Rows(Logic.GetKilnData(TestData.User, 0)))["kilncode"]);
            Assert.Equal(2, Rows(Logic.GetAllKilnCarInfo(TestData.User)).Length);
            Assert.Equal(new[] { "修坯", "施釉", "出窑", "检验", "包装" },
                Rows(Logic.GetRptProductionLineProcedures(TestData.User, 1)).Select(r => (string)r["procedurename"]));
            Assert.Equal(2, Rows(Logic.GetRptDictionaryData(1, "TPC002", TestData.User)).Length);
            Assert.Equal("白釉", Assert.Single(Rows(Logic.GetRptDictionaryData(0, "TPC002", TestData.User)))["dictionaryvalue"]);

            // A null production line ID returns NoData. An unknown dictionary code returns Success
            // with null Data, so callers must check Data as well as Status.
            Assert.Equal(ServiceResultStatus.NoData, Logic.GetRptProductionLineProcedures(TestData.User, null).Status);
            ServiceResultEntity none = Logic.GetRptDictionaryData(0, "TPC999", TestData.User);
            Assert.Equal(ServiceResultStatus.Success, none.Status);
            Assert.Null(none.Data);
        }

        [Fact]
        public void J62_OutputStatistics_OfTheLinesInTheUsersPurview()
        {
            // Purview 5 leaves line L01 alone, with 2 groutings and 1 delivery.
            DataRow line = Assert.Single(Rows(Logic.GetGroutingCount(new GroutingLineEntity { Purview = 5 }, TestData.User)));
            Assert.Equal("L01", line["groutinglinecode"]);
            Assert.Equal(2m, line["groutingcount"]);
            Assert.Equal(1m, line["delivercount"]);
        }

        [Fact]
        public void J62_WithoutPurviewEveryValidLine_FiltersNarrowThem()
        {
            // With no purview, both valid lines come back. A building number combined with the
            // name fragment "二" narrows them to L02, and an unknown user code yields NoData.
            Assert.Equal(new[] { "L01", "L02" }, Rows(Logic.GetGroutingCount(new GroutingLineEntity(), TestData.User)).Select(r => (string)r["groutinglinecode"]));
            Assert.Equal("L02", Assert.Single(Rows(Logic.GetGroutingCount(new GroutingLineEntity { BUILDINGNO = "B", GROUTINGLINENAME = "二" }, TestData.User)))["groutinglinecode"]);
            Assert.Equal(ServiceResultStatus.NoData, Logic.GetGroutingCount(new GroutingLineEntity { USERCODE = "U09" }, TestData.User).Status);
        }

        [Fact]
        public void J21_InProductionByFlowProcedure_WithTotals_AndTheDetailOfOneRow()
        {
            ServiceResultEntity s = Logic.GetRPT030105Data(TestData.User, new RPT030105_SE());
            // 9 rows, with a 总计 of 4 split between the two 合计 rows, 3 and 1. The first G100 row
            // holds 2 of them.
            Assert.Equal(9, Rows(s).Length);
            Assert.Equal(4m, Row(Rows(s), "productionlinename", "总计")["incount"]);
            Assert.Equal(new[] { 3m, 1m }, Rows(s).Where(r => (string)r["procedurename"] == "合计").Select(r => (decimal)r["incount"]));
            Assert.Equal(2m, Rows(s).First(r => (string)r["goodscode"] == "G100")["incount"]);

            ServiceResultEntity i = Logic.GetRPT030105IData(TestData.User, new RPT030105_SE { GoodsID = 1, UserID = 1 });
            Assert.Equal(new[] { "B0204", "B0202", "B0201" }, Rows(i).Select(r => (string)r["barcode"]));
        }

        [Fact]
        public void J21_LineAndGoodsTypeFilters_NarrowTheRows()
        {
            // LineIDS "2" leaves 1 of the 4. A comma list of two goods codes leaves 3.
            Assert.Equal(1m, Row(Rows(Logic.GetRPT030105Data(TestData.User, new RPT030105_SE { LineIDS = "2" })), "productionlinename", "总计")["incount"]);
            Assert.Equal(3m, Row(Rows(Logic.GetRPT030105Data(TestData.User, new RPT030105_SE { GoodsCode = "G100,G300" })), "productionlinename", "总计")["incount"]);
            Assert.Equal("B0203", Assert.Single(Rows(Logic.GetRPT030105IData(TestData.User, new RPT030105_SE { GoodsTypeIDS = "001002" })))["barcode"]);
        }

        [Fact]
        public void J22_DefectsOfHandedOverPieces_WithSubtotals()
        {
            // The handover procedure selects the pieces. Their 总计 of 3 all falls under 合计【施釉】, and
            // the 小计 label joins the bracketed defect code to its name.
            ServiceResultEntity s = Logic.GetRPT030106Data(TestData.User, new RPT030106_SE { HandOverProcedureID = 1 });
            Assert.Equal(6, Rows(s).Length);
            Assert.Equal(3m, Row(Rows(s), "productionlinename", "总计")["incount"]);
            Assert.Equal(3m, Row(Rows(s), "defectprocedurename", "合计【施釉】")["incount"]);
            Assert.Equal(2m, Row(Rows(s), "defectname", "小计【[D01]裂纹】")["incount"]);

            // Defect code D02 leaves 1 piece. A handover start after the data gives NoData.
            Assert.Equal(1m, Row(Rows(Logic.GetRPT030106Data(TestData.User, new RPT030106_SE { HandOverProcedureID = 1, DefectCode = "D02" })), "productionlinename", "总计")["incount"]);
            RPT030106_SE late = new RPT030106_SE { HandOverProcedureID = 1, HandOverTimeStart = new DateTime(2026, 3, 6) };
            Assert.Equal(ServiceResultStatus.NoData, Logic.GetRPT030106Data(TestData.User, late).Status);
        }
    }
}
