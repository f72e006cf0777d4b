-- The project's stored procedures (PRO_*), in PL/pgSQL for the stand-in server. As in Oracle,
-- a grouping over no rows gives no total row (HAVING count(*) > 0).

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

-- Semi-finished test detail: one row per valid semi-check record of the account. The id lists
-- (goods, test users, casting users, check types) match whole ids, the goods type matches a
-- type-code prefix, the remarks a substring; the dates come as text, bounds inclusive.
CREATE PROCEDURE PRO_RPT_GetSemiTestDetail(in_goodsID varchar, in_testUserID varchar,
  in_groutingUserID varchar, in_goodsTypeID varchar, in_semiTestTypeID varchar, in_remarks varchar,
  in_semiTestDateStart varchar, in_semiTestDateEnd varchar, in_accountID numeric,
  OUT out_result refcursor)
LANGUAGE plpgsql AS $$
BEGIN
  OPEN out_result FOR
    SELECT sc.semicheckid, sc.barcode, g.goodscode, g.goodsname, gt.goodstypecode, gt.goodstypename,
           sc.groutinglinecode, sc.groutingmouldcode, sc.groutingusercode, st.semichecktypename,
           sc.semicheckusercode, sc.semichecktime, sc.remarks
      FROM tp_pm_semicheck sc
      JOIN tp_mst_goods g ON g.goodsid = sc.goodsid
      JOIN tp_mst_goodstype gt ON gt.goodstypeid = g.goodstypeid
      LEFT JOIN tp_sys_semichecktype st ON st.semichecktypeid = sc.semichecktype
     WHERE sc.accountid = in_accountID AND sc.valueflag = '1'
       AND (in_goodsID IS NULL OR sc.goodsid = ANY (string_to_array(in_goodsID, ',')::numeric[]))
       AND (in_testUserID IS NULL OR sc.semicheckuserid = ANY (string_to_array(in_testUserID, ',')::numeric[]))
       AND (in_groutingUserID IS NULL OR sc.groutinguserid = ANY (string_to_array(in_groutingUserID, ',')::numeric[]))
       AND (in_goodsTypeID IS NULL OR instr(gt.goodstypecode, in_goodsTypeID) = 1)
       AND (in_semiTestTypeID IS NULL OR sc.semichecktype = ANY (string_to_array(in_semiTestTypeID, ',')::numeric[]))
       AND (in_remarks IS NULL OR instr(sc.remarks, in_remarks) > 0)
       AND (in_semiTestDateStart IS NULL OR sc.semichecktime >= in_semiTestDateStart::timestamp)
       AND (in_semiTestDateEnd IS NULL OR sc.semichecktime <= in_semiTestDateEnd::timestamp)
     ORDER BY sc.semichecktime, sc.barcode;
END $$;

-- ============================================================================================
-- src/ReportModuleLogic.23.cs, src/ReportModuleLogic.24.cs
-- ============================================================================================

-- Goods of an account that pass the goods filters (type code at the start, goods code
-- anywhere), each with its second-level type: the type whose 6-character code starts its own.
CREATE FUNCTION rpt_goods(in_AccountID numeric, in_GoodsTypeCode varchar, in_GoodsCode varchar)
RETURNS TABLE (goodsid numeric, goodscode varchar, goodsname varchar, goodstypeid2 numeric,
               goodstypecode2 varchar, goodstypename2 varchar)
LANGUAGE sql STABLE AS $$
  SELECT g.goodsid, g.goodscode, g.goodsname, gt2.goodstypeid, gt2.goodstypecode, gt2.goodstypename
    FROM tp_mst_goods g
   INNER JOIN tp_mst_goodstype gt ON gt.goodstypeid = g.goodstypeid
    LEFT JOIN tp_mst_goodstype gt2 ON gt2.accountid = g.accountid AND gt2.goodstypecode = left(gt.goodstypecode, 6)
   WHERE g.accountid = in_AccountID
     AND (in_GoodsTypeCode IS NULL OR instr(gt.goodstypecode, in_GoodsTypeCode) = 1)
     AND (in_GoodsCode IS NULL OR instr(g.goodscode, in_GoodsCode) > 0)
$$;

-- Mould tracking: the placements of the mould with this barcode on the account's casting
-- lines, oldest first, then its casting records in the order they were made.
CREATE PROCEDURE PRO_RPT_GetMouldTracking(in_AccountID numeric, in_MouldBarcode varchar,
  OUT out_Data refcursor, OUT out_Tracking refcursor)
LANGUAGE plpgsql AS $$
BEGIN
  OPEN out_Data FOR
    SELECT gld.mouldcode, gl.groutinglinecode, gld.groutingmouldcode, g.goodscode, g.goodsname,
           gms.gmouldstatusname, gld.beginuseddate, gld.enduseddate, gld.standardgroutingcount,
           gld.groutingcount
      FROM tp_pc_groutinglinedetail gld
     INNER JOIN tp_pc_groutingline gl ON gl.groutinglineid = gld.groutinglineid
      LEFT JOIN tp_mst_goods g ON g.goodsid = gld.goodsid
      LEFT JOIN tp_sys_gmouldstatus gms ON gms.gmouldstatusid = gld.gmouldstatus
     WHERE gl.accountid = in_AccountID AND gld.mouldcode = in_MouldBarcode
     ORDER BY gld.beginuseddate, gld.groutinglinedetailid;
  OPEN out_Tracking FOR
    SELECT gdd.groutingdate, gdd.groutinglinecode, gdd.groutingmouldcode, gdd.goodscode,
           gdd.usercode, gdd.groutingcount, gdd.groutingflag, gdd.barcode, gdd.scrapflag,
           gdd.deliverflag, gdd.delivertime
      FROM tp_pm_groutingdailydetail gdd
     WHERE gdd.accountid = in_AccountID AND gdd.valueflag = 1 AND gdd.mouldcode = in_MouldBarcode
     ORDER BY gdd.groutingdate, gdd.groutingdailydetailid;
END $$;

-- The mould placements on the account's casting lines that were in use in a period (a bound
-- left null is open), of the goods that pass the filters (type code at the start, goods code
-- anywhere, the id list in_GoodsIDs ("1,2"), the id in_GoodsID), with the pieces cast on each in
-- the period.
CREATE FUNCTION rpt_mould_use(in_AccountID numeric, in_begin timestamp, in_end timestamp,
  in_GoodsTypeCode varchar, in_GoodsCode varchar, in_GoodsIDs varchar, in_GoodsID numeric)
RETURNS TABLE (groutinglinedetailid numeric, mouldcode varchar, groutinglinecode varchar,
               groutingmouldcode varchar, gmouldstatus numeric, beginuseddate timestamp,
               enduseddate timestamp, goodsid numeric, goodscode varchar, goodsname varchar,
               groutingnum bigint)
LANGUAGE sql STABLE AS $$
  SELECT gld.groutinglinedetailid, gld.mouldcode, gl.groutinglinecode, gld.groutingmouldcode,
         gld.gmouldstatus, gld.beginuseddate, gld.enduseddate, g.goodsid, g.goodscode, g.goodsname,
         (SELECT count(*) FROM tp_pm_groutingdailydetail gdd
           WHERE gdd.groutinglinedetailid = gld.groutinglinedetailid AND gdd.accountid = in_AccountID
             AND gdd.valueflag = 1 AND gdd.groutingflag = 1
             AND (in_begin IS NULL OR gdd.groutingdate >= in_begin)
             AND (in_end IS NULL OR gdd.groutingdate <= in_end))
    FROM tp_pc_groutinglinedetail gld
   INNER JOIN tp_pc_groutingline gl ON gl.groutinglineid = gld.groutinglineid
   INNER JOIN rpt_goods(in_AccountID, in_GoodsTypeCode, in_GoodsCode) g ON g.goodsid = gld.goodsid
   WHERE gl.accountid = in_AccountID
     AND (in_GoodsIDs IS NULL OR g.goodsid = ANY (string_to_array(in_GoodsIDs, ',')::numeric[]))
     AND (in_GoodsID IS NULL OR g.goodsid = in_GoodsID)
     AND (in_end IS NULL OR gld.beginuseddate <= in_end)
     AND (in_begin IS NULL OR gld.enduseddate IS NULL OR gld.enduseddate >= in_begin)
$$;

-- Mould summary over a period: the dates given, else the month in_YYYYMM (yyyymm). in_Type 2
-- gives one row per mould placement in use (rpt_mould_use); any other value one row per goods,
-- counting its placements in use, those begun and those ended in the period and the pieces
-- cast, and a 合计 row.
CREATE PROCEDURE PRO_RPT_GetMould_SUM(in_AccountID numeric, in_YYYYMM varchar,
  in_DateBegin timestamp, in_DateEnd timestamp, in_GoodsTypeCode varchar, in_GoodsCode varchar,
  in_GoodsIDs varchar, in_GoodsID numeric, in_Type numeric, OUT out_Data refcursor)
