/*
 * Filter values for one report with two nullable date ranges, AccountDate and CreateTime, plus id
 * strings; it has no logic, and every property is null until set.
 */
using System;

namespace Brisalin.LANLEVO.PRD.WCF.DataModels
{
    /// <summary>
    /// Search filter of a report screen.
    /// </summary>
    public class RPT010402_SE
    {
        public DateTime? AccountDateEnd { get; set; }

        public DateTime? AccountDateStart { get; set; }

        public string Barcode { get; set; }

        public DateTime? CreateTimeEnd { get; set; }

        public DateTime? CreateTimeStart { get; set; }

        public string GMouldTypeIDS { get; set; }

        public string GoodsIDS { get; set; }

        public string GroutingLineIDS { get; set; }

        public string ProductionLineIDS { get; set; }
    }
}
