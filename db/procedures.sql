-- The project's stored procedures (PRO_*), in PL/pgSQL for the stand-in server.

-- ============================================================================================
-- src/ReportModuleLogic.cs
-- ============================================================================================

-- Goods-following detail of one account: every valid production record, newest first.
CREATE PROCEDURE PRO_RPT_GetRPTDetailData(in_accountID numeric, OUT out_result refcursor)
LANGUAGE plpgsql AS $$
BEGIN
  OPEN out_result FOR
    SELECT pd.barcode, pd.goodscode, pd.goodsname, pd.procedureid, pd.procedurename,
           pd.productionlinecode, pd.usercode, pd.createtime
      FROM tp_pm_productiondata pd
     WHERE pd.accountid = in_accountID AND pd.valueflag = 1
     ORDER BY pd.createtime DESC, pd.barcode;
END $$;

-- Barcode tracking: the casting record of the barcode, then the production records that
-- followed it, in the order they were made.
CREATE PROCEDURE PRO_RPT_GetGoodsFollowingData(in_barCode varchar, in_accountID numeric,
  OUT out_result refcursor, OUT out_result1 refcursor)
LANGUAGE plpgsql AS $$
BEGIN
  OPEN out_result FOR
    SELECT gdd.barcode, gdd.goodscode, gdd.goodsname, gdd.groutinglinecode, gdd.groutingmouldcode,
           gdd.usercode AS groutingusercode, gdd.groutingdate, gdd.groutingcount, gdd.delivertime
      FROM tp_pm_groutingdailydetail gdd
     WHERE gdd.barcode = in_barCode AND gdd.accountid = in_accountID AND gdd.valueflag = 1;
  OPEN out_result1 FOR
    SELECT pd.barcode, pd.procedureid, pd.procedurename, pd.productionlinecode, pd.usercode,
           pd.goodslevelid, pd.kilncode, pd.kilncarcode, pd.createtime
      FROM tp_pm_productiondata pd
     WHERE pd.barcode = in_barCode AND pd.accountid = in_accountID AND pd.valueflag = 1
     ORDER BY pd.createtime, pd.productiondataid;
END $$;

-- ============================================================================================
-- src/ReportModuleLogic.15.cs, src/ReportModuleLogic.16.cs
-- ============================================================================================

-- Kiln transfer statistics of one transfer template (RPT030111): the template's ptid is the
-- report procedure whose source procedures (kiln-out) and target procedures it joins. For the
-- pieces cast in the date range that reached a source procedure, one row per goods and target
-- procedure: how many came out (outcount) and how many of them went on to that target
-- (transfercount). A null bound or filter leaves that side open.
CREATE PROCEDURE pro_rpt_gettransfers_sum_c(in_accountid numeric, in_ptid numeric,
  in_datetimebegin timestamp, in_datetimeend timestamp, in_goodstypecode varchar,
  in_goodscode varchar, OUT out_data refcursor)
LANGUAGE plpgsql AS $$
BEGIN
  OPEN out_data FOR
    WITH src AS (
      SELECT pd.barcode, pd.goodsid, min(pd.createtime) outtime
        FROM tp_mst_rpt_transfer t
        JOIN tp_mst_rptsprocedure s ON s.rptprocedureid = t.ptid
        JOIN tp_pm_productiondata pd ON pd.procedureid = s.procedureid
        JOIN tp_mst_goods g ON g.goodsid = pd.goodsid
        JOIN tp_mst_goodstype gt ON gt.goodstypeid = g.goodstypeid
       WHERE t.ptid = in_ptid AND t.accountid = in_accountid AND t.valueflag = '1'
         AND pd.accountid = in_accountid AND pd.valueflag = 1
         AND (in_datetimebegin IS NULL OR pd.groutingdate >= in_datetimebegin)
         AND (in_datetimeend IS NULL OR pd.groutingdate <= in_datetimeend)
         AND (in_goodstypecode IS NULL OR instr(gt.goodstypecode, in_goodstypecode) = 1)
         AND (in_goodscode IS NULL OR instr(g.goodscode, in_goodscode) > 0)
       GROUP BY pd.barcode, pd.goodsid
    ), goods AS (
      SELECT goodsid, count(*) outcount FROM src GROUP BY goodsid
    )
    SELECT gt.goodstypecode, gt.goodstypename, g.goodsid, g.goodscode, g.goodsname, goods.outcount,
           p.procedureid, p.procedurename,
           (SELECT count(DISTINCT pd.barcode)
              FROM src JOIN tp_pm_productiondata pd
                ON pd.barcode = src.barcode AND pd.procedureid = tt.procedureid
             WHERE src.goodsid = goods.goodsid AND pd.accountid = in_accountid
               AND pd.valueflag = 1 AND pd.createtime >= src.outtime) transfercount
      FROM goods
      JOIN tp_mst_goods g ON g.goodsid = goods.goodsid
      JOIN tp_mst_goodstype gt ON gt.goodstypeid = g.goodstypeid
     CROSS JOIN tp_mst_rpttprocedure tt
      LEFT JOIN tp_pc_procedure p ON p.procedureid = tt.procedureid
     WHERE tt.rptprocedureid = in_ptid
     ORDER BY gt.goodstypecode, g.goodscode, p.displayno;
