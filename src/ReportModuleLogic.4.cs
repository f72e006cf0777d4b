/*
 * Serves three report queries against Oracle on a shared partial class. Each public method opens a
 * connection from the factory, builds SQL with bind parameters, and runs it through
 * GetSqlResultToDt. A non-empty table comes back as the only table of a new DataSet in a
 * ServiceResultEntity; an empty or null table sets the NoData status instead. Errors propagate to
 * the caller, and the finally block closes the connection if it is open. The part-status report
 * uses one fixed query with null-tolerant filters, the logo-change report appends optional filters
 * to a base query, and the casting report assembles a two-branch union that is rolled up with
 * grouping sets.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using Brisalin.LANLEVO.PRD.Basics.DataAccess;
using Brisalin.LANLEVO.PRD.Service.DataModels;
using Brisalin.LANLEVO.PRD.WCF.DataModels;
using Oracle.DataAccess.Client;

namespace Brisalin.LANLEVO.PRD.Service.ReportModuleLogic
{
    public partial class ReportModuleLogic
    {
        /// <summary>
        /// 取得制件状态明细数据
        /// </summary>
        public static ServiceResultEntity GetRPT010403SData(SUserInfo user, RPT010403_SE se)
        {
            // Declared outside the try so the finally block can reach it; it stays null if the
            // factory call throws, which the null check in finally allows for.
            IDBConnection dAccess = null;
            try
            {
                dAccess = ClsDbFactory.CreateDBConnection(DataBaseType.Oracle, DataManager.ConnectionString);
                List<OracleParameter> paramList = new List<OracleParameter>();
                // Production records and scrap reports are merged by UNION ALL, so both branches
                // must list the same number of columns in the same order. Each optional filter has
                // the form ":X IS NULL OR ...", so a null search field switches that filter off.
                // GoodsTypeCode is a prefix match (instr = 1): '0102' matches type code '010203'
                // but not '020102'. GoodsCode and BarCode are substring matches (instr > 0). gt2
                // is the type whose code equals the first six characters of the item's type code.
                // The outer ORDER BY interleaves both kinds of row by barcode, then by creation
                // time.
                string sql = @"SELECT *
  FROM (SELECT pd.barcode
              ,gt2.goodstypename as goodstypename2
              ,gt.goodstypename
              ,g.goodscode
              ,PD.ProductionLineName
              ,to_char(p.ProcedureName) AS ProcedureName
              ,op.organizationfullname AS porgname
              ,pd.CreateTime
              ,PD.UserCode
              ,cu.Usercode AS CreateUsercode
              ,cu.Username AS CreateUserName
              ,co.organizationfullname corgname
              , CASE
                  WHEN PD.valueflag = '0' AND PD.ProcedureModel = '1' THEN
                   '撤销(['|| to_char(bu.usercode) || ']' || to_char(bu.username) || ' ' ||
                   to_char(PD.Backouttime, 'yyyy-mm-dd hh24:mi:ss') || ')'
                  WHEN PD.valueflag = '0' AND PD.ProcedureModel = '2' THEN
                   to_char(GL.GOODSLEVELNAME) || '(被修改)'
                  ELSE
                   to_char(GL.GOODSLEVELNAME)
                END || CASE
                  WHEN pd.modeltype = 1 THEN
                   '[' || to_char(pd.kilncarcode) || ']'
                  ELSE
                   ''
                END GOODSLEVELNAME
     ,gdd.glazingroom          FROM TP_PM_ProductionData PD
         INNER JOIN tp_pc_procedure p
            ON p.procedureid = pd.procedureid
          LEFT JOIN tp_mst_goods g
            ON g.goodsid = pd.goodsid
 LEFT JOIN TP_PM_GroutingDailyDetail gdd
    ON gdd.Groutingdailydetailid = pd.Groutingdailydetailid
          LEFT JOIN tp_mst_goodstype gt
            ON gt.goodstypeid = g.goodstypeid
          LEFT JOIN tp_mst_goodstype gt2
            ON gt2.goodstypecode = substr(gt.goodstypecode, 1, 6)
           AND gt2.AccountID = :AccountID
         INNER JOIN tp_mst_organization op
            ON op.organizationid = p.organizationid
         INNER JOIN tp_mst_user cu
            ON cu.userid = PD.Createuserid
         INNER JOIN tp_mst_organization co
            ON co.organizationid = cu.organizationid
          LEFT JOIN tp_mst_user bu
            ON bu.userid = PD.Backoutuserid
          LEFT JOIN tp_mst_goodslevel GL
            ON GL.GOODSLEVELID = PD.GOODSLEVELID
           AND gl.AccountID = :AccountID
         WHERE PD.AccountID = :AccountID
           AND PD.Createtime >= :CreatetimeBegin
           AND PD.Createtime <= :CreatetimeEnd
           AND (:ProductionLineID IS NULL OR
               pd.productionlineid = :ProductionLineID)
           AND (:GoodsTypeCode IS NULL OR
               instr(gt.goodstypecode, :GoodsTypeCode) = 1)
           AND (:GoodsCode IS NULL OR instr(g.GoodsCode, :GoodsCode) > 0)
           AND (:BarCode IS NULL OR instr(pd.BarCode, :BarCode) > 0)
        UNION ALL
        -- 报损
        SELECT sp.barcode
              ,gt2.goodstypename as goodstypename2
              ,gt.goodstypename
              ,g.goodscode
              ,sp.productionlinename
              ,'损坯-完成工序【' || to_char(p.procedurename) || '】-责任工序【' || CASE
                 WHEN rpp.procedureid IS NOT NULL THEN
                  to_char(rpp.procedurename)
                 ELSE
                  '无'
               END || '】-责任工号【[' || to_char(sruser.usercode) || ']' ||
               to_char(sruser.Username) || '】-原因【' ||
               to_char(sp.rreason) || '】' AS procedurename              ,NULL AS porgname
              ,sp.Createtime
              ,NULL AS Usercode
              ,u.Usercode AS CreateUsercode
              ,U.Username AS CreateUserName
              ,co.organizationfullname corgname
              ,to_char(A.AUDITSTATUSNAME) || CASE
                 WHEN Length(AU.usercode) > 0 THEN
                  '(['|| to_char(AU.usercode) || ']' || to_char(AU.Username) || ' ' ||
                  to_char(sp.AuditDate, 'yyyy-mm-dd hh24:mi:ss') || ')'
                 ELSE
                  ''
               END || CASE
                 WHEN sp.valueflag = '0' THEN
                  '-撤销(['|| to_char(uu.usercode) || ']' || to_char(uu.username) || ' ' ||
                  to_char(sp.updatetime, 'yyyy-mm-dd hh24:mi:ss') || ')'
                 ELSE
                  ''
               END AS GOODSLEVELNAME
               ,null glazingroom
          FROM tp_pm_scrapproduct sp
          LEFT JOIN tp_mst_goods g
            ON g.goodsid = sp.goodsid
          LEFT JOIN tp_mst_goodstype gt
            ON gt.goodstypeid = g.goodstypeid
          LEFT JOIN tp_mst_goodstype gt2
            ON gt2.goodstypecode = substr(gt.goodstypecode, 1, 6)
           AND gt2.AccountID = :AccountID
         INNER JOIN tp_pc_procedure p
            ON p.procedureid = sp.procedureid
        --inner join tp_mst_organization op
        --   on op.organizationid = p.organizationid
         INNER JOIN tp_mst_user U
            ON U.userid = sp.CREATEUSERID
         INNER JOIN tp_mst_organization co
            ON co.organizationid = u.organizationid
         INNER JOIN tp_mst_user uu
            ON uu.userid = sp.Updateuserid
         INNER JOIN tp_sys_AuditStatus A
            ON A.AuditStatusid = sp.AuditStatus
          LEFT JOIN tp_mst_user AU
            ON au.userid = sp.auditor
          LEFT JOIN TP_PM_ResponProcedure rp
            ON rp.scrapproductid = sp.scrapproductid
          LEFT JOIN tp_pc_procedure rpp
            ON rpp.procedureid = rp.procedureid
          LEFT JOIN (SELECT DISTINCT sr.scrapproductid, sr.userid
                      FROM TP_PM_ScrapResponsible sr
                     WHERE sr.AccountID = :AccountID
                    -- 编辑后 时间不一致
                    --AND sr.Createtime >= :CreatetimeBegin
                    --AND sr.Createtime <= :CreatetimeEnd
                    ) sru
            ON sru.scrapproductid = sp.scrapproductid
          LEFT JOIN tp_mst_user sruser
            ON sruser.userid = sru.userid         WHERE (sp.goodsleveltypeid = 8 OR sp.goodsleveltypeid = 9)
           AND sp.scraptype = '0'
           AND sp.AccountID = :AccountID
           AND sp.Createtime >= :CreatetimeBegin
           AND sp.Createtime <= :CreatetimeEnd
           AND (:ProductionLineID IS NULL OR
               sp.productionlineid = :ProductionLineID)
           AND (:GoodsTypeCode IS NULL OR
               instr(gt.goodstypecode, :GoodsTypeCode) = 1)
           AND (:BarCode IS NULL OR instr(sp.BarCode, :BarCode) > 0)
           AND (:GoodsCode IS NULL OR instr(g.GoodsCode, :GoodsCode) > 0)) t
 ORDER BY t.barcode, t.Createtime";
                // Each name is registered once, even though the SQL refers to most of them several
                // times across both union branches.
                paramList.Add(new OracleParameter(":AccountID", OracleDbType.Int32, user.AccountID, ParameterDirection.Input));
                paramList.Add(new OracleParameter(":BarCode", OracleDbType.NVarchar2, se.Barcode, ParameterDirection.Input));
                paramList.Add(new OracleParameter(":ProductionLineID", OracleDbType.Int32, se.ProductionLineID, ParameterDirection.Input));
                paramList.Add(new OracleParameter(":GoodsTypeCode", OracleDbType.NVarchar2, se.GoodsTypeCode, ParameterDirection.Input));
                paramList.Add(new OracleParameter(":GoodsCode", OracleDbType.NVarchar2, se.GoodsCode, ParameterDirection.Input));
                // The two time bounds have no IS NULL guard in the SQL, and both ends are
                // inclusive. A null bound makes the comparison unknown for every row, so the query
                // returns nothing and the method reports NoData.
                paramList.Add(new OracleParameter(":CreatetimeBegin", OracleDbType.Date, se.CreateTimeStart, ParameterDirection.Input));
                paramList.Add(new OracleParameter(":CreatetimeEnd", OracleDbType.Date, se.CreateTimeEnd, ParameterDirection.Input));

                // The whole result is loaded into a single DataTable before the status is decided.
                DataTable dt = dAccess.GetSqlResultToDt(sql, paramList.ToArray());

                ServiceResultEntity Result = new ServiceResultEntity();
                // An empty result is reported through NoData with no Data, never as an
                // empty table.
                if (dt == null || dt.Rows.Count == 0)
                {
                    Result.Status = Basics.BaseResources.Constant.ServiceResultStatus.NoData;
                    return Result;
                }

                // Callers find the rows in the DataSet's first and only table.
                Result.Data = new DataSet();
                Result.Data.Tables.Add(dt);

                return Result;
            }
            catch (Exception ex)
            {
                // Any failure goes to the caller, and the finally block runs before it leaves.
                throw ex;
            }
            finally
            {
                // The close is skipped when the connection was never created or is no longer open.
                if (dAccess != null && dAccess.ConnState == ConnectionState.Open)
                {
                    dAccess.Close();
                }
            }
        }

        /// <summary>
        /// 取得Logo转换跟踪表数据
        /// </summary>
        public static ServiceResultEntity GetRPT010302SData(SUserInfo user, RPT010302_SE se)
        {
            IDBConnection dAccess = null;
            try
            {
                dAccess = ClsDbFactory.CreateDBConnection(DataBaseType.Oracle, DataManager.ConnectionString);
                List<OracleParameter> paramList = new List<OracleParameter>();
                // The base SQL ends with the AccountID condition, so every optional filter is
                // appended as an extra "and" clause after it.
                StringBuilder strsb = new StringBuilder(GetRPT010302SSQL());
                // Bound unconditionally because the base SQL always refers to :AccountID.
                paramList.Add(new OracleParameter(":AccountID", OracleDbType.Int32, user.AccountID, ParameterDirection.Input));
                // With a null search entity, only the account filter applies and every change
                // record of the account is returned.
                if(se!=null)
                {
                    // The two time bounds are independent. Giving only the begin time leaves the
                    // range open at the end, and giving only the end time leaves it open at the
                    // start.
                    if(se.createTimeBegin.HasValue)
                    {
                        strsb.Append("  and lcr.CreateTime>= :CreateTimeBegin ");
                        paramList.Add(new OracleParameter(":CreateTimeBegin", OracleDbType.Date, se.createTimeBegin.Value, ParameterDirection.Input));
                    }
                    if(se.createTimeEnd.HasValue)
                    {
                        strsb.Append("  and lcr.CreateTime<= :CreateTimeEnd ");
                        paramList.Add(new OracleParameter(":CreateTimeEnd", OracleDbType.Date, se.createTimeEnd.Value, ParameterDirection.Input));
                    }
                    // Substring match on the barcode, so '123' also matches 'A1234'. A null or
                    // empty barcode adds no clause and no parameter.
                    if (!string.IsNullOrEmpty(se.Barcode))
                    {
                        strsb.Append(" and (instr(lcr.BARCODE,:Barcode)>0 )");
                        paramList.Add(new OracleParameter(":Barcode", OracleDbType.NVarchar2, se.Barcode, ParameterDirection.Input));
                    }
                }
                // Must be appended after every filter; a condition added later would follow ORDER
                // BY and make the statement invalid.
                strsb.Append(" ORDER BY lcr.CREATETIME ");

                DataTable dt = dAccess.GetSqlResultToDt(strsb.ToString(), paramList.ToArray());

                ServiceResultEntity Result = new ServiceResultEntity();
                if (dt == null || dt.Rows.Count == 0)
                {
                    Result.Status = Basics.BaseResources.Constant.ServiceResultStatus.NoData;
                    return Result;
                }

                Result.Data = new DataSet();
                Result.Data.Tables.Add(dt);

                return Result;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (dAccess != null && dAccess.ConnState == ConnectionState.Open)
                {
                    dAccess.Close();
                }
            }
        }
        /// <summary>
        /// sql
        /// </summary>
        private static string GetRPT010302SSQL()
        {
            // Each logo is shown as Name[Code]. Because Oracle concatenation skips NULL, a missing
            // code yields "Name[]", and REPLACE strips the "[]" so only "Name" remains. For
            // example, name A and code 01 give "A[01]", while name A with no code gives "A". Every
            // join is LEFT, so a change record still appears when its grouting detail, procedure,
            // user or logo row is missing. Grouting details are matched by barcode, so a barcode
            // with several detail rows yields one output line per detail row.
            var str = @"SELECT lcr.BarCode
      ,REPLACE((oldlogo.Logoname || '[' || oldlogo.Logocode || ']'),
               '[]',
               '') AS oldLogoCodeName
      ,REPLACE((newlogo.Logoname || '[' || newlogo.Logocode || ']'),
               '[]',
               '') AS newLogoCodeName
      ,lcr.Createtime
      ,gdd.GroutingLineCode
      ,gdd.GroutingLineName
      ,gdd.GroutingDate
      ,gdd.GroutingMouldCode
      ,gdd.MouldCode
      ,gdd.UserCode GroutingUserCode
      ,gdd.GroutingCount
      ,gdd.GoodsCode
      ,gdd.GoodsName
      ,p.PROCEDURECODE
      ,p.PROCEDURENAME
      ,u.USERCode
      ,u.USERNAME
  FROM TP_PM_LogoChangedRecord lcr
  LEFT JOIN TP_PM_GROUTINGDAILYDETAIL gdd
    ON lcr.barcode = gdd.Barcode
  LEFT JOIN TP_PC_PROCEDURE p
    ON lcr.Procedureid = p.PROCEDUREID
  LEFT JOIN TP_MST_USER u
    ON lcr.CreateUserID = u.USERID
  LEFT JOIN TP_MST_logo oldlogo
    ON lcr.oldlogoid = oldlogo.logoid
  LEFT JOIN TP_MST_logo newlogo
    ON lcr.newlogoid = newlogo.logoid
 WHERE lcr.ACCOUNTID = :AccountID";
            return str;
        }

        public static ServiceResultEntity GetRPT040101SData(SUserInfo user, RPT040101_SE se)
        {
            IDBConnection dAccess = null;
            try
            {
                dAccess = ClsDbFactory.CreateDBConnection(DataBaseType.Oracle, DataManager.ConnectionString);
                List<OracleParameter> paramList = new List<OracleParameter>();                

                paramList.Add(new OracleParameter(":AccountID", OracleDbType.Int32, user.AccountID, ParameterDirection.Input));
                // sqlWhere stays null unless a date pair is given. It holds the casting-branch
                // date clause and later decides whether the delivery branch gets its DeliverTime
                // clause. strb collects the non-date filters that are appended to both union
                // branches.
                string sqlWhere = null;
                StringBuilder strb = new StringBuilder();

                if (se != null)
                {
                    if (!string.IsNullOrEmpty(se.GroutingLineIDS))
                    {
                        // The comma-separated ID list and the row's ID are both wrapped in commas
                        // so only whole IDs match. For example, list "3,12" becomes ",3,12,",
                        // which contains ",12," but not ",1,", so ID 1 is excluded even though "1"
                        // occurs inside "12".
                        strb.Append("      AND instr(',' || :GroutingLineIDS ||',',','||gdd.GroutingLineId||',')>0 ");
                        paramList.Add(new OracleParameter(":GroutingLineIDS", OracleDbType.NVarchar2, se.GroutingLineIDS, ParameterDirection.Input));
                    }
                    if (!string.IsNullOrEmpty(se.UserIDS))
                    {
                        strb.Append("      AND instr(',' || :UserIDS ||',',','||gdd.UserId||',')>0 ");
                        paramList.Add(new OracleParameter(":UserIDS", OracleDbType.NVarchar2, se.UserIDS, ParameterDirection.Input));
                    }
                    if (!string.IsNullOrEmpty(se.GoodsTypeIDS))
                    {
                        // The value is not treated as a list here; it is matched as a prefix of
                        // the goods type code.
                        strb.Append("      AND instr(gt.GOODSTYPECode,:GoodsTypeIDS)=1");
                        paramList.Add(new OracleParameter(":GoodsTypeIDS", OracleDbType.NVarchar2, se.GoodsTypeIDS, ParameterDirection.Input));
                    }
                    if (!String.IsNullOrEmpty(se.GoodsIDS))
                    {
                        strb.Append("      AND instr(',' || :GoodsIDS ||',',','||gdd.GoodsId||',')>0 ");
                        paramList.Add(new OracleParameter(":GoodsIDS", OracleDbType.NVarchar2, se.GoodsIDS, ParameterDirection.Input));
                    }
                    // The grouting-date pair takes precedence over the creation-time pair; only
                    // the start value is tested before both ends are read.
                    if (se.GroutingDateStart != null)
                    {
                        sqlWhere = @" and gdd.groutingdate >= :groutingDateStart  
 and gdd.groutingdate <= :groutingDateEnd  
";
                        paramList.Add(new OracleParameter(":groutingDateStart", OracleDbType.Date, se.GroutingDateStart.Value, ParameterDirection.Input));
                        paramList.Add(new OracleParameter(":groutingDateEnd", OracleDbType.Date, se.GroutingDateEnd.Value, ParameterDirection.Input));

                        // The delivery window is the casting window moved by DateDifference days.
                        // For example, casting days D to D+6 with DateDifference 2 count
                        // deliveries from D+2 to D+8. The delivery branch references these two
                        // parameters whenever a date range is set, so they are added alongside it.
                        paramList.Add(new OracleParameter(":DeliverTimeStart", OracleDbType.Date, se.GroutingDateStart.Value.AddDays(se.DateDifference), ParameterDirection.Input));
                        paramList.Add(new OracleParameter(":DeliverTimeEnd", OracleDbType.Date, se.GroutingDateEnd.Value.AddDays(se.DateDifference), ParameterDirection.Input));
                    }
                    else if (se.GCTimeBegin != null)
                    {
                        // This pair filters on the detail's creation time but binds the same
                        // parameter names as the grouting-date pair, so the rest of the SQL is the
                        // same for both choices.
                        sqlWhere = @" and gdd.createtime >= :groutingDateStart  
 and gdd.createtime <= :groutingDateEnd  
";
                        paramList.Add(new OracleParameter(":groutingDateStart", OracleDbType.Date, se.GCTimeBegin.Value, ParameterDirection.Input));
                        paramList.Add(new OracleParameter(":groutingDateEnd", OracleDbType.Date, se.GCTimeEnd.Value, ParameterDirection.Input));

                        // .Date drops the time of day here, so the delivery window runs from
                        // midnight of its first day to the end of its last day, while the casting
                        // window above keeps the exact CreateTime bounds.
                        paramList.Add(new OracleParameter(":DeliverTimeStart", OracleDbType.Date, se.GCTimeBegin.Value.Date.AddDays(se.DateDifference), ParameterDirection.Input));
                        paramList.Add(new OracleParameter(":DeliverTimeEnd", OracleDbType.Date, se.GCTimeEnd.Value.Date.AddDays(se.DateDifference + 1).AddSeconds(-1), ParameterDirection.Input));
                    }
                }
                    
                // The inner union yields one row per detail in each branch, with 0/1 counts. The
                // casting branch counts GroutingFlag '1' as cast, and as stripped when ScrapFlag
                // is also '0'. The delivery branch counts deliverflag '1'. The middle query sums
                // per user, goods, line and other attributes. The outer grouping sets then add
                // rows per user and goods, per user, and a grand total. Each decode guards against
                // division by zero; for example, 200 cast and 150 stripped give GSPercent 75.00%.
                var sql = @"select decode(gid, 7, '总计', 3, '合计['|| gddata.usercode ||']', gddata.usercode) usercode,
       decode(gid, 1, '小计['|| gddata.goodscode ||']', 0, gddata.goodscode, '--') goodscode,
       decode(gid, 0, gddata.goodstypename, '--') goodstypename,
       decode(gid, 0, gddata.goodsspecification, '--') goodsspecification,
       decode(gid, 0, gddata.GlazeType, '--') GlazeType,
       decode(gid, 0, gddata.groutinglinecode, '--') groutinglinecode,
       decode(gid, 0, to_char(gddata.MouldQuantity), '--') MouldQuantity,
       gddata.GroutingNum,
       gddata.StrippingNum,
       gddata.DeliverNum,
       decode(gddata.GroutingNum,
              0,
              '0.00%',
              to_char((gddata.StrippingNum / gddata.GroutingNum) * 100,
                      '9,990.00') || '%') GSPercent, -- 注成比,
       decode(gddata.GroutingNum,
              0,
              '0.00%',
              to_char((gddata.DeliverNum / gddata.GroutingNum) * 100,
                      '9,990.00') || '%') GDPercent, -- 注交比,
       decode(gddata.StrippingNum,
              0,
              '0.00%',
              to_char((gddata.DeliverNum / gddata.StrippingNum) * 100,
                      '9,990.00') || '%') SDPercent -- 成交比,
  from (select grouping_id(gdd.flag,gdd.usercode, gdd.goodscode, gdd.groutinglinecode) gid,
               gdd.usercode,
               gdd.goodscode,
               gdd.goodstypename,
               gdd.goodsspecification,
               gdd.GlazeType,
               gdd.groutinglinecode,
               gdd.MouldQuantity,
               sum(gdd.GroutingNum) GroutingNum,
               sum(gdd.StrippingNum) StrippingNum,
               sum(gdd.DeliverNum) DeliverNum
          from (select 1 flag,
               gddgroup.usercode,
               gddgroup.goodscode,
               gddgroup.goodstypename,
               gddgroup.goodsspecification,
               gddgroup.GlazeType,
               gddgroup.groutinglinecode,
               gddgroup.MouldQuantity,
               sum(gddgroup.GroutingNum) GroutingNum,
               sum(gddgroup.StrippingNum) StrippingNum,
               sum(gddgroup.DeliverNum) DeliverNum
          from (select --gdd.groutingdailydetailid,
                 gd.groutinglinecode,
                 gt.goodstypename,
                 g.goodscode,
                 g.goodsspecification,
                 dd.dictionaryvalue GlazeType,
";
                    // IsMonitor switches the user column to the monitor's name from the daily
                    // header, so rows group by monitor rather than by the operator on the detail.
                    // Both branches check the same flag, so their union rows line up in the same
                    // column. When no monitor is joined, the name is null and those rows group
                    // together under a null user.
                    if (se != null && se.IsMonitor)
                    {
                        sql = sql +
@"               mu.username usercode,
";
                    }
                    else
                    {
                        sql = sql +
                    @"                 gdd.usercode,
";
                    }

                    sql = sql + @"                 gd.MouldQuantity,
                 decode(gdd.GroutingFlag, '1', 1, 0) GroutingNum,
                 case
                   when gdd.GroutingFlag = '1' and gdd.ScrapFlag = '0' then
                    1
                   else
                    0
                 end StrippingNum,
                 0 DeliverNum
                  from tp_pm_groutingdaily gd
                 inner join tp_pm_groutingdailydetail gdd
                    on gd.groutingdailyid = gdd.groutingdailyid
                 left join tp_mst_user mu
                    on mu.userid = gd.MonitorID
                 inner join tp_mst_goods g
                    on gdd.goodsid = g.goodsid
                 inner join tp_mst_goodstype gt
                    on g.goodstypeid = gt.goodstypeid
                 inner join tp_mst_datadictionary dd
                    on dd.dictionaryid = g.GlazeTypeID
                 where gd.valueflag = '1'
                   and gd.accountid = :AccountID
";
                    // Adding a null sqlWhere appends nothing in C#, so the casting branch then has
                    // no date filter.
                    sql = sql + sqlWhere;
                    sql = sql + strb.ToString();
                    // UNION ALL keeps every row, which the later sums need, because a detail can
                    // contribute one casting row and one delivery row.
                    sql = sql + @"                union all
                select --gdd.groutingdailydetailid,
                 gd.groutinglinecode,
                 gt.goodstypename,
                 g.goodscode,
                 g.goodsspecification,
                 dd.dictionaryvalue GlazeType,
";
                    if (se != null && se.IsMonitor)
                    {
                        sql = sql +
@"                 mu.username usercode,
";
                    }
                    else
                    {
                        sql = sql +
                    @"                 gdd.usercode,
";
                    }
                    // Deliveries are counted by their own DeliverTime window, not by the casting
                    // date, so a piece delivered in the window counts even if it was cast before
                    // it.
                    sql = sql + @"                 gd.MouldQuantity,
                 0 GroutingNum,
                 0 StrippingNum,
                 decode(gdd.deliverflag, '1', 1, 0) DeliverNum
                  from tp_pm_groutingdaily gd
                 inner join tp_pm_groutingdailydetail gdd
                    on gd.groutingdailyid = gdd.groutingdailyid
                 left join tp_mst_user mu
                    on mu.userid = gd.MonitorID
                 inner join tp_mst_goods g
                    on gdd.goodsid = g.goodsid
                 inner join tp_mst_goodstype gt
                    on g.goodstypeid = gt.goodstypeid
                 inner join tp_mst_datadictionary dd
                    on dd.dictionaryid = g.GlazeTypeID
                 where gd.valueflag = '1'
                   and gd.accountid = :AccountID
";
                    // Like the casting branch, the delivery branch has no date filter when
                    // neither date pair is given.
                    if (sqlWhere != null)
                    {
                        // The DeliverTime parameters were added in exactly the cases that set
                        // sqlWhere, so this clause appears only when its parameters exist.
                        sql = sql + @"                   and gdd.DeliverTime >= :DeliverTimeStart  
                   and gdd.DeliverTime <= :DeliverTimeEnd 
";
                    }
                    // The same filter text goes into both branches, so each filter parameter is
                    // referenced twice in the final SQL.
                    sql = sql + strb.ToString();
                    // grouping_id packs the flag, usercode, goodscode and groutinglinecode bits as
                    // 8, 4, 2 and 1. A detail row groups by all of them and gets 0. The (flag,
                    // usercode, goodscode) set leaves out the line and gets 1, and (flag,
                    // usercode) gets 3. The lone flag set gets 7, and the outer decodes use these
                    // values to label the user and goods columns. The constant flag column makes
                    // the grand total a real grouping set rather than an empty one.
                    sql = sql + @"                ) gddgroup
         group by gddgroup.usercode, gddgroup.goodscode, gddgroup.goodstypename, gddgroup.goodsspecification, gddgroup.GlazeType, gddgroup.groutinglinecode, gddgroup.MouldQuantity
         order by gddgroup.usercode, gddgroup.goodscode, gddgroup.groutinglinecode
                ) gdd
         group by grouping sets((gdd.flag,gdd.usercode, gdd.goodscode, gdd.goodstypename, gdd.goodsspecification, gdd.GlazeType, gdd.groutinglinecode, gdd.MouldQuantity),(gdd.flag,gdd.usercode, gdd.goodscode),(gdd.flag,gdd.usercode),gdd.flag)
) gddata";

                // The statement is now complete: base text, the optional date clause, the list
                // filters for each branch, and the grouping wrapper.
                DataTable dt = dAccess.GetSqlResultToDt(sql, paramList.ToArray());

                ServiceResultEntity Result = new ServiceResultEntity();
                if (dt == null || dt.Rows.Count == 0)
                {
                    Result.Status = Basics.BaseResources.Constant.ServiceResultStatus.NoData;
                    return Result;
                }

                Result.Data = new DataSet();
                Result.Data.Tables.Add(dt);

                return Result;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (dAccess != null && dAccess.ConnState == ConnectionState.Open)
                {
                    dAccess.Close();
                }
            }
        }

        /// <summary>
        /// Returns SQL text that counts grouting detail rows for each user, line and goods as one
        /// figure. A correlated subquery counts production records with ModelType 5 for the same
        /// user and line as a second figure, bounded by the grouting dates shifted by
        /// :dateDifference. When grouping(UserCode) is 1, the total row sums both figures and
        /// computes its rate from those sums rather than averaging the per-row rates.
        /// </summary>
        private static string GetRPT040101SSQL()
        {
            var str = @"select UserCode, Groutinglinename, GoodsTypeName, GoodsCode, Goodsspecification, DICTIONARYVALUE, MouldQuantity, 注浆量, 交坯量, 交坯率 from (   select   decode(grouping(UserCode),1,'合计', UserCode) UserCode,   decode(grouping(UserCode),1,'--', Groutinglinecode) Groutinglinename,   decode(grouping(UserCode),1,'--', GoodsTypeName) GoodsTypeName,   decode(grouping(UserCode),1,'--', GoodsCode) GoodsCode,   decode(grouping(UserCode),1,'--', Goodsspecification) Goodsspecification,   decode(grouping(UserCode),1,'--', DICTIONARYVALUE) DICTIONARYVALUE,   decode(grouping(UserCode),1,sum(MouldQuantity), MouldQuantity) MouldQuantity,   decode(grouping(UserCode),1,sum(注浆量), 注浆量) 注浆量,   decode(grouping(UserCode),1,sum(交坯量), 交坯量) 交坯量,   decode(grouping(UserCode),1,TO_CHAR((sum(交坯量)/sum(注浆量))*100,'9,999.99')||'%', TO_CHAR((交坯量/注浆量)*100,'9,999.99')||'%' ) 交坯率   from   (     select     UserCode,     Groutinglinecode,     GoodsTypeName,     GoodsCode,     Goodsspecification,     DICTIONARYVALUE,     MouldQuantity,     注浆量,     (       select count(TP_PM_ProductionData.Productiondataid)       from TP_PM_ProductionData       where       TP_PM_ProductionData.Accountid=:AccountID and TP_PM_ProductionData.ModelType=5       and TP_PM_ProductionData.Usercode=temp.UserCode       and TP_PM_ProductionData.GROUTINGLINEID=temp.Groutinglineid       and TP_PM_ProductionData.AccountDate >=  :groutingDateStart+:dateDifference       and TP_PM_ProductionData.AccountDate >=  :groutingDateStart       and TP_PM_ProductionData.AccountDate <=  :groutingDateEnd +:dateDifference     ) as 交坯量     from     (       select       TP_PM_GroutingDailyDetail.UserCode as UserCode,       TP_PM_GroutingDailyDetail.Groutinglineid,       line.GroutinglineCode,       TP_MST_GOODSTYPE.GoodsTypeName,       TP_PM_GroutingDailyDetail.GoodsCode,       TP_MST_Goods.Goodsspecification,       TP_MST_DataDictionary.DICTIONARYVALUE,       line.MouldQuantity,       count(TP_PM_GroutingDailyDetail.GroutingCount) as 注浆量       from       TP_PM_GroutingDailyDetail       inner join TP_MST_Goods on TP_MST_Goods.Goodsid=  TP_PM_GroutingDailyDetail.Goodsid       inner join TP_MST_GOODSTYPE on TP_MST_GOODSTYPE.GOODSTYPEID =  TP_MST_Goods.Goodstypeid       inner join TP_MST_DataDictionary on TP_MST_DataDictionary.Dictionaryid=TP_MST_Goods.GLAZETYPEID       inner join TP_PM_GroutingDaily on TP_PM_GroutingDailyDetail.Groutingdailyid=TP_PM_GroutingDaily.Groutingdailyid       inner join TP_PC_GroutingLine line on line.Groutinglineid = TP_PM_GroutingDailyDetail.Groutinglineid       where       TP_PM_GroutingDailyDetail.Valueflag=1       and TP_PM_GroutingDailyDetail.GroutingFlag=1       AND TP_PM_GroutingDailyDetail.AccountID=:AccountID       AND TP_PM_GroutingDailyDetail.GroutingDate >= :groutingDateStart       AND TP_PM_GroutingDailyDetail.GroutingDate <= :groutingDateEnd ";
            return str;
        }
    }
}
