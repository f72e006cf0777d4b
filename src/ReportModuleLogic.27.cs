/*
 * Builds and runs two Oracle queries over the TP_PM_FHUNDO records of the calling user's account.
 * One counts records per creation day and goods code, with per-day subtotals and a grand total;
 * the other lists each record with its order, barcode, grouting, logo and user details. Both apply
 * the same optional creation-time range and goods-code substring filters, appended to the SQL text
 * along with their bind parameters. Each method opens its own connection, wraps the returned
 * DataSet in a ServiceResultEntity marked NoData when no rows come back, and closes the connection
 * in finally.
 */
using Brisalin.LANLEVO.PRD.Basics.BaseResources.Constant;
using Brisalin.LANLEVO.PRD.Basics.DataAccess;
using Brisalin.LANLEVO.PRD.WCF.DataModels;
using Brisalin.LANLEVO.PRD.WCF.DataModels.PMModule;
using Brisalin.LANLEVO.PRD.Service.DataModels;
using Oracle.DataAccess.Client;
using System;
using System.Collections.Generic;
using System.Data;

namespace Brisalin.LANLEVO.PRD.Service.ReportModuleLogic
{
    /// <summary> 报表模块
    /// </summary>
    public partial class ReportModuleLogic
    {
        #region 工艺条码汇总查询
        /// <summary> 工艺条码汇总查询
        /// </summary>
        /// <param name="orderEntity">查询实体类</param>
        public static ServiceResultEntity GetF_RPT_030117SearchTotalData(SearchFinishedProductEntity orderEntity, SUserInfo user)
        {
            // Declared outside the try so the finally block can close whatever connection was
            // created, whether the query succeeds or throws.
            IDBConnection conn = null;

            try
            {
                conn = ClsDbFactory.CreateDBConnection(DataBaseType.Oracle, DataManager.ConnectionString);

                // GROUPING_ID over (day, goods code) gives 0 for a day-and-goods row, 1 for a
                // per-day subtotal with the goods code rolled up, and 3 for the grand total. The
                // outer DECODE turns these into the date, '小计[date]' or '合计' labels and shows '--'
                // as the goods model on subtotals. COUNT(G.GOODSCODE) skips NULLs, so records with
                // no matching goods add nothing to the counts.
                var sql = @"SELECT TS.GID,
       DECODE(TS.GID, '3', '合计', DECODE(TS.GID, '1', '小计[' || CREATETIME || ']', CREATETIME)) AS CREATETIME,
       DECODE(TS.GID, '1', '--', GOODSMODEL) AS GOODSMODEL,
       GOODSCOUNT
  FROM (SELECT GROUPING_ID(TO_CHAR(F.CREATETIME, 'yyyy-mm-dd'), G.GOODSCODE) AS GID,
               DECODE(GROUPING(TO_CHAR(F.CREATETIME, 'yyyy-mm-dd')), 1, '--', TO_CHAR(F.CREATETIME, 'yyyy-mm-dd')) AS CREATETIME,
               DECODE(GROUPING(G.GOODSCODE), 1, '--', G.GOODSCODE) AS GOODSMODEL,
               COUNT(G.GOODSCODE) AS GOODSCOUNT
          FROM TP_PM_FHUNDO F
          LEFT JOIN TP_PM_GROUTINGDAILYDETAIL GDD
            ON F.GROUTINGDAILYDETAILID = GDD.GROUTINGDAILYDETAILID
          LEFT JOIN TP_MST_GOODS G
            ON G.GOODSID = GDD.GOODSID
         WHERE F.ACCOUNTID = :AccountID
";
                // Parameters are added in the order their placeholders appear in the SQL, so
                // positional binding still lines up; new filters should keep that order.
                List<OracleParameter> ParameterList = new List<OracleParameter>();

                // The account filter is always bound, so results never cross accounts.
                ParameterList.Add(new OracleParameter(":AccountID", OracleDbType.Int32, user.AccountID, ParameterDirection.Input));
                if (orderEntity.UndoTimeStart.HasValue)
                {
                    // Only the start value decides whether the range is applied; a missing end
                    // sets no upper bound. Both bounds are inclusive.
                    sql += " AND F.CREATETIME BETWEEN :UndoTimeStart AND NVL(:UndoTimeEnd, F.CREATETIME) \n";
                    ParameterList.Add(new OracleParameter(":UndoTimeStart", OracleDbType.Date, orderEntity.UndoTimeStart, ParameterDirection.Input));
                    ParameterList.Add(new OracleParameter(":UndoTimeEnd", OracleDbType.Date, orderEntity.UndoTimeEnd, ParameterDirection.Input));
                }

                // Both null and empty skip the goods filter.
                if (!string.IsNullOrEmpty(orderEntity.GoodsModel))
                {
                    // INSTR > 0 is a substring test: 'A10' matches goods code 'XA100'. A record
                    // whose goods join found nothing has a NULL code and is dropped once this
                    // filter applies.
                    sql += "  AND INSTR(g.GoodsCode,:GoodsCode)>0 \n"; ;
                    ParameterList.Add(new OracleParameter(":GoodsCode", OracleDbType.NVarchar2, orderEntity.GoodsModel, ParameterDirection.Input));
                }

                // Must come after every WHERE filter because it closes the inner SELECT; the three
                // grouping sets produce the day-and-goods rows, the per-day rows and the single
                // grand-total row.
                sql += @" GROUP BY GROUPING SETS((TO_CHAR(F.CREATETIME, 'yyyy-mm-dd'), G.GOODSCODE),
 (TO_CHAR(F.CREATETIME, 'yyyy-mm-dd')),())
 ORDER BY TO_CHAR(F.CREATETIME, 'yyyy-mm-dd'), G.GOODSCODE) TS";
                var Result = new ServiceResultEntity();
                DataSet dataSource = conn.GetSqlResultToDs(sql, ParameterList.ToArray());
                // A null DataSet, one with no tables or an empty first table all count as no data;
                // Data is assigned either way.
                if (dataSource == null || dataSource.Tables.Count == 0 || dataSource.Tables[0].Rows.Count == 0)
                {
                    Result.Status = ServiceResultStatus.NoData;
                }
                Result.Data = dataSource;

                return Result;
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                // Runs after success or an exception and only closes a connection that was created
                // and is still open.
                if (conn != null && conn.ConnState == ConnectionState.Open)
                {
                    conn.Close();
                }
            }
        }
        #endregion

