/*
 * Builds and runs Oracle queries for a defect report tied to a hand-over procedure. Each defect is
 * kept only if the same barcode has a valid production record at that procedure in the same kiln
 * car batch. GetRPT030106SQL builds a summary with subtotal rows, and GetRPT030106ISQL builds a
 * per-defect detail listing. Both builders start from fixed SQL and append optional filters from
 * the search entity. Each filter adds its placeholder and its OracleParameter together into the
 * caller's list. GetRPT030106IData and GetRPT030106DData each open a connection, fetch one table,
 * report NoData when it is empty, and close the connection in finally.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using Oracle.DataAccess.Client;
using Brisalin.LANLEVO.PRD.Basics.DataAccess;
using Brisalin.LANLEVO.PRD.Basics.BaseResources.Constant;
using Brisalin.LANLEVO.PRD.Service.DataModels;
using Brisalin.LANLEVO.PRD.WCF.DataModels;

namespace Brisalin.LANLEVO.PRD.Service.ReportModuleLogic
{
    public partial class ReportModuleLogic
    {
        /// <summary>
        /// Builds the summary query, which counts defect barcodes per line, procedure, defect
        /// procedure, defect, user and goods, with subtotal, total and grand-total rows. The
        /// returned text nests the grouped query as inline view t, and the outer select masks
        /// columns according to t.gid. Filters must be appended before the GROUP BY text is added
        /// at the end, because they belong to the inner WHERE clause.
        /// </summary>
        private static string GetRPT030106SQL(SUserInfo user, RPT030106_SE se, ref List<OracleParameter> parameters)
        {

            // The decode calls are keyed on gid, the grouping_id bit vector built in the inner
            // query. On detail rows (gid 0) the outer select shows every name. On roll-up rows it
            // shows '--' except for the one label column of that level. Userid and Goodsid pass
            // through without decode, so they come out NULL on every roll-up row.
            string strSQL = @"SELECT t.ProductionLineID
      ,t.ProductionLineCode
      ,decode(t.gid, 31, '总计', 0, t.ProductionLineName, '--') ProductionLineName
      ,t.ProcedureID
      ,t.ProcedureCode
      ,decode(t.gid, 0, t.ProcedureName, '--') ProcedureName
      ,t.DefectProcedureID
      ,t.DefectProcedureCode
      ,decode(t.gid,
              7,
              '合计【' || t.DefectProcedureName || '】',
              0,
              t.DefectProcedureName,
              '--') DefectProcedureName
      ,decode(t.gid, 0, t.DefectCode, '--') DefectCode
      ,decode(t.gid,
              3,
              '小计【[' || t.DefectCode || ']' || t.DefectName || '】',
              0,
              t.DefectName,
              '--') DefectName
      ,decode(t.gid, 0, t.DefectTypeName, '--') DefectTypeName
       --,decode(t.gid, 0, t.Userid, '--') Userid
      ,t.Userid
      ,decode(t.gid, 0, t.Usercode, '--') Usercode
      ,decode(t.gid, 0, t.Username, '--') Username
      ,decode(t.gid, 0, t.Goodstypename, '--') Goodstypename
       --,decode(t.gid, 0, t.Goodsid, '--') Goodsid
      ,t.Goodsid
      ,decode(t.gid, 0, t.Goodscode, '--') Goodscode
      ,decode(t.gid, 0, t.Goodsname, '--') Goodsname
      ,t.InCount
  FROM (SELECT grouping_id(pmd.ProductionLineID,
                           pmd.DefectProcedureID,
                           pmd.DefectCode,
                           pmd.userid,
                           pmd.goodsid) gid
              ,pmd.ProductionLineID
              ,pmd.ProductionLineCode
              ,pmd.ProductionLineName
              ,pmd.ProcedureID
              ,pmd.ProcedureCode
              ,pmd.ProcedureName
              ,pmd.DefectProcedureID
              ,pmd.DefectProcedureCode
              ,pmd.DefectProcedureName
              ,pmd.DefectCode
              ,pmd.DefectName
              ,dt.DefectTypeName
              ,pmd.Userid
              ,pmd.Usercode
              ,pmd.Username
              ,gt.Goodstypename
              ,pmd.Goodsid
              ,pmd.Goodscode
              ,pmd.Goodsname
              ,COUNT(pmd.barcode) InCount
          FROM tp_pm_defect pmd
          LEFT JOIN TP_MST_Goods g
            ON pmd.Goodsid = g.Goodsid
          LEFT JOIN TP_MST_GoodsType gt
            ON g.GoodsTypeID = gt.GoodsTypeID
          LEFT JOIN TP_MST_Defect mstd
            ON pmd.DefectID = mstd.DefectID
          LEFT JOIN TP_MST_DefectType dt
            ON mstd.DefectTypeID = dt.DefectTypeID
         INNER JOIN tp_pm_productiondata pd
            ON pmd.ProductionDataID = pd.ProductionDataID
        -- 交接工序
         INNER JOIN tp_pm_productiondata hopd
            ON hopd.procedureid = (select procedureid from tp_mst_rptsprocedure t where t.rptprocedureid = :HandOverProcedureID) 
           AND hopd.valueflag = '1'
           AND hopd.barcode = pd.barcode
           AND hopd.kilncarbatchno = pd.kilncarbatchno
         WHERE pmd.valueflag = '1'
           AND pd.ModelType = -1
           AND pmd.AccountID = :AccountID
";
            // Both parameters are always added, because :AccountID and :HandOverProcedureID are
            // part of the fixed SQL text. The hand-over procedure id is looked up in
            // tp_mst_rptsprocedure by an equality subselect. If that subselect returns no row,
            // nothing matches; if it returns more than one, Oracle raises an error.
            parameters.Add(new OracleParameter(":AccountID", OracleDbType.Int32, user.AccountID, ParameterDirection.Input));
            parameters.Add(new OracleParameter(":HandOverProcedureID", OracleDbType.Int32, se.HandOverProcedureID, ParameterDirection.Input));

            // This is a prefix match, because instr(...)=1 requires the code to begin with the
            // filter. For example, filter '01' matches goods type code '0102' but not '1001'.
            if (!string.IsNullOrEmpty(se.GoodsTypeCode))
            {
                strSQL += " AND instr(gt.GOODSTYPECode,:GoodsTypeCode)=1 ";
                parameters.Add(new OracleParameter(":GoodsTypeCode", OracleDbType.NVarchar2, se.GoodsTypeCode, ParameterDirection.Input));
            }
            if (!string.IsNullOrEmpty(se.LineIDS))
            {
                // Matches an id against a comma-separated list by wrapping both in commas. For
                // example, list '3,12' becomes ',3,12,': id 12 gives ',12,' and matches, while id
                // 2 gives ',2,' and does not. This avoids a false hit on the substring '2'.
                strSQL += " AND instr(','||:ProductionLineIDS||',',','||pmd.ProductionLineId||',')>0 ";
                parameters.Add(new OracleParameter(":ProductionLineIDS", OracleDbType.NVarchar2, se.LineIDS, ParameterDirection.Input));
            }
            if (!string.IsNullOrEmpty(se.DefectProcedureIDS))
            {
                strSQL += " AND (instr(','||:DefectProcedureIDS||',',','||pmd.DefectProcedureID||',')>0 ) ";
                parameters.Add(new OracleParameter(":DefectProcedureIDS", OracleDbType.NVarchar2, se.DefectProcedureIDS, ParameterDirection.Input));
            }
            if (!string.IsNullOrEmpty(se.CheckProcedureIDS))
            {
                strSQL += " AND instr(','||:ProcedureIDS||',',','||pmd.ProcedureID||',')>0 ";
                parameters.Add(new OracleParameter(":ProcedureIDS", OracleDbType.NVarchar2, se.CheckProcedureIDS, ParameterDirection.Input));
            }
            if (!string.IsNullOrEmpty(se.KilnCode))
            {
                // Unlike the list filters, this and the other code or name filters below are
                // substring matches (instr > 0). For example, 'K1' also matches 'K10'.
                strSQL += " AND instr(pd.KilnCode,:KilnCode) >0 ";
                parameters.Add(new OracleParameter(":KilnCode", OracleDbType.NVarchar2, se.KilnCode, ParameterDirection.Input));
            }
            if (!string.IsNullOrEmpty(se.GoodsIDS))
            {
                strSQL += " AND instr(','||:GoodsIDS||',',','||pmd.Goodsid||',')>0 ";
                parameters.Add(new OracleParameter(":GoodsIDS", OracleDbType.NVarchar2, se.GoodsIDS, ParameterDirection.Input));
            }
            if (!string.IsNullOrEmpty(se.GoodsCode))
            {
                strSQL += " AND instr(pmd.goodsCode,:GoodsCode) >0 ";
                parameters.Add(new OracleParameter(":GoodsCode", OracleDbType.NVarchar2, se.GoodsCode, ParameterDirection.Input));
            }

            if (!string.IsNullOrEmpty(se.DefectUserCode))
            {
                strSQL += " AND instr(pmd.DefectUserCode,:DefectUserCode) >0 ";
                parameters.Add(new OracleParameter(":DefectUserCode", OracleDbType.NVarchar2, se.DefectUserCode, ParameterDirection.Input));
            }
            // This filters on the joined defect type. A defect with no type yields ',,' for its
            // wrapped id, so it matches only if the list contains an empty entry.
            if (!string.IsNullOrEmpty(se.DefectTypeIDS))
            {
                strSQL += " AND instr(','||:DefectTypeIDS||',',','||dt.DefectTypeID||',')>0 ";
                parameters.Add(new OracleParameter(":DefectTypeIDS", OracleDbType.NVarchar2, se.DefectTypeIDS, ParameterDirection.Input));
            }
            if (!string.IsNullOrEmpty(se.DefectCode))
            {
                strSQL += " AND instr(pmd.DefectCode,:DefectCode) >0 ";
                parameters.Add(new OracleParameter(":DefectCode", OracleDbType.NVarchar2, se.DefectCode, ParameterDirection.Input));
            }
            if (!string.IsNullOrEmpty(se.DefectName))
            {
                strSQL += " AND instr(pmd.DefectName,:DefectName) >0 ";
                parameters.Add(new OracleParameter(":DefectName", OracleDbType.NVarchar2, se.DefectName, ParameterDirection.Input));
            }
            if (!string.IsNullOrEmpty(se.CheckUserCode))
            {
                strSQL += " AND instr(pmd.UserCode,:UserCode) >0";
                parameters.Add(new OracleParameter(":UserCode", OracleDbType.NVarchar2, se.CheckUserCode, ParameterDirection.Input));
            }

            // Both bounds are inclusive and apply to the defect record's CreateTime. Either bound
            // may be given alone.
            if (se.CreateTimeStart != null)
            {
                strSQL += "  AND pmd.CreateTime>= :CreateTimeStart  ";
                parameters.Add(new OracleParameter(":CreateTimeStart", OracleDbType.Date, se.CreateTimeStart.Value, ParameterDirection.Input));
            }
            if (se.CreateTimeEnd != null)
            {
                strSQL += "  AND pmd.CreateTime<= :CreateTimeEnd  ";
                parameters.Add(new OracleParameter(":CreateTimeEnd", OracleDbType.Date, se.CreateTimeEnd.Value, ParameterDirection.Input));
            }
            // 交接时间
            if (se.HandOverTimeStart != null)
            {
                // These bounds apply to the hand-over record's CreateTime (hopd), not to the
                // defect's, so the two time ranges can be combined independently.
                strSQL += "  AND hopd.CreateTime>= :HandOverTimeStart  ";
                parameters.Add(new OracleParameter(":HandOverTimeStart", OracleDbType.Date, se.HandOverTimeStart.Value, ParameterDirection.Input));
            }
            if (se.HandOverTimeEnd != null)
            {
                strSQL += "  AND hopd.CreateTime<= :HandOverTimeEnd  ";
                parameters.Add(new OracleParameter(":HandOverTimeEnd", OracleDbType.Date, se.HandOverTimeEnd.Value, ParameterDirection.Input));
            }

            // There are four grouping sets. The full column list gives gid 0. Dropping user and
            // goods gives gid 3 (2+1), which labels DefectName as a subtotal. Also dropping the
            // defect gives gid 7 (4+2+1), which labels DefectProcedureName as a total. The empty
            // set gives gid 31, which labels ProductionLineName as the grand total. The ORDER BY
            // sits inside the inline view, and this appended text closes that view as t.
            strSQL += @"         GROUP BY GROUPING SETS((pmd.ProductionLineID, pmd.ProductionLineCode, pmd.ProductionLineName, pmd.ProcedureID, pmd.ProcedureCode, pmd.ProcedureName, pmd.DefectProcedureID, pmd.DefectProcedureCode, pmd.DefectProcedureName, pmd.DefectCode, pmd.DefectName, dt.DefectTypeName, pmd.Userid, pmd.Usercode, pmd.Username, gt.Goodstypename, pmd.Goodsid, pmd.Goodscode, pmd.Goodsname),(pmd.ProductionLineID, pmd.ProductionLineCode, pmd.ProductionLineName, pmd.ProcedureID, pmd.ProcedureCode, pmd.ProcedureName, pmd.DefectProcedureID, pmd.DefectProcedureCode, pmd.DefectProcedureName, pmd.DefectCode, pmd.DefectName, dt.DefectTypeName),(pmd.ProductionLineID, pmd.ProductionLineCode, pmd.ProductionLineName, pmd.ProcedureID, pmd.ProcedureCode, pmd.ProcedureName, pmd.DefectProcedureID, pmd.DefectProcedureCode, pmd.DefectProcedureName),())
         ORDER BY pmd.ProductionLineCode
                 ,pmd.ProcedureCode
                 ,pmd.DefectProcedureCode
                 ,pmd.DefectCode
                 ,pmd.Usercode
                 ,pmd.Goodscode) t";
            // The returned text contains exactly the placeholders whose parameters are now in the
            // list.
            return strSQL;
        }

        /// <summary>
        /// Runs the detail query. When nothing matches, it returns NoData with Data left
        /// null; otherwise Data holds one table. The finally block closes the connection only if it
        /// is still open.
        /// </summary>
        public static ServiceResultEntity GetRPT030106IData(SUserInfo user, RPT030106_SE se)
        {
            // Declared outside try so that finally can see it. It stays null if CreateDBConnection
            // throws, and that is why finally checks for null.
            IDBConnection dbConn = null;
            try
            {
                dbConn = ClsDbFactory.CreateDBConnection(DataBaseType.Oracle, DataManager.ConnectionString);
                var parameters = new List<OracleParameter>();
                // The builder fills parameters as a side effect, so the list must be created fresh
                // here and passed in before it is converted to an array.
                StringBuilder strSql = new StringBuilder(GetRPT030106ISQL(user, se, ref parameters));
                DataTable dt = dbConn.GetSqlResultToDt(strSql.ToString(), parameters.ToArray());
                ServiceResultEntity result = new ServiceResultEntity();
                // Both a null table and a table with no rows are treated as no data. In that case
                // the result keeps its default Data and only the Status is changed.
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
                // Passes any failure, whether from connecting, building or querying, on to the
                // caller after finally has run.
                throw ex;
            }
            finally
            {
                // Closes only an open connection, so a connection that never opened or is already
                // closed is left alone.
                if (dbConn != null && dbConn.ConnState == ConnectionState.Open)
                {
                    dbConn.Close();
                }
            }
        }
        /// <summary>
        /// Builds the per-defect detail query. It uses the same joins and filters as the summary
        /// plus more lookups, and adds exact-match filters whose names end in S2D. It returns one
        /// row per defect record, with no grouping, ordered for display.
        /// </summary>
        private static string GetRPT030106ISQL(SUserInfo user, RPT030106_SE se, ref List<OracleParameter> parameters)
        {

            // Several columns are computed per barcode. alldefectcode joins the codes of every
            // valid defect on the barcode into one comma-separated string. WorkUserCodes and
            // CreateUserCodes list the work users and the creating users of every valid production
            // record, ordered by ProductionDataID. undoflag is 1 when a record with valueflag '0'
            // exists for the same barcode, procedure and kiln car batch. reworkflag is 1 when a
            // valid semicheck of type 1 exists. LogoCodeName reads like 'name[code]', or NULL when
            // there is no logo.
            string strSQL = @"SELECT pmd.productionlinename
      ,pmd.procedurename
      ,pmd.DefectProcedureCode
      ,pmd.DefectProcedureName
      ,pmd.DefectUserCode
      ,pmd.defectusername
      ,dt.DefectTypeName
      ,mstd.Remarks DefectRemarks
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
      ,pd.groutingLineCode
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
      ,pmd.CreateTime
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
      , CASE
          WHEN EXISTS (SELECT 1
                  FROM tp_pm_semicheck sc
                 WHERE sc.barcode = pmd.barcode
                   AND sc.SEMICHECKTYPE = 1
                   AND sc.valueflag = '1') THEN
           1
          ELSE
           0
        END reworkflag
     ,gdd.glazingroom
  FROM tp_pm_defect pmd
  LEFT JOIN TP_MST_Goods g
    ON pmd.Goodsid = g.Goodsid
  LEFT JOIN TP_MST_GoodsType gt
    ON g.GoodsTypeID = gt.GoodsTypeID
  LEFT JOIN TP_MST_Defect mstd
    ON pmd.DefectID = mstd.DefectID
  LEFT JOIN TP_MST_DefectType dt
    ON mstd.DefectTypeID = dt.DefectTypeID
 INNER JOIN tp_pm_productiondata pd
    ON pmd.ProductionDataID = pd.ProductionDataID
 LEFT JOIN TP_PM_GroutingDailyDetail gdd
    ON gdd.Groutingdailydetailid = pd.Groutingdailydetailid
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
  LEFT JOIN (SELECT def.barcode, wmsys.wm_concat( to_char(def.defectcode)) alldefectcode
               FROM tp_pm_defect def
              WHERE def.valueflag = '1'
              group by def.barcode ) d
    ON d.barcode = pmd.barcode
 WHERE pmd.valueflag = '1' 
   AND pd.ModelType = -1
   AND pmd.AccountID = :AccountID
";
            // Always added because the fixed text uses both placeholders. The rules for the filter
            // parameters below are the same as in the summary builder.
            parameters.Add(new OracleParameter(":AccountID", OracleDbType.Int32, user.AccountID, ParameterDirection.Input));
            parameters.Add(new OracleParameter(":HandOverProcedureID", OracleDbType.Int32, se.HandOverProcedureID, ParameterDirection.Input));

            if (!string.IsNullOrEmpty(se.GoodsTypeCode))
            {
                strSQL += " AND instr(gt.GOODSTYPECode,:GoodsTypeCode)=1 ";
                parameters.Add(new OracleParameter(":GoodsTypeCode", OracleDbType.NVarchar2, se.GoodsTypeCode, ParameterDirection.Input));
            }
            if (!string.IsNullOrEmpty(se.LineIDS))
            {
                strSQL += " AND instr(','||:ProductionLineIDS||',',','||pmd.ProductionLineId||',')>0 ";
                parameters.Add(new OracleParameter(":ProductionLineIDS", OracleDbType.NVarchar2, se.LineIDS, ParameterDirection.Input));
            }
            if (!string.IsNullOrEmpty(se.DefectProcedureIDS))
            {
                strSQL += " AND (instr(','||:DefectProcedureIDS||',',','||pmd.DefectProcedureID||',')>0 ) ";
                parameters.Add(new OracleParameter(":DefectProcedureIDS", OracleDbType.NVarchar2, se.DefectProcedureIDS, ParameterDirection.Input));
            }
            if (!string.IsNullOrEmpty(se.CheckProcedureIDS))
            {
                strSQL += " AND instr(','||:ProcedureIDS||',',','||pmd.ProcedureID||',')>0 ";
                parameters.Add(new OracleParameter(":ProcedureIDS", OracleDbType.NVarchar2, se.CheckProcedureIDS, ParameterDirection.Input));
            }
            if (!string.IsNullOrEmpty(se.KilnCode))
            {
                strSQL += " AND instr(pd.KilnCode,:KilnCode) >0 ";
                parameters.Add(new OracleParameter(":KilnCode", OracleDbType.NVarchar2, se.KilnCode, ParameterDirection.Input));
            }
            if (!string.IsNullOrEmpty(se.GoodsIDS))
            {
                strSQL += " AND instr(','||:GoodsIDS||',',','||pmd.Goodsid||',')>0 ";
                parameters.Add(new OracleParameter(":GoodsIDS", OracleDbType.NVarchar2, se.GoodsIDS, ParameterDirection.Input));
            }
            if (!string.IsNullOrEmpty(se.GoodsCode))
            {
                strSQL += " AND instr(pmd.goodsCode,:GoodsCode) >0 ";
                parameters.Add(new OracleParameter(":GoodsCode", OracleDbType.NVarchar2, se.GoodsCode, ParameterDirection.Input));
            }
            // The S2D filters compare with '=' and so need the whole value, whereas GoodsCode,
            // DefectCode and CheckUserCode match any substring. If both forms are set, both
            // conditions apply.
            if (!string.IsNullOrEmpty(se.GoodsCodeS2D))
            {
                strSQL += " AND pmd.goodsCode = :GoodsCodeS2D ";
                parameters.Add(new OracleParameter(":GoodsCodeS2D", OracleDbType.NVarchar2, se.GoodsCodeS2D, ParameterDirection.Input));
            }

            if (!string.IsNullOrEmpty(se.DefectUserCode))
            {
                strSQL += " AND instr(pmd.DefectUserCode,:DefectUserCode) >0 ";
                parameters.Add(new OracleParameter(":DefectUserCode", OracleDbType.NVarchar2, se.DefectUserCode, ParameterDirection.Input));
            }
            if (!string.IsNullOrEmpty(se.DefectTypeIDS))
            {
                strSQL += " AND instr(','||:DefectTypeIDS||',',','||dt.DefectTypeID||',')>0 ";
                parameters.Add(new OracleParameter(":DefectTypeIDS", OracleDbType.NVarchar2, se.DefectTypeIDS, ParameterDirection.Input));
            }
            if (!string.IsNullOrEmpty(se.DefectCode))
            {
                strSQL += " AND instr(pmd.DefectCode,:DefectCode) >0 ";
                parameters.Add(new OracleParameter(":DefectCode", OracleDbType.NVarchar2, se.DefectCode, ParameterDirection.Input));
            }
            if (!string.IsNullOrEmpty(se.DefectCodeS2D))
            {
                strSQL += " AND pmd.DefectCode = :DefectCodeS2D ";
                parameters.Add(new OracleParameter(":DefectCodeS2D", OracleDbType.NVarchar2, se.DefectCodeS2D, ParameterDirection.Input));
            }
            if (!string.IsNullOrEmpty(se.DefectName))
            {
                strSQL += " AND instr(pmd.DefectName,:DefectName) >0 ";
                parameters.Add(new OracleParameter(":DefectName", OracleDbType.NVarchar2, se.DefectName, ParameterDirection.Input));
            }
            if (!string.IsNullOrEmpty(se.CheckUserCode))
            {
                strSQL += " AND instr(pmd.UserCode,:UserCode) >0";
                parameters.Add(new OracleParameter(":UserCode", OracleDbType.NVarchar2, se.CheckUserCode, ParameterDirection.Input));
            }
            if (!string.IsNullOrEmpty(se.CheckUserCodeS2D))
            {
                strSQL += " AND pmd.UserCode = :CheckUserCodeS2D ";
                parameters.Add(new OracleParameter(":CheckUserCodeS2D", OracleDbType.NVarchar2, se.CheckUserCodeS2D, ParameterDirection.Input));
            }
            if (se.CreateTimeStart != null)
            {
                strSQL += "  AND pmd.CreateTime>= :CreateTimeStart  ";
                parameters.Add(new OracleParameter(":CreateTimeStart", OracleDbType.Date, se.CreateTimeStart.Value, ParameterDirection.Input));
            }
            if (se.CreateTimeEnd != null)
            {
                strSQL += "  AND pmd.CreateTime<= :CreateTimeEnd  ";
                parameters.Add(new OracleParameter(":CreateTimeEnd", OracleDbType.Date, se.CreateTimeEnd.Value, ParameterDirection.Input));
            }
            if (se.HandOverTimeStart != null)
            {
                strSQL += "  AND hopd.CreateTime>= :HandOverTimeStart  ";
                parameters.Add(new OracleParameter(":HandOverTimeStart", OracleDbType.Date, se.HandOverTimeStart.Value, ParameterDirection.Input));
            }
            if (se.HandOverTimeEnd != null)
            {
                strSQL += "  AND hopd.CreateTime<= :HandOverTimeEnd  ";
                parameters.Add(new OracleParameter(":HandOverTimeEnd", OracleDbType.Date, se.HandOverTimeEnd.Value, ParameterDirection.Input));
            }
            // Sorted by names rather than codes, unlike the summary. This ORDER BY is added last,
            // after every filter.
            strSQL += " order by pmd.productionlinename,pmd.procedurename,pmd.defectprocedurename,pmd.defectusercode ";
            return strSQL;
        }

        /// <summary>
        /// Follows the same steps as GetRPT030106IData, but the SQL and its parameters come from
        /// GetRPT030106DSQL. An empty result yields NoData; otherwise Data holds one table, and the
        /// connection is closed in finally if it is still open.
        /// </summary>
        public static ServiceResultEntity GetRPT030106DData(SUserInfo user, RPT030106_SE se)
        {
            IDBConnection dbConn = null;
            try
            {
                dbConn = ClsDbFactory.CreateDBConnection(DataBaseType.Oracle, DataManager.ConnectionString);
                var parameters = new List<OracleParameter>();
                // Parameters are collected into a new list that the SQL builder fills, and the
                // list is then passed as an array next to the text.
                StringBuilder strSql = new StringBuilder(GetRPT030106DSQL(user, se, ref parameters));
                DataTable dt = dbConn.GetSqlResultToDt(strSql.ToString(), parameters.ToArray());
                ServiceResultEntity result = new ServiceResultEntity();
                // A null table or an empty one both map to NoData, and Data is not set.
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
                if (dbConn != null && dbConn.ConnState == ConnectionState.Open)
                {
                    dbConn.Close();
                }
            }
        }
    }
}
