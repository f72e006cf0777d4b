/*
 * Builds and runs the Oracle queries behind the 1.6.2 report, plus a kiln car status lookup. Each
 * SQL builder starts from a fixed SELECT with the account and the handover procedure bound as
 * parameters. For every filled-in field on the RPT030106_SE criteria it appends an AND clause and
 * a matching OracleParameter, then adds an ORDER BY last. GetRPT030106ProData opens a helper,
 * fills the parameter list through GetRPT030106ProSQL, runs the query and wraps a non-empty
 * DataTable in a ServiceResultEntity, or sets NoData status. GetKilnCarStatusByCode calls a stored
 * procedure that returns a ref cursor and copies its first table into the result.
 */
#region
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using Brisalin.LANLEVO.PRD.Basics.DataAccess;
using Brisalin.LANLEVO.PRD.Service.DataModels;
using Brisalin.LANLEVO.PRD.WCF.DataModels;
using Oracle.DataAccess.Client;
using Brisalin.LANLEVO.PRD.Basics.BaseResources.Constant;
#endregion

namespace Brisalin.LANLEVO.PRD.Service.ReportModuleLogic
{
    public partial class ReportModuleLogic
    {
        #region 1.6.2毛坯质量检测和返修统计
        /// <summary>
        /// 1.6.2毛坯质量检测和返修统计查询(查数据)
        /// </summary>
        /// <param name="user"></param>
        /// <param name="se"></param>
        /// <returns></returns>
        private static string GetRPT030106DSQL(SUserInfo user, RPT030106_SE se, ref List<OracleParameter> parameters)
        {
            //获取查询语句
            string sql = @"SELECT pmd.productionlinename
      ,pmd.procedurename
      ,pmd.DefectProcedureCode
      ,pmd.DefectProcedureName
      ,pmd.DefectUserCode
      ,pmd.defectusername
      ,jobs.jobsname defectjobsname
      ,dt.DefectTypeName
      ,mstd.Remarks DefectRemarks
      ,pd.Remarks barcodeRemarks
      ,pmd.defectcode
      ,d.alldefectcode
      ,pmd.defectname
      ,pmd.UserCode
      ,pmd.username
      ,gt.Goodstypename
      ,pmd.goodscode
      ,pmd.barcode
      ,pd.groutingdate
      ,pd.groutingnum
      ,pd.groutingMouldCode
      ,pd.GroutingLineCode
      ,pd.KilnCarCode
      ,pd.Procedureid
      ,gl.goodslevelname Goodsleveltype
      ,pmd.DefectPositionCode
      ,pmd.DefectPositionName
      ,pd.GroutingUserCode
      , CASE
          WHEN logo.logoid IS NULL THEN
           NULL
          ELSE
           logo.Logoname || '[' || logo.Logocode || ']'
        END AS LogoCodeName
      ,pd.CheckTime pdchecktime
      ,pmd.CheckTime
      ,mstdf.DefectFineCode
      ,pmd.DefectDeductionNum
      ,hopd.createtime handovertime
      ,(SELECT listagg(to_char(pduc.UserCode), ',') within GROUP(ORDER BY pduc.ProductionDataID) AS WorkUserCodes
          FROM tp_pm_ProductionData pduc
         WHERE pduc.barcode = pmd.barcode
           AND pduc.valueflag = '1') AS WorkUserCodes
      ,(SELECT listagg(to_char(u.UserCode), ',') within GROUP(ORDER BY pdcu.ProductionDataID) AS CreateUserCodes
          FROM tp_pm_ProductionData pdcu
          Left join tp_mst_user u on u.userid = pdcu.createuserid
         WHERE pdcu.barcode = pmd.barcode
           AND pdcu.valueflag = '1') AS CreateUserCodes
      ,(SELECT listagg(to_char(s.StaffName), ',') within GROUP(ORDER BY s.Staffid) AS DefectStaffNames
          FROM TP_PM_DefectResponsible dr
          Left join TP_HR_Staff s on s.Staffid = dr.Staffid
         WHERE dr.ProductionDefectID = pmd.ProductionDefectID --dr pdcu.valueflag = '1'
           ) AS DefectStaffNames
      , CASE
          WHEN pd.isrefire <> '0' THEN
               (select listagg(to_char(d.defectname || '[' || d.defectpositionname || ']')
                             ,',') within group(order by d.productiondefectid) bsqx
                  from tp_pm_productiondata p
                 inner join tp_pm_defect d
                    on d.productiondataid = p.productiondataid
                 where p.valueflag = '1'
                   and d.valueflag = '1'
                   and p.barcode = pd.barcode
                   and p.modeltype = -1
                   and p.isrefire = '0')
          ELSE
           null
        END AS bsqx
      , CASE
          WHEN EXISTS (SELECT 1
                  FROM tp_pm_ProductionData pdud
                 WHERE pdud.barcode = pmd.barcode
                   AND pdud.modeltype = -1
                   AND pdud.procedureid = pd.procedureid
                   AND pdud.kilncarbatchno = pd.kilncarbatchno
                   AND pdud.valueflag = '0') THEN
           1
          ELSE
           0
        END AS undoflag
  FROM tp_pm_defect pmd
  LEFT JOIN TP_PC_Procedure p
    ON p.procedureid = pmd.procedureid
  LEFT JOIN TP_PC_Procedure pdd
    ON pdd.procedureid = pmd.defectprocedureid
  LEFT JOIN TP_MST_Goods g
    ON pmd.Goodsid = g.Goodsid
  LEFT JOIN TP_MST_GoodsType gt
    ON g.GoodsTypeID = gt.GoodsTypeID
  LEFT JOIN TP_MST_Defect mstd
    ON pmd.DefectID = mstd.DefectID
  LEFT JOIN TP_MST_Jobs jobs
    ON jobs.jobsid = pmd.Defectjobs
  LEFT JOIN TP_MST_DefectType dt
    ON mstd.DefectTypeID = dt.DefectTypeID
 INNER JOIN tp_pm_productiondata pd
    ON pmd.ProductionDataID = pd.ProductionDataID
  LEFT JOIN tp_mst_goodslevel gl
    ON pd.goodslevelid = gl.goodslevelid
 INNER JOIN tp_pm_productiondata hopd
    ON hopd.kilncarbatchno = pd.kilncarbatchno
    AND hopd.barcode = pd.barcode
   AND hopd.valueflag = '1'
   AND hopd.procedureid = (select procedureid from tp_mst_rptsprocedure t where t.rptprocedureid = :HandOverProcedureID) 
  LEFT JOIN TP_MST_DefectFine mstdf
    ON pmd.DefectFine = mstdf.DefectFineID
  LEFT JOIN tp_mst_logo logo
    ON pd.logoid = logo.logoid
  LEFT JOIN (SELECT def.barcode, wmsys.wm_concat( to_char(def.defectcode)) alldefectcode
               FROM tp_pm_defect def
              WHERE def.valueflag = '1'
              group by def.barcode ) d
    ON d.barcode = pmd.barcode
 WHERE pmd.valueflag = '1' 
   AND pd.ModelType = -1
   AND pmd.AccountID = :AccountID
";

            //组织参数
            parameters.Add(new OracleParameter(":AccountID",
                OracleDbType.Int32,
                user.AccountID,
                ParameterDirection.Input));
            // The handover procedure is looked up inside the SQL through tp_mst_rptsprocedure.
            // Because hopd is an INNER JOIN on the same barcode and kiln car batch, a defect row
            // appears only if that piece has a valid record at the handover procedure. A
            // HandOverProcedureID with no mapping, or a piece not yet handed over, therefore
            // yields no row at all.
            parameters.Add(new OracleParameter(":HandOverProcedureID",
                OracleDbType.Int32,
                se.HandOverProcedureID,
                ParameterDirection.Input));

            //拼接SQL和参数
            if (!string.IsNullOrEmpty(se.GoodsTypeCode))
            {
                // instr(...)=1 requires the goods type code to begin with the given text. For
                // example, 'AB' matches 'AB01' but not 'XAB01'. gt comes from a LEFT JOIN, so
                // goods without a type give a null instr result and are dropped while this filter
                // is set.
                sql += " AND instr(gt.GOODSTYPECode,:GoodsTypeCode)=1 ";
                // Each parameter is added right beside the clause that uses it, so the list holds
                // exactly the placeholders present in the final SQL.
                parameters.Add(new OracleParameter(":GoodsTypeCode",
                    OracleDbType.NVarchar2,
                    se.GoodsTypeCode,
                    ParameterDirection.Input));
            }
            // Empty or null strings add nothing, so a blank criterion means "no restriction"
            // rather than "match empty".
            if (!string.IsNullOrEmpty(se.LineIDS))
            {
                // Wrapping both sides in commas tests membership in a comma-separated ID list.
                // With LineIDS '3,12', the text ',3,12,' is searched for ',12,', which is found,
                // while ',1,' is not, so ID 1 never matches 12 by accident. Spaces in the list, as
                // in '3, 12', would stop ',12,' from matching.
                sql += " AND instr(','||:ProductionLineIDS||',',','||pmd.ProductionLineId||',')>0 ";
                parameters.Add(new OracleParameter(":ProductionLineIDS",
                    OracleDbType.NVarchar2,
                    se.LineIDS,
                    ParameterDirection.Input));
            }

            if (!string.IsNullOrEmpty(se.DefectProcedureIDS))
            {
                // Same comma-list membership test, applied to the procedure where the defect was
                // assigned (DefectProcedureID), not where it was found.
                sql += " AND (instr(','||:DefectProcedureIDS||',',','||pmd.DefectProcedureID||',')>0 ) ";
                parameters.Add(new OracleParameter(":DefectProcedureIDS",
                    OracleDbType.NVarchar2,
                    se.DefectProcedureIDS,
                    ParameterDirection.Input));
            }

            if (!string.IsNullOrEmpty(se.CheckProcedureIDS))
            {
                // Comma-list test on pmd.ProcedureID, the procedure at which the defect was
                // checked, which is also the p join used for sorting.
                sql += " AND instr(','||:ProcedureIDS||',',','||pmd.ProcedureID||',')>0 ";
                parameters.Add(new OracleParameter(":ProcedureIDS",
                    OracleDbType.NVarchar2,
                    se.CheckProcedureIDS,
                    ParameterDirection.Input));
            }
            if (!string.IsNullOrEmpty(se.KilnCode))
            {
                // Substring match, so 'K1' also selects kiln codes such as 'K10' or 'AK1'.
                sql += " AND instr(pd.KilnCode,:KilnCode) >0 ";
                parameters.Add(new OracleParameter(":KilnCode",
                     OracleDbType.NVarchar2,
                     se.KilnCode,
                     ParameterDirection.Input));
            }
            if (!string.IsNullOrEmpty(se.GoodsIDS))
            {
                // Comma-list test on the goods ID; the same no-spaces rule as the line list
                // applies.
                sql += " AND instr(','||:GoodsIDS||',',','||pmd.Goodsid||',')>0 ";
                parameters.Add(new OracleParameter(":GoodsIDS",
                    OracleDbType.NVarchar2,
                    se.GoodsIDS,
                    ParameterDirection.Input));
            }
            if (!string.IsNullOrEmpty(se.GoodsCode))
            {
                // Contains match on the product code; it can be combined with the exact match
                // below, and both then have to hold.
                sql += " AND instr(pmd.goodsCode,:GoodsCode) >0 ";
                parameters.Add(new OracleParameter(":GoodsCode",
                    OracleDbType.NVarchar2,
                    se.GoodsCode,
                    ParameterDirection.Input));
            }
            //使用产品编号作为key的子表查询
            if (!string.IsNullOrEmpty(se.GoodsCodeS2D))
            {
                // Exact match used for drill-down by product code, unlike the partial match above.
                sql += " AND pmd.goodsCode = :GoodsCodeS2D ";
                parameters.Add(new OracleParameter(":GoodsCodeS2D",
                    OracleDbType.NVarchar2,
                    se.GoodsCodeS2D,
                    ParameterDirection.Input));
            }

            if (!string.IsNullOrEmpty(se.DefectUserCode))
            {
                // Contains match, so a short user code also selects longer codes that include it.
                sql += " AND instr(pmd.DefectUserCode,:DefectUserCode) >0 ";
                parameters.Add(new OracleParameter(":DefectUserCode",
                    OracleDbType.NVarchar2,
                    se.DefectUserCode,
                    ParameterDirection.Input));
            }

            if (!string.IsNullOrEmpty(se.DefectTypeIDS))
            {
                // dt is joined through mstd with LEFT JOINs, so defects without a master type drop
                // out whenever this filter is set.
                sql += " AND instr(','||:DefectTypeIDS||',',','||dt.DefectTypeID||',')>0 ";
                parameters.Add(new OracleParameter(":DefectTypeIDS",
                    OracleDbType.NVarchar2,
                    se.DefectTypeIDS,
                    ParameterDirection.Input));
            }

            if (!string.IsNullOrEmpty(se.DefectCode))
            {
                // Partial match on the defect code; the S2D variant below is the exact-match form
                // for drill-down.
                sql += " AND instr(pmd.DefectCode,:DefectCode) >0 ";
                parameters.Add(new OracleParameter(":DefectCode",
                    OracleDbType.NVarchar2,
                    se.DefectCode,
                    ParameterDirection.Input));
            }
            //使用问题编号作为key的子表查询
            if (!string.IsNullOrEmpty(se.DefectCodeS2D))
            {
                // Exact match on the defect code, used when a row is opened by its defect code.
                sql += " AND pmd.DefectCode = :DefectCodeS2D ";
                parameters.Add(new OracleParameter(":DefectCodeS2D",
                    OracleDbType.NVarchar2,
                    se.DefectCodeS2D,
                    ParameterDirection.Input));
            }

            if (!string.IsNullOrEmpty(se.DefectName))
            {
                // Contains match on the stored defect name.
                sql += " AND instr(pmd.DefectName,:DefectName) >0 ";
                parameters.Add(new OracleParameter(":DefectName",
                    OracleDbType.NVarchar2,
                    se.DefectName,
                    ParameterDirection.Input));
            }

            if (!string.IsNullOrEmpty(se.CheckUserCode))
            {
                // Filters on the checker's user code (pmd.UserCode) by containment.
                sql += " AND instr(pmd.UserCode,:UserCode) >0";
                parameters.Add(new OracleParameter(":UserCode",
                    OracleDbType.NVarchar2,
                    se.CheckUserCode,
                    ParameterDirection.Input));
            }
            if (!string.IsNullOrEmpty(se.CheckUserCodeS2D))
            {
                // Exact checker match for drill-down; this can combine with the partial filter
                // above.
                sql += " AND pmd.UserCode = :CheckUserCodeS2D ";
                parameters.Add(new OracleParameter(":CheckUserCodeS2D",
                    OracleDbType.NVarchar2,
                    se.CheckUserCodeS2D,
                    ParameterDirection.Input));
            }
            //生产日期
            if (se.CreateTimeStart.HasValue)
            {
                // Although the criterion is named CreateTime, it bounds pd.checktime, the check
                // time of the production record the defect belongs to. Both bounds are inclusive,
                // and the Date type keeps time of day, so an end value at 00:00:00 excludes later
                // records on that same day.
                sql += "  AND pd.checktime>= :CreateTimeStart  ";
                parameters.Add(new OracleParameter(":CreateTimeStart",
                    OracleDbType.Date,
                    se.CreateTimeStart.Value,
                    ParameterDirection.Input));
            }
            if (se.CreateTimeEnd.HasValue)
            {
                // Upper bound for the same pd.checktime range; either bound may be given alone.
                sql += "  AND pd.checktime<= :CreateTimeEnd  ";
                parameters.Add(new OracleParameter(":CreateTimeEnd",
                    OracleDbType.Date,
                    se.CreateTimeEnd.Value,
                    ParameterDirection.Input));
            }
            //检验日期
            if (se.CheckTimeStart.HasValue)
            {
                // Bounds the defect record's own check time (pmd.checktime), which can differ from
                // the production record's time filtered above.
                sql += "  AND pmd.checktime>= :CheckTimeStart  ";
                parameters.Add(new OracleParameter(":CheckTimeStart",
                    OracleDbType.Date,
                    se.CheckTimeStart.Value,
                    ParameterDirection.Input));
            }
            if (se.CheckTimeEnd.HasValue)
            {
                // Inclusive upper bound on pmd.checktime.
                sql += "  AND pmd.checktime<= :CheckTimeEnd  ";
                parameters.Add(new OracleParameter(":CheckTimeEnd",
                    OracleDbType.Date,
                    se.CheckTimeEnd.Value,
                    ParameterDirection.Input));
            }
            //交庫日期
            if (se.HandOverTimeStart.HasValue)
            {
                // Bounds the creation time of the handover record joined as hopd, the same value
                // selected as handovertime.
                sql += "  AND hopd.CreateTime>= :HandOverTimeStart  ";
                parameters.Add(new OracleParameter(":HandOverTimeStart",
                    OracleDbType.Date,
                    se.HandOverTimeStart.Value,
                    ParameterDirection.Input));
            }
            if (se.HandOverTimeEnd.HasValue)
            {
                // Inclusive upper bound on the handover record time.
                sql += "  AND hopd.CreateTime<= :HandOverTimeEnd  ";
                parameters.Add(new OracleParameter(":HandOverTimeEnd",
                    OracleDbType.Date,
                    se.HandOverTimeEnd.Value,
                    ParameterDirection.Input));
            }

            // Rows are grouped by production line. Within a line they follow the configured
            // display order of the check procedure (p), the defect procedure (pdd), the defect
            // type and the defect master, then the responsible user and the barcode. This is
            // appended after all filters so it stays the statement's last clause.
            sql += " order by pmd.productionlinename,p.DISPLAYNO,pdd.DISPLAYNO,dt.DISPLAYNO,mstd.DISPLAYNO,pmd.defectusercode,pmd.barcode ";
            // Besides the joined columns, each row carries comma lists built by subqueries over
            // the same barcode: work user codes, creator user codes and the staff responsible for
            // the defect. bsqx lists earlier defects with their positions, and only for pieces
            // marked refired. undoflag is 1 when an invalidated record exists for the same
            // procedure and kiln car batch.
            return sql;
        }

