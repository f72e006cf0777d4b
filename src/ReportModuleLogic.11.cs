/*
 * Builds and runs Oracle report queries over rows of tp_pm_scrapproduct for the calling user's
 * account. Two SQL builders turn a RPT030102_SE filter object into SQL text plus a list of bind
 * parameters: one groups counts into detail, subtotal, total and grand-total lines, the other
 * returns one row per joined record. Each data method opens a connection, gets SQL and binds from
 * a builder in one call, runs the query, and wraps the rows in a ServiceResultEntity. Each builder
 * binds AccountID first, appends WHERE lines that depend on flags, then adds the remaining filter
 * values. Optional filters follow one pattern: a null bind value turns that condition off.
 */
using System;
using System.Data;
using System.Collections.Generic;

using Oracle.DataAccess.Client;

using System.Text;
using Brisalin.LANLEVO.PRD.Basics.DataAccess;
using Brisalin.LANLEVO.PRD.WCF.DataModels;
using Constant = Brisalin.LANLEVO.PRD.Basics.BaseResources.Constant;
using Brisalin.LANLEVO.PRD.Service.DataModels;

namespace Brisalin.LANLEVO.PRD.Service.ReportModuleLogic
{
    public partial class ReportModuleLogic
    {
        /// <summary>
        /// 返修流出成坯数SQL
        /// </summary>
        /// <param name="se">查询参数</param>
        /// <param name="parameters">SQL参数</param>
        private static string GetRPT030102SSQL(SUserInfo user, RPT030102_SE se, ref List<OracleParameter> parameters)
        {
            // AccountID limits every row to the calling user's account through sp.accountid; all
            // other binds are added after the SQL text is assembled.
            parameters.Add(new OracleParameter(":AccountID", OracleDbType.Int32, user.AccountID, ParameterDirection.Input));
            // The outer SELECT turns the grouping level into labels. grouping_id over
            // zrprocedureid, goodstypecode2 and zruserid gives 0 for detail rows, 1 when only the
            // user is rolled up, 3 when goods type and user are rolled up, and 7 for the grand
            // total. decode then shows the real value, a 小计 or 合计 label, or 总计, and '--' in
            // columns that do not apply at that level. For example, a subtotal row for goods type
            // name 'X' has gid 1 and goodstypename2 '小计【X】'.
            string result = @"SELECT decode(ts.gid,
              7,
              '总计',
              3,
              '合计【' || ts.zrprocedurename || '】',
              0,
              ts.zrprocedurename,
              '--') zrprocedurename
      ,decode(ts.gid,
              1,
              '小计【' || ts.goodstypename2 || '】',
              0,
              ts.goodstypename2,
              '--') goodstypename2
      ,decode(ts.gid, 0, ts.zrusercode, '--') zrusercode
      ,decode(ts.gid, 0, ts.goodscode, '--') goodscode
      ,decode(ts.gid, 0, ts.GOODSMODEL, '--') GOODSMODEL
      ,ts.productionlineid
      ,ts.zrprocedureid
      ,ts.goodstypecode2
      ,ts.zruserid
      ,ts.goodsid
      ,ts.barcount
  FROM (SELECT grouping_id(t.zrprocedureid, t.goodstypecode2, t.zruserid) gid
              ,t.productionlineid
              ,t.productionlinename
              ,t.displayno
              ,t.zrprocedureid
              ,t.zrprocedurename
              ,t.goodstypecode2
              ,t.goodstypename2
              ,t.zruserid
              ,t.zrusercode
              ,t.goodsid
              ,t.goodscode
              ,t.GOODSMODEL
              ,COUNT(t.barcode) barcount
          FROM (SELECT sp.productionlineid
                      ,pline.productionlinename
                      ,nvl(zp.displayno, -1) displayno
                      ,zp.procedureid zrprocedureid
                      ,zp.procedurename zrprocedurename
                      ,sr.userid zruserid
                      ,sr.usercode zrusercode
                      ,gt2.goodstypecode goodstypecode2
                      ,gt2.goodstypename goodstypename2
                      ,g.goodsid
                      ,g.goodscode
                      ,g.GOODSMODEL
                      ,sp.barcode
                  FROM tp_pm_scrapproduct sp
                  LEFT JOIN TP_PM_ResponProcedure rp
                    ON rp.scrapproductid = sp.scrapproductid
                  LEFT JOIN (SELECT DISTINCT t.ScrapProductID
                                           ,t.ResponProcedureID
                                           ,t.userid
                                           ,t.usercode
                              FROM TP_PM_ScrapResponsible t) sr
                    ON sr.scrapproductid = sp.scrapproductid
                  LEFT JOIN TP_PM_GroutingDailyDetail gdd
                    ON sp.barcode = gdd.barcode
                  LEFT JOIN tp_pc_productionline pline
                    ON pline.productionlineid = sp.productionlineid
                  LEFT JOIN tp_pc_procedure zp
                    ON zp.procedureid = rp.procedureid
                  LEFT JOIN tp_mst_user cu
                    ON cu.userid = sp.createuserid
                  LEFT JOIN tp_mst_user au
                    ON au.userid = sp.auditor
                  LEFT JOIN tp_mst_goods g
                    ON g.goodsid = sp.goodsid
                  LEFT JOIN tp_mst_goodstype gt
                    ON gt.goodstypeid = g.goodstypeid
                  LEFT JOIN tp_mst_goodstype gt2
                    ON gt2.accountid = gt.accountid
                   AND gt2.goodstypecode = substr(gt.goodstypecode, 1, 6)
                 WHERE sp.valueflag = '1'
                   AND sp.AuditStatus = '1'
                   AND sp.accountid = :AccountID
";
            // With SpecialRepairFlag set, GoodsLevelTypeID 8 and 9 are both counted; otherwise
            // only 8 is. Each fragment ends in a newline, so the inline -- comment does not
            // swallow the AND that follows.
            result += se.SpecialRepairFlag ? "                   AND sp.GoodsLevelTypeID in (8,9) -- 8损坯、9干补\n" : "                   AND sp.GoodsLevelTypeID = 8 -- 8损坯、9干补\n";
            // When ReFireFlag is false, rows whose IsReFire is '6' are dropped; when it is true,
            // only two spaces are appended and no IsReFire condition is added.
            result += se.ReFireFlag ? "  " : @"                   AND sp.IsReFire <> '6'
";
            // Each optional filter below has the form (:X IS NULL OR ...), so binding null for X
            // turns it off. GoodsTypeCode matches as a prefix (instr = 1), while GoodsCode,
            // CreatUser and AuditUser match as substrings (instr > 0). The rows are then grouped
            // at four levels: full detail, per procedure and goods type, per procedure, and the
            // empty set for the grand total.
            result += @"                   AND sp.ScrapType = '0'
                   AND (:ProductionLineID IS NULL OR
                       sp.ProductionLineID = :ProductionLineID)
                   AND (:GoodsTypeCode IS NULL OR
                       instr(gt.goodstypecode, :GoodsTypeCode) = 1)
                   AND (:GoodsCode IS NULL OR
                       instr(g.GoodsCode, :GoodsCode) > 0)
                   AND (:ProcedureIDS IS NULL OR
                       instr(:ProcedureIDS, ',' || sp.ProcedureID || ',') > 0)
                   AND (:ResponProcedureIDS IS NULL OR
                       instr(:ResponProcedureIDS,
                              ',' || rp.ProcedureID || ',') > 0)
                   AND (:ResponUserIDS IS NULL OR
                       instr(:ResponUserIDS, ',' || sr.userid || ',') > 0)
                   AND (:ScrapDateStart IS NULL OR
                       sp.CreateTime >= :ScrapDateStart)
                   AND (:ScrapDateEnd IS NULL OR
                       sp.CreateTime <= :ScrapDateEnd)
                   AND (:AuditDateStart IS NULL OR
                       sp.AuditDate >= :AuditDateStart)
                   AND (:AuditDateEnd IS NULL OR
                       sp.AuditDate <= :AuditDateEnd)
                   AND (:CTimeStart IS NULL OR
                       sp.CreateTime >= :CTimeStart)
                   AND (:CTimeEnd IS NULL OR
                       sp.CreateTime <= :CTimeEnd)
                   AND (:DTimeStart IS NULL OR
                       gdd.DeliverTime >= :DTimeStart)
                   AND (:DTimeEnd IS NULL OR
                       gdd.DeliverTime <= :DTimeEnd)
                   AND (:GTimeStart IS NULL OR
                       gdd.GroutingDate >= :GTimeStart)
                   AND (:GTimeEnd IS NULL OR
                       gdd.GroutingDate <= :GTimeEnd)
                   AND (:CreatUser IS NULL OR
                       instr(cu.UserCode, :CreatUser) > 0)
                   AND (:AuditUser IS NULL OR
                       instr(au.UserCode, :AuditUser) > 0)) t
         GROUP BY GROUPING SETS((t.productionlineid, t.productionlinename, t.displayno, t.zrprocedureid, t.zrprocedurename, t.goodstypecode2, t.goodstypename2, t.zruserid, t.zrusercode, t.goodsid, t.goodscode,t.GOODSMODEL),(t.productionlineid, t.productionlinename, t.displayno, t.zrprocedureid, t.zrprocedurename, t.goodstypecode2, t.goodstypename2),(t.productionlineid, t.productionlinename, t.displayno, t.zrprocedureid, t.zrprocedurename),())
         ORDER BY t.displayno, t.goodstypecode2, t.zrusercode, t.goodscode) ts";

