/*
 * Builds production report data from Oracle, either by calling stored procedures that return ref
 * cursors or by running SQL built in code, and returns it in a ServiceResultEntity whose Status is
 * NoData when the first result table is empty. Each public method opens its own connection or
 * transaction through ClsDbFactory and closes it in a finally block only when it still reports
 * Open. GetRPT080101SData gets its SQL text and its parameter list together from GetRPT080101SSQL,
 * which appends each optional filter and its parameter in the same step. GetRPT080104SData picks
 * one of two stored procedures by the shape of ProcedureIDS, then appends a per-kiln summary table
 * from inline SQL to the procedure's DataSet.
 */
namespace Brisalin.LANLEVO.PRD.Service.ReportModuleLogic
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Text;

    using Brisalin.LANLEVO.PRD.Basics.BaseResources.Constant;
    using Brisalin.LANLEVO.PRD.Basics.DataAccess;
    using Brisalin.LANLEVO.PRD.Service.DataModels;
    using Brisalin.LANLEVO.PRD.WCF.DataModels;

    using Oracle.DataAccess.Client;
    public partial class ReportModuleLogic
    {
        /// <summary>
        /// 根据窑车条码获取窑车明细
        /// </summary>
        /// <param name="kilnCarCode"></param>
        /// <returns></returns>
        public static ServiceResultEntity GetKilnCarStatusDetailByCode(string kilnCarCode,SUserInfo sUserInfo)
        {
            // The connection is created before the try block, so if the factory throws, the error
            // leaves without reaching the finally block; once the connection exists, the finally
            // block closes it on every exit path.
            IDBConnection db = ClsDbFactory.CreateDBConnection(DataBaseType.Oracle, DataManager.ConnectionString);
            try
            {
                db.Open();

                // Two RefCursor outputs are declared, and the code below reads them back as
                // Tables[0] and Tables[1]. The caller's AccountID is passed alongside the kiln car
                // code.
                IDataParameter[] parameters = new OracleParameter[]{
                    new OracleParameter("in_AccountID",OracleDbType.Int32,sUserInfo.AccountID,ParameterDirection.Input),
                    new OracleParameter("in_KilnCarCode",OracleDbType.Varchar2,kilnCarCode,ParameterDirection.Input),
                    new OracleParameter("out_KilnCarData",OracleDbType.RefCursor,ParameterDirection.Output),
                    new OracleParameter("out_KilnCarGoods",OracleDbType.RefCursor,ParameterDirection.Output),
                };
                DataSet dset = db.ExecStoredProcedure("PRO_RPT_GetKilnCarData", parameters);
                var result = new ServiceResultEntity();
                // Only the first table decides NoData. A car whose first cursor has rows but whose
                // second has none still returns both tables, the second one empty.
                if (dset == null || dset.Tables[0].Rows.Count == 0)
                {
                    result.Status = ServiceResultStatus.NoData;
                    return result;
                }
                // The tables are copied because a DataTable can belong to only one DataSet; adding
                // dset's own tables to the new DataSet would throw.
                result.Data = new DataSet();
                result.Data.Tables.Add(dset.Tables[0].Copy());
                result.Data.Tables.Add(dset.Tables[1].Copy());
                return result;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // The connection is closed only while it reports Open, so a failed Open does not
                // lead to a second error here.
                if (db != null && db.ConnState == ConnectionState.Open)
                {
                    db.Close();
                }
            }
        }
        /// <summary>
        /// 获取注浆工报表1显示的数据
        /// </summary>
        /// <param name="user"></param>
        /// <param name="se">注浆线 注浆组模具 开始注浆时间 完成注浆时间 模具料浆用量</param>
        /// <returns></returns>
        public static ServiceResultEntity GetRPT080101SData(SUserInfo user,RPT010201_SE se)
        {
            // db starts as null and is assigned inside the try block, which is why the finally
            // block checks it for null before closing.
            IDBConnection db = null;
            try
            {
                db = ClsDbFactory.CreateDBConnection(DataBaseType.Oracle, DataManager.ConnectionString);
                
                // The list is handed to the SQL builder, which adds each parameter at the moment
                // it appends the matching placeholder. This keeps the SQL text and the parameters
                // in step.
                List<OracleParameter> oracleParameters = new List<OracleParameter>();
                oracleParameters.Clear();

                StringBuilder strb = new StringBuilder(GetRPT080101SSQL(user, se,ref oracleParameters));
                DataTable dt = db.GetSqlResultToDt(strb.ToString(), oracleParameters.ToArray());

                ServiceResultEntity result = new ServiceResultEntity();
                // A null table or a table with zero rows becomes NoData with no Data set;
                // otherwise the single table is returned as the only table of a new DataSet.
                if (dt == null || dt.Rows.Count == 0)
                {
                    result.Status = ServiceResultStatus.NoData;
                    return result;
                }

                result.Data = new DataSet();
                result.Data.Tables.Add(dt); 

                return result;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (db != null && db.ConnState == ConnectionState.Open)
                    db.Close();
            }
        }

        /// <summary>
        /// The query has an outer part gd that summarises grouting detail rows per line, grouting
        /// mould, mould code, goods and line detail. It left-joins a quality summary zl per mould
        /// code, then goods, line detail and mould status. Date filters are placed both inside the
        /// subqueries and on the outer query.
        /// </summary>
        private static string GetRPT080101SSQL(SUserInfo user, RPT010201_SE se, ref List<OracleParameter> parameters)
        {
            // AccountID is added once, but :AccountID occurs in several subqueries of the text
            // below.
            parameters.Add(new OracleParameter(":AccountID", OracleDbType.Int32, user.AccountID, ParameterDirection.Input));

            // The gd subquery is left open here, because optional filters are appended to its
            // WHERE clause before the GROUP BY closes it. Since only rows with groutingflag '1'
            // pass, groutingnum equals the row count of each group. wm_concat with distinct folds
            // the user codes of a group into one comma-separated string.
            string str = @"
                            select gd.groutinglinecode,
                           gd.groutingmouldcode,
                           gd.mouldcode,
                           gd.usercode,
                           gs.goodscode,
                           gs.goodsname,
                           gs.goodsspecification,
                           gms.gmouldstatusname, -- 模具状态
                           --gs.goodsmodel,
                           gd.groutingcount, -- 注浆次数
                           --gd.groutingnum,
                           gd.scrapnum, -- 开模损坯数
                           gd.deliverpnum, -- 交坯数
                           gd.mingroutingdate, -- 开始注浆时间
                           gd.maxgroutingdate, -- 最后注浆时间
                           gld.beginuseddate, -- 开始使用时间
                           gld.enduseddate, -- 结束使用时间
                           zl.OutKilnCount, -- 质量登记数
                           zl.GoodCount, -- 正品数
                           zl.SubstandardCount, -- 副品数
                           zl.ReFireCount, -- 重烧数
                           zl.BadCount -- 次品数
                      from (select gdd.groutinglinecode,
                                   gdd.groutingmouldcode,
                                   gdd.mouldcode,
                                   gdd.goodsid,
                                   gdd.groutinglinedetailid,
                                   wmsys.wm_concat(distinct to_char(gdd.usercode)) usercode,
                                   max(gdd.groutingcount) groutingcount,
                                   sum(decode(gdd.groutingflag, '1', 1, 0)) groutingnum,
                                   sum(decode(gdd.scrapflag, '1', 1, 0)) scrapnum,
                                   sum(decode(gdd.deliverflag, '1', 1, 0)) deliverpnum,
                                   min(gdd.groutingdate) mingroutingdate,
                                   max(gdd.groutingdate) maxgroutingdate
                              from tp_pm_groutingdailydetail gdd
                             where gdd.groutingflag = '1'
                               and gdd.AccountID = :AccountID
                                
                        ";

            // instr(...)>0 is a substring test, not an equality test. A filter of "A1" matches
            // line codes "A1", "A10" and "BA1". A null or empty value adds no filter and no
            // parameter.
            if (!string.IsNullOrEmpty(se.groutinglinecode))
            {
                str += @"  and instr(gdd.groutinglinecode,:groutinglinecode)>0";
                parameters.Add(new OracleParameter(":groutinglinecode", OracleDbType.NVarchar2, se.groutinglinecode, ParameterDirection.Input));
            }
            if (!string.IsNullOrEmpty(se.groutingmouldcode))
            {
                str += @"  and instr(gdd.groutingmouldcode,:groutingmouldcode)>0";
                parameters.Add(new OracleParameter(":groutingmouldcode", OracleDbType.NVarchar2, se.groutingmouldcode, ParameterDirection.Input));
            }
            // This closes gd and opens zl, which counts distinct barcode/mould/batch rows with
            // procedureid 11 per mould code. GoodCount counts a row unless it has a defect and
            // level 5, 6 or 7, while levels 7, 6 and 5 with a defect feed SubstandardCount,
            // ReFireCount and BadCount. For example, a level-6 row with a defect adds 1 to
            // ReFireCount and 0 to GoodCount, but a level-6 row with no defect adds 1 to
            // GoodCount.
            str += @"
                           group by gdd.groutinglinecode,
                                  gdd.groutingmouldcode,
                                  gdd.mouldcode,
                                  gdd.goodsid,
                                  gdd.groutinglinedetailid) gd
                  left join (select pdbc.mouldcode,
                                    sum(1) OutKilnCount,
                                    sum(case
                                          when defect.defectprocedureid is not null and
                                               glt.goodsleveltypeid in (5, 6, 7) then
                                           0
                                          else
                                           1
                                        end) GoodCount,
                                    sum(case
                                          when defect.defectprocedureid is not null and
                                               glt.goodsleveltypeid = 7 then
                                           1
                                          else
                                           0
                                        end) SubstandardCount,
                                    sum(case
                                          when defect.defectprocedureid is not null and
                                               glt.goodsleveltypeid = 6 then
                                           1
                                          else
                                           0
                                        end) ReFireCount,
                                    sum(case
                                          when defect.defectprocedureid is not null and
                                               glt.goodsleveltypeid = 5 then
                                           1
                                          else
                                           0
                                        end) BadCount
                               from (select distinct pd.barcode,
                                                     pd.mouldcode,
                                                     pd.kilncarbatchno
                                       from tp_pm_productiondata pd
                                      where pd.valueflag = '1'";
            // Only the start date narrows the production rows inside zl; endCreateTime is applied
            // only to the outer gd dates further down.
            if (se.beginCreateTime!=null)
            {
                str += @"      and pd.createtime>=:groutingDateStart ";
                parameters.Add(new OracleParameter(":groutingDateStart", OracleDbType.Date, se.beginCreateTime.Value, ParameterDirection.Input));
            }
            // glt keeps the newest production record per barcode and kiln car batch: ROW_NUMBER
            // orders by productiondataid descending, and dataid = 1 keeps the top row. It is then
            // matched to pdbc on both batch number and barcode.
            str += @"
                                        and pd.procedureid = 11
                                        and pd.AccountID = :AccountID) pdbc
                               left join (select kcbc.barcode,
                                                kcbc.kilncarbatchno,
                                                kcbc.goodsleveltypeid,
                                                kcbc.productiondataid
                                           from (select pd.barcode,
                                                        pd.kilncarbatchno,
                                                        pd.goodsleveltypeid,
                                                        pd.productiondataid,
                                                        ROW_NUMBER() OVER(PARTITION BY pd.barcode, pd.kilncarbatchno ORDER BY pd.productiondataid desc) AS dataid
                                                   from tp_pm_productiondata pd
                                                  where pd.valueflag = '1'
                                                       --and pd.AccountID = :AccountID
                                                    and pd.AccountID = :AccountID";
            // The same start-date parameter is added again, one entry for each time the
            // :groutingDateStart placeholder appears in the text.
            if (se.beginCreateTime != null)
            {
                str += @"      and pd.createtime>=:groutingDateStart ";
                parameters.Add(new OracleParameter(":groutingDateStart", OracleDbType.Date, se.beginCreateTime.Value, ParameterDirection.Input));
            }
            // length() of an empty or null batch number is null in Oracle, so rows without a batch
            // number are dropped, along with rows whose modeltype is not -1.
            str += @" and length(pd.kilncarbatchno) > 0
                                                    and pd.modeltype = -1) kcbc
                                          where kcbc.dataid = 1) glt
                                 on pdbc.kilncarbatchno = glt.kilncarbatchno
                                and pdbc.barcode = glt.barcode
                               left join (select productiondataid, min(defectprocedureid) defectprocedureid
                                           from tp_pm_defect def
                                          where def.valueflag = '1'";
            // This is the third occurrence of :groutingDateStart, here limiting defect rows by
            // their own create time.
            if (se.beginCreateTime != null)
            {
                str += @"      and def.createtime>=:groutingDateStart ";
                parameters.Add(new OracleParameter(":groutingDateStart", OracleDbType.Date, se.beginCreateTime.Value, ParameterDirection.Input));
            }
            // The line detail join uses both the detail id and the mould code. Mould status is
            // reached through the line detail, so a row without a line detail match has a null
            // status name. The "where 1=1" clause lets every later filter start with "and".
            str += @"
                                            and def.AccountID = :AccountID group by productiondataid) defect
                                 on defect.productiondataid = glt.productiondataid
                              group by pdbc.mouldcode) zl
                    on zl.mouldcode = gd.mouldcode
                  left join tp_mst_goods gs
                    on gs.goodsid = gd.goodsid
                  left join tp_pc_groutinglinedetail gld
                    on gld.groutinglinedetailid = gd.groutinglinedetailid
                   and gld.mouldcode = gd.mouldcode
                  left join tp_sys_gmouldstatus gms
                    on gms.gmouldstatusid = gld.gmouldstatus
                where 1=1 
                        ";
           
            // gs comes from a left join, so once this filter is applied, rows with no matching
            // goods record drop out because instr on null is not greater than zero.
            if (!string.IsNullOrEmpty(se.goodscode))
            {
                str += @"  and instr(gs.goodscode,:goodscode)>0";
                parameters.Add(new OracleParameter(":goodscode", OracleDbType.NVarchar2, se.goodscode, ParameterDirection.Input));
            }
            // The match runs against the concatenated user list of the group. A group matches when
            // any of its user codes, or any substring that spans them, contains the value.
            if (!string.IsNullOrEmpty(se.groutingUserCode))
            {
                str += @"  and instr(gd.usercode,:usercode)>0";
                parameters.Add(new OracleParameter(":usercode", OracleDbType.NVarchar2, se.groutingUserCode, ParameterDirection.Input));
            }

            // The first pair of bounds applies to the earliest grouting date of each group and the
            // second pair to the latest. Both are inclusive, and any bound that is null is
            // omitted.
            if (se.beginCreateTime != null)
            {
                str += @"      and gd.mingroutingdate>=:CreateTimeStart ";
                parameters.Add(new OracleParameter(":CreateTimeStart", OracleDbType.Date, se.beginCreateTime.Value, ParameterDirection.Input));
            }
            if (se.endCreateTime != null)
            {
                str += @"    and   gd.mingroutingdate<=:CreateTimeEnd ";
                parameters.Add(new OracleParameter(":CreateTimeEnd", OracleDbType.Date, se.endCreateTime.Value, ParameterDirection.Input));
            }
            if (se.beginCreateTime2 != null)
            {
                str += @"    and    gd.maxgroutingdate>=:CreateTimeotherStart2 ";
                parameters.Add(new OracleParameter(":CreateTimeotherStart2", OracleDbType.Date, se.beginCreateTime2.Value, ParameterDirection.Input));
            }
            if (se.endCreateTime2 != null)
            {
                str += @"    and  gd.maxgroutingdate<=:CreateTimeotherEnd2";
                parameters.Add(new OracleParameter(":CreateTimeotherEnd2", OracleDbType.Date, se.endCreateTime2.Value, ParameterDirection.Input));
            }
            // Status is an equality match on gmouldstatusid, passed as NVarchar2 and compared with
            // whatever type that column holds.
            if (!string.IsNullOrEmpty(se.gmouldstatus))
            {
                str += @"  and gms.gmouldstatusid=:gmouldstatus";
                parameters.Add(new OracleParameter(":gmouldstatus", OracleDbType.NVarchar2, se.gmouldstatus, ParameterDirection.Input));
            }
            
            // Ordering uses the output column aliases of the outer select.
            str += @"  order by groutinglinecode,groutingmouldcode";
            return str;
        }
        /// <summary>
        /// 获取交坯统计报表
        /// </summary>
        /// <param name="user"></param>
        /// <param name="se"></param>
        /// <returns></returns>
        public static ServiceResultEntity GetRPT080102SData(SUserInfo user, RPT080102_SE se)
        {
            // This method uses a transaction object. Connect opens it, one stored procedure call
            // returns three ref cursors, and Commit runs only on the path that returns data.
            IDBTransaction db = null;
            try
            {
                db = ClsDbFactory.CreateDBTransaction(DataBaseType.Oracle, DataManager.ConnectionString);
                db.Connect();
                IDataParameter[] paramers = new OracleParameter[]{
                     new OracleParameter("in_AccountID", OracleDbType.Int32, user.AccountID, ParameterDirection.Input),
                     new OracleParameter("in_BeginDate", OracleDbType.Date,se.startDateTime, ParameterDirection.Input),
                     new OracleParameter("in_EndDate", OracleDbType.Date,se.endDateTime, ParameterDirection.Input), 
                     new OracleParameter("in_deliverprocess", OracleDbType.Varchar2, se.DeliverProcedureIDS, ParameterDirection.Input), 
                     new OracleParameter("in_IntoKilnProcess", OracleDbType.Varchar2, se.IntoProcedureIDS, ParameterDirection.Input), 
                     new OracleParameter("in_OutKilnProcess", OracleDbType.Varchar2, se.OutProcedureIDS, ParameterDirection.Input), 
                     new OracleParameter("in_QualityProcess", OracleDbType.Varchar2, se.ProcedureIDS, ParameterDirection.Input),
                     new OracleParameter("in_DefectFine", OracleDbType.Varchar2, se.DefectFineIDS, ParameterDirection.Input),
                     new OracleParameter("in_Impurity", OracleDbType.Varchar2, se.DefectIDS, ParameterDirection.Input),
                     new OracleParameter("out_Production",OracleDbType.RefCursor,ParameterDirection.Output),
                     new OracleParameter("out_Deliver",OracleDbType.RefCursor,ParameterDirection.Output),
                     new OracleParameter("out_Repair",OracleDbType.RefCursor,ParameterDirection.Output)
                };
                db.IsCommandTimeout = false;
                DataSet dset = db.ExecStoredProcedure("PRO_RPT_GetDeliver_Production", paramers);
                ServiceResultEntity result = new ServiceResultEntity();
                // Tables.Count is checked before Tables[0] is read, so a procedure that returns no
                // tables also yields NoData. Only the first table's row count is used for this
                // check.
                if (dset == null || dset.Tables.Count == 0 || dset.Tables[0].Rows.Count == 0)
                {
                    result.Status = ServiceResultStatus.NoData;
                    return result;
                }
                result.Data = new System.Data.DataSet();
                // The returned DataSet is the procedure's own DataSet with all of its tables, not
                // a copy.
                result.Data = dset;
                // The NoData return leaves before Commit. In both cases the finally block
                // disconnects.
                db.Commit();
                return result;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // Disconnect runs only when the connection is still Open, on success and on error
                // alike.
                if (db != null && db.ConnState == ConnectionState.Open)
                    db.Disconnect();
            }
        }

        /// <summary>
        /// 获取质检统计报表
        /// </summary>
        /// <param name="user"></param>
        /// <param name="se"></param>
        /// <returns></returns>
        public static ServiceResultEntity GetRPT080103SData(SUserInfo user, RPT080103_SE se)
        {
            IDBTransaction db = null;
            try
            {
                // This follows the same pattern as the delivery report, with a different
                // procedure-id list set that includes hand-over procedures and two defect lists,
                // and a single output cursor.
                db = ClsDbFactory.CreateDBTransaction(DataBaseType.Oracle, DataManager.ConnectionString);
                db.Connect();
                IDataParameter[] paramers = new OracleParameter[]{
                     new OracleParameter("in_AccountID", OracleDbType.Int32, user.AccountID, ParameterDirection.Input),
                     new OracleParameter("in_BeginDate", OracleDbType.Date,se.startDateTime, ParameterDirection.Input),
                     new OracleParameter("in_EndDate", OracleDbType.Date,se.endDateTime, ParameterDirection.Input), 
                     new OracleParameter("in_Process", OracleDbType.Varchar2, se.ProcedureIDS, ParameterDirection.Input), 
                     new OracleParameter("in_HandOverProcess", OracleDbType.Varchar2, se.HandOverProcedureIDS, ParameterDirection.Input), 
                     new OracleParameter("in_OutKilnProcess", OracleDbType.Varchar2, se.OutProcedureIDS, ParameterDirection.Input), 
                     new OracleParameter("in_QualityProcess", OracleDbType.Varchar2, se.QualityProcedureIDS, ParameterDirection.Input),
                     new OracleParameter("in_Defect1", OracleDbType.Varchar2, se.DefectIDS, ParameterDirection.Input),
                     new OracleParameter("in_Defect2", OracleDbType.Varchar2, se.DefectIDS2, ParameterDirection.Input),
                     new OracleParameter("out_Production",OracleDbType.RefCursor,ParameterDirection.Output)
                };
                db.IsCommandTimeout = false;
                DataSet dset = db.ExecStoredProcedure("PRO_RPT_GetStandard_Production", paramers);
                ServiceResultEntity result = new ServiceResultEntity();
                if (dset == null || dset.Tables.Count == 0 || dset.Tables[0].Rows.Count == 0)
                {
                    result.Status = ServiceResultStatus.NoData;
                    return result;
                }
                result.Data = new System.Data.DataSet();
                result.Data = dset;
                db.Commit();
                return result;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (db != null && db.ConnState == ConnectionState.Open)
                    db.Disconnect();
            }
        }

        /// <summary>
        /// 获取窑产量报表
        /// </summary>
        /// <param name="user"></param>
        /// <param name="se"></param>
        /// <returns></returns>
        public static ServiceResultEntity GetRPT080104SData(SUserInfo user, RPT080103_SE se)
        {
            IDBTransaction db = null;
            try
            {
                db = ClsDbFactory.CreateDBTransaction(DataBaseType.Oracle, DataManager.ConnectionString);
                db.Connect();
                // This method reuses RPT080103_SE but sends no hand-over procedure list. Its
                // parameter set is otherwise the same as the quality report's without that entry.
                IDataParameter[] paramers = new OracleParameter[]{
                     new OracleParameter("in_AccountID", OracleDbType.Int32, user.AccountID, ParameterDirection.Input),
                     new OracleParameter("in_BeginDate", OracleDbType.Date,se.startDateTime, ParameterDirection.Input),
                     new OracleParameter("in_EndDate", OracleDbType.Date,se.endDateTime, ParameterDirection.Input), 
                     new OracleParameter("in_Process", OracleDbType.Varchar2, se.ProcedureIDS, ParameterDirection.Input), 
                     new OracleParameter("in_OutKilnProcess", OracleDbType.Varchar2, se.OutProcedureIDS, ParameterDirection.Input), 
                     new OracleParameter("in_QualityProcess", OracleDbType.Varchar2, se.QualityProcedureIDS, ParameterDirection.Input),
                     new OracleParameter("in_Defect1", OracleDbType.Varchar2, se.DefectIDS, ParameterDirection.Input),
                     new OracleParameter("in_Defect2", OracleDbType.Varchar2, se.DefectIDS2, ParameterDirection.Input),
                     new OracleParameter("out_Production",OracleDbType.RefCursor,ParameterDirection.Output)
                };


                db.IsCommandTimeout = false;
                DataSet dset = null;
                // The procedure is chosen by the form of ProcedureIDS. For "12"
                // PRO_RPT_GetKilnProduction runs, while "12,13" runs PRO_RPT_GetKilnProduction2. A
                // null ProcedureIDS throws NullReferenceException here, before any procedure runs.
                if (se.ProcedureIDS.Contains(","))
                {
                    dset = db.ExecStoredProcedure("PRO_RPT_GetKilnProduction2", paramers);
                }
                else
                {
                    dset = db.ExecStoredProcedure("PRO_RPT_GetKilnProduction", paramers);
                }
                ServiceResultEntity result = new ServiceResultEntity();
                if (dset == null || dset.Tables.Count == 0 || dset.Tables[0].Rows.Count == 0)
                {
                    result.Status = ServiceResultStatus.NoData;
                    return result;
                }
                // The procedure's DataSet becomes the result directly, so the summary table added
                // below ends up after the procedure's tables.
                result.Data = dset;

                // kilnData keeps kiln car records for the account inside the inclusive date range
                // whose procedure id is in the list. Both sides are wrapped in commas, so for
                // "12,13" the text ",12,13," contains ",13," but not ",1,". kd counts kiln car
                // records per procedure, user, kiln and calendar day (trunc drops the time). kpd
                // counts production rows that share procedure, kiln and batch number. Because kpd
                // is left-joined, kpcount is null for groups with no production rows.
                const string sql = @"WITH kilnData AS
 (SELECT k.usercode
        ,kiln.kilncode
        ,p.procedurename
        ,trunc(k.createtime) kdate
        ,k.userid
        ,k.procedureid
        ,k.kilnid
        ,k.KILNCARBATCHNO
    FROM tp_pm_kilncardata k
    LEFT JOIN tp_mst_kiln kiln
      ON kiln.kilnid = k.kilnid
    LEFT JOIN tp_pc_procedure p
      ON p.procedureid = k.procedureid
   WHERE k.valueflag = '1'
     AND k.AccountID = :in_AccountID
     AND k.createtime >= :in_BeginDate
     AND k.createtime <= :in_EndDate
     AND instr(',' || :procedureids || ',', ',' || k.procedureid || ',') > 0)
SELECT kd.procedurename
      ,kd.usercode
      ,kd.kilncode
      ,kd.kdate
      ,kd.kcount
      ,kpd.kpcount
  FROM (SELECT kk.procedurename
              ,kk.usercode
              ,kk.kilncode
              ,kk.kdate
              ,kk.procedureid
              ,kk.userid
              ,kk.kilnid
              ,COUNT(*) kcount
          FROM kilnData kk
         GROUP BY kk.procedurename
                 ,kk.usercode
                 ,kk.kilncode
                 ,kk.kdate
                 ,kk.procedureid
                 ,kk.userid
                 ,kk.kilnid) kd
  LEFT JOIN (SELECT kk.kdate
                   ,kk.procedureid
                   ,kk.userid
                   ,kk.kilnid
                   ,COUNT(*) kpcount
               FROM kilnData kk
              INNER JOIN tp_pm_productiondata pd
                 ON pd.valueflag = '1'
                AND pd.procedureid = kk.procedureid
                AND pd.kilnid = kk.kilnid
                AND pd.KILNCARBATCHNO = kk.KILNCARBATCHNO
              GROUP BY kk.kdate, kk.procedureid, kk.userid, kk.kilnid) kpd
    ON kpd.kdate = kd.kdate
   AND kpd.procedureid = kd.procedureid
   AND kpd.userid = kd.userid
   AND kpd.kilnid = kd.kilnid
 ORDER BY kd.procedurename, kd.usercode, kd.kilncode, kd.kdate";



                // The parameter names match the placeholders in the SQL above and carry the same
                // account, date and procedure-list values that went to the stored procedure.
                var oraParams = new OracleParameter[]
                                    {
                                        new OracleParameter(":in_AccountID", OracleDbType.Int32, user.AccountID, ParameterDirection.Input),
                                        new OracleParameter(":in_BeginDate", OracleDbType.Date, se.startDateTime, ParameterDirection.Input),
                                        new OracleParameter(":in_EndDate", OracleDbType.Date, se.endDateTime, ParameterDirection.Input),
                                        new OracleParameter(":procedureids", OracleDbType.Varchar2,se.ProcedureIDS, ParameterDirection.Input)
                                    };

                var dt = db.GetSqlResultToDt(sql, oraParams);

                // A null table is skipped, but an empty table is still added. The result may
                // therefore end with an empty summary table behind the procedure data.
                if (dt != null)
                {
                    result.Data.Tables.Add(dt);
                }
                // Commit runs only after both reads succeed; an exception in either one skips it
                // and goes to the finally block.
                db.Commit();
                return result;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (db != null && db.ConnState == ConnectionState.Open)
                    db.Disconnect();
            }
        }
    }
}
