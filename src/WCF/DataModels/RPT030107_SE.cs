/*
 * Filter values for one report with no logic, with four nullable time ranges: DTime, GTime,
 * OverTime and PTime.
 */
using System;

namespace Brisalin.LANLEVO.PRD.WCF.DataModels
{
    /// <summary>
    /// Search filter of a report screen.
    /// </summary>
    public class RPT030107_SE
    {
        /// <summary>
        /// DisPUserCode and Specialrepairflag are plain bool, so they read false in a new instance.
        /// </summary>
        public bool DisPUserCode { get; set; }

        public DateTime? DTimeEnd { get; set; }

        public DateTime? DTimeStart { get; set; }

        public string GoodsCode { get; set; }

        /// <summary>
        /// GoodsID is a string here and ProductionLineID a nullable long, unlike the int forms in
        /// some other report filters.
        /// </summary>
        public string GoodsID { get; set; }

        public string GoodsTypeCode { get; set; }

        public string GroutingUserCode { get; set; }

        public DateTime? GTimeEnd { get; set; }

        public DateTime? GTimeStart { get; set; }

        public string OverProcedureIDS { get; set; }

        public DateTime? OverTimeEnd { get; set; }

        public DateTime? OverTimeStart { get; set; }

        public string OverUserIDS { get; set; }

        public string ProcedureIDS { get; set; }

        public long? ProductionLineID { get; set; }

        public DateTime? PTimeEnd { get; set; }

        public DateTime? PTimeStart { get; set; }

        public bool Specialrepairflag { get; set; }

        public string UserIDS { get; set; }
    }
}