        /// <summary>
        /// 1.6.2毛坯质量检测和返修统计查询（查数据）
        /// </summary>
        /// <param name="user"></param>
        /// <param name="se"></param>
        /// <returns></returns>
        public static ServiceResultEntity GetRPT030106ProData(SUserInfo user, RPT030106_SE se)
        {
            // Declared outside the try block so the finally block can still reach it and close it.
            IDBConnection dbHelper = null;
            try
            {
                //开连接
                dbHelper = ClsDbFactory.CreateDBConnection(DataBaseType.Oracle, DataManager.ConnectionString);

                //查询数据
                List<OracleParameter> parameters = new List<OracleParameter>();
                // The builder adds every parameter through the ref list. The StringBuilder only
                // wraps the finished string.
                StringBuilder sql = new StringBuilder(GetRPT030106ProSQL(user, se, ref parameters));
                // The parameter list is turned into an array in the same order the builder
                // produced it.
                DataTable dt = dbHelper.GetSqlResultToDt(sql.ToString(), parameters.ToArray());

                ServiceResultEntity result = new ServiceResultEntity();
                // Both a null table and an empty one map to NoData, and Data stays unset in that
                // case.
                if (dt == null || dt.Rows.Count == 0)
                {
                    result.Status = ServiceResultStatus.NoData;
                    return result;
                }
                // The table is placed in a new DataSet. Status is not set on this path, so callers
                // see the ServiceResultEntity default.
                result.Data = new DataSet();
                result.Data.Tables.Add(dt);

                return result;
            }
            catch (Exception ex)
            {
                // Any failure is passed on to the caller, and the finally block still runs first.
                throw ex;
            }
            finally
            {
                // Closes only an open connection, so a helper that was never created or never
                // opened is left alone.
                if (dbHelper != null && dbHelper.ConnState == ConnectionState.Open)
                {
                    dbHelper.Close();
                }
            }
        }

