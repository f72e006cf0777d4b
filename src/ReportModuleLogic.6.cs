/*
 * Builds and runs Oracle kiln-output report queries that count each piece leaving the kiln and
 * split the count into good, bad, re-fire and substandard grades. Each SQL builder starts from
 * fixed text and appends a filter clause only for search criteria that are set. For each appended
 * clause it adds the matching bind parameter to the list the caller passes in, so the text and the
 * list must be built together before the query runs. GetRPT040104SData creates that list, runs the
 * built text through the database connection and wraps any rows in a result. The queries use
 * GROUPING SETS, and a grouping_id value tells detail rows apart from subtotal and total rows.
 */
using System;
using System.Collections.Generic;
using System.Text;

using System.Data;
using Oracle.DataAccess.Client;

using Brisalin.LANLEVO.PRD.WCF.DataModels;
using Brisalin.LANLEVO.PRD.Basics.DataAccess;
using Brisalin.LANLEVO.PRD.Service.DataModels;

namespace Brisalin.LANLEVO.PRD.Service.ReportModuleLogic
{
    public partial class ReportModuleLogic
    {
        /// <summary>
        /// Returns the report SQL for the RPT040103 search. It builds the text in pieces and fills
        /// parameters as it goes, so every placeholder it appends gets a matching parameter entry.
        /// </summary>
        private static string GetRPT040103S1SQL(SUserInfo user, RPT040103_SE se, ref List<OracleParameter> parameters)
        {
            // These three values are used by every query, whatever the filters.
            // :in_rptSprocedureId selects the out-of-kiln records in both union branches.
            // :in_rptProcedureId picks the reported procedures in the exists test further down.
            parameters.Add(new OracleParameter(":in_AccountID", OracleDbType.Int32, user.AccountID, ParameterDirection.Input));
            parameters.Add(new OracleParameter(":in_rptProcedureId", OracleDbType.Int32, se.RptProcedureID, ParameterDirection.Input));
            parameters.Add(new OracleParameter(":in_rptSprocedureId", OracleDbType.Int32, se.RptSProcedureID, ParameterDirection.Input));

            // In the outer select, gid is a bit mask over six columns: line=32, procedure=16,
            // kiln=8, goods type=4, user=2, goods=1. A bit is set when that column is rolled up.
            // So 0 is a detail row, 3 a goods-type subtotal, 7 a kiln subtotal and 15 a procedure
            // total, and each decode labels or blanks columns by that value. Each rate is a count
            // divided by OutKilnCount, rounded to 4 places, or null when OutKilnCount is 0. For
            // example, 7 good of 10 out of kiln gives 0.7.
            string sql = @"select qdgroup.gid
      ,qdgroup.productionlinename
      ,decode(qdgroup.gid
             ,15
             ,'总计[' || qdgroup.procedurename || ']'
             ,qdgroup.procedurename) procedurename
      ,decode(qdgroup.gid
             ,7
             ,'合计[' || qdgroup.kilncode || ']'
             ,15
             ,'--'
             ,qdgroup.kilncode) kilncode
      ,decode(qdgroup.gid
             ,3
             ,'小计[' || qdgroup.goodstypename2 || ']'
             ,15
             ,'--'
             ,7
             ,'--'
             ,qdgroup.goodstypename2) goodstypename2
      ,decode(qdgroup.gid, 0, qdgroup.usercode, '--') usercode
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
                          ,pcp.procedurename
                          ,mstkiln.kilncode
                          ,mstgoodstype2.goodstypecode
                          ,pdata.usercode
                          ,mstgoods.goodscode) gid
              ,pcpl.productionlinename
              ,pcp.procedurename
              ,mstkiln.kilncode
              ,mstgoodstype2.goodstypename goodstypename2
              ,mstgoodstype2.goodstypecode goodstypecode2
              ,pdata.usercode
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
                      ,0                   procedureid
                      ,1                   cc
                  from tp_pm_productiondata pd
                 where pd.valueflag = '1'
                   and pd.procedureid = :in_rptSprocedureId
                   and pd.accountid = :in_AccountID
";

