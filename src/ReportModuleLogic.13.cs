/*
 * Builds and runs Oracle report queries over kiln car and production records. Optional search
 * fields become parameterised WHERE conditions, and GROUP BY ROLLUP adds subtotal and grand total
 * rows. Each public Get...Data method opens a connection and calls its SQL builder, which returns
 * the query text while filling a shared parameter list. The method then runs the query into a
 * DataTable, wraps it in a ServiceResultEntity and closes the connection in finally. The three
 * builders here add each bind value at the point where its placeholder is appended, so list order
 * follows text order. An outer query then filters and relabels the rollup markers, so only detail
 * rows and chosen subtotal levels are returned.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Brisalin.LANLEVO.PRD.Basics.BaseResources.Constant;
using Brisalin.LANLEVO.PRD.Basics.DataAccess;
using Brisalin.LANLEVO.PRD.Service.DataModels;
using Brisalin.LANLEVO.PRD.WCF.DataModels;
using Oracle.DataAccess.Client;

namespace Brisalin.LANLEVO.PRD.Service.ReportModuleLogic
{
    public partial class ReportModuleLogic
    {

        #region 窑车批次报表生成
        /// <summary>
        /// 获取窑车批次报表生成-SQL(主表)
        /// </summary>
        /// <param name="user">用户信息</param>
        /// <param name="se">查询参数</param>
        /// <returns>信息</returns>
        private static String GetRPT030104SSQL(SUserInfo user, RPT030104_SE se, ref List<OracleParameter> parameters)
        {
            var str = "";
            // AccountID and ProcedureModelTypeID are bound on every call because the base WHERE
            // always uses them. They come first because their placeholders open the text.
            parameters.Add(new OracleParameter(":AccountID", OracleDbType.Int32, user.AccountID, System.Data.ParameterDirection.Input));
            parameters.Add(new OracleParameter(":ProcedureModelTypeID", OracleDbType.Int32, se.ProcedureModelTypeID, System.Data.ParameterDirection.Input));


            // The outer select turns rollup markers into display labels. The inner query marks a
            // rolled-up Createtime as '小计', Usercode as '合计' and model type as '总计'. A per-kiln
            // row (Usercode '合计', real Kilncode) therefore shows model type '--', Kilncode '合计',
            // Usercode '--' and Createtime '--'. A per-user row (Createtime '小计', real Usercode)
            // shows Usercode '小计' and Kilncode '--'. Createtime is formatted to the minute, so
            // records in one minute share a group.
            str = @"select decode(Createtime,'小计',decode(Proceduremodeltypename,'总计','总计','--'),Proceduremodeltypename) Proceduremodeltypename,
 decode(usercode,'合计',decode(Kilncode,'--','--','合计'),decode(createtime,'小计','--',Kilncode)) Kilncode,
 decode(Createtime,'小计',decode(usercode,'合计','--','小计'),Usercode) Usercode,
 decode(Kilncarcode,'--','--',Createtime) Createtime,
Kilncarcode,
Remarks,
 KilnCarCount
 from 
(
    select 
    decode(grouping(TP_SYS_ProcedureModelType.Proceduremodeltypename),1,'总计',TP_SYS_ProcedureModelType.Proceduremodeltypename) Proceduremodeltypename,
    decode(grouping(TP_MST_Kiln.Kilncode),1,'--',TP_MST_Kiln.Kilncode) Kilncode,
    decode(grouping(TP_PM_KilnCarData.Usercode),1,'合计',TP_PM_KilnCarData.Usercode) Usercode,
    decode(grouping(TP_MST_KilnCar.Kilncarcode),1,'--',TP_MST_KilnCar.Kilncarcode) Kilncarcode,
    decode(grouping(TP_PM_KilnCarData.Remarks),1,'--',TP_PM_KilnCarData.Remarks) Remarks,
    decode(grouping(TP_PM_KilnCarData.Createtime),1,'小计',TP_PM_KilnCarData.Createtime) Createtime,
    count(TP_PM_KilnCarData.Kilncarid) as KilnCarCount
    from
    (
        select
        to_char(TP_PM_KilnCarData.Createtime,'yyyy-mm-dd hh24:mi') Createtime,
        TP_PM_KilnCarData.Modeltype,
        TP_PM_KilnCarData.Kilncarid,
        TP_PM_KilnCarData.Kilnid,
        TP_PM_KilnCarData.Userid,
        TP_PM_KilnCarData.Remarks,
        TP_PM_KilnCarData.Accountid,
        TP_PM_KilnCarData.Usercode
      from TP_PM_KilnCarData
      left join TP_MST_KilnCar kc on kc.kilncarid = TP_PM_KilnCarData.Kilncarid
      where TP_PM_KilnCarData.Accountid=:AccountID
      and TP_PM_KilnCarData.Valueflag=1
      and TP_PM_KilnCarData.Modeltype=:ProcedureModelTypeID ";//窑车信息表

            // Optional filters are appended inside the innermost subquery, before its closing
            // parenthesis, so they narrow rows before grouping. Each one adds its parameter
            // straight after its placeholder text.
            if (se.KilnID != null)
            {
                str += @" AND TP_PM_KilnCarData.KilnID=:KilnID ";
                parameters.Add(new OracleParameter(":KilnID", OracleDbType.Int32, se.KilnID, System.Data.ParameterDirection.Input));

            }
 
            // Substring match: instr gives a 1-based position, so any occurrence passes, e.g.
            // 'K12' matches 'AK123'. The test is on the left-joined kc, so a row with no kiln car
            // match fails it.
            if (!string.IsNullOrEmpty(se.KilnCarCode))
            {
   
                str += @" AND  instr(kc.KilnCarCode, :KilnCarCode ) > 0";
                parameters.Add(new OracleParameter(":KilnCarCode", OracleDbType.NVarchar2, se.KilnCarCode, System.Data.ParameterDirection.Input));
            }

            // When both bounds are set and Begin exceeds End, the range wraps around: Begin 90 and
            // End 10 keep numbers >= 90 or <= 10. Otherwise each set bound applies alone, so Begin
            // 10 and End 90 keep 10 to 90, and equal bounds keep one number.
            if (se.KilnCarNumBegin != null && se.KilnCarNumEnd != null && se.KilnCarNumBegin.Value > se.KilnCarNumEnd.Value)//Begin 大于 End
            {
                str += @" AND (kc.KilnCarNum >= :KilnCarNumBegin or kc.KilnCarNum <= :KilnCarNumEnd)";
                parameters.Add(new OracleParameter(":KilnCarNumBegin", OracleDbType.Int32, se.KilnCarNumBegin, System.Data.ParameterDirection.Input));
                parameters.Add(new OracleParameter(":KilnCarNumEnd", OracleDbType.Int32, se.KilnCarNumEnd, System.Data.ParameterDirection.Input));
            }
            else {

                if (se.KilnCarNumBegin != null)
                {
                    str += @" AND kc.KilnCarNum >= :KilnCarNumBegin ";
                    parameters.Add(new OracleParameter(":KilnCarNumBegin", OracleDbType.Int32, se.KilnCarNumBegin, System.Data.ParameterDirection.Input));
                }
                if (se.KilnCarNumEnd != null)
                {
                    str += @" AND kc.KilnCarNum <= :KilnCarNumEnd ";
                    parameters.Add(new OracleParameter(":KilnCarNumEnd", OracleDbType.Int32, se.KilnCarNumEnd, System.Data.ParameterDirection.Input));
                }
            }
            // Both time bounds are inclusive and compare the raw CreateTime column, not the
            // minute-formatted text in the select list.
            if (se.CreateTimeStart != null)
            {
                str += @" AND TP_PM_KilnCarData.CreateTime>=:CreateTimeStart ";
                parameters.Add(new OracleParameter(":CreateTimeStart", OracleDbType.Date, se.CreateTimeStart.Value, System.Data.ParameterDirection.Input));
            }
            if (se.CreateTimeEnd != null)
            {
                str += @" AND TP_PM_KilnCarData.CreateTime<= :CreateTimeEnd";
                parameters.Add(new OracleParameter(":CreateTimeEnd", OracleDbType.Date, se.CreateTimeEnd.Value, System.Data.ParameterDirection.Input));
            }

            // This closes the filtered subquery. The inner joins then drop rows whose model type,
            // kiln car or kiln has no master record.
            str +=@"   ) TP_PM_KilnCarData
  inner join TP_SYS_ProcedureModelType on TP_SYS_ProcedureModelType.Proceduremodeltypeid=TP_PM_KilnCarData.Modeltype
  inner join TP_MST_KilnCar on TP_MST_KilnCar.Kilncarid=TP_PM_KilnCarData.Kilncarid
  inner join TP_MST_Kiln on TP_MST_Kiln.Kilnid=TP_PM_KilnCarData.Kilnid
  where 1=1";

            //窑车 关联ID 集合
            if (!string.IsNullOrEmpty(se.UserIDS))
            {
                // Comma-list membership: wrapping both the list and the ID in commas stops partial
                // matches. For example, '3,15,27' becomes ',3,15,27,', which contains ',15,' but
                // not ',5,'.
                str += @"  AND instr(','||:UserIDS||',',','||TP_PM_KilnCarData.UserID||',')>0";
                parameters.Add(new OracleParameter(":UserIDS", OracleDbType.NVarchar2, se.UserIDS, System.Data.ParameterDirection.Input));
            }

            // ROLLUP over six columns gives seven levels, from full detail down to the grand
            // total. The outer WHERE keeps detail rows (real Kilncarcode), the per-kiln level
            // (Usercode '合计', real Kilncode), the per-user level (Createtime '小计', real Kilncode)
            // and the grand total. The levels that roll up only Kilncarcode, or Kilncarcode and
            // Remarks, and the model-type-only level are filtered out.
            str += @"group by rollup(
      TP_SYS_ProcedureModelType.Proceduremodeltypename,
      TP_MST_Kiln.Kilncode,
      TP_PM_KilnCarData.Usercode,
       TP_PM_KilnCarData.Createtime,
      TP_PM_KilnCarData.Remarks,
       TP_MST_KilnCar.Kilncarcode
   )
   ) temp
    where (Kilncarcode !='--' ) 
    or 
    (Remarks='--'  and Usercode='合计' and kilncode!='--')
    or (Remarks='--' and Proceduremodeltypename='总计')
    or (Remarks='--' and createtime='小计' and kilncode!='--')";


            // Only the text is returned; the caller must pass it together with the bind values
            // already placed in parameters.
            return str;

        }
        #endregion


        #region 领用批次报表生成
        /// <summary>
        /// 获取领用批次报表生成-SQL(主表)
        /// </summary>
        /// <param name="user">用户信息</param>
        /// <param name="se">查询参数</param>
        /// <returns>信息</returns>
        public static ServiceResultEntity GetRPT030104IData(SUserInfo user, RPT030104_SE se)
        {
            // db starts as null so that finally can tell whether a connection was created before
            // anything threw.
            IDBConnection db = null;
            try
            {
                db = ClsDbFactory.CreateDBConnection(DataBaseType.Oracle, DataManager.ConnectionString);
                List<OracleParameter> parameters = new List<OracleParameter>();
                // The builder appends bind values to this list while it writes the SQL, so the
                // list is only complete after the call returns.
                StringBuilder str = new StringBuilder(GetRPT030104ISQL(user, se,ref parameters));

                var dtResult = db.GetSqlResultToDt(str.ToString(), parameters.ToArray());
                ServiceResultEntity sre = new ServiceResultEntity();
                // A null or empty result is reported as Fail without assigning Data, so callers
                // should check Status before reading Data.
                if (dtResult == null || dtResult.Rows.Count == 0)
                {
                    sre.Status = ServiceResultStatus.Fail;
                    return sre;
                }

                // On success the result carries a new DataSet holding just this table; Status is
                // not assigned on this path.
                sre.Data = new System.Data.DataSet();
                sre.Data.Tables.Add(dtResult);  //数据主表                
                return sre;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // The connection is closed only if it is open, whether the query succeeded,
                // returned early or threw.
                if (db != null && db.ConnState == System.Data.ConnectionState.Open)
                {
                    db.Close();
                }
            }
        }


        /// <summary>
        /// 获取领用批次报表生成列表获取SQL（子表热成型）
        /// </summary>
        /// <param name="user">用户信息</param>
        /// <param name="se">查询参数</param>
        /// <returns>SQL</returns>
        private static String GetRPT030104ISQL(SUserInfo user, RPT030104_SE se, ref List<OracleParameter> parameters)
        {
            var str = "";
            // These are the same two binds the base WHERE always needs, placed first to match the
            // text order.
            parameters.Add(new OracleParameter(":AccountID", OracleDbType.Int32, user.AccountID, System.Data.ParameterDirection.Input));
            parameters.Add(new OracleParameter(":ProcedureModelTypeID", OracleDbType.Int32, se.ProcedureModelTypeID, System.Data.ParameterDirection.Input));
            // Here the inner query marks a rolled-up Kilncarcode as '合计' and Usercode as '--'. A
            // per-user row (Kilncarcode '合计', real Usercode) shows Usercode '合计'. A per-kiln-car
            // row (Createtime '小计', real Kilncarcode) shows Kilncarcode '小计'. The grand total
            // shows '总计' in the model type column and '--' elsewhere. Createtime is blanked on
            // every row whose Goodscode is '--'.
            str += @"SELECT decode(createtime,'小计',decode(proceduremodeltypename,'总计','总计','--'),proceduremodeltypename) proceduremodeltypename,
             decode(createtime,'小计','--',kilncode) kilncode,
             decode(kilncarcode,'合计',decode(usercode,'--','--','合计'),decode(createtime,'小计','--',usercode)) usercode,
            decode(createtime,'小计',decode(kilncarcode,'合计','--','小计'),kilncarcode) kilncarcode,
             decode(goodscode,'--','--',createtime) createtime,
             GOODSTYPENAME,
            Goodscode,
             GOODSSPECIFICATION,
            GoodsCount
             from
            (
                SELECT 
                decode(grouping(TP_SYS_ProcedureModelType.Proceduremodeltypename),1,'总计',TP_SYS_ProcedureModelType.Proceduremodeltypename) Proceduremodeltypename,
                decode(grouping(TP_PM_ProductionData.Kilncode),1,'--',TP_PM_ProductionData.Kilncode) Kilncode,
                decode(grouping(TP_PM_ProductionData.Usercode),1,'--',TP_PM_ProductionData.Usercode) Usercode,
                decode(grouping(TP_MST_KilnCar.Kilncarcode),1,'合计',TP_MST_KilnCar.Kilncarcode) Kilncarcode,
                decode(grouping(TP_PM_ProductionData.CreateTime),1,'小计',TP_PM_ProductionData.CreateTime) CreateTime,
                decode(grouping(TP_MST_Goods.Goodscode),1,'--',TP_MST_Goods.Goodscode) Goodscode,
                decode(grouping(TP_MST_Goods.GOODSSPECIFICATION),1,'--',TP_MST_Goods.GOODSSPECIFICATION) GOODSSPECIFICATION,
                decode(grouping(TP_MST_GOODSTYPE.GOODSTYPENAME),1,'--',TP_MST_GOODSTYPE.GOODSTYPENAME) GOODSTYPENAME,
                count(TP_MST_Goods.Goodscode) as GoodsCount
                from
                (
                    SELECT TP_PM_ProductionData.Modeltype,
                    TP_PM_ProductionData.Goodsid,
                    TP_PM_ProductionData.KilnCarID,
                    TP_PM_ProductionData.Kilncode,
                    kcd.Usercode,
                    to_char(kcd.CreateTime,'yyyy-mm-dd hh24:mi') CreateTime
                    from TP_PM_ProductionData
                    left join TP_PM_KilnCarData kcd on kcd.KilnCarBatchNo = TP_PM_ProductionData.KilnCarBatchNo and kcd.ProcedureID = TP_PM_ProductionData.ProcedureID
                    where
                    TP_PM_ProductionData.Accountid=:AccountID
                    and TP_PM_ProductionData.Valueflag=1
                    and TP_PM_ProductionData.Modeltype= :ProcedureModelTypeID ";//窑车信息表



            // Usercode and CreateTime used for grouping come from kcd, the kiln car record matched
            // by batch number and procedure, not from the production row. The filters below still
            // run before grouping.
            if (se.KilnID != null)
            {
                str += @" AND TP_PM_ProductionData.KilnID=:KilnID ";
                parameters.Add(new OracleParameter(":KilnID", OracleDbType.Int32, se.KilnID, System.Data.ParameterDirection.Input));

            }
            // Goods IDs use the same comma-wrapped membership test, e.g. ',7,' is found inside
            // ',2,7,9,'.
            if (!string.IsNullOrEmpty(se.GoodsIDS))
            {
                str += @" AND instr(','||:goodsIDS||',',','||TP_PM_ProductionData.GoodsId||',')>0 ";
                parameters.Add(new OracleParameter(":goodsIDS", OracleDbType.NVarchar2, se.GoodsIDS, System.Data.ParameterDirection.Input));
            }
            // The user and time filters test kcd columns. Where the left join found no kiln car
            // record these columns are null, so the test is not true and the production row drops
            // out whenever such a filter is set.
            if (!string.IsNullOrEmpty(se.UserIDS))
            {
                str += @" AND instr(','||:UserIDS||',',','||kcd.UserID||',')>0 ";

                parameters.Add(new OracleParameter(":UserIDS", OracleDbType.NVarchar2, se.UserIDS, System.Data.ParameterDirection.Input));
            }
            if (se.CreateTimeStart != null)
            {
                str += @" AND kcd.CreateTime>= :CreateTimeStart ";
                parameters.Add(new OracleParameter(":CreateTimeStart", OracleDbType.Date, se.CreateTimeStart.Value, System.Data.ParameterDirection.Input));
            }
            if (se.CreateTimeEnd != null)
            {
                str += @" AND kcd.CreateTime<= :CreateTimeEnd ";
                parameters.Add(new OracleParameter(":CreateTimeEnd", OracleDbType.Date, se.CreateTimeEnd.Value, System.Data.ParameterDirection.Input));
            }

            // The inner joins to model type, goods, goods type and kiln car keep only production
            // rows that have all four master records.
            str += @"
     ) TP_PM_ProductionData

       inner join TP_SYS_ProcedureModelType on TP_SYS_ProcedureModelType.Proceduremodeltypeid=TP_PM_ProductionData.Modeltype

       inner join TP_MST_Goods on TP_MST_Goods.Goodsid=TP_PM_ProductionData.Goodsid

       inner join TP_MST_GOODSTYPE on TP_MST_GOODSTYPE.GOODSTYPEID=TP_MST_Goods.Goodstypeid

       inner join TP_MST_KilnCar on TP_MST_KilnCar.Kilncarid=TP_PM_ProductionData.KilnCarID

       where 1=1 ";



            // Here the kiln car code and number filters are applied after the joins, on
            // TP_MST_KilnCar. They use the same substring and wrap-around range rules as the kiln
            // car report.
            if (!string.IsNullOrEmpty(se.KilnCarCode))
            {
                str += @" AND  instr(TP_MST_KilnCar.KilnCarCode, :KilnCarCode ) > 0";
                parameters.Add(new OracleParameter(":KilnCarCode", OracleDbType.NVarchar2, se.KilnCarCode, System.Data.ParameterDirection.Input));
            }

            // For example, Begin 5 and End 2 select KilnCarNum >= 5 or <= 2.
            if (se.KilnCarNumBegin != null && se.KilnCarNumEnd != null && se.KilnCarNumBegin.Value > se.KilnCarNumEnd.Value)//Begin 大于 End
            {
                str += @" AND (TP_MST_KilnCar.KilnCarNum >= :KilnCarNumBegin or TP_MST_KilnCar.KilnCarNum <= :KilnCarNumEnd)";
                parameters.Add(new OracleParameter(":KilnCarNumBegin", OracleDbType.Int32, se.KilnCarNumBegin, System.Data.ParameterDirection.Input));
                parameters.Add(new OracleParameter(":KilnCarNumEnd", OracleDbType.Int32, se.KilnCarNumEnd, System.Data.ParameterDirection.Input));
            }
            else
            {

                if (se.KilnCarNumBegin != null)
                {
                    str += @" AND TP_MST_KilnCar.KilnCarNum >= :KilnCarNumBegin ";
                    parameters.Add(new OracleParameter(":KilnCarNumBegin", OracleDbType.Int32, se.KilnCarNumBegin, System.Data.ParameterDirection.Input));
                }
                if (se.KilnCarNumEnd != null)
                {
                    str += @" AND TP_MST_KilnCar.KilnCarNum <= :KilnCarNumEnd ";
                    parameters.Add(new OracleParameter(":KilnCarNumEnd", OracleDbType.Int32, se.KilnCarNumEnd, System.Data.ParameterDirection.Input));
                }
            }
        
            // Prefix match on the goods type code: instr(...)=1 only when the code starts with the
            // entered text. Filter '01' keeps '0103' (position 1) but not '1001' (position 3).
            if (!string.IsNullOrEmpty(se.GoodsTypeIDS))
            {
                str += @"  AND instr(TP_MST_GOODSTYPE.GOODSTYPECode,:goodsTypeIDS)=1";
                parameters.Add(new OracleParameter(":goodsTypeIDS", OracleDbType.NVarchar2, se.GoodsTypeIDS, System.Data.ParameterDirection.Input));
            }
            // ROLLUP over eight columns. The outer WHERE keeps detail rows (real Goodscode), the
            // grand total, and rows where Createtime is '小计' with a real Usercode, which are the
            // per-kiln-car and per-user levels. Levels that roll up only goods columns still have
            // a real Createtime and are filtered out. Because AND binds tighter than OR, the
            // leading 1=1 attaches only to the first branch.
            str += @"    group by rollup(
     TP_SYS_ProcedureModelType.Proceduremodeltypename,
     TP_PM_ProductionData.Kilncode,
     TP_PM_ProductionData.Usercode,
     TP_MST_KilnCar.Kilncarcode,
     TP_PM_ProductionData.CreateTime,
     TP_MST_GOODSTYPE.GOODSTYPENAME,
     TP_MST_Goods.GOODSSPECIFICATION,
     TP_MST_Goods.Goodscode
          
   )
) temp

where 1=1 and 
      (Goodscode !='--' )
      or
      (Goodscode='--'  and Usercode='合计' and kilncode!='--')
      or
      (Goodscode='--' and Proceduremodeltypename='总计')
      or
      (Goodscode='--' and createtime='小计' and usercode!='--')
";
            

            return str;

        }
        #endregion

        #region 领用批次报表生成
        /// <summary>
        /// 获取领用批次报表生成-SQL(主表)
        /// </summary>
        /// <param name="user">用户信息</param>
        /// <param name="se">查询参数</param>
        /// <returns>信息</returns>
        public static ServiceResultEntity GetRPT030104UData(SUserInfo user, RPT030104_SE se)
        {
            // Same open, build, run and wrap flow as the goods report, using the barcode-level
            // builder.
            IDBConnection db = null;
            try
            {
                db = ClsDbFactory.CreateDBConnection(DataBaseType.Oracle, DataManager.ConnectionString);
                List<OracleParameter> parameters=new List<OracleParameter>();
                // The parameter list is filled by the builder as a side effect of producing the
                // text.
                StringBuilder str = new StringBuilder(GetRPT030104USQL(user, se, ref parameters));

                var dtResult = db.GetSqlResultToDt(str.ToString(), parameters.ToArray());
                ServiceResultEntity sre = new ServiceResultEntity();
                // An empty result returns Fail with no DataSet attached.
                if (dtResult == null || dtResult.Rows.Count == 0)
                {
                    sre.Status = ServiceResultStatus.Fail;
                    return sre;
                }

                sre.Data = new System.Data.DataSet();
                sre.Data.Tables.Add(dtResult);  //数据主表                
                return sre;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // Only an open connection is closed, on success, early return or exception.
                if (db != null && db.ConnState == System.Data.ConnectionState.Open)
                {
                    db.Close();
                }
            }
        }


        /// <summary>
        /// 获取领用批次报表生成列表获取SQL（子表热成型）
        /// </summary>
        /// <param name="user">用户信息</param>
        /// <param name="se">查询参数</param>
        /// <returns>SQL</returns>
        private static String GetRPT030104USQL(SUserInfo user, RPT030104_SE se, ref List<OracleParameter> parameters)
        {
            var str = "";
            // The account and model type binds go first, matching the order of their placeholders
            // in the base WHERE.
            parameters.Add(new OracleParameter(":AccountID", OracleDbType.Int32, user.AccountID, System.Data.ParameterDirection.Input));
            parameters.Add(new OracleParameter(":ProcedureModelTypeID", OracleDbType.Int32, se.ProcedureModelTypeID, System.Data.ParameterDirection.Input));

            // The relabelling is the same as in the goods report. Barcode, BarcodeCount and
            // LogoCodeName pass through, so detail rows are per barcode and logo.
            str += @"select decode(createtime,'小计',decode(proceduremodeltypename,'总计','总计','--'),proceduremodeltypename) proceduremodeltypename,
 decode(createtime,'小计','--',kilncode) kilncode,
 decode(kilncarcode,'合计',decode(usercode,'--','--','合计'),decode(createtime,'小计','--',usercode)) usercode,
decode(createtime,'小计',decode(kilncarcode,'合计','--','小计'),kilncarcode) kilncarcode,
 decode(goodscode,'--','--',createtime) createtime,
 GOODSTYPENAME,
Goodscode,
 GOODSSPECIFICATION,
Barcode,
 BarcodeCount,
 LogoCodeName
 from
    (
        select
        decode(grouping(TP_SYS_ProcedureModelType.Proceduremodeltypename),1,'总计',TP_SYS_ProcedureModelType.Proceduremodeltypename) Proceduremodeltypename,
        decode(grouping(TP_PM_ProductionData.Kilncode),1,'--',TP_PM_ProductionData.Kilncode) Kilncode,
        decode(grouping(TP_PM_ProductionData.Usercode),1,'--',TP_PM_ProductionData.Usercode) Usercode,
        decode(grouping(TP_MST_KilnCar.Kilncarcode),1,'合计',TP_MST_KilnCar.Kilncarcode) Kilncarcode,
        decode(grouping(TP_PM_ProductionData.CreateTime),1,'小计',TP_PM_ProductionData.CreateTime) CreateTime,
        decode(grouping(TP_MST_GOODSTYPE.GOODSTYPENAME),1,'--',TP_MST_GOODSTYPE.GOODSTYPENAME) GOODSTYPENAME,
        decode(grouping(TP_MST_Goods.Goodscode),1,'--',TP_MST_Goods.Goodscode) Goodscode,
        decode(grouping(TP_MST_Goods.GOODSSPECIFICATION),1,'--',TP_MST_Goods.GOODSSPECIFICATION) GOODSSPECIFICATION,
        decode(grouping(TP_PM_ProductionData.Barcode),1,'--',TP_PM_ProductionData.Barcode) Barcode,
        decode(grouping(TP_PM_ProductionData.LogoCodeName),1,'--',TP_PM_ProductionData.LogoCodeName) LogoCodeName,
        count(TP_PM_ProductionData.Barcode) as BarcodeCount
        from
            (
                select TP_PM_ProductionData.logoid,
               TP_PM_ProductionData.Modeltype,
                TP_PM_ProductionData.Goodsid,
                TP_PM_ProductionData.KilnCarID,
                TP_PM_ProductionData.Kilncode,
                TP_PM_ProductionData.Barcode,
                TP_PM_ProductionData.Usercode,
                replace((Logoname||'['||Logocode||']'),'[]','') 
 as LogoCodeName,
                to_char(TP_PM_ProductionData.CreateTime,'yyyy-mm-dd hh24:mi') CreateTime
                from TP_PM_ProductionData inner join TP_MST_Logo on TP_PM_ProductionData.logoid=TP_MST_Logo.logoid
       left join TP_PM_KilnCarData kcd on kcd.KilnCarBatchNo = TP_PM_ProductionData.KilnCarBatchNo and kcd.ProcedureID = TP_PM_ProductionData.ProcedureID
                where
                TP_PM_ProductionData.Accountid=:AccountID
                and TP_PM_ProductionData.Valueflag=1
                and TP_PM_ProductionData.Modeltype=:ProcedureModelTypeID ";//窑车信息表
            // In this report Usercode and CreateTime come from the production row itself, while
            // the user and time filters below test the left-joined kcd record. The inner join to
            // TP_MST_Logo drops production rows without a logo. LogoCodeName is the name plus the
            // code in brackets: 'Blue' and 'B1' give 'Blue[B1]'. A null code gives 'Blue[]', which
            // the replace turns into 'Blue', since Oracle concatenates null as empty.
            if (se.KilnID != null)
            {
                str += @"  AND TP_PM_ProductionData.KilnID=:KilnID ";
                parameters.Add(new OracleParameter(":KilnID", OracleDbType.Int32, se.KilnID, System.Data.ParameterDirection.Input));

            }
            // This uses the same comma-wrapped ID membership test as the goods report.
            if (!string.IsNullOrEmpty(se.GoodsIDS))
            {
                str += @"  AND instr(','||:GoodsIDS||',',','||TP_PM_ProductionData.GoodsId||',')>0  ";
                parameters.Add(new OracleParameter(":GoodsIDS", OracleDbType.NVarchar2, se.GoodsIDS, System.Data.ParameterDirection.Input));
            }
            // A production row with no matching kcd record has a null UserID here, so it drops out
            // when this filter is set; the same holds for the time bounds.
            if (!string.IsNullOrEmpty(se.UserIDS))
            {
                str += @"  AND instr(','||:UserIDS||',',','||kcd.UserID||',')>0  ";
                parameters.Add(new OracleParameter(":UserIDS", OracleDbType.NVarchar2, se.UserIDS, System.Data.ParameterDirection.Input));
            }
            if (se.CreateTimeStart != null)
            {
                str += @"  AND kcd.CreateTime>= :CreateTimeStart  ";
                parameters.Add(new OracleParameter(":CreateTimeStart", OracleDbType.Date, se.CreateTimeStart.Value, System.Data.ParameterDirection.Input));
            }
            if (se.CreateTimeEnd != null)
            {
                str += @"  AND kcd.CreateTime<= :CreateTimeEnd  ";
                parameters.Add(new OracleParameter(":CreateTimeEnd", OracleDbType.Date, se.CreateTimeEnd.Value, System.Data.ParameterDirection.Input));
            }

               // Rows missing a model type, goods, goods type or kiln car master record are
               // removed by these inner joins.
               str += @"
            ) TP_PM_ProductionData 

              inner join TP_SYS_ProcedureModelType on TP_SYS_ProcedureModelType.Proceduremodeltypeid=TP_PM_ProductionData.Modeltype

              inner join TP_MST_Goods on TP_MST_Goods.Goodsid=TP_PM_ProductionData.Goodsid

              inner join TP_MST_GOODSTYPE on TP_MST_GOODSTYPE.GOODSTYPEID=TP_MST_Goods.Goodstypeid

              inner join TP_MST_KilnCar on TP_MST_KilnCar.Kilncarid=TP_PM_ProductionData.KilnCarID

              where 1=1";


            // Kiln car filters run on the joined master table, after the subquery.
            if (!string.IsNullOrEmpty(se.KilnCarCode))
            {
                str += @" AND  instr(TP_MST_KilnCar.KilnCarCode, :KilnCarCode ) > 0";
                parameters.Add(new OracleParameter(":KilnCarCode", OracleDbType.NVarchar2, se.KilnCarCode, System.Data.ParameterDirection.Input));
            }

            if (se.KilnCarNumBegin != null && se.KilnCarNumEnd != null && se.KilnCarNumBegin.Value > se.KilnCarNumEnd.Value)//Begin 大于 End
            {
                str += @" AND (TP_MST_KilnCar.KilnCarNum >= :KilnCarNumBegin or TP_MST_KilnCar.KilnCarNum <= :KilnCarNumEnd)";
                parameters.Add(new OracleParameter(":KilnCarNumBegin", OracleDbType.Int32, se.KilnCarNumBegin, System.Data.ParameterDirection.Input));
                parameters.Add(new OracleParameter(":KilnCarNumEnd", OracleDbType.Int32, se.KilnCarNumEnd, System.Data.ParameterDirection.Input));
            }
            else
            {

                if (se.KilnCarNumBegin != null)
                {
                    str += @" AND TP_MST_KilnCar.KilnCarNum >= :KilnCarNumBegin ";
                    parameters.Add(new OracleParameter(":KilnCarNumBegin", OracleDbType.Int32, se.KilnCarNumBegin, System.Data.ParameterDirection.Input));
                }
                if (se.KilnCarNumEnd != null)
                {
                    str += @" AND TP_MST_KilnCar.KilnCarNum <= :KilnCarNumEnd ";
                    parameters.Add(new OracleParameter(":KilnCarNumEnd", OracleDbType.Int32, se.KilnCarNumEnd, System.Data.ParameterDirection.Input));
                }
            }
        
            // This is a prefix match: the goods type code must begin with the entered text.
            if (!string.IsNullOrEmpty(se.GoodsTypeIDS))
            {
                str += @"  AND instr(TP_MST_GOODSTYPE.GOODSTYPECode,:goodsTypeIDS)=1 ";
                parameters.Add(new OracleParameter(":goodsTypeIDS", OracleDbType.NVarchar2, se.GoodsTypeIDS, System.Data.ParameterDirection.Input));
            }
            // ROLLUP over ten columns. Detail rows need both a real Barcode and a real
            // LogoCodeName. The level that rolls up only LogoCodeName still has a real Barcode,
            // and the LogoCodeName != '--' test is what keeps it out. The subtotal and total
            // branches mirror the goods report, keyed on Barcode '--'.
            str += @"              group by rollup(
                TP_SYS_ProcedureModelType.Proceduremodeltypename,
                TP_PM_ProductionData.Kilncode,
                TP_PM_ProductionData.Usercode,
                TP_MST_KilnCar.Kilncarcode,
                TP_PM_ProductionData.CreateTime,
                TP_MST_GOODSTYPE.GOODSTYPENAME,
                TP_MST_Goods.Goodscode,
                TP_MST_Goods.GOODSSPECIFICATION,
                TP_PM_ProductionData.Barcode,
                TP_PM_ProductionData.LogoCodeName
            
                       
    )

)

temp where 1=1 and 
       (Barcode !='--' and LogoCodeName!='--')
       or
       (Barcode='--'  and Usercode='合计' and kilncode!='--')
       or
       (Barcode='--' and Proceduremodeltypename='总计' )
        or
       (Barcode='--' and createtime='小计' and temp.usercode!='--')";



            return str;

        }
        #endregion

        #region 筛选批次报表生成
        /// <summary>
        /// 获取筛选批次报表生成-SQL(主表)
        /// </summary>
        /// <param name="user">用户信息</param>
        /// <param name="se">查询参数</param>
        /// <returns>信息</returns>
        public static ServiceResultEntity GetRPT030107SData(SUserInfo user, RPT030107_SE se)
        {
            // Same open, build, run and wrap flow for the screening batch report; GetRPT030107SSQL
            // fills p with its bind values.
            IDBConnection db = null;
            try
            {
                db = ClsDbFactory.CreateDBConnection(DataBaseType.Oracle, DataManager.ConnectionString); 
                List<OracleParameter> p= new List<OracleParameter>();
                string str = GetRPT030107SSQL(user, se,ref p);

                var dtResult = db.GetSqlResultToDt(str, p.ToArray());
                ServiceResultEntity sre = new ServiceResultEntity();
                // No rows means Fail, with Data left unassigned.
                if (dtResult == null || dtResult.Rows.Count == 0)
                {
                    sre.Status = ServiceResultStatus.Fail;
                    return sre;
                }

                sre.Data = new System.Data.DataSet();
                sre.Data.Tables.Add(dtResult);  //数据主表                
                return sre;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // The connection is closed only when it was created and is still open.
                if (db != null && db.ConnState == System.Data.ConnectionState.Open)
                {
                    db.Close();
                }
            }
        }
        #endregion

    }
}
