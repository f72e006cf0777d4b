/*
 * Filter values for one report with no logic, holding BackTime and PTime ranges.
 */
using System;

namespace Brisalin.LANLEVO.PRD.WCF.DataModels
{
    /// <summary>
    /// Search filter of a report screen.
    /// </summary>
    public class RPT030109_SE
    {
        public DateTime? BackTimeEnd { get; set; }

        public DateTime? BackTimeStart { get; set; }

        public string BackUserCode { get; set; }

        public string GoodsCode { get; set; }

        /// <summary>
        /// GoodsID, ProcedureID, ProductionLineID and UserID are nullable ints; ProcedureID and
        /// UserID sit beside the ProcedureIDS and UserIDS strings, and both forms can be set at
        /// once.
        /// </summary>
        public int? GoodsID { get; set; }

        public string GoodsTypeCode { get; set; }

        public int? ProcedureID { get; set; }

        public string ProcedureIDS { get; set; }

        public int? ProductionLineID { get; set; }

        public DateTime? PTimeEnd { get; set; }

        public DateTime? PTimeStart { get; set; }

        public int? UserID { get; set; }

        public string UserIDS { get; set; }
    }
}