            // The fixed text stops inside the WHERE clause of the out-of-kiln branch, so each
            // clause appended here narrows only that branch.
            var sb = new StringBuilder(sql);
            // The out-of-kiln rows are filtered on createtime. The start is inclusive and the end
            // is exclusive, so an end at midnight leaves out that whole day.
            if (se.CreateTimeStart.HasValue)
            {
                sb.Append("    AND pd.createtime >= :CreateTimeStart\n");

                parameters.Add(new OracleParameter(":CreateTimeStart", OracleDbType.Date, se.CreateTimeStart, ParameterDirection.Input));
            }
            if (se.CreateTimeEnd.HasValue)
            {
                sb.Append("    AND pd.createtime < :CreateTimeEnd\n");

                parameters.Add(new OracleParameter(":CreateTimeEnd", OracleDbType.Date, se.CreateTimeEnd, ParameterDirection.Input));
            }
            // Matches an id against a comma-separated list by wrapping both in commas. With "3,15"
            // the list becomes ",3,15,", so goods id 15 matches and goods id 5 does not.
            if (!string.IsNullOrEmpty(se.GoodsIDS))
            {
                sb.Append("    AND instr(','||:GoodsIDS||',', ','||pd.GoodsId||',') > 0\n");

                parameters.Add(new OracleParameter(":GoodsIDS", OracleDbType.NVarchar2, se.GoodsIDS, ParameterDirection.Input));
            }
            if (se.ProductionLineID.HasValue)
            {
                sb.Append("    AND pd.ProductionLineId = :ProductionLineID\n");
                parameters.Add(new OracleParameter(":ProductionLineID", OracleDbType.Int32, se.ProductionLineID, ParameterDirection.Input));
            }
            if (se.KilnID.HasValue)
            {
                sb.Append("    AND pd.KilnID = :KilnID\n");
                parameters.Add(new OracleParameter(":KilnID", OracleDbType.Int32, se.KilnID, ParameterDirection.Input));
            }

