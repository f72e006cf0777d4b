/*
 * Plain filter values for one report, with no logic.
 */
using System;

namespace Brisalin.LANLEVO.PRD.WCF.DataModels
{
    /// <summary>
    /// Search filter of a report screen.
    /// </summary>
    public class RPT010103_SE
    {
        public string BarCode { get; set; }

        public DateTime? CreateTimeBegin { get; set; }

        public DateTime? CreateTimeEnd { get; set; }

        public string GMouldTypeIDS { get; set; }

        public string GoodsIDS { get; set; }

        public string GoodsTypeIDS { get; set; }

        public string GroutingLineIDS { get; set; }

        public string GroutingMouldCode { get; set; }

        public string GroutingUserCode { get; set; }

        /// <summary>
        /// A plain int, so a new instance holds 0 here, never null, unlike the nullable CreateTime
        /// bounds and the strings.
        /// </summary>
        public int ProdUserIsGroutingUserFlag { get; set; }

        public string Remarks { get; set; }
    }
}
