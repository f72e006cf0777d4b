using System;

namespace Brisalin.LANLEVO.PRD.WCF.DataModels
{
    /// <summary>
    /// Search filter of a report screen.
    /// </summary>
    public class RPT010302_SE
    {
        public string Barcode { get; set; }

        public DateTime? createTimeBegin { get; set; }

        public DateTime? createTimeEnd { get; set; }
    }
}
