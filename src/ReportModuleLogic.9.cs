/*
 * Builds three report data sets for the production service. Each method opens its own Oracle
 * connection or transaction and filters its SQL or stored procedure by the caller's account and
 * search entity. Each closes the connection in a finally block. The casting summary runs two
 * queries in order: the first turns the user's visible procedures into pivot and sum column lists,
 * which are spliced into the second. The moulding team report runs one fixed query that spreads
 * counts over 31 day-of-month columns with subtotal rows. The quality analysis calls a stored
 * procedure, names its result tables by position, and rebuilds two of them as text tables with
 * added rate rows.
 */
using System;
using System.Collections.Generic;
using System.Data;

using Constant = Brisalin.LANLEVO.PRD.Basics.BaseResources.Constant;
using Brisalin.LANLEVO.PRD.Basics.DataAccess;
using Brisalin.LANLEVO.PRD.WCF.DataModels;
using Brisalin.LANLEVO.PRD.Service.DataModels;
using Oracle.DataAccess.Client;

namespace Brisalin.LANLEVO.PRD.Service.ReportModuleLogic
{
    public partial class ReportModuleLogic
    {
        #region 打包、配担车间生产汇总表
        /// <summary>
        /// Builds the per-product casting summary. Process columns are not fixed: a first query
        /// turns the procedures this user may see into pivot and sum fragments, and a second query
        /// splices them into its SQL text. It returns NoData when no procedure or no
        /// casting row qualifies.
        /// </summary>
        public static ServiceResultEntity GetRPT040107SData(SUserInfo user, RPT040107_SE se)
        {
            // Stays null until the factory call succeeds, so the finally block only closes a
            // connection that was actually created.
            IDBConnection dbCnn = null;

            try
            {
                // One list serves both queries; it is cleared and refilled before the second query
                // because each query has its own optional filters.
                List<OracleParameter> parameterList = new List<OracleParameter>();

                dbCnn = ClsDbFactory.CreateDBConnection(DataBaseType.Oracle, DataManager.ConnectionString);

                //先查询工序作为列


                parameterList.Add(new OracleParameter(":AccountID", OracleDbType.Int32, user.AccountID, ParameterDirection.Input));
                // The first query refers to :AccountID in both union branches and to :UserID in
                // both purview checks.
                parameterList.Add(new OracleParameter(":UserID", OracleDbType.Int32, user.UserID, ParameterDirection.Input));

                // LISTAGG without GROUP BY yields exactly one row. pivotcol becomes text like '12'
                // AS P12 and groupsum like sum(pd.P12_BC) AS "name". Procedures with modeltype -1
                // get id '12S' and a '(不合格)' name suffix, so they form separate columns. Order is
                // displayno, then numeric procedure id. Purview type 7 checks the production line
                // and type 9 checks the procedure; a PurviewID of -1 grants all. The doubled
                // quotes are verbatim-string escapes for a single quote character.
                string sql = @"SELECT LISTAGG('''' || p.procedureid || ''' AS ' || 'P' || p.procedureid,
               ',') WITHIN GROUP(ORDER BY p.displayno, p.pid) pivotcol
      ,LISTAGG('sum(pd.P' || p.procedureid || '_BC) AS ""' ||
               p.procedurename || '""',
               ',') WITHIN GROUP(ORDER BY p.displayno, p.pid) groupsum
  FROM (SELECT to_char(p.procedureid) procedureid
              ,to_char(p.procedurename) procedurename
              ,p.displayno
              ,p.productionlineid plid
              ,p.procedureid pid
          FROM tp_pc_procedure p
         WHERE p.valueflag = '1'
           AND p.modeltype <> -1
           AND p.accountid = :AccountID
        UNION ALL
        SELECT to_char(p.procedureid) || 'S'
              ,to_char(p.procedurename) || '(不合格)'
              ,p.displayno
              ,p.productionlineid plid
              ,p.procedureid pid
          FROM tp_pc_procedure p
         WHERE p.valueflag = '1'
           AND p.modeltype = -1
           AND p.accountid = :AccountID) p WHERE exists (Select 1  from TP_MST_UserPurview up where up.PurviewType= 7 and up.UserID = :UserID and (up.PurviewID = -1 or up.PurviewID=p.plid)) 
   AND exists (Select 1  from TP_MST_UserPurview up where up.PurviewType= 9 and up.UserID = :UserID and (up.PurviewID = -1 or up.PurviewID=p.pid)) 
";
                // Appended after the exists clauses, so this joins the outer WHERE on the union
                // alias p, whose plid column is the production line id.
                if (se.ProductionLineID.HasValue)
                {
                    sql += " AND p.plid = :ProductionLineID ";
                    parameterList.Add(new OracleParameter(":ProductionLineID", OracleDbType.Int32, se.ProductionLineID.Value, ParameterDirection.Input));
                }
                if (!string.IsNullOrEmpty(se.ProcedureIDS))
                {
                    // Wrapping the list in commas forces whole-id matches. For ProcedureIDS
                    // "3,12", procedure 12 finds ",12," in ",3,12,", while procedure 1 looks for
                    // ",1," and is not found.
                    sql += " AND instr(:procedureids, ','||p.pid||',')>0 ";
                    parameterList.Add(new OracleParameter(":procedureids", OracleDbType.Varchar2, "," + se.ProcedureIDS + ",", ParameterDirection.Input));
                }
                DataTable dtProcedure = dbCnn.GetSqlResultToDt(sql, parameterList.ToArray());
                if (dtProcedure == null || dtProcedure.Rows.Count == 0)
                {
                    return new ServiceResultEntity() { Status = Constant.ServiceResultStatus.NoData };
                }
                // Row 0 is the single aggregate row produced by LISTAGG.
                string pivotcol = dtProcedure.Rows[0]["pivotcol"].ToString();
                string groupsum = dtProcedure.Rows[0]["groupsum"].ToString();
                // When no procedure passes the filters, LISTAGG returns NULL, which reads back as
                // an empty string. This check, not the row count, is what catches that case.
                if (string.IsNullOrEmpty(pivotcol) || string.IsNullOrEmpty(groupsum))
                {
                    return new ServiceResultEntity() { Status = Constant.ServiceResultStatus.NoData };
                }
                // AccountID and UserID are re-added first; the second query adds only the filters
                // it uses.
                parameterList.Clear();
                parameterList.Add(new OracleParameter(":AccountID", OracleDbType.Int32, user.AccountID, ParameterDirection.Input));
                parameterList.Add(new OracleParameter(":UserID", OracleDbType.Int32, user.UserID, ParameterDirection.Input));
                // pd_data keeps one row per goods, grouting detail and procedure. Modeltype -1
                // rows are kept only for goods level types 6 or 7, and their procedure id gets an
                // 'S' suffix to match the pivot aliases built above. When Specialrepairflag is
                // set, modeltype 5 rows are kept only if their SpecialRepairFlag is '0'.
                sql = @"WITH pd_data AS
 (SELECT DISTINCT pd.goodsid pdgoodsid
                 ,pd.groutingdailydetailid
                 ,decode(pd.MODELTYPE,
                         -1,
                         to_char(pd.procedureid) || 'S',
                         to_char(pd.procedureid)) procedureid
    FROM tp_pm_productiondata pd
    LEFT JOIN tp_mst_goods goods
      ON goods.goodsid = pd.goodsid
    LEFT JOIN tp_mst_goodstype gt
      ON gt.goodstypeid = goods.goodstypeid
   WHERE pd.valueflag = '1'
     AND (pd.MODELTYPE <> -1 OR pd.goodsleveltypeid IN (6, 7))
     AND pd.accountid = :AccountID
" + (se.Specialrepairflag ? " AND ((pd.modeltype <> 5) or (pd.modeltype = 5 and pd.SpecialRepairFlag = '0')) \n" : "")
                  + @"     AND exists (Select 1  from TP_MST_UserPurview up where up.PurviewType= 7 and up.UserID = :UserID and (up.PurviewID = -1 or up.PurviewID=pd.ProductionLineID)) 
     AND exists (Select 1  from TP_MST_UserPurview up where up.PurviewType= 9 and up.UserID = :UserID and (up.PurviewID = -1 or up.PurviewID=pd.procedureid)) 
";
                // These filters are appended inside pd_data's WHERE clause, which stays open until
                // the closing parenthesis added further down.
                if (se.ProductionLineID.HasValue)
                {
                    sql += " AND pd.productionlineid = :ProductionLineID ";
                    parameterList.Add(new OracleParameter(":ProductionLineID", OracleDbType.Int32, se.ProductionLineID.Value, ParameterDirection.Input));
                }
                if (!string.IsNullOrEmpty(se.ProcedureIDS))
                {
                    // In WHERE, pd.procedureid is the raw column, not the decoded alias. So both
                    // the normal and the 'S' rows of a selected procedure pass the same
                    // comma-wrapped match.
                    sql += " AND instr(:procedureids, ','||pd.procedureid||',')>0 ";
                    parameterList.Add(new OracleParameter(":procedureids", OracleDbType.Varchar2, "," + se.ProcedureIDS + ",", ParameterDirection.Input));
                }
                if (!string.IsNullOrEmpty(se.GoodsTypeCode))
                {
                    // An instr result of 1 makes this a prefix match on the goods type code. The
                    // goods code filter below matches anywhere in the code.
                    sql += " AND instr(gt.GOODSTYPECode, :GoodsTypeCode)=1 ";
                    parameterList.Add(new OracleParameter(":GoodsTypeCode", OracleDbType.Varchar2, se.GoodsTypeCode, ParameterDirection.Input));
                }
                if (!string.IsNullOrEmpty(se.GoodsCode))
                {
                    sql += " AND instr(goods.GOODSCode, :GoodsCode) > 0 ";
                    parameterList.Add(new OracleParameter(":GoodsCode", OracleDbType.Varchar2, se.GoodsCode, ParameterDirection.Input));
                }
                if (se.GTimeStart.HasValue)
                {
                    // Both date bounds are inclusive, and each one applies only when that side is
                    // given.
                    sql += " AND pd.GROUTINGDATE >=:GTimeStart ";
                    parameterList.Add(new OracleParameter(":GTimeStart", OracleDbType.Date, se.GTimeStart.Value, ParameterDirection.Input));
                }
                if (se.GTimeEnd.HasValue)
                {
                    sql += " AND pd.GROUTINGDATE <= :GTimeEnd ";
                    parameterList.Add(new OracleParameter(":GTimeEnd", OracleDbType.Date, se.GTimeEnd.Value, ParameterDirection.Input));
                }
                // PIVOT counts grouting detail ids for each procedure. The alias P12 plus the
                // aggregate alias bc yields column P12_BC, which is the name groupsum sums. The
                // outer GROUPING SETS gives grouping_id 0 for each goods row, 1 for a per-type
                // subtotal labelled 小计【type】 and 3 for the grand total 合计. Product code shows '--'
                // on both summary rows. gt2 is the type whose code equals the first six characters
                // of the goods' type code in the same account.
                sql += @"     ),
pivot_data AS
 (SELECT *
    FROM pd_data
  PIVOT(COUNT(groutingdailydetailid) bc
     FOR procedureid IN(" + pivotcol + @")))
SELECT decode(grouping_id(groutdetail.goodstypename2, groutdetail.goodscode),
              3,
              '合计',
              1,
              '小计【' || groutdetail.goodstypename2 || '】',
              groutdetail.goodstypename2) ""产量类别""
       ,decode(grouping_id(groutdetail.goodstypename2, groutdetail.goodscode),
              0,
              groutdetail.goodscode,
              '--') ""产品编码""
       ,SUM(groutdetail.groutcount) ""注浆数量""
       ,SUM(groutdetail.barcodecount) ""绑条码数量""
       ,SUM(groutdetail.scrapcount) ""开模损坯""
       ," + groupsum + @"
  FROM (SELECT gdd.goodsid, gt2.goodstypename goodstypename2, goods.goodscode
              ,COUNT(gdd.groutingdailydetailid) AS groutcount
              ,SUM(decode(gdd.barcode, NULL, 0, 1)) AS barcodecount
              ,SUM(decode(gdd.scrapflag, '1', 1, 0)) AS scrapcount
          FROM tp_pm_groutingdailydetail gdd
  LEFT JOIN tp_mst_goods goods
    ON goods.goodsid = gdd.goodsid
  LEFT JOIN tp_mst_goodstype gt
    ON gt.goodstypeid = goods.goodstypeid
  LEFT JOIN tp_mst_goodstype gt2
    ON gt2.goodstypecode = substr(gt.goodstypecode, 1, 6)
   AND gt2.accountid = gt.accountid
         WHERE gdd.valueflag = '1'
           AND gdd.accountid = :AccountID
";
                // These repeat the goods and date filters on the grouting detail subquery. They
                // refer to bind names already added for pd_data, so no parameters are added here.
                if (!string.IsNullOrEmpty(se.GoodsTypeCode))
                {
                    sql += " AND instr(gt.GOODSTYPECode, :GoodsTypeCode)=1 ";
                }
                if (!string.IsNullOrEmpty(se.GoodsCode))
                {
                    sql += " AND instr(goods.GOODSCode, :GoodsCode) > 0 ";

                }
                if (se.GTimeStart.HasValue)
                {
                    sql += " AND gdd.GROUTINGDATE >=:GTimeStart ";

                }
                if (se.GTimeEnd.HasValue)
                {
                    sql += " AND gdd.GROUTINGDATE <= :GTimeEnd ";

                }

                // Only details with groutingflag '1' are counted. The LEFT JOIN keeps goods that
                // were grouted but have no production data; their procedure sums come out null.
                sql += @"           AND gdd.groutingflag = '1'
         GROUP BY gdd.goodsid, gt2.goodstypename, goods.goodscode) groutdetail
  LEFT JOIN pivot_data pd
    ON pd.pdgoodsid = groutdetail.goodsid
 GROUP BY GROUPING SETS((groutdetail.goodstypename2, groutdetail.goodscode),(groutdetail.goodstypename2),())
 ORDER BY groutdetail.goodstypename2, groutdetail.goodscode";
                // Column headers of the returned table are the Chinese aliases in the SQL, plus
                // one header per procedure name from groupsum.
                DataTable dt = dbCnn.GetSqlResultToDt(sql, parameterList.ToArray());
                if (dt == null || dt.Rows.Count == 0)
                {
                    return new ServiceResultEntity() { Status = Constant.ServiceResultStatus.NoData };
                }

                // The single result table is wrapped in a new DataSet.
                ServiceResultEntity serviceResult = new ServiceResultEntity();
                serviceResult.Data = new DataSet();

                serviceResult.Data.Tables.Add(dt);

                return serviceResult;
            }
            catch (Exception err)
            {
                throw err;
            }
            finally
            {
                // Closing only an open connection lets this block run safely after a failure at
                // any step.
                if (dbCnn != null && dbCnn.ConnState == System.Data.ConnectionState.Open)
                {
                    dbCnn.Close();
                }
            }
        }
        #endregion

