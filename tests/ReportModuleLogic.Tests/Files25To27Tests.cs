/*
 * Tests the monthly count, rework-reason, mould, kiln, defect and shipment-undo reports of
 * ReportModuleLogic against a seed that is reloaded before each test. Reports receive request
 * properties from Request or search entities, and their tables are read by label with Row or by
 * position. One test counts PostgreSQL sessions around repeated calls to check that
 * GetRPT040112Data and GetRPT040113Data leave no connection open. Another saves kiln turnover
 * settings and reads them back. The NoData checks show that some reports keep Data while others
 * return it null.
 */
using System;
using System.Data;
using System.Linq;
using Brisalin.LANLEVO.PRD.Basics.BaseResources.Constant;
using Brisalin.LANLEVO.PRD.Basics.DataAccess;
using Brisalin.LANLEVO.PRD.Service.DataModels;
using Brisalin.LANLEVO.PRD.WCF.DataModels;
using Brisalin.LANLEVO.PRD.WCF.DataModels.PMModule;
using Npgsql;
using Xunit;
using static ReportModuleLogic.Tests.TestData;
using Logic = Brisalin.LANLEVO.PRD.Service.ReportModuleLogic.ReportModuleLogic;

namespace ReportModuleLogic.Tests
{
    /// <summary>
    /// The reports of src/ReportModuleLogic.25.cs to .27.cs, on the seed tests/data/files25-27.csv.
    /// </summary>
    public class Files25To27Tests
    {
        public Files25To27Tests()
        {
            TestData.Load("files25-27");
        }

        [Fact]
        public void J36_MonthlyCounts_PerGoodsTypeAndProcedure_WithSubtotalsAndTotal()
        {
            // The range spans three months, which fill m01 to m03, and msum adds them up, as 1 + 1
            // + 0 = 2 for 坐便器 at 注浆.
            ServiceResultEntity result = Logic.GetRPT030118Data(Request("DateBegin", new DateTime(2026, 1, 1), "DateEnd", new DateTime(2026, 4, 1)), TestData.User);

            DataTable dt = result.Data.Tables[0];
            DataRow casting = dt.Rows.Cast<DataRow>().Single(r => Equals(r["goodstypename"], "坐便器") && Equals(r["procedurename"], "注浆"));
            Assert.Equal(new object[] { 1m, 1m, 0m, 2m }, new[] { casting["m01"], casting["m02"], casting["m03"], casting["msum"] });
            // The backed-out record counts in its month of creation and again in its back-out month.
            DataRow kilnOut = dt.Rows.Cast<DataRow>().Single(r => Equals(r["goodstypename"], "坐便器") && Equals(r["procedurename"], "出窑"));
            Assert.Equal(new object[] { 1m, 1m, 1m, 3m }, new[] { kilnOut["m01"], kilnOut["m02"], kilnOut["m03"], kilnOut["msum"] });
            // The 坐便器 小计 adds its procedure rows, 2 + 3 = 5, and 总计 adds the type subtotals, 5 + 2
            // = 7.
            Assert.Equal(5m, Row(dt, "goodstypename", "小计[坐便器]")["msum"]);
            Assert.Equal(2m, Row(dt, "goodstypename", "小计[洗面器]")["msum"]);
            Assert.Equal(7m, Row(dt, "goodstypename", "总计")["msum"]);

            // Another account's rows carry that account's own type names.
            SUserInfo other = new SUserInfo { AccountID = 2, UserID = 1 };
            // The same range under account 2 reads that account's rows.
            dt = Logic.GetRPT030118Data(Request("DateBegin", new DateTime(2026, 1, 1), "DateEnd", new DateTime(2026, 4, 1)), other).Data.Tables[0];
            Assert.Equal("坐便器(二厂)", Row(dt, "procedurename", "注浆")["goodstypename"]);

            // A range with no records gives NoData, while Data stays non-null.
            result = Logic.GetRPT030118Data(Request("DateBegin", new DateTime(2025, 1, 1), "DateEnd", new DateTime(2025, 4, 1)), TestData.User);
            Assert.Equal(ServiceResultStatus.NoData, result.Status);
            Assert.NotNull(result.Data);
        }

