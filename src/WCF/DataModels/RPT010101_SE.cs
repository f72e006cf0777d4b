/*
 * Plain filter values for one report query, with no logic. Every property is nullable or a
 * reference type, so a new instance holds only nulls until a caller sets values; five time ranges
 * come as Begin or Start and End pairs.
 */
using System;

namespace Brisalin.LANLEVO.PRD.WCF.DataModels
{
    /// <summary>
    /// Search filter of a report screen.
    /// </summary>
    public class RPT010101_SE
    {
        public string BarCodeFlag { get; set; }

        public string CreateUserIDS { get; set; }

        public string DeliverFlag { get; set; }

        public DateTime? DeliverTimeBegin { get; set; }

        public DateTime? DeliverTimeEnd { get; set; }

        public DateTime? GCTimeBegin { get; set; }

        public DateTime? GCTimeEnd { get; set; }

        public string GMouldTypeIDS { get; set; }

        public string GoodsIDS { get; set; }

        public string GoodsTypeIDS { get; set; }

        public int? GroutingBatchNo { get; set; }

        public DateTime? GroutingDateEnd { get; set; }

        /// <summary>
        /// The example sets only GroutingDateStart and GroutingDateEnd. A DateTime built from year,
        /// month and day carries a midnight time, so the end value marks the start of its day, not
        /// its close.
        /// </summary>
        public DateTime? GroutingDateStart { get; set; }

        public string GroutingFlag { get; set; }

        public string GroutingLineIDS { get; set; }

        public string GroutingMouldCode { get; set; }

        public string GroutingUserIDS { get; set; }

        public string NoGroutingRreason { get; set; }

        public string Remarks { get; set; }

        public string ScrapFlag { get; set; }

        public DateTime? ScrapTimeBegin { get; set; }

        public DateTime? ScrapTimeEnd { get; set; }
    }
}
