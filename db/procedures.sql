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
