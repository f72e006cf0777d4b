/*
 * Builds and runs Oracle report queries over TP_PM_ProductionData for one account.
 * GetRPT030103SSQL and GetRPT030103ISQL build a summary SQL string and a barcode-level SQL string
 * from the same filter object. Each optional filter is written into the text together with its
 * bind parameter, which is added to a list the caller owns. The Data methods open a connection,
 * pass the SQL and the parameter array to GetSqlResultToDt, and wrap a non-empty result in a
 * DataSet. Both builders find each barcode that reached the statistic step (alias temp), join the
 * production rows it passed at or before that moment, and narrow them by dates, id lists and the
 * user's line and procedure purview.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Oracle.DataAccess.Client;
using System.Text;
using Brisalin.LANLEVO.PRD.Basics.DataAccess;
using Brisalin.LANLEVO.PRD.WCF.DataModels;
using Brisalin.LANLEVO.PRD.Service.DataModels;

namespace Brisalin.LANLEVO.PRD.Service.ReportModuleLogic
{
    public partial class ReportModuleLogic
    {
        #region "入库量统计"
        /// <summary>
        /// Builds the summary SQL in three layers. An inner DISTINCT set of production rows is
        /// joined to the statistic-step rows. That set is grouped with GROUPING SETS into detail,
        /// per-procedure subtotal and grand-total rows, each with OutKilnCount. An outer select
        /// then formats the labels. Each branch that writes a named placeholder also adds the
        /// matching OracleParameter, so the text and the list must change together. The list is
        /// only appended to, so reusing a filled list would carry earlier parameters along.
        /// </summary>
        private static string GetRPT030103SSQL(SUserInfo user, RPT030103_SE se, ref List<OracleParameter> parameters)
        {
            string sqlStr = "";
            // AccountID and rptSprocedureId are added up front because the fixed text of the temp
            // subquery always references them, whatever filters are set.
            parameters.Add(new OracleParameter(":AccountID", OracleDbType.Int32,
                    user.AccountID, ParameterDirection.Input));
            parameters.Add(new OracleParameter(":rptSprocedureId", OracleDbType.Int32,
                    se.RptSProcedureID, ParameterDirection.Input));

            // grouping_id(Procedureid, Userid) sets bit 1 when Procedureid is rolled up and bit 0
            // when Userid is rolled up. Detail rows give 0. The (Procedureid, Procedurename) set
            // gives 1, since only Userid is rolled up. The empty set gives 3. The decode calls
            // turn 3 into the total label and 1 into a subtotal label around the procedure name,
            // and show '--' in every detail column unless gid is 0. When DisPUserCode is false,
            // the user columns are null, so DISTINCT merges rows that differ only by user and each
            // barcode counts once per key.
            sqlStr += @"SELECT pdata.Procedureid Procedureid
  ,decode(gid, 3, '合计', 1, '小计【'||pdata.Procedurename||'】', pdata.Procedurename) Procedurename
  ,decode(gid, 0, to_char(pdata.Userid), '--') Userid
  ,decode(gid, 0, pdata.Usercode, '--') Usercode
  ,decode(gid, 0, to_char(pdata.KilnID), '--') Kilnid
  ,decode(gid, 0, pdata.Kilncode, '--') Kilncode
  ,decode(gid, 0, pdata.goodstypename, '--') goodstypename
  ,decode(gid, 0, to_char(pdata.Goodsid), '--') Goodsid
  ,decode(gid, 0, pdata.Goodscode, '--') Goodscode
  ,OutKilnCount
  FROM (SELECT grouping_id(pdata.Procedureid,
  pdata.Userid ) gid
 ,pdata.Procedureid
  ,pdata.Procedurename
  ,pdata.Userid
  ,pdata.Usercode
  ,pdata.Kilnid
  ,pdata.Kilncode
  ,pdata.goodstypename
  ,pdata.Goodsid
  ,pdata.Goodscode
   ,COUNT(pdata.Barcode) AS OutKilnCount
  FROM (SELECT DISTINCT TP_PM_ProductionData.Procedureid,pcp.Procedurename, 
" + (se.DisPUserCode ? @"              TP_PM_ProductionData.userid, TP_PM_ProductionData.usercode, 
" : @"              null userid, null usercode, 
") + @"temp.Kilnid,temp.Kilncode,tp_mst_goodstype.goodstypename, TP_PM_ProductionData.Goodsid,TP_PM_ProductionData.Goodscode, TP_PM_ProductionData.barcode 
  from TP_PM_ProductionData 
  inner join tp_mst_goods on tp_mst_goods.goodsid=TP_PM_ProductionData.Goodsid 
  inner join tp_mst_goodstype on tp_mst_goodstype.goodstypeid=tp_mst_goods.goodstypeid 
  inner join TP_MST_RptTProcedure on TP_MST_RptTProcedure.Procedureid=TP_PM_ProductionData.Procedureid 
  inner join TP_MST_RptProcedure on TP_MST_RptProcedure.Rptprocedureid=TP_MST_RptTProcedure.Rptprocedureid 
  inner join tp_pc_procedure pcp on pcp.procedureid=TP_PM_ProductionData.Procedureid 
  inner join 
  (
    SELECT TP_PM_ProductionData.CreateTime, TP_PM_ProductionData.ProductionDataID, TP_PM_ProductionData.Barcode, TP_PM_ProductionData.Kilncode,TP_PM_ProductionData.KilnID, TP_PM_ProductionData.KilnCarID 
    from TP_PM_ProductionData 
    inner join TP_MST_RptSProcedure on TP_MST_RptSProcedure.Procedureid=TP_PM_ProductionData.Procedureid ";

            // The gdd join is added only when a delivery-time bound is set, because only the DTime
            // filters below read gdd.DELIVERTIME. Dropping the join while keeping those filters
            // leaves the alias unresolved. Adding it every time would, as an inner join, drop
            // statistic-step rows that have no grouting detail.
            if (se.DTimeStart.HasValue ||
                se.DTimeEnd.HasValue)
            {
                sqlStr += @"  inner join tp_pm_groutingdailydetail gdd on gdd.groutingdailydetailid=TP_PM_ProductionData.groutingdailydetailid ";
            }

            sqlStr += @"   where TP_PM_ProductionData.Accountid=:AccountID 
    and TP_PM_ProductionData.Valueflag='1' 
    and TP_MST_RptSProcedure.Procedureid=:rptSprocedureId ";

            // OutTime bounds limit the statistic-step row inside temp, while the CreateTime bounds
            // further down limit the outer production row. All bounds here are inclusive.
            if (se.OutTimeStart.HasValue)
            {
                sqlStr += " AND TP_PM_ProductionData.CreateTime >=:OutTimeStart ";
                parameters.Add(new OracleParameter(":OutTimeStart", OracleDbType.Date,
                    se.OutTimeStart.Value, ParameterDirection.Input));
            }
            if (se.OutTimeEnd.HasValue)
            {
                sqlStr += " AND TP_PM_ProductionData.CreateTime <= :OutTimeEnd ";
                parameters.Add(new OracleParameter(":OutTimeEnd", OracleDbType.Date,
                    se.OutTimeEnd.Value, ParameterDirection.Input));
            }

            // Grouting-date bounds also apply inside temp, so they select which statistic-step
            // events are counted.
            if (se.GTimeStart.HasValue)
            {
                sqlStr += " AND TP_PM_ProductionData.GROUTINGDATE >=:GTimeStart ";
                parameters.Add(new OracleParameter(":GTimeStart", OracleDbType.Date,
                    se.GTimeStart.Value, ParameterDirection.Input));
            }
            if (se.GTimeEnd.HasValue)
            {
                sqlStr += " AND TP_PM_ProductionData.GROUTINGDATE <= :GTimeEnd ";
                parameters.Add(new OracleParameter(":GTimeEnd", OracleDbType.Date,
                    se.GTimeEnd.Value, ParameterDirection.Input));
            }

            // These conditions use the gdd alias, which the conditional join above supplies
            // whenever either delivery bound is present.
            if (se.DTimeStart.HasValue)
            {
                sqlStr += " AND gdd.DELIVERTIME >=:DTimeStart ";
                parameters.Add(new OracleParameter(":DTimeStart", OracleDbType.Date,
                    se.DTimeStart.Value, ParameterDirection.Input));
            }
            if (se.DTimeEnd.HasValue)
            {
                sqlStr += " AND gdd.DELIVERTIME <= :DTimeEnd ";
                parameters.Add(new OracleParameter(":DTimeEnd", OracleDbType.Date,
                    se.DTimeEnd.Value, ParameterDirection.Input));
            }

            // Both branches close temp with the same join: same barcode, an outer row created no
            // later than the temp row, and either MODELTYPE 8 or no other row for that barcode and
            // procedure strictly between the two. So each procedure keeps only its last row before
            // the statistic step. For example, a barcode seen at procedure P at 08:00 and 09:00,
            // and at the statistic step at 10:00, joins only the 09:00 row unless the 08:00 row
            // has MODELTYPE 8. With Specialrepairflag set, MODELTYPE 5 rows stay only when
            // SpecialRepairFlag is '0'.
            if (se.Specialrepairflag)
            {
                sqlStr += @"  ) temp 
  on TP_PM_ProductionData.Barcode=temp.barcode 
  and TP_PM_ProductionData.createtime <= temp.createtime
 and (TP_PM_ProductionData.MODELTYPE = 8 or (not exists (SELECT 1
  FROM TP_PM_ProductionData pp
 WHERE pp.barcode = temp.barcode and pp.createtime > TP_PM_ProductionData.createtime
   AND pp.createtime < temp.createtime
   AND pp.procedureid = TP_PM_ProductionData.Procedureid)))
  where      ((TP_PM_ProductionData.modeltype <> 5)
      or (TP_PM_ProductionData.modeltype = 5 
      and TP_PM_ProductionData.SpecialRepairFlag = '0')) 
    and TP_PM_ProductionData.Valueflag='1'  
    and TP_MST_RptProcedure.Rptprocedureid=:rptProcedureId ";
                // :rptProcedureId limits the outer rows to procedures that TP_MST_RptTProcedure
                // maps to the chosen report procedure. Both branches bind it from
                // se.RptProcedureID.
                parameters.Add(new OracleParameter(":rptProcedureId", OracleDbType.Int32,
                    se.RptProcedureID, ParameterDirection.Input));
            }
            else
            {
                sqlStr += @"  ) temp 
  on TP_PM_ProductionData.Barcode=temp.barcode
  and TP_PM_ProductionData.createtime <= temp.createtime
 and (TP_PM_ProductionData.MODELTYPE = 8 or (not exists (SELECT 1
  FROM TP_PM_ProductionData pp
 WHERE pp.barcode = temp.barcode and pp.createtime > TP_PM_ProductionData.createtime
   AND pp.createtime < temp.createtime
   AND pp.procedureid = TP_PM_ProductionData.Procedureid)))
  where TP_MST_RptProcedure.Rptprocedureid=:rptProcedureId 
    and TP_PM_ProductionData.Valueflag='1' ";
                parameters.Add(new OracleParameter(":rptProcedureId", OracleDbType.Int32,
                   se.RptProcedureID, ParameterDirection.Input));

            }

            // These creation-time bounds apply to the outer production rows, not to the
            // statistic-step rows in temp.
            if (se.CreateTimeStart.HasValue)
            {
                sqlStr += " AND TP_PM_ProductionData.CreateTime >=:CreateTimeStart ";
                parameters.Add(new OracleParameter(":CreateTimeStart", OracleDbType.Date,
                    se.CreateTimeStart.Value, ParameterDirection.Input));
            }
            if (se.CreateTimeEnd.HasValue)
            {
                sqlStr += " AND TP_PM_ProductionData.CreateTime <= :CreateTimeEnd ";
                parameters.Add(new OracleParameter(":CreateTimeEnd", OracleDbType.Date,
                    se.CreateTimeEnd.Value, ParameterDirection.Input));
            }
            if (!string.IsNullOrEmpty(se.GoodsIDS))
            {
                // GoodsIDS is a comma-separated id list, and wrapping both sides in commas makes
                // this an exact membership test. For "3,15" the text searched is ",3,15,", so
                // GoodsId 15 matches through ",15," while GoodsId 1 does not, because ",1," is
                // absent.
                sqlStr += " AND instr(','||:GoodsIDS||',',','||TP_PM_ProductionData.GoodsId||',')>0 ";
                parameters.Add(new OracleParameter(":GoodsIDS",
                    OracleDbType.NVarchar2, se.GoodsIDS, ParameterDirection.Input));
            }

            if (!string.IsNullOrEmpty(se.GoodsTypeIDS))
            {
                // instr(...)=1 means the goods type code starts with the given text. A value such
                // as "01" selects every type whose code begins with "01"; it is not an id list.
                sqlStr += " AND instr(TP_MST_GOODSTYPE.GOODSTYPECode,:GoodsTypeIDS)=1 ";
                parameters.Add(new OracleParameter(":GoodsTypeIDS",
                    OracleDbType.NVarchar2, se.GoodsTypeIDS, ParameterDirection.Input));
            }

            if (se.ProductionLineID.HasValue)
            {
                // ProductionLineID is bound as a single Int32, so the comma-wrapped test here
                // amounts to equality with one line id.
                sqlStr += " AND instr(','||:productionLineId||',',','||TP_PM_ProductionData.ProductionLineId||',')>0 ";
                parameters.Add(new OracleParameter(":productionLineId", OracleDbType.Int32,
                    se.ProductionLineID, ParameterDirection.Input));
            }
            // A row passes only if the user has a type-7 purview row that is -1 or equals the
            // row's production line, and a type-9 row that is -1 or equals its procedure. -1 acts
            // as a grant for all values, and a user missing either type gets no rows.
            sqlStr += "    AND exists (Select 1  from TP_MST_UserPurview up where up.PurviewType= 7 and up.UserID = :UserID and (up.PurviewID = -1 or up.PurviewID=TP_PM_ProductionData.ProductionLineId))";
            sqlStr += "     AND exists (Select 1  from TP_MST_UserPurview up where up.PurviewType= 9 and up.UserID = :UserID and (up.PurviewID=-1 or up.PurviewID=TP_PM_ProductionData.procedureid))";
            // The same UserID value serves both purview checks above.
            parameters.Add(new OracleParameter(":UserID", OracleDbType.NVarchar2, user.UserID, ParameterDirection.Input));
            if (!string.IsNullOrEmpty(se.RptTProcedureIDS))
            {
                // Same comma-wrapped membership test as GoodsIDS, here applied to the procedure
                // ids from TP_MST_RptTProcedure.
                sqlStr += " AND instr(','||:rptTprocedureId||',',','||TP_MST_RptTProcedure.ProcedureId||',')>0 ";
                parameters.Add(new OracleParameter(":rptTprocedureId",
                     OracleDbType.NVarchar2, se.RptTProcedureIDS, ParameterDirection.Input));
            }

            if (!string.IsNullOrEmpty(se.UserIDS))
            {
                // Filters on each outer row's Userid whatever DisPUserCode is, so rows can be
                // limited to given users even when the user columns are blanked.
                sqlStr += " AND instr(','||:userIDS||',',','||TP_PM_ProductionData.Userid||',')>0 ";
                parameters.Add(new OracleParameter(":userIDS",
                     OracleDbType.NVarchar2, se.UserIDS, ParameterDirection.Input));
            }

            if (se.KilnID.HasValue)
            {
                // The kiln filter reads temp, so it matches the kiln recorded on the
                // statistic-step row, not the kiln on the earlier rows.
                sqlStr += " AND temp.KilnID=:KilnID ";
                parameters.Add(new OracleParameter(":KilnID",
                     OracleDbType.Int32, se.KilnID, ParameterDirection.Input));
            }

            if (!string.IsNullOrWhiteSpace(se.GroutingUserCode))
            {
                // Substring match: any grouting user code that contains the entered text passes,
                // so "12" matches "A12B".
                sqlStr += " AND instr(TP_PM_ProductionData.GroutingUserCode, :GroutingUserCode) > 0";
                parameters.Add(new OracleParameter(":GroutingUserCode",
                    OracleDbType.Varchar2, se.GroutingUserCode, ParameterDirection.Input));
            }

            // The grouping sets give the full detail key, then (Procedureid, Procedurename) for
            // the per-step subtotal, then () for the grand total.
            sqlStr += @" ) pdata  GROUP BY GROUPING SETS((pdata.Procedureid, pdata.Procedurename, pdata.Userid, pdata.Usercode, pdata.Kilnid, pdata.Kilncode, pdata.goodstypename, pdata.Goodsid, pdata.Goodscode),(pdata.Procedureid, pdata.Procedurename),()) ) pdata";

            return sqlStr;
        }

        /// <summary>
        /// Runs the barcode-level detail query. It returns a NoData status with no DataSet when
        /// nothing matches, and otherwise returns a single table. The connection is closed in
        /// finally on both paths.
        /// </summary>
        public static ServiceResultEntity GetRPT030103IData(SUserInfo user, RPT030103_SE se)
        {
            // dc is declared outside try so finally can reach it. It stays null if
            // CreateDBConnection throws, which the null check in finally covers.
            IDBConnection dc = null;
            try
            {
                dc = ClsDbFactory.CreateDBConnection(DataBaseType.Oracle, DataManager.ConnectionString);
                var parameters = new List<OracleParameter>();
                // The builder fills parameters while it writes each placeholder, so the array is
                // taken only after the SQL text is complete.
                StringBuilder sbSql = new StringBuilder(GetRPT030103ISQL(user, se, ref parameters));

                DataTable dt = dc.GetSqlResultToDt(sbSql.ToString(), parameters.ToArray());
                ServiceResultEntity srt = new ServiceResultEntity();

                // A null table and an empty table are handled the same way.
                if (dt == null || dt.Rows.Count == 0)
                {
                    srt.Status = Basics.BaseResources.Constant.ServiceResultStatus.NoData;
                    return srt;
                }

                srt.Data = new DataSet();
                srt.Data.Tables.Add(dt);

                return srt;
            }
            catch (Exception e)
            {

                throw e;
            }
            finally
            {
                // Closes only a connection that exists and is open. One that never opened or is
                // already closed is left as is.
                if (dc != null && dc.ConnState == ConnectionState.Open)
                {

                    dc.Close();
                }
            }
        }

        /// <summary>
        /// Builds the barcode-level SQL. It lists each distinct outer production row with its
        /// procedure, goods, grouting codes and logo, plus the kiln, car and dates of the
        /// statistic-step row it joined. It shares the join logic and optional filters of
        /// GetRPT030103SSQL, with two differences in temp: gdd is always joined because DELIVERTIME
        /// is selected, and temp is also limited to :rptProcedureId. Rows are sorted rather than
        /// grouped.
        /// </summary>
        private static string GetRPT030103ISQL(SUserInfo user, RPT030103_SE se, ref List<OracleParameter> parameters)
        {
            string sqlStr = "";
            parameters.Add(new OracleParameter(":AccountID", OracleDbType.Int32,
                    user.AccountID, ParameterDirection.Input));
            parameters.Add(new OracleParameter(":rptSprocedureId", OracleDbType.Int32,
                    se.RptSProcedureID, ParameterDirection.Input));

            // DisPUserCode chooses between real user columns, including the creator's code from
            // the left-joined TP_MST_User, and three null columns, so the column set stays the
            // same either way. LogoCodeName builds name[code] and removes an empty bracket pair:
            // name "A" with code "01" gives "A[01]", and name "A" with no code gives "A". The logo
            // and creator joins are left joins, so rows without them are kept.
            sqlStr += @"select distinct TP_PM_ProductionData.Barcode, 
" + (se.DisPUserCode ? @"              TP_PM_ProductionData.userid, TP_PM_ProductionData.usercode, cu.usercode Cusercode, 
" : @"              null userid, null usercode, null Cusercode, 
") + @"pcp.ProcedureName, tp_mst_goodstype.goodstypename, TP_PM_ProductionData.Goodscode, TP_PM_ProductionData.GroutingUserCode, TP_PM_ProductionData.GroutingLineCode, TP_PM_ProductionData.GroutingMouldCode, temp.Kilnid, temp.Kilncode, temp.Kilncarcode, temp.Createtime, temp.DELIVERTIME DDate, temp.GROUTINGDATE GDate, replace((TP_MST_Logo.Logoname||'['||TP_MST_Logo.Logocode||']'),'[]','')  as LogoCodeName from TP_PM_ProductionData inner join tp_mst_goods on tp_mst_goods.goodsid=TP_PM_ProductionData.Goodsid inner join tp_mst_goodstype on tp_mst_goodstype.goodstypeid=tp_mst_goods.goodstypeid inner join TP_MST_RptTProcedure on TP_MST_RptTProcedure.Procedureid=TP_PM_ProductionData.Procedureid inner join TP_MST_RptProcedure on TP_MST_RptProcedure.Rptprocedureid=TP_MST_RptTProcedure.Rptprocedureid  
 inner join tp_pc_procedure pcp on pcp.procedureid=TP_PM_ProductionData.Procedureid left join TP_MST_logo on TP_PM_ProductionData.logoid=TP_MST_logo.logoid
 left join TP_MST_User cu on TP_PM_ProductionData.createuserid=cu.userid
 inner join (  
  select  
  TP_PM_ProductionData.Barcode,  
  TP_PM_ProductionData.Kilncode,  
  TP_PM_ProductionData.Kilncarcode,  
  TP_PM_ProductionData.Createtime,  
  TP_PM_ProductionData.KilnID  
  ,gdd.DELIVERTIME  
  ,TP_PM_ProductionData.GROUTINGDATE  
  ,TP_PM_ProductionData.KilnCarID  
  from TP_PM_ProductionData  
  inner join TP_MST_RptSProcedure on TP_MST_RptSProcedure.Procedureid=TP_PM_ProductionData.Procedureid  
  inner join tp_pm_groutingdailydetail gdd on gdd.groutingdailydetailid=TP_PM_ProductionData.groutingdailydetailid  
  where TP_PM_ProductionData.Accountid=:AccountID  
  and TP_PM_ProductionData.Valueflag='1'   
  and TP_MST_RptSProcedure.Rptprocedureid=:rptProcedureId  
  and TP_MST_RptSProcedure.Procedureid=:rptSprocedureId ";

            // As in the summary builder, the OutTime and GTime bounds apply to the statistic-step
            // row inside temp and are inclusive.
            if (se.OutTimeStart.HasValue)
            {
                sqlStr += " AND TP_PM_ProductionData.CreateTime >=:OutTimeStart ";
                parameters.Add(new OracleParameter(":OutTimeStart", OracleDbType.Date,
                    se.OutTimeStart.Value, ParameterDirection.Input));
            }

            if (se.OutTimeEnd.HasValue)
            {
                sqlStr += " AND TP_PM_ProductionData.CreateTime <= :OutTimeEnd ";
                parameters.Add(new OracleParameter(":OutTimeEnd", OracleDbType.Date,
                    se.OutTimeEnd.Value, ParameterDirection.Input));
            }

            if (se.GTimeStart.HasValue)
            {
                sqlStr += " AND TP_PM_ProductionData.GROUTINGDATE >=:GTimeStart ";
                parameters.Add(new OracleParameter(":GTimeStart", OracleDbType.Date,
                    se.GTimeStart.Value, ParameterDirection.Input));
            }

            if (se.GTimeEnd.HasValue)
            {
                sqlStr += " AND TP_PM_ProductionData.GROUTINGDATE <= :GTimeEnd ";
                parameters.Add(new OracleParameter(":GTimeEnd", OracleDbType.Date,
                    se.GTimeEnd.Value, ParameterDirection.Input));
            }

            // gdd is always joined in this temp subquery, so the delivery-time filters need no
            // conditional join here.
            if (se.DTimeStart.HasValue)
            {
                sqlStr += " AND gdd.DELIVERTIME >=:DTimeStart ";
                parameters.Add(new OracleParameter(":DTimeStart", OracleDbType.Date,
                    se.DTimeStart.Value, ParameterDirection.Input));
            }

            if (se.DTimeEnd.HasValue)
            {
                sqlStr += " AND gdd.DELIVERTIME <= :DTimeEnd ";
                parameters.Add(new OracleParameter(":DTimeEnd", OracleDbType.Date,
                    se.DTimeEnd.Value, ParameterDirection.Input));
            }


            // Same latest-row-per-procedure join and MODELTYPE 5 rule as in GetRPT030103SSQL. If
            // either copy is edited, keep the other in step so that detail and summary select rows
            // the same way.
            if (se.Specialrepairflag)
            {
                sqlStr += @") temp 
    on TP_PM_ProductionData.Barcode=temp.barcode
   and TP_PM_ProductionData.createtime <= temp.createtime
 and (TP_PM_ProductionData.MODELTYPE = 8 or (not exists (SELECT 1
  FROM TP_PM_ProductionData pp
 WHERE pp.barcode = temp.barcode and pp.createtime > TP_PM_ProductionData.createtime
   AND pp.createtime < temp.createtime
   AND pp.procedureid = TP_PM_ProductionData.Procedureid)))
  where      ((TP_PM_ProductionData.modeltype <> 5)
      or (TP_PM_ProductionData.modeltype = 5
      and TP_PM_ProductionData.SpecialRepairFlag = '0')) 
    and TP_PM_ProductionData.Valueflag='1'  
    and TP_MST_RptProcedure.Rptprocedureid=:rptProcedureId ";
                parameters.Add(new OracleParameter(":rptProcedureId", OracleDbType.Int32,
                    se.RptProcedureID, ParameterDirection.Input));
            }
            else
            {
                sqlStr += @") temp 
    on TP_PM_ProductionData.Barcode=temp.barcode
  and TP_PM_ProductionData.createtime <= temp.createtime
 and (TP_PM_ProductionData.MODELTYPE = 8 or (not exists (SELECT 1
  FROM TP_PM_ProductionData pp
 WHERE pp.barcode = temp.barcode and pp.createtime > TP_PM_ProductionData.createtime
   AND pp.createtime < temp.createtime
   AND pp.procedureid = TP_PM_ProductionData.Procedureid)))
 where TP_MST_RptProcedure.Rptprocedureid=:rptProcedureId 
    and TP_PM_ProductionData.Valueflag='1' ";
                parameters.Add(new OracleParameter(":rptProcedureId", OracleDbType.Int32,
                   se.RptProcedureID, ParameterDirection.Input));

            }

            // These creation-time bounds limit the outer production rows, not temp.
            if (se.CreateTimeStart.HasValue)
            {
                sqlStr += " AND TP_PM_ProductionData.CreateTime >=:CreateTimeStart ";
                parameters.Add(new OracleParameter(":CreateTimeStart", OracleDbType.Date,
                    se.CreateTimeStart.Value, ParameterDirection.Input));
            }

            if (se.CreateTimeEnd.HasValue)
            {
                sqlStr += " AND TP_PM_ProductionData.CreateTime <= :CreateTimeEnd ";
                parameters.Add(new OracleParameter(":CreateTimeEnd", OracleDbType.Date,
                    se.CreateTimeEnd.Value, ParameterDirection.Input));
            }

            if (!string.IsNullOrEmpty(se.GoodsIDS))
            {
                sqlStr += " AND instr(',' || :GoodsIDS ||',',','||TP_PM_ProductionData.GoodsId||',')>0 ";
                parameters.Add(new OracleParameter(":GoodsIDS",
                    OracleDbType.NVarchar2, se.GoodsIDS, ParameterDirection.Input));
            }
            // Prefix match on the goods type code, as in the summary builder.
            if (!string.IsNullOrEmpty(se.GoodsTypeIDS))
            {
                sqlStr += " AND instr(TP_MST_GOODSTYPE.GOODSTYPECode,:GoodsTypeIDS)=1 ";
                parameters.Add(new OracleParameter(":GoodsTypeIDS",
                    OracleDbType.NVarchar2, se.GoodsTypeIDS, ParameterDirection.Input));
            }

            if (se.ProductionLineID.HasValue)
            {
                sqlStr += " AND instr(',' || :productionLineId ||',',','||TP_PM_ProductionData.ProductionLineId||',')>0 ";
                parameters.Add(new OracleParameter(":productionLineId", OracleDbType.Int32,
                    se.ProductionLineID, ParameterDirection.Input));
            }
            // Same purview requirement as the summary: matching or -1 grants of type 7 for the
            // line and type 9 for the procedure.
            sqlStr += "    AND exists (Select 1  from TP_MST_UserPurview up where up.PurviewType= 7 and up.UserID = :UserID and (up.PurviewID = -1 or up.PurviewID=TP_PM_ProductionData.ProductionLineId))";
            sqlStr += "     AND exists (Select 1  from TP_MST_UserPurview up where up.PurviewType= 9 and up.UserID = :UserID and (up.PurviewID=-1 or up.PurviewID=TP_PM_ProductionData.procedureid))";
            parameters.Add(new OracleParameter(":UserID", OracleDbType.NVarchar2, user.UserID, ParameterDirection.Input));

            if (!string.IsNullOrEmpty(se.RptTProcedureIDS))
            {
                sqlStr += " AND instr(',' || :rptTprocedureIDS ||',',','||TP_MST_RptTProcedure.ProcedureId||',')>0  ";
                parameters.Add(new OracleParameter(":rptTprocedureIDS",
                     OracleDbType.NVarchar2, se.RptTProcedureIDS, ParameterDirection.Input));
            }

            // Exact membership in the comma-separated user id list, applied regardless of
            // DisPUserCode.
            if (!string.IsNullOrEmpty(se.UserIDS))
            {
                sqlStr += " AND instr(',' || :UserIDS ||',',','||TP_PM_ProductionData.Userid||',')>0  ";
                parameters.Add(new OracleParameter(":UserIDS",
                     OracleDbType.NVarchar2, se.UserIDS, ParameterDirection.Input));
            }

            if (se.KilnID.HasValue)
            {
                sqlStr += " AND temp.KilnID=:KilnID ";
                parameters.Add(new OracleParameter(":KilnID",
                     OracleDbType.Int32, se.KilnID, ParameterDirection.Input));
            }

            if (!string.IsNullOrWhiteSpace(se.GroutingUserCode))
            {
                sqlStr += " AND instr(TP_PM_ProductionData.GroutingUserCode, :GroutingUserCode) > 0";
                parameters.Add(new OracleParameter(":GroutingUserCode",
                    OracleDbType.Varchar2, se.GroutingUserCode, ParameterDirection.Input));
            }

            // Rows are ordered by procedure name, kiln code, kiln car code, then user code, goods
            // code and barcode. The user code key is added only when DisPUserCode is true, since
            // the user columns are null otherwise.
            sqlStr += @" order by pcp.Procedurename,temp.Kilncode,temp.Kilncarcode, " + (se.DisPUserCode ? @"         TP_PM_ProductionData.usercode, 
" : "") + @" TP_PM_ProductionData.Goodscode,TP_PM_ProductionData.Barcode ";

            return sqlStr;
        }
        #endregion
        #region "入库统计分析"
        /// <summary>
        /// Runs the storage-entry analysis query and wraps the rows the same way as the detail
        /// method: a NoData status when the result is empty, and the table in a new DataSet
        /// otherwise.
        /// </summary>
        public static ServiceResultEntity GetRPT030104SData(SUserInfo user, RPT030104_SE se)
        {
            IDBConnection dc = null;
            try
            {
                dc = ClsDbFactory.CreateDBConnection(DataBaseType.Oracle, DataManager.ConnectionString);
                var parameters = new List<OracleParameter>();

                // A fresh list is passed by ref to GetRPT030104SSQL, and whatever parameters it
                // adds are sent with its SQL.
                StringBuilder sbSql = new StringBuilder(GetRPT030104SSQL(user, se, ref parameters));

                DataTable dt = dc.GetSqlResultToDt(sbSql.ToString(), parameters.ToArray());
                ServiceResultEntity srt = new ServiceResultEntity();
                if (dt == null || dt.Rows.Count == 0)
                {
                    srt.Status = Basics.BaseResources.Constant.ServiceResultStatus.NoData;
                    return srt;
                }
                srt.Data = new DataSet();
                srt.Data.Tables.Add(dt);

                return srt;
            }
            catch (Exception e)
            {

                throw e;
            }
            finally
            {
                // Same cleanup as the detail method: close only when the connection was created
                // and is still open.
                if (dc != null && dc.ConnState == ConnectionState.Open)
                {

                    dc.Close();
                }
            }
        }
        #endregion
    }
}