        #region 成型班组产量报表S
        /// <summary>
        /// Builds the moulding team output report as one query covering the date range GDateBegin
        /// to GDateEnd. For each grouting line, user and goods it returns formed-blank counts in
        /// columns c01 to c31 and delivered-blank counts in columns d01 to d31. Subtotal rows per
        /// goods and a grand total row are added. Returns NoData when the query yields no rows.
        /// </summary>
        public static ServiceResultEntity GetRPT040108SData(SUserInfo user, RPT040108_SE se)
        {
            IDBConnection dbCnn = null;

            try
            {
                dbCnn = ClsDbFactory.CreateDBConnection(DataBaseType.Oracle, DataManager.ConnectionString);

                // A detail row is kept when either its grouting date or its delivery time falls in
                // range. c is 1 for grouted, unscrapped details grouted in range, and d is 1 for
                // details delivered in range. Each day column adds c or d by the two-digit day of
                // month. A detail grouted on the 3rd and delivered on the 5th adds 1 to c03 and 1
                // to d05. Detail rows show location fields; per-goods subtotals show '--' there
                // and 小计[code]; the empty set gives 合计. MouldQuantity appears only on detail rows.
                string sql = @"select nvl(t.groutinglinecode, '--') groutinglinecode
      ,nvl(t.BuildingNo, '--') BuildingNo
      ,nvl(t.FloorNo, '--') FloorNo
      ,nvl(t.GroutingLineNo, '--') GroutingLineNo
      ,nvl(t.usercode, '--') usercode
      ,nvl2(t.groutinglinecode
           ,t.goodscode
           ,nvl2(t.goodscode, '小计[' || t.goodscode || ']', '合计')) goodscode
      ,nvl2(t.goodscode, t.GOODSSPECIFICATION, '--') GOODSSPECIFICATION
      ,nvl2(t.goodscode, t.goodstypename, '--') goodstypename
      ,nvl2(t.groutinglinecode, avg(t.MouldQuantity), null) MouldQuantity
      ,sum(decode(t.gday, '01', t.c, 0)) c01
      ,sum(decode(t.dday, '01', t.d, 0)) d01
      ,sum(decode(t.gday, '02', t.c, 0)) c02
      ,sum(decode(t.dday, '02', t.d, 0)) d02
      ,sum(decode(t.gday, '03', t.c, 0)) c03
      ,sum(decode(t.dday, '03', t.d, 0)) d03
      ,sum(decode(t.gday, '04', t.c, 0)) c04
      ,sum(decode(t.dday, '04', t.d, 0)) d04
      ,sum(decode(t.gday, '05', t.c, 0)) c05
      ,sum(decode(t.dday, '05', t.d, 0)) d05
      ,sum(decode(t.gday, '06', t.c, 0)) c06
      ,sum(decode(t.dday, '06', t.d, 0)) d06
      ,sum(decode(t.gday, '07', t.c, 0)) c07
      ,sum(decode(t.dday, '07', t.d, 0)) d07
      ,sum(decode(t.gday, '08', t.c, 0)) c08
      ,sum(decode(t.dday, '08', t.d, 0)) d08
      ,sum(decode(t.gday, '09', t.c, 0)) c09
      ,sum(decode(t.dday, '09', t.d, 0)) d09
      ,sum(decode(t.gday, '10', t.c, 0)) c10
      ,sum(decode(t.dday, '10', t.d, 0)) d10
      ,sum(decode(t.gday, '11', t.c, 0)) c11
      ,sum(decode(t.dday, '11', t.d, 0)) d11
      ,sum(decode(t.gday, '12', t.c, 0)) c12
      ,sum(decode(t.dday, '12', t.d, 0)) d12
      ,sum(decode(t.gday, '13', t.c, 0)) c13
      ,sum(decode(t.dday, '13', t.d, 0)) d13
      ,sum(decode(t.gday, '14', t.c, 0)) c14
      ,sum(decode(t.dday, '14', t.d, 0)) d14
      ,sum(decode(t.gday, '15', t.c, 0)) c15
      ,sum(decode(t.dday, '15', t.d, 0)) d15
      ,sum(decode(t.gday, '16', t.c, 0)) c16
      ,sum(decode(t.dday, '16', t.d, 0)) d16
      ,sum(decode(t.gday, '17', t.c, 0)) c17
      ,sum(decode(t.dday, '17', t.d, 0)) d17
      ,sum(decode(t.gday, '18', t.c, 0)) c18
      ,sum(decode(t.dday, '18', t.d, 0)) d18
      ,sum(decode(t.gday, '19', t.c, 0)) c19
      ,sum(decode(t.dday, '19', t.d, 0)) d19
      ,sum(decode(t.gday, '20', t.c, 0)) c20
      ,sum(decode(t.dday, '20', t.d, 0)) d20
      ,sum(decode(t.gday, '21', t.c, 0)) c21
      ,sum(decode(t.dday, '21', t.d, 0)) d21
      ,sum(decode(t.gday, '22', t.c, 0)) c22
      ,sum(decode(t.dday, '22', t.d, 0)) d22
      ,sum(decode(t.gday, '23', t.c, 0)) c23
      ,sum(decode(t.dday, '23', t.d, 0)) d23
      ,sum(decode(t.gday, '24', t.c, 0)) c24
      ,sum(decode(t.dday, '24', t.d, 0)) d24
      ,sum(decode(t.gday, '25', t.c, 0)) c25
      ,sum(decode(t.dday, '25', t.d, 0)) d25
      ,sum(decode(t.gday, '26', t.c, 0)) c26
      ,sum(decode(t.dday, '26', t.d, 0)) d26
      ,sum(decode(t.gday, '27', t.c, 0)) c27
      ,sum(decode(t.dday, '27', t.d, 0)) d27
      ,sum(decode(t.gday, '28', t.c, 0)) c28
      ,sum(decode(t.dday, '28', t.d, 0)) d28
      ,sum(decode(t.gday, '29', t.c, 0)) c29
      ,sum(decode(t.dday, '29', t.d, 0)) d29
      ,sum(decode(t.gday, '30', t.c, 0)) c30
      ,sum(decode(t.dday, '30', t.d, 0)) d30
      ,sum(decode(t.gday, '31', t.c, 0)) c31
      ,sum(decode(t.dday, '31', t.d, 0)) d31
  from (select gd.groutinglinecode
              ,gl.BuildingNo
              ,gl.FloorNo
              ,gl.GroutingLineNo
              ,gd.usercode
              ,gdd.goodscode
              ,g.GOODSSPECIFICATION
              ,gt.goodstypename
              ,gl.MouldQuantity
              ,to_char(gd.groutingdate, 'dd') as gday
              ,to_char(gdd.delivertime, 'dd') as dday
              ,case
                 when gd.groutingdate >= :GDateBegin and
                      gd.groutingdate <= :GDateEnd and
                      gdd.GroutingFlag = '1' and
                      gdd.ScrapFlag = '0' then
                  1
                 else
                  0
               end c -- 成坯量
              ,case
                 when gdd.delivertime >= :GDateBegin and
                      gdd.delivertime <= :GDateEnd and
                      gdd.deliverflag = '1' then
                  1
                 else
                  0
               end d -- 交坯量
          from TP_PM_GroutingDaily gd
         inner join TP_PM_GroutingDailyDetail gdd
            on gdd.groutingdailyid = gd.groutingdailyid
         inner join TP_PC_GroutingLine gl
            on gl.groutinglineid = gd.groutinglineid
         inner join TP_MST_Goods g
            on g.goodsid = gdd.goodsid
         inner join TP_MST_GOODSTYPE gt
            on gt.goodstypeid = g.goodstypeid
         where gd.accountid = :AccountID
           and ((gd.groutingdate >= :GDateBegin and
               gd.groutingdate <= :GDateEnd) or
               (gdd.delivertime >= :GDateBegin and
               gdd.delivertime <= :GDateEnd))
           and (:groutinglinecode is null or
               instr(gd.groutinglinecode, :groutinglinecode) > 0)
           and (:groutingusercode is null or
               instr(gdd.usercode, :groutingusercode) > 0)
           and (:goodscode is null or instr(gdd.goodscode, :goodscode) > 0)
           and (:goodstypecode is null or
               instr(gt.goodstypecode, :goodstypecode) = 1)) t
 group by grouping sets((t.groutinglinecode, t.BuildingNo, t.FloorNo, t.GroutingLineNo, t.usercode, t.goodscode, t.GOODSSPECIFICATION, t.goodstypename),(t.goodscode, t.GOODSSPECIFICATION, t.goodstypename),())
 order by t.goodscode, t.groutinglinecode, t.usercode";

                // Every bind name in the SQL is always supplied, even when its search value is
                // null. A null value switches its filter off through the ":x is null or" clause.
                List<OracleParameter> parameterList = new List<OracleParameter>();
                parameterList.Add(new OracleParameter(":AccountID", OracleDbType.Int32, user.AccountID, ParameterDirection.Input));
                parameterList.Add(new OracleParameter(":GDateBegin", OracleDbType.Date, se.GDateBegin, ParameterDirection.Input));
                parameterList.Add(new OracleParameter(":GDateEnd", OracleDbType.Date, se.GDateEnd, ParameterDirection.Input));
                parameterList.Add(new OracleParameter(":groutinglinecode", OracleDbType.Varchar2, se.GroutingLineCode, ParameterDirection.Input));
                parameterList.Add(new OracleParameter(":groutingusercode", OracleDbType.Varchar2, se.GroutingUserCode, ParameterDirection.Input));
                parameterList.Add(new OracleParameter(":goodscode", OracleDbType.Varchar2, se.GoodsCode, ParameterDirection.Input));
                parameterList.Add(new OracleParameter(":goodstypecode", OracleDbType.Varchar2, se.GoodsTypeCode, ParameterDirection.Input));

                // Runs the query with the list above; the method sends no other statement.
                DataTable dt = dbCnn.GetSqlResultToDt(sql, parameterList.ToArray());
                if (dt == null || dt.Rows.Count == 0)
                {
                    return new ServiceResultEntity() { Status = Constant.ServiceResultStatus.NoData };
                }

                ServiceResultEntity serviceResult = new ServiceResultEntity();
                serviceResult.Data = new DataSet();
                serviceResult.Data.Tables.Add(dt);

                return serviceResult;
            }
            catch (Exception err)
            {
                throw err;
            }
            finally
            {
                if (dbCnn != null && dbCnn.ConnState == System.Data.ConnectionState.Open)
                {
                    dbCnn.Close();
                }
            }
        }
        #endregion