END $$;

-- Report template of one report procedure: its source procedures, then its target procedures.
CREATE PROCEDURE PRO_MST_GetRptProcedureBYID(in_rptProcedureId numeric,
  OUT out_rptSResult refcursor, OUT out_rptTresult refcursor)
LANGUAGE plpgsql AS $$
BEGIN
  OPEN out_rptSResult FOR
    SELECT s.rptprocedureid, s.procedureid, p.procedurecode, p.procedurename
      FROM tp_mst_rptsprocedure s
      LEFT JOIN tp_pc_procedure p ON p.procedureid = s.procedureid
     WHERE s.rptprocedureid = in_rptProcedureId
     ORDER BY p.displayno, s.procedureid;
  OPEN out_rptTresult FOR
    SELECT t.rptprocedureid, t.procedureid, p.procedurecode, p.procedurename
      FROM tp_mst_rpttprocedure t
      LEFT JOIN tp_pc_procedure p ON p.procedureid = t.procedureid
     WHERE t.rptprocedureid = in_rptProcedureId
     ORDER BY p.displayno, t.procedureid;
END $$;

-- Output statistics of the casting lines (module I0701007): one row per valid casting line of
-- the account that passes the filters (codes, names and remarks as substrings, building, floor
-- and line number exactly) and, when PurviewType is given, the user's purview of that type
-- (PurviewID -1 grants every line). GroutingCount counts the valid castings of the line,
-- DeliverCount those delivered.
CREATE PROCEDURE PRO_RPT_GetGroutingCount(BuildingNo varchar, FloorNo varchar,
  GroutingLineNo varchar, GroutingLineCode varchar, GroutingLineName varchar,
  GMouldTypeID numeric, remarks varchar, AccountID numeric, UserId numeric,
  PurviewType numeric, OUT rs_result refcursor, UserCode varchar)
LANGUAGE plpgsql AS $$
BEGIN
  OPEN rs_result FOR
    SELECT gl.groutinglineid, gl.buildingno, gl.floorno, gl.groutinglineno, gl.groutinglinecode,
           gl.groutinglinename, gl.gmouldtypeid, mt.gmouldtypename, gl.mouldquantity,
           u.usercode, gl.remarks,
           count(gdd.groutingdailydetailid) FILTER (WHERE gdd.groutingflag = 1) groutingcount,
           count(gdd.groutingdailydetailid) FILTER (WHERE gdd.groutingflag = 1 AND gdd.deliverflag = '1') delivercount
      FROM tp_pc_groutingline gl
      LEFT JOIN tp_mst_gmouldtype mt ON mt.gmouldtypeid = gl.gmouldtypeid
      LEFT JOIN tp_mst_user u ON u.userid = gl.userid
      LEFT JOIN tp_pm_groutingdailydetail gdd
        ON gdd.groutinglineid = gl.groutinglineid AND gdd.accountid = gl.accountid AND gdd.valueflag = 1
     WHERE gl.accountid = PRO_RPT_GetGroutingCount.AccountID AND gl.valueflag = '1'
       AND (PRO_RPT_GetGroutingCount.BuildingNo IS NULL OR gl.buildingno = PRO_RPT_GetGroutingCount.BuildingNo)
       AND (PRO_RPT_GetGroutingCount.FloorNo IS NULL OR gl.floorno = PRO_RPT_GetGroutingCount.FloorNo)
       AND (PRO_RPT_GetGroutingCount.GroutingLineNo IS NULL OR gl.groutinglineno = PRO_RPT_GetGroutingCount.GroutingLineNo)
       AND (PRO_RPT_GetGroutingCount.GroutingLineCode IS NULL OR instr(gl.groutinglinecode, PRO_RPT_GetGroutingCount.GroutingLineCode) > 0)
       AND (PRO_RPT_GetGroutingCount.GroutingLineName IS NULL OR instr(gl.groutinglinename, PRO_RPT_GetGroutingCount.GroutingLineName) > 0)
       AND (PRO_RPT_GetGroutingCount.GMouldTypeID IS NULL OR gl.gmouldtypeid = PRO_RPT_GetGroutingCount.GMouldTypeID)
       AND (PRO_RPT_GetGroutingCount.remarks IS NULL OR instr(gl.remarks, PRO_RPT_GetGroutingCount.remarks) > 0)
       AND (PRO_RPT_GetGroutingCount.UserCode IS NULL OR instr(u.usercode, PRO_RPT_GetGroutingCount.UserCode) > 0)
       AND (PRO_RPT_GetGroutingCount.PurviewType IS NULL OR EXISTS (
             SELECT 1 FROM tp_mst_userpurview up
              WHERE up.userid = PRO_RPT_GetGroutingCount.UserId
                AND up.purviewtype = PRO_RPT_GetGroutingCount.PurviewType
                AND (up.purviewid = -1 OR up.purviewid = gl.groutinglineid)))
     GROUP BY gl.groutinglineid, gl.buildingno, gl.floorno, gl.groutinglineno, gl.groutinglinecode,
              gl.groutinglinename, gl.gmouldtypeid, mt.gmouldtypename, gl.mouldquantity,
              u.usercode, gl.remarks
     ORDER BY gl.groutinglinecode;
END $$;
