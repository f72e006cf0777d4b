/*
 * Filter values for one report with no logic. It carries five nullable time ranges, AuditTime,
 * CTime, DTime, GTime and ScrapDate, plus user, goods and procedure values.
 */
using System;

namespace Brisalin.LANLEVO.PRD.WCF.DataModels
{
    /// <summary>
    /// Search filter of a report screen.
    /// </summary>
    public class RPT030102_SE
    {
        public DateTime? AuditTimeEnd { get; set; }

        public DateTime? AuditTimeStart { get; set; }

        public string AuditUser { get; set; }

        public string CreatUser { get; set; }

        public DateTime? CTimeEnd { get; set; }

        public DateTime? CTimeStart { get; set; }

        public DateTime? DTimeEnd { get; set; }

        public DateTime? DTimeStart { get; set; }

        public string GoodsCode { get; set; }

        /// <summary>
        /// GoodsID is a nullable int kept beside the GoodsCode string.
        /// </summary>
        public int? GoodsID { get; set; }

        public string GoodsTypeCode { get; set; }

        public DateTime? GTimeEnd { get; set; }

        public DateTime? GTimeStart { get; set; }

        public string ProcedureIDS { get; set; }

        public int? ProductionLineID { get; set; }

        /// <summary>
        /// ReFireFlag and SpecialRepairFlag are plain bool, so a new instance holds false for both,
        /// not null.
        /// </summary>
        public bool ReFireFlag { get; set; }

        /// <summary>
        /// ResponProcedureID and ResponUserID are strings next to the IDS strings of the same stem;
        /// both forms can be set at once.
        /// </summary>
        public string ResponProcedureID { get; set; }

        public string ResponProcedureIDS { get; set; }

        public string ResponUserID { get; set; }

        public string ResponUserIDS { get; set; }

        public DateTime? ScrapDateEnd { get; set; }

        public DateTime? ScrapDateStart { get; set; }

        public bool SpecialRepairFlag { get; set; }
    }
}
