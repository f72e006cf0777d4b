/*
 * Builds and runs Oracle report queries: per-procedure output counts, once as a summary with
 * subtotal rows and once as a distinct barcode detail list, a grouting, scrap and delivery count
 * summary, and a third report whose SQL comes from GetRPT030109SSQL. Each SQL builder starts from
 * fixed text, appends an AND clause for every filter set on the query entity and adds the matching
 * OracleParameter to a list passed by ref, so text and parameters grow together. The public
 * methods open a connection from ClsDbFactory and run the text with the parameter array. They wrap
 * a non-empty DataTable in a DataSet on a ServiceResultEntity or mark it NoData, and close the
 * connection in finally.
 */
namespace Brisalin.LANLEVO.PRD.Service.ReportModuleLogic
{
    using Brisalin.LANLEVO.PRD.Basics.BaseResources.Constant;
    using Brisalin.LANLEVO.PRD.Basics.DataAccess;
    using Brisalin.LANLEVO.PRD.Service.DataModels;
    using Brisalin.LANLEVO.PRD.WCF.DataModels;
    using Oracle.DataAccess.Client;
    using System;
    using System.Data;
    using System.Collections.Generic;
    using System.Text;

    /// <summary>
    /// [报表管理]业务处理类
    /// </summary>
    public partial class ReportModuleLogic
    {
        /// <summary>
        /// 获取各工序产量统计报表数据
        /// </summary>
        /// <param name="user">当前登陆用户</param>
        /// <param name="se">查询条件实体</param>
        /// <returns>各工序产量统计报表数据</returns>
        private static string GetRPT030107SSQL(SUserInfo user, RPT030107_SE se, ref List<OracleParameter> parameters)
        {
            #region SQL生成
            #region 公共参数
            // Builds the summary form of the per-procedure output report as two levels. The inner
            // query t_over picks production records that pass the Over*, grouting-date,
            // delivery-date and goods filters. The outer part joins back records of the same
            // barcode and counts them, and GROUP BY GROUPING SETS adds subtotal rows. AccountID
            // and UserID are added first because the fixed parts of the text always use them,
            // whatever filters are set.
            parameters.Add(new OracleParameter(":AccountID", OracleDbType.Int64, user.AccountID, ParameterDirection.Input));
            parameters.Add(new OracleParameter(":UserID", OracleDbType.Int64, user.UserID, ParameterDirection.Input));
            #endregion
            // grouping_id(procedureid, goodstypename2, userid) weights these columns 4, 2 and 1
            // when a row rolls them up. Detail rows give 0, the set without user gives 1, the
            // line-and-procedure set gives 2+1 = 3 and the empty set gives 4+2+1 = 7. decode turns
            // these into subtotal, procedure-total and grand-total labels and prints '--' in
            // rolled-up columns. Ids pass through to_char because decode takes its result type
            // from the first result, so a number there could not be mixed with '--'.
            string sql = @"SELECT p.procedureid
      ,decode(gid,
              7,
              '总计',
              3,
              '合计【' || p.procedurename || '】',
              1,
              '--',
              p.procedurename) procedurename
      ,decode(gid,
              7,
              '--',
              3,
              '--',
              1,
              '小计【' || p.goodstypename2 || '】',
              p.goodstypename2) goodstypename2
      ,p.goodstypecode2 
      ,decode(gid, 0, p.userid, '--') userid
      ,decode(gid, 0, p.usercode, '--') usercode
      ,decode(gid, 0, p.goodsid, '--') goodsid
      ,decode(gid, 0, p.goodscode, '--') goodscode
      ,decode(gid, 0, p.goodstypename, '--') goodstypename
      ,p.overcount
  FROM (SELECT grouping_id(pdata.Procedureid,pdata.goodstypename2, pdata.Userid) gid
              ,pdata.productionlineid
              ,pdata.procedureid
              ,to_char(pdata.procedurename) procedurename
              ,to_char(pdata.userid) userid
              ,pdata.usercode
              ,to_char(pdata.goodsid) goodsid
              ,pdata.goodscode
              ,pdata.goodstypename
              ,pdata.goodstypecode2
              ,pdata.goodstypename2
              ,COUNT(pdata.barcode) overcount
  FROM (SELECT distinct pd.barcode,pcp.displayno
              ,pd.productionlineid
              ,pd.procedureid
              ,pcp.procedurename
";

            // With DisPUserCode false the user columns are selected as null, so all records of a
            // procedure and goods fall into one user group and the report has no per-user
            // breakdown.
            if (se.DisPUserCode)
                sql += @"              ,pd.userid, pd.usercode 
";
            else
                sql += @"              ,null userid, null usercode 
";
            // Because barcode is in the DISTINCT list, a barcode counts once per procedure, user
            // and goods combination even with several records there, so COUNT(barcode) below
            // counts distinct pieces per group. gt2 is the goods type in the same account whose
            // code equals the first six characters of the goods type code, giving the coarser type
            // that subtotals use.
            sql += @"              ,t_over.goodsid
              ,t_over.goodscode
              ,t_over.goodstypename
              ,t_over.goodstypecode2
              ,t_over.goodstypename2
          FROM tp_pm_productiondata pd
          LEFT JOIN tp_pc_procedure pcp
            ON pcp.procedureid = pd.procedureid
         INNER JOIN (SELECT DISTINCT pd.barcode
                                   ,pd.productiondataid
                                   ,goods.goodsid
                                   ,goods.goodscode
                                   ,gt.goodstypename
                                   ,gt2.goodstypename goodstypename2
                                   ,gt2.goodstypecode goodstypecode2
                      FROM tp_pm_productiondata pd
                      LEFT JOIN tp_mst_goods goods
                        ON goods.goodsid = pd.goodsid
                      LEFT JOIN tp_mst_goodstype gt
                        ON goods.goodstypeid = gt.goodstypeid
                      LEFT JOIN tp_mst_goodstype gt2
                        ON gt2.goodstypecode = substr(gt.goodstypecode,1,6)
                       AND gt2.accountid = gt.accountid
                    --LEFT JOIN tp_pc_procedure pcp
                    --  ON pcp.procedureid = pd.procedureid
";
            #region 固定条件
            // The grouting daily detail join exists only for the delivery-time filters further
            // down, which refer to gdd and are appended under the same DTimeStart/DTimeEnd checks,
            // so the alias is present whenever it is used. As an inner join it also drops records
            // with no matching detail row, but only when a delivery bound is set.
            if (se.DTimeStart.HasValue || se.DTimeEnd.HasValue)
                sql += @"  inner join tp_pm_groutingdailydetail gdd on gdd.groutingdailydetailid=pd.groutingdailydetailid 
";
            // Inner records must have valueflag '1', be in the user's account and lie on a
            // production line for which the user holds a type 7 purview row. A PurviewID of -1
            // matches every line.
            sql += @"                     WHERE pd.valueflag = '1'
                       AND exists (Select 1  from TP_MST_UserPurview up where up.PurviewType= 7 and up.UserID = :UserID and (up.PurviewID = -1 or up.PurviewID=pd.ProductionLineId))                       AND pd.accountid = :AccountID
";
            #endregion
            #region 时间条件
            #region 扩展条件
            // Each optional filter appends its clause and adds its parameter in the same block;
            // the two must be kept in pairs so every name in the text has a value.
            if (se.ProductionLineID.HasValue)
            {
                sql += " AND pd.productionlineid = :productionlineid ";
                parameters.Add(new OracleParameter(":productionlineid", OracleDbType.Int64, se.ProductionLineID.Value, ParameterDirection.Input));
            }
            // instr > 0 is a substring match: a filter of 'A1' keeps grouting user codes such as
            // 'A1' and 'XA12'. A whitespace-only value counts as no filter here, while the goods
            // filters below skip only null or empty.
            if (!string.IsNullOrWhiteSpace(se.GroutingUserCode))
            {
                sql += " AND instr(pd.GroutingUserCode, :GroutingUserCode) > 0";
                parameters.Add(new OracleParameter(":GroutingUserCode", OracleDbType.Varchar2, se.GroutingUserCode, ParameterDirection.Input));
            }
            if (!string.IsNullOrEmpty(se.GoodsTypeCode))
            {
                // instr = 1 is a prefix match on the detailed goods type code, so a value like
                // '0102' keeps that type and every type whose code starts with '0102'.
                sql += " AND instr(gt.GOODSTYPECode, :GoodsTypeCode)=1 ";
                parameters.Add(new OracleParameter(":GoodsTypeCode", OracleDbType.Varchar2, se.GoodsTypeCode, ParameterDirection.Input));
            }
            if (!string.IsNullOrEmpty(se.GoodsCode))
            {
                // Substring match on the goods code; since goods is left-joined, records with no
                // goods row fail this test once the filter is set.
                sql += " AND instr(goods.GOODSCode, :GoodsCode) > 0 ";
                parameters.Add(new OracleParameter(":GoodsCode", OracleDbType.Varchar2, se.GoodsCode, ParameterDirection.Input));
            }



            #endregion

            #region 工序,人员,时间条件
            if (!string.IsNullOrEmpty(se.OverProcedureIDS))
            {
                // Both the bound list and each record's procedure id are wrapped in commas, so
                // only whole ids match. With OverProcedureIDS '3,12' the bound text is ',3,12,':
                // procedure 12 finds ',12,', while procedure 1 finds no ',1,'. The list must hold
                // no spaces, since ', 12' would not contain ',12,'.
                sql += " AND instr(:overprocedureids, ','||pd.procedureid||',')>0 ";
                parameters.Add(new OracleParameter(":overprocedureids", OracleDbType.Varchar2, "," + se.OverProcedureIDS + ",", ParameterDirection.Input));
            }
            if (!string.IsNullOrEmpty(se.OverUserIDS))
            {
                // Same whole-id match for users. These Over* lists restrict the inner records;
                // ProcedureIDS and UserIDS after the join restrict the records that are counted.
                sql += " AND instr(:overuserids, ','||pd.userid||',')>0 ";
                parameters.Add(new OracleParameter(":overuserids", OracleDbType.Varchar2, "," + se.OverUserIDS + ",", ParameterDirection.Input));
            }

            if (se.OverTimeStart != null)
            {
                // Both bounds are inclusive and compare the full Date value, so an end bound at
                // midnight leaves out records later on that day.
                sql += " AND pd.CreateTime >=:OverTimeStart ";
                parameters.Add(new OracleParameter(":OverTimeStart", OracleDbType.Date, se.OverTimeStart.Value, ParameterDirection.Input));
            }
            if (se.OverTimeEnd != null)
            {
                sql += " AND pd.CreateTime <= :OverTimeEnd ";
                parameters.Add(new OracleParameter(":OverTimeEnd", OracleDbType.Date, se.OverTimeEnd.Value, ParameterDirection.Input));
            }

            if (se.GTimeStart != null)
            {
                // Grouting date bounds on the record's own GROUTINGDATE, also inclusive at both
                // ends.
                sql += " AND pd.GROUTINGDATE >=:GTimeStart ";
                parameters.Add(new OracleParameter(":GTimeStart", OracleDbType.Date, se.GTimeStart.Value, ParameterDirection.Input));
            }
            if (se.GTimeEnd != null)
            {
                sql += " AND pd.GROUTINGDATE <= :GTimeEnd ";
                parameters.Add(new OracleParameter(":GTimeEnd", OracleDbType.Date, se.GTimeEnd.Value, ParameterDirection.Input));
            }
            if (se.DTimeStart != null)
            {
                sql += " AND gdd.DELIVERTIME >=:DTimeStart ";
                parameters.Add(new OracleParameter(":DTimeStart", OracleDbType.Date, se.DTimeStart.Value, ParameterDirection.Input));
            }
            if (se.DTimeEnd != null)
            {
                sql += " AND gdd.DELIVERTIME <= :DTimeEnd ";
                parameters.Add(new OracleParameter(":DTimeEnd", OracleDbType.Date, se.DTimeEnd.Value, ParameterDirection.Input));
            }
            #endregion
            #endregion

            // Closes t_over and joins records of the same barcode whose productiondataid is not
            // greater than that of a matching inner record. One inner match can therefore bring in
            // several records of that barcode, and the DISTINCT in the select drops repeats when
            // several inner records match. With Specialrepairflag set, records of modeltype 5
            // count only when their SpecialRepairFlag is '0'. Each counted record also needs a
            // type 9 purview row whose PurviewID is -1 or its procedure id.
            sql += @"  ) t_over
            ON pd.barcode = t_over.barcode
            AND pd.productiondataid <= t_over.productiondataid
         WHERE pd.valueflag = '1'
           AND pd.accountid = :AccountID
" + (se.Specialrepairflag ? @" AND ((pd.modeltype <> 5) or (pd.modeltype = 5 and pd.SpecialRepairFlag = '0')) 
" : "") + @"           AND exists (Select 1  from TP_MST_UserPurview up where up.PurviewType= 9 and up.UserID = :UserID and (up.PurviewID=-1 or up.PurviewID=pd.procedureid))";


            #region 工序,人员,时间条件
            if (!string.IsNullOrEmpty(se.ProcedureIDS))
            {
                // These filters act on the counted records: ProcedureIDS picks which procedures
                // appear as rows, using the same comma-wrapped whole-id match as the inner
                // filters.
                sql += " AND instr(:procedureids, ','||pd.procedureid||',')>0 ";
                parameters.Add(new OracleParameter(":procedureids", OracleDbType.Varchar2, "," + se.ProcedureIDS + ",", ParameterDirection.Input));
            }
            if (!string.IsNullOrEmpty(se.UserIDS))
            {
                sql += " AND instr(:userids, ','||pd.userid||',')>0 ";
                parameters.Add(new OracleParameter(":userids", OracleDbType.Varchar2, "," + se.UserIDS + ",", ParameterDirection.Input));
            }

            if (se.PTimeStart != null)
            {
                // PTime bounds filter the counted records' CreateTime on their own; the OverTime
                // bounds filter the inner records on the same column, and both may be set at once.
                sql += " AND pd.CreateTime >=:PTimeStart ";
                parameters.Add(new OracleParameter(":PTimeStart", OracleDbType.Date, se.PTimeStart.Value, ParameterDirection.Input));
            }
            if (se.PTimeEnd != null)
            {
                sql += " AND pd.CreateTime <= :PTimeEnd ";
                parameters.Add(new OracleParameter(":PTimeEnd", OracleDbType.Date, se.PTimeEnd.Value, ParameterDirection.Input));
            }
            #endregion

            // The four grouping sets give detail rows, a row per procedure and coarse goods type,
            // a row per procedure, and one grand total. Oracle sorts nulls last in ascending
            // order. Ordering by displayno, goodstypename2 and usercode therefore places a rollup
            // row after the rows it sums when their key columns are not null, and the grand total
            // at the end.
            sql += @"
       ) pdata
         GROUP BY GROUPING SETS((pdata.productionlineid, pdata.procedureid, pdata.procedurename, pdata.displayno, pdata.userid, pdata.usercode, pdata.goodsid, pdata.goodscode, pdata.goodstypename,pdata.goodstypecode2, pdata.goodstypename2),(pdata.productionlineid, pdata.procedureid, pdata.procedurename, pdata.displayno,pdata.goodstypecode2, pdata.goodstypename2),(pdata.productionlineid, pdata.procedureid, pdata.procedurename, pdata.displayno),())
         ORDER BY pdata.displayno
                 ,pdata.goodstypename2
                 ,pdata.usercode
                 ,pdata.goodstypename
                 ,pdata.goodscode) p";
            #endregion
            // Only the text is returned; the parameters it needs reach the caller through the list
            // passed in.
            return sql;
        }

        /// <summary>
        /// 获取各工序产量统计报表数据
        /// </summary>
        /// <param name="user">当前登陆用户</param>
        /// <param name="se">查询条件实体</param>
        /// <returns>各工序产量统计报表数据</returns>
        public static ServiceResultEntity GetRPT030107IData(SUserInfo user, RPT030107_SE se)
        {
            // Runs the detail form of the per-procedure output report built by GetRPT030107ISQL
            // and returns it as the single table of a DataSet.
            IDBConnection dbConn = null;
            try
            {
                dbConn = ClsDbFactory.CreateDBConnection(DataBaseType.Oracle, DataManager.ConnectionString);
                List<OracleParameter> parameters = new List<OracleParameter>();
                // The builder fills parameters in the same pass that writes the text, so the list
                // is complete only after this call returns.
                StringBuilder sqlStr = new StringBuilder(GetRPT030107ISQL(user, se, ref parameters));
                #region 查询,返回结果
                // ToArray is taken after the build, so every name the text binds has its value in
                // the array.
                DataTable dt = dbConn.GetSqlResultToDt(sqlStr.ToString(), parameters.ToArray());
                ServiceResultEntity meResult = new ServiceResultEntity();
                // An empty result returns only the NoData status, and Data stays unset.
                // Callers have to check the status before reading Data.
                if (dt == null || dt.Rows.Count == 0)
                {
                    meResult.Status = ServiceResultStatus.NoData;
                    return meResult;
                }
                // A non-empty table becomes the only table of a new DataSet; Status is not set on
                // this path and keeps whatever ServiceResultEntity starts with.
                meResult.Data = new DataSet();
                meResult.Data.Tables.Add(dt);
                return meResult;
                #endregion
            }
            catch (Exception ex)
            {
                // Any failure goes back to the caller; the finally block still runs as the
                // exception leaves and closes the connection.
                throw ex;
            }
            finally
            {
                // Closes only a connection that exists and is still open; if CreateDBConnection
                // itself threw, dbConn is still null and nothing is closed.
                if (dbConn != null && dbConn.ConnState == ConnectionState.Open)
                {
                    dbConn.Close();
                }
            }
        }

        /// <summary>
        /// 获取各工序产量统计报表数据
        /// </summary>
        /// <param name="user">当前登陆用户</param>
        /// <param name="se">查询条件实体</param>
        /// <returns>各工序产量统计报表数据</returns>
        private static string GetRPT030107ISQL(SUserInfo user, RPT030107_SE se, ref List<OracleParameter> parameters)
        {
            #region SQL生成
            #region 公共参数
            // Builds the detail form of the same report, one row per distinct combination of
            // procedure, optional user, barcode, goods, grouting line and mould codes, dates and
            // logo, with no grouping. Its t_over, join condition and filters repeat those of the
            // summary builder. It differs by adding a GoodsID filter and by always joining the
            // grouting daily detail.
            parameters.Add(new OracleParameter(":AccountID", OracleDbType.Int64, user.AccountID, ParameterDirection.Input));
            parameters.Add(new OracleParameter(":UserID", OracleDbType.Int64, user.UserID, ParameterDirection.Input));
            #endregion

            #region 固定条件


            // A SELECT DISTINCT can only be ordered by expressions it selects, which is why
            // displayno is selected here and why pd.usercode joins the ordering only when it is
            // also selected.
            string sql = @"SELECT distinct pcp.procedurename,pcp.displayno
";
            if (se.DisPUserCode)
                sql += @"              ,pd.userid, pd.usercode 
";
            else
                sql += @"              ,null userid, null usercode 
";
            // LogoCodeName is 'name[code]' for a record with a logo and '' (null in Oracle)
            // without one. Gdate and Ddate come from the inner record that matched, not from the
            // counted one. gdd is inner-joined in t_over in every case, because DELIVERTIME is
            // selected, so records with no grouting daily detail never appear in this list.
            sql += @"      ,t_over.barcode
      ,t_over.goodscode
      ,t_over.goodstypename
      ,t_over.goodstypename2
      ,t_over.groutingusercode
      ,pd.groutinglinecode
      ,pd.groutingmouldcode
      ,t_over.groutingdate Gdate
      ,t_over.DELIVERTIME Ddate
      ,decode(logo.logoid, null, '', logo.Logoname||'['||logo.Logocode||']') as LogoCodeName   FROM tp_pm_productiondata pd
  LEFT JOIN tp_pc_procedure pcp
    ON pcp.procedureid = pd.procedureid
  LEFT JOIN TP_MST_logo logo
    ON logo.logoid = pd.logoid
 INNER JOIN (SELECT DISTINCT pd.barcode
                            ,pd.productiondataid
                            ,goods.goodsid
                            ,goods.goodscode
                            ,gt.goodstypename
                            ,gt2.goodstypename goodstypename2
                            ,pd.groutingusercode
                            ,pd.groutingdate
                            ,gdd.DELIVERTIME
               FROM tp_pm_productiondata pd
               LEFT JOIN tp_mst_goods goods
                 ON goods.goodsid = pd.goodsid
               LEFT JOIN tp_mst_goodstype gt
                 ON goods.goodstypeid = gt.goodstypeid
                      LEFT JOIN tp_mst_goodstype gt2
                        ON gt2.goodstypecode = substr(gt.goodstypecode,1,6)
                       AND gt2.accountid = gt.accountid
               LEFT JOIN tp_pc_procedure pcp
                 ON pcp.procedureid = pd.procedureid
              INNER JOIN tp_pm_groutingdailydetail gdd
                 ON gdd.groutingdailydetailid = pd.groutingdailydetailid
              WHERE pd.valueflag = '1'
                AND exists (Select 1  from TP_MST_UserPurview up where up.PurviewType= 7 and up.UserID = :UserID and (up.PurviewID = -1 or up.PurviewID=pd.ProductionLineId))                AND pd.accountid = :AccountID
";
            #endregion

            #region 扩展条件
            // Optional filters go into the inner query just as in the summary builder, each clause
            // with its own parameter.
            if (se.ProductionLineID.HasValue)
            {
                sql += " AND pd.productionlineid = :productionlineid ";
                parameters.Add(new OracleParameter(":productionlineid", OracleDbType.Int64, se.ProductionLineID.Value, ParameterDirection.Input));
            }
            if (!string.IsNullOrWhiteSpace(se.GroutingUserCode))
            {
                sql += " AND instr(pd.GroutingUserCode, :GroutingUserCode) > 0";
                parameters.Add(new OracleParameter(":GroutingUserCode", OracleDbType.Varchar2, se.GroutingUserCode, ParameterDirection.Input));
            }
            if (!string.IsNullOrEmpty(se.GoodsTypeCode))
            {
                sql += " AND instr(gt.GOODSTYPECode, :GoodsTypeCode)=1 ";
                parameters.Add(new OracleParameter(":GoodsTypeCode", OracleDbType.Varchar2, se.GoodsTypeCode, ParameterDirection.Input));
            }
            // GoodsID is the one filter the summary builder lacks; the entity holds it as a
            // string, but it is bound as OracleDbType.Int64 and compared for equality.
            if (!string.IsNullOrEmpty(se.GoodsID))
            {
                sql += " AND pd.goodsid = :GoodsID ";
                parameters.Add(new OracleParameter(":GoodsID", OracleDbType.Int64, se.GoodsID, ParameterDirection.Input));
            }
            if (!string.IsNullOrEmpty(se.GoodsCode))
            {
                sql += " AND instr(goods.GOODSCode, :GoodsCode) > 0 ";
                parameters.Add(new OracleParameter(":GoodsCode", OracleDbType.Varchar2, se.GoodsCode, ParameterDirection.Input));
            }


            #endregion

            #region 工序,人员,时间条件
            if (!string.IsNullOrEmpty(se.OverProcedureIDS))
            {
                // Whole-id match on the comma-wrapped list, as in the summary; these two lists
                // restrict the inner records.
                sql += " AND instr(:overprocedureids, ','||pd.procedureid||',')>0 ";
                parameters.Add(new OracleParameter(":overprocedureids", OracleDbType.Varchar2, "," + se.OverProcedureIDS + ",", ParameterDirection.Input));
            }
            if (!string.IsNullOrEmpty(se.OverUserIDS))
            {
                sql += " AND instr(:overuserids, ','||pd.userid||',')>0 ";
                parameters.Add(new OracleParameter(":overuserids", OracleDbType.Varchar2, "," + se.OverUserIDS + ",", ParameterDirection.Input));
            }

            // Inclusive CreateTime bounds on the inner records, the same as the summary builder's
            // OverTime bounds.
            if (se.OverTimeStart != null)
            {
                sql += " AND pd.CreateTime >=:OverTimeStart ";
                parameters.Add(new OracleParameter(":OverTimeStart", OracleDbType.Date, se.OverTimeStart.Value, ParameterDirection.Input));
            }
            if (se.OverTimeEnd != null)
            {
                sql += " AND pd.CreateTime <= :OverTimeEnd ";
                parameters.Add(new OracleParameter(":OverTimeEnd", OracleDbType.Date, se.OverTimeEnd.Value, ParameterDirection.Input));
            }

            if (se.GTimeStart != null)
            {
                sql += " AND pd.GROUTINGDATE >=:GTimeStart ";
                parameters.Add(new OracleParameter(":GTimeStart", OracleDbType.Date, se.GTimeStart.Value, ParameterDirection.Input));
            }
            if (se.GTimeEnd != null)
            {
                sql += " AND pd.GROUTINGDATE <= :GTimeEnd ";
                parameters.Add(new OracleParameter(":GTimeEnd", OracleDbType.Date, se.GTimeEnd.Value, ParameterDirection.Input));
            }
            // gdd is always joined in this query, so the delivery bounds need no extra join here.
            if (se.DTimeStart != null)
            {
                sql += " AND gdd.DELIVERTIME >=:DTimeStart ";
                parameters.Add(new OracleParameter(":DTimeStart", OracleDbType.Date, se.DTimeStart.Value, ParameterDirection.Input));
            }
            if (se.DTimeEnd != null)
            {
                sql += " AND gdd.DELIVERTIME <= :DTimeEnd ";
                parameters.Add(new OracleParameter(":DTimeEnd", OracleDbType.Date, se.DTimeEnd.Value, ParameterDirection.Input));
            }
            #endregion

            // Same join as the summary: a counted record has the barcode of an inner match and a
            // productiondataid not greater than that match's. The outer DISTINCT removes repeats
            // when several inner records match.
            sql += @"  ) t_over
    ON pd.barcode = t_over.barcode
            AND pd.productiondataid <= t_over.productiondataid
         WHERE pd.valueflag = '1'
           AND pd.accountid = :AccountID
" + (se.Specialrepairflag ? @" AND ((pd.modeltype <> 5) or (pd.modeltype = 5 and pd.SpecialRepairFlag = '0')) 
" : "") + @"           AND exists (Select 1  from TP_MST_UserPurview up where up.PurviewType= 9 and up.UserID = :UserID and (up.PurviewID=-1 or up.PurviewID=pd.procedureid))";


            #region 工序,人员,时间条件
            // ProcedureIDS and UserIDS act on the counted records, with the same comma-wrapped
            // whole-id match.
            if (!string.IsNullOrEmpty(se.ProcedureIDS))
            {
                sql += " AND instr(:procedureids, ','||pd.procedureid||',')>0 ";
                parameters.Add(new OracleParameter(":procedureids", OracleDbType.Varchar2, "," + se.ProcedureIDS + ",", ParameterDirection.Input));
            }
            if (!string.IsNullOrEmpty(se.UserIDS))
            {
                sql += " AND instr(:userids, ','||pd.userid||',')>0 ";
                parameters.Add(new OracleParameter(":userids", OracleDbType.Varchar2, "," + se.UserIDS + ",", ParameterDirection.Input));
            }

            if (se.PTimeStart != null)
            {
                sql += " AND pd.CreateTime >=:PTimeStart ";
                parameters.Add(new OracleParameter(":PTimeStart", OracleDbType.Date, se.PTimeStart.Value, ParameterDirection.Input));
            }
            if (se.PTimeEnd != null)
            {
                sql += " AND pd.CreateTime <= :PTimeEnd ";
                parameters.Add(new OracleParameter(":PTimeEnd", OracleDbType.Date, se.PTimeEnd.Value, ParameterDirection.Input));
            }
            #endregion
            // Rows are ordered by procedure display order, coarse goods type, user when shown,
            // goods type and goods code; unlike the summary there are no rollup rows to place.
            sql += @"
 ORDER BY pcp.displayno
         ,t_over.goodstypename2
" + (se.DisPUserCode ? @"         ,pd.usercode
" : "") + @"         ,t_over.goodstypename
         ,t_over.goodscode
";
            #endregion
            return sql;
        }
        /// <summary>
        /// 获取单色板上货统计报表数据
        /// </summary>
        /// <param name="user">当前登陆用户</param>
        /// <param name="se">查询条件实体</param>
        /// <returns>单色板上货统计报表数据</returns>
        public static ServiceResultEntity GetRPT030108SData(SUserInfo user, RPT030108_SE se)
        {
            // Runs the grouting summary. Each grouting daily detail row with groutingflag '1' adds
            // 1 to each count whose own date window holds its date. The rows are then rolled up by
            // coarse goods type, goods code and user.
            IDBConnection dbConn = null;
            try
            {
                dbConn = ClsDbFactory.CreateDBConnection(DataBaseType.Oracle, DataManager.ConnectionString);
                List<OracleParameter> parameters = new List<OracleParameter>();
                // grouping_id(goodstypename2, goodscode, usercode) weights these 4, 2 and 1:
                // detail rows give 0, the set without user 1, the coarse-type set 2+1 = 3 and the
                // grand total 7. decode shows the coarse type name on 0, total labels on 3 and 7,
                // and a subtotal label with the goods code on 1. incount is barcodecount −
                // barscrapcount − delivercount. For example, 10 barcoded groutings, 2 scrapped
                // with barcode and 5 delivered give 3, though each term uses its own date window.
                string sqlStr = @"SELECT decode(g.gid,
              7,
              '总计',
              3,
              '合计【' || g.goodstypename2 || '】',
              0,
              g.goodstypename2,
              '--') goodstypename2
      ,decode(g.gid, 0, g.goodstypename, '--') goodstypename
      ,decode(g.gid,
              1,
              '小计【' || g.goodscode || '】',
              0,
              g.goodscode,
              '--') goodscode
      ,decode(g.gid, 0, g.usercode, '--') usercode
      ,g.groutingcount
      ,g.barcodecount
      ,g.scrapcount
      ,g.barscrapcount
      ,g.delivercount
      ,g.barcodecount - g.barscrapcount - g.delivercount incount
  FROM (SELECT grouping_id(gdd.goodstypename2, gdd.goodscode, gdd.usercode) gid
              ,gdd.goodstypename2
              ,gdd.goodstypename
              ,gdd.goodscode
              ,gdd.usercode
              ,SUM(groutingcount) groutingcount
              ,SUM(barcodecount) barcodecount
              ,SUM(scrapcount) scrapcount
              ,SUM(barscrapcount) barscrapcount
              ,SUM(delivercount) delivercount
          FROM (SELECT gt2.goodstypename goodstypename2
                      ,gdd.usercode
                      ,goods.goodscode
                      ,gt.goodstypename
                      , CASE
                          WHEN gdd.groutingdate >= :gdatabegin AND
                               gdd.groutingdate <= :gdataend THEN
                           1
                          ELSE
                           0
                        END groutingcount
                      , CASE
                          WHEN gdd.groutingdate >= :gdatabegin AND
                               gdd.groutingdate <= :gdataend AND
                               gdd.barcode IS NOT NULL THEN
                           1
                          ELSE
                           0
                        END barcodecount
                      , CASE
                          WHEN gdd.scraptime >= :sdatabegin AND
                               gdd.scraptime <= :sdataend AND
                               gdd.scrapflag = '1' THEN
                           1
                          ELSE
                           0
                        END scrapcount
                      , CASE
                          WHEN gdd.scraptime >= :sdatabegin AND
                               gdd.scraptime <= :sdataend AND
                               gdd.barcode IS NOT NULL AND gdd.scrapflag = '1' THEN
                           1
                          ELSE
                           0
                        END barscrapcount
                      , CASE
                          WHEN gdd.delivertime >= :ddatabegin AND
                               gdd.delivertime <= :ddataend AND
                               gdd.deliverflag = '1' THEN
                           1
                          ELSE
                           0
                        END delivercount
                  FROM tp_pm_groutingdailydetail gdd
                  LEFT JOIN tp_mst_goods goods
                    ON goods.goodsid = gdd.goodsid
                  LEFT JOIN tp_mst_goodstype gt
                    ON gt.goodstypeid = goods.goodstypeid
                  LEFT JOIN tp_mst_goodstype gt2
                    ON gt2.goodstypecode = substr(gt.goodstypecode, 1, 6)
                   AND gt2.accountid = gt.accountid
                 WHERE gdd.valueflag = '1'
                   AND gdd.groutingflag = '1'
                   AND gdd.accountid = :accountid
                   AND ((gdd.groutingdate >= :gdatabegin AND
                       gdd.groutingdate <= :gdataend) OR
                       (gdd.scraptime >= :sdatabegin AND
                       gdd.scraptime <= :sdataend) OR
                       (gdd.delivertime >= :ddatabegin AND
                       gdd.delivertime <= :ddataend))
                   AND (:usercode IS NULL OR
                       instr(gdd.usercode, :usercode) > 0)
                   AND (:GoodsCode IS NULL OR
                       instr(goods.GoodsCode, :GoodsCode) > 0)
                   AND (:goodstypecode IS NULL OR
                       instr(gt.goodstypecode, :goodstypecode) = 1)
                 ORDER BY gt2.goodstypename
                         ,gt.goodstypename
                         ,goods.goodscode
                         ,gdd.usercode) gdd
         GROUP BY GROUPING SETS((gdd.goodstypename2, gdd.goodstypename, gdd.goodscode, gdd.usercode),(gdd.goodstypename2, gdd.goodstypename, gdd.goodscode),(gdd.goodstypename2),())
         ORDER BY gdd.goodstypename2
                 ,gdd.goodstypename
                 ,gdd.goodscode
                 ,gdd.usercode) g";
                #region sql参数
                parameters.Add(new OracleParameter(":AccountID", OracleDbType.Int64, user.AccountID, ParameterDirection.Input));
                // Each pair of bounds is inclusive at both ends and feeds both the CASE for its
                // own count and the WHERE, which keeps a row when any of the three windows holds
                // its date. Each name such as :gdatabegin appears several times in the text but is
                // added to the list once.
                parameters.Add(new OracleParameter(":gdatabegin", OracleDbType.Date, se.GTimeStart, ParameterDirection.Input));
                parameters.Add(new OracleParameter(":gdataend", OracleDbType.Date, se.GTimeEnd, ParameterDirection.Input));
                parameters.Add(new OracleParameter(":sdatabegin", OracleDbType.Date, se.STimeStart, ParameterDirection.Input));
                parameters.Add(new OracleParameter(":sdataend", OracleDbType.Date, se.STimeEnd, ParameterDirection.Input));
                parameters.Add(new OracleParameter(":ddatabegin", OracleDbType.Date, se.DTimeStart, ParameterDirection.Input));
                parameters.Add(new OracleParameter(":ddataend", OracleDbType.Date, se.DTimeEnd, ParameterDirection.Input));
                // usercode, GoodsCode and goodstypecode are always bound, and the SQL skips each
                // filter when its value is null (an empty string is null in Oracle), instead of
                // appending clauses as the builders above do.
                parameters.Add(new OracleParameter(":usercode", OracleDbType.Varchar2, se.UserCode, ParameterDirection.Input));
                parameters.Add(new OracleParameter(":GoodsCode", OracleDbType.Varchar2, se.GoodsCode, ParameterDirection.Input));
                parameters.Add(new OracleParameter(":goodstypecode", OracleDbType.Varchar2, se.GoodsTypeCode, ParameterDirection.Input));
                #endregion
                #region 查询,返回结果
                DataTable dt = dbConn.GetSqlResultToDt(sqlStr, parameters.ToArray());
                ServiceResultEntity meResult = new ServiceResultEntity();
                if (dt == null || dt.Rows.Count == 0)
                {
                    meResult.Status = ServiceResultStatus.NoData;
                    return meResult;
                }
                // A non-empty table is returned as the only table of a new DataSet, the same as
                // the other report methods.
                meResult.Data = new DataSet();
                meResult.Data.Tables.Add(dt);
                return meResult;
                #endregion
            }
            catch (Exception ex)
            {
                // Errors go back to the caller after the finally block has closed the connection.
                throw ex;
            }
            finally
            {
                // Only an open connection that was actually created is closed.
                if (dbConn != null && dbConn.ConnState == ConnectionState.Open)
                {
                    dbConn.Close();
                }
            }
        }
        /// <summary>
        /// 获取当前仓库在仓统计报表数据
        /// </summary>
        /// <param name="user">当前登陆用户</param>
        /// <param name="se">查询条件实体</param>
        /// <returns>当前仓库在仓统计报表数据</returns>
        public static ServiceResultEntity GetRPT030109SData(SUserInfo user, RPT030109_SE se)
        {
            // Runs a report whose SQL and parameters come from GetRPT030109SSQL, then returns
            // NoData or a DataSet in the same way as the methods above.
            IDBConnection dbConn = null;
            try
            {
                dbConn = ClsDbFactory.CreateDBConnection(DataBaseType.Oracle, DataManager.ConnectionString);
                List<OracleParameter> parameters = new List<OracleParameter>();
                #region SQL生成
                // The builder fills parameters through ref, so the list must exist before the call
                // and is read only after it returns.
                string sqlStr = GetRPT030109SSQL(user, se, ref parameters);
                #endregion

                #region 查询,返回结果
                DataTable dt = dbConn.GetSqlResultToDt(sqlStr.ToString(), parameters.ToArray());
                ServiceResultEntity meResult = new ServiceResultEntity();
                if (dt == null || dt.Rows.Count == 0)
                {
                    meResult.Status = ServiceResultStatus.NoData;
                    return meResult;
                }
                meResult.Data = new DataSet();
                meResult.Data.Tables.Add(dt);
                return meResult;
                #endregion
            }
            catch (Exception ex)
            {
                // Failures pass to the caller once the finally block has run.
                throw ex;
            }
            finally
            {
                // Closes the connection only if it was created and is still open.
                if (dbConn != null && dbConn.ConnState == ConnectionState.Open)
                {
                    dbConn.Close();
                }
            }
        }
    }
}