LANGUAGE plpgsql AS $$
DECLARE
  v_month timestamp := to_timestamp(in_YYYYMM, 'YYYYMM')::timestamp;
  v_begin timestamp := coalesce(in_DateBegin, v_month);
  v_end timestamp := coalesce(in_DateEnd, v_month + interval '1 month' - interval '1 second');
BEGIN
  IF in_Type = 2 THEN
    OPEN out_Data FOR
      SELECT m.goodscode, m.mouldcode, m.groutinglinecode, m.groutingmouldcode,
             gms.gmouldstatusname, m.beginuseddate, m.enduseddate, m.groutingnum
        FROM rpt_mould_use(in_AccountID, v_begin, v_end, in_GoodsTypeCode, in_GoodsCode, in_GoodsIDs, in_GoodsID) m
        LEFT JOIN tp_sys_gmouldstatus gms ON gms.gmouldstatusid = m.gmouldstatus
       ORDER BY m.goodscode, m.mouldcode, m.beginuseddate;
  ELSE
    OPEN out_Data FOR
      SELECT grouping(m.goodsid) gid, m.goodsid,
             CASE WHEN grouping(m.goodsid) = 1 THEN '合计' ELSE m.goodscode END goodscode,
             m.goodsname,
             count(*) mouldcount,
             count(*) FILTER (WHERE m.beginuseddate >= v_begin) newmouldcount,
             count(*) FILTER (WHERE m.enduseddate <= v_end) endmouldcount,
             sum(m.groutingnum) groutingnum,
             round(sum(m.groutingnum) / count(*), 2) avggroutingnum
        FROM rpt_mould_use(in_AccountID, v_begin, v_end, in_GoodsTypeCode, in_GoodsCode, in_GoodsIDs, in_GoodsID) m
       GROUP BY GROUPING SETS ((m.goodsid, m.goodscode, m.goodsname), ())
      HAVING count(*) > 0
       ORDER BY grouping(m.goodsid), m.goodscode;
  END IF;
END $$;

-- Scrap summary: the account's valid, audited scrap reports made in the period (a bound left
-- null is open), counted per procedure that reported them and goods, with a 合计 row per
-- procedure and a 总计 row. Lists in_scrapTypes ("0,2"), in_ProcedureIDs and in_GoodsIDs
-- select scrap types, procedures and goods; in_GoodsID one goods; type code matches at the start.
CREATE PROCEDURE PRO_RPT_scrap_sum(in_AccountID numeric, in_DateBegin timestamp,
  in_DateEnd timestamp, in_scrapTypes varchar, in_ProcedureIDs varchar, in_GoodsTypeCode varchar,
  in_GoodsIDs varchar, in_GoodsID numeric, OUT out_Data refcursor)
LANGUAGE plpgsql AS $$
BEGIN
  OPEN out_Data FOR
    SELECT grouping(p.procedureid, g.goodsid) gid, p.procedureid,
           CASE grouping(p.procedureid, g.goodsid) WHEN 3 THEN '总计'
                WHEN 1 THEN '合计[' || p.procedurename || ']' ELSE p.procedurename END procedurename,
           g.goodsid, g.goodscode, g.goodsname, count(*) scrapcount
      FROM tp_pm_scrapproduct sp
     INNER JOIN tp_pc_procedure p ON p.procedureid = sp.procedureid
     INNER JOIN rpt_goods(in_AccountID, in_GoodsTypeCode, NULL) g ON g.goodsid = sp.goodsid
     WHERE sp.accountid = in_AccountID AND sp.valueflag = '1' AND sp.auditstatus = 1
       AND (in_DateBegin IS NULL OR sp.createtime >= in_DateBegin)
       AND (in_DateEnd IS NULL OR sp.createtime <= in_DateEnd)
       AND (in_scrapTypes IS NULL OR sp.scraptype = ANY (string_to_array(in_scrapTypes, ',')))
       AND (in_ProcedureIDs IS NULL OR sp.procedureid = ANY (string_to_array(in_ProcedureIDs, ',')::numeric[]))
       AND (in_GoodsIDs IS NULL OR sp.goodsid = ANY (string_to_array(in_GoodsIDs, ',')::numeric[]))
       AND (in_GoodsID IS NULL OR sp.goodsid = in_GoodsID)
     GROUP BY GROUPING SETS ((p.displayno, p.procedureid, p.procedurename, g.goodsid, g.goodscode, g.goodsname),
                             (p.displayno, p.procedureid, p.procedurename), ())
    HAVING count(*) > 0
     ORDER BY grouping(p.procedureid), p.displayno, grouping(g.goodsid), g.goodscode;
END $$;

-- Scrap charged to procedures, for the technology-department reports: each valid, audited scrap
-- report of the account made in the period (a bound left null is open) at one of the source
-- procedures of transfer template in_ptid (as in pro_rpt_gettransfers_sum_c; every procedure
-- when null), once per responsible procedure f (NULL when it has none), with d the share of the
-- piece charged to f (one piece split evenly over its responsible procedures) and c the part of
-- d that falls on the procedure that reported the scrap (pid) itself. The departments are those
-- of the procedures (tp_pc_procedure.tecdepid).
CREATE FUNCTION rpt_tecdep_scrap(in_AccountID numeric, in_ptid numeric, in_datetimebegin timestamp,
  in_datetimeend timestamp)
RETURNS TABLE (scrapproductid numeric, barcode varchar, goodsid numeric, createtime timestamp,
               pid numeric, f numeric, d numeric, c numeric)
LANGUAGE sql STABLE AS $$
  SELECT sp.scrapproductid, sp.barcode, sp.goodsid, sp.createtime, sp.procedureid, rp.procedureid,
         trim_scale(1.0 / count(*) OVER (PARTITION BY sp.scrapproductid)),
         CASE WHEN rp.procedureid = sp.procedureid THEN trim_scale(1.0 / count(*) OVER (PARTITION BY sp.scrapproductid)) ELSE 0 END
    FROM tp_pm_scrapproduct sp
    LEFT JOIN tp_pm_responprocedure rp ON rp.scrapproductid = sp.scrapproductid
   WHERE sp.accountid = in_AccountID AND sp.valueflag = '1' AND sp.auditstatus = 1
     AND (in_datetimebegin IS NULL OR sp.createtime >= in_datetimebegin)
     AND (in_datetimeend IS NULL OR sp.createtime <= in_datetimeend)
     AND (in_ptid IS NULL OR sp.procedureid IN (
           SELECT s.procedureid FROM tp_mst_rpt_transfer t
             JOIN tp_mst_rptsprocedure s ON s.rptprocedureid = t.ptid
            WHERE t.ptid = in_ptid AND t.accountid = in_AccountID AND t.valueflag = '1'))
$$;

-- Technology-department scrap summary: the scrap charged (d) per department of the
-- responsible procedure and goods, with a 小计 row per department and a 总计 row; on goods rows
-- also the pieces of the goods cast in the period (gc) and d per piece cast (gcc).
CREATE PROCEDURE PRO_RPT_TECDEP_SCRAP_SUM(in_AccountID numeric, in_ptid numeric,
  in_datetimebegin timestamp, in_datetimeend timestamp, in_GoodsTypeCode varchar,
  in_GoodsCode varchar, OUT out_Data refcursor)
LANGUAGE plpgsql AS $$
BEGIN
  OPEN out_Data FOR
    SELECT t.gid, t.tecdepid,
           CASE t.gid WHEN 3 THEN '总计' WHEN 1 THEN '小计[' || t.tecdepname || ']' ELSE t.tecdepname END tecdepname,
           t.goodsid, t.goodscode, t.goodsname, t.d, gg.gc,
           CASE WHEN t.gid = 0 AND gg.gc > 0 THEN round(t.d / gg.gc, 4) END gcc
      FROM (SELECT grouping(td.id, g.goodsid) gid, td.id tecdepid, td.name tecdepname, td.displayno,
                   g.goodsid, g.goodscode, g.goodsname, sum(s.d) d
              FROM rpt_tecdep_scrap(in_AccountID, in_ptid, in_datetimebegin, in_datetimeend) s
             INNER JOIN rpt_goods(in_AccountID, in_GoodsTypeCode, in_GoodsCode) g ON g.goodsid = s.goodsid
              LEFT JOIN tp_pc_procedure p ON p.procedureid = s.f
              LEFT JOIN tp_mst_tecdep td ON td.id = p.tecdepid
             GROUP BY GROUPING SETS ((td.displayno, td.id, td.name, g.goodsid, g.goodscode, g.goodsname),
                                     (td.displayno, td.id, td.name), ())
            HAVING count(*) > 0) t
      LEFT JOIN (SELECT gdd.goodsid, count(*) gc
                   FROM tp_pm_groutingdailydetail gdd
                  WHERE gdd.accountid = in_AccountID AND gdd.valueflag = 1 AND gdd.groutingflag = 1
                    AND (in_datetimebegin IS NULL OR gdd.groutingdate >= in_datetimebegin)
                    AND (in_datetimeend IS NULL OR gdd.groutingdate <= in_datetimeend)
                  GROUP BY gdd.goodsid) gg ON gg.goodsid = t.goodsid AND t.gid = 0
     ORDER BY t.gid = 3, t.displayno, t.gid, t.goodscode;
