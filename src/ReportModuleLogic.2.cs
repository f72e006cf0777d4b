/*
 * Runs four report queries against Oracle and returns each result table inside a
 * ServiceResultEntity. Every public method follows the same path. It opens a connection through
 * ClsDbFactory with DataManager.ConnectionString, builds SQL and OracleParameter values scoped to
 * the caller's AccountID and the search entity's criteria, fetches a DataTable with
 * GetSqlResultToDt, marks the result NoData when no rows come back, and closes the connection in a
 * finally block. Two reports use fixed SQL whose optional filters switch off when a criterion is
 * null; the other two append filter clauses to a base statement only for the criteria that are
 * set. The barcode-missing report first executes a stored procedure and then queries on the same
 * connection.
 */
using Brisalin.LANLEVO.PRD.Basics.BaseResources.Constant;
using Brisalin.LANLEVO.PRD.Basics.DataAccess;
using Brisalin.LANLEVO.PRD.Service.DataModels;
using Brisalin.LANLEVO.PRD.WCF.DataModels;
using Oracle.DataAccess.Client;
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;

namespace Brisalin.LANLEVO.PRD.Service.ReportModuleLogic
{
    public partial class ReportModuleLogic
    {
        #region 注浆日志报表

        /// <summary>
        /// 注浆日志报表
        /// </summary>
        /// <param name="user"></param>
        /// <param name="se"></param>
        /// <returns></returns>
        public static ServiceResultEntity GetRPT010105SData(SUserInfo user, RPT010105_SE se)
        {
            // Declared outside the try so the finally block can reach it; if CreateDBConnection
            // throws it stays null, which the null check in finally allows for.
            IDBConnection dbConn = null;
            try
            {
                dbConn = ClsDbFactory.CreateDBConnection(DataBaseType.Oracle, DataManager.ConnectionString);

                // Groups daily grouting detail rows in the date range by line detail together with
                // user, goods and mould attributes, so one output row covers one mould position
                // for one user and goods combination. groutingflag is decoded to 1 only when it
                // equals '1', so sumgroutingcount counts flagged rows and mingroutingcount
                // subtracts that from the largest GroutingCount in the range: a max of 50 with 3
                // flagged rows gives 47. The groutingdate column is the earliest detail date for
                // that line detail over all rows, not limited to the requested range or account.
                string queryStr =
                    @"SELECT t.groutinglinecode
      ,gl.BuildingNo
      ,gl.FloorNo
      ,gl.GroutingLineNo
      ,t.usercode
      ,t.goodscode
      ,t.GOODSSPECIFICATION
      ,t.goodstypename
      ,t.MouldQuantity
      ,gld.groutingmouldcode
      ,gms.gmouldstatusname
      ,gld.beginuseddate
      ,(SELECT MIN(ggg.groutingdate)
          FROM tp_pm_groutingdailydetail ggg
         WHERE ggg.groutinglinedetailid = t.groutinglinedetailid) groutingdate
      ,MAX(t.GroutingCount)-SUM(t.groutingflag) mingroutingcount
      ,SUM(t.groutingflag) sumgroutingcount
      ,MAX(t.GroutingCount) maxGroutingCount
      ,gld.groutingcount
  FROM (SELECT gd.groutinglinecode
              ,gd.usercode
              ,gdd.goodsid
              ,gd.MouldQuantity
              ,gdd.groutinglinedetailid
              ,decode(gdd.groutingflag, '1', 1, 0) groutingflag
              ,gdd.GroutingCount
              ,gt.goodstypename
              ,g.goodscode
              ,g.GOODSSPECIFICATION
          FROM TP_PM_GroutingDaily gd
         INNER JOIN TP_PM_GroutingDailyDetail gdd
            ON gdd.groutingdailyid = gd.groutingdailyid
         INNER JOIN TP_MST_Goods g
            ON g.goodsid = gdd.goodsid
         INNER JOIN TP_MST_GOODSTYPE gt
            ON gt.goodstypeid = g.goodstypeid
         WHERE gd.accountid = :AccountID
           AND gd.groutingdate >= :GDateBegin
           AND gd.groutingdate <= :GDateEnd
           AND (:groutinglinecode is null or instr(gd.groutinglinecode, :groutinglinecode) > 0)
           AND (:groutingusercode is null or instr(gdd.usercode, :groutingusercode) > 0)
           AND (:goodscode is null or instr(gdd.goodscode, :goodscode) > 0)
           AND (:goodstypecode is null or instr(gt.goodstypecode, :goodstypecode) = 1)
           ) t
 INNER JOIN tp_pc_groutinglinedetail gld
    ON gld.groutinglinedetailid = t.groutinglinedetailid
 INNER JOIN tp_pc_groutingline gl
    ON gld.groutinglineid = gl.groutinglineid
 INNER JOIN TP_SYS_GMouldStatus gms
    ON gms.gmouldstatusid = gld.gmouldstatus
 GROUP BY t.groutinglinecode
         ,gl.BuildingNo
         ,gl.FloorNo
         ,gl.GroutingLineNo
         ,t.usercode
         ,t.goodscode
         ,t.GOODSSPECIFICATION
         ,t.goodstypename
         ,t.MouldQuantity
         ,gld.groutingmouldcode
         ,gms.gmouldstatusname
         ,gld.beginuseddate
         ,gld.groutingcount
         ,t.groutinglinedetailid
 ORDER BY t.groutinglinecode, gld.groutingmouldcode, t.groutinglinedetailid";
                List<OracleParameter> parameters = new List<OracleParameter>();
                ////添加ACCOUNTID
                parameters.Add(new OracleParameter(":AccountID", OracleDbType.Int32, user.AccountID, ParameterDirection.Input));
                // Both date bounds are compared inclusively against gd.groutingdate.
                parameters.Add(new OracleParameter(":GDateBegin", OracleDbType.Date, se.GDateBegin, ParameterDirection.Input));
                parameters.Add(new OracleParameter(":GDateEnd", OracleDbType.Date, se.GDateEnd, ParameterDirection.Input));
                // The four text filters use the form ':x is null or instr(...)', so a null
                // criterion disables that filter. Line, user and goods codes match anywhere in the
                // column (instr > 0), while the goods type code must match as a prefix (instr =
                // 1): filter '001' matches type code '001002' but not '002001'.
                parameters.Add(new OracleParameter(":groutinglinecode", OracleDbType.Varchar2, se.GroutingLineCode, ParameterDirection.Input));
                parameters.Add(new OracleParameter(":groutingusercode", OracleDbType.Varchar2, se.GroutingUserCode, ParameterDirection.Input));
                parameters.Add(new OracleParameter(":goodscode", OracleDbType.Varchar2, se.GoodsCode, ParameterDirection.Input));
                parameters.Add(new OracleParameter(":goodstypecode", OracleDbType.Varchar2, se.GoodsTypeCode, ParameterDirection.Input));

                // If this call throws, the catch rethrows to the caller and the finally block
                // still closes the connection.
                DataTable dt = dbConn.GetSqlResultToDt(queryStr.ToString(), parameters.ToArray());

                ServiceResultEntity res = new ServiceResultEntity();
                // A null or empty table is reported as NoData with no data set, so callers check
                // Status before reading Data.
                if (dt == null || dt.Rows.Count == 0)
                {
                    res.Status = ServiceResultStatus.NoData;
                    return res;
                }

                // The table becomes the only table of a new DataSet, so callers read it as
                // Data.Tables[0].
                res.Data = new DataSet();
                res.Data.Tables.Add(dt);
                return res;
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                // The connection is closed on every path, including the NoData return and
                // exceptions, but only when it is still open.
                if (dbConn != null && dbConn.ConnState == ConnectionState.Open)
                {
                    dbConn.Close();
                }
            }
        }