        /// <summary>
        /// 1.6.2毛坯质量检测和返修统计查询(查数据 SQL)
        /// </summary>
        /// <param name="user"></param>
        /// <param name="se"></param>
        /// <returns></returns>
        private static string GetRPT030106ProSQL(SUserInfo user, RPT030106_SE se, ref List<OracleParameter> parameters)
        {
            //获取查询语句
            string sql = @"SELECT pmd.goodscode
      ,pmd.barcode
      ,pmd.defectcode
      ,pmd.defectname
      ,pmd.DefectPositionCode
      ,pmd.DefectPositionName
      ,gl.goodslevelname Goodsleveltype
      , CASE
          WHEN logo.logoid IS NULL THEN
           NULL
          ELSE
           logo.Logoname || '[' || logo.Logocode || ']'
        END AS LogoCodeName
      ,pd.CheckTime pdchecktime
      ,pmd.CheckTime
      ,proddata.CheckTime protime
      ,proddata.UserCode prousercode
      ,proddata.PROCEDURENAME proname
      ,pd.KILNCARCODE KILNCARCODE
  FROM tp_pm_defect pmd
 INNER JOIN tp_pm_productiondata proddata
    ON proddata.barcode = pmd.barcode
    AND (instr(','||:ProProcedureIDS||',',','||proddata.ProcedureID||',')>0 )
   AND proddata.valueflag = '1'
 INNER JOIN tp_pm_productiondata pd
    ON pmd.ProductionDataID = pd.ProductionDataID
  LEFT JOIN TP_PC_Procedure p
    ON p.procedureid = pmd.procedureid
  LEFT JOIN TP_PC_Procedure pdd
    ON pdd.procedureid = pmd.defectprocedureid
  LEFT JOIN TP_MST_Goods g
    ON pmd.Goodsid = g.Goodsid
  LEFT JOIN TP_MST_GoodsType gt
    ON g.GoodsTypeID = gt.GoodsTypeID
  LEFT JOIN TP_MST_Defect mstd
    ON pmd.DefectID = mstd.DefectID
  LEFT JOIN TP_MST_Jobs jobs
    ON jobs.jobsid = pmd.Defectjobs
  LEFT JOIN TP_MST_DefectType dt
    ON mstd.DefectTypeID = dt.DefectTypeID
  LEFT JOIN tp_mst_goodslevel gl
    ON pd.goodslevelid = gl.goodslevelid
-- 交接工序
 INNER JOIN tp_pm_productiondata hopd
    ON hopd.kilncarbatchno = pd.kilncarbatchno
    AND hopd.barcode = pd.barcode
   AND hopd.valueflag = '1'
   AND hopd.procedureid = (select procedureid from tp_mst_rptsprocedure t where t.rptprocedureid = :HandOverProcedureID) 
  LEFT JOIN TP_MST_DefectFine mstdf
    ON pmd.DefectFine = mstdf.DefectFineID
  LEFT JOIN tp_mst_logo logo
    ON pd.logoid = logo.logoid
 WHERE pmd.valueflag = '1' 
   AND pd.ModelType = -1
   AND pmd.AccountID = :AccountID
";

            //组织参数
            parameters.Add(new OracleParameter(":AccountID",
                OracleDbType.Int32,
                user.AccountID,
                ParameterDirection.Input));
            // Same handover INNER JOIN as the detail query: defects on pieces without a matching
            // handover record are left out.
            parameters.Add(new OracleParameter(":HandOverProcedureID",
                OracleDbType.Int32,
                se.HandOverProcedureID,
                ParameterDirection.Input));
            // This parameter is always bound, with no emptiness check, and it sits inside the
            // proddata join. If the list is empty, Oracle treats the null as empty text, giving
            // ',,', which contains no ID, so no row joins. Each defect is repeated once for every
            // valid record of its barcode at one of the listed procedures.
            parameters.Add(new OracleParameter(":ProProcedureIDS",
                    OracleDbType.Varchar2,
                    se.CompleteProcedureIDS,
                    ParameterDirection.Input));

            //拼接SQL和参数
            if (!string.IsNullOrEmpty(se.GoodsTypeCode))
            {
                // Prefix match on the goods type code, as in the detail query.
                sql += " AND instr(gt.GOODSTYPECode,:GoodsTypeCode)=1 ";
                parameters.Add(new OracleParameter(":GoodsTypeCode",
                    OracleDbType.NVarchar2,
                    se.GoodsTypeCode,
                    ParameterDirection.Input));
            }
            if (!string.IsNullOrEmpty(se.LineIDS))
            {
                // Comma-list membership on the production line; IDs must be listed without spaces.
                sql += " AND instr(','||:ProductionLineIDS||',',','||pmd.ProductionLineId||',')>0 ";
                parameters.Add(new OracleParameter(":ProductionLineIDS",
                    OracleDbType.NVarchar2,
                    se.LineIDS,
                    ParameterDirection.Input));
            }

            if (!string.IsNullOrEmpty(se.DefectProcedureIDS))
            {
                // Comma-list test on the procedure the defect was assigned to.
                sql += " AND (instr(','||:DefectProcedureIDS||',',','||pmd.DefectProcedureID||',')>0 ) ";
                parameters.Add(new OracleParameter(":DefectProcedureIDS",
                    OracleDbType.NVarchar2,
                    se.DefectProcedureIDS,
                    ParameterDirection.Input));
            }

            if (!string.IsNullOrEmpty(se.CheckProcedureIDS))
            {
                // Comma-list test on the procedure at which the defect was checked.
                sql += " AND instr(','||:ProcedureIDS||',',','||pmd.ProcedureID||',')>0 ";
                parameters.Add(new OracleParameter(":ProcedureIDS",
                    OracleDbType.NVarchar2,
                    se.CheckProcedureIDS,
                    ParameterDirection.Input));
            }
            if (!string.IsNullOrEmpty(se.KilnCode))
            {
                // Substring match on the kiln code of the defect's production record.
                sql += " AND instr(pd.KilnCode,:KilnCode) >0 ";
                parameters.Add(new OracleParameter(":KilnCode",
                     OracleDbType.NVarchar2,
                     se.KilnCode,
                     ParameterDirection.Input));
            }
            if (!string.IsNullOrEmpty(se.GoodsIDS))
            {
                // Comma-list test on the goods ID.
                sql += " AND instr(','||:GoodsIDS||',',','||pmd.Goodsid||',')>0 ";
                parameters.Add(new OracleParameter(":GoodsIDS",
                    OracleDbType.NVarchar2,
                    se.GoodsIDS,
                    ParameterDirection.Input));
            }
            if (!string.IsNullOrEmpty(se.GoodsCode))
            {
                // Contains match on the product code.
                sql += " AND instr(pmd.goodsCode,:GoodsCode) >0 ";
                parameters.Add(new OracleParameter(":GoodsCode",
                    OracleDbType.NVarchar2,
                    se.GoodsCode,
                    ParameterDirection.Input));
            }
            //使用产品编号作为key的子表查询
            if (!string.IsNullOrEmpty(se.GoodsCodeS2D))
            {
                // Exact product code match for drill-down.
                sql += " AND pmd.goodsCode = :GoodsCodeS2D ";
                parameters.Add(new OracleParameter(":GoodsCodeS2D",
                    OracleDbType.NVarchar2,
                    se.GoodsCodeS2D,
                    ParameterDirection.Input));
            }

            if (!string.IsNullOrEmpty(se.DefectUserCode))
            {
                // Contains match on the responsible user code.
                sql += " AND instr(pmd.DefectUserCode,:DefectUserCode) >0 ";
                parameters.Add(new OracleParameter(":DefectUserCode",
                    OracleDbType.NVarchar2,
                    se.DefectUserCode,
                    ParameterDirection.Input));
            }

            if (!string.IsNullOrEmpty(se.DefectTypeIDS))
            {
                // Defects with no type are dropped when this filter is set, because dt comes from
                // LEFT JOINs.
                sql += " AND instr(','||:DefectTypeIDS||',',','||dt.DefectTypeID||',')>0 ";
                parameters.Add(new OracleParameter(":DefectTypeIDS",
                    OracleDbType.NVarchar2,
                    se.DefectTypeIDS,
                    ParameterDirection.Input));
            }

            if (!string.IsNullOrEmpty(se.DefectCode))
            {
                // Partial match on the defect code.
                sql += " AND instr(pmd.DefectCode,:DefectCode) >0 ";
                parameters.Add(new OracleParameter(":DefectCode",
                    OracleDbType.NVarchar2,
                    se.DefectCode,
                    ParameterDirection.Input));
            }
            //使用问题编号作为key的子表查询
            if (!string.IsNullOrEmpty(se.DefectCodeS2D))
            {
                // Exact match on the defect code for drill-down.
                sql += " AND pmd.DefectCode = :DefectCodeS2D ";
                parameters.Add(new OracleParameter(":DefectCodeS2D",
                    OracleDbType.NVarchar2,
                    se.DefectCodeS2D,
                    ParameterDirection.Input));
            }

            if (!string.IsNullOrEmpty(se.DefectName))
            {
                // Contains match on the defect name.
                sql += " AND instr(pmd.DefectName,:DefectName) >0 ";
                parameters.Add(new OracleParameter(":DefectName",
                    OracleDbType.NVarchar2,
                    se.DefectName,
                    ParameterDirection.Input));
            }

            if (!string.IsNullOrEmpty(se.CheckUserCode))
            {
                // Contains match on the checker's user code.
                sql += " AND instr(pmd.UserCode,:UserCode) >0";
                parameters.Add(new OracleParameter(":UserCode",
                    OracleDbType.NVarchar2,
                    se.CheckUserCode,
                    ParameterDirection.Input));
            }
            if (!string.IsNullOrEmpty(se.CheckUserCodeS2D))
            {
                // Exact match on the checker for drill-down.
                sql += " AND pmd.UserCode = :CheckUserCodeS2D ";
                parameters.Add(new OracleParameter(":CheckUserCodeS2D",
                    OracleDbType.NVarchar2,
                    se.CheckUserCodeS2D,
                    ParameterDirection.Input));
            }
            //生产日期
            if (se.CreateTimeStart.HasValue)
            {
                // As in the detail query, this bounds pd.checktime inclusively despite the
                // CreateTime name.
                sql += "  AND pd.checktime>= :CreateTimeStart  ";
                parameters.Add(new OracleParameter(":CreateTimeStart",
                    OracleDbType.Date,
                    se.CreateTimeStart.Value,
                    ParameterDirection.Input));
            }
            if (se.CreateTimeEnd.HasValue)
            {
                sql += "  AND pd.checktime<= :CreateTimeEnd  ";
                parameters.Add(new OracleParameter(":CreateTimeEnd",
                    OracleDbType.Date,
                    se.CreateTimeEnd.Value,
                    ParameterDirection.Input));
            }
            //检验日期
            if (se.CheckTimeStart.HasValue)
            {
                // Bounds the defect record's own check time.
                sql += "  AND pmd.checktime>= :CheckTimeStart  ";
                parameters.Add(new OracleParameter(":CheckTimeStart",
                    OracleDbType.Date,
                    se.CheckTimeStart.Value,
                    ParameterDirection.Input));
            }
            if (se.CheckTimeEnd.HasValue)
            {
                sql += "  AND pmd.checktime<= :CheckTimeEnd  ";
                parameters.Add(new OracleParameter(":CheckTimeEnd",
                    OracleDbType.Date,
                    se.CheckTimeEnd.Value,
                    ParameterDirection.Input));
            }
            //交庫日期
            if (se.HandOverTimeStart.HasValue)
            {
                // Bounds the handover record's creation time.
                sql += "  AND hopd.CreateTime>= :HandOverTimeStart  ";
                parameters.Add(new OracleParameter(":HandOverTimeStart",
                    OracleDbType.Date,
                    se.HandOverTimeStart.Value,
                    ParameterDirection.Input));
            }
            if (se.HandOverTimeEnd.HasValue)
            {
                sql += "  AND hopd.CreateTime<= :HandOverTimeEnd  ";
                parameters.Add(new OracleParameter(":HandOverTimeEnd",
                    OracleDbType.Date,
                    se.HandOverTimeEnd.Value,
                    ParameterDirection.Input));
            }
            // Sorting only by the completion record's check time puts all rows in time order, with
            // barcodes mixed together rather than grouped by line.
            sql += " order by proddata.CheckTime ";
            return sql;
        }
        #endregion

