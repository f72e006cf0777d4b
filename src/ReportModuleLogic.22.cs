/*
 * Builds and runs Oracle queries for finished-product reports: a filtered detail list, a dated
 * summary with logo and day subtotals, a goods-only count, a one-day PDA count by order and goods,
 * and a monthly in-process inventory snapshot. Each public method gets a connection from
 * ClsDbFactory using DataManager.ConnectionString and binds the user's AccountID first. It then
 * appends optional AND clauses, each together with its bind parameter, and returns the result
 * inside a ServiceResultEntity. The first four methods close the connection in finally and mark
 * null or empty tables as NoData. The snapshot method closes the connection itself and returns its
 * DataSet as is.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using Brisalin.LANLEVO.PRD.Basics.BaseResources.Constant;
using Brisalin.LANLEVO.PRD.Basics.DataAccess;
using Brisalin.LANLEVO.PRD.Service.DataModels;
using Brisalin.LANLEVO.PRD.WCF.DataModels;
using Brisalin.LANLEVO.PRD.WCF.DataModels.PMModule;
using Oracle.DataAccess.Client;

namespace Brisalin.LANLEVO.PRD.Service.ReportModuleLogic
{
    public partial class ReportModuleLogic
    {

        /// <summary>
        /// 成品查询 明细报表
        /// </summary>
        /// <param name="user"></param>
        /// <param name="se"></param>
        /// <returns></returns>
        public static ServiceResultEntity GetRPT0030112DetailSData(SUserInfo user, SearchFinishedProductEntity se)
        {
            // Declared outside the try so that finally can see it. If CreateDBConnection throws,
            // it stays null and finally skips Close.
            IDBConnection connection = null;
            try
            {
                connection = ClsDbFactory.CreateDBConnection(DataBaseType.Oracle, DataManager.ConnectionString);
                List<OracleParameter> parameters = new List<OracleParameter>();

                // The private overload of the same name returns the SQL text and also fills the
                // parameter list through ref. The list must be complete before the query runs.
                StringBuilder sql = new StringBuilder(GetRPT0030112DetailSData(user, se, ref parameters));

                // No explicit Open is called here, unlike GetRPT010404Data, which opens before
                // querying.
                DataTable dt = connection.GetSqlResultToDt(sql.ToString(), parameters.ToArray());

                ServiceResultEntity sre = new ServiceResultEntity();
                // An empty result is reported as NoData with Data left unset. Callers must check
                // Status before reading Data.
                if (dt == null || dt.Rows.Count == 0)
                {
                    sre.Status = ServiceResultStatus.NoData;
                    return sre;
                }

                sre.Data = new System.Data.DataSet();
                sre.Data.Tables.Add(dt);

                return sre;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // Close is attempted only when the state reads Open, so a connection that was
                // never opened is left alone.
                if (connection != null && connection.ConnState == ConnectionState.Open)
                {
                    connection.Close();
                }
            }
        }

        /// <summary>
        /// Each optional clause is appended together with its parameter, so placeholders and
        /// parameters stay in the same order in the text and the list. Keep each pair together when
        /// adding filters.
        /// </summary>
        private static string GetRPT0030112DetailSData(SUserInfo user, SearchFinishedProductEntity se, ref List<OracleParameter> parameters)
        {
            parameters.Add(new OracleParameter(":AccountID", OracleDbType.Int64, user.AccountID, ParameterDirection.Input));

            // Every join is a LEFT JOIN, so finished products with no matching order, logo,
            // grouting detail or goods row still appear, with nulls in those columns. A filter on
            // a joined column drops such rows, because instr on a null gives null rather than a
            // number above 0.
            string sql = (@"SELECT O.ORDERNO,
       F.FHTIME,
       F.FHUSERCODE,
       F.BARCODE,
       F.GOODSCODE,
       L.LOGONAME,
       F.GROUTINGUSERCODE,
       F.GROUTINGLINECODE,
       F.GROUTINGMOULDCODE,
       F.GROUTINGDATE,
       G.DELIVERTIME,
       GOODS.goodsmodel,
       G.outlabelcode AS FINISHEDBARCODE,
       G.MATERIALCODE AS mcode,
       F.CREATETIME AS PRODUCTFINISHEDTIME
  FROM TP_PM_FINISHEDPRODUCT F
  LEFT JOIN TP_PM_ORDER O
    ON F.FHORDERID = O.ORDERID
  LEFT JOIN TP_MST_LOGO L
    ON F.LOGOID = L.LOGOID
  LEFT JOIN TP_PM_GROUTINGDAILYDETAIL G
    ON F.GROUTINGDAILYDETAILID = G.GROUTINGDAILYDETAILID
  LEFT JOIN TP_MST_GOODS GOODS
    ON F.GOODSID = GOODS.GOODSID
  LEFT JOIN TP_MST_GOODSTYPE GOODSTYPE
    ON GOODS.GOODSTYPEID = GOODSTYPE.GOODSTYPEID
 WHERE F.ACCOUNTID = :ACCOUNTID
   AND F.FHTIME IS NOT NULL");

            // The start bound is inclusive.
            if (se.FHTimeStart.HasValue)
            {
                sql += (" AND F.FHTime >= :FHTimeStart ");
                parameters.Add(new OracleParameter(":FHTimeStart", OracleDbType.Date, se.FHTimeStart.Value, ParameterDirection.Input));
            }
            // The end bound is inclusive and compared with the full time. If a caller passes a
            // date at midnight, that day's later shipments fall outside the range.
            if (se.FHTimeEnd.HasValue)
            {
                sql += (" AND F.FHTime <= :FHTimeEnd ");
                parameters.Add(new OracleParameter(":FHTimeEnd", OracleDbType.Date, se.FHTimeEnd.Value, ParameterDirection.Input));
            }
            // instr(...)>0 is a substring match. For example, "A12" matches order "XA123".
            if (!string.IsNullOrEmpty(se.OrderNo))
            {
                sql += ("  AND instr(O.OrderNo,:OrderNo)>0");
                parameters.Add(new OracleParameter(":OrderNo", OracleDbType.NVarchar2, se.OrderNo, ParameterDirection.Input));
            }
            if (!string.IsNullOrEmpty(se.GoodsTypeCode))
            {
                // instr(...)=1 is a prefix match. For example, "01" matches type code "0105" but
                // not "1001".
                sql += ("  AND instr(GoodsType.GoodsTypeCode,:GoodsTypeCode)=1");
                parameters.Add(new OracleParameter(":GoodsTypeCode", OracleDbType.NVarchar2, se.GoodsTypeCode, ParameterDirection.Input));
            }
            if (!string.IsNullOrEmpty(se.GoodsCode))
            {
                sql += ("  AND instr(Goods.GoodsCode,:GoodsCode)>0");
                parameters.Add(new OracleParameter(":GoodsCode", OracleDbType.NVarchar2, se.GoodsCode, ParameterDirection.Input));
            }
            if (!string.IsNullOrEmpty(se.GoodsModel))
            {
                sql += ("  AND instr(Goods.GoodsModel,:GoodsModel)>0");
                parameters.Add(new OracleParameter(":GoodsModel", OracleDbType.NVarchar2, se.GoodsModel, ParameterDirection.Input));
            }
            if (!string.IsNullOrEmpty(se.LogoIDS))
            {
                // Commas are wrapped around both the list and the id so that only whole ids match.
                // With LogoIDS "3,15", ",3,15," contains ",15," for logo 15, but logo 1 or 5 gives
                // ",1," or ",5," and is not found.
                sql += ("  AND instr(','||:LogoIDS||',', ',' || L.logoid || ',') > 0");
                parameters.Add(new OracleParameter(":LogoIDS", OracleDbType.Varchar2, se.LogoIDS, ParameterDirection.Input));
            }
            if (!string.IsNullOrEmpty(se.FHUserCode))
            {
                sql += ("  AND instr(F.FHUserCode,:FHUserCode)>0");
                parameters.Add(new OracleParameter(":FHUserCode", OracleDbType.NVarchar2, se.FHUserCode, ParameterDirection.Input));
            }
            // This exact match on the order id is ANDed with any OrderNo substring filter, so both
            // must hold when both are given.
            if (se.OrderID.HasValue)
            {
                sql += ("  AND F.fhorderid = :fhorderid");
                parameters.Add(new OracleParameter(":fhorderid", OracleDbType.Int64, se.OrderID, ParameterDirection.Input));
            }

            //商品ID
            if (se.GoodsID.HasValue)
            {
                sql += ("  AND F.GoodsID = :GoodsID");
                parameters.Add(new OracleParameter(":GoodsID", OracleDbType.Int64, se.GoodsID, ParameterDirection.Input));
            }

            //LOGOID
            if (se.LogoID.HasValue)
            {
                sql += ("  AND F.LogoID = :LogoID");
                parameters.Add(new OracleParameter(":LogoID", OracleDbType.Int64, se.LogoID, ParameterDirection.Input));
            }
            return sql;
        }

        /// <summary>
        /// 汇总报表
        /// </summary>
        /// <param name="cre"></param>
        /// <param name="user"></param>
        /// <returns></returns>
        public static ServiceResultEntity GetRPT0030112NData(ClientRequestEntity cre, SUserInfo user)
        {
            // Same connection handling as the detail report. Filter values here come from the
            // untyped Properties dictionary rather than a typed entity.
            IDBConnection connection = null;
            try
            {
                connection = ClsDbFactory.CreateDBConnection(DataBaseType.Oracle, DataManager.ConnectionString);
                List<OracleParameter> parameters = new List<OracleParameter>();
                parameters.Add(new OracleParameter(":AccountID", OracleDbType.Int64, user.AccountID, ParameterDirection.Input));


                ////sql
                string sql = @"SELECT nvl2(trunc(f.fhtime),
            nvl2(l.logoname,
                 to_char(trunc(f.fhtime), 'yyyy-mm-dd'),
                 to_char('合计[') || to_char(trunc(f.fhtime), 'yyyy-mm-dd') ||
                 to_char(']')),
            '总计') fhtime
      ,nvl2(l.logoname,
            nvl2(g.goodscode,
                 l.logoname,
                 to_char('小计[' || l.logoname || ']')),
            '--') logoname
      ,nvl(g.goodscode, '--') goodscode
      ,nvl(g.goodsmodel, '--') goodsmodel
      ,nvl(gdd.materialcode, '--') mcode
      ,COUNT(*) goodscount
  FROM tp_pm_finishedproduct f
  inner JOIN tp_pm_groutingdailydetail gdd
    ON gdd.barcode = f.barcode
  LEFT JOIN tp_mst_logo l
    ON f.logoid = l.logoid
  LEFT JOIN TP_PM_Order O
    ON f.Fhorderid = O.Orderid
  LEFT JOIN tp_mst_goods G
    ON g.goodsid = f.goodsid
  LEFT JOIN TP_MST_GoodsType gt
    ON g.GoodsTypeID = gt.GoodsTypeID
 WHERE f.fhtime IS NOT NULL
   AND f.AccountID = :AccountID
";

                // Only a null value counts as absent here. The value is passed untyped to a Date
                // parameter, so converting it is left to the provider.
                if (cre.Properties["FHTimeStart"] != null)
                {
                    sql += (" AND F.FHTime >= :FHTimeStart \n");
                    parameters.Add(new OracleParameter(":FHTimeStart", OracleDbType.Date, cre.Properties["FHTimeStart"], ParameterDirection.Input));
                }
                if (cre.Properties["FHTimeEnd"] != null)
                {
                    sql += (" AND F.FHTime <= :FHTimeEnd \n");
                    parameters.Add(new OracleParameter(":FHTimeEnd", OracleDbType.Date, cre.Properties["FHTimeEnd"], ParameterDirection.Input));
                }
                // The as string cast makes a missing key or a non-string value count as absent,
                // the same as an empty string.
                if (!string.IsNullOrEmpty(cre.Properties["OrderNo"] as string))
                {
                    sql += ("  AND instr(O.OrderNo,:OrderNo)>0 \n");
                    parameters.Add(new OracleParameter(":OrderNo", OracleDbType.NVarchar2, cre.Properties["OrderNo"], ParameterDirection.Input));
                }
                if (!string.IsNullOrEmpty(cre.Properties["GoodsTypeCode"] as string))
                {
                    sql += ("  AND instr(gt.GoodsTypeCode,:GoodsTypeCode)=1 \n");
                    parameters.Add(new OracleParameter(":GoodsTypeCode", OracleDbType.NVarchar2, cre.Properties["GoodsTypeCode"], ParameterDirection.Input));
                }
                if (!string.IsNullOrEmpty(cre.Properties["GoodsCode"] as string))
                {
                    sql += ("  AND instr(g.GoodsCode,:GoodsCode)>0 \n");
                    parameters.Add(new OracleParameter(":GoodsCode", OracleDbType.NVarchar2, cre.Properties["GoodsCode"], ParameterDirection.Input));
                }
                if (!string.IsNullOrEmpty(cre.Properties["GoodsModel"] as string))
                {
                    sql += ("  AND instr(g.GoodsModel,:GoodsModel)>0 \n");
                    parameters.Add(new OracleParameter(":GoodsModel", OracleDbType.NVarchar2, cre.Properties["GoodsModel"], ParameterDirection.Input));
                }
                if (!string.IsNullOrEmpty(cre.Properties["LogoIDS"] as string))
                {
                    // Logo ids are matched by the same comma-wrapped list test as in the detail
                    // report, applied here to f.logoid.
                    sql += ("  AND instr(','||:LogoIDS||',', ',' || f.logoid || ',') > 0 \n");
                    parameters.Add(new OracleParameter(":LogoIDS", OracleDbType.Varchar2, cre.Properties["LogoIDS"], ParameterDirection.Input));
                }
                if (!string.IsNullOrEmpty(cre.Properties["FHUserCode"] as string))
                {
                    sql += ("  AND instr(F.FHUserCode,:FHUserCode)>0 \n");
                    parameters.Add(new OracleParameter(":FHUserCode", OracleDbType.NVarchar2, cre.Properties["FHUserCode"], ParameterDirection.Input));
                }
                // This clause must come after every filter, because all AND clauses belong to the
                // WHERE. For one day with one logo and two goods, the query returns 2 detail rows,
                // 1 logo subtotal, 1 day total and 1 grand total. There is no ORDER BY, so row
                // order is left to the database.
                sql += ("  GROUP BY GROUPING SETS((trunc(f.fhtime), l.logoname, g.goodscode,g.goodsmodel,gdd.materialcode),(trunc(f.fhtime), l.logoname),(trunc(f.fhtime)),())");

                DataTable dt = connection.GetSqlResultToDt(sql, parameters.ToArray());

                ServiceResultEntity sre = new ServiceResultEntity();
                if (dt == null || dt.Rows.Count == 0)
                {
                    sre.Status = ServiceResultStatus.NoData;
                    return sre;
                }
                sre.Data = new System.Data.DataSet();
                sre.Data.Tables.Add(dt);

                return sre;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (connection != null && connection.ConnState == ConnectionState.Open)
                {
                    connection.Close();
                }
            }
        }

        /// <summary>
        /// 产量统计报表
        /// </summary>
        /// <param name="cre"></param>
        /// <param name="user"></param>
        /// <returns></returns>
        public static ServiceResultEntity GetRPT0030112GNData(ClientRequestEntity cre, SUserInfo user)
        {
            // Uses the same filters and joins as GetRPT0030112NData, but aggregates only by goods,
            // model and material code.
            IDBConnection connection = null;
            try
            {
                connection = ClsDbFactory.CreateDBConnection(DataBaseType.Oracle, DataManager.ConnectionString);
                List<OracleParameter> parameters = new List<OracleParameter>();
                parameters.Add(new OracleParameter(":AccountID", OracleDbType.Int64, user.AccountID, ParameterDirection.Input));

                ////sql
                string sql = @"SELECT --nvl2(trunc(f.fhtime),
       nvl(g.goodscode, '合计') goodscode
      ,nvl(g.goodsmodel, '--') goodsmodel
      ,nvl(gdd.materialcode, '--') mcode
      ,COUNT(*) goodscount
  FROM tp_pm_finishedproduct f
  inner JOIN tp_pm_groutingdailydetail gdd
    ON gdd.barcode = f.barcode
  LEFT JOIN tp_mst_logo l
    ON f.logoid = l.logoid
  LEFT JOIN TP_PM_Order O
    ON f.Fhorderid = O.Orderid
  LEFT JOIN tp_mst_goods G
    ON g.goodsid = f.goodsid
  LEFT JOIN TP_MST_GoodsType gt
    ON g.GoodsTypeID = gt.GoodsTypeID
 WHERE f.fhtime IS NOT NULL
   AND f.AccountID = :AccountID
";

                // Date bounds are inclusive at both ends, as in the summary report.
                if (cre.Properties["FHTimeStart"] != null)
                {
                    sql += (" AND F.FHTime >= :FHTimeStart \n");
                    parameters.Add(new OracleParameter(":FHTimeStart", OracleDbType.Date, cre.Properties["FHTimeStart"], ParameterDirection.Input));
                }
                if (cre.Properties["FHTimeEnd"] != null)
                {
                    sql += (" AND F.FHTime <= :FHTimeEnd \n");
                    parameters.Add(new OracleParameter(":FHTimeEnd", OracleDbType.Date, cre.Properties["FHTimeEnd"], ParameterDirection.Input));
                }
                if (!string.IsNullOrEmpty(cre.Properties["OrderNo"] as string))
                {
                    sql += ("  AND instr(O.OrderNo,:OrderNo)>0 \n");
                    parameters.Add(new OracleParameter(":OrderNo", OracleDbType.NVarchar2, cre.Properties["OrderNo"], ParameterDirection.Input));
                }
                if (!string.IsNullOrEmpty(cre.Properties["GoodsTypeCode"] as string))
                {
                    sql += ("  AND instr(gt.GoodsTypeCode,:GoodsTypeCode)=1 \n");
                    parameters.Add(new OracleParameter(":GoodsTypeCode", OracleDbType.NVarchar2, cre.Properties["GoodsTypeCode"], ParameterDirection.Input));
                }
                if (!string.IsNullOrEmpty(cre.Properties["GoodsCode"] as string))
                {
                    sql += ("  AND instr(g.GoodsCode,:GoodsCode)>0 \n");
                    parameters.Add(new OracleParameter(":GoodsCode", OracleDbType.NVarchar2, cre.Properties["GoodsCode"], ParameterDirection.Input));
                }
                if (!string.IsNullOrEmpty(cre.Properties["GoodsModel"] as string))
                {
                    sql += ("  AND instr(g.GoodsModel,:GoodsModel)>0 \n");
                    parameters.Add(new OracleParameter(":GoodsModel", OracleDbType.NVarchar2, cre.Properties["GoodsModel"], ParameterDirection.Input));
                }
                // The comma-wrapped list test matches whole logo ids only.
                if (!string.IsNullOrEmpty(cre.Properties["LogoIDS"] as string))
                {
                    sql += ("  AND instr(','||:LogoIDS||',', ',' || f.logoid || ',') > 0 \n");
                    parameters.Add(new OracleParameter(":LogoIDS", OracleDbType.Varchar2, cre.Properties["LogoIDS"], ParameterDirection.Input));
                }
                if (!string.IsNullOrEmpty(cre.Properties["FHUserCode"] as string))
                {
                    sql += ("  AND instr(F.FHUserCode,:FHUserCode)>0 \n");
                    parameters.Add(new OracleParameter(":FHUserCode", OracleDbType.NVarchar2, cre.Properties["FHUserCode"], ParameterDirection.Input));
                }
                // There are only two grouping sets: one row per goods code, model and material
                // code, and an all-null grand total row. In that total row, nvl turns the goods
                // code into '合计' and the model and material code into '--'.
                sql += ("  GROUP BY GROUPING SETS((g.goodscode,g.goodsmodel,gdd.materialcode),())"); //不按日期汇总

                DataTable dt = connection.GetSqlResultToDt(sql, parameters.ToArray());

                ServiceResultEntity sre = new ServiceResultEntity();
                if (dt == null || dt.Rows.Count == 0)
                {
                    sre.Status = ServiceResultStatus.NoData;
                    return sre;
                }
                sre.Data = new System.Data.DataSet();
                sre.Data.Tables.Add(dt);

                return sre;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (connection != null && connection.ConnState == ConnectionState.Open)
                {
                    connection.Close();
                }
            }
        }

        /// <summary>
        /// PDA 成品汇总统计  报表
        /// </summary>
        /// <param name="date"></param>
        /// <param name="goodscode"></param>
        /// <param name="user"></param>
        /// <returns></returns>
        public static ServiceResultEntity GetRPT0030112NPDAData(DateTime date, string goodscode, SUserInfo user)
        {
            // The window is built from date itself, so any time part moves both ends. For example,
            // 08:00 gives the range from 08:00 to 08:00 the next day.
            IDBConnection connection = null;
            try
            {
                var StartDate = date;
                // AddDays(1) with the strict < comparison below makes a half-open range, so a
                // shipment exactly at EndDate falls into the next day and is not counted twice.
                var EndDate = StartDate.AddDays(1);
                connection = ClsDbFactory.CreateDBConnection(DataBaseType.Oracle, DataManager.ConnectionString);
                List<OracleParameter> parameters = new List<OracleParameter>();
                parameters.Add(new OracleParameter(":AccountID", OracleDbType.Int64, user.AccountID, ParameterDirection.Input));

                ////sql
                string sql =
                    @"SELECT o.orderno, g.goodscode, COUNT(*) goodscount
  FROM tp_pm_finishedproduct f
  LEFT JOIN TP_PM_Order O
    ON f.Fhorderid = O.Orderid
  LEFT JOIN tp_mst_goods G
    ON g.goodsid = f.goodsid
  LEFT JOIN TP_MST_GoodsType gt
    ON g.GoodsTypeID = gt.GoodsTypeID
 WHERE f.fhtime IS NOT NULL
   AND f.AccountID = :AccountID
";


                sql += " AND F.FHTime >= :FHTimeStart \n";
                parameters.Add(new OracleParameter(":FHTimeStart", OracleDbType.Date, StartDate, ParameterDirection.Input));
                sql += " AND F.FHTime < :FHTimeEnd \n";
                parameters.Add(new OracleParameter(":FHTimeEnd", OracleDbType.Date, EndDate, ParameterDirection.Input));

                //品号
                if (!string.IsNullOrEmpty(goodscode))
                {
                    // The goods code is a substring match. It is skipped for a null or empty code,
                    // and the result then covers every goods item shipped in the window.
                    sql += ("  AND instr(g.GoodsCode,:GoodsCode)>0 \n");
                    parameters.Add(new OracleParameter(":GoodsCode", OracleDbType.NVarchar2, goodscode, ParameterDirection.Input));
                }

                // orderno is unqualified and resolves to the order table's column. Grouping and
                // ordering use the same two keys, so each order and goods pair appears once in
                // sorted order.
                sql += (" group by orderno, g.goodscode order by orderno, g.goodscode");
                DataTable dt = connection.GetSqlResultToDt(sql, parameters.ToArray());

                ServiceResultEntity sre = new ServiceResultEntity();
                if (dt == null || dt.Rows.Count == 0)
                {
                    sre.Status = ServiceResultStatus.NoData;
                    return sre;
                }
                sre.Data = new System.Data.DataSet();
                sre.Data.Tables.Add(dt);

                return sre;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (connection != null && connection.ConnState == ConnectionState.Open)
                {
                    connection.Close();
                }
            }
        }


        /// <summary>
        /// Lists the monthly in-process inventory snapshot for one BackupMonth, ordered by
        /// procedure display order and then procedure time. Unlike the other methods, it returns
        /// the DataSet even when it has no rows, and no NoData status is set.
        /// </summary>
        public static ServiceResultEntity GetRPT010404Data(ClientRequestEntity cre, SUserInfo sUserInfo)
        {
            // Created outside the try, so a failure here propagates directly and the catch never
            // sees a null connection.
            var connection = ClsDbFactory.CreateDBConnection(DataBaseType.Oracle, DataManager.ConnectionString);
            try
            {
                ServiceResultEntity retEntity = new ServiceResultEntity();

                // Unlike the left-joined lookups, the INNER JOINs on user, procedure, mould type,
                // model type and grouting detail drop snapshot rows missing any of those. The
                // decode calls turn flag codes into display text, and IsReFire becomes '1' only
                // for code '6'. In LogoCodeName, a null name and code concatenate to '[]', which
                // REPLACE turns into an empty string. A name with a null code, 'Name[]', becomes
                // 'Name'. FinishedBarCode uses outlabelcode when present. Otherwise it joins the
                // material code, the account's workcode, the logo tag code and onlycode.
                string sql = @"SELECT inpb.BackupMonth
      ,gdd.BarCode
      ,inpb.GoodsCode
      ,inpb.GoodsName
      ,worker.USERNAME AS UserName
      ,worker.USERCode AS UserCode
      ,inpb.ProductionLineCode
      ,inpb.ProductionLineName
      ,decode(inpb.inscrapflag, '1', '待审核的报废品', '正常') AS inscrapflag
      ,inpb.IsPublicBody
      ,decode(inpb.IsReFire,'6','1','0') IsReFire
      ,inpb.IsReworkFlag
      ,decode(inpb.CanManyTimes, '1', '能', '不能') AS CanManyTimes
      ,decode(inpb.ProcedureModel, '1', '计件模型', '检验模型') AS ProcedureModel
      ,inpb.GroutingDate
      ,inpb.GroutingLineCode
      ,inpb.GroutingLineName
      ,pro.ProcedureName AS CompleteProcedureName
      ,gmt.GMOULDTYPENAME AS GMouldTypeName
      ,inpb.GroutingMouldCode
      ,inpb.SPECIALREPAIRFLAG
      ,inpb.GROUTINGUSERCODE
      ,gdd.GROUTINGCOUNT
      ,gdd.delivertime
      ,inpb.proceduretime
      ,inpb.Remarks
      ,mgl.GOODSLEVELNAME
      ,mglt.GOODSLEVELTYPENAME
      ,inpb.BackupTime
      ,REPLACE((logo.Logoname || '[' || logo.Logocode || ']'), '[]', '') AS LogoCodeName
      ,nvl(gdd.outlabelcode, Goods.MaterialCode || (select a.workcode from tp_mst_account a where a.accountid = gdd.accountid) || logo.tagcode || gdd.onlycode) AS FinishedBarCode
  FROM TP_PM_InProduction_BakByMonth inpb
 INNER JOIN TP_MST_User worker
    ON worker.UserID = inpb.Userid
 INNER JOIN TP_PC_Procedure pro
    ON pro.PROCEDUREID = inpb.ProcedureID
 INNER JOIN TP_MST_GMouldType gmt
    ON gmt.GMouldTypeID = inpb.GMouldTypeID
 INNER JOIN TP_SYS_ProcedureModelType pmt
    ON pmt.ProcedureModelTypeID = inpb.ModelType
 INNER JOIN TP_PM_GroutingDailyDetail gdd
    ON gdd.Groutingdailydetailid = inpb.GroutingDailyDetailID
  LEFT JOIN TP_MST_GoodsLevel mgl
    ON mgl.GoodsLevelID = inpb.GoodsLevelID
  LEFT JOIN TP_SYS_GoodsLevelType mglt
    ON mglt.GoodsLevelTypeID = inpb.GoodsLevelTypeID
  LEFT JOIN TP_MST_Logo logo
    ON inpb.logoid = logo.logoid
  LEFT JOIN TP_MST_Goods Goods
    ON inpb.GoodsID = Goods.GoodsID
 WHERE inpb.AccountID = :AccountID
   AND inpb.BackupMonth = :BackupMonth ORDER BY pro.displayno,inpb.proceduretime";

                // These parameters are built from name and value only, so the provider infers
                // their types. BackupMonth is passed exactly as found in Properties and must match
                // the stored column format.
                OracleParameter[] paras = new OracleParameter[]
                {
                    new OracleParameter(":AccountID", sUserInfo.AccountID),
                    new OracleParameter(":BackupMonth", cre.Properties["BackupMonth"]),
                };

                // The explicit Open, query and Close here replace the finally block used by the
                // other methods. On an exception, the catch closes the connection instead.
                connection.Open();
                var ds = connection.GetSqlResultToDs(sql, paras);
                connection.Close();

                // The DataSet is returned even when its table is empty, and Status is left unset.
                retEntity.Data = ds;
                return retEntity;
            }
            catch (Exception ex)
            {
                // The connection is closed only when its state reads Open, so a failure before or
                // during Open does not call Close a second time.
                if (connection.ConnState == ConnectionState.Open)
                {
                    connection.Close();
                }
                throw ex;
            }
        }
    }
}