        /// <summary>
        /// 生模具运行状态表
        /// </summary>
        /// <param name="user"></param>
        /// <param name="se"></param>
        /// <returns></returns>
        public static ServiceResultEntity GetRPT010106SData(SUserInfo user, RPT010106_SE se)
        {
            IDBConnection dbConn = null;
            try
            {
                dbConn = ClsDbFactory.CreateDBConnection(DataBaseType.Oracle, DataManager.ConnectionString);

                // Builds one row per active grouting line (valueflag '1') and goods. The gldd
                // subquery groups active line details by line and goods, counting them as
                // mouldquantity and taking the earliest start date, the earliest flagged ('1')
                // grouting date matched on both detail id and mould code, and the MAX and SUM of
                // standard and actual grouting counts. Inner joins drop lines whose goods, goods
                // type, mould type, status or user row is absent. When UserCount is 1 the line's
                // own user code is shown; otherwise wmsys.wm_concat joins all user codes assigned
                // to the line into one comma-separated string.
                string queryStr =
                        @"SELECT gl.buildingno
      ,gl.floorno
      ,gl.groutinglineno
      ,gl.groutinglinecode
      ,gl.Remarks
      ,decode(UserCount,
              1,
              mu.usercode,
              (SELECT wmsys.wm_concat(to_char(gmu.usercode))
                 FROM tp_pc_groutinguser gu
                INNER JOIN tp_mst_user gmu
                   ON gmu.userid = gu.userid
                WHERE gu.groutinglineid = gl.groutinglineid)) groutingusercode
      ,g.goodscode
      ,g.goodsspecification
      ,gt.goodstypename
       --,gl.mouldquantity
      ,gldd.mouldquantity
      ,gmt.gmouldtypename
      ,gms.gmouldstatusname
      ,gldd.beginuseddate -- 上模日期
      ,gldd.groutingdate -- 首次注浆日期
      ,gldd.standardgroutingcount AS standardcount -- 标准注浆次数
      ,gldd.groutingcount -- 最大注浆次数
      ,gldd.standardgroutingcount - gldd.groutingcount AS mincount --剩余最少注浆次数
      ,gldd.sumstandardgroutingcount AS sumstandardcount -- 标准总注浆次数
      ,gldd.sumgroutingcount -- 总注浆次数
      ,gldd.sumstandardgroutingcount - gldd.sumgroutingcount AS leftcount --剩余总注浆次数
      ,round(decode(gl.mouldquantity,
                    0,
                    0,
                    (gldd.sumstandardgroutingcount - gldd.sumgroutingcount) /
                    gl.mouldquantity),
             2) AS leftmaxcount -- 剩余最大注浆次数
  FROM tp_pc_groutingline gl
 INNER JOIN (SELECT gld.groutinglineid
                   ,gld.goodsid
                   ,COUNT(gld.groutinglinedetailid) mouldquantity
                   ,MIN(gld.beginuseddate) beginuseddate
                   ,MIN(gddd.groutingdate) groutingdate
                    /* ,(SELECT MIN(gdd.groutingdate)
                     FROM tp_pm_groutingdailydetail gdd
                    WHERE gdd.groutinglinedetailid = gld.groutinglinedetailid
                      AND gdd.groutingflag = '1') groutingdate*/
                   ,MAX(gld.standardgroutingcount) standardgroutingcount
                   ,MAX(gld.groutingcount) groutingcount
                   ,SUM(gld.standardgroutingcount) sumstandardgroutingcount
                   ,SUM(gld.groutingcount) sumgroutingcount
               FROM tp_pc_groutinglinedetail gld
             --LEFT JOIN tp_pm_groutingdailydetail gdd
             --  ON gdd.groutinglinedetailid = gld.groutinglinedetailid
             -- AND gdd.groutingflag = '1'
               LEFT JOIN (SELECT gdd.groutinglinedetailid
                               ,gdd.mouldcode
                               ,MIN(gdd.groutingdate) groutingdate
                           FROM tp_pm_groutingdailydetail gdd
                          WHERE gdd.accountid = :AccountID
                            AND gdd.groutingflag = '1'
                          GROUP BY gdd.groutinglinedetailid, gdd.mouldcode) gddd
                 ON gddd.groutinglinedetailid = gld.groutinglinedetailid
                AND gddd.mouldcode = gld.mouldcode
              WHERE gld.valueflag = '1'
              GROUP BY gld.groutinglineid, gld.goodsid) gldd
    ON gldd.groutinglineid = gl.groutinglineid
 INNER JOIN tp_mst_goods g
    ON g.goodsid = gldd.goodsid
 INNER JOIN tp_mst_goodstype gt
    ON gt.goodstypeid = g.goodstypeid
 INNER JOIN tp_mst_gmouldtype gmt
    ON gmt.gmouldtypeid = gl.gmouldtypeid
 INNER JOIN tp_sys_gmouldstatus gms
    ON gms.gmouldstatusid = gl.gmouldstatus
 INNER JOIN tp_mst_user mu
    ON mu.userid = gl.userid
 WHERE gl.accountid = :AccountID
   AND gl.valueflag = '1'
           AND (:Remarks is null or instr(gl.Remarks, :Remarks) > 0)
           AND (:groutinglinecode is null or instr(gl.groutinglinecode, :groutinglinecode) > 0)
           AND (:goodscode is null or instr(g.goodscode, :goodscode) > 0)
           AND (:goodstypecode is null or instr(gt.goodstypecode, :goodstypecode) = 1)
 ORDER BY gl.groutinglinecode, g.goodscode";
                // The remaining columns are differences of those aggregates. mincount is the
                // largest standard count minus the largest actual count, and leftcount is the
                // summed standard minus the summed actual. leftmaxcount divides leftcount by the
                // line's own mouldquantity column (not the per-goods count), rounds to 2 places
                // and is forced to 0 when that column is 0: sums of 1000 and 400 with 4 moulds
                // give 150.00. :AccountID filters both the flagged-detail subquery and the lines.
                List<OracleParameter> parameters = new List<OracleParameter>();
                ////添加ACCOUNTID
                parameters.Add(new OracleParameter(":AccountID", OracleDbType.Int32, user.AccountID, ParameterDirection.Input));
                // Remarks, line code and goods code match anywhere in their columns and the goods
                // type code only as a prefix; a null value disables that filter.
                parameters.Add(new OracleParameter(":Remarks", OracleDbType.Varchar2, se.Remarks, ParameterDirection.Input));
                parameters.Add(new OracleParameter(":groutinglinecode", OracleDbType.Varchar2, se.GroutingLineCode, ParameterDirection.Input));
                parameters.Add(new OracleParameter(":goodscode", OracleDbType.Varchar2, se.GoodsCode, ParameterDirection.Input));
                parameters.Add(new OracleParameter(":goodstypecode", OracleDbType.Varchar2, se.GoodsTypeCode, ParameterDirection.Input));

                DataTable dt = dbConn.GetSqlResultToDt(queryStr.ToString(), parameters.ToArray());

                ServiceResultEntity res = new ServiceResultEntity();
                if (dt == null || dt.Rows.Count == 0)
                {
                    res.Status = ServiceResultStatus.NoData;
                    return res;
                }

                res.Data = new DataSet();
                res.Data.Tables.Add(dt);
                return res;
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                if (dbConn != null && dbConn.ConnState == ConnectionState.Open)
                {
                    dbConn.Close();
                }
            }
        }
        #endregion

