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
       AND (in_procedureList IS NULL OR strpos(',' || in_procedureList || ',', ',' || pd.procedureid || ',') > 0)
       AND (in_LineID IS NULL OR pd.productionlineid = in_LineID)
       AND (in_barCode IS NULL OR strpos(pd.barcode, in_barCode) > 0)
       AND (in_goodsCode IS NULL OR strpos(pd.goodscode, in_goodsCode) > 0)
       AND (in_goodsName IS NULL OR strpos(pd.goodsname, in_goodsName) > 0)
       AND (in_userCode IS NULL OR strpos(pd.usercode, in_userCode) > 0)
       AND (in_organizationID IS NULL OR pd.organizationid = in_organizationID)
       AND (in_remarks IS NULL OR strpos(pd.remarks, in_remarks) > 0)
       AND (in_isReworked IS NULL OR pd.isreworkflag = in_isReworked)
       AND (in_begindate IS NULL OR pd.createtime >= in_begindate)
       AND (in_enddate IS NULL OR pd.createtime <= in_enddate)
       AND (in_kilnCode IS NULL OR strpos(pd.kilncode, in_kilnCode) > 0)
       AND (in_kilnCarCode IS NULL OR strpos(pd.kilncarcode, in_kilnCarCode) > 0)
       AND (in_kilnCarPosition IS NULL OR pd.kilncarposition = in_kilnCarPosition)
       AND (in_goodsTypeCode IS NULL OR strpos(gt.goodstypecode, in_goodsTypeCode) = 1)
     ORDER BY pd.createtime, pd.productiondataid;
END $$;
