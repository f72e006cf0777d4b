/*
 * Filter values for one report with no logic and one nullable CreateTime range.
 */
using System;

namespace Brisalin.LANLEVO.PRD.WCF.DataModels
{
    /// <summary>
    /// Search filter of a report screen.
    /// </summary>
    public class RPT040103_SE
    {
        public DateTime? CreateTimeEnd { get; set; }

        public DateTime? CreateTimeStart { get; set; }

        public string GoodsIDS { get; set; }

        public string GoodsTypeIDS { get; set; }

        public int? KilnID { get; set; }

        public int? ProductionLineID { get; set; }

        /// <summary>
        /// RptProcedureID and RptSProcedureID are nullable ints, while RptTProcedureIDS is a
        /// string, as in RPT030103_SE.
        /// </summary>
        public int? RptProcedureID { get; set; }

        public int? RptSProcedureID { get; set; }

        public string RptTProcedureIDS { get; set; }

        public string UserIDS { get; set; }
    }
}