        #region 产品记录报表
        /// <summary>
        /// 产品记录报表页面查询
        /// </summary>
        public static ServiceResultEntity GetRPT010201SData(SUserInfo user, RPT010201_SE se)
        {
            IDBConnection dbConn = null;
            try
            {
                dbConn = ClsDbFactory.CreateDBConnection(DataBaseType.Oracle, DataManager.ConnectionString);

                List<OracleParameter> parameters = new List<OracleParameter>();


                // The procedure receives only the bounds that are present, so it may get neither,
                // one, or both of in_stardate and in_enddate.
                if(se.beginCreateTime.HasValue)
                {
                    parameters.Add(new OracleParameter("in_stardate", OracleDbType.Date, se.beginCreateTime.Value, ParameterDirection.Input));
                }
                if (se.endCreateTime.HasValue)
                {
                    parameters.Add(new OracleParameter("in_enddate", OracleDbType.Date, se.endCreateTime.Value, ParameterDirection.Input));
                }
                //执行存储过程
                dbConn.ExecStoredProcedure("PRO_PM_InitBarcodeMissing", parameters.ToArray());

                // The procedure has already run on this connection, and the query runs after it.
                // The list is emptied because GetRPT010201SSQL then fills the same List object;
                // without Clear, the procedure's date parameters would be sent along with the
                // query's own.
                parameters.Clear();
                // GetRPT010201SSQL adds its parameters in the same order as the placeholders it
                // writes into the SQL, starting with :AccountID.
                StringBuilder strSql = new StringBuilder(GetRPT010201SSQL(user,se, ref parameters));
                DataTable dt = dbConn.GetSqlResultToDt(strSql.ToString(), parameters.ToArray());

                ServiceResultEntity res = new ServiceResultEntity();
                if (dt == null || dt.Rows.Count == 0)
                {
                    res.Status = ServiceResultStatus.NoData;
                    return res;
                }

                res.Data = new DataSet();
                res.Data.Tables.Add(dt);
                return res;
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                if (dbConn != null && dbConn.ConnState == ConnectionState.Open)
                {
                    dbConn.Close();
                }
            }
        }

