/*
 * Filter values for one report: a nullable AccountDate range, a nullable ProductionLineID and four
 * strings, including ProcedureIDs in that casing, all null until set.
 */
using System;

namespace Brisalin.LANLEVO.PRD.WCF.DataModels
{
    /// <summary>
    /// Search filter of a report screen.
    /// </summary>
    public class RPT040102_SE
    {
        public DateTime? AccountDateEnd { get; set; }

        public DateTime? AccountDateStart { get; set; }

        public string GoodsIDS { get; set; }

        public string GoodsTypeIDS { get; set; }

        public string ProcedureIDs { get; set; }

        public string ProductionFlag { get; set; }

        public int? ProductionLineID { get; set; }
    }
}