        [Fact]
        public void J37_ReworkReasons_DefectByPosition_TotalsLast_EmptyPositionsRemoved()
        {
            // Columns are named D_ plus a defect position id and take the position name as
            // caption; D_0 holds the row total, 1 + 1 = 2 for D01.
            ServiceResultEntity result = Logic.GetRPT030119Data(Request("SemireWorkTimeBegin", new DateTime(2026, 3, 1), "SemireWorkTimeEnd", new DateTime(2026, 4, 1)), TestData.User);

            DataTable dt = result.Data.Tables[0];
            Assert.False(dt.Columns.Contains("D_7"));
            Assert.Equal("边缘", dt.Columns["D_5"].Caption);
            DataRow d1 = Row(dt, "defectcode", "D01");
            Assert.Equal(new object[] { 1m, 1m, 2m }, new[] { d1["D_5"], d1["D_6"], d1["D_0"] });
            // The test reads the 合计 row by position, as the table's final row.
            DataRow total = dt.Rows[dt.Rows.Count - 1];
            Assert.Equal("合计", total["defectname"]);
            Assert.Equal(new object[] { 2m, 1m }, new[] { total["D_5"], total["D_6"] });

            // Position 6 with defect D02 matches nothing and gives NoData with Data null, whereas
            // GetRPT030118Data keeps Data.
            result = Logic.GetRPT030119Data(Request("defectpositionIDS", "6", "defectcode", "D02"), TestData.User);
            Assert.Equal(ServiceResultStatus.NoData, result.Status);
            Assert.Null(result.Data);
        }

        [Fact]
        public void J47_MouldGroutingCounts_PerMouldInTheRange()
        {
            ServiceResultEntity result = Logic.GetRPT040111Data(Request("GroutingDateBegin", new DateTime(2026, 1, 1), "GroutingDateEnd", new DateTime(2026, 3, 31)), TestData.User);

            DataTable dt = result.Data.Tables[0];
            // Moulds come back in code order, and the two count columns hold different values, 2
            // and 11 for M-001.
            Assert.Equal(new[] { "M-001", "M-002" }, dt.Rows.Cast<DataRow>().Select(r => (string)r["mouldcode"]));
            Assert.Equal(new object[] { 2m, 11m }, new[] { dt.Rows[0]["groutingnum"], dt.Rows[0]["groutingcount"] });

            // An unknown mould barcode gives NoData.
            result = Logic.GetRPT040111Data(Request("MouldBarcode", "M-009"), TestData.User);
            Assert.Equal(ServiceResultStatus.NoData, result.Status);
        }

        [Fact]
        public void J48_ExpectedFinishedProducts_KilnInfoAndPiecesPerCar()
        {
            // Tables[0] holds the kiln information, one row for K01 here, and Tables[1] holds the
            // expected pieces per kiln car and goods.
            ServiceResultEntity result = Logic.GetRPT040112Data(Request("InTimeBegin", new DateTime(2026, 6, 1), "InTimeEnd", new DateTime(2026, 6, 30)), TestData.User);

            Assert.Equal("K01", Assert.Single(result.Data.Tables[0].Rows.Cast<DataRow>())["kilncode"]);
            DataTable dt = result.Data.Tables[1];
            Assert.Equal(new[] { "C01/G100/2", "C01/G200/1", "C02/G100/1" }, dt.Rows.Cast<DataRow>().Select(r => r["kilncarcode"] + "/" + r["goodscode"] + "/" + r["expectcount"]));
            // outtime comes back as a DateTime, not as text.
            Assert.Equal(new DateTime(2026, 6, 11, 8, 0, 0), dt.Rows[0]["outtime"]);

            // Out by noon of 11 June: only the first car, which went in a day earlier.
            result = Logic.GetRPT040112Data(Request("OutTimeEnd", new DateTime(2026, 6, 11, 12, 0, 0)), TestData.User);
            // With only an out-time bound, both remaining rows belong to car C01, one for each
            // goods.
            Assert.Equal(new[] { "C01", "C01" }, result.Data.Tables[1].Rows.Cast<DataRow>().Select(r => (string)r["kilncarcode"]));
        }

