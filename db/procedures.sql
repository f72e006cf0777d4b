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
-- src/ReportModuleLogic.9.cs, src/ReportModuleLogic.10.cs
-- ============================================================================================

-- The pieces out of the kiln for the overall quality reports: each valid out-kiln record of
-- procedure in_OutKilnProcedureID with createtime in [in_DateBegin, in_DateEnd) (a null bound
-- is open), of kiln in_KilnID (every kiln when null), with its goods type of the second level
-- (the first 6 characters of the type code) and its grade: the goods level type of the latest
-- grading record (modeltype -1) of the same barcode and kiln-car batch. Level types 5 (broken),
-- 6 (refire) and 7 (substandard) are defects; no grading record or another level is good.
CREATE FUNCTION rpt_oqa_pieces(in_AccountID numeric, in_DateBegin timestamp, in_DateEnd timestamp,
  in_OutKilnProcedureID numeric, in_KilnID numeric)
RETURNS TABLE (productiondataid numeric, kilnid numeric, kilncode varchar, kilnname varchar,
  kilncarbatchno varchar, goodstypecode2 varchar, goodstypename2 varchar, productionlineid numeric,
  productionlinename varchar, groutinglinecode varchar, groutingusercode varchar, gradeid numeric,
  goodsleveltypeid numeric, good boolean)
LANGUAGE sql STABLE AS $$
  SELECT pd.productiondataid, pd.kilnid, k.kilncode, k.kilnname, pd.kilncarbatchno,
         gt2.goodstypecode, gt2.goodstypename, pd.productionlineid, pl.productionlinename,
         pd.groutinglinecode, pd.groutingusercode, g.productiondataid, g.goodsleveltypeid,
         g.goodsleveltypeid IS NULL OR g.goodsleveltypeid NOT IN (5, 6, 7)
    FROM tp_pm_productiondata pd
    JOIN tp_mst_kiln k ON k.kilnid = pd.kilnid
    JOIN tp_mst_goods gs ON gs.goodsid = pd.goodsid
    JOIN tp_mst_goodstype gt ON gt.goodstypeid = gs.goodstypeid
    JOIN tp_mst_goodstype gt2 ON gt2.goodstypecode = substr(gt.goodstypecode, 1, 6) AND gt2.accountid = gt.accountid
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
     AND (in_DateEnd IS NULL OR pd.createtime < in_DateEnd)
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
