/*
 * Builds the data behind several production reports from an Oracle database, limited to the
 * caller's account. Some reports call stored procedures that return ref cursors. Others start from
 * a fixed SELECT text and, for each filter the search entity fills in, append an AND clause and
 * its matching bind parameter. Each public method creates its own connection and closes it in a
 * finally block if it is still open, so calls share no connection state. Results come back as a
 * DataSet, usually wrapped in a ServiceResultEntity whose status is NoData when nothing was found;
 * the goods-following detail call returns the DataSet itself.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using Brisalin.LANLEVO.PRD.Basics.BaseResources.Constant;
using Brisalin.LANLEVO.PRD.WCF.DataModels.ReportModule;
using Brisalin.LANLEVO.PRD.WCF.DataModels;
using Brisalin.LANLEVO.PRD.Basics.DataAccess;
using Oracle.DataAccess.Client;
using Brisalin.LANLEVO.PRD.Service.DataModels;

namespace Brisalin.LANLEVO.PRD.Service.ReportModuleLogic
{
    public partial class ReportModuleLogic
    {
        /// <summary>
        /// Returns the base query for the RPT010103 report: production data rows with model type 5
        /// and value flag '1' for one account, joined to their grouting detail, mould type, goods,
        /// glaze name, goods type, logo and the users behind them. The text ends inside the WHERE
        /// clause, so GetRPT010103SData can append AND filters and its ORDER BY directly. Its
        /// :AccountID placeholder is bound by the first parameter that caller adds.
        /// </summary>
        private static string GetRPT010103SSQL()
        {
            // Every join is inner, so a production row is left out when any partner is missing,
            // for example a goods record whose glaze type has no TPC002 dictionary entry, or a
            // grouting detail without a logo. LogoCodeName joins name and code as "name[code]" and
            // then deletes an empty "[]". Name "A" with code "X" gives "A[X]", while a null code
            // gives "A[]" and so just "A". The check1 column is the code of the user who created
            // the row, taken from the second join on tp_mst_user.
            String strsql = @"select  pd.barcode,
       pd.groutingdate,
       pd.CreateTime,
       g.GoodsTypeID,
       gdt.GoodsTypeCode,
       gdt.GoodsTypeName,
       pd.goodsid,
       pd.goodscode,
       pd.goodsname,
       g.GoodsSpecification,
       g.GlazeTypeID,
       dd.dictionaryvalue as GlazeTypeName,
       pd.GroutingMouldCode,
       pd.ProductionLineID,
       pd.ProductionLineCode,
       pd.ProductionLineName,  pd.GroutingLineID, pd.GroutingLineCode,
       gt.GMouldTypeID,
       gt.GMouldTypeName,
       pd.UserID,
       u.usercode,
       pd.GroutingUserID,
       pd.GroutingUserCode,  pd.ISPUBLICBODY,  gdd.GROUTINGCOUNT,
replace((TP_MST_Logo.Logoname||'['||TP_MST_Logo.Logocode||']'),'[]','')  as LogoCodeName 
  , uc.usercode check1
  from TP_PM_PRODUCTIONDATA pd 
inner join TP_PM_GROUTINGDAILYDETAIL gdd on  pd.GROUTINGDAILYDETAILID=gdd.GROUTINGDAILYDETAILID
inner join TP_MST_GMouldType gt on pd.GMOULDTYPEID=gt.GMouldTypeID 
inner join TP_MST_Goods g on pd.goodsid=g.goodsid 
inner join TP_MST_DataDictionary dd on dd.DictionaryType = 'TPC002' and dd.dictionaryid= g.GlazeTypeID inner join tp_mst_user u on pd.userid=u.userid  inner join tp_mst_user uc on pd.createuserid=uc.userid  inner join TP_MST_GoodsType gdt on g.GoodsTypeID=gdt.GoodsTypeID 
inner join TP_MST_logo on gdd.logoid=TP_MST_logo.logoid 
 WHERE pd.modeltype=5  and pd.AccountID=:AccountID and pd.ValueFlag='1'";

            return strsql;
        }


        /// <summary>
        /// Runs PRO_RPT_GetRPTDetailData for the caller's account and returns the procedure's
        /// DataSet as it is, with no ServiceResultEntity wrapper and no empty check, so callers
        /// must handle an empty or tableless result themselves.
        /// </summary>
        public static System.Data.DataSet GetSearchGoodsFollowingDetailModule(SearchGoodsFollowingEntity searchGoodsFollowingEntity, SUserInfo sUserInfo)
        {
            //执行存储过程获取数据
            IDBConnection conn = ClsDbFactory.CreateDBConnection(DataBaseType.Oracle,
                          DataManager.ConnectionString);
            try
            {
                // The connection is opened here before the procedure call, and the finally block
                // closes it whenever ConnState still reports Open, whether the call returned or
                // threw.
                conn.Open();
                OracleParameter[] para = new OracleParameter[2];
                para[0] = new OracleParameter("in_accountID", OracleDbType.Int32, sUserInfo.AccountID, ParameterDirection.Input);
                // The procedure returns its rows through this RefCursor output parameter.
                para[1] = new OracleParameter("out_result", OracleDbType.RefCursor, ParameterDirection.Output);

                DataSet ds = conn.ExecStoredProcedure("PRO_RPT_GetRPTDetailData", para);
                return ds;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // conn is created before the try, so it cannot be null here; if the factory call
                // throws, the method fails before this block is reached.
                if (conn.ConnState == ConnectionState.Open)
                {
                    conn.Close();
                }
            }


        }

        /// <summary>
        /// Looks up the following data for one barcode within the caller's account through
        /// PRO_RPT_GetGoodsFollowingData, which fills two ref cursors, out_result and out_result1.
        /// The result is NoData when the DataSet is null, has no tables, or its first table has no
        /// rows. Only the first table is checked, so rows in the second table alone still give
        /// NoData.
        /// </summary>
        public static ServiceResultEntity GetRPT020101SData(SUserInfo user, RPT020101_SE se)
        {
            IDBConnection conn = null;
            try
            {
                conn = ClsDbFactory.CreateDBConnection(DataBaseType.Oracle,
                       DataManager.ConnectionString);

                //执行存储过程获取数据集
                OracleParameter[] para = new OracleParameter[4];
                para[0] = new OracleParameter("in_barCode", OracleDbType.Varchar2, se.Barcode, ParameterDirection.Input);
                para[1] = new OracleParameter("in_accountID", OracleDbType.Int32, user.AccountID, ParameterDirection.Input);
                para[2] = new OracleParameter("out_result", OracleDbType.RefCursor, ParameterDirection.Output);
                para[3] = new OracleParameter("out_result1", OracleDbType.RefCursor, ParameterDirection.Output);

                DataSet ds = conn.ExecStoredProcedure("PRO_RPT_GetGoodsFollowingData", para);
                ServiceResultEntity result = new ServiceResultEntity();
                // The order of the tests matters: ds is checked for null before Tables is read,
                // and Tables.Count before Tables[0], so an empty DataSet reports NoData instead of
                // throwing.
                if (null == ds || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
                {
                    result.Status = ServiceResultStatus.NoData;
                }
                else
                {
                    result.Data = new DataSet();
                    result.Data = ds;
                }
                return result;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // The null check covers a factory failure inside the try; in that case no
                // connection exists and there is nothing to close.
                if (conn != null && conn.ConnState == ConnectionState.Open)
                {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Builds the RPT010101 grouting daily detail report from GetRPT010101SSQL by appending one
        /// AND clause for each filled search field. When se is null, only the account and purview
        /// limits apply. Each placeholder is followed at once by its parameter, so the parameter
        /// list stays in the same order as the placeholders in the text, and any new filter should
        /// keep to that pattern. Matching rows come back as the only table of a new DataSet, or the
        /// status is NoData when the query finds nothing.
        /// </summary>
        public static ServiceResultEntity GetRPT010101SData(SUserInfo user, RPT010101_SE se)
        {
            IDBConnection conn = null;
            try
            {
                conn = ClsDbFactory.CreateDBConnection(DataBaseType.Oracle,
                       DataManager.ConnectionString);
                List<OracleParameter> parameterList = new List<OracleParameter>();
                StringBuilder sbSql = new StringBuilder(GetRPT010101SSQL());

                // First parameter, matching the :AccountID placeholder at the end of the base
                // query's WHERE clause.
                parameterList.Add(new OracleParameter(":AccountID", OracleDbType.Int32, user.AccountID, ParameterDirection.Input));

                if (null != se)
                {
                    if (!string.IsNullOrEmpty(se.GMouldTypeIDS))
                    {
                        // Wrapping both the list and the column value in commas turns instr into
                        // an exact membership test on a comma-separated ID list. With "3,15", the
                        // text ",3,15," contains ",15," so ID 15 matches, but it does not contain
                        // ",5,", so ID 5 does not. The list must have no spaces around its commas,
                        // because ",3, 15," does not contain ",15,". The mould type compared here
                        // is the one joined through the grouting line.
                        sbSql.Append("AND instr(','||:GMouldTypeIDS||',',','||TP_MST_GMouldType.gMouldTypeId||',')>0 ");
                        parameterList.Add(new OracleParameter(":GMouldTypeIDS", OracleDbType.NVarchar2, se.GMouldTypeIDS, ParameterDirection.Input));
                    }
                    if (!string.IsNullOrEmpty(se.GroutingLineIDS))
                    {
                        // Same comma-list membership test, applied to the detail row's own
                        // grouting line.
                        sbSql.Append("AND instr(','||:GroutingLineIDS||',',','||TP_PM_GroutingDailyDetail.GroutingLineId||',')>0 ");
                        parameterList.Add(new OracleParameter(":GroutingLineIDS", OracleDbType.NVarchar2, se.GroutingLineIDS, ParameterDirection.Input));
                    }
                    if (!string.IsNullOrEmpty(se.GoodsIDS))
                    {
                        // Same comma-list membership test, applied to the detail row's goods ID.
                        sbSql.Append("AND instr(','||:GoodsIDS||',',','||TP_PM_GroutingDailyDetail.GoodsId||',')>0 ");
                        parameterList.Add(new OracleParameter(":GoodsIDS", OracleDbType.NVarchar2, se.GoodsIDS, ParameterDirection.Input));
                    }
                    if (!string.IsNullOrEmpty(se.GoodsTypeIDS))
                    {
                        // Despite the name, this is a prefix match on the goods type code, because
                        // instr must find the value at position 1: "01" matches code "0102" but
                        // not "1001".
                        sbSql.Append("AND instr(TP_MST_GOODSTYPE.GOODSTYPECode,:GoodsTypeIDS)=1 ");
                        parameterList.Add(new OracleParameter(":GoodsTypeIDS", OracleDbType.NVarchar2, se.GoodsTypeIDS, ParameterDirection.Input));
                    }
                    if (!string.IsNullOrEmpty(se.GroutingMouldCode))
                    {
                        // Substring match on the mould code: "A1" matches both "A1-03" and "BA12".
                        sbSql.Append("AND instr(TP_PM_GroutingDailyDetail.GroutingMouldCode,:GroutingMouldCode)>0 ");
                        parameterList.Add(new OracleParameter(":GroutingMouldCode", OracleDbType.NVarchar2, se.GroutingMouldCode, ParameterDirection.Input));
                    }
                    if (se.GroutingDateStart.HasValue)
                    {
                        // Both grouting date bounds are inclusive, and either one can be given
                        // alone to leave the range open on the other side.
                        sbSql.Append("AND TP_PM_GroutingDailyDetail.GroutingDate >= :GroutingDateStart ");
                        parameterList.Add(new OracleParameter(":GroutingDateStart", OracleDbType.Date, se.GroutingDateStart.Value, ParameterDirection.Input));
                    }
                    if (se.GroutingDateEnd.HasValue)
                    {
                        sbSql.Append("AND TP_PM_GroutingDailyDetail.GroutingDate <= :GroutingDateEnd ");
                        parameterList.Add(new OracleParameter(":GroutingDateEnd", OracleDbType.Date, se.GroutingDateEnd.Value, ParameterDirection.Input));
                    }
                    if (se.GroutingBatchNo.HasValue)
                    {
                        sbSql.Append(" AND instr(TP_PM_GroutingDailyDetail.GroutingBatchNo,:GroutingBatchNo)>0");
                        parameterList.Add(new OracleParameter(":GroutingBatchNo", OracleDbType.Int32, se.GroutingBatchNo, ParameterDirection.Input));
                    }

                    if (!string.IsNullOrEmpty(se.GroutingUserIDS))
                    {
                        // The grouting user list is bound as a Clob, unlike the other ID lists,
                        // and goes through the same comma membership test against the detail row's
                        // UserID.
                        sbSql.Append("and instr(',' || :GroutingUserIDS || ',' ,','||TP_PM_GroutingDailyDetail.UserID||',' )>0 ");
                        parameterList.Add(new OracleParameter(":GroutingUserIDS", OracleDbType.Clob, se.GroutingUserIDS, ParameterDirection.Input));
                    }

                    if (!string.IsNullOrEmpty(se.NoGroutingRreason))
                    {
                        // b is the left-joined dictionary row for the no-grouting reason, so this
                        // filter searches the reason's displayed text. It also drops rows with no
                        // reason at all, since instr on NULL is not greater than 0.
                        sbSql.Append("AND instr(b.dictionaryvalue,:NoGroutingRreason)>0 ");
                        parameterList.Add(new OracleParameter(":NoGroutingRreason", OracleDbType.NVarchar2, se.NoGroutingRreason, ParameterDirection.Input));
                    }

                    if (!string.IsNullOrEmpty(se.CreateUserIDS))
                    {
                        // Comma membership test against the user who created the detail row, the
                        // same user shown as CreateUserCode.
                        sbSql.Append("and instr(',' || :CreateUserIDS || ',' ,','||TP_PM_GroutingDailyDetail.CreateUserID||',' )>0 ");
                        parameterList.Add(new OracleParameter(":CreateUserIDS", OracleDbType.NVarchar2, se.CreateUserIDS, ParameterDirection.Input));
                    }

                    if (!string.IsNullOrEmpty(se.Remarks))
                    {
                        sbSql.Append(" AND INSTR(TP_PM_GroutingDailyDetail.Remarks, :Remarks) > 0");
                        parameterList.Add(new OracleParameter(":Remarks", OracleDbType.NVarchar2, se.Remarks, ParameterDirection.Input));
                    }

                    if (!string.IsNullOrEmpty(se.GroutingFlag))
                    {
                        // The grouting, scrap and delivery flags are exact matches bound as Char,
                        // and each one is applied only when it is non-empty.
                        sbSql.Append(" AND TP_PM_GroutingDailyDetail.GroutingFlag = :GroutingFlag");
                        parameterList.Add(new OracleParameter(":GroutingFlag", OracleDbType.Char, se.GroutingFlag, ParameterDirection.Input));
                    }

                    if (!string.IsNullOrEmpty(se.ScrapFlag))
                    {
                        sbSql.Append(" AND TP_PM_GroutingDailyDetail.ScrapFlag = :ScrapFlag");
                        parameterList.Add(new OracleParameter(":ScrapFlag", OracleDbType.Char, se.ScrapFlag, ParameterDirection.Input));
                    }

                    if (!string.IsNullOrEmpty(se.BarCodeFlag))
                    {
                        // BarCodeFlag chooses between two clauses and binds nothing. "1" keeps
                        // only rows that have a barcode, and any other non-empty value keeps only
                        // rows without one. An empty or null flag adds no barcode condition.
                        if ("1" == se.BarCodeFlag)
                        {
                            sbSql.Append(" AND LENGTH(TP_PM_GroutingDailyDetail.BarCode) > 0");
                        }
                        else
                        {
                            sbSql.Append(" AND (TP_PM_GroutingDailyDetail.BarCode IS NULL OR LENGTH(TP_PM_GroutingDailyDetail.BarCode) = 0)");
                        }
                    }

                    if (se.DeliverTimeBegin.HasValue)
                    {
                        // The delivery, scrap and creation-time ranges below work like the
                        // grouting dates: each bound is inclusive and optional. CreateTime is the
                        // column the report shows as GCTime.
                        sbSql.Append(" AND TP_PM_GroutingDailyDetail.DeliverTime >= :DeliverTimeBegin");
                        parameterList.Add(new OracleParameter(":DeliverTimeBegin", OracleDbType.Date, se.DeliverTimeBegin.Value, ParameterDirection.Input));
                    }
                    if (se.DeliverTimeEnd.HasValue)
                    {
                        sbSql.Append(" AND TP_PM_GroutingDailyDetail.DeliverTime <= :DeliverTimeEnd");
                        parameterList.Add(new OracleParameter(":DeliverTimeEnd", OracleDbType.Date, se.DeliverTimeEnd.Value, ParameterDirection.Input));
                    }

                    if (!string.IsNullOrEmpty(se.DeliverFlag))
                    {
                        sbSql.Append(" AND TP_PM_GroutingDailyDetail.DeliverFlag = :DeliverFlag");
                        parameterList.Add(new OracleParameter(":DeliverFlag", OracleDbType.Char, se.DeliverFlag, ParameterDirection.Input));
                    }

                    if (se.ScrapTimeBegin.HasValue)
                    {
                        sbSql.Append(" AND TP_PM_GroutingDailyDetail.ScrapTime >= :ScrapTimeBegin");
                        parameterList.Add(new OracleParameter(":ScrapTimeBegin", OracleDbType.Date, se.ScrapTimeBegin.Value, ParameterDirection.Input));
                    }

                    if (se.ScrapTimeEnd.HasValue)
                    {
                        sbSql.Append(" AND TP_PM_GroutingDailyDetail.ScrapTime <= :ScrapTimeEnd");
                        parameterList.Add(new OracleParameter(":ScrapTimeEnd", OracleDbType.Date, se.ScrapTimeEnd.Value, ParameterDirection.Input));
                    }

                    if (se.GCTimeBegin.HasValue)
                    {
                        sbSql.Append(" AND TP_PM_GroutingDailyDetail.CreateTime >= :GCTimeBegin");
                        parameterList.Add(new OracleParameter(":GCTimeBegin", OracleDbType.Date, se.GCTimeBegin.Value, ParameterDirection.Input));
                    }

                    if (se.GCTimeEnd.HasValue)
                    {
                        sbSql.Append(" AND TP_PM_GroutingDailyDetail.CreateTime <= :GCTimeEnd");
                        parameterList.Add(new OracleParameter(":GCTimeEnd", OracleDbType.Date, se.GCTimeEnd.Value, ParameterDirection.Input));
                    }
                }

                // Always appended, even when se is null. A row is kept only if the user has a
                // purview row of type 5 whose PurviewID is either -1, which this clause treats as
                // every grouting line, or the row's own grouting line. A user with no such row
                // gets NoData.
                sbSql.Append("    AND exists (Select 1  from TP_MST_UserPurview up " +
                            "where up.PurviewType= 5 and up.UserID = :UserID " +
                            "and (up.PurviewID = -1 or up.PurviewID= TP_PM_GroutingDailyDetail.GroutingLineID))");

                // Added after every filter parameter because :UserID is the last placeholder in
                // the text before ORDER BY.
                parameterList.Add(new OracleParameter(":UserID", OracleDbType.NVarchar2, user.UserID, ParameterDirection.Input));

                // Newest grouting date first, then line code, batch number and mould code in
                // ascending order within each date.
                sbSql.Append(" order by TP_PM_GroutingDailyDetail.GroutingDate desc, ");
                sbSql.Append("          TP_PM_GroutingDailyDetail.GroutingLineCode, ");
                sbSql.Append("          TP_PM_GroutingDailyDetail.GroutingBatchNo, ");
                sbSql.Append("          TP_PM_GroutingDailyDetail.GroutingMouldCode");

                DataTable dt = conn.GetSqlResultToDt(sbSql.ToString(), parameterList.ToArray());

                ServiceResultEntity result = new ServiceResultEntity();
                // Only a null table or zero rows gives NoData; otherwise the table is added to a
                // new DataSet as its only table.
                if (null == dt || dt.Rows.Count == 0)
                {
                    result.Status = ServiceResultStatus.NoData;
                }
                else
                {
                    result.Data = new DataSet();
                    result.Data.Tables.Add(dt);
                }
                return result;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (conn != null && conn.ConnState == ConnectionState.Open)
                {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Returns the base query for RPT010101: grouting daily detail rows with Valueflag 1 for
        /// one account, together with their line, mould type, goods, glaze, goods type, mould
        /// status, creator, no-grouting reason and logo. It ends with "Where 1=1 and ..." and a
        /// trailing space, so callers can append "AND ..." clauses straight onto it.
        /// </summary>
        private static string GetRPT010101SSQL()
        {
            // The line, mould type, goods, glaze dictionary, goods type and mould status joins are
            // inner, so a detail row missing any of them is not reported. Creator, reason and logo
            // are left joins, and their columns simply come back empty. TP_MST_DataDictionary
            // appears twice, with the alias b for the reason lookup, which is why filters refer to
            // b.dictionaryvalue. LogoCodeName is built the same way as in GetRPT010103SSQL,
            // dropping an empty "[]".
            String strsql = @"select
       TP_PM_GroutingDailyDetail.GroutingDate,
       TP_PM_GroutingDailyDetail.GroutingBatchNo,
       TP_PM_GroutingDailyDetail.GroutingLineCode,
       TP_MST_GMouldType.Gmouldtypename,
       TP_MST_GOODSTYPE.GOODSTYPENAME,
       TP_PM_GroutingDailyDetail.GoodsCode,
       TP_MST_GOODS.GOODSSPECIFICATION,
       TP_PM_GroutingDailyDetail.GroutingMouldCode,
       TP_MST_DataDictionary.DICTIONARYVALUE,
       TP_PM_GroutingDailyDetail.Groutingcount,
       TP_PM_GroutingDailyDetail.Barcode,
       tp_mst_user.UserCode CreateUserCode,
       tp_mst_user.username CreateUserName,
       TP_PM_GroutingDailyDetail.UserCode,
       TP_PM_GroutingDailyDetail.SCRAPFLAG,
       TP_PM_GroutingDailyDetail.GoodsName,
       TP_PM_GroutingDailyDetail.GROUTINGFLAG,
       TP_PM_GroutingDailyDetail.GMOULDSTATUS,
       TP_PM_GroutingDailyDetail.DeliverTime,
       TP_PM_GroutingDailyDetail.DeliverFlag,
       tp_sys_gmouldstatus.gmouldstatusname,
       b.dictionaryvalue AS NoGroutingRreason,
       TP_PM_GroutingDailyDetail.SCRAPTIME,
       TP_PM_GroutingDailyDetail.CreateTime GCTime,
       replace((TP_MST_Logo.Logoname||'['||TP_MST_Logo.Logocode||']'),'[]','')  as LogoCodeName
 from TP_PM_GroutingDailyDetail
 inner join TP_PC_GroutingLine on TP_PC_GroutingLine.GroutingLineID=TP_PM_GroutingDailyDetail.GroutingLineID
 inner join TP_MST_GMouldType on TP_MST_GMouldType.GMOULDTYPEID=TP_PC_GroutingLine.GMOULDTYPEID
 inner join TP_MST_Goods on TP_MST_Goods.Goodsid=TP_PM_GroutingDailyDetail.GoodsID
 inner join TP_MST_DataDictionary on TP_MST_DataDictionary.Dictionaryid=TP_MST_Goods.Glazetypeid
 inner join TP_MST_GOODSTYPE on TP_MST_GOODSTYPE.GOODSTYPEID=TP_MST_Goods.Goodstypeid
 inner join tp_sys_gmouldstatus on TP_PM_GroutingDailyDetail.gmouldstatus = tp_sys_gmouldstatus.gmouldstatusid
 left join tp_mst_user on TP_PM_GroutingDailyDetail.CreateUserID=tp_mst_user.userid
 left join TP_MST_DataDictionary b on TP_PM_GroutingDailyDetail.NoGroutingRreason=b.DictionaryID
 left join TP_MST_logo  on TP_PM_GroutingDailyDetail.logoid=TP_MST_logo.logoid
 Where 1=1 and TP_PM_GroutingDailyDetail.Valueflag=1 and TP_PM_GroutingDailyDetail.AccountID=:AccountID ";

            return strsql;
        }

        /// <summary>
        /// 统计半成品详细报表
        /// </summary>
        /// <param name="se"></param>
        /// <returns></returns>
        public static ServiceResultEntity GetRPT010102SData(SUserInfo user, RPT010102_SE se)
        {
            // Passes every search field of se unchanged to PRO_RPT_GetSemiTestDetail, which does
            // the filtering, so se must not be null here. Unlike the reports that build SQL text,
            // empty fields are sent as they are instead of being skipped.
            IDBConnection conn = null;
            try
            {
                conn = ClsDbFactory.CreateDBConnection(DataBaseType.Oracle,
                       DataManager.ConnectionString);

                //执行存储过程获取数据集
                OracleParameter[] para = new OracleParameter[10];
                para[0] = new OracleParameter("in_goodsID", OracleDbType.Varchar2, se.GoodsIDS, ParameterDirection.Input);
                para[1] = new OracleParameter("in_testUserID", OracleDbType.Varchar2, se.TestUserIDS, ParameterDirection.Input);
                para[2] = new OracleParameter("in_groutingUserID", OracleDbType.Varchar2, se.GroutingUserIDS, ParameterDirection.Input);
                para[3] = new OracleParameter("in_goodsTypeID", OracleDbType.Varchar2, se.GoodsTypeIDS, ParameterDirection.Input);
                para[4] = new OracleParameter("in_semiTestTypeID", OracleDbType.Varchar2, se.semiTestTypeID, ParameterDirection.Input);
                para[5] = new OracleParameter("in_remarks", OracleDbType.Varchar2, se.Remarks, ParameterDirection.Input);
                // The semi-test date bounds are bound as Varchar2 and sent unchanged, so their
                // format has to match what the procedure expects.
                para[6] = new OracleParameter("in_semiTestDateStart", OracleDbType.Varchar2, se.SemiTestDateStart, ParameterDirection.Input);
                para[7] = new OracleParameter("in_semiTestDateEnd", OracleDbType.Varchar2, se.SemiTestDateEnd, ParameterDirection.Input);
                para[8] = new OracleParameter("in_accountID", OracleDbType.Int32, user.AccountID, ParameterDirection.Input);
                para[9] = new OracleParameter("out_result", OracleDbType.RefCursor, ParameterDirection.Output);

                DataSet ds = conn.ExecStoredProcedure("PRO_RPT_GetSemiTestDetail", para);
                ServiceResultEntity result = new ServiceResultEntity();
                // NoData here comes only from a null DataSet or one with no tables. A returned
                // table with zero rows still goes back as Data, unlike GetRPT020101SData, which
                // also checks the first table's rows.
                if (null == ds || ds.Tables.Count == 0)
                {
                    result.Status = ServiceResultStatus.NoData;
                }
                else
                {
                    result.Data = new DataSet();
                    result.Data = ds;
                }
                return result;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (conn != null && conn.ConnState == ConnectionState.Open)
                {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Builds the RPT010103 production data report the same way as GetRPT010101SData: it takes
        /// the base text from GetRPT010103SSQL, then adds an AND clause and its parameter for each
        /// filled field of se, keeping placeholder order. Rows come back ordered by creation time
        /// as the only table of a new DataSet, or with NoData status.
        /// </summary>
        public static ServiceResultEntity GetRPT010103SData(SUserInfo user, RPT010103_SE se)
        {
            IDBConnection conn = null;
            try
            {
                conn = ClsDbFactory.CreateDBConnection(DataBaseType.Oracle,
                       DataManager.ConnectionString);

                List<OracleParameter> parameterList = new List<OracleParameter>();
                StringBuilder sbSql = new StringBuilder(GetRPT010103SSQL());

                parameterList.Add(new OracleParameter(":AccountID", OracleDbType.Int32, user.AccountID, ParameterDirection.Input));

                if (null != se)
                {
                    if (!string.IsNullOrEmpty(se.GroutingLineIDS))
                    {
                        sbSql.Append(" and instr(','||:GroutingLineIDS||',',','||pd.GroutingLineID||',')>0 ");
                        parameterList.Add(new OracleParameter(":GroutingLineIDS", OracleDbType.NVarchar2, se.GroutingLineIDS, ParameterDirection.Input));
                    }

                    if (!string.IsNullOrEmpty(se.GMouldTypeIDS))
                    {
                        // The mould type compared here comes from the production row through gt.
                        sbSql.Append(" AND instr(','||:GMouldTypeIDS||',',','||gt.GMouldTypeID||',')>0 ");
                        parameterList.Add(new OracleParameter(":GMouldTypeIDS", OracleDbType.NVarchar2, se.GMouldTypeIDS, ParameterDirection.Input));
                    }

                    if (se.CreateTimeBegin.HasValue)
                    {
                        // Both creation-time bounds are inclusive and can be used on their own.
                        sbSql.Append(" AND pd.CreateTime >= :CreateTimeBegin ");
                        parameterList.Add(new OracleParameter(":CreateTimeBegin", OracleDbType.Date, se.CreateTimeBegin.Value, ParameterDirection.Input));
                    }

                    if (se.CreateTimeEnd.HasValue)
                    {
                        sbSql.Append(" AND pd.CreateTime <= :CreateTimeEnd ");
                        parameterList.Add(new OracleParameter(":CreateTimeEnd", OracleDbType.Date, se.CreateTimeEnd.Value, ParameterDirection.Input));
                    }

                    if (!string.IsNullOrEmpty(se.GroutingMouldCode))
                    {
                        sbSql.Append(" AND INSTR(pd.GroutingMouldCode,:GroutingMouldCode) > 0 ");
                        parameterList.Add(new OracleParameter(":GroutingMouldCode", OracleDbType.NVarchar2, se.GroutingMouldCode, ParameterDirection.Input));
                    }

                    if (!string.IsNullOrEmpty(se.GoodsTypeIDS))
                    {
                        // Prefix match on the goods type code, as in the RPT010101 report: "01"
                        // matches "0102" but not "1001".
                        sbSql.Append("AND instr(gdt.GoodsTypeCode,:GoodsTypeIDS)=1 ");
                        parameterList.Add(new OracleParameter(":GoodsTypeIDS", OracleDbType.NVarchar2, se.GoodsTypeIDS, ParameterDirection.Input));
                    }

                    if (!string.IsNullOrEmpty(se.GoodsIDS))
                    {
                        sbSql.Append(" and instr(','||:GoodsIDS||',',','||pd.goodsid||',')>0");
                        parameterList.Add(new OracleParameter(":GoodsIDS", OracleDbType.NVarchar2, se.GoodsIDS, ParameterDirection.Input));
                    }

                    if (!string.IsNullOrEmpty(se.Remarks))
                    {
                        sbSql.Append(" AND INSTR(pd.Remarks, :Remarks) > 0");
                        parameterList.Add(new OracleParameter(":Remarks", OracleDbType.NVarchar2, se.Remarks, ParameterDirection.Input));
                    }

                    if (!string.IsNullOrEmpty(se.GroutingUserCode))
                    {
                        // GroutingUserCode is a comma-separated list of codes, matched exactly:
                        // "U1,U2" matches code "U2" but not "U12".
                        sbSql.Append(" AND INSTR( ','||:GroutingUserCode||',',','||pd.GroutingUserCode||',') > 0");
                        parameterList.Add(new OracleParameter(":GroutingUserCode", OracleDbType.NVarchar2, se.GroutingUserCode, ParameterDirection.Input));
                    }

                    if (!string.IsNullOrEmpty(se.BarCode))
                    {
                        // Substring match on the barcode, so a partial code finds every barcode
                        // that contains it.
                        sbSql.Append(" AND INSTR(pd.BarCode,:BarCode) > 0");
                        parameterList.Add(new OracleParameter(":BarCode", OracleDbType.NVarchar2, se.BarCode, ParameterDirection.Input));
                    }

                    // A flag of 1 keeps only rows whose production user code differs from the
                    // grouting user code. Under SQL null rules, a row where either code is null is
                    // dropped too. Any other value adds no condition.
                    if (se.ProdUserIsGroutingUserFlag == 1)
                    {
                        sbSql.Append(" and pd.usercode<>pd.GroutingUserCode");
                    }
                }

                // Oldest creation time first, then line code and mould code.
                sbSql.Append(" ORDER BY pd.CreateTime, pd.GroutingLineCode, pd.GroutingMouldCode");

                DataTable dt = conn.GetSqlResultToDt(sbSql.ToString(), parameterList.ToArray());

                ServiceResultEntity result = new ServiceResultEntity();
                // Same NoData rule as the RPT010101 report: a null table or zero rows.
                if (null == dt || dt.Rows.Count == 0)
                {
                    result.Status = ServiceResultStatus.NoData;
                }
                else
                {
                    result.Data = new DataSet();
                    result.Data.Tables.Add(dt);
                }
                return result;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (conn != null && conn.ConnState == ConnectionState.Open)
                {
                    conn.Close();
                }
            }
        }
    }
}
