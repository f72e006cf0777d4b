/*
 * Filter values for one report: a nullable CreateTime range, three strings and a nullable
 * ProductionLineID, all null in a new instance.
 */
using System;

namespace Brisalin.LANLEVO.PRD.WCF.DataModels
{
    /// <summary>
    /// Search filter of a report screen.
    /// </summary>
    public class RPT010403_SE
    {
        public string Barcode { get; set; }

        public DateTime? CreateTimeEnd { get; set; }

        public DateTime? CreateTimeStart { get; set; }

        public string GoodsCode { get; set; }

        public string GoodsTypeCode { get; set; }

        public int? ProductionLineID { get; set; }
    }
}