            // ProductionLineID is passed as given; a null value leaves the production line
            // condition open.
            parameters.Add(new OracleParameter(":ProductionLineID", OracleDbType.Int32, se.ProductionLineID, ParameterDirection.Input));
            // An empty or null ProcedureIDS binds null, which disables the procedure filter. A
            // non-empty list is wrapped in commas so that instr matches whole IDs only. For
            // example, "3,15" becomes ",3,15,": procedure 15 searches for ",15," and matches,
            // while procedure 5 searches for ",5," and does not.
            if (string.IsNullOrEmpty(se.ProcedureIDS))
            {
                parameters.Add(new OracleParameter(":ProcedureIDS", OracleDbType.Varchar2, null, ParameterDirection.Input));
            }
            else
            {
                parameters.Add(new OracleParameter(":ProcedureIDS", OracleDbType.Varchar2, "," + se.ProcedureIDS + ",", ParameterDirection.Input));
            }
            parameters.Add(new OracleParameter(":GoodsTypeCode", OracleDbType.Varchar2, se.GoodsTypeCode, ParameterDirection.Input));
            parameters.Add(new OracleParameter(":GoodsCode", OracleDbType.Varchar2, se.GoodsCode, ParameterDirection.Input));
            // ResponProcedureIDS uses the same comma wrapping as ProcedureIDS. It is compared with
            // the responsible procedure taken from TP_PM_ResponProcedure.
            if (string.IsNullOrEmpty(se.ResponProcedureIDS))
            {
                parameters.Add(new OracleParameter(":ResponProcedureIDS", OracleDbType.Varchar2, null, ParameterDirection.Input));
            }
            else
            {
                parameters.Add(new OracleParameter(":ResponProcedureIDS", OracleDbType.Varchar2, "," + se.ResponProcedureIDS + ",", ParameterDirection.Input));
            }
            // ResponUserIDS is wrapped the same way and matched against the user IDs from
            // TP_PM_ScrapResponsible.
            if (string.IsNullOrEmpty(se.ResponUserIDS))
            {
                parameters.Add(new OracleParameter(":ResponUserIDS", OracleDbType.Varchar2, null, ParameterDirection.Input));
            }
            else
            {
                parameters.Add(new OracleParameter(":ResponUserIDS", OracleDbType.Varchar2, "," + se.ResponUserIDS + ",", ParameterDirection.Input));
            }
            parameters.Add(new OracleParameter(":CreatUser", OracleDbType.Varchar2, se.CreatUser, ParameterDirection.Input));
            parameters.Add(new OracleParameter(":AuditUser", OracleDbType.Varchar2, se.AuditUser, ParameterDirection.Input));
            // Date bounds are inclusive (>= and <=) and each side stands alone, so a start date
            // without an end filters from that date on. ScrapDate and CTime both bound
            // sp.CreateTime, so when both ranges are given a row must fall inside both.
            parameters.Add(new OracleParameter(":ScrapDateStart", OracleDbType.Date, se.ScrapDateStart, ParameterDirection.Input));
            parameters.Add(new OracleParameter(":ScrapDateEnd", OracleDbType.Date, se.ScrapDateEnd, ParameterDirection.Input));
            parameters.Add(new OracleParameter(":CTimeStart", OracleDbType.Date, se.CTimeStart, ParameterDirection.Input));
            parameters.Add(new OracleParameter(":CTimeEnd", OracleDbType.Date, se.CTimeEnd, ParameterDirection.Input));
            parameters.Add(new OracleParameter(":DTimeStart", OracleDbType.Date, se.DTimeStart, ParameterDirection.Input));
            parameters.Add(new OracleParameter(":DTimeEnd", OracleDbType.Date, se.DTimeEnd, ParameterDirection.Input));
            parameters.Add(new OracleParameter(":GTimeStart", OracleDbType.Date, se.GTimeStart, ParameterDirection.Input));
            parameters.Add(new OracleParameter(":GTimeEnd", OracleDbType.Date, se.GTimeEnd, ParameterDirection.Input));
            // The :AuditDate binds take their values from the AuditTime properties of the filter
            // object.
            parameters.Add(new OracleParameter(":AuditDateStart", OracleDbType.Date, se.AuditTimeStart, ParameterDirection.Input));
            parameters.Add(new OracleParameter(":AuditDateEnd", OracleDbType.Date, se.AuditTimeEnd, ParameterDirection.Input));
            // The parameter list now holds one entry for each distinct bind name in the returned
            // text, with AccountID first.
            return result;
        }


