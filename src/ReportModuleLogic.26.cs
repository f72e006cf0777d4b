/*
 * Builds finished-product reports from Oracle production and defect records for the caller's
 * account and a date range. GetRPT040113Data counts defects in eight fixed categories per
 * six-character goods type code and compares them with kiln-out counts. It then copies the first
 * result row into cre.Properties and calls GetRPT040113DData, which adds a per-defect detail table
 * for that category. Last, it appends total rows from a second query. GetRPT040113DData rebuilds
 * each category's defect-id filter with a switch on pcode, so its id lists must match the summary
 * query's union branches. The two quantity reports each run one aggregate query and return NoData
 * status when it yields no rows.
 */
using Oracle.DataAccess.Client;

using Brisalin.LANLEVO.PRD.Basics.BaseResources.Constant;
using Brisalin.LANLEVO.PRD.Basics.DataAccess;
using Brisalin.LANLEVO.PRD.WCF.DataModels;
using Brisalin.LANLEVO.PRD.Service.DataModels;

using System;
using System.Data;
using System.Collections.Generic;

namespace Brisalin.LANLEVO.PRD.Service.ReportModuleLogic
{
    public partial class ReportModuleLogic
    {
        /// 成品缺陷分析报表
        public static ServiceResultEntity GetRPT040113Data(ClientRequestEntity cre, SUserInfo sUserInfo)
        {
            // Each report method opens its own connection through the factory. The catch closes it
            // only when it is open, then rethrows.
            IDBConnection conn = ClsDbFactory.CreateDBConnection(DataBaseType.Oracle, DataManager.ConnectionString);
            try
            {
                // Procedure 11 supplies the kiln-out totals (bound as :p1ID), and procedure 12
                // supplies the defect and sorting records (bound as :p2ID).
                int procedureid1 = 11; //窑出
                int procedureid2 = 12; //拣选
                // Appending "" turns a null property value into an empty string, so the comparison
                // below never sees null.
                String varGTCode2 = cre.Properties["gtcode2"] + "";
                // Only the two known type codes filter the report. Any other value, including an
                // empty string, becomes "[ALL]", and the SQL treats that as no filter. For
                // example, "001001" is kept, while "" or "001003" becomes "[ALL]".
                if (varGTCode2 != "001001" && varGTCode2 != "001002") 
                {
                    varGTCode2 = "[ALL]";
                }
                // The gt2 join matches each goods type to a six-character type code that is a
                // prefix of its own code (instr = 1), so every product rolls up to a top-level
                // code. Each union branch fixes one pcode (10 to 80) and a category name. It
                // counts defects at procedure :p2ID with level type 7, deduction numbers 1, 2 or
                // 5, and a category-specific defect id list. Categories 60 and 70 apply their list
                // to every type code. Some ids, such as 170, 389, 398 and 399, appear in more than
                // one branch, so one defect can be counted in several categories. A category with
                // no matching defects produces no row. The left join adds kiln-out counts by
                // createtime; cc is outk minus defects, and ccp is cc divided by outk, rounded to
                // four places. For example, outk 200 and 5 defects give cc 195 and ccp 0.975. When
                // outk is 0, ccp is null. Rows are ordered by pcode and then type code.
                String sqlPcode = @"select t.*
      ,gt.goodstypename
      ,nvl(outk.outkcount, 0) outkcount
      ,nvl(outk.outkcount, 0) - t.defectcount cc
      ,decode(nvl(outk.outkcount, 0)
             ,0
             ,to_number(null)
             ,round((nvl(outk.outkcount, 0) - t.defectcount) /
                    nvl(outk.outkcount, 0)
                   ,4)) ccp
  from (select 10 pcode
              ,'成型' pname
              ,gt2.goodstypecode gtcode2
              ,count(*) defectcount
          from tp_pm_defect dd
         inner join tp_pm_productiondata pd
            on dd.productiondataid = pd.productiondataid
         inner join tp_mst_goods g
            on dd.goodsid = g.goodsid
         inner join tp_mst_goodstype gt
            on gt.goodstypeid = g.goodstypeid
         inner join tp_mst_goodstype gt2
            on length(gt2.goodstypecode)=6 and gt2.accountid = gt.accountid and instr(gt.goodstypecode, gt2.goodstypecode)=1
         where dd.valueflag = '1'
           and dd.accountid = :accountid
           and pd.goodsleveltypeid = 7
           and dd.DEFECTDEDUCTIONNUM in (1,2,5)
           and (:gtcode2 = '[ALL]' or gt2.goodstypecode = :gtcode2)
           and dd.procedureid = :p2ID
           and dd.checktime >= :timebegin
           and dd.checktime < :timeend
           and ((gt2.goodstypecode='001001' and dd.defectid in (89,90,91,92,93,94,95,96,105,106,124,125,134,135,136,137,138,139,140,157,158,159,133,181,166,164,171,142,181))
               or (gt2.goodstypecode='001002' and dd.defectid in (89,90,91,92,93,94,95,96,105,106,124,125,134,135,136,137,138,139,140,151,157,158,159,133,133,192,166,164,168,155,172,173,174,180,181))
               )
         group by gt2.goodstypecode
        union all
        select 20 pcode
              ,'改洗' pname
              ,gt2.goodstypecode gtcode2
              ,count(*) defectcount
          from tp_pm_defect dd
         inner join tp_pm_productiondata pd
            on dd.productiondataid = pd.productiondataid
         inner join tp_mst_goods g
            on dd.goodsid = g.goodsid
         inner join tp_mst_goodstype gt
            on gt.goodstypeid = g.goodstypeid
         inner join tp_mst_goodstype gt2
            on length(gt2.goodstypecode)=6 and gt2.accountid = gt.accountid and instr(gt.goodstypecode, gt2.goodstypecode)=1
         where dd.valueflag = '1'
           and dd.accountid = :accountid
           and pd.goodsleveltypeid = 7
           and dd.DEFECTDEDUCTIONNUM in (1,2,5)
           and (:gtcode2 = '[ALL]' or gt2.goodstypecode = :gtcode2)
           and dd.procedureid = :p2ID
           and dd.checktime >= :timebegin
           and dd.checktime < :timeend
           and ((gt2.goodstypecode='001001' and dd.defectid in (91,94,144,113,145,114,183))
               or (gt2.goodstypecode='001002' and dd.defectid in (91,93,94,144,113,145,114))
               )
         group by gt2.goodstypecode
        union all
        select 30 pcode
              ,'二检' pname
              ,gt2.goodstypecode gtcode2
              ,count(*) defectcount
          from tp_pm_defect dd
         inner join tp_pm_productiondata pd
            on dd.productiondataid = pd.productiondataid
         inner join tp_mst_goods g
            on dd.goodsid = g.goodsid
         inner join tp_mst_goodstype gt
            on gt.goodstypeid = g.goodstypeid
         inner join tp_mst_goodstype gt2
            on length(gt2.goodstypecode)=6 and gt2.accountid = gt.accountid and instr(gt.goodstypecode, gt2.goodstypecode)=1
         where dd.valueflag = '1'
           and dd.accountid = :accountid
           and pd.goodsleveltypeid = 7
           and dd.DEFECTDEDUCTIONNUM in (1,2,5)
           and (:gtcode2 = '[ALL]' or gt2.goodstypecode = :gtcode2)
           and dd.procedureid = :p2ID
           and dd.checktime >= :timebegin
           and dd.checktime < :timeend
           and ((gt2.goodstypecode='001001' and dd.defectid in (89,91,92,93,94,106,115,163,159,133,166,164))
               or (gt2.goodstypecode='001002' and dd.defectid in (89,91,92,93,94,106,115,163,133,192,166,164))
               )
         group by gt2.goodstypecode
        union all
        select 40 pcode
              ,'施釉' pname
              ,gt2.goodstypecode gtcode2
              ,count(*) defectcount
          from tp_pm_defect dd
         inner join tp_pm_productiondata pd
            on dd.productiondataid = pd.productiondataid
         inner join tp_mst_goods g
            on dd.goodsid = g.goodsid
         inner join tp_mst_goodstype gt
            on gt.goodstypeid = g.goodstypeid
         inner join tp_mst_goodstype gt2
            on length(gt2.goodstypecode)=6 and gt2.accountid = gt.accountid and instr(gt.goodstypecode, gt2.goodstypecode)=1
         where dd.valueflag = '1'
           and dd.accountid = :accountid
           and pd.goodsleveltypeid = 7
           and dd.DEFECTDEDUCTIONNUM in (1,2,5)
           and (:gtcode2 = '[ALL]' or gt2.goodstypecode = :gtcode2)
           and dd.procedureid = :p2ID
           and dd.checktime >= :timebegin
           and dd.checktime < :timeend
           and ((gt2.goodstypecode='001001' and dd.defectid in (353,354,117,146,153,130,119,147,196,197,118,198,355,357,170,199,120,148,175,120,197,197,128,345,347,349,540,353,398,399))
               or (gt2.goodstypecode='001002' and dd.defectid in (117,146,153,130,119,147,196,197,118,198,355,357,170,199,120,148,175,154,162,121,128,345,347,349,353,398,399))
               )
         group by gt2.goodstypecode
        union all
        select 50 pcode
              ,'刮登' pname
              ,gt2.goodstypecode gtcode2
              ,count(*) defectcount
          from tp_pm_defect dd
         inner join tp_pm_productiondata pd
            on dd.productiondataid = pd.productiondataid
         inner join tp_mst_goods g
            on dd.goodsid = g.goodsid
         inner join tp_mst_goodstype gt
            on gt.goodstypeid = g.goodstypeid
         inner join tp_mst_goodstype gt2
            on length(gt2.goodstypecode)=6 and gt2.accountid = gt.accountid and instr(gt.goodstypecode, gt2.goodstypecode)=1
         where dd.valueflag = '1'
           and dd.accountid = :accountid
           and pd.goodsleveltypeid = 7
           and dd.DEFECTDEDUCTIONNUM in (1,2,5)
           and (:gtcode2 = '[ALL]' or gt2.goodstypecode = :gtcode2)
           and dd.procedureid = :p2ID
           and dd.checktime >= :timebegin
           and dd.checktime < :timeend
           and ((gt2.goodstypecode='001001' and dd.defectid in (131,221,223,156,126,132,222,129,150,178,179,122,188,219,220,225,229,227))
               or (gt2.goodstypecode='001002' and dd.defectid in (131,221,156,126,132,222,129,150,179,122,188,189,219,220,225,229))
               )
         group by gt2.goodstypecode
        union all
        select 60 pcode
              ,'烧成' pname
              ,gt2.goodstypecode gtcode2
              ,count(*) defectcount
          from tp_pm_defect dd
         inner join tp_pm_productiondata pd
            on dd.productiondataid = pd.productiondataid
         inner join tp_mst_goods g
            on dd.goodsid = g.goodsid
         inner join tp_mst_goodstype gt
            on gt.goodstypeid = g.goodstypeid
         inner join tp_mst_goodstype gt2
            on length(gt2.goodstypecode)=6 and gt2.accountid = gt.accountid and instr(gt.goodstypecode, gt2.goodstypecode)=1
         where dd.valueflag = '1'
           and dd.accountid = :accountid
           and pd.goodsleveltypeid = 7
           and dd.DEFECTDEDUCTIONNUM in (1,2,5)
           and (:gtcode2 = '[ALL]' or gt2.goodstypecode = :gtcode2)
           and dd.procedureid = :p2ID
           and dd.checktime >= :timebegin
           and dd.checktime < :timeend
           and dd.defectid in (234,385,386,387,388,389,390)
         group by gt2.goodstypecode
        union all
        select 70 pcode
              ,'杂锈点' pname
              ,gt2.goodstypecode gtcode2
              ,count(*) defectcount
          from tp_pm_defect dd
         inner join tp_pm_productiondata pd
            on dd.productiondataid = pd.productiondataid
         inner join tp_mst_goods g
            on dd.goodsid = g.goodsid
         inner join tp_mst_goodstype gt
            on gt.goodstypeid = g.goodstypeid
         inner join tp_mst_goodstype gt2
            on length(gt2.goodstypecode)=6 and gt2.accountid = gt.accountid and instr(gt.goodstypecode, gt2.goodstypecode)=1
         where dd.valueflag = '1'
           and dd.accountid = :accountid
           and pd.goodsleveltypeid = 7
           and dd.DEFECTDEDUCTIONNUM in (1,2,5)
           and (:gtcode2 = '[ALL]' or gt2.goodstypecode = :gtcode2)
           and dd.procedureid = :p2ID
           and dd.checktime >= :timebegin
           and dd.checktime < :timeend
           and dd.defectid in (170,389,398,399)
         group by gt2.goodstypecode
        union all
        select 80 pcode
              ,'其他' pname
              ,gt2.goodstypecode gtcode2
              ,count(*) defectcount
          from tp_pm_defect dd
         inner join tp_pm_productiondata pd
            on dd.productiondataid = pd.productiondataid
         inner join tp_mst_goods g
            on dd.goodsid = g.goodsid
         inner join tp_mst_goodstype gt
            on gt.goodstypeid = g.goodstypeid
         inner join tp_mst_goodstype gt2
            on length(gt2.goodstypecode)=6 and gt2.accountid = gt.accountid and instr(gt.goodstypecode, gt2.goodstypecode)=1
         where dd.valueflag = '1'
           and dd.accountid = :accountid
           and pd.goodsleveltypeid = 7
           and dd.DEFECTDEDUCTIONNUM in (1,2,5)
           and (:gtcode2 = '[ALL]' or gt2.goodstypecode = :gtcode2)
           and dd.procedureid = :p2ID
           and dd.checktime >= :timebegin
           and dd.checktime < :timeend
           and ((gt2.goodstypecode='001001' and dd.defectid in (402,393,395,396,397))
               or (gt2.goodstypecode='001002' and dd.defectid in (402,394,393,395,396,397))
               )
         group by gt2.goodstypecode) t
  left join (select gt2.goodstypecode gtcode2
                   ,count(*) outkcount
               from tp_pm_productiondata pd
              inner join tp_mst_goods g
                 on pd.goodsid = g.goodsid
              inner join tp_mst_goodstype gt
                 on gt.goodstypeid = g.goodstypeid
         inner join tp_mst_goodstype gt2
            on length(gt2.goodstypecode)=6 and gt2.accountid = gt.accountid and instr(gt.goodstypecode, gt2.goodstypecode)=1
              where pd.valueflag = '1'
                and pd.accountid = :accountid
           and (:gtcode2 = '[ALL]' or gt2.goodstypecode = :gtcode2)
                and pd.procedureid = :p1ID
                and pd.createtime >= :timebegin
                and pd.createtime < :timeend
              group by gt2.goodstypecode) outk
    on t.gtcode2 = outk.gtcode2
 inner join tp_mst_goodstype gt
    on gt.goodstypecode = t.gtcode2
   and gt.accountid = :accountid
 order by t.pcode, t.gtcode2";
                // These six values are bound to the named placeholders in the query above. The
                // same values are built again for the totals query further down.
                OracleParameter[] myoraParams = new OracleParameter[6]{ 
                           new OracleParameter(":accountid", OracleDbType.Int32,sUserInfo.AccountID, ParameterDirection.Input),
                           new OracleParameter(":p1ID", OracleDbType.Int32,procedureid1, ParameterDirection.Input),
                           new OracleParameter(":p2ID", OracleDbType.Int32,procedureid2, ParameterDirection.Input),
                           new OracleParameter(":timebegin", OracleDbType.Date,cre.Properties["timebegin"], ParameterDirection.Input),
                           new OracleParameter(":timeend", OracleDbType.Date,cre.Properties["timeend"], ParameterDirection.Input),
                           new OracleParameter(":gtcode2", OracleDbType.Varchar2,varGTCode2, ParameterDirection.Input)
                            };
                ServiceResultEntity List = new ServiceResultEntity() { Data =conn.GetSqlResultToDs(sqlPcode, myoraParams) };
                // The detail step runs only when the summary has at least one row. Because of the
                // ORDER BY, row 0 is the lowest pcode with its first type code.
                if (List.Data != null && List.Data.Tables.Count > 0 && List.Data.Tables[0].Rows.Count > 0)
                {
                    List.Data.Tables[0].TableName = "S";
                    // Overwriting pcode, pname and gtcode2 in the caller's cre.Properties is how
                    // GetRPT040113DData learns which category to drill into. Later code in this
                    // method uses the local varGTCode2, so the overwritten gtcode2 does not affect
                    // the totals query.
                    cre.Properties["pcode"] = List.Data.Tables[0].Rows[0]["pcode"];
                    cre.Properties["pname"] = List.Data.Tables[0].Rows[0]["pname"];
                    cre.Properties["gtcode2"] = List.Data.Tables[0].Rows[0]["gtcode2"];
                    // The detail call opens its own connection and returns its own DataSet.
                    ServiceResultEntity DList = GetRPT040113DData(cre, sUserInfo);
                    if (DList != null && DList.Data != null && DList.Data.Tables.Count > 0)
                    {
                        DList.Data.Tables[0].TableName = "D";
                        // Renaming the detail table to "D" before the merge means it is added
                        // beside "S" as a second table rather than merged into the summary rows.
                        List.Data.Merge(DList.Data.Tables[0]);
                    }
                }

                // For each type code, outk counts procedure :p1ID rows, and cipin counts procedure
                // :p2ID rows with level type 6 or 7. Hege is outk minus cipin, and hegep is 1
                // minus cipin divided by outk, rounded to four places, or null when outk is 0. For
                // example, outk 200 and cipin 10 give hege 190 and hegep 0.95. The empty grouping
                // set adds a grand-total row with a null gtcode2 and the name '合计'. This query
                // filters on checktime, while the kiln-out subquery above filters on createtime.
                sqlPcode = @"select t.gtcode2
      ,nvl(t.gtname2, '合计') gtname2
      ,sum(t.outk) outk
      ,sum(t.cipin) cipin
      ,sum(t.outk) - sum(t.cipin) hege
      ,decode(sum(t.outk), 0, to_number(null), round(1 - (sum(t.cipin) / sum(t.outk)),4)) hegep
  from (select gt2.goodstypecode gtcode2
              ,gt2.goodstypename gtname2
              ,nvl(sum(decode(pd.procedureid, :p1ID, 1, 0)), 0) outk
              ,nvl(sum(case
                         when pd.procedureid = :p2ID and
                              pd.goodsleveltypeid in (6, 7) then
                          1
                         else
                          0
                       end)
                  ,0) cipin
          from tp_pm_productiondata pd
         inner join tp_mst_goods g
            on pd.goodsid = g.goodsid
         inner join tp_mst_goodstype gt
            on g.goodstypeid = gt.goodstypeid
         inner join tp_mst_goodstype gt2
            on length(gt2.goodstypecode) = 6
           and gt2.accountid = gt.accountid
           and instr(gt.goodstypecode, gt2.goodstypecode) = 1
         where pd.valueflag = '1'
           and pd.accountid = :accountid
           and (:gtcode2 = '[ALL]' or gt2.goodstypecode = :gtcode2)
           and (pd.procedureid = :p1ID or pd.procedureid = :p2ID)
                and pd.checktime >= :timebegin
                and pd.checktime < :timeend
         group by gt2.goodstypecode, gt2.goodstypename) t
 group by grouping sets((t.gtcode2, t.gtname2),())";
                // A new parameter array is built with the same values instead of passing the first
                // array to a second query.
                myoraParams = new OracleParameter[6]{ 
                           new OracleParameter(":accountid", OracleDbType.Int32,sUserInfo.AccountID, ParameterDirection.Input),
                           new OracleParameter(":p1ID", OracleDbType.Int32,procedureid1, ParameterDirection.Input),
                           new OracleParameter(":p2ID", OracleDbType.Int32,procedureid2, ParameterDirection.Input),
                           new OracleParameter(":timebegin", OracleDbType.Date,cre.Properties["timebegin"], ParameterDirection.Input),
                           new OracleParameter(":timeend", OracleDbType.Date,cre.Properties["timeend"], ParameterDirection.Input),
                           new OracleParameter(":gtcode2", OracleDbType.Varchar2,varGTCode2, ParameterDirection.Input)
                            };
                // The "A" table is never added to the DataSet. Its rows are only copied into the
                // summary table below.
                DataTable TList = conn.GetSqlResultToDt(sqlPcode, myoraParams);
                TList.TableName = "A";
                DataTable tlist = List.Data.Tables[0];
                foreach (DataRow dr in TList.Rows)
                {
                    // The values are placed by position, so their order must follow the summary
                    // query's columns: pcode, pname, gtcode2, defectcount, goodstypename,
                    // outkcount, cc, ccp. Each totals row therefore gets pcode 99 and the name
                    // "总计". Cipin lands in defectcount, gtname2 in goodstypename, outk in
                    // outkcount, hege in cc, and hegep in ccp.
                    tlist.Rows.Add(new Object[]{99,"总计"
                            ,dr["gtcode2"]
                            ,dr["cipin"]
                            ,dr["gtname2"]
                            ,dr["outk"]
                            ,dr["hege"]
                            ,dr["hegep"]});
                }
                // The returned DataSet holds the "S" table, which now ends with the pcode-99 rows,
                // plus "D" when the detail step ran.
                return List;
            }
            catch (Exception ex)
            {
                // The exception is rethrown after the connection is closed, so callers see the
                // failure.
                if (conn.ConnState == ConnectionState.Open)
                {
                    conn.Close();
                }
                throw ex;
            }
        }

