/*
 * Builds report data sets for the reporting service: a department-pivoted summary, two held-stock
 * summaries (one per goods, one per goods, line and user), and a barcode-level detail list. Each
 * static method opens an Oracle connection or transaction from DataManager.ConnectionString, binds
 * the account from sUserInfo and filter values from cre.Properties, runs SQL and returns the
 * DataSet in a ServiceResultEntity. A null or empty result only sets the status to
 * ServerLogicError, and whatever the query produced is still attached as Data. On an exception an
 * open connection is closed and the exception is rethrown.
 */
using System;
using System.Text;
using System.Data;
using Brisalin.LANLEVO.PRD.Service.DataModels;
using Brisalin.LANLEVO.PRD.WCF.DataModels;
using Constant = Brisalin.LANLEVO.PRD.Basics.BaseResources.Constant;
using Brisalin.LANLEVO.PRD.Basics.DataAccess;
using Oracle.DataAccess.Client;

namespace Brisalin.LANLEVO.PRD.Service.ReportModuleLogic
{
    /// <summary>
    /// 报表数据逻辑
    /// </summary>
    public partial class ReportModuleLogic
    {

        /// <summary>
        /// 报表-半成品报废工时汇总表
        /// </summary>
        /// <param name="cre"></param>
        /// <param name="sUserInfo"></param>
        /// <returns></returns>
        public static ServiceResultEntity GetRPT030115SData(ClientRequestEntity cre, SUserInfo sUserInfo)
        {
            // The stored procedure call and the follow-up query share this one transaction object.
            // Commit is called only after both have returned.
            IDBTransaction conn = ClsDbFactory.CreateDBTransaction(DataBaseType.Oracle, DataManager.ConnectionString);
            try
            {
                ServiceResultEntity result = new ServiceResultEntity();
                // out_Data is the procedure's result cursor. Its rows supply the id and name
                // fields that become the report's department columns. PTID, GoodsTypeCode and
                // GoodsCode are bound only here, not in the later query.
                OracleParameter[] paramsT = new OracleParameter[] {
                    new OracleParameter("in_AccountID", OracleDbType.Int32, sUserInfo.AccountID, ParameterDirection.Input),
                    new OracleParameter("in_ptid", OracleDbType.Int32, cre.Properties["PTID"], ParameterDirection.Input),
                    new OracleParameter("in_datetimebegin", OracleDbType.Date, cre.Properties["DateBegin"], ParameterDirection.Input),
                    new OracleParameter("in_datetimeend", OracleDbType.Date, cre.Properties["DateEnd"], ParameterDirection.Input),   
                    new OracleParameter("in_GoodsTypeCode", OracleDbType.Varchar2, cre.Properties["GoodsTypeCode"],ParameterDirection.Input),
	                new OracleParameter("in_GoodsCode", OracleDbType.Varchar2, cre.Properties["GoodsCode"],ParameterDirection.Input),
                    new OracleParameter("out_Data", OracleDbType.RefCursor, null, ParameterDirection.Output)
                };
                // Table 0 of the returned set holds the cursor rows that the loops below read.
                DataSet Dt = conn.ExecStoredProcedure("PRO_RPT_TECDEP_SCRAP_SUM_semi", paramsT);
                // An empty cursor only flags the status and execution continues. With no rows, the
                // loops add no department columns and the query keeps only its fixed columns.
                if (Dt == null || Dt.Tables.Count==0 || Dt.Tables[0].Rows.Count == 0)
                {
                    result.Status = Constant.ServiceResultStatus.ServerLogicError;
                }

                // sb is spliced into the outer SELECT list and sb2 into the inner aggregate list
                // of the SQL below, each at one fixed place.
                StringBuilder sb = new StringBuilder();
                StringBuilder sb2 = new StringBuilder();

                // Each cursor row adds one matching entry to sb and to sb2. Keep both builders in
                // the same loop so every outer column d{id} has a matching inner column.
                DataRowCollection departments = Dt.Tables[0].Rows;
                foreach (DataRow d in departments)
                {
                    // This builds the outer column. For a row with id 7 it appends `, d7`; the
                    // department name becomes its header after the query, never part of the SQL.
                    sb.AppendFormat(", d{0}\n", d["id"]); ;
                    // Pivots one department into its own summed column. A joined row adds g.d only
                    // when its procedure's department td1.id equals this id, and adds 0 otherwise.
                    // Example: rows (td1.id 7, g.d 3), (7, 5) and (9, 4) give d7 = 8 and d9 = 4.
                    // The id is formatted into the SQL text as it comes from the cursor.
                    sb2.AppendFormat(", SUM(decode(td1.id, {0}, g.d, 0)) d{0}\n", d["id"]); ;
                }
                // The inner query tt uses GROUPING SETS to produce detail rows per tecdep and td2,
                // a subtotal per tecdep, and one grand total. grouping_id(t.tecdepid, td2.id) is 0
                // on detail rows, 1 where only td2.id is rolled up, and 3 on the grand total. The
                // outer decode maps 3 and 1 to the total and bracketed subtotal labels and shows
                // td2name only when gid is 0. The LEFT JOIN to s2/td2, together with td2.id IS
                // NULL, keeps rows whose g.f has no department. Column g is d minus c.
                string sql = @"SELECT gid
      ,decode(gid, 3, '合计', 1, '小计[' || gt2name || ']', gt2name) gt2name
      ,decode(gid, 0, td2name, '--') td2name
      ,gg.gc
      ,case when gg.gc is not null and gg.gc > 0 then round(tt.d / gg.gc,4) else null end gcc
      ,d
      ,c
      ,d-c g
" + sb + @"  FROM (SELECT grouping_id(t.tecdepid, td2.id) gid
              ,nvl(t.tecdepid, -1) gt2id
              ,t.tecdepname gt2name
              ,td2.name td2name
              ,td2.displayno td2displayno
              ,SUM(g.d) d
              ,SUM(g.c) c
" + sb2 + @"          FROM TMP_RPT_TECDEP_G g
         INNER JOIN TMP_RPT_TECDEP_T t
            ON g.goodsid = t.goodsid
         INNER JOIN tmp_rpt_tecdep_s s1
            ON s1.procedureid = g.pid
         INNER JOIN tp_mst_tecdep td1
            ON td1.id = s1.intecdepid
          LEFT JOIN tmp_rpt_tecdep_s s2
            ON s2.procedureid = g.f
          LEFT JOIN tp_mst_tecdep td2
            ON td2.id = s2.intecdepid
         WHERE td1.technologyflag = '1' -- 半成品工艺
           AND (td2.id IS NULL OR td2.technologyflag = '1')
         GROUP BY GROUPING SETS((t.tecdepid, t.tecdepname, td2.id, td2.name, td2.displayno),(t.tecdepid, t.tecdepname),())
         ORDER BY t.tecdepname, td2.displayno) tt
  LEFT JOIN (SELECT --grouping_id(gt2.goodstypeid) gid,
              nvl(t.tecdepid, -1) gt2id, COUNT(*) gc
               FROM tp_pm_groutingdailydetail gdd
              INNER JOIN TMP_RPT_TECDEP_T t
                 ON gdd.goodsid = t.goodsid
              WHERE gdd.accountid = :in_accountid
                AND gdd.valueflag = '1'
                AND gdd.groutingflag = '1'
                AND gdd.groutingdate BETWEEN :in_datetimebegin AND
                    :in_datetimeend
              GROUP BY GROUPING SETS((t.tecdepid),())) gg
    ON gg.gt2id = tt.gt2id
 ORDER BY tt.gt2name, tt.gid, tt.td2displayno";
                // These three binds feed only the gg subquery. It counts the account's grouting
                // rows dated between the two bounds, per tecdep and in total. nvl(t.tecdepid, -1)
                // on both sides lets tt's grand-total row meet gg's grand-total count. gcc =
                // round(d / gc, 4); for example, d 50 and gc 200 give 0.25, and gcc is null when
                // gc is missing or zero.
                paramsT = new OracleParameter[] {
                    new OracleParameter("in_AccountID", OracleDbType.Int32, sUserInfo.AccountID, ParameterDirection.Input),
                    new OracleParameter("in_datetimebegin", OracleDbType.Date, cre.Properties["DateBegin"], ParameterDirection.Input),
                    new OracleParameter("in_datetimeend", OracleDbType.Date, cre.Properties["DateEnd"], ParameterDirection.Input)
                };
                // Dt is replaced by the report result. departments still refers to the cursor
                // table's rows, so the loop below keeps working.
                Dt = conn.GetSqlResultToDs(sql, paramsT);
                foreach (DataRow d in departments)
                {
                    // Finds each pivot column by the same d{id} alias built in the first loop, so
                    // the alias format must stay identical in both places. Each column is then
                    // renamed to the department name.
                    Dt.Tables[0].Columns["d" + d["id"]].ColumnName = Convert.ToString(d["name"]);
                }
                // Checks the report query's result the same way as the cursor; an empty result
                // only changes the status.
                if (Dt == null || Dt.Tables.Count == 0 || Dt.Tables[0].Rows.Count == 0)
                {
                    result.Status = Constant.ServiceResultStatus.ServerLogicError;
                }

                result.Data = Dt;

                // Commits only after both database calls have finished. The exception path
                // disconnects without calling Commit.
                conn.Commit();
                return result;
            }
            catch (Exception exp)
            {
                // Disconnects only when the state is Open, then rethrows so the caller still sees
                // the failure.
                if (conn.ConnState == ConnectionState.Open)
                {
                    conn.Disconnect();
                }
                throw exp;
            }
        }

