/*
 * Builds and runs Oracle report queries over production data, each limited to the calling user's
 * AccountID. One method builds filtered SQL for semi-finished inspection records joined with their
 * defects. A second pair builds and runs a ROLLUP count of finished products per order, logo,
 * goods and shipping day. A third runs a GROUPING SETS count of the same products with subtotal
 * and total rows. Each SQL builder starts from a fixed base query, then adds an AND clause and a
 * matching OracleParameter for each filter that is set, so the text and the parameter list grow in
 * step. The runners open a connection, fill one DataTable, wrap it in a DataSet inside a
 * ServiceResultEntity and close the connection in finally.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using Brisalin.LANLEVO.PRD.Basics.DataAccess;
using Brisalin.LANLEVO.PRD.Basics.BaseResources.Constant;
using Brisalin.LANLEVO.PRD.WCF.DataModels.PMModule;
using Oracle.DataAccess.Client;
using Brisalin.LANLEVO.PRD.Service.DataModels;
using Brisalin.LANLEVO.PRD.WCF.DataModels;

namespace Brisalin.LANLEVO.PRD.Service.ReportModuleLogic
{
    public partial class ReportModuleLogic { 
          #region 生产日志报表
        /// <summary>

        /// 获得抽检检验信息

        /// </summary>

        /// <param name="se"></param>

        /// <returns></returns>

        private static String GetRPT080107ISQL(SUserInfo user, SemiCheckEntity se, ref List<OracleParameter> parameters)
        {

            // The account parameter goes in first because :AccountID is the first placeholder in
            // the text. Each later filter adds its clause and its parameter together, so
            // placeholders and parameters keep the same order whether the command binds by name or
            // by position.
            parameters.Add(new OracleParameter(":AccountID", OracleDbType.Int32, user.AccountID, ParameterDirection.Input));

            // Every join is a LEFT JOIN, so a check still appears when a lookup row is missing,
            // with null in that column. Rows multiply on one-to-many joins. A check with three
            // active defect rows yields three rows; ValueFlag '1' is tested in the ON clause so
            // checks without defects survive. The barcode join to tp_pm_inproduction adds one row
            // per matching record. GoodsType2 takes the first six characters of the goods type
            // code as a second type code in the same account, e.g. '001002003' looks up type
            // '001002'.
            var strSQL = @"
                                    select 
                                    SemiCheck.SemiCheckID,
                                    CProcedure.ProcedureName as CProcedureName,
                                    SemiCheck.ProcedureTime,
                                    SemiCheck.UserCode,
                                    GoodsType2.GoodsTypeName as LevelGoodsTypeName,
                                    GoodsType.GoodsTypeName,
                                    Goods.GoodsCode,
                                    SemiCheck.BarCode,
                                    -- 复检后不显示半检状态
                                    SemiCheckType.SemiCheckTypeName,
                                    --decode(SemiCheck.ReSemiCheckType, 0, SemiCheckType.SemiCheckTypeName, '已复检') SemiCheckTypeName,
                                    SemiCheck.SemiCheckUserCode,
                                    SemiCheck.SemiCheckTime,
                                    ReSemiCheckType.ReSemiCheckTypeName,
                                    SemiCheck.ReSemiCheckUserCode,
                                    SemiCheck.ReSemiCheckTime,
                                    decode(SemiCheck.BackOutFlag,'0','正常','撤销') as BackOutFlag,
                                    SemiCheck.BackOutUserCode,
                                    SemiCheck.BackOutTime,
                                    SemiCheck.GroutingUserCode,
                                    SemiCheck.GroutingLineCode,
                                    SemiCheck.GroutingMouldCode,
                                    SemiCheck.GroutingDate,
                                    GroutingDailyDetail.DeliverTime,
                                    logo.logoName,
                                    RProcedure.ProcedureName as RProcedureName,
                                    SemiCheck.ReworkUserCode,
                                    SemiCheckDefect.DefectCode,
                                    SemiCheckDefect.DefectName as DefectName1,
                                    concat(SemiCheckDefect.DefectCode||'->',SemiCheckDefect.DefectName) as DefectName,
                                    SemiCheckDefect.DefectPositionName as DefectPositionName1,
                                    SemiCheckDefect.DefectPositionCode,
                                    concat(SemiCheckDefect.DefectPositionCode||'->',SemiCheckDefect.DefectPositionName) as DefectPositionName,
                                    Procedure.ProcedureName,
                                    inpp.ProcedureName CurrProcedureName,
                                    DefectUser.username as DefectUser
                                    from  TP_PM_SemiCheck SemiCheck
                                    left join TP_PC_Procedure CProcedure
                                    on SemiCheck.ProcedureID=CProcedure.ProcedureID
                                    left join TP_MST_Goods Goods
                                    on SemiCheck.GoodsID=Goods.GoodsID
                                    left join TP_MST_GoodsType GoodsType
                                    on Goods.GoodsTypeID=GoodsType.GoodsTypeID
                                    left join TP_MST_GoodsType GoodsType2
                                    on GoodsType2.accountid=GoodsType.accountid
                                    and GoodsType2.GoodsTypecode=substr(GoodsType.GoodsTypecode,1,6)
                                    left join TP_SYS_SemiCheckType SemiCheckType
                                    on SemiCheck.SemiCheckType=SemiCheckType.SemiCheckTypeID
                                    left join TP_SYS_ReSemiCheckType ReSemiCheckType
                                    on SemiCheck.ReSemiCheckType=ReSemiCheckType.ReSemiCheckTypeID
                                    left join TP_PM_GroutingDailyDetail GroutingDailyDetail
                                    on GroutingDailyDetail.GroutingDailyDetailID=SemiCheck.GroutingDailyDetailID
                                    left join TP_MST_Logo logo
                                    on GroutingDailyDetail.LogoID=logo.LogoID
                                    left join TP_PC_Procedure RProcedure
                                    on SemiCheck.ReworkProcedureID=RProcedure.ProcedureID
                                    left join TP_PM_SemiCheckDefect SemiCheckDefect
                                    on SemiCheck.SemiCheckID=SemiCheckDefect.SemiCheckID
                                    and SemiCheckDefect.ValueFlag='1'
                                    left join TP_PC_Procedure Procedure 
                                    on SemiCheckDefect.DefectProcedureID=Procedure.ProcedureID
                                    left join TP_MST_User DefectUser
                                    on DefectUser.userid=SemiCheckDefect.DefectUserID
                                    left join tp_pm_inproduction inp on inp.barcode = SemiCheck.barcode
                                    left join TP_PC_Procedure inpp on inp.ProcedureID = inpp.ProcedureID
                                    where SemiCheck.AccountID=:AccountID
                                    ";
            // Membership in a comma-separated ID list: both sides are wrapped in commas so only
            // whole items match. With CProcedureIDS '3,15', ProcedureID 15 gives ',15,' inside
            // ',3,15,' and passes, while ProcedureID 5 gives ',5,' and fails.
            if (!string.IsNullOrEmpty(se.CProcedureIDS))
            {
                strSQL += " AND instr(','||:CProcedureIDS||',',','||SemiCheck.ProcedureID||',')>0 ";
                parameters.Add(new OracleParameter(":CProcedureIDS", OracleDbType.NVarchar2, se.CProcedureIDS, ParameterDirection.Input));
            }
            // Date bounds are inclusive and independent, and either may be given alone. The value
            // is compared as a full date-time, so an end bound at midnight stops at that instant
            // rather than covering the rest of that day.
            if (se.CDateTimeStart.HasValue)
            {
                strSQL += " AND SemiCheck.ProcedureTime >= :CDateTimeStart ";
                parameters.Add(new OracleParameter(":CDateTimeStart", OracleDbType.Date, se.CDateTimeStart.Value, ParameterDirection.Input));
            }
            if (se.CDateTimeEnd.HasValue)
            {
                strSQL += " AND SemiCheck.ProcedureTime <= :CDateTimeEnd ";
                parameters.Add(new OracleParameter(":CDateTimeEnd", OracleDbType.Date, se.CDateTimeEnd.Value, ParameterDirection.Input));
            }
            // Code filters match anywhere in the column: 'A12' is found in 'XA123'. A null column
            // gives a null instr result, so such rows drop out once the filter is set.
            if (!string.IsNullOrEmpty(se.CUserCode))
            {
                strSQL += "  AND instr(SemiCheck.UserCode,:UserCode)>0";
                parameters.Add(new OracleParameter(":UserCode", OracleDbType.NVarchar2, se.CUserCode, ParameterDirection.Input));
            }
            // The goods type filter is a prefix match (instr must return position 1): '001' keeps
            // types '001' and '001002' but not '002001', so a type is selected together with every
            // code that begins with it.
            if (!string.IsNullOrEmpty(se.GoodsTypeCode))
            {
                strSQL += " AND instr(GoodsType.GoodsTypeCode,:GoodsTypeCode)=1 ";
                parameters.Add(new OracleParameter(":GoodsTypeCode", OracleDbType.NVarchar2, se.GoodsTypeCode, ParameterDirection.Input));
            }
            if (!string.IsNullOrEmpty(se.GoodsCode))
            {
                strSQL += "  AND instr(Goods.GoodsCode,:GoodsCode)>0";
                parameters.Add(new OracleParameter(":GoodsCode", OracleDbType.NVarchar2, se.GoodsCode, ParameterDirection.Input));
            }
            if (!string.IsNullOrEmpty(se.GroutingUserCode))
            {
                strSQL += "  AND instr(SemiCheck.GroutingUserCode,:GroutingUserCode)>0";
                parameters.Add(new OracleParameter(":GroutingUserCode", OracleDbType.NVarchar2, se.GroutingUserCode, ParameterDirection.Input));
            }
            if (se.GroutingDateTimeStart.HasValue)
            {
                strSQL += " AND SemiCheck.GroutingDate >= :GroutingDateTimeStart ";
                parameters.Add(new OracleParameter(":GroutingDateTimeStart", OracleDbType.Date, se.GroutingDateTimeStart.Value, ParameterDirection.Input));
            }
            if (se.GroutingDateTimeEnd.HasValue)
            {
                strSQL += " AND SemiCheck.GroutingDate <= :GroutingDateTimeEnd ";
                parameters.Add(new OracleParameter(":GroutingDateTimeEnd", OracleDbType.Date, se.GroutingDateTimeEnd.Value, ParameterDirection.Input));
            }
            // Delivery time lives on the joined grouting detail row. When a delivery bound is set,
            // checks with no such row have a null DeliverTime and are filtered out.
            if (se.DeliveryDateTimeStart.HasValue)
            {
                strSQL += " AND GroutingDailyDetail.DeliverTime >= :DeliveryDateTimeStart ";
                parameters.Add(new OracleParameter(":DeliveryDateTimeStart", OracleDbType.Date, se.DeliveryDateTimeStart.Value, ParameterDirection.Input));
            }
            if (se.DeliveryDateTimeEnd.HasValue)
            {
                strSQL += " AND GroutingDailyDetail.DeliverTime <= :DeliveryDateTimeEnd ";
                parameters.Add(new OracleParameter(":DeliveryDateTimeEnd", OracleDbType.Date, se.DeliveryDateTimeEnd.Value, ParameterDirection.Input));
            }
            // Same whole-item list match as the procedure filter, applied to the raw SemiCheckType
            // ID rather than its joined name.
            if (!string.IsNullOrEmpty(se.SemiCheckType))
            {
                strSQL += " AND instr(','||:SemiCheckType||',',','||SemiCheck.SemiCheckType||',')>0 ";
                parameters.Add(new OracleParameter(":SemiCheckType", OracleDbType.NVarchar2, se.SemiCheckType, ParameterDirection.Input));
            }
            if (se.SemiCheckDateTimeStart.HasValue)
            {
                strSQL += " AND SemiCheck.SemiCheckTime >= :SemiCheckDateTimeStart ";
                parameters.Add(new OracleParameter(":SemiCheckDateTimeStart", OracleDbType.Date, se.SemiCheckDateTimeStart.Value, ParameterDirection.Input));
            }
            if (se.SemiCheckDateTimeEnd.HasValue)
            {
                strSQL += " AND SemiCheck.SemiCheckTime <= :SemiCheckDateTimeEnd ";
                parameters.Add(new OracleParameter(":SemiCheckDateTimeEnd", OracleDbType.Date, se.SemiCheckDateTimeEnd.Value, ParameterDirection.Input));
            }
            if (!string.IsNullOrEmpty(se.SemiCheckUserCode))
            {
                strSQL += "  AND instr(SemiCheck.SemiCheckUserCode,:SemiCheckUserCode)>0";
                parameters.Add(new OracleParameter(":SemiCheckUserCode", OracleDbType.NVarchar2, se.SemiCheckUserCode, ParameterDirection.Input));
            }
            // The rework procedure list is matched against ReworkProcedureID, not against the
            // procedure that made the check.
            if (!string.IsNullOrEmpty(se.RProcedureIDS))
            {
                strSQL += " AND instr(','||:RProcedureIDS||',',','||SemiCheck.ReworkProcedureID||',')>0 ";
                parameters.Add(new OracleParameter(":RProcedureIDS", OracleDbType.NVarchar2, se.RProcedureIDS, ParameterDirection.Input));
            }
            if (!string.IsNullOrEmpty(se.ReworkUserCode))
            {
                strSQL += "  AND instr(SemiCheck.ReworkUserCode,:ReworkUserCode)>0";
                parameters.Add(new OracleParameter(":ReworkUserCode", OracleDbType.NVarchar2, se.ReworkUserCode, ParameterDirection.Input));
            }
            if (!string.IsNullOrEmpty(se.ReSemiCheckType))
            {
                strSQL += " AND instr(','||:ReSemiCheckType||',',','||SemiCheck.ReSemiCheckType||',')>0 ";
                parameters.Add(new OracleParameter(":ReSemiCheckType", OracleDbType.NVarchar2, se.ReSemiCheckType, ParameterDirection.Input));
            }
            if (se.ReSemiCheckDateTimeStart.HasValue)
            {
                strSQL += " AND SemiCheck.ReSemiCheckTime >= :ReSemiCheckDateTimeStart ";
                parameters.Add(new OracleParameter(":ReSemiCheckDateTimeStart", OracleDbType.Date, se.ReSemiCheckDateTimeStart.Value, ParameterDirection.Input));
            }
            if (se.ReSemiCheckDateTimeEnd.HasValue)
            {
                strSQL += " AND SemiCheck.ReSemiCheckTime <= :ReSemiCheckDateTimeEnd ";
                parameters.Add(new OracleParameter(":ReSemiCheckDateTimeEnd", OracleDbType.Date, se.ReSemiCheckDateTimeEnd.Value, ParameterDirection.Input));
            }
            if (!string.IsNullOrEmpty(se.ReSemiCheckUserCode))
            {
                strSQL += "  AND instr(SemiCheck.ReSemiCheckUserCode,:ReSemiCheckUserCode)>0";
                parameters.Add(new OracleParameter(":ReSemiCheckUserCode", OracleDbType.NVarchar2, se.ReSemiCheckUserCode, ParameterDirection.Input));
            }
            // BackOutFlag is matched on its stored code, while the select turns that code into a
            // text label with decode, so the list holds codes such as '0', not the displayed text.
            if (!string.IsNullOrEmpty(se.BackOutFlag))
            {
                strSQL += " AND instr(','||:BackOutFlag||',',','||SemiCheck.BackOutFlag||',')>0 ";
                parameters.Add(new OracleParameter(":BackOutFlag", OracleDbType.NVarchar2, se.BackOutFlag, ParameterDirection.Input));
            }
            if (se.BackOutTimeStart.HasValue)
            {
                strSQL += " AND SemiCheck.BackOutTime >= :BackOutTimeStart ";
                parameters.Add(new OracleParameter(":BackOutTimeStart", OracleDbType.Date, se.BackOutTimeStart.Value, ParameterDirection.Input));
            }
            if (se.BackOutTimeEnd.HasValue)
            {
                strSQL += " AND SemiCheck.BackOutTime <= :BackOutTimeEnd ";
                parameters.Add(new OracleParameter(":BackOutTimeEnd", OracleDbType.Date, se.BackOutTimeEnd.Value, ParameterDirection.Input));
            }
            if (!string.IsNullOrEmpty(se.BackOutUserCode))
            {
                strSQL += "  AND instr(SemiCheck.BackOutUserCode,:BackOutUserCode)>0";
                parameters.Add(new OracleParameter(":BackOutUserCode", OracleDbType.NVarchar2, se.BackOutUserCode, ParameterDirection.Input));
            }
            if (!string.IsNullOrEmpty(se.BarCode))
            {
                strSQL += "  AND instr(SemiCheck.BarCode,:BarCode)>0";
                parameters.Add(new OracleParameter(":BarCode", OracleDbType.NVarchar2, se.BarCode, ParameterDirection.Input));
            }
            // Defect filters act on the joined defect rows in WHERE. A check with several defects
            // keeps only the defect rows that match, and a check with no active defect row has a
            // null DefectCode and is left out by this filter.
            if (!string.IsNullOrEmpty(se.DefectCode))
            {
                strSQL += "  AND instr(SemiCheckDefect.DefectCode,:DefectCode)>0";
                parameters.Add(new OracleParameter(":DefectCode", OracleDbType.NVarchar2, se.DefectCode, ParameterDirection.Input));
            }
            if (!string.IsNullOrEmpty(se.DefectPositionIDS))
            {
                strSQL += " AND instr(','||:DefectPositionIDS||',',','||SemiCheckDefect.DefectPositionID||',')>0 ";
                parameters.Add(new OracleParameter(":DefectPositionIDS", OracleDbType.NVarchar2, se.DefectPositionIDS, ParameterDirection.Input));
            }
            if (!string.IsNullOrEmpty(se.DefectProcedureIDS))
            {
                strSQL += " AND instr(','||:DefectProcedureIDS||',',','||SemiCheckDefect.DefectProcedureID||',')>0 ";
                parameters.Add(new OracleParameter(":DefectProcedureIDS", OracleDbType.NVarchar2, se.DefectProcedureIDS, ParameterDirection.Input));
            }
            // The match is on the user's code, while the column returned under the name DefectUser
            // holds the user's name.
            if (!string.IsNullOrEmpty(se.DefectUser))
            {
                strSQL += "  AND instr(DefectUser.UserCode,:DefectUser)>0";
                parameters.Add(new OracleParameter(":DefectUser", OracleDbType.NVarchar2, se.DefectUser, ParameterDirection.Input));
            }
            // Returns only the SQL text. The caller runs it with the same parameter list, which
            // now holds one entry per placeholder, in text order.
            return strSQL;
          }
        #endregion

          #region 查询已完成产品时段统计
          /// <summary>
          /// 查询已完成产品时段统计
          /// </summary>
          /// <param name="se"></param>
          /// <returns></returns>
          public static ServiceResultEntity GetRPT0030112SData(SUserInfo user, SearchFinishedProductEntity se)
          {
              // Kept null until the connection is created, so finally can tell whether there is
              // anything to close, for example when the factory call itself throws.
              IDBConnection db = null;
              try
              {
                  db = ClsDbFactory.CreateDBConnection(DataBaseType.Oracle, DataManager.ConnectionString);
                  // A fresh list per call. The builder adds AccountID first and then one parameter
                  // per filter that is set, in the order of the placeholders it writes.
                  List<OracleParameter> parameters = new List<OracleParameter>();
                  // The StringBuilder only wraps the finished text; nothing is appended to it
                  // before execution.
                  StringBuilder sb = new StringBuilder(GetRPT030112SSQL(user, se, ref parameters));

                  // Runs the rollup query as one statement. Each result row belongs to one
                  // grouping level, told apart by the gid column.
                  DataTable dt = db.GetSqlResultToDt(sb.ToString(), parameters.ToArray());

                  ServiceResultEntity result = new ServiceResultEntity();
                  // No rows gives status NoData with Data left unset, so callers must check
                  // the status before reading Data.
                  if (dt == null || dt.Rows.Count == 0)
                  {
                      result.Status = ServiceResultStatus.NoData;
                      return result;
                  }

                  // The single table is placed in a new DataSet, which is the form
                  // ServiceResultEntity carries back to the caller.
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
                  // Closes only a connection that was created and is still open. An exception from
                  // the query is still rethrown from catch after this runs.
                  if (db != null && db.ConnState == ConnectionState.Open)
                      db.Close();
              }
          }

          /// <summary>
          /// 获取SQL
          /// </summary>
          /// <param name="se"></param>
          /// <param name="parameters"></param>
          /// <returns></returns>
          private static string GetRPT030112SSQL(SUserInfo user, SearchFinishedProductEntity se, ref List<OracleParameter> parameters)
          {
              // Only :AccountID is bound before the filters. Its placeholder sits in the inner
              // WHERE, ahead of every filter placeholder.
              parameters.Add(new OracleParameter(":AccountID", OracleDbType.Int32, user.AccountID, ParameterDirection.Input));
              // The inner query counts shipped products per grouping level. grouping_id packs five
              // rolled-up flags into gid, weighting logoid 16, orderno 8, logoname 4, goodscode 2
              // and the day 1. So gid 1 is a per-goods total over all days, 3 a per-logo total, 7
              // an order-and-logo level, 23 a per-order total and 31 the grand total. The outer
              // decodes use gid to write the total labels into orderno, logoname and goodscode,
              // and put '--' in the other columns at those levels.
              var strSQL = @"SELECT ts.gid
                                          ,logoid
                                          ,decode(ts.gid,
                                                  '23',
                                                  '总计【' || orderno || '】',
                                                  decode(ts.gid, '1', '--', '3', '--', orderno)) AS orderno
                                          ,decode(ts.gid,
                                                  '3',
                                                  '合计【' || logoname || '】',
                                                  decode(ts.gid, '1', '--', logoname)) AS logoname
                                          ,decode(ts.gid, '1', '小计【' || goodscode || '】', goodscode) AS goodscode
                                          ,decode(ts.gid, '1', '--', goodsmodel) AS goodsmodel
                                            ,GoodsSpecification
                                          ,fhtime
                                          ,COUNT
                                      FROM (SELECT grouping_id(l.logoid,
                                                               o.orderno,
                                                               l.logoname,
                                                               g.goodscode,
                                                               to_char(f.fhtime, 'yyyy-mm-dd')) AS gid
                                                  ,decode(GROUPING(l.logoid), 1, '--', l.logoid) AS logoid
                                                  ,decode(GROUPING(o.orderno), 1, '--', o.orderno) AS orderno
                                                  ,decode(GROUPING(l.logoname), 1, '--', l.logoname) AS logoname
                                                  ,decode(GROUPING(g.goodscode), 1, '--', g.goodscode) AS goodscode
                                                  ,decode(GROUPING(g.goodscode), 1, '--', g.goodsmodel) AS goodsmodel
                                                  ,decode(GROUPING(g.GoodsSpecification), 1, '--', g.GoodsSpecification) AS GoodsSpecification
                                                  ,decode(GROUPING(to_char(f.fhtime, 'yyyy-mm-dd')),
                                                          1,
                                                          '--',
                                                          to_char(f.fhtime, 'yyyy-mm-dd')) AS fhtime
                                                  ,COUNT(f.fhtime) AS COUNT
                                              FROM tp_pm_finishedproduct F
                                              LEFT JOIN TP_PM_Order O ON F.Fhorderid = O.Orderid
                                              LEFT JOIN tp_mst_logo L ON F.LOGOID = L.LOGOID
                                              LEFT JOIN tp_mst_goods G ON g.goodsid = f.goodsid
                                              LEFT JOIN TP_MST_GoodsType gt ON g.GoodsTypeID = gt.GoodsTypeID
                                                where f.fhtime is not null and f.AccountID=:AccountID ";
              // Shipping time bounds are inclusive and compared on the full time, while grouping
              // uses only the day part. A range ending at 10:00 therefore counts that day's
              // products only up to 10:00.
              if (se.FHTimeStart.HasValue)
              {
                  strSQL += " AND F.FHTime >= :FHTimeStart ";
                  parameters.Add(new OracleParameter(":FHTimeStart", OracleDbType.Date, se.FHTimeStart.Value, ParameterDirection.Input));
              }
              if (se.FHTimeEnd.HasValue)
              {
                  strSQL += " AND F.FHTime <= :FHTimeEnd ";
                  parameters.Add(new OracleParameter(":FHTimeEnd", OracleDbType.Date, se.FHTimeEnd.Value, ParameterDirection.Input));
              }
              // Order number is a substring match. When no order was joined, O.OrderNo is null and
              // the row drops out once this filter is set.
              if (!String.IsNullOrEmpty(se.OrderNo))
              {
                  strSQL += "  AND instr(O.OrderNo,:OrderNo)>0";
                  parameters.Add(new OracleParameter(":OrderNo", OracleDbType.NVarchar2, se.OrderNo, ParameterDirection.Input));
              }
              if (!String.IsNullOrEmpty(se.GoodsTypeCode))
              {
                  strSQL += "  AND instr(gt.GoodsTypeCode,:GoodsTypeCode)=1";
                  parameters.Add(new OracleParameter(":GoodsTypeCode", OracleDbType.NVarchar2, se.GoodsTypeCode, ParameterDirection.Input));
              }
              if (!String.IsNullOrEmpty(se.GoodsCode))
              {
                  strSQL += "  AND instr(g.GoodsCode,:GoodsCode)>0";
                  parameters.Add(new OracleParameter(":GoodsCode", OracleDbType.NVarchar2, se.GoodsCode, ParameterDirection.Input));
              }
              if (!String.IsNullOrEmpty(se.GoodsModel))
              {
                  strSQL += "  AND instr(g.GoodsModel,:GoodsModel)>0";
                  parameters.Add(new OracleParameter(":GoodsModel", OracleDbType.NVarchar2, se.GoodsModel, ParameterDirection.Input));
              }
              // LogoIDS is a comma-separated list matched item by item, as in the semi-check
              // filters: '2,10' keeps logo 10 but not logo 1.
              if (!String.IsNullOrEmpty(se.LogoIDS))
              {
                  strSQL += "  AND instr(','||:LogoIDS||',', ',' || L.logoid || ',') > 0";
                  parameters.Add(new OracleParameter(":LogoIDS", OracleDbType.Varchar2, se.LogoIDS, ParameterDirection.Input));
              }
              if (!String.IsNullOrEmpty(se.FHUserCode))
              {
                  strSQL += "  AND instr(F.FHUserCode,:FHUserCode)>0";
                  parameters.Add(new OracleParameter(":FHUserCode", OracleDbType.NVarchar2, se.FHUserCode, ParameterDirection.Input));
              }
              // ROLLUP over seven columns yields eight levels, dropping columns from the right.
              // The model and specification levels still have gid 1 because those columns are not
              // in grouping_id. The inner decodes turn rolled-up nulls into '--' so the outer
              // WHERE can test levels by string. The first branch keeps full-detail rows, and the
              // goodscode branch keeps every level that still carries a goods code. Because AND
              // binds tighter than OR, the trailing gid test applies only to the order-number
              // branch.
              strSQL += @" GROUP BY rollup(o.orderno,l.logoid, l.logoname,g.goodscode,g.goodsmodel,g.GoodsSpecification,to_char(f.fhtime, 'yyyy-mm-dd'))
                                                order by o.orderno,l.logoid, l.logoname,g.goodscode,to_char(f.fhtime, 'yyyy-mm-dd')

                                                )ts
                                                where ( logoid!='--' and orderno!='--' and logoname!='--' and goodscode!='--' and fhtime!='--')
                                                or (goodscode!='--')
                                                or(logoname!='')
                                                or (orderno!='--') and ts.gid!='7'";
              // Returns the whole statement, with the closing outer filter included. The filter
              // clauses sit inside the inner WHERE, before GROUP BY.
              return strSQL;
          }
          #endregion

          #region 查询已完成产品时段统计合计行
          /// <summary>
          /// 查询已完成产品时段统计合计行
          /// </summary>
          /// <param name="cre"></param>
          /// <param name="user"></param>
          /// <returns></returns>
          public static ServiceResultEntity GetRPT0030112SumData(ClientRequestEntity cre, SUserInfo user)
          {
              // Same connection handling as the detail query: null until created, and closed in
              // finally only if open.
              IDBConnection db = null;
              try
              {
                  db = ClsDbFactory.CreateDBConnection(DataBaseType.Oracle, DataManager.ConnectionString);

                  List<OracleParameter> parameters = new List<OracleParameter>();
                  // Filters here come from the request's Properties bag instead of a typed entity.
                  // The account parameter still goes first, to match its placeholder.
                  parameters.Add(new OracleParameter(":AccountID", OracleDbType.Int32, user.AccountID, ParameterDirection.Input));

                  // Labels come from nvl2, which tests for null. On the order-level set logoname
                  // is null, so orderno becomes the order total label and logoname becomes '--'.
                  // On the logo-level set goodscode is null, so logoname becomes the logo subtotal
                  // label. On the empty set orderno is null and gets the grand-total label. A
                  // detail row whose order or logo join found nothing is null there too and is
                  // labelled the same way. The inner join to grouting detail counts only products
                  // with a matching barcode row, one count per matching row.
                  string strSQL = @"SELECT nvl2(o.orderno,
            nvl2(l.logoname,
                 o.orderno,
                 to_char('合计[') || o.orderno ||
                 to_char(']')),
            '总计') orderno
      ,nvl2(l.logoname,
            nvl2(g.goodscode,
                 l.logoname,
                 to_char('小计[' || l.logoname || ']')),
            '--') logoname
      ,nvl(g.goodscode, '--') goodscode      ,nvl(g.goodsmodel, '--') goodsmodel      ,nvl(gdd.materialcode, '--') mcode      ,f.logoid      ,f.goodsid      ,f.fhorderid      ,COUNT(*) count  FROM tp_pm_finishedproduct f
  inner JOIN tp_pm_groutingdailydetail gdd
    ON gdd.barcode = f.barcode
  LEFT JOIN tp_mst_logo l
    ON f.logoid = l.logoid
  LEFT JOIN TP_PM_Order O
    ON f.Fhorderid = O.Orderid
  LEFT JOIN tp_mst_goods G
    ON g.goodsid = f.goodsid
  LEFT JOIN TP_MST_GoodsType gt
    ON g.GoodsTypeID = gt.GoodsTypeID
 WHERE f.fhtime IS NOT NULL
   AND f.AccountID = :AccountID
";
                  // Date bounds are used when the property is non-null. The raw object is bound as
                  // a Date parameter without conversion here.
                  if (cre.Properties["FHTimeStart"] != null)
                  {
                      strSQL += " AND F.FHTime >= :FHTimeStart \n";
                      parameters.Add(new OracleParameter(":FHTimeStart", OracleDbType.Date, cre.Properties["FHTimeStart"], ParameterDirection.Input));
                  }
                  if (cre.Properties["FHTimeEnd"] != null)
                  {
                      strSQL += " AND F.FHTime <= :FHTimeEnd \n";
                      parameters.Add(new OracleParameter(":FHTimeEnd", OracleDbType.Date, cre.Properties["FHTimeEnd"], ParameterDirection.Input));
                  }
                  // Text filters read the property with 'as string', so a null or a non-string
                  // value counts as not set and the filter is skipped.
                  if (!string.IsNullOrEmpty(cre.Properties["OrderNo"] as string))
                  {
                      strSQL += "  AND instr(O.OrderNo,:OrderNo)>0 \n";
                      parameters.Add(new OracleParameter(":OrderNo", OracleDbType.NVarchar2, cre.Properties["OrderNo"], ParameterDirection.Input));
                  }
                  if (!string.IsNullOrEmpty(cre.Properties["GoodsTypeCode"] as string))
                  {
                      strSQL += "  AND instr(gt.GoodsTypeCode,:GoodsTypeCode)=1 \n";
                      parameters.Add(new OracleParameter(":GoodsTypeCode", OracleDbType.NVarchar2, cre.Properties["GoodsTypeCode"], ParameterDirection.Input));
                  }
                  if (!string.IsNullOrEmpty(cre.Properties["GoodsCode"] as string))
                  {
                      strSQL += "  AND instr(g.GoodsCode,:GoodsCode)>0 \n";
                      parameters.Add(new OracleParameter(":GoodsCode", OracleDbType.NVarchar2, cre.Properties["GoodsCode"], ParameterDirection.Input));
                  }
                  if (!string.IsNullOrEmpty(cre.Properties["GoodsModel"] as string))
                  {
                      strSQL += "  AND instr(g.GoodsModel,:GoodsModel)>0 \n";
                      parameters.Add(new OracleParameter(":GoodsModel", OracleDbType.NVarchar2, cre.Properties["GoodsModel"], ParameterDirection.Input));
                  }
                  // This filter matches the list against the product's own logo id, which equals
                  // L.logoid whenever the logo join finds a row.
                  if (!string.IsNullOrEmpty(cre.Properties["LogoIDS"] as string))
                  {
                      strSQL += "  AND instr(','||:LogoIDS||',', ',' || f.logoid || ',') > 0 \n";
                      parameters.Add(new OracleParameter(":LogoIDS", OracleDbType.Varchar2, cre.Properties["LogoIDS"], ParameterDirection.Input));
                  }
                  if (!string.IsNullOrEmpty(cre.Properties["FHUserCode"] as string))
                  {
                      strSQL += "  AND instr(F.FHUserCode,:FHUserCode)>0 \n";
                      parameters.Add(new OracleParameter(":FHUserCode", OracleDbType.NVarchar2, cre.Properties["FHUserCode"], ParameterDirection.Input));
                  }
                  // Four grouping sets give detail rows, logo subtotals, order totals and a grand
                  // total. Take an order with logo X holding goods G1 in 5 rows and G2 in 3 rows.
                  // The result has rows of 5 and 3, a logo row of 8, an order row of 8, and a
                  // grand-total row summing every order. Detail rows are also split by material
                  // code, so one goods code may show on several rows. Total rows keep fhorderid
                  // and, at the logo level, logoid. No per-day level is produced.
                  strSQL += @"  group by grouping sets((o.orderno, l.logoname, g.goodscode, g.goodsmodel, gdd.materialcode,f.logoid,f.goodsid,f.fhorderid),(o.orderno, l.logoname,f.logoid,f.fhorderid),(o.orderno,f.fhorderid),())";


                  // Runs the statement. Rows from all four sets come back in one table, in no
                  // stated order, since the text has no ORDER BY.
                  DataTable dt = db.GetSqlResultToDt(strSQL, parameters.ToArray());

                  ServiceResultEntity result = new ServiceResultEntity();
                  // An empty result is reported as NoData, with no table attached, the same
                  // as in the detail query.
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
                  // Closes the connection only when it was created and is still open.
                  if (db != null && db.ConnState == ConnectionState.Open)
                      db.Close();
              }
          }
          #endregion
    }
}
