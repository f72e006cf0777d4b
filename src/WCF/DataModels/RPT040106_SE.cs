/*
 * Filter values for one report, with no logic.
 */
using System;

namespace Brisalin.LANLEVO.PRD.WCF.DataModels
{
    /// <summary>
    /// Search filter of a report screen.
    /// </summary>
    public class RPT040106_SE
    {
        public DateTime? CreateTimeEnd { get; set; }

        public DateTime? CreateTimeStart { get; set; }

        public string DefectCode { get; set; }

        public string DefectName { get; set; }

        /// <summary>
        /// OutKilnNumByGoodsType is a plain bool, so it reads false in a new instance, unlike the
        /// other values, which are null until set.
        /// </summary>
        public bool OutKilnNumByGoodsType { get; set; }

        public string ProcedureIDS { get; set; }

        public int? RptSProcedureID { get; set; }
    }
}