END $$;

-- Detail of the technology-department scrap summary: the scrap reports behind it, one row per
-- responsible procedure with its department and the share d, for the goods in_GoodsID (all
-- goods when NULL).
CREATE PROCEDURE PRO_RPT_TECDEP_SCRAP_SUMDETAIL(in_AccountID numeric, in_ptid numeric,
  in_datetimebegin timestamp, in_datetimeend timestamp, in_GoodsTypeCode varchar,
  in_GoodsCode varchar, in_GoodsID varchar, OUT out_Data refcursor)
LANGUAGE plpgsql AS $$
BEGIN
  OPEN out_Data FOR
    SELECT s.barcode, g.goodscode, g.goodsname, s.createtime, sp.procedurename,
           rp.procedurename responprocedurename, td.name tecdepname, s.d
      FROM rpt_tecdep_scrap(in_AccountID, in_ptid, in_datetimebegin, in_datetimeend) s
     INNER JOIN rpt_goods(in_AccountID, in_GoodsTypeCode, in_GoodsCode) g ON g.goodsid = s.goodsid
     INNER JOIN tp_pc_procedure sp ON sp.procedureid = s.pid
      LEFT JOIN tp_pc_procedure rp ON rp.procedureid = s.f
      LEFT JOIN tp_mst_tecdep td ON td.id = rp.tecdepid
     WHERE in_GoodsID IS NULL OR s.goodsid = in_GoodsID::numeric
     ORDER BY s.createtime, s.barcode, td.displayno;
END $$;

-- Semi-finished scrap man-hours: fills TMP_RPT_TECDEP_T (the goods that pass the filters, each
-- under its second-level type), TMP_RPT_TECDEP_S (the account's procedures and their
-- departments) and TMP_RPT_TECDEP_G (the scrap charged, as in rpt_tecdep_scrap), which the
-- caller's next query in the same transaction reads, and returns the semi-finished technology
-- departments (technologyflag '1') of those procedures, which become that query's columns.
-- The tables stand in for Oracle's global temporary tables: rows private to the transaction,
-- as temporary tables of the same names, dropped at commit, that come first in the search path.
CREATE PROCEDURE PRO_RPT_TECDEP_SCRAP_SUM_semi(in_AccountID numeric, in_ptid numeric,
  in_datetimebegin timestamp, in_datetimeend timestamp, in_GoodsTypeCode varchar,
  in_GoodsCode varchar, OUT out_Data refcursor)
LANGUAGE plpgsql AS $$
BEGIN
  CREATE TEMP TABLE IF NOT EXISTS tmp_rpt_tecdep_t (LIKE public.tmp_rpt_tecdep_t) ON COMMIT DROP;
  CREATE TEMP TABLE IF NOT EXISTS tmp_rpt_tecdep_s (LIKE public.tmp_rpt_tecdep_s) ON COMMIT DROP;
  CREATE TEMP TABLE IF NOT EXISTS tmp_rpt_tecdep_g (LIKE public.tmp_rpt_tecdep_g) ON COMMIT DROP;
  DELETE FROM tmp_rpt_tecdep_t;
  DELETE FROM tmp_rpt_tecdep_s;
  DELETE FROM tmp_rpt_tecdep_g;
  INSERT INTO tmp_rpt_tecdep_t (goodsid, tecdepid, tecdepname)
    SELECT g.goodsid, g.goodstypeid2, g.goodstypename2
      FROM rpt_goods(in_AccountID, in_GoodsTypeCode, in_GoodsCode) g;
  INSERT INTO tmp_rpt_tecdep_s (procedureid, intecdepid)
    SELECT p.procedureid, p.tecdepid FROM tp_pc_procedure p
     WHERE p.accountid = in_AccountID AND p.tecdepid IS NOT NULL;
  INSERT INTO tmp_rpt_tecdep_g (goodsid, pid, f, d, c)
    SELECT s.goodsid, s.pid, s.f, s.d, s.c
      FROM rpt_tecdep_scrap(in_AccountID, in_ptid, in_datetimebegin, in_datetimeend) s
     WHERE s.goodsid IN (SELECT t.goodsid FROM tmp_rpt_tecdep_t t);
  OPEN out_Data FOR
    SELECT td.id, td.name FROM tp_mst_tecdep td
     WHERE td.technologyflag = '1' AND td.id IN (SELECT s.intecdepid FROM tmp_rpt_tecdep_s s)
     ORDER BY td.displayno;
END $$;

-- ============================================================================================
-- src/ReportModuleLogic.9.cs, src/ReportModuleLogic.10.cs
-- ============================================================================================

-- The pieces out of the kiln for the overall quality reports: each valid out-kiln record of
-- procedure in_OutKilnProcedureID made in the period (bounds inclusive, a null bound is open),
-- of kiln in_KilnID (every kiln when null), with its second-level goods type (rpt_goods) and its
-- grade: the goods level type of the latest grading record (modeltype -1) of the same barcode
-- and kiln-car batch. Level types 5 (broken), 6 (refire) and 7 (substandard) are defects; no
-- grading record or another level is good.
CREATE FUNCTION rpt_oqa_pieces(in_AccountID numeric, in_DateBegin timestamp, in_DateEnd timestamp,
  in_OutKilnProcedureID numeric, in_KilnID numeric)
RETURNS TABLE (productiondataid numeric, kilnid numeric, kilncode varchar, kilnname varchar,
  kilncarbatchno varchar, goodstypecode2 varchar, goodstypename2 varchar, productionlineid numeric,
  productionlinename varchar, groutinglinecode varchar, groutingusercode varchar, gradeid numeric,
  goodsleveltypeid numeric, good boolean)
LANGUAGE sql STABLE AS $$
  SELECT pd.productiondataid, pd.kilnid, k.kilncode, k.kilnname, pd.kilncarbatchno,
         gs.goodstypecode2, gs.goodstypename2, pd.productionlineid, pl.productionlinename,
         pd.groutinglinecode, pd.groutingusercode, g.productiondataid, g.goodsleveltypeid,
         g.goodsleveltypeid IS NULL OR g.goodsleveltypeid NOT IN (5, 6, 7)
    FROM tp_pm_productiondata pd
    JOIN tp_mst_kiln k ON k.kilnid = pd.kilnid
    JOIN rpt_goods(in_AccountID, NULL, NULL) gs ON gs.goodsid = pd.goodsid
    LEFT JOIN tp_pc_productionline pl ON pl.productionlineid = pd.productionlineid
    LEFT JOIN LATERAL (SELECT c.productiondataid, c.goodsleveltypeid
                         FROM tp_pm_productiondata c
                        WHERE c.barcode = pd.barcode AND c.kilncarbatchno = pd.kilncarbatchno
                          AND c.modeltype = -1 AND c.valueflag = 1 AND c.accountid = pd.accountid
                        ORDER BY c.createtime DESC, c.productiondataid DESC
                        LIMIT 1) g ON true
   WHERE pd.valueflag = 1
     AND pd.accountid = in_AccountID
     AND pd.procedureid = in_OutKilnProcedureID
     AND (in_DateBegin IS NULL OR pd.createtime >= in_DateBegin)
     AND (in_DateEnd IS NULL OR pd.createtime <= in_DateEnd)
     AND (in_KilnID IS NULL OR pd.kilnid = in_KilnID)
$$;

-- Overall (firing) quality analysis of the pieces above, in the 11 cursors the caller names:
-- TQ the statistics interval with its totals (no row when nothing came out of the kiln); FR
-- defective pieces per second-level goods type, one column per kiln and defect level named
-- K<kilnid>_<level name>; DR defects (tp_pm_defect rows of the grading records) per goods type,
-- one column per defect named by its id; DL totals per workshop (production line); FR1 the yield
-- (good / out) per goods type and kiln, whose tid K<kilnid>_ begins the names of that kiln's FR
-- columns; DR1 and DR2 the defect counts and rates (defects / out) per goods type and defect
-- (tdfid); DT defects per responsible procedure; WG out and good per goods type; DF defects per
-- defect type and defect; D out and good per casting line and casting worker.
CREATE PROCEDURE PRO_RPT_OverallQualityAnalysis(in_AccountID numeric, in_DateBegin timestamp,
  in_DateEnd timestamp, in_OutKilnProcedureID numeric, in_KilnID numeric,
  OUT out_data1 refcursor, OUT out_data2 refcursor, OUT out_data3 refcursor, OUT out_data4 refcursor,
  OUT out_data21 refcursor, OUT out_data31 refcursor, OUT out_data32 refcursor,
  OUT out_table1 refcursor, OUT out_table2 refcursor, OUT out_table3 refcursor, OUT out_table4 refcursor)
LANGUAGE plpgsql AS $$
DECLARE
  v_kilns numeric[];
  v_levels numeric[];
  v_names text[];
  v_defects numeric[];
  v_cols text := '';
