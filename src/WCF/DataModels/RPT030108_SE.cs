/*
 * Filter values for one report with no logic: three nullable time ranges, DTime, GTime and STime,
 * plus goods and user codes as strings, all null until set.
 */
using System;

namespace Brisalin.LANLEVO.PRD.WCF.DataModels
{
    /// <summary>
    /// Search filter of a report screen.
    /// </summary>
    public class RPT030108_SE
    {
        public DateTime? DTimeEnd { get; set; }

        public DateTime? DTimeStart { get; set; }

        public string GoodsCode { get; set; }

        public string GoodsTypeCode { get; set; }

        public DateTime? GTimeEnd { get; set; }

        public DateTime? GTimeStart { get; set; }

        public DateTime? STimeEnd { get; set; }

        public DateTime? STimeStart { get; set; }

        public string UserCode { get; set; }
    }
}
