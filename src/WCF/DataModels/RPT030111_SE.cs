using System;

namespace Brisalin.LANLEVO.PRD.WCF.DataModels
{
    /// <summary>
    /// Search filter of a report screen.
    /// </summary>
    public class RPT030111_SE
    {
        public string GoodsCode { get; set; }

        public string GoodsTypeCode { get; set; }

        public DateTime? GTimeEnd { get; set; }

        public DateTime? GTimeStart { get; set; }

        public int? PTID { get; set; }
    }
}
