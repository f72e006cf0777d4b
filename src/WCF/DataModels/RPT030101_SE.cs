/*
 * Filter values for one report with no logic: one nullable AccountDate range, the ProductionFlag
 * string and five id strings, each null until a caller sets it.
 */
using System;

namespace Brisalin.LANLEVO.PRD.WCF.DataModels
{
    /// <summary>
    /// Search filter of a report screen.
    /// </summary>
    public class RPT030101_SE
    {
        public DateTime? AccountDateEnd { get; set; }

        public DateTime? AccountDateStart { get; set; }

        public string GoodsIDS { get; set; }

        public string GoodsTypeIDS { get; set; }

        public string OrganizationIDS { get; set; }

        public string ProcedureIDS { get; set; }

        public string ProductionFlag { get; set; }

        public string ProductionLineIDS { get; set; }
    }
}
