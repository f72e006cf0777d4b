/*
 * Builds Oracle SQL for a kiln-output summary and runs a defect-rate report, both limited to the
 * caller's account. GetRPT040105S1SQL assembles its statement text and fills the caller's
 * parameter list at the same time. It appends a filter clause and its parameter together only when
 * the matching search field is set, and it returns the text without running it. GetRPT040106SData
 * opens its own connection and runs either one combined query or a count query followed by a
 * detail query. It wraps a non-empty result table in a ServiceResultEntity. The two methods share
 * no state.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Brisalin.LANLEVO.PRD.Basics.BaseResources.Constant;
using Brisalin.LANLEVO.PRD.Basics.DataAccess;
using Brisalin.LANLEVO.PRD.Service.DataModels;
using Brisalin.LANLEVO.PRD.WCF.DataModels;
using Oracle.DataAccess.Client;

namespace Brisalin.LANLEVO.PRD.Service.ReportModuleLogic
{
    public partial class ReportModuleLogic
    {
        #region 出窑报表（总）
        /// <summary>
        /// Builds the kiln-output summary query, which the caller runs with the filled parameter
        /// list. Level-0 rows come from output records and are counted as output. Graded rows carry
        /// their own level: 5 counts as bad, 6 as refire and 7 as substandard, and good is output
        /// minus those three. Qualified is good plus bad. For example, 100 output, 5 bad, 3 refire
        /// and 2 substandard give good 90 (0.9), qualified 95 (0.95) and bad 0.05. Every ratio is
        /// rounded to four places and is null when output is 0.
        /// </summary>
        private static string GetRPT040105S1SQL(SUserInfo user, RPT040105_SE se, ref List<OracleParameter> parameters)
        {
            // These three parameters are used in several places in the text, including the EXISTS
            // subquery appended later, so they are added before any conditional filter.
            parameters.Add(new OracleParameter(":in_AccountID", OracleDbType.Int32, user.AccountID, ParameterDirection.Input));
            parameters.Add(new OracleParameter(":in_OutProcedureIDS", OracleDbType.Varchar2, se.OutProcedureIDS, ParameterDirection.Input));
            parameters.Add(new OracleParameter(":in_rptSprocedureId", OracleDbType.Int32, se.RptSProcedureID, ParameterDirection.Input));

            #region 出窑
            // The outer select labels rollup rows from grouping_id over line, kiln and type, whose
            // bits weigh 4, 2 and 1. Detail rows have gid 0 and show real names. Gid 1 sums types
            // per line and kiln, showing '合计[kiln]' and '--' for type. Gid 2 sums kilns per line
            // and type, showing '合计[type]' and '--' for kiln. Gid 3 is the per-line total; it puts
            // '总计' in the line column and '--' in both others. The first union branch starts here
            // and emits level 0 for each output record. Its null checks make the procedure filters
            // optional.
            string SQl1 = @"select qdgroup.gid
      ,decode(qdgroup.gid, 3, '总计', qdgroup.productionlinename) productionlinename
      ,decode(qdgroup.gid
             ,1
             ,'合计[' || qdgroup.kilncode || ']'
             ,0
             ,qdgroup.kilncode
             ,'--') kilncode
      ,decode(qdgroup.gid
             ,2
             ,'合计[' || qdgroup.goodstypename2 || ']'
             ,0
             ,qdgroup.goodstypename2
             ,'--') goodstypename2
      ,qdgroup.goodstypecode2
      ,qdgroup.OutKilnCount
      ,qdgroup.GoodCount
      ,decode(qdgroup.OutKilnCount
             ,0
             ,to_number(null)
             ,round(qdgroup.GoodCount / qdgroup.OutKilnCount, 4)) GoodPercent
      ,qdgroup.SubstandardCount
      ,decode(qdgroup.OutKilnCount
             ,0
             ,to_number(null)
             ,round(qdgroup.SubstandardCount / qdgroup.OutKilnCount, 4)) SubstandardPercent
      ,qdgroup.GoodCount + qdgroup.BadCount Qualified
      ,decode(qdgroup.OutKilnCount
             ,0
             ,to_number(null)
             ,round((qdgroup.GoodCount + qdgroup.BadCount) /
                    qdgroup.OutKilnCount
                   ,4)) QualifiedPercent
      ,qdgroup.BadCount
      ,decode(qdgroup.OutKilnCount
             ,0
             ,to_number(null)
             ,round(qdgroup.BadCount / qdgroup.OutKilnCount, 4)) BadPercent
      ,qdgroup.ReFireCount
      ,decode(qdgroup.OutKilnCount
             ,0
             ,to_number(null)
             ,round(qdgroup.ReFireCount / qdgroup.OutKilnCount, 4)) ReFirePercent
  from (select grouping_id(pcpl.productionlinename
                          ,mstkiln.kilncode
                          ,mstgoodstype2.goodstypecode) gid
              ,pcpl.productionlinename
              ,mstkiln.kilncode
              ,mstgoodstype2.goodstypename goodstypename2
              ,mstgoodstype2.goodstypecode goodstypecode2
              ,nvl(sum(decode(ppcc.goodsleveltypeid, 0, 1, 0)), 0) OutKilnCount
              ,nvl(sum(decode(ppcc.goodsleveltypeid, 5, 1, 0)), 0) BadCount
              ,nvl(sum(decode(ppcc.goodsleveltypeid, 6, 1, 0)), 0) ReFireCount
              ,nvl(sum(decode(ppcc.goodsleveltypeid, 7, 1, 0)), 0) SubstandardCount
              ,nvl(sum(decode(ppcc.goodsleveltypeid, 0, 1, 5, -1, 6, -1, 7, -1, 0)), 0) GoodCount
          from (select 0                   goodsleveltypeid -- 出窑数量
                      ,pd.barcode
                      ,pd.productionlineid
                      ,pd.goodsid
                      ,pd.kilnid
                      ,pd.kilncarbatchno
                      ,1                   cc
                  from tp_pm_productiondata pd
                 where pd.valueflag = '1'
                   and (:in_rptSprocedureId is null or pd.procedureid = :in_rptSprocedureId)
                   and (:in_OutProcedureIDS is null or instr(','||:in_OutProcedureIDS||',', ','||pd.procedureid||',') > 0)
                   and pd.accountid = :in_AccountID
";

            // The first branch's WHERE is still open here, so each clause appended below starts
            // with AND and narrows only output rows until the union text follows.
            var builderSQl1 = new System.Text.StringBuilder(SQl1);

            // The createtime start bound is inclusive and the end bound is exclusive, so a range
            // from one midnight to the next covers exactly that day.
            if (se.CreateTimeStart != null)
            {
                builderSQl1.Append(@"    AND pd.createtime >= :CreateTimeStart
");
                parameters.Add(new OracleParameter(":CreateTimeStart", OracleDbType.Date, se.CreateTimeStart.Value, ParameterDirection.Input));
            }
            if (se.CreateTimeEnd != null)
            {
                builderSQl1.Append(@"    AND pd.createtime < :CreateTimeEnd
");
                parameters.Add(new OracleParameter(":CreateTimeEnd", OracleDbType.Date, se.CreateTimeEnd.Value, ParameterDirection.Input));
            }
            // Wrapping both sides in commas turns instr into a list-membership test. For GoodsIDS
            // '3,12', the string ',3,12,' contains ',12,' but not ',1,' or ',2,', so partial ids
            // never match.
            if (!string.IsNullOrEmpty(se.GoodsIDS))
            {
                builderSQl1.Append("    AND instr(','||:GoodsIDS||',', ','||pd.GoodsId||',') > 0\n");
                parameters.Add(new OracleParameter(":GoodsIDS", OracleDbType.NVarchar2, se.GoodsIDS, ParameterDirection.Input));
            }
            // This is an exact match on the production line; when ProductionLineID is null, no
            // line filter is added.
            if (se.ProductionLineID != null)
            {
                builderSQl1.Append("    AND pd.ProductionLineId = :ProductionLineID\n");
                parameters.Add(new OracleParameter(":ProductionLineID", OracleDbType.Int32, se.ProductionLineID, ParameterDirection.Input));
            }
            if (!string.IsNullOrEmpty(se.GroutingUserIDS))
            {
                builderSQl1.Append("    AND instr(','||:GroutingUserIDS||',', ','||pd.groutinguserid||',') > 0\n");
                parameters.Add(new OracleParameter(":GroutingUserIDS", OracleDbType.NVarchar2, se.GroutingUserIDS, ParameterDirection.Input));
            }
            if (!string.IsNullOrEmpty(se.GroutingLineIDS))
            {
                builderSQl1.Append("    AND instr(','||:GroutingLineIDS||',', ','||pd.groutinglineid||',') > 0\n");
                parameters.Add(new OracleParameter(":GroutingLineIDS", OracleDbType.NVarchar2, se.GroutingLineIDS, ParameterDirection.Input));
            }
            // This is an exact kiln match; when KilnID is null, rows from every kiln pass.
            if (se.KilnID != null)
            {
                builderSQl1.Append("    AND pd.KilnID = :KilnID\n");
                parameters.Add(new OracleParameter(":KilnID", OracleDbType.Int32, se.KilnID, ParameterDirection.Input));
            }
            #endregion
            #region 合格数
            // The second branch takes records with modeltype -1 and a kiln car batch number. Each
            // row keeps its own level. DISTINCT collapses rows that repeat the same level,
            // barcode, line, goods, kiln and batch, so each is counted once. The length test drops
            // rows with no batch number.
            string SQl2 = @"                union all
                select distinct pd.goodsleveltypeid
                               ,pd.barcode
                               ,pd.productionlineid
                               ,pd.goodsid
                               ,pd.kilnid
                               ,pd.kilncarbatchno
                               ,1 cc
                  from tp_pm_productiondata pd
                 where pd.valueflag = '1'
                   and pd.modeltype = -1
                   and pd.AccountID = :in_AccountID
                   and length(pd.kilncarbatchno) > 0
";
            // After this text is appended, the filters that follow attach to the second branch's
            // WHERE.
            builderSQl1.Append(SQl2);

            // The same search times bound this branch by checktime instead of createtime, under
            // separate parameter names. The start is again inclusive and the end exclusive.
            if (se.CreateTimeStart != null)
            {
                builderSQl1.Append(@"    AND pd.checktime >= :checktimeStart
");
                parameters.Add(new OracleParameter(":checktimeStart", OracleDbType.Date, se.CreateTimeStart.Value, ParameterDirection.Input));
            }
            if (se.CreateTimeEnd != null)
            {
                builderSQl1.Append(@"    AND pd.checktime < :checktimeEnd
");
                parameters.Add(new OracleParameter(":checktimeEnd", OracleDbType.Date, se.CreateTimeEnd.Value, ParameterDirection.Input));
            }
            // Each first-branch filter is repeated here and its parameter is added a second time,
            // because a filter in only one branch would leave the other branch's rows unfiltered.
            if (!string.IsNullOrEmpty(se.GoodsIDS))
            {
                builderSQl1.Append("    AND instr(','||:GoodsIDS||',', ','||pd.GoodsId||',') > 0\n");
                parameters.Add(new OracleParameter(":GoodsIDS", OracleDbType.NVarchar2, se.GoodsIDS, ParameterDirection.Input));
            }
            if (se.ProductionLineID != null)
            {
                builderSQl1.Append("    AND pd.ProductionLineId = :ProductionLineID\n");
                parameters.Add(new OracleParameter(":ProductionLineID", OracleDbType.Int32, se.ProductionLineID, ParameterDirection.Input));
            }
            if (!string.IsNullOrEmpty(se.GroutingUserIDS))
            {
                builderSQl1.Append("    AND instr(','||:GroutingUserIDS||',', ','||pd.groutinguserid||',') > 0\n");
                parameters.Add(new OracleParameter(":GroutingUserIDS", OracleDbType.NVarchar2, se.GroutingUserIDS, ParameterDirection.Input));
            }
            if (!string.IsNullOrEmpty(se.GroutingLineIDS))
            {
                builderSQl1.Append("    AND instr(','||:GroutingLineIDS||',', ','||pd.groutinglineid||',') > 0\n");
                parameters.Add(new OracleParameter(":GroutingLineIDS", OracleDbType.NVarchar2, se.GroutingLineIDS, ParameterDirection.Input));
            }
            if (se.KilnID != null)
            {
                builderSQl1.Append("    AND pd.KilnID = :KilnID\n");
                parameters.Add(new OracleParameter(":KilnID", OracleDbType.Int32, se.KilnID, ParameterDirection.Input));
            }
            #endregion
            #region 其他
            // The EXISTS clause keeps a graded row only when an output-procedure record with the
            // same barcode and kiln car batch exists, using the same optional procedure filters.
            // ") ppcc" then closes the union. The inner joins drop rows whose line, kiln, goods or
            // type is missing. mstgoodstype2 is the type in the same account whose code equals the
            // first six characters of the goods type code; Oracle reads substr start 0 as 1, so
            // 'AB12345678' rolls up to 'AB1234'.
            string SQl3 = @"                   and exists
                 (select 1
                          from tp_pm_productiondata outpd
                         where outpd.barcode = pd.barcode
                   and (:in_rptSprocedureId is null or outpd.procedureid = :in_rptSprocedureId)
                   and (:in_OutProcedureIDS is null or instr(','||:in_OutProcedureIDS||',', ','||outpd.procedureid||',') > 0)
                           and outpd.valueflag = '1'
                           and outpd.kilncarbatchno = pd.kilncarbatchno)) ppcc
         inner join tp_pc_productionline pcpl
            on pcpl.productionlineid = ppcc.productionlineid
         inner join tp_mst_kiln mstkiln
            on mstkiln.kilnid = ppcc.kilnid
         inner join tp_mst_goods mstgoods
            on mstgoods.goodsid = ppcc.goodsid
         inner join tp_mst_goodstype mstgoodstype
            on mstgoodstype.goodstypeid = mstgoods.goodstypeid
           and mstgoodstype.accountid = mstgoods.accountid
         inner join tp_mst_goodstype mstgoodstype2
            on mstgoodstype2.goodstypecode =
               substr(mstgoodstype.goodstypecode, 0, 6)
           and mstgoodstype.accountid = mstgoodstype2.accountid
";
            builderSQl1.Append(SQl3);

            // This clause is appended right after the last ON condition, so it becomes part of
            // that inner join and acts as a filter. instr(...)=1 is a prefix match on the goods'
            // own type code: 'AB12' keeps 'AB1234xx' but not 'XAB12'.
            if (!string.IsNullOrEmpty(se.GoodsTypeIDS))
            {
                builderSQl1.Append("    AND instr(mstgoodstype.GOODSTYPECode,:GoodsTypeIDS)=1\n");
                parameters.Add(new OracleParameter(":GoodsTypeIDS", OracleDbType.NVarchar2, se.GoodsTypeIDS, ParameterDirection.Input));
            }

            // The four grouping sets produce detail rows, per line and type rows, per line and
            // kiln rows, and per line rows; there is no total across lines. The inner ORDER BY
            // sorts by line, kiln and type code, and ") qdgroup" closes the derived table read by
            // the outer select.
            string SQL4 = @"         group by grouping sets((pcpl.productionlinename, mstkiln.kilncode, mstgoodstype2.goodstypename,mstgoodstype2.goodstypecode),(pcpl.productionlinename, mstgoodstype2.goodstypename,mstgoodstype2.goodstypecode),(pcpl.productionlinename, mstkiln.kilncode),(pcpl.productionlinename))
         order by pcpl.productionlinename
                 ,mstkiln.kilncode
                 ,mstgoodstype2.goodstypecode
                 ) qdgroup
";
            builderSQl1.Append(SQL4);
            #endregion

            // Only the text is returned; the matching parameters are already in the caller's list.
            return builderSQl1.ToString();
        }
        #endregion

        #region 缺陷报表（窑别工序）
        /// <summary>
        /// Reports defect counts per line, procedure, defect and six-character goods type, with a
        /// defect rate against output at se.RptSProcedureID. OutKilnNumByGoodsType chooses the
        /// denominator: output counted per goods type, or one total across all types.
        /// </summary>
        public static ServiceResultEntity GetRPT040106SData(SUserInfo user,RPT040106_SE se)
        {
            IDBConnection db = null;
            try
            {
                // The connection is created here and closed in the finally block on the success
                // path, the no-data path and the exception path.
                db = ClsDbFactory.CreateDBConnection(DataBaseType.Oracle, DataManager.ConnectionString);

                #region 出窑量
                string sql,sql1;
                OracleParameter[] parms;
                // This per-type path computes defects and output in one statement and joins them
                // on the six-character type code.
                if (se.OutKilnNumByGoodsType)
                {
                    // DefectCount counts defect records, so a barcode with two defect rows counts
                    // twice. Left joins keep defect rows whose procedure, line, goods or type is
                    // missing, with null names. OUT counts records at the single :procedureid per
                    // six-character type. Defects whose type has no output row, or has a null type
                    // code, get a null OutKilnCount and a null DefectPercent. For example, 12
                    // defects against 400 output give 0.03. Both time bounds are inclusive here.
                    sql = @"SELECT Defect.productionlinename
      ,Defect.procedurename
      ,Defect.Defectcode
      ,Defect.Defectname
      ,Defect.goodstypename2
      ,Defect.DefectCount
      ,OUT.outNum OutKilnCount
      ,decode(OUT.outNum,
              0,
              to_number(NULL),
              ROUND(Defect.DefectCount / OUT.outNum, 4)) DefectPercent
  FROM (SELECT tp_pc_productionline.productionlinename
              ,tp_pc_procedure.procedurename
              ,TP_MST_DefectType.Defecttypename
              ,TP_MST_Defect.Defectcode
              ,TP_MST_Defect.Defectname
              ,goodstype2.goodstypename                goodstypename2
              ,goodstype2.goodstypecode                goodstypecode2
               --,COUNT(DISTINCT TP_PM_Defect.Barcode) DefectCount
              ,COUNT(TP_PM_Defect.Barcode) DefectCount
          FROM TP_PM_Defect
          LEFT JOIN tp_pc_procedure
            ON TP_PM_Defect.ProcedureID = tp_pc_procedure.ProcedureID
          LEFT JOIN tp_pc_productionline
            ON TP_PM_Defect.Productionlineid =
               tp_pc_productionline.Productionlineid
          LEFT JOIN TP_MST_Goods
            ON TP_PM_Defect.Goodsid = TP_MST_Goods.Goodsid
          LEFT JOIN TP_MST_GoodsType
            ON TP_MST_Goods.GoodsTypeID = TP_MST_GoodsType.GoodsTypeID
          LEFT JOIN TP_MST_GoodsType goodstype2
            ON goodstype2.goodstypecode =
               substr(TP_MST_GoodsType.goodstypecode, 0, 6)
           AND TP_MST_GoodsType.accountid = goodstype2.accountid
          LEFT JOIN TP_MST_Defect
            ON TP_PM_Defect.DefectID = TP_MST_Defect.DefectID
          LEFT JOIN TP_MST_DefectType
            ON TP_MST_Defect.DefectTypeID = TP_MST_DefectType.DefectTypeID
        --LEFT JOIN TP_PM_ProductionData
        --  ON TP_PM_ProductionData.ProductionDataID =
        --    TP_PM_Defect.ProductionDataID
         WHERE TP_PM_Defect.valueflag = '1'
              --AND tp_pc_procedure.ModelType = -1
           AND TP_PM_Defect.AccountID = :AccountID
           AND (:createtimebegin is null or TP_PM_Defect.createtime >= :createtimebegin)
           AND (:createtimeend is null or TP_PM_Defect.createtime <= :createtimeend)
           AND (:procedureids is null or instr(','||:procedureids||',', ','||TP_PM_Defect.ProcedureID||',') > 0)
           AND (:DefectCode is null or instr(TP_MST_Defect.Defectcode, :DefectCode) > 0)
           AND (:DefectName is null or instr(TP_MST_Defect.Defectname, :DefectName) > 0)
         GROUP BY tp_pc_productionline.productionlinename
                 ,tp_pc_procedure.procedurename
                 ,TP_MST_DefectType.Defecttypename
                 ,TP_MST_Defect.Defectcode
                 ,TP_MST_Defect.Defectname
                 ,goodstype2.goodstypecode
                 ,goodstype2.goodstypename) Defect
 LEFT JOIN ( SELECT gt2.goodstypecode goodstypecode2, COUNT(pd.barcode) outNum
  FROM tp_pm_productiondata pd
  LEFT JOIN tp_mst_goods g on g.goodsid = pd.goodsid
  LEFT JOIN tp_mst_goodstype gt on g.goodstypeid = gt.goodstypeid
  LEFT JOIN tp_mst_goodstype gt2 on gt2.AccountID = :AccountID and gt2.goodstypecode = substr(gt.goodstypecode, 0, 6)
 WHERE pd.valueflag = '1'
   AND pd.procedureid = :procedureid
   AND pd.AccountID = :AccountID
   AND (:createtimebegin is null or pd.createtime >= :createtimebegin)
   AND (:createtimeend is null or pd.createtime <= :createtimeend)
 GROUP BY gt2.goodstypecode) OUT 
  ON OUT.goodstypecode2 = Defect.goodstypecode2 
";
                    // Nullable search values are passed as they are, and the SQL's "is null or"
                    // tests skip a bound whose value is null. DefectCode and DefectName are
                    // substring matches, and ProcedureIDS is a comma-list membership test on
                    // defects. :procedureid is the single output procedure used for the
                    // denominator.
                    parms = new OracleParameter[]{
                    new OracleParameter(":AccountID", OracleDbType.Int32, user.AccountID, ParameterDirection.Input)
                    ,new OracleParameter(":createtimebegin", OracleDbType.Date, se.CreateTimeStart, ParameterDirection.Input)
                    ,new OracleParameter(":createtimeend", OracleDbType.Date, se.CreateTimeEnd, ParameterDirection.Input)
                    ,new OracleParameter(":procedureids", OracleDbType.NVarchar2, se.ProcedureIDS, ParameterDirection.Input)
                    ,new OracleParameter(":DefectCode", OracleDbType.NVarchar2, se.DefectCode, ParameterDirection.Input)
                    ,new OracleParameter(":DefectName", OracleDbType.NVarchar2, se.DefectName, ParameterDirection.Input)
                    ,new OracleParameter(":procedureid", OracleDbType.Int32, se.RptSProcedureID, ParameterDirection.Input)
                    };   
                }
                else{
                    // This path first counts total output at the report procedure within the same
                    // inclusive time window, with no split by goods type.
                    sql1 = @"SELECT COUNT(pd.barcode) 
  FROM tp_pm_productiondata pd
 WHERE pd.valueflag = '1'
   AND pd.procedureid = :procedureid
   AND pd.AccountID = :AccountID
   AND (:createtimebegin is null or pd.createtime >= :createtimebegin)
   AND (:createtimeend is null or pd.createtime <= :createtimeend)";
                    parms = new OracleParameter[]{
                    new OracleParameter(":AccountID", OracleDbType.Int32, user.AccountID, ParameterDirection.Input)
                    , new OracleParameter(":procedureid", OracleDbType.Int32, se.RptSProcedureID, ParameterDirection.Input)
                    ,new OracleParameter(":createtimebegin", OracleDbType.Date, se.CreateTimeStart, ParameterDirection.Input)
                    ,new OracleParameter(":createtimeend", OracleDbType.Date, se.CreateTimeEnd, ParameterDirection.Input)
                    };
                    // COUNT yields 0 when nothing matches, so the text result always converts to a
                    // number that is then bound into the detail query.
                    int OutKilnCount = Convert.ToInt32(db.GetSqlResultToStr(sql1, parms));

                    // Defects are grouped the same way as the per-type path, but without the type
                    // code. Every row shares the precomputed total through :OutKilnCount. For
                    // example, 2000 output and 30 defects give 0.015, and 0 output gives a null
                    // rate.
                    sql = @"SELECT Defect.productionlinename
      ,Defect.procedurename
      ,Defect.Defectcode
      ,Defect.Defectname
      ,Defect.goodstypename2
      ,Defect.DefectCount
      ,:OutKilnCount OutKilnCount
      ,decode(:OutKilnCount,
              0,
               to_number(NULL),
              ROUND(Defect.DefectCount / :OutKilnCount, 4)) DefectPercent
  FROM (SELECT tp_pc_productionline.productionlinename
              ,tp_pc_procedure.procedurename
              ,TP_MST_DefectType.Defecttypename
              ,TP_MST_Defect.Defectcode
              ,TP_MST_Defect.Defectname
              ,goodstype2.goodstypename                goodstypename2
              ,:OutKilnCount                           OutKilnCount
               --,COUNT(DISTINCT TP_PM_Defect.Barcode) DefectCount
              ,COUNT(TP_PM_Defect.Barcode) DefectCount
          FROM TP_PM_Defect
          LEFT JOIN tp_pc_procedure
            ON TP_PM_Defect.ProcedureID = tp_pc_procedure.ProcedureID
          LEFT JOIN tp_pc_productionline
            ON TP_PM_Defect.Productionlineid =
               tp_pc_productionline.Productionlineid
          LEFT JOIN TP_MST_Goods
            ON TP_PM_Defect.Goodsid = TP_MST_Goods.Goodsid
          LEFT JOIN TP_MST_GoodsType
            ON TP_MST_Goods.GoodsTypeID = TP_MST_GoodsType.GoodsTypeID
          LEFT JOIN TP_MST_GoodsType goodstype2
            ON goodstype2.goodstypecode =
               substr(TP_MST_GoodsType.goodstypecode, 0, 6)
           AND TP_MST_GoodsType.accountid = goodstype2.accountid
          LEFT JOIN TP_MST_Defect
            ON TP_PM_Defect.DefectID = TP_MST_Defect.DefectID
          LEFT JOIN TP_MST_DefectType
            ON TP_MST_Defect.DefectTypeID = TP_MST_DefectType.DefectTypeID
        --LEFT JOIN TP_PM_ProductionData
        --  ON TP_PM_ProductionData.ProductionDataID =
        --    TP_PM_Defect.ProductionDataID
         WHERE TP_PM_Defect.valueflag = '1'
              --AND tp_pc_procedure.ModelType = -1
           AND TP_PM_Defect.AccountID = :AccountID
           AND (:createtimebegin is null or TP_PM_Defect.createtime >= :createtimebegin)
           AND (:createtimeend is null or TP_PM_Defect.createtime <= :createtimeend)
           AND (:procedureids is null or instr(','||:procedureids||',', ','||TP_PM_Defect.ProcedureID||',') > 0)
           AND (:DefectCode is null or instr(TP_MST_Defect.Defectcode, :DefectCode) > 0)
           AND (:DefectName is null or instr(TP_MST_Defect.Defectname, :DefectName) > 0)
         GROUP BY tp_pc_productionline.productionlinename
                 ,tp_pc_procedure.procedurename
                 ,TP_MST_DefectType.Defecttypename
                 ,TP_MST_Defect.Defectcode
                 ,TP_MST_Defect.Defectname
                 ,goodstype2.goodstypename) Defect";

                    // This parameter set differs from the count query's: it drops :procedureid and
                    // adds the computed OutKilnCount.
                    parms = new OracleParameter[]{
                    new OracleParameter(":AccountID", OracleDbType.Int32, user.AccountID, ParameterDirection.Input)
                    ,new OracleParameter(":createtimebegin", OracleDbType.Date, se.CreateTimeStart, ParameterDirection.Input)
                    ,new OracleParameter(":createtimeend", OracleDbType.Date, se.CreateTimeEnd, ParameterDirection.Input)
                    ,new OracleParameter(":procedureids", OracleDbType.NVarchar2, se.ProcedureIDS, ParameterDirection.Input)
                    ,new OracleParameter(":DefectCode", OracleDbType.NVarchar2, se.DefectCode, ParameterDirection.Input)
                    ,new OracleParameter(":DefectName", OracleDbType.NVarchar2, se.DefectName, ParameterDirection.Input)
                    ,new OracleParameter(":OutKilnCount", OracleDbType.Int32, OutKilnCount, ParameterDirection.Input)
                    };
                }

                #endregion

                // Whichever statement the branch chose is run here with its own parameter array.
                DataTable dt = db.GetSqlResultToDt(sql, parms);

                #region 封装数据结构(返回数据)

                ServiceResultEntity sret = new ServiceResultEntity();

                // A null or empty table is reported as NoData with no Data set, so callers check
                // Status before reading tables.
                if (dt == null || dt.Rows.Count == 0)
                {
                    sret.Status = ServiceResultStatus.NoData;
                    return sret;
                }

                // The single result table is placed in a new DataSet, so callers read it as the
                // first table.
                sret.Data = new DataSet();
                sret.Data.Tables.Add(dt);

                #endregion

                return sret;
            }
            catch (Exception ex)
            {
                // The exception propagates to the caller, and the finally block below still closes
                // the connection.
                throw ex;
            }
            finally
            {
                //关闭数据库连接
                if (db != null && db.ConnState == System.Data.ConnectionState.Open)
                {
                    // The connection is closed only when it is open, which covers a connection
                    // that failed before opening.
                    db.Close();
                }
            }
        }
        #endregion
    }
}