        /// <summary>
        /// 报表-半成品暂存存储量
        /// </summary>
        /// <param name="cre"></param>
        /// <param name="sUserInfo"></param>
        /// <returns></returns>
        public static ServiceResultEntity GetRPT030116GoodsData(ClientRequestEntity cre, SUserInfo sUserInfo)
        {
            // Uses a plain connection without a transaction, since the method runs a single SELECT
            // and never commits.
            IDBConnection conn = ClsDbFactory.CreateDBConnection(DataBaseType.Oracle, DataManager.ConnectionString);
            try
            {
                ServiceResultEntity result = new ServiceResultEntity();
                // gdrd counts, per goods, the account's rows that are grouted, barcoded,
                // unscrapped and undelivered; this is rdcount. substr(goodstypecode, 1, 6) groups
                // each goods under its six-character type prefix. gt2 must match that prefix
                // exactly within the account, or the goods drops out. rdd counts active moulds per
                // goods. rddays = round(rdcount / gldcount, 2); for example, 30 and 4 give 7.5.
                // ProfitNum = rdcount - reserveddays * gldcount; for example, 30 - 5 * 4 = 10.
                // ProfitNum is null when rdd has no match, and SUM ignores such rows. gid is 0 for
                // detail rows, 1 for type subtotals and 3 for the grand total. gldcount, rddays
                // and reserveddays are null on subtotal and total rows.
                string sql = @"SELECT grouping_id(t.goodstypecode2, t.goodsid) gid
      ,t.goodstypecode2
      ,decode(grouping_id(t.goodstypecode2, t.goodsid),
              3,
              '总计',
              1,
              '合计[' || t.goodstypename2 || ']',
              t.goodstypename2) goodstypename2
      ,t.goodsid
      ,t.goodscode
      ,SUM(t.rdcount) rdcount
      ,t.gldcount -- 模具数
      ,t.rddays -- 存坯天数
      ,t.reserveddays -- 应存天数
      ,SUM(t.ProfitNum) ProfitNum
  FROM (SELECT gt2.goodstypecode goodstypecode2
              ,gt2.goodstypename goodstypename2
              ,gdrd.goodsid
              ,gdrd.goodscode
              ,gdrd.gddc rdcount -- 存坯数
              ,rdd.gldcount -- 模具数
              , CASE
                  WHEN rdd.gldcount IS NOT NULL AND rdd.gldcount > 0 THEN
                   round(gdrd.gddc / rdd.gldcount, 2)
                  ELSE
                   NULL
                END rddays -- 存坯天数
              ,gdrd.reserveddays -- 应存天数
              ,(gdrd.gddc - gdrd.reserveddays * rdd.gldcount) ProfitNum --盈亏坯数
          FROM (SELECT gdd.goodsid
                      ,gdd.goodscode
                      ,g.reserveddays
                      ,substr(gt.goodstypecode, 1, 6) goodstypecode2
                      ,COUNT(*) gddc
                  FROM tp_pm_groutingdailydetail gdd
                 INNER JOIN tp_mst_goods g
                    ON g.goodsid = gdd.goodsid
                 INNER JOIN tp_mst_goodstype gt
                    ON g.goodstypeid = gt.goodstypeid
                 WHERE gdd.accountid = :accountid
                   AND gdd.valueflag = '1'
                   AND gdd.groutingflag = '1'
                   AND gdd.barcode IS NOT NULL
                   AND gdd.scrapflag = '0'
                   AND gdd.deliverflag = '0'
                   AND (:LineCode IS NULL OR
                       instr(gdd.groutinglinecode, :LineCode) > 0)
                   AND (:UserCode IS NULL OR
                       instr(gdd.UserCode, :UserCode) > 0)
                   AND (:GoodsCode IS NULL OR
                       instr(gdd.GoodsCode, :GoodsCode) > 0)
                   AND (:GoodsTypeCode IS NULL OR
                       instr(gt.GoodstypeCode, :GoodsTypeCode) = 1)
                   AND (:DateBegin IS NULL OR
                       gdd.groutingdate BETWEEN :DateBegin AND :DateEnd)
                 GROUP BY gt.goodstypecode
                         ,gdd.goodsid
                         ,gdd.goodscode
                         ,g.reserveddays) gdrd
          LEFT JOIN (SELECT gld.goodsid
                          ,COUNT(*) gldcount
                      FROM tp_pc_groutinglinedetail gld
                     INNER JOIN tp_pc_groutingline gl
                        ON gl.groutinglineid = gld.groutinglineid
                     WHERE gld.valueflag = '1'
                       AND gld.gmouldstatus = 1
                       AND gl.accountid = :accountid
                       AND gl.valueflag = '1'
                       AND gl.gmouldstatus = 1
                     GROUP BY gld.goodsid
                     ) rdd
            ON rdd.goodsid = gdrd.goodsid
         INNER JOIN tp_mst_goodstype gt2
            ON gt2.accountid = :accountid
           AND gt2.goodstypecode = gdrd.goodstypecode2
         ORDER BY gt2.goodstypecode
                 ,gdrd.goodscode
                 ) t
 GROUP BY GROUPING SETS((t.goodstypecode2, t.goodstypename2, t.goodsid, t.goodscode, t.gldcount, t.rddays, t.reserveddays),(t.goodstypecode2, t.goodstypename2),())";
                // LineCode, UserCode and GoodsCode match anywhere in the stored code (instr > 0),
                // while GoodsTypeCode matches only as a leading prefix (instr = 1). A null value
                // switches its filter off. The date test is skipped whenever DateBegin is null. If
                // DateBegin is set but DateEnd is null, BETWEEN is unknown and no rows pass.
                // :accountid appears three times in the SQL but has one entry here.
                OracleParameter[] paramsT = new OracleParameter[] {
                    new OracleParameter(":accountid", OracleDbType.Int32, sUserInfo.AccountID, ParameterDirection.Input),
                    new OracleParameter(":DateBegin", OracleDbType.Date, cre.Properties["DateBegin"], ParameterDirection.Input),
                    new OracleParameter(":DateEnd", OracleDbType.Date, cre.Properties["DateEnd"], ParameterDirection.Input),
                    new OracleParameter(":GoodsTypeCode", OracleDbType.NVarchar2, cre.Properties["GoodsTypeCode"], ParameterDirection.Input),
                    new OracleParameter(":GoodsCode", OracleDbType.NVarchar2, cre.Properties["GoodsCode"], ParameterDirection.Input),
                    new OracleParameter(":LineCode", OracleDbType.NVarchar2, cre.Properties["LineCode"], ParameterDirection.Input),
                    new OracleParameter(":UserCode", OracleDbType.NVarchar2, cre.Properties["UserCode"], ParameterDirection.Input)
                };
                DataSet Dt = conn.GetSqlResultToDs(sql, paramsT);
                // An empty result only sets ServerLogicError; result.Data is still assigned below.
                if (Dt == null || Dt.Tables.Count==0 || Dt.Tables[0].Rows.Count == 0)
                {
                    result.Status = Constant.ServiceResultStatus.ServerLogicError;
                }

                result.Data = Dt;

                return result;
            }
            catch (Exception exp)
            {
                if (conn.ConnState == ConnectionState.Open)
                {
                    conn.Close();
                }
                throw exp;
            }
        }

