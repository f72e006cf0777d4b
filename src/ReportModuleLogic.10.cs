/*
 * Reads report data from Oracle into ServiceResultEntity objects: kiln statistics through one of
 * two stored procedures, and a summary and a detail list of printed new bodies built as
 * parameterized SQL text. The public methods open a transaction or connection from the factory,
 * get a DataSet or DataTable, set Status to NoData when nothing came back, and otherwise return
 * the rows in Data. They close or disconnect in finally, but only while the connection state is
 * still Open. The private SQL builders take the shared parameter list by ref and add each bind
 * parameter in the same step as the clause that uses it, starting with the account filter.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using Oracle.DataAccess.Client;
using Brisalin.LANLEVO.PRD.Basics.BaseResources.Constant;
using Brisalin.LANLEVO.PRD.WCF.DataModels;

namespace Brisalin.LANLEVO.PRD.Service.ReportModuleLogic
{
    public partial class ReportModuleLogic
    {
        /// <summary>
        /// 烧成作业统计 窑炉数据
        /// </summary>
        public static ServiceResultEntity GetRPT040110SData(Service.DataModels.SUserInfo user, RPT040110_SE se)
        {
            // Declared outside the try so the finally block can see it; it stays null if the
            // factory call throws, and the null check below covers that.
            Basics.DataAccess.IDBTransaction dbTran = null;
            try
            {
                dbTran = Basics.DataAccess.ClsDbFactory.CreateDBTransaction(Basics.DataAccess.DataBaseType.Oracle, Basics.DataAccess.DataManager.ConnectionString);
                // The finally block only disconnects when ConnState is Open, so a failure in
                // Connect leaves nothing to disconnect.
                dbTran.Connect();
                // Five inputs, then one RefCursor output, out_data1. The account comes from the
                // calling user and not from the search entity, so results are limited to that
                // user's account.
                OracleParameter[] sqlParams = new OracleParameter[] {
					new OracleParameter("in_AccountID", OracleDbType.Int32, user.AccountID, ParameterDirection.Input),
					new OracleParameter("in_DateBegin", OracleDbType.Date, se.CreateTimeStart, ParameterDirection.Input),
					new OracleParameter("in_DateEnd", OracleDbType.Date, se.CreateTimeEnd, ParameterDirection.Input),
					new OracleParameter("in_OutKilnProcedureID", OracleDbType.Int32, se.RptSProcedureID, ParameterDirection.Input),
                    new OracleParameter("in_KilnID", OracleDbType.Int32, se.KilnID, ParameterDirection.Input),

					new OracleParameter("out_data1", OracleDbType.RefCursor, null, ParameterDirection.Output)
				};
                DataSet queryDataSet = null;
                // Both procedures get the same parameter array; IsShowG only chooses the procedure
                // name.
                if (se.IsShowG)
                {
                    queryDataSet = dbTran.ExecStoredProcedure("PRO_RPT_OverallQualityDetail_G", sqlParams);
                }
                else
                {
                    queryDataSet = dbTran.ExecStoredProcedure("PRO_RPT_OverallQualityDetail", sqlParams);
                }


                ServiceResultEntity result = new ServiceResultEntity();
                // An empty result counts the same as no result: a missing DataSet, no tables, or a
                // first table with zero rows all give NoData with Data left unset.
                if (queryDataSet == null || queryDataSet.Tables.Count == 0 || queryDataSet.Tables[0].Rows.Count == 0)
                {
                    result.Status = ServiceResultStatus.NoData;
                    return result;
                }
                else
                {
                    // The commit only runs when rows came back. On the NoData path the
                    // transaction is not committed and is only disconnected in the finally block.
                    dbTran.Commit();
                    result.Data = queryDataSet;
                    return result;
                }
            }
            catch (Exception ex)
            {
                // The exception goes on to the caller, and the finally block still runs first.
                throw ex;
            }
            finally
            {
                // The Open check means a transaction that never connected is not disconnected.
                if (dbTran != null && dbTran.ConnState == ConnectionState.Open)
                {
                    dbTran.Disconnect();
                }
            }
        }


        /// <summary>
        /// 新素坯打印记录
        /// </summary>
        public static ServiceResultEntity GetRPT030101SData(Service.DataModels.SUserInfo user, RPT030101_SE se)
        {
            // Declared outside the try so finally can close it; nothing here opens it explicitly,
            // and finally closes it only if ConnState reports Open.
            Basics.DataAccess.IDBConnection db = null;
            try
            {
                db = Basics.DataAccess.ClsDbFactory.CreateDBConnection(Basics.DataAccess.DataBaseType.Oracle, Basics.DataAccess.DataManager.ConnectionString);
                List<OracleParameter> parameters = new List<OracleParameter>();

                // The builder fills parameters while it returns the SQL, so the list is complete
                // before ToArray runs on the next line.
                StringBuilder sqlBuilder = new StringBuilder(GetRPT030101SSQL(user, se, ref parameters));
                DataTable queryDt = db.GetSqlResultToDt(sqlBuilder.ToString(), parameters.ToArray());

                ServiceResultEntity result = new ServiceResultEntity();
                // A null table and a table with zero rows are both reported as NoData.
                if (queryDt == null || queryDt.Rows.Count == 0)
                {
                    result.Status = ServiceResultStatus.NoData;
                    return result;
                }
                else
                {
                    // The single table goes into a new DataSet so callers read Data the same way
                    // as in the stored procedure path.
                    result.Data = new DataSet();
                    result.Data.Tables.Add(queryDt);
                    return result;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (db != null && db.ConnState == ConnectionState.Open)
                {
                    db.Close();
                }
            }
        }

        /// <summary>
        /// Builds the summary query with subtotals. grouping_id over OrganizationID, Procedureid,
        /// goodstypeid and GoodsId gives GoodsId the value 1, goods type 2, procedure 4 and
        /// organization 8 when a column is rolled up. Example: a procedure subtotal rolls up goods
        /// type and goods, so gid = 2 + 1 = 3 and ProcedureName shows 小计[name]. Detail rows have
        /// gid 0, goods type subtotals 1, organization subtotals 7, and the grand total 15, which
        /// shows 总计 in place of the production line.
        /// </summary>
        private static string GetRPT030101SSQL(Service.DataModels.SUserInfo user, RPT030101_SE se, ref List<OracleParameter> parameters)
        {
            // AccountID is always the first parameter, matching the first placeholder in the base
            // text; each optional filter below adds its clause and its parameter together, so both
            // stay in the same order.
            parameters.Add(new OracleParameter(":AccountID", OracleDbType.Int32, user.AccountID, ParameterDirection.Input));

            // The text stops inside the inner query's WHERE clause, so the optional filters are
            // appended to it, and the text appended near the end closes the inner query as t.
            string sql = @"select t.gid
      ,decode(t.gid, 15, '总计', t.ProductionLineName) ProductionLineName
      ,t.OrganizationID
       --,t.OrganizationCode
      ,decode(t.gid
             ,7
             ,'合计[' || t.OrganizationName || ']'
             ,15
             ,'--'
             ,t.OrganizationName) OrganizationName
      ,t.Procedureid
      ,decode(t.gid
             ,3
             ,'小计[' || t.ProcedureName || ']'
             ,0
             ,t.ProcedureName
             ,1
             ,t.ProcedureName
             ,'--') ProcedureName
      ,t.GoodsTypeID
      ,decode(t.gid
             ,1
             ,'小计[' || t.GoodsTypeName || ']'
             ,0
             ,t.GoodsTypeName
             ,'--') GoodsTypeName
       --,t.GoodsId
      ,decode(t.gid, 0, to_char(t.GoodsId), '--') GoodsId
      ,decode(t.gid, 0, t.GoodsCode, '--') GoodsCode
      ,decode(t.gid, 0, t.GOODSSPECIFICATION, '--') GOODSSPECIFICATION
      ,decode(t.gid, 0, t.Dictionaryvalue, '--') Dictionaryvalue
      ,t.pfcount as 产量
  from (select grouping_id(org.OrganizationID
                          ,p.Procedureid
                          ,gt.goodstypeid
                          ,g.GoodsId) as gid
              ,pd.ProductionLineName
              ,org.OrganizationID
               --,org.OrganizationCode
              ,org.OrganizationName
              ,p.Procedureid
              ,p.ProcedureName
              ,gt.GoodsTypeID
              ,gt.GoodsTypeName
              ,g.GoodsId
              ,g.GoodsCode
              ,g.GOODSSPECIFICATION
              ,d.Dictionaryvalue
              ,count(BarCode) as pfcount          from TP_PM_ProductionData pd
         inner join tp_pc_Procedure p
            on p.Procedureid = pd.Procedureid
         inner join TP_MST_Goods g
            on g.GoodsID = pd.GoodsID
         inner join TP_MST_GoodsType gt
            on gt.GoodsTypeID = g.GoodsTypeID
         inner join TP_MST_Organization org
            on org.OrganizationID = pd.OrganizationID
         inner join TP_MST_DATADICTIONARY d
            on d.DICTIONARYID = g.GLAZETYPEID
         where pd.ValueFlag = '1'
           and pd.AccountID = :AccountID
";
            // With ProductionFlag "1", model type 5 rows are kept only when both IsPublicBody and
            // SpecialRepairFlag are '0', as in the detail list.
            if (se.ProductionFlag == "1")
            {
                // The base text already ends with a line break, so this clause starts on its own
                // line and ends with one for the next append.
                sql += "    and ((pd.modeltype <> 5) or (pd.modeltype = 5 and (pd.IsPublicBody = '0' and pd.SpecialRepairFlag = '0'))) \n";
            }
            if (!string.IsNullOrEmpty(se.GoodsIDS))
            {
                // The list and the id are both wrapped in commas before instr, so a list of 3,12
                // matches id 12 as ",12," but not id 1 as ",1,". The ids must be joined by commas
                // with no spaces.
                sql += " AND instr(','||:GoodsIDS||',',','||g.GoodsId||',')>0 ";
                parameters.Add(new OracleParameter(":GoodsIDS", OracleDbType.NVarchar2, se.GoodsIDS, ParameterDirection.Input));
            }
            if (!string.IsNullOrEmpty(se.GoodsTypeIDS))
            {
                // A single code, not a list: instr = 1 means the goods type code starts with the
                // value, so 001 matches both 001 and 001002.
                sql += " AND instr(gt.GOODSTYPEcode,:GoodsTypeIDS)=1 ";
                parameters.Add(new OracleParameter(":GoodsTypeIDS", OracleDbType.NVarchar2, se.GoodsTypeIDS, ParameterDirection.Input));
            }
            if (!string.IsNullOrEmpty(se.ProductionLineIDS))
            {
                // The same comma-wrapped match as the goods filter, applied to the production line
                // id.
                sql += " AND instr(','||:ProductionLineIDS||',',','||pd.ProductionLineId||',')>0 ";
                parameters.Add(new OracleParameter(":ProductionLineIDS", OracleDbType.NVarchar2, se.ProductionLineIDS, ParameterDirection.Input));
            }
            if (!string.IsNullOrEmpty(se.ProcedureIDS))
            {
                sql += " AND instr(','||:ProcedureIDS||',',','||p.ProcedureId||',')>0 ";
                parameters.Add(new OracleParameter(":ProcedureIDS", OracleDbType.NVarchar2, se.ProcedureIDS, ParameterDirection.Input));
            }
            if (!string.IsNullOrEmpty(se.OrganizationIDS))
            {
                sql += " AND instr(','||:OrganizationIDS||',',','||org.OrganizationId||',')>0 ";
                parameters.Add(new OracleParameter(":OrganizationIDS", OracleDbType.NVarchar2, se.OrganizationIDS, ParameterDirection.Input));
            }

            // Each date bound is optional and inclusive; with neither set, CREATETIME is not
            // limited at all.
            if (se.AccountDateStart != null)
            {
                sql += " AND pd.CREATETIME >= :AccountDateStart ";
                parameters.Add(new OracleParameter(":AccountDateStart", OracleDbType.Date, se.AccountDateStart.Value, ParameterDirection.Input));
            }
            if (se.AccountDateEnd != null)
            {
                sql += " AND pd.CREATETIME <= :AccountDateEnd ";
                parameters.Add(new OracleParameter(":AccountDateEnd", OracleDbType.Date, se.AccountDateEnd.Value, ParameterDirection.Input));
            }
            // The five grouping sets go from full detail down to the empty set, which gives the
            // grand total row. Each set carries the code and display columns used in the ORDER BY,
            // so those columns stay valid in the grouped query. Ascending Oracle order puts nulls
            // last by default, so inside the inner query a subtotal row, with its finer columns
            // null, sorts after the detail rows it sums.
            sql += @"         group by grouping sets((pd.ProductionLineName, org.OrganizationID, org.organizationcode, org.OrganizationName, p.Procedureid, p.ProcedureName, p.displayno, gt.GoodsTypeID, gt.goodstypecode, gt.GoodsTypeName, g.GoodsId, g.GoodsCode, g.GOODSSPECIFICATION, d.Dictionaryvalue),(pd.ProductionLineName, org.OrganizationID, org.organizationcode, org.OrganizationName, p.Procedureid, p.ProcedureName, p.displayno, gt.GoodsTypeID, gt.goodstypecode, gt.GoodsTypeName),(pd.ProductionLineName, org.OrganizationID, org.organizationcode, org.OrganizationName, p.Procedureid, p.ProcedureName, p.displayno),(pd.ProductionLineName, org.OrganizationID, org.organizationcode, org.OrganizationName),())
         order by org.organizationcode
                 ,p.displayno
                 ,gt.goodstypecode
                 ,g.goodscode) t";

            return sql;
        }



        /// <summary>
        /// Runs the detail list for the same search entity as the summary, with the same open,
        /// NoData and close flow as GetRPT030101SData.
        /// </summary>
        public static ServiceResultEntity GetRPT030101IData(Service.DataModels.SUserInfo user, RPT030101_SE se)
        {
            Basics.DataAccess.IDBConnection db = null;
            try
            {
                db = Basics.DataAccess.ClsDbFactory.CreateDBConnection(Basics.DataAccess.DataBaseType.Oracle, Basics.DataAccess.DataManager.ConnectionString);
                List<OracleParameter> parameters = new List<OracleParameter>();
                // The builder adds AccountID and the optional filter parameters to the list before
                // the query runs.
                StringBuilder sqlBuilder = new StringBuilder(GetRPT030101ISQL(user, se, ref parameters));
                DataTable queryDt = db.GetSqlResultToDt(sqlBuilder.ToString(), parameters.ToArray());

                ServiceResultEntity result = new ServiceResultEntity();
                if (queryDt == null || queryDt.Rows.Count == 0)
                {
                    result.Status = ServiceResultStatus.NoData;
                    return result;
                }
                else
                {
                    result.Data = new DataSet();
                    result.Data.Tables.Add(queryDt);
                    return result;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (db != null && db.ConnState == ConnectionState.Open)
                {
                    db.Close();
                }
            }
        }


        /// <summary>
        /// Builds the detail query, one row per production record. Left joins keep a record even
        /// when its goods, logo, user or grouting detail is missing; such columns come back null,
        /// and LogoCodeName becomes an empty string when no logo matched. Unlike the summary, the
        /// model type 5 rule is always part of the WHERE clause here, not only when ProductionFlag
        /// is "1".
        /// </summary>
        private static string GetRPT030101ISQL(Service.DataModels.SUserInfo user, RPT030101_SE se, ref List<OracleParameter> parameters)
        {
            // The first parameter binds :AccountID at the end of the base WHERE clause; the
            // filters below keep adding text and parameters in matching order.
            parameters.Add(new OracleParameter(":AccountID", OracleDbType.Int32, user.AccountID, ParameterDirection.Input));

            string sql = @"      select
       TP_MST_Organization.OrganizationName,
       TP_PM_ProductionData.ProductionLineName,
       TP_PM_ProductionData.ProcedureName,
       TP_MST_GOODSTYPE.GoodsTypeName,
       TP_PM_ProductionData.GoodsCode,
       TP_MST_Goods.GoodsName,
       TP_MST_Goods.GoodsModel,
       TP_PM_ProductionData.BarCode,
       TP_PM_ProductionData.UserCode,
       TP_MST_Goods.GOODSSPECIFICATION,
       TP_MST_DATADICTIONARY.Dictionaryvalue,
       TP_PM_ProductionData.CREATETIME,
       TP_PM_ProductionData.KILNcarCODE,
       TP_PM_ProductionData.KILNCODE,
       cu.usercode createusercode,
       cu.username CreateUserName,
      gdd.glazingroom,
      decode(tp_mst_logo.logoid,null,'',TP_MST_Logo.Logoname||'['||TP_MST_Logo.Logocode||']') as LogoCodeName
       from TP_PM_ProductionData
       left join TP_MST_Goods on TP_MST_Goods.GoodsID=TP_PM_ProductionData.GoodsID
       left join TP_MST_GoodsType on TP_MST_GoodsType.GoodsTypeID=TP_MST_Goods.GoodsTypeID
       left join TP_MST_Organization on TP_MST_Organization.OrganizationID=TP_PM_ProductionData.OrganizationID
       left join TP_MST_DATADICTIONARY on TP_MST_DATADICTIONARY.DICTIONARYID=TP_MST_Goods.GLAZETYPEID
       left join tp_mst_logo on  TP_PM_ProductionData.logoid=tp_mst_logo.logoid
       left join tp_mst_user cu on  TP_PM_ProductionData.createuserid=cu.userid  LEFT JOIN TP_PM_GroutingDailyDetail gdd
    ON gdd.Groutingdailydetailid = TP_PM_ProductionData.Groutingdailydetailid
  Where TP_PM_ProductionData.ValueFlag = '1'     and ((TP_PM_ProductionData.modeltype <> 5) or (TP_PM_ProductionData.modeltype = 5 and TP_PM_ProductionData.IsPublicBody = '0' and TP_PM_ProductionData.SpecialRepairFlag = '0')) 
    and TP_PM_ProductionData.AccountID=:AccountID ";
            // Matches on the production record's GoodsId, which the summary reaches through its
            // goods join; the comma wrapping works the same way.
            if (!string.IsNullOrEmpty(se.GoodsIDS))
            {
                sql += " AND instr(','||:GoodsIDS||',',','||TP_PM_ProductionData.GoodsId||',')>0 ";
                parameters.Add(new OracleParameter(":GoodsIDS", OracleDbType.NVarchar2, se.GoodsIDS, ParameterDirection.Input));
            }
            if (!string.IsNullOrEmpty(se.GoodsTypeIDS))
            {
                // A prefix match on the goods type code, as in the summary: a code also selects
                // the types below it.
                sql += " AND instr(TP_MST_GOODSTYPE.GOODSTYPECode,:GoodsTypeIDS)=1 ";
                parameters.Add(new OracleParameter(":GoodsTypeIDS", OracleDbType.NVarchar2, se.GoodsTypeIDS, ParameterDirection.Input));
            }
            if (!string.IsNullOrEmpty(se.ProductionLineIDS))
            {
                sql += " AND instr(','||:ProductionLineIDS||',',','||TP_PM_ProductionData.ProductionLineId||',')>0 ";
                parameters.Add(new OracleParameter(":ProductionLineIDS", OracleDbType.NVarchar2, se.ProductionLineIDS, ParameterDirection.Input));
            }
            if (!string.IsNullOrEmpty(se.ProcedureIDS))
            {
                sql += " AND instr(','||:ProcedureIDS||',',','||TP_PM_ProductionData.ProcedureId||',')>0 ";
                parameters.Add(new OracleParameter(":ProcedureIDS", OracleDbType.NVarchar2, se.ProcedureIDS, ParameterDirection.Input));
            }
            if (!string.IsNullOrEmpty(se.OrganizationIDS))
            {
                sql += " AND instr(','||:OrganizationIDS||',',','||TP_MST_Organization.OrganizationId||',')>0 ";
                parameters.Add(new OracleParameter(":OrganizationIDS", OracleDbType.NVarchar2, se.OrganizationIDS, ParameterDirection.Input));
            }

            // As in the summary, both date bounds are inclusive and a missing bound adds no
            // clause.
            if (se.AccountDateStart != null)
            {
                sql += " AND TP_PM_ProductionData.CREATETIME >= :AccountDateStart ";
                parameters.Add(new OracleParameter(":AccountDateStart", OracleDbType.Date, se.AccountDateStart.Value, ParameterDirection.Input));
            }
            if (se.AccountDateEnd != null)
            {
                sql += " AND TP_PM_ProductionData.CREATETIME <= :AccountDateEnd ";
                parameters.Add(new OracleParameter(":AccountDateEnd", OracleDbType.Date, se.AccountDateEnd.Value, ParameterDirection.Input));
            }
            return sql;
        }

        /// <summary>
        /// Same flow as the other connection-based methods, using GetRPT030102SSQL and a
        /// RPT030102_SE search entity: a null or empty table gives NoData, and any rows are
        /// returned as the only table in a new DataSet.
        /// </summary>
        public static ServiceResultEntity GetRPT030102SData(Service.DataModels.SUserInfo user, RPT030102_SE se)
        {
            Basics.DataAccess.IDBConnection db = null;
            try
            {
                db = Basics.DataAccess.ClsDbFactory.CreateDBConnection(Basics.DataAccess.DataBaseType.Oracle, Basics.DataAccess.DataManager.ConnectionString);
                List<OracleParameter> parameters = new List<OracleParameter>();

                // The builder fills parameters before ToArray on the next line.
                StringBuilder sqlBuilder = new StringBuilder(GetRPT030102SSQL(user, se, ref parameters));
                DataTable queryDt = db.GetSqlResultToDt(sqlBuilder.ToString(), parameters.ToArray());

                ServiceResultEntity result = new ServiceResultEntity();
                if (queryDt == null || queryDt.Rows.Count == 0)
                {
                    result.Status = ServiceResultStatus.NoData;
                    return result;
                }
                else
                {
                    result.Data = new DataSet();
                    result.Data.Tables.Add(queryDt);
                    return result;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (db != null && db.ConnState == ConnectionState.Open)
                {
                    db.Close();
                }
            }
        }
    }
}
