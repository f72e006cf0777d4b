/*
 * Builds report data from an Oracle database, with every query limited to the caller's account ID.
 * Each method opens its own connection or transaction, turns request properties into SQL text or
 * stored-procedure parameters, and returns a ServiceResultEntity whose Data holds the resulting
 * DataSet. The four report readers set NoData when the first table is empty. GetRPT04011201Data
 * and SetRPT04011201Data form a read/write pair over the same two tables, in the same order.
 * GetRPT030119Data runs two queries in sequence, because the defect positions found by the first
 * become the pivot columns of the second.
 */
using System.Collections.Generic;
using Constant = Brisalin.LANLEVO.PRD.Basics.BaseResources.Constant;
using Brisalin.LANLEVO.PRD.Basics.DataAccess;
using Brisalin.LANLEVO.PRD.WCF.DataModels;
using Brisalin.LANLEVO.PRD.Service.DataModels;
using Oracle.DataAccess.Client;
using System.Data;
using System;
using Brisalin.WinForm.Utilities;

namespace Brisalin.LANLEVO.PRD.Service.ReportModuleLogic
{
    public partial class ReportModuleLogic
    {
        #region 1303引娃个数
        /// <summary>
        /// Returns monthly counts per goods type and procedure for the request's DateBegin to
        /// DateEnd range. Month columns are keyed only by the two-digit month. Counts from the same
        /// month of different years therefore add into one column.
        /// </summary>
        public static ServiceResultEntity GetRPT030118Data(ClientRequestEntity cre, SUserInfo sUserInfo)
        {
            // The connection is created before the try block, so the finally block can close it
            // after a normal return and after a throw.
            IDBConnection dbconn = ClsDbFactory.CreateDBConnection(DataBaseType.Oracle, DataManager.ConnectionString);
            try
            {
                ServiceResultEntity sre = new ServiceResultEntity();
                //从配置文件读取需要统计的工序
                string procedureids = INIUtility.Read("ReportParameters", "RPT_030118", AppDomain.CurrentDomain.BaseDirectory + "Config.ini");
                // Three row sources are stacked. Grouting rows get procedureid 0, so they show as
                // '注浆'. Production rows are counted in the month they were created. Backed-out
                // rows (valueflag '0') are counted again in the month of BACKOUTTIME. Every date
                // filter is half-open (>= begin, < end). The goods type code is cut to its first 6
                // characters and joined to the account's type list, so "00100101" rolls up under
                // "001001". The grouping sets return detail rows, then a per-type subtotal, where
                // t.procedureid is null and the name becomes '小计[...]'. Last comes one grand-total
                // row, where the type name is null and becomes '总计'. Rollup rows show '--' as the
                // procedure. The month columns start at m12, then run 01 to 11. The procedure
                // filter is only added when Config.ini supplies a list.
                string sqlstr = @"select gt2.goodstypecode
      ,nvl2(gt2.goodstypename
           ,nvl2(t.procedureid
                ,gt2.goodstypename
                ,'小计[' || gt2.goodstypename || ']')
           ,'总计') goodstypename
      ,p.displayno
      ,decode(t.procedureid, null, '--', 0, '注浆', p.procedurename) procedurename
      ,sum(decode(t.mm, '12', t.pcount, 0)) m12
      ,sum(decode(t.mm, '01', t.pcount, 0)) m01
      ,sum(decode(t.mm, '02', t.pcount, 0)) m02
      ,sum(decode(t.mm, '03', t.pcount, 0)) m03
      ,sum(decode(t.mm, '04', t.pcount, 0)) m04
      ,sum(decode(t.mm, '05', t.pcount, 0)) m05
      ,sum(decode(t.mm, '06', t.pcount, 0)) m06
      ,sum(decode(t.mm, '07', t.pcount, 0)) m07
      ,sum(decode(t.mm, '08', t.pcount, 0)) m08
      ,sum(decode(t.mm, '09', t.pcount, 0)) m09
      ,sum(decode(t.mm, '10', t.pcount, 0)) m10
      ,sum(decode(t.mm, '11', t.pcount, 0)) m11
      ,sum(t.pcount) msum
  from (select --substr(gt.goodstypecode, 1, 6) gtcode2
         gt.goodstypecode
        ,0 procedureid
        ,to_char(pd.groutingdate, 'mm') mm
        ,count(*) pcount
          from tp_pm_groutingdailydetail pd
         inner join tp_mst_goods g
            on g.goodsid = pd.goodsid
         inner join tp_mst_goodstype gt
            on gt.goodstypeid = g.goodstypeid
         where pd.accountid = :accountid
           and pd.groutingflag = '1'
           and pd.groutingdate >= :begindate
           and pd.groutingdate < :enddate
         group by --substr(gt.goodstypecode, 1, 6)
                  gt.goodstypecode
                 ,to_char(pd.groutingdate, 'mm')
        union all
        select --substr(gt.goodstypecode, 1, 6) gtcode2
         gt.goodstypecode
        ,pd.procedureid
        ,to_char(pd.createtime, 'mm') mm
        ,count(*) pcount
          from tp_pm_productiondata pd
         inner join tp_mst_goods g
            on g.goodsid = pd.goodsid
         inner join tp_mst_goodstype gt
            on gt.goodstypeid = g.goodstypeid
         where pd.accountid = :accountid
           and pd.createtime >= :begindate
           and pd.createtime < :enddate
" + (string.IsNullOrWhiteSpace(procedureids) ? "" : @"           and pd.procedureid in (" + procedureids + @")
") + @"         group by --substr(gt.goodstypecode, 1, 6)
                  gt.goodstypecode
                 ,pd.procedureid
                 ,to_char(pd.createtime, 'mm')        union all
        select --substr(gt.goodstypecode, 1, 6) gtcode2
         gt.goodstypecode
        ,pd.procedureid
        ,to_char(pd.BACKOUTTIME, 'mm') mm
        ,count(*) pcount
          from tp_pm_productiondata pd
         inner join tp_mst_goods g
            on g.goodsid = pd.goodsid
         inner join tp_mst_goodstype gt
            on gt.goodstypeid = g.goodstypeid
         where pd.accountid = :accountid
           and pd.valueflag = '0'
           and pd.BACKOUTTIME >= :begindate
           and pd.BACKOUTTIME < :enddate
" + (string.IsNullOrWhiteSpace(procedureids) ? "" : @"           and pd.procedureid in (" + procedureids + @")
") + @"         group by --substr(gt.goodstypecode, 1, 6)
                  gt.goodstypecode
                 ,pd.procedureid
                 ,to_char(pd.BACKOUTTIME, 'mm')) t
 inner join tp_mst_goodstype gt2
    on gt2.accountid = :accountid
   and gt2.goodstypecode = substr(t.goodstypecode, 1, 6) --t.gtcode2
  left join tp_pc_procedure p
    on p.procedureid = t.procedureid
 group by grouping sets((gt2.goodstypecode, gt2.goodstypename, p.displayno, p.procedurename, t.procedureid),(gt2.goodstypecode, gt2.goodstypename),())";
                // The same three names appear in every union branch and in the outer join. One
                // array therefore covers all uses. The dates go in unchanged from the request
                // properties as OracleDbType.Date.
                OracleParameter[] oracleParameter = new OracleParameter[] 
                    {
                        new OracleParameter(":accountid", OracleDbType.Int64, sUserInfo.AccountID, ParameterDirection.Input),
                        new OracleParameter(":begindate", OracleDbType.Date, cre.Properties["DateBegin"], ParameterDirection.Input),
                        new OracleParameter(":enddate", OracleDbType.Date, cre.Properties["DateEnd"], ParameterDirection.Input),
                    };
                // Grouting, production and backout rows come back in one result table, ordered as
                // the grouping sets produce them.
                DataSet ds = dbconn.GetSqlResultToDs(sqlstr, oracleParameter);
                // An empty result still returns the dataset, with NoData as the status,
                // so the caller can tell "no rows" apart from a failure.
                if (ds == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
                {
                    sre.Status = Constant.ServiceResultStatus.NoData;
                }
                // Data is set even when it is empty or null, so the caller always receives
                // whatever the query returned.
                sre.Data = ds;
                return sre;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // This runs on both the normal and the exception path, so the connection is closed
                // once per call.
                if (dbconn != null)
                {
                    dbconn.Close();
                }
            }
        }
        #endregion
        #region 1310返修原因统计
        /// <summary>
        /// Counts semi-finished rework defects per defect and per defect position. Each active
        /// defect position becomes its own column, named D_ followed by its ID. Column D_0 receives
        /// the counts whose position is null. A last row, whose defectid is null, carries the
        /// per-position totals.
        /// </summary>
        public static ServiceResultEntity GetRPT030119Data(ClientRequestEntity cre, SUserInfo sUserInfo)
        {
            IDBConnection dbconn = ClsDbFactory.CreateDBConnection(DataBaseType.Oracle, DataManager.ConnectionString);
            try
            {
                ServiceResultEntity sre = new ServiceResultEntity();
                #region 先查询有哪些不良点
                // The first query lists the active positions in display order. That order becomes
                // the column order of the pivot and the order in which captions are set later.
                string sqlstr = @"select dp.defectpositionid
      ,dp.defectpositioncode
      ,dp.defectpositionname
      ,'D_' || dp.defectpositionid colname
  from tp_mst_scdefectposition dp
 where dp.valueflag = '1'
   and dp.accountid = " + sUserInfo.AccountID + @"
";
                List<OracleParameter> positionParameters = new List<OracleParameter>();
                // Appending string.Empty turns a null property into "", so a missing filter value
                // skips the clause instead of failing.
                if (!string.IsNullOrWhiteSpace(cre.Properties["defectpositionIDS"] + string.Empty))
                {
                    // Commas are wrapped around both sides, so only whole IDs match. For example,
                    // with the list "3,15", ',3,15,' contains ',15,', but it does not contain
                    // ',1,' or ',5,'.
                    sqlstr += @"           and instr(','||:defectpositionIDS||',', ','||dp.defectpositionid||',') > 0 
";
                    positionParameters.Add(new OracleParameter(":defectpositionIDS", cre.Properties["defectpositionIDS"]));
                }
                sqlstr += " order by dp.displayno";
                // When no filter was added, null is passed instead of an empty array.
                DataTable dt = dbconn.GetSqlResultToDt(sqlstr, positionParameters.Count == 0 ? null : positionParameters.ToArray());
                // When no position matches, this returns before the detail query. Data is left
                // unset and Status is not changed to NoData, unlike the empty-detail case further
                // down.
                if (dt == null || dt.Rows.Count == 0) { return sre; }
                #endregion
                #region 查询半成品返修明细
                // Each entry has the form "id as colname". For example, position 7 gives "7 as
                // D_7", one item of the pivot's IN list. IDs are numbers, so they go in unquoted.
                List<string> defects = new List<string>();//行转列所用的不良点清单
                foreach (DataRow dr in dt.Rows)
                {
                    defects.Add(string.Format("{0} as {1}", dr["defectpositionid"], dr["colname"]));
                }

                // The list grows in step with the clauses appended below, and each name matches
                // the bind variable in its clause.
                List<OracleParameter> parameters = new List<OracleParameter>();
                parameters.Add(new OracleParameter(":accountid", sUserInfo.AccountID));
                // nvl maps a null defect position to 0, so those counts land in the D_0 pivot
                // column. This includes the per-defect rollup rows, whose position column is null.
                sqlstr = @"select *
  from (select srd.defectid
              ,scd.defectcode
              ,scd.defectname
              ,nvl(srd.defectpositionid, 0) defectpositionid
              ,count(srd.semireworkdefectid) cc
          from TP_PM_SEMIREWORKDEFECT srd
         inner join TP_PM_SEMIREWORK sr
            on sr.SEMIREWORKID = srd.SEMIREWORKID
          left join tp_mst_semicheckdefect scd
            on scd.defectid = srd.defectid
          left join tp_mst_scdefectposition scdp
            on scdp.defectpositionid = srd.defectpositionid
         where srd.valueflag = '1'
           and sr.BACKOUTFLAG = '0'
           and sr.valueflag = '1'
           and sr.accountid = :accountid
";
                // The begin bound is inclusive and the end bound is exclusive. Each bound is added
                // only when the property is not null.
                if (cre.Properties["SemireWorkTimeBegin"] != null)
                {
                    sqlstr += @"           and sr.SEMIREWORKTIME >= :SemireWorkTimeBegin
";
                    parameters.Add(new OracleParameter(":SemireWorkTimeBegin", cre.Properties["SemireWorkTimeBegin"]));
                }
                if (cre.Properties["SemireWorkTimeEnd"] != null)
                {
                    sqlstr += @"           and sr.SEMIREWORKTIME < :SemireWorkTimeEnd
";
                    parameters.Add(new OracleParameter(":SemireWorkTimeEnd", cre.Properties["SemireWorkTimeEnd"]));
                }
                // This is a substring match. For example, a filter of "A1" keeps the goods code
                // "XA12".
                if (!string.IsNullOrWhiteSpace(cre.Properties["GOODSCODE"] + string.Empty))
                {
                    sqlstr += @"           and instr(sr.GOODSCODE,:GOODSCODE) > 0 
";
                    parameters.Add(new OracleParameter(":GOODSCODE", cre.Properties["GOODSCODE"]));
                }
                if (!string.IsNullOrWhiteSpace(cre.Properties["GROUTINGUSERCODE"] + string.Empty))
                {
                    // This uses the same comma-wrapped whole-value match as the position filter,
                    // so several grouting user codes can be given separated by commas.
                    sqlstr += @"           and instr(','||:GROUTINGUSERCODE||',' , ','||sr.GROUTINGUSERCODE||',') > 0 
";
                    parameters.Add(new OracleParameter(":GROUTINGUSERCODE", cre.Properties["GROUTINGUSERCODE"]));
                }
                if (!string.IsNullOrWhiteSpace(cre.Properties["SEMIREWORKUSERCODE"] + string.Empty))
                {
                    sqlstr += @"           and instr(','||:SEMIREWORKUSERCODE||',' , ','||sr.SEMIREWORKUSERCODE||',') > 0 
";
                    parameters.Add(new OracleParameter(":SEMIREWORKUSERCODE", cre.Properties["SEMIREWORKUSERCODE"]));
                }
                // scdp is left-joined, so rows without a position have a null name. instr on null
                // gives null, so this filter drops those rows whenever it is set.
                if (!string.IsNullOrWhiteSpace(cre.Properties["defectpositionname"] + string.Empty))
                {
                    sqlstr += @"           and instr(scdp.defectpositionname,:defectpositionname) > 0 
";
                    parameters.Add(new OracleParameter(":defectpositionname", cre.Properties["defectpositionname"]));
                }
                // Repeats the position filter of the first query, so the detail rows use the same
                // position set as the pivot columns.
                if (!string.IsNullOrWhiteSpace(cre.Properties["defectpositionIDS"] + string.Empty))
                {
                    sqlstr += @"           and instr(','||:defectpositionIDS||',', ','||srd.defectpositionid||',') > 0 
";
                    parameters.Add(new OracleParameter(":defectpositionIDS", cre.Properties["defectpositionIDS"]));
                }
                if (!string.IsNullOrWhiteSpace(cre.Properties["defectname"] + string.Empty))
                {
                    sqlstr += @"           and instr(scd.defectname,:defectname) > 0 
";
                    parameters.Add(new OracleParameter(":defectname", cre.Properties["defectname"]));
                }
                if (!string.IsNullOrWhiteSpace(cre.Properties["defectcode"] + string.Empty))
                {
                    sqlstr += @"           and instr(scd.defectcode,:defectcode) > 0 
";
                    parameters.Add(new OracleParameter(":defectcode", cre.Properties["defectcode"]));
                }
                // Three grouping sets feed the pivot. (defect, position) gives the cells. (defect)
                // gives each defect's total, which goes into D_0 through nvl. (position) gives the
                // column totals with a null defect. The pivot merges those null-defect rows into
                // one row, and ascending order by defectid puts that null row last.
                sqlstr += @"         group by grouping sets((srd.defectid, scd.defectcode, scd.defectname, srd.defectpositionid),(srd.defectid, scd.defectcode, scd.defectname),(srd.defectpositionid))) t
pivot(sum(cc)
   for defectpositionid in(" + string.Join(",", defects) + @", 0 AS D_0))
 order by defectid";
                #endregion
                // All filter parameters go in the order they were added, matching the order of the
                // clauses in the text.
                DataSet ds = dbconn.GetSqlResultToDs(sqlstr, parameters.ToArray());
                if (ds == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
                {
                    sre.Status = Constant.ServiceResultStatus.NoData;
                    // Unlike the 030118 report, this returns without attaching the empty dataset.
                    return sre;
                }
                #region 修改列名称
                DataTable dtResult = ds.Tables[0];
                // Relies on the null-defectid totals row sorting last, which Oracle does by
                // default for nulls in ascending order. Its defectname is null, so it gets a label
                // here.
                DataRow drTotel = dtResult.Rows[dtResult.Rows.Count - 1];
                drTotel["defectname"] = "合计";
                foreach (DataRow dr in dt.Rows)
                {
                    string colname = dr["colname"] + string.Empty;
                    if (!dtResult.Columns.Contains(colname)) { continue; }
                    if (drTotel[colname] == null || drTotel[colname] == DBNull.Value)//总计值为DBNull.Value代表这一列全是空的，所以删除这一列
                    {
                        dtResult.Columns.Remove(colname);
                    }
                    else//设置列名称
                    {
                        // Only the Caption changes. The ColumnName stays D_id, so code that looks
                        // the column up by colname still finds it.
                        dtResult.Columns[colname].Caption = dr["defectpositionname"] + string.Empty;
                    }
                }
                // D_0 always exists, because the pivot IN list always ends with "0 AS D_0" and the
                // loop above only visits position columns.
                dtResult.Columns["D_0"].Caption = "合计";
                #endregion
                sre.Data = ds;
                return sre;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (dbconn != null)
                {
                    dbconn.Close();
                }
            }
        }
        #endregion

        #region  入窑明细2016－3－10  (10040111明细查询)
        #region 入窑明细2016-3-10（分析模块）
        /// <summary>
        /// Runs PRO_RPT_Mould_Groutingnum_AN with the account, grouting date range, goods code and
        /// mould barcode, and reads the rows from the out_Data ref cursor. The work runs inside a
        /// transaction that is committed after the result is built.
        /// </summary>
        public static ServiceResultEntity GetRPT040111Data(ClientRequestEntity cre, SUserInfo sUserInfo)
        {
            IDBTransaction dbtran = ClsDbFactory.CreateDBTransaction(DataBaseType.Oracle, DataManager.ConnectionString);
            try
            {
                ServiceResultEntity sre = new ServiceResultEntity();

                OracleParameter[] oracleParameter =
                    {
                        new OracleParameter("in_AccountID",OracleDbType.Int64,sUserInfo.AccountID,ParameterDirection.Input),
                        new OracleParameter("in_datetimebegin",OracleDbType.Date,cre.Properties["GroutingDateBegin"],ParameterDirection.Input),
                        new OracleParameter("in_datetimeend",OracleDbType.Date,cre.Properties["GroutingDateEnd"],ParameterDirection.Input),
                        new OracleParameter("in_GoodsCode",OracleDbType.NVarchar2,cre.Properties["GoodsCode"],ParameterDirection.Input),
                        new OracleParameter("in_MouldBarcode",OracleDbType.NVarchar2,cre.Properties["MouldBarcode"],ParameterDirection.Input),
                        new OracleParameter("out_Data",OracleDbType.RefCursor,null,ParameterDirection.Output)

                    };
                // The result dataset is built from the procedure's output cursor, and its first
                // table is checked for rows.
                DataSet ds = dbtran.ExecStoredProcedure("PRO_RPT_Mould_Groutingnum_AN", oracleParameter);
                if (ds == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
                {
                    sre.Status = Constant.ServiceResultStatus.NoData;
                }
                sre.Data = ds;
                // The commit runs only after the result is in hand, so an exception before this
                // point goes to the catch block without committing.
                dbtran.Commit();
                return sre;
            }
            catch (Exception ex)
            {
                // The transaction is disconnected only when its connection is still open, and then
                // the exception is rethrown.
                if (dbtran.ConnState == ConnectionState.Open)
                {
                    dbtran.Disconnect();
                }
                throw ex;
            }
        }
        #endregion
        #endregion


        #region 预计成品明细2016-3-10（分析模块）

        /// <summary>
        /// Runs PRO_RPT_ExpectFinishedProduct with in-kiln and out-of-kiln time ranges, a kiln ID
        /// and a kiln car number range. Rows come back through two output cursors, out_KilnInfo and
        /// out_Data.
        /// </summary>
        public static ServiceResultEntity GetRPT040112Data(ClientRequestEntity cre, SUserInfo sUserInfo)
        {
            IDBTransaction dbtran = ClsDbFactory.CreateDBTransaction(DataBaseType.Oracle, DataManager.ConnectionString);
            try
            {
                ServiceResultEntity sre = new ServiceResultEntity();

                OracleParameter[] oracleParameter =
                    {
                        new OracleParameter("in_AccountID",OracleDbType.Int64,sUserInfo.AccountID,ParameterDirection.Input),
                        new OracleParameter("in_InTimeBegin",OracleDbType.Date,cre.Properties["InTimeBegin"],ParameterDirection.Input),
                        new OracleParameter("in_InTimeEnd",OracleDbType.Date,cre.Properties["InTimeEnd"],ParameterDirection.Input),
                        new OracleParameter("in_OutTimeBegin",OracleDbType.Date,cre.Properties["OutTimeBegin"],ParameterDirection.Input),
                        new OracleParameter("in_OutTimeEnd",OracleDbType.Date,cre.Properties["OutTimeEnd"],ParameterDirection.Input),
                        new OracleParameter("in_KilnID",OracleDbType.Int64,cre.Properties["KilnID"],ParameterDirection.Input),
                        new OracleParameter("in_KilnCarNumBegin",OracleDbType.Int64,cre.Properties["KilnCarNumBegin"],ParameterDirection.Input),
                        new OracleParameter("in_KilnCarNumEnd",OracleDbType.Int64,cre.Properties["KilnCarNumEnd"],ParameterDirection.Input),
                        new OracleParameter("out_KilnInfo",OracleDbType.RefCursor,null,ParameterDirection.Output),
                        new OracleParameter("out_Data",OracleDbType.RefCursor,null,ParameterDirection.Output)

                    };

                // The procedure has two output cursors, so the dataset can hold more than one
                // table.
                DataSet ds = dbtran.ExecStoredProcedure("PRO_RPT_ExpectFinishedProduct", oracleParameter);
                // Only the first table is checked, so NoData reflects that table alone, whatever
                // the other cursor returned.
                if (ds == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
                {
                    sre.Status = Constant.ServiceResultStatus.NoData;
                }
                sre.Data = ds;
                dbtran.Commit();
                return sre;
            }
            catch (Exception ex)
            {
                if (dbtran.ConnState == ConnectionState.Open)
                {
                    dbtran.Disconnect();
                }
                throw ex;
            }
        }
        #endregion

        #region 窑炉出车间营业额统计表（01010112）
        /// <summary>
        /// Loads the procedure settings as table 0 and the active kilns with their turnover
        /// intervals as table 1. SetRPT04011201Data reads the edited data back in that same table
        /// order.
        /// </summary>
        public static ServiceResultEntity GetRPT04011201Data(ClientRequestEntity cre, SUserInfo sUserInfo)
        {
            IDBConnection dbconn = ClsDbFactory.CreateDBConnection(DataBaseType.Oracle, DataManager.ConnectionString);
            try
            {
                ServiceResultEntity sre = new ServiceResultEntity();
                string sqlstr = @"SELECT s.settingkey, s.procedureid, p.procedurecode, p.procedurename
  FROM tp_qco_prosetting s
 LEFT JOIN tp_pc_procedure p
    ON s.procedureid = p.procedureid
 WHERE s.accountid = :accountid";

                // Both queries bind only :accountid, so this one array serves both of them.
                OracleParameter[] oracleParameter = new OracleParameter[] { 
                    new OracleParameter("accountid",OracleDbType.Int64,sUserInfo.AccountID,ParameterDirection.Input)};
                DataSet ds = dbconn.GetSqlResultToDs(sqlstr, oracleParameter);

                sqlstr = @"SELECT k.kilnid, k.kilncode, k.kilnname, k.turnoverinterval
  FROM tp_mst_kiln k
 WHERE k.accountid = :accountid
   AND k.valueflag = '1'";

                DataTable dt = dbconn.GetSqlResultToDt(sqlstr, oracleParameter);
                // Adds the kiln table after the settings table, which keeps the index order the
                // save method depends on.
                ds.Tables.Add(dt);

                sre.Data = ds;

                return sre;
            }
            catch (Exception ex)
            {
                if (dbconn.ConnState == ConnectionState.Open)
                {
                    dbconn.Close();
                }
                throw ex;
            }
        }

        /// <summary>
        /// Writes the edited settings from cre.Data.Tables[0] and the kiln turnover intervals from
        /// Tables[1]. Every update runs in one transaction. Every WHERE clause includes the account
        /// ID, so rows of other accounts stay unchanged.
        /// </summary>
        public static ServiceResultEntity SetRPT04011201Data(ClientRequestEntity cre, SUserInfo sUserInfo)
        {
            IDBTransaction dbran = ClsDbFactory.CreateDBTransaction(DataBaseType.Oracle, DataManager.ConnectionString);
            try
            {
                ServiceResultEntity sre = new ServiceResultEntity();

                OracleParameter[] oracleParameter = null;
                string sqlstr = @"update tp_qco_prosetting s set s.procedureid=:procedureid, s.procedurecode=:procedurecode
where s.accountid=:accountid and s.settingkey=:settingkey";
                // Every row is sent whatever its RowState. Each row needs settingkey, procedureid
                // and procedurecode columns. A settingkey that matches no row updates nothing and
                // raises no error.
                foreach (DataRow dr in cre.Data.Tables[0].Rows)
                {
                    oracleParameter = new OracleParameter[] { 
                    new OracleParameter("accountid",OracleDbType.Int64,sUserInfo.AccountID,ParameterDirection.Input),
                    new OracleParameter("procedureid",OracleDbType.Int64,dr["procedureid"],ParameterDirection.Input),
                    new OracleParameter("procedurecode",OracleDbType.Varchar2,dr["procedurecode"],ParameterDirection.Input),
                    new OracleParameter("settingkey",OracleDbType.Varchar2,dr["settingkey"],ParameterDirection.Input)};
                    // A new parameter array is built for each row, so no row reuses values bound
                    // for a previous row.
                    dbran.ExecuteNonQuery(sqlstr, oracleParameter);
                }

                sqlstr = @"update tp_mst_kiln k set k.turnoverinterval=:turnoverinterval
where k.accountid=:accountid and k.kilnid=:kilnid";
                // Each kiln row needs kilnid and turnoverinterval. Only the turnover interval is
                // written back.
                foreach (DataRow dr in cre.Data.Tables[1].Rows)
                {
                    oracleParameter = new OracleParameter[] { 
                    new OracleParameter("accountid",OracleDbType.Int64,sUserInfo.AccountID,ParameterDirection.Input),
                    new OracleParameter("turnoverinterval",OracleDbType.Int64,dr["turnoverinterval"],ParameterDirection.Input),
                    new OracleParameter("kilnid",OracleDbType.Int64,dr["kilnid"],ParameterDirection.Input)};
                    dbran.ExecuteNonQuery(sqlstr, oracleParameter);
                }

                // The commit runs once, after both loops finish, so a failure on any row reaches
                // the catch block before anything is committed.
                dbran.Commit();

                return sre;
            }
            catch (Exception ex)
            {
                // As in the other transactional methods, the transaction is disconnected only when
                // its connection is open, and then the exception is rethrown.
                if (dbran.ConnState == ConnectionState.Open)
                {
                    dbran.Disconnect();
                }
                throw ex;
            }
        }
        #endregion
    }
}
