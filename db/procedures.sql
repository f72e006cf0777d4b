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
