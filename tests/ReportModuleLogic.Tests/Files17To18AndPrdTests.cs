/*
 * Checks the defect, completion-procedure, kiln-car status and production statistics queries of
 * ReportModuleLogic against the data loaded per test by the constructor. Each fact calls a query
 * and compares the rows of one or more result tables, in order, with the loaded data. Several
 * results carry more than one table: the kiln-car detail, the delivery statistics and the kiln
 * output. Those tables are read by index through Rows. J54 and J55 share a search entity built by
 * Kiln that varies only in the production procedures it names.
 */
using System;
using System.Data;
using System.Linq;
using Brisalin.LANLEVO.PRD.Basics.BaseResources.Constant;
using Brisalin.LANLEVO.PRD.Service.DataModels;
using Brisalin.LANLEVO.PRD.WCF.DataModels;
using Xunit;
using static ReportModuleLogic.Tests.TestData;
using Logic = Brisalin.LANLEVO.PRD.Service.ReportModuleLogic.ReportModuleLogic;

namespace ReportModuleLogic.Tests
{
    /// <summary>
    /// The reports of src/ReportModuleLogic.17.cs, .18.cs and ReportModuleLogicPrd.cs, on the seed
    /// tests/data/files17-18-prd.csv.
    /// </summary>
    public class Files17To18AndPrdTests
    {
        /// <summary>
        /// The base month: Kiln and J53 filter from March to March.AddMonths(1).
        /// </summary>
        private static readonly DateTime March = new DateTime(2026, 3, 1);

        public Files17To18AndPrdTests()
        {
            TestData.Load("files17-18-prd");
        }

        /// <summary>
        /// Fixes the out procedure (11), the quality procedure (15) and the two defect IDs that
        /// feed the defect1 and defect2 columns. Callers pass only the production procedure list
        /// and may adjust the dates or the handover procedure afterwards.
        /// </summary>
        private static RPT080103_SE Kiln(string procedureIds)
        {
            return new RPT080103_SE
            {
                startDateTime = March, endDateTime = March.AddMonths(1), ProcedureIDS = procedureIds,
                OutProcedureIDS = "11", QualityProcedureIDS = "15", DefectIDS = "1", DefectIDS2 = "2"
            };
        }

        [Fact]
        public void J22_DefectData_HandedOverDefectsWithTheirLists()
        {
            DataRow[] rows = Rows(Logic.GetRPT030106DData(TestData.User, new RPT030106_SE { HandOverProcedureID = 100 }));

            // B1 appears twice, once for each of its defects.
            Assert.Equal(new[] { "B1", "B2", "B1" }, rows.Select(r => (string)r["barcode"]));
            DataRow crack = rows.Single(r => (string)r["barcode"] == "B1" && (string)r["defectcode"] == "QX01");
            // On the QX01 row, alldefectcode lists all of B1's defect codes. The list is sorted
            // before comparing because its order is not fixed. WorkUserCodes keeps repeats, which
            // gives six entries for three users.
            Assert.Equal(new[] { "QX01", "QX02" }, ((string)crack["alldefectcode"]).Split(',').OrderBy(c => c));
            Assert.Equal("赵六,钱七", crack["DefectStaffNames"]);
            Assert.Equal("U01,U02,U02,U03,U03,U01", crack["WorkUserCodes"]);
            Assert.Equal(1m, crack["undoflag"]);
            Assert.Equal("变形[顶部]", rows[1]["bsqx"]);
            Assert.Equal(0m, rows[1]["undoflag"]);
        }

        [Fact]
        public void J22_Detail_AndCompletionProcedureView()
        {
            DataRow[] rows = Rows(Logic.GetRPT030106IData(TestData.User, new RPT030106_SE { HandOverProcedureID = 100 }));
            // reworkflag is set for both B1 rows and clear for B2. LogoCodeName again appends the
            // bracketed code.
            Assert.Equal(new object[] { 1m, 1m, 0m }, rows.Select(r => r["reworkflag"]));
            Assert.Equal("商标A[LA]", rows[0]["LogoCodeName"]);
            Assert.Equal("釉房2", rows[2]["glazingroom"]);

            RPT030106_SE se = new RPT030106_SE { HandOverProcedureID = 100, CompleteProcedureIDS = "12" };
            rows = Rows(Logic.GetRPT030106ProData(TestData.User, se));
            // Completion procedure "12" yields the three handed-over rows, all named 施釉. Listing
            // two procedures doubles this to 6.
            Assert.Equal(new[] { "B1", "B1", "B2" }, rows.Select(r => (string)r["barcode"]));
            Assert.All(rows, r => Assert.Equal("施釉", r["proname"]));
            se.CompleteProcedureIDS = "11,12";
            Assert.Equal(6, Rows(Logic.GetRPT030106ProData(TestData.User, se)).Length);
        }

