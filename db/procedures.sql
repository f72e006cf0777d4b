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
