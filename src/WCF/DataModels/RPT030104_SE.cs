/*
 * Filter values for one report, with no logic.
 */
using System;

namespace Brisalin.LANLEVO.PRD.WCF.DataModels
{
    /// <summary>
    /// Search filter of a report screen.
    /// </summary>
    public class RPT030104_SE
    {
        public DateTime? CreateTimeEnd { get; set; }

        public DateTime? CreateTimeStart { get; set; }

        public string GoodsIDS { get; set; }

        public string GoodsTypeIDS { get; set; }

        public string KilnCarCode { get; set; }

        /// <summary>
        /// KilnCarNumBegin and KilnCarNumEnd form a nullable int range; either bound can be left
        /// null on its own.
        /// </summary>
        public int? KilnCarNumBegin { get; set; }

        public int? KilnCarNumEnd { get; set; }

        public int? KilnID { get; set; }

        public int? ProcedureModelTypeID { get; set; }

        public string UserIDS { get; set; }
    }
}
