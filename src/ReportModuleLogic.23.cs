/*
 * Loads data for several reports and saves the unit price item list, each method binding the
 * signed-in user's AccountID and values from the request's Properties. Results come back wrapped
 * in a ServiceResultEntity. GetRPT010405Data runs two queries: the active unit price items found
 * by the first are spliced into the text of the second, which gives one price column and one total
 * column per item. GetRPT01040501Data reads the item list, and SetRPT01040501Data writes each
 * changed DataRow back inside one transaction. The other methods call stored procedures whose ref
 * cursor outputs become the returned DataSet, and each catch block releases an open connection
 * before rethrowing.
 */
using System;
using System.Text;
using System.Data;

using Brisalin.LANLEVO.PRD.WCF.DataModels;
using Brisalin.LANLEVO.PRD.Basics.DataAccess;
using Oracle.DataAccess.Client;

using Constant = Brisalin.LANLEVO.PRD.Basics.BaseResources.Constant;
using Brisalin.LANLEVO.PRD.Service.DataModels;

namespace Brisalin.LANLEVO.PRD.Service.ReportModuleLogic
{
    public partial class ReportModuleLogic
    {
        // Oracle quoted identifiers cannot contain double quotation marks or the null character.
        private static string ToUnitPriceAliasText(object name)
        {
            // Example: a name of ab"c becomes abc, so the closing quote of the generated alias
            // cannot be ended early by the data.
            return Convert.ToString(name).Replace("\"", string.Empty).Replace("\0", string.Empty);
        }
        /// <summary>
        /// Builds a report with one row per goods and logo pair that has unit prices. Its price
        /// columns are decided at run time by the active unit price items of the account.
        /// </summary>
        public static ServiceResultEntity GetRPT010405Data(ClientRequestEntity cre, SUserInfo sUserInfo)
        {
            IDBConnection conn = ClsDbFactory.CreateDBConnection(DataBaseType.Oracle, DataManager.ConnectionString);
            try
            {
                // Lists the account's active items (valueflag '1'). A null UPName matches every
                // name, and any other value matches names containing it. The order by displayno
                // sets the left-to-right order of the generated columns.
                string sql = 
@"SELECT up.id, up.NAME
  FROM tp_mst_unitprice up
 WHERE up.accountid = :AccountID
   AND up.valueflag = '1'
   AND (:upname IS NULL OR instr(up.name, :upname) > 0)
 ORDER BY up.displayno";
                IDbDataParameter[] parms = new OracleParameter[] 
                {
                    new OracleParameter(":AccountID",OracleDbType.Int32,sUserInfo.AccountID,ParameterDirection.Input),
                    new OracleParameter(":upname",OracleDbType.NVarchar2,cre.Properties["UPName"],ParameterDirection.Input)
                };
                DataTable dtUnitPrices = conn.GetSqlResultToDt(sql, parms);
                // Three fragments are built in step for each item: the outer price columns, the
                // outer total columns and the inner pivot columns. They all share the column name
                // u plus the item ID.
                StringBuilder sbunitprice = new StringBuilder();
                StringBuilder sbunitprice_sum = new StringBuilder();
                StringBuilder sbunitprice_select = new StringBuilder();

                foreach (DataRow dr in dtUnitPrices.Rows)
                {
                    string aliasName = ToUnitPriceAliasText(dr["Name"]);
                    // Example: an item with ID 3 named Glaze adds the line , u3 AS "Glaze" to the
                    // outer column list.
                    sbunitprice.AppendFormat(", u{0} AS \"{1}\"\n", dr["ID"], aliasName);
                    // Each total is the item's price times the finished product count, with nvl
                    // making a missing count zero. The alias is the item name wrapped in 总【】, so
                    // it stays distinct from the plain price column.
                    sbunitprice_sum.AppendFormat(",(u{0} * nvl(fpcount, 0)) AS \"总【{1}】\"\n", dr["ID"], aliasName);
                    // decode keeps unitprice only on rows whose upid equals this item ID and gives
                    // 0 otherwise. SUM then collapses each goods and logo group to one value per
                    // item. Example: rows (upid 3, 2.5) and (upid 5, 1.0) for one pair give u3 =
                    // 2.5 and u5 = 1.0, and 0 for items the pair has no price for.
                    sbunitprice_select.AppendFormat(",SUM(decode(up.upid, {0}, up.unitprice, 0)) u{0}\n", dr["ID"]);
                }
                ServiceResultEntity sre = new ServiceResultEntity();



                // upg is the pivoted price table per goods and logo, and fpp counts finished
                // products whose fhtime falls between DateBegin and DateEnd. The LEFT JOIN keeps
                // priced pairs that have no finished products, and those show fpcount 0. gt2 is
                // the 6-character goods type code that starts the goods type code. If no items
                // were found the three fragments are empty and only the fixed columns remain.
                string sqlcommand =
    "SELECT gt2.goodstypename GoodsTypeName2\n" +
    "      ,g.goodscode\n" +
    "      ,g.materialcode\n" +
    "      ,lg.logoname\n" +
    "      ,nvl(fpcount, 0) fpcount\n" +
    sbunitprice + sbunitprice_sum +
    "  FROM (SELECT up.goodsid\n" +
    "              ,up.logoid\n" +
            sbunitprice_select +
    "          FROM TP_MST_UnitPriceGoods up\n" +
    "         WHERE up.accountid = :AccountID\n" +
    "         GROUP BY up.goodsid, up.logoid) upg\n" +
    "  LEFT JOIN (SELECT fp.goodsid, fp.logoid, COUNT(*) fpcount\n" +
    "               FROM tp_pm_finishedproduct fp\n" +
    "              WHERE fp.accountid = :AccountID\n" +
    "                AND fp.fhtime BETWEEN :DateBegin AND :DateEnd\n" +
    "                AND (:GoodsCode IS NULL OR\n" +
    "                    instr(fp.goodscode, :GoodsCode) > 0)\n" +
    "              GROUP BY fp.goodsid, fp.logoid) fpp\n" +
    "    ON fpp.goodsid = upg.goodsid\n" +
    "   AND fpp.logoid = upg.logoid\n" +
    " INNER JOIN tp_mst_logo lg\n" +
    "    ON lg.logoid = upg.logoid\n" +
    " INNER JOIN tp_mst_goods g\n" +
    "    ON g.goodsid = upg.goodsid\n" +
    " INNER JOIN tp_mst_goodstype gt\n" +
    "    ON gt.goodstypeid = g.goodstypeid\n" +
    " INNER JOIN tp_mst_goodstype gt2\n" +
    "    ON gt2.accountid = :AccountID\n" +
    "   AND length(gt2.goodstypecode) = 6\n" +
    "   AND instr(gt.goodstypecode, gt2.goodstypecode) = 1\n" +
    " WHERE (:GoodsTypeCode IS NULL OR\n" +
    "       instr(gt.goodstypecode, :GoodsTypeCode) = 1)\n" +
    "   AND (:GoodsCode IS NULL OR instr(g.goodscode, :GoodsCode) > 0)\n" +
    "   AND (:logoname IS NULL OR instr(lg.logoname, :logoname) > 0)\n" +
    " ORDER BY g.goodscode, lg.displayno";
                // GoodsTypeCode filters by code prefix, while GoodsCode and LogoName filter by
                // substring. A null value for any of them turns its filter off. GoodsCode is
                // applied both inside the count subquery and in the outer WHERE.
                IDbDataParameter[] parms2 = new OracleParameter[] 
                {
                    new OracleParameter(":AccountID",OracleDbType.Int32,sUserInfo.AccountID,ParameterDirection.Input),
                    new OracleParameter(":DateBegin",OracleDbType.Date,cre.Properties["DateBegin"],ParameterDirection.Input),
                    new OracleParameter(":DateEnd",OracleDbType.Date,cre.Properties["DateEnd"],ParameterDirection.Input),
                    new OracleParameter(":GoodsTypeCode",OracleDbType.NVarchar2,cre.Properties["GoodsTypeCode"],ParameterDirection.Input),
                    new OracleParameter(":GoodsCode",OracleDbType.NVarchar2,cre.Properties["GoodsCode"],ParameterDirection.Input),
                    new OracleParameter(":logoname",OracleDbType.NVarchar2,cre.Properties["LogoName"],ParameterDirection.Input)
                };
                conn.Open();
                DataSet ds = conn.GetSqlResultToDs(sqlcommand, parms2);
                // An empty result only sets the NoData status. The DataSet is still placed in
                // Data, so callers should check Status rather than Data for emptiness.
                if (ds == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
                {
                    sre.Status = Constant.ServiceResultStatus.NoData;
                }
                sre.Data = ds;
                conn.Close();
                return sre;
            }
            catch (Exception ex)
            {
                // Closes only if the connection got as far as opening, then rethrows the original
                // exception to the caller.
                if (conn.ConnState == ConnectionState.Open)
                {
                    conn.Close();
                }
                throw ex;
            }
        }

        /// <summary>
        /// Returns every unit price item of the account for maintenance, including inactive ones,
        /// because valueflag is not filtered here. Rows are sorted by id rather than displayno.
        /// </summary>
        public static ServiceResultEntity GetRPT01040501Data(ClientRequestEntity cre, SUserInfo sUserInfo)
        {
            IDBConnection conn = ClsDbFactory.CreateDBConnection(DataBaseType.Oracle, DataManager.ConnectionString);
            try
            {
                ServiceResultEntity sre = new ServiceResultEntity();

                string sql = @"SELECT t.id, t.name, t.displayno, t.valueflag
  FROM TP_MST_UnitPrice t
 WHERE t.accountid = :accountid
 ORDER BY t.id";
                IDbDataParameter[] parms = new OracleParameter[] 
                {
                    new OracleParameter(":AccountID",OracleDbType.Int32,sUserInfo.AccountID,ParameterDirection.Input)

                };
                conn.Open();
                sre.Data = conn.GetSqlResultToDs(sql, parms);
                conn.Close();
                return sre;

            }
            catch (Exception ex)
            {
                if (conn.ConnState == ConnectionState.Open)
                {
                    conn.Close();
                }
                throw ex;
            }
        }

        /// <summary>
        /// Saves an edited copy of the item list, turning each row's DataRowState into an INSERT,
        /// UPDATE or DELETE. All of the row statements run in one transaction.
        /// </summary>
        public static ServiceResultEntity SetRPT01040501Data(ClientRequestEntity cre, SUserInfo sUserInfo)
        {
            IDBTransaction conn = ClsDbFactory.CreateDBTransaction(DataBaseType.Oracle, DataManager.ConnectionString);
            try
            {
                string sql = "";

                ServiceResultEntity sre = new ServiceResultEntity();
                // When there is no table, the result comes back with its default status and no
                // connection is made.
                if (cre.Data == null || cre.Data.Tables.Count <= 0 || cre.Data.Tables[0].Rows.Count < 0)
                {
                    return sre;
                }
                conn.Connect();
                // Rows that are Unchanged or Detached match none of the branches and are skipped.
                foreach (DataRow dr in cre.Data.Tables[0].Rows)
                {
                    if (dr.RowState == DataRowState.Added)
                    {
                        // The insert does not supply an ID. A null DisplayNo is stored as 0
                        // through nvl, and the current user ID is written as both the creating and
                        // the updating user.
                        sql =
                            @"INSERT INTO TP_MST_UNITPRICE
  (NAME, displayno, accountid, valueflag, createuserid, updateuserid)
VALUES
  (:NAME, nvl(:DisplayNo,0), :AccountID, :ValueFlag, :UserID, :UserID)";

                        IDbDataParameter[] parms = new OracleParameter[] 
                        {
                            new OracleParameter(":NAME",OracleDbType.NVarchar2, dr["Name"], ParameterDirection.Input),
                            new OracleParameter(":DisplayNo",OracleDbType.Int32, dr["DisplayNo"], ParameterDirection.Input),
                            new OracleParameter(":AccountID",OracleDbType.Int32,sUserInfo.AccountID,ParameterDirection.Input),
                            new OracleParameter(":ValueFlag",OracleDbType.NVarchar2, dr["ValueFlag"], ParameterDirection.Input),
                            new OracleParameter(":UserID",OracleDbType.Int32,sUserInfo.UserID,ParameterDirection.Input)
                        };
                        conn.ExecuteNonQuery(sql, parms);

                    }
                    /* Modify */
                    else if (dr.RowState == DataRowState.Modified)
                    {
                        // Unlike the insert, DisplayNo has no nvl here, so a null value from the
                        // row is written as null.
                        sql = "UPDATE TP_MST_UNITPRICE SET " +
                                " Name = :Name, DisplayNo = :DisplayNo," +
                                " ValueFlag = :ValueFlag, UpdateUserID = :UserID" +
                               " WHERE ID = :ID";
                        IDbDataParameter[] parms = new OracleParameter[] 
                        {
                            new OracleParameter(":ID",OracleDbType.Int32,dr["ID"],ParameterDirection.Input),
                            new OracleParameter(":Name",OracleDbType.NVarchar2, dr["Name"], ParameterDirection.Input),
                            new OracleParameter(":DisplayNo",OracleDbType.Int32, dr["DisplayNo"], ParameterDirection.Input),

                            new OracleParameter(":ValueFlag",OracleDbType.NVarchar2, dr["ValueFlag"], ParameterDirection.Input),
                            new OracleParameter(":UserID",OracleDbType.Int32,sUserInfo.UserID,ParameterDirection.Input)
                        };
                        conn.ExecuteNonQuery(sql, parms);
                    }
                    /* Delete */
                    else if (dr.RowState == DataRowState.Deleted)
                    {
                        // A deleted DataRow throws if its current values are read, so the ID must
                        // come from the Original version of the row.
                        sql = "DELETE TP_MST_UNITPRICE  WHERE ID = :ID";
                        IDbDataParameter[] parms = new OracleParameter[] 
                        {
                           new OracleParameter(":ID",OracleDbType.Int32,dr["ID", DataRowVersion.Original],ParameterDirection.Input)
                        };
                        conn.ExecuteNonQuery(sql, parms);
                    }
                }
                
                // The commit runs only after every row has succeeded, so one failing statement
                // leaves none of the batch's changes in place.
                conn.Commit();
                conn.Disconnect();

                return sre;

            }
            catch (Exception ex)
            {
                // Rolls back all statements of the batch before disconnecting, then rethrows.
                if (conn.ConnState == ConnectionState.Open)
                {
                    conn.Rollback();
                    conn.Disconnect();
                }
                throw ex;
            }
            finally
            {
                // Covers the paths where the connection is still open after the try or catch
                // blocks have run.
                if (conn.ConnState == ConnectionState.Open)
                    conn.Disconnect();
            }
        }

        /// <summary>
        /// Gets tracking data for one mould by its barcode through PRO_RPT_GetMouldTracking.
        /// </summary>
        public static ServiceResultEntity GetRPT020105Data(ClientRequestEntity cre, SUserInfo sUserInfo)
        {
            IDBConnection conn = ClsDbFactory.CreateDBConnection(DataBaseType.Oracle, DataManager.ConnectionString);
            try
            {
                ServiceResultEntity sre = new ServiceResultEntity();

                // The procedure fills two ref cursors, out_Data and out_Tracking. The NoData check
                // below looks only at the first table of the DataSet.
                OracleParameter[] parms =
                {
                    new OracleParameter("in_AccountID", OracleDbType.Int32, sUserInfo.AccountID, ParameterDirection.Input),
                    new OracleParameter("in_MouldBarcode", OracleDbType.Varchar2, cre.Properties["MouldBarcode"], ParameterDirection.Input),

                    new OracleParameter("out_Data", OracleDbType.RefCursor, null, ParameterDirection.Output),
                    new OracleParameter("out_Tracking", OracleDbType.RefCursor, null, ParameterDirection.Output)
                };

                DataSet ds = conn.ExecStoredProcedure("PRO_RPT_GetMouldTracking", parms);
                if (ds == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
                {
                    sre.Status = Constant.ServiceResultStatus.NoData;
                }
                sre.Data = ds;
                return sre;

            }
            catch (Exception ex)
            {
                if (conn.ConnState == ConnectionState.Open)
                {
                    conn.Close();
                }
                throw ex;
            }
        }

        /// <summary>
        /// Runs PRO_RPT_GetMould_SUM through a transaction object and commits after the read.
        /// </summary>
        public static ServiceResultEntity GetRPT030113Data(ClientRequestEntity cre, SUserInfo sUserInfo)
        {
            IDBTransaction conn = ClsDbFactory.CreateDBTransaction(DataBaseType.Oracle, DataManager.ConnectionString);
            try
            {
                ServiceResultEntity sre = new ServiceResultEntity();

                // GoodsIDs is passed as a Varchar2 string and GoodsID as an Int32, each taken
                // unchanged from its own request property.
                OracleParameter[] parms =
                {
                    new OracleParameter("in_AccountID", OracleDbType.Int32, sUserInfo.AccountID, ParameterDirection.Input),
                    new OracleParameter("in_YYYYMM", OracleDbType.Varchar2, cre.Properties["YYYYMM"], ParameterDirection.Input),
                    new OracleParameter("in_DateBegin", OracleDbType.Date, cre.Properties["DateBegin"], ParameterDirection.Input),
                    new OracleParameter("in_DateEnd", OracleDbType.Date, cre.Properties["DateEnd"], ParameterDirection.Input),
                    new OracleParameter("in_GoodsTypeCode", OracleDbType.Varchar2, cre.Properties["GoodsTypeCode"], ParameterDirection.Input),
                    new OracleParameter("in_GoodsCode", OracleDbType.Varchar2, cre.Properties["GoodsCode"], ParameterDirection.Input),
                    new OracleParameter("in_GoodsIDs", OracleDbType.Varchar2, cre.Properties["GoodsIDs"], ParameterDirection.Input),
                    new OracleParameter("in_GoodsID", OracleDbType.Int32, cre.Properties["GoodsID"], ParameterDirection.Input),
                    new OracleParameter("in_Type", OracleDbType.Int32, cre.Properties["Type"], ParameterDirection.Input),
                    new OracleParameter("out_Data", OracleDbType.RefCursor, null, ParameterDirection.Output)
                };

                DataSet ds = conn.ExecStoredProcedure("PRO_RPT_GetMould_SUM", parms);
                if (ds == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
                {
                    sre.Status = Constant.ServiceResultStatus.NoData;
                }
                sre.Data = ds;
                // The commit runs after the result has been stored in sre, and the same object is
                // returned.
                conn.Commit();
                return sre;

            }
            catch (Exception ex)
            {
                if (conn.ConnState == ConnectionState.Open)
                {
                    conn.Disconnect();
                }
                throw ex;
            }
        }

        /// <summary>
        /// Runs PRO_RPT_scrap_sum with the date range, scrap types, procedure IDs and goods filters
        /// taken from the request.
        /// </summary>
        public static ServiceResultEntity GetRPT030114Data(ClientRequestEntity cre, SUserInfo sUserInfo)
        {
            IDBTransaction conn = ClsDbFactory.CreateDBTransaction(DataBaseType.Oracle, DataManager.ConnectionString);
            try
            {
                ServiceResultEntity sre = new ServiceResultEntity();

                // ScrapTypes, ProcedureIDs and GoodsIDs are each passed as one Varchar2 string,
                // and GoodsID is passed as an Int32.
                OracleParameter[] parms =
                {
                    new OracleParameter("in_AccountID", OracleDbType.Int32, sUserInfo.AccountID, ParameterDirection.Input),
                    new OracleParameter("in_DateBegin", OracleDbType.Date, cre.Properties["DateBegin"], ParameterDirection.Input),
                    new OracleParameter("in_DateEnd", OracleDbType.Date, cre.Properties["DateEnd"], ParameterDirection.Input),
                    new OracleParameter("in_scrapTypes", OracleDbType.Varchar2, cre.Properties["ScrapTypes"], ParameterDirection.Input),
                    new OracleParameter("in_ProcedureIDs", OracleDbType.Varchar2, cre.Properties["ProcedureIDs"], ParameterDirection.Input),
                    new OracleParameter("in_GoodsTypeCode", OracleDbType.Varchar2, cre.Properties["GoodsTypeCode"], ParameterDirection.Input),
                    new OracleParameter("in_GoodsIDs", OracleDbType.Varchar2, cre.Properties["GoodsIDs"], ParameterDirection.Input),
                    new OracleParameter("in_GoodsID", OracleDbType.Int32, cre.Properties["GoodsID"], ParameterDirection.Input),
                    new OracleParameter("out_Data", OracleDbType.RefCursor, null, ParameterDirection.Output)
                };

                DataSet ds = conn.ExecStoredProcedure("PRO_RPT_scrap_sum", parms);
                if (ds == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
                {
                    sre.Status = Constant.ServiceResultStatus.NoData;
                }
                sre.Data = ds;
                conn.Commit();
                return sre;

            }
            catch (Exception ex)
            {
                if (conn.ConnState == ConnectionState.Open)
                {
                    conn.Disconnect();
                }
                throw ex;
            }
        }

        /// <summary>
        /// Runs PRO_RPT_TECDEP_SCRAP_SUM, filtered by PTID, the date range, the goods type code and
        /// the goods code.
        /// </summary>
        public static ServiceResultEntity GetRPT030115Data(ClientRequestEntity cre, SUserInfo sUserInfo)
        {
            IDBTransaction conn = ClsDbFactory.CreateDBTransaction(DataBaseType.Oracle, DataManager.ConnectionString);
            try
            {
                ServiceResultEntity sre = new ServiceResultEntity();

                // The DateBegin and DateEnd properties are bound to the procedure's
                // in_datetimebegin and in_datetimeend parameters.
                OracleParameter[] parms =
                {
                    new OracleParameter("in_AccountID", OracleDbType.Int32, sUserInfo.AccountID, ParameterDirection.Input),
                    new OracleParameter("in_ptid", OracleDbType.Int32, cre.Properties["PTID"], ParameterDirection.Input),
                    new OracleParameter("in_datetimebegin", OracleDbType.Date, cre.Properties["DateBegin"], ParameterDirection.Input),
                    new OracleParameter("in_datetimeend", OracleDbType.Date, cre.Properties["DateEnd"], ParameterDirection.Input),
                    new OracleParameter("in_GoodsTypeCode", OracleDbType.Varchar2, cre.Properties["GoodsTypeCode"], ParameterDirection.Input),
                    new OracleParameter("in_GoodsCode", OracleDbType.Varchar2, cre.Properties["GoodsCode"], ParameterDirection.Input),

                    new OracleParameter("out_Data", OracleDbType.RefCursor, null, ParameterDirection.Output)
                };

                DataSet ds = conn.ExecStoredProcedure("PRO_RPT_TECDEP_SCRAP_SUM", parms);
                if (ds == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
                {
                    sre.Status = Constant.ServiceResultStatus.NoData;
                }
                sre.Data = ds;
                conn.Commit();
                return sre;

            }
            catch (Exception ex)
            {
                if (conn.ConnState == ConnectionState.Open)
                {
                    conn.Disconnect();
                }
                throw ex;
            }
        }

        /// <summary>
        /// Runs PRO_RPT_TECDEP_SCRAP_SUMDETAIL with the same filters as GetRPT030115Data plus one
        /// GoodsID.
        /// </summary>
        public static ServiceResultEntity GetRPT030115DData(ClientRequestEntity cre, SUserInfo sUserInfo)
        {
            IDBTransaction conn = ClsDbFactory.CreateDBTransaction(DataBaseType.Oracle, DataManager.ConnectionString);
            try
            {
                ServiceResultEntity sre = new ServiceResultEntity();

                // Here in_GoodsID is bound as Varchar2, whereas GetRPT030113Data and
                // GetRPT030114Data bind in_GoodsID as Int32.
                OracleParameter[] parms =
                {
                    new OracleParameter("in_AccountID", OracleDbType.Int32, sUserInfo.AccountID, ParameterDirection.Input),
                    new OracleParameter("in_ptid", OracleDbType.Int32, cre.Properties["PTID"], ParameterDirection.Input),
                    new OracleParameter("in_datetimebegin", OracleDbType.Date, cre.Properties["DateBegin"], ParameterDirection.Input),
                    new OracleParameter("in_datetimeend", OracleDbType.Date, cre.Properties["DateEnd"], ParameterDirection.Input),
                    new OracleParameter("in_GoodsTypeCode", OracleDbType.Varchar2, cre.Properties["GoodsTypeCode"], ParameterDirection.Input),
                    new OracleParameter("in_GoodsCode", OracleDbType.Varchar2, cre.Properties["GoodsCode"], ParameterDirection.Input),
                    new OracleParameter("in_GoodsID", OracleDbType.Varchar2, cre.Properties["GoodsID"], ParameterDirection.Input),
                    new OracleParameter("out_Data", OracleDbType.RefCursor, null, ParameterDirection.Output)
                };

                DataSet ds = conn.ExecStoredProcedure("PRO_RPT_TECDEP_SCRAP_SUMDETAIL", parms);
                if (ds == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
                {
                    sre.Status = Constant.ServiceResultStatus.NoData;
                }
                sre.Data = ds;
                conn.Commit();
                return sre;

            }
            catch (Exception ex)
            {
                // Disconnects if still open and rethrows. Commit has not run on this path.
                if (conn.ConnState == ConnectionState.Open)
                {
                    conn.Disconnect();
                }
                throw ex;
            }
        }
    }
}