        /// <summary>
        /// 报表-显示下路人员暂存存储量
        /// </summary>
        /// <param name="cre"></param>
        /// <param name="sUserInfo"></param>
        /// <returns></returns>
        public static ServiceResultEntity GetRPT030116UserData(ClientRequestEntity cre, SUserInfo sUserInfo)
        {
            // Uses a plain connection for one read-only query, with the same open and close
            // handling as the goods-level method.
            IDBConnection conn = ClsDbFactory.CreateDBConnection(DataBaseType.Oracle, DataManager.ConnectionString);
            try
            {
                ServiceResultEntity result = new ServiceResultEntity();
                // Same structure as the goods-level summary, but gdrd also groups by grouting line
                // and user. rdd counts moulds per goods and line and is joined on both, so
                // gldcount, rddays and ProfitNum are per line. Example: 12 held items on a line
                // with 3 moulds give rddays 4, and with reserveddays 2 the ProfitNum is 12 - 6 =
                // 6. Line and user columns appear only on gid 0 rows, because the smaller grouping
                // sets roll them up to null.
                string sql = @"SELECT grouping_id(t.goodstypecode2, t.goodsid) gid
      ,t.goodstypecode2
      ,decode(grouping_id(t.goodstypecode2, t.goodsid),
              3,
              '总计',
              1,
              '合计[' || t.goodstypename2 || ']',
              t.goodstypename2) goodstypename2
      ,t.goodsid
      ,t.goodscode
      ,t.groutinglineid
      ,t.groutinglinecode
      ,t.userid
      ,t.usercode
      ,SUM(t.rdcount) rdcount
      ,t.gldcount -- 模具数
      ,t.rddays -- 存坯天数
      ,t.reserveddays -- 应存天数
      ,SUM(t.ProfitNum) ProfitNum
  FROM (SELECT gt2.goodstypecode goodstypecode2
              ,gt2.goodstypename goodstypename2
              ,gdrd.goodsid
              ,gdrd.goodscode
              ,gdrd.groutinglineid
              ,gdrd.groutinglinecode
              ,gdrd.userid
              ,gdrd.usercode
              ,gdrd.gddc rdcount -- 存坯数
              ,rdd.gldcount -- 模具数
              , CASE
                  WHEN rdd.gldcount IS NOT NULL AND rdd.gldcount > 0 THEN
                   round(gdrd.gddc / rdd.gldcount, 2)
                  ELSE
                   NULL
                END rddays -- 存坯天数
              ,gdrd.reserveddays -- 应存天数
              ,(gdrd.gddc - gdrd.reserveddays * rdd.gldcount) ProfitNum --盈亏坯数
          FROM (SELECT gdd.goodsid
                      ,gdd.goodscode
                      ,gdd.groutinglineid
                      ,gdd.groutinglinecode
                      ,gdd.userid
                      ,gdd.usercode
                      ,g.reserveddays
                      ,substr(gt.goodstypecode, 1, 6) goodstypecode2
                      ,COUNT(*) gddc
                  FROM tp_pm_groutingdailydetail gdd
                 INNER JOIN tp_mst_goods g
                    ON g.goodsid = gdd.goodsid
                 INNER JOIN tp_mst_goodstype gt
                    ON g.goodstypeid = gt.goodstypeid
                 WHERE gdd.accountid = :accountid
                   AND gdd.valueflag = '1'
                   AND gdd.groutingflag = '1'
                   AND gdd.barcode IS NOT NULL
                   AND gdd.scrapflag = '0'
                   AND gdd.deliverflag = '0'
                   AND (:LineCode IS NULL OR
                       instr(gdd.groutinglinecode, :LineCode) > 0)
                   AND (:UserCode IS NULL OR
                       instr(gdd.UserCode, :UserCode) > 0)
                   AND (:GoodsCode IS NULL OR
                       instr(gdd.GoodsCode, :GoodsCode) > 0)
                   AND (:GoodsTypeCode IS NULL OR
                       instr(gt.GoodstypeCode, :GoodsTypeCode) = 1)
                   AND (:DateBegin IS NULL OR
                       gdd.groutingdate BETWEEN :DateBegin AND :DateEnd)
                 GROUP BY gt.goodstypecode
                         ,gdd.goodsid
                         ,gdd.goodscode
                         ,gdd.groutinglineid
                         ,gdd.groutinglinecode
                         ,gdd.userid
                         ,gdd.usercode
                         ,g.reserveddays) gdrd
          LEFT JOIN (SELECT gld.goodsid
                          ,gld.groutinglineid
                          ,COUNT(*) gldcount
                      FROM tp_pc_groutinglinedetail gld
                     INNER JOIN tp_pc_groutingline gl
                        ON gl.groutinglineid = gld.groutinglineid
                     WHERE gld.valueflag = '1'
                       AND gld.gmouldstatus = 1
                       AND gl.accountid = :accountid
                       AND gl.valueflag = '1'
                       AND gl.gmouldstatus = 1
                     GROUP BY gld.goodsid, gld.groutinglineid) rdd
            ON rdd.goodsid = gdrd.goodsid
           AND rdd.groutinglineid = gdrd.groutinglineid
         INNER JOIN tp_mst_goodstype gt2
            ON gt2.accountid = :accountid
           AND gt2.goodstypecode = gdrd.goodstypecode2
         ORDER BY gt2.goodstypecode
                 ,gdrd.goodscode
                 ,gdrd.groutinglinecode
                 ,gdrd.usercode) t
 GROUP BY GROUPING SETS((t.goodstypecode2, t.goodstypename2, t.goodsid, t.goodscode, t.groutinglineid, t.groutinglinecode, t.userid, t.usercode, t.gldcount, t.rddays, t.reserveddays),(t.goodstypecode2, t.goodstypename2),())";
                // Binds the same filters under the same names as the goods-level method, so both
                // summaries apply the same held-item and filter conditions.
                OracleParameter[] paramsT = new OracleParameter[] {
                    new OracleParameter(":accountid", OracleDbType.Int32, sUserInfo.AccountID, ParameterDirection.Input),
                    new OracleParameter(":DateBegin", OracleDbType.Date, cre.Properties["DateBegin"], ParameterDirection.Input),
                    new OracleParameter(":DateEnd", OracleDbType.Date, cre.Properties["DateEnd"], ParameterDirection.Input),
                    new OracleParameter(":GoodsTypeCode", OracleDbType.NVarchar2, cre.Properties["GoodsTypeCode"], ParameterDirection.Input),
                    new OracleParameter(":GoodsCode", OracleDbType.NVarchar2, cre.Properties["GoodsCode"], ParameterDirection.Input),
                    new OracleParameter(":LineCode", OracleDbType.NVarchar2, cre.Properties["LineCode"], ParameterDirection.Input),
                    new OracleParameter(":UserCode", OracleDbType.NVarchar2, cre.Properties["UserCode"], ParameterDirection.Input)
                };
                DataSet Dt = conn.GetSqlResultToDs(sql, paramsT);
                // An empty result only sets the status, and Data is still returned.
                if (Dt == null || Dt.Tables.Count == 0 || Dt.Tables[0].Rows.Count == 0)
                {
                    result.Status = Constant.ServiceResultStatus.ServerLogicError;
                }

                result.Data = Dt;

                return result;
            }
            catch (Exception exp)
            {
                if (conn.ConnState == ConnectionState.Open)
                {
                    conn.Close();
                }
                throw exp;
            }
        }

