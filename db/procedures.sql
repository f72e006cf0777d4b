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
