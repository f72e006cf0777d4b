/*
 * Builds and runs two Oracle production reports. Each one returns a ServiceResultEntity that holds
 * either one result table in a DataSet or a NoData status when nothing matches. GetRPT040102SData
 * first reads the valid procedures of a production line. It then uses those rows to generate one
 * pivot column per procedure in a second query, which counts production records per product and
 * adds subtotal and total rows. GetRPT040103SData gets its SQL and parameter list from a builder
 * method and runs it. GetRPT040103SSQL assembles a kiln output quality query from fixed text
 * segments, with optional filters spliced between them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using Brisalin.LANLEVO.PRD.Basics.DataAccess;
using Brisalin.LANLEVO.PRD.Service.DataModels;
using Brisalin.LANLEVO.PRD.WCF.DataModels;
using Oracle.DataAccess.Client;

namespace Brisalin.LANLEVO.PRD.Service.ReportModuleLogic
{
    public partial class ReportModuleLogic
    {
        /// <summary>
        /// 获取产品产量转换率统计数据
        /// </summary>
        public static ServiceResultEntity GetRPT040102SData(SUserInfo user, RPT040102_SE se)
        {
            // conn is declared outside the try so that the finally block can close it after
            // success, after an early NoData return or after an exception.
            IDBConnection conn = null;
            try
            {
                conn = ClsDbFactory.CreateDBConnection(DataBaseType.Oracle, DataManager.ConnectionString);
                var result = new ServiceResultEntity();
                var parameters = new List<OracleParameter>();
                parameters.Add(new OracleParameter(":AccountID", OracleDbType.Char, user.AccountID, System.Data.ParameterDirection.Input));
                parameters.Add(new OracleParameter(":productionlineid", OracleDbType.Char, se.ProductionLineID, System.Data.ParameterDirection.Input));
                // The first query lists the account's valid procedures on the line in Displayno
                // order, and that order sets the left-to-right order of the pivot columns built
                // below.
                string sql = @"select p.procedureid, p.procedurecode, p.procedurename
  from tp_pc_procedure p
 where p.valueflag = '1'
   and p.AccountID = :AccountID
   and p.productionlineid = :productionlineid
";
                // ProcedureIDs is a comma-separated ID list. Wrapping both the list and the ID in
                // commas makes instr match whole entries only: "3,34" becomes ",3,34,", which
                // contains ",34," but not ",4,".
                if (!string.IsNullOrWhiteSpace(se.ProcedureIDs))
                {
                    sql += "   and instr(',' || :procedureids || ',', ',' || p.procedureid || ',') > 0\n";
                    parameters.Add(new OracleParameter(":procedureids", OracleDbType.Varchar2, se.ProcedureIDs, System.Data.ParameterDirection.Input));
                }
                sql += "order by p.Displayno";

                DataTable dtPcode = conn.GetSqlResultToDt(sql, parameters.ToArray());
                // With no procedures there are no pivot columns to build, so NoData is returned
                // before the main query runs.
                if (dtPcode == null || dtPcode.Rows.Count == 0)
                {
                    result.Status = Brisalin.LANLEVO.PRD.Basics.BaseResources.Constant.ServiceResultStatus.NoData;
                    return result;
                }
                // The first query's parameters are dropped, and the main query binds its own set,
                // including account and line again at the end.
                parameters.Clear();
                var colBuilder1 = new StringBuilder();
                var colBuilder2 = new StringBuilder();
                var colBuilder4 = new StringBuilder();

                // For each procedure, one fragment is built for each of the three query levels,
                // all aliased A plus the procedure code. For example, procedure id 12 with code 05
                // gives sum(decode(pd.procedureid, 12, 1, 0)) as A05, so a product with 3 records
                // at procedure 12 gets A05 = 3. The next level sums A05 per grouping set, and the
                // outer level shows it with the procedure name as the column header.
                foreach (DataRow dr in dtPcode.Rows)
                {
                    colBuilder1.Append(", sum(decode(pd.procedureid, " + dr["procedureid"] + ", 1, 0)) as A" + dr["procedurecode"] + "\n");
                    colBuilder2.Append(", sum(pdata.A" + dr["procedurecode"] + ") as A" + dr["procedurecode"] + "\n");
                    colBuilder4.Append(", pdg.A" + dr["procedurecode"] + " as \"" + dr["procedurename"] + "\" \n");
                }

                // gid is grouping_id over line, second-level type and goods code, with bit values
                // 4, 2 and 1. Detail rows give 0. The (line, type2) set aggregates goods code and
                // gives 1, the subtotal label. The line-only set aggregates type2 and goods code
                // and gives 3, the total label. Descriptive columns show '--' on summary rows.
                sql = @"select --pdg.gid,
       decode(pdg.gid, 1, '小计', 3, '合计', 0, pdg.goodstypename2, '--') ""产品二级类别"",
       decode(pdg.gid, 0, pdg.goodstypename, '--') ""产品类别"",
       decode(pdg.gid, 0, pdg.goodscode, '--') ""产品编码"",
       decode(pdg.gid, 0, pdg.goodsspecification, '--') ""产品规格"",
       --decode(pdg.gid, 0, pdg.GOODSMODEL, '--') ""产品型号"",
       decode(pdg.gid, 0, pdg.GLAZETYPE, '--') ""釉料类别""
" + colBuilder4 + @" from ( select  grouping_id(pdata.productionlineid,pdata.goodstypename2,pdata.goodscode) gid,
       pdata.productionlineid,
       pdata.goodstypename2,
       pdata.goodstypename,
       pdata.goodscode,
       pdata.goodsspecification,
       pdata.GOODSMODEL,
       pdata.GLAZETYPE
" + colBuilder2 + @"  from (  select
       pd.productionlineid,
       gt2.goodstypename goodstypename2,
       gt.goodstypename,
       g.goodscode,
       g.goodsspecification,
       g.GOODSMODEL,
       dd.dictionaryvalue GLAZETYPE
" + colBuilder1;

                // Inner joins drop production rows whose goods, goods type, parent type or glaze
                // dictionary entry is not found. gt2 is the type in the same account whose code
                // equals the first six characters of the goods type code, since Oracle treats
                // substr position 0 as 1.
                sql += @"  from tp_pm_productiondata pd
 inner join tp_mst_goods g
    on g.goodsid = pd.goodsid
 inner join tp_mst_goodstype gt
    on gt.goodstypeid = g.goodstypeid
 inner join tp_mst_goodstype gt2
    on gt2.goodstypecode = substr(gt.goodstypecode, 0, 6)
   and gt2.accountid = gt.accountid
 inner join tp_mst_datadictionary dd
    on dd.dictionaryid = g.GLAZETYPEID
 where pd.valueflag = '1'
" + (se.ProductionFlag == "1" ? "   and ((pd.modeltype <> 5) or (pd.modeltype = 5 and pd.SpecialRepairFlag = '0')) \n" : string.Empty) + @"   and pd.accountid = :accountid
   and pd.productionlineid = :productionlineid
   and pd.createtime >= :createtimeStart
   and pd.createtime <= :createtimeEnd
";

                // Optional filters are appended to the WHERE clause here, so they have to go in
                // before the group by text that is appended afterwards.
                StringBuilder sb = new StringBuilder(sql);
                if (!string.IsNullOrWhiteSpace(se.GoodsIDS))
                {
                    sb.Append("   and instr(',' || :goodsIds || ',', ',' || pd.goodsid || ',') > 0\n");
                    parameters.Add(new OracleParameter(":goodsIds", OracleDbType.Varchar2, se.GoodsIDS, System.Data.ParameterDirection.Input));
                }

                // This is a prefix match: instr(...) = 1 keeps goods whose type code starts with
                // the given code, so a parent type code selects every type beneath it.
                if (!string.IsNullOrWhiteSpace(se.GoodsTypeIDS))
                {
                    sb.Append("   and instr(gt.goodstypecode,:goodsTypeIds) =1\n");
                    parameters.Add(new OracleParameter(":goodsTypeIds", OracleDbType.Varchar2, se.GoodsTypeIDS, System.Data.ParameterDirection.Input));
                }

                // This uses the same whole-entry list match as the procedure query, now on
                // production records, so counts cover only the chosen procedures.
                if (!string.IsNullOrWhiteSpace(se.ProcedureIDs))
                {
                    sb.Append("   and instr(',' || :procedureids || ',', ',' || pd.procedureid || ',') > 0\n");
                    parameters.Add(new OracleParameter(":procedureids", OracleDbType.Varchar2, se.ProcedureIDs, System.Data.ParameterDirection.Input));
                }

                // Keeps only lines for which the user holds purview type 7; an entry with
                // PurviewID -1 admits every line.
                sb.Append(@"    AND exists (Select 1  from TP_MST_UserPurview up where up.PurviewType= 7 and up.UserID = :UserID and (up.PurviewID = -1 or up.PurviewID= pd.ProductionLineId))");
                parameters.Add(new OracleParameter(":UserID", OracleDbType.Varchar2, user.UserID, System.Data.ParameterDirection.Input));

                // The inner group by collapses records to one row per product and line, carrying
                // per-procedure counts. The grouping sets then add the per-type subtotal and
                // per-line total rows that gid labels.
                sql = @" group by 
       pd.productionlineid,
       gt2.goodstypename,
       gt.goodstypename,
       g.goodscode,
       g.goodsspecification,
       g.GOODSMODEL,
       dd.dictionaryvalue
 order by gt2.goodstypename, g.goodscode ) pdata
 group by grouping sets((pdata.productionlineid,
                         pdata.goodstypename2,
                         pdata.goodstypename,
                         pdata.goodsspecification,
                         pdata.GOODSMODEL,
                         pdata.GLAZETYPE,
                         pdata.goodscode),
                         (pdata.productionlineid,pdata.goodstypename2),
                         pdata.productionlineid)
 ) pdg";
                sb.Append(sql);

                parameters.Add(new OracleParameter(":accountid", OracleDbType.Char, user.AccountID, System.Data.ParameterDirection.Input));
                parameters.Add(new OracleParameter(":productionlineid", OracleDbType.Char, se.ProductionLineID.Value, System.Data.ParameterDirection.Input));
                // Both date bounds are inclusive comparisons on pd.createtime.
                parameters.Add(new OracleParameter(":createtimeStart", OracleDbType.Date, se.AccountDateStart, System.Data.ParameterDirection.Input));
                parameters.Add(new OracleParameter(":createtimeEnd", OracleDbType.Date, se.AccountDateEnd, System.Data.ParameterDirection.Input));

                DataTable dt = conn.GetSqlResultToDt(sb.ToString(), parameters.ToArray());
                if (dt == null || dt.Rows.Count == 0)
                {
                    result.Status = Brisalin.LANLEVO.PRD.Basics.BaseResources.Constant.ServiceResultStatus.NoData;
                    return result;
                }
                result.Data = new DataSet();
                result.Data.Tables.Add(dt);
                return result;
            }
            catch (Exception exe)
            {
                throw exe;
            }
            finally
            {
                // Only an open connection is closed; this runs after the return value has already
                // been built.
                if (conn != null && conn.ConnState == System.Data.ConnectionState.Open)
                {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// 获取工序产量明细表统计数据
        /// </summary>
        public static ServiceResultEntity GetRPT040103SData(SUserInfo user, RPT040103_SE se)
        {
            IDBConnection conn = null;
            try
            {
                conn = ClsDbFactory.CreateDBConnection(DataBaseType.Oracle, DataManager.ConnectionString);
                var parameters = new List<OracleParameter>();
                // The parameter list is passed by ref, and whatever it holds after the call is
                // bound to the returned SQL.
                var sql = GetRPT040103S1SQL(user, se, ref parameters);
                DataTable dtSource = conn.GetSqlResultToDt(sql, parameters.ToArray());

                var result =new ServiceResultEntity();
                if (dtSource == null || dtSource.Rows.Count == 0)
                {
                    result.Status = Brisalin.LANLEVO.PRD.Basics.BaseResources.Constant.ServiceResultStatus.NoData;
                    return result;
                }
                result.Data = new DataSet();
                result.Data.Tables.Add(dtSource);
                return result;
            }
            catch (Exception exe)
            {
                throw exe;
            }
            finally
            {
                if (conn != null && conn.ConnState == System.Data.ConnectionState.Open)
                {
                    conn.Close();
                }
            }
        }


        /// <summary>
        /// The query proceeds in stages. pdbc holds the distinct pieces recorded at the counted
        /// procedure. pdata joins in, by barcode, each worker and linked procedure that handled
        /// those pieces. glt and defect attach the latest grading result and any defect blamed on
        /// that procedure. The rows are then summed per grouping set.
        /// </summary>
        private static string GetRPT040103SSQL(SUserInfo user, RPT040103_SE se, ref List<OracleParameter> parameters)
        {
            parameters.Add(new OracleParameter(":AccountID", OracleDbType.Char, user.AccountID, System.Data.ParameterDirection.Input));
            // in_rptSprocedureId selects the procedure whose records define the counted pieces.
            // in_rptProcedureId selects, through tp_mst_rpttprocedure, the procedures whose
            // workers are credited.
            parameters.Add(new OracleParameter(":in_rptProcedureId", OracleDbType.Char, se.RptProcedureID, System.Data.ParameterDirection.Input));
            parameters.Add(new OracleParameter(":in_rptSprocedureId", OracleDbType.Char, se.RptSProcedureID, System.Data.ParameterDirection.Input));
            // gid uses bit values 32, 16, 8, 4, 2 and 1 for line, procedure, kiln, type2, user and
            // goods code. The four grouping sets give 0 for detail, 3 for subtotal, 7 for total
            // and 15 for grand total. Every qd row has OutKilnCount 1, so each group's divisor is
            // at least 1. Percentages use '990.00': 3 good out of 8 gives 37.50%.
            var sql = @"
select qdgroup.gid,
       decode(qdgroup.gid, 0, qdgroup.productionlinename, '--') productionlinename,
       decode(qdgroup.gid, 15, '总计', 0, qdgroup.procedurename, '--') procedurename,
       decode(qdgroup.gid, 7, '合计', 0, qdgroup.kilncode, '--') kilncode,
       decode(qdgroup.gid, 3, '小计', 0, qdgroup.goodstypename2, '--') goodstypename2,
       decode(qdgroup.gid, 0, qdgroup.usercode, '--') usercode,
       decode(qdgroup.gid, 0, qdgroup.goodstypename, '--') goodstypename,
       decode(qdgroup.gid, 0, qdgroup.goodscode, '--') goodscode,
       qdgroup.OutKilnCount,
       qdgroup.GoodCount,
       to_char((qdgroup.GoodCount / qdgroup.OutKilnCount) * 100, '990.00') || '%' GoodPercent,
       qdgroup.SubstandardCount,
       to_char((qdgroup.SubstandardCount / qdgroup.OutKilnCount) * 100,
               '990.00') || '%' SubstandardPercent,
       qdgroup.GoodCount+qdgroup.BadCount Qualified,
       to_char(((qdgroup.GoodCount+qdgroup.BadCount) / qdgroup.OutKilnCount) * 100,
               '990.00') || '%' QualifiedPercent,
       qdgroup.BadCount,
       to_char((qdgroup.BadCount / qdgroup.OutKilnCount) * 100, '990.00') || '%' BadPercent,
       qdgroup.ReFireCount,
       to_char((qdgroup.ReFireCount / qdgroup.OutKilnCount) * 100,
               '990.00') || '%' ReFirePercent
  from (select grouping_id(pcpl.productionlinename,
                           pcp.procedurename,
                           mstkiln.kilncode,
                           mstgoodstype2.goodstypename,
                           qd.usercode,
                           --mstgoodstype.goodstypename,
                           mstgoods.goodscode) gid,
               pcpl.productionlinename,
               pcp.procedurename,
               --qd.kilnid,
               mstkiln.kilncode,
               mstgoodstype2.goodstypename goodstypename2,
               qd.usercode,
               mstgoodstype.goodstypename,
               mstgoods.goodscode,
               sum(qd.OutKilnCount) OutKilnCount,
               sum(qd.GoodCount) GoodCount,
               sum(qd.SubstandardCount) SubstandardCount,
               sum(qd.BadCount) BadCount,
               sum(qd.ReFireCount) ReFireCount
          from (select --pdbc.barcode,
                 pdbc.productionlineid,
                 pdata.procedureid,
                 pdata.usercode,
                 pdbc.goodsid,
                 pdbc.kilnid,
                 --pdbc.kilncarid,
                 --pdbc.kilncarbatchno,
                 1 OutKilnCount,
                 case
                   when defect.defectprocedureid is not null and glt.goodsleveltypeid in (5, 6, 7) then
                    0
                   else
                    1
                 end GoodCount,
                 case
                   when defect.defectprocedureid is not null and glt.goodsleveltypeid = 7 then
                    1
                   else
                    0
                 end SubstandardCount,
                 case
                   when defect.defectprocedureid is not null and glt.goodsleveltypeid = 6 then
                    1
                   else
                    0
                 end ReFireCount,
                 case
                   when defect.defectprocedureid is not null and glt.goodsleveltypeid = 5 then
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
            // Per qd row, GoodCount is 0 only when a matching defect exists and the grade level is
            // 5, 6 or 7. In that case exactly one of BadCount (5), ReFireCount (6) or
            // SubstandardCount (7) is 1, so the four counts always sum to 1 per row.
            StringBuilder sb_sql = new StringBuilder(sql);

            // The start date narrows the counted pieces here, in addition to the binding explained
            // below.
            if (se.CreateTimeStart.HasValue)
            {
                sb_sql.Append("    AND pd.createtime >= :CreateTimeStart\n");
            }
            // The grading and defect subqueries below always test :CreateTimeStart, so it is
            // always bound; without a start date they take the records of any date.
            parameters.Add(new OracleParameter(":CreateTimeStart", OracleDbType.Date, se.CreateTimeStart ?? DateTime.MinValue, System.Data.ParameterDirection.Input));
            // The end date applies only to pdbc; the grading and defect subqueries have no upper
            // bound.
            if (se.CreateTimeEnd.HasValue)
            {
                sb_sql.Append("    AND pd.createtime <= :CreateTimeEnd\n");
                parameters.Add(new OracleParameter(":CreateTimeEnd", OracleDbType.Date, se.CreateTimeEnd.Value, System.Data.ParameterDirection.Input));
            }


            // Whole-entry comma list match on goods IDs, limiting the counted pieces.
            if (!string.IsNullOrEmpty(se.GoodsIDS))
            {
                sb_sql.Append("    AND instr(','||:GoodsIDS||',', ','||pd.GoodsId||',') > 0\n");
                parameters.Add(new OracleParameter(":GoodsIDS", OracleDbType.Varchar2, se.GoodsIDS, System.Data.ParameterDirection.Input));
            }
            // The line and kiln filters also act only on pdbc, the set of counted pieces.
            if (se.ProductionLineID.HasValue)
            {
                sb_sql.Append("    AND pd.ProductionLineId = :ProductionLineID\n");
                parameters.Add(new OracleParameter(":ProductionLineID", OracleDbType.Char, se.ProductionLineID, System.Data.ParameterDirection.Input));
            }
            if (se.KilnID.HasValue)
            {
                sb_sql.Append("    AND pd.KilnID = :KilnID\n");
                parameters.Add(new OracleParameter(":KilnID", OracleDbType.Char, se.KilnID, System.Data.ParameterDirection.Input));
            }
            // pdata holds distinct barcode, worker and procedure triples from records at the
            // linked procedures, and excludes modeltype 5 unless SpecialRepairFlag is '0'. A piece
            // handled by two workers yields two rows, each counted once.
            sql = @"                        ) pdbc
                 inner join (select distinct pd.barcode,
                                    pd.userid,
                                    pd.usercode,
                                    pd.procedureid
                               from tp_pm_productiondata pd
                              where pd.valueflag = '1'
                                and pd.AccountID = :AccountID
                                and ((pd.modeltype <> 5) or (pd.modeltype = 5 and pd.SpecialRepairFlag = '0')) 
                                and exists
                                    (select 1
                                       from tp_mst_rpttprocedure rptt
                                      where rptt.RPTPROCEDUREID = :in_rptProcedureId
";
            sb_sql.Append(sql);

            // This optional list narrows the linked procedures and has to go inside the exists
            // subquery.
            if (!string.IsNullOrEmpty(se.RptTProcedureIDS))
            {
                sb_sql.Append("  AND instr(','||:rptTprocedureIDS||',', ','||rptt.procedureid||',') > 0\n");
                parameters.Add(new OracleParameter(":rptTprocedureIDS", OracleDbType.Varchar2, se.RptTProcedureIDS, System.Data.ParameterDirection.Input));
            }

            // Closes the exists subquery, so it must follow the optional procedure filter above.
            sb_sql.Append("    and rptt.procedureid = pd.procedureid)\n");

            // The user filter acts on pdata outside the exists, so it keeps only the chosen
            // workers' rows.
            if (!string.IsNullOrEmpty(se.UserIDS))
            {
                sb_sql.Append("    and instr(','||:userIDS||',', ','||pd.Userid||',') > 0\n");
                parameters.Add(new OracleParameter(":userIDS", OracleDbType.Varchar2, se.UserIDS, System.Data.ParameterDirection.Input));
            }
            // glt keeps the record with the highest productiondataid per barcode and kiln car
            // batch among modeltype -1 records with a non-empty batch. A defect counts only when
            // it is on that record and attributed to the pdata row's procedure, and distinct pairs
            // keep it to at most one match.
            sql = @"                        ) pdata
                    on pdata.barcode = pdbc.barcode
                  left join (select kcbc.barcode, kcbc.kilncarbatchno, kcbc.goodsleveltypeid, kcbc.productiondataid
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
                   and pdbc.barcode = glt.barcode
                  left join (select distinct productiondataid, defectprocedureid
                               from tp_pm_defect def
                              where def.valueflag='1' 
                               and def.AccountID = :AccountID
                               AND def.createtime >= :CreateTimeStart) defect
                    on defect.productiondataid = glt.productiondataid
                   and pdata.procedureid = defect.defectprocedureid
                        ) qd
         inner join tp_pc_productionline pcpl
            on pcpl.productionlineid = qd.productionlineid
         inner join tp_pc_procedure pcp
            on pcp.procedureid = qd.procedureid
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
            // The segment ends with "where 1=1" so that the optional goods type filter can be
            // appended as a plain AND clause.
            sb_sql.Append(sql);
            if (!string.IsNullOrEmpty(se.GoodsTypeIDS))
            {
                // Prefix match on the goods type code, so a parent type code selects every type
                // beneath it.
                sb_sql.Append("    AND instr(mstgoodstype.GOODSTYPECode,:GoodsTypeIDS)=1\n");
                parameters.Add(new OracleParameter(":GoodsTypeIDS", OracleDbType.Varchar2, se.GoodsTypeIDS, System.Data.ParameterDirection.Input));
            }
            // The grouping sets produce detail, (kiln, type2) subtotal, kiln total and procedure
            // grand total rows. The order by sorts them inside qdgroup.
            sql = @"         group by grouping sets((pcpl.productionlinename,
                                 pcp.procedurename,
                                 mstkiln.kilncode,
                                 mstgoodstype2.goodstypename,
                                 qd.usercode,
                                 mstgoodstype.goodstypename,
                                 mstgoods.goodscode),
                                (pcpl.productionlinename,
                                 pcp.procedurename,
                                 mstkiln.kilncode,
                                 mstgoodstype2.goodstypename),
                                (pcpl.productionlinename,
                                 pcp.procedurename,
                                 mstkiln.kilncode),
                                 (pcpl.productionlinename, pcp.procedurename))
         order by pcpl.productionlinename,
                  pcp.procedurename,
                  mstkiln.kilncode,
                  mstgoodstype2.goodstypename,
                  qd.usercode,
                  mstgoodstype.goodstypename,
                  mstgoods.goodscode
       ) qdgroup
";
            sb_sql.Append(sql);
            return sb_sql.ToString();
        }
    }
}
