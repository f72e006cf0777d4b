/*
 * Runs read-only report queries against Oracle for one account and wraps each result table in a
 * ServiceResultEntity. Each public method creates a connection from the shared connection string
 * and builds either SQL text or a stored-procedure call, with bound parameters taken from the user
 * and a search entity. It then runs the query and closes the connection in a finally block if it
 * is still open. Two private builders supply the SQL for the procedure-group yield summary and its
 * per-barcode drill-down. The summary builder adds its own parameters, while the drill-down caller
 * adds the account and filter parameters after the base text. Errors are rethrown to the caller,
 * and most methods report an empty result as NoData.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using Brisalin.LANLEVO.PRD.Basics.DataAccess;
using Brisalin.LANLEVO.PRD.Service.DataModels;
using Brisalin.LANLEVO.PRD.Basics.BaseResources.Entities;
using Oracle.DataAccess.Client;
using Brisalin.LANLEVO.PRD.WCF.DataModels;
using Brisalin.LANLEVO.PRD.Basics.BaseResources.Constant;

namespace Brisalin.LANLEVO.PRD.Service.ReportModuleLogic
{
    #region ======== 统计查询模块 ========
    public partial class ReportModuleLogic
    {
        #region >>获取生产工艺节点列表(供分类统计查询模块 [产量型])
        /// <summary>
        /// 获取生产工艺节点列表(供分类统计查询模块 [产量型])
        /// </summary>
        /// <param name="user">用户信息</param>
        /// <param name="RptProductionLineID">生产线ID</param>
        /// <returns></returns>
        public static ServiceResultEntity GetRptProductionLineProcedures(SUserInfo user, int? RptProductionLineID)
        {
            // Starts as null so the finally block can tell whether creation failed before any
            // connection existed.
            IDBConnection connection = null;
            try
            {
                connection = ClsDbFactory.CreateDBConnection(DataBaseType.Oracle, DataManager.ConnectionString);

                // The inner query reduces the account's production data on the given line to
                // distinct procedure ids. The left join then adds each procedure's name, leaving
                // the name null when no procedure row matches. Example: production rows with
                // procedure ids 5, 5 and 7 give two result rows, 5 and 7.
                string sql = @"select  tp_pc_procedure.procedureid, 
  tp_pc_procedure.Procedurename
  from 
    (
      select TP_PM_ProductionData.Procedureid 
           from TP_PM_ProductionData  
             where TP_PM_ProductionData.accountid = :accountID
               and TP_PM_ProductionData.productionlineid = :ProductionLineID
               group by TP_PM_ProductionData.Procedureid
               order by TP_PM_ProductionData.Procedureid 
    )temp left join 
 tp_pc_procedure 
 on tp_pc_procedure.procedureid=temp.procedureid ";

                List<OracleParameter> parameterList = new List<OracleParameter>();
                // The account always comes from the calling user, so the procedure list never
                // spans accounts.
                parameterList.Add(new OracleParameter(":AccountID", OracleDbType.Decimal, user.AccountID, System.Data.ParameterDirection.Input));
                // A null line id binds as null, and the equality test then matches no rows, so the
                // result status is NoData.
                parameterList.Add(new OracleParameter(":ProductionLineID", OracleDbType.Decimal,RptProductionLineID, System.Data.ParameterDirection.Input));
    
                // The table has two columns, procedure id and name, with one row per distinct
                // procedure found.
                var dt = connection.GetSqlResultToDt(sql.ToString(), parameterList.ToArray());

                ServiceResultEntity serviceResultEntity = new ServiceResultEntity();
                // An empty result sets NoData and leaves Data null. Callers must check Status
                // before reading Data.
                if (dt == null || dt.Rows.Count == 0)
                {
                    serviceResultEntity.Status = ServiceResultStatus.NoData;
                    return serviceResultEntity;
                }

                // The table is placed in a fresh DataSet because callers read results through
                // Data, which is a DataSet.
                serviceResultEntity.Data = new DataSet();
                serviceResultEntity.Data.Tables.Add(dt);

                return serviceResultEntity;
            }
            catch (Exception ex)
            {
                // Rethrown to the caller; the finally block still runs as the exception leaves the
                // method.
                throw ex;
            }
            finally
            {
                // Closes only an open connection, so one that was never opened, or was already
                // closed, is left alone.
                if (connection != null && connection.ConnState == ConnectionState.Open)
                {
                    connection.Close();
                }
            }
        }
        #endregion

        #region >> 查询数据字典类型数据
        /// <summary>
        /// 查询数据字典类型数据
        /// </summary>
        /// <param name="Pvalue">1：授权查询(不检查valueflag) 0：检查valueflag</param>
        /// <param name="dictionaryType">数据字典类型</param>
        /// <param name="user">添加用户信息</param>
        /// <returns>serviceResultEntity</returns>
        public static ServiceResultEntity GetRptDictionaryData(byte Pvalue, string dictionaryType,SUserInfo user)
        {
            //连接数据库的变量初始化 
            IDBConnection connection = null;
            try
            {
                
                //连接数据库
                connection = ClsDbFactory.CreateDBConnection(DataBaseType.Oracle, DataManager.ConnectionString);

                string sqlstr = string.Empty;
                List<OracleParameter> parameterList = new List<OracleParameter>();       
                // The test compares the byte's decimal text, so only the value 1 takes this
                // branch. It returns every entry of the dictionary type for the account, whatever
                // its valueflag.
                if (Pvalue.ToString() == 1.ToString())
                {
                    //字典类型
                    sqlstr = "Select DictionaryID,DictionaryType,DictionaryValue,DisplayNo,Remarks,AccountID,ValueFlag,CreateTime,CreateUserID,UpdateTime,UpdateUserID,OPTimeStamp from TP_MST_DataDictionary where DictionaryType = :DictionaryType and AccountID = :AccountID";
                    parameterList.Add(new OracleParameter(":DictionaryType", OracleDbType.Varchar2, dictionaryType, ParameterDirection.Input));
                    parameterList.Add(new OracleParameter(":AccountID", OracleDbType.Decimal, user.AccountID, System.Data.ParameterDirection.Input));
                }
                else if (Pvalue.ToString() == 0.ToString())
                {
                    //字典类型
                    sqlstr = "Select DictionaryID,DictionaryType,DictionaryValue,DisplayNo,Remarks,AccountID,ValueFlag,CreateTime,CreateUserID,UpdateTime,UpdateUserID,OPTimeStamp from TP_MST_DataDictionary where valueflag = :valueflag and DictionaryType = :DictionaryType and AccountID = :AccountID";
                    // This branch adds valueflag = 1, so only active entries come back. Example:
                    // of three entries of one type with flags 1, 0 and 1, two are returned.
                    parameterList.Add(new OracleParameter(":valueflag", OracleDbType.Decimal, 1, ParameterDirection.Input));
                    parameterList.Add(new OracleParameter(":AccountID", OracleDbType.Decimal, user.AccountID, System.Data.ParameterDirection.Input));          
                    parameterList.Add(new OracleParameter(":DictionaryType", OracleDbType.Varchar2, dictionaryType, ParameterDirection.Input));
                    
                }            
  
                //从表中取出该字典类型对应的字典值数据
                var dt = connection.GetSqlResultToDt(sqlstr.ToString(), parameterList.ToArray());

                ServiceResultEntity serviceResultEntity = new ServiceResultEntity();
               
                // Unlike the other queries here, an empty result leaves Status at its default and
                // Data null, without setting NoData.
                if (dt == null || dt.Rows.Count == 0)
                {                    
                    return serviceResultEntity;
                }

                // Rows found for the type are passed back as the single table of a new DataSet.
                serviceResultEntity.Data = new DataSet();
                serviceResultEntity.Data.Tables.Add(dt);

                return serviceResultEntity;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (connection != null && connection.ConnState == ConnectionState.Open)
                {
                    connection.Close();
                }
            }

        }

        #endregion

        #region >>产出统计表(供I0701007产出统计表模块[产量型])

        /// <summary>
        /// 产出统计表(供I0701007产出统计表模块[产量型])
        /// </summary>
        /// <param name="groutingLineEntity"></param>
        /// <param name="user"></param>
        /// <returns></returns>
        public static ServiceResultEntity GetGroutingCount(GroutingLineEntity groutingLineEntity, SUserInfo user)
        {
            // Created before the try, so the finally block can test its state without a null
            // check. If creation itself throws, there is nothing to close.
            IDBConnection connection = ClsDbFactory.CreateDBConnection(DataBaseType.Oracle, DataManager.ConnectionString);
            try
            {
                // Opened explicitly here, before the stored procedure runs.
                connection.Open();

                // Filter values come straight from the grouting-line entity, and the account and
                // user ids come from the caller. rs_result is the output cursor whose rows are
                // returned as a table of the DataSet.
                OracleParameter[] parameters = {
                                                  new OracleParameter("BuildingNo",OracleDbType.Varchar2,groutingLineEntity.BUILDINGNO,ParameterDirection.Input),
                                                  new OracleParameter("FloorNo",OracleDbType.Varchar2,groutingLineEntity.FLOORNO,ParameterDirection.Input),
                                                  new OracleParameter("GroutingLineNo",OracleDbType.Varchar2,groutingLineEntity.GROUTINGLINENO,ParameterDirection.Input),
                                                  new OracleParameter("GroutingLineCode",OracleDbType.Varchar2,groutingLineEntity.GROUTINGLINECODE,ParameterDirection.Input),
                                                  new OracleParameter("GroutingLineName",OracleDbType.Varchar2,groutingLineEntity.GROUTINGLINENAME,ParameterDirection.Input),
                                                  new OracleParameter("GMouldTypeID",OracleDbType.Decimal,groutingLineEntity.MOULDTYPEID,ParameterDirection.Input),
                                                  new OracleParameter("remarks",OracleDbType.Varchar2,groutingLineEntity.REMARKS,ParameterDirection.Input),
                                                  new OracleParameter("AccountID",OracleDbType.Decimal,user.AccountID,ParameterDirection.Input),
                                                  new OracleParameter("UserId",OracleDbType.Decimal,user.UserID,System.Data.ParameterDirection.Input),
                                                  new OracleParameter("PurviewType",OracleDbType.Decimal,groutingLineEntity.Purview,ParameterDirection.Input),
                                                  new OracleParameter("rs_result",OracleDbType.RefCursor,ParameterDirection.Output),
                                                  new OracleParameter("UserCode",OracleDbType.Varchar2,groutingLineEntity.USERCODE,ParameterDirection.Input)
                                              };
                // Only the first table of the returned DataSet is used below.
                var ds = connection.ExecStoredProcedure("PRO_RPT_GetGroutingCount", parameters);

                ServiceResultEntity serviceResultEntity = new ServiceResultEntity();
                // Tables[0] is read only after ds is known to be non-null. A set with an empty
                // first table gives NoData.
                if (ds == null || ds.Tables[0].Rows.Count == 0)
                {
                    serviceResultEntity.Status = ServiceResultStatus.NoData;
                    return serviceResultEntity;
                }

                serviceResultEntity.Data = new DataSet();
                // Copy is needed because a DataTable that already belongs to one DataSet cannot be
                // added to another. Adding ds.Tables[0] directly would throw.
                serviceResultEntity.Data.Tables.Add(ds.Tables[0].Copy());
                return serviceResultEntity;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (connection.ConnState == ConnectionState.Open)
                {
                    connection.Close();
                }
            }

        }
        #endregion

        #region >> 工序组别产量统计查询

        #region >> 分组统计查询

        /// <summary>
        /// 工序组别产量统计查询
        /// </summary>
        /// <param name="user">用户信息</param>
        /// <param name="se">ReportSE</param>
        /// <returns>返回实体ServiceResultEntity（Status、Data）</returns>
        public static ServiceResultEntity GetRPT030105Data(SUserInfo user, RPT030105_SE se)
        {
            // Stays null if creation fails, which the finally block checks.
            IDBConnection connection = null;
            try
            {
                connection = ClsDbFactory.CreateDBConnection(DataBaseType.Oracle, DataManager.ConnectionString);
                List<OracleParameter> parameters = new List<OracleParameter>();
                // The builder fills the parameter list alongside the SQL text, so placeholders and
                // parameters stay matched. se must not be null here, since the builder reads its
                // properties directly.
                StringBuilder sql = new StringBuilder(GetRPT030105SQL(user, se,ref parameters));
                
                // The rows hold both detail counts and the subtotal and total rows kept by the
                // builder's final filter.
                var dt = connection.GetSqlResultToDt(sql.ToString(), parameters.ToArray());

                ServiceResultEntity serviceResultEntity = new ServiceResultEntity();
                if (dt == null || dt.Rows.Count == 0)
                {
                    serviceResultEntity.Status = ServiceResultStatus.NoData;
                    return serviceResultEntity;
                }

                serviceResultEntity.Data = new DataSet();
                serviceResultEntity.Data.Tables.Add(dt);
                
               return serviceResultEntity;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (connection != null && connection.ConnState == ConnectionState.Open)
                {
                    connection.Close();
                }
            }
        }

        /// <summary>
        /// Builds the grouped yield query. It counts barcodes per procedure, line, goods type
        /// prefix, user and goods with ROLLUP, then turns rolled-up columns into total labels and
        /// keeps detail rows plus selected subtotal and total rows.
        /// </summary>
        private static string GetRPT030105SQL(SUserInfo user, RPT030105_SE se, ref List<OracleParameter> parameters)
        {
            string sql = "";
            // The account parameter is added first, ahead of any optional filter parameters.
            parameters.Add(new OracleParameter(":AccountID", OracleDbType.Decimal, user.AccountID, System.Data.ParameterDirection.Input));
            // In the innermost select, grouping(x) is 1 on rows where ROLLUP has summed over x,
            // and each decode swaps that null for a marker. ProcedureID gets '总计', Usercode gets
            // '小计', Userid gets null and most other columns get '--'. The next layer sets Usercode
            // to '合计' where procedurecode is '--'. The layer after that sets the line name to '总计'
            // and blanks the user fields where ProcedureID is '总计'. Oracle treats substr(code,0,6)
            // as starting at position 1, so it yields the first six characters.
            sql += "select       ProcedureID,      procedurecode,       decode(productionlinename, '总计', '--', procedurename) procedurename,       productionlineid,       productionlinecode,       productionlinename,       decode(productionlinename, '--', '--', Usercode) Usercode,       decode(productionlinename, '--', null, UserID) UserID,       subGoodsTypecode,       Goodsid,      Goodscode,       Goodstypename,       InCount  from (select       ProcedureID,      procedurecode,       decode(usercode,'合计','合计', decode(usercode,'小计','--',decode(usercode,'--','--',procedurename))) procedurename,       productionlineid,       productionlinecode,       decode(ProcedureID,'总计','总计',decode(usercode,'小计','--',productionlinename)) productionlinename,       decode(ProcedureID,'总计','--',Usercode) Usercode,       decode(ProcedureID,'总计',null,Userid) Userid,       subGoodsTypecode,       Goodsid,      Goodscode,       decode(usercode,'小计','小计',Goodstypename)Goodstypename,       InCount from (      select       ProcedureID,       procedurecode,       procedurename,       productionlineid,       productionlinecode,       productionlinename,       decode(procedurecode,'--','合计',Usercode) Usercode,       decode(procedurecode,'--',null,Userid) Userid,       subGoodsTypecode,      Goodsid,      Goodscode,      Goodstypename,       InCount       from  ( select       decode(grouping(tp_pc_procedure.ProcedureID),1,'总计',tp_pc_procedure.ProcedureID) ProcedureID,      decode(grouping(tp_pc_procedure.procedurecode),1,'--',tp_pc_procedure.procedurecode) procedurecode,       decode(grouping(tp_pc_procedure.procedurename),1,'--',tp_pc_procedure.procedurename) procedurename,       decode(grouping(tp_pm_inproduction.productionlineid),1,'--',tp_pm_inproduction.productionlineid) productionlineid,       decode(grouping(tp_pm_inproduction.productionlinecode),1,'--',tp_pm_inproduction.productionlinecode) productionlinecode,       decode(grouping(tp_pm_inproduction.productionlinename),1,'--',tp_pm_inproduction.productionlinename) productionlinename,       decode(grouping(TP_MST_User.Usercode),1,'小计',TP_MST_User.Usercode) Usercode,      decode(grouping(TP_MST_User.Userid),1,null,TP_MST_User.Userid) Userid,      decode(grouping(substr(TP_MST_GoodsType.Goodstypecode,0,6)),1,'--',substr(TP_MST_GoodsType.Goodstypecode,0,6)) subGoodsTypecode,      decode(grouping(TP_MST_Goods.Goodscode),1,'--',TP_MST_Goods.Goodscode) Goodscode,      decode(grouping(TP_MST_Goods.Goodsid),1,'--',TP_MST_Goods.Goodsid) Goodsid,      decode(grouping(TP_MST_GoodsType.Goodstypename),1,'--',TP_MST_GoodsType.Goodstypename) Goodstypename,      count(barcode) as InCount       from tp_pm_inproduction       left join tp_pc_procedure      on tp_pm_inproduction.FlowProcedureID=tp_pc_procedure.ProcedureID      left join TP_MST_User on tp_pm_inproduction.userid=TP_MST_User.Userid left join TP_MST_Goods on tp_pm_inproduction.goodsid=TP_MST_Goods.Goodsid left join TP_MST_GoodsType on TP_MST_Goods.GoodsTypeID=TP_MST_GoodsType.GoodsTypeID  Where 1=1   and tp_pm_inproduction.AccountID=:AccountID and tp_pm_inproduction.valueflag=1";


            #region 查询条件
            // This is a prefix match, because instr returns 1 only when the goods type code starts
            // with the given text. Example: '0102' matches '010203' but not '030102', where instr
            // gives 3.
            if (!string.IsNullOrEmpty(se.GoodsTypeIDS))
            {
                sql += " AND instr(TP_MST_GOODSTYPE.GOODSTYPECode,:GoodsTypeIDS)=1";
                parameters.Add(new OracleParameter(":GoodsTypeIDS", OracleDbType.Varchar2, se.GoodsTypeIDS, System.Data.ParameterDirection.Input));
            }
            if (!string.IsNullOrEmpty(se.LineIDS))
            {
                sql += " AND instr(','||:ProductionLineIDS||',',','||tp_pm_inproduction.ProductionLineId||',')>0 ";
                parameters.Add(new OracleParameter(":ProductionLineIDS", OracleDbType.Varchar2, se.LineIDS, System.Data.ParameterDirection.Input));
            }
            // The same list test applied to the flow procedure id, which is also the column the
            // procedure table is joined on.
            if (!string.IsNullOrEmpty(se.ProcedureIDS))
            {
                sql += " AND instr(','||:ProcedureIDS||',',','||tp_pm_inproduction.FlowProcedureId||',')>0 ";
                parameters.Add(new OracleParameter(":ProcedureIDS", OracleDbType.Varchar2, se.ProcedureIDS, System.Data.ParameterDirection.Input));
            }
            // The same list test applied to goods codes, so several codes can be passed
            // comma-separated.
            if (!string.IsNullOrEmpty(se.GoodsCode))
            {
                sql += " AND instr(','||:GoodsCode||',',','||tp_pm_inproduction.goodsCode||',')>0 ";
                parameters.Add(new OracleParameter(":GoodsCode", OracleDbType.Varchar2, se.GoodsCode, System.Data.ParameterDirection.Input));
            }
            #endregion
            // ROLLUP with twelve expressions yields thirteen grouping levels. Each level drops the
            // rightmost remaining column, down to the grand total. The closing where keeps rows
            // that still carry a goods type name, plus the rows whose markers identify user
            // subtotals with a type prefix, or totals.
            sql += "group by      rollup(tp_pc_procedure.ProcedureID,             tp_pc_procedure.procedurecode,             tp_pc_procedure.procedurename,             tp_pm_inproduction.productionlineid,             tp_pm_inproduction.productionlinecode,             tp_pm_inproduction.productionlinename,             substr(TP_MST_GoodsType.Goodstypecode,0,6),             TP_MST_User.Usercode,            TP_MST_Goods.Goodscode,             TP_MST_User.UserID,            TP_MST_Goods.GoodsID,             TP_MST_GoodsType.Goodstypename)) temp ) temp2 where 1=1 and (Goodstypename!='--')or (Goodstypename='--' and UserCode='小计' and subGoodsTypecode!='--') or (Goodstypename='--' and UserCode='合计') or (Goodstypename='--' and UserCode='总计') )";
          
           
            return sql;

        }
        #endregion

        #region >> 分组明细统计查询

        /// <summary>
        /// 工序组别产量统计分组明细查询
        /// </summary>
        /// <param name="user">用户信息</param>
        /// <param name="se">ReportSE</param>
        /// <returns>返回实体ServiceResultEntity（Status、Data）</returns>
        public static ServiceResultEntity GetRPT030105IData(SUserInfo user, RPT030105_SE se)
        {
            IDBConnection connection = null;
            try
            {
                // Stays null if creation fails, which the finally block checks.
                connection = ClsDbFactory.CreateDBConnection(DataBaseType.Oracle, DataManager.ConnectionString);
                List<OracleParameter> parameters = new List<OracleParameter>();
     

               
                // The base text ends inside its where clause, so each filter below is appended as
                // another AND condition. The builder adds no parameters of its own.
                StringBuilder sql = new StringBuilder(GetRPT030105ISQL(user, se,ref parameters));
                // Added after the base text is built, to bind the :AccountID placeholder it
                // contains.
                parameters.Add(new OracleParameter(":AccountID", OracleDbType.Decimal, user.AccountID, System.Data.ParameterDirection.Input));
                

                #region 查询条件
                // When se is null, only the account and valueflag conditions of the base text
                // apply.
                if (se != null)
                {
                    if (!string.IsNullOrEmpty(se.GoodsTypeIDS))
                    {
                        // Prefix match on the goods type code, the same as in the summary query.
                        sql.Append(" AND instr(TP_MST_GOODSTYPE.GOODSTYPECode,:GoodsTypeIDS)=1");
                        parameters.Add(new OracleParameter(":GoodsTypeIDS", OracleDbType.Varchar2, se.GoodsTypeIDS, System.Data.ParameterDirection.Input));
                    }
                    if (!string.IsNullOrEmpty(se.LineIDS))
                    {
                        sql.Append(" AND instr(','||:ProductionLineIDS||',',','||tp_pm_inproduction.ProductionLineId||',')>0 ");
                        parameters.Add(new OracleParameter(":ProductionLineIDS", OracleDbType.Varchar2, se.LineIDS, System.Data.ParameterDirection.Input));
                    }
                    if (!string.IsNullOrEmpty(se.ProcedureIDS))
                    {
                        // The filter uses FlowProcedureId, as the summary does, while the selected
                        // CompleteProcedureID column shows the row's ProcedureID.
                        sql.Append(" AND instr(','||:ProcedureIDS||',',','||tp_pm_inproduction.FlowProcedureId||',')>0 ");
                        parameters.Add(new OracleParameter(":ProcedureIDS", OracleDbType.Varchar2, se.ProcedureIDS, System.Data.ParameterDirection.Input));
                    }
                    if (!string.IsNullOrEmpty(se.GoodsCode))
                    {
                        sql.Append(" AND instr(','||:GoodsCode||',',','||tp_pm_inproduction.goodsCode||',')>0 ");
                        parameters.Add(new OracleParameter(":GoodsCode", OracleDbType.Varchar2, se.GoodsCode, System.Data.ParameterDirection.Input));
                    }
                    // GoodsID and UserID narrow the rows to a single goods item and user; the
                    // summary query does not use them.
                    if (se.GoodsID.HasValue)
                    {
                        sql.Append(" AND tp_pm_inproduction.Goodsid = :GoodsID ");
                        parameters.Add(new OracleParameter(":GoodsID", OracleDbType.Decimal, se.GoodsID, ParameterDirection.Input));
                    }
                    if (se.UserID.HasValue)
                    {
                        // A is the user joined on the row's Userid, so this matches the row's own
                        // user.
                        sql.Append(" AND A.userid = :userid ");
                        parameters.Add(new OracleParameter(":userid", OracleDbType.Decimal, se.UserID, ParameterDirection.Input));
                    }
                }
                #endregion
                // Sorts by the table's UpdateTime column, newest first. The selected column named
                // UpdateTime holds PROCEDURETIME, so the shown value and the sort key can differ.
                sql.Append("  order by TP_PM_InProduction.UpdateTime desc");
                // The parameter list now holds the account plus one entry for each filter appended
                // above, in the same order as their placeholders.
                var dt = connection.GetSqlResultToDt(sql.ToString(), parameters.ToArray());

                ServiceResultEntity serviceResultEntity = new ServiceResultEntity();
                if (dt == null || dt.Rows.Count == 0)
                {
                    serviceResultEntity.Status = ServiceResultStatus.NoData;
                    return serviceResultEntity;
                }

                serviceResultEntity.Data = new DataSet();
                serviceResultEntity.Data.Tables.Add(dt);

                return serviceResultEntity;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (connection != null && connection.ConnState == ConnectionState.Open)
                {
                    connection.Close();
                }
            }
        }

        
        /// <summary>
        /// Builds the drill-down select, one row per barcode, with its goods, users, line,
        /// grouting, mould and procedure details.
        /// </summary>
        private static string GetRPT030105ISQL(SUserInfo user, RPT030105_SE se, ref List<OracleParameter> parameters)
        {
            // The inner joins drop rows lacking a user, creator, updater, procedure, mould type,
            // model type, grouting daily record or detail, grouting line detail or account. The
            // left joins keep rows without a goods level, level type, logo or goods. LogoCodeName
            // builds name[code] and removes an empty '[]': name 'X' with code 'Y' gives 'X[Y]',
            // and name 'X' with no code gives 'X'. IsReFire '6' shows as '1', and any other value
            // shows as '0'.
            string sql = @"SELECT   TP_PM_InProduction.BarCode,   TP_PM_InProduction.GoodsID,TP_PM_InProduction.GoodsCode,   TP_PM_InProduction.GoodsName,   TP_PM_InProduction.Userid,A.USERNAME as UserName,A.USERCode as UserCode,   TP_PM_InProduction.ProductionLineID,   TP_PM_InProduction.ProductionLineCode,   TP_PM_InProduction.ProductionLineName,   TP_PM_InProduction.ModelType,   decode(TP_PM_InProduction.inscrapflag , '1', '待审核的报废品' , '正常') as inscrapflag,   TP_PM_InProduction.IsPublicBody,   decode(TP_PM_InProduction.IsReFire, '6', '1' , '0') as IsReFire,   decode(TP_PM_InProduction.CanManyTimes, '1', '能' , '不能') as CanManyTimes,   decode(TP_PM_InProduction.ProcedureModel, '1', '计件模型' , '检验模型') as ProcedureModel,   TP_PM_InProduction.GroutingDailyID,   TP_PM_InProduction.GroutingDailyDetailID,   TP_PM_InProduction.GroutingDate,   TP_PM_InProduction.GroutingLineID,   TP_PM_InProduction.GroutingLineCode,   TP_PM_InProduction.GroutingLineName,   TP_PM_InProduction.ProcedureID CompleteProcedureID,   D.ProcedureName as CompleteProcedureName,   TP_PM_InProduction.GMouldTypeID,   TP_MST_GMouldType.GMOULDTYPENAME as GMouldTypeName,   TP_PM_InProduction.GroutingLineDetailID,   TP_PM_InProduction.GroutingMouldCode,   TP_PM_InProduction.SPECIALREPAIRFLAG,   TP_PM_InProduction.GROUTINGUSERCODE,   TP_PM_GroutingDailyDetail.GROUTINGCOUNT,   TP_PM_InProduction.Remarks,      TP_PM_GroutingDailyDetail.glazingroom,  TP_PM_InProduction.GoodsLevelID,TP_MST_GoodsLevel.GOODSLEVELNAME,   TP_PM_InProduction.GoodsLevelTypeID,TP_SYS_GoodsLevelType.GOODSLEVELTYPENAME,   TP_PM_InProduction.AccountID,TP_PM_InProduction.ValueFlag,   TP_PM_InProduction.CreateTime,TP_PM_InProduction.CreateUserID,B.USERNAME as CreateUserName,   TP_PM_InProduction.PROCEDURETIME AS UpdateTime,TP_PM_InProduction.UpdateUserID,C.USERNAME as UpdateUserName,   replace((TP_MST_Logo.Logoname||'['||TP_MST_Logo.Logocode||']'),'[]','')  as LogoCodeName FROM TP_PM_InProduction   inner join TP_MST_User A on A.UserID=TP_PM_InProduction.Userid   inner join TP_MST_User B on B.UserID=TP_PM_InProduction.CreateUserID   inner join TP_MST_User C on C.UserID=TP_PM_InProduction.UpdateUserID   inner join TP_PC_Procedure D on D.PROCEDUREID=TP_PM_InProduction.ProcedureID   inner join TP_MST_GMouldType on TP_MST_GMouldType.GMouldTypeID=TP_PM_InProduction.GMouldTypeID   inner join TP_SYS_ProcedureModelType on TP_SYS_ProcedureModelType.ProcedureModelTypeID=TP_PM_InProduction.ModelType   inner join TP_PM_GroutingDaily on TP_PM_GroutingDaily.GroutingDailyID=TP_PM_InProduction.GroutingDailyID   inner join TP_PM_GroutingDailyDetail on TP_PM_GroutingDailyDetail.Groutingdailydetailid=TP_PM_InProduction.GroutingDailyDetailID   inner join TP_PC_GroutingLineDetail on TP_PC_GroutingLineDetail.Groutinglinedetailid=TP_PM_InProduction.GroutingLineDetailID   inner join TP_MST_Account on TP_MST_Account.Accountid=TP_PM_InProduction.Accountid   left join TP_MST_GoodsLevel on TP_MST_GoodsLevel.GoodsLevelID=TP_PM_InProduction.GoodsLevelID   left join TP_SYS_GoodsLevelType on TP_SYS_GoodsLevelType.GoodsLevelTypeID=TP_PM_InProduction.GoodsLevelTypeID   left join TP_MST_Logo on TP_PM_InProduction.logoid=TP_MST_Logo.logoid   left join TP_MST_Goods on tp_pm_inproduction.goodsid=TP_MST_Goods.Goodsid   left join TP_MST_GoodsType on TP_MST_Goods.GoodsTypeID=TP_MST_GoodsType.GoodsTypeID  Where 1=1 and  TP_PM_InProduction.ValueFlag = 1   and TP_PM_InProduction.AccountID=:AccountID ";

            

                       
            return sql;
        }
        #endregion

        #endregion

        #region >> 工序入库操作统计查询

        /// <summary>
        /// 工序入库操作统计查询
        /// </summary>
        /// <param name="user">用户信息</param>
        /// <param name="se">ReportSE</param>
        /// <returns>返回实体ServiceResultEntity（Status、Data）</returns>
        public static ServiceResultEntity GetRPT030106Data(SUserInfo user, RPT030106_SE se)
        {
            // Stays null if creation fails, which the finally block checks.
            IDBConnection connection = null;
            try
            {
                connection = ClsDbFactory.CreateDBConnection(DataBaseType.Oracle, DataManager.ConnectionString);
                List<OracleParameter> parameters = new List<OracleParameter>();
                // The builder adds its parameters to this list through the ref argument, so the
                // list must exist before the call.
                StringBuilder sql = new StringBuilder(GetRPT030106SQL(user, se,ref parameters));
              
              


                // The SQL and its parameters come from the builder, and the rows are returned
                // unchanged.
                var dt = connection.GetSqlResultToDt(sql.ToString(), parameters.ToArray());

                ServiceResultEntity serviceResultEntity = new ServiceResultEntity();
                // An empty result sets NoData and leaves Data null.
                if (dt == null || dt.Rows.Count == 0)
                {
                    serviceResultEntity.Status = ServiceResultStatus.NoData;
                    return serviceResultEntity;
                }

                // A non-empty result becomes the only table of a new DataSet.
                serviceResultEntity.Data = new DataSet();
                serviceResultEntity.Data.Tables.Add(dt);
                return serviceResultEntity;
            }
            catch (Exception ex)
            {
                // Rethrown to the caller after the connection is handled in the finally block.
                throw ex;
            }
            finally
            {
                // Closes only an open connection, so a failed creation or an already-closed
                // connection is skipped.
                if (connection != null && connection.ConnState == ConnectionState.Open)
                {
                    connection.Close();
                }
            }
        }

        #endregion
    }
    #endregion
}