        [Fact]
        public void J48_J50_ReportsCloseTheirConnections_AfterCommitOrInTheCatch()
        {
            ClientRequestEntity j48 = Request("InTimeBegin", new DateTime(2026, 6, 1), "InTimeEnd", new DateTime(2026, 6, 30));
            ClientRequestEntity j50 = Request("timebegin", new DateTime(2026, 4, 1), "timeend", new DateTime(2026, 5, 1));
            // The first calls leave the pool its connection.
            Logic.GetRPT040112Data(j48, TestData.User);
            Logic.GetRPT040113Data(j50, TestData.User);
            // The count is taken after the warm-up calls, so connections the pool opened during
            // them are part of the baseline.
            long before = Sessions();

            Logic.GetRPT040112Data(j48, TestData.User);
            Logic.GetRPT040113Data(j50, TestData.User);
            // A connection left open by either report would add a session and raise the count.
            Assert.Equal(before, Sessions());
        }

        // The sessions open on the database, besides the one that counts them.
        private static long Sessions()
        {
            // Pooling=false makes this connection really close when disposed, so it does not
            // linger as an idle session in later counts.
            using (NpgsqlConnection conn = new NpgsqlConnection(DataManager.ConnectionString + ";Pooling=false"))
            using (NpgsqlCommand cmd = new NpgsqlCommand("SELECT count(*) FROM pg_stat_activity WHERE datname = current_database() AND pid <> pg_backend_pid()", conn))
            {
                conn.Open();
                // count(*) is a bigint in PostgreSQL, so the result is cast to long.
                return (long)cmd.ExecuteScalar();
            }
        }

        [Fact]
        public void J49_KilnTurnoverSettings_SavedAndReadBack()
        {
            // Tables[0] holds one row per setting key with its procedure, and Tables[1] holds the
            // kilns with their turnover interval.
            ServiceResultEntity settings = Logic.GetRPT04011201Data(new ClientRequestEntity(), TestData.User);
            Assert.Equal("出窑", Row(settings.Data.Tables[0], "settingkey", "KILNOUT")["procedurename"]);
            Assert.Equal("K01", Assert.Single(settings.Data.Tables[1].Rows.Cast<DataRow>())["kilncode"]);

            // Only procedureid and procedurecode change, so the grid's procedurename is left out
            // of date.
            Row(settings.Data.Tables[0], "settingkey", "KILNOUT")["procedureid"] = 58m;
            Row(settings.Data.Tables[0], "settingkey", "KILNOUT")["procedurecode"] = "P58";
            settings.Data.Tables[1].Rows[0]["turnoverinterval"] = 36m;
            Logic.SetRPT04011201Data(new ClientRequestEntity { Data = settings.Data }, TestData.User);

            settings = Logic.GetRPT04011201Data(new ClientRequestEntity(), TestData.User);
            // After the save, the name returned is 重烧出窑, the name of procedure 58, not the
            // outdated one in the grid, and the untouched SORT setting keeps 拣选.
            Assert.Equal("重烧出窑", Row(settings.Data.Tables[0], "settingkey", "KILNOUT")["procedurename"]);
            Assert.Equal("拣选", Row(settings.Data.Tables[0], "settingkey", "SORT")["procedurename"]);
            Assert.Equal(36m, settings.Data.Tables[1].Rows[0]["turnoverinterval"]);
        }

        [Fact]
        public void J50_FinishedDefects_ByStage_WithTotalsAndTheFirstStagesDetail()
        {
            ClientRequestEntity cre = Request("timebegin", new DateTime(2026, 4, 1), "timeend", new DateTime(2026, 5, 1));
            // The result's tables are read by name: S is the summary and D is the detail.
            DataSet ds = Logic.GetRPT040113Data(cre, TestData.User).Data;

            DataTable s = ds.Tables["S"];
            Assert.Equal(new[] { "成型/1", "二检/1", "总计/2", "总计/2" }, s.Rows.Cast<DataRow>().Select(r => r["pname"] + "/" + r["defectcount"]));
            // ccp is cc over outkcount: 3 / 4 = 0.75.
            Assert.Equal(new object[] { 4m, 3m, 0.75m }, new[] { s.Rows[0]["outkcount"], s.Rows[0]["cc"], s.Rows[0]["ccp"] });
            // Two 总计 rows follow the stage rows, and the last one has 合计 as its goods type.
            Assert.Equal("合计", s.Rows[3]["goodstypename"]);
            Assert.Equal(0.5m, s.Rows[3]["ccp"]);
            DataRow detail = Assert.Single(ds.Tables["D"].Rows.Cast<DataRow>());
            Assert.Equal(new object[] { "D89", 1m }, new[] { detail["defectcode"], detail["defectcount"] });
            // The call writes the first stage's name back into the request properties, and the D
            // table holds that stage's detail.
            Assert.Equal("成型", cre.Properties["pname"]);
        }

