/*
 * Builds Oracle report queries over barcode history, items still in production and finished items,
 * each scoped to the caller's account. The two public methods follow the same path. They open a
 * connection, take a base SELECT whose WHERE already needs :AccountID, and append one AND clause
 * with its bound parameter for each filter that is set. They then add an ORDER BY, run the query,
 * and wrap the rows in a DataSet or report NoData. The finally block closes the connection only
 * when it is still open.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using Oracle.DataAccess.Client;
using Brisalin.LANLEVO.PRD.Basics.DataAccess;
using Brisalin.LANLEVO.PRD.WCF.DataModels;
using Brisalin.LANLEVO.PRD.Service.DataModels;
using Brisalin.LANLEVO.PRD.Basics.BaseResources.Constant;

namespace Brisalin.LANLEVO.PRD.Service.ReportModuleLogic
{
    public partial class ReportModuleLogic
    {
        /// <summary>
        /// Returns a barcode-history query that joins each barcode record to its grouting detail by
        /// FinalBarCode, plus procedure, creating user and logo. The detail join is a left join,
        /// but the inner joins to grouting line and mould type that follow it need a detail row, so
        /// barcodes with no matching detail do not appear. The WHERE tests the detail's ACCOUNTID,
        /// which leaves the caller to bind :AccountID. LogoCodeName becomes name[code], for example
        /// Std[S1], and the empty brackets are stripped when the code is null.
        /// </summary>
        private static string GetRPT010301SSQL()
        {
            return @" 
SELECT 
       TP_PM_BarCodeRecord.BarCode, 
       TP_PM_BarCodeRecord.NewBarCode, 
       TP_PM_BarCodeRecord.FirstBarCode, 
       TP_PM_BarCodeRecord.FinalBarCode, 
       TP_PM_BarCodeRecord.Createtime, 
       TP_PM_GROUTINGDAILYDETAIL.GroutingLineCode, 
       TP_PM_GROUTINGDAILYDETAIL.GroutingLineName, 
       TP_MST_GMouldType.Gmouldtypename, 
       TP_PM_GROUTINGDAILYDETAIL.GroutingDate, 
       TP_PM_GROUTINGDAILYDETAIL.GroutingMouldCode, 
       TP_PM_GROUTINGDAILYDETAIL.MouldCode,  
       TP_PM_GROUTINGDAILYDETAIL.UserCode GroutingUserCode, 
       TP_PM_GROUTINGDAILYDETAIL.GroutingCount , 
       TP_PM_GROUTINGDAILYDETAIL.GoodsCode,  
       TP_PM_GROUTINGDAILYDETAIL.GoodsName,  
       TP_PC_PROCEDURE.PROCEDURECODE, 
       TP_PC_PROCEDURE.PROCEDURENAME, 
       TP_MST_USER.USERNAME, 
       replace((TP_MST_Logo.Logoname||'['||TP_MST_Logo.Logocode||']'),'[]','')  as LogoCodeName 
from TP_PM_BarCodeRecord 
left join TP_PM_GROUTINGDAILYDETAIL 
on TP_PM_BarCodeRecord.FinalBarCode=TP_PM_GROUTINGDAILYDETAIL.Barcode 
inner join TP_PC_GroutingLine on TP_PC_GroutingLine.GroutingLineID=TP_PM_GroutingDailyDetail.GroutingLineID 
inner join TP_MST_GMouldType on TP_MST_GMouldType.GMOULDTYPEID=TP_PC_GroutingLine.GMOULDTYPEID 
left join TP_PC_PROCEDURE 
on TP_PM_BarCodeRecord.Procedureid=TP_PC_PROCEDURE.PROCEDUREID 
left join TP_MST_USER 
ON TP_PM_BarCodeRecord.CreateUserID=TP_MST_USER.USERID 
left join TP_MST_logo 
ON TP_MST_logo.logoid=TP_PM_GROUTINGDAILYDETAIL.logoid 
where TP_PM_GROUTINGDAILYDETAIL.ACCOUNTID=:AccountID ";
        }

        /// <summary>
        /// Returns the account's items still in production, narrowed by whichever filters in se are
        /// set. A null se applies only the account filter. When no rows match, Status is NoData
        /// and Data stays unset.
        /// </summary>
        public static ServiceResultEntity GetRPT010401SData(SUserInfo user, RPT010401_SE se)
        {
            // Declared outside the try so the finally block can still see it, and null there means
            // creation failed and there is nothing to close.
            IDBConnection conn = null;
            try
            {
                conn = ClsDbFactory.CreateDBConnection(DataBaseType.Oracle, DataManager.ConnectionString);

                List<OracleParameter> lst = new List<OracleParameter>();
                // The base text already ends inside a WHERE clause, so every filter below is
                // appended as an AND clause.
                StringBuilder sql = new StringBuilder(GetRPT010401SSQL());
                // :AccountID appears in the base SQL, so it is bound on every call, even when se
                // is null.
                lst.Add(new OracleParameter(":AccountID", OracleDbType.Int32, user.AccountID, ParameterDirection.Input));
                // Each filter below adds its SQL clause and then its parameter right after it, so
                // the list stays in the same order as the placeholders in the text. Keep that
                // pairing when adding or reordering filters.
                if (se != null)
                {
                    if (!string.IsNullOrEmpty(se.Barcode))
                    {
                        // Substring match: a Barcode of A12 matches the stored barcode XA123
                        // because instr finds it at position 2.
                        sql.Append("  AND instr(TP_PM_InProduction.BarCode,:Barcode)>0 ");
                        lst.Add(new OracleParameter(":Barcode", OracleDbType.NVarchar2, se.Barcode, ParameterDirection.Input));
                    }
                    if (!string.IsNullOrEmpty(se.GoodsIDS))
                    {
                        // The ID list is a comma-separated string matched by wrapping both sides
                        // in commas. For GoodsIDS "3,15" the search text is ",3,15,". GoodsId 15
                        // gives ",15," and is found, while GoodsId 5 gives ",5," and is not, so
                        // one ID is never matched as part of a longer one.
                        sql.Append("  AND instr(','||:GoodsIDS||',',','||TP_PM_InProduction.GoodsId||',')>0 ");
                        lst.Add(new OracleParameter(":GoodsIDS", OracleDbType.NVarchar2, se.GoodsIDS, ParameterDirection.Input));
                    }
                    if (!string.IsNullOrEmpty(se.ProductionLineIDS))
                    {
                        // Same comma-wrapped list match as the goods filter, applied to the
                        // production line ID.
                        sql.Append("  AND instr(','||:ProductionLineIDS||',',','||TP_PM_InProduction.ProductionLineID||',')>0 ");
                        lst.Add(new OracleParameter(":ProductionLineIDS", OracleDbType.NVarchar2, se.ProductionLineIDS, ParameterDirection.Input));
                    }
                    if (!string.IsNullOrEmpty(se.ProcedureIDS))
                    {
                        // Same list match on the procedure ID, which the SELECT returns as
                        // CompleteProcedureID.
                        sql.Append("  AND instr(','||:ProcedureIDS||',',','||TP_PM_InProduction.ProcedureID||',')>0 ");
                        lst.Add(new OracleParameter(":ProcedureIDS", OracleDbType.NVarchar2, se.ProcedureIDS, ParameterDirection.Input));
                    }
                    if (!string.IsNullOrEmpty(se.UserIDS))
                    {
                        // Same list match on the in-production UserID, which is the user joined as
                        // alias A, not the creating or updating user.
                        sql.Append("  AND instr(','||:UserIDS||',',','||TP_PM_InProduction.UserID||',')>0 ");
                        lst.Add(new OracleParameter(":UserIDS", OracleDbType.NVarchar2, se.UserIDS, ParameterDirection.Input));
                    }
                    if (!string.IsNullOrEmpty(se.GroutingLineIDS))
                    {
                        // Same list match on the grouting line ID.
                        sql.Append("  AND instr(','||:GroutingLineIDS||',',','||TP_PM_InProduction.GroutingLineID||',')>0 ");
                        lst.Add(new OracleParameter(":GroutingLineIDS", OracleDbType.NVarchar2, se.GroutingLineIDS, ParameterDirection.Input));
                    }
                    if (!string.IsNullOrEmpty(se.GMouldTypeIDS))
                    {
                        // Same list match on the mould type ID.
                        sql.Append("  AND instr(','||:GMouldTypeIDS||',',','||TP_PM_InProduction.GMouldTypeID||',')>0 ");
                        lst.Add(new OracleParameter(":GMouldTypeIDS", OracleDbType.NVarchar2, se.GMouldTypeIDS, ParameterDirection.Input));
                    }
                    if (se.CreateTimeStart.HasValue)
                    {
                        // Despite the CreateTime name, this bound limits the grouting detail's
                        // delivertime, and the start is inclusive.
                        sql.Append("  AND TP_PM_GroutingDailyDetail.delivertime >= :CreateTimeStart ");
                        lst.Add(new OracleParameter(":CreateTimeStart", OracleDbType.Date, se.CreateTimeStart.Value, ParameterDirection.Input));
                    }
                    if (se.CreateTimeEnd.HasValue)
                    {
                        // Inclusive upper bound on delivertime. If the end value carries no time
                        // of day, deliveries later that same day fall outside the range.
                        sql.Append("  AND TP_PM_GroutingDailyDetail.delivertime <= :CreateTimeEnd ");
                        lst.Add(new OracleParameter(":CreateTimeEnd", OracleDbType.Date, se.CreateTimeEnd.Value, ParameterDirection.Input));
                    }
                    if (se.UpdateTimeStart.HasValue)
                    {
                        // The UpdateTime range applies to the in-production Proceduretime, which
                        // the SELECT also returns under the UpdateTime alias.
                        sql.Append("  AND TP_PM_InProduction.Proceduretime >= :UpdateTimeStart ");
                        lst.Add(new OracleParameter(":UpdateTimeStart", OracleDbType.Date, se.UpdateTimeStart.Value, ParameterDirection.Input));
                    }
                    if (se.UpdateTimeEnd.HasValue)
                    {
                        // Inclusive upper bound on Proceduretime.
                        sql.Append("  AND TP_PM_InProduction.Proceduretime <= :UpdateTimeEnd ");
                        lst.Add(new OracleParameter(":UpdateTimeEnd", OracleDbType.Date, se.UpdateTimeEnd.Value, ParameterDirection.Input));
                    }
                    //报废品
                    if (se.inscrapflag != 2)
                    {
                        // Any inscrapflag other than 2 keeps only rows whose stored flag equals
                        // it. A value of 2 skips this clause and returns scrap and normal items
                        // together.
                        sql.Append("  AND TP_PM_InProduction.inscrapflag=:inscrapflag  ");
                        lst.Add(new OracleParameter(":inscrapflag", OracleDbType.NVarchar2, se.inscrapflag, ParameterDirection.Input));
                    }

                    // Uses IsNullOrWhiteSpace, unlike the other text filters, so a value made only
                    // of spaces adds no clause.
                    if (!string.IsNullOrWhiteSpace(se.GoodsTypeCode))
                    {
                        // Prefix match: instr must return 1. GoodsTypeCode 01 matches type code
                        // 0102 but not 1001. It relies on the gt alias that the base SQL joins.
                        sql.Append("  AND instr(gt.goodstypecode, :GoodsTypeCode) = 1 ");
                        lst.Add(new OracleParameter(":GoodsTypeCode", OracleDbType.Varchar2, se.GoodsTypeCode, ParameterDirection.Input));
                    }
                }

                // Sorts newest first by the table's own UpdateTime column. The UpdateTime column
                // in the result holds Proceduretime, so the visible value and the sort key can
                // differ.
                sql.Append("  order by TP_PM_InProduction.UpdateTime desc");
                // The whole statement text and the parameter array are handed over together. The
                // values travel only as bound parameters and are never spliced into the text.
                DataTable dt = conn.GetSqlResultToDt(sql.ToString(), lst.ToArray());

                var result = new ServiceResultEntity();
                // A null table and an empty table are both reported the same way, as NoData.
                if (dt == null || dt.Rows.Count == 0)
                {
                    result.Status = ServiceResultStatus.NoData;
                    return result;
                }

                // The single result table is placed in a new DataSet because ServiceResultEntity
                // carries its rows as a DataSet.
                result.Data = new DataSet();
                result.Data.Tables.Add(dt);
                return result;
            }
            catch (Exception e1)
            {
                // Rethrows whatever the connection or the query raised, so the caller sees the
                // failure and the finally block still runs.
                throw e1;
            }
            finally
            {
                // Closes only an open connection. A null or already closed one is left alone.
                if (conn != null && conn.ConnState == ConnectionState.Open)
                {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// The base query for items still in production. Only rows with ValueFlag 1 and the
        /// caller's account are returned. The inner joins to users A, B and C, procedure, mould
        /// type, model type, grouting daily and detail, line detail and account drop any row
        /// missing one of those matches. Goods level, level type, logo, goods and goods type are
        /// left joins and leave nulls instead. The decode columns turn stored codes into labels:
        /// IsReFire gives 1 only for code 6, and inscrapflag 1 reads as scrap awaiting review.
        /// FinishedBarCode uses outlabelcode when present, otherwise material code, account work
        /// code, logo tag code and only code joined together.
        /// </summary>
        private static string GetRPT010401SSQL()
        {
            return @"SELECT 
  TP_PM_InProduction.BarCode, 
  TP_PM_InProduction.GoodsID,TP_PM_InProduction.GoodsCode, 
  TP_PM_InProduction.GoodsName,
  gt.goodstypename,
  TP_PM_InProduction.Userid,A.USERNAME as UserName,A.USERCode as UserCode, 
  TP_PM_InProduction.ProductionLineID, 
  TP_PM_InProduction.ProductionLineCode, 
  TP_PM_InProduction.ProductionLineName, 
  TP_PM_InProduction.ModelType, 
  decode(TP_PM_InProduction.inscrapflag , '1', '待审核的报废品' , '正常') as inscrapflag, 
  TP_PM_InProduction.IsPublicBody, 
  decode(TP_PM_InProduction.IsReFire, '6', '1' , '0') as IsReFire, 
  TP_PM_InProduction.IsReworkFlag, 
  decode(TP_PM_InProduction.CanManyTimes, '1', '能' , '不能') as CanManyTimes, 
  decode(TP_PM_InProduction.ProcedureModel, '1', '计件模型' , '检验模型') as ProcedureModel, 
  TP_PM_InProduction.GroutingDailyID, 
  TP_PM_InProduction.GroutingDailyDetailID, 
  TP_PM_InProduction.GroutingDate, 
  TP_PM_InProduction.GroutingLineID, 
  TP_PM_InProduction.GroutingLineCode, 
  TP_PM_InProduction.GroutingLineName, 
  TP_PM_InProduction.KILNCODE, 
  TP_PM_InProduction.KILNCARCODE, 
  TP_PM_InProduction.ProcedureID CompleteProcedureID, 
  D.ProcedureName as CompleteProcedureName, 
  TP_PM_InProduction.GMouldTypeID, 
  TP_MST_GMouldType.GMOULDTYPENAME as GMouldTypeName, 
  TP_PM_InProduction.GroutingLineDetailID, 
  TP_PM_InProduction.GroutingMouldCode, 
  TP_PM_InProduction.SPECIALREPAIRFLAG, 
  TP_PM_InProduction.GROUTINGUSERCODE, 
  TP_PM_GroutingDailyDetail.GROUTINGCOUNT, 
  TP_PM_GroutingDailyDetail.GROUTINGBATCHNO, 
  TP_PM_GroutingDailyDetail.delivertime, 
  TP_PM_InProduction.proceduretime, 
  TP_PM_InProduction.Remarks, 
  TP_PM_InProduction.GoodsLevelID,TP_MST_GoodsLevel.GOODSLEVELNAME,
  TP_PM_InProduction.GoodsLevelTypeID,TP_SYS_GoodsLevelType.GOODSLEVELTYPENAME,
  TP_PM_InProduction.AccountID,TP_PM_InProduction.ValueFlag, 
  TP_PM_GroutingDailyDetail.glazingroom,
TP_PM_InProduction.CreateTime,TP_PM_InProduction.CreateUserID,B.USERNAME as CreateUserName, 
  TP_PM_InProduction.PROCEDURETIME AS UpdateTime,TP_PM_InProduction.UpdateUserID,C.USERNAME as UpdateUserName, 
  replace((TP_MST_Logo.Logoname||'['||TP_MST_Logo.Logocode||']'),'[]','')  as LogoCodeName, 
  nvl(TP_PM_GroutingDailyDetail.outlabelcode, TP_PM_GroutingDailyDetail.MaterialCode || (select a.workcode from tp_mst_account a where a.accountid = TP_PM_GroutingDailyDetail.accountid) || TP_MST_Logo.tagcode || TP_PM_GroutingDailyDetail.onlycode) as FinishedBarCode
FROM TP_PM_InProduction 
  inner join TP_MST_User A on A.UserID=TP_PM_InProduction.Userid 
  inner join TP_MST_User B on B.UserID=TP_PM_InProduction.CreateUserID 
  inner join TP_MST_User C on C.UserID=TP_PM_InProduction.UpdateUserID 
  inner join TP_PC_Procedure D on D.PROCEDUREID=TP_PM_InProduction.ProcedureID 
  inner join TP_MST_GMouldType on TP_MST_GMouldType.GMouldTypeID=TP_PM_InProduction.GMouldTypeID 
  inner join TP_SYS_ProcedureModelType on TP_SYS_ProcedureModelType.ProcedureModelTypeID=TP_PM_InProduction.ModelType 
  inner join TP_PM_GroutingDaily on TP_PM_GroutingDaily.GroutingDailyID=TP_PM_InProduction.GroutingDailyID 
  inner join TP_PM_GroutingDailyDetail on TP_PM_GroutingDailyDetail.Groutingdailydetailid=TP_PM_InProduction.GroutingDailyDetailID 
  inner join TP_PC_GroutingLineDetail on TP_PC_GroutingLineDetail.Groutinglinedetailid=TP_PM_InProduction.GroutingLineDetailID 
  inner join TP_MST_Account on TP_MST_Account.Accountid=TP_PM_InProduction.Accountid 
  left join TP_MST_GoodsLevel on TP_MST_GoodsLevel.GoodsLevelID=TP_PM_InProduction.GoodsLevelID 
  left join TP_SYS_GoodsLevelType on TP_SYS_GoodsLevelType.GoodsLevelTypeID=TP_PM_InProduction.GoodsLevelTypeID 
  left join TP_MST_Logo on TP_PM_InProduction.logoid=TP_MST_Logo.logoid 
  left join TP_MST_Goods Goods  on TP_PM_InProduction.GoodsID=Goods.GoodsID 
  left join tp_mst_goodstype gt on gt.goodstypeid = Goods.goodstypeid 
  Where TP_PM_InProduction.ValueFlag = 1  
  and TP_PM_InProduction.AccountID=:AccountID ";
        }

        /// <summary>
        /// Returns the account's finished items, narrowed by whichever filters in se are set. A
        /// null se applies only the account filter, and no matches give NoData with Data unset.
        /// </summary>
        public static ServiceResultEntity GetRPT010402SData(SUserInfo user, RPT010402_SE se)
        {
            // Kept outside the try so the finally block can close the connection on both the
            // success and the error path.
            IDBConnection conn = null;
            try
            {
                conn = ClsDbFactory.CreateDBConnection(DataBaseType.Oracle, DataManager.ConnectionString);

                List<OracleParameter> lst = new List<OracleParameter>();
                // This base text also ends with the account condition, so each filter here is an
                // AND clause too.
                StringBuilder sql = new StringBuilder(GetRPT010402SSQL());
                // Always bound first, matching the :AccountID placeholder at the end of the base
                // SQL.
                lst.Add(new OracleParameter(":AccountID", OracleDbType.Int32, user.AccountID, ParameterDirection.Input));
                if (se != null)
                {
                    if (!string.IsNullOrEmpty(se.Barcode))
                    {
                        // Substring match on the finished barcode: any barcode containing the
                        // entered text is returned.
                        sql.Append("  AND instr(TP_PM_FinishedProduct.BarCode,:Barcode)>0 ");
                        lst.Add(new OracleParameter(":BarCode", OracleDbType.NVarchar2, se.Barcode, ParameterDirection.Input));
                    }
                    if (!string.IsNullOrEmpty(se.GoodsIDS))
                    {
                        // Comma-wrapped list match. GoodsIDS "3,15" becomes ",3,15," and matches
                        // GoodsId 15 but not 5.
                        sql.Append("    AND instr(','||:GoodsIDS||',',','||TP_PM_FinishedProduct.GoodsId||',')>0 ");
                        lst.Add(new OracleParameter(":GoodsIDS", OracleDbType.NVarchar2, se.GoodsIDS, ParameterDirection.Input));
                    }
                    if (!string.IsNullOrEmpty(se.ProductionLineIDS))
                    {
                        // Same list match on the production line ID.
                        sql.Append("    AND instr(','||:ProductionLineIDS||',',','||TP_PM_FinishedProduct.ProductionLineID||',')>0 ");
                        lst.Add(new OracleParameter(":ProductionLineIDS", OracleDbType.NVarchar2, se.ProductionLineIDS, ParameterDirection.Input));
                    }
                    if (!string.IsNullOrEmpty(se.GroutingLineIDS))
                    {
                        // Same list match on the grouting line ID.
                        sql.Append("    AND instr(','||:GroutingLineIDS||',',','||TP_PM_FinishedProduct.GroutingLineID||',')>0 ");
                        lst.Add(new OracleParameter(":GroutingLineIDS", OracleDbType.NVarchar2, se.GroutingLineIDS, ParameterDirection.Input));
                    }
                    if (!string.IsNullOrEmpty(se.GMouldTypeIDS))
                    {
                        // Same list match on the mould type ID.
                        sql.Append("    AND instr(','||:GMouldTypeIDS||',',','||TP_PM_FinishedProduct.GMouldTypeID||',')>0 ");
                        lst.Add(new OracleParameter(":GMouldTypeIDS", OracleDbType.NVarchar2, se.GMouldTypeIDS, ParameterDirection.Input));
                    }
                    if (se.AccountDateStart.HasValue)
                    {
                        // The AccountDate range limits the finished product's CreateTime, not its
                        // AccountDate column, and the start is inclusive.
                        sql.Append("    AND TP_PM_FinishedProduct.CreateTime >= :AccountDateStart ");
                        lst.Add(new OracleParameter(":AccountDateStart", OracleDbType.Date, se.AccountDateStart.Value, ParameterDirection.Input));
                    }
                    if (se.AccountDateEnd.HasValue)
                    {
                        // Inclusive upper bound on the finished product's CreateTime.
                        sql.Append("    AND TP_PM_FinishedProduct.CreateTime <= :AccountDateEnd ");
                        lst.Add(new OracleParameter(":AccountDateEnd", OracleDbType.Date, se.AccountDateEnd.Value, ParameterDirection.Input));
                    }
                    if (se.CreateTimeStart.HasValue)
                    {
                        // The CreateTime range limits the grouting daily record's CreateTime. That
                        // table is left joined, so a row without a grouting daily record has a
                        // null here and is excluded once this clause is added.
                        sql.Append("    AND TP_PM_GroutingDaily.CreateTime >= :CreateTimeStart ");
                        lst.Add(new OracleParameter(":CreateTimeStart", OracleDbType.Date, se.CreateTimeStart.Value, ParameterDirection.Input));
                    }
                    if (se.CreateTimeEnd.HasValue)
                    {
                        // Inclusive upper bound on the grouting daily CreateTime, with the same
                        // exclusion of rows that have no grouting record.
                        sql.Append("    AND TP_PM_GroutingDaily.CreateTime <= :CreateTimeEnd ");
                        lst.Add(new OracleParameter(":CreateTimeEnd", OracleDbType.Date, se.CreateTimeEnd.Value, ParameterDirection.Input));
                    }
                }

                // Newest finished rows come first, by the table's UpdateTime.
                sql.Append("    order by TP_PM_FinishedProduct.UpdateTime desc");
                // Runs the built statement with the parameter array in the same order the clauses
                // were appended.
                DataTable dt = conn.GetSqlResultToDt(sql.ToString(), lst.ToArray());

                var result = new ServiceResultEntity();
                // A null table and an empty table both produce NoData, and Data stays unset.
                if (dt == null || dt.Rows.Count == 0)
                {
                    result.Status = ServiceResultStatus.NoData;
                    return result;
                }

                // Wrapping the table in a DataSet gives callers the same shape that the
                // in-production report returns.
                result.Data = new DataSet();
                result.Data.Tables.Add(dt);
                return result;
            }
            catch (Exception e1)
            {
                // Passes the failure on to the caller after the finally block has closed the
                // connection.
                throw e1;
            }
            finally
            {
                // Close is skipped when the connection was never created or is no longer open.
                if (conn != null && conn.ConnState == ConnectionState.Open)
                {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// The base query for finished items. Only ValueFlag 1 rows of the caller's account are
        /// returned, and every join is a left join, so a finished row is never dropped for a
        /// missing order, user, mould type, dictionary entry, grouting record or logo.
        /// KILNCARPOSITION is shown as the dictionary value looked up by that ID. Unlike the
        /// in-production query, FinishedBarCode here is only the detail's outlabelcode, with no
        /// built-up fallback, so it is null when outlabelcode is missing. The decode columns map
        /// IsReFire 6 to 1 and turn the CanManyTimes and SettlementFlag codes of 1 into labels.
        /// </summary>
        private static string GetRPT010402SSQL()
        {
            return @"SELECT 
             TP_PM_FinishedProduct.BarCode, 
             TP_PM_FinishedProduct.GoodsID, 
             TP_PM_FinishedProduct.GoodsCode, 
             TP_PM_FinishedProduct.GoodsName, 
             TP_PM_FinishedProduct.ProductionLineID, 
             TP_PM_FinishedProduct.ProductionLineCode, 
             TP_PM_FinishedProduct.ProductionLineName, 
             TP_PM_FinishedProduct.IsPublicBody, 
             decode(TP_PM_FinishedProduct.IsReFire, '6', '1' , '0') as IsReFire, 
             decode(TP_PM_GroutingDaily.CanManyTimes, '1', '是' , '否') as CanManyTimes, 
             decode(TP_PM_FinishedProduct.SettlementFlag, '1', '已结算' , '未结算') as SettlementFlag, 
             TP_PM_FinishedProduct.GroutingDailyID, 
             TP_PM_FinishedProduct.GroutingDailyDetailID, 
             TP_PM_FinishedProduct.GroutingDate, 
             TP_PM_FinishedProduct.GroutingLineID, 
             TP_PM_FinishedProduct.GroutingLineCode, 
            TP_PM_FinishedProduct.GroutingLineName, 
             TP_PM_FinishedProduct.GMouldTypeID, 
             TP_MST_GMouldType.GMOULDTYPENAME as GMouldTypeName, 
             TP_PM_FinishedProduct.GroutingLineDetailID, 
             TP_PM_FinishedProduct.GroutingMouldCode, 
            TP_PM_GroutingDailyDetail.GROUTINGCOUNT, 
            TP_PM_FinishedProduct.GROUTINGUSERCODE, 
            TP_PM_FinishedProduct.SPECIALREPAIRFLAG, 
            TP_PM_FinishedProduct.KILNID, 
            TP_PM_FinishedProduct.KILNCODE, 
            TP_PM_FinishedProduct.KILNNAME, 
            TP_PM_FinishedProduct.KILNCARID, 
            TP_PM_FinishedProduct.KILNCARCODE, 
            TP_PM_FinishedProduct.KILNCARNAME, 
            TP_MST_DATADICTIONARY.DICTIONARYVALUE KILNCARPOSITION, 
            TP_PM_FinishedProduct.MouldCode, 
             TP_PM_FinishedProduct.Remarks, 
             TP_PM_FinishedProduct.GoodsLevelID,TP_MST_GoodsLevel.GOODSLEVELNAME,
             TP_PM_FinishedProduct.GoodsLevelTypeID,
             TP_SYS_GoodsLevelType.GOODSLEVELTYPENAME,
             TP_PM_FinishedProduct.FHUSERCODE, 
             TP_PM_FinishedProduct.FHTIME, 
             odr.ORDERNO, 
             TP_PM_FinishedProduct.AccountID, 
             TP_PM_FinishedProduct.ValueFlag, 
             TP_PM_FinishedProduct.AccountDate, 
             TP_PM_FinishedProduct.CreateTime, 
             TP_PM_FinishedProduct.CreateUserID, 
             B.USERNAME as CreateUserName, 
             TP_PM_FinishedProduct.UpdateTime, 
             TP_PM_FinishedProduct.UpdateUserID, 
             C.USERNAME as UpdateUserName, 
             replace((TP_MST_Logo.Logoname||'['||TP_MST_Logo.Logocode||']'),'[]','')  as LogoCodeName, 
            TP_PM_GroutingDailyDetail.Materialcode,
           TP_PM_GroutingDailyDetail.outlabelcode as FinishedBarCode
       FROM TP_PM_FinishedProduct 
            left join TP_PM_ORDER odr on odr.ORDERID=TP_PM_FinishedProduct.FHORDERID 
            left join TP_MST_User B on B.UserID=TP_PM_FinishedProduct.CreateUserID 
            left join TP_MST_User C on C.UserID=TP_PM_FinishedProduct.UpdateUserID 
            left join TP_MST_GMouldType on TP_MST_GMouldType.GMouldTypeID=TP_PM_FinishedProduct.GMouldTypeID 
            left join TP_MST_DATADICTIONARY on TP_PM_FinishedProduct.KILNCARPOSITION=TP_MST_DATADICTIONARY.DICTIONARYID 
            left join TP_PM_GroutingDaily on TP_PM_GroutingDaily.GroutingDailyID=TP_PM_FinishedProduct.GroutingDailyID 
            left join TP_PM_GroutingDailyDetail on TP_PM_GroutingDailyDetail.Groutingdailydetailid=TP_PM_FinishedProduct.GroutingDailyDetailID 
            left join TP_PC_GroutingLineDetail on TP_PC_GroutingLineDetail.Groutinglinedetailid=TP_PM_FinishedProduct.GroutingLineDetailID 
            left join TP_MST_Account on TP_MST_Account.Accountid=TP_PM_FinishedProduct.Accountid 
            left join TP_MST_GoodsLevel on TP_MST_GoodsLevel.GOODSLEVELID=TP_PM_FinishedProduct.GoodsLevelID 
            left join TP_SYS_GoodsLevelType on TP_SYS_GoodsLevelType.GoodsLevelTypeID=TP_PM_FinishedProduct.GoodsLevelTypeID 
            left join tp_mst_logo on TP_PM_FinishedProduct.logoid=tp_mst_logo.logoid 
            left join TP_MST_Goods Goods  on TP_PM_FinishedProduct.GoodsID=Goods.GoodsID 
        Where 1=1 and  TP_PM_FinishedProduct.ValueFlag = 1  
                  and TP_PM_FinishedProduct.AccountID=:AccountID "; ;
        }
    }
}