        #region 获取窑车状态
        /// <summary>
        /// Returns the kiln car status rows produced by PRO_RPT_GetKilnCarStatus for the user's
        /// account, a kiln code and a kiln car code. The result is either NoData or a DataSet
        /// holding one copied table.
        /// </summary>
        public static ServiceResultEntity GetKilnCarStatusByCode(string kilnCode, string kilnCarCode, SUserInfo sUserInfo)
        {
            // Created before the try block, so the finally block can close it once it has been
            // opened.
            IDBConnection dbHelper = ClsDbFactory.CreateDBConnection(DataBaseType.Oracle, DataManager.ConnectionString);
            try
            {
                // This method opens the connection explicitly before calling the procedure.
                dbHelper.Open();
                // Three input values go in, and the last parameter is a ref cursor output whose
                // rows come back through the DataSet the helper returns.
                OracleParameter[] paras = {
                                              new OracleParameter("in_AccountID",OracleDbType.Int32,sUserInfo.AccountID,ParameterDirection.Input),
                                              new OracleParameter("in_KilnCode",OracleDbType.Varchar2,kilnCode,ParameterDirection.Input),
                                              new OracleParameter("in_KilnCarCode",OracleDbType.Varchar2,kilnCarCode,ParameterDirection.Input),
                                              new OracleParameter("out_result",OracleDbType.RefCursor,ParameterDirection.Output)
                                          };
                DataSet ds = dbHelper.ExecStoredProcedure("PRO_RPT_GetKilnCarStatus", paras);

                ServiceResultEntity serviceResult = new ServiceResultEntity();
                // This assumes the DataSet holds at least one table whenever it is not null. If it
                // held none, Tables[0] would throw instead of yielding NoData.
                if (ds == null || ds.Tables[0].Rows.Count == 0)
                {
                    serviceResult.Status = ServiceResultStatus.NoData;
                    return serviceResult;
                }
                serviceResult.Data = new DataSet();
                // Copy() produces a table not attached to ds. A DataTable can belong to only one
                // DataSet, so adding ds.Tables[0] itself would throw.
                serviceResult.Data.Tables.Add(ds.Tables[0].Copy());
                return serviceResult;
            }
            catch (Exception e)
            {
                // The exception goes back to the caller, and the finally block still closes the
                // connection.
                throw e;
            }
            finally
            {
                if (dbHelper != null && dbHelper.ConnState == ConnectionState.Open)
                {
                    dbHelper.Close();
                }
            }
        }
        #endregion
    }
}
