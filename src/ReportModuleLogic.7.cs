/*
 * Builds and runs Oracle statements for product qualification-rate reports by production line,
 * kiln and goods type. The two private builders assemble SQL in a StringBuilder. For each filter
 * set in the search entity they append a condition and add the matching OracleParameter to the
 * caller's list, then return the text for the caller to run. GetRPT040105SData opens a connection
 * and runs a grouting-count query and then a second statement. It matches the two results in
 * memory by parent type code to add per-grouted-piece ratios, and returns the table in a
 * ServiceResultEntity. Rows of each report are told apart by the grouping_id value the SQL returns
 * as gid.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Brisalin.LANLEVO.PRD.Service.DataModels;
using Brisalin.LANLEVO.PRD.WCF.DataModels;
using Brisalin.LANLEVO.PRD.Basics.DataAccess;
using Brisalin.LANLEVO.PRD.Basics.BaseResources.Constant;
using System.Data;
using Oracle.DataAccess.Client;
namespace Brisalin.LANLEVO.PRD.Service.ReportModuleLogic
{
    /// <summary>
    /// 报表统计逻辑类
    /// </summary>
    public partial class ReportModuleLogic
    {
        #region 产品合格率统计表报表(施釉之前)
        /// <summary>
        /// 产品合格率统计表报表(施釉之前)
        /// </summary>
        /// <param name="user">用户信息</param>
        /// <param name="se">查询条件</param>
        /// <param name="parameters">SQL参数</param>
        private static string GetRPT040104S1SQL(SUserInfo user, RPT040104_SE se, ref List<OracleParameter> parameters)
        {
            // Both values are bound first because the fixed text refers to them in the kiln-out
            // branch, the grading branch and its exists test. The list belongs to the caller and
            // is only appended to.
            parameters.Add(new OracleParameter(":in_AccountID", OracleDbType.Int32, user.AccountID, ParameterDirection.Input));
            parameters.Add(new OracleParameter(":in_rptSprocedureId", OracleDbType.Int32, se.RptSProcedureID, ParameterDirection.Input));

            // The outer select turns grouping_id into labels. Its bits are 8 for line, 4 for kiln,
            // 2 for parent type and 1 for goods code. Detail rows are gid 0. The set without goods
            // code is gid 1 (小计 per parent type), the set of line and kiln is 2+1=3 (合计 per kiln),
            // and the line-only set is 4+2+1=7, labelled 总计. Each percent is count/OutKilnCount
            // rounded to four places, or null when OutKilnCount is 0. Example: 200 out of kiln
            // with 10 bad, 4 refired and 6 substandard gives GoodCount 180, GoodPercent 0.9,
            // Qualified 190 and QualifiedPercent 0.95.
            string rptsql = @"select qdgroup.gid
              ,decode(qdgroup.gid, 7, '总计', qdgroup.productionlinename) productionlinename
              ,decode(qdgroup.gid
                     ,3
                     ,'合计[' || qdgroup.kilncode || ']'
                     ,7
                     ,'--'
                     ,qdgroup.kilncode) kilncode
              ,decode(qdgroup.gid
                     ,1
                     ,'小计[' || qdgroup.goodstypename2 || ']'
                     ,0
                     ,qdgroup.goodstypename2
                     ,'--') goodstypename2
              ,decode(qdgroup.gid, 0, qdgroup.goodstypename, '--') goodstypename
              ,decode(qdgroup.gid, 0, qdgroup.goodscode, '--') goodscode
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
                                  ,mstgoodstype2.goodstypecode
                                  ,mstgoods.goodscode) gid
                      ,pcpl.productionlinename
                      ,mstkiln.kilncode
                      ,mstgoodstype2.goodstypename goodstypename2
                      ,mstgoodstype.goodstypename
                      ,mstgoods.goodscode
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
                           and pd.procedureid = :in_rptSprocedureId
                           and pd.accountid = :in_AccountID
";
            // Rows of the first union branch carry level 0 and each counts once as OutKilnCount.
            // Grading rows carry their own level, and GoodCount is the level-0 count minus levels
            // 5, 6 and 7. The text so far stops inside the first branch's where clause, so the
            // conditions appended next narrow only the kiln-out rows.
            StringBuilder sb = new StringBuilder(rptsql);

            // Each filter is added only when set, so an empty search entity covers every line,
            // kiln and goods of the account. On createtime the start is inclusive and the end
            // exclusive, so an end at midnight leaves out that day.
            if (se.CreateTimeStart != null)
            {
                sb.Append(@"    AND pd.createtime >= :CreateTimeStart
");
                parameters.Add(new OracleParameter(":CreateTimeStart", OracleDbType.Date, se.CreateTimeStart.Value, ParameterDirection.Input));
            }
            if (se.CreateTimeEnd != null)
            {
                sb.Append(@"    AND pd.createtime < :CreateTimeEnd
");
                parameters.Add(new OracleParameter(":CreateTimeEnd", OracleDbType.Date, se.CreateTimeEnd.Value, ParameterDirection.Input));
            }
            // Wrapping both the list and the id in commas matches whole ids only. For '3,15' the
            // text is ',3,15,', which holds ',15,' but not ',1,' or ',5,'.
            if (!string.IsNullOrEmpty(se.GoodsIDS))
            {
                sb.Append(@"    AND instr(','||:GoodsIDS||',', ','||pd.GoodsId||',') > 0
");
                parameters.Add(new OracleParameter(":GoodsIDS", OracleDbType.NVarchar2, se.GoodsIDS, ParameterDirection.Input));
            }
            if (se.ProductionLineID != null)
            {
                sb.Append(@"    AND pd.ProductionLineId = :ProductionLineID
");
                parameters.Add(new OracleParameter(":ProductionLineID", OracleDbType.Int32, se.ProductionLineID, ParameterDirection.Input));
            }
            // Grouting user ids and grouting line ids below are comma lists matched the same
            // whole-id way.
            if (!string.IsNullOrEmpty(se.GroutingUserIDS))
            {
                sb.Append(@"    AND instr(','||:GroutingUserIDS||',', ','||pd.groutinguserid||',') > 0
");
                parameters.Add(new OracleParameter(":GroutingUserIDS", OracleDbType.NVarchar2, se.GroutingUserIDS, ParameterDirection.Input));

            }
            if (!string.IsNullOrEmpty(se.GroutingLineIDS))
            {
                sb.Append(@"    AND instr(','||:GroutingLineIDS||',', ','||pd.groutinglineid||',') > 0
");
                parameters.Add(new OracleParameter(":GroutingLineIDS", OracleDbType.NVarchar2, se.GroutingLineIDS, ParameterDirection.Input));

            }
            if (se.KilnID != null)
            {
                sb.Append(@"    AND pd.KilnID = :KilnID
");
                parameters.Add(new OracleParameter(":KilnID", OracleDbType.Int32, se.KilnID, ParameterDirection.Input));
            }

            // The second branch takes grading rows, meaning modeltype -1 with a non-empty kiln car
            // batch number. Distinct makes a repeated row for the same barcode, batch and level
            // count once, and its level id feeds BadCount, ReFireCount and SubstandardCount.
            rptsql = @"                union all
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
            sb.Append(rptsql);
            // The same start and end values apply here to checktime rather than createtime, under
            // their own parameter names, so grades are chosen by when they were checked.
            if (se.CreateTimeStart != null)
            {
                sb.Append(@"    AND pd.checktime >= :checktimeStart
");
                parameters.Add(new OracleParameter(":checktimeStart", OracleDbType.Date, se.CreateTimeStart.Value, ParameterDirection.Input));
            }
            if (se.CreateTimeEnd != null)
            {
                sb.Append(@"    AND pd.checktime < :checktimeEnd
");
                parameters.Add(new OracleParameter(":checktimeEnd", OracleDbType.Date, se.CreateTimeEnd.Value, ParameterDirection.Input));
            }
            // The remaining filters repeat those of the first branch so both sides of the union
            // cover the same goods, lines, grouting users and kilns. Each value is added to the
            // list again under the same name.
            if (!string.IsNullOrEmpty(se.GoodsIDS))
            {
                sb.Append(@"    AND instr(','||:GoodsIDS||',', ','||pd.GoodsId||',') > 0
");
                parameters.Add(new OracleParameter(":GoodsIDS", OracleDbType.NVarchar2, se.GoodsIDS, ParameterDirection.Input));
            }
            if (se.ProductionLineID != null)
            {
                sb.Append(@"    AND pd.ProductionLineId = :ProductionLineID
");
                parameters.Add(new OracleParameter(":ProductionLineID", OracleDbType.Int32, se.ProductionLineID, ParameterDirection.Input));
            }
            if (!string.IsNullOrEmpty(se.GroutingUserIDS))
            {
                sb.Append(@"    AND instr(','||:GroutingUserIDS||',', ','||pd.groutinguserid||',') > 0
");
                parameters.Add(new OracleParameter(":GroutingUserIDS", OracleDbType.NVarchar2, se.GroutingUserIDS, ParameterDirection.Input));

            }
            if (!string.IsNullOrEmpty(se.GroutingLineIDS))
            {
                sb.Append(@"    AND instr(','||:GroutingLineIDS||',', ','||pd.groutinglineid||',') > 0
");
                parameters.Add(new OracleParameter(":GroutingLineIDS", OracleDbType.NVarchar2, se.GroutingLineIDS, ParameterDirection.Input));

            }
            if (se.KilnID != null)
            {
                sb.Append(@"    AND pd.KilnID = :KilnID
");
                parameters.Add(new OracleParameter(":KilnID", OracleDbType.Int32, se.KilnID, ParameterDirection.Input));
            }


            // The exists test keeps a grade only when the same barcode and kiln car batch have a
            // valid row at the report procedure, so grades with no matching kiln-out are not
            // counted. mstgoodstype2 is the parent type whose code is the first six characters of
            // the goods type code; Oracle reads a substr start of 0 as 1.
            rptsql = @"                   and exists
                 (select 1
                          from tp_pm_productiondata outpd
                         where outpd.barcode = pd.barcode
                           and outpd.procedureid = :in_rptSprocedureId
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
            sb.Append(rptsql);
            // This condition becomes part of the ON clause of the last inner join, which drops
            // rows just as a where would. It is a prefix match, so 'AB' keeps every type code
            // beginning with 'AB'.
            if (!string.IsNullOrEmpty(se.GoodsTypeIDS))
            {
                sb.Append(@"    AND instr(mstgoodstype.GOODSTYPECode,:GoodsTypeIDS)=1
");
                parameters.Add(new OracleParameter(":GoodsTypeIDS", OracleDbType.NVarchar2, se.GoodsTypeIDS, ParameterDirection.Input));
            }

            // The sets give detail rows plus subtotals per parent type, per kiln and per line.
            // Inside this subquery rows are sorted by line, kiln and codes, and the nulls in
            // rolled-up columns sort after the detail values in ascending order.
            rptsql = @"         group by grouping sets((pcpl.productionlinename, mstkiln.kilncode, mstgoodstype2.goodstypecode, mstgoodstype2.goodstypename, mstgoodstype.goodstypecode, mstgoodstype.goodstypename, mstgoods.goodscode),(pcpl.productionlinename, mstkiln.kilncode, mstgoodstype2.goodstypecode, mstgoodstype2.goodstypename),(pcpl.productionlinename, mstkiln.kilncode),(pcpl.productionlinename))
         order by pcpl.productionlinename
                 ,mstkiln.kilncode
                 ,mstgoodstype2.goodstypecode
                 ,mstgoodstype.goodstypecode
                 ,mstgoods.goodscode) qdgroup
";
            sb.Append(rptsql);
            return sb.ToString();
        }
        #endregion

        #region 产品合格率统计表报表(入窑)
        /// <summary>
        /// 产品合格率统计表报表(入窑)
        /// </summary>
        /// <param name="user">用户信息</param>
        /// <param name="se">查询条件</param>
        public static ServiceResultEntity GetRPT040105SData(SUserInfo user, RPT040105_SE se)
        {
            // dbConn stays null until the factory returns, which lets the finally block tell
            // whether there is anything to close.
            IDBConnection dbConn = null;
            try
            {
                dbConn = ClsDbFactory.CreateDBConnection(DataBaseType.Oracle, DataManager.ConnectionString);
                List<OracleParameter> parameters = new List<OracleParameter>();
                // Counts grouted pieces that have a barcode, per six-character parent type code.
                // The empty grouping set adds a grand-total row whose goodstypecode2 is null.
                string sql = @"SELECT substr(gt.goodstypecode, 1, 6) goodstypecode2, COUNT(*) barcodecount
  FROM tp_pm_groutingdailydetail gdd
 INNER JOIN tp_mst_goods g
    ON g.goodsid = gdd.goodsid
 INNER JOIN tp_mst_goodstype gt
    ON gt.goodstypeid = g.goodstypeid
 WHERE gdd.accountid = :accountid
   AND gdd.valueflag = '1'
   AND gdd.groutingdate >= :datebegin
   AND gdd.groutingdate <= :dateend
   AND gdd.groutingflag = '1'
   AND gdd.barcode IS NOT NULL
 GROUP BY GROUPING SETS(substr(gt.goodstypecode, 1, 6),())";
                parameters.Add(new OracleParameter(":accountid", OracleDbType.Int32, user.AccountID, ParameterDirection.Input));
                // Both dates must be set, since .Value on an empty nullable throws
                // InvalidOperationException. .Date drops the time, so with the inclusive <= the
                // whole end day is counted even when the end is 14:30.
                parameters.Add(new OracleParameter(":datebegin", OracleDbType.Date, se.CreateTimeStart.Value.Date, ParameterDirection.Input));
                parameters.Add(new OracleParameter(":dateend", OracleDbType.Date, se.CreateTimeEnd.Value.Date, ParameterDirection.Input));
                DataTable dt1st = dbConn.GetSqlResultToDt(sql, parameters.ToArray());

                // Cleared so the second statement is bound with only its own parameters.
                parameters.Clear();
                sql = GetRPT040105S1SQL(user, se, ref parameters);
                DataTable dt = dbConn.GetSqlResultToDt(sql, parameters.ToArray());
                ServiceResultEntity res = new ServiceResultEntity();
                // Only an empty second result gives NoData; grouting counts alone never produce a
                // report.
                if (dt == null || dt.Rows.Count == 0)
                {
                    res.Status = ServiceResultStatus.NoData;
                    return res;
                }
                // Added after the query so every row has the ratio columns. Skipped rows keep
                // DBNull in all three.
                dt.Columns.Add("GCount", typeof(int));
                dt.Columns.Add("OutGCount", typeof(decimal));
                dt.Columns.Add("GoodGCount", typeof(decimal));

                foreach (DataRow r in dt.Rows)
                {
                    // Only gid 2 and 3 rows get ratios. Any gid above 3 leaves first null and
                    // falls to the unmatched branch below.
                    int gid = Convert.ToInt32(r["gid"]);
                    if (gid < 2)
                    {
                        continue;
                    }
                    int OutKilnCount = Convert.ToInt32(r["OutKilnCount"]);
                    int Qualified = Convert.ToInt32(r["Qualified"]);

                    DataRow[] first = null;
                    if (gid == 2)
                    {
                        // Quotes are doubled so that a code containing ' still parses in the
                        // DataTable.Select filter expression.
                        first = dt1st.Select("goodstypecode2 = '" + r["goodstypecode2"].ToString().Replace("'", "''") + "'");
                    }
                    else if (gid == 3)
                    {
                        // The grand-total grouting row is the one whose goodstypecode2 is null.
                        first = dt1st.Select("goodstypecode2 is null");
                    }
                    if (first != null && first.Length > 0)
                    {
                        // Multiplying by 1.0 forces a double division; integer division would give
                        // 450/500 = 0. For 450 out of kiln and 420 qualified against 500 grouted
                        // pieces, the ratios are 0.9 and 0.84, rounded to four places.
                        int barcodecount = Convert.ToInt32(first[0]["barcodecount"]);
                        r["GCount"] = barcodecount;
                        r["OutGCount"] = Math.Round(((OutKilnCount * 1.0) / barcodecount), 4);
                        r["GoodGCount"] = Math.Round(((Qualified * 1.0) / barcodecount), 4);
                    }
                    else
                    {
                        // With no matching grouting count, GCount is 0 and both ratios are DBNull.
                        r["GCount"] = 0;
                        r["OutGCount"] = DBNull.Value;
                        r["GoodGCount"] = DBNull.Value;
                    }

                }
                res.Data = new DataSet();
                res.Data.Tables.Add(dt);
                return res;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // Closes only a connection that is open; exceptions from either query pass through
                // here first.
                if (dbConn != null && dbConn.ConnState == ConnectionState.Open)
                {
                    dbConn.Close();
                }
            }
        }
        /// <summary>
        /// Here each distinct kiln-out piece counts once, and its grade comes from a left join to
        /// its latest grading row rather than from a union of rows.
        /// </summary>
        private static string GetRPT040105SSQL(SUserInfo user, RPT040105_SE se, ref List<OracleParameter> parameters)
        {
            // OutProcedureIDS and in_rptSprocedureId are always bound. The text tests each for
            // null, so a null value drops that condition instead of matching nothing.
            parameters.Add(new OracleParameter(":AccountID", OracleDbType.Int32, user.AccountID, ParameterDirection.Input));
            parameters.Add(new OracleParameter(":OutProcedureIDS", OracleDbType.Varchar2, se.OutProcedureIDS, ParameterDirection.Input));
            parameters.Add(new OracleParameter(":in_rptSprocedureId", OracleDbType.Int32, se.RptSProcedureID, ParameterDirection.Input));

            // grouping_id bits are 4 for line, 2 for kiln and 1 for parent type. Detail rows are
            // gid 0, line plus type is gid 2 (合计 per type), line plus kiln is gid 1 (合计 per kiln)
            // and line alone is gid 3 (总计). Every group sums rows that each give OutKilnCount 1,
            // so the divisor is at least 1. to_char with '990.00' shows 180 of 200 as ' 90.00%',
            // with a leading blank for the sign. A piece with no grade row gets a null level,
            // fails the in (5, 6, 7) test and counts as good.
            string rptsql = @"
select qdgroup.gid,
       decode(qdgroup.gid, 3, '总计', 0, qdgroup.productionlinename, '--') productionlinename,
       decode(qdgroup.gid, 1, '合计【'||qdgroup.kilncode||'】', 0, qdgroup.kilncode, '--') kilncode,
       decode(qdgroup.gid, 2, '合计【'||qdgroup.goodstypename2||'】', 0, qdgroup.goodstypename2, '--') goodstypename2,
       qdgroup.goodstypecode2,
       qdgroup.OutKilnCount,
       qdgroup.GoodCount,
       to_char((qdgroup.GoodCount / qdgroup.OutKilnCount) * 100, '990.00') || '%' GoodPercent,
       qdgroup.SubstandardCount,
       to_char((qdgroup.SubstandardCount / qdgroup.OutKilnCount) * 100,
               '990.00') || '%' SubstandardPercent,
       qdgroup.GoodCount+qdgroup.BadCount Qualified,
       to_char(((qdgroup.GoodCount + qdgroup.BadCount) / qdgroup.OutKilnCount) * 100,
               '990.00') || '%' QualifiedPercent,
       qdgroup.BadCount,
       to_char((qdgroup.BadCount / qdgroup.OutKilnCount) * 100, '990.00') || '%' BadPercent,
       qdgroup.ReFireCount,
       to_char((qdgroup.ReFireCount / qdgroup.OutKilnCount) * 100,
               '990.00') || '%' ReFirePercent
  from (select grouping_id(pcpl.productionlinename,
                           mstkiln.kilncode,
                           mstgoodstype2.goodstypecode) gid,
               pcpl.productionlinename,
               mstkiln.kilncode,
               mstgoodstype2.goodstypecode goodstypecode2,
               mstgoodstype2.goodstypename goodstypename2,
               sum(qd.OutKilnCount) OutKilnCount,
               sum(qd.GoodCount) GoodCount,
               sum(qd.SubstandardCount) SubstandardCount,
               sum(qd.BadCount) BadCount,
               sum(qd.ReFireCount) ReFireCount
          from (select --pdbc.barcode,
                 pdbc.productionlineid,
                 pdbc.goodsid,
                 pdbc.kilnid,
                 1 OutKilnCount,
                 case
                   when glt.goodsleveltypeid in (5, 6, 7) then
                    0
                   else
                    1
                 end GoodCount,
                 case
                   when glt.goodsleveltypeid = 7 then
                    1
                   else
                    0
                 end SubstandardCount,
                 case
                   when glt.goodsleveltypeid = 6 then
                    1
                   else
                    0
                 end ReFireCount,
                 case
                   when glt.goodsleveltypeid = 5 then
                    1
                   else
                    0
                 end BadCount
                  from (select distinct pd.barcode,
                                        pd.productionlineid,
                                        pd.goodsid,
                                        pd.kilnid,
                                        pd.kilncarbatchno
                          from tp_pm_productiondata pd
                         where pd.valueflag = '1'
                           and (:in_rptSprocedureId is null or pd.procedureid = :in_rptSprocedureId) 
                           and (:OutProcedureIDS is null or instr(','||:OutProcedureIDS||',', ','||pd.procedureid||',') > 0) 
                           and pd.AccountID = :AccountID
";
            StringBuilder sb = new StringBuilder(rptsql);
            if (se.CreateTimeStart != null)
            {
                sb.Append(@"    AND pd.createtime >= :CreateTimeStart
");
            }
            // The grading subquery below always tests :CreateTimeStart, so it is always bound;
            // without a start date it takes the grades of any date.
            parameters.Add(new OracleParameter(":CreateTimeStart", OracleDbType.Date, se.CreateTimeStart ?? DateTime.MinValue, ParameterDirection.Input));
            // Unlike the kiln-out filter of the glazing report, the end bound on createtime here
            // is inclusive (<=).
            if (se.CreateTimeEnd != null)
            {
                sb.Append(@"    AND pd.createtime <= :CreateTimeEnd
");
                parameters.Add(new OracleParameter(":CreateTimeEnd", OracleDbType.Date, se.CreateTimeEnd.Value, ParameterDirection.Input));
            }
            // The id lists here are matched as whole comma-separated ids, as in the other report.
            if (!string.IsNullOrEmpty(se.GoodsIDS))
            {
                sb.Append(@"    AND instr(','||:GoodsIDS||',', ','||pd.GoodsId||',') > 0
");
                parameters.Add(new OracleParameter(":GoodsIDS", OracleDbType.NVarchar2, se.GoodsIDS, ParameterDirection.Input));
            }
            if (se.ProductionLineID != null)
            {
                sb.Append(@"    AND pd.ProductionLineId = :ProductionLineID
");
                parameters.Add(new OracleParameter(":ProductionLineID", OracleDbType.Int32, se.ProductionLineID, ParameterDirection.Input));
            }
            if (!string.IsNullOrEmpty(se.GroutingUserIDS))
            {
                sb.Append(@"    AND instr(','||:GroutingUserIDS||',', ','||pd.groutinguserid||',') > 0
");
                parameters.Add(new OracleParameter(":GroutingUserIDS", OracleDbType.NVarchar2, se.GroutingUserIDS, ParameterDirection.Input));

            }
            if (!string.IsNullOrEmpty(se.GroutingLineIDS))
            {
                sb.Append(@"    AND instr(','||:GroutingLineIDS||',', ','||pd.groutinglineid||',') > 0
");
                parameters.Add(new OracleParameter(":GroutingLineIDS", OracleDbType.NVarchar2, se.GroutingLineIDS, ParameterDirection.Input));

            }
            if (se.KilnID != null)
            {
                sb.Append(@"    AND pd.KilnID = :KilnID
");
                parameters.Add(new OracleParameter(":KilnID", OracleDbType.Int32, se.KilnID, ParameterDirection.Input));
            }

            // ROW_NUMBER over barcode and kiln car batch, ordered by productiondataid descending,
            // keeps only the highest id, so a regraded piece counts by its last grade. The left
            // join keeps pieces that have no grade row.
            rptsql = @"                        ) pdbc
                  left join (select kcbc.barcode, kcbc.kilncarbatchno, kcbc.goodsleveltypeid
                              from (select pd.barcode,
                                           pd.kilncarbatchno,
                                           pd.goodsleveltypeid,
                                           pd.productiondataid,
                                           ROW_NUMBER() OVER(PARTITION BY pd.barcode, pd.kilncarbatchno ORDER BY pd.productiondataid desc) AS dataid
                                      from tp_pm_productiondata pd
                                     where pd.valueflag = '1'
                                       and pd.AccountID = :AccountID
                                       and length(pd.kilncarbatchno) > 0
                                       AND pd.createtime >= :CreateTimeStart
                                       and pd.modeltype = -1) kcbc
                             where kcbc.dataid = 1) glt
                    on pdbc.kilncarbatchno = glt.kilncarbatchno
                   and pdbc.barcode = glt.barcode) qd
         inner join tp_pc_productionline pcpl
            on pcpl.productionlineid = qd.productionlineid
         inner join tp_mst_kiln mstkiln
            on mstkiln.kilnid = qd.kilnid
         inner join tp_mst_goods mstgoods
            on mstgoods.goodsid = qd.goodsid
         inner join tp_mst_goodstype mstgoodstype
            on mstgoodstype.goodstypeid = mstgoods.goodstypeid
         inner join tp_mst_goodstype mstgoodstype2
            on mstgoodstype2.goodstypecode =
               substr(mstgoodstype.goodstypecode, 0, 6)
           and mstgoodstype.accountid = mstgoodstype2.accountid
         where 1=1
";
            sb.Append(rptsql);
            // Here GoodsTypeIDS is a comma list of goods type ids on mstgoods, matched as whole
            // ids after where 1=1, not the code-prefix match of the glazing report.
            if (!string.IsNullOrEmpty(se.GoodsTypeIDS))
            {
                sb.Append(@"    AND instr(','||:GoodsTypeIDS||',', ','||mstgoods.GOODSTYPEId||',') > 0
");
                parameters.Add(new OracleParameter(":GoodsTypeIDS", OracleDbType.NVarchar2, se.GoodsTypeIDS, ParameterDirection.Input));
            }

            // The per-type set leaves out the kiln, so a type's rows from several kilns of one
            // line roll up into one gid 2 row. Rows are sorted inside the subquery by line, kiln
            // and parent type name.
            rptsql = @"         group by grouping sets((pcpl.productionlinename,
                                 mstkiln.kilncode,
                                 mstgoodstype2.goodstypecode,
                                 mstgoodstype2.goodstypename),
                                (pcpl.productionlinename,
                                 mstgoodstype2.goodstypecode,
                                 mstgoodstype2.goodstypename),
                                (pcpl.productionlinename,
                                 mstkiln.kilncode),
                                 pcpl.productionlinename)
         order by pcpl.productionlinename,
                  mstkiln.kilncode,
                  mstgoodstype2.goodstypename
       ) qdgroup
";
            sb.Append(rptsql);
            return sb.ToString();
        }
        #endregion
    }
}