        /// 成品缺陷分析报表
        public static ServiceResultEntity GetRPT040113DData(ClientRequestEntity cre, SUserInfo sUserInfo)
        {
            // This method runs on its own connection, separate from the one used by
            // GetRPT040113Data.
            IDBConnection conn = ClsDbFactory.CreateDBConnection(DataBaseType.Oracle, DataManager.ConnectionString);
            try
            {
                int procedureid2 = 12; //拣选
                // pcode and pname come from cre.Properties. GetRPT040113Data fills them from its
                // first summary row before calling here.
                int pcode = Convert.ToInt32(cre.Properties["pcode"]);

                // :pcode and :pname are echoed back as constant columns so detail rows carry their
                // category. The type filter here is an exact match on gtcode2, with no "[ALL]"
                // case. The parent code comes from substr(...,1,6), which picks the same
                // six-character prefix as the summary's instr join. Defects are filtered the same
                // way as in the summary: procedure :p2ID, level type 7, and deduction numbers 1, 2
                // or 5.
                String sqlPcode = @"select :pcode pcode
      ,:pname pname
      ,gt2.goodstypecode gtcode2
      ,gt2.goodstypename gtname2
      ,dd.defectcode
      ,dd.defectname
      ,count(*) defectcount
  from tp_pm_defect dd
 inner join tp_mst_goods g
    on dd.goodsid = g.goodsid
         inner join tp_pm_productiondata pd
            on dd.productiondataid = pd.productiondataid
 inner join tp_mst_goodstype gt
    on gt.goodstypeid = g.goodstypeid
 inner join tp_mst_goodstype gt2
    on gt2.goodstypecode = substr(gt.goodstypecode, 1, 6)
   and gt2.accountid = :accountid
 where dd.valueflag = '1'
   and dd.accountid = :accountid
           and pd.goodsleveltypeid = 7
           and dd.DEFECTDEDUCTIONNUM in (1,2,5)
           and dd.procedureid = :p2ID
           and gt2.goodstypecode = :gtcode2
   and dd.checktime >= :timebegin
   and dd.checktime < :timeend
";
                // Each case appends the same id filter as the matching union branch in
                // GetRPT040113Data. For a pcode with no case, nothing is appended, and every
                // defect passing the base filters is listed. For pcodes other than 60 and 70, the
                // filter tests only type codes 001001 and 001002, so any other gtcode2 returns no
                // rows.
                switch (pcode)
                {
                    case 10: //成型
                         sqlPcode += @"           and ((gt2.goodstypecode='001001' and dd.defectid in (89,90,91,92,93,94,95,96,105,106,124,125,134,135,136,137,138,139,140,157,158,159,133,181,166,164,171,142,181))
               or (gt2.goodstypecode='001002' and dd.defectid in (89,90,91,92,93,94,95,96,105,106,124,125,134,135,136,137,138,139,140,151,157,158,159,133,133,192,166,164,168,155,172,173,174,180,181))
               )
";
                        break;
                    case 20: //改洗
                        sqlPcode += @"           and ((gt2.goodstypecode='001001' and dd.defectid in (91,94,144,113,145,114,183))
               or (gt2.goodstypecode='001002' and dd.defectid in (91,93,94,144,113,145,114))
               )
";
                        break;
                    case 30: //二检
                        sqlPcode += @"           and ((gt2.goodstypecode='001001' and dd.defectid in (89,91,92,93,94,106,115,163,159,133,166,164))
               or (gt2.goodstypecode='001002' and dd.defectid in (89,91,92,93,94,106,115,163,133,192,166,164))
               )
";
                        break;
                    case 40: //施釉
                        sqlPcode += @"           and ((gt2.goodstypecode='001001' and dd.defectid in (353,354,117,146,153,130,119,147,196,197,118,198,355,357,170,199,120,148,175,120,197,197,128,345,347,349,540,353,398,399))
               or (gt2.goodstypecode='001002' and dd.defectid in (117,146,153,130,119,147,196,197,118,198,355,357,170,199,120,148,175,154,162,121,128,345,347,349,353,398,399))
               )
";
                        break;
                    case 50: //刮登
                        sqlPcode += @"           and ((gt2.goodstypecode='001001' and dd.defectid in (131,221,223,156,126,132,222,129,150,178,179,122,188,219,220,225,229,227))
               or (gt2.goodstypecode='001002' and dd.defectid in (131,221,156,126,132,222,129,150,179,122,188,189,219,220,225,229))
               )