        /// <summary>
        /// 返修流出成坯数
        /// </summary>
        /// <param name="se">查询参数</param>
        public static ServiceResultEntity GetRPT030102IData(SUserInfo user, RPT030102_SE se)
        {
            //定义数据库连接
            IDBConnection myConn = null;
            // The connection is created inside try so that finally can close it whether the query
            // succeeds, returns nothing or throws. Any exception is rethrown to the caller.
            try
            {
                //创建数据库连接
                myConn = ClsDbFactory.CreateDBConnection(DataBaseType.Oracle, DataManager.ConnectionString);

                // The builder fills this list in the same call that produces the SQL text, so the
                // text and the list must be used together.
                List<OracleParameter> parameters = new List<OracleParameter>();
                StringBuilder strSql_findTotalRecord = new StringBuilder(GetRPT030102ISQL(user, se, ref parameters));

                // GetSqlResultToDt runs the detail query with the collected binds and returns its
                // rows as one DataTable.
                DataTable dt = myConn.GetSqlResultToDt(strSql_findTotalRecord.ToString(), parameters.ToArray());

                //创建返回对象
                ServiceResultEntity requestDataXmlResult = new ServiceResultEntity();

                // An empty result is reported as Lanlevo_DB_ERROR, the same status as a failed
                // query, so callers cannot tell "no matching rows" apart from an error by status
                // alone.
                if (dt == null || dt.Rows.Count == 0)
                {
                    requestDataXmlResult.Status = Constant.ServiceResultStatus.Lanlevo_DB_ERROR;
                    return requestDataXmlResult;
                }

                // On success the single result table is placed in a new DataSet assigned to Data;
                // Status is not assigned on this path.
                requestDataXmlResult.Data = new DataSet();
                requestDataXmlResult.Data.Tables.Add(dt);

                return requestDataXmlResult;
            }
            catch (Exception ex)
            {
                //返回异常信息
                throw ex;
            }
            finally
            {
                // Close runs only for a connection that was created and is still open. If
                // CreateDBConnection threw, myConn is still null and nothing is closed.
                if (myConn != null && myConn.ConnState == ConnectionState.Open)
                {
                    myConn.Close();
                }
            }
        }