BEGIN
  OPEN out_data1 FOR
    SELECT in_DateBegin datebegin, in_DateEnd dateend, count(*) outcount,
           count(*) FILTER (WHERE p.good) goodcount,
           count(*) FILTER (WHERE p.goodsleveltypeid = 5) brokencount,
           count(*) FILTER (WHERE p.goodsleveltypeid = 6) refirecount,
           count(*) FILTER (WHERE p.goodsleveltypeid = 7) substandardcount,
           count(*) FILTER (WHERE p.good)::numeric / count(*) overrate
      FROM rpt_oqa_pieces(in_AccountID, in_DateBegin, in_DateEnd, in_OutKilnProcedureID, in_KilnID) p
    HAVING count(*) > 0;

  SELECT array_agg(k.kilnid ORDER BY k.kilncode, l.goodsleveltypeid),
         array_agg(l.goodsleveltypeid ORDER BY k.kilncode, l.goodsleveltypeid),
         array_agg('K' || k.kilnid || '_' || l.goodsleveltypename ORDER BY k.kilncode, l.goodsleveltypeid)
    INTO v_kilns, v_levels, v_names
    FROM (SELECT DISTINCT p.kilnid, p.kilncode
            FROM rpt_oqa_pieces(in_AccountID, in_DateBegin, in_DateEnd, in_OutKilnProcedureID, in_KilnID) p) k
   CROSS JOIN tp_sys_goodsleveltype l
   WHERE l.goodsleveltypeid IN (5, 6, 7);
  FOR i IN 1..coalesce(array_length(v_kilns, 1), 0) LOOP
    v_cols := v_cols || format(', count(*) FILTER (WHERE p.kilnid = ($6)[%s] AND p.goodsleveltypeid = ($7)[%s]) AS %I', i, i, v_names[i]);
  END LOOP;
  OPEN out_data2 FOR EXECUTE format(
    'SELECT p.goodstypecode2, p.goodstypename2%s
       FROM rpt_oqa_pieces($1, $2, $3, $4, $5) p
      GROUP BY p.goodstypecode2, p.goodstypename2
      ORDER BY p.goodstypecode2', v_cols)
    USING in_AccountID, in_DateBegin, in_DateEnd, in_OutKilnProcedureID, in_KilnID, v_kilns, v_levels;

  SELECT array_agg(DISTINCT d.defectid ORDER BY d.defectid) INTO v_defects
    FROM rpt_oqa_pieces(in_AccountID, in_DateBegin, in_DateEnd, in_OutKilnProcedureID, in_KilnID) p
    JOIN tp_pm_defect d ON d.productiondataid = p.gradeid AND d.valueflag = '1';
  v_cols := '';
  FOR i IN 1..coalesce(array_length(v_defects, 1), 0) LOOP
    v_cols := v_cols || format(', count(d.defectid) FILTER (WHERE d.defectid = ($6)[%s]) AS %I', i, v_defects[i]::text);
  END LOOP;
  OPEN out_data3 FOR EXECUTE format(
    'SELECT p.goodstypecode2, p.goodstypename2%s
       FROM rpt_oqa_pieces($1, $2, $3, $4, $5) p
       LEFT JOIN tp_pm_defect d ON d.productiondataid = p.gradeid AND d.valueflag = ''1''
      GROUP BY p.goodstypecode2, p.goodstypename2
      ORDER BY p.goodstypecode2', v_cols)
    USING in_AccountID, in_DateBegin, in_DateEnd, in_OutKilnProcedureID, in_KilnID, v_defects;

  OPEN out_data4 FOR
    SELECT p.productionlineid, p.productionlinename, count(DISTINCT p.productiondataid) outcount,
           count(DISTINCT p.productiondataid) FILTER (WHERE NOT p.good) defectpiececount,
           count(d.defectid) defectcount
      FROM rpt_oqa_pieces(in_AccountID, in_DateBegin, in_DateEnd, in_OutKilnProcedureID, in_KilnID) p
      LEFT JOIN tp_pm_defect d ON d.productiondataid = p.gradeid AND d.valueflag = '1'
     GROUP BY p.productionlineid, p.productionlinename
     ORDER BY p.productionlineid;

  OPEN out_data21 FOR
    SELECT p.goodstypecode2, p.goodstypename2, 'K' || p.kilnid || '_' tid,
           count(*) FILTER (WHERE p.good)::numeric / count(*) OverRate
      FROM rpt_oqa_pieces(in_AccountID, in_DateBegin, in_DateEnd, in_OutKilnProcedureID, in_KilnID) p
     GROUP BY p.goodstypecode2, p.goodstypename2, p.kilnid, p.kilncode
     ORDER BY p.goodstypecode2, p.kilncode;

  OPEN out_data31 FOR
    SELECT p.goodstypecode2, p.goodstypename2, d.defectid::text tdfid, count(*) defectcount
      FROM rpt_oqa_pieces(in_AccountID, in_DateBegin, in_DateEnd, in_OutKilnProcedureID, in_KilnID) p
      JOIN tp_pm_defect d ON d.productiondataid = p.gradeid AND d.valueflag = '1'
     GROUP BY p.goodstypecode2, p.goodstypename2, d.defectid
     ORDER BY p.goodstypecode2, d.defectid;

  OPEN out_data32 FOR
    WITH p AS (SELECT * FROM rpt_oqa_pieces(in_AccountID, in_DateBegin, in_DateEnd, in_OutKilnProcedureID, in_KilnID)),
         t AS (SELECT p.goodstypecode2, count(*) outcount FROM p GROUP BY p.goodstypecode2)
    SELECT p.goodstypecode2, p.goodstypename2, d.defectid::text tdfid,
           count(*)::numeric / max(t.outcount) DefectRate
      FROM p
      JOIN tp_pm_defect d ON d.productiondataid = p.gradeid AND d.valueflag = '1'
      JOIN t ON t.goodstypecode2 = p.goodstypecode2
     GROUP BY p.goodstypecode2, p.goodstypename2, d.defectid
     ORDER BY p.goodstypecode2, d.defectid;

  OPEN out_table1 FOR
    SELECT d.defectprocedureid, d.defectprocedurename, count(*) defectcount
      FROM rpt_oqa_pieces(in_AccountID, in_DateBegin, in_DateEnd, in_OutKilnProcedureID, in_KilnID) p
      JOIN tp_pm_defect d ON d.productiondataid = p.gradeid AND d.valueflag = '1'
     GROUP BY d.defectprocedureid, d.defectprocedurename
     ORDER BY d.defectprocedureid;

  OPEN out_table2 FOR
    SELECT p.goodstypecode2, p.goodstypename2, count(*) outcount, count(*) FILTER (WHERE p.good) goodcount
      FROM rpt_oqa_pieces(in_AccountID, in_DateBegin, in_DateEnd, in_OutKilnProcedureID, in_KilnID) p
     GROUP BY p.goodstypecode2, p.goodstypename2
     ORDER BY p.goodstypecode2;

  OPEN out_table3 FOR
    SELECT dt.defecttypename, md.defectcode, md.defectname, count(*) defectcount
      FROM rpt_oqa_pieces(in_AccountID, in_DateBegin, in_DateEnd, in_OutKilnProcedureID, in_KilnID) p
      JOIN tp_pm_defect d ON d.productiondataid = p.gradeid AND d.valueflag = '1'
      JOIN tp_mst_defect md ON md.defectid = d.defectid
      LEFT JOIN tp_mst_defecttype dt ON dt.defecttypeid = md.defecttypeid
     GROUP BY dt.displayno, dt.defecttypename, md.displayno, md.defectcode, md.defectname
     ORDER BY dt.displayno, md.displayno;

  OPEN out_table4 FOR
    SELECT p.groutinglinecode, p.groutingusercode, count(*) outcount, count(*) FILTER (WHERE p.good) goodcount
      FROM rpt_oqa_pieces(in_AccountID, in_DateBegin, in_DateEnd, in_OutKilnProcedureID, in_KilnID) p
     GROUP BY p.groutinglinecode, p.groutingusercode
     ORDER BY p.groutinglinecode, p.groutingusercode;
END $$;

-- Firing statistics per kiln (烧成作业统计 窑炉数据) of the pieces above: kiln cars (batches),
-- pieces out, good, broken, refire and substandard, and the yield.
CREATE PROCEDURE PRO_RPT_OverallQualityDetail(in_AccountID numeric, in_DateBegin timestamp,
  in_DateEnd timestamp, in_OutKilnProcedureID numeric, in_KilnID numeric, OUT out_data1 refcursor)
LANGUAGE plpgsql AS $$
BEGIN
  OPEN out_data1 FOR
    SELECT p.kilncode, p.kilnname, count(DISTINCT p.kilncarbatchno) kilncarcount, count(*) outcount,
           count(*) FILTER (WHERE p.good) goodcount,
           count(*) FILTER (WHERE p.goodsleveltypeid = 5) brokencount,
           count(*) FILTER (WHERE p.goodsleveltypeid = 6) refirecount,
           count(*) FILTER (WHERE p.goodsleveltypeid = 7) substandardcount,
           count(*) FILTER (WHERE p.good)::numeric / count(*) overrate
      FROM rpt_oqa_pieces(in_AccountID, in_DateBegin, in_DateEnd, in_OutKilnProcedureID, in_KilnID) p
     GROUP BY p.kilncode, p.kilnname
     ORDER BY p.kilncode;
END $$;

-- The same per kiln and second-level goods type.
CREATE PROCEDURE PRO_RPT_OverallQualityDetail_G(in_AccountID numeric, in_DateBegin timestamp,
  in_DateEnd timestamp, in_OutKilnProcedureID numeric, in_KilnID numeric, OUT out_data1 refcursor)
LANGUAGE plpgsql AS $$
BEGIN
  OPEN out_data1 FOR
    SELECT p.kilncode, p.kilnname, p.goodstypecode2, p.goodstypename2,
           count(DISTINCT p.kilncarbatchno) kilncarcount, count(*) outcount,
           count(*) FILTER (WHERE p.good) goodcount,
           count(*) FILTER (WHERE p.goodsleveltypeid = 5) brokencount,
           count(*) FILTER (WHERE p.goodsleveltypeid = 6) refirecount,
           count(*) FILTER (WHERE p.goodsleveltypeid = 7) substandardcount,
           count(*) FILTER (WHERE p.good)::numeric / count(*) overrate
      FROM rpt_oqa_pieces(in_AccountID, in_DateBegin, in_DateEnd, in_OutKilnProcedureID, in_KilnID) p
     GROUP BY p.kilncode, p.kilnname, p.goodstypecode2, p.goodstypename2
     ORDER BY p.kilncode, p.goodstypecode2;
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
        JOIN rpt_goods(in_accountid, in_goodstypecode, in_goodscode) g ON g.goodsid = pd.goodsid
       WHERE t.ptid = in_ptid AND t.accountid = in_accountid AND t.valueflag = '1'
         AND pd.accountid = in_accountid AND pd.valueflag = 1
         AND (in_datetimebegin IS NULL OR pd.groutingdate >= in_datetimebegin)
         AND (in_datetimeend IS NULL OR pd.groutingdate <= in_datetimeend)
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

-- ============================================================================================
-- src/ReportModuleLogic.17.cs, src/ReportModuleLogic.18.cs
-- ============================================================================================

-- Status of one kiln car of a kiln: the car, and its latest valid kiln car record (the procedure
-- it last went through, batch, worker, time) with the number of pieces recorded at that procedure
-- in that batch. A car without records comes back with empty status columns.
CREATE PROCEDURE PRO_RPT_GetKilnCarStatus(in_AccountID numeric, in_KilnCode varchar,
  in_KilnCarCode varchar, OUT out_result refcursor)
LANGUAGE plpgsql AS $$
BEGIN
  OPEN out_result FOR
    SELECT k.kilncode, k.kilnname, kc.kilncarcode, kc.kilncarname, kc.kilncarnum,
           cur.kilncarbatchno, cur.procedureid, p.procedurename, cur.usercode, cur.createtime,
           (SELECT count(DISTINCT pd.barcode)
              FROM tp_pm_productiondata pd
             WHERE pd.accountid = in_AccountID AND pd.valueflag = 1
               AND pd.procedureid = cur.procedureid AND pd.kilnid = cur.kilnid
               AND pd.kilncarbatchno = cur.kilncarbatchno) AS goodscount
      FROM tp_mst_kilncar kc
      JOIN tp_mst_kiln k ON k.kilnid = kc.kilnid
      LEFT JOIN LATERAL (SELECT kcd.*
                           FROM tp_pm_kilncardata kcd
                          WHERE kcd.kilncarid = kc.kilncarid AND kcd.accountid = in_AccountID
                            AND kcd.valueflag = 1
                          ORDER BY kcd.createtime DESC
                          LIMIT 1) cur ON true
      LEFT JOIN tp_pc_procedure p ON p.procedureid = cur.procedureid
     WHERE kc.accountid = in_AccountID AND kc.valueflag = '1'
       AND k.kilncode = in_KilnCode AND kc.kilncarcode = in_KilnCarCode;
END $$;

-- One kiln car by its code: the car with its latest valid kiln car record (as the status above),
-- then the goods on it: the pieces recorded at that procedure in that batch.
CREATE PROCEDURE PRO_RPT_GetKilnCarData(in_AccountID numeric, in_KilnCarCode varchar,
  OUT out_KilnCarData refcursor, OUT out_KilnCarGoods refcursor)
LANGUAGE plpgsql AS $$
BEGIN
  OPEN out_KilnCarData FOR
    SELECT k.kilncode, k.kilnname, kc.kilncarcode, kc.kilncarname, kc.kilncarnum,
           cur.kilncarbatchno, cur.procedureid, p.procedurename, cur.usercode, cur.createtime
      FROM tp_mst_kilncar kc
      JOIN tp_mst_kiln k ON k.kilnid = kc.kilnid
      LEFT JOIN LATERAL (SELECT kcd.*
                           FROM tp_pm_kilncardata kcd
                          WHERE kcd.kilncarid = kc.kilncarid AND kcd.accountid = in_AccountID
                            AND kcd.valueflag = 1
                          ORDER BY kcd.createtime DESC
                          LIMIT 1) cur ON true
      LEFT JOIN tp_pc_procedure p ON p.procedureid = cur.procedureid
     WHERE kc.accountid = in_AccountID AND kc.valueflag = '1' AND kc.kilncarcode = in_KilnCarCode;
  OPEN out_KilnCarGoods FOR
    SELECT pd.barcode, pd.goodscode, pd.goodsname, gt.goodstypename, pd.groutingusercode,
           pd.procedurename, pd.usercode, pd.createtime
      FROM tp_mst_kilncar kc
      JOIN LATERAL (SELECT kcd.*
                      FROM tp_pm_kilncardata kcd
                     WHERE kcd.kilncarid = kc.kilncarid AND kcd.accountid = in_AccountID
                       AND kcd.valueflag = 1
                     ORDER BY kcd.createtime DESC
                     LIMIT 1) cur ON true
      JOIN tp_pm_productiondata pd
        ON pd.procedureid = cur.procedureid AND pd.kilnid = cur.kilnid
       AND pd.kilncarbatchno = cur.kilncarbatchno AND pd.accountid = in_AccountID
       AND pd.valueflag = 1
      LEFT JOIN tp_mst_goods g ON g.goodsid = pd.goodsid
      LEFT JOIN tp_mst_goodstype gt ON gt.goodstypeid = g.goodstypeid
     WHERE kc.accountid = in_AccountID AND kc.valueflag = '1' AND kc.kilncarcode = in_KilnCarCode
     ORDER BY pd.barcode;
END $$;

-- Green-body delivery statistics. The pieces are those delivered (valid record at one of the
-- deliver procedures) in the period, each once, at its first delivery. Production: per casting
-- worker and goods, how many were delivered, then went into and out of the kiln and through the
-- quality procedures, and how many got a defect there of the given defect fines and of the given
-- (impurity) defects. Deliver: delivered pieces per day, deliver procedure and goods. Repair:
-- pieces sent back with a defect found at the quality procedures, per casting worker and defect.
-- The procedure and defect inputs are comma-separated id lists.
CREATE PROCEDURE PRO_RPT_GetDeliver_Production(in_AccountID numeric, in_BeginDate timestamp,
  in_EndDate timestamp, in_deliverprocess varchar, in_IntoKilnProcess varchar,
  in_OutKilnProcess varchar, in_QualityProcess varchar, in_DefectFine varchar,
  in_Impurity varchar, OUT out_Production refcursor, OUT out_Deliver refcursor,
  OUT out_Repair refcursor)
LANGUAGE plpgsql AS $$
DECLARE
  deliver numeric[] := string_to_array(in_deliverprocess, ',')::numeric[];
  intokiln numeric[] := string_to_array(in_IntoKilnProcess, ',')::numeric[];
  outkiln numeric[] := string_to_array(in_OutKilnProcess, ',')::numeric[];
  quality numeric[] := string_to_array(in_QualityProcess, ',')::numeric[];
  fine numeric[] := string_to_array(in_DefectFine, ',')::numeric[];
  impurity numeric[] := string_to_array(in_Impurity, ',')::numeric[];
BEGIN
  OPEN out_Production FOR
    WITH dl AS (SELECT DISTINCT ON (pd.barcode) pd.barcode, pd.goodscode, pd.goodsname,
                       pd.groutingusercode
                  FROM tp_pm_productiondata pd
                 WHERE pd.accountid = in_AccountID AND pd.valueflag = 1
                   AND pd.procedureid = ANY (deliver)
                   AND (in_BeginDate IS NULL OR pd.createtime >= in_BeginDate)
                   AND (in_EndDate IS NULL OR pd.createtime <= in_EndDate)
                 ORDER BY pd.barcode, pd.createtime),
         f AS (SELECT dl.*,
                      EXISTS (SELECT 1 FROM tp_pm_productiondata x
                               WHERE x.barcode = dl.barcode AND x.accountid = in_AccountID
                                 AND x.valueflag = 1 AND x.procedureid = ANY (intokiln)) AS intokiln,
                      EXISTS (SELECT 1 FROM tp_pm_productiondata x
                               WHERE x.barcode = dl.barcode AND x.accountid = in_AccountID
                                 AND x.valueflag = 1 AND x.procedureid = ANY (outkiln)) AS outkiln,
                      EXISTS (SELECT 1 FROM tp_pm_productiondata x
                               WHERE x.barcode = dl.barcode AND x.accountid = in_AccountID
                                 AND x.valueflag = 1 AND x.procedureid = ANY (quality)) AS quality,
                      EXISTS (SELECT 1 FROM tp_pm_defect d
                               WHERE d.barcode = dl.barcode AND d.accountid = in_AccountID
                                 AND d.valueflag = '1' AND d.procedureid = ANY (quality)
                                 AND d.defectfine = ANY (fine)) AS fine,
                      EXISTS (SELECT 1 FROM tp_pm_defect d
                               WHERE d.barcode = dl.barcode AND d.accountid = in_AccountID
                                 AND d.valueflag = '1' AND d.procedureid = ANY (quality)
                                 AND d.defectid = ANY (impurity)) AS impurity
                 FROM dl)
    SELECT f.groutingusercode, f.goodscode, f.goodsname, count(*) AS delivercount,
           count(*) FILTER (WHERE f.intokiln) AS intokilncount,
           count(*) FILTER (WHERE f.outkiln) AS outkilncount,
           count(*) FILTER (WHERE f.quality) AS qualitycount,
           count(*) FILTER (WHERE f.fine) AS defectfinecount,
           count(*) FILTER (WHERE f.impurity) AS impuritycount
      FROM f
     GROUP BY f.groutingusercode, f.goodscode, f.goodsname
     ORDER BY f.groutingusercode, f.goodscode;
  OPEN out_Deliver FOR
    WITH dl AS (SELECT DISTINCT ON (pd.barcode) pd.barcode, pd.goodscode, pd.goodsname,
                       pd.procedurename, pd.createtime
                  FROM tp_pm_productiondata pd
                 WHERE pd.accountid = in_AccountID AND pd.valueflag = 1
                   AND pd.procedureid = ANY (deliver)
                   AND (in_BeginDate IS NULL OR pd.createtime >= in_BeginDate)
                   AND (in_EndDate IS NULL OR pd.createtime <= in_EndDate)
                 ORDER BY pd.barcode, pd.createtime)
    SELECT trunc(dl.createtime) AS deliverdate, dl.procedurename, dl.goodscode, dl.goodsname,
           count(*) AS delivercount
      FROM dl
     GROUP BY trunc(dl.createtime), dl.procedurename, dl.goodscode, dl.goodsname
     ORDER BY 1, 2, 3;
  OPEN out_Repair FOR
    WITH dl AS (SELECT DISTINCT ON (pd.barcode) pd.barcode, pd.groutingusercode
                  FROM tp_pm_productiondata pd
                 WHERE pd.accountid = in_AccountID AND pd.valueflag = 1
                   AND pd.procedureid = ANY (deliver)
                   AND (in_BeginDate IS NULL OR pd.createtime >= in_BeginDate)
                   AND (in_EndDate IS NULL OR pd.createtime <= in_EndDate)
                 ORDER BY pd.barcode, pd.createtime)
    SELECT dl.groutingusercode, d.defectcode, d.defectname,
           count(DISTINCT dl.barcode) AS repaircount
      FROM dl
      JOIN tp_pm_defect d
        ON d.barcode = dl.barcode AND d.accountid = in_AccountID AND d.valueflag = '1'
       AND d.procedureid = ANY (quality)
     GROUP BY dl.groutingusercode, d.defectcode, d.defectname
     ORDER BY dl.groutingusercode, d.defectcode;
END $$;

-- Quality inspection statistics per worker of the given procedures: the pieces each worker
-- made there in the period (per goods), how many of them were then handed over, came out of the
-- kiln and went through the quality procedures, how many got a defect of list 1 and of list 2
-- there, and how many passed the quality procedures without any defect (standard). The procedure
-- and defect inputs are comma-separated id lists.
CREATE PROCEDURE PRO_RPT_GetStandard_Production(in_AccountID numeric, in_BeginDate timestamp,
  in_EndDate timestamp, in_Process varchar, in_HandOverProcess varchar,
  in_OutKilnProcess varchar, in_QualityProcess varchar, in_Defect1 varchar, in_Defect2 varchar,
  OUT out_Production refcursor)
LANGUAGE plpgsql AS $$
DECLARE
  process numeric[] := string_to_array(in_Process, ',')::numeric[];
  handover numeric[] := string_to_array(in_HandOverProcess, ',')::numeric[];
  outkiln numeric[] := string_to_array(in_OutKilnProcess, ',')::numeric[];
  quality numeric[] := string_to_array(in_QualityProcess, ',')::numeric[];
  defect1 numeric[] := string_to_array(in_Defect1, ',')::numeric[];
  defect2 numeric[] := string_to_array(in_Defect2, ',')::numeric[];
BEGIN
  OPEN out_Production FOR
    WITH pr AS (SELECT DISTINCT pd.usercode, pd.barcode, pd.goodscode, pd.goodsname
                  FROM tp_pm_productiondata pd
                 WHERE pd.accountid = in_AccountID AND pd.valueflag = 1
                   AND pd.procedureid = ANY (process)
                   AND (in_BeginDate IS NULL OR pd.createtime >= in_BeginDate)
                   AND (in_EndDate IS NULL OR pd.createtime <= in_EndDate)),
         f AS (SELECT pr.*,
                      EXISTS (SELECT 1 FROM tp_pm_productiondata x
                               WHERE x.barcode = pr.barcode AND x.accountid = in_AccountID
                                 AND x.valueflag = 1 AND x.procedureid = ANY (handover)) AS handover,
                      EXISTS (SELECT 1 FROM tp_pm_productiondata x
                               WHERE x.barcode = pr.barcode AND x.accountid = in_AccountID
                                 AND x.valueflag = 1 AND x.procedureid = ANY (outkiln)) AS outkiln,
                      EXISTS (SELECT 1 FROM tp_pm_productiondata x
                               WHERE x.barcode = pr.barcode AND x.accountid = in_AccountID
                                 AND x.valueflag = 1 AND x.procedureid = ANY (quality)) AS quality,
                      EXISTS (SELECT 1 FROM tp_pm_defect d
                               WHERE d.barcode = pr.barcode AND d.accountid = in_AccountID
                                 AND d.valueflag = '1' AND d.procedureid = ANY (quality)) AS defect,
                      EXISTS (SELECT 1 FROM tp_pm_defect d
                               WHERE d.barcode = pr.barcode AND d.accountid = in_AccountID
                                 AND d.valueflag = '1' AND d.procedureid = ANY (quality)
                                 AND d.defectid = ANY (defect1)) AS defect1,
                      EXISTS (SELECT 1 FROM tp_pm_defect d
                               WHERE d.barcode = pr.barcode AND d.accountid = in_AccountID
                                 AND d.valueflag = '1' AND d.procedureid = ANY (quality)
                                 AND d.defectid = ANY (defect2)) AS defect2
                 FROM pr)
    SELECT f.usercode, f.goodscode, f.goodsname, count(*) AS productioncount,
           count(*) FILTER (WHERE f.handover) AS handovercount,
           count(*) FILTER (WHERE f.outkiln) AS outkilncount,
           count(*) FILTER (WHERE f.quality) AS qualitycount,
           count(*) FILTER (WHERE f.quality AND NOT f.defect) AS standardcount,
           count(*) FILTER (WHERE f.defect1) AS defect1count,
           count(*) FILTER (WHERE f.defect2) AS defect2count
      FROM f
     GROUP BY f.usercode, f.goodscode, f.goodsname
     ORDER BY f.usercode, f.goodscode;
END $$;

-- The kiln loads behind the kiln output reports: one row per valid record of a piece at the given
-- kiln procedures in the period, with whether the piece then came out of the kiln and went through
-- the quality procedures in the same kiln car batch, whether it passed there without a defect, and
-- whether it got a defect of list 1 and of list 2 there. All inputs but the dates are
-- comma-separated id lists.
CREATE FUNCTION rpt_kilnloads(in_AccountID numeric, in_BeginDate timestamp, in_EndDate timestamp,
  in_Process varchar, in_OutKilnProcess varchar, in_QualityProcess varchar, in_Defect1 varchar,
  in_Defect2 varchar)
RETURNS TABLE (procedurename varchar, kilncode varchar, kilnname varchar, goodscode varchar,
  goodsname varchar, outkiln boolean, quality boolean, good boolean, defect1 boolean,
  defect2 boolean)
LANGUAGE sql STABLE AS $$
  WITH kl AS (SELECT pd.procedurename, k.kilncode, k.kilnname, pd.goodscode, pd.goodsname,
                     pd.barcode, pd.kilncarbatchno
                FROM tp_pm_productiondata pd
                LEFT JOIN tp_mst_kiln k ON k.kilnid = pd.kilnid
               WHERE pd.accountid = in_AccountID AND pd.valueflag = 1
                 AND pd.procedureid = ANY (string_to_array(in_Process, ',')::numeric[])
                 AND (in_BeginDate IS NULL OR pd.createtime >= in_BeginDate)
                 AND (in_EndDate IS NULL OR pd.createtime <= in_EndDate)),
       d AS (SELECT kl.*,
                    EXISTS (SELECT 1 FROM tp_pm_productiondata x
                             WHERE x.barcode = kl.barcode AND x.kilncarbatchno = kl.kilncarbatchno
                               AND x.accountid = in_AccountID AND x.valueflag = 1
                               AND x.procedureid = ANY (string_to_array(in_OutKilnProcess, ',')::numeric[])) AS outkiln,
                    EXISTS (SELECT 1 FROM tp_pm_productiondata x
                             WHERE x.barcode = kl.barcode AND x.kilncarbatchno = kl.kilncarbatchno
                               AND x.accountid = in_AccountID AND x.valueflag = 1
                               AND x.procedureid = ANY (string_to_array(in_QualityProcess, ',')::numeric[])) AS quality,
                    array(SELECT df.defectid
                            FROM tp_pm_defect df
                            JOIN tp_pm_productiondata x ON x.productiondataid = df.productiondataid
                           WHERE df.barcode = kl.barcode AND x.kilncarbatchno = kl.kilncarbatchno
                             AND df.accountid = in_AccountID AND df.valueflag = '1'
                             AND df.procedureid = ANY (string_to_array(in_QualityProcess, ',')::numeric[])) AS defects
               FROM kl)
  SELECT d.procedurename, d.kilncode, d.kilnname, d.goodscode, d.goodsname, d.outkiln, d.quality,
         d.quality AND cardinality(d.defects) = 0,
         d.defects && string_to_array(in_Defect1, ',')::numeric[],
         d.defects && string_to_array(in_Defect2, ',')::numeric[]
    FROM d
$$;

-- Kiln output of one kiln procedure, per kiln and goods: the pieces loaded, and of those how
-- many came out of the kiln, went through the quality procedures, passed them without a defect,
-- and got a defect of list 1 and of list 2 (see rpt_kilnloads).
CREATE PROCEDURE PRO_RPT_GetKilnProduction(in_AccountID numeric, in_BeginDate timestamp,
  in_EndDate timestamp, in_Process varchar, in_OutKilnProcess varchar, in_QualityProcess varchar,
  in_Defect1 varchar, in_Defect2 varchar, OUT out_Production refcursor)
LANGUAGE plpgsql AS $$
BEGIN
  OPEN out_Production FOR
    SELECT t.kilncode, t.kilnname, t.goodscode, t.goodsname, count(*) AS kilncount,
           count(*) FILTER (WHERE t.outkiln) AS outkilncount,
           count(*) FILTER (WHERE t.quality) AS qualitycount,
           count(*) FILTER (WHERE t.good) AS goodcount,
           count(*) FILTER (WHERE t.defect1) AS defect1count,
           count(*) FILTER (WHERE t.defect2) AS defect2count
      FROM rpt_kilnloads(in_AccountID, in_BeginDate, in_EndDate, in_Process, in_OutKilnProcess,
                         in_QualityProcess, in_Defect1, in_Defect2) t
     GROUP BY t.kilncode, t.kilnname, t.goodscode, t.goodsname
     ORDER BY t.kilncode, t.goodscode;
END $$;

-- Kiln output of several kiln procedures: the same counts, one row per procedure, kiln and goods.
CREATE PROCEDURE PRO_RPT_GetKilnProduction2(in_AccountID numeric, in_BeginDate timestamp,
  in_EndDate timestamp, in_Process varchar, in_OutKilnProcess varchar, in_QualityProcess varchar,
  in_Defect1 varchar, in_Defect2 varchar, OUT out_Production refcursor)
LANGUAGE plpgsql AS $$
BEGIN
  OPEN out_Production FOR
    SELECT t.procedurename, t.kilncode, t.kilnname, t.goodscode, t.goodsname, count(*) AS kilncount,
           count(*) FILTER (WHERE t.outkiln) AS outkilncount,
           count(*) FILTER (WHERE t.quality) AS qualitycount,
           count(*) FILTER (WHERE t.good) AS goodcount,
           count(*) FILTER (WHERE t.defect1) AS defect1count,
           count(*) FILTER (WHERE t.defect2) AS defect2count
      FROM rpt_kilnloads(in_AccountID, in_BeginDate, in_EndDate, in_Process, in_OutKilnProcess,
                         in_QualityProcess, in_Defect1, in_Defect2) t
     GROUP BY t.procedurename, t.kilncode, t.kilnname, t.goodscode, t.goodsname
     ORDER BY t.procedurename, t.kilncode, t.goodscode;
END $$;

-- ============================================================================================
-- src/ReportModuleLogic.19.cs to src/ReportModuleLogic.22.cs
-- ============================================================================================

-- Production data search: the valid production records of the account that the current user
-- has purview for (type 7 production lines, type 9 procedures; PurviewID -1 grants all), narrowed
-- by each filter that is given. Lists are comma-separated ids matched whole; codes, names and
-- remarks match as substrings; the goods type matches as a code prefix; both dates are
-- inclusive bounds on the record's creation time. The caller passes the signed-in user both as
-- in_userID and as in_currentUserID.
CREATE PROCEDURE PRO_RPT_GetProductionData(in_procedureList varchar, in_LineID numeric,
  in_barCode varchar, in_goodsCode varchar, in_goodsName varchar, in_userCode varchar,
  in_organizationID numeric, in_remarks varchar, in_isReworked varchar, in_begindate timestamp,
  in_enddate timestamp, in_accountID numeric, in_userID numeric, in_kilnCode varchar,
  in_kilnCarCode varchar, in_kilnCarPosition numeric, in_currentUserID numeric,
  OUT out_result refcursor, in_goodsTypeCode varchar)
LANGUAGE plpgsql AS $$
DECLARE
  v_user numeric := coalesce(in_currentUserID, in_userID);
BEGIN
  OPEN out_result FOR
    SELECT pd.productiondataid, pd.barcode, pd.procedureid, pd.procedurename,
           pd.productionlineid, pd.productionlinecode, pd.productionlinename,
           pd.goodsid, pd.goodscode, pd.goodsname, gt.goodstypecode, gt.goodstypename,
           pd.userid, pd.usercode, u.username, pd.organizationid, pd.isreworkflag,
           pd.kilncode, pd.kilncarcode, pd.kilncarposition, pd.remarks, pd.createtime
      FROM tp_pm_productiondata pd
      LEFT JOIN tp_mst_goods g ON g.goodsid = pd.goodsid
      LEFT JOIN tp_mst_goodstype gt ON gt.goodstypeid = g.goodstypeid
      LEFT JOIN tp_mst_user u ON u.userid = pd.userid
     WHERE pd.accountid = in_accountID AND pd.valueflag = 1
       AND EXISTS (SELECT 1 FROM tp_mst_userpurview up WHERE up.purviewtype = 7 AND up.userid = v_user
                      AND (up.purviewid = -1 OR up.purviewid = pd.productionlineid))
       AND EXISTS (SELECT 1 FROM tp_mst_userpurview up WHERE up.purviewtype = 9 AND up.userid = v_user
                      AND (up.purviewid = -1 OR up.purviewid = pd.procedureid))
       AND (in_procedureList IS NULL OR pd.procedureid = ANY (string_to_array(in_procedureList, ',')::numeric[]))
       AND (in_LineID IS NULL OR pd.productionlineid = in_LineID)
       AND (in_barCode IS NULL OR instr(pd.barcode, in_barCode) > 0)
       AND (in_goodsCode IS NULL OR instr(pd.goodscode, in_goodsCode) > 0)
       AND (in_goodsName IS NULL OR instr(pd.goodsname, in_goodsName) > 0)
       AND (in_userCode IS NULL OR instr(pd.usercode, in_userCode) > 0)
       AND (in_organizationID IS NULL OR pd.organizationid = in_organizationID)
       AND (in_remarks IS NULL OR instr(pd.remarks, in_remarks) > 0)
       AND (in_isReworked IS NULL OR pd.isreworkflag = in_isReworked)
       AND (in_begindate IS NULL OR pd.createtime >= in_begindate)
       AND (in_enddate IS NULL OR pd.createtime <= in_enddate)
       AND (in_kilnCode IS NULL OR instr(pd.kilncode, in_kilnCode) > 0)
       AND (in_kilnCarCode IS NULL OR instr(pd.kilncarcode, in_kilnCarCode) > 0)
       AND (in_kilnCarPosition IS NULL OR pd.kilncarposition = in_kilnCarPosition)
       AND (in_goodsTypeCode IS NULL OR instr(gt.goodstypecode, in_goodsTypeCode) = 1)
     ORDER BY pd.createtime, pd.productiondataid;
END $$;

-- ============================================================================================
-- src/ReportModuleLogic.2.cs, src/ReportModuleLogic.3.cs, src/ReportModuleLogic.4.cs
-- ============================================================================================

-- Missing scans (漏扫): a valid production record at procedure P (the check, 校验工序) of a
-- production line finds every earlier procedure Q of that line (by displayno) at which the
-- barcode has no valid record yet; Q is the missed procedure, its organization the department
-- that missed it, and the barcode's last valid record before the check its completed procedure.
-- A barcode misses Q once, at its first such check. A valid record at Q after the check is the
-- repair scan (补扫): its worker is the missing worker and the production worker of the repair,
-- its creator the repair's operator. The rows whose check time lies in the range (a bound that
-- is not given is open) are made anew, so running twice changes nothing.
CREATE PROCEDURE PRO_PM_InitBarcodeMissing(in_stardate timestamp DEFAULT NULL, in_enddate timestamp DEFAULT NULL)
LANGUAGE plpgsql AS $$
BEGIN
  DELETE FROM tp_pm_barcodemissing bcm
   WHERE (in_stardate IS NULL OR bcm.createtime >= in_stardate)
     AND (in_enddate IS NULL OR bcm.createtime <= in_enddate);
  INSERT INTO tp_pm_barcodemissing (missid, barcode, organizationid, organizationname,
         completeprocedureid, procedureid, missprocedureid, goodsid, goodscode, goodsname,
         goodstypeid, missuserid, missusercode, createtime, createuserid, ropusercode,
         rworkusercode, valueflag, accountid)
  SELECT (SELECT coalesce(max(b.missid), 0) FROM tp_pm_barcodemissing b)
           + row_number() OVER (ORDER BY m.createtime, m.barcode, m.missdisplayno),
         m.barcode, o.organizationid, o.organizationname,
         (SELECT prev.procedureid FROM tp_pm_productiondata prev
           WHERE prev.barcode = m.barcode AND prev.accountid = m.accountid AND prev.valueflag = 1
             AND prev.createtime < m.createtime
           ORDER BY prev.createtime DESC, prev.productiondataid DESC LIMIT 1),
         m.procedureid, m.missprocedureid, m.goodsid, m.goodscode, m.goodsname, g.goodstypeid,
         r.userid, r.usercode, m.createtime, m.createuserid, ru.usercode, r.usercode, '1', m.accountid
    FROM (SELECT DISTINCT ON (pd.barcode, pd.accountid, q.procedureid)
                 pd.barcode, pd.accountid, pd.procedureid, q.procedureid AS missprocedureid,
                 q.displayno AS missdisplayno, q.organizationid, pd.goodsid, pd.goodscode,
                 pd.goodsname, pd.createtime, pd.createuserid
            FROM tp_pm_productiondata pd
           INNER JOIN tp_pc_procedure p
              ON p.procedureid = pd.procedureid
           INNER JOIN tp_pc_procedure q
              ON q.productionlineid = p.productionlineid AND q.accountid = p.accountid
             AND q.valueflag = '1' AND q.displayno < p.displayno
           WHERE pd.valueflag = 1
             AND NOT EXISTS (SELECT 1 FROM tp_pm_productiondata done
                              WHERE done.barcode = pd.barcode AND done.accountid = pd.accountid
                                AND done.procedureid = q.procedureid AND done.valueflag = 1
                                AND done.createtime <= pd.createtime)
           ORDER BY pd.barcode, pd.accountid, q.procedureid, pd.createtime, pd.productiondataid) m
    LEFT JOIN tp_mst_organization o ON o.organizationid = m.organizationid
    LEFT JOIN tp_mst_goods g ON g.goodsid = m.goodsid
    LEFT JOIN LATERAL (SELECT rep.userid, rep.usercode, rep.createuserid FROM tp_pm_productiondata rep
                        WHERE rep.barcode = m.barcode AND rep.accountid = m.accountid
                          AND rep.procedureid = m.missprocedureid AND rep.valueflag = 1
                          AND rep.createtime > m.createtime
                        ORDER BY rep.createtime, rep.productiondataid LIMIT 1) r ON true
    LEFT JOIN tp_mst_user ru ON ru.userid = r.createuserid
   WHERE (in_stardate IS NULL OR m.createtime >= in_stardate)
     AND (in_enddate IS NULL OR m.createtime <= in_enddate);
END $$;

-- ============================================================================================
-- src/ReportModuleLogic.25.cs to .27.cs
-- ============================================================================================

-- Mould grouting-count analysis: per mould, the castings made in the date range (inclusive
-- bounds), their first and last date, and the highest grouting count the mould has reached.
-- The goods code and mould barcode filter by substring.
CREATE PROCEDURE PRO_RPT_Mould_Groutingnum_AN(in_AccountID numeric, in_datetimebegin timestamp,
  in_datetimeend timestamp, in_GoodsCode varchar, in_MouldBarcode varchar, OUT out_Data refcursor)
LANGUAGE plpgsql AS $$
BEGIN
  OPEN out_Data FOR
    SELECT gdd.mouldcode, gdd.groutinglinecode, gdd.groutingmouldcode, gdd.goodscode, gdd.goodsname,
           count(*) groutingnum, min(gdd.groutingdate) firstgroutingdate,
           max(gdd.groutingdate) lastgroutingdate, max(gdd.groutingcount) groutingcount
      FROM tp_pm_groutingdailydetail gdd
     WHERE gdd.accountid = in_AccountID AND gdd.valueflag = 1 AND gdd.groutingflag = 1
       AND (in_datetimebegin IS NULL OR gdd.groutingdate >= in_datetimebegin)
       AND (in_datetimeend IS NULL OR gdd.groutingdate <= in_datetimeend)
       AND (in_GoodsCode IS NULL OR instr(gdd.goodscode, in_GoodsCode) > 0)
       AND (in_MouldBarcode IS NULL OR instr(gdd.mouldcode, in_MouldBarcode) > 0)
     GROUP BY gdd.mouldcode, gdd.groutinglinecode, gdd.groutingmouldcode, gdd.goodscode, gdd.goodsname
     ORDER BY gdd.groutinglinecode, gdd.groutingmouldcode;
END $$;

-- Expected finished products: the pieces (barcodes, each once) loaded on kiln cars into the
-- account's kilns. A car load (its batch) is expected out of its kiln one turnover interval
-- (hours) after it went in. The in and out ranges (inclusive), the kiln and the car-number range
-- filter the loads. First cursor: the kilns with their interval; second: per load and goods, the
-- pieces expected.
CREATE PROCEDURE PRO_RPT_ExpectFinishedProduct(in_AccountID numeric, in_InTimeBegin timestamp,
  in_InTimeEnd timestamp, in_OutTimeBegin timestamp, in_OutTimeEnd timestamp, in_KilnID numeric,
  in_KilnCarNumBegin numeric, in_KilnCarNumEnd numeric, OUT out_KilnInfo refcursor, OUT out_Data refcursor)
LANGUAGE plpgsql AS $$
BEGIN
  OPEN out_KilnInfo FOR
    SELECT k.kilnid, k.kilncode, k.kilnname, k.turnoverinterval
      FROM tp_mst_kiln k
     WHERE k.accountid = in_AccountID AND k.valueflag = '1'
       AND (in_KilnID IS NULL OR k.kilnid = in_KilnID)
     ORDER BY k.kilncode;
  OPEN out_Data FOR
    SELECT * FROM (
      SELECT k.kilncode, kc.kilncarcode, kc.kilncarnum, pd.kilncarbatchno, g.goodscode, g.goodsname,
             count(DISTINCT pd.barcode) expectcount, min(pd.createtime) intime,
             min(pd.createtime) + make_interval(hours => coalesce(k.turnoverinterval, 0)::int) outtime
        FROM tp_pm_productiondata pd
        JOIN tp_mst_kiln k ON k.kilnid = pd.kilnid
        JOIN tp_mst_kilncar kc ON kc.kilncarid = pd.kilncarid
        JOIN tp_mst_goods g ON g.goodsid = pd.goodsid
       WHERE pd.accountid = in_AccountID AND pd.valueflag = 1 AND k.valueflag = '1'
         AND (in_KilnID IS NULL OR pd.kilnid = in_KilnID)
         AND (in_KilnCarNumBegin IS NULL OR kc.kilncarnum >= in_KilnCarNumBegin)
         AND (in_KilnCarNumEnd IS NULL OR kc.kilncarnum <= in_KilnCarNumEnd)
         AND (in_InTimeBegin IS NULL OR pd.createtime >= in_InTimeBegin)
         AND (in_InTimeEnd IS NULL OR pd.createtime <= in_InTimeEnd)
       GROUP BY k.kilncode, kc.kilncarcode, kc.kilncarnum, pd.kilncarbatchno, g.goodscode, g.goodsname, k.turnoverinterval) t
     WHERE (in_OutTimeBegin IS NULL OR t.outtime >= in_OutTimeBegin)
       AND (in_OutTimeEnd IS NULL OR t.outtime <= in_OutTimeEnd)
     ORDER BY t.kilncode, t.kilncarnum, t.goodscode;
END $$;