        /// <summary>
        /// Returns the barcode-missing report SQL and fills parameters to match. The inner query
        /// joins each valid (valueflag '1') missing-scan row for the account to its checking user,
        /// its three procedures, its goods type and its logo. It then appends one 'and' clause plus
        /// one parameter for each supplied criterion. Finally it wraps everything in a GROUPING
        /// SETS aggregation that yields detail rows and three levels of summary rows.
        /// </summary>
        static string GetRPT010201SSQL(SUserInfo user, RPT010201_SE se, ref List<OracleParameter> parameters)
        {
            // goodstypename2 comes from the goods type in the same account whose code equals the
            // first 6 characters of the row's type code, so '001002003' rolls up to type '001002'.
            // LogoCodeName is Logoname followed by Logocode in brackets, with '[]' removed when
            // the code is empty: name 'A' with code 'B' gives 'A[B]', and name 'A' with no code
            // gives 'A'.
            parameters.Add(new OracleParameter(":AccountID", OracleDbType.Int32, user.AccountID, ParameterDirection.Input));

            //根据条件获取SQL
            string strSql = @"select decode(tt.gid, 0, tt.MissID, null) MissID, --漏扫ID
       decode(tt.gid, 7, '总计', 0, tt.BarCode, '--') BarCode, --产品条码
       --decode(tt.gid, 0, tt.OrganizationID, null) OrganizationID,
       --decode(tt.gid, 0, tt.OrganizationCode, '--') OrganizationCode,
       decode(tt.gid, 0, tt.OrganizationName, '--') OrganizationName, --漏扫部门
       --decode(tt.gid, 0, tt.OrganizationFullName, '--') OrganizationFullName,
       --decode(tt.gid, 0, tt.CompleteProcedureID, null) CompleteProcedureID,
       --decode(tt.gid, 0, tt.CompleteProcedureCode, '--') CompleteProcedureCode,
       decode(tt.gid, 0, tt.CompleteProcedureName, '--') CompleteProcedureName,
       --decode(tt.gid, 0, tt.ProcedureID, null) ProcedureID,
       --decode(tt.gid, 0, tt.ProcedureCode, '--') ProcedureCode,
       decode(tt.gid, 0, tt.ProcedureName, '--') ProcedureName,
       --decode(tt.gid, 0, tt.MissProcedureID, null) MissProcedureID,
       --decode(tt.gid, 0, tt.MissProcedureCode, '--') MissProcedureCode,
       decode(tt.gid, 1, '小计', 0, tt.MissProcedureName, '--') MissProcedureName,
       decode(tt.gid, 0, tt.GoodsID, null) GoodsID,
       decode(tt.gid, 0, tt.GoodsCode, '--') GoodsCode,
       decode(tt.gid, 0, tt.GoodsName, '--') GoodsName,
       decode(tt.gid, 0, tt.GoodsTypeID, null) GoodsTypeID,
       decode(tt.gid, 0, tt.MissUserID, null) MissUserID,
       decode(tt.gid, 0, tt.MissUserCode, '--') MissUserCode,
       decode(tt.gid, 0, tt.CreateTime, null) CreateTime,
       decode(tt.gid, 0, tt.CreateUserID, null) CreateUserID,
       decode(tt.gid, 0, tt.username, '--') username,
       decode(tt.gid, 0, tt.repaircode, '--') repaircode,
       decode(tt.gid, 0, tt.prepaircode, '--') prepaircode,
       decode(tt.gid, 3, '合计', 0, tt.goodstypename2, '--') goodstype,
       tt.barcodecount, --数量
       tt.LogoCodeName
  from (select grouping_id(t.goodstypename2, --产品大类
                           --t.MissProcedureCode,
                           t.MissProcedureName,
                           t.MissID) gid,
               t.MissID, --漏扫ID
               t.BarCode, --产品条码
               --t.OrganizationID,
               --t.OrganizationCode,
               t.OrganizationName, --漏扫部门
               --t.OrganizationFullName,
               --t.CompleteProcedureID,
               --t.CompleteProcedureCode,
               t.CompleteProcedureName, --完成工序
               --t.ProcedureID,
               --t.ProcedureCode,
               t.ProcedureName, --校验工序
               --t.MissProcedureID,
               --t.MissProcedureCode,
               t.MissProcedureName, --漏扫工序
               t.GoodsID,
               t.GoodsCode, --产品编码
               t.GoodsName, --产品名称
               t.GoodsTypeID,
               t.MissUserID,
               t.MissUserCode, --漏扫工号
               t.CreateTime, --校验漏扫时间
               t.CreateUserID,
               t.username, --校验者
               t.repaircode, --补扫操作工号
               t.prepaircode, --补扫生产工号
               t.goodstypename2, --产品大类
               count(t.barcodecount) barcodecount, --数量
              t.LogoCodeName
          from (select bcm.MissID, --漏扫ID
                       bcm.BarCode, --产品条码
                       --bcm.OrganizationID,
                       --bcm.OrganizationCode,
                       bcm.OrganizationName, --漏扫部门
                       --bcm.OrganizationFullName,
                       --bcm.CompleteProcedureID,
                       --bcm.CompleteProcedureCode,
                       --bcm.CompleteProcedureName, --完成工序
               cedp.ProcedureName as CompleteProcedureName, --完成工序
                       --bcm.ProcedureID,
                       --bcm.ProcedureCode,
                       --bcm.ProcedureName, --校验工序
               cp.ProcedureName, --校验工序
                       --bcm.MissProcedureID,
                       --bcm.MissProcedureCode,
                       --bcm.MissProcedureName, --漏扫工序
               mp.ProcedureName as MissProcedureName, --漏扫工序
                       bcm.GoodsID,
                       bcm.GoodsCode, --产品编码
                       bcm.GoodsName, --产品名称
                       bcm.GoodsTypeID,
                       bcm.MissUserID,
                       bcm.MissUserCode, --漏扫工号
                       bcm.CreateTime, --校验漏扫时间
                       bcm.CreateUserID,
                       u.username, --校验者
                       bcm.ROPUserCode repaircode, --补扫操作工号
                       bcm.RWorkUserCode prepaircode, --补扫生产工号
                       gt2.goodstypename         goodstypename2, --产品大类
                       1                         barcodecount, --数量
                      replace((TP_MST_Logo.Logoname||'['||TP_MST_Logo.Logocode||']'),'[]','')  as LogoCodeName
                  from TP_PM_BarCodeMissing bcm
                  left join TP_MST_User u
                    on bcm.CreateUserID = u.userid
                  left join TP_MST_GoodsType gt
                    on bcm.GoodsTypeID = gt.GoodsTypeID
                  left join TP_MST_GoodsType gt2
                    on substr(gt.GoodsTypeCode, 1, 6) = gt2.GoodsTypeCode
                   and gt.accountid = gt2.accountid
                  left join tp_pc_procedure cedp 
                    on cedp.procedureid = bcm.CompleteProcedureID
                  left join tp_pc_procedure cp 
                    on cp.procedureid = bcm.ProcedureID
                  left join tp_pc_procedure mp 
                    on mp.procedureid = bcm.MissProcedureID
                  left join TP_PM_GroutingDailyDetail  
                    on TP_PM_GroutingDailyDetail.barcode = bcm.BarCode
                  left join tp_mst_logo  
                    on tp_mst_logo.logoid = TP_PM_GroutingDailyDetail.logoid
                 where bcm.valueflag='1' 
                   and bcm.accountid=:AccountID 
";

            //过滤
            //条码
            if ( !String.IsNullOrEmpty(se.Barcode))
            {
                // The barcode must match exactly here, unlike the substring match used by the
                // report built from GetRPT010301SSQL.
                strSql += "      and bcm.barcode=:Barcode ";
                parameters.Add(new OracleParameter(":Barcode", OracleDbType.NVarchar2, se.Barcode, ParameterDirection.Input));
            }

             
            if (!String.IsNullOrEmpty(se.OrganizationIDS))
            {
                // Each *IDS criterion is a comma-separated ID list. Wrapping both the list and the
                // column value in commas makes the match whole-entry: list '3,12' becomes
                // ',3,12,', which contains ',12,' but not ',1,'. Entries must not contain spaces,
                // since '3, 12' would not match ID 12.
                strSql += "      and instr(',' || :OrganizationIDS || ',' ,','||bcm.OrganizationID||',' )>0 ";
                parameters.Add(new OracleParameter(":OrganizationIDS", OracleDbType.NVarchar2, se.OrganizationIDS, ParameterDirection.Input));
            }
            if (!String.IsNullOrEmpty(se.CompleteProcedureIDS))
            {
                strSql += "      and instr(',' || :CompleteProcedureIDS || ',',','||bcm.CompleteProcedureID||',' )>0 ";
                parameters.Add(new OracleParameter(":CompleteProcedureIDS", OracleDbType.NVarchar2, se.CompleteProcedureIDS, ParameterDirection.Input));
            }
            if (!String.IsNullOrEmpty(se.ProcedureIDS))
            {
                strSql += "      and instr(',' || :ProcedureIDS || ',',','||bcm.procedureID||',' )>0 ";
                parameters.Add(new OracleParameter(":ProcedureIDS", OracleDbType.NVarchar2, se.ProcedureIDS, ParameterDirection.Input));
            }

            if (!String.IsNullOrEmpty(se.MissingProcedureIDS))
            {
                strSql += "      and instr(',' || :MissingProcedureIDS || ',',','||bcm.missProcedureID||',' )>0 ";
                parameters.Add(new OracleParameter(":MissingProcedureIDS", OracleDbType.NVarchar2, se.MissingProcedureIDS, ParameterDirection.Input));
            }

            if (!string.IsNullOrEmpty(se.GoodsIDS))
            {
                strSql += "      and instr(',' || :GoodsIDS || ',',','||bcm.goodsID||',' )>0 ";
                parameters.Add(new OracleParameter(":GoodsIDS", OracleDbType.NVarchar2, se.GoodsIDS, ParameterDirection.Input));
            }

            if (!String.IsNullOrEmpty(se.GoodsTypeIDS))
            {
                // GoodsTypeIDS is compared with the row's goods type code as a prefix (instr = 1),
                // so it keeps every type code that starts with the given value.
                strSql += "      and instr(gt.goodsTypeCode,:GoodsTypeIDS )=1 ";
                parameters.Add(new OracleParameter(":GoodsTypeIDS", OracleDbType.NVarchar2, se.GoodsTypeIDS, ParameterDirection.Input));
            }

            // These are the same bounds passed to the stored procedure; both are inclusive against
            // bcm.CreateTime.
            if (se.beginCreateTime!=null)
            {
                strSql += "      and bcm.CreateTime>= :CreateTimeStart ";
                parameters.Add(new OracleParameter(":CreateTimeStart", OracleDbType.Date, se.beginCreateTime.Value, ParameterDirection.Input));
            }
            if (se.endCreateTime!=null)
            {
                strSql += "      and bcm.CreateTime<= :CreateTimeEnd ";
                parameters.Add(new OracleParameter(":CreateTimeEnd", OracleDbType.Date, se.endCreateTime.Value, ParameterDirection.Input));
            }

            // grouping_id over (goodstypename2, MissProcedureName, MissID) sets bit 4, 2 or 1 for
            // each rolled-up column. That gives gid 0 for detail rows, 1 for the
            // type-plus-missing-procedure set, 3 for the type set and 7 for the empty set. The
            // outer decodes show detail values only when gid is 0. They put '小计' in
            // MissProcedureName at 1, '合计' in goodstype at 3 and '总计' in BarCode at 7, and show
            // '--' or null elsewhere. barcodecount is the number of rows in each set.
            strSql += @" 
                 order by gt2.GoodsTypeCode,mp.ProcedureName,
                          --bcm.GoodsCode,
                          bcm.BarCode,
                          cp.ProcedureName,
                          cedp.ProcedureName
                          ) t
         group by grouping sets((t.MissID, --漏扫ID
                  t.BarCode, --产品条码
                  t.goodstypename2, --产品大类
                  /*t.OrganizationID, t.OrganizationCode,*/ t.OrganizationName, --漏扫部门
                  /*t.OrganizationFullName, t.CompleteProcedureID, t.CompleteProcedureCode, t.CompleteProcedureName,*/ t.CompleteProcedureName, --完成工序
                  /*t.ProcedureID, t.ProcedureCode, t.ProcedureName,*/ t.ProcedureName, --校验工序
                  /*t.MissProcedureID, t.MissProcedureCode, t.MissProcedureName,*/ t.MissProcedureName, --漏扫工序
                  t.GoodsID, t.GoodsCode, --产品编码
                  t.GoodsName, --产品名称
                  t.GoodsTypeID, t.MissUserID, t.MissUserCode, --漏扫工号
                  t.CreateTime, --校验漏扫时间
                  t.CreateUserID, t.username, --校验者
                  t.repaircode, --补扫工号
                  t.prepaircode, --补扫工号
                  t.LogoCodeName --商标
                  ),(t.goodstypename2, --产品大类
                  /*t.MissProcedureCode,*/ t.MissProcedureName --漏扫工序
                  ),(t.goodstypename2 --产品大类
                  ),())) tt";
            return strSql;
        }