        /// <summary>
        /// 返修流出成坯数SQL
        /// </summary>
        /// <param name="se">查询参数</param>
        /// <param name="parameters">SQL参数</param>
        private static string GetRPT030102ISQL(SUserInfo user, RPT030102_SE se, ref List<OracleParameter> parameters)
        {
            // The detail builder repeats the summary builder's base filters. It adds single-value
            // filters for goods, responsible procedure and responsible user.
            parameters.Add(new OracleParameter(":AccountID", OracleDbType.Int32, user.AccountID, ParameterDirection.Input));
            // Rows come per joined record, not per scrap product: rp and sr are joined only on
            // scrapproductid, so a product with one responsible procedure and two distinct
            // responsible users yields two rows. In sr, LISTAGG runs as an analytic function
            // partitioned by ScrapProductID, so each row of a product carries all its staff names
            // ordered by staff code. DISTINCT then removes the duplicate rows this creates. gt2 is
            // the goods type of the same account whose code equals the first six characters of the
            // item's type code; for example, '001002003' resolves to '001002'.
            string result = @"SELECT pline.productionlinename
      ,p.procedurename
      ,zp.procedurename         zrprocedurename
      ,sr.usercode              zrusercode
      ,sr.StaffNames            zrStaffNames
      ,gt2.goodstypecode        goodstypecode2
      ,gt2.goodstypename        goodstypename2
      ,gt.goodstypename
      ,g.goodscode
      ,g.GOODSMODEL
      ,sp.barcode
      ,sp.createtime            Scrapdate
      ,sp.Rreason
      ,sp.GroutingUserCode
      ,sp.GroutingLineCode
      ,sp.GroutingMouldCode
      ,sp.GroutingDate
      ,sp.GroutingNum
      ,cu.usercode              CreateUserCode
      ,au.usercode              AuditorCode
      ,sp.auditdate
      ,gdd.DeliverTime
      ,gdd.ISPUBLICBODY
      ,gdd.SPECIALREPAIRFLAG
      ,lg.logoname
      ,sp.CreateTime
      ,sp.Remarks
  FROM tp_pm_scrapproduct sp
  LEFT JOIN TP_PM_ResponProcedure rp
    ON rp.scrapproductid = sp.scrapproductid
  LEFT JOIN (SELECT DISTINCT t.ScrapProductID
                            ,t.ResponProcedureID
                            ,t.userid
                            ,t.usercode
                            ,LISTAGG(to_char(s.StaffName), ',') WITHIN GROUP(ORDER BY s.staffcode) over(partition by t.ScrapProductID)  AS StaffNames
               FROM TP_PM_ScrapResponsible t
          LEFT JOIN TP_HR_Staff s 
                 ON s.StaffID = t.StaffID 
 ) sr
    ON sr.scrapproductid = sp.scrapproductid
                  LEFT JOIN TP_PM_GroutingDailyDetail gdd
                    ON sp.barcode = gdd.barcode
                  LEFT JOIN TP_mst_logo lg
                    ON lg.logoid = gdd.logoid
  LEFT JOIN tp_pc_productionline pline
    ON pline.productionlineid = sp.productionlineid
  LEFT JOIN tp_pc_procedure p
    ON p.procedureid = sp.procedureid
  LEFT JOIN tp_pc_procedure zp
    ON zp.procedureid = rp.procedureid
  LEFT JOIN tp_mst_user cu
    ON cu.userid = sp.createuserid
  LEFT JOIN tp_mst_user au
    ON au.userid = sp.auditor
  LEFT JOIN tp_mst_goods g
    ON g.goodsid = sp.goodsid
  LEFT JOIN tp_mst_goodstype gt
    ON gt.goodstypeid = g.goodstypeid
  LEFT JOIN tp_mst_goodstype gt2
    ON gt2.accountid = gt.accountid
   AND gt2.goodstypecode = substr(gt.goodstypecode, 1, 6)
 WHERE sp.valueflag = '1'
   AND sp.AuditStatus = '1'
   AND sp.accountid = :accountid
";
            // The level filter matches the summary builder: GoodsLevelTypeID 8 and 9 with
            // SpecialRepairFlag, 8 alone without it. The trailing newline ends the inline --
            // comment.
            result += se.SpecialRepairFlag ? "   AND sp.GoodsLevelTypeID in (8,9) -- 8损坯、9干补\n" : "   AND sp.GoodsLevelTypeID = 8 -- 8损坯、9干补\n";
            // Without ReFireFlag, rows with IsReFire '6' are excluded; with it, no IsReFire
            // condition is added.
            result += se.ReFireFlag ? "  " : @"                   AND sp.IsReFire <> '6'
";
            // Beyond the summary builder's filters, this tail adds exact-match GoodsID,
            // ResponProcedureID and ResponUserID filters plus the :RPF and :RUF switches. With
            // :RPF 0 only rows lacking a responsible procedure pass, and with :RUF 0 only rows
            // lacking a responsible user. A value of 1 leaves those columns to the exact-match
            // filters. Rows are ordered by line name, then procedure display number (-1 when no
            // procedure matched), then barcode.
            result += @"                   AND sp.ScrapType = '0'
   AND (:ProductionLineID IS NULL OR
       sp.ProductionLineID = :ProductionLineID)
   AND (:GoodsTypeCode IS NULL OR
       instr(gt.goodstypecode, :GoodsTypeCode) = 1)
   AND (:GoodsCode IS NULL OR instr(g.GoodsCode, :GoodsCode) > 0)
   AND (:ProcedureIDS IS NULL OR
       instr(:ProcedureIDS, ',' || sp.ProcedureID || ',') > 0)
   AND (:ResponProcedureIDS IS NULL OR
       instr(:ResponProcedureIDS, ',' || rp.ProcedureID || ',') > 0)
   AND (:ResponUserIDS IS NULL OR
       instr(:ResponUserIDS, ',' || sr.userid || ',') > 0)
   AND (:ScrapDateStart IS NULL OR sp.CreateTime >= :ScrapDateStart)
   AND (:ScrapDateEnd IS NULL OR sp.CreateTime <= :ScrapDateEnd)
   AND (:AuditDateStart IS NULL OR sp.AuditDate >= :AuditDateStart)
   AND (:AuditDateEnd IS NULL OR sp.AuditDate <= :AuditDateEnd)
                   AND (:CTimeStart IS NULL OR
                       sp.CreateTime >= :CTimeStart)
                   AND (:CTimeEnd IS NULL OR
                       sp.CreateTime <= :CTimeEnd)
                   AND (:DTimeStart IS NULL OR
                       gdd.DeliverTime >= :DTimeStart)
                   AND (:DTimeEnd IS NULL OR
                       gdd.DeliverTime <= :DTimeEnd)
                   AND (:GTimeStart IS NULL OR
                       gdd.GroutingDate >= :GTimeStart)
                   AND (:GTimeEnd IS NULL OR
                       gdd.GroutingDate <= :GTimeEnd)
   AND (:CreatUser IS NULL OR instr(cu.UserCode, :CreatUser) > 0)
   AND (:AuditUser IS NULL OR instr(au.UserCode, :AuditUser) > 0)
   AND (:GoodsID IS NULL OR sp.goodsid = :GoodsID)
   AND (:ResponProcedureID IS NULL OR rp.procedureid = :ResponProcedureID)
   AND (:ResponUserID IS NULL OR sr.userid = :ResponUserID)
   AND (:RPF = 1 OR rp.procedureid is null)
   AND (:RUF = 1 OR sr.userid is null)
 ORDER BY pline.productionlinename, nvl(zp.displayno, -1), sp.barcode";

            // ProductionLineID and ProcedureIDS are handled as in the summary builder, including
            // the comma wrapping of the ID list.
            parameters.Add(new OracleParameter(":productionlineid", OracleDbType.Int32, se.ProductionLineID, ParameterDirection.Input));
            if (string.IsNullOrEmpty(se.ProcedureIDS))
            {
                parameters.Add(new OracleParameter(":procedureids", OracleDbType.Varchar2, null, ParameterDirection.Input));
            }
            else
            {
                parameters.Add(new OracleParameter(":procedureids", OracleDbType.Varchar2, "," + se.ProcedureIDS + ",", ParameterDirection.Input));
            }
            parameters.Add(new OracleParameter(":GoodsTypeCode", OracleDbType.Varchar2, se.GoodsTypeCode, ParameterDirection.Input));
            parameters.Add(new OracleParameter(":GoodsCode", OracleDbType.Varchar2, se.GoodsCode, ParameterDirection.Input));
            if (string.IsNullOrEmpty(se.ResponProcedureIDS))
            {
                parameters.Add(new OracleParameter(":ResponProcedureIDS", OracleDbType.Varchar2, null, ParameterDirection.Input));
            }
            else
            {
                parameters.Add(new OracleParameter(":ResponProcedureIDS", OracleDbType.Varchar2, "," + se.ResponProcedureIDS + ",", ParameterDirection.Input));
            }
            if (string.IsNullOrEmpty(se.ResponUserIDS))
            {
                parameters.Add(new OracleParameter(":ResponUserIDS", OracleDbType.Varchar2, null, ParameterDirection.Input));
            }
            else
            {
                parameters.Add(new OracleParameter(":ResponUserIDS", OracleDbType.Varchar2, "," + se.ResponUserIDS + ",", ParameterDirection.Input));
            }
            parameters.Add(new OracleParameter(":CreatUser", OracleDbType.Varchar2, se.CreatUser, ParameterDirection.Input));
            parameters.Add(new OracleParameter(":AuditUser", OracleDbType.Varchar2, se.AuditUser, ParameterDirection.Input));
            // The date binds match the summary builder; ScrapDate and CTime again both restrict
            // sp.CreateTime.
            parameters.Add(new OracleParameter(":ScrapDateStart", OracleDbType.Date, se.ScrapDateStart, ParameterDirection.Input));
            parameters.Add(new OracleParameter(":ScrapDateEnd", OracleDbType.Date, se.ScrapDateEnd, ParameterDirection.Input));
            parameters.Add(new OracleParameter(":AuditDateStart", OracleDbType.Date, se.AuditTimeStart, ParameterDirection.Input));
            parameters.Add(new OracleParameter(":AuditDateEnd", OracleDbType.Date, se.AuditTimeEnd, ParameterDirection.Input));
            parameters.Add(new OracleParameter(":CTimeStart", OracleDbType.Date, se.CTimeStart, ParameterDirection.Input));
            parameters.Add(new OracleParameter(":CTimeEnd", OracleDbType.Date, se.CTimeEnd, ParameterDirection.Input));
            parameters.Add(new OracleParameter(":DTimeStart", OracleDbType.Date, se.DTimeStart, ParameterDirection.Input));
            parameters.Add(new OracleParameter(":DTimeEnd", OracleDbType.Date, se.DTimeEnd, ParameterDirection.Input));
            parameters.Add(new OracleParameter(":GTimeStart", OracleDbType.Date, se.GTimeStart, ParameterDirection.Input));
            parameters.Add(new OracleParameter(":GTimeEnd", OracleDbType.Date, se.GTimeEnd, ParameterDirection.Input));
            // A null GoodsID disables the exact goods filter.
            parameters.Add(new OracleParameter(":GoodsID", OracleDbType.Int32, se.GoodsID, ParameterDirection.Input));
            // Only the exact empty string selects RPF 0, which keeps only scrap rows without a
            // responsible procedure. Any other value, null included, sets RPF 1 and binds the
            // value as the exact procedure, where null leaves the procedure unfiltered. For
            // example, "" lists rows with no procedure assigned, while "12" lists rows whose
            // responsible procedure is 12.
            if (se.ResponProcedureID == "")
            {
                parameters.Add(new OracleParameter(":RPF", OracleDbType.Int32, 0, ParameterDirection.Input));
                parameters.Add(new OracleParameter(":ResponProcedureID", OracleDbType.Int32, null, ParameterDirection.Input));
            }
            else
            {
                parameters.Add(new OracleParameter(":RPF", OracleDbType.Int32, 1, ParameterDirection.Input));
                parameters.Add(new OracleParameter(":ResponProcedureID", OracleDbType.Int32, se.ResponProcedureID, ParameterDirection.Input));
            }
            // ResponUserID follows the same rule through RUF: the empty string keeps only rows
            // with no responsible user, a user ID keeps only that user, and null applies no user
            // restriction.
            if (se.ResponUserID == "")
            {
                parameters.Add(new OracleParameter(":RUF", OracleDbType.Int32, 0, ParameterDirection.Input));
                parameters.Add(new OracleParameter(":ResponUserID", OracleDbType.Int32, null, ParameterDirection.Input));
            }
            else
            {
                parameters.Add(new OracleParameter(":RUF", OracleDbType.Int32, 1, ParameterDirection.Input));
                parameters.Add(new OracleParameter(":ResponUserID", OracleDbType.Int32, se.ResponUserID, ParameterDirection.Input));
            }
            // The returned text and the filled list must be passed together to the query call.
            return result;
        }