            // The second union branch yields one row per distinct defect of a graded record. It
            // carries the grade type, which the outer sums count as bad (5), re-fire (6) or
            // substandard (7). Its procedureid is the defect's procedure, whereas the out-of-kiln
            // branch uses 0.
            sql = @"                union all
                select distinct ppd.goodsleveltypeid
                               ,dd.barcode
                               ,dd.productionlineid
                               ,dd.goodsid
                               ,ppd.kilnid
                               ,ppd.kilncarbatchno
                               ,dd.defectprocedureid procedureid
                               ,1                    cc
                  from (select pd.productiondataid
                              ,pd.goodsleveltypeid
                              ,pd.kilnid
                              ,pd.kilncarbatchno
                          from tp_pm_productiondata pd
                         where pd.valueflag = '1'
                           and pd.AccountID = :in_AccountID
                           and length(pd.kilncarbatchno) > 0
                           and pd.modeltype = -1
";
            sb.Append(sql);
            // The same date range is applied to the graded records, but on checktime instead of
            // createtime. It is bound under its own parameter names.
            if (se.CreateTimeStart.HasValue)
            {
                sb.Append("    AND pd.checktime >= :checktimeStart\n");

                parameters.Add(new OracleParameter(":checktimeStart", OracleDbType.Date, se.CreateTimeStart, ParameterDirection.Input));
            }
            if (se.CreateTimeEnd.HasValue)
            {
                sb.Append("    AND pd.checktime < :checktimeEnd\n");

                parameters.Add(new OracleParameter(":checktimeEnd", OracleDbType.Date, se.CreateTimeEnd, ParameterDirection.Input));
            }
            // These filters reuse the placeholder names of the first branch, so the list gets a
            // second :GoodsIDS, :ProductionLineID and :KilnID entry with the same value.
            if (!string.IsNullOrEmpty(se.GoodsIDS))
            {
                sb.Append("    AND instr(','||:GoodsIDS||',', ','||pd.GoodsId||',') > 0\n");

                parameters.Add(new OracleParameter(":GoodsIDS", OracleDbType.NVarchar2, se.GoodsIDS, ParameterDirection.Input));
            }
            if (se.ProductionLineID.HasValue)
            {
                sb.Append("    AND pd.ProductionLineId = :ProductionLineID\n");
                parameters.Add(new OracleParameter(":ProductionLineID", OracleDbType.Int32, se.ProductionLineID, ParameterDirection.Input));
            }
            if (se.KilnID.HasValue)
            {
                sb.Append("    AND pd.KilnID = :KilnID\n");
                parameters.Add(new OracleParameter(":KilnID", OracleDbType.Int32, se.KilnID, ParameterDirection.Input));
            }

            // A graded record counts only if the same barcode and kiln-car batch also has an
            // out-of-kiln record at :in_rptSprocedureId. Both branches are then joined to every
            // active record of the barcode, which supplies the procedure, user and goods the
            // report groups by.
            sql = @"                           and exists
                         (select 1
                                  from tp_pm_productiondata outpd
                                 where outpd.barcode = pd.barcode
                                   and outpd.procedureid = :in_rptSprocedureId
                                   and outpd.valueflag = '1'
                                   and outpd.kilncarbatchno = pd.kilncarbatchno)) ppd
                 inner join tp_pm_defect dd
                    on dd.productiondataid = ppd.productiondataid
                ) ppcc
         inner join tp_pm_productiondata pdata
            on pdata.barcode = ppcc.barcode
           and pdata.valueflag = '1'
           and ((pdata.modeltype <> 5) or (pdata.modeltype = 5 and pdata.SpecialRepairFlag = '0')) 
                                and exists
                                    (select 1
                                       from tp_mst_rpttprocedure rptt
                                       where rptt.RPTPROCEDUREID = :in_rptProcedureId 
";
            sb.Append(sql);

            // This clause lands inside the open exists subquery. It narrows which procedures of
            // :in_rptProcedureId qualify, instead of filtering the outer rows.
            if (!string.IsNullOrEmpty(se.RptTProcedureIDS))
            {
                sb.Append("  AND instr(','||:rptTprocedureIDS||',', ','||rptt.procedureid||',') > 0\n");

                parameters.Add(new OracleParameter(":rptTprocedureIDS", OracleDbType.NVarchar2, se.RptTProcedureIDS, ParameterDirection.Input));
            }


            // An out-of-kiln row (procedureid 0) joins every qualifying record of its barcode. A
            // defect row joins only the record of its own defect procedure, so a defect is charged
            // to that procedure and its user.
            sql = @"                                      and rptt.procedureid = pdata.procedureid)
           and (ppcc.procedureid = 0 or ppcc.procedureid = pdata.procedureid)
";
            sb.Append(sql);

            // Appended to the ON clause of the inner join to pdata, so it drops records whose user
            // is not in the list, the same as a WHERE filter would.
            if (!string.IsNullOrEmpty(se.UserIDS))
            {
                sb.Append("    and instr(','||:userIDS||',', ','||pdata.Userid||',') > 0\n");

                parameters.Add(new OracleParameter(":userIDS", OracleDbType.NVarchar2, se.UserIDS, ParameterDirection.Input));
            }

            // Each goods type is also joined to a second goods-type row whose code is the first
            // six characters of its own code. Oracle treats substr position 0 as 1, so code
            // "001002003" maps to "001002", and that row gives the goods-type subtotal name.
            sql = @"         inner join tp_pc_productionline pcpl
            on pcpl.productionlineid = pdata.productionlineid
         inner join tp_pc_procedure pcp
            on pcp.procedureid = pdata.procedureid
         inner join tp_mst_kiln mstkiln
            on mstkiln.kilnid = ppcc.kilnid
         inner join tp_mst_goods mstgoods
            on mstgoods.goodsid = pdata.goodsid
         inner join tp_mst_goodstype mstgoodstype
            on mstgoodstype.goodstypeid = mstgoods.goodstypeid
           and mstgoodstype.accountid = mstgoods.accountid
         inner join tp_mst_goodstype mstgoodstype2
            on mstgoodstype2.goodstypecode =
               substr(mstgoodstype.goodstypecode, 0, 6)
           and mstgoodstype.accountid = mstgoodstype2.accountid
";
            sb.Append(sql);

            // Matches when the goods-type code starts with the given value, so "001" selects
            // "001002" and "001002003" as well.
            if (!string.IsNullOrEmpty(se.GoodsTypeIDS))
            {
                sb.Append("    AND instr(mstgoodstype.GOODSTYPECode,:GoodsTypeIDS)=1\n");

                parameters.Add(new OracleParameter(":GoodsTypeIDS", OracleDbType.NVarchar2, se.GoodsTypeIDS, ParameterDirection.Input));
            }

            // The four grouping sets give, in order, detail, goods-type subtotal, kiln subtotal
            // and procedure total rows, which become gid 0, 3, 7 and 15. displayno is grouped and
            // sorted on so procedures follow their display order.
            sql = @"         group by grouping sets((pcpl.productionlinename, pcp.displayno, pcp.procedurename, mstkiln.kilncode, mstgoodstype2.goodstypecode, mstgoodstype2.goodstypename, pdata.usercode, mstgoodstype.goodstypecode, mstgoodstype.goodstypename, mstgoods.goodscode),(pcpl.productionlinename, pcp.displayno, pcp.procedurename, mstkiln.kilncode, mstgoodstype2.goodstypecode, mstgoodstype2.goodstypename),(pcpl.productionlinename, pcp.displayno, pcp.procedurename, mstkiln.kilncode),(pcpl.productionlinename, pcp.displayno, pcp.procedurename))
         order by pcpl.productionlinename
                 ,pcp.displayno
                 ,pcp.procedurename
                 ,mstkiln.kilncode
                 ,mstgoodstype2.goodstypecode
                 ,pdata.usercode
                 ,mstgoodstype.goodstypecode
                 ,mstgoods.goodscode) qdgroup";