        [Fact]
        public void J22_Filters_AndNoHandoverOrCompletionProcedureIsNoData()
        {
            // A defect procedure filter combined with a creation-time start leaves only B2.
            RPT030106_SE se = new RPT030106_SE { HandOverProcedureID = 100, DefectProcedureIDS = "12", CreateTimeStart = new DateTime(2026, 3, 5, 11, 0, 0) };
            Assert.Equal("B2", Assert.Single(Rows(Logic.GetRPT030106DData(TestData.User, se)))["barcode"]);

            // An unknown handover procedure returns NoData. Leaving CompleteProcedureIDS unset
            // also gives NoData, with null Data.
            Assert.Equal(ServiceResultStatus.NoData, Logic.GetRPT030106IData(TestData.User, new RPT030106_SE { HandOverProcedureID = 999 }).Status);
            ServiceResultEntity result = Logic.GetRPT030106ProData(TestData.User, new RPT030106_SE { HandOverProcedureID = 100 });
            Assert.Equal(ServiceResultStatus.NoData, result.Status);
            Assert.Null(result.Data);
        }

        [Fact]
        public void J60_KilnCarStatus_ThenItsDataAndGoods()
        {
            // The status is looked up by kiln code and car code. C01 is at 出窑 with 3 goods, and
            // C03 has no status.
            DataRow status = Assert.Single(Rows(Logic.GetKilnCarStatusByCode("K1", "C01", TestData.User)));
            Assert.Equal("出窑", status["procedurename"]);
            Assert.Equal(3m, status["goodscount"]);
            Assert.Equal(ServiceResultStatus.NoData, Logic.GetKilnCarStatusByCode("K1", "C03", TestData.User).Status);

            ServiceResultEntity detail = Logic.GetKilnCarStatusDetailByCode("C01", TestData.User);
            Assert.Equal("KB1", Assert.Single(Rows(detail))["kilncarbatchno"]);
            // The detail has two tables: table 0 is the car's batch KB1 and table 1 its three
            // barcodes, which match goodscount 3.
            Assert.Equal(new[] { "B1", "B2", "B6" }, Rows(detail, 1).Select(r => (string)r["barcode"]));
            Assert.Equal(ServiceResultStatus.NoData, Logic.GetKilnCarStatusDetailByCode("C99", TestData.User).Status);
        }

        [Fact]
        public void J52_CastingWorkerReport_PerMouldWithQualityCounts()
        {
            DataRow[] rows = Rows(Logic.GetRPT080101SData(TestData.User, new RPT010201_SE()));

            // RPT080101 takes an RPT010201_SE, and its rows come back one per mould, ordered by
            // mould code. The users of a mould are joined by commas.
            Assert.Equal(new[] { "L01-01", "L01-02", "L02-01" }, rows.Select(r => (string)r["groutingmouldcode"]));
            Assert.Equal("U01,U03", rows[0]["usercode"]);
            Assert.Equal(new object[] { 11m, 2m, 0m }, new[] { rows[0]["groutingcount"], rows[0]["deliverpnum"], rows[0]["scrapnum"] });
            // B1's defects come from two procedures; it counts once.
            Assert.Equal(new object[] { 2m, 1m, 1m }, new[] { rows[0]["OutKilnCount"], rows[0]["GoodCount"], rows[0]["BadCount"] });
            Assert.Equal(new object[] { 1m, 1m, 0m }, new[] { rows[1]["scrapnum"], rows[1]["SubstandardCount"], rows[1]["GoodCount"] });
            // The third mould has no kiln exits, so OutKilnCount is DBNull rather than 0.
            Assert.Equal(DBNull.Value, rows[2]["OutKilnCount"]);
        }

        [Fact]
        public void J52_Filters_AndQualityCountsOfTheUsersAccountOnly()
        {
            Assert.Equal("M03", Assert.Single(Rows(Logic.GetRPT080101SData(TestData.User, new RPT010201_SE { groutinglinecode = "L02" })))["mouldcode"]);
            // Line code and mould status each narrow the result to one mould.
            Assert.Equal("停用", Assert.Single(Rows(Logic.GetRPT080101SData(TestData.User, new RPT010201_SE { gmouldstatus = "2" })))["gmouldstatusname"]);

            SUserInfo other = new SUserInfo { AccountID = 2, UserID = 9, UserCode = "U09" };
            DataRow row = Assert.Single(Rows(Logic.GetRPT080101SData(other, new RPT010201_SE())));
            // Under account 2, only user U09's mould is listed, with quality counts from that
            // account alone.
            Assert.Equal(new object[] { "U09", 1m, 1m }, new[] { row["usercode"], row["OutKilnCount"], row["GoodCount"] });
        }