        /// <summary>
        /// 大件坯检查日台账
        /// </summary>
        /// <param name="se">查询参数</param>
        public static ServiceResultEntity GetRPT030103SData(SUserInfo user, RPT030103_SE se)
        {
            //定义数据库连接
            IDBConnection myConn = null;
            // Follows the same connect, query, wrap and close sequence as GetRPT030102IData, with
            // the SQL and binds coming from GetRPT030103SSQL.
            try
            {
                //创建数据库连接
                myConn = ClsDbFactory.CreateDBConnection(DataBaseType.Oracle, DataManager.ConnectionString);

                List<OracleParameter> parameters = new List<OracleParameter>();
                // The builder returns the SQL text and fills parameters in the same call; the text
                // is used directly, without a StringBuilder.
                string strSql_findTotalRecord = GetRPT030103SSQL(user, se, ref parameters);

                // The query runs with every bind the builder added, converted to an array.
                DataTable dt = myConn.GetSqlResultToDt(strSql_findTotalRecord, parameters.ToArray());

                //创建返回对象
                ServiceResultEntity requestDataXmlResult = new ServiceResultEntity();

                // As in the 0102 detail method, zero rows is returned as Lanlevo_DB_ERROR rather
                // than as an empty table.
                if (dt == null || dt.Rows.Count == 0)
                {
                    requestDataXmlResult.Status = Constant.ServiceResultStatus.Lanlevo_DB_ERROR;
                    return requestDataXmlResult;
                }

                // A non-empty result is returned as the only table of a new DataSet.
                requestDataXmlResult.Data = new DataSet();
                requestDataXmlResult.Data.Tables.Add(dt);

                return requestDataXmlResult;
            }
            catch (Exception ex)
            {
                //返回异常信息
                throw ex;
            }
            finally
            {
                // The connection is closed only when it was created and is still open, whatever
                // the outcome of the query.
                if (myConn != null && myConn.ConnState == ConnectionState.Open)
                {
                    myConn.Close();
                }
            }
        }
    }
}