        /// <summary>
        /// 报表-显示半成品详细
        /// </summary>
        /// <param name="cre"></param>
        /// <param name="sUserInfo"></param>
        /// <returns></returns>
        public static ServiceResultEntity GetRPT030116DData(ClientRequestEntity cre, SUserInfo sUserInfo)
        {
            // Uses a plain connection for a single row-level SELECT.
            IDBConnection conn = ClsDbFactory.CreateDBConnection(DataBaseType.Oracle, DataManager.ConnectionString);
            try
            {
                ServiceResultEntity result = new ServiceResultEntity();
                // Lists one row per held barcode under the same conditions the summaries count:
                // grouted, barcoded, unscrapped and undelivered. A summary's rdcount therefore
                // equals the number of rows this query returns for the same goods, line and user.
                // LineID, UserID and GoodsID filter by exact id. The code filters use substring or
                // prefix matching, and every non-null filter must pass. Rows are ordered by
                // barcode.
                string sql = @"SELECT gdd.barcode
      ,gdd.groutinglinecode
      ,gdd.GroutingMouldCode
      ,gdd.goodscode
      ,gdd.usercode
      ,gdd.groutingdate
  FROM tp_pm_groutingdailydetail gdd
 INNER JOIN tp_mst_goods g
    ON g.goodsid = gdd.goodsid
 INNER JOIN tp_mst_goodstype gt
    ON g.goodstypeid = gt.goodstypeid
 WHERE gdd.accountid = :accountid
   AND gdd.valueflag = '1'
   AND gdd.groutingflag = '1'
   AND gdd.barcode IS NOT NULL
   AND gdd.scrapflag = '0'
   AND gdd.deliverflag = '0'
   AND (:LineID IS NULL OR gdd.groutinglineid = :LineID)
   AND (:UserID IS NULL OR gdd.UserID = :UserID)
   AND (:GoodsID IS NULL OR gdd.goodsid = :GoodsID)
   AND (:LineCode IS NULL OR instr(gdd.groutinglinecode, :LineCode) > 0)
   AND (:UserCode IS NULL OR instr(gdd.UserCode, :UserCode) > 0)
   AND (:GoodsCode IS NULL OR instr(gdd.GoodsCode, :GoodsCode) > 0)
   AND (:GoodsTypeCode IS NULL OR
       instr(gt.GoodstypeCode, :GoodsTypeCode) = 1)
   AND (:DateBegin IS NULL OR
       gdd.groutingdate BETWEEN :DateBegin AND :DateEnd) ORDER BY gdd.barcode
";
                // GoodsID, LineID and UserID are bound as Int32. A null in any of them leaves that
                // exact-id filter off, just like the code filters.
                OracleParameter[] paramsT = new OracleParameter[] {
                    new OracleParameter(":accountid", OracleDbType.Int32, sUserInfo.AccountID, ParameterDirection.Input),
                    new OracleParameter(":DateBegin", OracleDbType.Date, cre.Properties["DateBegin"], ParameterDirection.Input),
                    new OracleParameter(":DateEnd", OracleDbType.Date, cre.Properties["DateEnd"], ParameterDirection.Input),
                    new OracleParameter(":GoodsTypeCode", OracleDbType.NVarchar2, cre.Properties["GoodsTypeCode"], ParameterDirection.Input),
                    new OracleParameter(":GoodsCode", OracleDbType.NVarchar2, cre.Properties["GoodsCode"], ParameterDirection.Input),
                    new OracleParameter(":LineCode", OracleDbType.NVarchar2, cre.Properties["LineCode"], ParameterDirection.Input),
                    new OracleParameter(":UserCode", OracleDbType.NVarchar2, cre.Properties["UserCode"], ParameterDirection.Input),
                    new OracleParameter(":GoodsID", OracleDbType.Int32, cre.Properties["GoodsID"], ParameterDirection.Input),
                    new OracleParameter(":LineID", OracleDbType.Int32, cre.Properties["LineID"], ParameterDirection.Input),
                    new OracleParameter(":UserID", OracleDbType.Int32, cre.Properties["UserID"], ParameterDirection.Input)
                };
                DataSet Dt = conn.GetSqlResultToDs(sql, paramsT);
                // Zero matching barcodes flags ServerLogicError, and the empty set is still
                // returned as Data.
                if (Dt == null || Dt.Tables.Count == 0 || Dt.Tables[0].Rows.Count == 0)
                {
                    result.Status = Constant.ServiceResultStatus.ServerLogicError;
                }

                result.Data = Dt;

                return result;
            }
            catch (Exception exp)
            {
                // Closes only an open connection, then rethrows the exception to the caller.
                if (conn.ConnState == ConnectionState.Open)
                {
                    conn.Close();
                }
                throw exp;
            }
        }
    }
}