";
                        break;
                    case 60: //烧成
                        sqlPcode += @"           and dd.defectid in (234,385,386,387,388,389,390)
";
                        break;
                    case 70: //杂锈点
                        sqlPcode += @"           and dd.defectid in (170,389,398,399)
";
                        break;
                    case 80: //其他
                        sqlPcode += @"           and ((gt2.goodstypecode='001001' and dd.defectid in (402,393,395,396,397))
               or (gt2.goodstypecode='001002' and dd.defectid in (402,394,393,395,396,397))
               )
";
                        break;
                }
                // One row is produced per defect code and name within the chosen type code, sorted
                // by defect code.
                sqlPcode += @" group by gt2.goodstypecode
         ,gt2.goodstypename
         ,dd.defectcode
         ,dd.defectname
 order by dd.defectcode";
                // These parameter names omit the colon that the first method's names carry.
                // :accountid appears twice in the SQL but is supplied once here. pname is bound as
                // NVarchar2.
                OracleParameter[] myoraParams = new OracleParameter[7]{ 
                           new OracleParameter("accountid", OracleDbType.Int32,sUserInfo.AccountID, ParameterDirection.Input),
                           new OracleParameter("p2ID", OracleDbType.Int32,procedureid2, ParameterDirection.Input),
                           new OracleParameter("pcode", OracleDbType.Int32,pcode, ParameterDirection.Input),
                           new OracleParameter("pname", OracleDbType.NVarchar2,cre.Properties["pname"], ParameterDirection.Input),
                           new OracleParameter("gtcode2", OracleDbType.Varchar2,cre.Properties["gtcode2"], ParameterDirection.Input),
                           new OracleParameter("timebegin", OracleDbType.Date,cre.Properties["timebegin"], ParameterDirection.Input),
                           new OracleParameter("timeend", OracleDbType.Date,cre.Properties["timeend"], ParameterDirection.Input)
                            };
                // An empty result is still returned as a ServiceResultEntity. The caller checks
                // whether it holds a table.
                return new ServiceResultEntity() { Data = conn.GetSqlResultToDs(sqlPcode, myoraParams) };
            }
            catch (Exception ex)
            {
                if (conn.ConnState == ConnectionState.Open)
                {
                    conn.Close();
                }
                throw ex;
            }
        }

        // 成品数量统计报表
        public static ServiceResultEntity GetRPT040114_1Data(ClientRequestEntity cre, SUserInfo sUserInfo)
        {
            // The finally block below closes the connection on both success and failure.
            IDBConnection conn = ClsDbFactory.CreateDBConnection(DataBaseType.Oracle, DataManager.ConnectionString);
            try
            {
                ServiceResultEntity result = new ServiceResultEntity();
                // The two-argument OracleParameter constructor infers the database type from the
                // value.
                List<OracleParameter> myoraParams = new List<OracleParameter>();
                myoraParams.Add(new OracleParameter(":accountid", sUserInfo.AccountID));
                // The query counts delivered grouting details per goods as type 'A' (d_num). It
                // also counts audited scrap records with no kiln, excluding scrap type '1', by
                // audit date. The decodes keep only scrap types '2', '3' and '0', as b_num, f_num
                // and s_num. sp_r is (b + f + s) divided by d, rounded to four places, or null
                // when d is 0. For example, d 100, b 3, f 2 and s 5 give 0.1. Goods that have
                // scrap records but no deliveries still appear, with d_num 0. The inner join drops
                // goods ids that have no goods record.
                String sql = @"select g.goodscode
      ,tt.d_num
      ,tt.b_num
      ,tt.f_num
      ,tt.s_num
      ,decode(tt.d_num
             ,0
             ,to_number(null)
             ,round((tt.b_num + tt.f_num + tt.s_num) / tt.d_num,4)) sp_r
  from (select t.goodsid
              ,nvl(sum(decode(t.numtype, 'A', t.id_num, 0)), 0) d_num -- 交坯
              ,nvl(sum(decode(t.numtype, '2', t.id_num, 0)), 0) b_num -- 半检不合格数
              ,nvl(sum(decode(t.numtype, '3', t.id_num, 0)), 0) f_num -- 复检不合格数
              ,nvl(sum(decode(t.numtype, '0', t.id_num, 0)), 0) s_num -- 损坯数
          from (select gdd.goodsid
                      ,'A' numtype
                      ,count(gdd.groutingdailydetailid) id_num
                  from tp_pm_groutingdailydetail gdd
                 where gdd.groutingflag = '1'
                   and gdd.valueflag = '1'
                   and gdd.accountid = :accountid
                   and gdd.deliverflag = '1'
                   and gdd.delivertime >= :datebegin
                   and gdd.delivertime < :dateend
                 group by gdd.goodsid
                union all
                -- 半检不合格数  复检不合格数  损坯数
                select sp.goodsid
                      ,sp.SCRAPTYPE numtype
                      ,count(sp.scrapproductid) id_num
                  from tp_pm_scrapproduct sp
                 where sp.valueflag = '1'
                   and sp.accountid = :accountid
                   and sp.auditstatus = 1
                   and sp.KILNID is null
                   and sp.SCRAPTYPE <> '1'
                   and sp.AUDITDATE >= :datebegin
                   and sp.AUDITDATE < :dateend
                 group by sp.goodsid, sp.SCRAPTYPE) t
         group by t.goodsid) tt
 inner join tp_mst_goods g
    on tt.goodsid = g.goodsid
 order by g.goodscode";
                // The date bounds are half-open: rows from datebegin up to, but not including,
                // dateend are counted.
                myoraParams.Add(new OracleParameter(":datebegin", cre.Properties["datebegin"]));
                myoraParams.Add(new OracleParameter(":dateend", cre.Properties["dateend"]));
                DataSet ds = conn.GetSqlResultToDs(sql, myoraParams.ToArray());
                // A missing DataSet, a DataSet with no table, and an empty first table all give
                // NoData status with no Data attached.
                if (ds == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
                {
                    result.Status = ServiceResultStatus.NoData;  //-100
                    return result;
                }
                result.Data = ds;
                return result;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // Closing in finally means the connection is closed once on every path, including
                // the early NoData return.
                if (conn != null)
                {
                    conn.Close();
                }
            }
        }

        // 成品数量统计报表 -- 施釉
        public static ServiceResultEntity GetRPT040114_2Data(ClientRequestEntity cre, SUserInfo sUserInfo)
        {
            // This report follows the same pattern as GetRPT040114_1Data, with a different
            // aggregate query.
            IDBConnection conn = ClsDbFactory.CreateDBConnection(DataBaseType.Oracle, DataManager.ConnectionString);
            try
            {
                ServiceResultEntity result = new ServiceResultEntity();
                List<OracleParameter> myoraParams = new List<OracleParameter>();
                myoraParams.Add(new OracleParameter(":accountid", sUserInfo.AccountID));
                // Per goods, b_out_num and c_out_num count records at procedures 11 and 58.
                // b_bad_num and c_bad_num count records at procedures 12 and 59, but only those
                // with level type 6 or 7, as the WHERE clause requires. zh_r adds both good counts
                // and divides by b_out_num only, rounded to four places, or is null when b_out_num
                // is 0. For example, b_out 100, b_bad 8, c_out 5 and c_bad 1 give (92 + 4) / 100 =
                // 0.96. Rows are selected by createtime.
                String sql = @"
select g.goodscode
      ,pp.b_out_num
      ,(pp.b_out_num - pp.b_bad_num) b_h_num
      ,(pp.c_out_num - pp.c_bad_num) c_h_num
      ,decode(pp.b_out_num
             ,0
             ,to_number(null)
             ,round((pp.b_out_num - pp.b_bad_num + pp.c_out_num - pp.c_bad_num) /
              pp.b_out_num,4)) zh_r
  from (select p.goodsid
              ,nvl(sum(decode(p.procedureid, 11, 1, 0)), 0) b_out_num -- 本烧出窑数
              ,nvl(sum(decode(p.procedureid, 12, 1, 0)), 0) b_bad_num -- 本烧不合格数
              ,nvl(sum(decode(p.procedureid, 58, 1, 0)), 0) c_out_num -- 重烧出窑数
              ,nvl(sum(decode(p.procedureid, 59, 1, 0)), 0) c_bad_num -- 重烧不合格数
          from tp_pm_productiondata p
         where p.valueflag = '1'
           and p.accountid = :accountid
           and (p.procedureid in (11, 58) or
               (p.procedureid in (12, 59) and p.goodsleveltypeid in (6, 7)))
           and p.createtime >= :datebegin
           and p.createtime < :dateend
         group by p.goodsid) pp
 inner join tp_mst_goods g
    on g.goodsid = pp.goodsid
 order by g.goodscode";
                // These are the same half-open date bounds as the previous report, read from
                // datebegin and dateend.
                myoraParams.Add(new OracleParameter(":datebegin", cre.Properties["datebegin"]));
                myoraParams.Add(new OracleParameter(":dateend", cre.Properties["dateend"]));
                DataSet ds = conn.GetSqlResultToDs(sql, myoraParams.ToArray());
                // An empty result sets NoData status and leaves Data unset, as in the previous
                // report.
                if (ds == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
                {
                    result.Status = ServiceResultStatus.NoData;  //-100
                    return result;
                }
                result.Data = ds;
                return result;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // The connection is closed here whether the method returns data, returns NoData,
                // or throws.
                if (conn != null)
                {
                    conn.Close();
                }
            }
        }

    }
}