        [Fact]
        public void J53_DeliveryStatistics_ProductionDeliverAndRepair()
        {
            RPT080102_SE se = new RPT080102_SE
            {
                startDateTime = March, endDateTime = March.AddMonths(1), DeliverProcedureIDS = "10", IntoProcedureIDS = "13",
                OutProcedureIDS = "11", ProcedureIDS = "15", DefectFineIDS = "1", DefectIDS = "2"
            };
            // The result has three tables: production per grouting user, deliveries, and repairs.
            ServiceResultEntity result = Logic.GetRPT080102SData(TestData.User, se);

            DataRow[] production = Rows(result);
            Assert.Equal(new[] { "U01", "U01", "U03" }, production.Select(r => (string)r["groutingusercode"]));
            // Each column is summed across the three production rows, so the split between the two
            // U01 rows is not pinned.
            Assert.Equal(new[] { 4m, 4m, 3m, 4m, 1m, 1m }, new[] { "delivercount", "intokilncount", "outkilncount", "qualitycount", "defectfinecount", "impuritycount" }
                .Select(c => production.Sum(r => (decimal)r[c])));
            Assert.Equal(new object[] { 2m, 1m, 1m }, Rows(result, 1).Select(r => r["delivercount"]));
            Assert.Equal(new object[] { 2m, 1m, 1m, 1m }, Rows(result, 2).Select(r => r["repaircount"]));

            // A null end date is accepted. Together with a start after the data, it gives NoData.
            se.startDateTime = new DateTime(2026, 4, 1);
            se.endDateTime = null;
            Assert.Equal(ServiceResultStatus.NoData, Logic.GetRPT080102SData(TestData.User, se).Status);
        }

        [Fact]
        public void J54_QualityInspection_PerWorkerOfTheProcess()
        {
            RPT080103_SE se = Kiln("12");
            // The handover procedure is added to the shared Kiln entity. Both goods rows belong to
            // worker U02.
            se.HandOverProcedureIDS = "16";
            DataRow[] rows = Rows(Logic.GetRPT080103SData(TestData.User, se));

            Assert.Equal(new[] { "G100", "G200" }, rows.Select(r => (string)r["goodscode"]));
            Assert.All(rows, r => Assert.Equal("U02", r["usercode"]));
            Assert.Equal(new object[] { 2m, 2m, 2m, 1m, 1m, 1m }, new[] { "productioncount", "handovercount", "qualitycount", "standardcount", "defect1count", "defect2count" }.Select(c => rows[0][c]));

            // An end date before the quality activity leaves nothing.
            se.endDateTime = new DateTime(2026, 3, 3);
            Assert.Equal(ServiceResultStatus.NoData, Logic.GetRPT080103SData(TestData.User, se).Status);
        }

        [Fact]
        public void J55_KilnOutput_OneOrSeveralProcedures_PlusWorkerTable()
        {
            ServiceResultEntity result = Logic.GetRPT080104SData(TestData.User, Kiln("13"));
            // Kiln output returns a second table of workers, with kpcount 3 and 1.
            Assert.Equal(2, result.Data.Tables.Count);
            DataRow[] rows = Rows(result);
            Assert.Equal(new[] { "K1", "K1", "K2" }, rows.Select(r => (string)r["kilncode"]));
            Assert.Equal(new object[] { 2m, 2m, 1m, 1m, 1m }, new[] { "kilncount", "outkilncount", "goodcount", "defect1count", "defect2count" }.Select(c => rows[0][c]));
            Assert.Equal(new object[] { 3m, 1m }, Rows(result, 1).Select(r => r["kpcount"]));

            // With two procedures listed, the rows carry both names, 出窑 rows first, and the worker
            // table grows to three rows.
            result = Logic.GetRPT080104SData(TestData.User, Kiln("13,11"));
            Assert.Equal(new[] { "出窑", "出窑", "装窑", "装窑", "装窑" }, Rows(result).Select(r => (string)r["procedurename"]));
            Assert.Equal(new[] { "U03", "U02", "U02" }, Rows(result, 1).Select(r => (string)r["usercode"]));

            RPT080103_SE se = Kiln("13");
            se.startDateTime = new DateTime(2026, 4, 1);
            // A start after the data gives NoData, with the procedure lists left as they are.
            Assert.Equal(ServiceResultStatus.NoData, Logic.GetRPT080104SData(TestData.User, se).Status);
        }
    }
}
