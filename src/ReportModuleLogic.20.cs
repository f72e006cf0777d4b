/*
 * Runs two Oracle reports on semi-check rework records, both limited to the caller's account.
 * GetRPT080108IData asks GetRPT080108ISQL for a base query plus optional filters, then runs it and
 * wraps the table in a DataSet or returns a NoData status. The builder adds each bind parameter to
 * the caller's shared list right after the SQL fragment that uses it, so the text and the list
 * grow in step. GetSemiReworkDayCount counts the current user's rework records for one day per
 * product and adds a grand-total row. Each call opens its own connection and closes it in its
 * finally block.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using Brisalin.LANLEVO.PRD.Basics.BaseResources.Constant;
using Brisalin.LANLEVO.PRD.Basics.DataAccess;
using Oracle.DataAccess.Client;
using Brisalin.LANLEVO.PRD.Service.DataModels;
using Brisalin.LANLEVO.PRD.WCF.DataModels;


namespace Brisalin.LANLEVO.PRD.Service.ReportModuleLogic
{
    public partial class ReportModuleLogic
    {
        /// <summary>
        /// 半检返修统计
        /// </summary>
        public static ServiceResultEntity GetRPT080108IData(SUserInfo user, SemiCheckEntity se)
        {
            // Declared outside the try so the finally block can reach it; it stays null if
            // creating the connection throws.
            IDBConnection vSourceDB = null;
            try
            {
                //连接服务器
                vSourceDB = ClsDbFactory.CreateDBConnection(DataBaseType.Oracle, DataManager.ConnectionString);
                // The list starts empty and is filled by GetRPT080108ISQL through ref, so it must
                // exist before the SQL text is built and be passed whole to the query call.
                List<OracleParameter> listParam = new List<OracleParameter>();
                StringBuilder strVar = new StringBuilder(GetRPT080108ISQL(user, se, ref listParam));

                //执行
                DataTable dt = vSourceDB.GetSqlResultToDt(strVar.ToString(), listParam.ToArray());

                //返回
                ServiceResultEntity reEntity = new ServiceResultEntity();
                // A null or empty table gives a result whose Status is NoData and whose Data is
                // not assigned here, so callers must check Status before reading Data.
                if (dt == null || dt.Rows.Count == 0)
                {
                    reEntity.Status = ServiceResultStatus.NoData;
                    return reEntity;
                }

                //正常返回
                reEntity.Data = new DataSet();
                // The query table becomes the only table in the DataSet, at index 0.
                reEntity.Data.Tables.Add(dt);

                return reEntity;
            }
            catch (Exception sErr)
            {
                // Any failure goes on to the caller; the finally block below still runs first.
                throw sErr;
            }
            finally
            {
                // The connection is closed only when it was created and is still open, so a
                // failure while connecting does not cause a second error here.
                if (vSourceDB != null && vSourceDB.ConnState == ConnectionState.Open)
                {
                    vSourceDB.Close();
                }
            }
        }
        /// <summary>
        /// 半检返修统计
        /// </summary>
        private static string GetRPT080108ISQL(SUserInfo user, SemiCheckEntity se, ref List<OracleParameter> parameters)
        {
            // AccountID is always bound, and bound first, so every result is limited to the user's
            // account whatever optional filters follow.
            parameters.Add(new OracleParameter(":AccountID", OracleDbType.Int32, user.AccountID, ParameterDirection.Input));
            // The join to the defect table gives one row per defect, so a rework with three
            // defects shows up three times. gt2 is the goods type in the same account whose code
            // equals the first six characters of the product's type code. inp and inpp give the
            // barcode's current procedure. Because srd.VALUEFLAG is tested in WHERE, a rework with
            // no defect row gets NULL there and is dropped even though the join is a LEFT JOIN.
            string sql = @"
                                SELECT
	                                sr.SEMIREWORKID ,--AS SEMIREWORKID,
                                    p.PROCEDURECODE ,--AS 完成工序编码,
	                                p.PROCEDURENAME ,--AS 完成工序,
	                                sr.PROCEDURETIME ,--AS 完成时间,
	                                sr.USERCODE ,--完成工号,
	                                gt2.GOODSTYPENAME AS GOODSTYPENAME2,--AS 产品二级类别,
	                                gt.GOODSTYPENAME ,--AS 产品类别,
	                                g.GOODSCODE ,--AS 产品编码,
	                                g.GOODSNAME,--AS 产品名称,
	                                sr.BARCODE ,--AS 产品条码,
	                                sr.SEMIREWORKUSERCODE ,--AS 半检工号,
	                                sr.SEMIREWORKTIME ,--AS 半检时间,
	                                pr.PROCEDURECODE AS REWORKPCODE,--AS 返修工序编码,
	                                pr.PROCEDURENAME AS REWORKPNAME,--AS 返修工序,
	                                sr.BACKOUTFLAG ,--AS 撤销标识,
	                                sr.BACKOUTUSERCODE ,--AS 撤销工号,
	                                sr.BACKOUTTIME ,--AS 撤销时间,
	                                sr.GROUTINGUSERCODE ,--AS 成型工号,
	                                sr.GROUTINGLINECODE ,--AS 成型线编码,
	                                sr.GROUTINGMOULDCODE ,--AS 模具编号,
	                                sr.GROUTINGDATE ,--AS 注浆时间,
	                                gd.DELIVERTIME ,--AS 交坯时间,
	                                l.LOGONAME ,--AS 商标,
	                                srd.DEFECTCODE ,--AS 缺陷编码,
	                                srd.DEFECTNAME ,--AS 缺陷名称,
	                                srd.DEFECTPOSITIONCODE ,--AS 位置编码,
	                                srd.DEFECTPOSITIONNAME ,--AS 缺陷位置,
	                                pd.PROCEDURECODE AS DEFECTPCODE,--AS 责任工序编码,
	                                pd.PROCEDURENAME AS DEFECTPNAME,--AS 责任工序,
	                                srd.DEFECTUSERCODE ,--AS 责任工号,
	                                inpp.PROCEDURENAME CurrPROCEDURENAME --AS 当前工序 
                                FROM
	                                TP_PM_SEMIREWORK sr
	                                LEFT JOIN TP_PM_SEMIREWORKDEFECT srd ON sr.SEMIREWORKID = srd.SEMIREWORKID
	                                LEFT JOIN TP_PC_PROCEDURE p ON p.PROCEDUREID = sr.PROCEDUREID
	                                LEFT JOIN TP_PC_PROCEDURE pr ON pr.PROCEDUREID = sr.REWORKPROCEDUREID
	                                LEFT JOIN TP_PC_PROCEDURE pd ON pd.PROCEDUREID = srd.DEFECTPROCEDUREID
	                                LEFT JOIN TP_MST_GOODS g ON sr.GOODSID = g.GOODSID
	                                LEFT JOIN TP_MST_GOODSTYPE gt ON g.GOODSTYPEID = gt.GOODSTYPEID
	                                LEFT JOIN TP_MST_GOODSTYPE gt2 ON gt2.ACCOUNTID = gt.ACCOUNTID 
	                                AND gt2.GOODSTYPECODE = substr( gt.GOODSTYPECODE, 1, 6 )
	                                LEFT JOIN TP_PM_GROUTINGDAILYDETAIL gd ON gd.GROUTINGDAILYDETAILID = sr.GROUTINGDAILYDETAILID
	                                LEFT JOIN TP_MST_LOGO l ON gd.LOGOID = l.LOGOID
	                                LEFT JOIN TP_PM_INPRODUCTION inp ON inp.BARCODE = sr.BARCODE
	                                LEFT JOIN TP_PC_PROCEDURE inpp ON inp.PROCEDUREID = inpp.PROCEDUREID 
                                WHERE 
	                                sr.VALUEFLAG = '1' 
	                                AND srd.VALUEFLAG = '1'  
                                    AND sr.AccountID=:AccountID
                                ";
            // Each optional filter is added only when its value is set; a null or empty string
            // means that condition is left out entirely.
            if (!string.IsNullOrEmpty(se.CProcedureIDS))
            {
                // The list filter wraps both the bound list and the column value in commas, so an
                // id matches only as a whole item: with list "3,12", id 12 matches but 1 does not.
                sql += " AND instr(','||:CProcedureIDS||',',','||p.PROCEDUREID||',')>0 ";
                parameters.Add(new OracleParameter(":CProcedureIDS", OracleDbType.NVarchar2, se.CProcedureIDS, ParameterDirection.Input));
            }
            //完成时间    
            if (se.CDateTimeStart != null)
            {
                // The bounds are inclusive and are compared with full date and time, so an end
                // value at midnight leaves out anything later that same day.
                sql += " AND sr.ProcedureTime >= :CDateTimeStart ";
                parameters.Add(new OracleParameter(":CDateTimeStart", OracleDbType.Date, se.CDateTimeStart, ParameterDirection.Input));
            }
            //完成时间    
            if (se.CDateTimeEnd != null)
            {
                sql += " AND sr.ProcedureTime <= :CDateTimeEnd ";
                parameters.Add(new OracleParameter(":CDateTimeEnd", OracleDbType.Date, se.CDateTimeEnd, ParameterDirection.Input));
            }
            if (!string.IsNullOrEmpty(se.CUserCode))
            {
                // Whole-item match against a comma-separated list of completion user codes, the
                // same pattern as the procedure list above.
                sql += "  AND instr(','||:UserCode||',' , ','||sr.UserCode||',')>0";
                parameters.Add(new OracleParameter(":UserCode", OracleDbType.NVarchar2, se.CUserCode, ParameterDirection.Input));
            }
            //产品类别
            if (!string.IsNullOrEmpty(se.GoodsTypeCode))
            {
                // instr(...)=1 is a prefix test: a filter of "0101" keeps type codes "0101" and
                // "010105" but not "020101", so subtypes are included.
                sql += " AND instr(gt.GoodsTypeCode,:GoodsTypeCode)=1 ";
                parameters.Add(new OracleParameter(":GoodsTypeCode", OracleDbType.NVarchar2, se.GoodsTypeCode, ParameterDirection.Input));
            }
            //产品编码
            if (!string.IsNullOrEmpty(se.GoodsCode))
            {
                // Substring match anywhere in the goods code, so "12" matches both "12" and
                // "A120".
                sql += "  AND instr(g.GoodsCode,:GoodsCode)>0";
                parameters.Add(new OracleParameter(":GoodsCode", OracleDbType.NVarchar2, se.GoodsCode, ParameterDirection.Input));
            }

            //成型工号
            if (!string.IsNullOrEmpty(se.GroutingUserCode))
            {

                // Whole-item match against a list of forming user codes.
                sql += "  AND instr(','||:GroutingUserCode||',' , ','||sr.GroutingUserCode||',')>0";
                parameters.Add(new OracleParameter(":GroutingUserCode", OracleDbType.NVarchar2, se.GroutingUserCode, ParameterDirection.Input));
            }
            //注浆日期
            if (se.GroutingDateTimeStart != null)
            {
                // Inclusive lower bound on the grouting date stored on the rework record itself.
                sql += " AND sr.GroutingDate >= :GroutingDateTimeStart ";
                parameters.Add(new OracleParameter(":GroutingDateTimeStart", OracleDbType.Date, se.GroutingDateTimeStart, ParameterDirection.Input));
            }
            if (se.GroutingDateTimeEnd != null)
            {
                sql += " AND sr.GroutingDate <= :GroutingDateTimeEnd ";
                parameters.Add(new OracleParameter(":GroutingDateTimeEnd", OracleDbType.Date, se.GroutingDateTimeEnd, ParameterDirection.Input));
            }
            //交坯时间
            if (se.DeliveryDateTimeStart != null)
            {
                // gd comes from a LEFT JOIN, so rows without a daily-detail record have NULL
                // DeliverTime and are dropped whenever either delivery bound is set.
                sql += " AND gd.DeliverTime >= :DeliveryDateTimeStart ";
                parameters.Add(new OracleParameter(":DeliveryDateTimeStart", OracleDbType.Date, se.DeliveryDateTimeStart, ParameterDirection.Input));
            }
            if (se.DeliveryDateTimeEnd != null)
            {
                sql += " AND gd.DeliverTime <= :DeliveryDateTimeEnd ";
                parameters.Add(new OracleParameter(":DeliveryDateTimeEnd", OracleDbType.Date, se.DeliveryDateTimeEnd, ParameterDirection.Input));
            }

            //类型
            if (!string.IsNullOrEmpty(se.SemiCheckType))
            {
                // Whole-item match against a list of semi-check types.
                sql += " AND instr(','||:SemiCheckType||',',','||sr.SemiCheckType||',')>0 ";
                parameters.Add(new OracleParameter(":SemiCheckType", OracleDbType.NVarchar2, se.SemiCheckType, ParameterDirection.Input));
            }
            //半检日期
            if (se.SemiCheckDateTimeStart != null)
            {
                // Filters on the semi-check time, which is separate from the completion time
                // filtered above.
                sql += " AND sr.SEMIREWORKTIME >= :SemiCheckDateTimeStart ";
                parameters.Add(new OracleParameter(":SemiCheckDateTimeStart", OracleDbType.Date, se.SemiCheckDateTimeStart, ParameterDirection.Input));
            }
            if (se.SemiCheckDateTimeEnd != null)
            {
                sql += " AND sr.SEMIREWORKTIME <= :SemiCheckDateTimeEnd ";
                parameters.Add(new OracleParameter(":SemiCheckDateTimeEnd", OracleDbType.Date, se.SemiCheckDateTimeEnd, ParameterDirection.Input));
            }
            //半检工号
            if (!string.IsNullOrEmpty(se.SemiCheckUserCode))
            {
                // Whole-item match against a list of semi-check user codes.
                sql += "  AND instr(','||:SemiCheckUserCode||',' , ','||sr.SEMIREWORKUSERCODE||',')>0";
                parameters.Add(new OracleParameter(":SemiCheckUserCode", OracleDbType.NVarchar2, se.SemiCheckUserCode, ParameterDirection.Input));
            }
            //返修工序
            if (!string.IsNullOrEmpty(se.RProcedureIDS))
            {
                // pr is the rework procedure join, so these ids are tested against
                // REWORKPROCEDUREID, not the completion procedure.
                sql += " AND instr(','||:RProcedureIDS||',',','||pr.PROCEDUREID||',')>0 ";
                parameters.Add(new OracleParameter(":RProcedureIDS", OracleDbType.NVarchar2, se.RProcedureIDS, ParameterDirection.Input));
            }

            //返修工号
            if (!string.IsNullOrEmpty(se.ReworkUserCode))
            {
                // Substring match on the rework user code, unlike the whole-item list tests used
                // for the other user codes.
                sql += "  AND instr(sr.ReworkUserCode,:ReworkUserCode)>0";
                parameters.Add(new OracleParameter(":ReworkUserCode", OracleDbType.NVarchar2, se.ReworkUserCode, ParameterDirection.Input));
            }

            //是否撤销
            if (!string.IsNullOrEmpty(se.BackOutFlag))
            {
                // Whole-item match, so a value of "0,1" keeps both flag values while "1" keeps
                // only flag 1.
                sql += " AND instr(','||:BackOutFlag||',',','||sr.BackOutFlag||',')>0 ";
                parameters.Add(new OracleParameter(":BackOutFlag", OracleDbType.NVarchar2, se.BackOutFlag, ParameterDirection.Input));
            }
            //撤销日期
            if (se.BackOutTimeStart != null)
            {
                // Inclusive bounds on the backout time; rows with no backout time are dropped once
                // either bound is set.
                sql += " AND sr.BackOutTime >= :BackOutTimeStart ";
                parameters.Add(new OracleParameter(":BackOutTimeStart", OracleDbType.Date, se.BackOutTimeStart, ParameterDirection.Input));
            }
            if (se.BackOutTimeEnd != null)
            {
                sql += " AND sr.BackOutTime <= :BackOutTimeEnd ";
                parameters.Add(new OracleParameter(":BackOutTimeEnd", OracleDbType.Date, se.BackOutTimeEnd, ParameterDirection.Input));
            }
            //撤销工号
            if (!string.IsNullOrEmpty(se.BackOutUserCode))
            {
                // Whole-item match against a list of backout user codes.
                sql += "  AND instr(','||:BackOutUserCode||',' , ','||sr.BackOutUserCode||',')>0";
                parameters.Add(new OracleParameter(":BackOutUserCode", OracleDbType.NVarchar2, se.BackOutUserCode, ParameterDirection.Input));
            }
            //条码
            if (!string.IsNullOrEmpty(se.BarCode))
            {
                // Substring match, so part of a barcode is enough to find it.
                sql += "  AND instr(sr.BarCode,:BarCode)>0";
                parameters.Add(new OracleParameter(":BarCode", OracleDbType.NVarchar2, se.BarCode, ParameterDirection.Input));
            }
            //缺陷代码
            if (!string.IsNullOrEmpty(se.DefectCode))
            {
                // Substring match on the defect code of each defect row, so only the matching
                // defect rows of a rework remain.
                sql += "  AND instr(srd.DefectCode,:DefectCode)>0";
                parameters.Add(new OracleParameter(":DefectCode", OracleDbType.NVarchar2, se.DefectCode, ParameterDirection.Input));
            }
            //缺陷位置
            if (!string.IsNullOrEmpty(se.DefectPositionIDS))
            {
                // Compares against the defect position id, which is not among the selected
                // columns, as a whole-item list test.
                sql += " AND instr(','||:DefectPositionIDS||',',','||srd.DefectPositionID||',')>0 ";
                parameters.Add(new OracleParameter(":DefectPositionIDS", OracleDbType.NVarchar2, se.DefectPositionIDS, ParameterDirection.Input));
            }
            //责任工序
            if (!string.IsNullOrEmpty(se.DefectProcedureIDS))
            {
                // pd is the responsible-procedure join, based on the defect row's
                // DEFECTPROCEDUREID.
                sql += " AND instr(','||:DefectProcedureIDS||',',','||pd.PROCEDUREID||',')>0 ";
                parameters.Add(new OracleParameter(":DefectProcedureIDS", OracleDbType.NVarchar2, se.DefectProcedureIDS, ParameterDirection.Input));
            }
            //责任工号
            if (!string.IsNullOrEmpty(se.DefectUser))
            {
                // Substring match on the responsible user code of the defect row.
                sql += "  AND instr(srd.DEFECTUSERCODE,:DefectUser)>0";
                parameters.Add(new OracleParameter(":DefectUser", OracleDbType.NVarchar2, se.DefectUser, ParameterDirection.Input));
            }
            // By now the list holds one parameter for each placeholder in the returned text, in
            // the order they appear.
            return sql;
        }
        /// <summary>
        /// 半检工日结统计
        /// </summary>
        public static ServiceResultEntity GetSemiReworkDayCount(SUserInfo user, String dateStr)
        {
            // Same connect, run and close pattern as the list report above.
            IDBConnection vSourceDB = null;
            try
            {
                //连接服务器
                vSourceDB = ClsDbFactory.CreateDBConnection(DataBaseType.Oracle, DataManager.ConnectionString);
                //执行
                String sql = @"
                    SELECT
	                    nvl(sr.SEMIREWORKUSERCODE,'--') SEMIREWORKUSERCODE,--AS 半检工号,
	                    nvl( g.GOODSCODE, '合计' ) GOODSCODE,--AS 产品编码,
	                    nvl(g.GOODSNAME,'--') GOODSNAME,--AS 产口名称,
	                    to_char(count( sr.SEMIREWORKID )) GOODSCOUNT --AS 返修数量
                    FROM
	                    TP_PM_SEMIREWORK sr
	                    LEFT JOIN TP_MST_GOODS g ON sr.GOODSID = g.GOODSID
                    WHERE
	                    sr.VALUEFLAG = '1' 
                        AND sr.ACCOUNTID = :AccountID
	                    AND sr.SEMIREWORKUSERCODE = :UserCode 
	                    AND to_date(to_char(sr.CREATETIME,'yyyy-mm-dd'),'yyyy-mm-dd') = to_date(:DateStr,'yyyy-mm-dd')
                    GROUP BY
	                    grouping sets ( ( sr.SEMIREWORKUSERCODE, g.GOODSCODE, g.GOODSNAME ), ( ) )
                ";
                // The query above keeps only the current user's records created on the given day,
                // cutting CREATETIME down to its date. grouping sets yields one row per user,
                // goods code and goods name, plus one grand-total row in which all three are NULL,
                // which nvl shows as '--', '合计' and '--'. With three records of goods A and two of
                // goods B, the rows are A 3, B 2 and a total of 5. to_char makes the count a text
                // column.
                List<OracleParameter> listParam = new List<OracleParameter>();
                listParam.Add(new OracleParameter(":AccountID", OracleDbType.Int32, user.AccountID, ParameterDirection.Input));
                // The user code comes from the logged-in user, not from a method argument, so a
                // caller can only count its own records.
                listParam.Add(new OracleParameter(":UserCode", OracleDbType.NVarchar2, user.UserCode, ParameterDirection.Input));
                // dateStr is bound as text and parsed by to_date with the yyyy-mm-dd mask; text in
                // any other shape makes Oracle raise an error, which goes on to the caller.
                listParam.Add(new OracleParameter(":DateStr", OracleDbType.NVarchar2, dateStr, ParameterDirection.Input));
                DataTable dt = vSourceDB.GetSqlResultToDt(sql, listParam.ToArray());

                //返回
                ServiceResultEntity reEntity = new ServiceResultEntity();
                //正常返回
                reEntity.Data = new DataSet();
                // Unlike the list report, an empty result is still returned as a table. With no
                // matching rows it has no rows: Oracle gives no grand-total row over no rows.
                reEntity.Data.Tables.Add(dt);
                // Data is always set here, even when the table has no rows, so callers read the
                // row count instead of a NoData status.
                return reEntity;
            }
            catch (Exception sErr)
            {
                // Errors from connecting, parsing the date or running the query go on to the
                // caller after the finally block.
                throw sErr;
            }
            finally
            {
                // Closes the connection only if it was created and is still open.
                if (vSourceDB != null && vSourceDB.ConnState == ConnectionState.Open)
                {
                    vSourceDB.Close();
                }
            }
        }
    }
}
