/*
 * Report queries for a partial report-logic class: raw production data through a stored procedure,
 * a temperature-record listing, a rework and inspection summary with subtotals, and a print
 * dataset. The query methods that take a SUserInfo and an entity share one pattern. A connection
 * is made from ClsDbFactory, and a private builder returns the SQL text while appending bind
 * parameters to a list passed by ref. The resulting table is wrapped in a ServiceResultEntity, or
 * marked NoData when empty. Each builder must add a parameter whenever it appends the matching
 * placeholder, and each method closes its connection in a finally block whether the query succeeds
 * or throws.
 */
using System.Collections.Generic;
using System.Text;
using Oracle.DataAccess.Client;
using System.Data;
using Brisalin.LANLEVO.PRD.Service.DataModels;
using Brisalin.LANLEVO.PRD.Basics.BaseResources.Constant;
using Brisalin.LANLEVO.PRD.Basics.DataAccess;
using Brisalin.LANLEVO.PRD.WCF.DataModels;
using Brisalin.LANLEVO.PRD.WCF.DataModels.PMModule;
namespace Brisalin.LANLEVO.PRD.Service.ReportModuleLogic
{
    public partial class ReportModuleLogic
    {
        /// <summary>
        /// Calls the stored procedure PRO_RPT_GetProductionData with every search field plus the
        /// caller's account and user ids, and returns the first table of the resulting DataSet, or
        /// null. user.UserID is sent twice, as in_userID and as in_currentUserID. The connection is
        /// created before the try, so if creation throws, the finally block never runs and there is
        /// nothing to close.
        /// </summary>
        public static DataTable GetProductionData(SearchProductionDataEntity searchEntity, SUserInfo user)
        {
            IDBConnection conn = ClsDbFactory.CreateDBConnection(DataBaseType.Oracle, DataManager.ConnectionString);
            string productName = "PRO_RPT_GetProductionData";

            try
            {
                // The parameter names must match the procedure's argument names, and the array is
                // handed to ExecStoredProcedure in this exact order. out_result is the only
                // output, a ref cursor, and it sits between in_currentUserID and in_goodsTypeCode
                // rather than at the end. Null search fields are passed through unchanged; how the
                // procedure treats a null filter is decided inside the database.
                IDataParameter[] paParameters =
                  {
                      new OracleParameter("in_procedureList", OracleDbType.Varchar2, searchEntity.ProcedureIDS, ParameterDirection.Input)//工序ID
                      ,new OracleParameter("in_LineID", OracleDbType.Int32, searchEntity.ProductionLineID, ParameterDirection.Input)//生产线ID
                      ,new OracleParameter("in_barCode", OracleDbType.Varchar2, searchEntity.BarCode,ParameterDirection.Input)//条码
                      ,new OracleParameter("in_goodsCode",  OracleDbType.Varchar2, searchEntity.GoodsCode,ParameterDirection.Input)//产品编名
                      ,new OracleParameter("in_goodsName",  OracleDbType.Varchar2, searchEntity.GoodsName,ParameterDirection.Input)//产品名称
                      ,new OracleParameter("in_userCode",OracleDbType.Varchar2,searchEntity.UserCode,ParameterDirection.Input)//员工编码
                      ,new OracleParameter("in_organizationID",OracleDbType.Int32,searchEntity.OrganizationID,ParameterDirection.Input)//部门
                      ,new OracleParameter("in_remarks",OracleDbType.Varchar2,searchEntity.Remarks,ParameterDirection.Input)//备注
                      ,new OracleParameter("in_isReworked",OracleDbType.Varchar2,searchEntity.IsRework,ParameterDirection.Input)//是否返工
                      ,new OracleParameter("in_begindate", OracleDbType.Date,searchEntity.BeginDate,ParameterDirection.Input)//开始日期
                      ,new OracleParameter("in_enddate", OracleDbType.Date,searchEntity.EndDate,ParameterDirection.Input)//结束日期
                      ,new OracleParameter("in_accountID", OracleDbType.Int32, user.AccountID,ParameterDirection.Input)               //账套ID
                      ,new OracleParameter("in_userID", OracleDbType.Int32, user.UserID,ParameterDirection.Input)          //登录人ID
                      ,new OracleParameter("in_kilnCode", OracleDbType.Varchar2, searchEntity.KilnCode,ParameterDirection.Input)     //窑炉ID
                      ,new OracleParameter("in_kilnCarCode", OracleDbType.Varchar2, searchEntity.KilnCarCode,ParameterDirection.Input) //窑车编号
                      ,new OracleParameter("in_kilnCarPosition", OracleDbType.Int32, searchEntity.KilnCarPosition,ParameterDirection.Input)        //窑车位置序号
                      ,new OracleParameter("in_currentUserID", OracleDbType.Int32, user.UserID,ParameterDirection.Input)   
                      ,new OracleParameter("out_result", OracleDbType.RefCursor,ParameterDirection.Output)
                      ,new OracleParameter("in_goodsTypeCode", OracleDbType.Varchar2, searchEntity.GoodsTypeCode,ParameterDirection.Input)//产品类别
                  };
                // This method opens the connection itself before executing, so the finally block
                // below always has an open connection to close when execution fails.
                conn.Open();
                DataSet res = conn.ExecStoredProcedure(productName, paParameters);
                // A null DataSet and a DataSet with no tables both give null, so callers must test
                // for null rather than for an empty table. Only the first table is returned even
                // if the procedure yields more.
                if (res != null && res.Tables.Count > 0)
                {
                    return res.Tables[0];
                }

                return null;
            }
            finally
            {
                // Closing only when the state is Open avoids calling Close on a connection that
                // never opened or was already closed by the helper.
                if (conn.ConnState == ConnectionState.Open)
                {
                    conn.Close();
                }
            }
        }
        /// <summary>
        /// Returns status NoData, with Data left unset, when the query gives no rows. Otherwise
        /// Data holds a single table.
        /// </summary>
        public static ServiceResultEntity GetRPT080106IData(SUserInfo user, CelsiusRecordEntity se)
        {
            // Declared as null outside the try so the finally block can tell whether the factory
            // call succeeded before touching the connection.
            IDBConnection conn = null;
            try
            {
                conn = ClsDbFactory.CreateDBConnection(DataBaseType.Oracle, DataManager.ConnectionString);
                // Starts empty; GetRPT080106ISQL appends one parameter for each placeholder it
                // writes, so the SQL text and this list always describe the same set of binds.
                List<OracleParameter> parameters = new List<OracleParameter>();
                StringBuilder sb = new StringBuilder(GetRPT080106ISQL(user, se, ref parameters));
                DataTable cr_dtable = conn.GetSqlResultToDt(sb.ToString(), parameters.ToArray());
                ServiceResultEntity result = new ServiceResultEntity();
                // Null and zero rows are treated alike, so a caller cannot tell "query failed to
                // return a table" from "no matching rows" through this result.
                if (cr_dtable == null || cr_dtable.Rows.Count == 0)
                {
                    result.Status = ServiceResultStatus.NoData;
                    return result;
                }
                result.Data = new DataSet();
                result.Data.Tables.Add(cr_dtable);
                return result;
            }
            finally
            {
                if (conn != null && conn.ConnState == ConnectionState.Open)
                {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Builds the temperature-record query. Filters are added only for non-empty strings and
        /// non-null dates, each with its own parameter, and the account and user-permission
        /// conditions are always present. The caller's list is extended in place; nothing already
        /// in it is removed.
        /// </summary>
        private static string GetRPT080106ISQL(SUserInfo user, CelsiusRecordEntity se, ref List<OracleParameter> parameters)
        {
            // Inner joining TP_MST_Thermometer drops any record whose ThermometerID has no
            // thermometer row. Only records flagged ValueFlag '1' for the caller's account are
            // kept. RecordDateStr shows month-day and 24-hour time without a year.
            string strSQL =
                   @"Select cr.*,t.*,to_char(cr.RecordDate,'mm-dd hh24:mi') as RecordDateStr from TP_PM_CelsiusRecord cr
                               Left  join TP_MST_User u On cr.ThermometerID = u.UserId
                              Inner join TP_MST_Thermometer t On cr.ThermometerID = t.ThermometerID 
                              Where cr.AccountID =:AccountID and cr.ValueFlag = '1' ";
            // AccountID is bound on every call, because the base WHERE clause always contains it.
            parameters.Add(new OracleParameter(":AccountID", OracleDbType.Int32, user.AccountID, ParameterDirection.Input));
            #region 添加查询条件

            // ThermometerIDS is a comma-separated list. Wrapping both the list and the id in
            // commas makes the match exact per item: for "3,15" the text ",3,15," contains ",15,"
            // for thermometer 15 but not ",1," for thermometer 1 or ",5," for thermometer 5.
            if (!string.IsNullOrEmpty(se.ThermometerIDS))
            {
                strSQL += @" AND instr(','||:ThermometerIDS||',',','||cr.ThermometerID||',')>0 ";
                parameters.Add(new OracleParameter(":ThermometerIDS", OracleDbType.NVarchar2, se.ThermometerIDS, ParameterDirection.Input));
            }

            // Substring match: any record whose Remarks contain the entered text anywhere
            // qualifies, since instr returns its 1-based position or 0.
            if (!string.IsNullOrEmpty(se.Remarks))
            {
                strSQL += @" AND instr(cr.Remarks,:Remarks) >0 ";
                parameters.Add(new OracleParameter(":Remarks", OracleDbType.NVarchar2, se.Remarks, ParameterDirection.Input));
            }
            // Both date bounds test cr.CreateTime, not cr.RecordDate, and both are inclusive.
            // Either bound may be given alone, leaving the other side open.
            if (se.RecordDate != null)
            {
                strSQL += "  AND cr.CreateTime>= :CreateTimeStart  ";
                parameters.Add(new OracleParameter(":CreateTimeStart", OracleDbType.Date, se.RecordDate.Value, ParameterDirection.Input));
            }
            if (se.RecordDateEnd != null)
            {
                strSQL += "  AND cr.CreateTime<= :CreateTimeEnd  ";
                parameters.Add(new OracleParameter(":CreateTimeEnd", OracleDbType.Date, se.RecordDateEnd.Value, ParameterDirection.Input));
            }
            // Permission check, always applied: the caller needs a purview row of type '11' whose
            // PurviewID is -1 or equals the record's ThermometerID. Because of the OR, one row
            // with -1 passes records for every thermometer.
            strSQL += "   AND EXISTS (SELECT UP.PurviewID          FROM TP_MST_UserPurview UP         WHERE UP.PurviewType = '11'           AND (UP.PurviewID = -1 OR UP.PurviewID = CR.ThermometerID)           AND UP.UserId = :UPUserId)";
            parameters.Add(new OracleParameter(":UPUserId", OracleDbType.Int32, user.UserID, ParameterDirection.Input));
            // The sort is appended last so it follows every optional AND condition; appending a
            // filter after this line would put it after ORDER BY.
            strSQL += " order by RecordDate asc";
            #endregion
            return strSQL;
        }

        #region 半成品质检情况表
        /// <summary>
        /// 半成品质检情况表
        /// </summary>
        /// <param name="user"></param>
        /// <param name="se"></param>
        /// <returns></returns>
        public static ServiceResultEntity GetRPT030110Data(SUserInfo user, SemiCheckEntity se)
        {
            // Null until the factory succeeds, which lets the finally block skip closing when
            // creation itself threw.
            IDBConnection conn = null;
            try
            {
                conn = ClsDbFactory.CreateDBConnection(DataBaseType.Oracle, DataManager.ConnectionString);
                List<OracleParameter> parameters = new List<OracleParameter>();

                // The builder both returns the text and fills parameters; the two must be used
                // together, as below.
                string strSql = GetRPT030110SSQL(user, se, ref parameters);//sql
                DataTable cr_dtable = conn.GetSqlResultToDt(strSql, parameters.ToArray());
                ServiceResultEntity result = new ServiceResultEntity();
                // No rows, or no table, gives status NoData with Data left unset; otherwise Data
                // is a new DataSet holding this single table.
                if (cr_dtable == null || cr_dtable.Rows.Count == 0)
                {
                    result.Status = ServiceResultStatus.NoData;
                    return result;
                }
                result.Data = new DataSet();
                result.Data.Tables.Add(cr_dtable);
                return result;

            }
            finally
            {
                if (conn != null && conn.ConnState == ConnectionState.Open)
                {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Builds the rework and inspection summary: detail rows per rework procedure, second-level
        /// product category, rework user and product, plus subtotals and a grand total. Optional
        /// filters from se are spliced into the inner join before the GROUP BY, so they narrow the
        /// counted records but not the pending-rework count, which has its own subquery.
        /// </summary>
        private static string GetRPT030110SSQL(SUserInfo user,
 SemiCheckEntity se, ref List<OracleParameter> parameters)
        {
            // Bound once, although :accountid appears three times in the text: in the
            // pending-rework subquery and in both branches of the UNION ALL.
            parameters.Add(new OracleParameter(":accountid", OracleDbType.Int32, user.AccountID, ParameterDirection.Input));
            // The innermost UNION ALL merges rework checks (semichecktype 1) with failed checks
            // (type 2). For failed checks the defect procedure and defect user take the columns
            // named reworkprocedureid/reworkuserid by position. A failed check with several
            // defects gives one row per distinct procedure-user pair, and one with no active
            // defects gives null procedure and user. Five counters split rows by type and re-check
            // result: 0 not re-checked, 1 passed, 2 failed. renocountsum counts every unrechecked
            // rework for the same procedure, user and product, ignoring the optional filters. The
            // last INNER JOIN drops records without a grouting detail row.
            string strSQL = @"SELECT t.reworkprocedureid -- 返工工序id
      ,decode(gid,
              7,
              '总计',
              3,
              '合计【' || t.reworkprocedurename || '】',
              0,
              t.reworkprocedurename,
              '--') reworkprocedurename -- 返工工序
      ,t.goodstypecode2 -- 产品二级类别
      ,decode(gid,
              1,
              '小计【' || t.goodstypename2 || '】',
              0,
              t.goodstypename2,
              '--') goodstypename2 -- 产品二级类别
      ,t.reworkuserid -- 返工工号id
      ,decode(gid, 0, t.reworkusercode, '--') reworkusercode -- 返工工号
      ,t.goodsid -- 产品id
      ,decode(gid, 0, t.goodscode, '--') goodscode -- 产品编码
      ,decode(gid, 0, t.goodstypename, '--') goodstypename -- 产品类别
      ,t.reworkcount -- 返工数
      ,t.badcount -- 不合格数
      ,t.regoodcount -- 复检合格数
      ,t.rebadcount -- 复检不合格数
      ,t.renocount -- 未复检
      ,t.renocountsum -- 待返工
  FROM (SELECT grouping_id(sct.reworkprocedureid,
                           sct.goodstypecode2,
                           sct.goodsid) gid
              ,sct.displayno
              ,sct.reworkprocedureid
              ,sct.reworkprocedurename
              ,sct.goodstypecode2
              ,sct.goodstypename2
              ,sct.reworkuserid
              ,sct.reworkusercode
              ,sct.goodsid
              ,sct.goodscode
              ,sct.goodstypename
              ,SUM(sct.reworkcount) reworkcount
              ,SUM(sct. badcount) badcount
              ,SUM(sct. renocount) renocount
              ,SUM(sct.regoodcount) regoodcount
              ,SUM(sct.rebadcount) rebadcount
              ,SUM(sct.renocountsum) renocountsum
          FROM (SELECT rp.displayno
                      ,sc.reworkprocedureid
                      ,rp.procedurename reworkprocedurename
                      ,gt2.goodstypecode goodstypecode2
                      ,gt2.goodstypename goodstypename2
                      ,sc.reworkuserid
                      ,sc.reworkusercode
                      ,g.goodsid
                      ,g.goodscode
                      ,gt.goodstypename
                      , SUM(CASE
                              WHEN sc.semichecktype = 1 THEN
                               1
                              ELSE
                               0
                            END) reworkcount
                      , SUM(CASE
                              WHEN sc.semichecktype = 2 THEN
                               1
                              ELSE
                               0
                            END) badcount
                      , SUM(CASE
                              WHEN sc.semichecktype = 1 AND sc.resemichecktype = 0 THEN
                               1
                              ELSE
                               0
                            END) renocount
                      , SUM(CASE
                              WHEN sc.semichecktype = 1 AND sc.resemichecktype = 1 THEN
                               1
                              ELSE
                               0
                            END) regoodcount
                      , SUM(CASE
                              WHEN sc.semichecktype = 1 AND sc.resemichecktype = 2 THEN
                               1
                              ELSE
                               0
                            END) rebadcount
                      ,(SELECT COUNT(*)
                          FROM tp_pm_semicheck sci
                         WHERE sci.valueflag = '1'
                           AND sci.backoutflag = '0'
                           AND sci.semichecktype = 1
                           AND sci.resemichecktype = 0
                           AND sci.accountid = :accountid
                           AND sci.reworkprocedureid = sc.reworkprocedureid
                           AND sci.reworkuserid = sc.reworkuserid
                           AND sci.goodsid = g.goodsid) AS renocountsum
                  FROM (SELECT semicheckid
                              ,barcode
                              ,productionlineid
                              ,procedureid
                              ,proceduretime
                              ,proceduremodel
                              ,modeltype
                              ,organizationid
                              ,goodsid
                              ,goodscode
                              ,userid
                              ,usercode
                              ,productiondataid
                              ,logoid
                              ,ispublicbody
                              ,specialrepairflag
                              ,goodslevelid
                              ,goodsleveltypeid
                              ,groutingdailyid
                              ,groutingdailydetailid
                              ,groutinglineid
                              ,groutinglinecode
                              ,groutinglinename
                              ,gmouldtypeid
                              ,canmanytimes
                              ,groutinglinedetailid
                              ,groutingdate
                              ,groutingmouldcode
                              ,mouldcode
                              ,groutinguserid
                              ,groutingusercode
                              ,groutingnum
                              ,semichecktype
                              ,semicheckuserid
                              ,semicheckusercode
                              ,semichecktime
                              ,reworkprocedureid
                              ,reworkprocedurecode
                              ,reworkuserid
                              ,reworkusercode
                              ,resemichecktype
                              ,resemicheckuserid
                              ,resemicheckusercode
                              ,resemichecktime
                              ,backoutflag
                              ,backouttime
                              ,backoutuserid
                              ,backoutusercode
                              ,remarks
                              ,createtime
                              ,createuserid
                              ,updateuserid
                          FROM tp_pm_semicheck sc
                         WHERE sc.accountid = :accountid
                           AND sc.valueflag = '1'
                           AND sc.semichecktype = 1
                           AND sc.backoutflag = '0'
                        UNION ALL
                        SELECT DISTINCT sc.semicheckid
                                       ,sc.barcode
                                       ,sc.productionlineid
                                       ,sc.procedureid
                                       ,sc.proceduretime
                                       ,sc.proceduremodel
                                       ,sc.modeltype
                                       ,sc.organizationid
                                       ,sc.goodsid
                                       ,sc.goodscode
                                       ,sc.userid
                                       ,sc.usercode
                                       ,sc.productiondataid
                                       ,sc.logoid
                                       ,sc.ispublicbody
                                       ,sc.specialrepairflag
                                       ,sc.goodslevelid
                                       ,sc.goodsleveltypeid
                                       ,sc.groutingdailyid
                                       ,sc.groutingdailydetailid
                                       ,sc.groutinglineid
                                       ,sc.groutinglinecode
                                       ,sc.groutinglinename
                                       ,sc.gmouldtypeid
                                       ,sc.canmanytimes
                                       ,sc.groutinglinedetailid
                                       ,sc.groutingdate
                                       ,sc.groutingmouldcode
                                       ,sc.mouldcode
                                       ,sc.groutinguserid
                                       ,sc.groutingusercode
                                       ,sc.groutingnum
                                       ,sc.semichecktype
                                       ,sc.semicheckuserid
                                       ,sc.semicheckusercode
                                       ,sc.semichecktime
                                        --,sc.reworkprocedureid
                                        --,sc.reworkprocedurecode
                                        --,sc.reworkuserid
                                        --,sc.reworkusercode
                                       ,scd.defectprocedureid
                                       ,scdp.procedurename
                                       ,scd.defectuserid
                                       ,scd.defectusercode
                                       ,sc.resemichecktype
                                       ,sc.resemicheckuserid
                                       ,sc.resemicheckusercode
                                       ,sc.resemichecktime
                                       ,sc.backoutflag
                                       ,sc.backouttime
                                       ,sc.backoutuserid
                                       ,sc.backoutusercode
                                       ,sc.remarks
                                       ,sc.createtime
                                       ,sc.createuserid
                                       ,sc.updateuserid
                          FROM tp_pm_semicheck sc
                          LEFT JOIN TP_PM_SemiCheckDefect scd
                            ON sc.semicheckid = scd.semicheckid
                            AND scd.valueflag='1'
                          LEFT JOIN tp_pc_procedure scdp
                            ON scdp.procedureid = scd.defectprocedureid
                         WHERE sc.accountid = :accountid
                           AND sc.valueflag = '1'
                           AND sc.semichecktype = 2
                           AND sc.backoutflag = '0') sc
                  LEFT JOIN tp_pc_procedure rp
                    ON rp.procedureid = sc.reworkprocedureid
                 INNER JOIN tp_mst_goods g
                    ON g.goodsid = sc.goodsid
                 INNER JOIN tp_mst_goodstype gt
                    ON gt.goodstypeid = g.goodstypeid
                 INNER JOIN tp_mst_goodstype gt2
                    ON gt2.goodstypecode = substr(gt.goodstypecode, 1, 6)
                   AND gt2.accountid = gt.accountid
                 INNER JOIN TP_PM_GroutingDailyDetail GroutingDailyDetail
                    ON GroutingDailyDetail.GroutingDailyDetailID =
                       sc.GroutingDailyDetailID
";

            #region 条件sql
            // The base text ends inside the ON clause of the GroutingDailyDetail inner join, so
            // every condition added here extends that join condition. For an inner join this
            // filters rows just as a WHERE clause would, and it explains why each fragment starts
            // with AND.
            if (!string.IsNullOrEmpty(se.CProcedureIDS))//===工序-检验
            {
                strSQL += @"  AND instr(','||:procedureids||',', ',' || sc.procedureid || ',') > 0";
                parameters.Add(new OracleParameter(":procedureids", OracleDbType.Varchar2, se.CProcedureIDS, ParameterDirection.Input));
            }
            // Inspection date bounds compare ProcedureTime and are inclusive; each bound may be
            // used without the other.
            if (se.CDateTimeStart.HasValue)//===检验日期开始
            {
                strSQL += " AND sc.ProcedureTime >= :CDateTimeStart ";
                parameters.Add(new OracleParameter(":CDateTimeStart", OracleDbType.Date, se.CDateTimeStart.Value, ParameterDirection.Input));
            }
            if (se.CDateTimeEnd.HasValue)//===检验日期结束
            {
                strSQL += " AND sc.ProcedureTime <= :CDateTimeEnd ";
                parameters.Add(new OracleParameter(":CDateTimeEnd", OracleDbType.Date, se.CDateTimeEnd.Value, ParameterDirection.Input));
            }
            // Substring match on the inspecting user's code, so "12" also matches a code such as
            // "A120".
            if (!string.IsNullOrEmpty(se.CUserCode))//===检验_人员）
            {
                strSQL += @"  AND instr(sc.UserCode,:UserCode)>0";
                parameters.Add(new OracleParameter(":UserCode", OracleDbType.NVarchar2, se.CUserCode, ParameterDirection.Input));
            }
            // instr(...)=1 is a prefix test on the product's own category code: a filter "AB"
            // keeps category "AB01" but not "XAB0", so picking a parent category includes all its
            // children.
            if (!string.IsNullOrEmpty(se.GoodsTypeCode))//===产品类别
            {
                strSQL += " AND instr(gt.GoodsTypeCode,:GoodsTypeCode)=1 ";
                parameters.Add(new OracleParameter(":GoodsTypeCode", OracleDbType.NVarchar2, se.GoodsTypeCode, ParameterDirection.Input));
            }
            // Substring match on product code, as with the user-code filters.
            if (!string.IsNullOrEmpty(se.GoodsCode))//===产品
            {
                strSQL += @"  AND instr(g.GoodsCode,:GoodsCode)>0";
                parameters.Add(new OracleParameter(":GoodsCode", OracleDbType.NVarchar2, se.GoodsCode, ParameterDirection.Input));
            }
            // Substring match on the grouting user's code.
            if (!string.IsNullOrEmpty(se.GroutingUserCode))//===灌浆人员
            {
                strSQL += @"  AND instr(sc.GroutingUserCode,:GroutingUserCode)>0";
                parameters.Add(new OracleParameter(":GroutingUserCode", OracleDbType.NVarchar2, se.GroutingUserCode, ParameterDirection.Input));
            }
            // Inclusive bounds on the grouting date of each inspected record.
            if (se.GroutingDateTimeStart.HasValue)//===灌浆日期开始
            {
                strSQL += " AND sc.GroutingDate >= :GroutingDateTimeStart ";
                parameters.Add(new OracleParameter(":GroutingDateTimeStart", OracleDbType.Date, se.GroutingDateTimeStart.Value, ParameterDirection.Input));
            }
            if (se.GroutingDateTimeEnd.HasValue)//===灌浆日期结束
            {
                strSQL += " AND sc.GroutingDate <= :GroutingDateTimeEnd ";
                parameters.Add(new OracleParameter(":GroutingDateTimeEnd", OracleDbType.Date, se.GroutingDateTimeEnd.Value, ParameterDirection.Input));
            }
            // Delivery bounds use DeliverTime from the joined grouting detail row, which is why
            // that join must stay an inner join in the base text.
            if (se.DeliveryDateTimeStart.HasValue) //===入库日期开始
            {
                strSQL += " AND GroutingDailyDetail.DeliverTime >= :DeliveryDateTimeStart ";
                parameters.Add(new OracleParameter(":DeliveryDateTimeStart", OracleDbType.Date, se.DeliveryDateTimeStart.Value, ParameterDirection.Input));
            }
            if (se.DeliveryDateTimeEnd.HasValue) //===入库日期结束
            {
                strSQL += " AND GroutingDailyDetail.DeliverTime <= :DeliveryDateTimeEnd ";
                parameters.Add(new OracleParameter(":DeliveryDateTimeEnd", OracleDbType.Date, se.DeliveryDateTimeEnd.Value, ParameterDirection.Input));
            }
            // Comma-list match on check result, exact per item as in the other list filters. Only
            // types 1 and 2 exist in the unioned rows, so any other value in the list matches
            // nothing.
            if (!string.IsNullOrEmpty(se.SemiCheckType))//===检查结果（semichecktype）
            {
                strSQL += @" AND instr(','||:SemiCheckType||',',','||sc.SemiCheckType||',')>0 ";
                parameters.Add(new OracleParameter(":SemiCheckType", OracleDbType.NVarchar2, se.SemiCheckType, ParameterDirection.Input));
            }
            // Inclusive bounds on SemiCheckTime.
            if (se.SemiCheckDateTimeStart.HasValue) //===检验日期开始
            {
                strSQL += " AND sc.SemiCheckTime >= :SemiCheckDateTimeStart ";
                parameters.Add(new OracleParameter(":SemiCheckDateTimeStart", OracleDbType.Date, se.SemiCheckDateTimeStart.Value, ParameterDirection.Input));
            }
            if (se.SemiCheckDateTimeEnd.HasValue) //===检验日期结束
            {
                strSQL += " AND sc.SemiCheckTime <= :SemiCheckDateTimeEnd ";
                parameters.Add(new OracleParameter(":SemiCheckDateTimeEnd", OracleDbType.Date, se.SemiCheckDateTimeEnd.Value, ParameterDirection.Input));
            }
            // Substring match on the inspector's code.
            if (!string.IsNullOrEmpty(se.SemiCheckUserCode))//===检验_人员
            {
                strSQL += @"  AND instr(sc.SemiCheckUserCode,:SemiCheckUserCode)>0";
                parameters.Add(new OracleParameter(":SemiCheckUserCode", OracleDbType.NVarchar2, se.SemiCheckUserCode, ParameterDirection.Input));
            }
            // Comma-list match on reworkprocedureid. For failed-check rows that column holds the
            // defect procedure, so this filter selects defects by procedure as well.
            if (!string.IsNullOrEmpty(se.RProcedureIDS))//===工序-返工
            {
                strSQL += " AND instr(','||:RProcedureIDS||',',','||sc.ReworkProcedureID||',')>0 ";
                parameters.Add(new OracleParameter(":RProcedureIDS", OracleDbType.NVarchar2, se.RProcedureIDS, ParameterDirection.Input));
            }
            // Substring match on reworkusercode, which for failed-check rows carries the defect
            // user code.
            if (!string.IsNullOrEmpty(se.ReworkUserCode))//===返工_人员
            {
                strSQL += @"  AND instr(sc.ReworkUserCode,:ReworkUserCode)>0";
                parameters.Add(new OracleParameter(":ReworkUserCode", OracleDbType.NVarchar2, se.ReworkUserCode, ParameterDirection.Input));
            }
            // Comma-list match on re-check result; failed-check rows also carry their own
            // resemichecktype and are filtered by it too.
            if (!string.IsNullOrEmpty(se.ReSemiCheckType))//===复检结果（ReSemiCheckType）
            {
                strSQL += @" AND instr(','||:ReSemiCheckType||',',','||sc.ReSemiCheckType||',')>0 ";
                parameters.Add(new OracleParameter(":ReSemiCheckType", OracleDbType.NVarchar2, se.ReSemiCheckType, ParameterDirection.Input));
            }
            // Inclusive bounds on ReSemiCheckTime; rows with a null re-check time fail either
            // bound.
            if (se.ReSemiCheckDateTimeStart.HasValue) //===复检日期开始
            {
                strSQL += " AND sc.ReSemiCheckTime >= :ReSemiCheckDateTimeStart ";
                parameters.Add(new OracleParameter(":ReSemiCheckDateTimeStart", OracleDbType.Date, se.ReSemiCheckDateTimeStart.Value, ParameterDirection.Input));
            }
            if (se.ReSemiCheckDateTimeEnd.HasValue) //===复检日期结束
            {
                strSQL += " AND sc.ReSemiCheckTime <= :ReSemiCheckDateTimeEnd ";
                parameters.Add(new OracleParameter(":ReSemiCheckDateTimeEnd", OracleDbType.Date, se.ReSemiCheckDateTimeEnd.Value, ParameterDirection.Input));
            }
            // Substring match on the re-checking user's code.
            if (!string.IsNullOrEmpty(se.ReSemiCheckUserCode))//===复检_人员）
            {
                strSQL += @"  AND instr(sc.ReSemiCheckUserCode,:ReSemiCheckUserCode)>0";
                parameters.Add(new OracleParameter(":ReSemiCheckUserCode", OracleDbType.NVarchar2, se.ReSemiCheckUserCode, ParameterDirection.Input));
            }
            #endregion

            // The inner GROUP BY closes the counted subquery sct. GROUPING SETS then produce four
            // row kinds, told apart by grouping_id over (procedure, category, product) with bit
            // values 4, 2 and 1. A detail row has gid 0. A category subtotal has gid 1, since only
            // product is rolled up. A procedure total has gid 3 (2+1), and the grand total has gid
            // 7 (4+2+1). The outer DECODEs turn these into the labels 小计, 合计 and 总计 and show '--'
            // for columns not grouped at that level. gid is the final sort key, so a detail row
            // sorts before the subtotal that shares its leading keys.
            strSQL += @"                 GROUP BY rp.displayno
                         ,sc.reworkprocedureid
                         ,rp.procedurename
                         ,gt2.goodstypecode
                         ,gt2.goodstypename
                         ,sc.reworkuserid
                         ,sc.reworkusercode
                         ,g.goodsid
                         ,g.goodscode
                         ,gt.goodstypename) sct
         GROUP BY GROUPING SETS((sct.displayno, sct.reworkprocedureid, sct.reworkprocedurename, sct.goodstypecode2, sct.goodstypename2, sct.reworkuserid, sct.reworkusercode, sct.goodsid, sct.goodscode, sct.goodstypename),(sct.displayno, sct.reworkprocedureid, sct.reworkprocedurename, sct.goodstypecode2, sct.goodstypename2),(sct.displayno, sct.reworkprocedureid, sct.reworkprocedurename),())
         ORDER BY sct.displayno
                 ,sct.goodstypename
                 ,sct.reworkusercode
                 ,sct.goodscode
                 ,sct.goodstypename
                 ,gid) t";
            // Parameters were appended in the order their conditions were added; the caller passes
            // the list as an array alongside this text.
            return strSQL;
        }
        #endregion
        #region 半制品报表打印
        /// <summary>
        /// 半制品报表打印
        /// </summary>
        /// <param name="user"></param>
        /// <param name="se"></param>
        /// <returns></returns>
        public static ServiceResultEntity GetRPT080107IData(SUserInfo user, SemiCheckEntity se)
        {
            // Same handling as the other report methods: null until created, closed in finally
            // only if it reached the Open state.
            IDBConnection conn = null;
            try
            {
                conn = ClsDbFactory.CreateDBConnection(DataBaseType.Oracle, DataManager.ConnectionString);
                List<OracleParameter> parameters = new List<OracleParameter>();

                // The text from GetRPT080107ISQL is copied into a StringBuilder and turned
                // straight back into a string; parameters is filled by the same call.
                StringBuilder sb = new StringBuilder(GetRPT080107ISQL(user, se, ref parameters));
                DataTable cr_dtable = conn.GetSqlResultToDt(sb.ToString(), parameters.ToArray());
                ServiceResultEntity result = new ServiceResultEntity();
                // Empty or missing table gives NoData with no Data; any rows give a new DataSet
                // containing just this table.
                if (cr_dtable == null || cr_dtable.Rows.Count == 0)
                {
                    result.Status = ServiceResultStatus.NoData;
                    return result;
                }
                result.Data = new DataSet();
                result.Data.Tables.Add(cr_dtable);
                return result;

            }
            finally
            {
                if (conn != null && conn.ConnState == ConnectionState.Open)
                {
                    conn.Close();
                }
            }
        }
        #endregion
    }
}
