/*
 * Filter values for one report with two nullable time ranges and several id strings.
 */
using System;

namespace Brisalin.LANLEVO.PRD.WCF.DataModels
{
    /// <summary>
    /// Search filter of a report screen.
    /// </summary>
    public class RPT040101_SE
    {
        /// <summary>
        /// DateDifference and IsMonitor are not nullable, so a new instance holds 0 and false
        /// rather than null.
        /// </summary>
        public int DateDifference { get; set; }

        public DateTime? GCTimeBegin { get; set; }

        public DateTime? GCTimeEnd { get; set; }

        public string GoodsIDS { get; set; }

        public string GoodsTypeIDS { get; set; }

        public DateTime? GroutingDateEnd { get; set; }

        public DateTime? GroutingDateStart { get; set; }

        public string GroutingLineIDS { get; set; }

        public bool IsMonitor { get; set; }

        public string UserIDS { get; set; }
    }
}