        #region 工艺条码明细查询GetF_RPT_030117SearchDetailSData
        /// <summary> 工艺条码明细查询
        /// </summary>
        /// <param name="orderEntity">查询实体类</param>
        public static ServiceResultEntity GetF_RPT_030117SearchDetailSData(SearchFinishedProductEntity orderEntity, SUserInfo user)
        {
            IDBConnection conn = null;

            try
            {
                conn = ClsDbFactory.CreateDBConnection(DataBaseType.Oracle, DataManager.ConnectionString);

                // FINISHEDBARCODE takes GDD.OUTLABELCODE when set; otherwise it joins material
                // code, the account's WORKCODE, the logo TAGCODE and ONLYCODE, and since Oracle's
                // || treats NULL as empty, any missing part is simply left out. Every join is a
                // LEFT JOIN, so records lacking an order, logo, goods or user still appear with
                // NULLs there.
                var sql = @"SELECT O.ORDERNO,
       F.FHTIME,
       F.FHUSERCODE,
       GDD.BARCODE,
       GOODS.GOODSCODE,
       L.LOGONAME,
       GDD.USERCODE AS GROUTINGUSERCODE,
       GDD.GROUTINGLINECODE,
       GDD.GROUTINGMOULDCODE,
       GDD.GROUTINGDATE,
       TO_CHAR(GDD.DELIVERTIME, 'yyyy-mm-dd') AS DELIVERTIME,
       nvl(GDD.outlabelcode, GOODS.MATERIALCODE || (select a.workcode from tp_mst_account a where a.accountid = gdd.accountid) || L.TAGCODE || GDD.ONLYCODE) AS FINISHEDBARCODE,
       TO_CHAR(F.CREATETIME, 'yyyy-mm-dd HH24:mi:ss') AS UNDOTIME,
       UNDOUSER.USERCODE AS UNDOUSERCODE
  FROM TP_PM_FHUNDO F
  LEFT JOIN TP_PM_GROUTINGDAILYDETAIL GDD
    ON F.GROUTINGDAILYDETAILID = GDD.GROUTINGDAILYDETAILID
  LEFT JOIN TP_PM_ORDER O
    ON F.FHORDERID = O.ORDERID
  LEFT JOIN TP_MST_LOGO L
    ON GDD.LOGOID = L.LOGOID
  LEFT JOIN TP_MST_GOODS GOODS
    ON GDD.GOODSID = GOODS.GOODSID
  LEFT JOIN TP_MST_USER UNDOUSER
    ON UNDOUSER.USERID = F.CREATEUSERID
 WHERE F.ACCOUNTID = :AccountID";
                List<OracleParameter> ParameterList = new List<OracleParameter>();

                ParameterList.Add(new OracleParameter(":AccountID", OracleDbType.Int32, user.AccountID, ParameterDirection.Input));
                if (orderEntity.UndoTimeStart.HasValue)
                {
                    // Same range rule as the summary query: the start decides whether the filter
                    // applies, and a missing end sets no upper bound.
                    sql += " AND F.CREATETIME BETWEEN :UndoTimeStart AND NVL(:UndoTimeEnd, F.CREATETIME) \n";
                    ParameterList.Add(new OracleParameter(":UndoTimeStart", OracleDbType.Date, orderEntity.UndoTimeStart, ParameterDirection.Input));
                    ParameterList.Add(new OracleParameter(":UndoTimeEnd", OracleDbType.Date, orderEntity.UndoTimeEnd, ParameterDirection.Input));
                }

                if (!string.IsNullOrEmpty(orderEntity.GoodsModel))
                {
                    // No GROUP BY follows in this query, so this filter ends the SQL text.
                    sql += "  AND INSTR(GOODS.GoodsCode,:GoodsCode) > 0 \n"; ;
                    ParameterList.Add(new OracleParameter(":GoodsCode", OracleDbType.NVarchar2, orderEntity.GoodsModel, ParameterDirection.Input));
                }

                var Result = new ServiceResultEntity();
                DataSet dataSource = conn.GetSqlResultToDs(sql, ParameterList.ToArray());
                // Same no-data rule as the summary query; the DataSet is returned even when empty.
                if (dataSource == null || dataSource.Tables.Count == 0 || dataSource.Tables[0].Rows.Count == 0)
                {
                    Result.Status = ServiceResultStatus.NoData;
                }
                Result.Data = dataSource;

                return Result;
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                // Same cleanup as the summary query: the connection is closed only if it exists
                // and is open.
                if (conn != null && conn.ConnState == ConnectionState.Open)
                {
                    conn.Close();
                }
            }
        }
        #endregion
    }
}
