using System;
using System.Data;
using Brisalin.LANLEVO.PRD.Service.DataModels;
using Brisalin.LANLEVO.PRD.WCF.DataModels;
using Brisalin.LANLEVO.PRD.Service.ReportModuleLogic;

// The service layer's call of one report: the daily casting records of March 2026 for the
// signed-in user, printed row by row.
SUserInfo user = new SUserInfo { AccountID = 1, UserID = 1, UserCode = "U01" };
RPT010101_SE filter = new RPT010101_SE
{
    GroutingDateStart = new DateTime(2026, 3, 1),
    GroutingDateEnd = new DateTime(2026, 3, 31)
};
ServiceResultEntity result = ReportModuleLogic.GetRPT010101SData(user, filter);
Console.WriteLine("Status: " + result.Status);
if (result.Data != null)
{
    foreach (DataRow row in result.Data.Tables[0].Rows)
    {
        Console.WriteLine(string.Join(" | ", row.ItemArray));
    }
}
