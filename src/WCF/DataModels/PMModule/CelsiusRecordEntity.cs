using System;

namespace Brisalin.LANLEVO.PRD.WCF.DataModels.PMModule
{
    /// <summary>
    /// Search filter of a report screen.
    /// </summary>
    public class CelsiusRecordEntity
    {
        public DateTime? RecordDate { get; set; }

        public DateTime? RecordDateEnd { get; set; }

        public string Remarks { get; set; }

        public string ThermometerIDS { get; set; }
    }
}