            sb.Append(sql);

            return sb.ToString();
        }

        /// <summary>
        /// Runs the RPT040104 query. It returns the rows as a one-table DataSet, or a result with
        /// WarningMessage status and no data when nothing matches. Any exception goes back to the
        /// caller after the connection is closed.
        /// </summary>
        public static ServiceResultEntity GetRPT040104SData(SUserInfo user, RPT040104_SE se)
        {
            IDBConnection conn = null;
            try
            {
                conn = ClsDbFactory.CreateDBConnection(DataBaseType.Oracle, DataManager.ConnectionString);

                List<OracleParameter> parameters = new List<OracleParameter>();
                // The builder fills parameters in step with the text, so it must run before the
                // query and both must be passed on together.
                string sql = GetRPT040104SSQL(user, se, ref parameters);

                DataTable dt = conn.GetSqlResultToDt(sql, parameters.ToArray());
                ServiceResultEntity Result = new ServiceResultEntity();
                // A null table and an empty table are treated alike: the caller gets a warning
                // status and Data is left unset.
                if (dt == null || dt.Rows.Count == 0)
                {
                    Result.Status = Basics.BaseResources.Constant.ServiceResultStatus.WarningMessage;
                    return Result;
                }

                Result.Data = new System.Data.DataSet();
                Result.Data.Tables.Add(dt);

                return Result;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // The connection is closed only if it was created and is still open, which also
                // covers a failure inside CreateDBConnection.
                if (conn != null && conn.ConnState == ConnectionState.Open)
                {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Returns the report SQL for the RPT040104 search and adds its bind parameters to
        /// parameters. Apart from :CreateTimeStart, which is always bound, each filter clause and
        /// its parameter are added only when that criterion is set.
        /// </summary>
        private static string GetRPT040104SSQL(SUserInfo user, RPT040104_SE se, ref List<OracleParameter> parameters)
        {
            parameters.Add(new OracleParameter(":AccountID", OracleDbType.Int32, user.AccountID, ParameterDirection.Input));
            parameters.Add(new OracleParameter(":in_rptSprocedureId", OracleDbType.Int32, se.RptSProcedureID, ParameterDirection.Input));

            // gid here is a bit mask over four columns: line=8, kiln=4, goods type=2, goods=1. So
            // 0 is a detail row, 1 a goods-type subtotal, 3 a kiln subtotal and 7 a line total.
            // Rates are formatted as percent text with two decimals, for example 7 of 8 gives
            // "87.50%". No zero check is needed, because every qd row adds 1 to OutKilnCount, so
            // each group's count is at least 1.
            string sql = @"
select qdgroup.gid,
       decode(qdgroup.gid, 7, '总计', 0, qdgroup.productionlinename, '--') productionlinename,
       decode(qdgroup.gid, 3, '合计', 0, qdgroup.kilncode, '--') kilncode,
       decode(qdgroup.gid, 1, '小计', 0, qdgroup.goodstypename2, '--') goodstypename2,
       decode(qdgroup.gid, 0, qdgroup.goodstypename, '--') goodstypename,
       decode(qdgroup.gid, 0, qdgroup.goodscode, '--') goodscode,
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
                           mstgoodstype2.goodstypename,
                           --mstgoodstype.goodstypename,
                           mstgoods.goodscode) gid,
               pcpl.productionlinename,
               --qd.kilnid,
               mstkiln.kilncode,
               mstgoodstype2.goodstypename goodstypename2,
               mstgoodstype.goodstypename,
               mstgoods.goodscode,
               sum(qd.OutKilnCount) OutKilnCount,
               sum(qd.GoodCount) GoodCount,
               sum(qd.SubstandardCount) SubstandardCount,
               sum(qd.BadCount) BadCount,
               sum(qd.ReFireCount) ReFireCount
          from (select --pdbc.barcode,
                 pdbc.productionlineid,
                 pdbc.goodsid,
                 pdbc.kilnid,
                 --pdbc.kilncarid,
                 --pdbc.kilncarbatchno,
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
                                        --pd.kilncarid,
                                        pd.kilncarbatchno
                          from tp_pm_productiondata pd
                         where pd.valueflag = '1'
                           and pd.procedureid = :in_rptSprocedureId 
                           and pd.AccountID = :AccountID
";
            // The text stops inside the WHERE clause of the distinct out-of-kiln subquery. The
            // distinct means a barcode seen more than once in the same batch is counted once.
            var sb = new StringBuilder(sql);
            // This start filter applies to out-of-kiln records only when a start date is set. The
            // grading subquery always uses the bound value.
            if (se.CreateTimeStart.HasValue)
            {
                sb.Append("    AND pd.createtime >= :CreateTimeStart\n");
            }
            // The grading subquery below always tests :CreateTimeStart, so it is always bound;
            // without a start date it takes the grades of any date.
            parameters.Add(new OracleParameter(":CreateTimeStart", OracleDbType.Date, se.CreateTimeStart ?? DateTime.MinValue, ParameterDirection.Input));
            // Unlike the RPT040103 query, the end date here is inclusive.
            if (se.CreateTimeEnd.HasValue)
            {
                sb.Append("    AND pd.createtime <= :CreateTimeEnd\n");

                parameters.Add(new OracleParameter(":CreateTimeEnd", OracleDbType.Date, se.CreateTimeEnd, ParameterDirection.Input));
            }
            if (!string.IsNullOrEmpty(se.GoodsIDS))
            {
                sb.Append("    AND instr(','||:GoodsIDS||',', ','||pd.GoodsId||',') > 0\n");

                parameters.Add(new OracleParameter(":GoodsIDS", OracleDbType.NVarchar2, se.GoodsIDS, ParameterDirection.Input));
            }
            if (se.ProductionLineID.HasValue)
            {
                sb.Append("    AND pd.ProductionLineId = :ProductionLineID\n");
                parameters.Add(new OracleParameter(":ProductionLineID", OracleDbType.Int32, se.ProductionLineID, ParameterDirection.Input));
            }
            // The casting user and casting line filters use the same comma-list match as GoodsIDS.
            // They apply only to the out-of-kiln records.
            if (!string.IsNullOrEmpty(se.GroutingUserIDS))
            {
                sb.Append("    AND instr(','||:GroutingUserIDS||',', ','||pd.groutinguserid||',') > 0\n");

                parameters.Add(new OracleParameter(":GroutingUserIDS", OracleDbType.NVarchar2, se.GroutingUserIDS, ParameterDirection.Input));
            }
            if (!string.IsNullOrEmpty(se.GroutingLineIDS))
            {
                sb.Append("    AND instr(','||:GroutingLineIDS||',', ','||pd.groutinglineid||',') > 0\n");

                parameters.Add(new OracleParameter(":GroutingLineIDS", OracleDbType.NVarchar2, se.GroutingLineIDS, ParameterDirection.Input));
            }
            if (se.KilnID.HasValue)
            {
                sb.Append("    AND pd.KilnID = :KilnID\n");
                parameters.Add(new OracleParameter(":KilnID", OracleDbType.Int32, se.KilnID, ParameterDirection.Input));
            }


            // Each out-of-kiln piece is joined to the latest graded record of its barcode and
            // batch, which is the one with the highest productiondataid. Because the join is a
            // left join, a piece with no grade has a null grade type and counts as good. The
            // trailing "where 1=1" lets the goods-type filter be appended as an AND clause.
            sql = @"                        ) pdbc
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
           and mstgoodstype.accountid = mstgoods.accountid
         inner join tp_mst_goodstype mstgoodstype2
            on mstgoodstype2.goodstypecode =
               substr(mstgoodstype.goodstypecode, 0, 6)
           and mstgoodstype.accountid = mstgoodstype2.accountid
         where 1=1
";

            sb.Append(sql);

            // A prefix match on the goods-type code, applied in the WHERE clause after the joins.
            if (!string.IsNullOrEmpty(se.GoodsTypeIDS))
            {
                sb.Append("    AND instr(mstgoodstype.GOODSTYPECode,:GoodsTypeIDS) =1\n");

                parameters.Add(new OracleParameter(":GoodsTypeIDS", OracleDbType.NVarchar2, se.GoodsTypeIDS, ParameterDirection.Input));
            }

            // The grouping sets give detail, goods-type subtotal, kiln subtotal and line total
            // rows, which become gid 0, 1, 3 and 7.
            sql = @"         group by grouping sets((pcpl.productionlinename,
                                 mstkiln.kilncode,
                                 mstgoodstype2.goodstypename,
                                 mstgoodstype.goodstypename,
                                 mstgoods.goodscode),
                                (pcpl.productionlinename,
                                 mstkiln.kilncode,
                                 mstgoodstype2.goodstypename),
                                (pcpl.productionlinename,
                                 mstkiln.kilncode),
                                 pcpl.productionlinename)
         order by pcpl.productionlinename,
                  mstkiln.kilncode,
                  mstgoodstype2.goodstypename,
                  mstgoodstype.goodstypename,
                  mstgoods.goodscode
       ) qdgroup
";

            sb.Append(sql);

            return sb.ToString();
        }

    }
}