        [Fact]
        public void J51_DeliveredAgainstScrap_AndFiringYield_PerGoods()
        {
            // ItemArray compares the whole row in column order, so adding or reordering columns
            // changes what these assertions expect.
            DataRow row = Logic.GetRPT040114_1Data(Request("datebegin", new DateTime(2026, 3, 1), "dateend", new DateTime(2026, 4, 1)), TestData.User).Data.Tables[0].Rows[0];
            Assert.Equal(new object[] { "G100", 2m, 1m, 0m, 0m, 0.5m }, row.ItemArray);

            row = Logic.GetRPT040114_2Data(Request("datebegin", new DateTime(2026, 4, 1), "dateend", new DateTime(2026, 5, 1)), TestData.User).Data.Tables[0].Rows[0];
            Assert.Equal(new object[] { "G100", 4m, 2m, 0m, 0.5m }, row.ItemArray);

            // A range with no records gives NoData.
            Assert.Equal(ServiceResultStatus.NoData, Logic.GetRPT040114_2Data(Request("datebegin", new DateTime(2025, 4, 1), "dateend", new DateTime(2025, 5, 1)), TestData.User).Status);
        }

        [Fact]
        public void J35_ShipmentUndo_SummaryByDayAndGoods_AndDetail()
        {
            SearchFinishedProductEntity se = new SearchFinishedProductEntity { UndoTimeStart = new DateTime(2026, 3, 1), UndoTimeEnd = new DateTime(2026, 3, 31) };
            // Rows are grouped by undo day: each day's goods come first, then its 小计 with -- as
            // the model, and a final 合计, 2 + 1 = 3.
            DataTable dt = Logic.GetF_RPT_030117SearchTotalData(se, TestData.User).Data.Tables[0];
            Assert.Equal(new[] { "2026-03-20/G100/2", "小计[2026-03-20]/--/2", "2026-03-21/G200/1", "小计[2026-03-21]/--/1", "合计/--/3" },
                dt.Rows.Cast<DataRow>().Select(r => r["CREATETIME"] + "/" + r["GOODSMODEL"] + "/" + r["GOODSCOUNT"]));

            // G1 is not a whole model in the totals above yet still returns rows, so the model
            // filter matches part of the model; no undo range is set here.
            dt = Logic.GetF_RPT_030117SearchDetailSData(new SearchFinishedProductEntity { GoodsModel = "G1" }, TestData.User).Data.Tables[0];
            Assert.Equal(new[] { "MC100W1T0001", "OL2" }, dt.Rows.Cast<DataRow>().Select(r => (string)r["FINISHEDBARCODE"]).OrderBy(x => x));

            // A start without an end sets no upper bound.
            se = new SearchFinishedProductEntity { UndoTimeStart = new DateTime(2026, 3, 21) };
            // With only a start bound, just the later day remains and the 合计 drops to 1.
            dt = Logic.GetF_RPT_030117SearchTotalData(se, TestData.User).Data.Tables[0];
            Assert.Equal(new[] { "2026-03-21/G200/1", "小计[2026-03-21]/--/1", "合计/--/1" }, dt.Rows.Cast<DataRow>().Select(r => r["CREATETIME"] + "/" + r["GOODSMODEL"] + "/" + r["GOODSCOUNT"]));
            // The detail report applies the same start bound and returns G200 alone.
            Assert.Equal("G200", Assert.Single(Logic.GetF_RPT_030117SearchDetailSData(se, TestData.User).Data.Tables[0].Rows.Cast<DataRow>())["GOODSCODE"]);

            ServiceResultEntity result = Logic.GetF_RPT_030117SearchDetailSData(new SearchFinishedProductEntity { GoodsModel = "G9" }, TestData.User);
            // A model that matches nothing gives NoData.
            Assert.Equal(ServiceResultStatus.NoData, result.Status);
        }
    }
}
