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
       AND (in_goodsID IS NULL OR instr(',' || in_goodsID || ',', ',' || sc.goodsid || ',') > 0)
       AND (in_testUserID IS NULL OR instr(',' || in_testUserID || ',', ',' || sc.semicheckuserid || ',') > 0)
       AND (in_groutingUserID IS NULL OR instr(',' || in_groutingUserID || ',', ',' || sc.groutinguserid || ',') > 0)
       AND (in_goodsTypeID IS NULL OR instr(gt.goodstypecode, in_goodsTypeID) = 1)
       AND (in_semiTestTypeID IS NULL OR instr(',' || in_semiTestTypeID || ',', ',' || sc.semichecktype || ',') > 0)
       AND (in_remarks IS NULL OR instr(sc.remarks, in_remarks) > 0)
       AND (in_semiTestDateStart IS NULL OR sc.semichecktime >= in_semiTestDateStart::timestamp)
       AND (in_semiTestDateEnd IS NULL OR sc.semichecktime <= in_semiTestDateEnd::timestamp)
     ORDER BY sc.semichecktime, sc.barcode;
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

-- Expected finished products: the pieces loaded on kiln cars into the account's kilns. A car is
-- expected out of its kiln one turnover interval (hours) after it went in. The in and out
-- ranges (inclusive), the kiln and the car-number range filter the cars. First cursor: the
-- kilns with their interval; second: per car and goods, the pieces expected.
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
      SELECT k.kilncode, kc.kilncarcode, kc.kilncarnum, g.goodscode, g.goodsname,
             count(*) expectcount, min(pd.createtime) intime,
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
       GROUP BY k.kilncode, kc.kilncarcode, kc.kilncarnum, g.goodscode, g.goodsname, k.turnoverinterval) t
     WHERE (in_OutTimeBegin IS NULL OR t.outtime >= in_OutTimeBegin)
       AND (in_OutTimeEnd IS NULL OR t.outtime <= in_OutTimeEnd)
     ORDER BY t.kilncode, t.kilncarnum, t.goodscode;
END $$;
