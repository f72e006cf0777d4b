/*
 * Runs the Oracle queries behind several reports and lookups: a good-product statistics report (a
 * grouped summary SQL and a detail SQL built on the same filters), a kiln transfer header list and
 * a stored-procedure summary, report-procedure templates, and kiln and kiln-car lists. Each public
 * method opens a connection or transaction from ClsDbFactory with DataManager.ConnectionString,
 * runs SQL or a stored procedure with OracleParameter values, and wraps the result in a
 * ServiceResultEntity. Most of them set the NoData status instead of Data when nothing comes back.
 * All queries except the template lookup by id filter on user.AccountID. The SQL builders add
 * their bind values to a list the caller passes in and return only the SQL text.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using Brisalin.LANLEVO.PRD.Basics.DataAccess;
using Brisalin.LANLEVO.PRD.Service.DataModels;
using Brisalin.LANLEVO.PRD.WCF.DataModels;
using Oracle.DataAccess.Client;

namespace Brisalin.LANLEVO.PRD.Service.ReportModuleLogic
{
    public partial class ReportModuleLogic
    {
        /// <summary>
        /// 得到良品统计报表明细
        /// </summary>
        /// <param name="se"></param>
        /// <returns></returns>
        public static ServiceResultEntity GetRPT030109IData(SUserInfo user, RPT030109_SE se)
        {
            // Declared outside the try so the finally block can reach it. It stays null if
            // CreateDBConnection throws, and the null check in finally covers that case.
            IDBConnection sqlConn = null;
            try
            {
                sqlConn = ClsDbFactory.CreateDBConnection(DataBaseType.Oracle, DataManager.ConnectionString);
                var parameters = new List<OracleParameter>();
                // GetRPT030109ISQL appends every bind value to parameters as a side effect and
                // returns the SQL text, so it has to run before parameters.ToArray() on the next
                // line.
                StringBuilder boxSQL = new StringBuilder(GetRPT030109ISQL(user, se, ref parameters));
                var data = sqlConn.GetSqlResultToDt(boxSQL.ToString(), parameters.ToArray());
                ServiceResultEntity result = new ServiceResultEntity();
                // A null table and an empty table are both reported as NoData without assigning
                // Data, so callers check Status before reading Data.
                if (data == null || data.Rows.Count == 0)
                {
                    result.Status = Brisalin.LANLEVO.PRD.Basics.BaseResources.Constant.ServiceResultStatus.NoData;
                    return result;
                }
                // The single result table becomes table 0 of a new DataSet.
                result.Data = new DataSet();
                result.Data.Tables.Add(data);
                return result;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // Closes only when the connection is open, so a query that throws after connecting
                // still releases it, and a connection that never opened is left alone.
                if (sqlConn != null
                    && sqlConn.ConnState == ConnectionState.Open)
                    sqlConn.Close();
            }
        }

        /// <summary>
        /// 得到良品统计报表数据
        /// </summary>
        /// <param name="user"></param>
        /// <param name="se"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        private static string GetRPT030109SSQL(SUserInfo user, RPT030109_SE se, ref List<OracleParameter> parameters)
        {
            // AccountID limits production data to the caller's account. The account and the
            // purview user come from user, and every other filter comes from se.
            parameters.Add(new OracleParameter(":AccountID", OracleDbType.Int32, user.AccountID, ParameterDirection.Input));
            // UserID is used in two EXISTS checks. The user needs a TP_MST_UserPurview row of type
            // 7 whose PurviewID is -1 or the row's production line, and a row of type 9 that is -1
            // or the row's procedure. A user who lacks either row gets an empty report.
            parameters.Add(new OracleParameter(":UserID", OracleDbType.Int32, user.UserID, ParameterDirection.Input));
            // grouping_id(procedureid, gt2 code, userid) adds 4, 2 and 1 for each column that is
            // rolled up. The first grouping set keeps all three (gid 0, one row per goods and
            // user). The second drops the user (gid 1, a subtotal per procedure and parent goods
            // type). The third drops the type and the user (2+1 = 3, a total per procedure). The
            // empty set rolls up all three (4+2+1 = 7, the grand total). The outer decode turns
            // these values into the total, procedure-total and subtotal labels, and shows '--' in
            // columns that mean nothing at that level.
            string rsql = @"SELECT decode(p.gid,
              7,
              '总计',
              3,
              '合计【' || p.procedurename || '】',
              0,
              p.procedurename,
              '--') procedurename
      ,decode(p.gid,
              1,
              '小计【' || p.goodstypename2 || '】',
              0,
              p.goodstypename2,
              '--') goodstypename2
      ,decode(p.gid, 0, p.goodstypename, '--') goodstypename
      ,decode(p.gid, 0, p.goodscode, '--') goodscode
      ,decode(p.gid, 0, p.usercode, '--') usercode
      ,p.codecount
      ,p.productionlineid
      ,p.procedureid
      ,p.goodstypecode2
      ,p.goodsid
      ,p.userid
  FROM (SELECT grouping_id(pd.procedureid, gt2.goodstypecode, pd.userid) gid
              ,pd.productionlineid
              ,pd.procedureid
              ,p.procedurename
              ,p.displayno
              ,gt2.goodstypecode goodstypecode2
              ,gt2.goodstypename goodstypename2
              ,gt.goodstypecode
              ,gt.goodstypename
              ,goods.goodsid
              ,goods.goodscode
              ,pd.userid
              ,pd.usercode
              ,COUNT(*) codecount
          FROM tp_pm_productiondata pd
          LEFT JOIN tp_pc_procedure p
            ON p.procedureid = pd.procedureid
          LEFT JOIN tp_mst_goods goods
            ON goods.goodsid = pd.goodsid
          LEFT JOIN tp_mst_goodstype gt
            ON gt.goodstypeid = goods.goodstypeid
          LEFT JOIN tp_mst_goodstype gt2
            ON gt2.goodstypecode = substr(gt.goodstypecode, 1, 6)
           AND gt2.accountid = gt.accountid
         WHERE pd.valueflag = '0'
           AND pd.accountid = :accountid
           AND exists (Select 1  from TP_MST_UserPurview up where up.PurviewType= 7 and up.UserID = :UserID and (up.PurviewID = -1 or up.PurviewID=pd.ProductionLineId))
           AND exists (Select 1  from TP_MST_UserPurview up where up.PurviewType= 9 and up.UserID = :UserID and (up.PurviewID=-1 or up.PurviewID=pd.procedureid))
           AND (:productionlineid IS NULL OR
               pd.productionlineid = :productionlineid)
           AND (:procedureids IS NULL OR
               instr(:procedureids, ',' || pd.procedureid || ',') > 0)
           AND (:goodstypecode IS NULL OR
               instr(gt.goodstypecode, :goodstypecode) = 1)
           AND (:goodscode IS NULL OR
               instr(goods.goodscode, :goodscode) > 0)
           AND (:PUserIDS IS NULL OR
               instr(:PUserIDS, ',' || pd.userid || ',') > 0)
           AND (:backusercode IS NULL OR
               instr(pd.BACKOUTUSERCODE, :backusercode) > 0)
           AND (:ptimebegin IS NULL OR pd.createtime >= :ptimebegin)
           AND (:ptimeend IS NULL OR pd.createtime <= :ptimeend)
           AND (:backtimebegin IS NULL OR pd.backouttime >= :backtimebegin)
           AND (:backtimeend IS NULL OR pd.backouttime <= :backtimeend)
         GROUP BY GROUPING SETS((pd.productionlineid,
                                pd.procedureid,
                                p.procedurename,
                                p.displayno,
                                gt2.goodstypecode,
                                gt2.goodstypename,
                                gt.goodstypecode,
                                gt.goodstypename,
                                goods.goodsid,
                                goods.goodscode,
                                pd.userid,
                                pd.usercode),
                               (pd.productionlineid,
                                pd.procedureid,
                                p.procedurename,
                                p.displayno,
                                gt2.goodstypecode,
                                gt2.goodstypename),
                               (pd.productionlineid,
                                pd.procedureid,
                                p.procedurename,
                                p.displayno),
                               ())
         ORDER BY p.displayno
                 ,gt2.goodstypecode
                 ,gt.goodstypecode
                 ,goods.goodscode
                 ,pd.usercode) p";

            // Every optional filter follows the pattern (:x IS NULL OR condition), so binding null
            // turns that filter off. A null ProductionLineID means all production lines the
            // purview allows.
            parameters.Add(new OracleParameter(":productionlineid", OracleDbType.Int32, se.ProductionLineID, ParameterDirection.Input));
            // The id list is wrapped in commas so that instr matches whole ids only. For example,
            // ProcedureIDS '3,12' becomes ',3,12,', which contains ',12,' but not ',1,'. An empty
            // string is bound as null, which turns the filter off instead of searching for ',,'.
            if (string.IsNullOrEmpty(se.ProcedureIDS))
            {
                parameters.Add(new OracleParameter(":procedureids", OracleDbType.Varchar2, null, ParameterDirection.Input));
            }
            else
            {
                parameters.Add(new OracleParameter(":procedureids", OracleDbType.Varchar2, "," + se.ProcedureIDS + ",", ParameterDirection.Input));
            }
            // UserIDS gets the same comma wrapping and is checked against pd.userid. For example,
            // '7' becomes ',7,' and keeps only rows whose userid is 7.
            if (string.IsNullOrEmpty(se.UserIDS))
            {
                parameters.Add(new OracleParameter(":PUserIDS", OracleDbType.Varchar2, null, ParameterDirection.Input));
            }
            else
            {
                parameters.Add(new OracleParameter(":PUserIDS", OracleDbType.Varchar2, "," + se.UserIDS + ",", ParameterDirection.Input));
            }
            // goodstypecode is a prefix match, because instr(...) = 1 requires the type code to
            // start with the value. For example, '0101' matches '010102' but not '020101'.
            // goodscode and backusercode use > 0, which matches the value anywhere in the column.
            parameters.Add(new OracleParameter(":goodstypecode", OracleDbType.Varchar2, se.GoodsTypeCode, ParameterDirection.Input));
            parameters.Add(new OracleParameter(":goodscode", OracleDbType.Varchar2, se.GoodsCode, ParameterDirection.Input));
            parameters.Add(new OracleParameter(":backusercode", OracleDbType.Varchar2, se.BackUserCode, ParameterDirection.Input));
            // Both time ranges include both ends, and each end is optional. With only PTimeStart
            // set, every row created at or after it qualifies. The backtime pair filters
            // backouttime separately from createtime.
            parameters.Add(new OracleParameter(":ptimebegin", OracleDbType.Date, se.PTimeStart, ParameterDirection.Input));
            parameters.Add(new OracleParameter(":ptimeend", OracleDbType.Date, se.PTimeEnd, ParameterDirection.Input));
            parameters.Add(new OracleParameter(":backtimebegin", OracleDbType.Date, se.BackTimeStart, ParameterDirection.Input));
            parameters.Add(new OracleParameter(":backtimeend", OracleDbType.Date, se.BackTimeEnd, ParameterDirection.Input));
            // Returns only the SQL text. The caller runs it with the list it passed in, which now
            // holds every bind value.
            return rsql;
        }

        /// <summary>
        /// 得到良品统计报表明细数据
        /// </summary>
        /// <param name="user"></param>
        /// <param name="se"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        private static string GetRPT030109ISQL(SUserInfo user, RPT030109_SE se, ref List<OracleParameter> parameters)
        {
            // Binds the account and the purview user the same way as the summary builder. The
            // detail query repeats the summary's filters and adds three exact-id filters.
            parameters.Add(new OracleParameter(":AccountID", OracleDbType.Int32, user.AccountID, ParameterDirection.Input));
            parameters.Add(new OracleParameter(":UserID", OracleDbType.Int32, user.UserID, ParameterDirection.Input));
            // Returns one row per production record instead of grouped counts. It is ordered by
            // procedure display order, the goods type names, goods code, user code, barcode, and
            // then back-out user and time. gt2 is the goods type in the same account whose code
            // equals the first six characters of the goods' own type code, and it supplies
            // goodstypename2. When no such type exists, the left join leaves that column null.
            string rsql = @"SELECT p.procedurename
      ,gt2.goodstypename goodstypename2
      ,gt.goodstypename
      ,goods.goodscode
      ,pd.barcode
      ,pd.usercode
      ,pd.createtime ptime
      ,pd.backoutusercode busercode
      ,pd.backouttime btime
      ,pd.groutingusercode
      ,pd.groutinglinecode
      ,pd.groutingmouldcode
      ,pd.groutingdate GDate
  FROM tp_pm_productiondata pd
  LEFT JOIN tp_pc_procedure p
    ON p.procedureid = pd.procedureid
  LEFT JOIN tp_mst_goods goods
    ON goods.goodsid = pd.goodsid
  LEFT JOIN tp_mst_goodstype gt
    ON gt.goodstypeid = goods.goodstypeid
  LEFT JOIN tp_mst_goodstype gt2
    ON gt2.goodstypecode = substr(gt.goodstypecode, 1, 6)
   AND gt2.accountid = gt.accountid
 WHERE pd.valueflag = '0'
   AND pd.accountid = :accountid
   AND exists (Select 1  from TP_MST_UserPurview up where up.PurviewType= 7 and up.UserID = :UserID and (up.PurviewID = -1 or up.PurviewID=pd.ProductionLineId))
   AND exists (Select 1  from TP_MST_UserPurview up where up.PurviewType= 9 and up.UserID = :UserID and (up.PurviewID=-1 or up.PurviewID=pd.procedureid))
   AND (:productionlineid IS NULL OR
       pd.productionlineid = :productionlineid)
   AND (:procedureids IS NULL OR
       instr(:procedureids, ',' || pd.procedureid || ',') > 0)
   AND (:goodstypecode IS NULL OR
       instr(gt.goodstypecode, :goodstypecode) = 1)
   AND (:goodscode IS NULL OR
       instr(goods.goodscode, :goodscode) > 0)
           AND (:PUserIDS IS NULL OR
               instr(:PUserIDS, ',' || pd.userid || ',') > 0)
   AND (:backusercode IS NULL OR
       instr(pd.BACKOUTUSERCODE, :backusercode) > 0)
   AND (:ptimebegin IS NULL OR pd.createtime >= :ptimebegin)
   AND (:ptimeend IS NULL OR pd.createtime <= :ptimeend)
   AND (:backtimebegin IS NULL OR pd.backouttime >= :backtimebegin)
   AND (:backtimeend IS NULL OR pd.backouttime <= :backtimeend)
   AND (:puserid IS NULL OR pd.userid = :puserid)
   AND (:goodsid IS NULL OR pd.goodsid = :goodsid)
   AND (:procedureid IS NULL OR pd.procedureid = :procedureid)
 ORDER BY p.displayno
         ,gt2.goodstypename
         ,gt.goodstypename
         ,goods.goodscode
         ,pd.usercode
         ,pd.barcode
         ,pd.backoutusercode
         ,pd.backouttime";
            // The shared filters are bound exactly as in GetRPT030109SSQL. The summary and the
            // detail select the same rows only while both builders keep these filters identical.
            parameters.Add(new OracleParameter(":productionlineid", OracleDbType.Int32, se.ProductionLineID, ParameterDirection.Input));
            if (string.IsNullOrEmpty(se.ProcedureIDS))
            {
                parameters.Add(new OracleParameter(":procedureids", OracleDbType.Varchar2, null, ParameterDirection.Input));
            }
            else
            {
                parameters.Add(new OracleParameter(":procedureids", OracleDbType.Varchar2, "," + se.ProcedureIDS + ",", ParameterDirection.Input));
            }
            if (string.IsNullOrEmpty(se.UserIDS))
            {
                parameters.Add(new OracleParameter(":PUserIDS", OracleDbType.Varchar2, null, ParameterDirection.Input));
            }
            else
            {
                parameters.Add(new OracleParameter(":PUserIDS", OracleDbType.Varchar2, "," + se.UserIDS + ",", ParameterDirection.Input));
            }
            parameters.Add(new OracleParameter(":goodstypecode", OracleDbType.Varchar2, se.GoodsTypeCode, ParameterDirection.Input));
            parameters.Add(new OracleParameter(":goodscode", OracleDbType.Varchar2, se.GoodsCode, ParameterDirection.Input));
            parameters.Add(new OracleParameter(":backusercode", OracleDbType.Varchar2, se.BackUserCode, ParameterDirection.Input));
            parameters.Add(new OracleParameter(":ptimebegin", OracleDbType.Date, se.PTimeStart, ParameterDirection.Input));
            parameters.Add(new OracleParameter(":ptimeend", OracleDbType.Date, se.PTimeEnd, ParameterDirection.Input));
            parameters.Add(new OracleParameter(":backtimebegin", OracleDbType.Date, se.BackTimeStart, ParameterDirection.Input));
            parameters.Add(new OracleParameter(":backtimeend", OracleDbType.Date, se.BackTimeEnd, ParameterDirection.Input));
            // :puserid is se.UserID, a report filter on pd.userid, unlike :UserID above, which is
            // the logged-in user used for the purview checks. These three exact-id filters take
            // the userid, goodsid and procedureid columns that the summary query outputs, so a
            // summary row's ids can narrow the detail to that row. A null value leaves each filter
            // off.
            parameters.Add(new OracleParameter(":puserid", OracleDbType.Int32, se.UserID, ParameterDirection.Input));
            parameters.Add(new OracleParameter(":goodsid", OracleDbType.Int32, se.GoodsID, ParameterDirection.Input));
            parameters.Add(new OracleParameter(":procedureid", OracleDbType.Int32, se.ProcedureID, ParameterDirection.Input));
            return rsql;
        }
        /// <summary>
        /// 得到窑炉转移明细统计报表SQL-头
        /// </summary>
        /// <param name="user"></param>
        /// <returns></returns>
        public static ServiceResultEntity GetRPT030111IData(SUserInfo user)
        {
            // Reads the transfer report header list: rows of tp_mst_rpt_transfer for the account
            // with valueflag '1', highest displayno first.
            IDBConnection sqlConn = null;
            try
            {
                sqlConn = ClsDbFactory.CreateDBConnection(DataBaseType.Oracle, DataManager.ConnectionString);

                OracleParameter[] parameters =  new OracleParameter[]
										{
                new OracleParameter(":AccountID", OracleDbType.Int32, user.AccountID, ParameterDirection.Input),
										};
                string strSql = @"SELECT t.ptid, t.name
  FROM tp_mst_rpt_transfer t
 WHERE t.AccountID = :AccountID
   AND t.valueflag = '1'
 ORDER BY t.displayno desc";
				ServiceResultEntity result = new ServiceResultEntity();
               
                // Unlike the other queries here, an empty result is not mapped to NoData. The
                // DataSet from GetSqlResultToDs is returned as it is.
                result.Data = sqlConn.GetSqlResultToDs(strSql, parameters);
                return result;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (sqlConn != null
                    && sqlConn.ConnState == ConnectionState.Open)
                    sqlConn.Close();
            }
        }
        /// <summary>
        /// 得到窑炉转移明细统计报表
        /// </summary>
        /// <param name="user"></param>
        /// <param name="se"></param>
        /// <returns></returns>
        public static ServiceResultEntity GetRPT030111SData(SUserInfo user, RPT030111_SE se)
        {
            // Uses a transaction object instead of a plain connection. Connect is called before
            // the stored procedure runs, and Disconnect in finally releases it.
            IDBTransaction sqlTran = null;
            try
            {
                sqlTran = ClsDbFactory.CreateDBTransaction(DataBaseType.Oracle, DataManager.ConnectionString);
                sqlTran.Connect();
                // The inputs for pro_rpt_gettransfers_sum_c are the account, se.PTID, the GTime
                // range, the goods type code and the goods code. out_data is a ref cursor through
                // which the procedure returns its rows.
                OracleParameter[] parameters = new OracleParameter[]
										{
                new OracleParameter("in_accountid", OracleDbType.Int32, user.AccountID, ParameterDirection.Input),
                   new OracleParameter("in_ptid", OracleDbType.Int32, se.PTID, ParameterDirection.Input),
                      new OracleParameter("in_datetimebegin", OracleDbType.Date, se.GTimeStart, ParameterDirection.Input),
                         new OracleParameter("in_datetimeend", OracleDbType.Date, se.GTimeEnd, ParameterDirection.Input),
                            new OracleParameter("in_goodstypecode", OracleDbType.Varchar2, se.GoodsTypeCode, ParameterDirection.Input),
                               new OracleParameter("in_goodscode", OracleDbType.Varchar2, se.GoodsCode, ParameterDirection.Input),
									new OracleParameter("out_data",  OracleDbType.RefCursor, null, ParameterDirection.Output)
										};

                var data = sqlTran.ExecStoredProcedure("pro_rpt_gettransfers_sum_c", parameters);
                ServiceResultEntity result = new ServiceResultEntity();
                // NoData covers a null DataSet, a DataSet with no tables, or a first table with no
                // rows. In any of these cases the method returns before reaching Commit.
                if (data == null || data.Tables.Count == 0 || data.Tables[0].Rows.Count == 0)
                {
                    result.Status = Brisalin.LANLEVO.PRD.Basics.BaseResources.Constant.ServiceResultStatus.NoData;
                    return result;
                }
                // Commit runs only for a non-empty result, after the procedure call has returned
                // its data.
                sqlTran.Commit();
                result.Data = data;
                return result;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (sqlTran != null
                    && sqlTran.ConnState == ConnectionState.Open)
                    sqlTran.Disconnect();
            }
        }
        /// <summary>
        /// 通过报表工序ID得到报表模版
        /// </summary>
        /// <param name="RptProcedureID"></param>
        /// <returns></returns>
        public static ServiceResultEntity GetRptSourceProcedureModule(SUserInfo user, int? RptProcedureID)
        {
            IDBConnection sqlConn = null;
            try
            {
                sqlConn = ClsDbFactory.CreateDBConnection(DataBaseType.Oracle, DataManager.ConnectionString);
                // PRO_MST_GetRptProcedureBYID returns two ref cursors, out_rptSResult and
                // out_rptTresult. RptProcedureID may be null and is passed through as it is. This
                // lookup has no account filter.
                OracleParameter[] parameters = new OracleParameter[]
									{
                        new OracleParameter("in_rptProcedureId", OracleDbType.Int32, RptProcedureID, ParameterDirection.Input),
                        new OracleParameter("out_rptSResult",  OracleDbType.RefCursor, ParameterDirection.Output),
                        new OracleParameter("out_rptTresult",  OracleDbType.RefCursor, ParameterDirection.Output)
									};

                var data = sqlConn.ExecStoredProcedure("PRO_MST_GetRptProcedureBYID", parameters);
                ServiceResultEntity result = new ServiceResultEntity();

                // Only a null DataSet or one without tables counts as NoData. Tables with zero
                // rows are still returned as Data.
                if (data == null || data.Tables.Count == 0)
                {
                    result.Status = Brisalin.LANLEVO.PRD.Basics.BaseResources.Constant.ServiceResultStatus.NoData;
                    return result;
                }
                result.Data = new DataSet();
                result.Data = data;
                return result;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (sqlConn != null
                    && sqlConn.ConnState == ConnectionState.Open)
                    sqlConn.Close();
            }
        }
        /// <summary>
        /// 得到报表模块
        /// </summary>
        /// <returns></returns>
        public static ServiceResultEntity GetRptProcedureModule(SUserInfo user)
        {
            IDBConnection sqlConn = null;
            try
            {
                sqlConn = ClsDbFactory.CreateDBConnection(DataBaseType.Oracle, DataManager.ConnectionString);
                // Lists the account's report procedures with ValueFlag 1, in display order. decode
                // maps type 'A0001' to the kiln-output statistics label and every other type to
                // the quality statistics label. The two scalar subqueries use wm_concat to join
                // the procedure ids from tp_mst_rptsprocedure and tp_mst_rpttprocedure for each
                // report procedure into one string, which is null when there are none.
                string rsql = @" select  TP_MST_RptProcedure.Rptprocedureid, TP_MST_RptProcedure.Rptprocedurecode, TP_MST_RptProcedure.Rptprocedurename, TP_MST_RptProcedure.Rptproceduretype, decode(TP_MST_RptProcedure.Rptproceduretype,'A0001','出窑统计','质量统计') RptproceduretypeName, (select wm_concat(s.procedureid) sprocedureid from tp_mst_rptsprocedure s where s.rptprocedureid = TP_MST_RptProcedure.Rptprocedureid) sprocedureid, (select wm_concat(t.procedureid) tprocedureid from tp_mst_rpttprocedure t where t.rptprocedureid = TP_MST_RptProcedure.Rptprocedureid) tprocedureid, TP_MST_RptProcedure.Optimestamp  from TP_MST_RptProcedure  where TP_MST_RptProcedure.ValueFlag=1  and TP_MST_RptProcedure.AccountID=:accountID order by TP_MST_RptProcedure.displayno";
                List<OracleParameter> parameters = new List<OracleParameter>();
                parameters.Add(new OracleParameter(":AccountID", OracleDbType.Int32, user.AccountID, ParameterDirection.Input));

                var data = sqlConn.GetSqlResultToDt(rsql.ToString(), parameters.ToArray());
                ServiceResultEntity result = new ServiceResultEntity();
                if (data == null || data.Rows.Count == 0)
                {
                    result.Status = Brisalin.LANLEVO.PRD.Basics.BaseResources.Constant.ServiceResultStatus.NoData;
                    return result;
                }
                result.Data = new DataSet();
                result.Data.Tables.Add(data);
                return result;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (sqlConn != null
                    && sqlConn.ConnState == ConnectionState.Open)
                    sqlConn.Close();
            }
        }
        /// <summary>
        /// 得到窑炉信息
        /// </summary>
        /// <param name="user">SUserInfo</param>
        /// <param name="pValue">1 为查询全部，0为查询启用的</param>
        /// <returns></returns>
        public static ServiceResultEntity GetKilnData(SUserInfo user, Byte pValue)
        {
            IDBConnection sqlConn = null;
            try
            {

                sqlConn = ClsDbFactory.CreateDBConnection(DataBaseType.Oracle, DataManager.ConnectionString);
                string rsql = string.Empty;
                List<OracleParameter> parameters = new List<OracleParameter>();
                // pValue is compared through its string form, which gives the same result as a
                // numeric test for 0 and 1. A value of 1 selects every kiln of the account, and 0
                // selects only kilns whose valueflag is '1'.
                if (pValue.ToString() == 1.ToString())
                {
                    rsql = @"Select KilnID,KilnCode,KilnName,KilnType,Remarks,AccountID,ValueFlag,CreateTime,CreateUserID,UpdateTime,UpdateUserID,OPTimeStamp from TP_MST_Kiln where AccountID = :AccountID";
                    parameters.Add(new OracleParameter(":AccountID", OracleDbType.Int32, user.AccountID, ParameterDirection.Input));
                }
                else if (pValue.ToString() == 0.ToString())
                {
                    rsql = @"Select KilnID,KilnCode,KilnName,KilnType,Remarks,AccountID,ValueFlag,CreateTime,CreateUserID,UpdateTime,UpdateUserID,OPTimeStamp from TP_MST_Kiln where valueflag = :valueflag and AccountID = :AccountID";
                    // The flag is bound as the NVarchar2 text '1', not as a number.
                    parameters.Add(new OracleParameter(":valueflag", OracleDbType.NVarchar2, 1.ToString(), ParameterDirection.Input));
                    parameters.Add(new OracleParameter(":AccountID", OracleDbType.Int32, user.AccountID, ParameterDirection.Input));
                }

                var data = sqlConn.GetSqlResultToDt(rsql.ToString(), parameters.ToArray());
                ServiceResultEntity result = new ServiceResultEntity();
                if (data == null || data.Rows.Count == 0)
                {
                    result.Status = Brisalin.LANLEVO.PRD.Basics.BaseResources.Constant.ServiceResultStatus.NoData;
                    return result;
                }
                result.Data = new DataSet();
                result.Data.Tables.Add(data);
                return result;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (sqlConn != null
                    && sqlConn.ConnState == ConnectionState.Open)
                    sqlConn.Close();
            }
        }
        /// <summary>
        /// 得到车辆信息
        /// </summary>
        /// <param name="user"></param>
        /// <returns></returns>
        public static ServiceResultEntity GetAllKilnCarInfo(SUserInfo user)
        {
            IDBConnection sqlConn = null;
            try
            {

                sqlConn = ClsDbFactory.CreateDBConnection(DataBaseType.Oracle, DataManager.ConnectionString);
                string rsql = string.Empty;
                List<OracleParameter> parameters = new List<OracleParameter>();

                // Returns every kiln car of the account whatever its ValueFlag, since no flag
                // filter is applied.
                rsql = @"Select KilnCarID,KilnID,KilnCarCode,KilnCarName,Remarks,AccountID,ValueFlag,CreateTime,CreateUserID,UpdateTime,UpdateUserID,OPTimeStamp from TP_MST_KilnCar where AccountID = :AccountID";
                parameters.Add(new OracleParameter(":AccountID", OracleDbType.Int32, user.AccountID, ParameterDirection.Input));

                var data = sqlConn.GetSqlResultToDt(rsql.ToString(), parameters.ToArray());
                ServiceResultEntity result = new ServiceResultEntity();
                if (data == null || data.Rows.Count == 0)
                {
                    result.Status = Brisalin.LANLEVO.PRD.Basics.BaseResources.Constant.ServiceResultStatus.NoData;
                    return result;
                }
                result.Data = new DataSet();
                result.Data.Tables.Add(data);
                return result;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (sqlConn != null
                    && sqlConn.ConnState == ConnectionState.Open)
                    sqlConn.Close();
            }
        }
    }
}
