using System;

namespace Brisalin.LANLEVO.PRD.WCF.DataModels
{
    /// <summary>
    /// Search filter of a report screen.
    /// </summary>
    public class RPT040110_SE
    {
        public DateTime? CreateTimeEnd { get; set; }

        public DateTime? CreateTimeStart { get; set; }

        public bool IsShowG { get; set; }

        public int? KilnID { get; set; }

        public int? RptSProcedureID { get; set; }
    }
}