        /// <summary>
        /// Produces the overall quality analysis from stored procedure
        /// PRO_RPT_OverallQualityAnalysis, run inside a transaction object. Connect is called
        /// before executing and Commit only after the result tables are reshaped. Disconnect runs
        /// in the finally block. The FR and DR tables are replaced by text tables that append
        /// percentage rows, built from FR1 and DR2.
        /// </summary>
        public static ServiceResultEntity GetRPT040109SData(SUserInfo user, RPT040109_SE se)
        {
            IDBTransaction dbCnn = null;

            try
            {
                dbCnn = ClsDbFactory.CreateDBTransaction(DataBaseType.Oracle, DataManager.ConnectionString);

                dbCnn.Connect();
                // Five input values are followed by eleven ref cursor outputs; the code below
                // reads eleven result tables by index 0 to 10.
                OracleParameter[] paramArr = new OracleParameter[16];
                paramArr[0] = new OracleParameter("in_AccountID", OracleDbType.Int32, user.AccountID, ParameterDirection.Input);
                paramArr[1] = new OracleParameter("in_DateBegin", OracleDbType.Date, se.CreateTimeStart, ParameterDirection.Input);
                paramArr[2] = new OracleParameter("in_DateEnd", OracleDbType.Date, se.CreateTimeEnd, ParameterDirection.Input);
                paramArr[3] = new OracleParameter("in_OutKilnProcedureID", OracleDbType.Int32, se.RptSProcedureID, ParameterDirection.Input);
                paramArr[4] = new OracleParameter("in_KilnID", OracleDbType.Int32, se.KilnID, ParameterDirection.Input);


                paramArr[5] = new OracleParameter("out_data1", OracleDbType.RefCursor, null, ParameterDirection.Output);
                paramArr[6] = new OracleParameter("out_data2", OracleDbType.RefCursor, null, ParameterDirection.Output);
                paramArr[7] = new OracleParameter("out_data3", OracleDbType.RefCursor, null, ParameterDirection.Output);
                paramArr[8] = new OracleParameter("out_data4", OracleDbType.RefCursor, null, ParameterDirection.Output);
                paramArr[9] = new OracleParameter("out_data21", OracleDbType.RefCursor, null, ParameterDirection.Output);
                paramArr[10] = new OracleParameter("out_data31", OracleDbType.RefCursor, null, ParameterDirection.Output);
                paramArr[11] = new OracleParameter("out_data32", OracleDbType.RefCursor, null, ParameterDirection.Output);

                paramArr[12] = new OracleParameter("out_table1", OracleDbType.RefCursor, null, ParameterDirection.Output);
                paramArr[13] = new OracleParameter("out_table2", OracleDbType.RefCursor, null, ParameterDirection.Output);
                paramArr[14] = new OracleParameter("out_table3", OracleDbType.RefCursor, null, ParameterDirection.Output);
                paramArr[15] = new OracleParameter("out_table4", OracleDbType.RefCursor, null, ParameterDirection.Output);

                DataSet dsResult = dbCnn.ExecStoredProcedure("PRO_RPT_OverallQualityAnalysis", paramArr);

                ServiceResultEntity serviceResult = new ServiceResultEntity();
                // Only the first table is tested for rows. Once it has data, the code relies on
                // all eleven tables being present.
                if (dsResult == null || dsResult.Tables.Count == 0 || dsResult.Tables[0].Rows.Count == 0)
                {
                    serviceResult.Status = Constant.ServiceResultStatus.NoData;
                    return serviceResult;
                }

                // Names are assigned by position, and every later step looks tables up by these
                // names, so this order must match the procedure's output.
                dsResult.Tables[0].TableName = "TQ";//统计区间数据
                dsResult.Tables[1].TableName = "FR";//按产量类别-缺陷数
                dsResult.Tables[2].TableName = "DR";//按产量类别-缺陷率
                dsResult.Tables[3].TableName = "DL";//按车间统计的缺陷数
                dsResult.Tables[4].TableName = "FR1";//按产量类别-成品率
                dsResult.Tables[5].TableName = "DR1";//按产量类别-缺陷数（缺陷率用）
                dsResult.Tables[6].TableName = "DR2";//按产量类别-缺陷率（缺陷率用）
                dsResult.Tables[7].TableName = "DT";//按序类别-缺陷数
                dsResult.Tables[8].TableName = "WG";//出窑总产量（按产量大类统计）
                dsResult.Tables[9].TableName = "DF";//外观缺陷数
                dsResult.Tables[10].TableName = "D";//成型交坯终检数

                //转置表1
                DataTable dtOrg = dsResult.Tables["FR"];
                // Clone copies only the schema and the table name. Its columns can be switched to
                // string here because it has no rows yet, which lets counts, percent text and
                // "#DIV/0!" share one column.
                DataTable dtFR = dtOrg.Clone();
                for (int i = 0; i < dtOrg.Columns.Count; i++)
                {
                    dtFR.Columns[i].DataType = typeof(string);
                }

                // Each count row gets a 缺陷数 suffix on its label and is copied by value into the
                // text table. The edit also touches the source row, but that table is dropped
                // below.
                foreach (DataRow dr in dtOrg.Rows)
                {
                    dr["goodstypename2"] = dr["goodstypename2"] + "缺陷数";
                    dtFR.Rows.Add(dr.ItemArray);
                }

                // Groups FR1 rows by goodstypecode2 so that all rates of one type fill one new
                // row. That row is created detached and is added only after the loop.
                Dictionary<string, DataRow> rowDic = new Dictionary<string, DataRow>();
                foreach (DataRow dr in dsResult.Tables["FR1"].Rows)
                {
                    string rowKey = dr["goodstypecode2"].ToString();
                    DataRow newRow = null;
                    if (rowDic.ContainsKey(rowKey))
                    {
                        newRow = rowDic[rowKey];
                    }
                    else
                    {
                        newRow = dtFR.NewRow();
                        rowDic.Add(rowKey, newRow);
                        newRow["goodstypename2"] = dr["goodstypeName2"] + "成品率(%)";
                    }

                    // tid selects columns by prefix: every dtFR column whose name begins with that
                    // text receives the rate.
                    string pid = dr["tid"].ToString();
                    // A null rate shows as "#DIV/0!". Otherwise the % specifier multiplies by 100,
                    // so 0.1234 becomes "12.34%".
                    string strValue = dr["OverRate"] == DBNull.Value ? "#DIV/0!" : (Convert.ToDecimal(dr["OverRate"])).ToString("#,##0.00%");
                    foreach (DataColumn col in dtFR.Columns)
                    {
                        if (col.ColumnName.StartsWith(pid))
                        {
                            newRow[col.ColumnName] = strValue;
                        }
                    }
                }

                // Rate rows are appended after all count rows.
                foreach (DataRow row in rowDic.Values)
                {
                    dtFR.Rows.Add(row);
                }

                // The source tables are removed before the rebuilt table is added. Since the clone
                // kept the name FR, adding it while the original was still present would clash.
                dsResult.Tables.Remove(dtOrg);
                dsResult.Tables.Remove(dsResult.Tables["FR1"]);
                dsResult.Tables.Add(dtFR);


                //转置表2
                DataTable dtOrg1 = dsResult.Tables["DR"];
                // Same reshaping for the defect-count table DR, using DR2 rates with a 缺陷率(%)
                // label.
                DataTable dtFR1 = dtOrg1.Clone();
                for (int i = 0; i < dtOrg1.Columns.Count; i++)
                {
                    dtFR1.Columns[i].DataType = typeof(string);
                }
                foreach (DataRow dr in dtOrg1.Rows)
                {
                    dr["goodstypename2"] = dr["goodstypename2"] + "缺陷数";
                    dtFR1.Rows.Add(dr.ItemArray);
                }

                Dictionary<string, DataRow> rowDic1 = new Dictionary<string, DataRow>();
                foreach (DataRow dr in dsResult.Tables["DR2"].Rows)
                {
                    string rowKey = dr["goodstypecode2"].ToString();
                    DataRow newRow = null;
                    if (rowDic1.ContainsKey(rowKey))
                    {
                        newRow = rowDic1[rowKey];
                    }
                    else
                    {
                        newRow = dtFR1.NewRow();
                        rowDic1.Add(rowKey, newRow);
                        newRow["goodstypename2"] = dr["goodstypeName2"] + "缺陷率(%)";
                    }

                    // Unlike the prefix match above, tdfid must equal a column name exactly; the
                    // DataRow indexer throws for a name that is not in the table.
                    string pid = dr["tdfid"].ToString();
                    string strValue = dr["DefectRate"] == DBNull.Value ? "#DIV/0!" : (Convert.ToDecimal(dr["DefectRate"])).ToString("#,##0.00%");
                    newRow[pid] = strValue;
                }

                foreach (DataRow row in rowDic1.Values)
                {
                    dtFR1.Rows.Add(row);
                }

                dsResult.Tables.Remove(dtOrg1);
                dsResult.Tables.Remove(dsResult.Tables["DR2"]);
                dsResult.Tables.Add(dtFR1);
                // Commit runs only after all reshaping succeeds. An exception skips it and goes
                // straight to the finally block.
                dbCnn.Commit();

                serviceResult.Data = dsResult;
                return serviceResult;
            }
            catch (Exception err)
            {
                throw err;
            }
            finally
            {
                // Disconnect runs only when the transaction object exists and its connection is
                // still open.
                if (dbCnn != null && dbCnn.ConnState == System.Data.ConnectionState.Open)
                {
                    dbCnn.Disconnect();
                }
            }
        }
    }
}