        #endregion
        #region 打印流转日志报表
        /// <summary>
        /// Takes the base SQL from GetRPT010301SSQL and appends optional filters, then ORDER BY.
        /// Each appended fragment begins with 'and', so it extends the condition the base text ends
        /// with.
        /// </summary>
        public static ServiceResultEntity GetRPT010301SData(SUserInfo user, RPT010301_SE se)
        {
            IDBConnection dbConn = null;
            try
            {
                dbConn = ClsDbFactory.CreateDBConnection(DataBaseType.Oracle, DataManager.ConnectionString);

                List<OracleParameter> parameters = new List<OracleParameter>();
                //设置SQL
                StringBuilder strSql = new StringBuilder(GetRPT010301SSQL());

                // :AccountID is always bound, even when se is null, and it comes ahead of any
                // filter placeholders.
                parameters.Add(new OracleParameter(":AccountID", OracleDbType.Int32, user.AccountID, ParameterDirection.Input));
                // A null se skips every filter, leaving only the base SQL and the ORDER BY.
                if (se != null)
                {
                    if (se.createTimeBegin != null)
                    {
                        strSql.Append("  and TP_PM_BarCodeRecord.CreateTime>= :CreateTimeBegin ");
                        parameters.Add(new OracleParameter(":CreateTimeBegin", OracleDbType.Date, se.createTimeBegin.Value, ParameterDirection.Input));
                    }

                    if (se.createTimeEnd != null)
                    {
                        strSql.Append("  and TP_PM_BarCodeRecord.CreateTime<= :CreateTimeEnd ");
                        parameters.Add(new OracleParameter(":CreateTimeEnd", OracleDbType.Date, se.createTimeEnd.Value, ParameterDirection.Input));
                    }

                    // The value matches as a substring of any of BARCODE, NEWBARCODE, FIRSTBARCODE
                    // or FINALBARCODE, so a partial code can return several records.
                    if(!string.IsNullOrEmpty(se.Barcode))
                    {
                        strSql.Append(" and (instr(TP_PM_BarCodeRecord.BARCODE,:Barcode)>0 or instr(TP_PM_BarCodeRecord.NEWBARCODE,:Barcode)>0  or instr(TP_PM_BarCodeRecord.FIRSTBARCODE,:Barcode)>0  or instr(TP_PM_BarCodeRecord.FINALBARCODE,:Barcode)>0  )");
                        parameters.Add(new OracleParameter(":Barcode", OracleDbType.NVarchar2, se.Barcode, ParameterDirection.Input));
                    }
                }
                // ORDER BY has to be appended after every filter clause, because an 'and' fragment
                // placed after it would make the statement invalid.
                strSql.Append(" ORDER BY TP_PM_BarCodeRecord.CREATETIME ");
                DataTable dt = dbConn.GetSqlResultToDt(strSql.ToString(), parameters.ToArray());

                ServiceResultEntity res = new ServiceResultEntity();
                if (dt == null || dt.Rows.Count == 0)
                {
                    res.Status = ServiceResultStatus.NoData;
                    return res;
                }

                res.Data = new DataSet();
                res.Data.Tables.Add(dt);
                return res;
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                if (dbConn != null && dbConn.ConnState == ConnectionState.Open)
                {
                    dbConn.Close();
                }
            }
        }
        #endregion
    }
}
